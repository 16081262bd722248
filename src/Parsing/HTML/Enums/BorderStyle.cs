/*
 * Border style names matching the ten CSS border-style keywords, from none and hidden through
 * outset.
 */
namespace Briraria.Platform.PrintService.Parsing.HTML.Enums
{
   public enum BorderStyle
   {
      None,
      Hidden,
      Dotted,
      Dashed,
      Solid,
      Double,
      Groove,
      Ridge,
      Inset,
      Outset
   }
}
