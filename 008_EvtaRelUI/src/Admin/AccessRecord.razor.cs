using System.Net;
using Raldalio.Application.DTOs.Access;
using Raldalio.Application.DTOs.Auth;
using Raldalio.Client;
using Raldalio.Core.Time;
using EvtaRel.UI.Admin.Workflows;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Admin;

/// <summary>
/// One login open — the Access tab's record. It shows the login details, then the account
/// invitation, the person's administrators, the client login and the test marker; the
/// phones being signed in and the phone set-up code; the mobile sessions; and the recent
/// access events.
///
/// The lifecycle steps (edit the login, send a reset, remove a phone, end a session) are
/// handed to the caller as workflows, each behind its own permission. Every card keeps its
/// own failure inside itself: a sessions, phones or set-up code load that fails leaves a
/// line on that card.
/// </summary>
public partial class AccessRecord : IDisposable
{
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    private FreshnessSource? _freshnessSource;

    /// <summary>The row the caller already has — the record is built from it, never refetched.</summary>
    [Parameter, EditorRequired] public AccessUserDto Record { get; set; } = null!;

    /// <summary>The permission set the signed-in operator holds; decides which actions show at all.</summary>
    [Parameter, EditorRequired] public Func<string, bool> Holds { get; set; } = _ => false;

    [Parameter] public EventCallback<AdminWorkflow> OnFlow { get; set; }
    [Parameter] public EventCallback<int> OnOpenProfile { get; set; }
    [Parameter] public EventCallback OnBack { get; set; }

    /// <summary>The back control's wording — the shell names where it goes back to.</summary>
    [Parameter] public string BackTitle { get; set; } = "Back to the logins list";
    [Parameter] public EventCallback OnOpenHistory { get; set; }

    /// <summary>Moves each time the caller's copy of the record is read again — this record restates itself then.</summary>
    [Parameter] public int Version { get; set; }

    private AccountInvitationSection? _account;
    private InvitationStateDto? _accountState;
    private List<SessionRow>? _sessions;
    private string? _sessionsFailure;

    private PhoneSetupCodeCard? _issued;
    private PhoneSetupCodeStatusDto? _codeOpen;
    private bool _codeLoaded;
    private bool _codeNotHere;
    private bool _codeBusy;
    private string? _codeFailure;
    private string? _codeActionFailure;
    private string? _codeNotice;

    private List<PhoneRow>? _phones;
    private string? _phonesFailure;
    private Guid? _markingPhone;
    private string? _markFailure;

    private int _loadedVersion = -1;
    private int _loadedUser = -1;

    private bool CanResetPassword => AccessRecordRules.MayAct(Record, Holds, "ACCESS_RESET_PASSWORD");

    private string EmailLine => string.IsNullOrWhiteSpace(Record.Email) ? "No email recorded" : Record.Email;

    /// <summary>A lifecycle step: the page owns the confirmation.</summary>
    private Task Flow(AdminWorkflow flow) => OnFlow.InvokeAsync(flow);

    public void Dispose() => _freshnessSource?.Dispose();

    /// <summary>The freshness tick re-reads the sessions, the phones and the set-up code.</summary>
    private async Task RefreshForPillAsync()
    {
        // Sequential, not parallel: each load writes its own card fields, and the code load may
        // clear _issued, which the phones card does not depend on.
        await LoadSessionsAsync();
        await LoadPhonesAsync();
        await LoadPhoneCodeAsync();
        // The tick can come from outside the render context, so the re-render is marshalled
        // through InvokeAsync.
        await InvokeAsync(StateHasChanged);
    }

    protected override async Task OnParametersSetAsync()
    {
        // Registered once for the component's life; Dispose releases it.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);

        // Each of these reads the caller's copy once per version and again when a different
        // login is put here. A new login must not see the last one's sessions, phones or
        // status while its own reads are on the way.
        if (_loadedVersion == Version && _loadedUser == Record.UserId) return;

        // Only a version change on the same login counts as a write; the first load (version still
        // -1) and a switch to another login do not, so the invitation is re-read only after an
        // edit.
        var wrote = _loadedVersion >= 0 && _loadedVersion != Version && _loadedUser == Record.UserId;
        if (_loadedUser != Record.UserId)
        {
            // Cleared so the new login shows "Loading" rather than the previous login's phones;
            // the account state goes too, since the code caption and work-phone section read it.
            _phones = null;
            _accountState = null;
            ForgetPhoneCode();
        }
        // Stamped before the reads are awaited, so a second parameter set arriving mid-load with
        // the same version and login returns early instead of starting the reads again.
        _loadedVersion = Version;
        _loadedUser = Record.UserId;

        await LoadSessionsAsync();
        await LoadPhonesAsync();
        await LoadPhoneCodeAsync();

        // A new version of the same login was a write: the account invitation is read again.
        if (wrote) await AccountChangedAsync();
    }

