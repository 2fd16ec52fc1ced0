using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Governance;
using Raldalio.Client;
using Raldalio.Client.Export;
using Raldalio.Client.Governance;
using Raldalio.Client.Modules;
using Raldalio.Core.Modules;
using EvtaRel.UI.Components;
using EvtaRel.UI.Forms;
using EvtaRel.UI.Services;
using EvtaRel.UI.Shell;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Governance;

/// <summary>The Governance centre: a header, a strip of tabs and a body that shows either the open tab's
/// register or one record's pane (a form, a policy or a meeting), with the drawers the registers open.
/// What each tab shows, counts and offers comes from <see cref="GovernanceCentreRules"/>.</summary>
[Route("/governance")]
[Layout(typeof(AppLayout))]
public partial class GovernanceCentre : ComponentBase, IDisposable
{
    /// <summary>Arrival via a data-backed tile: <c>/governance?tab=incidents</c>.</summary>
    [SupplyParameterFromQuery(Name = "tab")] public string? TabQuery { get; set; }

    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    [Inject] private AuthFlow Auth { get; set; } = null!;

    /// <summary>Which modules this account is given. Read once; the tabs offered follow it.</summary>
    private ModuleSet _modules = ModuleSet.Everything;

    private GovIndex? _g;                 // null while first reading - rendering holds a 'Loading...' hint
    private string? _failure;             // a read that could not be made at all
    private string _tab = "overview";
    private string _view = string.Empty;  // the view the open tab shows
    private readonly Dictionary<string, string> _views = new();   // the view kept for each tab this visit

    /// <summary>A short-lived note naming the action just taken, or a fault raised by it.</summary>
    private string? _action;

    private int? _meetingId;              // present while the basket shows one meeting
    private bool _newMeeting;             // present while the basket shows the compose view for a new meeting
    private GovFrame? _frame;
    private GovGrids? _grids;             // the grids, for the export of the open tab's list
    private GovBoardPack? _pack;          // the board pack export; null until it has rendered
    private bool _approving;              // the approval picker, open in place of the controls

    private int? _policyId;               // the document a policy view shows, inside the centre
    private int? _formId;                 // the one record the form editor shows, inside the centre
    private bool _policyCheck;            // opened by an import to be checked (from the Documents tab)
    private bool _newPolicy;              // the new-policy drawer
    private string? _policyStart;         // how the new policy was started, handed to the policy view
    private GovPolicyView? _policy;       // the policy view, asked before leaving it

    // Importing policies: the page's copy of the import drawer's parameters.
    private bool _importing;              // the import drawer is open
    private int? _importFor;              // fill an EXISTING document instead of making a new one from the review

    private bool _settings;                                   // the policy settings drawer

    /// <summary>Whether a form, a policy or a meeting fills the centre in place of the register.</summary>
    private bool PaneOpen => _formId is not null || _policyId is not null || _newMeeting || _meetingId is not null;
    private Task<GovPolicyLogoDto>? _logo;                    // shared by the settings drawer and the policy view

    /// <summary>Reuse the one call the settings drawer and the policy view would otherwise
    /// each make for themselves.</summary>
    private Task<GovPolicyLogoDto> PolicyLogoAsync() => _logo ??= ReadLogoAsync();

    private async Task<GovPolicyLogoDto> ReadLogoAsync()
    {
        // A failed read forgets the shared task, so the next caller tries again instead of reusing
        // the fault. Callers get null in that case and must handle a missing logo.
        try { return await Api.GetGovPolicyLogoAsync(); }
        catch (Exception) { _logo = null; return null!; }
    }

    /// <summary>This centre's registration with the freshness tracker, so a refresh reads it again.</summary>
    private FreshnessSource? _freshnessSource;

    /// <summary>The label of the open tab; empty while loading.</summary>
    private string TabLabel => (_g is null ? null : GovernanceCentreRules.For(_g.Viewer, _modules).FirstOrDefault(t => t.Key == _tab)?.Label) ?? "";

    /// <summary>The title a form pane offers to go back to: the meeting or policy it was opened from,
    /// or else the open tab.</summary>
    private string FormBackTo => _meetingId is not null || _newMeeting ? "Meeting"
        : _policyId is not null ? "Policy"
        : TabLabel is { Length: > 0 } label ? label : "Governance";

    /// <summary>The strip's tabs, in the viewer's order, each with its count and warning where the
    /// rules give one.</summary>
    private IReadOnlyList<DsTabBar.Tab> StripTabs => _g is null ? [] : [.. GovernanceCentreRules.For(_g.Viewer, _modules)
        .Select(t => new DsTabBar.Tab(t.Key, t.Label, GovernanceCentreRules.Count(t.Key, _g), t.Glyph, Divider: t.Divider, Warn: GovernanceCentreRules.Warn(t.Key, _g)))];

