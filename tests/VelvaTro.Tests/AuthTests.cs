/*
 * Checks sign-in through the login form: a good admin login, refused logins, the redirect to login
 * without a session, and a role that reaches orders but not error logs.
 */
using Xunit;

namespace VelvaTro.Tests;

[Collection("app")]
public class AuthTests(AppFixture app)
{
    [Fact]
    public async Task AdminSignsInAndSeesDashboard()
    {
        var browser = await app.SignInAsync();

        Assert.Contains("Welcome, Asha Admin", browser.Page);
    }

    [Theory]
    [InlineData("admin@velvatro.local", "wrong", "Invalid email or password")]
    [InlineData("", "Admin@123", "Email and password are required")]
    [InlineData("customer@acme.test", "Customer@123", "Access denied")]
    public async Task SignInIsRefused(string email, string password, string message)
    {
        var browser = await app.SignInAsync(email, password);

        Assert.Contains(message, browser.Page);
        var home = await browser.Client.GetAsync("/");
        // The client follows redirects, so RequestMessage is the last request, and its path shows
        // that a refused sign-in leaves no session.
        Assert.Equal("/Auth/Login", home.RequestMessage!.RequestUri!.AbsolutePath);
    }

    [Fact]
    public async Task RequestWithoutSessionIsSentToLogin()
    {
        var response = await app.CreateClient().GetAsync("/ErrorLogs");

        Assert.Equal("/Auth/Login", response.RequestMessage!.RequestUri!.AbsolutePath);
    }

    [Fact]
    public async Task MarketingAdminGetsOrdersButNotErrorLogs()
    {
        var browser = await app.SignInAsync("marketing@velvatro.local", "Marketing@123");

        Assert.Contains("ORD-1001", await browser.Client.GetStringAsync("/Orders"));
        var errorLogs = await browser.Client.GetAsync("/ErrorLogs");
        // The redirect to login carries the Access denied message, which tells a role refusal
        // apart from a missing session.
        Assert.Equal("/Auth/Login", errorLogs.RequestMessage!.RequestUri!.AbsolutePath);
        Assert.Contains("Access denied", await errorLogs.Content.ReadAsStringAsync());
    }
}
