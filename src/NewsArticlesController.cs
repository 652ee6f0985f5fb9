/*
 * Provides the admin list, create, edit and delete pages for news articles on top of the injected
 * article service. Each service call returns a tuple of a success flag and a message, plus a
 * result object except for delete. Each action branches on the flag and forwards the service's
 * message through TempData. Successful writes redirect to Index. On Create and Edit, failed
 * validation, service rejections and exceptions re-render the form with the posted DTO, so typed
 * input is kept. Editing starts with the GET action, which copies the stored article into an
 * UpdateNewsArticleDto for the form.
 */
using Microsoft.AspNetCore.Mvc;
using GarnonixMiqnaf_Models.DTOs;
using GarnonixMiqnaf_Services.Interfaces;
using VelvaTro.Filters;

namespace VelvaTro.Controllers
{
    [AdminAuthorization]
    public class NewsArticlesController : Controller
    {
        private readonly INewsArticleService _newsArticleService;
        private readonly ILogger<NewsArticlesController> _logger;

        public NewsArticlesController(
            INewsArticleService newsArticleService,
            ILogger<NewsArticlesController> logger)
        {
            _newsArticleService = newsArticleService;
            _logger = logger;
        }

        // GET: /NewsArticles
        [HttpGet]
        public async Task<IActionResult> Index()
        {
            try
            {
                var (success, message, articles) = await _newsArticleService.GetAllArticlesAsync();

                if (success)
                {
                    // A successful call that returns a null list still renders, because the null
                    // is replaced by an empty sequence the view can iterate.
                    return View(articles ?? Enumerable.Empty<NewsArticleResponseDto>());
                }

                // On a failed service call, the service's own message is shown and the page
                // renders with no rows.
                TempData["ErrorMessage"] = message;
                return View(Enumerable.Empty<NewsArticleResponseDto>());
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error loading news articles list");
                TempData["ErrorMessage"] = "An error occurred while loading news articles";
                return View(Enumerable.Empty<NewsArticleResponseDto>());
            }
        }

        // GET: /NewsArticles/Create
        [HttpGet]
        public IActionResult Create()
        {
            return View();
        }

        // POST: /NewsArticles/Create
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Create(CreateNewsArticleDto dto)
        {
            try
            {
                // ModelState holds the binding and validation results for the posted DTO. When it
                // is invalid the service is never called and the same DTO goes back to the form.
                if (!ModelState.IsValid)
                {
                    TempData["ErrorMessage"] = "Please correct the errors and try again";
                    return View(dto);
                }

                var (success, message, article) = await _newsArticleService.CreateArticleAsync(dto);

                if (success)
                {
                    // The title logged comes from the posted DTO; the returned article is not used
                    // by this action.
                    _logger.LogInformation("News article created successfully: " + dto.Title);
                    TempData["SuccessMessage"] = message;
                    return RedirectToAction(nameof(Index));
                }

                TempData["ErrorMessage"] = message;
                return View(dto);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error creating news article");
                TempData["ErrorMessage"] = "An error occurred while creating the news article";
                return View(dto);
            }
        }

        // GET: /NewsArticles/Edit/5
        [HttpGet]
        public async Task<IActionResult> Edit(Guid id)
        {
            try
            {
                var (success, message, article) = await _newsArticleService.GetArticleByIdAsync(id);

                // Both a failed call and a success with no article count as not found and send the
                // user back to the list with the service's message.
                if (!success || article == null)
                {
                    TempData["ErrorMessage"] = message;
                    return RedirectToAction(nameof(Index));
                }

                // The image bytes and content type are copied along with the text fields, so the
                // DTO handed to the view holds the existing image too. ArticleId is copied so the
                // POST can name the record to update.
                var updateDto = new UpdateNewsArticleDto
                {
                    ArticleId = article.ArticleId,
                    Title = article.Title,
                    Content = article.Content,
                    ImageData = article.ImageData,
                    ImageContentType = article.ImageContentType,
                    Author = article.Author,
                    IsPublished = article.IsPublished
                };

                return View(updateDto);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Error loading news article for edit: {id}");
                TempData["ErrorMessage"] = "An error occurred while loading the news article";
                return RedirectToAction(nameof(Index));
            }
        }

        // POST: /NewsArticles/Edit/5
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Edit(UpdateNewsArticleDto dto)
        {
            try
            {
                if (!ModelState.IsValid)
                {
                    TempData["ErrorMessage"] = "Please correct the errors and try again";
                    return View(dto);
                }

                // This overload takes no separate id parameter, so the record changed is whatever
                // ArticleId the posted form carries.
                var (success, message, article) = await _newsArticleService.UpdateArticleAsync(dto);

                if (success)
                {
                    _logger.LogInformation($"News article updated successfully: {dto.ArticleId}");
                    TempData["SuccessMessage"] = message;
                    return RedirectToAction(nameof(Index));
                }

                TempData["ErrorMessage"] = message;
                return View(dto);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error updating news article");
                TempData["ErrorMessage"] = "An error occurred while updating the news article";
                // Unlike Delete, failures here re-render the form with the posted values instead
                // of redirecting.
                return View(dto);
            }
        }

        // POST: /NewsArticles/Delete/5
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Delete(Guid id)
        {
            try
            {
                // Delete returns only a flag and a message. Either outcome is written to TempData,
                // which keeps it across the redirect to Index.
                var (success, message) = await _newsArticleService.DeleteArticleAsync(id);

                if (success)
                {
                    _logger.LogInformation($"News article deleted successfully: {id}");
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
                _logger.LogError(ex, $"Error deleting news article: {id}");
                TempData["ErrorMessage"] = "An error occurred while deleting the news article";
                return RedirectToAction(nameof(Index));
            }
        }
    }
}
