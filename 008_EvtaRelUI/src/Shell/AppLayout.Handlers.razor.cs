/*
 * Handles the events that reach the app shell from JavaScript, the router, services and the
 * feedback and help flows, and keeps the rail, the phone tabs and the address in step with what
 * the reader may reach. Keyboard shortcuts and window width arrive through the JSInvokable
 * methods. Navigation, module changes and connection changes run the guards, which may redirect
 * with replace so that Back does not return to a refused address. A failed permissions read is
 * kept as unread through `_modulesUnread` and `_modulesReads` and retried later. `DisposeAsync`
 * sets `_leaving` first, unhooks every subscription and then stops the one-minute fault poll.
 */
namespace EvtaRel.UI.Shell;

using Raldalio.Application.DTOs;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Client.Admin;
using Raldalio.Client.ValraNix;
using Raldalio.Client.Modules;
using Raldalio.Client.Shell;
using Raldalio.Core.Modules;
using EvtaRel.UI.Appointments.Supervision;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using EvtaRel.UI.AppFeedback;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Connectivity;
using EvtaRel.UI.Services.ViewAs;
using EvtaRel.UI.Mail;
using EvtaRel.UI.Help;

public partial class AppLayout : IAsyncDisposable {

    [JSInvokable]
    public Task OnShortcut(string command, bool overModal) {
        // The checks run in a fixed order: the cover lock, then the open modal, then a popped
        // window (which lets only five commands through), then one-client mode (which blocks
        // search, feedback and help).
        if (!Shortcuts.AllowedUnderCover(command, Lock.IsCovered)) return Task.CompletedTask;
        if (overModal && !Shortcuts.AllowedOverModal(command)) return Task.CompletedTask;
        if (Popped != null && command is not ("sheet" or "lock" or "refresh" or "feedback" or "help"))
            return Task.CompletedTask;
        if (OneClient.IsOn && command is "search" or "feedback" or "help") return Task.CompletedTask;
        switch (command) {
            case "search": _palette?.Toggle(); break;
            case "sheet": _shortcuts?.Toggle(); break;
            case "settings": OpenSettings(); break;
            case "lock": LockNow(); break;
            case "refresh":
                // When nothing has been stamped as fresh there is nothing to refresh, so the
                // shortcut does nothing. Otherwise the layout renders first and the shortcut
                // returns the refresh task.
                if (!_freshness.Oldest.HasValue) break;
                StateHasChanged();
                return _freshness.RefreshAllAsync();
            case "feedback":
                // Feedback is skipped while offline, or before the feedback component reference
                // has been set.
                if (Offline.InSitting || _feedback == null) break;
                return _feedback.ToggleAsync();
            case "help": OpenHelp(); break;
            case "threads":
                if (!ThreadsShown) break;
                MailReply.Toggle();
                break;
            // Any command that is not named above is tried as a position on the rail.
            default: GoToRailItem(command); break;
        }
        StateHasChanged();
        return Task.CompletedTask;
    }

    void GoToRailItem(string command) {
        // A null from `RailIndex` means the command is not a rail shortcut.
        if (Shortcuts.RailIndex(command) is not { } number) return;
        IReadOnlyList<DsShellRail.RailItem> shown = ShownRail;
        // The index counts only the items that are shown. With three items shown, index 4 is
        // ignored.
        if (number >= shown.Count) return;
        DsShellRail.RailItem row = shown[number];
        // A row that has members is a group, so the rail opens the group instead of navigating.
        if (row.Members != null) _rail?.ShowGroup(row.Key);
        else Go(row.Key);
    }

    /// <summary>
    /// The layout re-renders and the rail menu closes only when the new width moves `FloorInForce`
    /// to its other value. A change that leaves it the same only records the width.
    /// </summary>
    [JSInvokable]
    public Task OnWindowWidth(int width) {
        if (width == _windowWidth) return Task.CompletedTask;
        bool was = FloorInForce;
        _windowWidth = width;
        if (was == FloorInForce) return Task.CompletedTask;
        _rail?.CloseMenu();
        StateHasChanged();
        return Task.CompletedTask;
    }

    /// <summary>
    /// `InvokeAsync` moves the render onto the component's dispatcher, so the services can raise
    /// this event from any thread.
    /// </summary>
    void OnToDoListCountChanged() => InvokeAsync(StateHasChanged);

    string QuietPath => SupervisionArrivalTurns.PathOf(Nav.ToBaseRelativePath(Nav.Uri));

