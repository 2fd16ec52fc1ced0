using System.Linq;

namespace EvtaRel.UI.Admin;

/// <summary>
/// <para>
/// The controls for how long a phone's PIN may open it while Raldalio cannot be reached.
/// </para>
/// <para>
/// The words a screen reader hears and the text a browser test finds are the same ones. Kept
/// apart from the rest so a test can reach the words and the choices without standing up a page.
/// </para>
/// </summary>
public static class OfflinePhoneLeaseRows
{
    /// <summary>The group of controls.</summary>
    public const string Heading = "Phones";

    /// <summary>
    /// The number-entry field.
    /// </summary>
    public const string Name = "Phone without Raldalio";

    /// <summary>The button that saves what is shown.</summary>
    public const string Save = "Save hours";

    /// <summary>Said while the value is being written.</summary>
    public const string Saving = "Saving…";

    /// <summary>Said once it is written.</summary>
    public const string Saved =
        "The hours are saved. Each phone takes them at its next sign-in with Raldalio.";

    /// <summary>What the page says until offline sign-in is on.</summary>
    public const string NotOn =
        "Set once offline sign-in is on. Until then a phone opens only with Raldalio.";

    /// <summary>
    /// What the page says beside the control for anyone without the right to change it.
    /// </summary>
    public const string AdministratorsOnly =
        "Only an administrator, or the privacy officer, sees and changes these hours.";

    /// <summary>
    /// What to say when the value will not load, rather than fall back to a default.
    /// </summary>
    public const string DidNotLoad = "The phone hours did not load";

    /// <summary>
    /// The hour options in the order the page offers them.
    /// </summary>
    public static IReadOnlyList<int> Choices { get; } = [12, 24, 48, 72, 96, 120, 168];

    /// <summary>
    /// <see cref="Choices"/>, with the stored value added in order if the setting holds one
    /// that is not in the list.
    /// </summary>
    public static IReadOnlyList<int> ChoicesWith(int stored) =>
        Choices.Contains(stored) ? Choices : [.. Choices.Append(stored).Order()];

    /// <summary>
    /// One of <see cref="Choices"/>, as the words the dropdown shows.
    /// </summary>
    public static string Label(int hours)
    {
        // One hour is the only singular case; every other count, including zero, takes "hours".
        if (hours == 1)
        {
            return "1 hour";
        }

        // Only whole days of at least one are also given in days; 36 stays "36 hours", and zero or
        // a negative never reads as "0 days".
        if (hours >= 24 && hours % 24 == 0)
        {
            // The single day is written out separately so the label reads "1 day" rather than "1
            // days"; 168 becomes "168 hours (7 days)".
            return hours == 24 ? "24 hours (1 day)" : $"{hours} hours ({hours / 24} days)";
        }

        // Any other stored value, including one added by ChoicesWith from outside the list, still
        // gets a label rather than failing.
        return $"{hours} hours";
    }

    /// <summary>
    /// What the caption under the dropdown says.
    /// </summary>
    public static string Caption(int hours) =>
        "A phone's PIN opens it when Raldalio cannot be reached for " +
        Label(hours) +
        " after its last sign-in with Raldalio. Each sign-in with Raldalio starts it again. " +
        "Only for positions with Phone offline in What works offline.";
}
