using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvtaRel.UI.Services.SaveStatus;
using Raldalio.Application.DTOs.Roles;
using Raldalio.Application.DTOs.Teams;
using Raldalio.Application.DTOs.Users;
using Raldalio.Application.DTOs.MeetingPlaces;
using Raldalio.Client;
using Raldalio.Client.Offline;
using Raldalio.Client.Offline.Reading;
using Raldalio.Application.DTOs.Property;
using Raldalio.Core.Funding;

namespace EvtaRel.UI.Profile.Edit;

public sealed partial class ProfileEditor
{
    // Rows hidden by their condition carry no fields.
    private static IEnumerable<EditField> VisibleFields(IEnumerable<EditItem> items)
    {
        foreach (var item in items)
        {
            // A null condition counts as visible; only an explicit false hides the row.
            if (item is FieldRow row && row.When?.Invoke() != false)
            {
                if (row.Left is EditField left) yield return left;
                if (row.Right is EditField right) yield return right;
            }
        }
    }

    public static IReadOnlyList<EditField> FieldsOnScreen(IEnumerable<EditItem> items) => [.. VisibleFields(items)];

    /// <summary>
    /// Zero bad fields give an empty line; one gives that field's own message; more list every
    /// label, e.g. two bad fields read "2 fields need attention: Email, Title.".
    /// </summary>
    public static string RefusalLine(IReadOnlyList<EditField> bad) => bad.Count switch
    {
        0 => string.Empty,
        1 => bad[0].BadMessage,
        _ => $"{bad.Count} fields need attention: {string.Join(", ", bad.Select(f => f.Label))}.",
    };

    private void Edited()
    {
        IsDirty = true;
        // Any edit clears the last failure and its may-have-landed flag, because that report
        // described values that no longer stand.
        Failure = null; FailureKind = ProfileFailure.None; FailureMayHaveLanded = false;
        Keeping = DraftKeeping.Nothing;
        if (SaveStatus?.IsHeld == true) SaveStatus.Settle();
        SaveQuestion = null;
        // An edit voids a confirmation given for the old values, so the host question and any
        // override are asked afresh.
        _questionAnswered = false;
        CheckTitle = null;
        ClearOverride();
        RefreshStatus();
        HoldDraft();
        Changed?.Invoke();
    }

    private void RefreshStatus()
    {
        var bad = Fields().Count(f => f.Bad);
        // A form with no edits shows no status even if fields are bad; with no bad fields the
        // host's added line wins over the default text when it is non-empty.
        StatusLine = !IsDirty ? string.Empty : bad switch
        {
            0 => _addStatus?.Invoke() is { Length: > 0 } added ? added : "Unsaved changes",
            1 => "1 field needs attention",
            _ => $"{bad} fields need attention",
        };
    }

    private void WireFields()
    {
        foreach (var field in AllFields())
        {
            field.Edited = Edited;
            if (field is AddressField address) address.Changed = () => Changed?.Invoke();
        }
    }

    public bool Open(UserDetailDto user, string scope)
    {
        // Opening is refused while the window is busy, leaving the current form, its dirty state
        // and draft untouched.
        if (BusyInWindow) return false;
        if (!Build(user, scope)) return false;
        _user = user;
        _scope = scope;
        WireFields();
        // The after-wire actions run once fields carry their Edited handler, so anything they hook
        // sees wired fields.
        foreach (var action in _afterWire) action();
        LoadStoredFiles();
        IsDirty = false;
        IsConfirming = false;
        Failure = null; FailureKind = ProfileFailure.None; FailureMayHaveLanded = false;
        Keeping = DraftKeeping.Nothing;
        StatusLine = string.Empty;
        IsOpen = true;
        NoteWhoIsTyping();
        // The draft is restored after the clean state is set, so edits it replays can mark the
        // form dirty again.
        RestoreDraft(user);
        Changed?.Invoke();
        return true;
    }

    public void RequestClose()
    {
        // Close steps back one layer at a time: check pane, then save question, then close
        // confirmation; only a clean form actually closes.
        if (IsChecking) CheckTitle = null;
        else if (IsAskingToSave) { SaveQuestion = null; ClearOverride(); }
        else if (IsConfirming) IsConfirming = false;
        else if (IsDirty) IsConfirming = true;
        else { IsOpen = false; _pageQueue = null; }
        Changed?.Invoke();
    }

