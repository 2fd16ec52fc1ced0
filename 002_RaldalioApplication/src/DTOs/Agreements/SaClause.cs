/*
 * Shapes the data for the Clause detail screen: the clause's own fields and wording, counts of the
 * templates and agreements that use it, an optional client to preview it against, and lists of
 * holders and resolved tokens. SaPreviewClientDto describes that client, with flags marking a test
 * or sample client.
 */
using Raldalio.Core.Agreements;

namespace Raldalio.Application.DTOs.Agreements;

public class SaPreviewClientDto
{
    public int ClientId { get; set; }

    public int ServiceLineId { get; set; }

    /// <summary>A client starred "Test Client".</summary>
    public bool IsTest { get; set; }

    /// <summary>A "Sample Client".</summary>
    public bool IsSample { get; set; }

    public string Name { get; set; } = string.Empty;

    public string ServiceTypeName { get; set; } = string.Empty;

    /// <summary>The client's goals, or null when there are none to show.</summary>
    public string? Goals { get; set; }
}

/// <summary>The Clause detail's working set.</summary>
public class SaClauseDetailDto
{
    public int Id { get; set; }

    public string Name { get; set; } = string.Empty;

    public string Category { get; set; } = string.Empty;

    public string Title { get; set; } = string.Empty;

    public string Meta { get; set; } = string.Empty;

    public string Used { get; set; } = string.Empty;

    /// <summary>
    /// Content and Display are nullable, so either may be absent.
    /// </summary>
    public string? Content { get; set; }

    public string? Display { get; set; }

    public bool IsActive { get; set; }

    public int Templates { get; set; }

    public int Agreements { get; set; }

    /// <summary>
    /// Null when no client is chosen for the preview.
    /// </summary>
    public SaPreviewClientDto? PreviewClient { get; set; }

    public List<SaClauseHolderDto> Holders { get; set; } = new();

    /// <summary>
    /// Both lists start empty rather than null.
    /// </summary>
    public List<SaResolvedTokenDto> ResolvedTokens { get; set; } = new();
}
