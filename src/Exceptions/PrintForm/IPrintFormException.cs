/*
 * Print-form details attached to an exception: an optional error code plus template name, template
 * extension and model type, all settable.
 */
using Briraria.Platform.Logging;

namespace Briraria.Platform.PrintService.Exceptions.PrintForm
{
   public interface IPrintFormException
   {
      PrintFormErrorCode? ErrorCode { get; set; }

      string TemplateName { get; set; }

      string TemplateExtension { get; set; }

      string ModelType { get; set; }
   }
}
