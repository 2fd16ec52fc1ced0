/*
 * Holds a site's access entries with a label, code, instructions and optional expiry. It also has
 * an access log shape recording who opened an entry and when, and a reveal shape. The list shape's
 * Code is nullable, while the save and reveal shapes hold a non-null string.
 */
namespace Raldalio.Application.DTOs.Residential;

public class SiteSecurityInfoDto
{
    public int Id { get; set; }
    public int SiteId { get; set; }
    public string Label { get; set; } = string.Empty;
    public string? Code { get; set; }
    public string? Instructions { get; set; }
    public DateTime? ExpiresAt { get; set; }
    /// <summary>
    /// Compared with the current UTC time on each read, so the result can change between calls. A
    /// null ExpiresAt never counts as expired. DateTime comparison ignores Kind, so ExpiresAt must
    /// hold UTC for this to be right.
    /// </summary>
    public bool IsExpired => ExpiresAt.HasValue && ExpiresAt < DateTime.UtcNow;
    public DateTime CreatedAt { get; set; }
}

public class SiteSecurityAccessLogDto
{
    public int Id { get; set; }
    public int SecurityInfoId { get; set; }
    public string Label { get; set; } = string.Empty;
    public Guid AccessedBy { get; set; }
    public string? AccessedByName { get; set; }
    public DateTime AccessedAt { get; set; }
}

public class SaveSiteSecurityInfoRequest
{
    public int SiteId { get; set; }
    public string Label { get; set; } = string.Empty;
    public string Code { get; set; } = string.Empty;
    public string? Instructions { get; set; }
    public DateTime? ExpiresAt { get; set; }
}

/// <summary>
/// Unlike SiteSecurityInfoDto, this shape has no instructions or expiry, only identity, label and
/// the code.
/// </summary>
public class SiteSecurityRevealDto
{
    public int Id { get; set; }
    public int SiteId { get; set; }
    public string Label { get; set; } = string.Empty;
    public string Code { get; set; } = string.Empty;
}
