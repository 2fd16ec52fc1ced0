/*
 * Builds the plain text, with bold markers, for each section of an agreed plan: domain outcomes,
 * assessment history, support needs with routines, risks, review summary and planned purchases.
 * Each public method takes an optional set of field keys. The private On helper turns a key on
 * only when that set contains it; when no set is passed, On uses a per-key default. Text trims
 * values and turns blank ones into null, so empty fields drop out, and a section with nothing to
 * print returns null rather than an empty string. Enum values go through small switch helpers for
 * display labels, with ToString as the fallback.
 */
using Raldalio.Core.Entities.Tenant.Plan;
using Raldalio.Core.Entities.Tenant.Services;
using Raldalio.Core.Enums;

namespace Raldalio.Core.Agreements;

/// <summary>
/// The shared rendering of agreed-plan text. Each section can be narrowed by a set of
/// field keys chosen at print time; with no set given, every part falls back to its
/// default.
/// </summary>
public static class AgreementPlanText
{
    public const string WhereHeading = "Where are we?";
    public const string TowardHeading = "How can we get there?";
    public const string StayHeading = "How can we stay here?";

    /// <summary>
    /// Ratings at or above this value are treated as the top of the scale. For those, Outcomes
    /// shows the "stay here" heading instead of the "get there" one.
    /// </summary>
    private const int RatingScale = 5;

    /// <summary>
    /// Indexed directly by domain id. Slot 0 is a placeholder, so ids 1 to 8 map to names; for
    /// example, id 3 gives "Emotional and Behavioural Wellbeing".
    /// </summary>
    private static readonly string[] CanonicalDomainNames =
    [
        string.Empty,
        "Home & Daily Living",
        "Physical Health",
        "Emotional and Behavioural Wellbeing",
        "Relationships",
        "Community Participation",
        "Choice and Control",
        "Financial Wellbeing",
        "Living Situation"
    ];

    /// <summary>
    /// A life domain's heading: the canonical name for a known id, otherwise the stored
    /// name with underscores shown as spaces.
    /// </summary>
    public static string DomainName(PlanLifeDomain domain)
    {
        var id = domain.Id;
        // Ids outside 1 to 8, including 0 and negatives, use the stored name, and a null name
        // becomes an empty string. For example, id 12 stored as "Home_Help" prints "Home Help".
        return id >= 1 && id < CanonicalDomainNames.Length
            ? CanonicalDomainNames[id]
            : (domain.Name ?? string.Empty).Replace('_', ' ').Trim();
    }

    /// <summary>
    /// The support description wins; notes are used only when it is blank or the rating is null.
    /// </summary>
    public static string? Strengths(PlanDomainRating? rating)
        => Text(rating?.SupportDescription) ?? Text(rating?.Notes);

    public static string? Outcomes(
        PlanLifeDomain domain, PlanDomainRating rating,
        PlanAssessmentDomainRating? assessed,
        IReadOnlySet<string>? fields = null)
    {
        // The "where" text takes the first non-blank value of the assessed change reason, then the
        // rating's support description, then its notes.
        var where = On(fields, "where")
            ? Text(assessed?.ChangeReason) ?? Text(rating?.SupportDescription) ?? Text(rating?.Notes)
            : null;
        var toward = On(fields, "how") ? Text(rating?.TargetDescription) : null;
        // Null when neither part is selected or both are blank, so the domain heading never prints
        // on its own.
        if (where is null && toward is null) return null;

        var lines = new List<string> { "**Domain:** " + DomainName(domain) };
        if (where is not null)
        {
            lines.Add("**Where are we?**");
            lines.Add(where);
        }

        if (toward is not null)
        {
            // The blank separator line is added only when both parts are present.
            if (where is not null) lines.Add(string.Empty);
            // toward is non-null here only if rating was non-null, since Text of a null target
            // gives null. A rating of 5 shows "How can we stay here?", and a rating of 4 shows
            // "How can we get there?".
            lines.Add("**" + (rating!.Rating >= RatingScale ? StayHeading : TowardHeading) + "**");
            lines.Add(toward);
        }

        return string.Join("\n", lines);
    }

