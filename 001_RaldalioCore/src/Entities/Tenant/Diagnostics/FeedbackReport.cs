using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Diagnostics;

/// <summary>
/// A piece of feedback about the software, sent in from the help panel: a bug ("something
/// is wrong"), an idea ("I wish it could"), or a question ("what is this for").
///
/// What is sent is account-level software information, not client records: <see cref="Words"/>
/// holds what the sender typed, and <see cref="FactsJson"/> the simple facts about their
/// browser and system (useful for a bug report).
/// </summary>
public class FeedbackReport
{
    /// <summary>
    /// Store key; the sender, the feedback kind, the stage and any duplicate link all point at
    /// reports by this number.
    /// </summary>
    public int Id { get; set; }

    /// <summary>What kind of thing this is, chosen by the sender (see <see cref="FeedbackKind"/>).</summary>
    public FeedbackKind Kind { get; set; }

    /// <summary>Where the report has got to (see <see cref="FeedbackStage"/>).</summary>
    public FeedbackStage Stage { get; set; }

    /// <summary>What the sender typed, which is the whole of the report.</summary>
    public string Words { get; set; } = string.Empty;

    /// <summary>The one-line heading given to this report, or null until there is one.</summary>
    public string? Heading { get; set; }

    /// <summary>
    /// The screen the sender was on when they sent this (a short name the front end
    /// gives it), or null for one sent from somewhere with no name.
    /// </summary>
    public string? Screen { get; set; }

    /// <summary>
    /// The address the sender was at when they sent this, kept beside the screen name so
    /// the reader can tell two similar screens apart, or null for one sent with nothing at
    /// hand.
    /// </summary>
    public string? Route { get; set; }

    /// <summary>
    /// Which product the feedback is about, stamped on the device when it is known; null
    /// when it is not, and on older reports.
    /// </summary>
    public string? Product { get; set; }

    /// <summary>The version of the software the sender was running, so a report names it.</summary>
    public string AppVersion { get; set; } = null!;

    /// <summary>
    /// The simple facts the sender's device worked out about their browser and system,
    /// stored as json - browser, system, screen size and the time they were at. Null when
    /// there was nothing to note down.
    /// </summary>
    public string? FactsJson { get; set; }

    /// <summary>
    /// The steps the sender took for a bug report, as a JSON array of step strings; null
    /// when there are none and on older reports.
    /// </summary>
    public string? StepsJson { get; set; }

    /// <summary>
    /// Further details about what the sender did on the screen before sending, as JSON.
    /// Null when there was nothing to record.
    /// </summary>
    public string? DetailsJson { get; set; }

    /// <summary>The answer given back, once there is one.</summary>
    public string? Reply { get; set; }

    /// <summary>
    /// The version the answer says this was done in, once it has been answered. Null while
    /// it is still waiting to be seen.
    /// </summary>
    public string? DoneInVersion { get; set; }

    /// <summary>
    /// The report this one repeats, once it has been set aside that way, otherwise null.
    /// </summary>
    public int? DuplicateOfId { get; set; }

    /// <summary>When the sender confirmed it and it was sent. Set once, at that step.</summary>
    public DateTime SentAt { get; set; }

    /// <summary>The user who sent it.</summary>
    public int SentById { get; set; }

    /// <summary>When the report's contents were last changed; null when it was never edited.</summary>
    public DateTime? ModifiedAt { get; set; }

    /// <summary>The user who last changed the report; null when it was never edited beyond its original record.</summary>
    public int? ModifiedById { get; set; }

    /// <summary>When a reply was given; null while the report is still unanswered.</summary>
    public DateTime? AnsweredAt { get; set; }

    /// <summary>
    /// When the sender has come back and read the reply, marking that they have seen it; null
    /// while the reply simply waits for them.
    /// </summary>
    public DateTime? SenderSeenAt { get; set; }

    /// <summary>
    /// When the sender hid this report from their own list of feedback, while the report
    /// itself is still kept; null while it is still being shown there.
    /// </summary>
    public DateTime? ClearedAt { get; set; }

    /// <summary>
    /// The user who cleared it, once someone has, otherwise null.
    /// </summary>
    public int? ClearedById { get; set; }

    /// <summary>
    /// When the report last changed in a way its own sender should know about, so the list
    /// they see can mark just those. Null while nothing about it has changed.
    /// </summary>
    public DateTime? ChangedAt { get; set; }

    /// <summary>
    /// When someone other than the sender added words to the report; null for a report
    /// nobody else has had a hand in.
    /// </summary>
    public DateTime? SenderAddedAt { get; set; }

    /// <summary>
    /// Whether the sender marked this as urgent when they sent it.
    /// </summary>
    public bool IsUrgent { get; set; }

    /// <summary>
    /// When an urgent report has been dealt with; null while it still counts among what
    /// needs an answer.
    /// </summary>
    public DateTime? UrgentAt { get; set; }

    /// <summary>
    /// The report's own mark, from the first time it is sent, so a report that reaches the
    /// service again under that same mark replaces itself rather than arriving a second
    /// time. Null for one sent before this mark was kept.
    /// </summary>
    public Guid? SendKey { get; set; }
}
