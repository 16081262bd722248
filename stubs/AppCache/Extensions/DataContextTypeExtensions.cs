// Замена кода платформы Briraria.Platform.AppCache.Extensions: основной интерфейс сущности в контексте данных.
using Briraria.Platform.Storage;

namespace Briraria.Platform.AppCache.Extensions;

public static class DataContextTypeExtensions
{
    /// <summary>
    /// Тип, которым сущности <paramref name="entityType"/> запрашиваются из контекста данных: интерфейс
    /// сущности, производный от <see cref="IKeyedEntity"/>, если класс его реализует, иначе сам класс.
    /// </summary>
    public static Type GetDataContextMainInterface(this Type entityType)
        => entityType.GetInterfaces()
               .FirstOrDefault(i => i != typeof(IKeyedEntity) && typeof(IKeyedEntity).IsAssignableFrom(i))
           ?? entityType;
}
