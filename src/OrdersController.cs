/*
 * Serves the admin pages for orders: a filtered, paged list, approval and rejection, payment and
 * status changes, CSV imports, a per-order CSV export, a JSON detail view, and proof-file and
 * invoice downloads. Most actions hand the work to IOrderService and put its message into TempData
 * under SuccessMessage or ErrorMessage before redirecting to Index, where the list page reads it
 * on the next request. Actions that record who acted read a "UserId" string from session and stop
 * unless it parses as a Guid. The export and detail paths load the order through the repository,
 * parse its CartDetails JSON text one item at a time, and look each product up again for its
 * division code, product code or order limits. Proof files are read from local disk under a root
 * folder that the constructor picks once.
 */
using GarnonixGalrorix_Services.Interfaces;
using GarnonixGalrorix_Models.DTOs;
using VelvaTro.Filters;
using Microsoft.AspNetCore.Mvc;
using GarnonixGalrorix_Models.Constants;
using GarnonixGalrorix_DataAccess.Repositories;

namespace VelvaTro.Controllers;

/// <summary>
/// The attribute sits on the class, so it applies to every action below, including the JSON and
/// file endpoints.
/// </summary>
[AdminAuthorization("MarketingAdmin")]
public class OrdersController : Controller
{
    /// <summary>
    /// Service calls return tuples whose first value is a success flag, and the actions branch only
    /// on that flag and pass the message text through to the user unchanged.
    /// </summary>
    private readonly IOrderService _orderService;
    /// <summary>
    /// Used to load a single order for the CSV export and the JSON detail view, without going
    /// through the order service.
    /// </summary>
    private readonly IOrderRepository _orderRepository;
    private readonly Microsoft.Extensions.Logging.ILogger<OrdersController> _logger;
    /// <summary>
    /// Only MapOrderToDtoAsync writes here, and only when cart JSON fails to parse, in addition to
    /// the normal _logger entry.
    /// </summary>
    private readonly GarnonixGalrorix_DataAccess.ErrorLogging.IErrorLogger _errorLogger;
    private readonly IFtpService _ftpService;
    /// <summary>
    /// Queried once for each cart item that carries a product id, in both the CSV export and the
    /// detail mapping, so an order with many items makes as many lookups.
    /// </summary>
    private readonly IProductRepository _productRepository;
    private readonly IWebHostEnvironment _env;
    /// <summary>
    /// Absolute folder that ViewProofFile treats as the root for proof files; it is set in the
    /// constructor and, being readonly, never changes afterwards.
    /// </summary>
    private readonly string _apiWwwRootPath;

    public OrdersController(
        IOrderService orderService,
        IOrderRepository orderRepository,
        Microsoft.Extensions.Logging.ILogger<OrdersController> logger,
        GarnonixGalrorix_DataAccess.ErrorLogging.IErrorLogger errorLogger,
        IFtpService ftpService,
        IProductRepository productRepository,
        IWebHostEnvironment env,
        Microsoft.Extensions.Configuration.IConfiguration configuration)
    {
        _orderService = orderService;
        _orderRepository = orderRepository;
        _logger = logger;
        _errorLogger = errorLogger;
        _ftpService = ftpService;
        _productRepository = productRepository;
        _env = env;

        // Resolve the API wwwroot path for local file operations
        var configured = configuration["FileUpload:ApiWwwRootPath"];
        // A configured value is stored exactly as given, without GetFullPath, and ViewProofFile
        // normalises it again before comparing paths.
        if (!string.IsNullOrWhiteSpace(configured))
        {
            _apiWwwRootPath = configured;
        }
        else
        {
            // Default: sibling folder of AdminPanel -> GarnonixGalrorixAPI/wwwroot
            var adminRoot = _env.ContentRootPath;
            // For example, a content root of "/srv/app/GarnonixGalrorixAdminPanel" resolves to
            // "/srv/app/GarnonixGalrorixAPI/wwwroot". Proof files are read from that folder.
            _apiWwwRootPath = System.IO.Path.GetFullPath(
                System.IO.Path.Combine(adminRoot, "..", "GarnonixGalrorixAPI", "wwwroot"));
        }
    }

