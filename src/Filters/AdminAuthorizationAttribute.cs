using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace VelvaTro.Filters;

/// <summary>
/// Lets a signed-in Admin into every controller, and the roles named in the attribute into the
/// controller that carries it. Anyone else is sent to the sign-in page.
/// </summary>
public class AdminAuthorizationAttribute : ActionFilterAttribute
{
    private readonly string[] _roles;

    public AdminAuthorizationAttribute(params string[] roles)
    {
        _roles = roles;
    }

    public override void OnActionExecuting(ActionExecutingContext context)
    {
        var session = context.HttpContext.Session;
        if (session.GetString("UserId") == null)
        {
            context.Result = new RedirectToActionResult("Login", "Auth", null);
            return;
        }

        var role = session.GetString("Role");
        if (role != "Admin" && !_roles.Contains(role))
        {
            ((Controller)context.Controller).TempData["ErrorMessage"] = "Access denied";
            context.Result = new RedirectToActionResult("Login", "Auth", null);
        }
    }
}
