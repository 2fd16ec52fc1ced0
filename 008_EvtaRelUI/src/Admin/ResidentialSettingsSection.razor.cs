/*
 * Renders the residential part of an admin settings page: a card header, then two rows that each
 * pair a label, an explanatory caption and a segmented picker, one for how many days of notes
 * staff must read and one for how far before their start date new starters read. The tree is built
 * by hand from the Draft parameter, which supplies the current values, the unsaved-change flags
 * and the seed defaults. Picking a segment parses its string value, writes it into Draft and then
 * invokes OnChanged.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Core.Houses;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Admin;

public class ResidentialSettingsSection : ComponentBase
{
    /// <summary>
    /// Built once for the type. Each option's value is the day count as a string and its label is
    /// "{d} days", so 7 becomes value "7", label "7 days"; the ValueChanged handler turns that
    /// string back into a number with int.Parse.
    /// </summary>
    private static readonly IReadOnlyList<DsSegment.Option> NotesOptions = BriefingRules.NotesChoices
        .Select(d => new DsSegment.Option(d.ToString(), $"{d} days")).ToList();

    /// <summary>
    /// Labels come from NewStarterWord rather than a fixed format, so a choice can show a word
    /// instead of a number while its value stays the plain day count.
    /// </summary>
    private static readonly IReadOnlyList<DsSegment.Option> NewStarterOptions = BriefingRules.NewStarterChoices
        .Select(d => new DsSegment.Option(d.ToString(), ResidentialSettingsDraft.NewStarterWord(d))).ToList();

    /// <summary>
    /// Edits are written into this object through its setters; the component keeps no copy of the
    /// values itself.
    /// </summary>
    [Parameter, EditorRequired] public ResidentialSettingsDraft Draft { get; set; } = default!;
    [Parameter] public EventCallback OnChanged { get; set; }

    /// <summary>
    /// Sequence numbers are fixed literals tied to their source position so Blazor's diff can match
    /// frames between renders. The optional chips keep their own numbers (15–17 and 37–39), so a
    /// row diffs correctly whether or not its chip was emitted.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DsCardHead>(0);
        builder.AddComponentParameter(1, "Title", "Residential");
        builder.AddComponentParameter(2, "Class", "stg-sec-head");
        builder.AddAttribute(3, "About", (RenderFragment)(about =>
            about.AddMarkupContent(4, "<p>What staff read and acknowledge before they enter a site or a house.</p>")));
        builder.CloseComponent();
        builder.AddMarkupContent(5, "\r\n\r\n");
        builder.AddMarkupContent(6, "<div class=\"stg-g\">Briefing</div>\r\n");

        // Look-back for notes to read
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "stg-row");
        // "1" while the notes value has an unsaved edit, otherwise "0".
        builder.AddAttribute(9, "data-changed", Draft.NotesChanged ? "1" : "0");
        builder.OpenElement(10, "span");
        builder.AddAttribute(11, "class", "stg-nmw");
        builder.OpenElement(12, "span");
        builder.AddAttribute(13, "class", "stg-name");
        builder.AddMarkupContent(14, "<span class=\"stg-nm\">Notes to read go back</span>");
        // The chip appears for an unsaved edit or for a value that differs from the seed default,
        // and "Unsaved" wins when both hold. With NotesChanged false and NotesDays not equal to
        // SeedNotesDays, it reads "Changed from default".
        if (Draft.NotesChanged || Draft.NotesDays != ResidentialSettingsDraft.SeedNotesDays)
        {
            builder.OpenComponent<DsChip>(15);
            builder.AddComponentParameter(16, "Label", Draft.NotesChanged ? "Unsaved" : "Changed from default");
            builder.AddComponentParameter(17, "Tone", "info");
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.AddMarkupContent(18, "\r\n        ");
        builder.AddMarkupContent(19, "<span class=\"stg-cap\" id=\"stg-cap-resnotes\">Site notes, house notes and notes about residents from this many days back that the staff member has not read, or that changed since. A house with its own look-back keeps it.</span>");
        builder.CloseElement();
        builder.AddMarkupContent(20, "\r\n    ");
        builder.OpenComponent<DsSegment>(21);
        builder.AddComponentParameter(22, "Class", "stg-ctl");
        builder.AddComponentParameter(23, "Options", NotesOptions);
        builder.AddComponentParameter(24, "Value", Draft.NotesDays.ToString());
        // Passing this as receiver means the component re-renders after the handler completes.
        builder.AddComponentParameter(25, "ValueChanged",
            EventCallback.Factory.Create<string>(this, (string v) => PickAsync(int.Parse(v))));
        builder.AddComponentParameter(26, "AriaLabel", "Notes to read go back");
        // Points at the caption's id, so that id must stay unique on the page.
        builder.AddComponentParameter(27, "DescribedBy", "stg-cap-resnotes");
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(28, "\r\n");

        // Look-back for new starters
        builder.OpenElement(29, "div");
        builder.AddAttribute(30, "class", "stg-row");
        builder.AddAttribute(31, "data-changed", Draft.NewStarterChanged ? "1" : "0");
        builder.OpenElement(32, "span");
        builder.AddAttribute(33, "class", "stg-nmw");
        builder.OpenElement(34, "span");
        builder.AddAttribute(35, "class", "stg-name");
        builder.AddMarkupContent(36, "<span class=\"stg-nm\">New starters read from before they started</span>");
        // Same chip rule as the notes row, applied to the new-starter value and its seed default.
        if (Draft.NewStarterChanged || Draft.NewStarterDays != ResidentialSettingsDraft.SeedNewStarterDays)
        {
            builder.OpenComponent<DsChip>(37);
            builder.AddComponentParameter(38, "Label", Draft.NewStarterChanged ? "Unsaved" : "Changed from default");
            builder.AddComponentParameter(39, "Tone", "info");
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.AddMarkupContent(40, "\r\n        ");
        builder.AddMarkupContent(41, "<span class=\"stg-cap\" id=\"stg-cap-resstarter\">A staff member who has just started has read nothing yet. They read every note written since their start date, and the notes from this many days before it. None means nothing from before they started waits. Once they have been here longer than the notes go back, they read the same as everyone.</span>");
        builder.CloseElement();
        builder.AddMarkupContent(42, "\r\n    ");
        builder.OpenComponent<DsSegment>(43);
        builder.AddComponentParameter(44, "Class", "stg-ctl");
        builder.AddComponentParameter(45, "Options", NewStarterOptions);
        builder.AddComponentParameter(46, "Value", Draft.NewStarterDays.ToString());
        builder.AddComponentParameter(47, "ValueChanged",
            EventCallback.Factory.Create<string>(this, (string v) => PickStarterAsync(int.Parse(v))));
        builder.AddComponentParameter(48, "AriaLabel", "New starters read from before they started");
        builder.AddComponentParameter(49, "DescribedBy", "stg-cap-resstarter");
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Draft is updated before OnChanged is awaited, so whoever handles the callback already reads
    /// the new value. With no handler bound, InvokeAsync does nothing.
    /// </summary>
    private async Task PickAsync(int days)
    {
        Draft.SetNotesDays(days);
        await OnChanged.InvokeAsync();
    }

    /// <summary>
    /// Same order as PickAsync: update Draft first, then notify.
    /// </summary>
    private async Task PickStarterAsync(int days)
    {
        Draft.SetNewStarterDays(days);
        await OnChanged.InvokeAsync();
    }
}
