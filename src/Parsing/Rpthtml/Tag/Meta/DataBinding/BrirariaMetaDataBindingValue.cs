/*
 * Pairs a model identifier with a binding expression string.
 */
namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Meta.DataBinding
{
    public class BrirariaMetaDataBindingValue
    {
        public string ModelId { get; set; }
        public string ModelBind { get; set; }
    }
}
