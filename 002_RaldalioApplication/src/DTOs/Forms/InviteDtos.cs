using Raldalio.Core.Forms;

namespace Raldalio.Application.DTOs.Forms;

/// <summary>What you're about to send, presented with exactly what goes to the person.</summary>
public sealed record InvitePreviewDto
{
    /// <summary>False when someone fell out of order. Sending anyway wastes a login and leaves a half-finished account.</summary>
    public bool CanSend { get; init; }
    /// <summary>
    /// Each entry is a reason the invite cannot go yet. Read it alongside CanSend, since this
    /// record never ties the two together itself.
    /// </summary>
    public List<string> Blockers { get; init; } = new();

    /// <summary>The actual welcome message, signature and all, because a thing may say exactly what is going out.</summary>
    public List<PreviewMessageDto> Messages { get; init; } = new();

    /// <summary>Where this goes, as the employee sees it.</summary>
    public string To { get; init; } = "";
    /// <summary>
    /// Closing text shown under the preview. Like To, it starts empty rather than null, so it can
    /// be displayed without a check.
    /// </summary>
    public string Foot { get; init; } = "";

    /// <summary>How it travels, and that the file attachment is not trusted to arrive.</summary>
    public string ChannelNote { get; init; } = "";

    /// <summary>What actually goes with the welcome.</summary>
    public EmploymentPreviewDto? Documents { get; init; }
}

/// <summary>One message as it would be sent: which template it came from, where it goes, its wording,
/// whether that wording is approved and by whom, and what goes with it.</summary>
public sealed record PreviewMessageDto(
    string TemplateKey,
    string Channel,
    string To,
    string Subject,
    string Body,
    bool Approved,
    string ApprovedBy,
    List<string>? Attachments = null);

/// <summary>
/// Outcome of one invite attempt. Problems lists what went wrong, and Row is the new staff line
/// when there is one.
/// </summary>
public sealed record InviteResultDto
{
    /// <summary>
    /// Ok alone says whether the invite worked. Check it before using Row or Problems.
    /// </summary>
    public bool Ok { get; init; }
    public string Message { get; init; } = "";
    /// <summary>
    /// Starts as an empty list, never null, so an invite with no problems can be looped over
    /// without a check.
    /// </summary>
    public List<string> Problems { get; init; } = new();
    /// <summary>
    /// Null when no staff row is returned. Check Ok or test for null before using it.
    /// </summary>
    public NewStaffRowDto? Row { get; init; }
}

/// <summary>One message that was actually sent, as it is kept: <c>who</c> it went to is the address the
/// channel was given, not a person, because the person is only whoever the address turned out to be once
/// they registered. <c>tone</c> and <c>status</c> are taken from the response to the send at the time, since
/// that is the only place anything reports them; <c>status_note</c> is the channel's own wording behind it
/// (the error a channel gave, or "left for a human" on a disabled channel) and is kept exactly as it was, not
/// translated, because a failure has to be reported in the language the thing spoke it in. <c>approved_by</c>
/// is whoever said the wording was fit to say before it went, which for most of what is said is still the same
/// person, but is not always, and now is recorded rather than worked out after.
/// <c>attachments</c> is what else went with it, as each thing's <c>name — description</c>,
/// the same shape the preview's list already has, carried through to here rather than left on the page.</summary>
public sealed record SentMessageDto(
    int Id,
    string Channel,
    string To,
    string Subject,
    string Body,
    DateTime At,
    string Status,
    string Tone,
    string StatusNote,
    string SentBy,
    string ApprovedBy,
    List<string>? Attachments = null);
