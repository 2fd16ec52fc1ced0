/*
 * Renders a form's actions card. The header holds a done count and an "Add an action" button, and
 * the body has one row per action, each with its description, details, any done note, a state chip
 * and a "Mark done" button. Both buttons appear only when the record or action flag allows them,
 * and both are disabled while Busy is set. Presses are passed to the parent through OnAdd and
 * OnDone, which carries the action's id. The state text and tone are recomputed against the
 * current clock on every render.
 */
using System.Linq;
using Raldalio.Application.DTOs.Forms;
using Raldalio.Core.Time;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Forms;

/// <summary>
/// The actions on a form, with the two things you would press.
/// </summary>
/// <remarks>
/// Who may do either is already in the form's own data - <c>CanMarkDone</c> on a row and
/// <c>CanAddActions</c> on the form - so this card does not work those out again. A button is
/// not shown when its flag is false.
/// </remarks>
public partial class FormActionsCard : ComponentBase
{
    [Parameter][EditorRequired] public FormRecordDto Record { get; set; } = new();
    [Parameter] public bool Busy { get; set; }
    [Parameter] public EventCallback OnAdd { get; set; }
    [Parameter] public EventCallback<int> OnDone { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "fm-card");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "fm-cardh");
        builder.AddMarkupContent(4, "<span class=\"fm-cardt\">Actions</span> <span class=\"fm-gap\"></span>");
        // For example, three actions with one having DoneAt set shows "1 of 3 done". The count is
        // left out entirely when there are no actions.
        if (Record.Actions.Count > 0)
        {
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", "fm-k");
            builder.AddContent(7, Record.Actions.Count(IsDone));
            builder.AddContent(8, " of ");
            builder.AddContent(9, Record.Actions.Count);
            builder.AddContent(10, " done");
            builder.CloseElement();
        }
        if (Record.CanAddActions)
        {
            builder.OpenElement(11, "button");
            builder.AddAttribute(12, "type", "button");
            builder.AddAttribute(13, "class", "fm-btn");
            builder.AddAttribute(14, "disabled", Busy);
            // The parent's callback is wrapped for the click, so the card itself performs no add.
            builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAdd));
            builder.AddContent(16, "Add an action");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(17, " ");

        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "fm-cardb");
        if (Record.Actions.Count == 0)
        {
            builder.AddMarkupContent(20, "<span class=\"fm-k\">No actions yet.</span>");
        }
        foreach (var action in Record.Actions)
        {
            // Evaluated per render, so an action can change state, for example become overdue, on
            // a later re-render without new data.
            var (state, tone) = FormThreadWords.ActionState(action, NzClock.Now);

            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "fm-arow");

            builder.OpenElement(23, "span");
            builder.AddAttribute(24, "class", "fm-arow-t");
            builder.OpenElement(25, "span");
            builder.AddAttribute(26, "class", "fm-aw");
            builder.AddContent(27, action.What);
            builder.CloseElement();
            builder.AddMarkupContent(28, " ");
            builder.OpenElement(29, "span");
            builder.AddAttribute(30, "class", "fm-fcap");
            builder.AddContent(31, FormThreadWords.ActionMeta(action));
            builder.CloseElement();
            // A null or empty note is skipped, so no empty quote marks appear.
            if (action.DoneNote is { Length: > 0 } note)
            {
                builder.OpenElement(32, "span");
                builder.AddAttribute(33, "class", "fm-quote");
                builder.AddMarkupContent(34, "“");
                builder.AddContent(35, note);
                builder.AddMarkupContent(36, "”");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(37, " ");

            builder.OpenElement(38, "span");
            builder.AddAttribute(39, "class", "fm-ast");
            builder.AddAttribute(40, "data-tone", tone);
            builder.AddContent(41, state);
            builder.CloseElement();

            if (action.CanMarkDone)
            {
                builder.OpenElement(42, "button");
                builder.AddAttribute(43, "type", "button");
                builder.AddAttribute(44, "class", "fm-btn");
                builder.AddAttribute(45, "disabled", Busy);
                // The lambda captures this iteration's action, so each button reports its own
                // action id.
                builder.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDone.InvokeAsync(action.Id)));
                builder.AddContent(47, "Mark done");
                builder.CloseElement();
            }

            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Done means a completion time is recorded, and the header count relies on this.
    /// </summary>
    private static bool IsDone(FormActionDto a) => a.DoneAt is not null;
}
