/*
 * Renders the form studio's status bar as one outer div holding a sentence about the draft's state
 * and a row of buttons, followed by a separate alert list of save problems when any are passed in.
 * Every action runs through the parent's BarMoves callbacks; the component keeps only two local
 * flags, for the delete and discard confirmation prompts. The button row shows one mode at a time,
 * checked in this order: the leave prompt, the delete confirmation, the discard confirmation,
 * preview, and then the normal editing buttons. Each click handler is created with this component
 * as receiver, so the bar re-renders after the handler runs.
 */
using Raldalio.Client.Forms.Designs;
using Raldalio.Core.Forms;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Forms.Designs;

/// <summary>A small bar over the studio. It writes the state in words, holds the moves, and lists why a save failed.</summary>
public class FeBar : ComponentBase
{
    /// <summary>
    /// Set by the "Discard draft" button and cleared by "Keep it" or after Discard completes, so
    /// the confirmation stays on screen until the user decides.
    /// </summary>
    private bool _confirmDiscard;
    /// <summary>
    /// Set by "Delete form" and cleared by "Keep it" or after DeleteAsync; the leave prompt takes
    /// precedence over it while Leaving is true.
    /// </summary>
    private bool _confirmDelete;

    [Parameter, EditorRequired] public FormDraftEditor Ed { get; set; } = null!;
    [Parameter] public bool Busy { get; set; }
    [Parameter] public bool Leaving { get; set; }
    [Parameter] public bool Previewing { get; set; }
    [Parameter] public bool JustPublished { get; set; }
    /// <summary>
    /// Defaults to an empty list so the Count check in the render works when the parent binds
    /// nothing.
    /// </summary>
    [Parameter] public IReadOnlyList<FormProblem> Problems { get; set; } = Array.Empty<FormProblem>();
    /// <summary>Takes the user to the field a problem names.</summary>
    [Parameter] public EventCallback<string> OnGoTo { get; set; }
    /// <summary>
    /// Required, because every button's handler is taken from this record; only Delete may be left
    /// null.
    /// </summary>
    [Parameter, EditorRequired] public BarMoves Moves { get; set; } = null!;

    /// <summary>What the bar asks the studio to do. They all live in the parent.</summary>
    public sealed record BarMoves(
        Func<Task<bool>> Save,
        Func<Task> Discard,
        Action Undo,
        Action Publish,
        Action StayHere,
        Func<Task> Leave,
        Action Preview,
        Action EndPreview,
        Func<Task>? Delete = null);

    /// <summary>
    /// Reads the permission from the editor's design each time instead of caching it.
    /// </summary>
    private bool CanPublish => Ed.Design.CanPublish;
    private bool CanPreview => FormPreview.Offered(Ed.Body);
    /// <summary>
    /// Publish is offered only to users who can publish, when there are changes, and either a
    /// version is already live or at least one field is not switched off. For example, a new form
    /// whose fields are all Off shows no Publish button even if it has changes.
    /// </summary>
    private bool ShowPublish => CanPublish && Ed.HasChanges && (Ed.Published is not null || Ed.Body.AllFields().Any(f => !f.Off));

    /// <summary>
    /// Builds the status sentence from the editor state, with the preview notice taking precedence
    /// over everything else.
    /// </summary>
    private string Note
    {
        get
        {
            if (Previewing) return "Preview. Nothing you enter here is saved or filed.";
            // Starts with a space so it can be appended directly; it is empty for users who can
            // publish.
            var who = CanPublish ? "" : " Someone who can publish forms makes it live.";
            if (Ed.Published is null)
            {
                // An unpublished form with no fields gets a short note instead of the saved or
                // unsaved wording.
                if (!Ed.Body.AllFields().Any()) return "Nothing on it yet.";
                return "Not published yet. " + (Ed.IsDirty ? "Changes not saved." : "Saved as a draft.") + who;
            }
            // When a published version exists and nothing differs, it names that version and the
            // one an edit would create, e.g. "No changes since v3. Anything you change here
            // becomes v4."
            if (!Ed.HasChanges)
                return (JustPublished ? $"Published v{Ed.PublishedVersion}." : $"No changes since v{Ed.PublishedVersion}.")
                    + $" Anything you change here becomes v{Ed.NextVersion}.";
            // Counts the differences between the published design and the current body. For
            // example, with two differences, a saved draft and a user who can publish, the note
            // reads "Changes since v3: 2 changes. Saved as a draft." A count of zero still gets
            // its own wording, because this branch depends only on HasChanges.
            var what = FormDesignChanges.Count(FormDesignChanges.Compare(Ed.Published, Ed.Body)) switch
            {
                0 => "no changes to the questions or steps",
                1 => "1 change",
                var n => $"{n} changes"
            };
            return $"Changes since v{Ed.PublishedVersion}: {what}. {(Ed.IsDirty ? "Not saved yet." : "Saved as a draft.")}{who}";
        }
    }

