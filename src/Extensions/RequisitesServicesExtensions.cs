using Briraria.Platform.PrintService.Render.Data;
using Briraria.Platform.PrintService.Requisites;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Platform.PrintService.Extensions;

public static class RequisitesServicesExtensions
{
    /// <summary>
    /// Регистрирует службы реквизитов (данных привязки моделей): менеджер реквизитов (на область: первая
    /// инициализация закрепляет экземпляр за типом модели), поставщик данных привязки, транслятор типов
    /// отображения, параметры генерации (секция <see cref="RequisitesGenerationOptions"/>), кэш, адаптер
    /// целевой базы и провайдер кастомизации привязки.
    /// </summary>
    public static IServiceCollection AddRequisitesServices(this IServiceCollection services, IConfiguration configuration)
    {
        services.Configure<RequisitesGenerationOptions>(configuration.GetSection(nameof(RequisitesGenerationOptions)));
        services.AddLazyCache();
        services.AddSingleton<IHbmTypeTranslator, HbmTypeTranslator>();
        services.AddScoped<ITargetDbAdapter, TargetDbAdapter>();
        services.AddScoped<IBindingCustomizationProvider, BindingCustomizationProvider>();
        services.AddScoped<IBindingDataProvider, DefaultBindingDataProvider>();
        services.AddScoped<IRequisitesManager, RequisitesManager>();
        return services;
    }
}
