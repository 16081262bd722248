/*
 * Wraps one struct value so scalar meta values can deserialize through a class.
 */
namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Meta;

public class BrirariaMetaSimpleValue<TValue> where TValue : struct
{
    public TValue Value { get; set; }
}
