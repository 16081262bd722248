using Briraria.Platform.PrintService.Requisites.Utils;
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Platform.PrintService.Requisites.Models;
/// <summary>
/// Часть поставщика кастомизации привязки <see cref="IBindingCustomizationProvider"/>. 
/// Поставляет определенную часть данных привязки <see cref="BindingDataCustomization"/> для модели.
/// </summary>
public interface IBindingCustomizationProviderPart
{
    /// <summary>
    /// Порядок применения кастомизации
    /// </summary>
    int Order { get; set; }

    /// <summary>
    /// Получает кастомизацию прав, если таковая будт выявлена в указанной модели.
    /// </summary>
    /// <param name="type">Тип модели в которой необходимо найти кастомизации данных привязки</param>
    /// <returns>Кастомизации свойств <see cref="BindingDataCustomization"/> если таковые были выявлены, null в ином случае</returns>
    Task<BindingDataCustomization[]> GetBindingCustomizationAsync(string type, CancellationToken cancellationToken = default);
}
