namespace GarnonixGalrorix_Models.DTOs;

public class OrderFilterDto
{
    public int PageNumber { get; set; } = 1;
    public int PageSize { get; set; } = 10;
    public string? SearchTerm { get; set; }
    public string? SortColumn { get; set; }
    public string? SortDirection { get; set; }
    public string? PaymentStatus { get; set; }
    public string? ApprovalStatus { get; set; }
}

public class PaginatedResultDto<T>
{
    public List<T> Items { get; set; } = new();
    public int TotalCount { get; set; }
    public int PageNumber { get; set; } = 1;
    public int PageSize { get; set; }
    public int TotalPages => PageSize > 0 ? (int)Math.Ceiling(TotalCount / (double)PageSize) : 0;
}

public class OrderResponseDto
{
    public Guid OrderId { get; set; }
    public string OrderNumber { get; set; } = string.Empty;
    public DateTime OrderDate { get; set; }
    public string CustomerName { get; set; } = string.Empty;
    public decimal TotalAmount { get; set; }
    public decimal PaidAmount { get; set; }
    public decimal PendingAmount { get; set; }
    public string PaymentStatus { get; set; } = string.Empty;
    public string ApprovalStatus { get; set; } = string.Empty;
    public string OrderStatus { get; set; } = string.Empty;
    public string? ProofFilePath { get; set; }
}

public class UpdateQuantityRequest
{
    public Guid OrderId { get; set; }
    public List<UpdateQuantityItem> Items { get; set; } = new();
}

public class UpdateQuantityItem
{
    public Guid ProductId { get; set; }
    public int Quantity { get; set; }
}
