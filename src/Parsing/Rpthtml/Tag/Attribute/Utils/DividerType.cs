/*
 * Four divider kinds: Border, Between, After and Empty.
 */
namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Attribute.Utils
{
   public enum DividerType
   {
      Border,
      Between,
      After,
      Empty
   }
}
