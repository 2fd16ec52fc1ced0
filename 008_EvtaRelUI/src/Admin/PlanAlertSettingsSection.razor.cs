/*
 * Renders the Alerts settings for five plan alert kinds from a PlanAlertSettingsDraft, with no
 * state of its own. Each kind gets a row with a caption, an Unsaved chip when its switch differs
 * from the saved settings, and a switch. Barriers, stalled and no-journal kinds add a segment
 * selector for their threshold, shown only while the kind is switched on. Every control runs a
 * Draft setter through Set, which then raises OnChanged. Draft.Saved supplies the baseline for "on
 * since" dates, seed defaults and the allowed threshold values.
 */
using EvtaRel.UI.Components;
using Raldalio.Core;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Admin;

/// <summary>The Plan alerts tab's Alerts section, five switches. Each kind is a
/// name over what raises it and when it counts from, and a switch. Barriers,
/// stalled and no journals add a selector for the count or weeks that raise it.</summary>
public class PlanAlertSettingsSection : ComponentBase
{
    /// <summary>
    /// Read on every render and changed by the setter lambdas handed to each row, so the parent
    /// must supply it before the first render.
    /// </summary>
    [Parameter, EditorRequired] public PlanAlertSettingsDraft Draft { get; set; } = null!;
    /// <summary>
    /// Raised after every switch or selector change, once the draft has already been updated.
    /// </summary>
    [Parameter] public EventCallback OnChanged { get; set; }

    /// <summary>
    /// Sequence numbers are fixed per call site, and the conditional selector rows keep their own
    /// numbers (3, 5, 7), so Blazor's diff still matches the other rows when a kind is switched on
    /// or off.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<div class=\"stg-g\">Alerts</div>");
        builder.AddMarkupContent(1, "<div class=\"stg-row\" data-fixed=\"1\"><span class=\"stg-fixed\">An alert goes to the client's service manager's To do list and opens a checkpoint on the goal. It goes when that checkpoint is submitted, or when the manager dismisses it with a reason. Each kind counts only from the day it is switched on.</span></div>");

        builder.AddContent(2, Kind("palbar", "Repeated barriers", Draft.BarriersOn,
            Draft.Saved.BarriersOnSince, Draft.BarriersChanged,
            $"Barrier entries on one goal since it was last reviewed. Raised on the entry that reaches {Draft.BarrierThreshold}.",
            on => Draft.SetBarriers(on)));
        // While the kind is off the count selector is not rendered, so its row disappears rather
        // than showing disabled.
        if (Draft.BarriersOn)
        {
            // offSeed compares the live threshold with the seed default, not with the saved value;
            // for example, a saved threshold of 4 over a seed of 3 shows "Changed from default"
            // until it is edited, and then shows "Unsaved".
            builder.AddContent(3, Count("palbarn", "Barrier entries that raise it",
                Draft.BarrierThresholdChanged,
                Draft.BarrierThreshold != Draft.Saved.SeedBarrierThreshold,
                Draft.Saved.AllBarrierThresholds, c => c.ToString(), Draft.BarrierThreshold,
                c => Draft.SetBarrierThreshold(c), "Barrier entries that raise it"));
        }

        builder.AddContent(4, Kind("palstall", "Goal stalled", Draft.StalledOn,
            Draft.Saved.StalledOnSince, Draft.StalledChanged,
            "No rung ticked and no milestone completed on a goal for " + Weeks(Draft.StalledWeeks) + ".",
            on => Draft.SetStalled(on)));
        if (Draft.StalledOn)
        {
            builder.AddContent(5, Count("palstalln", "Stalled after",
                Draft.StalledWeeksChanged,
                Draft.StalledWeeks != Draft.Saved.SeedStalledWeeks,
                Draft.Saved.AllStalledWeeks, Weeks, Draft.StalledWeeks,
                w => Draft.SetStalledWeeks(w), "Stalled after"));
        }

        builder.AddContent(6, Kind("palquiet", "No journal entries", Draft.NoJournalsOn,
            Draft.Saved.NoJournalsOnSince, Draft.NoJournalsChanged,
            "No journal entry on a goal for " + Weeks(Draft.NoJournalsWeeks) + ".",
            on => Draft.SetNoJournals(on)));
        if (Draft.NoJournalsOn)
        {
            builder.AddContent(7, Count("palquietn", "Raised after",
                Draft.NoJournalsWeeksChanged,
                Draft.NoJournalsWeeks != Draft.Saved.SeedNoJournalsWeeks,
                Draft.Saved.AllNoJournalsWeeks, Weeks, Draft.NoJournalsWeeks,
                w => Draft.SetNoJournalsWeeks(w), "No journal entries, raised after"));
        }

        builder.AddContent(8, Kind("palrisk", "Risk concern", Draft.RiskConcernOn,
            Draft.Saved.RiskConcernOnSince, Draft.RiskConcernChanged,
            "A Barrier entry on a goal linked to an open risk. Raised the day it is written, as high priority.",
            on => Draft.SetRiskConcern(on)));

        builder.AddContent(9, Kind("palroutine", "Must do routine not done", Draft.RoutinesOn,
            Draft.Saved.RoutinesOnSince, Draft.RoutinesChanged,
            "A Must do routine of a goal or support need answered Not done at a check-out, for any reason but Someone else did it. Raised on the first one.",
            on => Draft.SetRoutines(on)));