    /// <summary>
    /// Sequence numbers are fixed per call site. The drawers use 145 to 180 and the plan control
    /// 181 to 205, so they stay clear of BuildRegister's 77 to 144. A new element needs a number
    /// that no other site uses.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "centre dhost gv");

        builder.OpenComponent<DsCentreHeader>(2);
        builder.AddComponentParameter(3, "Icon", "gov");
        builder.AddComponentParameter(4, "Title", "Governance");
        builder.AddComponentParameter(5, "State", _g is null ? null : GovernanceCentreRules.YearChip(_g));
        builder.AddComponentParameter(6, "StateTone", "neutral");
        builder.AddComponentParameter(7, "StateTitle", "Financial year");
        builder.AddComponentParameter(8, "Meta", _g is null ? null : GovernanceCentreRules.MetaLine(_g.Viewer));
        builder.AddComponentParameter(9, "Actions", (RenderFragment)(actions =>
        {
            var g = _g;
            // While a pane is open, the header offers no export or add actions, because those act
            // on the register.
            if (g is null || PaneOpen) return;
            if (GovernanceCentreRules.CanExport(_tab))
            {
                actions.OpenComponent<DsExportMenu>(10);
                actions.AddComponentParameter(11, "Fallback", TabExport);
                actions.CloseComponent();
            }
            if (_tab == "documents" && g.Viewer.CanChange)
            {
                actions.OpenComponent<DsButtonControl>(12);
                actions.AddComponentParameter(13, "Label", "Policy settings");
                actions.AddComponentParameter(14, "Size", "band");
                actions.AddComponentParameter(15, "OnClick", EventCallback.Factory.Create(this, () => { _settings = true; }));
                actions.CloseComponent();

                actions.OpenComponent<DsButtonOutlinePrimary>(16);
                actions.AddComponentParameter(17, "Label", "Add a document");
                actions.AddComponentParameter(18, "Size", "band");
                actions.AddComponentParameter(19, "OnClick", EventCallback.Factory.Create(this, () => { RunPrimary(GovernanceCentreRules.PrimaryKind.Document); }));
                actions.CloseComponent();
            }
            // The main button depends on the tab, its view and the viewer. PrimaryKind.None hides
            // it.
            var (label, kind) = GovernanceCentreRules.Primary(_tab, _view, g.Viewer);
            if (kind != GovernanceCentreRules.PrimaryKind.None)
            {
                actions.OpenComponent<DsButtonPrimary>(20);
                actions.AddComponentParameter(21, "Label", label);
                actions.AddComponentParameter(22, "Size", "band");
                actions.AddComponentParameter(23, "OnClick", EventCallback.Factory.Create(this, () => { RunPrimary(kind); }));
                actions.CloseComponent();
            }
        }));
        builder.CloseComponent();

