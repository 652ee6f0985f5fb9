using Microsoft.EntityFrameworkCore;
using GarnonixGalrorix_Models.Entities;
using GarnonixMiqnaf_Models.Entities;

namespace GarnonixGalrorix_DataAccess;

public class ApplicationDbContext : DbContext
{
    public ApplicationDbContext(DbContextOptions<ApplicationDbContext> options) : base(options)
    {
    }

    public DbSet<User> Users => Set<User>();
    public DbSet<Order> Orders => Set<Order>();
    public DbSet<ShippingAddress> ShippingAddresses => Set<ShippingAddress>();
    public DbSet<Product> Products => Set<Product>();
    public DbSet<ErrorLog> ErrorLogs => Set<ErrorLog>();
    public DbSet<NewsArticle> NewsArticles => Set<NewsArticle>();
}
