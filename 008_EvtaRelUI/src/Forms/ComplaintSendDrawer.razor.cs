/*
 * Collects a recipient's name, mobile and/or email, plus an optional client, then sends them the
 * complaint form in two steps. The first step, ReviewAsync, asks the API for a preview of the
 * exact messages. The second, SendAsync, runs when the review screen drawn over the drawer
 * confirms, and it sends the same Request. _preview chooses which screen is active, and _failure
 * is shown only on the active screen. While anything has been entered and nothing has been sent,
 * an editor tracker reports unsaved work until the component is disposed or the window's lifetime
 * closes.
 */
using EvtaRel.UI.Components;
using EvtaRel.UI.Payroll;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using Raldalio.Application.DTOs.Forms;
using Raldalio.Client;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Forms;

/// <summary>
/// Sends the complaint form to someone by text or email, showing the exact messages first.
/// </summary>
/// <remarks>
/// There is no registered person at the other end, so what is kept is a name and a way to
/// reach them. It uses the same review screen as the new-staff invite.
/// </remarks>
public class ComplaintSendDrawer : ComponentBase, IDisposable
{
    [Parameter] public EventCallback OnClose { get; set; }

    /// <summary>
    /// Raised with the new form's id once the send has made one.
    /// </summary>
    [Parameter] public EventCallback<int> OnSent { get; set; }

    [Inject] private EditorRegistry Editors { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }

    /// <summary>
    /// Each field is updated on every keystroke through its oninput binder, so Ready and the editor
    /// tracker always see the current text.
    /// </summary>
    private string _name = "";
    private string _mobile = "";
    private string _email = "";
    private int? _clientId;
    private string? _clientName;

    /// <summary>
    /// Non-null means the review screen is showing. Clearing it returns the user to the drawer with
    /// their entries intact.
    /// </summary>
    private InvitePreviewDto? _preview;
    private string? _failure;
    private bool _busy;
    private IDisposable? _tracked;
    /// <summary>
    /// Set once the server reports a created form row, even if part of the send failed. From then
    /// on the editor tracker stops reporting unsaved work.
    /// </summary>
    private bool _sent;

    /// <summary>
    /// Needs a non-blank name and at least one non-blank contact. For example, a name of "  " with
    /// an email still gives false.
    /// </summary>
    private bool Ready => _name.Trim().Length > 0 && (_mobile.Trim().Length > 0 || _email.Trim().Length > 0);

    /// <summary>
    /// Built fresh on each access, so preview and send both use the fields as they are at that
    /// moment, with whitespace-only contacts sent as null.
    /// </summary>
    private ComplaintInviteRequest Request => new(_name.Trim(), Blank(_mobile), Blank(_email), _clientId);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The review screen is drawn before the drawer, and the drawer stays rendered underneath.
        // Its OnClose only clears _preview, so closing it never closes the drawer.
        if (_preview is { } preview)
        {
            builder.OpenComponent<NewStaffSendReview>(0);
            builder.AddComponentParameter(1, "Title", "Send the complaint form");
            builder.AddComponentParameter(2, "To", preview.To);
            builder.AddComponentParameter(3, "Preview", preview);
            builder.AddComponentParameter(4, "Failure", _failure);
            builder.AddComponentParameter(5, "OnClose", EventCallback.Factory.Create(this, () => { _preview = null; }));
            builder.AddComponentParameter(6, "OnSend", EventCallback.Factory.Create(this, SendAsync));
            builder.CloseComponent();
        }

