using Microsoft.EntityFrameworkCore;
using GarnonixGalrorix_DataAccess;
using GarnonixMiqnaf_Models.DTOs;
using GarnonixMiqnaf_Models.Entities;
using GarnonixMiqnaf_Services.Interfaces;

namespace GarnonixMiqnaf_Services;

public class NewsArticleService : INewsArticleService
{
    private readonly ApplicationDbContext _context;

    public NewsArticleService(ApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<(bool Success, string Message, IEnumerable<NewsArticleResponseDto>? Articles)> GetAllArticlesAsync()
    {
        var articles = await _context.NewsArticles.OrderByDescending(a => a.CreatedAt).ToListAsync();
        return (true, "News articles retrieved successfully", articles.Select(ToDto));
    }

    public async Task<(bool Success, string Message, NewsArticleResponseDto? Article)> GetArticleByIdAsync(Guid id)
    {
        var article = await _context.NewsArticles.FindAsync(id);
        return article == null
            ? (false, "News article not found", null)
            : (true, "News article retrieved successfully", ToDto(article));
    }

    public async Task<(bool Success, string Message, NewsArticleResponseDto? Article)> CreateArticleAsync(CreateNewsArticleDto dto)
    {
        var article = new NewsArticle { CreatedAt = DateTime.UtcNow };
        await ApplyAsync(article, dto);
        _context.NewsArticles.Add(article);
        await _context.SaveChangesAsync();
        return (true, "News article created successfully", ToDto(article));
    }

    public async Task<(bool Success, string Message, NewsArticleResponseDto? Article)> UpdateArticleAsync(UpdateNewsArticleDto dto)
    {
        var article = await _context.NewsArticles.FindAsync(dto.ArticleId);
        if (article == null)
        {
            return (false, "News article not found", null);
        }

        article.ImageData = dto.ImageData;
        article.ImageContentType = dto.ImageContentType;
        article.UpdatedAt = DateTime.UtcNow;
        await ApplyAsync(article, dto);
        await _context.SaveChangesAsync();
        return (true, "News article updated successfully", ToDto(article));
    }

    public async Task<(bool Success, string Message)> DeleteArticleAsync(Guid id)
    {
        var deleted = await _context.NewsArticles.Where(a => a.ArticleId == id).ExecuteDeleteAsync();
        return deleted > 0
            ? (true, "News article deleted successfully")
            : (false, "News article not found");
    }

    // Copies the posted fields; a posted image file replaces the stored image.
    private static async Task ApplyAsync(NewsArticle article, CreateNewsArticleDto dto)
    {
        article.Title = dto.Title;
        article.Content = dto.Content;
        article.Author = dto.Author;
        article.IsPublished = dto.IsPublished;
        if (dto.ImageFile != null && dto.ImageFile.Length > 0)
        {
            using var memory = new MemoryStream();
            await dto.ImageFile.CopyToAsync(memory);
            article.ImageData = memory.ToArray();
            article.ImageContentType = dto.ImageFile.ContentType;
        }
    }

    private static NewsArticleResponseDto ToDto(NewsArticle article) => new()
    {
        ArticleId = article.ArticleId,
        Title = article.Title,
        Content = article.Content,
        ImageData = article.ImageData,
        ImageContentType = article.ImageContentType,
        Author = article.Author,
        IsPublished = article.IsPublished,
        CreatedAt = article.CreatedAt
    };
}