    private Task AccountReadAsync(InvitationStateDto? state)
    {
        _accountState = state;
        return Task.CompletedTask;
    }

    private Task AccountChangedAsync() => _account?.RefreshAsync() ?? Task.CompletedTask;

    private async Task StartedAgainAsync()
    {
        await AccountChangedAsync();
        await RefreshForPillAsync();
    }

    // ─── the phone set-up code ────────────────────────────────────────────────────────────

    private void ForgetPhoneCode()
    {
        _issued = null;
        _codeOpen = null;
        _codeLoaded = false;
        _codeNotHere = false;
        _codeFailure = null;
        _codeActionFailure = null;
        _codeNotice = null;
    }

    private async Task LoadPhoneCodeAsync()
    {
        _codeFailure = null;
        try
        {
            _codeOpen = await Api.GetPhoneSetupCodeAsync(Record.UserId);
            _codeLoaded = true;
            _codeNotHere = false;
            // An issued code still on screen is dropped once the server no longer reports it open,
            // and a notice says why, so the operator never reads out a dead code.
            if (_issued != null && !PhoneSetupCodeWords.StillOpen(_issued, _codeOpen))
            {
                _issued = null;
                _codeNotice = "That code no longer works. It was used, cancelled or replaced, or it ran out.";
            }
        }
        catch (ApiException ex) when (ex.StatusCode == HttpStatusCode.NotFound)
        {
            _codeOpen = null;
            _codeNotHere = true;
        }
        catch (Exception ex)
        {
            _codeOpen = null;
            _codeFailure = ex.ToUserMessage();
        }
    }

    /// <summary>
    /// Busy wins over the open state, so the label reads "Making…" even while a code is already
    /// open.
    /// </summary>
    private string MakeCodeLabel => _codeBusy ? "Making…" : _codeOpen != null ? "Make a new code" : "Make a set-up code";

    private string CodeCaption
    {
        get
        {
            // With no account yet a code cannot be used, so the caption explains that instead of
            // describing the code.
            if (AccessRecordRules.HasNoAccountYet(_accountState))
                return AccessRecordRules.NoAccountYet(FirstName, _accountState);

            return Record.PhoneAccess
                ? $"A set-up code lets {FirstName} set up the phone app without their password. It works once, and a new code replaces the open one."
                : $"A set-up code lets {FirstName} set up the phone app without their password. It works only while the phone app is switched on for them, in Login details.";
        }
    }

    private async Task MakeCodeAsync()
    {
        // Guards against a double click; make and cancel share _codeBusy, so neither can start
        // while the other runs.
        if (_codeBusy) return;

        _codeBusy = true;
        _codeActionFailure = null;
        _codeNotice = null;
        try
        {
            _issued = PhoneSetupCodeCard.From(await Api.MakePhoneSetupCodeAsync(Record.UserId));
        }
        catch (Exception ex)
        {
            _codeActionFailure = PhoneSetupCodeWords.Failure(ex);
        }
        finally
        {
            _codeBusy = false;
        }
    }

    private async Task CancelOpenCodeAsync()
    {
        if (_codeBusy) return;

        _codeBusy = true;
        _codeActionFailure = null;
        _codeNotice = null;
        try
        {
            await Api.CancelPhoneSetupCodeAsync(Record.UserId);
            _codeNotice = "The code was cancelled. It no longer works.";
            // Re-read after cancelling so the card drops its "Open" state; a failed re-read lands
            // in _codeFailure while the notice stays.
            await LoadPhoneCodeAsync();
        }
        catch (Exception ex)
        {
            _codeActionFailure = PhoneSetupCodeWords.Failure(ex);
        }
        finally
        {
            _codeBusy = false;
        }
    }

    private Task<PhoneSetupCodeSentDto> SendCodeAsync(string code, string channel) =>
        Api.SendPhoneSetupCodeAsync(Record.UserId, code, channel);

    private Task CancelCodeAsync() => Api.CancelPhoneSetupCodeAsync(Record.UserId);

    /// <summary>
    /// Called by the panel when it closes; cancelled is true only when the panel cancelled the code
    /// itself.
    /// </summary>
    private async Task CodeClosedAsync(bool cancelled)
    {
        _issued = null;
        _codeActionFailure = null;
        _codeNotice = cancelled ? "The code was cancelled. It no longer works." : null;
        await LoadPhoneCodeAsync();
    }