    /// <summary>Decline an offered override: nothing was written, the fields are editable, the form stays open.</summary>
    public void KeepFilling()
    {
        SaveQuestion = null;
        ClearOverride();
        Changed?.Invoke();
    }

    // `Saved` is taken: it is the event that carries the save out to the host page.
    public Task ConfirmSaveAsync()
    {
        if (!IsAskingToSave) return Task.CompletedTask;
        SaveQuestion = null;
        // Exactly one pending question is answered per call, in the order override, move, host
        // question.
        if (_askingOverride) { _askingOverride = false; _overrideConfirmed = true; }
        else if (_askingMove) { _askingMove = false; _moveConfirmed = true; }
        else _questionAnswered = true;
        return SaveAsync();
    }

    public void KeepEditing()
    {
        IsConfirming = false;
        Changed?.Invoke();
    }

    public void Discard()
    {
        IsConfirming = false;
        IsOpen = false;
        _pageQueue = null;
        ReleaseDraft();
        Changed?.Invoke();
    }

    public int BuildSerial { get; private set; }

    /// <summary>Ask for a reason before saving (corrections and disciplines), or null for no.</summary>
    public Func<bool> SaveNeedsReason { get; set; }
    public event Action<Func<Task>> ReasonAsked;

    public int SavePresses { get; private set; }

