using System.Globalization;
using Raldalio.Application.DTOs.Forms;
using Raldalio.Core;
using Raldalio.Core.Forms;

namespace Raldalio.Client.Forms.Designs;

/// <summary>
/// The words a form design shows, worked out in one place so the page, the scan preview, and the
/// examples all say the same thing.
/// </summary>
public static class FormDesignWords
{
    /// <summary>What every "Who gets told when this step is approved" box says underneath it.</summary>
    public const string ToldWhenDoneHelp = "Each is notified when this step is approved, and has a line on their To do list until they clear it.";

    /// <summary>The "who" choices offered for an approval's doer — every one except the system and the named-on-the-run team.</summary>
    public static readonly IReadOnlyList<FormWhoKind> Choosable =
    [
        FormWhoKind.ManagerOfSubject, FormWhoKind.NamedPositions,
        FormWhoKind.TierAndUp, FormWhoKind.Positions,
        FormWhoKind.Administrators, FormWhoKind.PositionHolders
    ];

    /// <summary>
    /// What "their manager" is called everywhere these words are shown — the designer, the scan preview, the
    /// examples, and the question that is asked if a point is handed on with nobody over it.
    /// </summary>
    public const string ManagerWords = "The manager";

    /// <summary>What "A tier and up" stands for, shown beside the tier list.</summary>
    public const string TierHint = "Anyone whose position stands at this tier or above, on Admin › Positions › Tiers.";

    /// <summary>Every reference list a field's choices can be drawn from.</summary>
    public static readonly IReadOnlyList<string> Lists = FormListRoster.Keys;

    /// <summary>What is always told in the end, whichever way the record came out.</summary>
    public static string ToldWhenDone(IReadOnlyList<FormWho> told, IReadOnlyList<FormPositionDto> positions, IReadOnlyList<FormTierDto> tiers) =>
        told.Count == 0 ? "Nobody told" : $"Tell {string.Join(", ", told.Select(w => Who(w, positions, tiers)))}";

    /// <summary>What a kind of answer is called.</summary>
    public static string Kind(FormFieldKind kind) => kind switch
    {
        FormFieldKind.Text => "Short text",
        FormFieldKind.Paragraph => "Long text",
        FormFieldKind.LongText => "Long text",
        FormFieldKind.Number => "Number",
        FormFieldKind.Money => "Money",
        FormFieldKind.Date => "Date",
        FormFieldKind.Time => "Time",
        FormFieldKind.DateTime => "Date and time",
        FormFieldKind.Switch => "Yes / no",
        FormFieldKind.Choice => "One choice",
        FormFieldKind.Exact => "Several choices",
        FormFieldKind.Person => "Person",
        FormFieldKind.Client => "Client",
        FormFieldKind.Address => "Meeting place",
        FormFieldKind.Files => "Documents",
        FormFieldKind.Group => "Repeating group",
        FormFieldKind.Quiz => "Quiz question",
        FormFieldKind.Scale => "Scale",
        FormFieldKind.Note => "Fixed text",
        FormFieldKind.Acceptance => "Acknowledgement",
        FormFieldKind.Caused => "Hazard question",
        FormFieldKind.Worked => "System part",
        FormFieldKind.Caught => "What it caused",
        FormFieldKind.Rating => "Rating",
        FormFieldKind.Score => "Score",
        FormFieldKind.Age => "Age",
        FormFieldKind.Email => "Email",
        FormFieldKind.Phone => "Phone",
        _ => "Field",
    };

    /// <summary>
    /// What a row is called in the list: its label, or the question a quiz question asks, or the words a
    /// fixed passage is standing in for while it has no label of its own.
    /// </summary>
    public static string RowLabel(FormFieldDef f)
    {
        // A label always wins, even over a quiz question. The empty string counts as no label.
        if (!string.IsNullOrEmpty(f.Label)) return f.Label;
        // The quiz question is used only for a Quiz field, so a Quiz field with no question falls
        // through to its kind name.
        if (f.Kind == FormFieldKind.Quiz && !string.IsNullOrEmpty(f.Quiz?.Question)) return f.Quiz.Question;
        // Only an Acknowledgement shows its own text. Any other unlabelled field shows its kind
        // name, such as "Short text".
        return f.Kind == FormFieldKind.Acceptance && !string.IsNullOrEmpty(f.Text) ? f.Text : Kind(f.Kind);
    }

    /// <summary>What a <c>FormWho</c> names. The <c>label</c> is spoken here, not written away.</summary>
    public static string WhoKind(FormWhoKind kind) => kind switch
    {
        FormWhoKind.ManagerOfSubject or FormWhoKind.Manager => ManagerWords,
        FormWhoKind.NamedPositions => "Chosen positions",
        FormWhoKind.SeniorManagement => "Senior management and up",
        FormWhoKind.TierAndUp => "A tier and up",
        FormWhoKind.Positions => "Positions",
        FormWhoKind.Administrators => "Administrators",
        FormWhoKind.Respondent => "The author",
        FormWhoKind.PatientNamed => "The staff member",
        FormWhoKind.PositionHolders => "A person named at the start",
        _ => "The system",
    };

