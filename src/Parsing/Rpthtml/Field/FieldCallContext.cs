/*
 * Whether a field call is built for execution or for rendering.
 */
namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Field
{
   public enum FieldCallContext
   {
      Execution,
      Render
   }
}
