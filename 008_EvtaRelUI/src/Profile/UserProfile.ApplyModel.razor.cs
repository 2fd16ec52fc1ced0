/*
 * Takes a freshly loaded person's record and sets the page up from it, and changes which row is
 * primary from a chosen row. ApplyModelAsync stores the model, copies its access rights onto the
 * editor and into a new ProfileContext whose callbacks the tabs use, settles the tab, and starts
 * the reference lists, service context and deposit loading. It then acts once per person on what
 * the address asks for: a new referral, an agreement, a view or a held draft. SetPrimaryAsync
 * saves one changed primary through Api and then calls LoadAsync. Every failure or refusal is
 * shown through _action, followed by StateHasChanged.
 */
using Raldalio.Application.DTOs.MeetingPlaces;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Client.Offline.Reading;
using Raldalio.Client.Profile;
using EvtaRel.UI.Profile.Agreements;
using EvtaRel.UI.Profile.Edit;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Profile;

/// A person's record: their basics, contacts, work, and tabs.
public partial class UserProfile : ComponentBase, IDisposable
{
    /// Makes the chosen row the primary one. A disability, email or phone
    /// number is saved back on the person's own record, a place on the place
    /// itself, and the record is then reloaded.
    async Task SetPrimaryAsync(object row)
    {
        // With no record loaded there is nothing to copy a change from, so it returns quietly and
        // shows no message.
        if (_model is null)
        {
            return;
        }

        var subject = _model.User;

        UpdateUserRequest baseline;
        try
        {
            // The baseline is an update request copied from the person's current record, so the
            // save below changes only the fields the chosen case sets. If the copy cannot be
            // built, nothing is sent.
            baseline = ProfileEditor.BuildBaseline(subject);
        }
        catch (CopyBaselineException ex)
        {
            _action = "The primary could not be changed. " + ex.ToUserMessage();
            StateHasChanged();
            return;
        }

        // The order of cases matters: the reflected check has to come before the email and phone
        // cases, because a reflected email would otherwise match IsEmail. The last ContactPointRow
        // case takes every contact that is not an email as a phone number.
        switch (row)
        {
            // A disability with Id 0 does not match here and falls through to default. Example:
            // disabilities [3, 7] with 7 chosen sends the list [3, 7] and primary 7. With no
            // client details, an empty list goes back.
            case DisabilityRow d when d.Id != 0:
                {
                    baseline.DisabilityIds = subject.ServiceClientDetails?.DisabilityIds.ToList()
                        ?? new List<int>();
                    baseline.PrimaryDisabilityId = d.Id;
                    break;
                }

            // Reflected contact rows are refused before any email or phone handling.
            case ContactPointRow c when c.IsReflected:
                _action = "Changing this primary is not available yet.";
                StateHasChanged();
                return;

            case ContactPointRow contact when contact.IsEmail:
                // With no usable address on the record, the email list is left alone and nothing
                // is saved.
                if (!subject.Emails.Any(EmailField.Usable))
                {
                    _action = "Changing this primary is not available yet.";
                    StateHasChanged();
                    return;
                }
                baseline.Emails = subject.Emails
                    .Select(EmailField.ToUpdate)
                    .ToList();
                // Only the chosen address becomes primary, here and in Email. The rest of the email
                // list goes back unchanged.
                baseline.Emails.ForEach(e => e.IsPrimary = e.Email == contact.Value.Trim());
                // Email takes the row's value as shown, while the comparison above uses the
                // trimmed value.
                baseline.Email = contact.Value;
                break;

            case ContactPointRow contact:
                // The phone case follows the email case: it is refused when no number is usable,
                // and otherwise only the primary flags change.
                if (!subject.PhoneNumbers.Any(PhoneField.Usable))
                {
                    _action = "Changing this primary is not available yet.";
                    StateHasChanged();
                    return;
                }
                baseline.PhoneNumbers = subject.PhoneNumbers
                    .Select(PhoneField.ToUpdate)
                    .ToList();
                // Only the chosen number becomes primary. The rest of the list goes back unchanged.
                baseline.PhoneNumbers.ForEach(n => n.IsPrimary = n.Number == contact.Value.Trim());
                break;

            case PlaceRow p:
                // The place is looked up in the loaded model rather than taken from the row, so
                // the request below can carry every stored field.
                var loaded = _model.Places.FirstOrDefault(pl => pl.Id == p.Id);
                if (loaded is null)
                {
                    _action = "Changing this primary is not available yet.";
                    StateHasChanged();
                    return;
                }

                try
                {
                    // A place is saved on the place itself, rebuilt field by field from what was
                    // loaded, with only IsDefault forced to true.
                    await Api.UpdateMeetingPlaceAsync(loaded.Id, new MeetingPlaceRequest
                    {
                        AddressType = loaded.AddressType,
                        Name = loaded.Name,
                        AddressLine1 = loaded.AddressLine1,
                        AddressLine2 = loaded.AddressLine2,
                        City = loaded.City,
                        PostCode = loaded.PostCode,
                        Notes = loaded.Notes,
                        RegionId = loaded.RegionId,
                        Suburb = loaded.Suburb,
                        DistrictId = loaded.DistrictId,
                        Latitude = loaded.Latitude,
                        Longitude = loaded.Longitude,
                        IsDefault = true,
                    });
                    // The reload runs only after a successful save, and a failure in either the
                    // save or the reload lands in the catch.
                    await LoadAsync();
                }
                catch (Exception ex)
                {
                    _action = "The primary could not be changed. " + ex.ToUserMessage();
                }
                StateHasChanged();
                // It returns here so the person's record is not also saved below.
                return;

            // Any other row, including a disability with Id 0, is refused with a message.
            default:
                _action = "Changing this primary is not available yet.";
                StateHasChanged();
                return;
        }

        try
        {
            // The disability, email and phone cases reach this point with their one change made on
            // the baseline.
            await Api.UpdateUserAsync(subject.Id, baseline);
            await LoadAsync();
        }
        catch (Exception ex)
        {
            _action = "The primary could not be changed. " + ex.ToUserMessage();
        }
        StateHasChanged();
    }

