using System.Net.Http;
using Raldalio.Application.DTOs.Offline;
using Raldalio.Client;
using Raldalio.Client.Offline;
using Raldalio.Client.Offline.Copy;
using Raldalio.Core.Offline;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.OfflineSignIn;
using EvtaRel.UI.Services.ViewAs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace EvtaRel.UI.Settings;

/// <summary>
/// This computer's offline sign-in, for a colleague at their own work machine: its readiness, its PIN, the copy on
/// this disk, and the two things that remove what is on this disk, behind confirming text instead of a dialog.
/// Below it, every computer the colleague has registered, each of which can be turned off or reported lost.
///
/// <para>Remove and Clear drive <see cref="OfflineRemoval"/> and say what it did, rather than carry the logic.</para>
/// </summary>
public partial class ThisComputerOffline : IDisposable
{
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    // The server's word on this machine — what the device list last held against the same id. Null when the
    // server did not say: an organisation with offline access off, or the read failed.
    private string? ThisComputersReason =>
        _devices?.FirstOrDefault(d => d.Id == _record?.DeviceId)?.Reason;

    // The figure's word, from what the section already holds — none of this is a fetch.
    private string OfflineFigure
    {
        get
        {
            if (_enrolmentNotRead) return "Not read";
            if (_record is not null) return ThisComputerOfflineWording.StatusTitle(_record.Status);
            return _organisationOff ? "Not offered" : "Not set up";
        }
    }

    // What the section does not already say: the copy's two readings, or what Set up does. Nothing where the
    // figure's word and the body already speak.
    private string? OfflineSub
    {
        get
        {
            if (_record is not null && ThisComputerOfflineRules.ShowsCopy(_copyOn, _record.Status))
                return $"Last synced: {LastSyncedValue}. Usable until: {UsableUntilValue}.";

            // The Set up hint shows only when no record was read, the read did not fail and the
            // organisation allows it.
            return _record is null && !_enrolmentNotRead && !_organisationOff
                ? "Set up registers this computer and asks for its PIN."
                : null;
        }
    }

    // The roster has its own states. A count before the first read is not zero computers.
    private string ComputersFigure
    {
        get
        {
            if (_devicesNotLoaded) return "Not loaded";
            // A null list here is an organisation with offline access off. Not-loaded was already
            // caught above, so "None" never stands for a failed read.
            var count = _devices?.Count ?? 0;
            return count switch { 0 => "None", 1 => "1 computer", _ => $"{count} computers" };
        }
    }

    /// <summary>
    /// AckedAtUtc is treated as UTC even when its Kind was left Unspecified, so the stamp is not
    /// shifted by the local offset.
    /// </summary>
    private string LastSyncedValue =>
        _meta?.AckedAtUtc is { } ack
            ? ThisComputerOfflineWording.Stamp(new DateTimeOffset(DateTime.SpecifyKind(ack, DateTimeKind.Utc)), DateTimeOffset.UtcNow)
            : "Not yet";

    private string UsableUntilValue =>
        SittingRules.UsableUntil(_meta) is { } until
            ? ThisComputerOfflineWording.UsableUntilValue(until, DateTimeOffset.UtcNow)
            : "Not yet";
    /// <summary>
    /// null! leaves the attribute off the buttons when idle. A false value would still render
    /// aria-disabled="false".
    /// </summary>
    private string Busy => _doing != Doing.Nothing ? "true" : null!;

    private bool _shown;
    private bool _vaultOn;
    private bool _copyOn;

    // What this section is doing.
    private enum Doing { Nothing, Loading, SettingUp, Checking, ChangingPin, Syncing, Removing, Clearing, Deciding }

    // Which of the two removals, or which computer's decision, is waiting for a second press. Two words next to
    // the button are the same question, typed out.
    private enum Asking { Nothing, Remove, Clear, TurnOff, ReportLost }

    private Doing _doing;
    private Asking _asking;

    // The computer an ask is about, when it is one of the roster's. Null for the two removals, which are about
    // this computer: Remove names the record the section is showing, Clear the copy there is.
    private Guid? _askingDevice;

    private OfflineAccount? _account;
    private OfflineEnrolmentRecord? _record;
    private bool _enrolmentNotRead;
    private ReadinessLine? _readiness;
    private CopyMeta? _meta;
    private CopyOnDisk? _copy;
    private int _waiting;
    private IReadOnlyList<OwnOfflineDeviceDto>? _devices;
    private bool _devicesNotLoaded;
    private bool _organisationOff;
    private int? _userId;