    /// <summary>
    /// Order of gates: offline-copy refusal, reason question, field checks, host refusal, host
    /// question, amounts check, then the write. Each gate that stops returns without setting
    /// IsSaving, so only the write path reaches the finally block.
    /// </summary>
    public async Task SaveAsync()
    {
        string fileFailure = default;
        if (_user == null || (_apply == null && _commit == null) || !CanSave) return;
        SavePresses++;
        // A profile treed from the offline copy cannot be saved back to the
        // server — the content is a snapshot.
        if (CopyProvenance.IsFromCopy(_user))
        {
            Failure = "This was read from the offline copy. Open it again online before you change anything.";
            FailureKind = ProfileFailure.Refusal;
            Changed?.Invoke();
            return;
        }
        // The reason question comes before touching the fields: a refusal asked then
        // is retried whole — touching first would mark every field and set a banner
        // that nothing now clears.
        if (SaveNeedsReason?.Invoke() == true) { ReasonAsked?.Invoke(SaveAsync); return; }

        // Touch marks every field as visited so its bad state shows even if the user never entered
        // it; the count is then refreshed before the bad list is taken.
        foreach (var field in Fields()) field.Touch();
        RefreshStatus();
        var bad = Fields().Where(f => f.Bad).ToList();
        if (bad.Count > 0) { Failure = RefusalLine(bad); FailureKind = ProfileFailure.Refusal; Changed?.Invoke(); return; }
        {
            var held = _refuse?.Invoke();
            if (held != null) { Failure = held; FailureKind = ProfileFailure.Refusal; Changed?.Invoke(); return; }
        }

        // The host asks first; an answered question is not asked again.
        if (!_questionAnswered && _confirmSave?.Invoke() is { } question)
        {
            SaveQuestion = question; Changed?.Invoke(); return;
        }
        SaveQuestion = null;
        _questionAnswered = true;

        // A save with amounts to check opens the check pane first, unless it
        // was already confirmed.
        if (!_checkConfirmed && _moneyCheck?.Invoke() is { } check)
        {
            // The sheet's marks are read first; an error is no mark at all.
            CheckWarnings = Array.Empty<QueueCheck>();
            if (_sheetChecks is { } sheetChecks)
            {
                // A throwing sheet check leaves the pane with no marks rather than blocking the
                // pane from opening.
                try { CheckWarnings = await sheetChecks(); }
                catch (Exception) { CheckWarnings = Array.Empty<QueueCheck>(); }
            }
            CheckTitle = check.Title; CheckRows = check.Rows;
            CheckSourceLine = Fields().Any(f => f.IsFromFile)
                ? "Values marked From the file were read from the invoice, not typed." : null;
            // Returning here leaves the save unwritten; the pane's own confirmation is expected to
            // set _checkConfirmed and call SaveAsync again.
            Changed?.Invoke(); return;
        }

        IsSaving = true;
        Failure = null; FailureKind = ProfileFailure.None; FailureMayHaveLanded = false;
        Keeping = DraftKeeping.Nothing;
        using var status = SaveStatus?.Begin(SaveStatusTitle);
        Changed?.Invoke();
        try
        {
            if (_commit != null)
            {
                // Per-attempt state is cleared before the commit so that marks set by an earlier
                // attempt cannot leak into how this failure is classified.
                _ruleBreaks.Clear();
                Overspend = null;
                _caught = ProfileFailure.None;
                _caughtMayHaveLanded = false;
                _commitMayHaveLanded = false;
                var committed = await _commit();
                if (committed != null)
                {
                    // The server offers an override: ask before saving, not after.
                    if (committed == OverrideAsked) return;
                    Failure = committed;
                    // Only a connectivity failure caught during the commit can be reported as
                    // possibly landed; a refusal never is, except in the held-screens case below.
                    FailureKind = _caught == ProfileFailure.Connectivity
                        ? ProfileFailure.Connectivity : ProfileFailure.Refusal;
                    FailureMayHaveLanded = FailureKind == ProfileFailure.Connectivity && _caughtMayHaveLanded;
                    // With held screens, a commit that may have landed is reported as not confirmed.
                    if (HeldScreens && _commitMayHaveLanded && FailureKind != ProfileFailure.Connectivity)
                    {
                        FailureKind = ProfileFailure.Connectivity;
                        FailureMayHaveLanded = true;
                        await EndFailedAsync(status);
                        return;
                    }

                    if (FailureKind == ProfileFailure.Connectivity) await SayWhatIsKeptAsync();
                    await EndFailedAsync(status); return;
                }
            }
            else
            {
                // The full baseline is built from the user as shown, then _apply edits it; a
                // message from _apply refuses before anything is sent.
                var body = BuildBaseline(_user);
                var message = _apply(body);
                if (message != null) { Failure = message; FailureKind = ProfileFailure.Refusal; if (status != null) await status.FailedAsync(message); return; }
                await _apiClient.UpdateUserAsync(_user.Id, body);
                // Documents stand alone — the record is saved first, then
                // anything cached or queued for the credential rows goes over.
                if (_credentialFiles != null)
                {
                    // Files go after the record update, so a file failure leaves the record saved;
                    // _flushOutcome.Item1 carries whether the flush itself may have landed.
                    fileFailure = await FlushFilesAsync(_user.Id);
                    if (fileFailure != null) { Failure = fileFailure; FailureKind = _flushWasOutage ? ProfileFailure.Connectivity : ProfileFailure.Storage; FailureMayHaveLanded = _flushOutcome.Item1; if (status != null) await (HeldScreens && FailureMayHaveLanded ? status.NotConfirmedAsync(fileFailure) : status.FailedAsync(fileFailure)); return; }
                }
            }

            // Closing, handing on the follow-up and releasing the draft happen only after success;
            // every failure path returns or throws before reaching here and keeps the draft.
            await ShowSavedAsync(status);
            IsOpen = false;
            _credentialFollowUp = _followUpOnSave;
            _followUpOnSave = null;
            ReleaseDraft();
            SavedScope = _scope;
            // SavedScope is set before Saved is raised so handlers read the scope of this save.
            Saved?.Invoke();
        }
        catch (Exception e)
        {
            Failure = e.ToUserMessage();
            FailureKind = FailureOf(e);
            FailureMayHaveLanded = e.MayHaveLanded();
            if (FailureKind == ProfileFailure.Connectivity) await SayWhatIsKeptAsync();
            await EndFailedAsync(status);
        }
        finally
        {
            IsSaving = false;
            IsSavedTick = false;
            // Clearing _questionAnswered here means every later press asks the host question
            // again, whether this save passed or failed.
            _questionAnswered = false;
            _overrideConfirmed = false;
            if (!_askingOverride) OverrideRules = Array.Empty<string>();
            Changed?.Invoke();
        }
    }

    // The confirmation is a tick NEXT to the held button, never a replacement
    // for its text.
    private async Task ShowSavedAsync(SaveStatusHandle status)
    {
        if (status == null) return;
        IsSavedTick = true;
        Changed?.Invoke();
        await status.SucceededAsync();
    }

    // ------------------------------------------------------------------- save

