/*
 * Decides which centres the shell rail shows for the signed-in account, and what the shell loads
 * next. LoadCentresAsync reads the current user's permissions, keeps rank, role and module flags
 * in the layout's fields, and asks ShellRailRules for the centre set. A one-client admission or an
 * offline sitting then narrows that set and ends the method early. Otherwise it may redirect away
 * from a centre that is no longer shown, and it collects the parts for OpeningScreenAsync. Each
 * count refresh goes through FromOpeningAsync, which hands it the opening read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvtaRel.UI.Services.ViewAs;
using Microsoft.AspNetCore.Components;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client.Admin;
using Raldalio.Client.Modules;
using Raldalio.Client.Shell;

namespace EvtaRel.UI.Shell;

public partial class AppLayout : LayoutComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Reads the viewer's permissions, then the centres that show on this
    /// device and ties the shell to the signed-in account. A failed permission
    /// read waits and tries once more; a second failure keeps the centres that
    /// are already shown rather than hiding them until a refresh.
    /// </summary>
    private async Task LoadCentresAsync()
    {
        // The ValraNix account takes its own rail and skips everything below, including the
        // permission read.
        if (Auth.IsValraNix)
        { await LoadValraNixRailAsync(); return; }

        // A failed read leaves the rail as it was, so a blip never hides a
        // module that is on.
        _modulesReads++;
        // _modulesReads is raised before the try, so the finally lowers it on every path: the
        // early returns below and a read that throws.
        try
        {
            // The arrangement load starts before the permission read, so the two run at once. It
            // is awaited only just before the centre set is computed, and phones skip it.
            var arrangementLoad = Form.IsPhone ? Task.CompletedTask : Arrangement.LoadAsync(Api);
            UserPermissionsDto me;
            // There is a single retry, after 1.5 seconds. If the second call throws too, the
            // exception reaches the outer catch, which flags the rail unread only when no module
            // set was ever read.
            try { me = await Api.GetCurrentUserPermissionsAsync(); }
            catch (Exception)
            { await Task.Delay(1500); me = await Api.GetCurrentUserPermissionsAsync(); }
            // _modules is replaced only after a successful read, so the outer catch can tell a
            // first failure (still null) from a failure on a later reload.
            _modules = ModuleSurfaces.SetOf(me); _modulesUnread = false; _readerIsClient = me.IsClient; _ownUserId = me.UserId;
            _canViewAs = ViewAsRules.IsOffered(me.RoleRank, me.Permissions);
            _canViewAsPerson = ViewAsRules.IsPersonOffered(me.RoleRank, me.Permissions);
            _viewerRank = me.RoleRank;
            _ownRoleName = me.RoleName;
            // The demo door needs three things: the account is not a client, the DEMO module is on
            // and DEMO_OPEN is allowed.
            _demoDoor = !me.IsClient && _modules.IsOn("DEMO") && ModuleSurfaces.May(me, "DEMO_OPEN");
            var isAdmin = me.IsAdministrator;
            // The Positions tab check runs the admin centre's own tab rules on a fresh module set
            // built from me.
            _hasPositionsTab = AdminCentreRules.TabsFor(isAdmin, me.HasPermission, me.DecidesAccessRequests,
                    ModuleSurfaces.SetOf(me))
                .Any(t => t.Key == AdminTab.Positions);
            // was holds the centre key that was current before the await below; every redirect
            // test compares against it.
            var was = CurrentKey;
            await arrangementLoad;
            _visibleCentres = ShellRailRules.CentresFor(isAdmin, me.RoleRank, me.HasPermission,
                me.DecidesAccessRequests, me.RoleName, me.ReachesHouse,
                me.AppointmentsOn, me.IsClient, OwnRecordOnRail, me.ReadsPolicies, _modules, me.DemoOn,
                ViewAs.IsActive);
            ActingFor.Set(me.ActingForClientId, me.ActingForClientName, me.SignedInAsName);
            if (me.OneClientId is int clientId)
            {
                // A one-client admission empties the rail and lands on that
                // person's record. Mail rides along only when its threads are kept.
                OneClient.Hold(clientId);
                // KeepThreads reads the full centre set before the next line empties it, so these
                // two lines cannot swap.
                OneClient.KeepThreads(_visibleCentres.Contains("mail"));
                _visibleCentres = new HashSet<string>();
                Help.Reaches(_visibleCentres, false);
                _canViewAsPerson = _canViewAs = false;
                ToDoListCount.Clear();
                FormsOwed.Clear();
                PharmacyWaiting.Clear();
                if (OneClient.Threads) _ = MailUnread.RefreshAsync(Api, _levelZero); else MailUnread.Clear();
                Pins.Clear();
                FaultLive.Clear();
                // The third argument replaces the current history entry, so Back does not return
                // to the address that is out of bounds.
                if (!OneClient.Reaches(Nav.ToBaseRelativePath(Nav.Uri)))
                    Nav.NavigateTo(OneClient.RecordAddress(), false, true);
                StateHasChanged();
                return;
            }
            // An earlier one-client hold is dropped once the account reads as an ordinary one.
            OneClient.Clear();
            // An offline sitting keeps only the centres it can show and no counts.
            if (Offline.InSitting)
            {
                _visibleCentres = ShellRailRules.InSitting(_visibleCentres);
                Help.Reaches(_visibleCentres, false);
                // The page is left only when GuardHere is false and the previous centre did not
                // survive the offline narrowing.
                if (!GuardHere() && was is not null && !_visibleCentres.Contains(was))
                    Nav.NavigateTo("/people", forceLoad: false);
                MyRecord.Clear(); ToDoListCount.Clear(); FormsOwed.Clear();
                PharmacyWaiting.Clear(); MailUnread.Clear(); Pins.Clear(); FaultLive.Clear();
                StateHasChanged();
                return;
            }
            var seesToDo = _visibleCentres.Contains("to-do-list");
            _phoneIsClient = me.IsClient;
            // Some pages stay open even when their centre is not on the rail: the phone home
            // screens, a forms address whose query names one form, me/ reader pages, the roster
            // and the faults item.
            var welcome = Form.IsPhone
                && (was == PhoneHome || was == PhoneRoster || was == PhoneFeed);
            var namesAForm = was == "forms"
                && ShellRailRules.NamesOneForm(new Uri(Nav.Uri).Query);
            var namesAReader = was?.StartsWith("me/", StringComparison.Ordinal) == true;
            var namesTheRoster = was == _workItem.Key;
            var askedFaults = was == _faultsItem.Key;
            var onBlockedPage = GuardHere();
            var redirect = !onBlockedPage && was is not null && !askedFaults
                && !_visibleCentres.Contains(was)
                && !welcome && !namesAForm && !namesAReader && !namesTheRoster;
            // Example: was is "reports", which is not visible and matches none of the exceptions.
            // A desktop whose rail shows people goes to /people; a phone, or a rail without
            // people, goes to /dashboard.
            if (redirect)
                // The home table is the fallback when people is also switched off.
                Nav.NavigateTo(Form.IsPhone || !_visibleCentres.Contains("people")
                    ? "/dashboard" : "/people", forceLoad: false);
            else if (!onBlockedPage && !Form.IsPhone && Popped is null && Auth.Landing
                && Presence.OpenHeld(Auth.UserAccountId))
                Auth.TakeLanding();
            else if (!onBlockedPage && Auth.TakeLanding() && was == "people"
                && (Form.IsPhone || _visibleCentres.Contains(PhoneHome)))
                Nav.NavigateTo("/dashboard", forceLoad: false, replace: true);
            var showsForms = _visibleCentres.Contains("forms");
            // Background work loads only on a desktop with no Popped window. Phones and popped
            // windows send no opening parts and skip most refreshes.
            var canLoadWork = !Form.IsPhone && Popped is null;
            var parts = new List<string>();
            if (canLoadWork)
            {
                if (OwnRecordOnRail && me.IsClient) parts.Add("my-record");
                if (seesToDo) parts.AddRange(new[] { "to-do-list", "pins" });
                if (showsForms) parts.Add("forms-owed");
                if (_feedbackOwed) parts.Add("feedback-new");
                parts.AddRange(Warmup.PartsFor(_visibleCentres));
            }
            // The opening request is started once with every collected part. The FromOpeningAsync
            // callbacks and the warmup follow it, and FeedbackNew receives its result.
            var opening = OpeningScreenAsync(parts);
            if (_feedbackOwed && canLoadWork)
            {
                // _feedbackOwed is cleared before the refresh starts, so a later reload does not
                // ask for feedback again.
                _feedbackOwed = false;
                FromOpeningAsync(async () => await FeedbackNew.RefreshAsync(Api, await opening));
            }
            // The record, to-do and forms refreshes are not gated by canLoadWork, so phones and
            // popped windows still run them. Only a hidden centre clears their count.
            if (OwnRecordOnRail)
                FromOpeningAsync(() => RefreshMyRecordAsync());
            else MyRecord.Clear();
            if (seesToDo)
                FromOpeningAsync(() => RefreshToDoListAsync());
            else ToDoListCount.Clear();
            if (showsForms)
                FromOpeningAsync(() => RefreshFormsOwedAsync());
            else FormsOwed.Clear();
            if (showsForms && canLoadWork && !ViewAs.IsActive)
                FromOpeningAsync(() => AwardFirstFormAsync());
            if (canLoadWork && _visibleCentres.Contains("residential")
                && me.HasPermission("RESIDENTIAL_PHARMACIES_VIEW"))
                FromOpeningAsync(RefreshPharmacyWaitingAsync);
            else PharmacyWaiting.Clear();
            // Mail unread is cleared when mail is hidden or when viewing as a person. If mail
            // shows but loading is off, the existing count is left as it is.
            if (!_visibleCentres.Contains("mail")
                || (ViewAs.IsActive && ViewAs.Mode == ViewAsMode.Person))
                MailUnread.Clear();
            else if (canLoadWork)
                FromOpeningAsync(RefreshMailUnreadAsync);
            if (canLoadWork) _warming = Warmup.OpenAsync(_visibleCentres, opening);
            if (seesToDo)
                FromOpeningAsync(() => RefreshPersonalPinsAsync());
            else Pins.Clear();
            // During a view-as session "my" work is the target's, so we do not
            // load our own counts.
            if (!ViewAs.IsActive) ReadOwnWorkAsync();
            // Fault watching and the help reach go by administrator status alone.
            _canSeeFaults = isAdmin;
            Help.Reaches(_visibleCentres, _canSeeFaults);
            if (_canSeeFaults)
                StartFaultWatch();
            else
                FaultLive.Clear();

            // Platform staff needs both super-admin and a rank of at least 10000. This method only
            // ever sets _isPlatformStaff to true.
            if (!(me.IsSuperAdmin && me.RoleRank >= 10000)) { StateHasChanged(); return; }
            _isPlatformStaff = true; StateHasChanged();
        }
        catch { if (_modules == null) { _modulesUnread = true; StateHasChanged(); } }
        finally { _modulesReads--; }
    }
}