        // The strip only when there is more than one tab to choose from.
        if (_g is not null && GovernanceCentreRules.For(_g.Viewer, _modules).Count > 1)
        {
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "centre-strip");
            builder.OpenComponent<DsTabBar>(26);
            builder.AddComponentParameter(27, "Label", "Governance centre");
            builder.AddComponentParameter(28, "Tabs", StripTabs);
            builder.AddComponentParameter(29, "Value", _tab);
            builder.AddComponentParameter(30, "ValueChanged", EventCallback.Factory.Create<string>(this, SetTab));
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.OpenElement(31, "div");
        builder.AddAttribute(32, "class", "centre-body");
        if (_failure is { } failure)
        {
            builder.OpenComponent<DsStateInlineError>(33);
            builder.AddComponentParameter(34, "Title", "Governance did not load");
            builder.AddComponentParameter(35, "Message", failure);
            builder.AddComponentParameter(36, "ChildContent", (RenderFragment)(retry =>
            {
                retry.OpenElement(37, "button");
                retry.AddAttribute(38, "class", "pctl");
                retry.AddAttribute(39, "type", "button");
                retry.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
                retry.AddContent(41, "Try again");
                retry.CloseElement();
            }));
            builder.CloseComponent();
        }
        else if (_g is null)
        {
            builder.OpenComponent<DsStateLoading>(42);
            builder.AddComponentParameter(43, "Label", "Loading Governance");
            builder.CloseComponent();
        }
        else if (!_g.Viewer.CanView && !_g.Viewer.Board)
        {
            builder.AddMarkupContent(44, "<div class=\"gv-none\" role=\"status\"><b>Governance is not part of your position</b>\n<span>The registers here are kept by senior management and the Board. An administrator gives positions access.</span></div>");
        }
        else if (_formId is { } formId)
        {
            builder.OpenElement(45, "div");
            builder.AddAttribute(46, "class", "gv-pane");
            builder.OpenComponent<FormRecordView>(47);
            builder.AddComponentParameter(48, "Id", formId);
            builder.AddComponentParameter(49, "BackTo", FormBackTo);
            builder.AddComponentParameter(50, "OnBack", EventCallback.Factory.Create(this, () => { _formId = null; }));
            builder.AddComponentParameter(51, "OnOpen", EventCallback.Factory.Create<int>(this, (int i) => { _formId = i; }));
            // Keying on the id makes a different record build a fresh editor instead of reusing
            // the old one's state. This matters when OnOpen switches records inside the pane.
            builder.SetKey(formId);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (_policyId is { } policyId)
        {
            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", "gv-pane");
            builder.OpenComponent<GovPolicyView>(54);
            builder.AddComponentParameter(55, "Index", _g);
            builder.AddComponentParameter(56, "DocumentId", policyId);
            builder.AddComponentParameter(57, "Check", _policyCheck);
            builder.AddComponentParameter(58, "OnBack", EventCallback.Factory.Create(this, ClosePolicy));
            builder.AddComponentParameter(59, "OnTarget", EventCallback.Factory.Create<GovernanceCentreRules.GovTarget>(this, GoTo));
            builder.AddComponentParameter(60, "OnChanged", EventCallback.Factory.Create(this, ReloadAsync));
            builder.AddComponentParameter(61, "OnEdit", EventCallback.Factory.Create<int>(this, EditPolicy));
            builder.AddComponentParameter(62, "OnImport", EventCallback.Factory.Create<int>(this, ImportFor));
            builder.AddComponentParameter(63, "Logo", (Func<Task<GovPolicyLogoDto>>)PolicyLogoAsync);
            builder.AddComponentParameter(64, "Start", _policyStart);
            // The captured view is what LeavePolicyAsync asks before a tab change. It is only
            // consulted while a policy id is set.
            builder.AddComponentReferenceCapture(65, view => _policy = (GovPolicyView)view);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (_newMeeting || _meetingId is not null)
        {
            builder.OpenElement(66, "div");
            builder.AddAttribute(67, "class", "gv-pane");
            builder.OpenComponent<GovMeetingView>(68);
            builder.AddComponentParameter(69, "Index", _g);
            builder.AddComponentParameter(70, "MeetingId", _meetingId);
            builder.AddComponentParameter(71, "OnBack", EventCallback.Factory.Create(this, CloseMeeting));
            builder.AddComponentParameter(72, "OnShow", EventCallback.Factory.Create<int>(this, ShowMeeting));
            builder.AddComponentParameter(73, "OnTarget", EventCallback.Factory.Create<GovernanceCentreRules.GovTarget>(this, GoTo));
            builder.AddComponentParameter(74, "OnSaved", EventCallback.Factory.Create<int>(this, MeetingSavedAsync));
            builder.AddComponentParameter(75, "OnExport", EventCallback.Factory.Create<int>(this, ExportPack));
            builder.AddComponentParameter(76, "OnNew", EventCallback.Factory.Create(this, NewMeeting));
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            BuildRegister(builder, _g);
        }
        builder.CloseElement();

        if (_g is not null)
        {
            builder.OpenComponent<GovDrawer>(145);
            builder.AddComponentParameter(146, "Index", _g);
            // Only one drawer holds the frame at a time. Contract frames go to the contract drawer
            // and every other kind to the general drawer, so both can never be open on the same
            // frame.
            builder.AddComponentParameter(147, "Frame", IsContract(_frame) ? null : _frame);
            builder.AddComponentParameter(148, "FrameChanged", EventCallback.Factory.Create<GovFrame>(this, SetFrame));
            builder.AddComponentParameter(149, "OnChanged", EventCallback.Factory.Create(this, ReloadAsync));
            builder.AddComponentParameter(150, "OnTarget", EventCallback.Factory.Create<GovernanceCentreRules.GovTarget>(this, GoTo));
            builder.CloseComponent();

            builder.OpenComponent<GovContractDrawer>(152);
            builder.AddComponentParameter(153, "Index", _g);
            builder.AddComponentParameter(154, "Frame", IsContract(_frame) ? _frame : null);
            builder.AddComponentParameter(155, "FrameChanged", EventCallback.Factory.Create<GovFrame>(this, SetFrame));
            builder.AddComponentParameter(156, "OnChanged", EventCallback.Factory.Create(this, ReloadAsync));
            builder.CloseComponent();

            builder.OpenComponent<GovBoardPack>(158);
            builder.AddComponentParameter(159, "Index", _g);
            builder.AddComponentReferenceCapture(160, pack => _pack = (GovBoardPack)pack);
            builder.CloseComponent();

            builder.OpenComponent<GovImportDrawer>(162);
            builder.AddComponentParameter(163, "Index", _g);
            builder.AddComponentParameter(164, "Open", _importing);
            builder.AddComponentParameter(165, "DocumentId", _importFor);
            builder.AddComponentParameter(166, "OnClose", EventCallback.Factory.Create(this, () => { _importing = false; }));
            builder.AddComponentParameter(167, "OnImported", EventCallback.Factory.Create(this, ReloadAsync));
            builder.AddComponentParameter(168, "OnCheck", EventCallback.Factory.Create<int>(this, CheckImported));
            builder.CloseComponent();

            builder.OpenComponent<GovPolicySettings>(170);
            builder.AddComponentParameter(171, "Index", _g);
            builder.AddComponentParameter(172, "Open", _settings);
            builder.AddComponentParameter(173, "OnClose", EventCallback.Factory.Create(this, () => { _settings = false; }));
            builder.AddComponentParameter(174, "Logo", (Func<Task<GovPolicyLogoDto>>)PolicyLogoAsync);
            builder.CloseComponent();

            builder.OpenComponent<GovNewPolicy>(176);
            builder.AddComponentParameter(177, "Open", _newPolicy);
            builder.AddComponentParameter(178, "OnClose", EventCallback.Factory.Create(this, () => { _newPolicy = false; }));
            builder.AddComponentParameter(179, "OnImport", EventCallback.Factory.Create(this, ImportNew));
            builder.AddComponentParameter(180, "OnStarted", EventCallback.Factory.Create<(int, string)>(this, PolicyStartedAsync));
            builder.CloseComponent();
        }
        builder.CloseElement();
    }

    /// <summary>The open tab's register: the action note, the tab's own banners and view bar, then its grid.</summary>
    private void BuildRegister(RenderTreeBuilder builder, GovIndex g)
    {
        if (_action is { } note)
        {
            builder.OpenElement(77, "div");
            builder.AddAttribute(78, "class", "gv-action");
            builder.AddAttribute(79, "role", "status");
            builder.AddContent(80, note);
            builder.CloseElement();
        }

        if (_tab == "overview")
        {
            builder.OpenElement(81, "div");
            builder.AddAttribute(82, "class", "gv-kbar");
            builder.AddAttribute(83, "role", "group");
            builder.AddAttribute(84, "aria-label", "Summary");
            foreach (var tile in GovernanceCentreRules.Tiles(g))
            {
                builder.OpenElement(85, "button");
                builder.AddAttribute(86, "type", "button");
                builder.AddAttribute(87, "class", "gv-kc");
                builder.AddAttribute(88, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenTile(tile)));
                builder.OpenElement(89, "b");
                builder.AddAttribute(90, "data-warn", tile.Warn ? "1" : null);
                builder.AddContent(91, tile.Count);
                builder.CloseElement();
                builder.OpenElement(92, "span");
                builder.AddContent(93, tile.Label);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        if (_tab == "meetings" && _view == "mtg" && g.Draft is { } draft)
        {
            builder.OpenElement(94, "div");
            builder.AddAttribute(95, "class", "gv-next");
            builder.OpenElement(96, "span");
            builder.AddAttribute(97, "class", "gv-next-t");
            builder.OpenElement(98, "b");
            builder.AddContent(99, GovIndex.Title(draft));
            builder.AddMarkupContent(100, " · ");
            builder.AddContent(101, GovIndex.Day(draft.Date));
            builder.AddMarkupContent(102, " · Draft");
            builder.CloseElement();
            builder.AddMarkupContent(104, "<span class=\"gv-k\">Its minutes are approved at the next meeting. Open the draft to approve them</span>");
            builder.CloseElement();
            builder.OpenElement(106, "button");
            builder.AddAttribute(107, "type", "button");
            builder.AddAttribute(108, "class", "gv-btn");
            builder.AddAttribute(109, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowMeeting(draft.Id)));
            builder.AddContent(110, "Open the draft");
            builder.CloseElement();
            builder.CloseElement();
        }

        // Only viewers who may change records see the reminder to check imported policies.
        if (_tab == "documents" && g.Viewer.CanChange && g.Unchecked is { Count: > 0 } toCheck)
        {
            builder.OpenElement(111, "div");
            builder.AddAttribute(112, "class", "gv-next");
            builder.OpenElement(113, "span");
            builder.AddAttribute(114, "class", "gv-next-t");
            builder.OpenElement(115, "b");
            builder.AddContent(116, toCheck.Count == 1 ? "1 policy imported, not yet checked" : $"{toCheck.Count} policies imported, not yet checked");
            builder.CloseElement();
            builder.AddMarkupContent(118, "<span class=\"gv-k\">Each is a draft until its every line is checked against its file. Until then only positions with Governance access read them, and no form shows them to staff</span>");
            builder.CloseElement();
            builder.OpenElement(120, "button");
            builder.AddAttribute(121, "type", "button");
            builder.AddAttribute(122, "class", "gv-btn");
            // Count is above zero here, so the first entry always exists.
            builder.AddAttribute(123, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowPolicy(toCheck[0].Id, true, null)));
            builder.AddContent(124, "Check the next one");
            builder.CloseElement();
            builder.CloseElement();
        }

        // The view bar, only where the tab has views to switch between.
        if (GovernanceCentreRules.ViewsFor(_tab) is { Count: > 0 } views)
        {
            builder.OpenComponent<DsKindStrip>(125);
            builder.AddComponentParameter(126, "Class", "gv-pbar");
            builder.AddComponentParameter(127, "AriaLabel", "View");
            builder.AddComponentParameter(128, "Segments", (IReadOnlyList<DsSegmentScope.Segment>)views.Select(v => new DsSegmentScope.Segment(v.Item1, v.Item2)).ToList());
            builder.AddComponentParameter(129, "Value", _view);
            builder.AddComponentParameter(130, "ValueChanged", EventCallback.Factory.Create<string>(this, SetView));
            builder.AddComponentParameter(131, "ChildContent", (RenderFragment)(extra =>
            {
                // The Forms shortcut appears only on the incidents tab. It names complaints when
                // the "cmp" view is open.
                if (_tab != "incidents") return;
                extra.OpenElement(132, "button");
                extra.AddAttribute(133, "type", "button");
                extra.AddAttribute(134, "class", "gv-btn");
                extra.AddAttribute(135, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenFormsList));
                extra.AddContent(136, _view == "cmp" ? "Open complaints in Forms" : "Open incidents in Forms");
                extra.CloseElement();
            }));
            builder.CloseComponent();
        }

