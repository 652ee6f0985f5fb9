using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Http;

namespace GarnonixMiqnaf_Models.DTOs;

public class CreateNewsArticleDto
{
    [Required]
    public string Title { get; set; } = string.Empty;
    [Required]
    public string Content { get; set; } = string.Empty;
    public string? Author { get; set; }
    public bool IsPublished { get; set; }
    public IFormFile? ImageFile { get; set; }
}

/// <summary>
/// Without a new ImageFile, the posted ImageData and ImageContentType are stored as they are.
/// </summary>
public class UpdateNewsArticleDto : CreateNewsArticleDto
{
    public Guid ArticleId { get; set; }
    public byte[]? ImageData { get; set; }
    public string? ImageContentType { get; set; }
}

public class NewsArticleResponseDto
{
    public Guid ArticleId { get; set; }
    public string Title { get; set; } = string.Empty;
    public string Content { get; set; } = string.Empty;
    public byte[]? ImageData { get; set; }
    public string? ImageContentType { get; set; }
    public string? Author { get; set; }
    public bool IsPublished { get; set; }
    public DateTime CreatedAt { get; set; }
}
