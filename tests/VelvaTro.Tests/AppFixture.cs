/*
 * Boots the real application in memory on a throwaway PostgreSQL database and gives tests a
 * signed-in client plus direct database reads. The constructor rebuilds and seeds the database
 * once per fixture, and the collection definition at the end shares that one fixture among every
 * class marked "app", so changes made by one test stay visible to later ones. SignInAsync scrapes
 * the antiforgery token from the login form and hands it to Browser, which adds the token to every
 * form it posts.
 */
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using GarnonixGalrorix_DataAccess;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace VelvaTro.Tests;

/// <summary>
/// Runs the real Program on its own database of the local PostgreSQL, made anew for each run and
/// filled from stubs/seed.sql, with stubs/api-wwwroot as the API's wwwroot.
/// </summary>
public class AppFixture : WebApplicationFactory<Program>
{
    public static readonly string Stubs = FindStubs();

    public AppFixture()
    {
        // Reading Services starts the host after ConfigureWebHost has set the connection.
        // EnsureDeleted then drops whatever an earlier run left, and EnsureCreated builds the
        // schema from the model before the seed script runs.
        using var scope = Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<ApplicationDbContext>();
        db.Database.EnsureDeleted();
        db.Database.EnsureCreated();
        var connection = db.Database.GetDbConnection();
        connection.Open();
        using var seed = connection.CreateCommand();
        seed.CommandText = File.ReadAllText(Path.Combine(Stubs, "seed.sql"));
        seed.ExecuteNonQuery();
    }

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseSetting("ConnectionStrings:DefaultConnection", "Host=localhost;Database=velvatro_test;Username=postgres;Password=postgres");
        builder.UseSetting("FileUpload:ApiWwwRootPath", Path.Combine(Stubs, "api-wwwroot"));
    }

    /// <summary>
    /// Puts n in the last 12 digits, so Id(1001) gives 00000000-0000-0000-0000-000000001001. n must
    /// lie between 0 and 999999999999, or Parse throws.
    /// </summary>
    public static Guid Id(int n) => Guid.Parse($"00000000-0000-0000-0000-{n:D12}");

    public T Query<T>(Func<ApplicationDbContext, T> query)
    {
        // A new scope gives a fresh DbContext per call, so each read sees what the app has saved
        // since, not entities tracked by an earlier read.
        using var scope = Services.CreateScope();
        return query(scope.ServiceProvider.GetRequiredService<ApplicationDbContext>());
    }

    public GarnonixGalrorix_Models.Entities.Order Order(int n) => Query(db => db.Orders.Single(o => o.OrderId == Id(n)));

    /// <summary>Signs in through the Login form; Page is the page the sign-in ended on.</summary>
    public async Task<Browser> SignInAsync(string email = "admin@velvatro.local", string password = "Admin@123")
    {
        var client = CreateClient();
        var login = await client.GetStringAsync("/Auth/Login");
        // The client keeps the antiforgery cookie from this GET and follows redirects. If the
        // regex finds no token, the group value is an empty string.
        var browser = new Browser(client, Regex.Match(login, "__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)").Groups[1].Value);
        browser.Page = await browser.PostAsync("/Auth/Login", ("Email", email), ("Password", password));
        return browser;
    }

    private static string FindStubs()
    {
        // Walks up from the test output folder to the nearest ancestor that holds stubs. If there
        // is none, Parent turns null at the root and the loop throws.
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!Directory.Exists(Path.Combine(dir.FullName, "stubs")))
            dir = dir.Parent!;
        return Path.Combine(dir.FullName, "stubs");
    }
}

public class Browser(HttpClient client, string token)
{
    public HttpClient Client { get; } = client;
    public string Page { get; set; } = "";

    /// <summary>Posts a form with the antiforgery token and gives the page it ends on after redirects.</summary>
    public async Task<string> PostAsync(string url, params (string Name, string Value)[] fields)
    {
        // The token is appended after the caller's fields, and the response body is returned
        // whatever the status code.
        var form = fields.Append(("__RequestVerificationToken", token)).Select(f => KeyValuePair.Create(f.Item1, f.Item2));
        return await (await Client.PostAsync(url, new FormUrlEncodedContent(form))).Content.ReadAsStringAsync();
    }

    public async Task<string> UploadAsync(string url, string field, string fileName, string contentType, byte[] bytes, params (string Name, string Value)[] fields)
    {
        using var content = new MultipartFormDataContent();
        foreach (var (name, value) in fields.Append(("__RequestVerificationToken", token)))
            content.Add(new StringContent(value), name);
        var file = new ByteArrayContent(bytes);
        file.Headers.ContentType = new MediaTypeHeaderValue(contentType);
        content.Add(file, field, fileName);
        return await (await Client.PostAsync(url, content)).Content.ReadAsStringAsync();
    }
}

[CollectionDefinition("app")]
public class AppCollection : ICollectionFixture<AppFixture>
{
}
