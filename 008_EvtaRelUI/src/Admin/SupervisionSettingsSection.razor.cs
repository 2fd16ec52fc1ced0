/*
 * Renders the supervision settings as a card heading and five rows, each a segmented control over
 * the allowed values of one setting in the SupervisionSettingsDraft passed in. Every row goes
 * through Row, which receives its choices as text, selected and action triples. Picking a choice
 * runs its action against the draft, then raises OnChanged through PickAsync. The draft holds all
 * state: each render reads its current values, its per-setting changed flags and its Seeds
 * defaults. Because the callbacks are created with this section as receiver, the section renders
 * again after a pick and shows the new marks.
 */
using EvtaRel.UI.Components;
using Raldalio.Core.Roster;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Admin;

/// <summary>
/// The supervision module's rows: when it closes for changes, how far it can keep going, how long
/// managers can change their notes, and what happens when the staff member does not tap I'm here.
/// </summary>
/// <remarks>
/// Each setting is a <see cref="DsSegment"/> of the choices the server clamps to (the
/// <see cref="SupervisionRules"/> lists), the choice that is switched on marked.
/// </remarks>
public class SupervisionSettingsSection : ComponentBase
{
    /// <summary>The draft being edited.</summary>
    [Parameter, EditorRequired] public SupervisionSettingsDraft Draft { get; set; } = default!;

    /// <summary>Raised after a choice is picked.</summary>
    [Parameter] public EventCallback OnChanged { get; set; }

