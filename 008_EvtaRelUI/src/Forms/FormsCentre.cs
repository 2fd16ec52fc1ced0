/*
 * Hosts a page whose forms pane shows one of three views: an open record, the start pane for a new
 * form, or the list. Tab panes for surveys, designs and history sit beside it. On first load it
 * redirects anyone without an account id to the root. It then seeds its state from query
 * parameters, shows a cached viewer and refreshes it from the API. The viewer decides which tabs
 * and header actions appear. Child panes report back through callbacks that change the private
 * fields, and Blazor re-renders after each callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Forms;
using Raldalio.Client;
using Raldalio.Client.Forms;
using EvtaRel.UI.Components;
using EvtaRel.UI.Forms.Designs;
using EvtaRel.UI.Forms.Surveys;
using EvtaRel.UI.Services;
using EvtaRel.UI.Shell;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Forms;

// The Forms centre: the record a person files against a subject, the whole form library beneath it, their
// own record of what they have filed, and the complaint channel - one place for all of them. Filing a
// record, and designing the form it files against, stay separate authority, so the tabs that act on them
// show to whoever may use them.
[Layout(typeof(AppLayout))]
[Route("/forms")]
public class FormsCentre : ComponentBase
{
    [Inject] private IServiceProvider Provider { get; set; } = default!;
    [Inject] private LastRead Last { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;
    [Inject] private AuthFlow Auth { get; set; } = default!;

    /// <summary>
    /// Query parameters are read only in OnInitializedAsync. A tab named here is ignored unless the
    /// viewer's tab list contains it, and the do value is acted on only when the viewer permits it.
    /// </summary>
    [SupplyParameterFromQuery(Name = "tab")] public string? TabQuery { get; set; }
    [SupplyParameterFromQuery(Name = "form")] public int? FormQuery { get; set; }
    [SupplyParameterFromQuery(Name = "survey")] public int? SurveyQuery { get; set; }
    [SupplyParameterFromQuery(Name = "reading")] public string? ReadingQuery { get; set; }
    [SupplyParameterFromQuery(Name = "do")] public string? DoQuery { get; set; }

    /// <summary>
    /// Set when the page opens with do=report, and passed to FormStartPane as Reporting. A
    /// do=new-form link leaves it false.
    /// </summary>
    private bool _startReporting;
    private bool _startSending;
    private FormsViewerDto? _viewer;
    private bool _administrator;
    private string? _failure;
    private int? _openId;
    private bool _starting;
    private FormsReading? _reading;
    /// <summary>
    /// Bumped by OpenRecord and CloseRecord, so FormsListPane receives a new Version value each
    /// time a record is opened or closed.
    /// </summary>
    private int _listVersion;
    private bool _sendingComplaint;
    private string _tab = "forms";
    /// <summary>
    /// The tab keys whose panes have been mounted. The forms pane is always present, and other
    /// panes are added by SetTab the first time they are chosen and are never removed.
    /// </summary>
    private readonly HashSet<string> _visited = new() { "forms" };

    /// <summary>
    /// Turns each tuple from FormsCentreRules.Tabs into a tab for the bar: the first item is the
    /// key, the second the label, the third goes into the fourth position, and every other slot is
    /// filled with a fixed null or false.
    /// </summary>
    private IReadOnlyList<DsTabBar.Tab> StripTabs => _viewer is null
        ? new List<DsTabBar.Tab>()
        : FormsCentreRules.Tabs(_viewer)
            .Select(t => new DsTabBar.Tab(t.Item1, t.Item2, null, t.Item3, false, false, null, false, false))
            .ToList();

    /// <summary>
    /// Panes are hidden with display:none rather than removed, so a pane that was already built
    /// keeps its component state while another tab is shown.
    /// </summary>
    private string Show(string key) => _tab == key ? "flex" : "none";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "centre");

        builder.OpenComponent<DsCentreHeader>(2);
        builder.AddComponentParameter(3, "Icon", "form");
        builder.AddComponentParameter(4, "Title", "Forms");
        builder.AddComponentParameter(5, "Meta", FormsCentreRules.MetaLine(_tab, _viewer, _administrator));
        builder.AddComponentParameter(6, "TitleTour", "forms-title");
        builder.AddAttribute(7, "Actions", (RenderFragment)BuildActions);
        builder.CloseComponent();

        // With one allowed tab or fewer there is nothing to switch between, so the strip is left
        // out entirely.
        if (_viewer is not null && FormsCentreRules.Tabs(_viewer).Count > 1)
        {
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "centre-strip");
            builder.OpenComponent<DsTabBar>(24);
            builder.AddComponentParameter(25, "Label", "Forms centre");
            builder.AddComponentParameter(26, "Tabs", StripTabs);
            builder.AddComponentParameter(27, "Value", _tab);
            builder.AddComponentParameter(28, "ValueChanged", EventCallback.Factory.Create<string>(this, SetTab));
            builder.AddComponentParameter(29, "Tour", "forms-tabs");
            builder.CloseComponent();
            builder.CloseElement();
        }

        if (_sendingComplaint)
        {
            builder.OpenComponent<ComplaintSendDrawer>(30);
            builder.AddComponentParameter(31, "OnClose",
                EventCallback.Factory.Create(this, () => { _sendingComplaint = false; }));
            builder.AddComponentParameter(32, "OnSent", EventCallback.Factory.Create<int>(this, ComplaintSent));
            builder.CloseComponent();
        }

        builder.OpenElement(33, "div");
        builder.AddAttribute(34, "class", "centre-body");
        // A load error takes the place of the whole body. A cached viewer never reaches here,
        // because LoadViewerAsync keeps it and sets no failure.
        if (_failure is not null)
        {
            var failure = _failure;
            builder.OpenComponent<DsStateInlineError>(35);
            builder.AddComponentParameter(36, "Title", "The Forms centre did not load");
            builder.AddComponentParameter(37, "Message", failure);
            builder.AddAttribute(38, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(39, "button");
                content.AddAttribute(40, "class", "pctl");
                content.AddAttribute(41, "type", "button");
                // Retrying calls LoadViewerAsync, which clears _failure first. The event callback
                // then re-renders, showing the loading state or the panes.
                content.AddAttribute(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadViewerAsync));
                content.AddContent(43, "Try again");
                content.CloseElement();
            }));
            builder.CloseComponent();
        }
        else if (_viewer is null)
        {
            // Shown only before any viewer exists, with no cache and no answer yet from the first
            // request.
            builder.OpenComponent<DsStateLoading>(44);
            builder.AddComponentParameter(45, "Label", "Loading the Forms centre");
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(46, "div");
            builder.AddAttribute(47, "class", "centre-pane");
            builder.AddAttribute(48, "style", "display:" + Show("forms"));
            // An open record wins over the start pane, and the start pane wins over the list.
            // StartNew and OpenRecord each clear the other's flag so that only one is set.
            if (_openId is int id)
            {
                builder.OpenComponent<FormRecordView>(49);
                builder.AddComponentParameter(50, "Id", id);
                builder.AddComponentParameter(51, "OnBack", EventCallback.Factory.Create(this, CloseRecord));
                builder.AddComponentParameter(52, "OnOpen", EventCallback.Factory.Create<int>(this, OpenRecord));
                // Keying by id makes Blazor build a fresh FormRecordView when the id changes,
                // instead of reusing the previous record's component with a new parameter.
                builder.SetKey(id);
                builder.CloseComponent();
            }
            else if (_starting)
            {
                builder.OpenComponent<FormStartPane>(53);
                builder.AddComponentParameter(54, "OnBack",
                    EventCallback.Factory.Create(this, () => { _starting = false; }));
                builder.AddComponentParameter(55, "OnOpen", EventCallback.Factory.Create<int>(this, OpenRecord));
                builder.AddComponentParameter(56, "Reporting", _startReporting);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<FormsListPane>(57);
                builder.AddComponentParameter(58, "Version", _listVersion);
                builder.AddComponentParameter(59, "Reading", _reading);
                builder.AddComponentParameter(60, "ReadingChanged",
                    EventCallback.Factory.Create<FormsReading>(this, r => { _reading = r; }));
                builder.AddComponentParameter(61, "OnOpen", EventCallback.Factory.Create<int>(this, OpenRecord));
                builder.CloseComponent();
            }
            builder.CloseElement();

            // The survey site, and the design library, live here too, so their work sits where the forms
            // read from. Each is built once it is first opened and kept.
            if (_visited.Contains("surveys"))
            {
                builder.OpenElement(62, "div");
                builder.AddAttribute(63, "class", "centre-pane");
                builder.AddAttribute(64, "style", "display:" + Show("surveys"));
                builder.OpenComponent<SurveysPane>(65);
                // SurveyQuery is passed straight from the URL on every render, so the surveys pane
                // sees the same id for as long as the page stays at that address.
                builder.AddComponentParameter(66, "OpenId", SurveyQuery);
                builder.AddComponentParameter(67, "StartSending", _startSending);
                builder.CloseComponent();
                builder.CloseElement();
            }
            if (_visited.Contains("designs"))
            {
                builder.OpenElement(68, "div");
                builder.AddAttribute(69, "class", "centre-pane");
                builder.AddAttribute(70, "style", "display:" + Show("designs"));
                builder.OpenComponent<FormDesignsTab>(71);
                builder.AddComponentParameter(72, "Viewer", _viewer);
                builder.CloseComponent();
                builder.CloseElement();
            }

            // The history pane opens records through OpenFromHistory, which switches back to the
            // forms tab first so that the record is visible.
            if (_visited.Contains("history"))
            {
                builder.OpenElement(73, "div");
                builder.AddAttribute(74, "class", "centre-pane");
                builder.AddAttribute(75, "style", "display:" + Show("history"));
                builder.OpenComponent<FormsHistoryPane>(76);
                builder.AddComponentParameter(77, "Viewer", _viewer);
                builder.AddComponentParameter(78, "OnOpen", EventCallback.Factory.Create<int>(this, OpenFromHistory));
                builder.CloseComponent();
                builder.CloseElement();
            }
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Rendered as the header's Actions fragment. Its sequence numbers belong to this separate
    /// fragment and do not collide with those in BuildRenderTree.
    /// </summary>
    private void BuildActions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DsExportMenu>(8);
        builder.CloseComponent();
        // Both header buttons show only on the forms tab while the list is showing, and each needs
        // its own permission on the viewer. A missing viewer counts as no permission.
        if (_tab == "forms" && (_viewer?.CanSendComplaints ?? false) && !_starting && _openId == null)
        {
            builder.OpenElement(9, "button");
            builder.AddAttribute(10, "type", "button");
            builder.AddAttribute(11, "class", "pctl");
            builder.AddAttribute(12, "data-tour", "forms-complaint");
            builder.AddAttribute(13, "title", "Send the complaint form to someone without a login");
            builder.AddAttribute(14, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => { _sendingComplaint = true; }));
            builder.AddContent(15, "Send a complaint form");
            builder.CloseElement();
        }
        if (_tab == "forms" && (_viewer?.CanFileAny ?? false) && !_starting && _openId == null)
        {
            builder.OpenComponent<DsButtonPrimary>(16);
            builder.AddComponentParameter(17, "Label", "New form");
            builder.AddComponentParameter(18, "Size", "band");
            builder.AddComponentParameter(19, "Title", "Start a form: pick its type");
            builder.AddComponentParameter(20, "OnClick", EventCallback.Factory.Create(this, StartNew));
            builder.AddComponentParameter(21, "data-tour", "forms-new-form");
            builder.CloseComponent();
        }
    }

    protected override async Task OnInitializedAsync()
    {
        // Without an account id nothing else loads, and the viewer request is never made.
        if (Auth.UserAccountId is null)
        {
            Nav.NavigateTo("/");
            return;
        }

        // For example, ?form=12 opens record 12 directly. It also stops a do=new-form or do=report
        // link from replacing that record with the start pane.
        if (FormQuery is int form)
            _openId = form;
        if (string.Equals(ReadingQuery, "waiting", StringComparison.OrdinalIgnoreCase))
            _reading = FormsReading.Waiting;

        // A viewer kept in LastRead from an earlier visit is shown at once, while LoadViewerAsync
        // fetches a fresh one.
        _viewer = Last.Get<FormsViewerDto>("forms.viewer");
        await LoadViewerAsync();

        var tab = TabQuery;
        // The tab is checked only after loading, against whichever viewer is then present. An
        // unknown or disallowed tab leaves the page on forms.
        if (!string.IsNullOrEmpty(tab) && _viewer is { } viewer
            && FormsCentreRules.Tabs(viewer).Any(t => t.Item1 == tab))
        {
            SetTab(tab);
        }

        // Starting a new form returns early, so a send-survey request on the same URL is not
        // handled.
        if ((DoQuery == "new-form" || DoQuery == "report") && (_viewer?.CanFileAny ?? false) && _openId == null)
        {
            _startReporting = DoQuery == "report";
            StartNew();
            return;
        }

        // For example, ?do=send-survey switches to surveys only when that tab is allowed, and
        // tells SurveysPane to start sending.
        if (DoQuery == "send-survey" && _viewer is { } surveyViewer
            && FormsCentreRules.Tabs(surveyViewer).Any(t => t.Item1 == "surveys"))
        {
            _startSending = true;
            SetTab("surveys");
        }
    }

    /// <summary>
    /// The viewer is saved to LastRead before permissions are asked for. If the permissions call
    /// fails, the new viewer stays and _administrator keeps its earlier value.
    /// </summary>
    private async Task LoadViewerAsync()
    {
        _failure = null;
        try
        {
            _viewer = await Api.GetFormsViewerAsync();
            Last.Keep("forms.viewer", _viewer);
            _administrator = (await Api.GetCurrentUserPermissionsAsync()).IsAdministrator;
        }
        catch (Exception) when (_viewer is not null)
        {
            // A view already read stays on screen when a refresh fails.
        }
        catch (Exception e)
        {
            // The exception filter is checked when the error is thrown, so this branch runs only
            // when no viewer was ever obtained. An ApiException's message is shown; any other
            // error gets a generic connection message.
            _failure = e is ApiException api
                ? api.Message
                : "The server did not answer. Check the connection and try again.";
        }
    }

    /// <summary>
    /// Reports the change from the old tab to the new one before _tab is overwritten, then marks
    /// the pane as visited so that it mounts.
    /// </summary>
    private void SetTab(string key)
    {
        NavigationTracker.TabShown(Provider, "/forms", _tab, key);
        _tab = key;
        _visited.Add(key);
    }

    private void StartNew()
    {
        _openId = null;
        _starting = true;
    }

    /// <summary>
    /// Used by the list, the start pane, an open record, history and the complaint drawer alike.
    /// Clearing _starting makes the record view appear in place of the start pane.
    /// </summary>
    private void OpenRecord(int id)
    {
        _starting = false;
        _openId = id;
        _listVersion++;
    }

    private void OpenFromHistory(int id)
    {
        SetTab("forms");
        OpenRecord(id);
    }

    /// <summary>
    /// Closes the drawer and opens the record the complaint created, using the id the drawer passes
    /// back.
    /// </summary>
    private void ComplaintSent(int recordId)
    {
        _sendingComplaint = false;
        OpenRecord(recordId);
    }

    /// <summary>
    /// Only the open id is cleared; _starting is already false once a record is open, so the list
    /// returns.
    /// </summary>
    private void CloseRecord()
    {
        _openId = null;
        _listVersion++;
    }
}
