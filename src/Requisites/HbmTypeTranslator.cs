/*
 * Turns an HBM type descriptor into the print model's property type, its storage data type and an
 * optional editor control. The descriptor's class name is checked against the supplied enums
 * first, and a match short-circuits into an enum select. Any other type is resolved to a DataType,
 * which is then mapped twice by parallel switch expressions: once to the property kind and once to
 * the control.
 */
using System;
using System.Linq;
using Briraria.Platform.CodeGeneration.EntityFramework;
using Briraria.Platform.Metadata;
using Briraria.Platform.PrintService.Requisites.Models;
using Briraria.Platform.PrintService.Requisites.Utils;

namespace Briraria.Platform.PrintService.Requisites;

public class HbmTypeTranslator : IHbmTypeTranslator
{
    public HbmTypeTranslated Translate(HbmType hbmType, EnumData[] enums)
    {
        ArgumentNullException.ThrowIfNull(hbmType);
        var typeName = hbmType.name.GetClassName();
        // The match ignores case, and the matched enum's own Id is returned as ObjectId, so a type
        // named "status" that matches an enum "Status" yields ObjectId "Status".
        var enmtn = enums.FirstOrDefault(e => string.Equals(e.Id, typeName, StringComparison.InvariantCultureIgnoreCase));
        if (enmtn != null)
            return new HbmTypeTranslated { Type = PropertyType.Enum, ObjectId = enmtn.Id, ControlType = ControlType.Select };

        // A DataType.Enum reached here has no matching entry in the enums array, so it is treated
        // as plain string text with a TextArea control rather than as an enum select.
        var dataType = typeName.GetPropertyType().type;
        var res = new HbmTypeTranslated
        {
            Type = dataType switch
            {
                DataType.Short or DataType.Short_nullable or DataType.Int or DataType.Int_nullable => PropertyType.Int,
                DataType.Decimal or DataType.Decimal_nullable or DataType.Double_nullable => PropertyType.Double,
                DataType.Date or DataType.Date_nullable or DataType.DateTime or DataType.DateTime_nullable => PropertyType.Date,
                DataType.String or DataType.Char_nullable or DataType.Char or DataType.Enum or DataType.Guid_nullable => PropertyType.String,
                DataType.Boolean => PropertyType.Bool,
                DataType.AccountId => PropertyType.Object,
                DataType.Images or DataType.Image => PropertyType.Image,
                _ => throw new NotSupportedException("DataType.storagePropertyType")
            },
            StorageType = dataType,
            ControlType = dataType switch
            {
                DataType.Short or DataType.Short_nullable or DataType.Int or DataType.Int_nullable => ControlType.NumberInt,
                DataType.Decimal or DataType.Decimal_nullable or DataType.Double_nullable => ControlType.NumberDouble,
                DataType.Date or DataType.Date_nullable or DataType.DateTime or DataType.DateTime_nullable => ControlType.Date,
                DataType.String or DataType.Char => ControlType.Text,
                DataType.Guid_nullable or DataType.Enum or DataType.Char_nullable => ControlType.TextArea,
                DataType.Boolean => ControlType.Checkbox,
                _ => null
            }
        };

        return res;
    }
}
