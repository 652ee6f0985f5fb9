using Microsoft.EntityFrameworkCore;
using GarnonixGalrorix_Models.Entities;

namespace GarnonixGalrorix_DataAccess.Repositories;

public interface IOrderRepository
{
    Task<Order?> GetOrderWithDetailsAsync(Guid orderId);
}

public class OrderRepository : IOrderRepository
{
    private readonly ApplicationDbContext _context;

    public OrderRepository(ApplicationDbContext context)
    {
        _context = context;
    }

    public Task<Order?> GetOrderWithDetailsAsync(Guid orderId)
    {
        return _context.Orders
            .Include(o => o.User).ThenInclude(u => u!.CreatedBySalesExecutive)
            .Include(o => o.ShippingAddress)
            .FirstOrDefaultAsync(o => o.OrderId == orderId);
    }
}
