/*
 * Kinds of scope: local, iterator, condition, root entity and root.
 */
namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Scope
{
   public enum ScopeType
   {
      Local,
      Iterator,
      Condition,
      RootEntity,
      Root
   }
}
