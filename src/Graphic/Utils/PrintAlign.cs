/*
 * Nine alignments forming a three-by-three grid of top, center and bottom rows and left, center
 * and right columns.
 */
namespace Briraria.Platform.PrintService.Graphic.Utils
{
   public enum PrintAlign
   {
      TopLeft,
      TopCenter,
      TopRight,
      CenterLeft,
      Center,
      CenterRight,
      BottomLeft,
      BottomCenter,
      BottomRight
   }
}