    /// <summary>What a <c>FormWho</c> names, spelled out — with the positions it adds up, not their ids.</summary>
    public static string Who(FormWho who, IReadOnlyList<FormPositionDto> positions) =>
        Who(who, positions, Array.Empty<FormTierDto>());

    /// <summary>
    /// What a <c>FormWho</c> names, spelled out with its tier as its words and, where it names a kind of people
    /// rather than a kind of login, "in their teams" after.
    /// </summary>
    public static string Who(FormWho who, IReadOnlyList<FormPositionDto> positions, IReadOnlyList<FormTierDto> tiers)
    {
        // This relies on FormWho.IsGroup to decide which kinds name a kind of people, so "in their
        // teams" is added only to those kinds and only when InTheirTeams is set.
        var words = GroupWho(who, positions, tiers);
        return who.InTheirTeams && FormWho.IsGroup(who.Kind) ? words + " in their teams" : words;
    }

    /// <summary>
    /// The tier, position and system kinds need the rosters or the label to put into words. Every
    /// other kind falls back to its fixed wording from WhoKind.
    /// </summary>
    private static string GroupWho(FormWho who, IReadOnlyList<FormPositionDto> positions, IReadOnlyList<FormTierDto> tiers) => who.Kind switch
    {
        FormWhoKind.NamedPositions => PositionNames(who, positions),
        FormWhoKind.System => who.Label ?? "The system",
        FormWhoKind.TierAndUp => TierName(who, tiers),
        FormWhoKind.SeniorManagement => tiers.FirstOrDefault(t => t.StandsForBand) is { } senior ? TierWords(senior) : WhoKind(who.Kind),
        _ => WhoKind(who.Kind),
    };

    /// <summary>
    /// What a chosen tier is called in a sentence. One reading per surface, so the form preview and the step
    /// menu neither disagree about a tier nor repeat the rule.
    ///
    /// A tier missing from the roster is the same two states <see cref="PositionNames"/> tells apart — removed
    /// since it was chosen, or not yet chosen.
    /// </summary>
    public static string TierName(FormWho who, IReadOnlyList<FormTierDto> tiers)
    {
        // TierId is matched against the tier roster as given. An empty roster therefore treats
        // every chosen tier as removed, and the overload that takes no tiers always does this.
        var tier = tiers.FirstOrDefault(t => t.Id == who.TierId);
        // A missing tier reads as either "not chosen yet" or "since removed", depending on whether
        // the field holds an id. So a null TierId and an id with no matching tier give different
        // wording.
        return tier == null ? who.TierId == null ? "No tier chosen yet" : "A tier since removed" : TierWords(tier);
    }

    /// <summary>A tier as it is said, by the approval tier rules.</summary>
    public static string TierWords(FormTierDto tier) => ApprovalTierRules.Words(tier.Name, tier.Rank);

    /// <summary>
    /// The names the positions by id that this step was actually chosen to send to — the chosen ones that
    /// survived, so a step that needs a position to send to is not made to look checked by positions that have
    /// both been removed since. Shared by the step menu and the form preview.
    ///
    /// "No position chosen yet" is told apart from "that position has been removed" because the two want
    /// opposite things of the author — pick one here, against restore the position there.
    /// </summary>
    public static string PositionNames(FormWho who, IReadOnlyList<FormPositionDto> positions)
    {
        // Ids with no matching position are dropped, not shown, so removed positions cannot make a
        // step look covered. Duplicate ids in PositionIds show the name twice.
        var chosen = who.PositionIds.Select(id => positions.FirstOrDefault(p => p.Id == id)?.Name).OfType<string>().ToList();
        // At least one surviving position wins, and the label is used only when none survive.
        if (chosen.Count > 0) return string.Join(", ", chosen);
        // With no surviving positions, the label is the name the author typed. When it is present
        // the text says so, and when it is empty or null the step reads as still unchosen.
        return string.IsNullOrEmpty(who.Label) ? "No position chosen yet" : who.Label + " (no position by that name yet)";
    }

    /// <summary>What a transition is called.</summary>
    public static string Decision(FormDecision d) => d switch
    {
        FormDecision.Approve => "Approve",
        FormDecision.SendBack => "Send back",
        FormDecision.Ask => "Ask someone",
        FormDecision.Decline => "Decline",
        FormDecision.HandOn => "Hand on",
        FormDecision.Acknowledge => "Acknowledge",
        FormDecision.SendBackWithActions => "Send back with actions",
        FormDecision.GiveOut => "Give out actions",
        _ => d.ToString(),
    };

    /// <summary>How a record came to an end.</summary>
    public static string Result(FormResult r) => r switch
    {
        FormResult.Approved => "Done",
        FormResult.Declined => "Declined",
        FormResult.Withdrawn => "Withdrawn",
        FormResult.Cancelled => "Cancelled",
        _ => r.ToString(),
    };

