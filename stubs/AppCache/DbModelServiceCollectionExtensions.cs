// Замена кода платформы Briraria.Platform.AppCache: регистрация модели базы данных.
using Briraria.Platform.AppCache.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Platform.AppCache;

public static class DbModelServiceCollectionExtensions
{
    /// <summary>
    /// Регистрирует <see cref="DbModel"/> (один на приложение), построенную по модели контекста <typeparamref name="TDbContext"/>.
    /// </summary>
    public static IServiceCollection AddDbModel<TDbContext>(this IServiceCollection services)
        where TDbContext : DbContext
        => services.AddSingleton(sp =>
        {
            using var scope = sp.CreateScope();
            return new DbModel(scope.ServiceProvider.GetRequiredService<TDbContext>().Model);
        });
}
