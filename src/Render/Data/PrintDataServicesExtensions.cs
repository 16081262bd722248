using Briraria.Platform.PrintService.Render.Data.Model.Builder;
using Briraria.Platform.PrintService.Render.Data.Selector;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Platform.PrintService.Render.Data;

public static class PrintDataServicesExtensions
{
    /// <summary>
    /// Регистрирует службы построения модели данных печати: построитель модели (по ключу
    /// <see cref="DefaultDataModelBuilder.IdConst"/>), загрузчик сущностей, селекторы запросов по фильтрам
    /// и их фабрику, фабрику вспомогательных загрузчиков и обработчик полиморфных полей.
    /// <para>Адаптер целевой базы (<see cref="ITargetDbAdapter"/>), адаптер контекста (<see cref="IMiddlewareContextAdapter"/>),
    /// фабрика контекстов запросов и провайдер настроек привязки регистрируются отдельно.</para>
    /// </summary>
    public static IServiceCollection AddPrintDataServices(this IServiceCollection services) => services
        .AddKeyedScoped<IDataModelBuilder, DefaultDataModelBuilder>(DefaultDataModelBuilder.IdConst)
        .AddScoped<IKeyedEntityLoader, DefaultKeyedEntityLoader>()
        .AddScoped<IModelQuerySelector, IdsCollectionQuerySelector>()
        .AddScoped<IModelQuerySelectorFactory, ModelQuerySelectorFactory>()
        .AddScoped<IDataLoaderFactory, DefaultDataLoaderFactory>()
        .AddScoped<IPolymorphComponentHandler, DefaultPolymorphComponentHandler>();
}
