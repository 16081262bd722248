using System;
using System.Threading;
using System.Threading.Tasks;

#nullable enable

namespace Briraria.Platform.PrintService.Render.Razor;

/// <summary>
/// Кастомный интерфейс для рендера razor, в последующем возможно отойти от дотнетовского раздора, если так, то интерфейс поможет. 
/// </summary>
public interface IRazorEngine
{
    /// <summary>
    /// Компилирует razor представление в шаблон, представленность зависит от реализации интерфейса.
    /// Как пример возможно представить шаблон в виде cs класса 
    /// </summary>
    /// <param name="content">Файл razor-шаблона</param>
    /// <param name="builderAction">настройка исполнителя</param>
    IRazorEngineCompiledTemplate Compile(string content, Action<IRazorEngineCompilationOptionsBuilder>? builderAction = null);

    /// <summary>
    /// Компилирует razor представление в шаблон, представленность зависит от реализации интерфейса.
    /// Как пример возможно представить шаблон в виде cs класса 
    /// </summary>
    /// <param name="content">Файл razor-шаблона</param>
    /// <param name="builderAction">настройка исполнителя</param>
    /// <param name="ct">Токен отмены</param>
    Task<IRazorEngineCompiledTemplate> CompileAsync(string content,
        Action<IRazorEngineCompilationOptionsBuilder>? builderAction = null, CancellationToken ct = default);
}
