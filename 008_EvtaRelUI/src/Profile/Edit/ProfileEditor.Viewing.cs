/*
 * Builds the read-only views of a person's records and the taxi booking cancel sheet on the
 * profile editor. BuildView picks a builder from the scope's prefix, builds the normal entry
 * sheet, then calls LockForViewing to turn every field into locked text and to drop all save
 * wiring. After that it sets IsViewing and the Edit, Delete, credit or second-control scopes,
 * which the FromView methods pass to Open. Those scopes are set after LockForViewing, because
 * locking clears ReferralScope and the other save state. ViewActAsync runs a view's own action and
 * reports it the way a save is reported.
 */
using Raldalio.Application.DTOs.Documents;
using Raldalio.Application.DTOs.Services;
using Raldalio.Application.DTOs.Taxis;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client.Funding;
using Raldalio.Client.Profile;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;
using EvtaRel.UI.Services.SaveStatus;

namespace EvtaRel.UI.Profile.Edit;

/// <summary>
/// Viewing a record. The same screen a person enters data on, locked — the one page both of those
/// tasks use.
/// </summary>
public sealed partial class ProfileEditor
{
    /// <summary>Who booked the taxi, who last changed it, and who cancelled it or part of it.</summary>
    private void AddTaxiBookingStamps(TaxiBookingDto booking)
    {
        // Stamp joins a person's name with a time; when there is no ChangedAt, a fixed sentence
        // takes the place of the change stamp.
        Items.Add(new GroupHead("The booking", null));
        Items.Add(new FieldRow(
            new LockedField("Booked by", Raldalio.Client.Profile.TaxiRules.Stamp(booking.BookedByName, booking.BookedAt), null),
            null));
        Items.Add(new FieldRow(
            new LockedField("Last changed", booking.ChangedAt is { } changedAt
                ? Raldalio.Client.Profile.TaxiRules.Stamp(booking.ChangedByName, changedAt)
                : "Not changed since it was booked", null),
            null));
        // A part cancellation is shown whenever CancelledPart is set, even on a booking whose
        // state is not Cancelled. Without a time it falls back to the name alone, then to "Not
        // recorded".
        if (booking.CancelledPart is { } part)
        {
            Items.Add(new FieldRow(
                new LockedField(Raldalio.Client.Profile.TaxiRules.PartLabel(part) + " cancelled by",
                    booking.PartCancelledAt is { } partCancelledAt
                        ? Raldalio.Client.Profile.TaxiRules.Stamp(booking.PartCancelledByName, partCancelledAt)
                        : booking.PartCancelledByName ?? "Not recorded", null),
                null));
            // An empty reason counts as none, so both null and "" show "Not recorded".
            Items.Add(new FieldRow(
                new LockedField("Why", booking.PartCancelReason is { Length: > 0 } partWhy ? partWhy : "Not recorded", null),
                new LockedField("Cancelled with the company", Raldalio.Client.Profile.TaxiRules
                    .ToldLabel(booking.PartCancelledWithCompany), null)));
        }
        // Only a fully cancelled booking goes on to the whole-booking cancel rows; every other
        // state ends after the part rows.
        if (booking.State != TaxiBookingState.Cancelled) return;

        // Same fallback as the part row: name and time, else the name alone, else "Not recorded".
        Items.Add(new FieldRow(
            new LockedField("Cancelled by", booking.CancelledAt is { } cancelledAt
                ? Raldalio.Client.Profile.TaxiRules.Stamp(booking.CancelledByName, cancelledAt)
                : booking.CancelledByName ?? "Not recorded", null),
            null));
        Items.Add(new FieldRow(
            new LockedField("Why", booking.CancelReason is { Length: > 0 } why ? why : "Not recorded", null),
            new LockedField("Cancelled with the company", Raldalio.Client.Profile.TaxiRules
                .ToldLabel(booking.CancelledWithCompany), null)));
    }

