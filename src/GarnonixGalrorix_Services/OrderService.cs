using System.Globalization;
using System.Linq.Expressions;
using System.Text.Json.Nodes;
using Microsoft.EntityFrameworkCore;
using GarnonixGalrorix_DataAccess;
using GarnonixGalrorix_Models.Constants;
using GarnonixGalrorix_Models.DTOs;
using GarnonixGalrorix_Models.Entities;
using GarnonixGalrorix_Services.Interfaces;

namespace GarnonixGalrorix_Services;

public class OrderService : IOrderService
{
    private static readonly string[] SortColumns = { "OrderDate", "OrderNumber", "TotalAmount", "PaymentStatus", "ApprovalStatus", "OrderStatus" };

    private static readonly Expression<Func<Order, OrderResponseDto>> ToResponse = o => new OrderResponseDto
    {
        OrderId = o.OrderId,
        OrderNumber = o.OrderNumber,
        OrderDate = o.OrderDate,
        CustomerName = o.User != null ? o.User.FullName : string.Empty,
        TotalAmount = o.TotalAmount,
        PaidAmount = o.PaidAmount,
        PendingAmount = o.PendingAmount,
        PaymentStatus = o.PaymentStatus,
        ApprovalStatus = o.ApprovalStatus,
        OrderStatus = o.OrderStatus,
        ProofFilePath = o.ProofFilePath
    };

    private readonly ApplicationDbContext _context;
    private readonly IConfiguration _configuration;
    private readonly IHostEnvironment _env;
    private readonly ILogger<OrderService> _logger;

    public OrderService(ApplicationDbContext context, IConfiguration configuration, IHostEnvironment env, ILogger<OrderService> logger)
    {
        _context = context;
        _configuration = configuration;
        _env = env;
        _logger = logger;
    }

    public async Task<(bool Success, string Message, PaginatedResultDto<OrderResponseDto>? Orders)> GetPaginatedOrdersAsync(Guid? userId, OrderFilterDto filter)
    {
        var query = _context.Orders.AsQueryable();
        if (userId.HasValue)
            query = query.Where(o => o.UserId == userId);
        if (!string.IsNullOrEmpty(filter.PaymentStatus))
            query = query.Where(o => o.PaymentStatus == filter.PaymentStatus);
        if (!string.IsNullOrEmpty(filter.ApprovalStatus))
            query = query.Where(o => o.ApprovalStatus == filter.ApprovalStatus);
        if (!string.IsNullOrWhiteSpace(filter.SearchTerm))
        {
            var term = filter.SearchTerm.Trim().ToLower();
            query = query.Where(o => o.OrderNumber.ToLower().Contains(term)
                || (o.User != null && o.User.FullName.ToLower().Contains(term)));
        }

        // Only the listed columns can be sorted on; anything else sorts by OrderDate.
        var column = SortColumns.Contains(filter.SortColumn) ? filter.SortColumn! : "OrderDate";
        query = string.Equals(filter.SortDirection, "asc", StringComparison.OrdinalIgnoreCase)
            ? query.OrderBy(o => EF.Property<object>(o, column))
            : query.OrderByDescending(o => EF.Property<object>(o, column));

        var result = new PaginatedResultDto<OrderResponseDto>
        {
            TotalCount = await query.CountAsync(),
            PageNumber = filter.PageNumber,
            PageSize = filter.PageSize,
            Items = await query.Skip((filter.PageNumber - 1) * filter.PageSize).Take(filter.PageSize).Select(ToResponse).ToListAsync()
        };
        return (true, "Orders retrieved successfully", result);
    }

    public async Task<(bool Success, string Message, List<OrderResponseDto>? Orders)> GetOldPendingApprovalOrdersAsync(int days)
    {
        var cutoff = DateTime.UtcNow.AddDays(-days);
        var orders = await _context.Orders
            .Where(o => o.ApprovalStatus == "Pending" && o.OrderDate < cutoff)
            .OrderBy(o => o.OrderDate)
            .Select(ToResponse)
            .ToListAsync();
        return (true, "Old pending orders retrieved successfully", orders);
    }

