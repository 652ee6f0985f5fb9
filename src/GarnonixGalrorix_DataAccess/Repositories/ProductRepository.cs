using GarnonixGalrorix_Models.Entities;

namespace GarnonixGalrorix_DataAccess.Repositories;

public interface IProductRepository
{
    Task<Product?> GetByIdAsync(Guid productId);
}

public class ProductRepository : IProductRepository
{
    private readonly ApplicationDbContext _context;

    public ProductRepository(ApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<Product?> GetByIdAsync(Guid productId)
    {
        return await _context.Products.FindAsync(productId);
    }
}