    /// <summary>View a taxi booking. Read-only, with Edit and Cancel for whoever may change it.</summary>
    private bool BuildTaxiBookingView(UserDetailDto user, string key)
    {
        // An unknown key returns false, and BuildView passes that straight back to its caller.
        var booking = TaxiBooking(key);
        if (booking is null) return false;
        // One date, read once from NzClock, drives the pick-up wording, the repeat line and the
        // changeability check, so they all agree.
        var today = Raldalio.Core.Time.NzClock.Now.Date;
        // The client's name from TaxiFirst is used in the note label and the visit hint below.
        var who = TaxiFirst(user);
        SetHead(
            Raldalio.Client.Profile.TaxiRules.Trip(booking),
            $"{Raldalio.Client.Profile.TaxiRules.Pickup(booking.PickupAt, today)} · {booking.CompanyName}",
            null);
        SetTaxiClientLine(user);
        // HeadCompany is a delegate, so the company line is worked out when it is read, from the
        // captured booking.
        HeadCompany = () => Raldalio.Client.Profile.TaxiRules.CompanyLine(
            booking.CompanyName, booking.CompanyPhone);
        // ReferenceFact returns a label and value pair; a null value shows "None".
        var (referenceLabel, reference) = Raldalio.Client.Profile.TaxiRules.ReferenceFact(booking.AccountReference);

        Items.Add(new FieldRow(
            new LockedField("Company", booking.CompanyName, null),
            null));
        // The reference row is hidden only when the roster says BookingsOnly; with no roster
        // loaded it is shown. The hint showing the trimmed raw reference appears only when
        // CostCentre finds one in it.
        if (_taxis?.BookingsOnly != true)
            Items.Add(new FieldRow(
                new LockedField(referenceLabel, reference ?? "None",
                    Raldalio.Client.Profile.TaxiRules.CostCentre(booking.AccountReference) is null
                        ? null
                        : "Recorded as " + booking.AccountReference.Trim()),
                new LockedField("Our account number", booking.CompanyAccountNumber ?? "None", null)));
        // The date uses the NZ culture with a short weekday, the day, a short month and a
        // four-digit year.
        Items.Add(new FieldRow(
            new LockedField("Date", booking.PickupAt.ToString("ddd d MMM yyyy",
                Raldalio.Core.NzCulture.Nz), null),
            new LockedField("Pick-up time", Raldalio.Client.Profile.TaxiRules.Time(booking.PickupAt), null)));
        // Later counts the booked repeats after this one in the loaded roster, or in an empty list
        // when there is none. For example, 2 gives "2 more still booked after this one" and 0
        // gives the last-one sentence.
        if (booking.Repeat is { } r)
        {
            var later = Raldalio.Client.Profile.TaxiRules.Later(booking,
                _taxis?.Bookings ?? []);
            Items.Add(new FieldRow(
                new LockedField("Repeats", Raldalio.Client.Profile.TaxiRules.RepeatLine(r, today),
                    later == 0
                        ? "The last one of the repeat still booked."
                        : $"{later} more still booked after this one."),
                null));
        }

        // PartsFor matches each stored place and its text against the client's own places, so the
        // address can be shown in parts.
        var places = TaxiClientPlaces(false);
        AddTaxiPlace("Pick up from", booking.PickupFrom,
            Raldalio.Client.Profile.TaxiRules.PartsFor(booking.PickupFromPlace, booking.PickupFrom, places));
        AddTaxiPlace("Going to", booking.GoingTo,
            Raldalio.Client.Profile.TaxiRules.PartsFor(booking.GoingToPlace, booking.GoingTo, places));

        Items.Add(new GroupHead("The taxi", null));
        // The trip row names any cancelled part. Return pick-up shows only for a return trip with
        // a non-blank time; otherwise it shows "None".
        Items.Add(new FieldRow(
            new LockedField("Trip", booking.IsReturn ? "Return trip" : "One way",
                booking.CancelledPart is { } cut
                    ? $"{Raldalio.Client.Profile.TaxiRules.PartLabel(cut)} is cancelled."
                    : null),
            new LockedField("Return pick-up", booking.IsReturn && !string.IsNullOrWhiteSpace(booking.ReturnPickup)
                ? booking.ReturnPickup : "None", null)));
        Items.Add(new FieldRow(
            new LockedField("Vehicle", Raldalio.Client.Profile.TaxiRules.VehicleLabel(booking.Vehicle), null),
            new LockedField("Total Mobility card", Raldalio.Client.Profile.TaxiRules
                .TotalMobilityUse(booking.UsesTotalMobility), null)));
        // A blank or whitespace booking number shows "None given".
        Items.Add(new FieldRow(
            new LockedField("Booking number", string.IsNullOrWhiteSpace(booking.BookingNumber)
                ? "None given" : booking.BookingNumber, null),
            null));
        // The return number row exists only on return trips; when ReturnNumber yields null it
        // shows "None given".
        if (booking.IsReturn)
            Items.Add(new FieldRow(
                new LockedField("Return booking number", Raldalio.Client.Profile.TaxiRules
                    .ReturnNumber(booking.IsReturn, booking.ReturnBookingNumber) ?? "None given", null),
                null));
        // Prose is set only when a note exists, so the fallback text is not marked as prose.
        Items.Add(new FieldRow(
            new LockedField("For whoever is with " + who, booking.Note ?? "Nothing written", null) { Prose = booking.Note is not null },
            null));
        if (booking.CompanyPhone is { Length: > 0 } phone)
            Items.Add(new FieldRow(new LockedField("The company's phone", phone, null), null));

        // The support person row needs a loaded roster and ShowsVisits to agree; VisitLine reads
        // the roster's visits for this booking.
        var roster = _taxis;
        if (roster is not null && Raldalio.Client.Profile.TaxiRules.ShowsVisits(roster.Visits))
            Items.Add(new FieldRow(
                new LockedField("Support person at pick-up",
                    Raldalio.Client.Profile.TaxiRules.VisitLine(booking, roster.Visits),
                    "Read from the roster: who is with " + who + " when the taxi comes."),
                null));

        // The confirmation is shown in a file group that is read-only and takes no attachments,
        // holding the one stored row built by TaxiConfirmationRow.
        if (booking.Confirmation is { } confirmation)
        {
            var group = new FilesField(null, "User", "TaxiConfirmation", null)
            {
                Heading = "The company's confirmation",
                ReadOnly = true,
                Attaches = false,
            };
            group.SetStored([TaxiConfirmationRow(booking.ClientId, confirmation)]);
            Items.Add(group);
        }

        // Stamps are added last, then everything is locked. LockedField and FilesField items pass
        // through LockedForViewing unchanged, and locking also clears _commit and the other save
        // state.
        AddTaxiBookingStamps(booking);
        LockForViewing();
        IsViewing = true;
        // Edit and Cancel are offered only when the viewer may change taxi bookings and
        // IsChangeable holds for today. Both scopes carry the booking id.
        if (CanChangeTaxiBookings && Raldalio.Client.Profile.TaxiRules.IsChangeable(booking, today))
        {
            ViewEditScope = $"taxibooking:{booking.Id}";
            ViewSecondaryLabel = "Cancel booking";
            ViewSecondaryScope = $"canceltaxibooking:{booking.Id}";
            ViewSecondaryTitle = "Record that this booking is cancelled. Ring the company as well.";
        }
        return true;
    }

