using Raldalio.Core.Forms;

namespace Raldalio.Application.DTOs.Forms;

/// <summary>
/// One form type with its live + draft + hold counters, behavior flags,
/// and operator-configured tiers — the shape the catalog page (rewrite
/// versions screen) renders as a row and expands into a tier grid.
/// </summary>
public sealed record FormTypeSummaryDto
{
    public int Id { get; init; }
    /// <summary>
    /// Stable identifier for the type, kept apart from Id; Name is only the display label.
    /// </summary>
    public string Key { get; init; } = "";
    public string Name { get; init; } = "";
    public bool IsSystem { get; init; }

    /// <summary>Version the portal serves, or <c>null</c> = no published body.</summary>
    public int? PublishedVersion { get; init; }

    /// <summary>
    /// Null whenever PublishedVersion is null, since nothing has been published.
    /// </summary>
    public DateTime? PublishedAt { get; init; }

    /// <summary>Version of the unpublished draft; supplants <see cref="PublishedVersion"/> for new files.</summary>
    public int? DraftVersion { get; init; }

    /// <summary>
    /// Set together with DraftVersion and DraftAt; all three are null when no draft is staged.
    /// </summary>
    public string? DraftBy { get; init; }

    public DateTime? DraftAt { get; init; }

    /// <summary>Filed instances, the permanent live record; any status.</summary>
    public int Filed { get; init; }

    /// <summary>Filed and not yet concluded instances - the re-filing conflict count.</summary>
    public int Open { get; init; }

    /// <summary>Whether forms of this type admit a new filing at all.</summary>
    public bool CanFile { get; init; }

    /// <summary>Non-null = take-new-filings gate closed for this type.</summary>
    public string? Hold { get; init; }

    /// <summary>
    /// Defaults to an empty body, so a row without a definition never carries a null Body.
    /// </summary>
    public FormDefinitionBody Body { get; init; } = new();

    /// <summary>
    /// Empty list, never null, when the operator has configured no tiers.
    /// </summary>
    public List<FormTierDto> Tiers { get; init; } = [];
}