    /// <summary>Renders the section's heading and rows.</summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<global::EvtaRel.UI.Components.DsCardHead>(0);
        __builder.AddComponentParameter(1, "Title", "Supervisions");
        __builder.AddComponentParameter(2, "Class", "stg-sec-head");
        __builder.AddAttribute(3, "About", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.AddMarkupContent(4, "<p>When a supervision opens and closes for changes, how far it can keep going, and what happens when the staff member does not tap I\'m here.</p>");
        }
        ));
        __builder.CloseComponent();
        __builder.AddMarkupContent(5, "\r\n\r\n");
        __builder.AddMarkupContent(6, "<div class=\"stg-g\">Opening and closing</div>\r\n");
        // The fourth argument, CloseChanged, is passed as unsaved. The fifth compares the draft
        // with its seed, so a row can still show it differs from the default after saving. Each
        // choice's Pick captures its own m, so picking the choice labelled with a given m calls
        // SetClose with that same m.
        __builder.AddContent(7, Row("supclose", "Changes close", "Writing and every act on a journal close this long after the end, whether or not the manager has finished.",
             Draft.CloseChanged, !(Draft.CloseMinutes == SupervisionSettingsDraft.Seeds.SupervisionCloseMinutes),
        from m in SupervisionRules.CloseChoices
        select (Option: $"{m} min after the end", Selected: m == Draft.CloseMinutes,
                Pick: new Action(() => Draft.SetClose(m)))
));
        __builder.AddMarkupContent(8, "\r\n");
        __builder.AddContent(9, Row("supstep", "Keep going adds", "Each step is confirmed by the staff member's tap, and is paid and claimed.",
             Draft.StepChanged, !(Draft.KeepGoingMinutes == SupervisionSettingsDraft.Seeds.SupervisionKeepGoingMinutes),
        from m in SupervisionRules.KeepGoingChoices
        select (Option: $"{m} min", Selected: m == Draft.KeepGoingMinutes,
                Pick: new Action(() => Draft.SetStep(m)))
));
        __builder.AddMarkupContent(10, "\r\n");
        // Option text comes from Length, so the larger maxima read in hours rather than minutes.
        __builder.AddContent(11, Row("supmax", "Keeping going can add up to", "In all, over the booked time.",
             Draft.MaxChanged, !(Draft.KeepGoingMaxMinutes == SupervisionSettingsDraft.Seeds.SupervisionKeepGoingMaxMinutes),
        from m in SupervisionRules.KeepGoingMaxChoices
        select (Option: Length(m), Selected: m == Draft.KeepGoingMaxMinutes,
                Pick: new Action(() => Draft.SetMax(m)))
));
        __builder.AddMarkupContent(12, "\r\n\r\n");
        __builder.AddMarkupContent(13, "<div class=\"stg-g\">Notes and attendance</div>\r\n");
        // NotesUntil has three fixed choices written out here rather than taken from a rules list.
        // Their order sets the indexes that the segment uses as values.
        __builder.AddContent(14, Row("supnotes", "Managers can change their notes until", "After Finish. A change is sent again, and a copy on a Notes tab follows it.",
             Draft.NotesChanged, !(Draft.NotesUntil == SupervisionSettingsDraft.Seeds.SupervisionNotesUntil),
        new[]
        {
            (Option: "Changes close", Selected: Draft.NotesUntil == SupervisionNotesUntil.ChangesClose,
             Pick: new Action(() => Draft.SetNotes(SupervisionNotesUntil.ChangesClose))),
            (Option: "The end of the day", Selected: Draft.NotesUntil == SupervisionNotesUntil.EndOfDay,
             Pick: new Action(() => Draft.SetNotes(SupervisionNotesUntil.EndOfDay))),
            (Option: "24 h after the end", Selected: Draft.NotesUntil == SupervisionNotesUntil.DayAfter,
             Pick: new Action(() => Draft.SetNotes(SupervisionNotesUntil.DayAfter))),
        }
));
        __builder.AddMarkupContent(15, "\r\n");
        // A null caption leaves out both the caption span and the DescribedBy link for this row.
        __builder.AddContent(16, Row("supnotap", "When the staff member does not tap I\'m here", null,
             Draft.NoTapChanged, !(Draft.NoTap == SupervisionSettingsDraft.Seeds.SupervisionNoTap),
        new[]
        {
            (Option: "It lapses: nothing is paid or claimed", Selected: Draft.NoTap == SupervisionNoTap.Lapses,
             Pick: new Action(() => Draft.SetNoTap(SupervisionNoTap.Lapses))),
            (Option: "The manager says whether it happened, which never opens the page for changes", Selected: Draft.NoTap == SupervisionNoTap.ManagerSays,
             Pick: new Action(() => Draft.SetNoTap(SupervisionNoTap.ManagerSays))),
        }
        ));
    }

    /// <summary>A length in minutes, shown in hours from an hour up.</summary>
    private static string Length(int m)
    {
        // Example: 45 gives "45 min", 60 gives "1 h", and 120 goes through whole-hour division to
        // give "2 h".
        if (m < 60)
        {
            return $"{m} min";
        }

        return m == 60 ? "1 h" : $"{m / 60} h";
    }

    /// <summary>One setting's row: its name, its marks, its caption and its choices.</summary>
    private RenderFragment Row(string key, string name, string? caption, bool unsaved, bool offSeed,
        IEnumerable<(string Option, bool Selected, Action Pick)> choices) => builder =>
    {
        // data-changed is 1 only for an unsaved pick. A value that differs from the default shows
        // in the chip but not in this attribute.
        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "stg-row");
        builder.AddAttribute(19, "data-changed", unsaved ? "1" : "0");

        builder.OpenElement(20, "span");
        builder.AddAttribute(21, "class", "stg-nmw");
        builder.OpenElement(22, "span");
        builder.AddAttribute(23, "class", "stg-name");
        builder.OpenElement(24, "span");
        builder.AddAttribute(25, "class", "stg-nm");
        builder.AddContent(26, name);
        builder.CloseElement();
        // Unsaved takes precedence: a row that is both unsaved and off its seed shows only the
        // Unsaved chip.
        if (unsaved || offSeed)
        {
            builder.OpenComponent<DsChip>(27);
            builder.AddComponentParameter(28, "Label", unsaved ? "Unsaved" : "Changed from default");
            builder.AddComponentParameter(29, "Tone", "info");
            builder.CloseComponent();
        }
        builder.CloseElement();
        // The caption's id is built from key, so keys must differ between rows for DescribedBy to
        // point at the right caption.
        if (!string.IsNullOrEmpty(caption))
        {
            builder.OpenElement(30, "span");
            builder.AddAttribute(31, "class", "stg-cap");
            builder.AddAttribute(32, "id", "stg-cap-" + key);
            builder.AddContent(33, caption);
            builder.CloseElement();
        }
        builder.CloseElement();

        // The choices are enumerated once into a list. This keeps the indexes handed to the
        // segment and the index parsed back in ValueChanged pointing at the same entries.
        var list = choices.ToList();
        // This is -1 when no choice is marked, for example a draft value missing from the rules
        // list. Value is then null and no segment shows as on.
        var selected = list.FindIndex(c => c.Selected);
        builder.OpenComponent<DsSegment>(34);
        builder.AddComponentParameter(35, "Class", "stg-ctl");
        builder.AddComponentParameter(36, "Options",
            (IReadOnlyList<DsSegment.Option>)list.Select((c, i) => new DsSegment.Option(i.ToString(), c.Option, null, null, false)).ToList());
        builder.AddComponentParameter(37, "Value", selected >= 0 ? selected.ToString() : null);
        // The segment hands back the index string it was given, for example "2", which is parsed
        // to run the third choice's Pick.
        builder.AddComponentParameter(38, "ValueChanged",
            EventCallback.Factory.Create<string>(this, (string v) => PickAsync(list[int.Parse(v)].Pick)));
        builder.AddComponentParameter(39, "AriaLabel", name);
        builder.AddComponentParameter(40, "DescribedBy", !string.IsNullOrEmpty(caption) ? "stg-cap-" + key : null);
        builder.CloseComponent();

        builder.CloseElement();
    };

    /// <summary>Applies a choice and tells the page.</summary>
    private async Task PickAsync(Action pick)
    {
        // The draft is changed first, so whatever the page does on OnChanged already reads the new
        // value.
        pick();
        await OnChanged.InvokeAsync();
    }
}
