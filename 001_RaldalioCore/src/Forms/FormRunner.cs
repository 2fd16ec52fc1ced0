namespace Raldalio.Core.Forms;

/// <summary>One question's answer.</summary>
public sealed record FormValue
{
    /// <summary>The keys a yes or no answer is kept as.</summary>
    public const string Yes = "yes";

    /// <summary>
    /// Both keys are held as a one-item Keys list, never as Flag.
    /// </summary>
    public const string No = "no";

    /// <summary>A text answer.</summary>
    public string Text { get; init; }

    /// <summary>
    /// A number answer.
    /// </summary>
    public decimal? Number { get; init; }

    /// <summary>
    /// A date answer; DueOn uses only the date part.
    /// </summary>
    public DateTime? Date { get; init; }

    /// <summary>A time of day, as text.</summary>
    public string Time { get; init; }

    /// <summary>A choice: usually one key, but a group of boxes keeps what is checked as several.</summary>
    public List<string> Keys { get; init; } = [];

    /// <summary>
    /// A picked record, held by its id.
    /// </summary>
    public int? Id { get; init; }

    /// <summary>
    /// A tick box; only true counts as given, so false reads as empty.
    /// </summary>
    public bool? Flag { get; init; }

    /// <summary>
    /// A grid: one answer per row.
    /// </summary>
    public List<Dictionary<string, FormValue>> Rows { get; init; } = [];

    /// <summary>The documents uploaded for the question.</summary>
    public List<Guid> Documents { get; init; } = [];

    /// <summary>Whether nothing was given, so a question left alone can be said to be.</summary>
    public bool IsEmpty =>
        string.IsNullOrWhiteSpace(Text)
        && Number is null
        && Date is null
        && string.IsNullOrWhiteSpace(Time)
        && Keys.Count == 0
        && Id is null
        && Flag is not true
        && Rows.Count == 0
        && Documents.Count == 0;

    /// <summary>
    /// These builders set one field and leave the rest empty or null, so IsEmpty is decided by that
    /// field alone.
    /// </summary>
    public static FormValue OfText(string text) => new() { Text = text };

    public static FormValue OfKey(string key) => new() { Keys = [key] };

    /// <summary>
    /// A yes or no answer is kept as a choice, so a No answer is not empty even though it is false.
    /// </summary>
    public static FormValue OfYesNo(bool yes) => new() { Keys = [yes ? Yes : No] };
}

/// <summary>A problem with one question's answer.</summary>
public sealed record FormProblem(string Field, string Message);
