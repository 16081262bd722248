/*
 * Where an iterator's parent lies; NearestParent and PreviousSibling are aliases equal to
 * Container and Previous.
 */
namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Attribute.Utils
{
   public enum IteratorParentType
   {
      Container,
      Previous,
      Next,
      NearestParent = Container,
      PreviousSibling = Previous
   }
}