    bool QuietOn {
        get {
            // Reading this property has side effects. When quiet is off it tells `_quiet` that it
            // ended, and it stores the result in `_quietWas` for `OnToDoListReadForQuiet`.
            bool on = SupervisionQuiet.On(QuietPath, ToDoListCount.Latest);
            if (!on) _quiet.Ended();
            return _quietWas = on;
        }
    }

    bool QuietHolds => QuietOn && !_quiet.LetThrough;

    void OnToDoListReadForQuiet() {
        // The layout re-renders only when the quiet state has flipped since the last read, not on
        // every read of the to-do list.
        if (SupervisionQuiet.On(QuietPath, ToDoListCount.Latest) != _quietWas) OnToDoListCountChanged();
    }

    void OnFeedbackAnswersWanted() => FeedbackNew.RefreshAsync(Api);

    /// <summary>
    /// The accessible name adds the count of new answers. For example, a count of 3 gives "Help for
    /// this screen. 3 new answers to your feedback".
    /// </summary>
    string HelpButtonName => FeedbackNew.Count switch {
        0 => "Help for this screen",
        1 => "Help for this screen. 1 new answer to your feedback",
        _ => "Help for this screen. " + FeedbackNew.Count + " new answers to your feedback"
    };

    string HelpTipLine => FeedbackNew.Count switch {
        0 => "The guides for this screen",
        1 => "1 new answer to your feedback",
        _ => FeedbackNew.Count + " new answers to your feedback"
    };

    void OpenHelp() {
        if (Popped != null) {
            // In a popped window, help remembers this window and its screen name, then the help
            // window is brought forward.
            Help.OpenFromWindow(this, ScreenNames.FromRelativeUri(Nav.ToBaseRelativePath(Nav.Uri)));
            Popout.Open(HelpWindowRecord.Handle());
            return;
        }
        // In the main window the main screen becomes the asker. An open help window is focused;
        // otherwise the inline help panel toggles.
        Help.AskedFromMain();
        if (Help.WindowOpen) Popout.Open(HelpWindowRecord.Handle());
        else Help.Toggle();
    }

    void OnHelpFeedbackWanted(FeedbackOpening opening) => InvokeAsync(async () => {
        if (Offline.InSitting) return;
        // A window open over the main screen answers for it.
        if (Popped != null ? Help.AskedFrom != this : Help.AskedFrom != null) return;
        Help.Close();
        if (Popped == null && Help.WindowOpen) Popout.ShowMain();
        StateHasChanged();
        // The yield gives the renderer a turn, so the closed help is drawn before feedback opens.
        await Task.Yield();
        await OpenFeedbackAsync(opening);
    });

    void OnHelpReportWanted(int? id) => InvokeAsync(() => {
        // Only the main window handles reports.
        if (Popped != null) return;
        Help.Close();
        if (Help.WindowOpen) Popout.ShowMain();
        // A report id is added when given. For example, 42 gives
        // "/settings?tab=feedback&report=42", and null gives just the tab.
        Nav.NavigateTo("/settings?tab=feedback" + (id is int number ? "&report=" + number : ""));
    });

    string FeedbackButtonName => FeedbackNew.Count switch {
        0 => "Send feedback about this screen",
        1 => "Send feedback about this screen. 1 new answer to your feedback",
        _ => "Send feedback about this screen. " + FeedbackNew.Count + " new answers to your feedback"
    };

    void StartFaultWatch() {
        // While `_faultWatch` is set, a second call does nothing.
        if (_faultWatch != null) return;
        _faultWatch = new CancellationTokenSource();
        CancellationToken token = _faultWatch.Token;
        _ = Task.Run(async () => {
            using PeriodicTimer timer = new PeriodicTimer(TimeSpan.FromMinutes(1));
            while (true) {
                // The first poll runs at once, and after that once on each one-minute tick.
                try { await PollTurns.FaultsAsync(Connection, FaultLive, Api); }
                catch (ApiException gone) when (gone.StatusCode == System.Net.HttpStatusCode.NotFound) {
                    FaultLive.Clear();
                    return;
                }
                catch { FaultLive.Clear(); }
                if (token.IsCancellationRequested) break;
                // A cancelled token ends the loop, either at the check above or while waiting for
                // the next tick.
                if (!await timer.WaitForNextTickAsync(token).ConfigureAwait(false)) break;
            }
        }, token);
    }

    void StopFaultWatch() {
        _faultWatch?.Cancel();
        _faultWatch?.Dispose();
        // Setting the field to null lets a later `StartFaultWatch` begin a new loop.
        _faultWatch = null;
        FaultLive.Clear();
    }

