using System;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Platform.PrintService.Requisites.Models;
using Briraria.Platform.PrintService.Requisites.Utils;
using Microsoft.Extensions.DependencyInjection;

#nullable enable

namespace Briraria.Platform.PrintService.Requisites;

/// <summary>
/// Провайдер кастомизации привязки без собственных кастомизаций: данные привязки строятся только по
/// отображению базы. Имя модели берётся из данных привязки менеджера реквизитов.
/// </summary>
public class BindingCustomizationProvider : IBindingCustomizationProvider
{
    private readonly IServiceProvider _serviceProvider;

    /// <param name="serviceProvider">
    /// Службы области: менеджер реквизитов берётся при вызове, так как он сам (через поставщика данных
    /// привязки) зависит от этого провайдера.
    /// </param>
    public BindingCustomizationProvider(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
    }

    /// <inheritdoc/>
    public int Order { get; set; }

    /// <inheritdoc/>
    public Task<BindingDataCustomization[]> GetBindingCustomizationAsync(string type, CancellationToken cancellationToken = default) =>
        Task.FromResult(Array.Empty<BindingDataCustomization>());

    /// <summary>
    /// Заголовок модели по пути: для "Модель" - заголовок модели, для "Модель.Свойство" - заголовок модели,
    /// на которую ссылается объектное свойство (иначе заголовок свойства). Null, если путь не найден в
    /// данных привязки (менеджер реквизитов ещё не инициализирован или пути нет).
    /// </summary>
    /// <inheritdoc/>
    public string? GetModelName(string modelId, bool multiple = false)
    {
        var requisitesManager = _serviceProvider.GetRequiredService<IRequisitesManager>();

        if (!requisitesManager.TryGetDataPathRequisites(modelId, out var requisites) || requisites == null)
        {
            return null;
        }

        var (model, props) = requisites.Value;
        if (props == null || props.Length == 0)
        {
            return model.Title;
        }

        var last = props[^1];
        return last.Type == PropertyType.Object && requisitesManager.TryGetModelInfo(last.ObjectId, out var target)
            ? target.Title
            : last.Title;
    }
}
