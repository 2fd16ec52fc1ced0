/*
 * This is the Blazor page at /comms. It loads one communications-centre summary from the API and
 * keeps a copy in LastRead, so a later visit can show the kept copy while the fresh one loads. The
 * viewer's rights and module set decide which tabs it may show. A pane is built the first time its
 * tab opens and afterwards is only hidden with display:none, so it keeps its state across tab
 * switches. Panes reach each other only through this page: a pane raises a callback, and the page
 * bumps a serial or version number and passes it down as a parameter. The tab, letter and do query
 * values are applied after each load and parameter set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Raldalio.Application.DTOs.Comms;
using Raldalio.Client;
using Raldalio.Client.Comms;
using Raldalio.Client.Export;
using Raldalio.Client.Modules;
using Raldalio.Core.Modules;
using Raldalio.Core.Time;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Comms;

/// <summary>The communications centre</summary>
[Layout(typeof(EvtaRel.UI.Shell.AppLayout))]
[Route("/comms")]
public class CommsCentre : ComponentBase, IDisposable
{
    /// <summary>
    /// Used only by SetTab, to report which tab replaced which.
    /// </summary>
    [Inject] private IServiceProvider Provider { get; set; } = default!;
    [Inject] private IFileOpener Files { get; set; } = default!;
    /// <summary>
    /// Holds the last centre summary under the key "comms.centre", written after every successful
    /// API read and read back only when nothing is on show yet.
    /// </summary>
    [Inject] private LastRead Last { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;
    [Inject] private AuthFlow Auth { get; set; } = default!;

    /// <summary>Which modules this install has on between them</summary>
    private ModuleSet _modules = ModuleSet.Everything;

    /// <summary>The tab a deep link asked for</summary>
    [SupplyParameterFromQuery(Name = "tab")]
    public string? TabQuery { get; set; }

    /// <summary>The send that the Sent tab should open on</summary>
    [SupplyParameterFromQuery(Name = "send")]
    public int? SendQuery { get; set; }

    /// <summary>
    /// The letter query id already acted on, so a repeated OnParametersSet with the same id does
    /// not aim Merge again, while a different id does.
    /// </summary>
    private int? _letterTaken;

    /// <summary>The letter that the Merge tab should print, when one was asked for</summary>
    [SupplyParameterFromQuery(Name = "letter")]
    public int? LetterQuery { get; set; }

    /// <summary>The intent that was handed on the address bar, taken once</summary>
    [SupplyParameterFromQuery(Name = "do")]
    public string? DoQuery { get; set; }

    /// <summary>
    /// Set once an intent from the do query has been carried out and never cleared, so the intent
    /// runs at most once per page instance; it also gates StartNew on the Broadcasts pane.
    /// </summary>
    private bool _doTaken;

    /// <summary>
    /// Cascaded by an enclosing component and may be absent, in which case nothing registers for
    /// refresh calls.
    /// </summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
    /// <summary>
    /// The registration returned by the tracker, released in Dispose.
    /// </summary>
    private FreshnessSource? _freshnessSource;

    public void Dispose() => _freshnessSource?.Dispose();

    /// <summary>
    /// Null until the first summary arrives from memory or the API; rendering shows the loading
    /// state while it is null and no failure is set.
    /// </summary>
    private CommsCentreDto? _centre;

    /// <summary>Why the centre is not here, when there are no counts to show</summary>
    private string? _failure;

    /// <summary>What the last action came to, said above the pane</summary>
    private string? _action;

    /// <summary>The tab on show, null when none is allowed</summary>
    private string? _tab;

    /// <summary>The tabs that have been opened, whose panes are kept</summary>
    private readonly HashSet<string> _visited = new();

    /// <summary>The letter the Merge tab should print</summary>
    private int? _mergeLetter;

    /// <summary>The letter a click asked for, None until one has been asked</summary>
    private int _letterSerial;
    /// <summary>
    /// A new record with a higher serial is built for every request, so asking twice for the same
    /// letter still hands the Letters pane a different value.
    /// </summary>
    private CommsLetterOpen? _letterOpen;

    /// <summary>Advances each time a letter is handed to the Merge tab</summary>
    private int _mergeSerial;

    /// <summary>The group handed to the Merge tab, None until one has been asked</summary>
    private int? _mergeGroup;
    /// <summary>
    /// Bumped on each UseGroup, so picking the same group twice still reads as a new request to the
    /// Merge pane.
    /// </summary>
    private int _mergeGroupSerial;

    /// <summary>The group a click asked for, None until one has been asked</summary>
    private int _groupOpenSerial;
    /// <summary>
    /// Built the same way as _letterOpen, with its own serial from _groupOpenSerial.
    /// </summary>
    private CommsGroupOpen? _groupOpen;

    /// <summary>Advances each time the Lists tab has changed them</summary>
    private int _groupsVersion;

    /// <summary>Advances each time Letters has changed the letters</summary>
    private int _lettersVersion;

    /// <summary>Advances each time a merge print has written into Sent</summary>
    private int _sentVersion;

    /// <summary>
    /// Captured when each pane renders and used by ExportAsync; each stays null until its tab has
    /// been opened once.
    /// </summary>
    private CommsMergePane? _merge;
    private CommsSentPane? _sent;
    private CommsUndeliverablePane? _undeliverable;

    /// <summary>
    /// Empty before the centre loads; otherwise one bar tab per tab the rules allow, each carrying
    /// the count the rules read from the summary.
    /// </summary>
    private IReadOnlyList<DsTabBar.Tab> StripTabs
        => _centre == null
            ? new List<DsTabBar.Tab>()
            : CommsCentreRules.For(_centre.Viewer, _modules)
                .Select(t => new DsTabBar.Tab(t.Key, t.Label, CommsCentreRules.Count(t.Key, _centre), t.Glyph)).ToList();

    /// <summary>Shows the pane of the open tab and hides the others</summary>
    private string Show(string tab) => tab == _tab ? "flex" : "none";

    /// <summary>
    /// Written by hand, so each sequence number is a fixed constant; every branch keeps its own
    /// range so the renderer can diff the same parts across renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "centre dhost cm");

        builder.OpenComponent<DsCentreHeader>(2);
        builder.AddComponentParameter(3, "Icon", "email");
        builder.AddComponentParameter(4, "Title", "Communications");
        // The meta line is worked out against today's date from NzClock, and is left out until the
        // summary has loaded.
        builder.AddComponentParameter(5, "Meta", _centre != null ? CommsCentreRules.MetaLine(_centre, NzClock.Today) : null);
        builder.AddAttribute(6, "Actions", (RenderFragment)(actions =>
        {
            // The export menu is offered only once the summary exists and the rules allow export
            // from the open tab.
            if (_centre != null && CommsCentreRules.CanExport(_tab))
            {
                actions.OpenComponent<DsExportMenu>(7);
                actions.AddComponentParameter(8, "Fallback", TabExport);
                actions.CloseComponent();
            }
        }));
        builder.CloseComponent();

        CommsCentreDto? centre = _centre;
        // The bar appears only when two or more tabs are allowed; with a single tab the pane shows
        // with no bar at all.
        if (centre != null && CommsCentreRules.For(centre.Viewer, _modules).Count > 1)
        {
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "centre-strip");
            // A null value leaves the attribute off the element, so data-attn appears only when
            // the rules' warning check holds.
            builder.AddAttribute(11, "data-attn", CommsCentreRules.Warn(centre) ? "1" : null);
            builder.OpenComponent<DsTabBar>(12);
            builder.AddComponentParameter(13, "Label", "Communications centre");
            builder.AddComponentParameter(14, "Tabs", StripTabs);
            builder.AddComponentParameter(15, "Value", _tab);
            builder.AddComponentParameter(16, "ValueChanged", EventCallback.Factory.Create<string>(this, SetTab));
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "centre-body");

        // Checked in order: a failure first, then the loading state, then the no-tab message, and
        // only then the panes.
        if (_failure is { } failure)
        {
            builder.OpenComponent<DsStateInlineError>(19);
            builder.AddComponentParameter(20, "Title", "Communications did not load");
            builder.AddComponentParameter(21, "Message", failure);
            builder.AddAttribute(22, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(23, "button");
                content.AddAttribute(24, "class", "pctl");
                content.AddAttribute(25, "type", "button");
                // Try again calls LoadAsync, which clears the failure before it reads again.
                content.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
                content.AddContent(27, "Try again");
                content.CloseElement();
            }));
            builder.CloseComponent();
        }
        else if (_centre == null)
        {
            builder.OpenComponent<DsStateLoading>(28);
            builder.AddComponentParameter(29, "Label", "Loading Communications");
            builder.CloseComponent();
        }
        else if (_tab == null)
        {
            // Shown when the summary loaded but no tab is allowed for this viewer and module set.
            builder.AddMarkupContent(30, "<div class=\"cm-none\" role=\"status\"><b>Nothing here is yours to use</b>\n                <span>Communications opens with a tool your position is given: mail merge, letters, broadcasts, or what was sent.</span></div>");
        }
        else
        {
            // The outcome of the last action or reload failure sits above whichever pane is on
            // show, until a tab change or export clears it.
            if (_action is { } action)
            {
                builder.OpenElement(31, "div");
                builder.AddAttribute(32, "class", "cm-action");
                builder.AddAttribute(33, "role", "status");
                builder.AddContent(34, action);
                builder.CloseElement();
            }

            // Each pane is built only after its tab has been opened and is then kept in the tree,
            // hidden by Show when another tab is open, so its inputs and loaded lists survive
            // switching away.
            if (_visited.Contains("merge"))
            {
                builder.OpenElement(35, "div");
                builder.AddAttribute(36, "class", "centre-pane cm-pane");
                builder.AddAttribute(37, "style", "display:" + Show("merge"));
                builder.OpenComponent<CommsMergePane>(38);
                builder.AddComponentParameter(39, "Viewer", _centre.Viewer);
                builder.AddComponentParameter(40, "Sending", _centre.Sending);
                builder.AddComponentParameter(41, "LetterId", _mergeLetter);
                builder.AddComponentParameter(42, "LetterSerial", _mergeSerial);
                builder.AddComponentParameter(43, "GroupId", _mergeGroup);
                builder.AddComponentParameter(44, "GroupSerial", _mergeGroupSerial);
                builder.AddComponentParameter(45, "GroupsVersion", _groupsVersion);
                builder.AddComponentParameter(46, "LettersVersion", _lettersVersion);
                // These callbacks let Merge send the user to Letters, Sent or Lists through the
                // page.
                builder.AddComponentParameter(47, "OnEditLetter", EventCallback.Factory.Create<int?>(this, EditLetter));
                builder.AddComponentParameter(48, "OnOpenSent", EventCallback.Factory.Create(this, OpenSent));
                builder.AddComponentParameter(49, "OnOpenGroups", EventCallback.Factory.Create<int?>(this, OpenGroups));
                // The reference is what ExportAsync asks for the Merge tab's rows.
                builder.AddComponentReferenceCapture(50, pane => _merge = (CommsMergePane)pane);
                builder.CloseComponent();
                builder.CloseElement();
            }

            if (_visited.Contains("letters"))
            {
                builder.OpenElement(51, "div");
                builder.AddAttribute(52, "class", "centre-pane cm-pane");
                builder.AddAttribute(53, "style", "display:" + Show("letters"));
                builder.OpenComponent<CommsLettersPane>(54);
                builder.AddComponentParameter(55, "Viewer", _centre.Viewer);
                builder.AddComponentParameter(56, "OpenRequest", _letterOpen);
                builder.AddComponentParameter(57, "OnUse", EventCallback.Factory.Create<int>(this, UseLetter));
                builder.AddComponentParameter(58, "OnChanged", EventCallback.Factory.Create(this, LettersChangedAsync));
                builder.CloseComponent();
                builder.CloseElement();
            }

            if (_visited.Contains("groups"))
            {
                builder.OpenElement(59, "div");
                builder.AddAttribute(60, "class", "centre-pane cm-pane");
                builder.AddAttribute(61, "style", "display:" + Show("groups"));
                builder.OpenComponent<CommsGroupsPane>(62);
                builder.AddComponentParameter(63, "Viewer", _centre.Viewer);
                builder.AddComponentParameter(64, "OpenRequest", _groupOpen);
                builder.AddComponentParameter(65, "OnUse", EventCallback.Factory.Create<int>(this, UseGroup));
                builder.AddComponentParameter(66, "OnChanged", EventCallback.Factory.Create(this, GroupsChangedAsync));
                builder.CloseComponent();
                builder.CloseElement();
            }

            if (_visited.Contains("broadcasts"))
            {
                builder.OpenElement(67, "div");
                builder.AddAttribute(68, "class", "centre-pane cm-pane");
                builder.AddAttribute(69, "style", "display:" + Show("broadcasts"));
                builder.OpenComponent<CommsBroadcastsPane>(70);
                builder.AddComponentParameter(71, "Viewer", _centre.Viewer);
                builder.AddComponentParameter(72, "OnChanged", EventCallback.Factory.Create(this, ReloadCountsAsync));
                // True only once the do intent was taken and was new-broadcast, and it stays true
                // after that because _doTaken is never reset.
                builder.AddComponentParameter(73, "StartNew", _doTaken && DoQuery == "new-broadcast");
                builder.CloseComponent();
                builder.CloseElement();
            }

            if (_visited.Contains("sent"))
            {
                builder.OpenElement(74, "div");
                builder.AddAttribute(75, "class", "centre-pane cm-pane");
                builder.AddAttribute(76, "style", "display:" + Show("sent"));
                builder.OpenComponent<CommsSentPane>(77);
                builder.AddComponentParameter(78, "Version", _sentVersion);
                // The send id from the address is passed through unchanged on every render.
                builder.AddComponentParameter(79, "OpenSend", SendQuery);
                builder.AddComponentReferenceCapture(80, pane => _sent = (CommsSentPane)pane);
                builder.CloseComponent();
                builder.CloseElement();
            }

            if (_visited.Contains("undeliverable"))
            {
                builder.OpenElement(81, "div");
                builder.AddAttribute(82, "class", "centre-pane cm-pane");
                builder.AddAttribute(83, "style", "display:" + Show("undeliverable"));
                builder.OpenComponent<CommsUndeliverablePane>(84);
                // Undeliverable shares the Sent version, so one merge print bumps both panes.
                builder.AddComponentParameter(85, "Version", _sentVersion);
                builder.AddComponentParameter(86, "OnChanged", EventCallback.Factory.Create(this, ReloadCountsAsync));
                builder.AddComponentReferenceCapture(87, pane => _undeliverable = (CommsUndeliverablePane)pane);
                builder.CloseComponent();
                builder.CloseElement();
            }
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // With no signed-in account the page sends the user home and loads nothing.
        if (!Auth.UserAccountId.HasValue) { Nav.NavigateTo("/"); return; }

        // The ??= keeps this to a single registration even if initialisation runs again.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);

        // If permissions cannot be read, _modules stays ModuleSet.Everything and only the viewer's
        // rights narrow the tabs.
        try { _modules = ModuleSurfaces.SetOf(await Api.GetCurrentUserPermissionsAsync()); }
        catch (System.Exception) { /* not answered: the strip keeps every module */ }

        await LoadAsync();
    }

    protected override void OnParametersSet()
    {
        // A tab query is ignored until the summary exists, because Pick needs the viewer; Take
        // applies it on the first load instead.
        if (_centre != null && !string.IsNullOrEmpty(TabQuery))
        {
            string? chosen = CommsCentreRules.Pick(_centre.Viewer, TabQuery, _modules);
            // Pick may refuse the query by returning null, and reopening the tab already on show
            // is skipped.
            if (chosen != null && chosen != _tab) Open(chosen);
        }

        TakeLetterQuery();
    }

    /// <summary>Aims the Merge tab at the letter a deep link asked for</summary>
    private void TakeLetterQuery()
    {
        // Only a viewer who can merge has the letter query applied; otherwise it is left untaken
        // and checked again on a later call.
        if (_centre?.Viewer?.CanMerge != true) return;
        if (LetterQuery is not { } id || id == _letterTaken) return;

        _letterTaken = id;

        _mergeLetter = id;
        // Bumping the serial marks this as a fresh request even if Merge was already on this
        // letter id from an earlier click.
        _mergeSerial++;
        Open("merge");
    }

    /// <summary>Reloads the centre when the freshness tracker asks for it</summary>
    private async Task RefreshForPillAsync()
    {
        // InvokeAsync runs the re-render through the component's dispatcher after the reload
        // completes.
        await LoadAsync();
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Shows a kept copy first when nothing is on show, then reads the API. With a kept copy shown,
    /// an API failure is swallowed and the kept copy stays. With nothing shown, the failure becomes
    /// the error state. If a summary was already on show, the failure goes into the action line.
    /// </summary>
    private async Task LoadAsync()
    {
        _failure = null;
        bool fromMemory = false;

        // Memory is read only before anything is shown, so reloads never step back to an older
        // kept copy.
        if (_centre == null)
        {
            CommsCentreDto? kept = Last.Get<CommsCentreDto>("comms.centre");
            if (kept != null) { fromMemory = true; Take(kept); }
        }

        try
        {
            CommsCentreDto centre = await Api.GetCommsCentreAsync();
            Last.Keep("comms.centre", centre);
            Take(centre);
            // Tells the freshness tracker a fresh read succeeded; kept copies and failed reads do
            // not.
            _freshnessSource?.Loaded();
        }
        catch (System.Exception) when (fromMemory)
        {
        }
        catch (System.Exception ex)
        {
            // The error state needs an empty centre; with a summary on screen the message is shown
            // above the pane instead.
            if (_centre == null) _failure = ex.ToUserMessage();
            else _action = ex.ToUserMessage();
        }
    }

    /// <summary>
    /// Installs a summary and re-runs the tab and query checks against the viewer it carries.
    /// </summary>
    private void Take(CommsCentreDto centre)
    {
        _centre = centre;

        // When the open tab is no longer one the viewer may use, pick again.
        if (_tab == null || CommsCentreRules.For(_centre.Viewer, _modules).All(t => t.Key != _tab))
        {
            // A fresh pick prefers the tab query when the rules allow it; when nothing is allowed,
            // _tab becomes null and the no-tab message shows.
            string? chosen = CommsCentreRules.Pick(_centre.Viewer, TabQuery, _modules);
            if (chosen != null) Open(chosen);
            else _tab = null;
        }

        // Both query handlers run after the tab pick, so a letter or do request can override the
        // tab just chosen.
        TakeLetterQuery();
        TakeDoQuery();
    }

    /// <summary>
    /// Carries out the one thing the address asked for, once
    /// </summary>
    private void TakeDoQuery()
    {
        // Runs at most once, and only after a summary exists to check rights against.
        if (_doTaken || _centre == null) return;

        if (DoQuery == "new-letter" && _centre.Viewer.CanWriteLetters)
        {
            _doTaken = true;
            // A new letter is asked for with no letter id and false as the third value, where
            // EditLetter passes true.
            _letterOpen = new CommsLetterOpen(++_letterSerial, null, false);
            Open("letters");
            return;
        }

        if (DoQuery == "new-broadcast" && CommsCentreRules.CanBroadcast(_centre.Viewer))
        {
            _doTaken = true;
            Open("broadcasts");
        }
    }

    /// <summary>
    /// Swaps in a fresh summary without Take, so the open tab is not re-picked; any failure is
    /// dropped and the old summary stays.
    /// </summary>
    private async Task ReloadCountsAsync()
    {
        try
        {
            _centre = await Api.GetCommsCentreAsync();
            Last.Keep("comms.centre", _centre);
        }
        catch (System.Exception) { }
    }

    private void Open(string tab)
    {
        // Adding to _visited is what makes BuildRenderTree build the pane and keep it afterwards.
        _tab = tab;
        _visited.Add(tab);
    }

    private async Task SetTab(string key)
    {
        // Reported before Open, while _tab still names the tab being left.
        NavigationTracker.TabShown(Provider, "/comms", _tab, key);

        Open(key);
        // A tab change clears the last action message before counts reload.
        _action = null;

        await ReloadCountsAsync();
    }

    /// <summary>Opens Letters on the letter a row click asked to change</summary>
    private void EditLetter(int? letterId)
    {
        // Only a viewer who can write letters can edit one; otherwise the click does nothing.
        if (_centre?.Viewer?.CanWriteLetters != true) return;

        _letterOpen = new CommsLetterOpen(++_letterSerial, letterId, true);
        Open("letters");
    }

    /// <summary>Points the merge tab at the letter Letters has just used</summary>
    private async Task UseLetter(int letterId)
    {
        // The letter is handed to Merge even when the viewer cannot merge; only the tab switch
        // needs that right.
        _mergeLetter = letterId;
        _mergeSerial++;

        if (_centre?.Viewer?.CanMerge == true) Open("merge");

        await ReloadCountsAsync();
    }

    /// <summary>Points the merge tab at the group Lists has just used</summary>
    private void UseGroup(int groupId)
    {
        // As in UseLetter, the group is handed on whatever the rights, and only opening Merge is
        // gated.
        _mergeGroup = groupId;
        _mergeGroupSerial++;

        if (_centre?.Viewer?.CanMerge == true) Open("merge");
    }

    /// <summary>Opens Lists on the group a pane asked to change</summary>
    private void OpenGroups(int? groupId)
    {
        // Lists is opened with no rights check here, and a null group id goes into the request as
        // is.
        _groupOpen = new CommsGroupOpen(++_groupOpenSerial, groupId);
        Open("groups");
    }

    /// <summary>Relays a change Lists has made to the Merge tab's pick lists</summary>
    private async Task GroupsChangedAsync()
    {
        // The version bump tells Merge to reload its pick lists before counts are refreshed.
        _groupsVersion++;
        await ReloadCountsAsync();
    }

    /// <summary>Relays a change Letters has made to the Merge tab's letter list</summary>
    private async Task LettersChangedAsync()
    {
        _lettersVersion++;
        await ReloadCountsAsync();
    }

    /// <summary>Opens Sent on the document a merge print has just written into it</summary>
    private async Task OpenSent()
    {
        // The version is bumped even when Sent cannot be shown, so an open Undeliverable pane
        // still sees the change.
        _sentVersion++;
        if (_centre?.Viewer?.CanSeeSent == true) Open("sent");

        await ReloadCountsAsync();
    }

    /// <summary>The open tab's export, for the centre header's menu</summary>
    private DsExportMenu.Item TabExport => new(
        "The list on this tab",
        DsExportMenu.CentreRun(ExportAsync, () => { var a = _action; _action = null; return a; }),
        "CSV file",
        CommsCentreRules.ExportTitle(_tab),
        null,
        false);

    /// <summary>
    /// Returns true only when a file was handed to the opener. Every refusal or error leaves its
    /// reason in _action, and the menu reads and clears that through the callback in TabExport.
    /// </summary>
    private async Task<bool> ExportAsync()
    {
        _action = null;

        // One exporter per tab, built off the pane already open.
        if (_tab == null) return false;
        // Merge and Undeliverable use their own panes, and every other key, sent included, goes to
        // the Sent pane.
        var export = _tab switch
        {
            "merge" => _merge?.BuildExport(),
            "undeliverable" => _undeliverable?.BuildExport(),
            _ => _sent?.BuildExport()
        };
        // Null when the matching pane has never rendered or its BuildExport gave nothing.
        if (export == null)
        {
            _action = "That tab has not finished loading, so there is nothing to write yet.";
            return false;
        }

        // An empty export writes no file and reports the tab-specific nothing line instead.
        if (export.RowCount == 0)
        {
            _action = CommsExport.NothingLine(_tab);
            return false;
        }

        try
        {
            // The file name is built from the export and the local time of the click.
            var name = CsvWriter.FileName(export, System.DateTime.Now);
            await Files.OpenAsync(name, "text/csv", CsvWriter.ToBytes(export));
            _action = CommsExport.DoneLine(name, export.RowCount);
            return true;
        }
        catch (System.Exception ex)
        {
            // Opener and writer failures are turned into a message for the action line rather than
            // thrown.
            _action = "The export could not be written: " + ex.ToUserMessage();
            return false;
        }
    }
}
