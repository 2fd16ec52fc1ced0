/*
 * Builds the tab row for a form design. Tabs decides which parts the design has and what each
 * counts, BuildRenderTree turns those into segments for a DsKindStrip, and Resolve keeps the
 * selected key to one that exists, falling back to fields. Help gives the text for the resolved
 * tab, so a stale or missing choice reads as the fields tab. The tabs are worked out again from Ed
 * on every render, with nothing kept between calls.
 */
using EvtaRel.UI.Components;
using Raldalio.Client.Forms.Designs;
using Raldalio.Core.Forms;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Forms.Designs;

/// <summary>
/// The row of tabs for the parts of a form design, each with its count where it has one.
/// </summary>
public class FeTabStrip : ComponentBase
{
    /// <summary>
    /// The design whose body decides the tabs and their counts; it is read afresh on every render.
    /// </summary>
    [Parameter, EditorRequired] public FormDraftEditor Ed { get; set; } = null!;
    /// <summary>The tab in charge of the card.</summary>
    [Parameter] public string? Value { get; set; }
    /// <summary>
    /// Raised with the key of the tab picked in the strip; the fallback chosen by Resolve is never
    /// sent back through it.
    /// </summary>
    [Parameter] public EventCallback<string> ValueChanged { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Each tab becomes a segment of key, label and count; the remaining four segment values
        // are left null.
        var segments = Tabs(Ed)
            .Select(t => new DsSegmentScope.Segment(t.Key, t.Label, t.Count, null, null, null, null))
            .ToList();

        builder.OpenComponent<DsKindStrip>(0);
        builder.AddComponentParameter(1, "Bare", true);
        builder.AddComponentParameter(2, "Class", "fd-tabs");
        builder.AddComponentParameter(3, "AriaLabel", "Parts of the form");
        builder.AddComponentParameter(4, "Segments", (IReadOnlyList<DsSegmentScope.Segment>)segments);
        // Resolved rather than passed as given, so a null Value, or one naming a tab this design
        // lacks (say steps on a survey), shows fields instead.
        builder.AddComponentParameter(5, "Value", Resolve(Value, Ed));
        builder.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<string>(this, ValueChanged));
        builder.CloseComponent();
    }

    /// <summary>What the design has, in the order it is worked through.</summary>
    public static IEnumerable<(string Key, string Label, int? Count)> Tabs(FormDraftEditor ed)
    {
        var body = ed.Body;
        // Fields always comes first; its count leaves out fields marked Off, so 5 fields with 2
        // off reads 3.
        yield return ("fields", "Fields", body.AllFields().Count(f => !f.Off));

        // A held design has only fields and settings, whatever else its body holds.
        if (body.IsHeld)
        {
            yield return ("settings", "Settings", null);
            yield break;
        }

        // A survey has fields, sending and settings, in that order.
        if (SurveyRules.IsSurvey(body))
        {
            yield return ("sending", "Sending", null);
            yield return ("settings", "Settings", null);
            yield break;
        }

        // Weeks, when present, comes before steps and counts the entries in its list.
        if (body.Weeks is { } w) yield return ("weeks", "Weeks", w.List.Count);
        yield return ("steps", "Steps", body.Steps.Count);
        yield return ("outcomes", "Outcomes", body.Outcomes.Count);
        yield return ("actions", "Suggested actions", body.Suggestions.Count);
        // A form worked in weeks has no Linked forms tab.
        if (body.Weeks is null) yield return ("links", "Linked forms", body.Links.Count);
        // The levels count comes from the level field's scale levels, and is 0 when LevelField
        // returns null.
        if (body.Levels is not null)
            yield return ("levels", "Levels", ed.LevelField()?.ScaleLevels.Count ?? 0);
        // Settings is the last tab in every branch; sending appears here only when FormSending
        // says the form is sent outside.
        if (FormSending.SendsOutside(body)) yield return ("sending", "Sending", null);
        yield return ("settings", "Settings", null);
    }

    /// <summary>The tab to show when the caller has not chosen one.</summary>
    public static string Resolve(string? tab, FormDraftEditor ed) =>
        Tabs(ed).Any(t => t.Key == tab) ? tab! : "fields";

    /// <summary>What each tab is for.</summary>
    public static string Help(string? tab, FormDraftEditor ed) => Resolve(tab, ed) switch
    {
        "settings" when ed.IsHeld => "How the assessment is started, what publishing an agreement needs of it, and what its PDF copy holds.",
        "settings" when SurveyRules.IsSurvey(ed.Body) => "How it is started and who knows who answered.",
        "settings" => "Who may file the form, whether it is about a client, whether it can be cancelled, and what its PDF copy holds.",
        "weeks" => "The weeks it is filled in, in order, and the people named when it is started. Each week opens on its own day and goes through the steps on its own; a section belongs to one week, or to every week.",
        "steps" => "Who acts on the form after it is filed, in order. At each step one person or group decides: approve, send it back, ask someone, decline or hand it on. A form with no steps closes when it is filed.",
        "outcomes" => "How a form can end. Each outcome is reached by a decision at a step, and counts as Done or Declined in reports and the To do list. Withdrawn and Cancelled belong to every form.",
        "actions" => "Tasks the form suggests when an answer matches, such as a staff debrief after an aggression incident. Each goes to someone with a due date, and some must be done before the form can close.",
        "links" => "Other forms this one can raise, such as an Employee accident from an injury incident. Answers carry over into the new form, and both records show the link.",
        "levels" => "How serious a form is graded. Each level sets which steps run and who closes the form, when each step is due, who is told, and whether it counts as serious.",
        "sending" when SurveyRules.IsSurvey(ed.Body) => "Who the survey can go to, when it is due, and when its answers can be read.",
        "sending" => "How the form reaches the person who fills it in: the link, the code, the privacy notice and the messages sent with it.",
        "fields" when ed.IsHeld => "The questions, in the order they are asked. Each is answered Yes or No. The answer that is a hazard also asks its risk, the details and what staff do about it. A published change applies to the next assessment done; the current ones keep the words they were answered in.",
        "fields" when ed.HasWeeks => "The questions, week by week. A section that belongs to a step is filled in only by whoever acts at that step; a section on every week is answered when the form is started.",
        "fields" when SurveyRules.IsSurvey(ed.Body) => "The questions, one to a screen, in the order they are asked. A survey asks choices, Yes or No, and written answers.",
        _ => "The questions on the form, in the order they are asked. A section that belongs to a step is filled in only by whoever acts at that step.",
    };
}
