/*
 * Renders a client's feedback card for one shift and posts the answer. The header, with the
 * question and the shift line, is always drawn. After it comes either a read-only locked view or
 * the live controls, which are faces, the no-show button, the "what went wrong" fieldset and the
 * comment with its send button. Which controls appear follows the Ask flags and the current
 * FeedbackForm. The form is rebuilt only when Ask.Key changes, so re-renders keep what the client
 * has picked. SaveAsync posts the form through the API, sets the thanks line and then tells the
 * parent through OnSaved, with _busy disabling every control until it finishes.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Core.Roster;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using EvtaRel.UI.Components;
namespace EvtaRel.UI.Appointments.Feedback;
/// <summary>
/// The moment a client says how their shift went - a face or the no-show, then what went wrong
/// and a comment. One shape for both holders.
/// </summary>
public class FeedbackAsk : ComponentBase
{
    /// <summary>The answer in hand - it names what is being asked about, and carries what the
    /// client has already given.</summary>
    [Parameter, EditorRequired] public ApptFeedbackAskDto Ask { get; set; } = null!;

    /// <summary>Overrides the wording - the card knows what it is a card for, this does not.</summary>
    [Parameter] public string? Question { get; set; }

    /// <summary>Told once the answer is on the server.</summary>
    [Parameter] public EventCallback OnSaved { get; set; }

    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>
    /// "vfb" plus the first eight hex digits of a new GUID, so the "-q", "-ns" and "-c" ids stay
    /// distinct when several cards share a page; aria-labelledby, aria-describedby and the label's
    /// "for" all point at them.
    /// </summary>
    private readonly string _id = "vfb" + Guid.NewGuid().ToString("N")[..8];
    /// <summary>
    /// The Ask.Key the current _form was built for, checked in OnParametersSet.
    /// </summary>
    private string? _for;
    private FeedbackForm _form = new();
    private string? _problem, _thanks;
    /// <summary>
    /// True only while SaveAsync is awaiting; it disables the buttons, checkboxes and textarea and
    /// makes a second send return early.
    /// </summary>
    private bool _busy;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "vfb");
        builder.AddAttribute(2, "role", "group");
        builder.AddAttribute(3, "aria-labelledby", _id + "-q");
        builder.OpenElement(4, "p");
        builder.AddAttribute(5, "class", "vfb-q");
        builder.AddAttribute(6, "id", _id + "-q");
        // A caller's Question wins; otherwise the wording is built from Ask and today's date, e.g.
        // "How was your shift with Sam yesterday?".
        builder.AddContent(7, Question ?? FeedbackForm.Question(Ask, DateTime.Today));
        builder.CloseElement();
        builder.AddMarkupContent(8, " ");
        builder.OpenElement(9, "p");
        builder.AddAttribute(10, "class", "vfb-shift");
        builder.AddContent(11, FeedbackForm.VisitLine(Ask));
        builder.CloseElement();

        // A locked card shows only the echoed answer and the help line, with no way to change it.
        if (Ask.Locked)
        {
            builder.OpenRegion(12);
            RenderLocked(builder);
            builder.CloseRegion();
        }
        else
        {
            if (Ask.RatingOpen)
            {
                builder.OpenRegion(13);
                RenderFaces(builder);
                builder.CloseRegion();
            }

            if (Ask.NoShowOpen)
            {
                builder.OpenRegion(14);
                RenderNoShow(builder);
                builder.CloseRegion();
            }

            // AsksMore is recomputed from the current pick on every render, so the fieldset comes
            // and goes as faces change; ticked reasons stay in _form while hidden, but Request
            // sends none unless AsksMore holds.
            if (_form.AsksMore)
            {
                builder.OpenRegion(15);
                RenderMore(builder);
                builder.CloseRegion();
            }

            // Ready needs a face or the no-show, so the comment box and send button stay hidden
            // until one is picked.
            if (_form.Ready)
            {
                builder.OpenRegion(16);
                RenderAnswer(builder);
                builder.CloseRegion();
            }

            // Pick and PickNoShow clear _thanks, so the thank-you stays only until the client
            // changes their choice.
            if (_thanks is { } thanks)
            {
                builder.OpenElement(17, "p");
                builder.AddAttribute(18, "class", "vfb-thanks");
                builder.AddAttribute(19, "role", "status");
                builder.AddContent(20, thanks);
                builder.CloseElement();
            }
        }

        builder.CloseElement();
    }

    private void RenderLocked(RenderTreeBuilder builder)
    {
        if (Ask.Given is { } given)
        {
            builder.OpenElement(0, "p");
            builder.AddAttribute(1, "class", "vfb-said");
            builder.AddContent(2, FeedbackForm.Said(given));
            builder.CloseElement();
        }

        builder.OpenElement(3, "p");
        builder.AddAttribute(4, "class", "vfb-help");
        builder.AddContent(5, FeedbackForm.Locked);
        builder.CloseElement();
    }

    private void RenderFaces(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "vfb-faces");
        // The for variable is shared across iterations, so it is copied into rating first; each
        // click lambda then captures its own 1 to 5 instead of the final value.
        for (var face = 1; face <= 5; face++)
        {
            var rating = face;
            var on = _form.Rating == rating;
            builder.OpenElement(2, "button");
            builder.AddAttribute(3, "type", "button");
            builder.AddAttribute(4, "class", "vfb-face");
            builder.AddAttribute(5, "aria-pressed", on ? "true" : "false");
            // A null value drops the attribute, so data-on is present only on the pressed button.
            builder.AddAttribute(6, "data-on", on ? "1" : null);
            builder.AddAttribute(7, "disabled", _busy);
            builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Pick(rating)));
            builder.OpenComponent<FeedbackFace>(9);
            builder.AddComponentParameter(10, "Rating", rating);
            builder.CloseComponent();
            builder.AddMarkupContent(11, " ");
            builder.OpenElement(12, "span");
            builder.AddContent(13, VisitFeedbackRules.Words(rating));
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    private void RenderNoShow(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "vfb-noshow-row");
        builder.OpenElement(2, "button");
        builder.AddAttribute(3, "type", "button");
        builder.AddAttribute(4, "class", "vfb-noshow");
        builder.AddAttribute(5, "aria-pressed", _form.NoShow ? "true" : "false");
        builder.AddAttribute(6, "data-on", _form.NoShow ? "1" : null);
        builder.AddAttribute(7, "aria-describedby", _id + "-ns");
        builder.AddAttribute(8, "disabled", _busy);
        builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PickNoShow));
        builder.AddContent(10, "They did not come");
        builder.CloseElement();
        builder.AddMarkupContent(11, " ");
        builder.OpenElement(12, "span");
        builder.AddAttribute(13, "class", "vfb-help");
        builder.AddAttribute(14, "id", _id + "-ns");
        builder.AddContent(15, FeedbackForm.NoShowHelp);
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderMore(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "fieldset");
        builder.AddAttribute(1, "class", "vfb-more");
        builder.OpenElement(2, "legend");
        builder.AddContent(3, FeedbackForm.MoreAsk);
        builder.CloseElement();
        foreach (var (reason, label) in VisitFeedbackRules.Reasons)
        {
            builder.OpenComponent<DsInputCheckbox>(4);
            builder.AddComponentParameter(5, "Label", label);
            builder.AddComponentParameter(6, "Checked", _form.Has(reason));
            builder.AddComponentParameter(7, "Disabled", _busy);
            // The new checked value is ignored and the flag is XOR-toggled, which relies on the
            // checkbox reporting only real flips.
            builder.AddComponentParameter(8, "CheckedChanged", EventCallback.Factory.Create<bool>(this, (bool _) => Toggle(reason)));
            builder.CloseComponent();
        }

        builder.OpenComponent<DsInputCheckbox>(9);
        builder.AddComponentParameter(10, "Label", FeedbackForm.ContactAsk);
        builder.AddComponentParameter(11, "Checked", _form.ContactMe);
        builder.AddComponentParameter(12, "Disabled", _busy);
        builder.AddComponentParameter(13, "CheckedChanged", EventCallback.Factory.Create<bool>(this, (bool v) => _form.ContactMe = v));
        builder.CloseComponent();
        builder.CloseElement();
    }

    private void RenderAnswer(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "label");
        builder.AddAttribute(1, "class", "vfb-label");
        builder.AddAttribute(2, "for", _id + "-c");
        builder.AddContent(3, FeedbackForm.CommentLabel);
        builder.CloseElement();
        builder.AddMarkupContent(4, " ");
        builder.OpenElement(5, "textarea");
        builder.AddAttribute(6, "class", "vfb-ta");
        builder.AddAttribute(7, "id", _id + "-c");
        builder.AddAttribute(8, "rows", "3");
        // Limits the comment to 1000 characters in the browser only; nothing here trims the text
        // to that length.
        builder.AddAttribute(9, "maxlength", 1000);
        builder.AddAttribute(10, "spellcheck", "true");
        builder.AddAttribute(11, "lang", "en-NZ");
        builder.AddAttribute(12, "disabled", _busy);
        builder.AddAttribute(13, "value", BindConverter.FormatValue(_form.Comment));
        // Updates _form.Comment on every keystroke rather than on blur, and a null from the binder
        // becomes "". SetUpdatesAttributeName then marks "value" as kept in step by this event.
        builder.AddAttribute(14, "oninput", EventCallback.Factory.CreateBinder(this, (string? value) => _form.Comment = value ?? "", _form.Comment));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.AddMarkupContent(15, " ");
        builder.OpenComponent<DsGrammar>(16);
        builder.AddComponentParameter(17, "Value", _form.Comment);
        builder.AddComponentParameter(18, "Label", FeedbackForm.CommentLabel);
        builder.CloseComponent();
        builder.AddMarkupContent(19, " ");
        builder.OpenElement(20, "p");
        builder.AddAttribute(21, "class", "vfb-help");
        builder.AddContent(22, FeedbackForm.Private);
        builder.CloseElement();

        if (_problem is { } problem)
        {
            builder.OpenElement(23, "p");
            builder.AddAttribute(24, "class", "vfb-problem");
            builder.AddAttribute(25, "role", "alert");
            builder.AddContent(26, problem);
            builder.CloseElement();
        }

        builder.OpenElement(27, "div");
        builder.AddAttribute(28, "class", "vfb-acts");
        builder.OpenComponent<DsButtonPrimary>(29);
        // "Sending…" while busy. Otherwise "Send" when no earlier answer exists, and "Change my
        // answer" when Ask.Given is set.
        builder.AddComponentParameter(30, "Label", _busy ? FeedbackForm.Saving : Ask.Given is null ? FeedbackForm.Save : FeedbackForm.Change);
        builder.AddComponentParameter(31, "Busy", _busy);
        builder.AddComponentParameter(32, "OnClick", EventCallback.Factory.Create(this, SaveAsync));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// A new Ask object with the same Key keeps the in-progress form. A different Key rebuilds the
    /// form from Ask.Given and clears any error.
    /// </summary>
    protected override void OnParametersSet()
    {
        // Per shift, not per card: a component kept across a new shift starts its form over.
        if (Ask.Key == _for)
        {
            return;
        }

        _for = Ask.Key;
        _form = FeedbackForm.From(Ask);
        _problem = null;
    }

    private void Pick(int rating)
    {
        _form.Pick(rating);
        _thanks = null;
    }

    private void PickNoShow()
    {
        _form.PickNoShow();
        _thanks = null;
    }

    private void Toggle(VisitFeedbackReason reason) => _form.Toggle(reason);

    private async Task SaveAsync()
    {
        // Stops a double click or an unready form from posting.
        if (_busy || !_form.Ready)
        {
            return;
        }

        _busy = true;
        _problem = null;
        try
        {
            // The form is posted under this card's key; a failure skips the thanks and the OnSaved
            // call.
            await Api.SaveFeedbackAsync(_form.Request(Ask.Key));
            // Computed after the post from the current pick: the manager follow-up line appears
            // only when the answer went to managers.
            _thanks = FeedbackForm.Thanks(_form.AsksMore);
            await OnSaved.InvokeAsync();
        }
        catch (Exception ex)
        {
            // Chooses between an "it may have been sent" message and a plain error; an exception
            // thrown by OnSaved also lands here.
            _problem = FeedbackForm.NotSaved(ex);
        }
        finally
        {
            // Runs after success and failure alike, so the controls always re-enable.
            _busy = false;
        }
    }
}
