/*
 * The six comparison operators: equal, not equal, and four ordering comparisons.
 */
namespace Briraria.Platform.PrintService.Expressions
{
   public enum EqualityOperator
   {
      Equal,
      NotEqual,
      Less,
      LessOrEqual,
      Greater,
      GreaterOrEqual
   }
}