    [HttpGet]
    public async Task<IActionResult> Index(int page = 1, int pageSize = 10, string? searchTerm = null, string? filter = null, string sortColumn = "OrderDate", string sortDirection = "desc")
    {
        try
        {
            var filterDto = new OrderFilterDto
            {
                PageNumber = page,
                PageSize = pageSize,
                SearchTerm = searchTerm,
                SortColumn = sortColumn,
                SortDirection = sortDirection
            };

            // Handle sidebar filters
            if (!string.IsNullOrEmpty(filter))
            {
                // Each sidebar key sets one field: "pending" and "paid" set PaymentStatus to
                // "Pending" or "Completed", and "pending-approval" sets ApprovalStatus to
                // "Pending"; any other value is still copied to ViewBag but filters nothing.
                if (filter == "pending")
                {
                    filterDto.PaymentStatus = "Pending";
                }
                else if (filter == "paid")
                {
                    filterDto.PaymentStatus = "Completed";
                }
                else if (filter == "pending-approval")
                {
                    filterDto.ApprovalStatus = "Pending";
                }
            }

            var (success, message, orders) = await _orderService.GetPaginatedOrdersAsync(null, filterDto);
            
            // Extra metric queries for banner/sidebar
            var oldPendingCount = 0;
            // This banner count runs on every list load, before the main result is checked, and
            // uses the same two-day cut-off as ApproveOldPendingOrders; a failed lookup or null
            // list leaves the count at 0 instead of failing the page.
            var (oldSuccess, _, oldOrders) = await _orderService.GetOldPendingApprovalOrdersAsync(days: 2);
            if (oldSuccess && oldOrders != null)
            {
                oldPendingCount = oldOrders.Count;
            }

            if (success)
            {
                // The view rebuilds its paging, search and sort links from these values, so they
                // echo the request inputs rather than anything the service returned.
                ViewBag.CurrentPage = page;
                ViewBag.PageSize = pageSize;
                ViewBag.SearchTerm = searchTerm;
                ViewBag.Filter = filter;
                ViewBag.SortColumn = sortColumn;
                ViewBag.SortDirection = sortDirection;
                ViewBag.OldPendingCount = oldPendingCount;
                return View(orders);
            }

            // On failure the page still renders, with an empty PaginatedResultDto, so the Index
            // view has to cope with a result that has no rows.
            TempData["ErrorMessage"] = message;
            return View(new PaginatedResultDto<OrderResponseDto>());
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error loading orders list");
            TempData["ErrorMessage"] = "An error occurred while loading orders";
            return View(new PaginatedResultDto<OrderResponseDto>());
        }
    }

