namespace Briraria.Platform.PrintService.Expressions
{
   /// <summary>
   /// Numeric values follow declaration order, so inserting a member shifts every later value;
   /// place new members where method name matching still resolves correctly.
   /// </summary>
   public enum ExpressionType
   {
      Variable,   // Полефакт-переменная
      Requisite,  // Полефакт-реквизит
      Constant,   // Константа (число, строка или дата)
      Expression, // Подвыражение в скобках
      And,        // &&
      Or,         // ||
      Not,        // !
      Equal,      // IsEqual
      NotEqual,   // NotIsEqual
      Less,       // IsLess
      LessOrEqual,// IsLessOrEqual
      Greater,    // IsGreater
      GreaterOrEqual, // IsGreaterOrEqual
      Contains,   // Contains
      Any,        // Any
      StartsWith, // StartsWith
      EndsWith,   // EndsWith
      In,         // In
      NotIn,       // NotIn
      HasValue,    // HasValue, leave this type after In type as In() and NotIn() method names are similar and it's possible to place this type after In type, the other way is impossible
      IsEven,			// IsEven
      IsOdd				// IsOdd
   }
}
