/*
 * Marker interface with no members of its own; a value variable differs from other parse variables
 * only by this type.
 */
using Briraria.Platform.PrintService.Parsing.Rpthtml.RazorSyntax;
using System;


namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Var
{
   public interface IParseVariableValue : IParseVariable
   {
   }
}