    /// <summary>Cancel a taxi booking: know the number, ring, then record what happened.</summary>
    private bool BuildCancelTaxiBooking(UserDetailDto user, string key)
    {
        // This repeats the view's checks, permission and then changeability for today, so the
        // cancel sheet opens only for a booking whose view would offer Cancel.
        if (!CanChangeTaxiBookings || TaxiBooking(key) is not { } booking) return false;
        var today = Raldalio.Core.Time.NzClock.Now.Date;
        if (!Raldalio.Client.Profile.TaxiRules.IsChangeable(booking, today)) return false;

        // The confirm step is marked destructive.
        Confirm("Cancel", "Cancel the booking", destructive: true);
        SetHead(
            Raldalio.Client.Profile.TaxiRules.Trip(booking),
            $"{Raldalio.Client.Profile.TaxiRules.Pickup(booking.PickupAt, today)} · {booking.CompanyName}",
            "Cancelling here does not cancel with the company. Ring them as well.");
        SetTaxiClientLine(user);
        HeadCompany = () => Raldalio.Client.Profile.TaxiRules.CompanyLine(
            booking.CompanyName, booking.CompanyPhone);

        Items.Add(new FieldRow(
            new LockedField("Booking", Raldalio.Client.Profile.TaxiRules
                .Pickup(booking.PickupAt, today) + " · " + Raldalio.Client.Profile.TaxiRules.Trip(booking), null),
            null));
        // The booking number carries a hint to quote it on the phone; a blank one shows "None
        // given".
        Items.Add(new FieldRow(
            new LockedField("Booking number", string.IsNullOrWhiteSpace(booking.BookingNumber)
                ? "None given" : booking.BookingNumber, "Quote it when you ring the company."),
            null));
        // The return number row appears only when ReturnNumber yields one.
        if (Raldalio.Client.Profile.TaxiRules.ReturnNumber(booking.IsReturn, booking.ReturnBookingNumber) is { } returnNumber)
            Items.Add(new FieldRow(
                new LockedField("Return booking number", returnNumber, "The taxi back's own number."),
                null));
        if (booking.CompanyPhone is { Length: > 0 } phone)
            Items.Add(new FieldRow(new LockedField("The company's phone", phone, null), null));

        // The "Which bookings" choice is created every time and defaults to "This one". It is
        // shown only when later is above zero, so with no later repeats TaxiCancellation always
        // sees "This one".
        var later = Raldalio.Client.Profile.TaxiRules.Later(booking,
            _taxis?.Bookings ?? []);
        var which = new SelectField("Which bookings", ["This one",
            Raldalio.Client.Profile.TaxiRules.AndLater(later)], "This one")
        { AsSegments = true };
        if (booking.Repeat is { } repeat)
            Items.Add(new FieldRow(new LockedField("Repeats",
                Raldalio.Client.Profile.TaxiRules.RepeatLine(repeat, today), null), null));
        if (later > 0) Items.Add(new FieldRow(which, null));

        // halves is true only for a return trip with neither part cancelled, and only then is the
        // taxi choice shown, defaulting to "Both". With one part already cancelled, a locked row
        // names the other part instead; a one-way trip gets neither row.
        var halves = booking.IsReturn && booking.CancelledPart is null;
        var whichTaxi = new SelectField("Which taxi",
            [.. Raldalio.Client.Profile.TaxiRules.WhichTaxis], "Both") { AsSegments = true };
        if (halves)
        {
            Items.Add(new FieldRow(whichTaxi, null));
        }
        else if (booking.CancelledPart is { } cut)
        {
            Items.Add(new FieldRow(new LockedField("Still booked",
                Raldalio.Client.Profile.TaxiRules.PartLabel(Raldalio.Client.Profile.TaxiRules.OtherPart(cut)),
                Raldalio.Client.Profile.TaxiRules.PartLabel(cut) + " is already cancelled, so cancelling this cancels the booking."),
                null));
        }

        // Why has no default value. The company answer offers the first item of each entry in
        // Told.
        var why = new SelectField("Why", [.. Raldalio.Client.Profile.TaxiRules.CancelReasons], null, true);
        var told = new SelectField("Cancelled with the company",
            [.. Raldalio.Client.Profile.TaxiRules.Told.Select(t => t.Item1)], null, true);
        Items.Add(new FieldRow(why, null));
        Items.Add(new FieldRow(told, null));
        Items.Add(new GroupHead("What changes", null));
        // TaxiCancellation holds the live fields and the editor, so its Outcome and CancelAsync
        // read whatever is chosen when they run. Outcome feeds the "What changes" line.
        var cancel = new TaxiCancellation
        {
            booking = booking, later = later, which = which, halves = halves,
            whichTaxi = whichTaxi, why = why, told = told, editor = this,
        };
        Items.Add(new FieldRow(
            new DerivedField("The booking", cancel.Outcome, null, false), null));

        // The cancel goes through the service's CancelTaxiBookingAsync, with the reason and the
        // company's answer checked first; null means the cancel landed.
        _commit = cancel.CancelAsync;
        return true;
    }