    private string? _said;
    // What the roster's own decisions say — not the record's row, which the section already shows.
    private string? _computersSaid;

    private ElementReference _label;
    private ElementReference _computersLabel;
    private ElementReference _cancelRef;
    private ElementReference _removeRef;
    private ElementReference _clearRef;
    private Func<ElementReference>? _focusNext;
    private FreshnessSource? _freshnessSource;

    public string SupportLine => ThisComputerOfflineWording.SupportLine(
        _shown,
        _record?.Status,
        _copyOn ? _meta?.AckedAtUtc : null,
        DateTimeOffset.UtcNow);

    protected override async Task OnInitializedAsync()
    {
        // Both switches are settled by configuration alone, and when the section does not show this returns
        // before asking the server anything.
        var config = Services.GetService<IConfiguration>();
        _vaultOn = config is not null && OfflineSignInSettings.VaultEnabled(config);
        _copyOn = config is not null && OfflineSittingSettings.SittingEnabled(config);

        // Own account only. A view-as session is about someone else.
        _account = OfflineAccount.Of(Session);
        // While an offline sitting is in any phase but None, this panel stays hidden.
        var showing = _account is not null && Sitting.Phase == OfflineSittingPhase.None;

        // The key is passed as held here; it is read from the permissions just below.
        if (!ThisComputerOfflineRules.Shows(
                _vaultOn, Prompt.IsAvailable, holdsKey: true, ViewAs.IsActive || ViewingAs.IsViewingAs, showing))
        {
            return;
        }

        // Without the key, or when the permissions cannot be read, this panel does not exist on this computer.
        try
        {
            var permissions = await Api.GetCurrentUserPermissionsAsync();
            // Both a missing key and a failed permission read return with _shown still false, so
            // nothing renders and no freshness source is registered.
            if (!ThisComputerOfflineRules.HoldsKey(permissions, owners: null))
            {
                return;
            }
            _userId = permissions.UserId;
        }
        catch
        {
            return;
        }

        // Registered only once the section will show, and ??= keeps a second initialisation from
        // registering twice.
        _freshnessSource ??= Freshness?.Register(RefreshAsync);
        _doing = Doing.Loading;
        // _shown is set only after the first load, so the section never renders half-read.
        try { await LoadAsync(); _shown = true; }
        finally { _doing = Doing.Nothing; }
    }

    private async Task LoadAsync()
    {
        if (_account is not { } account)
        {
            return;
        }

        try
        {
            var read = await Enrolments.ReadAsync(account, default);
            // Unreadable is kept apart from no record. The markup shows a failure note instead of
            // offering Set up over a record that may exist.
            _enrolmentNotRead = read.Outcome == OfflineReadOutcome.Unreadable;
            _record = read.Value;
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            _enrolmentNotRead = true;
            _record = null;
        }

        try
        {
            var posture = await Posture.ReadAsync(default);
            _readiness = ReadinessWording.For(posture);
        }
        catch
        {
            _readiness = null;
        }

        try
        {
            var counts = await HeldWork.CountsAsync(account, default);
            _waiting = counts.Waiting;
        }
        catch
        {
            _waiting = 0;
        }

        // Cleared before the read, so a copy that was removed or is no longer read never leaves
        // its old values in the rows.
        _meta = null;
        _copy = null;
        // No record means no copy worth reading, and with the copy switched off the copy rows
        // never show.
        if (_copyOn && _record is not null)
        {
            try
            {
                var meta = await CopyMeta.ReadAsync(account, default);
                _meta = meta.Value;
                // If the meta read throws, this line never runs and _copy stays null; the size row
                // then shows CopyOnDisk.None.
                _copy = await CopyDisk.ReadAsync(account, default);
            }
            catch
            {
                // What was not read stays unread; the copy's rows say so.
            }
        }

        await LoadDevicesAsync();
    }

    private async Task LoadDevicesAsync()
    {
        try
        {
            _devices = await Api.GetMyOfflineDevicesAsync();
            // A null list is the server saying offline access is off for the organisation, which
            // hides the whole roster section. A thrown read is different: the section stays and
            // says it could not load.
            _organisationOff = _devices is null;
            _devicesNotLoaded = false;
            _freshnessSource?.Loaded();
        }
        catch
        {
            _devices = null;
            // A failed read says nothing about the organisation, so the roster stays up with its
            // not-loaded note rather than claiming offline access is off.
            _organisationOff = false;
            _devicesNotLoaded = true;
        }
    }

