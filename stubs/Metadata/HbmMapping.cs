// Замена кода платформы Briraria.Platform.Metadata: отображение сущностей в стиле hbm (NHibernate),
// строится по модели EF Core (см. HbmModelBuilder).
namespace Briraria.Platform.Metadata;

/// <summary>
/// Корень отображения.
/// </summary>
public class HbmModel
{
    public HbmMapping[] hibernatemapping { get; set; }
}

/// <summary>
/// Отображение: сущности и перечисления.
/// </summary>
public class HbmMapping
{
    public IEntityMapping[] Entities { get; set; }

    public HbmEnum[] Enums { get; set; }
}

/// <summary>
/// Отображение сущности.
/// </summary>
public interface IEntityMapping
{
    /// <summary>
    /// Имя сущности (имя класса без пространства имен).
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Множественное имя (имя набора сущностей в контексте).
    /// </summary>
    string PluralName { get; }

    /// <summary>
    /// Свойства сущности, кроме ключа.
    /// </summary>
    IEnumerable<IEntityPropertyMapping> Properties { get; }

    /// <summary>
    /// Все элементы отображения, в том числе ключ (<see cref="HbmId"/> или <see cref="HbmCompositeId"/>).
    /// </summary>
    IEnumerable<object> Children { get; }
}

/// <summary>
/// Отображение класса сущности.
/// </summary>
public class HbmClass : IEntityMapping
{
    public string Name { get; set; }

    public string PluralName { get; set; }

    public IEnumerable<IEntityPropertyMapping> Properties { get; set; }

    public IEnumerable<object> Children { get; set; }
}

/// <summary>
/// Свойство сущности.
/// </summary>
public interface IEntityPropertyMapping
{
    string Name { get; }
}

/// <summary>
/// Доступ к свойству через API.
/// </summary>
[Flags]
public enum HbmPropertyApiAccess
{
    Read = 1
}

/// <summary>
/// Свойство с доступом через API.
/// </summary>
public interface IApiAccessibleProperty
{
    HbmPropertyApiAccess ApiAccess { get; }
}

/// <summary>
/// Связь с другой сущностью.
/// </summary>
public interface IRelationship
{
    /// <summary>
    /// Полное имя класса связанной сущности.
    /// </summary>
    string Class { get; }
}

/// <summary>
/// Тип свойства.
/// </summary>
public class HbmType
{
    public string name { get; set; }
}

/// <summary>
/// Столбец.
/// </summary>
public class HbmColumn
{
    public string name { get; set; }
}

/// <summary>
/// Ключ из одного свойства.
/// </summary>
public class HbmId
{
    public string Name { get; set; }

    public HbmType Type { get; set; }
}

/// <summary>
/// Составной ключ.
/// </summary>
public class HbmCompositeId
{
    public IEnumerable<object> Children { get; set; }
}

/// <summary>
/// Свойство составного ключа.
/// </summary>
public class HbmKeyProperty
{
    public string Name { get; set; }

    public HbmType Type { get; set; }
}

/// <summary>
/// Скалярное свойство.
/// </summary>
public class HbmProperty : IEntityPropertyMapping, IApiAccessibleProperty
{
    public string Name { get; set; }

    public HbmType Type { get; set; }

    public bool Mapped { get; set; }

    public IEnumerable<HbmColumn> Columns { get; set; }

    public HbmPropertyApiAccess ApiAccess { get; set; }
}

/// <summary>
/// Ссылка на одну сущность.
/// </summary>
public class HbmManyToOne : IEntityPropertyMapping, IApiAccessibleProperty, IRelationship
{
    public string Name { get; set; }

    public string Class { get; set; }

    /// <summary>
    /// Столбцы внешнего ключа.
    /// </summary>
    public IEnumerable<HbmColumn> Columns { get; set; }

    public HbmPropertyApiAccess ApiAccess { get; set; }
}

/// <summary>
/// Коллекция связанных сущностей.
/// </summary>
public class HbmSet : IEntityPropertyMapping, IApiAccessibleProperty
{
    public string Name { get; set; }

    /// <summary>
    /// Связь элементов коллекции (<see cref="HbmOneToMany"/>).
    /// </summary>
    public object ElementRelationship { get; set; }

    public HbmPropertyApiAccess ApiAccess { get; set; }
}

/// <summary>
/// Связь "один ко многим" элементов коллекции.
/// </summary>
public class HbmOneToMany : IRelationship
{
    public string Class { get; set; }

    /// <summary>
    /// Свойство-дискриминатор полиморфной связи; null для обычной.
    /// </summary>
    public string discriminatorpropertyref { get; set; }
}

/// <summary>
/// Перечисление.
/// </summary>
public class HbmEnum
{
    public string Name { get; set; }

    /// <summary>
    /// Значения (<see cref="HbmValue"/>).
    /// </summary>
    public IEnumerable<object> Children { get; set; }
}

/// <summary>
/// Значение перечисления.
/// </summary>
public class HbmValue
{
    /// <summary>
    /// Имя значения.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Хранимое значение.
    /// </summary>
    public string value1 { get; set; }
}