    /// <summary>
    /// Maps the stored confirmation onto the DocumentListDto shape the file group lists. The owner
    /// is the client, as a "User" record whose id is written in invariant culture, filed under
    /// TaxiConfirmation. FilesField.Size gives the readable size, and the other positional values
    /// are fixed.
    /// </summary>
    private static DocumentListDto TaxiConfirmationRow(
        int clientId, TaxiConfirmationDto confirmation) =>
        new(
            confirmation.DocumentId,
            "User",
            clientId.ToString(System.Globalization.CultureInfo.InvariantCulture),
            "TaxiConfirmation",
            null,
            confirmation.FileName,
            confirmation.FileSize,
            FilesField.Size(confirmation.FileSize),
            confirmation.ContentType,
            1,
            confirmation.UploadedAt,
            System.Guid.Empty,
            null,
            global::ValraNix.DocumentStorage.Enums.DocumentAccessLevel.Normal,
            null,
            false,
            null,
            null,
            null,
            null,
            false);

    /// <summary>Whether this open is here to look rather than edit.</summary>
    public bool IsViewing { get; private set; }

    /// <summary>The sub-record the Edit control switches to when viewing this one.</summary>
    public string? ViewEditScope { get; private set; }

    /// <summary>The sub-record the Delete control switches to when viewing this one.</summary>
    public string? ViewDeleteScope { get; private set; }

