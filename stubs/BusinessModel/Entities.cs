// Замена бизнес-модели целевой базы платформы: небольшая модель заказов (заказы, покупатели, строки
// заказов, полиморфные оплаты) и пользователи.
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

    IEnumerable<IOrder> ICustomer.Orders => Orders;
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

    /// <summary>
    /// Оплаты заказа: полиморфная связь (оплаты разных видов в одной таблице).
    /// </summary>
    public ICollection<Payment> Payments { get; set; } = new List<Payment>();

    ICustomer IOrder.Customer => Customer;

    IEnumerable<IOrderLine> IOrder.Lines => Lines;

    IEnumerable<IPayment> IOrder.Payments => Payments;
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

    IOrder IOrderLine.Order => Order;
}

/// <summary>
/// Оплата заказа. Вид оплаты <see cref="Kind"/> - дискриминатор: строка таблицы становится оплатой картой
/// или наличными.
/// </summary>
public abstract class Payment : KeyedEntity, IPayment
{
    public string Kind { get; set; }

    public decimal Amount { get; set; }

    public long OrderId { get; set; }
}

/// <summary>
/// Оплата картой.
/// </summary>
public class CardPayment : Payment;

/// <summary>
/// Оплата наличными.
/// </summary>
public class CashPayment : Payment;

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
public interface ICustomer : IKeyedEntity
{
    string Name { get; }
    string? Phone { get; }
    IEnumerable<IOrder> Orders { get; }
}

public interface IOrder : IKeyedEntity
{
    string Number { get; }
    DateTime Date { get; }
    decimal Amount { get; }
    OrderStatus Status { get; }
    bool IsUrgent { get; }
    DateTime? ShippedAt { get; }
    string? Comment { get; }
    ICustomer Customer { get; }
    IEnumerable<IOrderLine> Lines { get; }
    IEnumerable<IPayment> Payments { get; }
}

public interface IOrderLine : IKeyedEntity
{
    string Product { get; }
    int Quantity { get; }
    decimal Price { get; }
    IOrder Order { get; }
}

public interface IPayment : IKeyedEntity
{
    string Kind { get; }
    decimal Amount { get; }
}

public interface IUser : IKeyedEntity
{
    string Name { get; }
    string? TimeZone { get; }
}
