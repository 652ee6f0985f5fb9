namespace GarnonixGalrorix_Models.Constants;

/// <summary>
/// The order statuses that UpdateOrderStatusAsync accepts; the status select lists are built from All.
/// </summary>
public static class OrderStatus
{
    public const string Pending = "Pending";
    public const string Processing = "Processing";
    public const string Dispatched = "Dispatched";
    public const string Delivered = "Delivered";
    public const string Cancelled = "Cancelled";

    public static readonly string[] All = { Pending, Processing, Dispatched, Delivered, Cancelled };
}