    /// <summary>The label of the view's own action, where it has one.</summary>
    public string? ViewActLabel { get; private set; }

    /// <summary>The hover text of the view's own action.</summary>
    public string? ViewActTitle { get; private set; }

    /// <summary>
    /// With both the delegate and its scope null, ViewActAsync returns at once.
    /// </summary>
    private void ClearViewAct()
    {
        _viewAct = null;
        _viewActScope = null;
    }

    /// <summary>The label of the second control offered while viewing, such as Cancel or Archive.</summary>
    public string? ViewSecondaryLabel { get; private set; }

    /// <summary>The sub-record the second control switches to when viewing this one.</summary>
    public string? ViewSecondaryScope { get; private set; }

    /// <summary>The hover text of the second control.</summary>
    public string? ViewSecondaryTitle { get; private set; }

    /// <summary>Opens the sub-record the second control goes to, from inside this one's Viewing.</summary>
    public void SecondaryFromView()
    {
        // It does nothing until a user is open and a secondary scope has been set by a view
        // builder.
        if (_user is null || ViewSecondaryScope is null) return;
        Open(_user, ViewSecondaryScope);
    }

    /// <summary>The sub-record the Withdraw control switches to when viewing this one.</summary>
    public string? ViewWithdrawScope { get; private set; }

    /// <summary>The hover text of the Withdraw control.</summary>
    public string? ViewWithdrawTitle { get; private set; }

    /// <summary>Opens the sub-record the Withdraw control goes to, from inside this one's Viewing.</summary>
    public void WithdrawFromView()
    {
        // Same guard as the secondary control: it needs an open user and a withdraw scope.
        if (_user is null || ViewWithdrawScope is null) return;
        Open(_user, ViewWithdrawScope);
    }

    /// <summary>
    /// True only when the viewer's id is known and equals the submitter; an unknown viewer never
    /// counts.
    /// </summary>
    private bool SubmittedIt(ServiceDocumentListDto document) =>
        ViewerUserId is { } viewer && document.SubmittedById == viewer;