    [HttpGet]
    public async Task<IActionResult> PendingApprovalOrders(int page = 1, int pageSize = 10, string? searchTerm = null, string sortColumn = "OrderDate", string sortDirection = "desc")
    {
        try
        {
            var filter = new OrderFilterDto
            {
                PageNumber = page,
                PageSize = pageSize,
                SearchTerm = searchTerm,
                ApprovalStatus = "Pending",
                SortColumn = sortColumn,
                SortDirection = sortDirection
            };

            var (success, message, orders) = await _orderService.GetPaginatedOrdersAsync(null, filter);

            if (success)
            {
                ViewBag.CurrentPage = page;
                ViewBag.PageSize = pageSize;
                ViewBag.SearchTerm = searchTerm;
                ViewBag.Filter = "pending-approval";
                ViewBag.SortColumn = sortColumn;
                ViewBag.SortDirection = sortDirection;
                return View("Index", orders);
            }

            TempData["ErrorMessage"] = message;
            return View("Index", new PaginatedResultDto<OrderResponseDto>());
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error loading pending approval orders list");
            TempData["ErrorMessage"] = "An error occurred while loading pending approval orders";
            return View("Index", new PaginatedResultDto<OrderResponseDto>());
        }
    }

    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> ApproveOrder(Guid orderId)
    {
        try
        {
            // The approver id comes from session, never from the form; a missing value or one that
            // is not a Guid ends the action before the service is called.
            var userIdStr = HttpContext.Session.GetString("UserId");
            if (userIdStr == null || !Guid.TryParse(userIdStr, out var approvedBy))
            {
                TempData["ErrorMessage"] = "User not authenticated or invalid user ID.";
                return RedirectToAction(nameof(Index));
            }

            var (success, message) = await _orderService.ApproveOrderAsync(orderId, approvedBy);

            if (success)
            {
                _logger.LogInformation("Order {OrderId} approved successfully by {UserId}.", orderId, approvedBy);
                TempData["SuccessMessage"] = message;
            }
            else
            {
                TempData["ErrorMessage"] = message;
            }

            return RedirectToAction(nameof(Index));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error approving order: {OrderId}", orderId);
            TempData["ErrorMessage"] = "An error occurred while approving the order";
            return RedirectToAction(nameof(Index));
        }
    }

    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> ApproveOldPendingOrders()
    {
        try
        {
            var userIdStr = HttpContext.Session.GetString("UserId");
            if (userIdStr == null || !Guid.TryParse(userIdStr, out var approvedBy))
            {
                TempData["ErrorMessage"] = "User not authenticated or invalid user ID.";
                return RedirectToAction(nameof(Index));
            }

            // The old pending orders are fetched again when the button is posted instead of being
            // reused from the page, so the set approved is whatever matches the two-day rule at
            // that moment.
            var (success, message, orders) = await _orderService.GetOldPendingApprovalOrdersAsync(days: 2);

            if (success && orders != null)
            {
                var approvedCount = 0;
                // Approvals run one at a time and independently: a failed order is logged as a
                // warning and the loop goes on, and orders approved earlier stay approved. For
                // example, five old orders with one failure end with the message reporting 4
                // approved.
                foreach (var order in orders)
                {
                    var approveResult = await _orderService.ApproveOrderAsync(order.OrderId, approvedBy);
                    if (approveResult.Success)
                    {
                        approvedCount++;
                         _logger.LogInformation("Order {OrderNumber} auto-approved successfully by admin.", order.OrderNumber);
                    }
                    else
                    {
                        _logger.LogWarning("Failed to auto-approve order {OrderNumber}: {Message}", order.OrderNumber, approveResult.Message);
                    }
                }

                // The "none found" text appears both when the list was empty and when it had
                // orders but every approval failed, since both leave approvedCount at 0.
                if (approvedCount > 0)
                {
                    TempData["SuccessMessage"] = $"Successfully approved {approvedCount} pending orders older than 2 days.";
                }
                else
                {
                    TempData["SuccessMessage"] = "No pending orders older than 2 days found.";
                }
            }
            else
            {
                // The service may return a null message alongside a failure, hence the fallback
                // text.
                TempData["ErrorMessage"] = message ?? "Failed to fetch pending orders.";
            }

            return RedirectToAction(nameof(Index));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error auto-approving old pending orders");
            TempData["ErrorMessage"] = "An error occurred while approving old pending orders";
            return RedirectToAction(nameof(Index));
        }
    }

    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> RejectOrder(Guid orderId, string rejectionReason)
    {
        try
        {
            var userIdStr = HttpContext.Session.GetString("UserId");
            if (userIdStr == null || !Guid.TryParse(userIdStr, out var rejectedBy))
            {
                TempData["ErrorMessage"] = "User not authenticated or invalid user ID.";
                return RedirectToAction(nameof(Index));
            }

            // rejectionReason is passed on exactly as posted, with no empty-text check in this
            // action, and the same text is also written to the information log on success.
            var (success, message) = await _orderService.RejectOrderAsync(orderId, rejectedBy, rejectionReason);

            if (success)
            {
                _logger.LogInformation("Order {OrderId} rejected successfully by {UserId}. Reason: {Reason}", orderId, rejectedBy, rejectionReason);
                TempData["SuccessMessage"] = message;
            }
            else
            {
                TempData["ErrorMessage"] = message;
            }

            return RedirectToAction(nameof(Index));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error rejecting order: {OrderId}", orderId);
            TempData["ErrorMessage"] = "An error occurred while rejecting the order";
            return RedirectToAction(nameof(Index));
        }
    }

    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> MarkAsPaid(Guid orderId)
    {
        try
        {
            // Sets the payment status to "Completed" with null as the third argument; this action
            // reads no session user, so no user id reaches the service.
            var (success, message) = await _orderService.UpdatePaymentStatusAsync(
                orderId, 
                "Completed", 
                null);

            if (success)
            {
                _logger.LogInformation("Payment marked as completed for order: {OrderId}", orderId);
                TempData["SuccessMessage"] = message;
            }
            else
            {
                TempData["ErrorMessage"] = message;
            }

            return RedirectToAction(nameof(Index));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error marking payment as paid for order: {OrderId}", orderId);
            TempData["ErrorMessage"] = "An error occurred while updating payment status";
            return RedirectToAction(nameof(Index));
        }
    }

    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> ImportPayments(IFormFile file)
    {
        // These checks run before the try block and before any session check; only the file name's
        // extension is tested, not the content, and ToLower makes it case-insensitive, so
        // "Data.CSV" passes.
        if (file == null || file.Length == 0)
        {
            TempData["ErrorMessage"] = "Please select a CSV file to import.";
            return RedirectToAction(nameof(Index));
        }

        var ext = System.IO.Path.GetExtension(file.FileName).ToLower();
        if (ext != ".csv" && ext != ".txt")
        {
            TempData["ErrorMessage"] = "Only CSV or text files are allowed.";
            return RedirectToAction(nameof(Index));
        }

        try
        {
            var userIdStr = HttpContext.Session.GetString("UserId");
            // Unlike the other actions, a missing or invalid session user here redirects to the
            // Auth controller's Login action instead of Index.
            if (userIdStr == null || !Guid.TryParse(userIdStr, out var approvedBy))
            {
                TempData["ErrorMessage"] = "User session expired. Please login again.";
                return RedirectToAction("Login", "Auth");
            }

            // The upload stream stays open until the end of the try block, which is after the
            // awaited import has finished reading it.
            using var stream = file.OpenReadStream();
            // The service owns the CSV layout and returns a summary message; any exception,
            // including one from malformed content, falls to the catch and shows a generic format
            // hint instead.
            var (success, message) = await _orderService.ImportPaymentsFromCsvAsync(stream, approvedBy);

            if (success)
            {
                TempData["SuccessMessage"] = message;
            }
            else
            {
                TempData["ErrorMessage"] = message;
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error importing payments CSV");
            TempData["ErrorMessage"] = "An error occurred while importing the file. Please ensure the format is correct.";
        }

        return RedirectToAction(nameof(Index));
    }

    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> ImportDeliveries(IFormFile file)
    {
        // Follows the same steps as ImportPayments, differing only in the service method it calls;
        // the session user id is again passed as the second argument.
        if (file == null || file.Length == 0)
        {
            TempData["ErrorMessage"] = "Please select a CSV file to import.";
            return RedirectToAction(nameof(Index));
        }

        var ext = System.IO.Path.GetExtension(file.FileName).ToLower();
        if (ext != ".csv" && ext != ".txt")
        {
            TempData["ErrorMessage"] = "Only CSV or text files are allowed.";
            return RedirectToAction(nameof(Index));
        }

        try
        {
            var userIdStr = HttpContext.Session.GetString("UserId");
            if (userIdStr == null || !Guid.TryParse(userIdStr, out var approvedBy))
            {
                TempData["ErrorMessage"] = "User session expired. Please login again.";
                return RedirectToAction("Login", "Auth");
            }

            using var stream = file.OpenReadStream();
            var (success, message) = await _orderService.ImportDeliveriesFromCsvAsync(stream, approvedBy);

            if (success)
            {
                TempData["SuccessMessage"] = message;
            }
            else
            {
                TempData["ErrorMessage"] = message;
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error importing deliveries CSV");
            TempData["ErrorMessage"] = "An error occurred while importing the file. Please ensure the format is correct.";
        }

        return RedirectToAction(nameof(Index));
    }

    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> UpdateStatus(Guid orderId, string orderStatus)
    {
        try
        {
            // orderStatus is passed on as posted; which values are accepted is up to
            // UpdateOrderStatusAsync, whose message is shown when it refuses.
            var (success, message) = await _orderService.UpdateOrderStatusAsync(orderId, orderStatus);

            if (success)
            {
                _logger.LogInformation("Order status updated to {Status} for order: {OrderId}", orderStatus, orderId);
                TempData["SuccessMessage"] = message;
            }
            else
            {
                TempData["ErrorMessage"] = message;
            }

            return RedirectToAction(nameof(Index));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error updating order status for order: {OrderId}", orderId);
            TempData["ErrorMessage"] = "An error occurred while updating order status";
            return RedirectToAction(nameof(Index));
        }
    }

    [HttpGet]
    public async Task<IActionResult> DownloadOrderCsv(Guid orderId)
    {
        try
        {
            // The export reads order.User for CustomerCode and CfaCode, so the order is loaded
            // through the repository rather than taken from the list view.
            var order = await _orderRepository.GetOrderWithDetailsAsync(orderId);
            if (order == null) return NotFound();

            var csvContent = await GenerateOrderCsvAsync(order);
            // Encoded as UTF-8 without a byte order mark; the download name comes from the order
            // number, so an order numbered ORD123 gives Order_ORD123.csv.
            var fileBytes = System.Text.Encoding.UTF8.GetBytes(csvContent);
            var fileName = $"Order_{order.OrderNumber}.csv";
            
            return File(fileBytes, "text/csv", fileName);
        }
        catch (Exception ex)
        {
            // Any exception from cart parsing or product lookups in GenerateOrderCsvAsync ends
            // here and yields a plain-text 500 response instead of a partial file.
            _logger.LogError(ex, $"Error downloading CSV for order {orderId}");
            return StatusCode(500, "An error occurred while generating the CSV file.");
        }
    }

    /// <summary>
    /// Builds a pipe-separated file with one header row of 11 columns and then one row per cart
    /// item. Empty CartDetails, or JSON that deserializes to null, produces the header row alone.
    /// </summary>
    private async Task<string> GenerateOrderCsvAsync(GarnonixGalrorix_Models.Entities.Order order)
    {
        var csv = new System.Text.StringBuilder();
        csv.AppendLine("_id|division_code|customer_code|customer_id|cfa_code|product_code|product_name|FINAL_ORDER_QTY|product_price|batch_no|tm_inventory");

        // The Guid "N" format gives 32 hex digits with no hyphens, and an empty user id leaves
        // that column blank.
        var formattedUserId = order.UserId != Guid.Empty ? order.UserId.ToString("N") : "";
        
        if (!string.IsNullOrEmpty(order.CartDetails))
        {
            var options = new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            // JsonElement.TryGetProperty is case-sensitive and these options do not change that,
            // which is why each field below is tried in PascalCase first and then camelCase.
            var cartItems = System.Text.Json.JsonSerializer.Deserialize<List<System.Text.Json.JsonElement>>(order.CartDetails, options);
            
            if (cartItems != null)
            {
                foreach (var item in cartItems)
                {
                    // Fields missing from an item keep these defaults, so a row can show 0
                    // quantity, 0 price or empty columns rather than the export failing.
                    Guid productId = Guid.Empty;
                    string? productCode = null;
                    string? productName = null;
                    int quantity = 0;
                    decimal price = 0;
                    string? batchNo = null;
                    string? tmInventory = null;

                    if (item.TryGetProperty("ProductId", out var pIdEl) || item.TryGetProperty("productId", out pIdEl))
                    {
                        // A product id stored as a string is parsed with Guid.TryParse; TryGetGuid
                        // is tried only when that first attempt does not succeed.
                        if (pIdEl.ValueKind == System.Text.Json.JsonValueKind.String && Guid.TryParse(pIdEl.GetString(), out var pId))
                            productId = pId;
                        else if (pIdEl.TryGetGuid(out var pGuid))
                            productId = pGuid;
                    }
                    if (item.TryGetProperty("ProductCode", out var pCodeEl) || item.TryGetProperty("productCode", out pCodeEl)) 
                        productCode = pCodeEl.GetString();
                    if (item.TryGetProperty("ProductName", out var pNameEl) || item.TryGetProperty("productName", out pNameEl)) 
                        productName = pNameEl.GetString();
                    // GetInt32 and GetDecimal throw when the value is not a JSON number, which
                    // aborts the whole export rather than skipping that one item.
                    if (item.TryGetProperty("Quantity", out var qEl) || item.TryGetProperty("quantity", out qEl)) 
                        quantity = qEl.GetInt32();
                    if (item.TryGetProperty("Price", out var prEl) || item.TryGetProperty("price", out prEl)) 
                        price = prEl.GetDecimal();
                    if (item.TryGetProperty("BatchNo", out var bEl) || item.TryGetProperty("batchNo", out bEl)) 
                        batchNo = bEl.GetString();
                    // The tm_inventory column is filled from the OrderBySelfCnf property;
                    // GetString throws if that value is stored as a JSON bool or number.
                    if (item.TryGetProperty("OrderBySelfCnf", out var tmEl) || item.TryGetProperty("orderBySelfCnf", out tmEl)) 
                        tmInventory = tmEl.GetString();

                    var divisionCode = "";
                    // Division code exists only on the product record, so an item without a
                    // resolvable product id leaves that column empty.
                    if (productId != Guid.Empty)
                    {
                        var product = await _productRepository.GetByIdAsync(productId);
                        if (product != null)
                        {
                            divisionCode = product.DivisionCode ?? "";
                            // A non-empty code from the product record replaces the code saved in
                            // the cart; otherwise the cart's value stands.
                            if (!string.IsNullOrEmpty(product.ProductCode))
                            {
                                productCode = product.ProductCode;
                            }
                        }
                    }

                    // Fields are separated by "|". Only division code and product name pass
                    // through EscapeCsvField, so a "|" in any other value would shift the columns
                    // that follow it.
                    csv.AppendLine($"{order?.OrderNumber}|{EscapeCsvField(divisionCode)}|{order?.User?.CustomerCode}|{formattedUserId}|{order?.User?.CfaCode}|{productCode}|{EscapeCsvField(productName ?? "")}|{quantity}|{price}|{batchNo}|{tmInventory}");
                }
            }
        }

        return csv.ToString();
    }

    /// <summary>
    /// Turns a value into one pipe-separated field: "|" becomes "-", line feeds become spaces,
    /// carriage returns are dropped and the ends are trimmed. For example, "A|B\r\n" becomes "A-B "
    /// after the replacements and "A-B" after Trim. Null and empty both give an empty string.
    /// </summary>
    private string EscapeCsvField(string field)
    {
        if (string.IsNullOrEmpty(field)) return "";
        return field.Replace("|", "-").Replace("\n", " ").Replace("\r", "").Trim();
    }

    /// <summary>
    /// Builds the anonymous object that GetOrderDetails returns as JSON: order fields, cart items
    /// with each product's current order limits, and a flattened shipping address.
    /// </summary>
    private async Task<object> MapOrderToDtoAsync(GarnonixGalrorix_Models.Entities.Order order)
    {
        // Declared outside the try, so items parsed before a failure are kept; an error midway
        // returns a partial item list rather than none.
        var items = new List<object>();

        try
        {
            if (!string.IsNullOrEmpty(order.CartDetails))
            {
                var options = new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true };
                var cartItems = System.Text.Json.JsonSerializer.Deserialize<List<System.Text.Json.JsonElement>>(order.CartDetails, options);

                if (cartItems != null)
                {
                    foreach (var item in cartItems)
                    {
                        var productId = Guid.Empty;
                        var productName = "";
                        var quantity = 0;
                        decimal price = 0;
                        decimal? discountPercentage = null;
                        decimal totalPrice = 0;

                        // Unlike the CSV export, GetGuid here throws on a string that is not a
                        // Guid, and the catch below then leaves the items parsed so far.
                        if (item.TryGetProperty("ProductId", out var pIdEl) || item.TryGetProperty("productId", out pIdEl))
                            productId = pIdEl.GetGuid();
                        
                        if (item.TryGetProperty("ProductName", out var pNameEl) || item.TryGetProperty("productName", out pNameEl))
                            productName = pNameEl.GetString() ?? "";
                        
                        if (item.TryGetProperty("Quantity", out var qEl) || item.TryGetProperty("quantity", out qEl))
                            quantity = qEl.GetInt32();
                        
                        if (item.TryGetProperty("Price", out var prEl) || item.TryGetProperty("price", out prEl))
                            price = prEl.GetDecimal();
                        
                        // An explicit JSON null leaves DiscountPercentage null instead of reaching
                        // GetDecimal, which would throw on it.
                        if (item.TryGetProperty("DiscountPercentage", out var dEl) || item.TryGetProperty("discountPercentage", out dEl))
                        {
                            if (dEl.ValueKind != System.Text.Json.JsonValueKind.Null)
                                discountPercentage = dEl.GetDecimal();
                        }
                        
                        // TotalPrice is taken from the cart as stored and is not recomputed from
                        // price, quantity and discount.
                        if (item.TryGetProperty("TotalPrice", out var tpEl) || item.TryGetProperty("totalPrice", out tpEl))
                            totalPrice = tpEl.GetDecimal();

                        int? maxOrderQty = null;
                        // These are the values sent when the item has no product id or no product
                        // record is found: no maximum and a minimum order quantity of 1.
                        int moq = 1;
                        if (productId != Guid.Empty)
                        {
                            var product = await _productRepository.GetByIdAsync(productId);
                            if (product != null)
                            {
                                maxOrderQty = product.MaxOrderQty;
                                moq = product.MOQ;
                            }
                        }

                        items.Add(new
                        {
                            ProductId = productId,
                            ProductName = productName,
                            Quantity = quantity,
                            Price = price,
                            DiscountPercentage = discountPercentage,
                            TotalPrice = totalPrice,
                            MaxOrderQty = maxOrderQty,
                            MOQ = moq
                        });
                    }
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error parsing cart details: {CartDetails}", order.CartDetails);
            // The raw cart text goes to the application log, while the error logger gets the order
            // number and the order's user id.
            await _errorLogger.LogErrorAsync(ex, "MapOrderToDto - Cart Details Parsing", "Order: " + order.OrderNumber, order.UserId);
        }

        object? shippingAddress = null;
        // Name falls back from the user's full name to email to "N/A", Phone falls back to "N/A",
        // and AddressLine2 is always empty because only Street is mapped.
        if (order.ShippingAddress != null)
        {
            var sa = order.ShippingAddress;
            var user = order.User;
            shippingAddress = new
            {
                Name = user?.FullName ?? user?.Email ?? "N/A",
                AddressLine1 = sa.Street,
                AddressLine2 = string.Empty,
                City = sa.City,
                State = sa.State,
                PostalCode = sa.Pincode,
                Phone = user?.MobileNumber ?? "N/A",
                GstNumber = sa.GstNumber
            };
        }

        // OrderAge counts whole days, truncated, from ApprovedDate when the order is "Approved"
        // and has one, and from CreatedAt otherwise; an order approved 3.9 days ago gives 3.
        // OrderFulFillBy defaults to "CNF", and InvoiceFileName is built from the order number
        // without checking that such a file exists.
        return new
        {
            OrderId = order.OrderId,
            OrderNumber = order.OrderNumber,
            OrderDate = order.OrderDate,
            TotalAmount = order.TotalAmount,
            DiscountAmount = order.DiscountAmount,
            PaidAmount = order.PaidAmount,
            PendingAmount = order.PendingAmount,
            PaymentMethod = order.PaymentMethod,
            PaymentStatus = order.PaymentStatus,
            PaymentId = order.PaymentId,
            PaymentDate = order.PaymentDate,
            OrderStatus = order.OrderStatus,
            ApprovalStatus = order.ApprovalStatus,
            Notes = order.Notes,
            OrderFulFillBy = order.OrderFulFillBy ?? "CNF",
            RejectionReason = order.RejectionReason,
            User = order.User?.FullName ?? string.Empty,
            SalesExecutie = order.User?.CreatedBySalesExecutive?.FullName ?? string.Empty,
            OrderAge = (order.ApprovalStatus == "Approved" && order.ApprovedDate.HasValue)
                ? (int)(DateTime.UtcNow - order.ApprovedDate.Value).TotalDays
                : (int)(DateTime.UtcNow - order.CreatedAt).TotalDays,
            InvoiceFileName = order.OrderNumber + ".pdf",
            ProofFilePath = order.ProofFilePath,
            Items = items,
            ShippingAddress = shippingAddress,
            IsOrderAutoGenerated = order.IsOrderAutoGenerated,
            DeliveryDate = order.DeliveryDate,
            LRNumber = order.LRNumber,
            CcAvenueBankRefNo = order.CcAvenueBankRefNo,
            CcAvenueOrderId = order.CcAvenueOrderId
        };
    }

    [HttpGet]
    public async Task<IActionResult> GetOrderDetails(Guid id)
    {
        try
        {
            // Every branch returns JSON with HTTP 200, including not-found and errors, so callers
            // must read the success flag to tell the cases apart.
            var order = await _orderRepository.GetOrderWithDetailsAsync(id);
            if (order == null)
            {
                return Json(new { success = false, message = "Order not found" });
            }
            var dto = await MapOrderToDtoAsync(order);
            return Json(new { success = true, data = dto });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error fetching order details for order: {OrderId}", id);
            return Json(new { success = false, message = "An error occurred while fetching order details" });
        }
    }

    [HttpGet]
    public IActionResult ViewProofFile(Guid orderId, string filePath, bool download = false)
    {
        try
        {
            // orderId appears only in log messages; the file served is chosen by filePath alone.
            if (string.IsNullOrWhiteSpace(filePath))
                return NotFound("No proof file path provided.");

            // Normalise path and build the full physical path
            var relativePath = filePath.TrimStart('/');
            // Leading slashes are trimmed first because Path.Combine discards the root when its
            // second part is rooted; on Unix "/uploads/p.pdf" would otherwise resolve to
            // "/uploads/p.pdf" outside the root.
            var fullPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(_apiWwwRootPath, relativePath));

            // Safety: ensure the resolved path is inside the allowed wwwroot directory
            var rootPrefix = System.IO.Path.GetFullPath(_apiWwwRootPath);
            // The trailing separator keeps a sibling folder from passing the prefix test, so
            // "wwwroot2/x.pdf" does not count as inside "wwwroot".
            if (!rootPrefix.EndsWith(System.IO.Path.DirectorySeparatorChar))
                rootPrefix += System.IO.Path.DirectorySeparatorChar;
            if (!fullPath.StartsWith(rootPrefix, StringComparison.OrdinalIgnoreCase))
            {
                _logger.LogWarning("ViewProofFile: attempted path traversal for orderId={OrderId}, path={Path}", orderId, filePath);
                return BadRequest("Invalid file path.");
            }

            // A path outside the root gets a 400, while a missing file inside it redirects to the
            // list page with a message.
            if (!System.IO.File.Exists(fullPath))
            {
                TempData["ErrorMessage"] = "Proof file not found on the server.";
                return RedirectToAction(nameof(Index));
            }

            // Determine content type from extension
            var ext = System.IO.Path.GetExtension(fullPath).ToLowerInvariant();
            // Extensions not listed here are served as application/octet-stream, which browsers
            // usually download instead of showing.
            var contentType = ext switch
            {
                ".pdf"  => "application/pdf",
                ".jpg"  => "image/jpeg",
                ".jpeg" => "image/jpeg",
                ".png"  => "image/png",
                ".doc"  => "application/msword",
                ".docx" => "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
                _       => "application/octet-stream"
            };

            // Preserve original filename for attachment downloads
            var originalFileName = System.IO.Path.GetFileName(fullPath);

            // When download=true, offer as attachment (saves proper filename).
            // Otherwise serve inline so the browser can render it.
            if (download)
                return PhysicalFile(fullPath, contentType, originalFileName);

            // No download name is given here, so the browser may render the file inline, and range
            // processing lets it request parts of large files.
            return PhysicalFile(fullPath, contentType, enableRangeProcessing: true);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error serving proof file for order {OrderId}", orderId);
            TempData["ErrorMessage"] = "An error occurred while retrieving the proof file.";
            return RedirectToAction(nameof(Index));
        }
    }

    [HttpGet]
    public async Task<IActionResult> DownloadInvoice(Guid orderId)
    {
        try
        {
            // The service returns bytes, name and content type together; if any of the three is
            // null the invoice is treated as missing and the user is sent back to the list.
            var (fileBytes, fileName, contentType) = await _orderService.GetOrderInvoiceAsync(orderId);
            if (fileBytes == null || fileName == null || contentType == null)
            {
                TempData["ErrorMessage"] = "Invoice not found on the server.";
                return RedirectToAction(nameof(Index));
            }
            return File(fileBytes, contentType, fileName);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error downloading invoice for order {OrderId}", orderId);
            TempData["ErrorMessage"] = "An error occurred while retrieving the invoice.";
            return RedirectToAction(nameof(Index));
        }
    }

    [HttpPost]
    public async Task<IActionResult> UpdateOrderQuantities([FromBody] UpdateQuantityRequest request)
    {
        try
        {
            // The request body is bound from JSON and passed to the service unchanged; the result
            // comes back as JSON with a success flag and message, with HTTP 200 in every case,
            // errors included.
            var (success, message) = await _orderService.UpdateOrderQuantitiesAsync(request);
            if (success)
            {
                return Json(new { success = true, message = message });
            }
            return Json(new { success = false, message = message });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error updating order quantity");
            return Json(new { success = false, message = "An error occurred while updating order quantity" });
        }
    }
}