    // ─── the phones ───────────────────────────────────────────────────────────────────────

    private async Task LoadPhonesAsync()
    {
        _phonesFailure = null;
        try
        {
            var phones = await Api.GetAccessPhonesAsync(Record.UserId);
            _phones = phones.Select(PhoneRow.From).ToList();
        }
        catch (Exception ex)
        {
            _phones = null;
            _phonesFailure = ex.ToUserMessage();
        }
    }

    private async Task MarkWorkPhoneAsync(PhoneRow phone)
    {
        // Only one phone is marked at a time, and not before the list has loaded.
        if (_markingPhone.HasValue || _phones == null) return;

        _markingPhone = phone.Id;
        _markFailure = null;
        try
        {
            var updated = await Api.SetAccessPhoneWorkPhoneAsync(Record.UserId, phone.Id, !phone.Source.IsWorkPhone);
            // A null reply gives no row to put in place, so the whole list is read again.
            if (updated == null)
            {
                await LoadPhonesAsync();
                return;
            }

            int index = _phones.FindIndex(r => r.Id == phone.Id);
            // The row may have gone if the list was reloaded during the call; then nothing is
            // replaced.
            if (index >= 0) _phones[index] = PhoneRow.From(updated);
        }
        catch (Exception ex)
        {
            _markFailure = ex.ToUserMessage();
        }
        finally
        {
            _markingPhone = null;
        }
    }

    /// <summary>
    /// Before the phones load (or when they fail) the count on the record stands in, so the header
    /// still shows "n of limit".
    /// </summary>
    private int ActivePhones => _phones?.Count(p => p.IsActive) ?? Record.PhoneCount;

    private string FirstName => string.IsNullOrWhiteSpace(Record.FirstName) ? Record.FullName : Record.FirstName;

    private string PhoneSlotLine
    {
        get
        {
            if (!Record.PhoneAccess) return "The phone app is switched off on this login, so no phone signs in.";

            // Example: limit 3 with 2 active phones gives "1 slot free"; 3 or more active gives
            // the at-the-limit line, since free can go negative.
            int free = Record.MobileLimit - ActivePhones;
            if (free <= 0) return "At the limit. Setting up another phone takes the place of the oldest.";

            return (free == 1 ? "1 slot free" : $"{free} slots free") + ". A phone takes one when its person sets it up.";
        }
    }

    private string NoPhonesLine => !Record.PhoneAccess
        ? "No phones set up, and none can be while the phone app is switched off on this login."
        : $"No phones set up. A phone appears here when {FirstName} signs in on the phone app with their password or a set-up code and chooses a PIN. Nobody sets one up from here.";

    // ─── the sessions ─────────────────────────────────────────────────────────────────────

    private async Task LoadSessionsAsync()
    {
        _sessionsFailure = null;
        try
        {
            // Taken before the request so every row is judged against the same moment.
            DateTime now = NzClock.Now;
            var sessions = await Api.GetAccessMobileSessionsAsync();
            // Only the sessions load marks freshness; the phones and code loads do not.
            _freshnessSource?.Loaded();
            // The endpoint returns every login's sessions, so this login's are filtered here;
            // online ones come first, then the most recently seen.
            _sessions = sessions
                .Where(s => s.UserId == Record.UserId)
                .Select(s => SessionRow.From(s, now))
                .OrderByDescending(s => s.IsOnline)
                .ThenByDescending(s => s.LastSeenSort)
                .ToList();
        }
        catch (Exception ex)
        {
            // On failure an empty list, not null, so the count line reads "0 online · 0 sessions"
            // while the failure line shows.
            _sessions = new List<SessionRow>();
            _sessionsFailure = ex.ToUserMessage();
        }
    }

    private string SessionLine
    {
        get
        {
            int total = _sessions?.Count ?? 0;
            int online = _sessions?.Count(s => s.IsOnline) ?? 0;
            return $"{online} online · {total} {(total == 1 ? "session" : "sessions")}";
        }
    }

    private static string SessionMeta(SessionRow s)
    {
        var parts = new List<string> { s.DeviceId, s.Platform, "v" + s.AppVersion, s.LastIp, "last seen " + LoginRow.InSentence(s.LastSeen) };
        // Reason is appended only when non-empty, so the line has no trailing separator.
        if (s.Reason.Length > 0) parts.Add(s.Reason);
        return string.Join(" · ", parts);
    }
}
