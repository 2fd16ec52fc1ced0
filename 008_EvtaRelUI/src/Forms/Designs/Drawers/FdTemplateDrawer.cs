/*
 * Edits one outbound message template of the form draft in a filling FdDrawer: the subject (for
 * email only), the body with a grammar check and placeholder chips, and an approval control. The
 * working copy _t is read once from Ed.Body.Templates[Index], and each edit replaces it through
 * Set with a with-copy, so only Save writes it back through Ed.SaveTemplate. Approval is separate
 * and calls the API with the form key and the template key. For that reason the approve button
 * appears only when neither this drawer nor the editor has unsaved changes. Focus handlers on the
 * subject and body decide where the insert chips put their text.
 */
using Raldalio.Application.DTOs.Forms;
using Raldalio.Client;
using Raldalio.Client.Forms.Designs;
using Raldalio.Core.Forms;
using EvtaRel.UI.Components;
using EvtaRel.UI.Forms.Designs.Controls;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Forms.Designs.Drawers;

/// <summary>
/// One outbound message: its words, whether they are approved, and whether it
/// goes without review. The body gets a <see cref="DsGrammar"/> check.
/// </summary>
public class FdTemplateDrawer : ComponentBase
{
    [Parameter, EditorRequired] public FeContext Ctx { get; set; }
    [Parameter, EditorRequired] public int Index { get; set; }
    private FormDraftEditor Ed => Ctx.Ed;

    private FormMessageTemplateDef _t = new();
    private bool _dirty;

    // Where an inserted placeholder goes: the subject if it had focus last,
    // otherwise the body.
    private ElementReference _subject;
    private ElementReference _body;
    /// <summary>
    /// The focus handlers set this: true when the subject gains focus, false when the body does. It
    /// starts false, so inserts go to the body until the subject is focused.
    /// </summary>
    private bool _intoSubject;

    // Start and induction chips are only offered on the payroll form, where
    // they mean something.
    private static readonly IReadOnlyList<DsInsertChips.Item> Placeholders =
        DsInsertChips.Braced("first name", "tenant", "link", "code", "expiry", "mobile", "sender");

    /// <summary>
    /// This list has eleven items: the seven general ones followed by the four extra ones.
    /// </summary>
    private static readonly IReadOnlyList<DsInsertChips.Item> PayrollPlaceholders = [.. Placeholders,
        .. DsInsertChips.Braced("start date", "induction date", "induction time", "induction place")];

    private IReadOnlyList<DsInsertChips.Item> ForThisForm => Ed.Key == "payroll" ? PayrollPlaceholders : Placeholders;

    /// <summary>
    /// It is used only by ApproveAsync, wrapped in Ctx.Write.
    /// </summary>
    [Inject] private IRaldalioApiClient Api { get; set; }

    /// <summary>
    /// The comparison ignores case, so "email" or "EMAIL" also show the subject field. Any other
    /// channel is labelled as a text message.
    /// </summary>
    private bool IsEmail => string.Equals(_t.Channel, "Email", StringComparison.OrdinalIgnoreCase);
    private string Eyebrow => Ed.Published is null ? Ed.Name + " · draft" : $"{Ed.Name} · v{Ed.NextVersion} draft";

    /// <summary>
    /// The template is read once at start, so later renders keep the edits in _t instead of
    /// re-reading the list.
    /// </summary>
    protected override void OnInitialized() { _t = Ed.Body.Templates[Index]; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FdDrawer>(0);
        builder.AddComponentParameter(1, "Eyebrow", Eyebrow);
        builder.AddComponentParameter(2, "Title", _t.Name);
        builder.AddComponentParameter(3, "Foot", Foot);
        builder.AddComponentParameter(4, "Dirty", _dirty);
        builder.AddComponentParameter(5, "OnSave", EventCallback.Factory.Create(this, Save));
        builder.AddComponentParameter(6, "OnClose", EventCallback.Factory.Create(this, () => Ctx.Open(null)));
        builder.AddComponentParameter(7, "Fill", true);
        builder.AddComponentParameter(8, "ChildContent", (RenderFragment)RenderContent);
        builder.CloseComponent();
    }

