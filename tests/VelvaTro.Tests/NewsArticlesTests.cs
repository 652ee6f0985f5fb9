/*
 * Drives the news article admin pages through real form posts, using the stub proof PNG as the
 * image: create with upload, a validation refusal, an edit that keeps the stored image, and
 * delete.
 */
using System.Net;
using System.Text.RegularExpressions;
using Xunit;
using static VelvaTro.Tests.AppFixture;

namespace VelvaTro.Tests;

[Collection("app")]
public class NewsArticlesTests(AppFixture app)
{
    /// <summary>
    /// Read once for the class and used both as the uploaded file and as the expected stored bytes.
    /// </summary>
    private static readonly byte[] Image = File.ReadAllBytes(Path.Combine(Stubs, "api-wwwroot", "uploads", "proof-ORD-1001.png"));

    private static Task<string> CreateAsync(Browser browser, string title) =>
        browser.UploadAsync("/NewsArticles/Create", "ImageFile", "picture.png", "image/png", Image,
            ("Title", title), ("Content", "Body of " + title), ("Author", "Tester"), ("IsPublished", "true"));

    [Fact]
    public async Task CreateWithImageThenListShowsIt()
    {
        var browser = await app.SignInAsync();

        // The returned page is HTML-encoded, so it is decoded before looking for the base64 data
        // URI that the list renders from the stored bytes.
        var list = WebUtility.HtmlDecode(await CreateAsync(browser, "Created article"));

        Assert.Contains("News article created successfully", list);
        Assert.Contains("Created article", list);
        Assert.Contains("data:image/png;base64," + Convert.ToBase64String(Image), list);
    }

    [Fact]
    public async Task CreateWithEmptyTitleIsRefused()
    {
        var browser = await app.SignInAsync();

        // Posted as a plain form with no file. The database check shows that the refusal saved
        // nothing.
        var page = await browser.PostAsync("/NewsArticles/Create", ("Title", ""), ("Content", "Refused content"));

        Assert.Contains("The Title field is required.", page);
        Assert.False(app.Query(db => db.NewsArticles.Any(a => a.Content == "Refused content")));
    }

    [Fact]
    public async Task EditWithoutNewImageKeepsImage()
    {
        var browser = await app.SignInAsync();
        await CreateAsync(browser, "Article to edit");
        var id = app.Query(db => db.NewsArticles.Single(a => a.Title == "Article to edit").ArticleId);

        var form = await browser.Client.GetStringAsync($"/NewsArticles/Edit/{id}");
        // Reads a hidden input's value from the edit form. The regex needs name to come before
        // value in the tag, and the value is decoded because attributes are HTML-encoded.
        string Hidden(string name) => WebUtility.HtmlDecode(Regex.Match(form, $"name=\"{name}\" value=\"([^\"]*)\"").Groups[1].Value);
        // Sending ImageData and ImageContentType back unchanged with no new file is what lets the
        // edit keep the image, which is checked byte for byte below.
        var list = await browser.PostAsync($"/NewsArticles/Edit/{id}", ("ArticleId", Hidden("ArticleId")), ("Title", "Edited article"),
            ("Content", "New body"), ("ImageData", Hidden("ImageData")), ("ImageContentType", Hidden("ImageContentType")));

        Assert.Contains("News article updated successfully", list);
        var article = app.Query(db => db.NewsArticles.Single(a => a.ArticleId == id));
        Assert.Equal("Edited article", article.Title);
        Assert.Equal(Image, article.ImageData);
        Assert.Equal("image/png", article.ImageContentType);
    }

    [Fact]
    public async Task DeleteThenDeleteAgainReportsNotFound()
    {
        var browser = await app.SignInAsync();

        Assert.Contains("News article deleted successfully", await browser.PostAsync($"/NewsArticles/Delete/{Id(41)}"));
        Assert.Contains("News article not found", await browser.PostAsync($"/NewsArticles/Delete/{Id(41)}"));
    }
}