    public static (string Heading, string Text)? OutcomeProgress(
        IEnumerable<(PlanAssessment Assessment, PlanAssessmentDomainRating Rating)> history,
        IReadOnlySet<string>? fields = null)
    {
        var lines = new List<string>();
        var flagged = false;
        var review = 0;

        // Sorted oldest first by completion date, falling back to creation date, so review numbers
        // count up in time order.
        foreach (var (assessment, rating) in
                 history.OrderBy(h => h.Assessment.DateCompleted ?? h.Assessment.DateCreated))
        {
            var comprehensive = assessment.AssessmentType == MyPlanAssessmentType.Comprehensive;
            // The counter moves only for non-comprehensive assessments, so reviews are numbered 1,
            // 2, 3 across the history, skipping comprehensive ones.
            var heading = comprehensive ? "Comprehensive Assessment" : $"Review {++review}";
            // A new rating below 3 flags the whole section, even when that entry prints nothing
            // because its lane is empty.
            if (rating.NewRating < 3) flagged = true;

            var lane = new List<string>();
            if (On(fields, "reason") && Text(rating.ChangeReason) is { } reason) lane.Add(reason);
            if (On(fields, "year") && Text(rating.YearInReview) is { } year) lane.Add($"Year in Review: {year}");
            if (On(fields, "target") && Text(rating.TargetDescription) is { } target) lane.Add($"Next target: {target}");
            // An entry with no selected non-blank text is skipped. It still counts toward review
            // numbering and the flag.
            if (lane.Count == 0) continue;

            // Shown as an abbreviated month name and four-digit year in the NzCulture.Nz culture.
            var date = (assessment.DateCompleted ?? assessment.DateCreated).ToString("MMM yyyy", NzCulture.Nz);
            lines.Add($"**{heading} ({date})**");
            lines.AddRange(lane);
            lines.Add(string.Empty);
        }

        if (lines.Count == 0) return null;
        var title = flagged ? "Outcome Progress (Actions Required)" : "Outcome Progress";
        // TrimEnd drops the blank line left after the last entry.
        return (title, string.Join("\n", lines).TrimEnd());
    }

    /// <summary>
    /// Each support need with what staff do, its safeguards and the routines linked to
    /// it, as one block; routines linked to no need follow.
    /// </summary>
    public static string? SupportNeeds(
        IEnumerable<PlanRoutine> routines, IReadOnlySet<string>? fields = null,
        IEnumerable<PlanObjective>? needs = null)
    {
        var all = routines.ToList();
        var routineN = On(fields, "routines");
        var blocks = new List<string>();
        // Holds the ids of routines already printed under a need, so the closing pass does not
        // print them again.
        var placed = new HashSet<int>();

        // Need keys default to off, so with no field set, needs are left out and only routines
        // print.
        var wanted = On(fields, "need", false)
            || On(fields, "needstaff", false) || On(fields, "needsafeguards", false);
        if (wanted)
            foreach (var need in needs ?? Array.Empty<PlanObjective>())
            {
                // A need carries what staff do and its safeguards only as the
                // selection allows.
                blocks.Add(Need(need,
                    On(fields, "needstaff", false), On(fields, "needsafeguards", false)));
                // With routines deselected, needs still print, but no routine prints anywhere.
                if (!routineN) continue;
                foreach (var routine in all.Where(r => r.ObjectiveId == need.Id))
                {
                    blocks.Add(Routine(routine, fields));
                    placed.Add(routine.Id);
                }
            }

        // Routines with no need linked still print.
        if (routineN)
            blocks.AddRange(all.Where(r => !placed.Contains(r.Id)).Select(r => Routine(r, fields)));

        // Blocks are separated by a line of three dashes.
        return blocks.Count == 0 ? null : string.Join("\n---\n", blocks);
    }

    public static string? Risks(IEnumerable<PlanRisk> risks, IReadOnlySet<string>? fields = null)
    {
        // Every risk yields a block, because its summary line always prints; only empty input
        // gives null.
        var blocks = risks.Select(r => Risk(r, fields)).ToList();
        return blocks.Count == 0 ? null : string.Join("\n\n", blocks);
    }

    /// <summary>
    /// One need: its statement, then what staff do and its safeguards where asked for.
    /// </summary>
    private static string Need(PlanObjective n, bool staff, bool safeguards)
    {
        // A blank statement falls back to the heading "Support need".
        var lines = new List<string> { "**" + (Text(n.Statement) ?? "Support need") + "**", "› Support need" };
        if (staff && Text(n.WhatStaffDo) is { } s) lines.Add(s);
        if (safeguards && Text(n.Safeguards) is { } guard) lines.Add("⚠ Safeguards: " + guard);
        return string.Join("\n", lines);
    }