    public Task<(bool Success, string Message)> ApproveOrderAsync(Guid orderId, Guid approvedBy)
    {
        return DecideAsync(orderId, approvedBy, "Approved", null);
    }

    public async Task<(bool Success, string Message)> RejectOrderAsync(Guid orderId, Guid rejectedBy, string reason)
    {
        if (string.IsNullOrWhiteSpace(reason))
            return (false, "Rejection reason is required");
        return await DecideAsync(orderId, rejectedBy, "Rejected", reason.Trim());
    }

    // ApprovedBy and ApprovedDate record who decided on a pending order and when, for a rejection too.
    private async Task<(bool Success, string Message)> DecideAsync(Guid orderId, Guid decidedBy, string approvalStatus, string? reason)
    {
        var order = await _context.Orders.FindAsync(orderId);
        if (order == null)
            return (false, "Order not found");
        if (order.ApprovalStatus != "Pending")
            return (false, $"Order {order.OrderNumber} is already {order.ApprovalStatus.ToLower()}");

        order.ApprovalStatus = approvalStatus;
        order.ApprovedBy = decidedBy;
        order.ApprovedDate = DateTime.UtcNow;
        order.RejectionReason = reason;
        await _context.SaveChangesAsync();
        return (true, $"Order {order.OrderNumber} {approvalStatus.ToLower()} successfully");
    }

    public async Task<(bool Success, string Message)> UpdatePaymentStatusAsync(Guid orderId, string status, string? paymentId)
    {
        var order = await _context.Orders.FindAsync(orderId);
        if (order == null)
            return (false, "Order not found");

        order.PaymentStatus = status;
        if (paymentId != null)
            order.PaymentId = paymentId;
        order.PaymentDate = DateTime.UtcNow;
        if (status == "Completed")
        {
            order.PaidAmount = order.TotalAmount;
            order.PendingAmount = 0;
        }
        await _context.SaveChangesAsync();
        return (true, $"Payment status of order {order.OrderNumber} updated to {status}");
    }

    public async Task<(bool Success, string Message)> UpdateOrderStatusAsync(Guid orderId, string status)
    {
        if (!OrderStatus.All.Contains(status))
            return (false, "Invalid order status");
        var order = await _context.Orders.FindAsync(orderId);
        if (order == null)
            return (false, "Order not found");

        order.OrderStatus = status;
        await _context.SaveChangesAsync();
        return (true, $"Status of order {order.OrderNumber} updated to {status}");
    }

    public async Task<(bool Success, string Message)> UpdateOrderQuantitiesAsync(UpdateQuantityRequest request)
    {
        var order = await _context.Orders.FindAsync(request.OrderId);
        if (order == null)
            return (false, "Order not found");

        var cartArray = JsonNode.Parse(order.CartDetails ?? "[]")!.AsArray();
        var cart = cartArray.OfType<JsonObject>().ToList();
        foreach (var item in request.Items)
        {
            var line = cart.FirstOrDefault(i => Guid.TryParse(Field(i, "ProductId")?.ToString(), out var id) && id == item.ProductId);
            if (line == null)
                return (false, $"Product {item.ProductId} is not in this order");

            // As in the order details, a product missing from the catalogue has an MOQ of 1 and no maximum.
            var name = Field(line, "ProductName")?.ToString();
            var product = await _context.Products.FindAsync(item.ProductId);
            var moq = product?.MOQ ?? 1;
            if (item.Quantity < moq)
                return (false, $"Quantity of {name} must be at least {moq}");
            if (product?.MaxOrderQty is int max && item.Quantity > max)
                return (false, $"Quantity of {name} must not be above {max}");

            var price = Field(line, "Price")?.GetValue<decimal>() ?? 0;
            var discount = Field(line, "DiscountPercentage")?.GetValue<decimal>() ?? 0;
            line[Key(line, "Quantity")] = item.Quantity;
            line[Key(line, "TotalPrice")] = Math.Round(price * item.Quantity * (100 - discount) / 100, 2);
        }

        order.TotalAmount = cart.Sum(i => Field(i, "TotalPrice")?.GetValue<decimal>() ?? 0);
        order.PendingAmount = order.TotalAmount - order.PaidAmount;
        order.CartDetails = cartArray.ToJsonString();
        await _context.SaveChangesAsync();
        return (true, "Order quantities updated successfully");
    }

