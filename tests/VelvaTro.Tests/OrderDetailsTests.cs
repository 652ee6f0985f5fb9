/*
 * Covers order detail actions against seeded orders: the JSON details view, quantity updates with
 * per-product bounds, CSV export, CSV imports of payments and deliveries, proof file serving, and
 * invoice download. Results are read from JSON, page text or response headers, and are confirmed
 * through the fixture's database reads wherever the action changes an order.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using Xunit;
using static VelvaTro.Tests.AppFixture;

namespace VelvaTro.Tests;

[Collection("app")]
public class OrderDetailsTests(AppFixture app)
{
    /// <summary>
    /// Parses the body whatever the status code, so a failed action is caught by the property
    /// checks that follow.
    /// </summary>
    private static async Task<JsonElement> JsonAsync(HttpResponseMessage response) =>
        JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;

    [Fact]
    public async Task DetailsCarryItemBoundsAndShippingAddress()
    {
        var browser = await app.SignInAsync();

        var data = (await JsonAsync(await browser.Client.GetAsync($"/Orders/GetOrderDetails/{Id(1001)}"))).GetProperty("data");

        var items = data.GetProperty("items");
        // Bounds are read per item, and a missing maximum must come through as JSON null, not as
        // zero.
        Assert.Equal((10, 100), (items[0].GetProperty("moq").GetInt32(), items[0].GetProperty("maxOrderQty").GetInt32()));
        Assert.Equal(JsonValueKind.Null, items[1].GetProperty("maxOrderQty").ValueKind);
        Assert.Equal("Pune", data.GetProperty("shippingAddress").GetProperty("city").GetString());
        // salesExecutie is the property name the JSON carries.
        Assert.Equal("Sunil Sales", data.GetProperty("salesExecutie").GetString());
    }

    [Fact]
    public async Task MalformedCartStillGivesDetailsAndIsRecordedInErrorLogs()
    {
        var browser = await app.SignInAsync();

        var result = await JsonAsync(await browser.Client.GetAsync($"/Orders/GetOrderDetails/{Id(1007)}"));

        // A cart that cannot be parsed does not fail the request. The failure is written to the
        // error log with the method context and the order number, both of which the log page then
        // shows.
        Assert.True(result.GetProperty("success").GetBoolean());
        Assert.Equal("ORD-1007", result.GetProperty("data").GetProperty("orderNumber").GetString());
        var logs = await browser.Client.GetStringAsync("/ErrorLogs");
        Assert.Contains("MapOrderToDto - Cart Details Parsing", logs);
        Assert.Contains("Order: ORD-1007", logs);
    }

    [Fact]
    public async Task QuantitiesWithinBoundsAreSavedAndOthersRefused()
    {
        var browser = await app.SignInAsync();
        // Builds a JSON body that changes one product's quantity. Refused values get a message
        // naming the product and the bound, 1 at the low end and 50 at the high end.
        Task<HttpResponseMessage> Update(int quantity) => browser.Client.PostAsJsonAsync("/Orders/UpdateOrderQuantities",
            new { orderId = Id(1002), items = new[] { new { productId = Id(13), quantity } } });

        Assert.True((await JsonAsync(await Update(30))).GetProperty("success").GetBoolean());
        var order = app.Order(1002);
        Assert.Equal((360m, 360m), (order.TotalAmount, order.PendingAmount));
        // CartDetails is checked as raw JSON text. The trailing comma keeps 30 from matching 300,
        // and the batch number check shows that the other item fields survive the rewrite.
        Assert.Contains("\"Quantity\":30,", order.CartDetails);
        Assert.Contains("\"BatchNo\":\"B303\"", order.CartDetails);
        Assert.Equal("Quantity of Vitamin C Tablets must not be above 50", (await JsonAsync(await Update(51))).GetProperty("message").GetString());
        Assert.Equal("Quantity of Vitamin C Tablets must be at least 1", (await JsonAsync(await Update(0))).GetProperty("message").GetString());
    }

    [Fact]
    public async Task DownloadOrderCsvHasHeaderAndOneRowPerItem()
    {
        var browser = await app.SignInAsync();

        // TrimEnd drops the trailing line break, so Split gives no empty last entry. Splitting on
        // Environment.NewLine expects the file's line breaks to match the platform's.
        var lines = (await browser.Client.GetStringAsync($"/Orders/DownloadOrderCsv?orderId={Id(1001)}")).TrimEnd().Split(Environment.NewLine);

        Assert.Equal("_id|division_code|customer_code|customer_id|cfa_code|product_code|product_name|FINAL_ORDER_QTY|product_price|batch_no|tm_inventory", lines[0]);
        Assert.Equal("ORD-1001|DIV-A|CUST001|00000000000000000000000000000004|CFA01|P-001|Paracetamol 500mg|20|25|B101|Y", lines[1]);
        Assert.StartsWith("ORD-1001|DIV-B|", lines[2]);
        Assert.Equal(3, lines.Length);
    }

    [Fact]
    public async Task ImportPaymentsUpdatesOrderAndCountsRows()
    {
        var browser = await app.SignInAsync();
        // The second row names an order that does not exist, so it is skipped and counted rather
        // than failing the whole import.
        var csv = "OrderNumber,Amount,PaymentId,PaymentDate\nORD-1006,100,PAY-T1,2026-12-01\nORD-0000,50,PAY-X,2026-12-01\n";

        var page = await browser.UploadAsync("/Orders/ImportPayments", "file", "payments.csv", "text/csv", Encoding.UTF8.GetBytes(csv));

        Assert.Contains("1 payment(s) imported, 1 row(s) skipped", page);
        var order = app.Order(1006);
        Assert.Equal(("PAY-T1", new DateTime(2026, 12, 1)), (order.PaymentId, order.PaymentDate!.Value.Date));
    }

    [Fact]
    public async Task ImportDeliveriesSetsLrNumberAndRefusesPdf()
    {
        var browser = await app.SignInAsync();
        var csv = Encoding.UTF8.GetBytes("OrderNumber,LRNumber,DeliveryDate\nORD-1002,LR-555,2026-12-05\n");

        // The PDF upload carries the same CSV bytes, so the refusal comes from the file name or
        // the content type, not from the content.
        Assert.Contains("Only CSV or text files are allowed.", await browser.UploadAsync("/Orders/ImportDeliveries", "file", "deliveries.pdf", "application/pdf", csv));
        Assert.Contains("1 delivery(s) imported, 0 row(s) skipped", await browser.UploadAsync("/Orders/ImportDeliveries", "file", "deliveries.csv", "text/csv", csv));
        var order = app.Order(1002);
        Assert.Equal(("LR-555", "Delivered"), (order.LRNumber, order.OrderStatus));
    }

    [Fact]
    public async Task ViewProofFileServesFilesInsideRootOnly()
    {
        var browser = await app.SignInAsync();
        var url = $"/Orders/ViewProofFile?orderId={Id(1001)}&filePath=";

        var inline = await browser.Client.GetAsync(url + "uploads/proof-ORD-1001.png");
        // download=true is a separate query parameter, and it turns the same file into an
        // attachment named after it.
        var download = await browser.Client.GetAsync(url + "uploads/proof-ORD-1001.png&download=true");
        // filePath is taken relative to the API wwwroot, so ../seed.sql reaches the stubs folder
        // above it and must be refused with 400.
        var outside = await browser.Client.GetAsync(url + "../seed.sql");

        Assert.Equal("image/png", inline.Content.Headers.ContentType!.MediaType);
        Assert.Equal(File.ReadAllBytes(Path.Combine(Stubs, "api-wwwroot", "uploads", "proof-ORD-1001.png")), await inline.Content.ReadAsByteArrayAsync());
        Assert.Equal("proof-ORD-1001.png", download.Content.Headers.ContentDisposition!.FileName);
        Assert.Equal(HttpStatusCode.BadRequest, outside.StatusCode);
    }

    [Fact]
    public async Task DownloadInvoiceGivesPdfOrSaysItIsMissing()
    {
        var browser = await app.SignInAsync();

        var invoice = await browser.Client.GetAsync($"/Orders/DownloadInvoice?orderId={Id(1001)}");
        var missing = await browser.Client.GetStringAsync($"/Orders/DownloadInvoice?orderId={Id(1002)}");

        Assert.Equal("application/pdf", invoice.Content.Headers.ContentType!.MediaType);
        // Every PDF file starts with %PDF. For order 1002, which has no invoice, the message comes
        // back as a normal page, since GetStringAsync would throw on an error status.
        Assert.StartsWith("%PDF", Encoding.ASCII.GetString(await invoice.Content.ReadAsByteArrayAsync()));
        Assert.Contains("Invoice not found on the server.", missing);
    }
}
