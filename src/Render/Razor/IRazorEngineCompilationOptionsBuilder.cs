using System;
using Briraria.Platform.PrintService.Render.Data.Model;
using Microsoft.CodeAnalysis;

#nullable enable

namespace Briraria.Platform.PrintService.Render.Razor;

/// <summary>
/// Включает возможность контролировать параметры компиляции
/// </summary>
public interface IRazorEngineCompilationOptionsBuilder
{
    /// <summary>
    /// Compilation options collected by this builder; the other methods add assembly references,
    /// metadata references, namespace imports and the template's base type.
    /// </summary>
    RazorEngineCompilationOptions Options { get; set; }
    
    /// <summary>
    /// Добавляет необходимую для компилятора ссылку на сборку по её имени
    /// </summary>
    /// <param name="assemblyName">Имя сборки</param>
    void AddAssemblyReferenceByName(string assemblyName);
    
    /// <summary>
    /// Добавляет необходимую для компилятора ссылку на сборку
    /// </summary>
    /// <param name="assembly">Сборка</param>
    void AddAssemblyReference(System.Reflection.Assembly assembly);
    
    /// <summary>
    /// Добавляет необходимую для компилятора ссылку на сборку
    /// </summary>
    /// <param name="type">Тип, сборка которого будет импортироваться</param>
    void AddAssemblyReference(Type type);
    
    /// <summary>
    /// Добавляет ссылку в метаинформацию для компилятора
    /// </summary>
    /// <param name="reference">Ссылка рослин</param>
    void AddMetadataReference(MetadataReference reference);

    /// <summary>
    /// Добавляет пространство имён в импорт компилятора
    /// </summary>
    /// <param name="namespaceName">Пространство имён</param>
    void AddUsing(string namespaceName);
    
    /// <summary>
    /// Устанавливает базовый тип шаблона, который выполняется в компиляторе
    /// </summary>
    /// <param name="type">Тип</param>
    void Inherits(Type type);
}
