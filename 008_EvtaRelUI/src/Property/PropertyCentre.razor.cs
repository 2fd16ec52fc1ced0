using Raldalio.Application.DTOs.Property;
using Raldalio.Client;
using Raldalio.Client.Export;
using Raldalio.Client.Modules;
using Raldalio.Client.Property;
using Raldalio.Core.Modules;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;
using EvtaRel.UI.Property.Drawer;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Linq;

namespace EvtaRel.UI.Property;

/// <summary>
/// The Property centre — the whole worklist on one surface, answering one
/// question: what do we hold, where is it, and what is due back.
///
/// The tabs change only the FILTER; every tab reads the one index already in
/// hand. Book/Return/Issue/Transfer are the drawer's, not the centre's.
/// </summary>
[Route("/property")]
[Layout(typeof(Shell.AppLayout))]
public class PropertyCentre : ComponentBase, IDisposable
{
    // ---------------------------------------------------------------------
    // URL — the tab rides the URL so a reload, a back press and a pasted
    // link all mean the same thing. Office is deliberately NOT in it: it
    // defaults to the operator's own.
    // ---------------------------------------------------------------------

    [SupplyParameterFromQuery(Name = "tab")] public string? TabQuery { get; set; }

    /// <summary>Opens that item's drawer.</summary>
    [SupplyParameterFromQuery(Name = "item")] public int? ItemQuery { get; set; }

    /// <summary>"return" opens the item's drawer already on its Return lane.</summary>
    [SupplyParameterFromQuery(Name = "act")] public string? ActQuery { get; set; }

    /// <summary>Opens the holder's drawer: /property?holder=N.</summary>
    [SupplyParameterFromQuery(Name = "holder")] public int? HolderQuery { get; set; }

    /// <summary>Opens one issue's drawer: /property?issue=N.</summary>
    [SupplyParameterFromQuery(Name = "issue")] public int? IssueQuery { get; set; }

    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    // ---------------------------------------------------------------------
    // State
    // ---------------------------------------------------------------------

    private FreshnessSource? _freshnessSource;
    private PropertyIndex? _index;
    private List<PropertyBookingDto> _bookings = new();
    private string? _failure;
    private string? _action;

    private string _tab = "all";
    private string _query = "";
    private bool _tidy;
    private bool _closed;
    private PropFrame? _drawer;

