// Замена бизнес-модели целевой базы платформы: общий предок сущностей с ключом типа long.
using System.Collections.Concurrent;
using System.ComponentModel.DataAnnotations.Schema;
using System.Reflection;
using Briraria.Platform.Storage;

namespace Briraria.Platform.BusinessModel;

/// <summary>
/// Сущность с ключом <see cref="Id"/>; индексатор читает и пишет свойства CLR по имени.
/// </summary>
public abstract class KeyedEntity : IKeyedEntity
{
    private static readonly ConcurrentDictionary<(Type, string), PropertyInfo> Properties = new();

    /// <summary>
    /// Ключ сущности.
    /// </summary>
    public long Id { get; set; }

    /// <inheritdoc/>
    [NotMapped]
    public object this[string name]
    {
        get => GetProperty(name).GetValue(this);
        set => GetProperty(name).SetValue(this, value);
    }

    /// <inheritdoc/>
    [NotMapped]
    public IReadOnlyList<object> KeyValues => [Id];

    private PropertyInfo GetProperty(string name)
        => Properties.GetOrAdd((GetType(), name), static key =>
            key.Item1.GetProperty(key.Item2, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase)
            ?? throw new ArgumentException($"Свойство {key.Item2} не найдено в сущности {key.Item1.Name}.", nameof(name)));
}
