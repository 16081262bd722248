using System.Collections.Generic;
using System.Text.Json.Serialization;
using Briraria.Platform.Storage;

namespace Briraria.Platform.PrintService.Render.Data.Filter;

/// <summary>
/// Базовый фильтр выборки объектов корневой модели печати.
/// <para>Конкретный тип фильтра определяется по <see cref="TypeName"/> (см. <see cref="ModelsFilterConverter"/>),
/// а запрос по нему строит подходящий селектор запросов.</para>
/// </summary>
public abstract class ModelsFilter
{
    /// <summary>
    /// Имя типа фильтра (дискриминатор при сериализации).
    /// </summary>
    [JsonPropertyOrder(-1)]
    public string TypeName => GetType().Name;

    /// <summary>
    /// Упорядочивает загруженные объекты так, как того требует фильтр. По умолчанию порядок не меняется.
    /// </summary>
    /// <param name="entities">Загруженные объекты.</param>
    public virtual IEnumerable<IKeyedEntity> OrderByFilter(IEnumerable<IKeyedEntity> entities)
    {
        return entities;
    }
}