    async Task ApplyModelAsync(ProfileModel model)
    {
        // The model is stored first, because every step below reads it through _model.
        _model = model;

        TakeServerBasis();

        if (_own)
        {
            // The model is kept under this Id only when _own is set.
            Mine.Set(Id, _model);
        }

        // Most editor rights are copied one to one from Access. The exceptions are
        // CanSeeHumanResources, which comes from HrAccess, CanSetGuaranteedHours, which is
        // derived, and DocumentsOnStaff, which comes from the model.
        _editor.CanSetGstRegistered = _model.Access.CanSetGstRegistered;
        _editor.CanCredit = _model.Access.CanCredit;
        _editor.CreditIsRequest = _model.Access.CreditIsRequest;
        _editor.CanManageDeposits = _model.Access.CanManageDeposits;
        _editor.IsAdministrator = _model.Access.IsAdministrator;
        _editor.CanDeleteClaims = _model.Access.CanDeleteClaims;
        _editor.CanAddContractors = _model.Access.CanAddContractors;
        _editor.ManagesClaims = _model.Access.ManagesClaims;
        _editor.CanAddPaymentInformation = _model.Access.CanAddPaymentInformation;
        _editor.CanAddClaims = _model.Access.CanAddClaims;
        _editor.CanManageFunding = _model.Access.CanManageFunding;
        _editor.CanChangeReviewRule = _model.Access.CanChangeReviewRule;
        _editor.ApprovesPayeesOnEntry = _model.Access.ApprovesPayeesOnEntry;
        _editor.CanChangePaidDirect = _model.Access.CanChangePaidDirect;
        _editor.CanChangePaymentInformation = _model.Access.CanChangePaymentInformation;
        _editor.ReadsPayeeFiles = _model.Access.ReadsPayeeFiles;
        _editor.CanChangeRates = _model.Access.CanChangeRates;
        _editor.CanChangeAdminPercentage = _model.Access.CanChangeAdminPercentage;
        _editor.CanChangePlannedPurchases = _model.Access.CanChangePlannedPurchases;
        _editor.CanChangeServicesPurchased = _model.Access.CanChangeServicesPurchased;
        _editor.ViewerUserId = _model.Access.ViewerUserId;
        _editor.CanApproveExits = _model.Access.CanApproveExits;
        _editor.CanExitServices = _model.Access.CanExitServices;
        _editor.CanWithdrawExits = _model.Access.CanWithdrawExits;
        _editor.CanAddAuthorisation = _model.Access.CanAddAuthorisation;
        _editor.CanManageServices = _model.Access.CanManageServices;
        _editor.CanHoldServices = _model.Access.CanHoldServices;
        _editor.CanChangeAccessCodes = _model.Access.CanChangeAccessCodes;
        _editor.CanChangeMentalHealth = _model.Access.CanChangeMentalHealth;
        _editor.CanSeeHumanResources = _model.Access.HrAccess;
        _editor.CanEditHr = _model.Access.CanEditHr;
        _editor.CanChangePosition = _model.Access.CanChangePosition;
        _editor.CanChangeBankDetails = _model.Access.CanChangeBankDetails;
        _editor.CanChangePayrollInputs = _model.Access.CanChangePayrollInputs;
        // Guaranteed hours need both administrator rights and general edit rights; either one
        // alone leaves this false.
        _editor.CanSetGuaranteedHours = _model.Access.IsAdministrator && _model.Access.CanEdit;
        _editor.CanAddDocuments = _model.Access.CanAddDocuments;
        _editor.CanRemoveDocuments = _model.Access.CanRemoveDocuments;
        _editor.CanChangeTaxiBookings = _model.Access.CanChangeTaxiBookings;
        _editor.CanChangeTaxiAccounts = _model.Access.CanChangeTaxiAccounts;
        _editor.CanAddPlaces = _model.Access.CanAddPlaces;

        _editor.DocumentsOnStaff = _model.IsStaff;

        _editor.CanEditRecords = _model.Access.CanEdit;
        _editor.KeepsNotToBeSent = _model.Access.KeepsNotToBeSent;
        _editor.WritesJournals = _model.Access.WritesJournals;

        // _freshnessSource may be null, in which case nothing is told of the load.
        _freshnessSource?.Loaded();

        // A new context is built on every apply, so the tabs always see this model's rights.
        // CanEditBanking is true when either bank details or payroll inputs may be changed, and
        // ReadsOwnRecord is true when the viewer's id equals the page's Id.
        _ctx = new ProfileContext
        {
            CanEdit = _model.Access.CanEdit,
            CanEditHr = _model.Access.CanEditHr,
            CanChangePayrollInputs = _model.Access.CanChangePayrollInputs,
            CanEditBanking = _model.Access.CanChangeBankDetails
                || _model.Access.CanChangePayrollInputs,
            CanManageAlerts = _model.Access.CanManageAlerts,
            KeepsNotToBeSent = _model.Access.KeepsNotToBeSent,
            CanChangePlaces = _model.Access.CanAddPlaces,
            CanManageTeamMembers = _model.Access.CanManageTeamMembers,
            ReadsAlerts = _model.Access.ReadsAlerts,
            CanApproveExits = _model.Access.CanApproveExits,
            CanManageServices = _model.Access.CanManageServices,
            CanExitServices = _model.Access.CanExitServices,
            CanHoldServices = _model.Access.CanHoldServices,
            CanAddAuthorisation = _model.Access.CanAddAuthorisation,
            CanAdjustFunding = _model.Access.CanAdjustFunding,
            CanManageDeposits = _model.Access.CanManageDeposits,
            CanManageFunding = _model.Access.CanManageFunding,
            CanChangeRates = _model.Access.CanChangeRates,
            CanChangeAdminPercentage = _model.Access.CanChangeAdminPercentage,
            CanChangePlannedPurchases = _model.Access.CanChangePlannedPurchases,
            CanChangeServicesPurchased = _model.Access.CanChangeServicesPurchased,
            ReadsFundingTerms = _model.Access.ReadsFundingTerms,
            ReadsFunderBilling = _model.Access.ReadsFunderBilling,
            OpensFundingCentre = _model.Access.OpensFundingCentre,
            ReadsFundingAsFinance = _model.Access.ReadsFundingAsFinance,
            ReadsOwnRecord = _model.Access.ViewerUserId == Id,
            CanChangeMentalHealth = _model.Access.CanChangeMentalHealth,
            Copy = CopyAsync,
            Call = CallAsync,
            Email = EmailAsync,
            OpenMaps = OpenMapsAsync,
            Edit = Edit,
            Add = Add,
            EditFromDocument = EditFromDocument,
            SetPrimary = SetPrimary,
            Remove = Remove,
            DocumentsLoaded = OnServiceLineDetailLoaded,
            ClaimsLoaded = OnClaimsLoaded,
            PaymentsLoaded = OnPaymentsLoaded,
            DepositLoaded = OnDepositLoaded,
            PlannedLoaded = OnPlannedPurchasesLoaded,
            FundingLoaded = OnLineFundingLoaded,
            PersonDocumentsLoaded = OnPersonDocumentsLoaded,
            TaxisLoaded = OnTaxisLoaded,
            ConsentsLoaded = OnConsentsLoaded,
            NotToBeSentLoaded = OnNotToBeSentLoaded,
            FunderBillingLoaded = OnFunderBillingLoaded,
            NotesLoaded = OnNotesLoaded,
            FundingSelection = OnFundingSelected,
            FixFunding = OpenFix,
            ReturnFromFile = ReturnFromFileAsync,
            Reload = () => LoadAsync(),
            OpenHazard = OpenHazard,
            OpenTraining = OpenTraining,
            Shown = RememberExport,
            Export = OpenExport,

            Requests = CurrentLockRequests,
            PersonFirst = CurrentPersonFirst,
            AskFor = AskForSection,
            AskReason = OpenReasonOverlay,
            ViewingAs = CurrentViewingAs,
            SendRequest = SendAccessRequestAsync,
            WithdrawRequest = WithdrawAccessRequestAsync,
        };

        // An empty tab, or one that this person's model does not list, falls back to Landing.
        // Example: _tab "funding" on a record without a funding tab becomes Landing.
        if (_tab.Length == 0 || !_model.Tabs.Any(t => t.Key == _tab))
        {
            _tab = Landing;
        }

        RegisterPrimary();

        // The trail is recorded once per person, so a reload of the same record does not record it
        // again.
        if (_trailedId != Id)
        {
            _trailedId = Id;
            RecordTrail();
        }

        await LoadSupervisorAsync();
        _editor.SetPlaces(_model.Places);

        // The reference lists are started here but not awaited; the task is handed to the referral
        // and draft openers to wait on.
        var references = _editor.EnsureReferenceListsAsync(!OneClient.IsOn);

        var services = _model.Services;
        // Service context is set only when services loaded with no failure. Otherwise an already
        // completed task is used, so anything waiting on it goes ahead at once.
        var serviceContext = services is { LoadFailure: null }
            ? _editor.SetServiceContextAsync(services.ClientId, services.Source)
            : Task.CompletedTask;

        // Someone able to record an exit needs the amount on deposit to say how
        // much of it is being returned. Only where the caller is meant to open a
        // person's funding at all.
        var readsDeposit = _model.Access.ReadsClientLedger && !_model.Access.IsLocked("funding");

        if (!readsDeposit)
        {
            // Handed over empty, so anything still on screen from a client before gives way
            // instead of standing in for this one.
            _editor.DepositLoaded(null, default);
        }

        // A pending exit on any service line makes the deposit load awaited before the page goes
        // on. Example: one line with IsExitPending set loads the deposit for s.ClientId here.
        if (readsDeposit
            && services is { LoadFailure: null } s
            && s.Source.Any(l => l.IsExitPending))
        {
            await _editor.LoadDepositForExitAsync(s.ClientId);
        }
        else if (readsDeposit && _model.Access.CanExitServices)
        {
            // Someone who can read funding expects it to be here where they look for it.
            if (services is { LoadFailure: null } live
                && live.Source.Any(l => l.Status != Raldalio.Core.Enums.ServiceLineStatus.Closed))
            {
                // With no exit pending but at least one line not Closed, the deposit is started
                // without waiting, so the rest of the apply is not held up by it.
                _ = _editor.LoadDepositForExitAsync(live.ClientId);
            }
        }

        // "New referral" opens the referral form once, and only once, so it
        // is not re-opened on every redraw.
        if (OpenQuery == "newreferral" && _referralOpenedFor != Id)
        {
            _referralOpenedFor = Id;
            // The referral opener is started without awaiting, and waits on the reference and
            // service tasks itself.
            OpenReferralWhenReadyAsync(references, serviceContext);
        }

        // "Open agreement" opens the requested agreement once, so a redraw
        // never opens it again.
        if (OpenQuery is { Length: > 0 } agreement
            && agreement.StartsWith("agreement:", StringComparison.Ordinal)
            && int.TryParse(agreement.AsSpan("agreement:".Length), out var agreementId)
            && LineQuery is { } lineId
            && _agreementOpenedFor != Id)
        {
            _agreementOpenedFor = Id;
            StartAgreement(new AgreementOpen(lineId, agreementId, AgreementOpenKind.Record));
        }

        OpenReturnedFromAddress();

        // A requested view is held once per person, to be opened when the
        // page is ready for it.
        if (OpenQuery is { Length: > 0 } view
            && view.StartsWith("view:", StringComparison.Ordinal)
            && !view.StartsWith("view:claim:", StringComparison.Ordinal)
            && _pendingViewOpenedFor != Id)
        {
            _pendingViewOpenedFor = Id;
            // The view is only held here; it is opened later, when the page is ready for it.
            _pendingView = view;
        }

        // A held draft is picked up once, when it is on this page.
        if (OpenQuery is { Length: > 0 } held
            && held.StartsWith("draft:", StringComparison.Ordinal)
            && _heldDraftFor != Id)
        {
            _heldDraftFor = Id;
            // The draft key is what follows the prefix. Example: "draft:abc" holds "abc".
            _heldDraft = held["draft:".Length..];
            // Only held for a limited time.
            _heldDraftUntilUtc = DateTime.UtcNow + HeldDraftWait;

            // Once the request is read, it is taken out of the address.
            Nav.NavigateTo(
                string.IsNullOrEmpty(TabQuery)
                    ? $"/people/{Id}"
                    : $"/people/{Id}?tab={Uri.EscapeDataString(TabQuery)}",
                replace: true);

            // The draft opener runs after the address is cleaned, and waits on the same reference
            // and service tasks as the referral opener.
            OpenHeldDraftWhenReadyAsync(references, serviceContext);
        }
    }
}