    // Cart JSON is written with PascalCase or camelCase keys; Key gives the one an item uses.
    private static string Key(JsonObject item, string name)
    {
        return item.ContainsKey(name) ? name : char.ToLowerInvariant(name[0]) + name[1..];
    }

    private static JsonNode? Field(JsonObject item, string name)
    {
        return item[Key(item, name)];
    }

    public Task<(bool Success, string Message)> ImportPaymentsFromCsvAsync(Stream stream, Guid importedBy)
    {
        // Columns: OrderNumber,Amount,PaymentId,PaymentDate
        return ImportCsvAsync(stream, importedBy, "payment(s)", (order, cells) =>
        {
            if (cells.Length < 4
                || !decimal.TryParse(cells[1], NumberStyles.Number, CultureInfo.InvariantCulture, out var amount)
                || !TryParseDate(cells[3], out var date))
                return false;

            order.PaidAmount += amount;
            order.PendingAmount = Math.Max(0, order.TotalAmount - order.PaidAmount);
            order.PaymentId = cells[2];
            order.PaymentDate = date;
            if (order.PendingAmount == 0)
                order.PaymentStatus = "Completed";
            return true;
        });
    }

    public Task<(bool Success, string Message)> ImportDeliveriesFromCsvAsync(Stream stream, Guid importedBy)
    {
        // Columns: OrderNumber,LRNumber,DeliveryDate
        return ImportCsvAsync(stream, importedBy, "delivery(s)", (order, cells) =>
        {
            if (cells.Length < 3 || !TryParseDate(cells[2], out var date))
                return false;

            order.LRNumber = cells[1];
            order.DeliveryDate = date;
            order.OrderStatus = OrderStatus.Delivered;
            return true;
        });
    }

    private static bool TryParseDate(string text, out DateTime date)
    {
        return DateTime.TryParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture,
            DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out date);
    }

    // Skips the header line; a row whose order is unknown or whose values do not parse is skipped.
    private async Task<(bool Success, string Message)> ImportCsvAsync(Stream stream, Guid importedBy, string kind, Func<Order, string[], bool> apply)
    {
        using var reader = new StreamReader(stream);
        await reader.ReadLineAsync();
        int imported = 0, skipped = 0;
        while (await reader.ReadLineAsync() is string line)
        {
            if (string.IsNullOrWhiteSpace(line))
                continue;
            var cells = line.Split(',').Select(c => c.Trim()).ToArray();
            var orderNumber = cells[0];
            var order = await _context.Orders.FirstOrDefaultAsync(o => o.OrderNumber == orderNumber);
            if (order != null && apply(order, cells))
                imported++;
            else
                skipped++;
        }

        await _context.SaveChangesAsync();
        _logger.LogInformation("CSV import of {Kind} by admin {UserId}: {Imported} imported, {Skipped} skipped", kind, importedBy, imported, skipped);
        return imported > 0
            ? (true, $"{imported} {kind} imported, {skipped} row(s) skipped")
            : (false, $"No {kind} imported, {skipped} row(s) skipped");
    }

    public async Task<(byte[]? FileBytes, string? FileName, string? ContentType)> GetOrderInvoiceAsync(Guid orderId)
    {
        var order = await _context.Orders.FindAsync(orderId);
        if (order == null)
            return (null, null, null);

        // The invoices sit in the API's wwwroot, found as OrdersController finds it for proof files.
        var root = _configuration["FileUpload:ApiWwwRootPath"];
        if (string.IsNullOrWhiteSpace(root))
            root = Path.GetFullPath(Path.Combine(_env.ContentRootPath, "..", "GarnonixGalrorixAPI", "wwwroot"));
        var fileName = order.OrderNumber + ".pdf";
        var path = Path.Combine(root, "invoices", fileName);
        if (!File.Exists(path))
            return (null, null, null);
        return (await File.ReadAllBytesAsync(path), fileName, "application/pdf");
    }
}