        builder.OpenComponent<GovGrids>(137);
        builder.AddComponentParameter(138, "Index", g);
        builder.AddComponentParameter(139, "Tab", _tab);
        builder.AddComponentParameter(140, "View", _view);
        builder.AddComponentParameter(141, "OnTarget", EventCallback.Factory.Create<GovernanceCentreRules.GovTarget>(this, GoTo));
        builder.AddComponentParameter(142, "OnMeeting", EventCallback.Factory.Create<int>(this, ShowMeeting));
        builder.AddComponentParameter(143, "PlanExtras", PlanExtras);
        builder.AddComponentReferenceCapture(144, grids => _grids = (GovGrids)grids);
        builder.CloseComponent();
    }

    /// <summary>A refresh reached this centre: read again and redraw.</summary>
    private async Task RefreshForPillAsync()
    {
        await LoadAsync();
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>Signed-out visitors go home; otherwise register for refreshes, read the account's
    /// modules and then Governance itself.</summary>
    protected override async Task OnInitializedAsync()
    {
        // With no signed-in account the page leaves at once. Nothing is registered and nothing is
        // read.
        if (Auth.UserAccountId is null) { Nav.NavigateTo("/"); return; }

        // A failed read of the permissions leaves every module on; the read that follows says what is wrong.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        try { _modules = ModuleSurfaces.SetOf(await Api.GetCurrentUserPermissionsAsync()); }
        catch (Exception) { }
        await LoadAsync();
    }

    protected override void OnParametersSet()
    {
        // Before the first read, the tab query is left to LoadAsync, which applies it once the
        // viewer is known. Afterwards a changed query moves the centre only to a tab this viewer
        // is offered.
        if (_g is null || string.IsNullOrEmpty(TabQuery)) return;
        var wanted = GovernanceCentreRules.Pick(_g.Viewer, TabQuery, _modules);
        // Open also closes any meeting, policy or form pane. A query that names the tab already
        // open is ignored, so it cannot close a pane the user has open.
        if (wanted is not null && wanted != _tab) Open(wanted);
    }

    /// <summary>Read everything Governance shows in one call.</summary>
    private async Task LoadAsync()
    {
        _failure = null;
        // Drawn first from the copy this account kept, so the centre still reads over a lost link.
        var drawnFromKept = false;
        // This runs only on the very first read. Later reloads keep showing the current index
        // until the new one arrives, so a failed reload never swaps in the older kept copy.
        if (_g is null
            && Last.Get<GovCentreDto>("governance.centre") is { } kept)
        {
            drawnFromKept = true;
            _g = new GovIndex(kept);
            // The tab query is honoured against the kept copy's viewer. If the live read then
            // drops that tab, it falls back to Overview.
            Open(GovernanceCentreRules.Pick(_g.Viewer, TabQuery, _modules) ?? "overview");
        }
        try
        {
            // This is taken after any kept copy was drawn. When the kept copy opened the page,
            // this call counts as a reload: it keeps the tab already picked, or falls back to
            // Overview if that tab is gone.
            var first = _g is null;
            var dto = await Api.GetGovernanceAsync();
            Last.Keep("governance.centre", dto);
            _g = new GovIndex(dto);
            _freshnessSource?.Loaded();
            // First read: a tab query decides where it opens. A reload keeps
            // the tab, or falls back to Overview if the centre no longer shows it.
            if (first) Open(GovernanceCentreRules.Pick(_g.Viewer, TabQuery, _modules) ?? "overview");
            else if (GovernanceCentreRules.For(_g.Viewer, _modules).All(t => t.Key != _tab)) Open("overview");
            // A meeting or policy removed since the last read closes its pane, so the body falls
            // back to the register instead of pointing at a record the index no longer has.
            if (_meetingId is { } keep && _g.Meeting(keep) is null) _meetingId = null;
            if (_policyId is { } doc && _g.Document(doc) is null) _policyId = null;
        }
        catch (Exception) when (drawnFromKept)
        {
            // Kept on a lost link; what is shown is out of date until the next read works.
        }
        catch (Exception ex)
        {
            // The full error page appears only when nothing has ever been drawn. Once an index is
            // on screen, a failed read keeps it and shows the fault as the action note.
            if (_g is null) _failure = ex.ToUserMessage();
            else _action = "Governance could not be read again: " + ex.ToUserMessage();
        }
    }

    /// <summary>Clears the last note and reads again.</summary>
    private async Task ReloadAsync()
    {
        _action = null;
        await LoadAsync();
    }

    private void Open(string tab)
    {
        _tab = tab;
        // A tab returns to the view last chosen on it during this visit, otherwise to its rules'
        // default.
        _view = _views.TryGetValue(tab, out var v) ? v : GovernanceCentreRules.DefaultView(tab);
        _meetingId = null;
        _newMeeting = false;
        _policyId = null;
        _formId = null;
    }

    /// <summary>The strip: leaves the open policy if allowed, records the tab change and opens the tab.</summary>
    private async Task SetTab(string key)
    {
        // A policy view that refuses to be left, for example over unsaved work, keeps both the tab
        // and the note unchanged.
        if (!await LeavePolicyAsync()) return;
        NavigationTracker.TabShown(Provider, "/governance", _tab, key);
        Open(key);
        _action = null;
    }

    /// <summary>Moves off the document the policy view is showing, if it is open:
    /// false means the policy view would not be left.</summary>
    private async Task<bool> LeavePolicyAsync()
    {
        if (_policyId is not null && _policy is not null && !await _policy.LeaveAsync()) return false;
        return true;
    }

    /// <summary>Switches the view one tab is showing, remembered for the next visit to the tab.</summary>
    private void SetView(string view)
    {
        _view = view;
        _views[_tab] = view;
    }

    /// <summary>A tile opens the tab, and the view where it names one, that list the same records.</summary>
    private void OpenTile(GovernanceCentreRules.Tile t)
    {
        Open(t.Tab);
        if (t.View is not null) SetView(t.View);
    }

    /// <summary>Opens one meeting in place of whatever pane was open before it.</summary>
    private void ShowMeeting(int id)
    {
        _frame = null;
        _formId = null;
        _newMeeting = false;
        _policyId = null;
        _meetingId = id;
        // For the board, a meeting opened from another tab moves the strip to Meetings.
        if (_tab != "meetings" && _g is { Board: true }) _tab = "meetings";
    }

    /// <summary>
    /// Closing a meeting on the Meetings tab lands on the "mtg" view. This is not stored in the per-tab memory,
    /// so a later visit to the tab restores whatever SetView last recorded.
    /// </summary>
    private void CloseMeeting() { _meetingId = null; _newMeeting = false; if (_tab == "meetings") _view = "mtg"; }

    /// <summary>Reads the saved meeting back and shows it.</summary>
    private async Task MeetingSavedAsync(int id)
    {
        // The read comes first so the saved meeting is in the index. Otherwise the id check in
        // LoadAsync could clear a meeting that was just created.
        await LoadAsync();
        _newMeeting = false;
        _meetingId = id;
    }

    /// <summary>Opens the board pack export for one meeting.</summary>
    private void ExportPack(int id) => _pack?.Open(id);

    /// <summary>The compose view for a meeting that does not exist yet.</summary>
    private void NewMeeting()
    {
        _frame = null;
        _formId = null;
        _meetingId = null;
        _policyId = null;
        _newMeeting = true;
    }

    private void ShowPolicy(int id, bool check = false, string? start = null)
    {
        _frame = null;
        _formId = null;
        _meetingId = null;
        _newMeeting = false;
        // The check and start values are replaced on every open. A plain open therefore never
        // inherits a check or start left over from an earlier one.
        _policyCheck = check;
        _policyStart = start;
        _newPolicy = false;
        _policyId = id;
        // A policy opened from another tab is shown on the Documents tab.
        if (_tab != "documents")
        {
            _tab = "documents";
            _view = _views.TryGetValue(_tab, out var v) ? v : GovernanceCentreRules.DefaultView(_tab);
        }
    }

    private void ClosePolicy() => _policyId = null;

    /// <summary>From the new-policy drawer to the import drawer, empty.</summary>
    private void ImportNew()
    {
        _newPolicy = false;
        // A null document id makes the import drawer start a new document instead of filling an
        // existing one.
        _importFor = null;
        _importing = true;
    }

    /// <summary>A new policy was started: read again and open it, if the reload lists it.</summary>
    private async Task PolicyStartedAsync((int Id, string? Start) made)
    {
        _newPolicy = false;
        await ReloadAsync();
        // If the reload failed or does not list the new document, the register stays as it is
        // rather than opening an id the index lacks.
        if (_g?.Document(made.Id) is not null) ShowPolicy(made.Id, start: made.Start);
    }

    /// <summary>The policy view's Edit opens the document in the drawer.</summary>
    private void EditPolicy(int id) => _frame = new GovFrame("document", id, "edit");

    // Importing into an existing policy.
    private void ImportFor(int id) { _importFor = id; _importing = true; }

    /// <summary>'Check the whole thing now': the import drawer closes and the policy view opens
    /// on the imported document to be checked.</summary>
    private async Task CheckImported(int id)
    {
        // The import drawer closes even if the policy view then refuses to be left.
        _importing = false;
        // Carrying on leaves the policy we are on, exactly as choosing another tab does.
        if (!await LeavePolicyAsync()) return;
        // Opening the document already open would not reach the view as a change, so the check would
        // stay off; drop it for one render first so a fresh view opens with the check on.
        if (_policyId == id)
        {
            _policyId = null;
            StateHasChanged();
            await Task.Yield();
        }
        ShowPolicy(id, check: true);
    }

    /// <summary>Opens what a reference points at: a meeting, a form or a policy in its pane, the plan
    /// tab, or anything else read-only in the drawer.</summary>
    private void GoTo(GovernanceCentreRules.GovTarget t)
    {
        switch (t.Kind)
        {
            case "meeting":
                ShowMeeting((int)t.Id);
                return;
            case "form":
                _frame = null;
                _formId = (int)t.Id;
                return;
            // Only documents the index has and counts as policies open in the policy pane. Any
            // other document falls through to the read-only drawer below.
            case "document" when _g?.Document((int)t.Id) is { } d && GovIndex.IsPolicy(d):
                ShowPolicy(d.Id);
                return;
            // A "tab" target always opens the plan tab, whatever its id.
            case "tab":
                _frame = null;
                Open("plan");
                return;
        }

        // Kinds not matched above, including a document the index does not hold, open read-only in
        // the drawer for that kind.
        _frame = new GovFrame(t.Kind, (int)t.Id, "read");
    }

    /// <summary>Opens the Forms list.</summary>
    private void OpenFormsList() => Nav.NavigateTo("/forms");

    private static bool IsContract(GovFrame? f) => f?.Kind == "contract";

    // A read-only drawer for the document the policy view already shows is not opened.
    private void SetFrame(GovFrame? f)
        => _frame = f is { Mode: "read", Kind: "document" } && _policyId == f.Id ? null : f;

    private void RunPrimary(GovernanceCentreRules.PrimaryKind kind)
    {
        _action = null;          // an old action note must not sit above the controls this works from
        switch (kind)
        {
            case GovernanceCentreRules.PrimaryKind.Meeting: NewMeeting(); break;
            // Id 0 with mode "new" asks the drawer for a blank record of that kind.
            case GovernanceCentreRules.PrimaryKind.PlanAction: _frame = new GovFrame("plan", 0, "new"); break;
            case GovernanceCentreRules.PrimaryKind.Risk: _frame = new GovFrame("risk", 0, "new"); break;
            case GovernanceCentreRules.PrimaryKind.Compliance: _frame = new GovFrame("compliance", 0, "new"); break;
            case GovernanceCentreRules.PrimaryKind.Document: _frame = new GovFrame("document", 0, "new"); break;
            case GovernanceCentreRules.PrimaryKind.Action: _frame = new GovFrame("action", 0, "new"); break;
            case GovernanceCentreRules.PrimaryKind.Interest: _frame = new GovFrame("interest", 0, "new"); break;
            case GovernanceCentreRules.PrimaryKind.Resolution: _frame = new GovFrame("resolution", 0, "new"); break;
            case GovernanceCentreRules.PrimaryKind.Finance: _frame = new GovFrame("finance", 0, "new"); break;
            case GovernanceCentreRules.PrimaryKind.Contract: _frame = new GovFrame("contract", 0, "new"); break;
            case GovernanceCentreRules.PrimaryKind.Policy: _newPolicy = true; break;
        }
    }

    /// <summary>The plan's approval control: a button that opens a picker of the board's decisions.
    /// Null where the viewer cannot change board records or there is no decision to pick.</summary>
    private Microsoft.AspNetCore.Components.RenderFragment? PlanExtras
    {
        get
        {
            var g = _g;
            // The control is hidden, not disabled, when the viewer cannot change board records or
            // no decision exists.
            if (g is not { Viewer.CanBoardChange: true, Decisions: { Count: > 0 } }) return null;
            return builder =>
            {
                builder.OpenElement(181, "span");
                builder.AddAttribute(182, "class", "gv-approve");
                if (_approving)
                {
                    builder.OpenElement(183, "select");
                    builder.AddAttribute(184, "class", "gv-sel");
                    builder.AddAttribute(185, "aria-label", "The decision that approved the plan");
                    builder.AddAttribute(186, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, ApproveAsync));
                    builder.OpenElement(187, "option");
                    // The placeholder's empty value fails the parse in ApproveAsync, so choosing
                    // it does nothing.
                    builder.AddAttribute(188, "value");
                    builder.AddContent(189, "Pick the decision that approved the plan");
                    builder.CloseElement();
                    foreach (var d in g.Decisions)
                    {
                        builder.OpenElement(190, "option");
                        builder.AddAttribute(191, "value", (object)d.ItemId);
                        builder.AddContent(192, d.Ref);
                        builder.AddMarkupContent(193, " · ");
                        builder.AddContent(194, g.MeetingLabel(d.Meeting.Id));
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.OpenElement(196, "button");
                    builder.AddAttribute(197, "type", "button");
                    builder.AddAttribute(198, "class", "gv-btn");
                    builder.AddAttribute(199, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _approving = false; }));
                    builder.AddContent(200, "Cancel");
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(201, "button");
                    builder.AddAttribute(202, "type", "button");
                    builder.AddAttribute(203, "class", "gv-btn");
                    builder.AddAttribute(204, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _approving = true; }));
                    builder.AddContent(205, g.Centre.Plan.ApprovedRef is null ? "Record approval" : "Change approval");
                    builder.CloseElement();
                }
                builder.CloseElement();
            };
        }
    }

    /// <summary>Approval is the same plan saved with the decision that approved it.</summary>
    private async Task ApproveAsync(ChangeEventArgs e)
    {
        // A missing or non-numeric value is ignored, leaving the picker open.
        if (!int.TryParse(e.Value?.ToString(), out var itemId)) return;
        try
        {
            var r = await Api.ApproveGovPlanAsync(new GovPlanApprovalRequest { DecisionItemId = itemId });
            // A refused approval shows its problem as the note. LoadAsync does not clear the note,
            // so it stays above the reloaded plan.
            _action = r.Ok ? null : r.Problem;
            _approving = false;
            await LoadAsync();
        }
        catch (Exception ex) { _action = ex.ToUserMessage(); }
    }

    /// <summary>
    /// The second delegate hands the export menu the note RunExportAsync left and clears it. The
    /// outcome then appears in the menu and not also above the register.
    /// </summary>
    private DsExportMenu.Item TabExport => new("The list on this tab",
        DsExportMenu.CentreRun(RunExportAsync, () => { var n = _action; _action = null; return n; }),
        "CSV file", GovernanceCentreRules.ExportTitle(TabLabel));

    /// <summary>Writes the rows the open tab's grid shows to a CSV file and opens it.</summary>
    private async Task<bool> RunExportAsync()
    {
        _action = null;
        // On the Meetings tab this gives "Governance, meetings".
        var section = "Governance, " + TabLabel.ToLowerInvariant();
        // The grids reference exists only once the grid has rendered. Before that there is nothing
        // to export.
        var export = _grids?.BuildExport(section);
        if (export is null)
        {
            _action = "That list has not finished loading, so there is nothing to write yet.";
            return false;
        }
        if (export.RowCount == 0)
        {
            _action = "Nothing to export. The " + TabLabel.ToLowerInvariant() + " list is showing no rows.";
            return false;
        }
        try
        {
            // The file name is built from local time, not UTC.
            var name = CsvWriter.FileName(export, DateTime.Now);
            await Files.OpenAsync(name, "text/csv", CsvWriter.ToBytes(export));
            _action = $"{name}: {export.RowCount} {(export.RowCount == 1 ? "row" : "rows")}, written and opened.";
            return true;
        }
        catch (Exception ex)
        {
            _action = "The export could not be written: " + ex.ToUserMessage();
            return false;
        }
    }

    [Inject] private IServiceProvider Provider { get; set; } = null!;

    /// <summary>Opens the written CSV file.</summary>
    [Inject] private IFileOpener Files { get; set; } = null!;

    /// <summary>
    /// Dropping the registration stops refreshes from reaching a centre that is no longer shown.
    /// </summary>
    public void Dispose() => _freshnessSource?.Dispose();

    /// <summary>The last known read, so the centre still draws the board's work over a lost link.</summary>
    [Inject] private LastRead Last { get; set; } = null!;

    /// <summary>The tracker this centre registers with for refreshes.</summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
}