    /// <summary>
    /// Always PinHolderFacts.None and never null, so the null branches in SetUpAsync and
    /// ChangePinAsync do not run as written.
    /// </summary>
    private static Task<PinHolderFacts> HolderAsync() => Task.FromResult(PinHolderFacts.None);

    private async Task SetUpAsync()
    {
        if (!Begin(Doing.SettingUp))
        {
            return;
        }

        try
        {
            var holder = await HolderAsync();
            if (holder is null)
            {
                _said = "Your own record could not be read just now, so a PIN cannot be checked against your birth date and phone numbers. Try again.";
                return;
            }

            using var answer = await Prompt.AskAsync(ThisComputerOfflineRules.ChoosePin(holder, false), default);
            // A prompt that was dismissed, or has no repeat, ends quietly with no sentence.
            if (answer?.Repeated is not { } repeated)
            {
                return;
            }

            var enrolment = Services.GetService<OfflineEnrolment>();
            if (enrolment is null)
            {
                return;
            }

            // Renders the "Setting up…" label before the enrolment call, which may take a while.
            StateHasChanged();
            var outcome = await enrolment.EnrolAsync(answer.Pin, repeated, holder, default);
            _said = outcome.Sentence;
            await LoadAsync();
        }
        finally
        {
            End();
        }
    }

    private async Task ChangePinAsync()
    {
        if (_account is not { } account || !Begin(Doing.ChangingPin))
        {
            return;
        }

        try
        {
            var holder = await HolderAsync();
            if (holder is null)
            {
                _said = "Your own record could not be read just now, so a PIN cannot be checked against your birth date and phone numbers. Try again.";
                return;
            }

            using var answer = await Prompt.AskAsync(ThisComputerOfflineRules.ChoosePin(holder, true), default);
            if (answer?.Repeated is not { } repeated)
            {
                return;
            }

            var change = Services.GetService<OfflinePinChange>();
            if (change is null)
            {
                return;
            }

            StateHasChanged();
            var outcome = await change.ChangeAsync(account, answer.Pin, repeated, holder, default);
            _said = outcome.Sentence;
            await LoadAsync();
        }
        finally
        {
            End();
        }
    }

    private async Task CheckNowAsync()
    {
        if (_record is not { } current || !Begin(Doing.Checking))
        {
            return;
        }

        try
        {
            var check = Services.GetService<DeviceCheckClient>();
            if (check is null)
            {
                return;
            }

            var outcome = await check.CheckAsync(current, true, default);
            _said = ThisComputerOfflineWording.CheckSaid(outcome.Ending);
            await LoadAsync();
            // A check with no sentence of its own falls back to the fresh check time from the
            // reloaded record.
            _said ??= ThisComputerOfflineWording.LastChecked(_record?.CheckedAtUtc, DateTimeOffset.UtcNow);
        }
        finally
        {
            End();
        }
    }

    private async Task SyncNowAsync()
    {
        if (!Begin(Doing.Syncing))
        {
            return;
        }

        try
        {
            var outcome = await CopySync.SyncNowAsync(default);
            _said = ThisComputerOfflineWording.SyncSaid(outcome);
            await LoadAsync();
        }
        finally
        {
            End();
        }
    }

    private async Task RemoveAsync()
    {
        // Both guards run before Begin, so a press with no account neither marks the section busy
        // nor clears what it last said.
        if (_account is not { } account || !Begin(Doing.Removing))
        {
            return;
        }

        try
        {
            var outcome = await Removal.RemoveAsync(account, default);
            _said = ThisComputerOfflineWording.Removed(outcome);
            _asking = Asking.Nothing;
            await LoadAsync();
            _focusNext = () => _label;
        }
        finally
        {
            End();
        }
    }

    private async Task ClearAsync()
    {
        if (_account is not { } account || !Begin(Doing.Clearing))
        {
            return;
        }

        try
        {
            var cleared = await Removal.ClearAsync(account, default);
            _said = cleared
                ? "The offline copy is deleted. The next sync makes a new one."
                : "The offline copy could not all be deleted just now. Try Clear again.";
            _asking = Asking.Nothing;
            await LoadAsync();
            _focusNext = () => _label;
        }
        finally
        {
            End();
        }
    }

