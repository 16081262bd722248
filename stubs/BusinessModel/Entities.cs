// Замена бизнес-модели целевой базы платформы: небольшая модель заказов (заказы, покупатели, строки
// заказов) и пользователи.
using System.ComponentModel.DataAnnotations.Schema;
using Briraria.Platform.Storage;

namespace Briraria.Platform.BusinessModel;

/// <summary>
/// Состояние заказа.
/// </summary>
public enum OrderStatus
{
    New = 0,
    Paid = 1,
    Shipped = 2,
    Cancelled = 3
}

/// <summary>
/// Покупатель.
/// </summary>
public class Customer : KeyedEntity, ICustomer
{
    public string Name { get; set; }

    public string? Phone { get; set; }

    public ICollection<Order> Orders { get; set; } = new List<Order>();
}

/// <summary>
/// Заказ.
/// </summary>
public class Order : KeyedEntity, IOrder
{
    public string Number { get; set; }

    /// <summary>
    /// Дата заказа (без времени).
    /// </summary>
    [Column(TypeName = "date")]
    public DateTime Date { get; set; }

    public decimal Amount { get; set; }

    public OrderStatus Status { get; set; }

    public bool IsUrgent { get; set; }

    public DateTime? ShippedAt { get; set; }

    public string? Comment { get; set; }

    public long CustomerId { get; set; }

    public Customer Customer { get; set; }

    public ICollection<OrderLine> Lines { get; set; } = new List<OrderLine>();
}

/// <summary>
/// Строка заказа.
/// </summary>
public class OrderLine : KeyedEntity, IOrderLine
{
    public string Product { get; set; }

    public int Quantity { get; set; }

    public decimal Price { get; set; }

    public long OrderId { get; set; }

    public Order Order { get; set; }
}

/// <summary>
/// Пользователь платформы.
/// </summary>
public class User : KeyedEntity, IUser
{
    public string Name { get; set; }

    /// <summary>
    /// Часовой пояс пользователя (идентификатор, например "Europe/Moscow"); null - часовой пояс сервера.
    /// </summary>
    public string? TimeZone { get; set; }
}

// Интерфейсы сущностей, которыми типизирует элементы созданный код шаблонов (I{Модель}).
public interface ICustomer : IKeyedEntity;

public interface IOrder : IKeyedEntity;

public interface IOrderLine : IKeyedEntity;

public interface IUser : IKeyedEntity;