    private static string Routine(PlanRoutine n, IReadOnlySet<string>? fields)
    {
        // A blank task name falls back to the heading "Routine".
        var lines = new List<string> { "**" + (Text(n.TaskName) ?? "Routine") + "**" };
        var meta = new List<string>();
        if (n.Priority == MyPlanRoutinePriority.MustDo) meta.Add("Must Do");
        if (Days(n.Days) is { Length: > 0 } d) meta.Add(d);
        if (Time(n.PreferredTime) is { Length: > 0 } t) meta.Add(t);
        // Frequency shows only when both count and period are set; for example, 3 with Week gives
        // "3× per week".
        if (n.FrequencyTimesPerPeriod is { } times && n.FrequencyPeriod is { } period)
            meta.Add($"{times}× per {Period(period)}");

        // Meta items are joined with a middle dot, for example "Must Do · Mon, Wed · Morning".
        if (On(fields, "when")) lines.Add("› " + string.Join(" · ", meta));
        if (On(fields, "instructions") && Text(n.Instructions) is { } instructions) lines.Add(instructions);
        if (On(fields, "routinesafeguards") && Text(n.Safeguards) is { } safeguards)
            lines.Add("⚠ Safeguards: " + safeguards);
        return string.Join("\n", lines);
    }

    private static string Risk(PlanRisk r, IReadOnlySet<string>? fields)
    {
        // Unlisted probability and severity values fall back to their enum names.
        var probability = r.Probability switch
        {
            MyPlanRiskProbability.Improbable => "Improbable",
            MyPlanRiskProbability.Occasional => "Occasional",
            MyPlanRiskProbability.Probable => "Probable",
            _ => r.Probability.ToString()
        };
        var severity = r.Severity switch
        {
            MyPlanRiskSeverity.Marginal => "Marginal",
            MyPlanRiskSeverity.Moderate => "Moderate",
            MyPlanRiskSeverity.Critical => "Critical",
            _ => r.Severity.ToString()
        };

        var lines = new List<string>
        {
            On(fields, "rating") ? $"**{r.Summary?.Trim()}** ({probability} / {severity})" : "**" + r.Summary?.Trim() + "**"
        };
        if (On(fields, "description") && Text(r.Description) is { } description) lines.Add(description);
        if (On(fields, "triggers") && Text(r.Triggers) is { } triggers) lines.Add("  Triggers: " + triggers);
        if (On(fields, "warnings") && Text(r.EarlyWarningSigns) is { } warnings) lines.Add("  Early warning signs: " + warnings);
        if (On(fields, "symptoms") && Text(r.Symptoms) is { } symptoms) lines.Add("  Symptoms: " + symptoms);
        if (On(fields, "safeguards") && Text(r.Safeguards) is { } safeguards) lines.Add("  Safeguards: " + safeguards);
        if (On(fields, "guidance") && Text(r.SupportGuidance) is { } guidance) lines.Add("  Guidance: " + guidance);
        if (On(fields, "emergency") && Text(r.EmergencyProcedures) is { } emergency) lines.Add("  Emergency procedures: " + emergency);
        return string.Join("\n", lines);
    }

    public static string? ReviewSummary(PlanAssessment latest, IReadOnlySet<string>? fields = null)
    {
        var lines = new List<string>();
        // Fields print in this fixed order, each as a bold heading, its text, then a blank line;
        // the person's own words are wrapped in quotes.
        Add("ownwords", "In My Own Words", latest.PersonsOwnWords, quoted: true);
        Add("view", "My View", latest.PersonsView);
        Add("progress", "Overall Progress", latest.OverallImpression);
        Add("supportsatisfaction", "Satisfaction With Support", latest.SatisfactionWithSupport);
        Add("plansatisfaction", "Satisfaction With Plan", latest.SatisfactionWithPlan);
        Add("changes", "Changes Agreed", latest.ChangesAgreed);
        Add("priorities", "New Priorities", latest.NewPriorities);
        // TrimEnd drops the blank line left after the last field.
        return lines.Count == 0 ? null : string.Join("\n", lines).TrimEnd();

        void Add(string key, string heading, string? text, bool quoted = false)
        {
            if (!On(fields, key) || Text(text) is not { } value) return;
            lines.Add("**" + heading + "**");
            lines.Add(quoted ? "\"" + value + "\"" : value);
            lines.Add(string.Empty);
        }
    }