    /// <summary>
    /// Drops the bool that Save returns; the bar changes only through the parameters the parent
    /// passes in next.
    /// </summary>
    private async Task SaveAsync() => await Moves.Save();
    /// <summary>
    /// When the parent gave no Delete callback, this just closes the prompt. If Delete throws, the
    /// flag is not cleared and the prompt stays open.
    /// </summary>
    private async Task DeleteAsync() { if (Moves.Delete is not null) await Moves.Delete(); _confirmDelete = false; }
    /// <summary>
    /// Closes the prompt only after Discard finishes; if Discard throws, the prompt stays open.
    /// </summary>
    private async Task DiscardAsync() { await Moves.Discard(); _confirmDiscard = false; }

    /// <summary>
    /// Sequence numbers are fixed constants that increase through the method, so Blazor can match
    /// elements between renders. Keep them unique and constant when editing, and never compute
    /// them.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "fd-bar");

        b.OpenElement(2, "span");
        b.AddAttribute(3, "class", "fd-barn");
        b.AddContent(4, Note);
        b.CloseElement();
        b.AddMarkupContent(5, "\r\n    ");

        b.OpenElement(6, "span");
        b.AddAttribute(7, "class", "fd-bar-moves");
        // Leaving comes first, so a pending navigation hides any open confirmation or the preview
        // controls.
        if (Leaving)
        {
            b.AddMarkupContent(8, "<span class=\"fd-k\">Leave without saving your changes?</span>\r\n            ");
            b.OpenElement(9, "button");
            b.AddAttribute(10, "type", "button");
            b.AddAttribute(11, "class", "fd-btn");
            b.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Moves.StayHere));
            b.AddContent(13, "Keep editing");
            b.CloseElement();
            b.AddMarkupContent(14, "\r\n            ");
            b.OpenElement(15, "button");
            b.AddAttribute(16, "type", "button");
            b.AddAttribute(17, "class", "fd-btn");
            b.AddAttribute(18, "data-danger", "1");
            b.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Moves.Leave));
            b.AddContent(20, "Leave without saving");
            b.CloseElement();
        }
        else if (_confirmDelete)
        {
            b.OpenElement(21, "span");
            b.AddAttribute(22, "class", "fd-k");
            // The text mentions "practice form" or "draft" depending on the practice setting, and
            // it is built in pieces around the form's name.
            b.AddContent(23, "Delete ");
            b.AddContent(24, Ed.Name);
            b.AddContent(25, "? ");
            b.AddContent(26, Ed.Body.Settings.Practice ? "The practice form" : "The draft");
            b.AddContent(27, " and its history go, and this cannot be undone.");
            b.CloseElement();
            b.AddMarkupContent(28, "\r\n            ");
            b.OpenElement(29, "button");
            b.AddAttribute(30, "type", "button");
            b.AddAttribute(31, "class", "fd-btn");
            b.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _confirmDelete = false; }));
            b.AddContent(33, "Keep it");
            b.CloseElement();
            b.AddMarkupContent(34, "\r\n            ");
            b.OpenElement(35, "button");
            b.AddAttribute(36, "type", "button");
            b.AddAttribute(37, "class", "fd-btn");
            b.AddAttribute(38, "data-danger", "1");
            b.AddAttribute(39, "data-tour", "forms-delete-confirm");
            // Blazor leaves out a false boolean attribute, so the button is disabled only while
            // Busy.
            b.AddAttribute(40, "disabled", Busy);
            b.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteAsync));
            b.AddContent(42, "Delete form");
            b.CloseElement();
        }
        else if (_confirmDiscard)
        {
            b.OpenElement(43, "span");
            b.AddAttribute(44, "class", "fd-k");
            b.AddContent(45, "Discard the v");
            b.AddContent(46, Ed.NextVersion);
            b.AddContent(47, " draft? The form goes back to v");
            b.AddContent(48, Ed.PublishedVersion);
            b.AddContent(49, ".");
            b.CloseElement();
            b.AddMarkupContent(50, "\r\n            ");
            b.OpenElement(51, "button");
            b.AddAttribute(52, "type", "button");
            b.AddAttribute(53, "class", "fd-btn");
            b.AddAttribute(54, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _confirmDiscard = false; }));
            b.AddContent(55, "Keep it");
            b.CloseElement();
            b.AddMarkupContent(56, "\r\n            ");
            b.OpenElement(57, "button");
            b.AddAttribute(58, "type", "button");
            b.AddAttribute(59, "class", "fd-btn");
            b.AddAttribute(60, "data-danger", "1");
            b.AddAttribute(61, "disabled", Busy);
            b.AddAttribute(62, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DiscardAsync));
            b.AddContent(63, "Discard draft");
            b.CloseElement();
        }
        else if (Previewing)
        {
            b.OpenElement(64, "button");
            b.AddAttribute(65, "type", "button");
            b.AddAttribute(66, "class", "fd-btn");
            b.AddAttribute(67, "data-tour", "forms-back-to-editing");
            b.AddAttribute(68, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Moves.EndPreview));
            b.AddContent(69, "Back to editing");
            b.CloseElement();
        }
        else
        {
            // The delete button only opens the confirmation; the actual delete runs from the
            // confirm button in the branch above.
            if (Ed.Design.CanDelete)
            {
                b.OpenElement(70, "button");
                b.AddAttribute(71, "type", "button");
                b.AddAttribute(72, "class", "fd-tbtn");
                b.AddAttribute(73, "data-tour", "forms-delete");
                b.AddAttribute(74, "disabled", Busy);
                b.AddAttribute(75, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _confirmDelete = true; }));
                b.AddContent(76, "Delete form");
                b.CloseElement();
            }
            // Unsaved edits get Undo; the draft can be discarded only once there is nothing
            // unsaved, and discarding needs a confirmation.
            if (Ed.IsDirty)
            {
                b.OpenElement(77, "button");
                b.AddAttribute(78, "type", "button");
                b.AddAttribute(79, "class", "fd-tbtn");
                b.AddAttribute(80, "disabled", Busy);
                b.AddAttribute(81, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Moves.Undo));
                b.AddContent(82, "Undo changes");
                b.CloseElement();
            }
            else if (Ed.CanDiscardDraft)
            {
                b.OpenElement(83, "button");
                b.AddAttribute(84, "type", "button");
                b.AddAttribute(85, "class", "fd-tbtn");
                b.AddAttribute(86, "disabled", Busy);
                b.AddAttribute(87, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _confirmDiscard = true; }));
                b.AddContent(88, "Discard draft");
                b.CloseElement();
            }
            if (Ed.IsDirty)
            {
                b.OpenElement(89, "button");
                b.AddAttribute(90, "type", "button");
                b.AddAttribute(91, "class", "fd-btn");
                b.AddAttribute(92, "data-key", "save");
                b.AddAttribute(93, "data-tour", "forms-save");
                b.AddAttribute(94, "disabled", Busy);
                b.AddAttribute(95, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
                // The label switches to "Saving…" while Busy, and the button stays disabled until
                // Busy clears.
                b.AddContent(96, Busy ? "Saving…" : "Save draft");
                b.CloseElement();
            }
            if (CanPreview)
            {
                b.OpenElement(97, "button");
                b.AddAttribute(98, "type", "button");
                b.AddAttribute(99, "class", "fd-btn");
                b.AddAttribute(100, "data-tour", "forms-preview");
                b.AddAttribute(101, "disabled", Busy);
                b.AddAttribute(102, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Moves.Preview));
                b.AddContent(103, "Preview");
                b.CloseElement();
            }
            if (ShowPublish)
            {
                b.OpenElement(104, "button");
                b.AddAttribute(105, "type", "button");
                b.AddAttribute(106, "class", "fd-btn");
                b.AddAttribute(107, "data-primary", "1");
                b.AddAttribute(108, "data-tour", "forms-publish");
                b.AddAttribute(109, "disabled", Busy);
                b.AddAttribute(110, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Moves.Publish));
                b.AddContent(111, "Publish v");
                b.AddContent(112, Ed.NextVersion);
                b.CloseElement();
            }
        }
        // Closes the moves span and then the bar div, so the problem list is rendered as a sibling
        // after the bar, not inside it.
        b.CloseElement();
        b.CloseElement();

        // Shows the failure list only when the parent passes problems, with a singular or plural
        // heading depending on the count.
        if (Problems.Count > 0)
        {
            b.OpenElement(113, "div");
            b.AddAttribute(114, "class", "fd-fail");
            b.AddAttribute(115, "role", "alert");
            b.OpenElement(116, "span");
            b.AddAttribute(117, "class", "fd-fail-h");
            b.OpenComponent<DsStrokeIcon>(118);
            b.AddComponentParameter(119, "Kind", "alert");
            b.AddComponentParameter(120, "Size", "14px");
            b.CloseComponent();
            b.AddContent(121, " ");
            b.AddContent(122, Problems.Count == 1 ? "This was not saved:" : "This was not saved, for these reasons:");
            b.CloseElement();
            b.AddMarkupContent(123, "\r\n        ");
            b.OpenElement(124, "ul");
            // Every list item uses the same sequence numbers on each pass, and no keys are set, so
            // items are matched by position.
            foreach (var p in Problems)
            {
                b.OpenElement(125, "li");
                b.AddContent(126, p.Message);
                // The jump button appears only when the problem names a field and the parent has
                // bound OnGoTo.
                if (p.Field.Length > 0 && OnGoTo.HasDelegate)
                {
                    b.OpenElement(127, "button");
                    b.AddAttribute(128, "type", "button");
                    b.AddAttribute(129, "class", "fd-fail-go");
                    // The foreach variable is a fresh variable on each pass, so each button sends
                    // its own problem's field name.
                    b.AddAttribute(130, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnGoTo.InvokeAsync(p.Field)));
                    b.AddContent(131, "Go to it");
                    b.CloseElement();
                }
                b.CloseElement();
            }
            b.CloseElement();
            b.CloseElement();
        }
    }
}
