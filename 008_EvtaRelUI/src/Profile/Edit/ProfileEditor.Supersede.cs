/*
 * Builds several edit pages of the profile editor and writes their results. The bank and KiwiSaver
 * page and the credential-delete page add rows to Items. They also set delegates (_refuse,
 * _moneyCheck, _apply, _commit) that the editor calls later, so each builder must run before its
 * page is saved. The supersede path writes one or more service-document edits and may create a new
 * row or a follow-on authorisation, then attaches pending files and queues the next service. The
 * taxi members read state stored by SetTaxis, so the taxi lookups and the blocker return null or a
 * "not loaded" answer until SetTaxis has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Raldalio.Application.DTOs.Services;
using Raldalio.Application.DTOs.Taxis;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Client.Import;
using Raldalio.Client.Profile;

namespace EvtaRel.UI.Profile.Edit;

public sealed partial class ProfileEditor
{
    /// <summary>
    /// AddTaxiBookingBlocker checks this before anything else, so without it the message about
    /// position is returned even when the taxis have not loaded.
    /// </summary>
    public bool CanChangeTaxiBookings { get; set; }

    public bool CanChangeTaxiAccounts { get; set; }

    public bool CanAddPlaces { get; set; }

    /// <summary>
    /// Each of the two grants decides, row by row, whether the field is editable or shown locked
    /// with its current value. The delegates set here capture the fields and the grant flags as
    /// they are at build time. The method always returns true, even when StaffDetails is null, in
    /// which case every field starts empty.
    /// </summary>
    private bool BuildBank(UserDetailDto user)
    {
        var staff = user.StaffDetails;
        SetHead("Banking & KiwiSaver");

        _holdsBankAccount = true;
        var account = NeverOfflineField.From(new TextField("Bank account", staff?.BankAccountNumber, note: "00-0000-0000000-00"),
            typeof(StaffDetailsDto), nameof(StaffDetailsDto.BankAccountNumber));
        var accountName = NeverOfflineField.From(new TextField("Account name", staff?.BankAccountName,
            note: "The bank matches a direct credit on it, and a mismatch is returned"),
            typeof(StaffDetailsDto), nameof(StaffDetailsDto.BankAccountName));

        // These labels must match the switch below and KiwiSaverChoice exactly; any label those do
        // not name is saved as null, the same as "Not set".
        IReadOnlyList<string> kiwiChoices = new[] { "Not set", "Enrolled", "Not enrolled", "Opted out", "Savings suspension" };
        // A null staff record or an enum value not listed falls to "Not set".
        var kiwiChoice = staff?.KiwiSaverStatus switch
        {
            Raldalio.Core.Enums.KiwiSaverStatus.Enrolled => "Enrolled",
            Raldalio.Core.Enums.KiwiSaverStatus.NotEnrolled => "Not enrolled",
            Raldalio.Core.Enums.KiwiSaverStatus.OptedOut => "Opted out",
            Raldalio.Core.Enums.KiwiSaverStatus.SavingsSuspension => "Savings suspension",
            _ => "Not set",
        };
        var kiwiSaver = NeverOfflineField.From(new SelectField("KiwiSaver", kiwiChoices, kiwiChoice),
            typeof(StaffDetailsDto), nameof(StaffDetailsDto.KiwiSaverStatus));
        // The "0.##" format drops trailing zeros, so 3.00 shows as "3" and 3.50 as "3.5".
        var rate = NeverOfflineField.From(new TextField("Contribution rate", staff?.KiwiSaverContributionRate?.ToString("0.##"),
            note: "Percent. On the KS2 form, not the payroll one"),
            typeof(StaffDetailsDto), nameof(StaffDetailsDto.KiwiSaverContributionRate));
        // Bank details and KiwiSaver are separate grants: each closes only the rows it covers.
        bool money = CanChangeBankDetails;
        bool kiwi = CanChangePayrollInputs;

        Items.Add(new FieldRow(money ? account : Lock("Bank account", staff?.BankAccountNumber)));
        Items.Add(new FieldRow(money ? accountName : Lock("Account name", staff?.BankAccountName)));
        // A locked KiwiSaver row shows null rather than the "Not set" label.
        Items.Add(new FieldRow(kiwi ? kiwiSaver
            : Lock("KiwiSaver", kiwiSaver.Selected == "Not set" ? null : kiwiSaver.Selected)));
        // The locked rate carries a percent sign, so a stored 4 reads "4%".
        Items.Add(new FieldRow(kiwi ? rate
            : Lock("Contribution rate", staff?.KiwiSaverContributionRate is decimal r ? $"{r:0.##}%" : null)));

        var form = new BankForm
        {
            Money = money, Account = account, Kiwi = kiwi, Rate = rate, Staff = staff,
            AccountName = accountName, User = user, KiwiSaver = kiwiSaver,
        };
        // The refusal depends only on the bank grant: without it this message is returned whatever
        // the KiwiSaver grant. With it, the result comes from the form's own validation.
        _refuse = () => !money
            ? "That is the person's bank account. Banking detail is changed under Staff Details, with access to The Money."
            : form.Validate();

        _moneyCheck = form.Check;

        // A field whose grant is missing is sent as null. The delegate always returns null.
        _apply = request =>
        {
            request.BankAccountNumber = money ? account.Value : null;
            request.BankAccountName = money ? accountName.Value : null;
            request.KiwiSaverStatus = kiwi ? KiwiSaverChoice(kiwiSaver.Selected) : null;
            // A blank or unreadable rate is sent as null: "3.5" gives 3.5, and "abc" gives null.
            request.KiwiSaverContributionRate = kiwi && decimal.TryParse(rate.Blank, out var percent) ? percent : null;
            return null;
        };
        return true;
    }

    /// <summary>The KiwiSaver status a label of the picker names; null for Not set.</summary>
    private static Raldalio.Core.Enums.KiwiSaverStatus? KiwiSaverChoice(string? label) => label switch
    {
        "Enrolled" => Raldalio.Core.Enums.KiwiSaverStatus.Enrolled,
        "Not enrolled" => Raldalio.Core.Enums.KiwiSaverStatus.NotEnrolled,
        "Opted out" => Raldalio.Core.Enums.KiwiSaverStatus.OptedOut,
        "Savings suspension" => Raldalio.Core.Enums.KiwiSaverStatus.SavingsSuspension,
        _ => null,
    };

    /// <summary>
    /// The confirmation for clearing or deleting one credential: one page, one
    /// button, and the rows that say what the button changes.
    /// </summary>
    private bool BuildCredentialDelete(UserDetailDto user, string kind)
    {
        // With no staff record there is nothing to confirm, so false is returned and no page is
        // built.
        var staff = user.StaffDetails;
        if (staff is null) return false;
        // The preferred name is used when it is non-empty; otherwise the first name is used.
        string first = user.PreferredName is { Length: > 0 } p ? p : user.FirstName;
        var visaExpiry = ProfileFormat.RealDate(staff.VisaExpiry);
        var licenceExpiry = ProfileFormat.RealDate(staff.DriversLicenceExpiry);

        string credential, detail, status, changes;
        // Each kind sets the four strings shown on the page; any other kind returns false before
        // anything is added.
        switch (kind)
        {
            case "credVisa":
                credential = "Visa expiry";
                detail = staff.PassportNumber is { Length: > 0 } pn ? pn : "Not recorded";
                status = ProfileHumanResources.ExpiryStatus(visaExpiry);
                changes = visaExpiry is null
                    ? "Unchanged — no expiry was stored, so nothing was being watched"
                    : "The visa expiry stops being watched";
                break;
            case "credLicence":
                credential = "Driver licence";
                detail = staff.DriversLicenceNumber is { Length: > 0 } dlc ? dlc : "Not recorded";
                status = ProfileHumanResources.ExpiryStatus(licenceExpiry);
                changes = licenceExpiry is null
                    ? "Unchanged — no expiry was stored, so nothing was being watched"
                    : "The licence expiry stops being watched";
                break;
            case "credPolice":
                credential = "Police check";
                detail = staff.PoliceCheckReference is { Length: > 0 } pcr ? pcr : "Not recorded";
                var policeExpiry = ProfileFormat.RealDate(staff.PoliceCheckExpiry);
                // The status is worked out for today's date from the stored status and expiry; a
                // null result reads "Not recorded".
                status = Raldalio.Core.People.PoliceCheckRules.StatusOn(staff.PoliceCheckStatus, policeExpiry, System.DateTime.Today) is { } s
                    ? ProfileFormat.Humanize(s.ToString()) : "Not recorded";
                changes = policeExpiry is null
                    ? "Unchanged — there was no expiry, so nothing was being watched"
                    : "The police check expiry stops being watched";
                break;
            case "credPassport":
                // The card name and the number come from whichever identity document the record
                // holds.
                var held = IdentityDocumentRules.Held(staff);
                credential = IdentityDocumentRules.CardName(held);
                var number = IdentityDocumentRules.NumberOf(staff, held);
                detail = number is { Length: > 0 } num ? num : "Not recorded";

                // Only a passport has an expiry status. A birth certificate never expires, and
                // anything else reads "Not recorded".
                status = held == Raldalio.Core.Enums.IdentityDocumentType.Passport
                    ? ProfileHumanResources.ExpiryStatus(ProfileFormat.RealDate(staff.IdentityDocumentExpiry))
                    : held == Raldalio.Core.Enums.IdentityDocumentType.BirthCertificate
                        ? "Does not expire" : "Not recorded";
                // Deleting an identity document leaves every watched expiry as it is; the text
                // only says whether a visa expiry exists.
                changes = visaExpiry is null
                    ? "Unchanged — nothing on this record has an expiry being watched"
                    : "Unchanged — the work visa keeps its own expiry";
                break;
            default: return false;
        }

        // Only the visa is "cleared"; every other kind is "deleted", and all confirmations are
        // marked destructive.
        bool clearVisa = kind == "credVisa";
        Confirm(clearVisa ? "Clear" : "Delete", clearVisa ? "Clear the visa expiry" : "Delete this credential",
            destructive: true);

        SetHead(credential, $"{detail} · on {first}'s record.", clearVisa
            ? "Clearing is for an expiry recorded in error. The immigration status and the passport number stay as they are."
            : "Deleting is for a credential recorded in error. One that has expired stays — add the replacement and the record keeps both.");
        Items.Add(new FieldRow(new LockedField("Credential", clearVisa ? "Immigration status" : credential)));
        Items.Add(new FieldRow(new LockedField("Number or reference", detail)));
        Items.Add(new FieldRow(new LockedField("Status", status)));

        Items.Add(new GroupHead("What changes"));
        Items.Add(new FieldRow(new LockedField("This card", kind == "credVisa"
            ? "Stays on Human resources with the expiry date cleared until a new work visa is entered"
            : "Stays on Human resources with its details cleared until a new " + credential.ToLowerInvariant() + " is entered")));
        Items.Add(new FieldRow(new LockedField("Expiry warnings", changes)));
        // This extra row appears only for a held passport with a number while the person is on a
        // visa, because the visa card reads that passport number.
        if (kind == "credPassport" && IdentityDocumentRules.Held(staff) == Raldalio.Core.Enums.IdentityDocumentType.Passport
            && staff.PassportNumber is { Length: > 0 }
            && Raldalio.Core.RightToWork.IsOnVisa(staff.ImmigrationStatus ?? user.ImmigrationStatus, staff.VisaExpiry))
        {
            Items.Add(new FieldRow(new LockedField("Work visa",
                "Loses its Reference — the visa card reads the passport number, and no other column holds it")));
        }
        Items.Add(new FieldRow(new LockedField("Documents filed against it",
            "Stay on this record — the files are not deleted with the credential")));
        Items.Add(new FieldRow(new LockedField("This person's History",
            "Records each detail cleared and who cleared it")));

        // The request starts from every current value and then blanks only the columns of the
        // chosen kind. For credLicence, the type becomes None and the number and expiry null,
        // while the police, identity and visa columns go back unchanged. Dates pass through
        // RealDate, as they did for display.
        _commit = async () =>
        {
            // Every column is sent as it stands, so only the fields this row owns move.
            var change = new UpdateStaffLicensingComplianceRequest
            {
                DriversLicenceType = staff.DriversLicenceType,
                DriversLicenceNumber = staff.DriversLicenceNumber,
                DriversLicenceExpiry = licenceExpiry,
                PoliceCheckStatus = staff.PoliceCheckStatus,
                PoliceCheckReference = staff.PoliceCheckReference,
                PoliceCheckDate = ProfileFormat.RealDate(staff.PoliceCheckDate),
                PassportNumber = staff.PassportNumber,
                IdentityDocumentType = IdentityDocumentRules.Held(staff) ?? Raldalio.Core.Enums.IdentityDocumentType.None,
                BirthCertificateNumber = staff.BirthCertificateNumber,
                IdentityDocumentCountry = staff.IdentityDocumentCountry,
                IdentityDocumentIssued = ProfileFormat.RealDate(staff.IdentityDocumentIssued),
                IdentityDocumentExpiry = ProfileFormat.RealDate(staff.IdentityDocumentExpiry),
                ImmigrationStatus = staff.ImmigrationStatus ?? user.ImmigrationStatus,
                VisaExpiry = visaExpiry,
            };
            // An unmatched kind cannot reach here, because the earlier switch returned false for
            // it.
            switch (kind)
            {
                case "credVisa":
                    // Only the expiry — the status and the passport number stay.
                    change.VisaExpiry = null;
                    break;
                case "credLicence":
                    change.DriversLicenceType = Raldalio.Core.Enums.DriversLicenceType.None;
                    change.DriversLicenceNumber = null;
                    change.DriversLicenceExpiry = null;
                    break;
                case "credPolice":
                    change.PoliceCheckStatus = null;
                    change.PoliceCheckReference = null;
                    change.PoliceCheckDate = null;
                    break;
                case "credPassport":
                    // Only the held identity document goes; with a birth certificate
                    // the passport number stays.
                    if (IdentityDocumentRules.Held(staff) != Raldalio.Core.Enums.IdentityDocumentType.BirthCertificate)
                        change.PassportNumber = null;
                    else
                        change.BirthCertificateNumber = null;
                    change.IdentityDocumentType = Raldalio.Core.Enums.IdentityDocumentType.None;
                    break;
            }
            // An exception from the call is not caught here, so it reaches whatever awaits
            // _commit; null means success.
            await _apiClient.UpdateStaffLicensingComplianceAsync(user.Id, change);
            return null;
        };
        return true;
    }

    /// <summary>
    /// With a follow-on service, the plan must have exactly one edit, because Single throws on zero
    /// or on several.
    /// </summary>
    private async System.Threading.Tasks.Task<string?> WriteSupersedeAsync(SupersedePlan plan, PageService? followOn,
        Raldalio.Application.DTOs.Services.CreateServiceDocumentRequest added)
    {
        if (followOn is not null)
            return await WriteSupersedeAndMoveAsync(plan.Edits.Single(), followOn, added);

        // Several writes: where one is refused, what has been written is stated with it.
        var today = Raldalio.Core.Time.NzClock.Today;
        // The source reads "PO " plus the number from the added request, or else from the page
        // queue's preview; an empty or missing number gives null.
        var source = (added.PurchaseOrderNumber ?? _pageQueue?.Preview.Source.PurchaseOrderNumber) is { Length: > 0 } on
            ? "PO " + on : null;
        var written = new List<string>();
        // The sort key is 0 for an in-place edit that reduces the allocation and does not end
        // later than the original, 1 for a shortening, and 2 for any other in-place edit. OrderBy
        // is stable, so edits with the same key keep the plan's order.
        foreach (var edit in plan.Edits.OrderBy(e => e.InPlace && e.ReducesAllocation && e.NewEnd <= e.Original.EndDate.Date ? 0 : e.InPlace ? 2 : 1))
        {
            // A received date left at its default is taken as today.
            var note = edit.NoteFor(today, added.ReceivedDate == default ? today : added.ReceivedDate, source);
            try
            {
                await _apiClient.UpdateServiceDocumentAsync(edit.Original.Id,
                    edit.InPlace ? InPlaceRequest(edit, added, note) : ShortenedRequest(edit, note));
            }
            catch (Exception ex)
            {
                // The first refusal stops the loop; edits already written are reported with it.
                return Partial(written, Refused(ex));
            }
            // The written list feeds Partial, so its sentences are what the person reads if a
            // later write fails.
            written.Add(edit.InPlace
                ? $"{ReissueSupersede.Long(edit.Original.StartDate)} – {ReissueSupersede.Long(edit.Original.EndDate)} was changed to end {ReissueSupersede.Long(edit.NewEnd)} at {edit.Say(edit.NewFigure)}"
                : $"{ReissueSupersede.Long(edit.Original.StartDate)} – {ReissueSupersede.Long(edit.Original.EndDate)} was shortened to end {ReissueSupersede.Long(edit.NewEnd)}");
        }

        // The new row is written after the shortenings.
        int attachTo;
        // The note lists each superseded period with its original figure. Join skips the blank
        // parts, so an empty Notes field leaves only the "Supersedes" line.
        if (plan.CreatesNew)
        {
            added.Notes = string.Join(Environment.NewLine,
                new[] { added.Notes, $"Supersedes {string.Join(" and ", plan.Edits.Select(e => $"{ReissueSupersede.Long(e.Original.StartDate)} – {ReissueSupersede.Long(e.Original.EndDate)} at {e.Say(e.OriginalFigure)}"))} from {ReissueSupersede.Long(added.StartDate)}." }
                    .Where(s => !string.IsNullOrWhiteSpace(s)));
            try
            {
                // This is opened only when earlier writes succeeded, and the using disposes it
                // when the try block is left.
                using var warnings = written.Count > 0 ? Continuation.Begin() : null;
                attachTo = await _apiClient.CreateServiceDocumentAsync(added);
            }
            catch (Exception ex)
            {
                // The may-have-landed hint is added only when HeldScreens is set and the exception
                // reports it may have landed.
                return Partial(written, Refused(ex), HeldScreens && ex.MayHaveLanded() ? ex.LookWhen() : null);
            }
        }
        else
        {
            // Without a new row, the files go onto the primary edit's original document.
            attachTo = plan.Primary.Original.Id;
        }

        // A file failure comes after every write has succeeded, so the message says the supersede
        // stands; the next service is not queued in that case.
        var failure = await FlushFilesAsync(attachTo);
        if (failure is not null)
            return "The supersede was written, but its file could not be attached. "
                 + failure + " Open the service authorisation and attach the file there.";
        // The next service is queued only when every write and attachment has succeeded.
        QueueNextService();
        return null;
    }

    /// <summary>
    /// The update, the follow-on authorisation and the moved claims go in one call, so a refusal
    /// leaves nothing partly written to report.
    /// </summary>
    private async System.Threading.Tasks.Task<string?> WriteSupersedeAndMoveAsync(SupersedeEdit edit, PageService next,
        Raldalio.Application.DTOs.Services.CreateServiceDocumentRequest added)
    {
        var today = Raldalio.Core.Time.NzClock.Today;
        var purchaseOrder = added.PurchaseOrderNumber ?? _pageQueue?.Preview.Source.PurchaseOrderNumber;
        var source = purchaseOrder is { Length: > 0 } on
            ? "PO " + on : null;
        var note = edit.NoteFor(today, added.ReceivedDate == default ? today : added.ReceivedDate, source);

        // One call: the update, the follow-on authorisation and the moved claims together.
        var followOn = new Raldalio.Application.DTOs.Services.CreateServiceDocumentRequest
        {
            ServiceLineId = edit.Original.ServiceLineId,
            DocumentType = Raldalio.Core.Enums.ServiceDocumentType.ServiceAuthorisation,
            StartDate = next.Start!.Value.Date,
            EndDate = next.End!.Value.Date,
            ReceivedDate = next.IssuedDate ?? added.ReceivedDate,
            EffectiveDate = next.Start!.Value.Date,
            AnnualAllocation = AuthorisationPageRules.AnnualAllocationOf(next.Line.Source)!.Value,
            PurchaseOrderNumber = purchaseOrder,
            Notes = $"Added from the same page as the change to {ReissueSupersede.Long(edit.Original.StartDate)} – {ReissueSupersede.Long(edit.Original.EndDate)}, "
                  + $"with the claims dated after {ReissueSupersede.Long(edit.NewEnd)} moved onto it.",
            OverrideRules = Overriding,
        };

        Raldalio.Application.DTOs.Services.ReissueMoveResultDto result;
        try
        {
            result = await _apiClient.ReissueAndMoveAsync(edit.Original.Id, new Raldalio.Application.DTOs.Services.ReissueMoveRequest
            {
                Update = InPlaceRequest(edit, added, note),
                FollowOn = followOn,
            });
        }
        catch (Exception ex)
        {
            // Nothing was written, so the refusal is returned without any "already written" text.
            return Refused(ex);
        }

        // The pending files go to the new follow-on first and the remaining files to the original;
        // the first failure returns before the second step runs.
        var failedAttach = await AttachPendingToAsync(result.FollowOnId);
        if (failedAttach is not null)
            return "The re-issue was written and the claims moved, but its file could not be attached to the new service authorisation. " + failedAttach;
        var failedFlush = await FlushFilesAsync(edit.Original.Id);
        if (failedFlush is not null)
            return "The re-issue was written and the claims moved, but its file could not be attached. " + failedFlush + " Open the service authorisation and attach the file there.";
        QueueNextService();
        return null;
    }

    /// <summary>
    /// The part of a refused re-issue that did get written, said with what refused it.
    /// </summary>
    private static string Partial(List<string> written, string failure, string? mayHaveLandedLook = null)
    {
        // An override request, or a failure before any write, is returned as it stands.
        if (failure == OverrideAsked || written.Count == 0) return failure;

        // The replacement add may already be on the line; the person is asked to look
        // before adding it again.
        if (mayHaveLandedLook is not null)
            return $"{failure} Already written: {string.Join("; ", written)}. The new service authorisation "
                 + $"may be on the line already: look at the line{mayHaveLandedLook} before you add it again.";

        // Without the hint, the person is told to add the new authorisation again by hand.
        return $"{failure} Already written: {string.Join("; ", written)}. "
             + "Add the service authorisation again to finish: with the older one shortened it is an ordinary add.";
    }

    /// <summary>
    /// Every column is copied from the original except the end date and the notes, which gain the
    /// supersede note.
    /// </summary>
    private UpdateServiceDocumentRequest ShortenedRequest(SupersedeEdit edit, string note)
    {
        // A missing received date is sent as the default value rather than the stored one.
        var original = edit.Original;
        return new UpdateServiceDocumentRequest
        {
            ServiceLineId = original.ServiceLineId,
            DocumentType = original.DocumentType,
            StartDate = original.StartDate,
            EndDate = edit.NewEnd,
            ReceivedDate = original.HasReceivedDate ? original.ReceivedDate : default,
            EffectiveDate = original.EffectiveDate,
            ProcessedDate = original.ProcessedDate,
            WeeklyHours = original.WeeklyHours,
            CoordinationHours = original.CoordinationHours,
            AnnualAllocation = original.AnnualAllocation,
            Band = original.Band,
            DisabilityType = original.DisabilityType,
            Notes = edit.NotesWith(note),
            OverrideRules = Overriding,
        };
    }

    /// <summary>
    /// The period start, band and disability type stay from the original; the end, hours and dates
    /// come from the edit and the re-issue form.
    /// </summary>
    private UpdateServiceDocumentRequest InPlaceRequest(SupersedeEdit edit, Raldalio.Application.DTOs.Services.CreateServiceDocumentRequest added, string note)
    {
        var original = edit.Original;
        // Joined, not replaced: what was entered in the re-issue form belongs to the row that stays.
        var notes = edit.NotesWith(note);
        // Form notes are trimmed and added on their own line after the supersede note.
        if (!string.IsNullOrWhiteSpace(added.Notes))
            notes += Environment.NewLine + added.Notes.Trim();

        // The effective date falls back to the original when the form leaves it null.
        return new UpdateServiceDocumentRequest
        {
            ServiceLineId = original.ServiceLineId,
            DocumentType = original.DocumentType,
            StartDate = original.StartDate,
            EndDate = edit.NewEnd,
            ReceivedDate = added.ReceivedDate,
            EffectiveDate = added.EffectiveDate ?? original.EffectiveDate,
            ProcessedDate = original.ProcessedDate,
            WeeklyHours = edit.NewHours,
            CoordinationHours = added.CoordinationHours,
            AnnualAllocation = edit.Measure == SupersedeMeasure.BankHours
                ? edit.NewAllocation
                : added.AnnualAllocation > 0 ? added.AnnualAllocation : original.AnnualAllocation,
            Band = original.Band,
            DisabilityType = original.DisabilityType,
            PurchaseOrderNumber = added.PurchaseOrderNumber,
            Notes = notes,
            OverrideRules = Overriding,
        };
    }

    /// <summary>Keeps the client's taxi accounts and bookings, and the taxi companies.</summary>
    public void SetTaxis(ClientTaxisDto? taxis, IReadOnlyList<TaxiCompanyDto> companies)
    {
        // The lookups and the blocker below read these fields.
        _taxis = taxis;
        _taxiCompanies = companies;
    }

    /// <summary>
    /// Why a booking cannot be recorded, or null when it can.
    /// </summary>
    public string? AddTaxiBookingBlocker()
    {
        // The checks run in order: position, then loading, then having at least one account.
        if (!CanChangeTaxiBookings)
            return "Recording taxi bookings is not part of your position.";
        if (_taxis is null)
            return "The taxi accounts have not loaded yet. Try again in a moment.";
        return _taxis.Accounts.Count == 0
            ? "There is no taxi account to charge a booking to. Ask your manager to have one set up under Taxi accounts first."
            : null;
    }

    /// <summary>
    /// A key that is not an integer, taxis that have not loaded, or an unknown id each give null.
    /// </summary>
    private TaxiAccountDto? TaxiAccount(string key)
        => int.TryParse(key, out var id) && _taxis is not null
            ? _taxis.Accounts.FirstOrDefault(a => a.Id == id)
            : null;

    private TaxiBookingDto? TaxiBooking(string key)
        => int.TryParse(key, out var id) && _taxis is not null
            ? _taxis.Bookings.FirstOrDefault(b => b.Id == id)
            : null;

    /// <summary>
    /// This is the same naming rule as the credential page: the preferred name when it is
    /// non-empty, otherwise the first name.
    /// </summary>
    private static string TaxiFirst(UserDetailDto user)
        => user.PreferredName is { Length: > 0 } p ? p : user.FirstName;

    private void SetTaxiClientLine(UserDetailDto user)
    {
        // A rerouted contact shows the effective phone; otherwise the primary phone is shown. The
        // mobility-card flag is false until the taxis have loaded.
        HeadPerson = Raldalio.Client.Profile.TaxiRules.ClientLine(user.FullName,
            user.IsContactRerouted ? user.EffectivePhone : user.PrimaryPhone, user.ContactWithheld,
            user.IsContactRerouted, user.EffectiveContactName, user.EffectiveContactLabel,
            _taxis?.HasTotalMobilityCard == true);
    }

    /// <summary>
    /// A place as a name field and an address picker. A stored value the picker cannot
    /// read goes in as its own street line; left untouched, the answer comes back null.
    /// </summary>
    private (TextField Name, AddressField Place, Func<TaxiPlaceDto?> Answer) TaxiPlaceFields(
        string what, string? stored, TaxiPlaceDto? recorded)
    {
        // The name field starts from the recorded place, and the address field is filled in below.
        var name = new TextField(what + " place name", recorded?.Name, note: "Optional, such as the hospital or the shop.");
        var address = new AddressField(what + " address",
            async query => await _apiClient.GeocodeAutocompleteAsync(query),
            async picked => await _apiClient.GeocodeDetailsAsync(picked),
            true, "Start typing and pick the match.");
        // kept is set only when a loose stored string is seeded. A structured recorded place
        // leaves it null, so the answer is always rebuilt from the fields.
        string? kept = null;
        // The name is captured at build time, so any later edit to the name counts as a change.
        var keptName = name.Value;
        if (recorded is not null && recorded.Street is { Length: > 0 })
            address.Seed(recorded.Street, recorded.Suburb, recorded.City, recorded.Postcode);
        else if (!string.IsNullOrWhiteSpace(stored))
        {
            // The trimmed stored text goes in as a street line, and kept holds what the picker
            // then reads back, for the comparison below.
            address.Seed(stored.Trim());
            kept = address.Value;
        }
        return (name, address, () =>
        {
            // Untouched, the picker hands back exactly what was loaded, so it is not a change.
            if (kept is not null && address.Value == kept && name.Value == keptName) return null;
            // The place is built from the name field's Blank and the address parts.
            return Raldalio.Client.Profile.TaxiRules.Parts(name.Blank, address.Line1, address.Suburb, address.City, address.PostCode);
        });
    }
}
