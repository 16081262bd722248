/*
 * Extends an array variable with four extra values: count of items in a row, last item index,
 * current iteration items and their index. Each value has its own name, a settable getter delegate
 * and a method that deploys the getter into a Razor syntax builder from a given position.
 */
using Briraria.Platform.PrintService.Parsing.Rpthtml.RazorSyntax;
using System;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Var
{
   public interface IParseVariableTabledArray : IParseVariableArray
   {
      string CountOfItemsInRow_Name { get; }

      string LastItemIndex_Name { get; }

      string CurrentIterationItems_Name { get; }

      string CurrentIterationItems_Index_Name { get; }



      Func<int> LastItemIndexGetter { get; set; }

      Func<int> CountOfItemsInRowGetter { get; set; }

      Func<int> CurrentIterationItemsIndexGetter { get; set; }

      Func<object> CurrentIterationItemsGetter { get; set; }



      void DeployLastItemIndexGetterSet (RazorSyntaxBuilder builder, int fromPosition);

      void DeployCountOfItemsInRowGetterSet (RazorSyntaxBuilder builder, int fromPosition);

      void DeployCurrentIterationItemsIndexGetterSet (RazorSyntaxBuilder builder, int fromPosition);

      void DeployCurrentIterationItemsGetterSet (RazorSyntaxBuilder builder, int fromPosition);
   }
}