    /// <summary>
    ///     Common baseline → patch, for screens that open the edit window directly without a drill-down tree.
    /// </summary>
    public static UpdateUserRequest BuildBaseline(UserDetailDto user)
    {
        // Guard at the shared baseline so the personal-details-shaped request this returns is never sent on a copied value.
        CopyBaseline.Refuse(user);
        // Returns every column, not only the edited ones, since the update is a full write.
        return Baseline(user);
    }

    // The save is not partial: every column is written back as it was shown,
    // or what was never displayed would be cleared.
    private static UpdateUserRequest Baseline(UserDetailDto user) => new()
    {
        FirstName = user.FirstName, LastName = user.LastName, MiddleName = user.MiddleName, PreferredName = user.PreferredName,
        AlsoKnownAs = user.AlsoKnownAs, Title = user.Title, Gender = user.Gender, OtherGender = user.OtherGender,
        Email = string.IsNullOrWhiteSpace(user.Email) ? null : user.Email, RegionId = user.RegionId, DistrictId = user.DistrictId, RoleId = user.RoleId,
        DateOfBirth = user.DateOfBirth, StartDate = user.StartDate,
        EmployeeId = user.StaffDetails?.EmployeeId, JobTitle = user.StaffDetails?.JobTitle,
        PreferredCommunication = user.PreferredCommunication,
        SWNNumber = user.ServiceClientDetails?.SWNNumber, ExternalReference = user.ServiceClientDetails?.ExternalReference,
        IsActive = user.IsActive,
    };

    // ------------------------------------------------------- reference lists

    /// <summary>True while any of the reference lists has not loaded.</summary>
    public bool ReferenceListsMissing => _languages == null || _ethnicities == null
                                         || _assignableRoles == null || _disabilities == null
                                         || _teams == null || _regions == null || _districts == null;

    /// <summary>The line shown when the window would not open, in one place, so every caller says the same.</summary>
    public static string NotOpenedLine(bool listsMissing, bool adding)
        => listsMissing ? "A list this section needs did not load. Reload the profile and try again."
        : adding ? "The form to add this could not be opened. Reload the profile and try again."
        : "This section could not be opened. Reload the profile and try again.";

    public string NotOpenedLine(bool adding) => BusyInWindow ? InWindowLine : NotOpenedLine(ReferenceListsMissing, adding);

    /// <summary>
    ///     The office list is awaited, BEFORE returning, whenever it is needed and missing — the address window validates against it and
    ///     the destination list is built from it.
    /// </summary>
    public async Task EnsureReferenceListsAsync(bool offices = true)
    {
        // A failed office load is swallowed and leaves _offices null, so the next call tries
        // again.
        if (offices && _offices == null)
            try { _offices = await _apiClient.GetPropertyOfficesAsync(); } catch { }
        if (_languages != null && _ethnicities != null && _assignableRoles != null
            && _disabilities != null && _teams != null && _regions != null && _districts != null) return;
        // Only missing lists are fetched; lists already held are wrapped so all seven can be
        // awaited the same way.
        var langs = _languages == null ? OrNull(_apiClient.GetLanguagesAsync()) : Task.FromResult(_languages);
        var ethnicities = _ethnicities == null ? OrNull(_apiClient.GetEthnicitiesAsync()) : Task.FromResult(_ethnicities);
        var roles = _assignableRoles == null ? OrNull(_apiClient.GetAssignableRolesAsync()) : Task.FromResult(_assignableRoles);
        var disabilities = _disabilities == null ? OrNull(_apiClient.GetDisabilitiesAsync(true)) : Task.FromResult(_disabilities);
        var teams = _teams == null ? OrNull(_apiClient.GetTeamsAsync()) : Task.FromResult(_teams);
        var regions = _regions == null ? OrNull(_apiClient.GetRegionsAsync()) : Task.FromResult(_regions);
        var districts = _districts == null ? OrNull(_apiClient.GetDistrictsAsync()) : Task.FromResult(_districts);
        // All fetches are started before the first await, so they run together rather than one
        // after another.
        _languages = await langs; _ethnicities = await ethnicities; _assignableRoles = await roles;
        _disabilities = await disabilities; _teams = await teams; _regions = await regions;
        _districts = await districts;
    }

    public void SetPlaces(IReadOnlyList<MeetingPlaceDto> places) => _places = places;
}
