using System;
using ValraNix.DocumentStorage.Enums;

namespace Raldalio.Application.DTOs.Documents;

/// <summary>
/// Lightweight document DTO for list views
/// </summary>
public record DocumentListDto(
    Guid Id,
    string EntityType,
    string EntityId,
    string Category,
    string? SubCategory,
    string OriginalFileName,
    long FileSize,
    string FileSizeFormatted,
    string ContentType,
    int VersionNumber,
    DateTime UploadedAt,
    Guid UploadedBy,
    string? UploadedByName,
    DocumentAccessLevel AccessLevel,
    DateTime? ExpiresAt,
    bool IsExpired,
    string? Description,
    // Verification fields
    DateTime? VerifiedAt = null,
    Guid? VerifiedBy = null,
    string? VerifiedByName = null,
    // Whether the current user is the one who uploaded (for "Filed by You" indicator)
    bool FiledByYou = false,
    // How deep in its record the file is attached: 0 for the record itself, above 0 for a file of one of its items
    int AttachmentLevel = 0);
