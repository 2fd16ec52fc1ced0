/*
 * Renders the single-step form for starting an induction and sends every user action back to the
 * InductionStartWorkflow passed in as Flow. The form has a date field for the first week, a row of
 * toggle buttons for each required question, and a section for each kind of qualified person. It
 * ends with a summary of what starting sets going and a warning naming the first missing answer.
 * The component keeps no state of its own: each handler calls a Flow method, and Flow's Notify
 * presumably triggers the re-render that shows the change.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using EvtaRel.UI.Components;

namespace EvtaRel.UI.Profile.Induction;

public class InductionStartBody : ComponentBase
{
    [Parameter, EditorRequired] public InductionStartWorkflow Flow { get; set; } = null!;

    /// <summary>
    /// Takes the uppercased first letters of at most the first two space-separated words, so "ann
    /// lee smith" gives "AL" and a blank name gives an empty string; RemoveEmptyEntries keeps w[0]
    /// from failing on doubled spaces.
    /// </summary>
    static string Abbr(string name)
        => string.Concat(name.Split(' ', StringSplitOptions.RemoveEmptyEntries)
            .Take(2).Select(w => char.ToUpperInvariant(w[0])));

    /// <summary>
    /// Every element and component opened here is closed again in the same order, because one
    /// unbalanced Open or Close corrupts the render tree for everything after it.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "wf-sc");
        builder.AddAttribute(2, "data-fill", "1");

        // Start date of the first week.
        builder.OpenElement(3, "label");
        builder.AddAttribute(4, "class", "wf-f");
        builder.AddMarkupContent(5, "<span>Week 1 starts</span>");
        builder.OpenComponent<DsDateField<string>>(6);
        // The field receives the date as a yyyy-MM-dd string instead of a DateTime, which matches
        // the string type argument of DsDateField.
        builder.AddAttribute(7, "Value", Flow.StartsOn.ToString("yyyy-MM-dd"));
        builder.AddAttribute(8, "Style", "width:180px");
        builder.AddAttribute(9, "OnChange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
        {
            // Text that does not parse is dropped, so StartsOn keeps its previous value instead of
            // being cleared; SetStartsOn also removes any time of day.
            if (DateTime.TryParse(e.Value?.ToString(), out var d)) Flow.SetStartsOn(d);
        }));
        builder.CloseComponent();
        builder.CloseElement();

        // Questions come before people, each in the order Flow lists them, and all of them are
        // drawn with the same fixed sequence numbers inside the helper methods.
        foreach (var field in Flow.Choices)
            RenderChoice(builder, field);

        foreach (var role in Flow.Named)
            RenderRole(builder, role);

        // What starting sets going.
        builder.OpenElement(108, "div");
        builder.AddAttribute(109, "class", "wf-will");
        builder.AddMarkupContent(110, "<span class=\"wf-wt\">On start</span>");
        // One line per week from Flow.WeekLines; reusing sequence numbers 111 to 115 on every pass
        // is what the diffing expects for a loop. For example, with a gap of seven days the third
        // line shows the start date plus 14 days.
        foreach (var line in Flow.WeekLines)
        {
            builder.OpenElement(111, "span");
            builder.AddAttribute(112, "class", "wf-wl");
            builder.AddMarkupContent(113, "<span>›</span>");
            builder.OpenElement(114, "span");
            builder.AddContent(115, line);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.OpenElement(116, "span");
        builder.AddAttribute(117, "class", "wf-wl");
        builder.AddMarkupContent(118, "<span>›</span>");
        builder.OpenElement(119, "span");
        // After the week lines, one closing line always names the person, even when there are no
        // weeks.
        builder.AddContent(120, Flow.PersonName);
        builder.AddContent(121, " has it in their To do list until it is done. You review each week.");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Missing is non-null until every question is answered and every role is named, and it
        // names only the first gap found, so the warning changes as the user fills the form in.
        if (Flow.Missing is { } missing)
        {
            builder.OpenElement(122, "div");
            builder.AddAttribute(123, "class", "wf-warn");
            builder.AddAttribute(124, "data-plain", "1");
            builder.AddMarkupContent(125, "<span class=\"wf-tag\">Needed</span>");
            builder.OpenElement(126, "span");
            builder.AddContent(127, missing);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Draws one required question as a label, an optional hint that is skipped when empty or null,
    /// and one toggle button per option; whether a single choice or several are allowed is handled
    /// by Flow.Toggle, not here.
    /// </summary>
    void RenderChoice(RenderTreeBuilder builder, Raldalio.Application.DTOs.Inductions.InductionChoiceDto field)
    {
        builder.OpenElement(10, "span");
        builder.AddAttribute(11, "class", "wf-glab");
        builder.AddContent(12, field.Label);
        builder.AddContent(13, " ");
        builder.AddMarkupContent(14, "<span class=\"wf-req\">Required</span>");
        builder.CloseElement();

        if (field.Help is { Length: > 0 } help)
        {
            builder.OpenElement(15, "span");
            builder.AddAttribute(16, "class", "wf-hint");
            builder.AddContent(17, help);
            builder.CloseElement();
        }

        foreach (var option in field.Options)
        {
            // Read once per option so that data-on and aria-pressed always agree.
            var on = Flow.Picked(field.Key, option.Key);
            builder.OpenElement(18, "button");
            builder.AddAttribute(19, "type", "button");
            builder.AddAttribute(20, "class", "wf-tog");
            builder.AddAttribute(21, "data-on", on ? "1" : "0");
            builder.AddAttribute(22, "aria-pressed", on ? "true" : "false");
            builder.AddAttribute(23, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => Flow.Toggle(field, option.Key)));
            builder.AddMarkupContent(24, "<span class=\"wf-chk\"></span>");
            builder.OpenElement(25, "span");
            builder.AddAttribute(26, "class", "wf-pn");
            builder.OpenElement(27, "span");
            builder.AddAttribute(28, "class", "wf-ot");
            builder.AddContent(29, option.Label);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Draws one kind of qualified person in one of three forms, depending on whether it is the
    /// role Flow is currently choosing for and whether someone is already named.
    /// </summary>
    void RenderRole(RenderTreeBuilder builder, Raldalio.Application.DTOs.Inductions.InductionNamedOptionDto role)
    {
        var chosen = Flow.NamedFor(role.Key);

        builder.OpenElement(30, "span");
        builder.AddAttribute(31, "class", "wf-glab");
        builder.AddContent(32, role.Label);
        builder.AddContent(33, " ");
        builder.AddMarkupContent(34, "<span class=\"wf-req\">Required</span>");
        builder.CloseElement();

        if (role.Help is { Length: > 0 } help)
        {
            builder.OpenElement(35, "span");
            builder.AddAttribute(36, "class", "wf-hint");
            builder.AddContent(37, help);
            builder.CloseElement();
        }

        // A role that is not being edited and already has a person shows that person as a pressed
        // row; clicking it reopens the role for a change through ChooseFor, which also clears the
        // search.
        if (Flow.Role != role.Key && chosen is not null)
        {
            builder.OpenElement(38, "button");
            builder.AddAttribute(39, "type", "button");
            builder.AddAttribute(40, "class", "wf-prow");
            builder.AddAttribute(41, "data-on", "1");
            builder.AddAttribute(42, "aria-pressed", "true");
            builder.AddAttribute(43, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => Flow.ChooseFor(role.Key)));
            builder.OpenElement(44, "span");
            builder.AddAttribute(45, "class", "wf-av");
            builder.AddContent(46, Abbr(chosen.Name));
            builder.CloseElement();
            builder.OpenElement(48, "span");
            builder.AddAttribute(49, "class", "wf-pn");
            builder.OpenElement(50, "span");
            builder.AddAttribute(51, "class", "wf-pnm");
            builder.AddContent(52, chosen.Name);
            builder.CloseElement();
            builder.OpenElement(53, "span");
            builder.AddAttribute(54, "class", "wf-pmeta");
            builder.AddContent(55, chosen.Meta);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(57, "<span class=\"wf-oc\">Change</span>");
            builder.CloseElement();
        }
        else if (Flow.Role != role.Key)
        {
            builder.OpenElement(58, "button");
            builder.AddAttribute(59, "type", "button");
            builder.AddAttribute(60, "class", "wf-prow");
            builder.AddAttribute(61, "data-on", "0");
            builder.AddAttribute(62, "aria-pressed", "false");
            builder.AddAttribute(63, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => Flow.ChooseFor(role.Key)));
            builder.OpenElement(64, "span");
            builder.AddAttribute(65, "class", "wf-pn");
            builder.OpenElement(66, "span");
            builder.AddAttribute(67, "class", "wf-pnm");
            builder.AddContent(68, "Choose the ");
            builder.AddContent(69, role.Label.ToLowerInvariant());
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            // The current role gets the optional note, a search box and the list of matching
            // staff; because Flow.Role holds a single key, only one role at a time shows this
            // form.
            if (Flow.PeopleNote is { Length: > 0 } note)
            {
                builder.OpenElement(70, "span");
                builder.AddAttribute(71, "class", "wf-hint");
                builder.AddContent(72, note);
                builder.CloseElement();
            }

            builder.OpenElement(73, "label");
            builder.AddAttribute(74, "class", "wf-srch");
            builder.AddMarkupContent(75, "<span>⌕</span>");
            builder.OpenElement(76, "input");
            builder.AddAttribute(77, "type", "search");
            builder.AddAttribute(78, "placeholder", "Search staff");
            builder.AddAttribute(79, "value", Flow.Search);
            builder.AddAttribute(80, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
                e => Flow.SetSearch(e.Value?.ToString() ?? string.Empty)));
            builder.AddAttribute(81, "aria-label", "Search staff for the " + role.Label.ToLowerInvariant());
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(83, "div");
            builder.AddAttribute(84, "class", "wf-list");
            // The empty-result hint is shown instead of rows, and the loop below then draws
            // nothing.
            if (Flow.Matching.Count == 0)
            {
                builder.AddMarkupContent(85,
                    "<span class=\"wf-hint\" style=\"padding:4px 6px\">Nobody matches. Keep typing, or clear the search.</span>");
            }
            foreach (var person in Flow.Matching)
            {
                // Highlights the person already named for this role when it is reopened through
                // Change; when nobody is named, chosen is null and no row is highlighted.
                var sel = chosen?.Id == person.Id;
                builder.OpenElement(86, "button");
                builder.AddAttribute(87, "type", "button");
                builder.AddAttribute(88, "class", "wf-prow");
                builder.AddAttribute(89, "data-on", sel ? "1" : "0");
                builder.AddAttribute(90, "aria-pressed", sel ? "true" : "false");
                builder.AddAttribute(91, "onclick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => Flow.Pick(person)));
                builder.OpenElement(92, "span");
                builder.AddAttribute(93, "class", "wf-av");
                builder.AddContent(94, Abbr(person.Name));
                builder.CloseElement();
                builder.OpenElement(96, "span");
                builder.AddAttribute(97, "class", "wf-pn");
                builder.OpenElement(98, "span");
                builder.AddAttribute(99, "class", "wf-pnm");
                builder.AddContent(100, person.Name);
                builder.CloseElement();
                builder.OpenElement(101, "span");
                builder.AddAttribute(102, "class", "wf-pmeta");
                builder.AddContent(103, person.Meta);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            // Present only when more people match than the list shows, telling the user to narrow
            // the search.
            if (Flow.MoreLine is { } more)
            {
                builder.OpenElement(104, "span");
                builder.AddAttribute(105, "class", "wf-hint");
                builder.AddAttribute(106, "style", "padding:4px 6px");
                builder.AddContent(107, more);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
    }
}
