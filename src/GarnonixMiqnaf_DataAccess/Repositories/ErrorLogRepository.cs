using Microsoft.EntityFrameworkCore;
using GarnonixGalrorix_DataAccess;
using GarnonixMiqnaf_Models.Entities;

namespace GarnonixMiqnaf_DataAccess.Repositories;

public interface IErrorLogRepository
{
    Task<List<ErrorLog>> GetAllErrorLogsAsync();
    Task<ErrorLog?> GetErrorLogByIdAsync(Guid id);
    Task<bool> DeleteErrorLogAsync(Guid id);
    Task<bool> ClearOldErrorLogsAsync(int daysToKeep);
}

public class ErrorLogRepository : IErrorLogRepository
{
    private readonly ApplicationDbContext _context;

    public ErrorLogRepository(ApplicationDbContext context)
    {
        _context = context;
    }

    public Task<List<ErrorLog>> GetAllErrorLogsAsync()
    {
        return _context.ErrorLogs.OrderByDescending(e => e.ErrorDate).ToListAsync();
    }

    public async Task<ErrorLog?> GetErrorLogByIdAsync(Guid id)
    {
        return await _context.ErrorLogs.FindAsync(id);
    }

    public async Task<bool> DeleteErrorLogAsync(Guid id)
    {
        return await _context.ErrorLogs.Where(e => e.ErrorLogId == id).ExecuteDeleteAsync() > 0;
    }

    // True when at least one log older than daysToKeep days was deleted.
    public async Task<bool> ClearOldErrorLogsAsync(int daysToKeep)
    {
        var cutoff = DateTime.UtcNow.AddDays(-daysToKeep);
        return await _context.ErrorLogs.Where(e => e.ErrorDate < cutoff).ExecuteDeleteAsync() > 0;
    }
}