    /// <summary>
    /// Runs the view's own action: either opens the sub-record it names, or does the work and reports
    /// it the way a save is reported.
    /// </summary>
    public async Task ViewActAsync()
    {
        // A scope takes precedence over a delegate: the action just opens that sub-record, unless
        // a save is in progress.
        if (_viewActScope is { } actScope)
        {
            if (_user is not null && !IsSaving) Open(_user, actScope);
            return;
        }
        if (_viewAct is null || IsSaving) return;
        // When a reason is needed first, ViewActAsync passes itself to ReasonAsked as the callback
        // to run once the reason is given, and stops here.
        if (SaveNeedsReason?.Invoke() ?? false)
        {
            ReasonAsked?.Invoke(ViewActAsync);
            return;
        }

        // Failure state is reset and Changed fires before the work, so the screen shows the save
        // running; the status handle is disposed when the method leaves.
        IsSaving = true;
        Failure = null;
        FailureKind = ProfileFailure.None;
        FailureMayHaveLanded = false;
        using var status = SaveStatus?.Begin(SaveStatusTitle);
        Changed?.Invoke();
        // _caught and _caughtMayHaveLanded are reset so the action can record a connectivity
        // failure it handled itself; they are read only after a refusal.
        _caught = ProfileFailure.None;
        _caughtMayHaveLanded = false;
        try
        {
            var refused = await _viewAct();
            // A non-null string is a refusal. It counts as Connectivity only if the action
            // recorded one, otherwise as Rejected, and may-have-landed applies only to
            // connectivity.
            if (refused is not null)
            {
                Failure = refused;
                FailureKind = _caught == ProfileFailure.Connectivity
                    ? ProfileFailure.Connectivity
                    : ProfileFailure.Rejected;
                FailureMayHaveLanded = FailureKind == ProfileFailure.Connectivity && _caughtMayHaveLanded;
                // An outage that may have landed is reported as not confirmed; every other refusal
                // is reported as failed.
                if (status is not null)
                    await (FailureIsOutage && FailureMayHaveLanded
                        ? status.NotConfirmedAsync(refused)
                        : status.FailedAsync(refused));
                return;
            }
            // On success the saved state is shown, the editor closes, and SavedScope records which
            // scope was saved before Saved fires.
            await ShowSavedAsync(status);
            IsOpen = false;
            SavedScope = _scope;
            Saved?.Invoke();
        }
        catch (Exception ex)
        {
            // A thrown exception is turned into a user message, a failure kind and a
            // may-have-landed flag, then reported with the same outage rule as a refusal.
            Failure = Raldalio.Client.ExceptionUserMessageExtensions.ToUserMessage(ex);
            FailureKind = FailureOf(ex);
            FailureMayHaveLanded = Raldalio.Client.ExceptionUserMessageExtensions.MayHaveLanded(ex);
            if (status is not null)
                await (FailureIsOutage && FailureMayHaveLanded
                    ? status.NotConfirmedAsync(Failure)
                    : status.FailedAsync(Failure));
        }
        finally
        {
            // This runs after success, refusal or exception alike, so IsSaving never stays set.
            IsSaving = false;
            IsSavedTick = false;
            Changed?.Invoke();
        }
    }

    /// <summary>Whether the viewer may change records at all.</summary>
    public bool CanEditRecords { get; set; }

    /// <summary>Whether the viewer may manage services.</summary>
    public bool CanManageServices { get; set; }

    /// <summary>
    /// Opens the sub-record the <i>Edit</i> control goes to, from inside this one's Viewing.
    /// </summary>
    public void EditFromView()
    {
        // It does nothing without an open user and an Edit scope.
        if (_user is null || ViewEditScope is null) return;
        Open(_user, ViewEditScope);
    }

    /// <summary>
    /// Opens the sub-record the <i>Delete</i> control goes to, from inside this one's Viewing.
    /// </summary>
    public void DeleteFromView()
    {
        // It does nothing without an open user and a Delete scope.
        if (_user is null || ViewDeleteScope is null) return;
        Open(_user, ViewDeleteScope);
    }