    /// <summary>What starting a record turns out to be.</summary>
    public static string Start(FormStart s) => s switch
    {
        FormStart.Filed => "Filed by staff",
        FormStart.Sent => "Sent to a staff member",
        FormStart.SentToNoLogin => "Sent to someone without a login",
        FormStart.Asked => "Sent as a survey",
        FormStart.OnClient => "From the client's service agreement, kept on the client",
        FormStart.Scheduled => "Opened when the staff member's review is due",
        FormStart.NewStaffWeek => "Started from the new staff member's HR tab, a week at a time",
        _ => s.ToString(),
    };

    /// <summary>What the record names as whom it is about.</summary>
    public static string Client(FormClientRule c) => c switch
    {
        FormClientRule.Optional => "Optional",
        FormClientRule.Required => "Required",
        _ => "Never",
    };

    /// <summary>"5 days" for a round number of days, "4 hours" for the rest, "None" for no wait at all.</summary>
    public static string Hours(int? hours)
    {
        // A null wait means there is no wait at all, which is a different thing from a zero wait.
        if (hours == null) return "None";
        // One hour is singular and sits apart from the day rule, since 1 is not a multiple of 24.
        if (hours == 1) return "1 hour";
        // Whole days only from 24 up: 48 gives "2 days", 36 gives "36 hours", and 0 gives "0
        // hours" rather than "None", because only a null wait counts as no wait.
        return hours % 24 == 0 && hours >= 24 ? (hours == 24 ? "1 day" : $"{hours / 24} days") : $"{hours} hours";
    }

    /// <summary>Where a way out of the form leads.</summary>
    public static string Reach(FormOutcomeDef o, FormDefinitionBody body) => o.Reach switch
    {
        FormOutcomeReach.ApprovedAt => o.Step is { } s ? "Approved at " + StepName(body, s) : "Approved at the last step",
        FormOutcomeReach.DeclinedAt => o.Step is { } s ? "Declined at " + StepName(body, s) : "Declined at any step",
        FormOutcomeReach.WithdrawnByAuthor => "The author withdraws it",
        FormOutcomeReach.CancellationApproved => "A cancellation is approved",
        FormOutcomeReach.SystemCloses => body.Step(o.Step!) is { } s
            ? "Closed by " + Lower(s.Who.Label ?? "the system") + " at " + s.Name
            : "Closed by the system",
        FormOutcomeReach.Filed => "Filed, with no steps",
        _ => "",
    };

    /// <summary>What a step is called, tolerating one the form body no longer holds.</summary>
    public static string StepName(FormDefinitionBody body, string key) => body.Step(key)?.Name ?? "a step no longer on the form";

    /// <summary>What a reference list is called.</summary>
    public static string ListName(string key) => key switch
    {
        "funding-purposes" => "Funding purposes",
        "languages" => "Languages",
        "ethnicities" => "Ethnicities",
        "leave-types" => "Leave types",
        "own-contacts" => "their own contacts",
        _ => key ?? "",
    };

    /// <summary>What a value is called — "yes" as "Yes", and a chosen option as its words.</summary>
    public static string ValueWord(FormFieldDef? field, string value)
    {
        // With no field, a removed question for example, the raw stored value is shown as it is.
        if (field == null) return value;
        // A switch stores "yes" or "no". Any other stored value passes through unchanged rather
        // than being read as one of them.
        if (field.Kind == FormFieldKind.Switch)
            return value == "yes" ? "Yes" : value == "no" ? "No" : value;
        // If the option no longer exists on the field, the stored value is shown instead of its
        // label.
        return field.Option(value)?.Label ?? value;
    }

    /// <summary>A condition in words.</summary>
    public static string Condition(FormCondition c, FormDefinitionBody body)
    {
        // The field is looked up by key, so a condition can outlive the question it tests and
        // still be put into words.
        var f = body.Field(c.Field);
        var label = f == null ? "a question no longer on the form" : RowLabel(f);
        // An "any" condition ignores its values entirely.
        if (c.Any) return label + " is filled in";
        // Each value is translated against the field as it stands now, so an option relabelled
        // since then shows its new words.
        var values = c.Values.Select(v => ValueWord(f, v)).ToList();
        // One value reads "is X" and several read "is any of X, Y". With no values the text says
        // "is …" so the condition visibly lacks an answer.
        return values.Count > 1 ? label + " is any of " + string.Join(", ", values) : label + " is " + (values.FirstOrDefault() ?? "…");
    }

    /// <summary>When it is recorded as a hazard, in words.</summary>
    public static string HazardOn(string? on) => on switch
    {
        "yes" => "Yes",
        "no" => "No",
        _ => "Never a hazard",
    };

    /// <summary>A figure as it is written — "4", "47.5", never "47.50".</summary>
    public static string Number(decimal n) => n.ToString("0.##", CultureInfo.InvariantCulture);

    /// <summary>"tells Their manager" to "tells their manager" at the start of a clause — for nouns that already say who they are.</summary>
    private static string Lower(string s) => s.Length > 0 && char.IsUpper(s[0]) && (s.Length == 1 || !char.IsUpper(s[1]))
        ? char.ToLowerInvariant(s[0]) + s[1..] : s;
}
