/*
 * The four CSS angle units: degrees, gradians, radians and turns.
 */
namespace Briraria.Platform.PrintService.Parsing.HTML.Enums
{
   public enum CssAngleValue
   {
      Deg,
      Grad,
      Rad,
      Turn
   }
}
