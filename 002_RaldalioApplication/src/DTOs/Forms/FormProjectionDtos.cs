namespace Raldalio.Application.DTOs.Forms;

/// <summary>A form (journal) linked to a client.</summary>
public sealed record FormJournalLinkDto(int JournalId, int ClientId, bool HeldBack);

/// <summary>
/// One event on a form's collaboration stream — a consent/status transition
/// or a note. <c>Who</c> is a display name; <c>Note</c> is the supplied
/// reason/remark.
/// </summary>
public sealed record FormFeedbackDto(
    DateTime At, string Who, string Note, bool IsMine);

/// <summary>
/// One row of the client's previous forms (recent filings): reference number,
/// filed date, a short detail line, the noted level when present, and the
/// current status.
/// </summary>
public sealed record FormRecentDto(
    int Id, string Reference, DateTime? Filed, string Detail,
    string? Level, string Status);

/// <summary>
/// One row of the client's outbound form links (invitations sent). State is
/// a plain word ("Sent"/"Opened"/"Started"/"Completed"/"Expired"/"Revoked");
/// <c>CanSendAgain</c>/<c>CanRevoke</c> tell which actions apply.
/// </summary>
public sealed record FormSentLinkDto(
    int InvitationId, string Name, string State, DateTime? ExpiresAt,
    bool CanSendAgain, bool CanRevoke);

/// <summary>The stage a form sits at: its key and display name. Key null
/// when the status has no stage entry.</summary>
public sealed record FormStageRefDto(string? Key, string Name);

/// <summary>Who is holding a form and since when.</summary>
public sealed record FormPartByDto(string Who, DateTime At);

/// <summary>
/// One row of the staff stage timeline. <c>Kind</c> discriminates the
/// rendering — "status" marks a status-change row; every other row uses the
/// default event dot.
/// </summary>
public sealed record FormTimelineRowDto(
    DateTime At, string Who, string Did, string Note, string Tone,
    string Kind = "");
