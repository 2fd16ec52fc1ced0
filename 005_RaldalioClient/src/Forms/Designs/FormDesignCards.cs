/*
 * Builds the display text for form-type cards in a design list: kind, publish and draft lines,
 * counts, a route of stops, facts, raised forms, blocking flags, search matches, sort order and a
 * list footer. Each method is static and only reads a FormTypeSummaryDto or its
 * FormDefinitionBody. Flags joins a type's hold text with Blockers, and Footer names the same sort
 * that Sorted applies. Route and FactsLine return early for held bodies with fixed text, and dates
 * pass through one private helper to NzStamp.
 */
using Raldalio.Application.DTOs.Forms;
using Raldalio.Core.Forms;
using Raldalio.Core.Time;

namespace Raldalio.Client.Forms.Designs;

public static class FormDesignCards
{
    /// <summary>
    /// FactsLine adds this as the last fact for held bodies.
    /// </summary>
    public const string HeldPublishRule =
        "Publishing an agreement needs one done or confirmed in the last 30 days";

    public static string KindWord(FormTypeSummaryDto t)
    {
        if (!t.IsSystem)
            return "Your own";
        return "System";
    }

    public static string PublishedLine(FormTypeSummaryDto t)
    {
        // The pattern binds v only when a version is set; the date part is appended only when
        // PublishedAt has a value.
        if (t.PublishedVersion is not { } v)
            return "Not published";
        return $"Published v{v}" + (t.PublishedAt is { } p ? " · " + Date(p) : "");
    }

    public static string? DraftLine(FormTypeSummaryDto t)
    {
        if (t.DraftVersion is not { } v)
            return null;
        // A null or empty author falls back to "Someone", and a missing draft date drops the date
        // part, giving e.g. "Draft v4 · Someone".
        var by = t.DraftBy is { Length: > 0 } b ? b : "Someone";
        return t.DraftAt is { } at ? $"Draft v{v} · {by}, {Date(at)}" : $"Draft v{v} · {by}";
    }

    /// <summary>
    /// N0 adds group separators and no decimals, so 1234 shows as "1,234" in cultures that group
    /// with commas.
    /// </summary>
    public static string CountsLine(FormTypeSummaryDto t) => $"{t.Open:N0} open · {t.Filed:N0} filed";

    /// <summary>
    /// With no tiers given, tier kinds in WhoShort fall back to the generic kind word.
    /// </summary>
    public static List<FormRouteStop> Route(FormDefinitionBody b) =>
        Route(b, Array.Empty<FormTierDto>());

    /// Steps name their work; a tier "who" is named from the tiers given, where there are any.
    public static List<FormRouteStop> Route(FormDefinitionBody b, IReadOnlyList<FormTierDto> tiers)
    {
        // Held bodies ignore settings, steps and outcomes and always get the same two stops.
        if (b.IsHeld)
            return
            [
                new FormRouteStop("Done", "by the service manager, from the agreement"),
                new FormRouteStop("Current", "kept on the client"),
            ];
        var settings = b.Settings;
        // The switch tests only its guards, in order: a non-default Start shows its label or empty
        // text, otherwise chosen positions show the label or "Chosen positions", otherwise
        // "Everyone".
        var filedBy = settings.Start switch
        {
            _ when settings.Start != default => settings.FiledByLabel ?? "",
            _ when settings.FiledByPositionIds.Count > 0 => settings.FiledByLabel ?? "Chosen positions",
            _ => "Everyone",
        };
        var stops = new List<FormRouteStop>
        {
            new(FormDesignWords.Start(settings.Start), filedBy),
        };
        foreach (var step in b.Steps)
        {
            // System steps show their label or "The system" and never a target time; other steps
            // add an hours suffix only when TargetHours is set.
            var who = step.System ? step.Who.Label ?? "The system" : WhoShort(step.Who, tiers);
            var needs = step.System || step.TargetHours is null
                ? ""
                : " · " + FormDesignWords.Hours(step.TargetHours);
            stops.Add(new FormRouteStop(step.Name, $"{who}{needs}"));
        }
        // Only accepted-agreement and acceptance outcomes are listed; with none, no "Ends" stop is
        // added.
        var ends = b.Outcomes.Where(o => o.Result is FormResult.AgreementAccepted
            or FormResult.Acceptance).ToList();
        if (ends.Count > 0)
            stops.Add(new FormRouteStop("Ends", string.Join(" · ", ends.Select(
                o => $"{o.Label} ({FormDesignWords.Result(o.Result)})"))));
        return stops;
    }

    /// <summary>
    /// Positions prefer their label, choosing singular or plural by the count of ids; tier kinds
    /// are named from the tiers only when some are given.
    /// </summary>
    private static string WhoShort(FormWho w, IReadOnlyList<FormTierDto> tiers) => w.Kind switch
    {
        FormWhoKind.Positions => w.Label ?? (w.PositionIds.Count == 1 ? "A chosen position" : "Chosen positions"),
        FormWhoKind.Tier or FormWhoKind.ClientTier when tiers.Count > 0 =>
            FormDesignWords.Who(w, Array.Empty<FormPositionDto>(), tiers),
        _ => FormDesignWords.WhoKind(w.Kind),
    };

