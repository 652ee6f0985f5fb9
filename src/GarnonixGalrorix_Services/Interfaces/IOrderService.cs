using GarnonixGalrorix_Models.DTOs;

namespace GarnonixGalrorix_Services.Interfaces;

public interface IOrderService
{
    Task<(bool Success, string Message, PaginatedResultDto<OrderResponseDto>? Orders)> GetPaginatedOrdersAsync(Guid? userId, OrderFilterDto filter);
    Task<(bool Success, string Message, List<OrderResponseDto>? Orders)> GetOldPendingApprovalOrdersAsync(int days);
    Task<(bool Success, string Message)> ApproveOrderAsync(Guid orderId, Guid approvedBy);
    Task<(bool Success, string Message)> RejectOrderAsync(Guid orderId, Guid rejectedBy, string reason);
    Task<(bool Success, string Message)> UpdatePaymentStatusAsync(Guid orderId, string status, string? paymentId);
    Task<(bool Success, string Message)> UpdateOrderStatusAsync(Guid orderId, string status);
    Task<(bool Success, string Message)> UpdateOrderQuantitiesAsync(UpdateQuantityRequest request);
    Task<(bool Success, string Message)> ImportPaymentsFromCsvAsync(Stream stream, Guid importedBy);
    Task<(bool Success, string Message)> ImportDeliveriesFromCsvAsync(Stream stream, Guid importedBy);
    Task<(byte[]? FileBytes, string? FileName, string? ContentType)> GetOrderInvoiceAsync(Guid orderId);
}
