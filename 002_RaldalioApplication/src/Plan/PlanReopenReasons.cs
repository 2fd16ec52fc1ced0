namespace Raldalio.Application.Plan;

/// <summary>
/// Why someone who has decided could want to take a decision back, and how
/// the note that says what happened reads once it is in the record.
/// </summary>
public static class PlanReopenReasons
{
    public const string Mistake = "mistake";
    public const string Wrong = "wrong";
    public const string Other = "other";

    /// <summary>The reasons, in the order they are offered.</summary>
    public static readonly IReadOnlyList<string> Keys = [Mistake, Wrong, Other];

    /// <summary>
    /// What a reason reads as in the record once it is written down. "Other"
    /// reads as the writer's own words when there are any.
    /// </summary>
    public static string? Reads(string key, string? note)
    {
        // "Other" is the one reason that may carry the writer's own words, so a blank note falls
        // back to its label.
        if (key == Other)
        {
            return string.IsNullOrWhiteSpace(note) ? Label(key) : note!.Trim();
        }

        // An unknown key has an empty label, and it reads as null rather than as an empty string.
        var label = Label(key);
        return string.IsNullOrEmpty(label) ? null : label;
    }

    /// <summary>
    /// Unknown keys map to an empty string, which Reads turns into null.
    /// </summary>
    public static string Label(string key) => key switch
    {
        Mistake => "Ended by mistake",
        Wrong => "The wrong answer was recorded",
        Other => "Something else",
        _ => string.Empty,
    };

    /// <summary>Whether a reason alone is enough, or "something else" needs words too.</summary>
    public static bool IsComplete(string key, string? note)
        => key is Mistake or Wrong || (key == Other && !string.IsNullOrWhiteSpace(note));
}
