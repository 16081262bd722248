using Briraria.Platform.PrintService.Parsing.Rpthtml.RazorSyntax;
using System;


namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Var
{
   public interface IParseVariableValue : IParseVariable
   {
      string FirstRow_IsNotEmptyArray_Name { get; }



      /// <summary>
      /// Takes an int argument, unlike the parameterless Getter of the base interface.
      /// </summary>
      Func<int, bool> FirstRow_IsNotEmptyArray_Getter { get; set; }



      void DeployFirstRow_IsNotEmptyArray_GetterSet (RazorSyntaxBuilder builder, int fromPosition);
   }
}
