using Briraria.Platform.PrintService.Expressions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.PrintService.Parsing.Rpthtml;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Scope;
using Briraria.Platform.Storage;

namespace Briraria.Platform.PrintService.Extensions;

using Briraria.Platform.PrintService.Utils;
using Briraria.Platform.PrintService.Requisites.Utils;

/// <summary>
/// Методы-расширения интерфейса <see cref="IKeyedEntity"/>.
/// </summary>
public static class KeyedEntityExtensions
{
    /// <summary>
    /// Выполняет обход объекта предметной модели <see cref="IKeyedEntity"/> с вызовом <paramref name="visitor"/> на каждом узле.
    /// </summary>
    /// <typeparam name="TState"> Тип состояния. </typeparam>
    /// <param name="entity"> Объект предметной модели. </param>
    /// <param name="visitor"> Посетитель. </param>
    /// <param name="state"> Состояние обхода. </param>
    /// <returns> Состояние обхода. </returns>
    public static TState Accept<TState>(this IKeyedEntity entity, IVisitor<IKeyedEntity, TState> visitor, [DisallowNull] TState state) where TState : KeyedEntityVisitorStateBase
    {
        // A null root is not an error: the state comes back unchanged and visitor and state are
        // not even checked.
        if (entity is null) return state;
        
        ArgumentNullException.ThrowIfNull(visitor);
        ArgumentNullException.ThrowIfNull(state);

        return AcceptInner(entity, visitor, state);
    }

    private static TState AcceptInner<TState>(this IKeyedEntity entity, IVisitor<IKeyedEntity, TState> visitor, [DisallowNull] TState state) where TState : KeyedEntityVisitorStateBase
    {
        // The visitor runs before the node is pushed, so CurrentVisitationTree then holds only its
        // ancestors.
        state = visitor.Visit(entity, state);
        // The current depth is saved so the pop below removes exactly this node, however deep the
        // recursion went.
        var currentVisitationTreeLevel = state.CurrentVisitationTree.Count;
        state.CurrentVisitationTree.Add(entity);

        var startField = state.Field;
        // Only non-virtual object components are walked; scalar and virtual fields never recurse.
        var fieldComponents = startField.ChildComponents.Where(cc => cc.Type == PropertyType.Object && !cc.IsVirtual);
        foreach (var fieldComponent in fieldComponents)
        {
            // state.Field points at the component being walked so nested calls read their own
            // child components.
            state.Field = fieldComponent;
            var value = entity[fieldComponent.Name];
            if (value is null)
            {
                continue;
            }

            if (fieldComponent.IsArray)
            {
                // Every element of an array field must be an IKeyedEntity, or Cast throws.
                foreach (var item in ((IEnumerable)value).Cast<IKeyedEntity>())
                {
                    state = AcceptInner(item, visitor, state);
                }
            }
            else
            {
                // A non-entity value becomes null through "as", and Accept then returns the state
                // without visiting.
                state = Accept(entity[fieldComponent.Name] as IKeyedEntity, visitor, state);
            }
        }
        // Restoring Field and the tree leaves the state as the caller passed it, ready for the
        // next sibling.
        state.Field = startField;
        state.CurrentVisitationTree.RemoveAt(currentVisitationTreeLevel);

        return state;
    }
}
