using System.Linq;
using EvtaRel.UI.Services.Drafts;
using Raldalio.Core;
using Raldalio.Core.Time;

namespace EvtaRel.UI.Settings;

/// <summary>
/// The words the draft inventory on <c>/settings/this-computer</c> is written in — one place for the things
/// someone reads there, and the two confirmations, so the page cannot say one thing where a second surface says
/// another.
/// </summary>
/// <remarks>
/// A draft is never synced, so it is always this computer's.
/// </remarks>
public static class ThisComputerDraftsWording
{
    /// <summary>The page's group heading.</summary>
    public const string Group = "On this computer";

    /// <summary>Nothing part-written, and what a draft looks like when there is one.</summary>
    public const string None = "Nothing is part-written. A draft appears here while you are filling in a form and goes when it saves.";

    /// <summary>Takes someone back to what they stopped.</summary>
    public const string Open = "Open";

    /// <summary>Throws one draft away, after a confirmation.</summary>
    public const string Discard = "Discard";

    /// <summary>The button that keeps one draft in its confirmation.</summary>
    public const string Keep = "Keep it";

    /// <summary>The well heading above the bulk row.</summary>
    public const string DiscardAllTitle = "Discard all drafts";

    /// <summary>Throws every shown draft away, after one confirmation naming how many there are.</summary>
    public const string DiscardAll = "Discard all";

    /// <summary>The confirmation's keep button, for the bulk action — as <see cref="Keep"/> is for one.</summary>
    public const string KeepAll = "Keep them";

    /// <summary>What says where every row's text comes from, so someone is never left wondering whether another computer kept one.</summary>
    public const string Note = "Drafts are kept on this computer only, and each one clears itself the moment its record saves. Open takes you back to the form, and what you typed fills back in.";

    /// <summary>
    /// No full stop, because it stands alone as the whole line or follows the " · " separator. Both
    /// uses share this one text so they cannot drift apart.
    /// </summary>
    private const string CannotGoBack = "Raldalio can no longer put this back on its form";

    /// <summary>A saved draft's second line, from its answers' own save time and its state.</summary>
    public static string Line(DraftEntry draft, System.DateTime nowNz)
    {
        // Without a save time the state word is the whole line, so its first letter is raised to a
        // capital. In the other form it follows the separator and stays as written.
        if (draft.SavedAtUtc is not { } saved)
            return char.ToUpperInvariant(draft.StateWord[0]) + draft.StateWord.Substring(1);
        // The save time is held in UTC and turned into New Zealand time before When compares it
        // with nowNz, which is already local.
        return "Last typed " + When(NzClock.FromUtc(saved), nowNz) + " · " + draft.StateWord;
    }

    /// <inheritdoc cref="Line"/>
    /// <remarks>For a draft that can no longer be taken back to its form.</remarks>
    public static string LineWithoutOpen(DraftEntry draft, System.DateTime nowNz) => draft.SavedAtUtc is { } saved
        ? "Last typed " + When(NzClock.FromUtc(saved), nowNz) + " · " + CannotGoBack
        : CannotGoBack;

    /// <summary>A time, said as "today" or "yesterday" with the clock time, the weekday and date with the clock time within this year, and the full date otherwise.</summary>
    public static string When(System.DateTime atNz, System.DateTime nowNz)
    {
        // Only calendar days are compared, so 23:59 last night and 00:01 now reads as "yesterday",
        // not as two minutes ago. Both values must be in the same local time, or the day can
        // shift.
        var day = atNz.Date;
        if (day == nowNz.Date)
            return "today, " + NzStamp.Clock(atNz);
        // Taking a day off the date handles month and year edges. With now on 1 January, 31
        // December still reads "yesterday" because this test runs before the year test.
        if (day == nowNz.Date.AddDays(-1))
            return "yesterday, " + NzStamp.Clock(atNz);
        // Any other day in the current year, including a later one, gets the weekday form, such as
        // "Tue 4 Mar, 09:15".
        if (day.Year == nowNz.Year)
            return atNz.ToString("ddd d MMM", NzCulture.Nz) + ", " + NzStamp.Clock(atNz);
        // A time from another year shows the date with the year, such as "4 Mar 2023", and drops
        // the clock time.
        return atNz.ToString("d MMM yyyy", NzCulture.Nz);
    }

    /// <summary>A draft's confirmation — it says what is lost, which <see cref="Discarded"/> does not repeat afterwards.</summary>
    public static string ConfirmDiscard(DraftEntry draft) => draft.Scope?.FormId is null
        ? "Discard this draft? What was typed in it cannot be brought back."
        : "Discard these answers? They have not reached Raldalio, so they will never be sent.";

    /// <summary>What the bulk confirmation's well says before asking.</summary>
    public static string DiscardAllLine(int count) => $"Clears all {count} drafts listed above from this computer.";

    /// <summary>The bulk confirmation, naming how many drafts are discarded.</summary>
    public static string ConfirmDiscardAll(System.Collections.Generic.IReadOnlyCollection<DraftEntry> drafts) =>
        drafts.Any(d => d.Scope?.FormId is not null)
            ? $"Discard all {drafts.Count} drafts? Nothing typed in them can be brought back, and the form answers among them will never be sent."
            : $"Discard all {drafts.Count} drafts? Nothing typed in them can be brought back.";

    /// <summary>The done-announcement for one draft, naming it.</summary>
    public static string Discarded(string what) => "Discarded: " + what + ".";

    /// <summary>The bulk action's own done-announcement, naming how many.</summary>
    public static string DiscardedAll(int count) => count == 1 ? "1 draft discarded." : $"{count} drafts discarded.";
}
