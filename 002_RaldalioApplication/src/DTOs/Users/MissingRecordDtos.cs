using Raldalio.Core.People;

namespace Raldalio.Application.DTOs.Users;

// One row of the Missing records table — one live occurrence of one
// requirement on one person. The occurrence stands alone: a person owing
// three police checks gets three rows, each opening its own editor.
public class MissingRecordRowDto
{
    public int UserId { get; set; }
    public RequirementAppliesTo Kind { get; set; }
    /// <summary>
    /// Empty rather than null when the requirement covers the whole entity, so a blank team cell
    /// means entity-wide.
    /// </summary>
    public string? TeamName { get; set; }  // "" for an entity-wide requirement
    public string? LeaderName { get; set; }

    // Empty on an entity-wide (or just-now-added, still unseen) requirement —
    // that person can satisfy it anywhere in the entity, so filtering it to
    // one team's list is exactly what the picker must not do later.
    public int[] TeamIds { get; set; } = System.Array.Empty<int>();
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// The state the row is missing in; DaysLeft and Expires only make sense for a row that is
    /// expiring.
    /// </summary>
    public MissingState State { get; set; }

    public DateTime? Expires { get; set; }
    /// <summary>
    /// Days until Expires, so a row expiring in three days carries 3; null where nothing expires.
    /// </summary>
    public int? DaysLeft { get; set; }

    public string RequirementKey { get; set; } = string.Empty;
    public string Item { get; set; } = string.Empty;

    // What this person is that makes the requirement apply — "Closing team
    // leader", "Your call (no default set)" — never a bare "Any position".
    public string? Caption { get; set; }

    public string Where { get; set; } = string.Empty;

    // When the missing or failed state began — the one date the records are
    // chased by. Null on an unreported row.
    public DateTime? FailedOn { get; set; }
    public string Tab { get; set; } = string.Empty;
    public string? Detail { get; set; }
}

// The page, and the settings the board's note and columns are read from —
// returned together so the page can never disagree with the numbers when a
// relevel changes what "Expiring" means.
public class MissingRecordsDto
{
    public List<MissingRecordRowDto> Rows { get; set; } = new();
    /// <summary>
    /// Whether expiring records are counted as missing at all; true unless the tenant turns it off.
    /// </summary>
    public bool CountExpiry { get; set; } = true;
    /// <summary>
    /// How many days before expiry a record starts to show as Expiring; 14 unless the tenant sets
    /// another window.
    /// </summary>
    public int WindowDays { get; set; } = 14;
}

// A position a requirement can apply to — named, never a bare id, so the
// matrix can be rendered straight from the response.
public class RequiredRecordPositionDto
{
    public int RoleId { get; set; }
    public string Name { get; set; } = string.Empty;
}

// One requirement's new state, as the matrix saves it.
public class RequiredRecordChange
{
    public string Key { get; set; } = string.Empty;
    public bool IsRequired { get; set; }
    /// <summary>
    /// The positions the requirement applies to once it is required; null leaves the positions as
    /// they are.
    /// </summary>
    public List<int>? PositionIds { get; set; }
}

// The page's Save — reporting settings and requirement changes in one call,
// because the page saves everything on one button.
public class UpdateRequiredRecordSettingsRequest
{
    /// <summary>
    /// Each nullable setting is changed only when sent, so a save can carry requirement changes
    /// alone.
    /// </summary>
    public bool? CountExpiry { get; set; }
    public int? WindowDays { get; set; }
    public int? PoliceCheckYears { get; set; }
    public List<RequiredRecordChange> Changes { get; set; } = new();
}
