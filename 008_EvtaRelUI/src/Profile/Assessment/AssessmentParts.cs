using System.Linq;
using Raldalio.Application.DTOs.Plan;

namespace EvtaRel.UI.Profile.Assessment;

/// <summary>
/// Where a part begins and what is in it — derived, not stored.
/// </summary>
public static class AssessmentParts
{
    public sealed record Part(string Key, string Label, string Note, AssessmentPlace Start);

    public sealed record Page(string Label, bool Done, bool On, AssessmentPlace Place);

    /// <summary>The parts, derived from the records themselves.</summary>
    public static System.Collections.Generic.IReadOnlyList<Part> Of(AssessmentSession s)
    {
        var parts = new System.Collections.Generic.List<Part>
        {
            new("notes", "The write-up", string.Empty,
                new AssessmentPlace(AssessmentStep.Notes)),
            new("setup", "About this plan", string.Empty,
                new AssessmentPlace(AssessmentStep.Setup)),
        };

        // The carry-over part exists only for a switch, which changes the part count Here reports.
        if (s.IsSwitch)
        {
            parts.Add(new("switch", "What carries over", string.Empty,
                new AssessmentPlace(AssessmentStep.Switch)));
        }

        // The about-me part opens on the first area in All, so All must never be empty.
        parts.Add(new("about", "About me", AboutNote(s),
            new AssessmentPlace(AssessmentStep.About, AssessmentAboutMe.All[0].Key)));

        // The domains part starts at the lowest SortOrder; with no domains the part is left out
        // entirely, so later parts shift down by one.
        var first = s.Assessment.Domains
            .OrderBy(d => d.SortOrder)
            .FirstOrDefault();
        if (first is not null)
        {
            parts.Add(new("dom", "Domains", DomainsNote(s),
                new AssessmentPlace(AssessmentStep.Domain, DomainId: first.LifeDomainId)));
        }

        parts.Add(new("review", ReviewLabel(s), string.Empty, new AssessmentPlace(AssessmentStep.Review)));

        return parts;
    }

    /// <summary>Which part a place is in.</summary>
    public static string KeyOf(AssessmentPlace place) => place.Step switch
    {
        AssessmentStep.Notes => "notes",
        AssessmentStep.Setup => "setup",
        AssessmentStep.Switch => "switch",
        AssessmentStep.About => "about",
        AssessmentStep.Domain => "dom",
        AssessmentStep.Review => "review",
        _ => "onboarding",
    };

    /// <summary>
    /// Where the worker is within the parts. The index into <see cref="Of"/>, so the rail can say
    /// <c>Part 4 of 6</c>; null when the place is in no part.
    /// </summary>
    public static (Part Part, int At, int Of)? Here(AssessmentSession s)
    {
        var parts = Of(s);
        var key = KeyOf(s.Place);
        // KeyOf returns "onboarding" for steps outside every part; no part has that key, so the
        // index is -1 and Here returns null.
        var at = parts.ToList().FindIndex(p => p.Key == key);
        return at < 0 ? null : (parts[at], at, parts.Count);
    }

    /// <summary>The part that comes after the one a place is in. Null outside the about-me and
    /// domain parts, when the part is the last, or when the next place already falls in that
    /// part.</summary>
    public static Part NextPart(AssessmentSession s)
    {
        // RailPlace folds a domain's page-in steps back onto its list page, so being deep inside a
        // domain still counts as the domain part.
        var key = KeyOf(s.Place.RailPlace);
        if (key != "about" && key != "dom")
        {
            return null;
        }

        var parts = Of(s);
        var at = parts.ToList().FindIndex(p => p.Key == key);
        // The last part has nothing after it, and a key missing from the list gives no next part
        // either.
        if (at < 0 || at + 1 >= parts.Count)
        {
            return null;
        }

        var next = parts[at + 1];
        // A next place that already lands in the following part means the flow will carry the
        // worker there itself, so no separate jump to that part is offered.
        return s.NextPlace is null || KeyOf(s.NextPlace) != next.Key ? next : null;
    }

    /// <summary>The steps a part is made of, what is done in them, and where the worker is now.
    /// Derived, not stored.</summary>
    public static System.Collections.Generic.IReadOnlyList<Page> Inside(AssessmentSession s, string partKey)
    {
        switch (partKey)
        {
            case "about":
                return AssessmentAboutMe.All
                    .Select(x => new Page(
                        x.RailName,
                        !string.IsNullOrWhiteSpace(s.AboutMeText(x.Key))
                            || s.Assessment.Extras.AboutMeUnchanged.Contains(x.Key),
                        s.Place.Step == AssessmentStep.About && s.Place.AboutKey == x.Key,
                        new AssessmentPlace(AssessmentStep.About, x.Key)))
                    .ToList();
            case "dom":
                return s.Assessment.Domains
                    .OrderBy(d => d.SortOrder)
                    .Select(d => new Page(
                        d.Name,
                        d.IsRated,
                        s.Place.Step == AssessmentStep.Domain && s.Place.DomainId == d.LifeDomainId,
                        new AssessmentPlace(AssessmentStep.Domain, DomainId: d.LifeDomainId)))
                    .ToList();
            // Parts other than about-me and domains have no inner pages and get an empty list.
            default:
                return new System.Collections.Generic.List<Page>();
        }
    }

    /// <summary>The review part's label — signing off for the worker, approving for the
    /// approver.</summary>
    public static string ReviewLabel(AssessmentSession s) => s.IsApproverMode
        ? "Approve or return"
        : "Review and submit";

    /// <summary>How many about-me areas carry anything — written, or read and unchanged.</summary>
    public static int AboutWritten(AssessmentSession s) => AssessmentAboutMe.All
        .Count(x => !string.IsNullOrWhiteSpace(s.AboutMeText(x.Key))
            || s.Assessment.Extras.AboutMeUnchanged.Contains(x.Key));

    /// <summary>
    /// For example, 3 areas written out of 7 reads "3 of 7 written".
    /// </summary>
    public static string AboutNote(AssessmentSession s) =>
        $"{AboutWritten(s)} of {AssessmentAboutMe.All.Count} written";

    /// <summary>How many domains the worker has rated.</summary>
    public static string DomainsNote(AssessmentSession s) =>
        $"{s.Assessment.Domains.Count(d => d.IsRated)} of {s.Assessment.Domains.Count} rated";
}
