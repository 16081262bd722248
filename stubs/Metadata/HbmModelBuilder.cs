// Замена кода платформы Briraria.Platform.Metadata: отображение сущностей в стиле hbm, построенное
// по модели EF Core контекста.
using System.Runtime.CompilerServices;
using Briraria.Platform.Storage;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;

namespace Briraria.Platform.Metadata;

public static class HbmModelBuilder
{
    private static readonly ConditionalWeakTable<IModel, HbmModel> Cache = new();

    /// <summary>
    /// Отображение сущностей контекста, реализующих <see cref="IKeyedEntity"/>: ключ (<see cref="HbmId"/>),
    /// скалярные свойства (<see cref="HbmProperty"/>), ссылки (<see cref="HbmManyToOne"/>), коллекции
    /// (<see cref="HbmSet"/> с <see cref="HbmOneToMany"/>; коллекция иерархии с дискриминатором полиморфна)
    /// и перечисления, используемые свойствами. Наследники иерархии описывает ее корень.
    /// </summary>
    public static HbmModel GetHbmModel(this IDbContext db)
    {
        ArgumentNullException.ThrowIfNull(db);
        return Cache.GetValue(db.Model, model => Build(model, db.GetType()));
    }

    private static HbmModel Build(IModel model, Type contextType)
    {
        var entityTypes = model.GetEntityTypes()
            .Where(e => !e.IsOwned() && e.BaseType == null && e.FindPrimaryKey() != null && typeof(IKeyedEntity).IsAssignableFrom(e.ClrType))
            .ToArray();

        var entities = entityTypes.Select(e => (IEntityMapping)BuildEntity(e, contextType)).ToArray();

        var enums = entityTypes
            .SelectMany(e => e.GetProperties())
            .Select(p => Nullable.GetUnderlyingType(p.ClrType) ?? p.ClrType)
            .Where(t => t.IsEnum)
            .Distinct()
            .Select(t => new HbmEnum
            {
                Name = t.Name,
                Children = Enum.GetValues(t).Cast<object>()
                    .Select(v => (object)new HbmValue { Name = Enum.GetName(t, v), value1 = Convert.ToInt64(v).ToString() })
                    .ToArray(),
            })
            .ToArray();

        return new HbmModel { hibernatemapping = [new HbmMapping { Entities = entities, Enums = enums }] };
    }

    private static HbmClass BuildEntity(IEntityType entityType, Type contextType)
    {
        var keyProperties = entityType.FindPrimaryKey()!.Properties;
        object id = keyProperties.Count == 1
            ? new HbmId { Name = keyProperties[0].Name, Type = GetHbmType(keyProperties[0]) }
            : new HbmCompositeId
            {
                Children = keyProperties.Select(k => (object)new HbmKeyProperty { Name = k.Name, Type = GetHbmType(k) }).ToArray(),
            };

        var properties = new List<IEntityPropertyMapping>();
        properties.AddRange(entityType.GetProperties()
            .Where(p => !p.IsShadowProperty() && !keyProperties.Contains(p))
            .Select(p => new HbmProperty
            {
                Name = p.Name,
                Type = GetHbmType(p),
                Mapped = true,
                Columns = [new HbmColumn { name = p.GetColumnName() }],
                ApiAccess = HbmPropertyApiAccess.Read,
            }));
        foreach (var navigation in entityType.GetNavigations())
        {
            var targetClass = navigation.TargetEntityType.ClrType.AssemblyQualifiedName;
            properties.Add(navigation.IsCollection
                ? new HbmSet
                {
                    Name = navigation.Name,
                    ElementRelationship = new HbmOneToMany
                    {
                        Class = targetClass,
                        discriminatorpropertyref = navigation.TargetEntityType.FindDiscriminatorProperty()?.Name,
                    },
                    ApiAccess = HbmPropertyApiAccess.Read,
                }
                : new HbmManyToOne
                {
                    Name = navigation.Name,
                    Class = targetClass,
                    // Столбцы внешнего ключа есть только у зависимой стороны связи.
                    Columns = navigation.IsOnDependent
                        ? navigation.ForeignKey.Properties.Select(p => new HbmColumn { name = p.GetColumnName() }).ToArray()
                        : [],
                    ApiAccess = HbmPropertyApiAccess.Read,
                });
        }

        return new HbmClass
        {
            Name = entityType.ClrType.Name,
            PluralName = contextType.GetProperties()
                             .FirstOrDefault(p => p.PropertyType == typeof(DbSet<>).MakeGenericType(entityType.ClrType))?.Name
                         ?? entityType.GetTableName(),
            Properties = properties,
            Children = new object[] { id }.Concat(properties).ToArray(),
        };
    }

    /// <summary>
    /// Тип свойства: полное имя типа CLR ("System.Int64"), для даты без времени (тип столбца date) - "Date";
    /// "?" в конце - свойство допускает null. Для перечисления - полное имя перечисления.
    /// </summary>
    private static HbmType GetHbmType(IProperty property)
    {
        var type = Nullable.GetUnderlyingType(property.ClrType) ?? property.ClrType;
        if (type.IsEnum)
        {
            return new HbmType { name = type.FullName };
        }
        var name = type == typeof(DateTime) && string.Equals(property.GetColumnType(), "date", StringComparison.OrdinalIgnoreCase)
            ? "Date"
            : type.FullName;
        return new HbmType { name = property.IsNullable ? name + "?" : name };
    }
}
