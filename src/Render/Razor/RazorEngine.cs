/*
 * Compiles razor template text into a loadable template type. CompileCore applies the caller's
 * options callback and emits the assembly into memory. It loads the assembly into a new
 * TemplateAssemblyLoadContext and wraps the type TemplateNamespace.Template together with that
 * context. EmitTemplateAssembly prefixes the content with @using and @inherits directives,
 * generates C# with the Razor project engine and compiles it with Roslyn. It throws only for
 * Roslyn errors. CompileAsync runs the same work on the thread pool.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Platform.PrintService.Localization;
using Microsoft.AspNetCore.Razor.Language;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

#nullable enable

namespace Briraria.Platform.PrintService.Render.Razor;

/// <summary>
/// Компилирует razor-шаблон в C# (Razor.Language), затем в сборку (Roslyn), которая загружается
/// в собственный выгружаемый <see cref="TemplateAssemblyLoadContext"/>.
/// </summary>
public class RazorEngine : IRazorEngine
{
    /// <inheritdoc/>
    public IRazorEngineCompiledTemplate Compile(string content, Action<IRazorEngineCompilationOptionsBuilder>? builderAction = null)
    {
        return CompileCore(content, builderAction, CancellationToken.None);
    }

    /// <inheritdoc/>
    public Task<IRazorEngineCompiledTemplate> CompileAsync(string content,
        Action<IRazorEngineCompilationOptionsBuilder>? builderAction = null, CancellationToken ct = default)
    {
        // If ct is already cancelled, the task is cancelled without running. Otherwise ct still
        // reaches parsing and emitting.
        return Task.Run(() => CompileCore(content, builderAction, ct), ct);
    }

    private static IRazorEngineCompiledTemplate CompileCore(string content,
        Action<IRazorEngineCompilationOptionsBuilder>? builderAction, CancellationToken ct)
    {
        var builder = new RazorEngineCompilationOptionsBuilder();
        // The callback edits a fresh copy of the default options before they are used.
        builderAction?.Invoke(builder);
        var options = builder.Options;

        using var assemblyStream = new MemoryStream();
        EmitTemplateAssembly(content, options, assemblyStream, ct);
        // The stream is rewound so LoadFromStream reads the assembly from its first byte.
        assemblyStream.Position = 0;

        // Each compilation gets its own load context, which is passed on together with the
        // template type.
        var assemblyLoadContext = new TemplateAssemblyLoadContext();
        var assembly = assemblyLoadContext.LoadFromStream(assemblyStream);
        // The class name "Template" in TemplateNamespace has to match the namespace set for
        // generation. GetType returns null if that type is absent.
        var templateType = assembly.GetType(options.TemplateNamespace + ".Template");

        return new RazorEngineCompiledTemplate(templateType!, assemblyLoadContext);
    }

    /// <summary>
    /// Генерирует C# код шаблона и компилирует его в <paramref name="destination"/>.
    /// Диагностики Razor не фатальны: шаблон отклоняется только ошибками компиляции C#.
    /// </summary>
    private static void EmitTemplateAssembly(string content, RazorEngineCompilationOptions options, Stream destination,
        CancellationToken ct)
    {
        var text = new StringBuilder();
        foreach (var ns in options.DefaultUsings)
        {
            // For example, "System.Linq" becomes the line "@using System.Linq".
            text.Append("@using ").AppendLine(ns);
        }

        // @inherits sets the generated class's base type, which is RazorEngineTemplateBase unless
        // the builder changed it.
        text.Append("@inherits ").AppendLine(options.Inherits);
        text.Append(content);

        // SetNamespace places the generated class in the namespace that CompileCore later
        // searches.
        var projectEngine = RazorProjectEngine.Create(RazorConfiguration.Default, RazorProjectFileSystem.Create("."),
            b => b.SetNamespace(options.TemplateNamespace));

        // An empty name is replaced with a random one, so the source document always has a name.
        var fileName = string.IsNullOrEmpty(options.TemplateFilename)
            ? Path.GetRandomFileName()
            : options.TemplateFilename;
        // No imports or tag helpers are supplied.
        var codeDocument = projectEngine.Process(RazorSourceDocument.Create(text.ToString(), fileName), null,
            new List<RazorSourceDocument>(), new List<TagHelperDescriptor>());
        var generatedCode = codeDocument.GetCSharpDocument().GeneratedCode;

        // Assemblies become file references through their Location, followed by any extra Roslyn
        // references.
        var references = options.ReferencedAssemblies
            .Select(a => (MetadataReference)MetadataReference.CreateFromFile(a.Location))
            .Concat(options.MetadataReferences);

        // A random assembly name gives each compilation its own identity.
        var compilation = CSharpCompilation.Create(Path.GetRandomFileName(),
            new[] { CSharpSyntaxTree.ParseText(generatedCode, cancellationToken: ct) },
            references,
            new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));

        var result = compilation.Emit(destination, cancellationToken: ct);
        if (!result.Success)
        {
            // Only Error-severity diagnostics are listed; warnings never cause rejection.
            var errors = result.Diagnostics
                .Where(d => d.Severity == DiagnosticSeverity.Error)
                .Select(d => d.ToString());

            throw new RazorEngineException(Errors.ExceptionDuringTemplateCompilation + Environment.NewLine
                + string.Join(Environment.NewLine, errors));
        }
    }
}