    private async Task DecideAsync(OwnOfflineDeviceDto device)
    {
        // Read before Begin and before the finally resets _asking to Nothing; read any later, a
        // report of loss would go out as a turn-off.
        var lost = _asking == Asking.ReportLost;
        if (!Begin(Doing.Deciding))
        {
            return;
        }

        try
        {
            try
            {
                if (lost)
                {
                    await Api.ReportMyOfflineDeviceLostAsync(device.Id, null);
                }
                else
                {
                    await Api.WithdrawMyOfflineDeviceAsync(device.Id, null);
                }

                _computersSaid = lost
                    ? ThisComputerOfflineWording.ReportedLost(device.MachineName)
                    : ThisComputerOfflineWording.TurnedOff(device.MachineName);

                // A decision about this very computer is checked at once, so its own row catches up.
                if (_record is { } current && current.DeviceId == device.Id)
                {
                    var check = Services.GetService<DeviceCheckClient>();
                    if (check is not null)
                    {
                        await check.CheckAsync(current, true, default);
                    }
                }
            }
            catch (ApiException e)
            {
                // A refusal carries the server's own sentence; any other API failure gets the same
                // retry line as a lost connection.
                _computersSaid = e.IsRefusal ? e.Message : "That did not go through. Try again.";
            }
            catch (HttpRequestException)
            {
                _computersSaid = "That did not go through. Try again.";
            }
        }
        finally
        {
            // Runs whether the call went through, was refused or failed, so the roster is always
            // re-read and the ask always closes. An exception other than ApiException or
            // HttpRequestException still passes through here before it leaves.
            _asking = Asking.Nothing;
            _askingDevice = null;
            await LoadAsync();
            _focusNext = () => _computersLabel;
            End();
        }
    }

    /// <summary>
    /// Starts one action, or refuses while another is running. A removal or a decision keeps what the section
    /// last said; everything else starts afresh.
    /// </summary>
    private bool Begin(Doing what)
    {
        if (_doing != Doing.Nothing)
        {
            return false;
        }

        _doing = what;
        // Removals and roster decisions write their own sentence after the fact; the confirm row
        // has already replaced the status text, so it is not wiped at the start.
        if (what != Doing.Removing
         && what != Doing.Clearing
         && what != Doing.Deciding)
        {
            _said = null;
        }

        return true;
    }

    private void End() => _doing = Doing.Nothing;

    /// <summary>
    /// Refused while an action runs, so a second ask cannot open mid-removal.
    /// </summary>
    private void Ask(Asking what)
    {
        if (_doing != Doing.Nothing)
        {
            return;
        }

        _asking = what;
        _askingDevice = null;
        _focusNext = () => _cancelRef;
    }

    private void AskAbout(OwnOfflineDeviceDto device, Asking what)
    {
        if (_doing != Doing.Nothing)
        {
            return;
        }

        _asking = what;
        _askingDevice = device.Id;
        // Only the roster's status line is cleared; _said about this computer is kept.
        _computersSaid = null;
        _focusNext = () => _cancelRef;
    }

    private void CancelAsk()
    {
        var going = _asking;
        _asking = Asking.Nothing;
        _askingDevice = null;
        // Focus goes back to the button that opened the ask. A roster ask has no stable button
        // reference, so it goes to the roster heading.
        _focusNext = going switch { Asking.Remove => () => _removeRef, Asking.Clear => () => _clearRef, _ => () => _computersLabel };
    }

    // Escape, for the same reason every role=alertdialog has had to carry it.
    private void OnAskKey(KeyboardEventArgs e)
    {
        // Ignored while the confirmed action runs, so the ask cannot be cancelled out from under
        // it.
        if (e.Key == "Escape" && _asking != Asking.Nothing && _doing == Doing.Nothing)
        {
            CancelAsk();
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (_focusNext is null)
        {
            return;
        }

        // Taken and cleared before awaiting, so a render during the focus call does not focus
        // twice.
        var focus = _focusNext;
        _focusNext = null;

        try
        {
            await focus().FocusAsync();
        }
        catch
        {
            // An element that did not render this pass is the normal reason, not a failure to report.
        }
    }

    private async Task RefreshAsync()
    {
        // Skipped while any action runs; that action reloads on its own when it finishes.
        if (_doing != Doing.Nothing)
        {
            return;
        }

        _doing = Doing.Loading;
        try { await LoadAsync(); }
        finally { _doing = Doing.Nothing; }
        // A tracker refresh comes from outside the render cycle, so re-rendering is marshalled
        // through InvokeAsync.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Detach from the tracker. Done when this is finished.
    /// </summary>
    public void Dispose() => _freshnessSource?.Dispose();
}
