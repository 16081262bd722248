/*
 * Length units: centimetres, millimetres, points and pixels.
 */
namespace Briraria.Platform.PrintService.Parsing.HTML.Enums
{
   public enum MeasureUnit
   {
      CM,
      MM,
      PT,
      PX
   }
}
