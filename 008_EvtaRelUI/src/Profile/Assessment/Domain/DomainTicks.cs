using Raldalio.Core.Time;

namespace EvtaRel.UI.Profile.Assessment.Domain;

// One basis, whatever marks it — a journal, or a manager's tick with a note. Also where the
// wire's ticked + at + by become the line the user reads. Pure strings and dates, no Radzen:
// so it is the same words in every domain, for a program and a plan step alike.
public static class DomainTicks
{
    // Through the user's eyes — where the figure comes from.
    public const string Source = "Progress comes from journals or a manager's tick";

    // The one button that marks a thing, whichever it is. Without the phrase the button does not
    // say what it is for, so everyone reaches for the notepad.
    public static string MarkTitle(string noun, bool ticked, int journalsBehind)
    {
        if (ticked) return "Untick this " + noun + " (note required)";
        // Zero or a negative count both read as no journal, so the note is asked for; any higher
        // count names it, e.g. 3 gives "3 journals behind it".
        return journalsBehind <= 0
            ? "Tick this " + noun + " — no journal, note required"
            : $"Tick this {noun} — {Journals(journalsBehind)} behind it";
    }

    /// <summary>
    /// The untick heading names the noun, but the tick heading does not, because the tick dialog
    /// only opens when no journal backs the mark.
    /// </summary>
    public static string Head(string noun, bool ticked) => ticked ? "Untick this " + noun : "Tick without a journal";

    public static string Hint(string noun, bool ticked) => ticked
        ? "Say why it is being unticked. The note is kept on the audit trail."
        : "Nothing in the journals backs this " + noun + ". Say how you know it happened. The note is kept on the audit trail.";

    /// <summary>
    /// The example is fixed text, the same for every noun.
    /// </summary>
    public static string Placeholder(bool ticked) => ticked
        ? "e.g. Ticked in error, it was the Saturday group not the pool."
        : "e.g. Seen at the house visit on 6 Oct. Tania was there.";

    public static string SaveLabel(bool ticked) => ticked ? "Untick and save note" : "Tick and save note";

    // One line, the user's own eye:  "Ticked by Sam · 3 Jun 2026 · 1 journal"
    public static string LogHead(Raldalio.Application.DTOs.Plan.PlanStepTickDto t) =>
        $"{(t.Ticked ? "Ticked" : "Unticked")} by {t.ByName ?? "someone"} · {NzStamp.ToStamp(t.At, "d MMM yyyy")}"
        + (t.Ticked && t.JournalCount > 0 ? " · " + Journals(t.JournalCount) : "");

    // A tick with nothing behind it is the one case the user must be able to see and question.
    public static bool NoJournal(Raldalio.Application.DTOs.Plan.PlanStepTickDto t) => t.Ticked && t.JournalCount == 0;

    // The collapsed line — the thing the profile shows every time. Null when nothing is ticked (the
    // records arrive newest first, so the top of the list is what is there now).
    public static string? TickedLine(IReadOnlyList<Raldalio.Application.DTOs.Plan.PlanStepTickDto>? ticks)
    {
        // Only the newest record counts, so an older tick under a later untick gives null. An
        // empty or null list also gives null.
        if (ticks is not { Count: >= 1 } || ticks[0] is not { Ticked: true } t) return null;
        return "Ticked " + NzStamp.ToStamp(t.At, "d MMM yyyy") + (t.JournalCount == 0 ? " · no journal" : "");
    }

    /// <summary>
    /// Only exactly 1 takes the singular; 0 would read "0 journals", though the callers here never
    /// pass it.
    /// </summary>
    private static string Journals(int n) => n == 1 ? "1 journal" : $"{n} journals";
}
