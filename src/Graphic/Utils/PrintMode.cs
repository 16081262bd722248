/*
 * Print layout modes; NoneOrientation is an alias with Overlay's value, so the two compare equal.
 */
namespace Briraria.Platform.PrintService.Graphic.Utils
{
   public enum PrintMode
   {
      Overlay,
      NoneOrientation = Overlay,
      LeftToRight,
      TopToBottom
   }
}