    private bool BuildView(UserDetailDto user, string scope)
    {
        // All three scopes start null, and each branch fills in only those the viewer may use.
        string? editScope = null, deleteScope = null, creditScope = null;
        // A bad id, an unknown document or a missing service line returns false before anything is
        // built.
        if (scope.StartsWith("authorisation:", StringComparison.Ordinal))
        {
            if (!int.TryParse(scope["authorisation:".Length..], out var id) || ServiceDocument(id) is not { } d
                || ServiceLine(d.ServiceLineId) is not { } line) return false;
            // Exit documents use their own view, and only a non-exit goes through Build. An exit
            // that is not an exit notice can be edited through editexit when CanEditExit allows
            // it.
            if (d.IsExit) BuildExitView(user, d, line); else if (!Build(user, scope)) return false;
            if (d.IsExit && !d.IsExitNotice && CanEditExit(line))
                editScope = $"editexit:{id}";
            if (CanEditRecords && !d.IsExit)
            {
                // An Authorisation needs CanAddAuthorisation to be edited, while other document
                // types need CanManageServices. Delete needs CanManageServices and IsDeletable,
                // and exits never get a Delete.
                if (d.DocumentType == ServiceDocumentType.Authorisation
                    ? CanAddAuthorisation : CanManageServices) editScope = scope;
                if (CanManageServices && d.IsDeletable) deleteScope = $"delete-authorisation:{id}";
            }
        }
        else if (scope.StartsWith("claim:", StringComparison.Ordinal))
        {
            if (!int.TryParse(scope["claim:".Length..], out var id) || Claim(id) is not { } c) return false;
            if (!Build(user, scope)) return false;
            if (OffersClaimChange(c)) editScope = scope;
            // The credit scope is set when ProviderRules.CanCredit accepts the claim's status and
            // the viewer's right.
            if (ProviderRules.CanCredit(c.Status, CanCredit)) creditScope = $"addcredit:{id}";
            if (OffersClaimDelete(c)) deleteScope = $"deleteclaim:{id}";
        }
        else if (scope.StartsWith("note:", StringComparison.Ordinal))
        {
            if (!int.TryParse(scope["note:".Length..], out var id) || Note(id) is not { } n) return false;
            // The note's own panel is built here, in Viewing.
            _buildingNoteView = true;
            try
            {
                if (!Build(user, scope)) return false;
            }
            finally
            {
                _buildingNoteView = false;
            }
            // Edit and Delete are offered together, and only when the note itself says it can
            // change.
            if (n.CanChange) { editScope = scope; deleteScope = $"deletenote:{id}"; }
        }
        else if (scope.StartsWith("document:", StringComparison.Ordinal))
        {
            // Opened to be looked at; offers a Delete only where it may be taken away. There is no Edit.
            if (!Build(user, scope)) return false;
            // The delete scope prefixes the view scope, so "document:7" gives "deletedocument:7".
            if (PersonDocument(scope["document:".Length..]) is { } row &&
                Raldalio.Client.Profile.PersonDocuments.MayRemove(CanRemoveDocuments, row))
                deleteScope = "delete" + scope;
        }
        else if (scope.StartsWith("payment:", StringComparison.Ordinal))
        {
            // The record's own sheet, locked, with one Edit that takes you there.
            if (!int.TryParse(scope["payment:".Length..], out var paymentId)) return false;
            if (!Build(user, scope)) return false;
            // A standard arrangement is never editable. Anything else gets the usual Edit, for whoever
            // may change it.
            var isStandard = _payments.FirstOrDefault(p => p.Id == paymentId)?.Type
                == PaymentInformationType.Standard;
            // A payment that is not found has a null Type, so it counts as non-standard here.
            if (CanChangePaymentInformation && !isStandard) editScope = scope;
            // Anything else can also be archived, or restored once archived.
            if (CanManageFunding && !isStandard
                && _payments.FirstOrDefault(p => p.Id == paymentId) is { } sheet)
            {
                // The archive path does its own locking and returns early, so this path sets no
                // Delete or credit scope. The second control reads Restore for an archived payee
                // and Archive otherwise.
                LockForViewing();
                IsViewing = true;
                ViewEditScope = editScope;
                ViewSecondaryLabel = sheet.IsArchived ? "Restore" : "Archive";
                ViewSecondaryScope = $"archivepayment:{paymentId}";
                ViewSecondaryTitle = sheet.IsArchived
                    ? "Bring this payee back, so new claims can be paid to them again"
                    : "Stop new claims being paid to this payee. Older claims still name them";
                return true;
            }
        }
        else if (scope.StartsWith("billedline:", StringComparison.Ordinal))
        {
            // Billed lines, taxi bookings and not-to-be-sent records return their own builder's
            // result directly, without the shared ending below.
            return BuildBilledLineView(scope["billedline:".Length..]);
        }
        else if (scope.StartsWith("taxibooking:", StringComparison.Ordinal))
        {
            return BuildTaxiBookingView(user, scope["taxibooking:".Length..]);
        }
        else if (scope.StartsWith("nottobesent:", StringComparison.Ordinal))
        {
            return BuildNotToBeSentView(user, scope["nottobesent:".Length..]);
        }
        else if (scope.StartsWith("serviceline:", StringComparison.Ordinal))
        {
            // A service keeps its referral link through the lock.
            if (!int.TryParse(scope["serviceline:".Length..], out var id) || !Build(user, scope)) return false;
            // ReferralScope is saved before LockForViewing nulls it, and put back afterwards so
            // the referral link survives.
            if (CanEditRecords && CanManageServices) editScope = scope;
            var referral = ReferralScope;
            LockForViewing();
            IsViewing = true;
            ViewEditScope = editScope;
            ReferralScope = referral;
            return true;
        }
        else
        {
            // The fallback offers Edit to anyone who may change records, and never a Delete.
            if (!Build(user, scope)) return false;
            if (CanEditRecords) editScope = scope;
        }
        // The shared ending: lock the sheet first, then set the scopes, since locking resets save
        // state.
        LockForViewing();
        IsViewing = true;
        ViewEditScope = editScope;
        ViewDeleteScope = deleteScope;
        ViewCreditScope = creditScope;
        return true;
    }

