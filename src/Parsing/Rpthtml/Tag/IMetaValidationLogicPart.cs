/*
 * A single validation step run over the document parse context, with no return value.
 */
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag
{
   public interface IMetaValidationLogicPart
   {
      void Validate (IDocumentParseContext context);
   }
}