        builder.OpenComponent<DsDrawer>(7);
        builder.AddComponentParameter(8, "Open", true);
        builder.AddComponentParameter(9, "OnClose", EventCallback.Factory.Create(this, OnClose));
        builder.AddComponentParameter(10, "Kicker", "Forms · complaint");
        builder.AddComponentParameter(11, "Title", "Send a complaint form");
        builder.AddComponentParameter(12, "SaveLabel", "Review the messages");
        builder.AddComponentParameter(13, "CanSave", Ready);
        builder.AddComponentParameter(14, "Busy", _busy);
        builder.AddComponentParameter(15, "OnSave", EventCallback.Factory.Create(this, ReviewAsync));
        // A failure from SendAsync belongs to the review screen, so the drawer shows _failure only
        // while no preview is open.
        builder.AddComponentParameter(16, "Failure", _preview is null ? _failure : null);
        builder.AddComponentParameter(17, "Body", (RenderFragment)BuildBody);
        builder.CloseComponent();
    }

    private void BuildBody(RenderTreeBuilder body)
    {
        body.OpenElement(18, "div");
        body.AddAttribute(19, "class", "ns-dbody");
        body.AddMarkupContent(20, "<p class=\"ns-lead\">They get a link to the complaint form and a code to open it, by text or email. They do not need to be in Raldalio. You see the exact messages before anything goes.</p> ");

        body.OpenElement(21, "label");
        body.AddAttribute(22, "class", "ns-f");
        body.AddMarkupContent(23, "<span>Their name</span> ");
        body.OpenElement(24, "input");
        body.AddAttribute(25, "class", "fm-in");
        body.AddAttribute(26, "maxlength", "120");
        body.AddAttribute(27, "placeholder", "As they would write it");
        body.AddAttribute(28, "value", BindConverter.FormatValue(_name));
        // Each binder passes the current value back, and SetUpdatesAttributeName lets the renderer
        // treat the browser's value as already updated.
        body.AddAttribute(29, "oninput", EventCallback.Factory.CreateBinder(this, value => _name = value, _name));
        body.SetUpdatesAttributeName("value");
        body.CloseElement();
        body.CloseElement();
        body.AddMarkupContent(30, " ");

        body.OpenElement(31, "div");
        body.AddAttribute(32, "class", "ns-two");

        body.OpenElement(33, "label");
        body.AddAttribute(34, "class", "ns-f");
        body.AddMarkupContent(35, "<span>Mobile</span> ");
        body.OpenElement(36, "input");
        body.AddAttribute(37, "class", "fm-in");
        body.AddAttribute(38, "inputmode", "tel");
        body.AddAttribute(39, "maxlength", "30");
        body.AddAttribute(40, "placeholder", "021 …");
        body.AddAttribute(41, "value", BindConverter.FormatValue(_mobile));
        body.AddAttribute(42, "oninput", EventCallback.Factory.CreateBinder(this, value => _mobile = value, _mobile));
        body.SetUpdatesAttributeName("value");
        body.CloseElement();
        body.CloseElement();
        body.AddMarkupContent(43, " ");

        body.OpenElement(44, "label");
        body.AddAttribute(45, "class", "ns-f");
        body.AddMarkupContent(46, "<span>Email</span> ");
        body.OpenElement(47, "input");
        body.AddAttribute(48, "class", "fm-in");
        body.AddAttribute(49, "inputmode", "email");
        body.AddAttribute(50, "maxlength", "254");
        body.AddAttribute(51, "placeholder", "name@example.com");
        body.AddAttribute(52, "value", BindConverter.FormatValue(_email));
        body.AddAttribute(53, "oninput", EventCallback.Factory.CreateBinder(this, value => _email = value, _email));
        body.SetUpdatesAttributeName("value");
        body.CloseElement();
        body.CloseElement();

        body.CloseElement();
        body.AddMarkupContent(54, " ");
        body.AddMarkupContent(55, "<span class=\"fm-k\">With both, the link goes by email. With only one, the link and the code both go that way.</span> ");

        body.OpenElement(56, "div");
        body.AddAttribute(57, "class", "ns-f");
        body.AddMarkupContent(58, "<span>Client it is about · optional</span> ");
        body.OpenComponent<FormPersonPick>(59);
        body.AddComponentParameter(60, "Id", _clientId);
        body.AddComponentParameter(61, "Name", _clientName);
        body.AddComponentParameter(62, "Clients", true);
        body.AddComponentParameter(63, "Label", "Client it is about");
        // The picker reports id and name together, so both are replaced, including when it reports
        // nulls.
        body.AddComponentParameter(64, "Picked", EventCallback.Factory.Create<(int? Id, string? Name)>(this, picked =>
        {
            _clientId = picked.Id;
            _clientName = picked.Name;
        }));
        body.CloseComponent();
        body.CloseElement();
        body.AddMarkupContent(65, " ");
        body.AddMarkupContent(66, "<span class=\"fm-k\">When it comes back it goes to senior management, who hand it to the manager who owns it.</span>");

        body.CloseElement();
    }

    protected override void OnInitialized()
    {
        // && binds tighter than ?:, so the label is returned only when nothing has been sent and
        // at least one field or the client is filled. Otherwise null is returned. The cascaded
        // window lifetime's token, when there is one, bounds the tracking.
        _tracked = Editors.Track(() => !_sent
            && (_name.Trim().Length > 0 || _mobile.Trim().Length > 0 || _email.Trim().Length > 0 || _clientId is not null)
            ? "Send a complaint form"
            : null, Lifetime?.Closed ?? CancellationToken.None);
    }

    /// <summary>
    /// Releases the tracker registration, so a disposed drawer no longer reports unsaved work.
    /// </summary>
    public void Dispose() => _tracked?.Dispose();

    private async Task ReviewAsync()
    {
        // _busy drives the drawer's Busy state while the preview request is outstanding, and the
        // finally block always clears it.
        _busy = true;
        _failure = null;
        try
        {
            _preview = await Api.PreviewComplaintFormAsync(Request);
        }
        catch (Exception e)
        {
            // An API error carries a message fit to show. Any other exception means no reply at
            // all, so a generic message states that nothing went out.
            _failure = e is ApiException ae ? ae.Message : "The server did not answer. Nothing was sent.";
        }
        finally
        {
            _busy = false;
        }
    }

    private async Task SendAsync()
    {
        _failure = null;
        try
        {
            var result = await Api.SendComplaintFormAsync(Request);
            // The created form is reported before Ok is checked, so a partly failed send still
            // hands its form id to the parent.
            if (result.Row is { } row)
            {
                _sent = true;
                await OnSent.InvokeAsync(row.FormRecordId);
            }

            if (!result.Ok)
            {
                // Not everything went; show what the server reported.
                _failure = string.Join(" ", new[] { result.Message }.Concat(result.Problems).Where(x => !string.IsNullOrEmpty(x)));
                return;
            }

            // Only a fully successful send closes the review screen.
            _preview = null;
        }
        catch (Exception e)
        {
            // The send may already have happened, so it is not tried again.
            _failure = e is ApiException ae ? ae.Message : "The server did not answer. Check the form's timeline before sending again.";
        }
    }

    private static string? Blank(string s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();
}
