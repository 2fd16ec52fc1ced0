using System.Runtime.CompilerServices;
using Raldalio.Application.DTOs.Plan;

namespace EvtaRel.UI.Profile.Assessment.Controls;

/// <summary>
/// What the assistant has read out of the notes for each life domain's rating.
///
/// Kept against the session, not against a sheet, because a sheet is re-created every time its card is
/// opened while the sittings are not - the same distinction as <see cref="AsmtNotesCoverageStore"/>.
/// </summary>
public static class AsmtRatingReadStore
{
    private static readonly ConditionalWeakTable<AssessmentSession, Dictionary<int, PlanDomainRatingReadDto>> Reads = new();

    /// <summary>The read-out for one domain, or <see langword="null"/> if the assistant has read nothing out for it.</summary>
    public static PlanDomainRatingReadDto For(AssessmentSession session, int lifeDomainId) =>
        Reads.TryGetValue(session, out var read) && read.TryGetValue(lifeDomainId, out var r) ? r : null;

    /// <summary>
    /// Take in what the notes gave one domain, or remove it when <paramref name="read"/> is <see langword="null"/>,
    /// and notify the session.
    /// </summary>
    public static void Set(AssessmentSession session, int lifeDomainId, PlanDomainRatingReadDto read)
    {
        // The per-session map is created on first write, so a null read on a session with no map
        // still creates an empty one.
        var apply = Reads.GetValue(session, _ => new());
        // A null read removes the domain, so For then returns null just as if nothing was ever
        // read.
        if (read == null) apply.Remove(lifeDomainId);
        else apply[lifeDomainId] = read;
        // Notified even when removing a domain that was never there.
        session.Notify();
    }

    /// <summary>Forget what the notes gave one domain.</summary>
    public static void Clear(AssessmentSession session, int lifeDomainId) => Set(session, lifeDomainId, null);
}
