/*
 * Shows one pay query in a drawer and, when deciding is allowed, lets the user either mark it done
 * or decline it, then posts that decision to the API. Text boxes and the select write into private
 * string fields. Those fields feed Ready, which gates both the save button and DecideAsync, and
 * HoldsTyping, which is reported to the editor registry for as long as the component lives.
 * DecideAsync builds a decline or a settle request depending on _declining, shows any problem in
 * the footer, and raises OnDecided only on success. BuildRenderTree hands three hand-built
 * fragments (head, body and foot) to the drawer component.
 */
using Raldalio.Application.DTOs.Payroll;
using Raldalio.Client;
using Raldalio.Core;
using Raldalio.Core.Payroll;
using EvtaRel.UI.Appointments;
using EvtaRel.UI.Components;
using EvtaRel.UI.Forms;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Payroll;

/// <summary>
/// Deciding one pay query against the day.
///
/// Marking it done: the person keys the difference against the staff member,
/// says what they keyed, and the query is settled for the pay period.
///
/// Declining: the day does not move. The rules to choose from come from
/// PayQueryRules.
/// </summary>
public class PayrollPayQueryDrawer : ComponentBase, IDisposable
{
    /// <summary>
    /// RecordId keys every request, the form link and the embedded form part. WithManager decides
    /// whether a manager check is required and sent.
    /// </summary>
    [Parameter, EditorRequired] public PayRunPayQueryDto Query { get; set; } = default!;

    /// <summary>The pay period this batch covers; it is sent with a settle.</summary>
    [Parameter, EditorRequired] public DateTime Start { get; set; }

    /// <summary>
    /// End of the pay period, sent together with Start on a settle only. A decline request carries
    /// neither value.
    /// </summary>
    [Parameter, EditorRequired] public DateTime End { get; set; }

    /// <summary>Whether Done or Decline is offered.</summary>
    [Parameter] public bool CanDecide { get; set; }

    /// <summary>
    /// When this is non-null, deciding is blocked: the save button is disabled with this text as
    /// its tooltip, and DecideAsync returns early.
    /// </summary>
    [Parameter] public string? DecideOff { get; set; }

    /// <summary>
    /// Used both for the drawer's own close and for the footer's Close button.
    /// </summary>
    [Parameter] public EventCallback OnClose { get; set; }

    /// <summary>Fired once the query has been settled, so the page reloads the batch.</summary>
    [Parameter] public EventCallback OnDecided { get; set; }

