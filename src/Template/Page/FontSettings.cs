/*
 * Font family and optional size, both fixed at initialization.
 */
namespace Briraria.Platform.PrintService.Template.Page;

public class FontSettings
{
    public string Family { get; init; }
    public float? Size { get; init; }
}
