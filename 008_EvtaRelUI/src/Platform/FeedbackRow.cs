namespace EvtaRel.UI.Platform;

using Raldalio.Application.DTOs.Management;
using Raldalio.Core.Time;
using Raldalio.Client.AppFeedback;

/// <summary>
/// One feedback report as a table row, with the fields the table shows, filters and sorts on.
/// </summary>
public sealed class FeedbackRow
{
    /// <param name="source">The report as the server returned it.</param>
    /// <param name="alike">How it compares with what is already resolved, worded by the caller.</param>
    public FeedbackRow(FeedbackReportDto source, string alike = "On its own")
    {
        // The report is kept whole so that IsOpen, ComesFirst and Id always read from it rather
        // than from the flattened text.
        Source = source;
        Alike = alike;

        Heading = FeedbackText.Title(source.Heading, source.Words);
        Words = source.Words;
        Kind = FeedbackText.KindLabel(source.Kind);
        Screen = string.IsNullOrWhiteSpace(source.Screen) ? "Unknown screen" : source.Screen;
        // Stage folds in the version it was done in and any duplicate, for display; StageWord
        // below leaves them out so it can be grouped and filtered on.
        Stage = FeedbackText.StageLabel(source.Stage, source.Kind, source.DoneInVersion, source.DuplicateOfId) + (source.TheyAdded ? " · they added" : string.Empty);
        StageWord = FeedbackText.StageLabel(source.Stage, source.Kind);
        // Once they have added to a report, the pill shows as "warn" whatever its stage.
        Tone = source.TheyAdded ? "warn" : FeedbackText.StageTone(source.Stage);
        From = string.IsNullOrWhiteSpace(source.SentByName) ? $"User {source.SentById}" : source.SentByName;
        App = FeedbackText.AppName(source.Product);
        FromSub = $"{App} {source.AppVersion}".Trim();
        // The date is converted to New Zealand time before formatting, so a report sent late in
        // the UTC day can show the next date.
        Sent = NzStamp.ToStamp(NzClock.ToNz(source.SentAt), "d MMM yyyy");
        // Sorting uses the raw ticks, since the "d MMM yyyy" text would sort in alphabetical
        // order.
        SentSort = source.SentAt.Ticks;
        Picture = source.PictureId is null ? "No" : "Yes";

        // Cleared first; otherwise in the list while open, and closed once answered.
        List = source.ClearedAt is not null ? ClearedTile : FeedbackText.IsOpen(source.Stage) ? InTheList : ClosedTile;
        // The cleared state is checked first, so a cleared report is in Cleared whether it is open
        // or answered; otherwise the stage decides between the list and Closed.
        Urgent = source.Urgent ? "Urgent" : NotUrgent;
    }

    /// <summary>The underlying report, for anything the row's flattened fields don't carry.</summary>
    public FeedbackReportDto Source { get; }

    /// <summary>The report's id, without the leading '#'.</summary>
    public int Id => Source.Id;

    /// <summary>The report's id as a string for tables.</summary>
    public string Number => $"#{Source.Id}";

    /// <summary>Whether this report has been cleared from the list.</summary>
    public bool IsCleared => Source.ClearedAt is not null;

    /// <summary>Whether this report is still awaiting a decision, by its stage.</summary>
    public bool IsOpen => FeedbackText.IsOpen(Source.Stage);

    /// <summary>Whether they marked it urgent.</summary>
    public bool IsUrgent => Source.Urgent;

    /// <summary>Whether the report comes first in the queue, by the same rule as
    /// <see cref="FeedbackText.ComesFirst(FeedbackReportDto)"/>.</summary>
    public bool ComesFirst => FeedbackText.ComesFirst(Source);

    /// <summary>The report's title, from its heading or what they typed.</summary>
    public string Heading { get; }

    /// <summary>What they typed, for the row's subtitle.</summary>
    public string Words { get; }

    /// <summary>The report's kind as a label, for the kind column.</summary>
    public string Kind { get; }

    /// <summary>The name of the app it was sent from, for filtering.</summary>
    public string App { get; }

    /// <summary>The screen it was sent from, or "Unknown screen".</summary>
    public string Screen { get; }

    /// <summary>The stage label with the resolution folded in, and a note when they added to it.</summary>
    public string Stage { get; }

    /// <summary>The bare stage label, without the resolution.</summary>
    public string StageWord { get; }

    /// <summary>"warn" when they added to it, otherwise the stage's tone, for the pill colour.</summary>
    public string Tone { get; }

    /// <summary>Their display name, with the raw id as the fallback.</summary>
    public string From { get; }

    /// <summary>The app and version they were running, for the row's subtitle.</summary>
    public string FromSub { get; }

    /// <summary>The date it was sent, in New Zealand time, for the table's date column.</summary>
    public string Sent { get; }

    /// <summary>Ticks for the date column, to sort the table on.</summary>
    public long SentSort { get; }

    /// <summary>"Yes" when a picture is attached, otherwise "No".</summary>
    public string Picture { get; }

    /// <summary>How it compares with what is already resolved, as worded by the caller.</summary>
    public string Alike { get; }

    /// <summary>The view tile this report lives in — <see cref="InTheList"/>, <see cref="ClosedTile"/> or
    /// <see cref="ClearedTile"/>.</summary>
    public string List { get; }

    /// <summary>The filter tile for reports still being worked on.</summary>
    public const string InTheList = "In the list";

    /// <summary>The filter tile for answered reports.</summary>
    public const string ClosedTile = "Closed";

    /// <summary>"Urgent" when they marked it so, otherwise <see cref="NotUrgent"/>.</summary>
    public string Urgent { get; }

    /// <summary>The filter tile for cleared reports, which can be put back.</summary>
    public const string ClearedTile = "Cleared";

    /// <summary>The filter value for the table's urgency filter.</summary>
    public const string NotUrgent = "Not urgent";
}
