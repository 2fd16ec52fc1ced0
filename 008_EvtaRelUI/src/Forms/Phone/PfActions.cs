/*
 * Shows an editable list of actions, each as a tick row with a summary note, an optional edit
 * panel and a button that opens or closes that panel, followed by a button that adds an action.
 * Every edit is written straight into the ComposedAction objects of the list the caller passed.
 * Only after the edit is Changed raised, with no arguments, so the caller must read its own list
 * to see what changed. Ticking, typing, picking a person, setting a date and adding all go through
 * ChangeAsync in that same order.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Forms.Phone;

// Actions to be carried out: what, who, a date, and whether it must be done before the thing
// closes, carried as they are, with the caller told of every change.
public class PfActions : ComponentBase
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "pf-acts");
        __builder.AddAttribute(2, "role", "group");
        __builder.AddAttribute(3, "aria-labelledby", (string?)LabelledBy);

        // Element ids are built from the index, so an action's inputs take new ids if the caller
        // reorders or shortens the list.
        for (var i = 0; i < Actions.Count; i++)
        {
            // The for loop's i is one variable shared by every iteration, so a callback capturing
            // i would see Actions.Count when it runs. Capturing this local ties each callback to
            // its own item.
            var action = Actions[i];
            // The GUID prefix keeps ids unique when several lists share a page. Example: the third
            // action's text box gets "{_id}-2-what".
            var id = $"{_id}-{i}";

            __builder.OpenElement(4, "div");
            __builder.AddAttribute(5, "class", "pf-act");

            __builder.OpenComponent<PfTick>(6);
            // A blank or whitespace-only What shows as "A new action"; any other What is shown as
            // typed, untrimmed.
            __builder.AddComponentParameter(7, "Label", action.What.Trim().Length == 0 ? "A new action" : action.What);
            __builder.AddComponentParameter(8, "Note", Meta(action));
            __builder.AddComponentParameter(9, "Checked", action.Included);
            __builder.AddComponentParameter(10, "Disabled", Disabled);
            __builder.AddComponentParameter(11, "Toggled", EventCallback.Factory.Create<bool>(this, on => ChangeAsync(() => action.Included = on)));
            __builder.CloseComponent();

            // An added action starts with Editing true, so its fields open at once.
            if (action.Editing)
            {
                __builder.OpenElement(12, "div");
                __builder.AddAttribute(13, "class", "pf-q");
                __builder.OpenElement(14, "label");
                __builder.AddAttribute(15, "class", "pf-label");
                __builder.AddAttribute(16, "for", id + "-what");
                __builder.AddContent(17, "What needs doing");
                __builder.CloseElement();
                __builder.AddMarkupContent(18, "\r\n                    ");
                __builder.OpenElement(19, "input");
                __builder.AddAttribute(20, "class", "pf-in");
                __builder.AddAttribute(21, "id", id + "-what");
                __builder.AddAttribute(22, "type", "text");
                __builder.AddAttribute(23, "value", action.What);
                __builder.AddAttribute(24, "disabled", (object?)Disabled);
                __builder.AddAttribute(25, "maxlength", 300);
                // Fires on every keystroke, so Changed is raised once per character. A null
                // browser value is stored as an empty string, never null.
                __builder.AddAttribute(26, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => ChangeAsync(() => action.What = e.Value?.ToString() ?? string.Empty)));
                __builder.CloseElement();
                __builder.CloseElement();

                // MustName changes only the wording and whether the picker can be cleared; nothing
                // here stops an action being left with nobody named.
                if (Naming)
                {
                    __builder.OpenElement(27, "div");
                    __builder.AddAttribute(28, "class", "pf-q");
                    __builder.OpenElement(29, "span");
                    __builder.AddAttribute(30, "class", "pf-label");
                    __builder.AddAttribute(31, "id", id + "-who");
                    __builder.AddContent(32, MustName ? "Who does it" : "Who does it (optional)");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(33, "\r\n                        ");

                    __builder.OpenComponent<PfPersonPick>(34);
                    __builder.AddComponentParameter(35, "Id", action.AssigneeId);
                    __builder.AddComponentParameter(36, "Name", action.AssigneeName);
                    __builder.AddComponentParameter(37, "Label", "Who does it");
                    __builder.AddComponentParameter(38, "LabelledBy", (string?)(id + "-who"));
                    __builder.AddComponentParameter(39, "Clearable", !MustName);
                    __builder.AddComponentParameter(40, "Disabled", (object?)Disabled);
                    // Id and name are replaced in one change, so Changed fires once for both.
                    __builder.AddComponentParameter(41, "Picked", EventCallback.Factory.Create<(int? Id, string? Name)>(this, p => ChangeAsync(() => { action.AssigneeId = p.Id; action.AssigneeName = p.Name; })));
                    __builder.CloseComponent();
                    __builder.CloseElement();
                }

                __builder.OpenElement(42, "div");
                __builder.AddAttribute(43, "class", "pf-q");
                __builder.OpenElement(44, "label");
                __builder.AddAttribute(45, "class", "pf-label");
                __builder.AddAttribute(46, "for", id + "-due");
                __builder.AddContent(47, "Due (optional)");
                __builder.CloseElement();
                __builder.AddMarkupContent(48, "\r\n                    ");
                __builder.OpenElement(49, "input");
                __builder.AddAttribute(50, "class", "pf-in");
                __builder.AddAttribute(51, "id", id + "-due");
                __builder.AddAttribute(52, "type", "date");
                __builder.AddAttribute(53, "disabled", (object?)Disabled);
                // The invariant yyyy-MM-dd form is what a date input expects, whatever the
                // server's culture. A null Due leaves the value out, so the box shows empty.
                __builder.AddAttribute(54, "value", (string?)(action.Due?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)));
                // With no current value passed, PfValues.Date gives a FormValue whose Date becomes
                // Due for a parsable string. An emptied or unparsable box yields null, which
                // clears Due.
                __builder.AddAttribute(55, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => ChangeAsync(() => action.Due = PfValues.Date(null, e.Value?.ToString())?.Date)));
                __builder.CloseElement();
                __builder.CloseElement();

                __builder.AddMarkupContent(56, "\r\n                ");
                __builder.OpenComponent<PfTick>(57);
                __builder.AddComponentParameter(58, "Label", "Must be done before it closes");
                __builder.AddComponentParameter(59, "Checked", action.Must);
                __builder.AddComponentParameter(60, "Disabled", Disabled);
                __builder.AddComponentParameter(61, "Toggled", EventCallback.Factory.Create<bool>(this, on => ChangeAsync(() => action.Must = on)));
                __builder.CloseComponent();
            }

            __builder.OpenElement(62, "div");
            __builder.AddAttribute(63, "class", "pf-act-foot");
            __builder.OpenElement(64, "button");
            __builder.AddAttribute(65, "type", "button");
            __builder.AddAttribute(66, "class", "pf-link");
            __builder.AddAttribute(67, "disabled", (object?)Disabled);
            // Passed as a string so that "false" is rendered; Blazor drops an attribute whose
            // value is the boolean false.
            __builder.AddAttribute(68, "aria-expanded", (string?)(action.Editing ? "true" : "false"));
            __builder.AddAttribute(69, "aria-label", (action.Editing ? "Done changing" : "Change") + " " + (action.What.Trim().Length == 0 ? "the new action" : action.What));
            // Flips only this action's Editing, so several actions may be open together. Because
            // Editing lives on the shared object, opening or closing a panel also raises Changed.
            __builder.AddAttribute(70, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangeAsync(() => action.Editing = !action.Editing)));
            __builder.AddContent(71, action.Editing ? "Done" : "Change");
            __builder.CloseElement();
            __builder.CloseElement();

            __builder.CloseElement();
        }

        __builder.OpenElement(72, "button");
        __builder.AddAttribute(73, "type", "button");
        __builder.AddAttribute(74, "class", "pf-btn");
        __builder.AddAttribute(75, "data-kind", "plain");
        __builder.AddAttribute(76, "disabled", (object?)Disabled);
        __builder.AddAttribute(77, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddAsync));
        __builder.AddContent(78, "Add an action");
        __builder.CloseElement();

        __builder.CloseElement();
    }

    /// <summary>
    /// Mutated in place, items included, rather than copied.
    /// </summary>
    [Parameter, EditorRequired] public List<ComposedAction> Actions { get; set; } = [];
    [Parameter] public bool Naming { get; set; }
    [Parameter] public bool MustName { get; set; }
    [Parameter] public string? LabelledBy { get; set; }
    [Parameter] public bool Disabled { get; set; }
    [Parameter] public EventCallback Changed { get; set; }

    readonly string _id = $"pf-acts-{Guid.NewGuid():N}";

    /// <summary>
    /// Joins only the parts that apply, in a fixed order. Example: a suggested action with Naming
    /// on, no assignee, no due date and Must set gives "Suggested · nobody named yet · must be done
    /// before it closes"; with none of them the note is empty.
    /// </summary>
    string Meta(ComposedAction a) => string.Join(" · ",
        new[] { a.SuggestionKey is null ? null : "Suggested", Naming ? a.AssigneeName ?? "nobody named yet" : null, a.Due is { } d ? "due " + PfRules.Date(d) : null, a.Must ? "must be done before it closes" : null }.Where(x => x is not null));

    /// <summary>
    /// The change runs before the callback, so the caller always sees the updated item when
    /// notified. An exception thrown by the change skips the notification.
    /// </summary>
    Task ChangeAsync(Action change) { change(); return Changed.InvokeAsync(); }
    /// <summary>
    /// New actions go at the end with an empty What.
    /// </summary>
    Task AddAsync() => ChangeAsync(() => Actions.Add(new ComposedAction { Editing = true }));
}
