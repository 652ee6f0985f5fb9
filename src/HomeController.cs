/*
 * Renders the admin dashboard and writes an information log naming the session user who opened it.
 */
using Microsoft.AspNetCore.Mvc;
using VelvaTro.Filters;

namespace VelvaTro.Controllers
{
    [AdminAuthorization]
    public class HomeController : Controller
    {
        private readonly ILogger<HomeController> _logger;

        public HomeController(ILogger<HomeController> logger)
        {
            _logger = logger;
        }

        public IActionResult Index()
        {
            // Either session value may be missing; interpolating a null string just leaves that
            // spot in the log line empty.
            var userId = HttpContext.Session.GetString("UserId");
            var userName = HttpContext.Session.GetString("FullName");
            _logger.LogInformation($"Admin user {userName} (ID: {userId}) accessed dashboard");

            return View();
        }
    }
}
