using System.Collections.Generic;
using System.Linq;

namespace Raldalio.Core.Audit;

/// <summary>
/// How the logs behind a person's History tab read out together — what each
/// <see cref="HistorySource"/> is called and what a viewer is told is missing.
/// The log pages themselves (<see cref="AuditLogRules"/>) and one entry
/// (<see cref="AuditEntryRules"/>) are elsewhere.
/// </summary>
public static class PersonHistoryRules
{
    /// <summary>The name a witness uses for a log it could not read.</summary>
    public static string Label(HistorySource source) => source switch
    {
        HistorySource.Teams => "Teams",
        HistorySource.Funding => "Funding",
        HistorySource.Access => "Access",
        HistorySource.Comms => "Comms",
        _ => "People",
    };

    /// <summary>
    /// A log page's short witness, followed by what the viewer could not see at all.
    /// <paramref name="withheldSources"/> names the logs the viewer could not read.
    /// </summary>
    public static string CompactNote(AuditScope scope, int attempts, int changes, int hiddenByPermission,
        IReadOnlyCollection<HistorySource> withheldSources)
    {
        // There are at most two parts: the scoped line and the withheld-sources line.
        var parts = new List<string>(3);

        var scoped = AuditLogRules.CompactNote(scope, attempts, changes, hiddenByPermission);
        if (scoped.Length > 0) parts.Add(scoped);

        if (withheldSources.Count > 0) parts.Add(WithheldSourcesNote(withheldSources));

        return string.Join(' ', parts);
    }

    /// <summary>
    /// Why some of a person's history could not be shown at all, named by source —
    /// <c>""</c> when every source could be read.
    /// </summary>
    public static string WithheldSourcesNote(IReadOnlyCollection<HistorySource> withheld)
    {
        // This checks the count before deduplicating. An empty collection returns early, so the
        // join below always has at least one name.
        if (withheld.Count == 0) return "";

        // Deduplicated and put in a fixed order, so each source is named once.
        var names = withheld.Distinct().OrderBy(s => (int)s).Select(Label).ToList();

        // "Teams and Funding entries not shown — you do not hold those centres' keys.",
        // with "that centre's key." instead when there is only one to say it about.
        var joined = names.Count switch
        {
            1 => names[0],
            2 => $"{names[0]} and {names[1]}",
            _ => $"{string.Join(", ", names.Take(names.Count - 1))} and {names[^1]}",
        };

        // True when exactly one source remains after deduplication. This chooses "that centre's
        // key." over "those centres' keys.".
        var count = names.Count == 1;
        return $"{joined} entries not shown — you do not hold {(count ? "that centre's" : "those centres'")} key{(count ? "." : "s.")}";
    }

    /// <summary>A tab's heading, the same as a log page's.</summary>
    public static string EmptyTitle(AuditScope scope) => AuditLogRules.EmptyTitle(scope);

    /// <summary>
    /// "self" chooses second-person wording for someone viewing their own record. The default is
    /// the third-person wording for another person.
    /// </summary>
    public static string EmptyNote(AuditScope scope, bool self = false)
    {
        if (!self)
        {
            // One sentence per scope, since an attempt that failed is not a change.
            return scope == AuditScope.Attempts
                ? "Nothing failed, was refused, or was opened and abandoned on this person in this " +
                  "scope. That is not proof nobody tried — a failed or refused attempt has nowhere to be stored yet."
                : "Nothing has been recorded about this person in this scope, in any of the logs you can read. " +
                  "A record created and never edited since has one entry, not none, so an empty tab means the scope " +
                  "is empty rather than that nothing was written.";
        }

        // A person looking at their own history is spoken to directly.
        return scope == AuditScope.Attempts
            ? "Nothing you tried failed, was refused, or was abandoned in this scope, and nothing like that was tried on your record."
            : "Nothing has been recorded about you, or done by you, in this scope.";
    }
}
