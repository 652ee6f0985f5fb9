using GarnonixMiqnaf_Models.DTOs;

namespace GarnonixMiqnaf_Services.Interfaces;

public interface INewsArticleService
{
    Task<(bool Success, string Message, IEnumerable<NewsArticleResponseDto>? Articles)> GetAllArticlesAsync();
    Task<(bool Success, string Message, NewsArticleResponseDto? Article)> GetArticleByIdAsync(Guid id);
    Task<(bool Success, string Message, NewsArticleResponseDto? Article)> CreateArticleAsync(CreateNewsArticleDto dto);
    Task<(bool Success, string Message, NewsArticleResponseDto? Article)> UpdateArticleAsync(UpdateNewsArticleDto dto);
    Task<(bool Success, string Message)> DeleteArticleAsync(Guid id);
}
