using GarnonixMiqnaf_Models.Entities;

namespace GarnonixGalrorix_DataAccess.ErrorLogging;

public interface IErrorLogger
{
    Task LogErrorAsync(Exception ex, string methodName, string? additionalInfo = null, Guid? userId = null);
}

/// <summary>
/// Writes caught exceptions into the ErrorLogs table that the Error logs pages read.
/// </summary>
public class ErrorLogger : IErrorLogger
{
    private readonly ApplicationDbContext _context;
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly ILogger<ErrorLogger> _logger;

    public ErrorLogger(ApplicationDbContext context, IHttpContextAccessor httpContextAccessor, ILogger<ErrorLogger> logger)
    {
        _context = context;
        _httpContextAccessor = httpContextAccessor;
        _logger = logger;
    }

    public async Task LogErrorAsync(Exception ex, string methodName, string? additionalInfo = null, Guid? userId = null)
    {
        try
        {
            var now = DateTime.UtcNow;
            _context.ErrorLogs.Add(new ErrorLog
            {
                ErrorDate = now,
                ErrorLevel = "Error",
                ErrorMessage = additionalInfo == null ? ex.Message : $"{ex.Message} {additionalInfo}",
                StackTrace = ex.StackTrace,
                MethodName = methodName,
                InnerException = ex.InnerException?.Message,
                UserId = userId,
                RequestPath = _httpContextAccessor.HttpContext?.Request.Path.Value,
                CreatedAt = now
            });
            await _context.SaveChangesAsync();
        }
        catch (Exception logEx)
        {
            // A failure to record the error must not hide the original one from the caller.
            _logger.LogError(logEx, "Failed to write error log for {MethodName}", methodName);
        }
    }
}
