/*
 * Serves the admin pages for stored error-log records: it lists them, returns one record as JSON,
 * deletes one, and purges records past an age limit. Every action calls the injected repository
 * inside a try/catch. The catch logs the exception and turns it into a message for the user. The
 * two POST actions put their outcome in TempData and redirect to Index, so the message is read on
 * the following GET that renders the list.
 */
using Microsoft.AspNetCore.Mvc;
using GarnonixMiqnaf_DataAccess.Repositories;
using GarnonixMiqnaf_Models.Entities;
using VelvaTro.Filters;

namespace VelvaTro.Controllers
{
    /// <summary>
    /// The AdminAuthorization filter is applied to the class, so it covers every action below,
    /// including the JSON endpoint.
    /// </summary>
    [AdminAuthorization]
    public class ErrorLogsController : Controller
    {
        private readonly IErrorLogRepository _errorLogRepository;
        private readonly ILogger<ErrorLogsController> _logger;

        public ErrorLogsController(
            IErrorLogRepository errorLogRepository,
            ILogger<ErrorLogsController> logger)
        {
            _errorLogRepository = errorLogRepository;
            _logger = logger;
        }

        // GET: /ErrorLogs
        [HttpGet]
        public async Task<IActionResult> Index()
        {
            try
            {
                var errorLogs = await _errorLogRepository.GetAllErrorLogsAsync();
                return View(errorLogs);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error loading error logs list");
                TempData["ErrorMessage"] = "An error occurred while loading error logs";
                // The view gets an empty list instead of an error page, and the TempData message
                // set just above explains why it is empty.
                return View(new List<ErrorLog>());
            }
        }

        // GET: /ErrorLogs/GetErrorDetails/5
        [HttpGet]
        public async Task<IActionResult> GetErrorDetails(Guid id)
        {
            // Every response here is JSON with a success flag, so the caller checks that flag
            // rather than the HTTP status. A missing record and a thrown exception both come back
            // as an ordinary result with success false.
            try
            {
                var errorLog = await _errorLogRepository.GetErrorLogByIdAsync(id);
                if (errorLog == null)
                {
                    return Json(new { success = false, message = "Error log not found" });
                }

                // Only the listed fields are copied into an anonymous object, which fixes the
                // shape of the JSON payload whatever other members ErrorLog carries.
                return Json(new
                {
                    success = true,
                    error = new
                    {
                        errorLog.ErrorLogId,
                        errorLog.ErrorDate,
                        errorLog.ErrorLevel,
                        errorLog.ErrorMessage,
                        errorLog.StackTrace,
                        errorLog.MethodName,
                        errorLog.InnerException,
                        errorLog.UserId,
                        errorLog.RequestPath,
                        errorLog.CreatedAt
                    }
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Error fetching error log details for ID: {id}");
                return Json(new { success = false, message = "An error occurred while fetching error log details" });
            }
        }

        // POST: /ErrorLogs/Delete/5
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Delete(Guid id)
        {
            try
            {
                // The repository's boolean is read as deleted versus not found, so an unknown id
                // ends in the error message rather than an exception.
                var result = await _errorLogRepository.DeleteErrorLogAsync(id);
                if (result)
                {
                    TempData["SuccessMessage"] = "Error log deleted successfully";
                }
                else
                {
                    TempData["ErrorMessage"] = "Error log not found";
                }
                // Redirecting after the POST means a browser refresh reloads the list instead of
                // resending the delete.
                return RedirectToAction(nameof(Index));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Error deleting error log: {id}");
                TempData["ErrorMessage"] = "An error occurred while deleting the error log";
                return RedirectToAction(nameof(Index));
            }
        }

        // POST: /ErrorLogs/ClearOldLogs
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> ClearOldLogs(int daysToKeep = 30)
        {
            try
            {
                // daysToKeep defaults to 30 when the request omits it and is passed on unchecked,
                // so zero or a negative value reaches the repository as given. With 30, a true
                // result produces the message "older than 30 days".
                var result = await _errorLogRepository.ClearOldErrorLogsAsync(daysToKeep);
                if (result)
                {
                    TempData["SuccessMessage"] = $"Old error logs (older than {daysToKeep} days) cleared successfully";
                }
                else
                {
                    // A false result is reported as nothing to clear, so this branch treats false
                    // as no matching records rather than as a failure.
                    TempData["ErrorMessage"] = "No old error logs found to clear";
                }
                return RedirectToAction(nameof(Index));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error clearing old error logs");
                TempData["ErrorMessage"] = "An error occurred while clearing old error logs";
                return RedirectToAction(nameof(Index));
            }
        }
    }
}
