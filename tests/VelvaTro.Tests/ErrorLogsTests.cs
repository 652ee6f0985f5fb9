/*
 * Exercises the error log pages on seeded logs: the list, the JSON details action for a known and
 * an unknown id, single delete, and clearing by age.
 */
using System.Text.Json;
using Xunit;
using static VelvaTro.Tests.AppFixture;

namespace VelvaTro.Tests;

[Collection("app")]
public class ErrorLogsTests(AppFixture app)
{
    [Fact]
    public async Task ListShowsStoredLog()
    {
        var browser = await app.SignInAsync();

        Assert.Contains("Payment gateway timed out", await browser.Client.GetStringAsync("/ErrorLogs"));
    }

    [Fact]
    public async Task DetailsOfStoredAndUnknownLog()
    {
        var browser = await app.SignInAsync();

        // Details come back as JSON with a success flag. An unknown id still gives parseable JSON,
        // with success false and a message in place of the error.
        var found = JsonDocument.Parse(await browser.Client.GetStringAsync($"/ErrorLogs/GetErrorDetails/{Id(31)}")).RootElement;
        Assert.True(found.GetProperty("success").GetBoolean());
        Assert.Equal("/api/checkout", found.GetProperty("error").GetProperty("requestPath").GetString());
        var missing = JsonDocument.Parse(await browser.Client.GetStringAsync($"/ErrorLogs/GetErrorDetails/{Guid.NewGuid()}")).RootElement;
        Assert.False(missing.GetProperty("success").GetBoolean());
        Assert.Equal("Error log not found", missing.GetProperty("message").GetString());
    }

    [Fact]
    public async Task DeleteThenDeleteAgainReportsNotFound()
    {
        var browser = await app.SignInAsync();

        Assert.Contains("Error log deleted successfully", await browser.PostAsync($"/ErrorLogs/Delete/{Id(32)}"));
        Assert.False(app.Query(db => db.ErrorLogs.Any(e => e.ErrorLogId == Id(32))));
        // Deleting the same id again is reported as not found, not as a failure.
        Assert.Contains("Error log not found", await browser.PostAsync($"/ErrorLogs/Delete/{Id(32)}"));
    }

    [Fact]
    public async Task ClearOldRemovesOnlyOldLogs()
    {
        var browser = await app.SignInAsync();

        Assert.Contains("Old error logs (older than 30 days) cleared successfully", await browser.PostAsync("/ErrorLogs/ClearOldLogs", ("daysToKeep", "30")));
        // With daysToKeep 30, seeded log 33 falls past the cutoff and is removed while log 31
        // stays. The second run then finds nothing older left.
        Assert.False(app.Query(db => db.ErrorLogs.Any(e => e.ErrorLogId == Id(33))));
        Assert.True(app.Query(db => db.ErrorLogs.Any(e => e.ErrorLogId == Id(31))));
        Assert.Contains("No old error logs found to clear", await browser.PostAsync("/ErrorLogs/ClearOldLogs", ("daysToKeep", "30")));
    }
}
