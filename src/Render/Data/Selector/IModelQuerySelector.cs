using System;
using System.Linq;
using System.Threading.Tasks;
using Briraria.Platform.PrintService.Render.Data.Filter;
using Briraria.Platform.PrintService.Requisites.Models;
using Briraria.Platform.Storage;

#nullable enable

namespace Briraria.Platform.PrintService.Render.Data.Selector;

/// <summary>
/// Builds queries for one kind of ModelsFilter, the type in SupportedModelsFilterType, which the
/// factory picks by filter type name.
/// </summary>
public interface IModelQuerySelector
{
    /// <summary>
    /// Тип фильтра для выборки моделей, которые понимает данный селектор запросов <see cref="ModelsFilter.TypeName"/>
    /// </summary>
    Type SupportedModelsFilterType { get; }

    /// <summary>
    /// Строит запрос выборки объектов для указанного типа <paramref name="modelName"/> по фильтру <paramref name="filter"/>
    /// </summary>
    /// <param name="modelName">Имя модели, к которой будет применятться фильтр</param>
    /// <param name="filter">Фильтр для выборки объектов</param>
    IQueryable<IKeyedEntity> BuildQuery(string modelName, ModelsFilter filter);
    
    /// <summary>
    /// Checks whether any object of the model matches the filter.
    /// </summary>
    Task<bool> AnyAsync(string modelName, ModelsFilter filter);

    /// <summary>
    /// Narrows an existing root query by the filter and returns the narrowed query; rootModelInfo
    /// describes the root model.
    /// </summary>
    IQueryable<TKeyedEntity> ApplyFilterToRootQuery<TKeyedEntity>(IDbContext db,
        ModelsFilter filter,
        IQueryable<TKeyedEntity> toModify,
        Requisites.Models.Model rootModelInfo) where TKeyedEntity : class, IKeyedEntity;
}