    /// <summary>When its window closes, the typing is no longer tracked.</summary>
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }

    [Inject] private NavigationManager Nav { get; set; } = default!;

    [Inject] private EditorRegistry Editors { get; set; } = default!;

    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>
    /// Registration returned by Editors.Track in OnInitialized and released in Dispose.
    /// </summary>
    private IDisposable? _tracked;

    /// <summary>
    /// _keyed is sent only on a settle, and _reason and _note only on a decline. _checked goes with
    /// either, but only while the query is with the manager.
    /// </summary>
    private string _keyed = "";
    private string _reason = "";
    private string _note = "";
    private string _checked = "";

    /// <summary>
    /// _busy blocks a second submit while a request is in flight. _failure holds the footer alert
    /// text and is cleared at the start of each attempt.
    /// </summary>
    private bool _declining;
    private bool _busy;
    private string? _failure;

    /// <summary>
    /// Formatted with weekday, day, short month and four-digit year in the NzCulture.Nz culture.
    /// </summary>
    private string DayWords =>
        Query.Day == null ? "no day given"
            : Query.Day.Value.ToString("ddd d MMM yyyy", NzCulture.Nz);

    /// <summary>
    /// The busy text wins over the mode label.
    /// </summary>
    private string SaveWords => _busy ? "Working…" : _declining ? "Decline" : "Mark done";

    /// <summary>
    /// A query with the manager needs a non-blank check in both modes. When marking done, nothing
    /// else is required, so _keyed may be empty. When declining with reason "other", a note of only
    /// spaces still fails because it is trimmed; any other chosen reason needs no note.
    /// </summary>
    private bool Ready =>
        (!Query.WithManager || _checked.Trim().Length > 0)
        && (!_declining || (_reason.Length > 0 && (_reason != "other" || _note.Trim().Length > 0)));

    /// <summary>Whether any of the fields holds typed text.</summary>
    private bool HoldsTyping => _keyed.Trim().Length > 0 || _note.Trim().Length > 0
        || _checked.Trim().Length > 0;

    /// <summary>
    /// The lambda is stored, not run now, so the label reflects whatever is typed when the registry
    /// evaluates it. It yields null when nothing is typed. With no cascading lifetime, the default
    /// value is passed.
    /// </summary>
    protected override void OnInitialized() =>
        _tracked = Editors.Track(() => HoldsTyping ? "Finalise a pay query" : null, Lifetime?.Closed ?? default);

    /// <summary>
    /// Releases the registration so the registry stops asking this component about unsaved text.
    /// </summary>
    public void Dispose() => _tracked?.Dispose();

    /// <summary>
    /// The record id is interpolated into the query string unchanged.
    /// </summary>
    private void OpenForm() => Nav.NavigateTo($"/forms?form={Query.RecordId}");

    private void OpenShift(string key) => Nav.NavigateTo(RosterLinks.Shift(key));

    /// <summary>
    /// Repeats the same three checks the save button uses for its disabled state, so a stray click
    /// during a request does nothing. The fields are left as they are after success.
    /// </summary>
    private async Task DecideAsync()
    {
        if (_busy || !Ready || DecideOff != null) return;
        _busy = true;
        _failure = null;
        try
        {
            // Only one of the two calls runs, chosen by the current mode.
            var r = _declining
                ? await Api.DeclinePayQueryAsync(new PayRunDeclinePayQueryRequest
                  {
                      RecordId = Query.RecordId,
                      Reason = _reason,
                      Note = _note,
                      // Only a query still with the manager carries a check.
                      Checked = Query.WithManager ? _checked : null,
                  })
                : await Api.SettlePayQueryAsync(new PayRunSettlePayQueryRequest
                  {
                      RecordId = Query.RecordId,
                      Start = Start,
                      End = End,
                      Keyed = _keyed,
                      Checked = Query.WithManager ? _checked : null,
                  });
            // An API problem is shown and OnDecided is not raised; the finally block still clears
            // _busy.
            if (r.Problem is { } problem) { _failure = problem; return; }
            // Reached only when the response carries no problem.
            await OnDecided.InvokeAsync();
        }
        catch (Exception ex) { _failure = ex.ToUserMessage(); }
        finally { _busy = false; }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DsDrawer>(0);
        // The drawer is always rendered open; closing it is left to the OnClose handler.
        builder.AddComponentParameter(1, "Open", true);
        builder.AddComponentParameter(2, "OnClose", EventCallback.Factory.Create(this, OnClose));
        builder.AddComponentParameter(3, "Kicker", "Payroll · pay query");
        builder.AddComponentParameter(4, "Title", Query.Name);
        builder.AddComponentParameter(5, "Subtitle", Query.Kind + " · " + DayWords);
        builder.AddComponentParameter(6, "Wide", 1);
        // Method groups cast to RenderFragment, so each re-render reads current state.
        builder.AddComponentParameter(7, "HeadExtra", (RenderFragment)RenderHead);
        builder.AddComponentParameter(8, "ChildContent", (RenderFragment)RenderBody);
        builder.AddComponentParameter(9, "Foot", (RenderFragment)RenderFoot);
        builder.CloseComponent();
    }

    private void RenderHead(RenderTreeBuilder b)
    {
        b.OpenComponent<DsRecordId>(0);
        b.AddComponentParameter(1, "Kind", "Form");
        b.AddComponentParameter(2, "Id", Query.RecordId);
        b.CloseComponent();
    }

    private void RenderBody(RenderTreeBuilder b)
    {
        // A null Reference shows as an empty span.
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "dgroup");
        b.AddMarkupContent(2, "<span>What is asked</span>");
        b.OpenElement(3, "span");
        b.AddContent(4, Query.Reference ?? "");
        b.CloseElement();
        b.CloseElement();

        b.OpenElement(5, "div");
        b.AddAttribute(6, "class", "dsvc");
        b.OpenElement(7, "div");
        b.AddAttribute(8, "class", "dsvc-g");
        b.OpenElement(9, "span");
        b.AddAttribute(10, "class", "dsvc-f");
        b.AddMarkupContent(11, "<span class=\"dsvc-l\">Asked</span>");
        b.OpenElement(12, "span");
        b.AddAttribute(13, "class", "dval");
        b.AddContent(14, Query.Asked);
        b.CloseElement();
        b.CloseElement();
        // The raised-by row appears only when RaisedBy is present.
        if (Query.RaisedBy is { } raisedBy)
        {
            b.OpenElement(15, "span");
            b.AddAttribute(16, "class", "dsvc-f");
            b.AddMarkupContent(17, "<span class=\"dsvc-l\">Raised by</span>");
            b.OpenElement(18, "span");
            b.AddAttribute(19, "class", "dval");
            b.AddContent(20, raisedBy);
            b.AddContent(21, ", their manager");
            b.CloseElement();
            b.CloseElement();
        }
        b.CloseElement();
        // The why and manager notes each render only when non-empty.
        if (!string.IsNullOrEmpty(Query.Why))
        {
            b.OpenElement(22, "span");
            b.AddAttribute(23, "class", "dsvc-note");
            b.AddContent(24, Query.Why);
            b.CloseElement();
        }
        if (!string.IsNullOrEmpty(Query.ManagerNote))
        {
            b.OpenElement(25, "span");
            b.AddAttribute(26, "class", "dsvc-note");
            b.AddContent(27, "Manager: ");
            b.AddContent(28, Query.ManagerNote);
            b.CloseElement();
        }
        b.CloseElement();

        b.AddMarkupContent(29, "<div class=\"dgroup\"><span>How it was paid</span><span>As the staff member sees it on the form</span></div>");
        b.OpenComponent<FormPayQueryPart>(30);
        b.AddComponentParameter(31, "RecordId", Query.RecordId);
        b.CloseComponent();

        // Without CanDecide, the body ends after the form part, and the footer also omits the save
        // button.
        if (!CanDecide) return;

        // On is true in done mode. OnChanged inverts the value, so choosing Decline (false) sets
        // _declining to true. Text typed in the other mode stays in its field and still counts for
        // HoldsTyping.
        b.OpenComponent<DsSegment>(32);
        b.AddComponentParameter(33, "On", (bool?)!_declining);
        b.AddComponentParameter(34, "OnChanged", EventCallback.Factory.Create<bool>(this, v => _declining = !v));
        b.AddComponentParameter(35, "OnLabel", "Done");
        b.AddComponentParameter(36, "OffLabel", "Decline");
        b.AddComponentParameter(37, "AriaLabel", "Mark done or decline");
        b.AddComponentParameter(38, "Fill", true);
        b.CloseComponent();

        // The check field is rendered in both modes, matching Ready.
        if (Query.WithManager)
        {
            b.AddMarkupContent(39, "<p class=\"dnote\">This query is still with the manager. Check it with them before you decide it: your decision stands as their approval.</p>");
            Field(b, 40, "How it was checked with the manager", "Required",
                "Who you spoke to and when", _checked, v => _checked = v);
        }

        // Done mode renders the keyed field and returns, so the decline controls never appear with
        // it.
        if (!_declining)
        {
            b.OpenElement(41, "p");
            b.AddAttribute(42, "class", "dnote");
            b.AddContent(43, "Where the hours or km change, change the shift first (press Open the shift, then Edit in a closed pay period). Then key the difference against ");
            b.AddContent(44, Query.Name);
            b.AddContent(45, " in PaySauce.");
            b.CloseElement();
            Field(b, 46, "What you keyed in PaySauce", "Shown on the form",
                "The code, the hours or km, and the amount", _keyed, v => _keyed = v);
            return;
        }

        b.OpenElement(47, "label");
        b.AddAttribute(48, "class", "dfield");
        b.AddMarkupContent(49, "<span class=\"dlab\"><span>Why it is declined</span><span>Required</span></span>");
        // The first option has an empty value, so choosing it empties _reason and makes Ready
        // false.
        b.OpenElement(50, "select");
        b.AddAttribute(51, "value", BindConverter.FormatValue(_reason));
        b.AddAttribute(52, "onchange", EventCallback.Factory.CreateBinder(this, v => _reason = v, _reason));
        b.SetUpdatesAttributeName("value");
        b.OpenElement(53, "option");
        b.AddAttribute(54, "value");
        b.AddContent(55, "Choose the rule");
        b.CloseElement();
        // Every option shares sequence 56, as usual for a loop in a render tree.
        foreach (var (value, text) in PayQueryRules.DeclineReasons)
        {
            b.OpenElement(56, "option");
            b.AddAttribute(57, "value", value);
            b.AddContent(58, text);
            b.CloseElement();
        }
        b.CloseElement();
        b.CloseElement();

        // Only the hint changes here; the note requirement itself is enforced by Ready.
        Field(b, 59, "Note", _reason == "other" ? "Required" : "Not needed",
            "What the staff member should know", _note, v => _note = v);
    }

    /// <summary>A labelled text area bound to one field, with its grammar check below.</summary>
    private void Field(RenderTreeBuilder b, int sequence, string label, string hint,
        string placeholder, string value, Action<string> set)
    {
        // The region gives each call its own sequence space, so the inner numbers 0 to 16 do not
        // clash between the calls at 40, 46 and 59.
        b.OpenRegion(sequence);
        b.OpenElement(0, "label");
        b.AddAttribute(1, "class", "dfield");
        b.OpenElement(2, "span");
        b.AddAttribute(3, "class", "dlab");
        b.OpenElement(4, "span");
        b.AddContent(5, label);
        b.CloseElement();
        b.OpenElement(6, "span");
        b.AddContent(7, hint);
        b.CloseElement();
        b.CloseElement();
        b.OpenElement(8, "textarea");
        // The length limit is enforced only by the browser.
        b.AddAttribute(9, "maxlength", "2000");
        b.AddAttribute(10, "spellcheck", "true");
        b.AddAttribute(11, "placeholder", placeholder);
        b.AddAttribute(12, "value", BindConverter.FormatValue(value));
        // oninput updates the field on every keystroke, so Ready, HoldsTyping and the grammar
        // check follow typing live.
        b.AddAttribute(13, "oninput", EventCallback.Factory.CreateBinder(this, set, value));
        b.SetUpdatesAttributeName("value");
        b.CloseElement();
        b.CloseElement();
        b.OpenComponent<DsGrammar>(14);
        b.AddComponentParameter(15, "Value", value);
        b.AddComponentParameter(16, "Label", label);
        b.CloseComponent();
        b.CloseRegion();
    }

    private void RenderFoot(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "dfoot");
        // Shown only after a failed attempt, and cleared when the next attempt starts.
        if (_failure is { } failure)
        {
            b.OpenElement(2, "div");
            b.AddAttribute(3, "class", "derr");
            b.AddAttribute(4, "role", "alert");
            b.AddMarkupContent(5, "<span aria-hidden=\"true\">▲</span>");
            b.OpenElement(6, "span");
            b.AddContent(7, failure);
            b.CloseElement();
            b.CloseElement();
        }
        b.OpenElement(8, "div");
        b.AddAttribute(9, "class", "dfoot-row");

        b.OpenElement(10, "button");
        b.AddAttribute(11, "type", "button");
        b.AddAttribute(12, "class", "dcancel");
        // Calls OnClose directly, the same callback the drawer uses.
        b.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClose));
        b.AddContent(14, "Close");
        b.CloseElement();

        b.OpenElement(15, "button");
        b.AddAttribute(16, "type", "button");
        b.AddAttribute(17, "class", "dcancel");
        b.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenForm));
        b.AddContent(19, "Open the form");
        b.CloseElement();

        // The shift key is captured in the lambda, so the button opens the shift seen at render
        // time.
        if (Query.ShiftKey is { } shiftKey)
        {
            b.OpenElement(20, "button");
            b.AddAttribute(21, "type", "button");
            b.AddAttribute(22, "class", "dcancel");
            b.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenShift(shiftKey)));
            b.AddContent(24, "Open the shift");
            b.CloseElement();
        }

        if (CanDecide)
        {
            b.OpenElement(25, "button");
            b.AddAttribute(26, "type", "button");
            b.AddAttribute(27, "class", "dsave");
            b.AddAttribute(28, "data-key", "primary");
            // Mirrors the guard in DecideAsync. A null DecideOff leaves the button without a
            // tooltip.
            b.AddAttribute(29, "disabled", _busy || !Ready || DecideOff != null);
            b.AddAttribute(30, "title", DecideOff);
            b.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DecideAsync));
            b.AddContent(32, SaveWords);
            b.CloseElement();
        }

        b.CloseElement();
        b.CloseElement();
    }
}
