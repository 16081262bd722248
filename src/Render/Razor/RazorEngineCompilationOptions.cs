using System.Collections.Generic;
using System.Reflection;
using Microsoft.CodeAnalysis;

namespace Briraria.Platform.PrintService.Render.Razor;

/// <summary>
/// Параметры компиляции razor-шаблона.
/// </summary>
public class RazorEngineCompilationOptions
{
    /// <summary>
    /// Сборки, на которые ссылается компилируемый шаблон.
    /// </summary>
    public HashSet<Assembly> ReferencedAssemblies { get; set; } = new()
    {
        typeof(object).Assembly,
        Assembly.Load(new AssemblyName("System.Runtime")),
        Assembly.Load(new AssemblyName("netstandard")),
        Assembly.Load(new AssemblyName("System.Linq")),
        Assembly.Load(new AssemblyName("System.Linq.Expressions")),
        Assembly.Load(new AssemblyName("System.Collections")),
        Assembly.Load(new AssemblyName("Microsoft.CSharp")),
        typeof(RazorEngineTemplateBase).Assembly
    };

    /// <summary>
    /// Дополнительные ссылки рослин для компилятора.
    /// </summary>
    public HashSet<MetadataReference> MetadataReferences { get; set; } = new();

    /// <summary>
    /// Пространства имён, импортируемые в шаблон.
    /// </summary>
    public HashSet<string> DefaultUsings { get; set; } = new()
    {
        "System",
        "System.Linq",
        "System.Collections.Generic",
        "System.Threading.Tasks"
    };

    /// <summary>
    /// Полное имя базового типа шаблона.
    /// </summary>
    public string Inherits { get; set; } = typeof(RazorEngineTemplateBase).FullName;

    /// <summary>
    /// Пространство имён класса шаблона.
    /// </summary>
    public string TemplateNamespace { get; set; } = "TemplateNamespace";

    /// <summary>
    /// Имя файла шаблона для диагностики; пустое — случайное имя.
    /// </summary>
    public string TemplateFilename { get; set; } = "";
}
