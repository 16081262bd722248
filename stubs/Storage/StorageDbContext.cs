// Замена кода платформы Briraria.Platform.Storage: база данных платформы на EF Core поверх SQLite
// (печатные формы с содержимым шаблонов, пользователи и целевая бизнес-модель).
using System.Linq.Expressions;
using System.Reflection;
using Briraria.Platform.BusinessModel;
using Briraria.Platform.PrintForm.Model;
using Briraria.Platform.Storage.Blob;
using Briraria.Platform.Storage.EntityFrameworkCore.TvpOperations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace Briraria.Platform.Storage;

/// <summary>
/// Контекст базы данных платформы. Имена наборов сущностей - множественные имена моделей и имена таблиц.
/// </summary>
public class StorageDbContext : DbContext, IDbContext, IPrintFormDataContext
{
    private static readonly MethodInfo FindCollectionOfMethod = typeof(StorageDbContext)
        .GetMethod(nameof(FindCollectionOf), BindingFlags.Instance | BindingFlags.NonPublic)!;

    public StorageDbContext(DbContextOptions<StorageDbContext> options)
        : base(options)
    {
    }

    /// <summary>
    /// Заказы.
    /// </summary>
    public DbSet<Order> Orders { get; set; }

    /// <summary>
    /// Строки заказов.
    /// </summary>
    public DbSet<OrderLine> OrderLines { get; set; }

    /// <summary>
    /// Оплаты заказов.
    /// </summary>
    public DbSet<Payment> Payments { get; set; }

    /// <summary>
    /// Покупатели.
    /// </summary>
    public DbSet<Customer> Customers { get; set; }

    /// <summary>
    /// Пользователи.
    /// </summary>
    public DbSet<User> Users { get; set; }

    /// <summary>
    /// Печатные формы.
    /// </summary>
    public DbSet<PrintFormRecord> PrintForms { get; set; }

    /// <summary>
    /// Содержимое файлов.
    /// </summary>
    public DbSet<BlobRecord> Blobs { get; set; }

    /// <inheritdoc/>
    IQueryable<IPrintForm> IPrintFormDataContext.PrintForms => PrintForms;

    /// <inheritdoc/>
    /// <exception cref="InvalidOperationException">Модели нет в контексте.</exception>
    public IQueryable<IKeyedEntity> FindCollection(string model, long[] ids)
    {
        ArgumentNullException.ThrowIfNull(model);
        ArgumentNullException.ThrowIfNull(ids);
        var entityType = Model.GetEntityTypes()
            .FirstOrDefault(e => typeof(IKeyedEntity).IsAssignableFrom(e.ClrType) && e.BaseType == null
                && (string.Equals(e.ClrType.Name, model, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(e.GetTableName(), model, StringComparison.OrdinalIgnoreCase)))
            ?? throw new InvalidOperationException($"Модель {model} не найдена в контексте данных.");
        var key = entityType.FindPrimaryKey()!.Properties.Single();
        return (IQueryable<IKeyedEntity>)FindCollectionOfMethod.MakeGenericMethod(entityType.ClrType)
            .Invoke(this, [key.Name, ids])!;
    }

    private IQueryable<IKeyedEntity> FindCollectionOf<TEntity>(string keyName, long[] ids)
        where TEntity : class, IKeyedEntity
        => Set<TEntity>().Where(e => ids.Contains(EF.Property<long>(e, keyName)));

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // Строки табличного параметра (см. TvpOperations.Extensions.AsQueryable): таблицы нет,
        // строки получаются запросом.
        modelBuilder.Entity<KeyRecord<long>>().HasNoKey().ToView(null);
        modelBuilder.Entity<Order>().HasOne(o => o.Customer).WithMany(c => c.Orders).HasForeignKey(o => o.CustomerId);
        modelBuilder.Entity<OrderLine>().HasOne(l => l.Order).WithMany(o => o.Lines).HasForeignKey(l => l.OrderId);
        modelBuilder.Entity<Order>().HasMany(o => o.Payments).WithOne().HasForeignKey(p => p.OrderId);
        modelBuilder.Entity<Payment>().HasDiscriminator(p => p.Kind).HasValue<CardPayment>("Card").HasValue<CashPayment>("Cash");
        // Дата и время хранятся в UTC, как в базе платформы: читаются с DateTimeKind.Utc, чтобы печать
        // переводила их в часовой пояс пользователя; даты без времени (тип столбца date) - как есть.
        foreach (var property in modelBuilder.Model.GetEntityTypes().SelectMany(e => e.GetProperties())
                     .Where(p => (Nullable.GetUnderlyingType(p.ClrType) ?? p.ClrType) == typeof(DateTime) && p.GetColumnType() != "date"))
            property.SetValueConverter(new ValueConverter<DateTime, DateTime>(v => v, v => DateTime.SpecifyKind(v, DateTimeKind.Utc)));
    }
}
