using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

#nullable enable

namespace Briraria.Platform.PrintService.Template.Provider;

/// <summary>
/// Шаблон для печати сгенерированный конструктором
/// </summary>
public interface IPrintTemplate : ICloneable 
{
    /// <summary>
    /// Уникальный идентификатор в бд
    /// </summary>
    long Id { get; }
    
    /// <summary>
    /// Имя шаблона
    /// </summary>
    string Name { get; set; }
    
    /// <summary>
    /// Дата обновления файла на момент формирования контекста модели 
    /// </summary>
    string? Version { get; set; }
    
    /// <summary>
    /// Последней редактировалась
    /// </summary>
    DateTime? UpdatedAt { get; set; }
    
    /// <summary>
    /// Способ отображения ПФ. По-умолчанию <see cref="DefaultPrintKind"/>
    /// </summary>
    string? Extension { get; set; }

    /// <summary>
    /// Флаг загрузки содержимого шаблона
    /// </summary>
    bool ContentLoaded { get; }

    /// <summary>
    /// Получение потока шаблона 
    /// </summary>
    /// <param name="cancellationToken">Токен отмены</param>
    /// <returns>Поток шаблона</returns>
    Task<Stream> GetContentsAsync(CancellationToken cancellationToken = default);
}
