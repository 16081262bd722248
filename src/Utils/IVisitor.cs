/*
 * Visits a non-null object with a non-null state and returns the resulting state.
 */
using System.Diagnostics.CodeAnalysis;

namespace Briraria.Platform.PrintService.Utils;

public interface IVisitor<TObject, TState>
{
    TState Visit([DisallowNull] TObject obj, [DisallowNull] TState state);
}