    /// <summary>
    /// Turns a built sheet into a view of a record that already exists.
    /// </summary>
    private void LockForViewing()
    {
        // LockedForViewing returns a finished list, so clearing Items afterwards is safe; clearing
        // first would leave nothing to lock.
        var locked = LockedForViewing(Items);
        Items.Clear();
        Items.AddRange(locked);
        // Opened to be looked at: no file group takes anything in.
        foreach (var files in _fileGroups) files.ReadOnly = true;
        _prefill = null;
        // What was true of the record being changed is no longer true of this screen.
        EndingLabel = null;
        EndingScope = null;
        ReferralScope = null;
        // Emptying SaveLabel and nulling every apply, commit, check and refusal hook leaves this
        // screen with no way to save.
        Eyebrow = "View";
        SaveLabel = string.Empty;
        _saveLabelRead = null;
        _apply = null;
        _commit = null;
        _confirmSave = null;
        _moneyCheck = null;
        _sheetChecks = null;
        _refuse = null;
        _addStatus = null;
        _savesWithoutEdits = false;
    }

    /// <summary>
    /// Every field of a sheet locked to text; prefill blocks and add buttons are left out.
    /// </summary>
    public static IReadOnlyList<EditItem> LockedForViewing(IEnumerable<EditItem> items)
    {
        // Prefill blocks and add buttons are dropped. Group heads and rows are rebuilt with their
        // When kept, and any other item is added as the same instance.
        var locked = new List<EditItem>();
        foreach (var item in items)
        {
            if (item is PrefillBlock or AddButton) continue;
            switch (item)
            {
                case GroupHead g:
                    locked.Add(new GroupHead(g.Label, null) { When = g.When });
                    break;
                case FieldRow row:
                    // An empty right side stays empty.
                    locked.Add(new FieldRow(Locked(row.Left), row.Right is null ? null : Locked(row.Right))
                    { When = row.When });
                    break;
                default:
                    locked.Add(item);
                    break;
            }
        }
        return locked;
    }

    /// <summary>
    /// The arms are tried in order and the first match wins. An area field shows its Blank text,
    /// marked as prose, or "Not recorded". A date that parses shows as FundingText.Day, and an
    /// empty select shows "Not set". Anything else, including an already locked field, is returned
    /// unchanged.
    /// </summary>
    private static EditItem Locked(EditItem item) => item switch
    {
        AreaField a => new LockedField(a.Label, a.Blank ?? "Not recorded", null) { Prose = a.Blank is not null },
        DateField d => new LockedField(d.Label,
            d.TryParse(out var parsed) && parsed is { } on ? FundingText.Day(on) : "Not recorded", null),
        SelectField s => new LockedField(s.Label, s.Selected is { Length: > 0 } v ? v : "Not set", null),
        LookupField f => new LockedField(f.Label, f.Value is { Length: > 0 } v ? v : "Not recorded", null),
        EditField e => new LockedField(e.Label, e.Raw is { Length: > 0 } r ? r : "Not recorded", null),
        PayeeLookupField p => new LockedField(p.Label, p.ChosenName, null),
        _ => item,
    };
}