    public async ValueTask DisposeAsync() {
        // Setting this first makes `OnOneClientLeftAsync` and `OnConnectionChangedForModules` stop
        // once the component is being torn down.
        _leaving = true;
        _resume?.Dispose();
        PutAway.PutAway -= OnPutAway;
        OneClient.Changed -= OnOneClientChanged;
        Nav.LocationChanged -= OnLocationChangedForGuards;
        Connection.Changed -= OnConnectionChangedForModules;
        _connectionClosing.Dispose();
        if (_moduleWatch != null) _moduleWatch.Changed -= OnModulesChanged;
        _moduleWatchClosing.Dispose();
        StopFaultWatch();
        FaultLive.Changed -= OnToDoListCountChanged;
        ValraNixShell.Changed -= OnToDoListCountChanged;
        ToDoListCount.Changed -= OnToDoListCountChanged;
        ToDoListCount.Read -= OnToDoListReadForQuiet;
        AlertArrivals.Changed -= OnToDoListCountChanged;
        MyRecord.Changed -= OnToDoListCountChanged;
        Arrangement.Changed -= OnArrangementChanged;
        Prefs.Changed -= OnArrangementChanged;
        FormsOwed.Changed -= OnToDoListCountChanged;
        PharmacyWaiting.Changed -= OnToDoListCountChanged;
        MailUnread.Changed -= OnToDoListCountChanged;
        FeedbackNew.Changed -= OnToDoListCountChanged;
        FeedbackNew.Wanted -= OnFeedbackAnswersWanted;
        Help.Changed -= OnToDoListCountChanged;
        Help.FeedbackWanted -= OnHelpFeedbackWanted;
        Help.ReportWanted -= OnHelpReportWanted;
        // If help was last asked from this layout, it is handed back to the main screen so that it
        // does not keep a disposed asker.
        if (Help.AskedFrom == this) Help.AskedFromMain();
        Hub.NavigateRequested -= OnNavigateRequested;
        DesktopAlerts.Opened -= OnDesktopAlertOpened;
        Presence.HeldOpened -= OnDesktopAlertOpened;
        ViewAs.Changed -= OnViewAsChanged;
        ViewAs.OpenRequested -= OnViewAsOpenRequested;
        Hub.DockRequested -= OnDockRequestedElsewhere;
        Hub.RefreshRequested -= OnRefreshRequested;
        WhatsNewHub.ShowRequested -= OnWhatsNewRequested;
        Nav.LocationChanged -= OnLocationChangedForTracking;
        Nav.LocationChanged -= OnLocationChangedInValraNix;
        Nav.LocationChanged -= OnLocationChangedForSteps;
        // Failures while disposing the script objects are ignored, so `_self` is still disposed.
        try {
            if (_windowWatch != null) await _windowWatch.InvokeVoidAsync("dispose");
            if (_shortcutWatch != null) await _shortcutWatch.InvokeVoidAsync("dispose");
            if (_shellModule != null) await _shellModule.DisposeAsync();
        } catch {  }
        _self?.Dispose();
    }

    async Task ToggleRailAsync() {
        // The rail toggles between the two widths and the choice is saved. If storage fails, the
        // width still applies for this session.
        _width = _width == Expanded ? Compact : Expanded;
        _rail?.CloseMenu();
        try { await Js.InvokeVoidAsync("localStorage.setItem", WidthKey, _width); } catch {  }
    }

    void Go(string key) {
        // In one-client mode, a key that starts with `OneClientTabKey` names a tab of the client
        // record. The remainder after the prefix becomes the record address.
        if (OneClient.IsOn && key.StartsWith(OneClientTabKey, StringComparison.Ordinal)) {
            Nav.NavigateTo(OneClient.RecordAddress(key[OneClientTabKey.Length..]));
            return;
        }
        Nav.NavigateTo("/" + key);
    }

    /// <summary>
    /// ValraNix readers are checked only against their rail. Other readers must pass both the
    /// one-client reach and the route guard.
    /// </summary>
    bool BodyAllowed => Auth.IsValraNix
        ? ValraNixRailRules.Reaches(AddressHere)
        : OneClient.Reaches(Nav.ToBaseRelativePath(Nav.Uri)) && RouteHere == RouteAnswer.Allowed;

    bool ModulesReading => _modulesReads > 0;

