/*
 * Extends IParseVariable for array variables with names for a counter, its start-value increment
 * and per-row non-empty flags. It adds a settable getter delegate for each, and Deploy methods
 * that take a RazorSyntaxBuilder and a start position.
 */
using System;
using System.Collections.Generic;
using Briraria.Platform.PrintService.Exceptions.PrintForm;
using Briraria.Platform.PrintService.Exceptions;
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.PrintService.Parsing.Rpthtml.RazorSyntax;
namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Var
{
    public interface IParseVariableArray : IParseVariable
    {
        /// <summary>
        /// A protected default member, so only derived interfaces can read this fixed "Array"
        /// postfix.
        /// </summary>
        protected string NamePostfix => "Array";
        string CounterName { get; }
        string CounterStartValueIncrementName { get; }
        string RowIsNotEmptyFlagsName { get; }
        Func<int> CounterGetter { get; set; }
        Func<int> CounterIncrementGetter { get; set; }
        Func<List<bool>> RowIsNotEmptyFlagsGetter { get; set; }
        void DeployCounterGetterSet(RazorSyntaxBuilder builder, int fromPosition);
        void DeployCounterIncrementGetterSet(RazorSyntaxBuilder builder, int fromPosition);
        void DeployRowIsNotEmptyGetterSet(RazorSyntaxBuilder builder, int fromPosition);
    }
}
