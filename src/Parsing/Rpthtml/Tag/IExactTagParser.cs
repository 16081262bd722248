/*
 * A tag parser that also checks a tag against the parse context. It names a linked parser type, an
 * optional activation type, and whether the link is mandatory.
 */
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Utils;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag
{
   public interface IExactTagParser : ITagParser
   {
      System.Type LinkedParser { get; }

      ActivationType? LinkActivation { get; }

      bool MandatoryLink { get; }



      bool CanParse (HtmlTag tag, IDocumentParseContext context);
   }
}
