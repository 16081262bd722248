namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Field.Formatter.Double
{
   /// <summary>
   /// Math is the zero value and therefore the default rounding.
   /// </summary>
   public enum DoubleBindFormatterPartRounding
   {
      Math,
      ToUpper,
      ToLower
   }
}
