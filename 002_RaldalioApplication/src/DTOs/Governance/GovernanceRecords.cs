/*
 * Carries governance data between the application and its callers: a wide register row used for
 * complaints, contract service types, a file's content, priorities with their plan actions, a
 * state update on one record, and the request that saves a meeting's minutes. All are plain
 * mutable classes with no logic. List members start empty rather than null, and values a caller
 * may omit are nullable.
 */
namespace Raldalio.Application.DTOs.Governance;

/// <summary>
/// One flat row covers several kinds of governance entry. NextDue, NextReview and LastDone are held
/// as text, while Received, SentAt and EnrolledAt are DateTime values.
/// </summary>
public sealed class GovComplaintDto
{
    public string Area { get; set; } = string.Empty;
    public DateTime EnrolledAt { get; set; }
    public string Evidence { get; set; } = string.Empty;
    public string Frequency { get; set; } = string.Empty;
    public int Id { get; set; }
    public string Issue { get; set; } = string.Empty;
    public string Kind { get; set; } = string.Empty;
    public string? LastDone { get; set; }
    public string Name { get; set; } = string.Empty;
    public string NextDue { get; set; } = string.Empty;
    public string NextReview { get; set; } = string.Empty;
    public bool Overdue { get; set; }
    public string? Owner { get; set; }
    /// <summary>
    /// A list of owner ids that sits beside the single display string Owner; it starts empty, not
    /// null.
    /// </summary>
    public List<int> OwnerIds { get; set; } = new();
    public DateTime Received { get; set; }
    public string Reference { get; set; } = string.Empty;
    public string Requirement { get; set; } = string.Empty;
    public bool Resolved { get; set; }
    public DateTime SentAt { get; set; }
    public DateTime? Since { get; set; }
    public string Standing { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    public string Task { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public DateTime? Until { get; set; }
    public string WrittenBy { get; set; } = string.Empty;
    /// <summary>The complaint form in the Forms centre that a row opens.</summary>
    public long FormId { get; set; }
    public string Source { get; set; } = string.Empty;
    /// <summary>
    /// Acknowledged and OutcomeTold are nullable dates, so an unset step stays distinct from any
    /// real date.
    /// </summary>
    public DateTime? Acknowledged { get; set; }
    public DateTime? OutcomeTold { get; set; }
    public string? Outcome { get; set; }
    public string? Learning { get; set; }
}

public sealed class GovContractServiceTypeDto
{
    public int Id { get; set; }
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
}

public sealed class GovFileContentDto
{
    public string? ContentType { get; set; }
    public string FileName { get; set; } = string.Empty;
    /// <summary>
    /// The content as a Base64 string, not a byte array; Convert.FromBase64String turns it back
    /// into bytes.
    /// </summary>
    public string Base64 { get; set; } = string.Empty;
}

public sealed class GovPriorityDto
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Each priority carries its own list of plan actions, which starts empty.
    /// </summary>
    public List<GovPlanActionDto> Actions { get; set; } = new();
}

public sealed class GovUpdateRequest
{
    /// <summary>
    /// Optional; null means the update names no date.
    /// </summary>
    public DateTime? OnDate { get; set; }
    public int RecordId { get; set; }
    public string State { get; set; } = string.Empty;
    public string Text { get; set; } = string.Empty;
}

public sealed class SaveGovMeetingRequest
{
    /// <summary>
    /// Apologies, Attending and Present are three separate id lists. Each starts empty, and nothing
    /// here stops one id from appearing in more than one of them.
    /// </summary>
    public List<int> Apologies { get; set; } = new();
    public List<int> Attending { get; set; } = new();
    public int? ChairId { get; set; }
    /// <summary>The earlier draft meeting these minutes confirm; null when none.</summary>
    public int? ConfirmMeetingId { get; set; }
    public List<GovConflictDto> Conflicts { get; set; } = new();
    public DateTime Date { get; set; }
    public string GeneralBusiness { get; set; } = string.Empty;
    /// <summary>Null for a new meeting.</summary>
    public int? Id { get; set; }
    public List<SaveGovItem> Items { get; set; } = new();
    public List<int> Present { get; set; } = new();
    /// <summary>
    /// Typed by the core GovMeetingType enum; when left unset it holds that enum's zero value.
    /// </summary>
    public Raldalio.Core.Governance.GovMeetingType Type { get; set; }
}