    /// <summary>
    /// Planned purchases with their life domain; details and description print as the
    /// selected fields allow.
    /// </summary>
    public static string? PlannedPurchases(IEnumerable<PlannedPurchase> purchases,
        IReadOnlySet<string>? fields = null)
    {
        var lines = new List<string>();
        foreach (var p in purchases)
        {
            // The life domain is appended in parentheses only when the purchase has one.
            var domainName = p.LifeDomain is { } d ? " (" + DomainName(d) + ")" : string.Empty;
            lines.Add("**" + p.Name.Trim() + "**" + domainName);
            if (On(fields, "details"))
                lines.Add($"› {Category(p.Category)} · {p.Amount.ToString("C0", NzCulture.Nz)} · "
                    + $"{(p.Frequency == PurchaseFrequency.OneOff ? "One-Off" : p.Frequency.ToString())}");
            if (On(fields, "description") && Text(p.Description) is { } description) lines.Add(description);
            // A separator follows every purchase; the removal below drops the final one, so
            // separators sit only between purchases.
            lines.Add("---");
        }
        if (lines.Count > 0) lines.RemoveAt(lines.Count - 1);
        return lines.Count == 0 ? null : string.Join("\n", lines);
    }

    private static string? Text(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();
    /// <summary>
    /// A passed set, even an empty one, turns on only the keys it lists, so an empty set switches
    /// every field off; defaultOn applies only when the set is null.
    /// </summary>
    private static bool On(IReadOnlySet<string>? fields, string key, bool defaultOn = true) =>
        fields is null ? defaultOn : fields.Contains(key);

    private static string Category(PurchaseCategory c) => c switch
    {
        PurchaseCategory.DirectSupport => "Direct Support",
        PurchaseCategory.OneToOneSupport => "One to One Support",
        PurchaseCategory.ThirdPartyService => "Third-Party Service",
        PurchaseCategory.PersonalCare => "Personal Care",
        PurchaseCategory.PhysicalTherapy => "Physical Therapy",
        PurchaseCategory.CommunityActivity => "Community Activity",
        PurchaseCategory.SelfCare => "Self Care",
        PurchaseCategory.GardenMaintenance => "Garden Maintenance",
        _ => c.ToString()
    };

    /// <summary>
    /// The combined values are matched by exact equality first. Any other mix lists each set flag
    /// in Monday-to-Sunday order; for example, Monday|Friday gives "Mon, Fri".
    /// </summary>
    private static string Days(MyPlanDaysOfWeek days)
    {
        if (days == MyPlanDaysOfWeek.None) return string.Empty;
        if (days == MyPlanDaysOfWeek.Daily) return "Daily";
        if (days == MyPlanDaysOfWeek.Weekdays) return "Weekdays";
        if (days == MyPlanDaysOfWeek.Weekend) return "Weekend";
        return string.Join(", ",
            new[]
            {
                (MyPlanDaysOfWeek.Monday, "Mon"), (MyPlanDaysOfWeek.Tuesday, "Tue"),
                (MyPlanDaysOfWeek.Wednesday, "Wed"), (MyPlanDaysOfWeek.Thursday, "Thu"),
                (MyPlanDaysOfWeek.Friday, "Fri"), (MyPlanDaysOfWeek.Saturday, "Sat"),
                (MyPlanDaysOfWeek.Sunday, "Sun")
            }.Where(n => days.HasFlag(n.Item1)).Select(n => n.Item2));
    }

    /// <summary>
    /// An unlisted time gives an empty string, which Routine leaves out of its meta line.
    /// </summary>
    private static string Time(MyPlanPreferredTime t) => t switch
    {
        MyPlanPreferredTime.EarlyMorning => "Early morning",
        MyPlanPreferredTime.Morning => "Morning",
        MyPlanPreferredTime.Midday => "Midday",
        MyPlanPreferredTime.Afternoon => "Afternoon",
        MyPlanPreferredTime.Evening => "Evening",
        MyPlanPreferredTime.Night => "Night",
        MyPlanPreferredTime.AsNeeded => "As needed",
        _ => string.Empty
    };

    /// <summary>
    /// Unlisted periods print as their enum name in lowercase.
    /// </summary>
    private static string Period(MyPlanFrequencyPeriod p) => p switch
    {
        MyPlanFrequencyPeriod.Day => "day",
        MyPlanFrequencyPeriod.Week => "week",
        MyPlanFrequencyPeriod.Fortnight => "fortnight",
        MyPlanFrequencyPeriod.Month => "month",
        _ => p.ToString().ToLowerInvariant()
    };
}