    public static string FactsLine(FormDefinitionBody b)
    {
        // Counts answering fields that are not switched off, across every section.
        var qs = b.AllFields().Count(f => !f.Off && FormFieldTraits.Answers(f));
        var bits = new List<string>
        {
            $"Questions {qs} in {b.Sections.Count} " + (b.Sections.Count == 1 ? "section" : "sections"),
        };
        // Held bodies return here, so client, cancellation and suggestion facts are never added
        // for them.
        if (b.IsHeld) { bits.AddRange(["Kept on the client's profile, Services", "One current per client home address", HeldPublishRule]); return string.Join(" · ", bits); }
        if (b.Settings.Client != FormClientRule.Never) bits.Add("About a client");
        if (b.Settings.Cancellation) bits.Add("Cancellation");
        if (b.Suggestions.Count > 0) bits.Add("Suggested actions");
        return string.Join(" · ", bits);
    }

    public static List<string> Raises(FormDefinitionBody b, IReadOnlyList<FormTypeSummaryDto> types) =>
        b.Links.Select(l =>
        {
            // A link whose key matches no given type still gets a line, with a generic name for
            // the target.
            var target = types.FirstOrDefault(t => t.Key == l.ToType)?.Name ?? "a form no longer in use";
            return l.When is { } cond
                ? $"Raises {target} when {FormDesignWords.Condition(cond, b)}"
                : $"Raises {target}";
        }).ToList();

    public static List<string> Flags(FormTypeSummaryDto t) =>
        (t.Hold is { Length: > 0 } hold ? new List<string> { hold } : new List<string>())
        .Concat(Blockers(t.Body)).ToList();

    public static List<string> Blockers(FormDefinitionBody b)
    {
        var held = new List<string>();
        // Unapproved templates block publishing only when the form sends outside.
        if (FormSending.SendsOutside(b) && b.Templates.Any(t => !t.Approved))
            held.Add("Messages not approved");
        var needing = b.Steps.Where(s => !s.System && Unspecific(s.Who)).Select(s => s.Name);
        // Null Levels gives no actors; each actor key is shown as its step's name, or as the raw
        // key when no step has it.
        var actors = b.Levels?.Timings.Values.SelectMany(
            t => t.Actors.Where(a => Unspecific(a.Value)))
            .Select(a => b.Steps.FirstOrDefault(s => s.Key == a.Key)?.Name ?? a.Key) ?? [];
        // Distinct keeps a step named both as a step and as a timing actor from showing twice.
        var names = needing.Concat(actors).Distinct().ToList();
        if (names.Count > 0)
            held.Add("Choose who acts on " + string.Join(", ", names) + ": administrators do until a position is chosen");
        return held;
    }

    /// <summary>
    /// A positions rule with no ids chosen names nobody.
    /// </summary>
    internal static bool Unspecific(FormWho w) => w.Kind == FormWhoKind.Positions && w.PositionIds.Count == 0;

    /// The card says why a type matched, where the name does not: a question asked
    /// is information the card does not otherwise carry.
    public sealed record SearchHit(string? AsksLine);

    /// <summary>Null when the text matches no name, step name or question label.</summary>
    public static SearchHit? Match(FormTypeSummaryDto t, string text)
    {
        // Blank text matches every type with no asks line, so an empty search hides nothing.
        if (string.IsNullOrWhiteSpace(text))
            return new SearchHit(null);
        var q = text.Trim();
        // Case-insensitive substring test on the trimmed text; a null string never matches.
        bool H(string? s) => s?.Contains(q, StringComparison.OrdinalIgnoreCase) ?? false;
        if (H(t.Name) || t.Body.Steps.Any(s => H(s.Name)))
            return new SearchHit(null);
        // Name and step matches return first, so an asks line appears only when neither matched,
        // and only the first matching label is shown.
        var field = t.Body.AllFields().FirstOrDefault(f => H(f.Label));
        return field is not null ? new SearchHit("Asks: " + field.Label) : null;
    }

    public static IEnumerable<FormTypeSummaryDto> Sorted(IEnumerable<FormTypeSummaryDto> types, FormDesignSort sort) =>
        sort switch
        {
            FormDesignSort.MostFiled => types.OrderByDescending(t => t.Filed).ThenBy(t => t.Name),
            FormDesignSort.MostOpen => types.OrderByDescending(t => t.Open).ThenBy(t => t.Name),
            FormDesignSort.LastPublished => types
                .OrderByDescending(t => t.PublishedAt ?? DateTime.MinValue)
                .ThenBy(t => t.Name),
            _ => types.OrderBy(t => t.Name, StringComparer.CurrentCultureIgnoreCase),
        };

    public static string SortWord(FormDesignSort s) => s switch
    {
        FormDesignSort.MostFiled => "most filed",
        FormDesignSort.MostOpen => "most open",
        FormDesignSort.LastPublished => "last published",
        _ => "name",
    };

    public static string Footer(int shown, int total, string? search, FormDesignSort sort)
    {
        // For example 1 of 1 gives "1 form type", while 3 of 10 gives "3 of 10 form types".
        var count = shown == total ? $"{total} form {(total == 1 ? "type" : "types")}" : $"{shown} of {total} form types";
        var matching = string.IsNullOrWhiteSpace(search) ? "" : $" matching “{search.Trim()}”";
        return $"{count}{matching} · grouped by kind · sorted by {SortWord(sort)}";
    }

    private static string Date(DateTime at) => NzStamp.ToStamp(at, "d MMM yyyy");
}

/// <summary>
/// Pairs a heading with its item lines.
/// </summary>
public sealed record FormChangeGroup(string Head, List<string> Items);
