using System;
using System.Linq;
using System.Reflection;
using Microsoft.CodeAnalysis;

namespace Briraria.Platform.PrintService.Render.Razor;

/// <summary>
/// Собирает <see cref="RazorEngineCompilationOptions"/> для компиляции шаблона.
/// </summary>
public class RazorEngineCompilationOptionsBuilder : IRazorEngineCompilationOptionsBuilder
{
    /// <inheritdoc/>
    public RazorEngineCompilationOptions Options { get; set; }

    public RazorEngineCompilationOptionsBuilder(RazorEngineCompilationOptions options = null)
    {
        Options = options ?? new RazorEngineCompilationOptions();
    }

    /// <inheritdoc/>
    public void AddAssemblyReferenceByName(string assemblyName)
    {
        AddAssemblyReference(Assembly.Load(new AssemblyName(assemblyName)));
    }

    /// <inheritdoc/>
    public void AddAssemblyReference(Assembly assembly)
    {
        Options.ReferencedAssemblies.Add(assembly);
    }

    /// <summary>
    /// Добавляет сборку типа и сборки его обобщённых аргументов.
    /// </summary>
    /// <param name="type">Тип, сборка которого будет импортироваться</param>
    public void AddAssemblyReference(Type type)
    {
        AddAssemblyReference(type.Assembly);

        foreach (var argumentType in type.GenericTypeArguments)
        {
            AddAssemblyReference(argumentType);
        }
    }

    /// <inheritdoc/>
    public void AddMetadataReference(MetadataReference reference)
    {
        Options.MetadataReferences.Add(reference);
    }

    /// <inheritdoc/>
    public void AddUsing(string namespaceName)
    {
        Options.DefaultUsings.Add(namespaceName);
    }

    /// <summary>
    /// Устанавливает базовый тип шаблона (по его имени в C#) и добавляет ссылку на его сборку.
    /// </summary>
    /// <param name="type">Тип</param>
    public void Inherits(Type type)
    {
        Options.Inherits = RenderTypeName(type);
        AddAssemblyReference(type);
    }

    /// <summary>
    /// Имя типа в виде C#: вложенные типы через точку, обобщённые — с аргументами в угловых скобках.
    /// </summary>
    private static string RenderTypeName(Type type)
    {
        var name = (type.IsGenericType ? type.GetGenericTypeDefinition() : type).FullName!.Replace('+', '.');

        if (!type.IsGenericType)
        {
            return name;
        }

        return name.Substring(0, name.IndexOf('`'))
            + "<" + string.Join(", ", type.GenericTypeArguments.Select(RenderTypeName)) + ">";
    }
}
