/*
 * An array-item variable that also counts as a value variable. It adds a named not-empty flag with
 * its own getter and Razor deployment.
 */
using Briraria.Platform.PrintService.Parsing.Rpthtml.RazorSyntax;
using System;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Var
{
   public interface IParseVariableArrayItem : IParseVariable, IParseVariableValue
   {
      string IsNotEmptyFlagName { get; }
      
      Func<bool> IsNotEmptyGetter { get; set; }

      void DeployIsNotEmptyGetterSet (RazorSyntaxBuilder builder, int fromPosition);
   }
}