    /// <summary>
    /// This call also stores the result in `_modulesUnread`. The inputs are the previous flag,
    /// whether modules are loaded, whether a read is in flight, and whether the connection is
    /// offline.
    /// </summary>
    bool ModulesUnreadNow() => _modulesUnread = GuardedWindow.KeepsUnread(_modulesUnread, !(_modules is null), ModulesReading, Connection.Status != ConnectionStatus.Online);

    void OnConnectionChangedForModules() {
        // A render is needed only when a first read is pending and the component is still live.
        if (ModulesReading && _modules is null && !_leaving && Lifetime is not { HasClosed: true })
            InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Each access builds a new snapshot, so `RouteHere`, `OffInPlace` and `GuardHere` each see
    /// current state, and each one recomputes the unread flag.
    /// </summary>
    GuardedWindow Guarded => new(Popped is null && !OneClient.IsOn, Form.IsPhone, _modules, ModulesUnreadNow(), _visibleCentres, _readerIsClient);

    string AddressHere => Nav.ToBaseRelativePath(Nav.Uri);
    RouteAnswer RouteHere => Guarded.Here(AddressHere);
    bool OffInPlace => Guarded.OffInPlace(AddressHere);

    bool SendValraNixHomeIfAway() {
        // The method returns true only when it navigated away.
        if (ValraNixRailRules.Reaches(AddressHere)) return false;
        Nav.NavigateTo("/organisations", replace: true);
        return true;
    }

    bool GuardHere() {
        // A null from `_offBand.Guard` means the address may stay. Any other value is where to go
        // instead.
        string? away = _offBand.Guard(AddressHere, Guarded);
        if (away is null) return false;
        Nav.NavigateTo(away, replace: true);
        return true;
    }

    IEnumerable<DsShellRail.RailItem> OneClientThreads => !OneClient.Threads
        ? Array.Empty<DsShellRail.RailItem>()
        : _items.Where(i => i.Key == "mail").Select(MailRailCount);

    /// <summary>
    /// A positive unread count sets the badge with a "bad" tone. A count of zero returns the item
    /// unchanged.
    /// </summary>
    DsShellRail.RailItem MailRailCount(DsShellRail.RailItem item) => MailUnread.Count is > 0 and var unread
        ? item with { Count = unread, CountTitle = MailWords.UnreadTitle(unread), CountTone = "bad" }
        : item;

    void OnOneClientChanged() => InvokeAsync(StateHasChanged);

    async Task OnOneClientLeftAsync() {
        if (_leaving) return;
        // The reader's permissions are back, but the rail last loaded the client's.
        _visibleCentres = null;
        StateHasChanged();
        await OpenShellAsync(false);
        // The layout may have been disposed while the shell reopened.
        if (_leaving) return;
        FeedbackNew.RefreshAsync(Api);
        Nav.NavigateTo("/people");
        await _freshness.RefreshAllAsync();
        StateHasChanged();
    }

    void OnLocationChangedForGuards(object? sender, LocationChangedEventArgs e) {
        string here = Nav.ToBaseRelativePath(e.Location);
        // ValraNix readers are sent home from any address outside their rail. No other guard
        // applies to them.
        if (Auth.IsValraNix) { SendValraNixHomeIfAway(); return; }
        if (OneClient.IsOn && !OneClient.Reaches(here)) {
            Nav.NavigateTo(OneClient.RecordAddress(), replace: true);
            return;
        }
        // `_offBand.Went` reports whether leaving this address changes what is drawn.
        if (_offBand.Went(here)) InvokeAsync(StateHasChanged);
        // The modules are read again only after an earlier read failed, when no read is in flight,
        // and when the new address belongs to a module.
        if (_modulesUnread && !ModulesReading && ModuleRouteGuard.Owned(here)) InvokeAsync(ReadModulesAgainAsync);
        GuardHere();
    }

    void OnModulesChanged() {
        // ValraNix readers do not use modules, and a closed lifetime must not render.
        if (Lifetime is { HasClosed: true } || Auth.IsValraNix) return;
        InvokeAsync(ReadModulesAgainAsync);
    }

    async Task ReadModulesAgainAsync() {
        if (Auth.IsValraNix) return;
        // The `finally` block undoes this counter even on failure, so `ModulesReading` falls back
        // to false.
        _modulesReads++;
        UserPermissionsDto me;
        try {
            me = await Api.GetCurrentUserPermissionsAsync();
        } catch {
            // Kept unread, so the next entry, or the next connection back, asks once more.
            if (_modules is null) { _modulesUnread = true; StateHasChanged(); }
            return;
        } finally { _modulesReads--; }
        ModuleSet modules = ModuleSurfaces.SetOf(me);
        _modules = modules;
        _modulesUnread = false;
        _readerIsClient = me.IsClient;
        // The rail is updated only in the main window, once its centres have loaded, outside
        // one-client mode and while online.
        if (Popped is null && _visibleCentres is { } was && !OneClient.IsOn && !Offline.InSitting) {
            RailFollows(me, was, modules);
        }
        GuardHere();
        StateHasChanged();
    }

    // Re-reads everything that changes the rail, for the screen that is open.
    void RailFollows(UserPermissionsDto me, IReadOnlySet<string> was, ModuleSet modules) {
        bool asAdmin = me.IsAdministrator;
        _canViewAs = ViewAsRules.IsOffered(me.RoleRank, me.Permissions);
        _canViewAsPerson = ViewAsRules.IsPersonOffered(me.RoleRank, me.Permissions);
        _hasPositionsTab = AdminCentreRules.TabsFor(asAdmin, me.HasPermission, me.DecidesAccessRequests, modules).Any(t => t.Key == AdminTab.Positions);
        string? open = CurrentKey;
        IReadOnlySet<string> now = _visibleCentres = ShellRailRules.CentresFor(asAdmin, me.RoleRank, me.HasPermission,
            me.DecidesAccessRequests, me.RoleName, me.ReachesHouse, me.AppointmentsOn, me.IsClient,
            OwnRecordOnRail, me.ReadsPolicies, modules, me.DemoOn);
        // Comparing the two sets gives the changes. For example, was {mail, forms} and now {forms,
        // residential} give gone {mail} and arrived {residential}.
        HashSet<string> gone = [.. was.Where(c => !now.Contains(c))];
        HashSet<string> arrived = [.. now.Where(c => !was.Contains(c))];
        // Counts and warmup load only on a non-phone main window.
        bool load = Form.IsPhone == false && Popped == null;
        // Each count is cleared when its centre leaves and fetched when its centre arrives.
        // Pharmacy also needs its permission, and mail is not fetched while viewing as a person.
        if (gone.Contains("to-do-list")) { ToDoListCount.Clear(); Pins.Clear(); }
        else if (arrived.Contains("to-do-list")) { ToDoListCount.RefreshAsync(Api, _levelZero); Pins.LoadAsync(Api); }
        if (gone.Contains("forms")) FormsOwed.Clear();
        else if (arrived.Contains("forms")) FormsOwed.RefreshAsync(Api, _levelZero);
        if (gone.Contains("residential")) PharmacyWaiting.Clear();
        else if (arrived.Contains("residential") && load && me.HasPermission("RESIDENTIAL_PHARMACIES_VIEW"))
            PharmacyWaiting.RefreshAsync(Api, _levelZero);
        if (gone.Contains("mail")) MailUnread.Clear();
        else if (arrived.Contains("mail") && load && (!ViewAs.IsActive || ViewAs.Mode != ViewAsMode.Person))
            MailUnread.RefreshAsync(Api, _levelZero);
        if (OwnRecordOnRail && me.IsClient) MyRecord.LoadAsync(Api, me.UserId, true);
        Help.Reaches(_visibleCentres, _canSeeFaults);
        if (load && arrived.Count > 0) Warmup.OpenAsync(arrived);
        // If the open centre was removed, `_offBand` picks where to go. It is told whether the
        // centre's module is switched off.
        if (open != null && gone.Contains(open)) {
            string? away = _offBand.CentreWent(AddressHere, Guarded, !ModuleSurfaces.CentreOn(open, modules));
            if (away is not null) Nav.NavigateTo(away, replace: true);
        }
    }

    bool OwnRecordOnRail => !Form.IsPhone && Popped == null;

    /// <summary>
    /// Threads need the main window, no view-as, no one-client mode, no offline sitting, and a mail
    /// count that has been taken.
    /// </summary>
    bool ThreadsShown => Popped == null && !ViewAs.IsActive && !OneClient.IsOn && !Offline.InSitting && MailUnread.Counted;

    bool SheetHas(string need) => need == "threads" && ThreadsShown;

    void PhoneGo(string key) { _phoneSheet = null; Go(key); }

    async Task PhoneViewAs() {
        _phoneSheet = null;
        if (ViewAs.IsActive) await ViewAs.StopAsync();
        else OpenViewAsPicker();
    }

    IReadOnlyList<DsShellRail.RailItem> PhoneTabs {
        get {
            IReadOnlyList<DsShellRail.RailItem> items = RailItems;
            // Home is always the first tab. Roster, Users, Forms and Feed follow only when the
            // rail and the modules allow them.
            List<DsShellRail.RailItem> tabs = [
                new DsShellRail.RailItem(PhoneHome, "Home", "home"),
                ];
            if (_phoneIsClient || items.Any(i => i.Key == PhoneRoster)) {
                if (PhoneTabOn(PhoneRoster)) tabs.Add(new DsShellRail.RailItem(PhoneRoster, "Roster", "calendar"));
            }
            if (items.FirstOrDefault(i => i.Key == "people") is not null)
                tabs.Add(new DsShellRail.RailItem("people", "Users", "users"));
            // Forms keeps the rail item, so its count stays, and only the label is shortened.
            if (items.FirstOrDefault(i => i.Key == "forms") is { } forms) tabs.Add(forms with {
                Label = "Forms"
            });
            if (!_phoneIsClient && PhoneTabOn(PhoneFeed)) tabs.Add(new DsShellRail.RailItem(PhoneFeed, "Feed", "list"));
            return tabs;
        }
    }

    // A turned-off block takes its tab with it.
    bool PhoneTabOn(string tab) => _modules is not { } set || ModuleSurfaces.PhoneTabOn(tab, set) && ModuleSurfaces.RouteOn("/" + tab, set);

    // Every block with no tab.
    IReadOnlyList<DsShellRail.RailItem> PhoneExtras {
        get {
            IReadOnlyList<DsShellRail.RailItem> tabs = PhoneTabs;
            // Rail order is kept, and every key already shown as a tab is dropped.
            return [.. RailItems.Where(i => tabs.All(t => t.Key != i.Key))];
        }
    }

    string? PhoneTabKey {
        get {
            // The first segment is the only one that says which block this is.
            string first = new Uri(Nav.Uri).AbsolutePath.Trim('/').Split('/')[0];
            // The match ignores case. For example, "/People/12" yields "people".
            return PhoneTabs.FirstOrDefault(t => t.Key.Equals(first, StringComparison.OrdinalIgnoreCase))?.Key;
        }
    }

    string PhoneTitle {
        get {
            // The home tab is titled "Dashboard"; other tabs use their label.
            if (PhoneTabKey is { } tab && PhoneTabs.FirstOrDefault(i => i.Key == tab) is { } item)
                return item.Key == PhoneHome ? "Dashboard" : item.Label;
            // A screen the tabs have no part of: the rail's name for it is still the fair one.
            if (CurrentKey is string key && RailItems.FirstOrDefault(i => i.Key == key) is { } rail) return rail.Label;
            // A settings address gets "Settings"; anything else gets the fixed fallback name.
            return new Uri(Nav.Uri).AbsolutePath.Trim('/').StartsWith("settings", StringComparison.OrdinalIgnoreCase) ? "Settings" : "Raldalio";
        }
    }

    bool PhoneOnRecord {
        get {
            string[] segments = new Uri(Nav.Uri).AbsolutePath.Trim('/').Split('/');
            // The address must be exactly "notifications", or "people/<number>/…". For example,
            // "people/12/notes" is true and "people/new" is false.
            if (segments is [var only] && only.Equals("notifications", StringComparison.OrdinalIgnoreCase)) return true;
            return segments is [var block, var id, ..] && block.Equals("people", StringComparison.OrdinalIgnoreCase) && int.TryParse(id, out _);
        }
    }

    /// <summary>
    /// A count shows only on the to-do list, and only when it is above zero.
    /// </summary>
    string? PhoneCount => CurrentKey == "to-do-list" && ToDoListCount.Count is > 0 ? ToDoListCount.Count.ToString() : null;

    void OpenPalette() { if (!OneClient.IsOn) _palette?.Open(); }

    void GoFromPalette(string route) {
        Nav.NavigateTo(route);
    }

    void OpenViewAsPicker(int? preselect = null) {
        // The preselected role is kept only while the picker is open and is cleared when it
        // closes.
        _viewAsPreselect = preselect;
        _viewAsOpen = true;
    }

    void CloseViewAsPicker() {
        _viewAsOpen = false;
        _viewAsPreselect = null;
    }

    /// <summary>
    /// The request can come from outside the render thread, so the picker opens through
    /// `InvokeAsync` and renders at once.
    /// </summary>
    void OnViewAsOpenRequested(int? roleId) => InvokeAsync(() => {
        OpenViewAsPicker(roleId);
        StateHasChanged();
    });
}
