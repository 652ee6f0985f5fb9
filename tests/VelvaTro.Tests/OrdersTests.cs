/*
 * Checks the orders list and the approval, rejection, payment and status actions against seeded
 * orders. Each test reads the result message from the page and the stored values through the
 * fixture.
 */
using Xunit;
using static VelvaTro.Tests.AppFixture;

namespace VelvaTro.Tests;

[Collection("app")]
public class OrdersTests(AppFixture app)
{
    [Fact]
    public async Task ListFiltersSearchesSortsAndPages()
    {
        var browser = await app.SignInAsync();
        // With pageSize 1 and sorting by TotalAmount ascending, page 1 holds the cheapest matching
        // order and page 2 the next one. The lowercase search term shows that matching ignores
        // case.
        const string url = "/Orders?filter=paid&searchTerm=ord-900&sortColumn=TotalAmount&sortDirection=asc&pageSize=1";

        var first = await browser.Client.GetStringAsync(url);
        var second = await browser.Client.GetStringAsync(url + "&page=2");

        Assert.Contains("ORD-9001", first);
        Assert.DoesNotContain("ORD-9002", first);
        Assert.DoesNotContain("ORD-9003", first);
        // Page 1 of 2 at one row per page means exactly two orders pass both the paid filter and
        // the search, so ORD-9003 is filtered out rather than paged away.
        Assert.Contains("Page 1 of 2", first);
        Assert.Contains("ORD-9002", second);
    }

    [Fact]
    public async Task PendingApprovalListsOnlyPendingOrders()
    {
        var browser = await app.SignInAsync();

        var page = await browser.Client.GetStringAsync("/Orders/PendingApprovalOrders");

        Assert.Contains("ORD-1007", page);
        Assert.DoesNotContain("ORD-1001", page);
    }

    [Fact]
    public async Task ApproveSetsStatusAndApproverAndSecondApproveFails()
    {
        var browser = await app.SignInAsync();

        Assert.Contains("Order ORD-1004 approved successfully", await browser.PostAsync("/Orders/ApproveOrder", ("orderId", Id(1004).ToString())));
        var approved = app.Order(1004);
        Assert.Equal(("Approved", Id(1)), (approved.ApprovalStatus, approved.ApprovedBy));
        // A second approval of the same order is refused with a message instead of being applied
        // again.
        Assert.Contains("Order ORD-1004 is already approved", await browser.PostAsync("/Orders/ApproveOrder", ("orderId", Id(1004).ToString())));
    }

    [Fact]
    public async Task ApproveOldApprovesOnlyOrdersPendingOverTwoDays()
    {
        var browser = await app.SignInAsync();
        // The banner on the list counts one order pending for more than two days. The bulk action
        // approves only that order, 1003, and leaves 1007 pending.
        Assert.Contains("1 order(s) have been pending approval for more than 2 days", await browser.Client.GetStringAsync("/Orders"));

        Assert.Contains("Successfully approved 1 pending orders older than 2 days.", await browser.PostAsync("/Orders/ApproveOldPendingOrders"));
        Assert.Equal("Approved", app.Order(1003).ApprovalStatus);
        Assert.Equal("Pending", app.Order(1007).ApprovalStatus);
    }

    [Fact]
    public async Task RejectNeedsReasonAndStoresIt()
    {
        var browser = await app.SignInAsync();

        Assert.Contains("Rejection reason is required", await browser.PostAsync("/Orders/RejectOrder", ("orderId", Id(1005).ToString()), ("rejectionReason", "")));
        // A blank reason is refused before anything changes, so the order stays pending.
        Assert.Equal("Pending", app.Order(1005).ApprovalStatus);
        await browser.PostAsync("/Orders/RejectOrder", ("orderId", Id(1005).ToString()), ("rejectionReason", "Credit limit exceeded"));
        var rejected = app.Order(1005);
        Assert.Equal(("Rejected", "Credit limit exceeded"), (rejected.ApprovalStatus, rejected.RejectionReason));
    }

    [Fact]
    public async Task MarkAsPaidLeavesNothingPending()
    {
        var browser = await app.SignInAsync();

        await browser.PostAsync("/Orders/MarkAsPaid", ("orderId", Id(1006).ToString()));

        var order = app.Order(1006);
        // PaidAmount is compared with the TotalAmount of the same reloaded row, so the whole total
        // counts as paid and nothing is left pending.
        Assert.Equal(("Completed", 0m, order.TotalAmount), (order.PaymentStatus, order.PendingAmount, order.PaidAmount));
    }

    [Fact]
    public async Task UpdateStatusSetsKnownStatusAndRefusesUnknown()
    {
        var browser = await app.SignInAsync();

        await browser.PostAsync("/Orders/UpdateStatus", ("orderId", Id(1002).ToString()), ("orderStatus", "Dispatched"));
        Assert.Equal("Dispatched", app.Order(1002).OrderStatus);
        Assert.Contains("Invalid order status", await browser.PostAsync("/Orders/UpdateStatus", ("orderId", Id(1002).ToString()), ("orderStatus", "Lost")));
        // Reading the status again after the refused update shows that an unknown status leaves
        // the previous one in place.
        Assert.Equal("Dispatched", app.Order(1002).OrderStatus);
    }
}
