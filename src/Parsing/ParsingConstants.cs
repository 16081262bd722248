/*
 * Shared string constants: two named keys, the lower-case names of HTML table tags, and the id
 * attribute name.
 */
namespace Briraria.Platform.PrintService.Parsing
{
   /// <summary>
   /// Константы разбора документов
   /// </summary>
   public static class ParsingConstants
   {
      public const string CounterValue = "CounterValue";
      public const string TableIteratorGroupCount = "TableIteratorGroupCount";
      public const string TableTagName = "table";

      /// <summary>
      /// Lower-case element names for table sections and cells, used as written in HTML: tbody,
      /// thead, tfoot, tr, th and td.
      /// </summary>
      public const string TBodyTagName = "tbody";
      public const string THeadTagName = "thead";
      public const string TFootTagName = "tfoot";
      public const string TrTagName = "tr";
      public const string ThTagName = "th";
      public const string TdTagName = "td";

      /// <summary>
      /// Name of the HTML id attribute.
      /// </summary>
      public const string TagIdKey = "id";
   }
}
