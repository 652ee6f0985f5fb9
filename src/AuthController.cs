using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using GarnonixGalrorix_DataAccess;

namespace VelvaTro.Controllers;

/// <summary>
/// Signs administrators in by storing UserId, FullName and Role in the session, which the admin
/// filter and the other controllers read.
/// </summary>
public class AuthController : Controller
{
    private readonly ApplicationDbContext _context;

    public AuthController(ApplicationDbContext context)
    {
        _context = context;
    }

    [HttpGet]
    public IActionResult Login()
    {
        return View();
    }

    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Login(string? email, string? password)
    {
        if (string.IsNullOrWhiteSpace(email) || string.IsNullOrWhiteSpace(password))
        {
            TempData["ErrorMessage"] = "Email and password are required";
            return View();
        }

        var user = await _context.Users.FirstOrDefaultAsync(u => u.Email == email);
        if (user == null || !BCrypt.Net.BCrypt.Verify(password, user.PasswordHash))
        {
            TempData["ErrorMessage"] = "Invalid email or password";
            return View();
        }

        if (user.Role != "Admin" && user.Role != "MarketingAdmin")
        {
            TempData["ErrorMessage"] = "Access denied";
            return View();
        }

        HttpContext.Session.SetString("UserId", user.UserId.ToString());
        HttpContext.Session.SetString("FullName", user.FullName);
        HttpContext.Session.SetString("Role", user.Role);
        return RedirectToAction("Index", "Home");
    }
}
