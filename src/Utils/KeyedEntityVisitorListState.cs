/*
 * Traversal state that adds a typed result list to the base state's field and visited-entity list.
 * Each instance starts with its own empty Result list, which can only be replaced through an
 * object initializer.
 */
using Briraria.Platform.PrintService.Parsing.Rpthtml.Field;
using Briraria.Platform.Storage;
using System.Collections.Generic;

namespace Briraria.Platform.PrintService.Utils
{
    /// <inheritdoc/>
    /// <typeparam name="TListItem">Тип элементов списка, сформированного процессом обхода.</typeparam>
    public class KeyedEntityVisitorListState<TListItem>:
        KeyedEntityVisitorStateBase

    {

        /// <summary>
        /// Результат обхода.
        /// </summary>
        public List<TListItem> Result 
        { 
            get; 
            init; 
        } = new List<TListItem>();


        /// <inheritdoc/>
        public KeyedEntityVisitorListState(
            DataTreeComponent field) : base(field)
        {
        }
    }
}
