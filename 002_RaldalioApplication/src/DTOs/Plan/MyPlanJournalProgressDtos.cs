/*
 * Carry journal entries through review. The types cover stored photos, a review queue split into
 * rows to review and rows returned, and a full detail of one entry with its milestones, marker
 * groups, review thread and the client's other entries. They also cover the requests and results
 * for approving, returning, pinning, undoing, creating and editing entries, and the result of
 * holding one back. The detail type adds read-only aliases marked JsonIgnore, which are computed
 * from its stored properties and never written to JSON. A queue row can also turn itself into
 * clipboard text.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Plan;

public sealed class JournalPhotoDto
{
    public int Id { get; set; }
    public int JournalId { get; set; }
    /// <summary>
    /// ContentType defaults to JPEG, so a photo built without one is labelled as a JPEG.
    /// </summary>
    public string ContentType { get; set; } = "image/jpeg";
    public string Data { get; set; } = string.Empty;
    public string FileName { get; set; } = string.Empty;
    public DateTime Taken { get; set; }
}

public class JournalReviewQueueDto
{
    public List<JournalQueueRowDto> ToReview { get; set; } = new();
    public List<JournalQueueRowDto> Returned { get; set; } = new();
}

public class JournalQueueRowDto
{
    public int JournalId { get; set; }
    public int ClientId { get; set; }
    public string Client { get; set; } = string.Empty;
    public int AuthorId { get; set; }
    public string Author { get; set; } = string.Empty;
    public string Type { get; set; } = string.Empty;
    public DateTime Since { get; set; }
    public DateTime Written { get; set; }
    public string Goal { get; set; } = string.Empty;
    public int? GoalId { get; set; }
    public string Text { get; set; } = string.Empty;
    public List<int> PhotoIds { get; set; } = new();
    public DateTime? ApprovedAt { get; set; }
    public int TimesReturned { get; set; }
    public bool Pinned { get; set; }

    /// <summary>
    /// The row as plain text, for the clipboard: who it is about, when it was written, its type,
    /// its writer and goal, then the entry itself on the next line.
    /// </summary>
    public string DownloadText()
    {
        // The date uses the invariant culture, so its form stays the same whatever the server's
        // culture is: day without a leading zero, short month name, four-digit year.
        var head = new List<string>
        {
            Client,
            Written.ToString("d MMM yyyy", System.Globalization.CultureInfo.InvariantCulture),
            Type,
            Author,
        };

        // Goal goes last in the header and is left out when it is empty.
        if (!string.IsNullOrEmpty(Goal))
        {
            head.Add(Goal);
        }

        // The filter drops any empty part, so a missing client, type or author leaves no doubled
        // separator: the parts "A", date, "", "B" join as "A · date · B". The entry text follows
        // after the platform's newline.
        return string.Join(" · ", head.Where(x => !string.IsNullOrEmpty(x))) + Environment.NewLine + Text;
    }
}

/// <summary>
/// The JsonIgnore aliases return the backing members themselves: Photos is the same list object as
/// PhotoIds, so adding to one shows in the other.
/// </summary>
public class JournalReviewDetailDto
{
    public int JournalId { get; set; }
    public int ClientId { get; set; }
    public string Client { get; set; } = string.Empty;
    public int AuthorId { get; set; }
    public string Author { get; set; } = string.Empty;
    public List<int> PhotoIds { get; set; } = new();
    public string Type { get; set; } = string.Empty;
    public int Status { get; set; }
    public string Text { get; set; } = string.Empty;
    public string Goal { get; set; } = string.Empty;
    public string Domain { get; set; } = string.Empty;
    public bool TicksMilestone { get; set; }
    public string? Tag { get; set; }
    public DateTime Written { get; set; }
    public DateTime? SentAt { get; set; }
    public DateTime Since { get; set; }
    public bool Pinned { get; set; }
    public int? ObjectiveId { get; set; }
    public int TimesReturned { get; set; }
    public int? IncidentId { get; set; }
    public List<JournalMilestoneDto> Milestones { get; set; } = new();
    public List<JournalMarkerGroupDto> MarkerGroups { get; set; } = new();
    /// <summary>
    /// ReturnNote reads this list in stored order, not by When, and skips returns whose text is
    /// blank, so if the latest return had no text, an earlier return's note is shown. Walked takes
    /// the highest Round here and is null when the list is empty, since Max would throw on an empty
    /// list; rounds 1, 1, 2 give 2.
    /// </summary>
    public List<JournalThreadMoveDto> Thread { get; set; } = new();
    public List<JournalOtherEntryDto> OtherEntries { get; set; } = new();

    /// <summary>The entry this one answers, when it answers one.</summary>
    public JournalOtherEntryDto? PreviousEntry { get; set; }

    /// <summary>When it was written: <see cref="Written"/>.</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public DateTime DateTime => Written;

    /// <summary>The goal it was written on: <see cref="ObjectiveId"/>.</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public int? GoalId => ObjectiveId;

    /// <summary>Its photos: <see cref="PhotoIds"/>.</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public List<int> Photos => PhotoIds;

    /// <summary>The client's other entries: <see cref="OtherEntries"/>.</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public List<JournalOtherEntryDto> Others => OtherEntries;

    /// <summary>What the latest return said, from the thread; null when it was never returned with a note.</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public string? ReturnNote => Thread.LastOrDefault(m => m.IsReturn && !string.IsNullOrWhiteSpace(m.Text))?.Text;

    /// <summary>The rounds the thread has gone through; null before it has any.</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public int? Walked => Thread.Count == 0 ? null : Thread.Max(m => m.Round);
}

public class HoldBackJournalResultDto
{
    public int? IncidentId { get; set; }
    public string? IncidentRefused { get; set; }
}

public class JournalMilestoneDto : IPathMilestone, Raldalio.Core.IDoneMilestone
{
    public string Text { get; set; } = string.Empty;
    public DateTime? Completed { get; set; }
    public bool IsThisEntry { get; set; }
    public int Order { get; set; }
    /// <summary>
    /// GroupId and GroupTitle are nullable, so a milestone need not belong to a group.
    /// </summary>
    public int? GroupId { get; set; }
    public int GroupOrder { get; set; }
    public string? GroupTitle { get; set; }
}

public class JournalMarkerGroupDto : IPathLadder
{
    public string Title { get; set; } = string.Empty;
    public int Order { get; set; }
    public int Target { get; set; }
    public List<JournalMarkerDto> Markers { get; set; } = new();
}

public class JournalMarkerDto
{
    public int Count { get; set; }
    public string Text { get; set; } = string.Empty;
    public bool IsThisEntry { get; set; }
}

public class JournalThreadMoveDto
{
    public DateTime When { get; set; }
    public string Act { get; set; } = string.Empty;
    public string Who { get; set; } = string.Empty;
    public string? Text { get; set; }
    public string? Note { get; set; }
    public bool IsReturn { get; set; }
    public string? Role { get; set; }
    public int Round { get; set; }
}

public class JournalOtherEntryDto
{
    public int JournalId { get; set; }
    public string Type { get; set; } = string.Empty;
    public DateTime Written { get; set; }
    public bool Pinned { get; set; }
    public string Author { get; set; } = string.Empty;
    public string Text { get; set; } = string.Empty;
    public List<int> PhotoIds { get; set; } = new();

    /// <summary>Who approved it.</summary>
    public string Manager { get; set; } = string.Empty;

    /// <summary>The signals it carries, by key.</summary>
    public List<string> SignalKeys { get; set; } = new();

    /// <summary>When it was written: <see cref="Written"/>.</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public DateTime DateTime => Written;
}

public class ApproveJournalsRequest
{
    public List<int> JournalIds { get; set; } = new();
    /// <summary>
    /// ReleaseHeld is a single flag, so it applies alike to every id in the list.
    /// </summary>
    public bool ReleaseHeld { get; set; }
}

public class ReturnJournalRequest
{
    public string Note { get; set; } = string.Empty;
    public bool ReleaseHeld { get; set; }
}

public class PinJournalRequest
{
    public bool Pinned { get; set; }
}

public class UndoJournalDecisionRequest
{
    public List<int> JournalIds { get; set; } = new();
}

public class JournalDecisionResultDto
{
    /// <summary>
    /// Done lists ids while Refused holds text, so a refusal is reported as a message rather than
    /// as an id.
    /// </summary>
    public List<int> Done { get; set; } = new();
    public List<string> Refused { get; set; } = new();
}

/// <summary>
/// Only the first four values are required; the marker, milestone, written time, appointment and
/// photos default to null when left out.
/// </summary>
public sealed record CreateJournalRequest(
    Guid RequestId,
    int ObjectiveId,
    int EntryType,
    string Content,
    int? ProgressMarkerId = null,
    int? MilestoneId = null,
    DateTime? WrittenAt = null,
    int? AppointmentId = null,
    List<JournalPhotoUpload>? Photos = null);

/// <summary>
/// Only Content is required; the entry type, the new photos and the photo ids to remove default to
/// null when left out.
/// </summary>
public sealed record EditJournalRequest(
    string Content,
    int? EntryType = null,
    List<JournalPhotoUpload>? Photos = null,
    List<int>? RemovePhotoIds = null);

/// <summary>
/// Photo bytes travel as a Base64 string; the file name and content type are optional and default
/// to null.
/// </summary>
public sealed record JournalPhotoUpload(string Base64Data, string? FileName = null, string? ContentType = null);