    // Office defaults to the viewer's.
    private int? _officeId;
    // The last kind picked — the one "New item" opens on.
    private int? _kindId;
    private bool _officeSet;
    /// <summary>The holders lens's location question, once the operator has
    /// picked one there; until then the view's own memory answers.</summary>
    private int? _carsOfficeId;
    private bool _carsOfficeSet;
    private string? _appliedLink;
    private ModuleSet _modules = ModuleSet.Everything;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "centre dhost pp");

        builder.OpenComponent<DsCentreHeader>(2);
        builder.AddComponentParameter(3, "Icon", "box");
        builder.AddComponentParameter(4, "Title", "Property");
        builder.AddComponentParameter(5, "Meta", PropertyTabs.MetaLine(_index));
        builder.AddComponentParameter(6, "Actions", (RenderFragment)(actions =>
        {
            // The export shows only on list tabs for viewers who can see items, and never in Tidy
            // up.
            if (_index is { } exportIndex && exportIndex.Viewer.CanView && IsList && !_tidy)
            {
                actions.OpenComponent<DsExportMenu>(7);
                actions.AddComponentParameter(8, "Fallback", TabExport);
                actions.CloseComponent();
            }
            if (_index is { } primaryIndex && !_tidy
                && PropertyTabs.Primary(_tab, primaryIndex.Viewer) is { } primary)
            {
                actions.OpenComponent<DsButtonPrimary>(9);
                actions.AddComponentParameter(10, "Size", "band");
                actions.AddComponentParameter(11, "Label", primary);
                actions.AddComponentParameter(12, "OnClick", EventCallback.Factory.Create(this, RunPrimary));
                actions.CloseComponent();
            }
        }));
        builder.CloseComponent();

        // A strip with a single tab would have nothing to switch to, so it appears only when the
        // viewer holds two or more.
        if (_index is { } stripIndex && PropertyTabs.For(stripIndex.Viewer, _modules).Count > 1 && !_tidy)
        {
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "centre-strip");
            builder.AddAttribute(15, "data-attn", AttentionCount(stripIndex) > 0 ? "1" : null);
            builder.OpenComponent<DsTabBar>(16);
            builder.AddComponentParameter(17, "Label", "Property centre");
            builder.AddComponentParameter(18, "Tabs", StripTabs);
            builder.AddComponentParameter(19, "Value", _tab);
            builder.AddComponentParameter(20, "ValueChanged", EventCallback.Factory.Create<string>(this, SetTab));
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "centre-body");
        if (_failure is { } failure)
        {
            builder.OpenComponent<DsStateInlineError>(23);
            builder.AddComponentParameter(24, "Title", "The Property centre did not load");
            builder.AddComponentParameter(25, "Message", failure);
            builder.AddComponentParameter(26, "ChildContent", (RenderFragment)(retry =>
            {
                retry.OpenElement(27, "button");
                retry.AddAttribute(28, "class", "pctl");
                retry.AddAttribute(29, "type", "button");
                retry.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
                retry.AddContent(31, "Try again");
                retry.CloseElement();
            }));
            builder.CloseComponent();
        }
        else if (_index is null)
        {
            builder.OpenComponent<DsStateLoading>(32);
            builder.AddComponentParameter(33, "Label", "Loading the property");
            builder.CloseComponent();
        }
        else if (_tidy)
        {
            builder.OpenComponent<PropertyTidyPane>(34);
            builder.AddComponentParameter(35, "Offices", _index.Offices);
            builder.AddComponentParameter(36, "OnBack", EventCallback.Factory.Create(this, () => _tidy = false));
            builder.AddComponentParameter(37, "OnChanged", EventCallback.Factory.Create(this, LoadAsync));
            builder.CloseComponent();
        }
        else
        {
            if (_action is { } action)
            {
                builder.OpenElement(38, "div");
                builder.AddAttribute(39, "class", "pp-action");
                builder.AddAttribute(40, "role", "status");
                builder.AddContent(41, action);
                builder.CloseElement();
            }

            // The tidy banner appears only for viewers who can change items and only while jobs
            // remain.
            if (_index.Viewer.CanChange && _index.Centre.TidyJobsLeft > 0)
            {
                builder.OpenElement(42, "div");
                builder.AddAttribute(43, "class", "pp-tidy");
                builder.OpenElement(44, "span");
                builder.AddAttribute(45, "class", "pp-tidy-t");
                builder.AddMarkupContent(46, "<b>Tidy up property</b>");
                builder.OpenElement(47, "span");
                builder.AddAttribute(48, "class", "pp-k");
                builder.AddContent(49, _index.Centre.TidyLine);
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(51, "button");
                builder.AddAttribute(52, "type", "button");
                builder.AddAttribute(53, "class", "pp-btn");
                builder.AddAttribute(54, "data-t", "accent");
                builder.AddAttribute(55, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _tidy = true));
                builder.AddContent(56, "Open Tidy up");
                builder.CloseElement();
                builder.CloseElement();
            }

            if (IsList)
            {
                builder.OpenComponent<PropertyListPane>(57);
                builder.AddComponentParameter(58, "BarToggles", ClosedToggle);
                builder.AddComponentParameter(59, "Index", _index);
                builder.AddComponentParameter(60, "Tab", _tab);
                builder.AddComponentParameter(61, "Lens", Lens);
                builder.AddComponentParameter(62, "OnOpen", EventCallback.Factory.Create<PropFrame>(this, Open));
                builder.AddComponentParameter(63, "OnSearch", EventCallback.Factory.Create<string>(this, q => _query = q));
                builder.AddComponentParameter(64, "Kinds", PropertyKindBar.Build(_index, _tab, Lens));
                builder.AddComponentParameter(65, "OnPickKind", EventCallback.Factory.Create<int?>(this, PickKind));
                builder.AddComponentParameter(66, "OnAddKind", _index.Viewer.CanChange
                    ? EventCallback.Factory.Create(this, AddKind)
                    : (EventCallback?)null);
                builder.AddComponentParameter(67, "BarExtras", BarExtras);
                builder.AddComponentParameter(68, "BarNote", BarNote);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<PropertyCarsPane>(69);
                builder.AddComponentParameter(70, "Index", _index);
                builder.AddComponentParameter(71, "Bookings", (IReadOnlyList<PropertyBookingDto>)_bookings);
                builder.AddComponentParameter(72, "OnBookingsRead", EventCallback.Factory.Create<List<PropertyBookingDto>>(this, MergeBookings));
                builder.AddComponentParameter(73, "OnOpen", EventCallback.Factory.Create<PropFrame>(this, Open));
                builder.AddComponentParameter(74, "OnOfficeChanged", EventCallback.Factory.Create<int?>(this, CarsOfficeChanged));
                builder.CloseComponent();
            }
        }
        builder.CloseElement();

        if (_index is not null)
        {
            builder.OpenComponent<PropertyDrawer>(75);
            builder.AddComponentParameter(76, "Index", _index);
            builder.AddComponentParameter(77, "Bookings", (IReadOnlyList<PropertyBookingDto>)_bookings);
            builder.AddComponentParameter(78, "Base", _drawer);
            builder.AddComponentParameter(79, "OnClose", EventCallback.Factory.Create(this, () => _drawer = null));
            builder.AddComponentParameter(80, "OnChanged", EventCallback.Factory.Create(this, LoadAsync));
            builder.CloseComponent();
        }
        builder.CloseElement();
    }

    private IReadOnlyList<DsTabBar.Tab> StripTabs
    {
        get
        {
            // FOR THE VIEWER — the tabs are the surfaces it may drive, and a
            // band counts what it would SHOW, so both answer "what can I do".
            if (_index is not { } idx) return Array.Empty<DsTabBar.Tab>();
            // Kind is left out (null) so every tab's count is over all kinds, while the list below
            // is narrowed by the picked kind through Lens.
            var lens = new PropertyLens(_officeId, _query, null, _closed);
            return PropertyTabs.For(idx.Viewer, _modules)
                .Select(t => new DsTabBar.Tab(
                    t.Key, t.Label, Count(t.Key, idx, lens.BaseFor(t.Key, idx)), t.Glyph))
                .ToList();
        }
    }

    /// <summary>What each band should show — keyed, so every tab names its own
    /// count instead of inheriting the last one's. Held against the same base
    /// each tab's own list filters, so the numeral is always the list's length.</summary>
    private string Count(string tab, PropertyIndex idx, List<PropertyItemRowDto> baseItems)
    {
        // The cars count uses the same office the cars pane shows: the saved view until the
        // operator picks, then that pick. It ignores the list's office, search and closed filters.
        if (tab == "cars")
            return idx.Live.Count(i => idx.IsPoolCar(i)
                && PropertyCarViews.Shows(i, CarsOffice(idx)))
                .ToString("N0");
        return PropertyLens.CountFor(tab, idx, baseItems).ToString("N0");
    }

    /// <summary>The band's count has to agree with the list under it. Until the
    /// operator picks a location on the holders lens, the view's saved reading
    /// answers, seeded with the viewer's own office.</summary>
    private int? CarsOffice(PropertyIndex idx)
    {
        // Once the operator has picked, that choice wins even when it is null, meaning all
        // offices; the flag tells that null apart from "not yet picked".
        if (_carsOfficeSet) return _carsOfficeId;
        // The saved reading is checked against the viewer's office and the offices the index
        // knows.
        var view = PropertyCarViews.Read(Views?.Reading("property.cars"),
            idx.Viewer.OfficeId,
            idx.Offices.Select(o => o.Id));
        return view.OfficeId;
    }

    private GridViewStates? Views => Provider.GetService(typeof(GridViewStates)) as GridViewStates;

    /// <summary>The location the operator picked on the holders lens.</summary>
    private void CarsOfficeChanged(int? officeId)
    {
        _carsOfficeId = officeId;
        _carsOfficeSet = true;
    }

    /// <summary>The attention flag on the tab strip, counted on the criteria,
    /// office included.</summary>
    private int AttentionCount(PropertyIndex idx) =>
        PropertyLens.AttentionFor(idx, new PropertyLens(_officeId, _query, null, false).Base(idx)).Count;

    protected override async Task OnInitializedAsync()
    {
        // Without a signed-in account the page goes home before any API call or freshness
        // registration.
        if (Auth.UserAccountId is null)
        {
            Nav.NavigateTo("/");
            return;
        }

        // Registered once per instance; ??= stops a second registration if initialisation runs
        // again, and Dispose releases it.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);

        // The tabs are the surfaces the viewer holds.
        try { _modules = ModuleSurfaces.SetOf(await Api.GetCurrentUserPermissionsAsync()); }
        catch (Exception) { /* fail open — show every tab the data allows */ }
        await LoadAsync();
        // When the load failed there is no index to pick a tab or apply a link against; the error
        // state shows and the retry runs LoadAsync only.
        if (_index is null) return;
        // The tab is resolved from the query only here, once. After that it changes through
        // SetTab, so a refresh keeps the operator's current tab.
        _tab = PropertyTabs.Pick(_index.Viewer, TabQuery, _modules);
        ApplyLink(_index);
    }

    /// <summary>A sibling's pill asked for a different item.</summary>
    protected override void OnParametersSet()
    {
        if (_index is not null) ApplyLink(_index);
    }

    private void ApplyLink(PropertyIndex idx)
    {
        // The four link parameters are folded into one key so a link is applied once. Re-rendering
        // with the same query leaves the drawer alone, including after the operator has closed it.
        var key = $"{ItemQuery}|{ActQuery}|{HolderQuery}|{IssueQuery}";
        if (key == _appliedLink) return;
        _appliedLink = key;
        // Only one drawer opens, in this order: item, then holder, then issue. "act=return" needs
        // CanChange; without it the plain item drawer opens.
        if (ItemQuery is { } item)
            _drawer = new PropFrame(ActQuery == "return" && idx.Viewer.CanChange
                ? "return" : "item", item);
        else if (HolderQuery is { } holder && idx.Viewer.CanView)
            _drawer = new PropFrame("holder", Holder: holder);
        else if (IssueQuery is { } issue && idx.Viewer.CanChange)
            _drawer = new PropFrame("issue", null, issue);
    }

    public void Dispose() => _freshnessSource?.Dispose();

    /// Refresh the data for a sibling's change WITHOUT navigating — this
    /// component instance is reused across tab clicks, so a plain reload would
    /// snap the tab back to the URL's and discard the operator's filter.
    private async Task RefreshForPillAsync()
    {
        await LoadAsync();
        await InvokeAsync(StateHasChanged);
    }

    // ---------------------------------------------------------------------
    // The data
    // ---------------------------------------------------------------------

    private async Task LoadAsync()
    {
        _failure = null;
        try
        {
            // Both reads in flight at once.
            var today = NzClock.Today;
            // Both calls are started before either is awaited, so the two requests overlap;
            // awaiting each on its own line would run them one after the other.
            var centreTask = Api.GetPropertyCentreAsync();
            // The read spans 60 days: thirty back from today and twenty-nine ahead, so today
            // itself is the thirtieth day of the forward half. Bookings outside it reach the list
            // only through OnBookingsRead.
            var bookingsTask = Api.GetPropertyBookingsAsync(today.AddDays(-30), today.AddDays(29));
            var centre = await centreTask;
            var read = await bookingsTask;
            // The index is rebuilt only after both reads succeed, so a failure in either leaves
            // the previous index and bookings in place.
            _index = new PropertyIndex(centre, today);
            // A full load replaces the bookings outright, so a booking removed on the server drops
            // out here; a lens read merges into the set instead.
            MergeBookings(read, replace: true);
            _freshnessSource?.Loaded();
            // The office is seeded from the viewer only on the first successful load. Later
            // reloads keep whatever the operator picked, including "All offices" (null).
            if (!_officeSet) { _officeId = centre.Viewer.OfficeId; _officeSet = true; }
            // A kind deleted since the last load is forgotten, so "New item" and "Edit this kind"
            // never point at a kind the index no longer holds.
            if (_kindId is not null && _index.Kind(_kindId.Value) is null) _kindId = null;
        }
        catch (Exception ex)
        {
            // With nothing loaded yet the whole body becomes the error with its retry; once an
            // index exists, a failed reload keeps the list and only the status line carries the
            // message.
            if (_index is null) _failure = ex.ToUserMessage();
            else _action = ex.ToUserMessage();
        }
    }

    private void MergeBookings(List<PropertyBookingDto> read) => MergeBookings(read, false);

    /// <summary>Bookings keyed by id, the newest read winning, kept in start order.</summary>
    private void MergeBookings(List<PropertyBookingDto> read, bool replace)
    {
        // On a merge, existing bookings are keyed by id first so a later read overwrites the same
        // id rather than adding it twice. ToDictionary would throw if _bookings ever held a
        // duplicate id.
        var byId = replace
            ? new Dictionary<int, PropertyBookingDto>()
            : _bookings.ToDictionary(b => b.Id);
        foreach (var booking in read)
            byId[booking.Id] = booking;
        // Output is always ordered by Start, whichever read supplied each booking.
        _bookings = byId.Values.OrderBy(b => b.Start).ToList();
    }

    // ---------------------------------------------------------------------
    // The band
    // ---------------------------------------------------------------------

    /// <summary>Every tab but the holders lens is a list.</summary>
    private bool IsList => _tab != "cars";

    private IReadOnlyList<GridToggle>? ClosedToggle =>
        _tab == "all" && _query.Trim().Length == 0 && _index is { } i
            && i.Items.Any(PropertyLens.IsClosed)
            ? new[] { new GridToggle("Include lost and disposed", _closed,
                EventCallback.Factory.Create(this, () => _closed = !_closed),
                Lens.ClosedCount(i)) }
            : null;

    /// <summary>The export's view of the band — which is why the toggle and the
    /// download can never disagree about what a list is.</summary>
    private PropertyLens Lens => new(_officeId, _query, _kindId, _closed);
    private RenderFragment BarExtras => extras =>
    {
        extras.OpenElement(82, "label");
        extras.AddAttribute(83, "class", "dsg-psel");
        extras.AddContent(84, "Office");
        extras.OpenElement(85, "select");
        extras.AddAttribute(86, "aria-label", "Office");
        extras.AddAttribute(87, "value", _officeId?.ToString() ?? "");
        extras.AddAttribute(88, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, SetOffice));
        extras.OpenElement(89, "option");
        extras.AddAttribute(90, "value");
        extras.AddContent(91, "All offices");
        extras.CloseElement();
        // BarExtras is passed only on list tabs, after the null check on _index.
        foreach (var o in _index!.Offices)
        {
            extras.OpenElement(92, "option");
            extras.AddAttribute(93, "value", o.Id);
            extras.AddContent(94, o.Name);
            extras.CloseElement();
        }
        extras.CloseElement();
        extras.CloseElement();
        if (CanEditKind)
        {
            extras.OpenElement(95, "button");
            extras.AddAttribute(96, "type", "button");
            extras.AddAttribute(97, "class", "pp-btn");
            extras.AddAttribute(98, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                () => Open(new PropFrame("editKind", KindId: _kindId))));
            extras.AddContent(99, "Edit this kind");
            extras.CloseElement();
        }
    };

    /// <summary>Said once, here, when the list is on the viewer's own office.</summary>
    private string? BarNote => _index is { } i && _officeId is int office && office == i.Viewer.OfficeId
        ? "Starts on your office" : null;

    /// <summary>Players simply do not see a control that would refuse them.</summary>
    private bool CanEditKind
        => _index is { Viewer.CanChange: true } i && _kindId is int k && i.Kind(k) is not null;

    // ---------------------------------------------------------------------
    // Handlers
    // ---------------------------------------------------------------------

    private void SetTab(string key)
    {
        // The tab change is reported before _tab is overwritten, so the tracker gets both the old
        // and the new key.
        NavigationTracker.TabShown(Provider, "/property", _tab, key);
        _tab = key;
        // A status line from the previous tab is cleared so it does not show under the new one.
        _action = null;
    }
    /// <summary>
    /// The empty "All offices" option, or any value that is not an integer, clears the office to
    /// null.
    /// </summary>
    private void SetOffice(ChangeEventArgs e) => _officeId = int.TryParse(e.Value?.ToString(), out var v) ? v : null;
    private void PickKind(int? kindId) => _kindId = kindId;
    private void AddKind() => Open(new PropFrame("addItem", Fresh: true));
    private void Open(PropFrame frame) => _drawer = frame;

    /// <summary>
    /// Cars, and any other key not matched, fall through to a booking; "out" opens an issue, and
    /// "all" or "instore" start a new item on the last picked kind.
    /// </summary>
    private void RunPrimary() =>
        _drawer = _tab switch
        {
            "out" => new PropFrame("issue"),
            "all" or "instore" => new PropFrame("addItem", KindId: _kindId),
            _ => new PropFrame("book"),
        };

    // ---------------------------------------------------------------------
    // Export — the tab the operator is looking at, and its filters, and none
    // else. The file is built from the index already in hand, so it cannot
    // disagree with the list behind it.
    // ---------------------------------------------------------------------

    private DsExportMenu.Item TabExport => new(
        "The list on this tab",
        DsExportMenu.CentreRun(() => ExportAsync(), () => { var a = _action; _action = null; return a; }),
        "CSV file",
        PropertyTabs.ExportTitle(_tab));

    /// <summary>Does the file reach disk, and what the operator is told either way.</summary>
    private async Task<bool> ExportAsync()
    {
        if (_index is not { } idx) return false;
        var export = PropertyExport.Build(idx, _tab, Lens);
        // An empty list produces no file; the operator is told why and false is returned.
        if (export.RowCount == 0)
        {
            _action = "Nothing to export. This list is showing no items.";
            return false;
        }
        try
        {
            // The file name uses the local date, and the file is built from the index in hand
            // without refetching.
            await Files.OpenAsync(CsvWriter.FileName(export, DateTime.Today), "text/csv",
                CsvWriter.ToBytes(export));
            _action = $"Exported {export.RowCount:N0} items — the file has been saved and opened.";
            return true;
        }
        catch (Exception ex) { _action = ex.ToUserMessage(); return false; }
    }

    [Inject] private IServiceProvider Provider { get; set; } = null!;
    [Inject] private IFileOpener Files { get; set; } = null!;
    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    [Inject] private AuthFlow Auth { get; set; } = null!;
}
