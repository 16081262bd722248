using Briraria.Platform.PrintService.Requisites.Models;
using Briraria.Platform.PrintService.Requisites.Utils;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Platform.PrintService.Requisites;

/// <summary>
/// Провайдер, поставляющий данные привязки для определенной модели.
/// </summary>
public interface IBindingDataProvider
{
    /// <summary>
    /// Имена доступных моделей, которые поддерживает данный провайдер учтанавливая <see cref="BindingData"/> 
    /// </summary>
    IReadOnlyList<string> ModelTypeNames { get; }

    /// <summary>
    /// Получает данные привязки для модели с заголовком <paramref name="modelType"/> и доп. параметры привязки <see cref="ExtendedModel"/>
    /// </summary>
    /// <param name="modelType">Заголовок модели</param>
    /// <param name="cancellationToken">Токен отмены</param>
    Task<(BindingData? RootBindingData, ExtendedModel[] UnclaimedStaticModels)> GetRequisitesAsync(string modelType,
        CancellationToken cancellationToken = default);
}