    private void RenderContent(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "fd-st");
        b.OpenComponent<DsStatusDot>(2);
        b.AddComponentParameter(3, "Tone", _t.Approved ? "good" : "warn");
        b.AddComponentParameter(4, "Label", _t.Approved ? "Approved" : "Not approved");
        b.CloseComponent();
        b.AddMarkupContent(5, "\n");
        b.OpenElement(6, "span");
        b.AddAttribute(7, "class", "fd-k");
        // A missing approver reads as "someone", and the date part is left off when ApprovedAt is
        // null.
        b.AddContent(8, !_t.Approved
            ? "Nothing is sent from it until it is approved."
            : "Approved by " + (_t.ApprovedBy ?? "someone") + (_t.ApprovedAt is { } a ? " on " + Raldalio.Core.Time.NzStamp.ToStamp(a, "d MMM yyyy") : "") + ". Changing the words makes it Not approved again.");
        b.CloseElement();
        // Approving needs both an unapproved template and a design that allows approving messages.
        // If either condition fails, only the status text is shown.
        if (!_t.Approved && Ed.Design.CanApproveMessages)
        {
            // Approval acts on the saved draft, so an unsaved change here or in the editor
            // replaces the button with a prompt to save first.
            if (_dirty || Ed.IsDirty)
            {
                b.AddMarkupContent(9, "<span class=\"fd-fh\">Save the draft first, then approve the words as they are saved.</span>");
            }
            else
            {
                // Each branch has its own fixed sequence numbers, 9 for the hint and 10 to 15 for
                // the button, so the renderer can tell them apart when diffing.
                b.OpenElement(10, "button");
                b.AddAttribute(11, "type", "button");
                b.AddAttribute(12, "class", "fd-lnk");
                // The button is disabled while the approval request is running, so it cannot be
                // clicked again until the call returns.
                b.AddAttribute(13, "disabled", _approving);
                b.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ApproveAsync));
                b.AddContent(15, _approving ? "Approving…" : "Approve these words");
                b.CloseElement();
            }
        }
        b.CloseElement();

        if (IsEmail)
        {
            b.OpenElement(16, "div");
            b.AddAttribute(17, "class", "fd-f");
            b.AddMarkupContent(18, "<label class=\"fd-fl\" for=\"fd-tp-subj\">Subject</label>\n");
            b.OpenElement(19, "input");
            b.AddAttribute(20, "id", "fd-tp-subj");
            b.AddAttribute(21, "class", "fd-in");
            b.AddAttribute(22, "value", _t.Subject);
            b.AddAttribute(23, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, () => _intoSubject = true));
            b.AddAttribute(24, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Set(_t with { Subject = e.Value?.ToString() })));
            // These captured references are what the insert chips' Target hands back.
            b.AddElementReferenceCapture(25, r => _subject = r);
            b.CloseElement();
            b.CloseElement();
        }

        b.OpenElement(26, "div");
        b.AddAttribute(27, "class", "fd-f");
        b.AddAttribute(28, "data-fill", "1");
        b.OpenElement(29, "label");
        b.AddAttribute(30, "class", "fd-fl");
        b.AddAttribute(31, "for", "fd-tp-body");
        b.AddContent(32, IsEmail ? "Email" : "Text message");
        b.CloseElement();
        b.AddMarkupContent(33, "\n");
        b.OpenElement(34, "textarea");
        b.AddAttribute(35, "id", "fd-tp-body");
        b.AddAttribute(36, "class", "fd-ta");
        b.AddAttribute(37, "value", _t.Body);
        b.AddAttribute(38, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, () => _intoSubject = false));
        b.AddAttribute(39, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Set(_t with { Body = e.Value?.ToString() ?? string.Empty })));
        b.AddElementReferenceCapture(40, r => _body = r);
        b.CloseElement();
        b.AddMarkupContent(41, "\n");
        b.OpenComponent<DsGrammar>(42);
        b.AddComponentParameter(43, "Value", _t.Body);
        b.AddComponentParameter(44, "Label", IsEmail ? "Email" : "Text message");
        b.CloseComponent();
        b.AddMarkupContent(45, "\n");
        b.OpenComponent<DsInsertChips>(46);
        b.AddComponentParameter(47, "Label", "Insert");
        b.AddComponentParameter(48, "Columns", (int?)4);
        b.AddComponentParameter(49, "Items", ForThisForm);
        // Target is a function, so the field is chosen at the moment of insertion. It is the
        // subject only for email with the subject focused last, and the body in every other case.
        b.AddComponentParameter(50, "Target", new Func<ElementReference>(() => IsEmail && _intoSubject ? _subject : _body));
        b.CloseComponent();
        b.CloseElement();
        b.AddMarkupContent(51, "\n");

        b.OpenElement(52, "div");
        b.AddAttribute(53, "class", "fd-f");
        b.AddMarkupContent(54, "<span class=\"fd-fl\">Before it goes</span>\n");
        b.OpenElement(55, "span");
        b.AddAttribute(56, "class", "fd-cv");
        b.AddContent(57, _t.SendWithoutReview ? "Sent without review." : "The sender sees the exact message before it goes.");
        b.CloseElement();
        b.AddMarkupContent(58, "\n");
        b.OpenElement(59, "span");
        b.AddAttribute(60, "class", "fd-fh");
        // The "code" template gets its own note; every other key gets the general rule about
        // approval.
        b.AddContent(61, _t.Key == "code" ? "The code is sent when the candidate asks for it on the page, so it always goes without review." : "Only an approved message can be sent without review.");
        b.CloseElement();
        b.CloseElement();
    }

    /// <summary>
    /// Save is offered only when the body has non-blank text. The fourth argument is null and no
    /// OnDelete is passed, so templates cannot be deleted from this drawer.
    /// </summary>
    private FdFoot Foot => new(_t.Approved
        ? "Approved words. Saving a change makes them Not approved."
        : "Someone who can approve messages approves the words before anything is sent.",
        "Save message", _t.Body.Trim().Length > 0, null);

    private void Set(FormMessageTemplateDef t) { _t = t; _dirty = true; }

    private bool _approving;

    private async Task ApproveAsync()
    {
        // If the context supplies no Write handler, approval does nothing.
        if (Ctx.Write is null) return;
        _approving = true;
        // Ctx.Write runs the API call and returns a bool; the drawer closes only when it is true.
        // _approving is cleared after the call returns, whatever the result.
        if (await Ctx.Write(() => Api.ApproveFormTemplateAsync(Ed.Key, _t.Key)))
            Ctx.Open(null);
        _approving = false;
    }

    /// <summary>
    /// _t is written back at Index as edited, without trimming, and then the context is notified
    /// and the drawer is closed.
    /// </summary>
    private void Save() { Ed.SaveTemplate(Index, _t); Ctx.Changed(); Ctx.Open(null); }
}
