using System.Linq;

namespace EvtaRel.UI.Admin;

/// <summary>
/// <para>
/// The controls for how long a computer's offline copy stays usable — the same shape as
/// <see cref="OfflinePhoneLeaseRows"/> for the phone.
/// </para>
/// <para>
/// The words a screen reader hears and the text a browser test finds are the same ones. Kept
/// apart from the rest so a test can reach the words and the choices without standing up a page.
/// </para>
/// </summary>
public static class OfflineCopyHoursRows
{
    /// <summary>The group of controls.</summary>
    public const string Heading = "Computers";

    /// <summary>
    /// The number-entry field.
    /// </summary>
    public const string Name = "Copy stays usable for";

    /// <summary>The button that saves what is shown.</summary>
    public const string Save = "Save hours";

    /// <summary>Said while the value is being written.</summary>
    public const string Saving = "Saving…";

    /// <summary>Said once it is written.</summary>
    public const string Saved =
        "The hours are saved. Each computer takes them the next time it reaches Raldalio.";

    /// <summary>What the page says until offline sign-in is on.</summary>
    public const string NotOn =
        "Set once offline sign-in is on. Until then a computer opens only with Raldalio.";

    /// <summary>
    /// What the page says beside the control for anyone without the right to change it.
    /// </summary>
    public const string AdministratorsOnly =
        "Only an administrator, or the privacy officer, sees and changes these hours.";

    /// <summary>
    /// What to say when the value will not load, rather than fall back to a default.
    /// </summary>
    public const string DidNotLoad = "The computer hours did not load";

    /// <summary>
    /// The hour options in the order the page offers them.
    /// </summary>
    public static IReadOnlyList<int> Choices { get; } = [24, 48, 72, 96, 120, 168];

    /// <summary>
    /// <see cref="Choices"/>, with the stored value added in order if the setting holds one
    /// that is not in the list.
    /// </summary>
    public static IReadOnlyList<int> ChoicesWith(int stored) =>
        Choices.Contains(stored) ? Choices : [.. Choices.Append(stored).Order()];

    /// <summary>
    /// One of <see cref="Choices"/>, as the words the control shows — the same words the phone uses.
    /// </summary>
    public static string Label(int hours) => OfflinePhoneLeaseRows.Label(hours);

    /// <summary>
    /// What the caption under the control says.
    /// </summary>
    public static string Caption(int hours) =>
        $"An approved computer's offline copy can be opened with the PIN for {Label(hours)} after the computer last reached Raldalio. Each time it reaches Raldalio the hours start again. Computers shows this as Usable until.";
}
