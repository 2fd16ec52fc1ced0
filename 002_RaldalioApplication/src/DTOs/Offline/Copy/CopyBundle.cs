namespace Raldalio.Application.DTOs.Offline.Copy;

/// <summary>
/// Read-only picture of one person for offline use: identity, section states and the
/// per-area sections, copied as plain records.
/// </summary>
public sealed record CopyPerson
{
    /// <summary>
    /// Identifies the person; defaults to 0 when not set, so a zero id means no person was
    /// assigned.
    /// </summary>
    public int PersonId { get; init; }
    /// <summary><c>"client"</c> or <c>"family"</c>.</summary>
    public string Kind { get; init; } = "client";
    /// <summary>
    /// Starts as an empty identity rather than null, so readers can touch name fields without a
    /// null check.
    /// </summary>
    public CopyIdentity Identity { get; init; } = new();
    /// <summary>
    /// Per-section completion snapshot for the diet profile, so a client can render a
    /// completion indicator without reimplementing the rollup. Empty by default.
    /// </summary>
    public System.Collections.Generic.IReadOnlyList<Raldalio.Core.Offline.Copy.CopySectionState> Sections { get; init; } = [];
    /// <summary>Diet &amp; nutrition sections.</summary>
    public CopyInformation Information { get; init; }
    /// <summary>Physical health provider sections.</summary>
    public CopyHealth Health { get; init; }
    /// <summary>Mental health provider sections.</summary>
    public CopyMental Mental { get; init; }
    /// <summary>Appointment / plan summaries.</summary>
    public CopyPlan Plan { get; init; }
    /// <summary>Client notes.</summary>
    public CopyNotes Notes { get; init; }
    /// <summary>Staff diary entries.</summary>
    public CopyJournals Journals { get; init; }
    /// <summary>Phone-specific additions — omitted from the payload when null.</summary>
    [System.Text.Json.Serialization.JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
    public CopyPhoneClient? Phone { get; init; }
}

/// <summary>Who the picture is about — flattened from the person's personal basics.</summary>
public sealed record CopyIdentity
{
    /// <summary>
    /// Names default to empty strings, never null; the optional parts stay nullable and signal
    /// absence with null.
    /// </summary>
    public string FirstName { get; init; } = string.Empty;
    public string LastName { get; init; } = string.Empty;
    public string? MiddleName { get; init; }
    public string? PreferredName { get; init; }
    public string? AlsoKnownAs { get; init; }
    /// <summary>
    /// Stored alongside the separate name parts rather than built from them here, so it need not
    /// match them.
    /// </summary>
    public string FullName { get; init; } = string.Empty;
    public string? CompanyName { get; init; }
    public Raldalio.Core.Enums.Title? Title { get; init; }
    public Raldalio.Core.Enums.Gender? Gender { get; init; }
    public string? OtherGender { get; init; }
    /// <summary>
    /// Nullable so an unknown birth date is kept apart from a real value.
    /// </summary>
    public System.DateTime? DateOfBirth { get; init; }
    public string? ClientNumber { get; init; }
    public string? NHINumber { get; init; }
}
