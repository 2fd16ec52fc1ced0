using Raldalio.Application.DTOs.Manager;

namespace EvtaRel.UI.Manager;

/// <summary>
/// To-do rows built from what a client said about a shift: a shift rated
/// badly, or a client saying nobody came.
/// </summary>
public static class FeedbackToDoListRows
{
    /// <summary>
    /// LowRating and Tile share the same text, so a row's What and the tile label compare equal.
    /// </summary>
    public const string LowRating = "Client feedback";
    public const string NoShow = "Client says nobody came";

    /// <summary>Dashboard tile: low-rating feedback only. No-shows get their own.</summary>
    public const string Tile = "Client feedback";

    /// <summary>
    /// The line that says the client asked to be called back.
    /// </summary>
    public const string ContactLine = "They would like to be contacted";

    /// <summary>
    /// Label of the button that opens the shift below a row.
    /// </summary>
    public const string OpenLabel = "Open the shift";

    /// <summary>
    /// No-shows are listed first, so anything that walks this array in order puts them ahead of low
    /// ratings.
    /// </summary>
    public static readonly string[] Whats = { NoShow, LowRating };

    private static readonly Dictionary<string, string> WhatOfKind = new(StringComparer.Ordinal)
    {
        ["visitnoshow"] = NoShow,
        ["visitfeedback"] = LowRating,
    };

    /// <summary>
    /// Null is rejected before the lookup, since a dictionary throws on a null key.
    /// </summary>
    public static bool IsKind(string kind) => kind != null && WhatOfKind.ContainsKey(kind);

    public static bool IsWhat(string what) => what != null && Whats.Contains(what, StringComparer.Ordinal);

    /// <summary>
    /// The dashboard does the database work and hands over the projection.
    /// </summary>
    public static ToDoListRow From(ManagerToDoListRowDto dto, DateTime today, int age)
    {
        // Throws KeyNotFoundException for any kind outside the two known ones, so callers check
        // IsKind first; the match is ordinal, so case counts.
        var what = WhatOfKind[dto.Kind];
        var lines = dto.UrgentLines ?? Array.Empty<string>();
        var reference = dto.UrgentRef ?? "";
        var visitKey = dto.VisitKey ?? "";
        // Kind, reference and submission time to the minute make the key, so two submissions about
        // one shift in the same minute share a key. Example: "visitnoshow:R12:202405061430".
        var dedupeKey = $"{dto.Kind}:{reference}:{dto.SubmittedOn:yyyyMMddHHmm}";
        // When the shift ran; without the shift's times the capture date
        // stands in.
        var visitWhen = ToDoListRows.VisitWhen(
            dto.VisitStart ?? dto.SubmittedOn,
            dto.VisitEnd ?? dto.SubmittedOn,
            today);
        // Without a worker name the service stands alone, with no trailing " with ".
        var service = !string.IsNullOrEmpty(dto.UrgentWorkerName)
            ? dto.ServiceName + " with " + dto.UrgentWorkerName
            : dto.ServiceName;

        // An empty or blank name reads "The client" here but "A client" in Client below, so each
        // reads right where it is used.
        var viewedAbout = string.IsNullOrWhiteSpace(dto.ClientName) ? "The client" : dto.ClientName;

        return new ToDoListRow(
            Key: dedupeKey,
            What: what,
            ClientId: dto.ClientId,
            Client: string.IsNullOrWhiteSpace(dto.ClientName)
                ? "A client"
                : dto.ClientName,
            Team: dto.PrimaryTeamName ?? string.Empty,
            TeamIds: dto.TeamIds,
            Record: visitWhen,
            RecordSub: service,
            Who: viewedAbout,
            Since: dto.SubmittedOn,
            SinceLabel: Raldalio.Client.Funding.FundingText.Stamp(dto.SubmittedOn),
            Why: Why(what, lines),
            AgeDays: age,
            AgeLabel: ToDoListRows.AgeLabel(age, false),
            Urgent: false,
            Route: UrgentToDoListRows.VisitRoute(visitKey),
            FollowUpKind: dto.Kind,
            FollowUpRef: reference,
            Lines: lines,
            FeedbackVisitKey: visitKey,
            AddedOn: dto.SubmittedOn);
    }

    /// <summary>
    /// Why to act: the first line the client gave, or a plain fallback, and
    /// the callback request when the client asked for one.
    /// </summary>
    private static string Why(string what, IReadOnlyList<string> lines)
    {
        // Only the first line the client gave becomes the reason; any others stay in UrgentLines.
        var why = lines.Count > 0
            ? lines[0]
            : what == NoShow ? "The client says nobody came" : "The client said the shift went badly";
        // The callback line is matched exactly and ordinally; it is appended even when it is also
        // the first line, which then repeats it.
        return lines.Contains(ContactLine) ? why + ". " + ContactLine : why;
    }

    /// <summary>
    /// The row points at the shift: the visit that was rated, not the staff
    /// member who did it.
    /// </summary>
    public static string PhoneRoute(ToDoListRow row) =>
        "/appointments/shift?key=" + Uri.EscapeDataString(row.FeedbackVisitKey ?? "");

    /// <summary>The row's headline.</summary>
    public static string Title(ToDoListRow row) =>
        row.What == NoShow
            ? row.Client + " says nobody came"
            : row.Client + " rated a shift badly";

    /// <summary>What to do about it, by the kind of thing going wrong.</summary>
    public static string Next(ToDoListRow row) =>
        row.What == NoShow
            ? "Check with the staff member and the client what happened, then say what you did."
            : "Talk with the client, and the staff member if it helps, then say what you did. The staff member does not see what the client said.";
}
