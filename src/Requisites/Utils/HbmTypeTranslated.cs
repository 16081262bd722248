/*
 * Result of an HBM type translation: the print property type, the storage data type, the enum id
 * for enum types and an optional editor control.
 */
using Briraria.Platform.Metadata;

namespace Briraria.Platform.PrintService.Requisites.Utils;

public class HbmTypeTranslated
{
    public PropertyType Type { get; set; }
    public DataType StorageType { get; set; }
    public string ObjectId { get; set; }
    /// <summary>
    /// Null when no control is mapped for the storage type.
    /// </summary>
    public ControlType? ControlType { get; set; }
}