        builder.AddMarkupContent(10, "<div class=\"stg-row\" data-fixed=\"1\"><span class=\"stg-fixed\">Consistency dropping and No evidence: In progress. They are not measured yet. Risk concern on a support need: In progress. Nothing a staff member can write raises it yet.</span></div>");
    }

    /// <summary>
    /// One switch row per alert kind; changed reflects only unsaved edits, so it never shows the
    /// "Changed from default" chip.
    /// </summary>
    private RenderFragment Kind(string key, string name, bool on, DateTime? since,
        bool changed, string what, Action<bool> set) => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "stg-row");
        builder.AddAttribute(2, "data-changed", changed ? "1" : "0");
        // Since returns an empty string when the kind is off, and TrimEnd drops the joining space
        // that would be left after the description.
        builder.AddContent(3, Name(key, name, (what + " " + Since(on, since)).TrimEnd(),
            changed ? "Unsaved" : null));
        builder.OpenComponent<DsSwitch>(4);
        builder.AddComponentParameter(5, "Class", "stg-ctl");
        builder.AddComponentParameter(6, "On", on);
        builder.AddComponentParameter(7, "OnChanged",
            EventCallback.Factory.Create<bool>(this, v => Set(() => set(v))));
        builder.AddComponentParameter(8, "AriaLabel", name);
        // Points at the caption span that Name gives the id "stg-cap-" plus the same key; the
        // caption is never empty here because what is always non-empty.
        builder.AddComponentParameter(9, "DescribedBy", "stg-cap-" + key);
        builder.CloseComponent();
        builder.CloseElement();
    };

    /// <summary>
    /// One selector row for a kind's threshold, with values taken from the saved list of allowed
    /// numbers.
    /// </summary>
    private RenderFragment Count(string key, string name, bool changed, bool offSeed,
        IEnumerable<int> values, Func<int, string> label, int value, Action<int> set,
        string ariaLabel) => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "stg-row");
        builder.AddAttribute(2, "data-changed", changed ? "1" : "0");
        // No caption is passed, so this row has no caption span and no id to describe it.
        builder.AddContent(3, Name(key, name, null, Change(changed, offSeed)));
        builder.OpenComponent<DsSegment>(4);
        builder.AddComponentParameter(5, "Class", "stg-ctl");
        // Each option's value is the plain number and its label comes from label; with Weeks, 2
        // shows as "2 weeks".
        builder.AddComponentParameter(6, "Options", values
            .Select(n => new DsSegment.Option(n.ToString(), label(n), null, null, false))
            .ToList());
        builder.AddComponentParameter(7, "Value", value.ToString());
        builder.AddComponentParameter(8, "ValueChanged",
            EventCallback.Factory.Create<string>(this, v => Set(() => set(int.Parse(v)))));
        builder.AddComponentParameter(9, "AriaLabel", ariaLabel);
        builder.CloseComponent();
        builder.CloseElement();
    };

    /// <summary>
    /// Off gives no text; on with a saved start date gives "On since" and the date in day, short
    /// month, year form; switched on but not yet saved gives the save notice.
    /// </summary>
    private static string Since(bool on, DateTime? since) => !on ? string.Empty
        : since is { } d ? "On since " + d.ToString("d MMM yyyy", NzCulture.Nz) + "."
        : "Counts from when you save.";

    /// <summary>
    /// Picks singular for exactly one week; any other number, including zero, uses "weeks".
    /// </summary>
    private static string Weeks(int weeks) =>
        weeks == 1 ? "1 week" : $"{weeks} weeks";

    private static RenderFragment Name(string key, string name, string? caption,
        string? change) => builder =>
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "stg-nmw");
        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "class", "stg-name");
        builder.OpenElement(4, "span");
        builder.AddAttribute(5, "class", "stg-nm");
        builder.AddContent(6, name);
        builder.CloseElement();
        // The chip appears only when Change or Kind supplied a label.
        if (change is { Length: > 0 })
        {
            builder.OpenComponent<DsChip>(7);
            builder.AddComponentParameter(8, "Label", change);
            builder.AddComponentParameter(9, "Tone", "info");
            builder.CloseComponent();
        }
        builder.CloseElement();
        // The caption span's id must stay in step with the DescribedBy value built in Kind.
        if (caption is { Length: > 0 })
        {
            builder.OpenElement(10, "span");
            builder.AddAttribute(11, "class", "stg-cap");
            builder.AddAttribute(12, "id", "stg-cap-" + key);
            builder.AddContent(13, caption);
            builder.CloseElement();
        }
        builder.CloseElement();
    };

    /// <summary>
    /// An unsaved edit takes precedence; "Changed from default" shows only once the saved value
    /// differs from the seed.
    /// </summary>
    private static string? Change(bool unsaved, bool offSeed) =>
        unsaved ? "Unsaved" : offSeed ? "Changed from default" : null;

    private async Task Set(Action change)
    {
        // Mutates the draft first so that handlers of OnChanged read the new values.
        change();
        await OnChanged.InvokeAsync();
    }
}
