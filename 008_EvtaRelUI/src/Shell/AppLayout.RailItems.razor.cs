/*
 * Builds the shell's navigation and opening sequence. CentreItems filters the item pool to the
 * visible centres and overlays live counts. RailItems picks the rail for each mode (ValraNix,
 * one-client or normal), and ShownRail folds the centres into the saved arrangement. The command
 * palette and CurrentKey, which works out the active rail item from the URL, both read RailItems.
 * After the first render, the main window imports shell.js, loads the centres, waits briefly for
 * the first page, and then clears the opening state. Location-change handlers, pop-outs and alert
 * or dock redirects all send their work through InvokeAsync onto the render dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using EvtaRel.UI.Components;
using EvtaRel.UI.ValraNix;
using EvtaRel.UI.Profile;
using EvtaRel.UI.Services;
using EvtaRel.UI.Search;
using EvtaRel.UI.Services.OneClient;
using Raldalio.Application.DTOs.PlatformAdmin;
using Raldalio.Client.ValraNix;
using Raldalio.Client;
using Raldalio.Core;
using Raldalio.Core.Rail;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Shell;

public partial class AppLayout : IAsyncDisposable
{
    /// <summary>
    /// Only the effective width is overridden below ForcedFloorWidth; _width itself is kept, so the
    /// chosen width returns once the window widens again.
    /// </summary>
    private bool FloorInForce => _windowWidth < ForcedFloorWidth;

    // The width actually taken this frame: the chosen width, or compact when window
    // size forces it.
    private string EffectiveWidth => FloorInForce ? Compact : _width;

    /// <summary>
    /// Searches the centres, faults, work and ValraNix items case-insensitively and returns the
    /// first match's label, or null when no key matches. Because _items is searched first, its
    /// label wins if a key appears in more than one list.
    /// </summary>
    public static string? CentreName(string key) => _items.Append(_faultsItem).Append(_workItem).Concat(_valraNixItems)
        .FirstOrDefault(i => string.Equals(i.Key, key, StringComparison.OrdinalIgnoreCase))?.Label;

    private IReadOnlyList<DsShellRail.RailItem> RailItems
    {
        get
        {
            // ValraNix sees only its own items, with no centres or record tabs.
            if (Auth.IsValraNix) return _valraNixItems;
            if (OneClient.IsOn)
            {
                List<DsShellRail.RailItem> oneClient = new(OneClientThreads);
                // Each tab's key is prefixed with OneClientTabKey, the same form CurrentKey builds
                // from OneClient.Tab, so the active tab can be matched. A tab with no glyph gets
                // "document".
                oneClient.AddRange(OneClient.Tabs.Select(t => new DsShellRail.RailItem(OneClientTabKey + t.Key, t.Label, t.Glyph ?? "document", null, null, null, OneClient.ClientName, null, null)));
                return oneClient;
            }
            IReadOnlyList<DsShellRail.RailItem> centre = CentreItems;
            return [.. centre, .. MyRecord.Items];
        }
    }

    private IReadOnlyList<DsShellRail.RailItem> ShownRail
    {
        get
        {
            // One-client mode, phone layout, an offline sitting, ValraNix and the time before
            // visible centres arrive all show the rail in its plain order, with no saved
            // arrangement applied.
            if (OneClient.IsOn || !CanArrange) return RailItems;
            IReadOnlyList<DsShellRail.RailItem> centre = CentreItems;
            // Centre keys must be unique, or ToDictionary throws.
            Dictionary<string, DsShellRail.RailItem> byKey = centre.ToDictionary(i => i.Key, StringComparer.Ordinal);
            List<DsShellRail.RailItem> arranged = [];
            // Arrange receives the centre keys in plain order and must return only those keys; any
            // other key makes the byKey lookup throw.
            foreach (RailSlot slot in Arrangement.Arrange(centre.Select(i => i.Key).ToList()))
            {
                if (!slot.IsGroup)
                {
                    arranged.Add(byKey[slot.Key]);
                    continue;
                }
                List<DsShellRail.RailItem> members = slot.Members.Select(k => byKey[k]).ToList();
                // A group's badge is the sum of its members' counts, with null read as zero. For
                // example, counts 3, null and 2 give 5. A total of 0 becomes null, so no badge
                // shows. The group is toned bad if any member with a positive count is bad.
                int total = members.Sum(m => m.Count.GetValueOrDefault());
                arranged.Add(new DsShellRail.RailItem(slot.GroupId, slot.Name, "layers", total > 0 ? total : null, null,
                    members.Any(m => m.Count > 0 && m.CountTone == "bad") ? "bad" : null, null, null, members));
            }
            // Record items always trail the rail and are never part of the arrangement.
            return [.. arranged, .. MyRecord.Items];
        }
    }

    private bool CanArrange => !Form.IsPhone && !OneClient.IsOn && !Offline.InSitting && _visibleCentres != null && !Auth.IsValraNix;

    private async Task ArrangeRailAsync(DsShellRail.RailArrange ask)
    {
        // The old notice is cleared before awaiting, so it does not linger while the new
        // arrangement is applied.
        _railNotice = null;
        // The centre keys currently shown are passed, so the arrangement is applied to what the
        // user sees.
        string? outcome = await Arrangement.ApplyAsync(Api, ask, [.. CentreItems.Select(i => i.Key)]);
        _railNotice = outcome;
        StateHasChanged();
    }

    /// <summary>
    /// The change may arrive off the render thread; InvokeAsync moves the re-render onto the
    /// dispatcher, and the task is deliberately not awaited.
    /// </summary>
    private void OnArrangementChanged() => _ = InvokeAsync(StateHasChanged);

    private IReadOnlyList<DsShellRail.RailItem> CentreItems
    {
        get
        {
            IReadOnlySet<string>? visible = _visibleCentres;
            // Until the visible centres are known, only "people" is offered.
            IEnumerable<DsShellRail.RailItem> pool = visible != null ? _items.Where(i => visible.Contains(i.Key)) : _items.Where(i => i.Key == "people");
            // The urgent label only appears when there are urgent items. For example, 2 urgent
            // gives "2 urgent", while 0 leaves Urgent null.
            pool = pool.Select(i => i.Key == "to-do-list" ? i with { Count = ToDoListCount.Count, Urgent = ToDoListCount.Urgent.Count > 0 ? $"{ToDoListCount.Urgent.Count} urgent" : null } : i);
            pool = pool.Select(i => i.Key == "mail" ? MailRailCount(i) : i);
            pool = pool.Select(i => i.Key == "forms" ? i with { Count = FormsOwed.Count } : i);
            // The pharmacy count is only set when above zero. A count of 1 reads "1 pharmacy
            // account request waiting", and 3 reads "3 pharmacy account requests waiting".
            pool = pool.Select(i => i.Key == "residential" && PharmacyWaiting.Count is > 0 and var waiting
                ? i with { Count = waiting, CountTitle = waiting == 1 ? "1 pharmacy account request waiting" : $"{waiting} pharmacy account requests waiting" } : i);
            // The work item is hidden while viewing as someone else. Like faults, it is appended
            // after the visible-centre filter, so that filter never removes it.
            if (_hasOwnWork && !ViewAs.IsActive) pool = pool.Append(_workItem);
            // Faults always carry the bad tone, and the live reason becomes the count's title.
            if (_canSeeFaults) pool = pool.Append(_faultsItem with { Count = FaultLive.Count, CountTitle = FaultLive.Reason, CountTone = "bad" });

            return [.. pool];
        }
    }

    private IEnumerable<EvtaRel.UI.Search.SearchPalette.PaletteAction> _paletteActions =>
    [
        .. RailItems
            .Where(i => i.Key != _faultsItem.Key)
            .Select(i => new EvtaRel.UI.Search.SearchPalette.PaletteAction("nav:" + i.Key, "Go to " + i.Label, i.Icon, "/" + i.Key)),
        new("nav:settings", "Go to Settings", "settings", "/settings"),
        new("sheet", "Keyboard shortcuts", "key", ""),
        new("help", "Help for this screen", "help", ""),
        new("feedback", "Send feedback about this screen", "feedback", ""),
        new("lock", "Lock screen", "lock", ""),
        new("signout", "Sign out", "back", "")
    ];

    /// <summary>
    /// Falls back to a fixed product name when the tenant name is null or empty.
    /// </summary>
    private string OpeningLabel => ViewAs.IsActive ? "Opening the view" : string.IsNullOrEmpty(Auth.TenantName) ? "Opening Raldalio" : $"Opening {Auth.TenantName}";

    private async Task OpenShellAsync(bool waitForPage = false)
    {
        // Cleared first so that only a warm-up started during this load is awaited below.
        _warming = null;
        System.Diagnostics.Stopwatch opening = Stopwatch.StartNew();
        try
        {
            await LoadPlatformStaffAsync();
            if (_warming is { } warming) await warming;
            // The first argument is CentreWarmup.Limit less the time already spent. For example, a
            // 3 s limit with 1.2 s elapsed gives 1.8 s.
            if (waitForPage && _opening) await _freshness.WhenFirstLoadedAsync(CentreWarmup.Limit - opening.Elapsed, TimeSpan.FromMilliseconds(300));
        }
        finally
        {
            // Runs even if loading fails, so the opening screen is always dismissed and
            // re-rendered once.
            Last.Opened = true;
            if (_opening)
            {
                _opening = false;
                StateHasChanged();
            }
        }
    }

    private IReadOnlyList<EvtaRel.UI.Search.SearchPalette.PaletteAction> Palette
    {
        get
        {
            if (Auth.IsValraNix) return ValraNixPalette;
            IEnumerable<EvtaRel.UI.Search.SearchPalette.PaletteAction> actions = _paletteActions;
            // Feedback is dropped during an offline sitting.
            if (Offline.InSitting) actions = actions.Where(a => a.Key != "feedback");
            if (_canSeeFaults)
                actions = actions.Append(new EvtaRel.UI.Search.SearchPalette.PaletteAction("nav:" + _faultsItem.Key, "Go to " + _faultsItem.Label, _faultsItem.Icon, "/" + _faultsItem.Key));
            if (_isPlatformStaff)
                actions = actions.Append(new EvtaRel.UI.Search.SearchPalette.PaletteAction("nav:failures", "Go to Failures", "admin", "/platform/failures"));
            // Return and view-as are exclusive: only one of the two is ever offered.
            if (ViewAs.IsActive)
                actions = actions.Append(new EvtaRel.UI.Search.SearchPalette.PaletteAction("act:viewas-stop", "Return to my own account", "admin", ""));
            else if (_canViewAs)
                actions = actions.Append(new EvtaRel.UI.Search.SearchPalette.PaletteAction("act:viewas", "View as a position", "admin", ""));
            return actions.ToList();
        }
    }

    private IReadOnlyList<EvtaRel.UI.Search.SearchPalette.PaletteAction> ValraNixPalette =>
    [
        .. _valraNixItems.Select(i => new EvtaRel.UI.Search.SearchPalette.PaletteAction("nav:" + i.Key, "Go to " + i.Label, i.Icon, "/" + i.Key)),
        new("nav:settings", "Go to Settings", "settings", "/settings"),
        new("lock", "Lock screen", "lock", ""),
        new("signout", "Sign out", "back", ""),
        ..ValraNixShell.Organisations
            .OrderBy(o => o.Name, StringComparer.OrdinalIgnoreCase)
            .Select(o => new EvtaRel.UI.Search.SearchPalette.PaletteAction($"org:{o.TenantId}", o.Name, "building", OrganisationListRules.FindAddress(o.Name))),
    ];

    private string? CurrentKey
    {
        get
        {
            if (Auth.IsValraNix) return ValraNixRailRules.CurrentKey(new Uri(Nav.Uri).AbsolutePath);
            if (OneClient.IsOn)
            {
                if (OneClient.Threads && OneClientState.IsThreads(new Uri(Nav.Uri).AbsolutePath)) return "mail";
                return OneClient.Tab is { } activeTab ? OneClientTabKey + activeTab : null;
            }
            // Trimming both ends makes "/mail/" and "mail" compare alike; the root path maps to
            // "people".
            string path = new Uri(Nav.Uri).AbsolutePath.Trim('/');
            if (path.Length == 0) return "people";
            // The dashboard maps to the phone home item only when that item is on the rail.
            if (string.Equals(path, "me/dashboard", StringComparison.OrdinalIgnoreCase) && RailItems.Any(i => i.Key == PhoneHome)) return PhoneHome;
            // Own-record routes light the profile item only when the record's tabs are not on the
            // rail themselves.
            if (EvtaRel.UI.Profile.MyRecord.IsOwnRoute(path) && !MyRecord.TabsOnRail && RailItems.Contains(EvtaRel.UI.Profile.MyRecord.ProfileItem))
                return EvtaRel.UI.Profile.MyRecord.ProfileItem.Key;
            // The first rail item whose key prefixes the path wins, so "mail/123" selects "mail"
            // and rail order decides ties.
            return RailItems.FirstOrDefault(i => i != EvtaRel.UI.Profile.MyRecord.ProfileItem && path.StartsWith(i.Key, StringComparison.OrdinalIgnoreCase))?.Key;
        }
    }

    /// <summary>
    /// Both calls are not awaited, so navigation is not held up. On phones, each new path also
    /// scrolls the page to the top.
    /// </summary>
    private void OnLocationChangedForTracking(object? sender, LocationChangedEventArgs e) { _ = NavTracker.ArrivedAsync(Nav.ToBaseRelativePath(e.Location)); if (Form.IsPhone) _ = PhoneToTopAsync(e.Location); }
    /// <summary>
    /// In ValraNix, arrivals are recorded as shown without being read.
    /// </summary>
    private void OnLocationChangedInValraNix(object? sender, LocationChangedEventArgs e) => NavTracker.ShownWithoutReading(Nav.ToBaseRelativePath(e.Location));
    private void OnLocationChangedForSteps(object? sender, LocationChangedEventArgs e)
    {
        Steps.Screen(Nav.ToBaseRelativePath(e.Location));
        MessageAlerts.Screen(Nav.ToBaseRelativePath(e.Location));
    }

    private Task OpenFeedbackAsync(EvtaRel.UI.AppFeedback.FeedbackOpening? opening = null) =>
        _feedback?.OpenAsync(opening ?? EvtaRel.UI.AppFeedback.FeedbackOpening.Problem) ?? Task.CompletedTask;

    private async Task PhoneToTopAsync(string location)
    {
        string path = new Uri(location).AbsolutePath;
        // AbsolutePath ignores the query, so query-only changes do not scroll. Before shell.js
        // loads, nothing happens.
        if (path == _phonePath || _shellModule is null) return;
        _phonePath = path;
        try
        {
            await _shellModule.InvokeVoidAsync("scrollPageToTop");
        }
        catch (JSDisconnectedException)
        {
        }
    }

    [CascadingParameter]
    public PopoutWindowContext? Popped { get; set; }

    [CascadingParameter]
    public WindowLifetime? Lifetime { get; set; }

    /// <summary>
    /// A prefix test, so any path under "settings" counts.
    /// </summary>
    private bool OnSettings => new Uri(Nav.Uri).AbsolutePath.Trim('/').StartsWith("settings", StringComparison.OrdinalIgnoreCase);

    private string CurrentIcon => RailItems.FirstOrDefault(i => i.Key == CurrentKey)?.Icon ?? (OnSettings ? "settings" : "chart");

    private string CurrentTitle => RailItems.FirstOrDefault(i => i.Key == CurrentKey)?.Label ?? (OnSettings ? "Settings" : "This page");

    private void PopOutPage()
    {
        // PathAndQuery keeps the query, so the pop-out opens the same view, filters included.
        string here = new Uri(Nav.Uri).PathAndQuery;
        Popout.OpenPage(here, CurrentTitle);
    }

    private string PageHere => new Uri(Nav.Uri).PathAndQuery;

    private void PopOutRailItem(DsShellRail.RailItem item) => Popout.OpenPage("/" + item.Key, item.Label);

    private async Task<ScreenBundle?> OpeningScreenAsync(IReadOnlyCollection<string> parts)
    {
        // An empty request returns null without calling the API. Any failure also yields null, so
        // callers treat it as no bundle.
        if (parts.Count == 0) return null;
        try
        {
            return await Api.GetOpeningScreenAsync(parts);
        }
        catch (Exception)
        {
            return null;
        }
    }

    private static Task FromOpeningAsync(Func<Task> read) => read();

    private async Task ReadOwnWorkAsync()
    {
        try
        {
            bool hasWork = (await Api.GetOwnWorkClientsAsync()).Count > 0;
            // A re-render only happens when the answer changes. A failed call leaves the previous
            // value in place.
            if (hasWork == _hasOwnWork) return;
            _hasOwnWork = hasWork;
            await InvokeAsync(StateHasChanged);
        }
        catch
        {
        }
    }

    private async Task LoadPlatformStaffAsync()
    {
        try
        {
            await LoadCentresAsync();
        }
        finally
        {
            // This sits in finally so the feedback refresh still runs when loading centres fails.
            // The flag is cleared first so it runs once.
            if (_feedbackOwed)
            {
                _feedbackOwed = false;
                _ = FeedbackNew.RefreshAsync(Api, null);
            }
        }
    }

    private async Task LoadValraNixRailAsync()
    {
        // Entering ValraNix resets every staff-side flag and counter, so nothing from a previous
        // staff session leaks into this rail.
        _visibleCentres = _valraNixItems.Select(i => i.Key).ToHashSet(StringComparer.Ordinal);
        _modules = null;
        _modulesUnread = false;
        _canViewAs = _canViewAsPerson = false;
        _demoDoor = false;
        _canSeeFaults = false;
        _isPlatformStaff = false;
        _hasOwnWork = false;
        _feedbackOwed = false;
        OneClient.Clear();
        MyRecord.Clear();
        ToDoListCount.Clear();
        FormsOwed.Clear();
        PharmacyWaiting.Clear();
        MailUnread.Clear();
        Pins.Clear();
        FaultLive.Clear();
        Help.ReachesValraNix();
        Auth.TakeLanding();
        // The ValraNix home redirect runs only in the main window and never in a pop-out.
        if (Popped == null) SendValraNixHomeIfAway();
        try
        {
            // If the platform name cannot be fetched, the rail still renders without it.
            ValraNixShell.Signed((await Api.GetPlatformMeAsync()).Name);
        }
        catch
        {
        }
        StateHasChanged();
    }

    private Task OnWhatsNewRequested() => _whatsNew is not null ? InvokeAsync(_whatsNew.ShowOnDemandAsync) : Task.CompletedTask;

    private void OnNavigateRequested(string route) => _ = InvokeAsync(() => Nav.NavigateTo(route));

    private void OnDesktopAlertOpened(string route) => _ = InvokeAsync(() =>
    {
        // Alerts are ignored when no tenant name is set.
        if (string.IsNullOrEmpty(Auth.TenantName)) return;
        // If AlertArrivals handles the alert itself, nothing else runs. Otherwise the route is
        // converted, marked open in the feed, and navigated to.
        if (AlertArrivals.OpenFromAlert(route, AlertFeed.Items)) return;
        string target = NotificationFeedRules.PcRoute(route);
        AlertFeed.Open(target);
        Nav.NavigateTo(target);
    });

    private void OnRefreshRequested() => _ = InvokeAsync(() => _freshness.RefreshAllAsync());

    private void OnDockRequestedElsewhere(RecordHandle handle)
    {
        // Nothing happens when already on a funding page.
        if (new Uri(Nav.Uri).AbsolutePath.Trim('/').StartsWith("funding", StringComparison.OrdinalIgnoreCase)) return;
        // Unrecognised kinds fall to claims. For example, "payee" leads to /funding?tab=payments.
        string tab = handle.Kind switch
        {
            "contractor" => "contractors",
            "payee" => "payments",
            _ => "claims"
        };
        _ = InvokeAsync(() => Nav.NavigateTo("/funding?tab=" + tab));
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender) return;
        // Themes attach in every window and are tied to the window's closing token when one is
        // cascaded.
        await Themes.AttachAsync(Js, Lifetime?.Closed ?? default);
        try
        {
            _self = DotNetObjectReference.Create(this);
            // If the import fails, _shellModule stays null; phone scrolling and the window watch
            // then skip.
            _shellModule = await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/shell.js");
            _shortcutWatch = await _shellModule.InvokeAsync<IJSObjectReference>("observeShortcuts", _self, Shortcuts.Bindings);
        }
        catch
        {
        }
        // Pop-outs stop here: they get themes and shortcuts but do not run the opening sequence.
        if (Popped != null) return;
        Updates.RecordSignedIn();
        // The shell opens and its first page is awaited before what's-new is shown.
        await OpenShellAsync(true);
        if (_whatsNew is not null) await _whatsNew.ShowIfOwedAsync();
        try
        {
            // The window watch starts only after the opening sequence finishes.
            if (_shellModule != null)
                _windowWatch = await _shellModule.InvokeAsync<IJSObjectReference>("observeWindow", _self);
        }
        catch
        {
        }
    }
}
