/*
 * Carries a document's editable metadata (description, access level and optional expiry), with
 * annotation-based length checking on the description.
 */
using ValraNix.DocumentStorage.Enums;
using System;
using System.ComponentModel.DataAnnotations;

namespace Raldalio.Application.DTOs.Documents;

/// <summary>
/// Request to update document metadata
/// </summary>
public class UpdateDocumentRequest
{
    /// <summary>
    /// A null description passes this check; only a non-null value longer than 500 characters
    /// fails.
    /// </summary>
    [MaxLength(500)]
    public string? Description { get; set; }

    /// <summary>
    /// Being a non-nullable enum, this takes the enum's zero value when a request omits it.
    /// </summary>
    public DocumentAccessLevel AccessLevel { get; set; }

    public DateTime? ExpiresAt { get; set; }
}
