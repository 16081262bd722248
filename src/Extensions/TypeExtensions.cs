/*
 * Builds C#-style type names for casts, recursing into generic arguments, and unwraps nullable
 * value types.
 */
using System;

namespace Briraria.Platform.PrintService.Extensions;

public static class TypeExtensions
{
    public static string GetCastName(this Type type)
    {
        if (type.IsGenericType)
        {
            var name = type.Name;
            // The backtick arity suffix is cut off, e.g. "Dictionary`2" becomes "Dictionary", and
            // the arguments are appended; Dictionary<string, List<int>> gives "Dictionary<String,
            // List<Int32>>", without namespaces.
            name = name.Substring(0, name.IndexOf('`'));
            name += "<";
            var genericArguments = type.GetGenericArguments();
            for (var i = 0; i < genericArguments.Length; i++)
            {
                var genericArgument = genericArguments[i];
                if (genericArgument.IsGenericType)
                {
                    name += GetCastName(genericArgument);
                }
                else
                {
                    name += genericArgument.Name;
                }

                if (i != genericArguments.Length - 1)
                {
                    name += ", ";
                }
            }
            return name + ">";
        }
        return type.Name;
    }

    /// <summary>
    /// Returns T for Nullable&lt;T&gt; and the type itself otherwise.
    /// </summary>
    public static Type GetNullableUnderlyingOrThis(this Type type) => Nullable.GetUnderlyingType(type) ?? type;
}
