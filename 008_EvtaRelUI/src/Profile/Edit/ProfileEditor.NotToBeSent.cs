/*
 * Builds the edit, view and confirm screens for parts of a person's record: note deletion, the
 * not-to-be-sent list, claim prefill from an own invoice, paperwork files, new payee fields and
 * payment arrangements. Each Build method returns false when its key or state does not resolve.
 * Otherwise it fills Items, sets the heading with SetHead and stores in _commit the work a later
 * save runs. That work returns null on success or a message for the user. The methods share the
 * loaded state in _notToBeSent, _payments and _claimForm, so SetNotToBeSent has to run before any
 * not-to-be-sent screen can open.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Documents;
using Raldalio.Application.DTOs.Services;
using Raldalio.Application.DTOs.Users;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;
using Raldalio.Core.Time;
using Raldalio.Client;
using Raldalio.Client.Import;
using Raldalio.Application.DTOs.Notes;
using Raldalio.Client.Profile;
using Raldalio.Client.Funding;
using PayeeRouteRules = Raldalio.Client.Funding.PayeeRouteRules;
using Raldalio.Application.Replay;

namespace EvtaRel.UI.Profile.Edit;

/// <summary>Builds the edit views of a person's record: notes, the not-to-be-sent list, claims, paperwork files, payees and payment arrangements.</summary>
public sealed partial class ProfileEditor
{
    #region Notes

    /// <summary>Puts a held note draft back, but only for the person it was written about (<see cref="NoteFor"/>); any other session leaves the draft unsaved.</summary>
    private void RestoreNoteSending(IReadOnlyDictionary<string, string> held)
    {
        // A missing person marker returns as surely as a mismatched one, so a held draft with no
        // owner is never restored.
        if (!held.TryGetValue(NoteForHeld, out var about) || about != NoteFor()) return;
        // The held key replaces _noteKey only when ReplayHeaders.IsKey accepts it. The next step
        // compares against _noteKey, so this step has to come first.
        if (held.TryGetValue(NoteKeyHeld, out var key) && ReplayHeaders.IsKey(key)) _noteKey = key;
        // A held sent request is kept only when its idempotency key equals the current _noteKey.
        // It is then treated as possibly landed, because the earlier send never reported back.
        if (held.TryGetValue(NoteSentHeld, out var sent) && ReadNoteRequest(sent) is { } request && request.IdempotencyKey == _noteKey)
        { _noteSent = request; _noteMayHaveLanded = true; }
        // NumberStyles.None refuses signs, spaces and separators, so a value such as "-3" or " 12"
        // leaves _noteLanded as it was.
        if (held.TryGetValue(NoteLandedHeld, out var landed) && int.TryParse(landed, NumberStyles.None, CultureInfo.InvariantCulture, out var id))
            _noteLanded = id;
        // Only the presence of the held entry counts, not its value. When the entry is absent, the
        // flag is reset to false.
        _noteKeyUsed = held.ContainsKey(NoteKeyUsedHeld);
    }

    /// <summary>Asks to delete one of the person's notes; false when the key names no note that may be deleted.</summary>
    private bool BuildNoteDelete(UserDetailDto user, string key)
    {
        // The key must parse as an int, name a note that Note finds and pass NoteEditRules.Offers,
        // otherwise nothing is built.
        if (!int.TryParse(key, out var id) || Note(id) is not { } note || !NoteEditRules.Offers(note)) return false;
        Confirm("Delete", "Delete this note", true);
        SetHead(note.Title, $"{NoteByline(note)} · {note.CategoryName}.", "The note goes. Nothing else on the record points at it.");
        // An empty or null body shows "Not recorded" as plain text. Only a real body is shown as
        // prose.
        Items.Add(new FieldRow(new LockedField("Note", note.Body is { Length: > 0 } body ? body : "Not recorded") { Prose = note.Body is { Length: > 0 } }));
        Items.Add(new GroupHead("What changes"));
        Items.Add(new FieldRow(new LockedField("This person's History", "Records the deletion and who wrote it")));
        // The commit returns null after the delete succeeds. Any exception is turned into the
        // user's message by Said.
        _commit = async () =>
        {
            try { await _apiClient.DeletePersonNoteAsync(user.Id, note.Id); return null; }
            catch (Exception exception) { return Said(exception); }
        };
        return true;
    }

    /// <summary>
    /// For example, author "A" gives "A · " followed by the day that ProfileNoteFeed.Day formats
    /// from the note's date.
    /// </summary>
    private static string NoteByline(PersonNoteDto note) => $"{note.AuthorName} · {ProfileNoteFeed.Day(note.Date)}";

    #endregion

    #region Not to be sent

    /// <summary>
    /// Every not-to-be-sent builder returns false while this is false, whether or not a list has
    /// been set.
    /// </summary>
    public bool KeepsNotToBeSent { get; set; }

    /// <summary>
    /// The builders read the list later through _notToBeSent. Until it is set, the add screen and
    /// rule lookups refuse.
    /// </summary>
    public void SetNotToBeSent(NotToBeSentListDto list) => _notToBeSent = list;

    private NotToBeSentRuleDto? NotToBeSentRule(string key)
    {
        // A key that does not parse gives null, so the view and end screens refuse it.
        if (!int.TryParse(key, out var id)) return null;
        // Null when no list is set or no rule has the id. With duplicate ids, the first rule wins.
        return _notToBeSent?.Rules.FirstOrDefault(r => r.Id == id);
    }

    private bool BuildAddNotToBeSent(UserDetailDto user)
    {
        if (!KeepsNotToBeSent || _notToBeSent is not { } list) return false;

        var first = TaxiFirst(user);
        // Only current rules go into the set, so a worker whose rule has ended is not in it.
        var listed = list.Rules.Where(r => r.IsCurrent).Select(r => r.WorkerId).ToHashSet();
        // The scope exists before the fields because the lookup field needs its FindWorkersAsync
        // and NotifyChanged.
        var scope = new NotToBeSentScope { editor = this, listed = listed, user = user };
        var worker = new LookupField("Staff member", scope.FindWorkersAsync, null, true, "Start typing their name.");
        worker.Changed = scope.NotifyChanged;
        var reason = new AreaField("Reason", null, "Why they must not be sent. Only the people who keep this list read it.", true, null) { Verbatim = true };
        var starts = new DateField("Starts on", NzClock.Today, true, "Today, or the day it was decided. It applies from the moment you add it.");
        // Items is cleared before the three fields go in, so earlier rows do not stay on this
        // screen.
        Items.Clear();
        Items.Add(new FieldRow(worker, null));
        Items.Add(new FieldRow(reason, null));
        Items.Add(new FieldRow(starts, null));
        // WireFields runs after all the rows are in place.
        WireFields();
        MarkAdd(true);
        SetHead("Not to be sent", $"A staff member who must not be sent to {first}.", $"Once it is added, they cannot be booked for {first} without an administrator's reason. They are not told, and {first} does not see this list.");
        (scope.worker, scope.reason, scope.starts) = (worker, reason, starts);
        _commit = scope.SaveAsync;
        return true;
    }

    private bool BuildNotToBeSentView(UserDetailDto user, string key)
    {
        if (!KeepsNotToBeSent || NotToBeSentRule(key) is not { } rule) return false;

        var first = TaxiFirst(user);
        SetHead(rule.WorkerName, $"Must not be sent to {first}.", null);
        Items.Add(new FieldRow(new LockedField("Staff member", rule.WorkerName), null));
        Items.Add(new FieldRow(new LockedField("Reason", NotToBeSentRules.Reason(rule)) { Prose = true }, null));
        // A rule with no start date shows "Not recorded" rather than a day.
        var startsOn = rule.StartsOn is { } starts ? NotToBeSentRules.Day(starts) : "Not recorded";
        string added;
        // Rules that did not come from Pc3 always show their added date. Rules from Pc3 that have
        // no adder's name show "Recorded before Raldalio" instead.
        if (!rule.FromPc3 || rule.AddedByName != null)
        {
            var by = rule.AddedByName;
            // An empty or null name shows the day alone. For example, adder "B" shows the day
            // followed by " by B".
            added = by is { Length: > 0 } ? $"{NotToBeSentRules.Day(rule.AddedAt)} by {by}" : NotToBeSentRules.Day(rule.AddedAt);
        }
        else added = "Recorded before Raldalio";
        Items.Add(new FieldRow(new LockedField("Starts on", startsOn), new LockedField("Added", added)));
        // The ended rows appear only when EndedLine gives a line. An ended rule with no end reason
        // shows "No reason recorded".
        if (NotToBeSentRules.EndedLine(rule) is { } ended)
        {
            Items.Add(new FieldRow(new LockedField("Ended", ended), null));
            Items.Add(new FieldRow(new LockedField("Why it ended", rule.EndReason is { Length: > 0 } why ? why : "No reason recorded") { Prose = true }, null));
        }
        LockForViewing();
        IsViewing = true;
        // Only a current rule offers End. Its scope carries the rule id as the part after the
        // colon.
        if (rule.IsCurrent)
        {
            ViewSecondaryLabel = "End";
            ViewSecondaryScope = $"endnottobesent:{rule.Id}";
            ViewSecondaryTitle = $"Stop this rule, so {rule.WorkerName} can be booked for {first} again. It stays on the list, ended.";
        }
        return true;
    }

    private bool BuildEndNotToBeSent(UserDetailDto user, string key)
    {
        // The pattern requires IsCurrent to be true, so an unknown id or an ended rule is refused.
        if (!KeepsNotToBeSent || NotToBeSentRule(key) is not { IsCurrent: true } rule) return false;

        var first = TaxiFirst(user);
        Confirm("End", "End the rule", false);
        SetHead(rule.WorkerName, $"Must not be sent to {first}.", "It stays on the list, ended.");
        var why = new AreaField("Why it no longer applies", null, null, true, null) { Verbatim = true };
        Items.Clear();
        Items.Add(new FieldRow(new LockedField("Reason it was added", NotToBeSentRules.Reason(rule)) { Prose = true }, null));
        Items.Add(new FieldRow(why, null));
        Items.Add(new GroupHead("What changes"));
        Items.Add(new FieldRow(new LockedField("Booking", $"{rule.WorkerName} can be booked for {first}'s shifts again from the moment you end it."), null));
        Items.Add(new FieldRow(new LockedField("On the card", "It moves under the current ones, marked Ended with today's date. Your reason shows when the rule is opened."), null));
        WireFields();
        _commit = async () =>
        {
            // When the reason field is blank, the commit returns the prompt and makes no API call.
            if (why.Blank is not { } reason) return "Say why it no longer applies.";
            try { await _apiClient.EndNotToBeSentAsync(user.Id, rule.Id, new EndNotToBeSentRequest { Reason = reason }); return null; }
            catch (Exception exception) { return Said(exception); }
        };
        return true;
    }
    #endregion

    #region Claim adding

    /// <summary>Fills the claim being added from the contractor's own invoice: the payee and purpose when the invoice's payment arrangement is one of the form's payees, then the period, amount, invoice number and addressee, and attaches the invoice's PDF. Nothing is saved until the user saves.</summary>
    public void FillFromOwnInvoice(OwnInvoiceDto invoice, string fileName, byte[] pdf)
    {
        // The id is cleared first, so a fill that is refused leaves no stale invoice id behind.
        _ownInvoiceId = null;
        // Filling runs only while a claim form is open under an "addclaim:" scope, compared
        // ordinally.
        if (_claimForm is not { } form || !_scope.StartsWith("addclaim:", StringComparison.Ordinal)) return;

        _ownInvoiceId = invoice.Id;
        var filled = new List<string>();
        // The payee labels are indexed in step with PayeeIds. The index is -1 when the invoice has
        // no arrangement or the form does not offer it.
        var index = invoice.PaymentInformationId is { } id ? form.PayeeIds.ToList().IndexOf(id) : -1;
        if (index >= 0)
        {
            Seed(form.Payee, form.PayeeLabels[index]);
            filled.Add("Paid to");
            // The purpose is seeded only when the arrangement is found in _payments and its
            // purpose is not None.
            var arrangement = _payments.FirstOrDefault(p => p.Id == invoice.PaymentInformationId);
            if (arrangement is { FundingPurpose: not FundingPurpose.None })
            {
                Seed(form.Purpose, FundingPurposeText.Label(arrangement.FundingPurpose));
                filled.Add("Purpose");
            }
        }
        // Dates are written as yyyy-MM-dd in the invariant culture. The amount uses "0.00", so
        // 1234.5 becomes "1234.50".
        Seed(form.From, invoice.PeriodFrom.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
        Seed(form.To, invoice.PeriodTo.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
        Seed(form.Amount, invoice.Amount.ToString("0.00", CultureInfo.InvariantCulture));
        Seed(form.Reference, invoice.Number);
        Seed(form.AddressedTo, ClaimRoutingRules.AddressedToLabelFor(InvoiceAddressedTo.Client, ReadsOwnRecord));
        filled.AddRange(["From", "To", "Amount", "Invoice number", "Addressed to"]);
        // When a payee was matched, the outcome is Filled. Otherwise it is Attention, with "Paid
        // to" flagged. The call is skipped when no _prefill is set.
        _prefill?.Complete(fileName, new PrefillOutcome(index >= 0 ? PrefillState.Filled : PrefillState.Attention, filled, index < 0 ? ["Paid to"] : Array.Empty<string>(), Array.Empty<string>(), null));

        // The PDF is attached whether or not a payee matched. Edited runs after every field and
        // the file are in place.
        AttachFile(fileName, "application/pdf", pdf, OwnInvoiceNote);
        Edited();
    }
    #endregion

    #region Property

    /// <summary>
    /// For example, category "x" and a file id give "paperwork:x:" followed by the id in its
    /// default Guid format.
    /// </summary>
    public static string PaperworkScope(string category, Guid fileId) => $"paperwork:{category}:{fileId}";

    /// <summary>
    /// Category and file id are set to empty values before parsing, so they hold defined values
    /// even when the method returns false.
    /// </summary>
    public static bool TryReadPaperworkScope(string key, out string category, out Guid fileId)
    {
        category = string.Empty;
        fileId = Guid.Empty;
        var split = key.LastIndexOf(':');
        // A split of -1 (no colon) or 0 (nothing before the colon) is refused. The text after the
        // last colon must parse as a Guid.
        if (split <= 0 || !Guid.TryParse(key[(split + 1)..], out fileId)) return false;
        // The category is everything before the last colon. "a:b:" followed by an id gives
        // category "a:b".
        category = key[..split];
        return true;
    }

    private bool BuildPaperworkFile(UserDetailDto user, string key)
    {
        if (!TryReadPaperworkScope(key, out var category, out var fileId)) return false;

        SetHead(HrCredentialFiles.Label(category));
        // The files item is narrowed below to this one category and file, and it does not attach.
        // Removing the file is the only change this screen can save.
        var file = AddFilesItem(user.Id, "User", category, null, "File", PaperworkRemovedLine, "Attach a file");
        file.OnlyCategories = [category];
        file.OnlyFileId = fileId;
        file.Attaches = false;

        _commit = async () =>
        {
            // ToList takes a snapshot because the loop removes entries from file.Removed as it
            // goes.
            foreach (var removed in file.Removed.ToList())
            {
                var name = file.Stored.FirstOrDefault(s => s.Id == removed)?.OriginalFileName ?? "The file";
                // An id leaves the queue only after its delete succeeds. An id whose delete failed
                // outright stays queued for the next save.
                try { await _apiClient.DeleteDocumentAsync(removed); file.Removed.Remove(removed); }
                catch (Exception exception) when (exception.MayHaveLanded())
                {
                    // A delete that may have landed is still dropped from the queue, so the next
                    // save does not send it again. The loop stops here and any later ids stay
                    // queued.
                    file.Removed.Remove(removed);
                    return Said(exception, $"{name} may have been removed: {exception.ToClause()} Look at the files{exception.LookWhen()} before removing it again.");
                }
                catch (Exception exception) { return Said(exception, $"{name} was not removed. {exception.ToUserMessage()}"); }
            }
            // Null is returned only after every queued removal succeeded.
            return null;
        };
        return true;
    }

    /// <summary>The police-check outcome for a picked label; any other label is null.</summary>
    private static PoliceCheckStatus? PoliceCheckValue(string label) => label switch
    {
        "Valid" => PoliceCheckStatus.Valid,
        "Expired" => PoliceCheckStatus.Expired,
        "Pending" => PoliceCheckStatus.Pending,
        _ => null,
    };

    /// <summary>The fields of a new payee party, shown by payee type: a person, a company, or a payroll bureau. <paramref name="creating"/> decides whether the heading shows.</summary>
    private NewParty NewPartyFields(PayeeLookupField lookup, Func<bool> creating)
    {
        // The scope gets creating and lookup now. The party and the person and company tests reach
        // it after the fields are built.
        var scope = new NewPartyScope { editor = this, creating = creating, lookup = lookup };
        var party = new NewParty
        {
            FirstName = new TextField("First name", null, true, null, null, PayeeNameRules.NameRefusal),
            LastName = new TextField("Last name", null, true, null, null, PayeeNameRules.NameRefusal),
            Mobile = new TextField("Mobile", null, true, null, null, null),
            Email = new TextField("Email", null, true, null, null, null),
            DateOfBirth = NeverOfflineField.Never(new DateField("Date of birth", null, false, null)),
            Police = NeverOfflineField.From(new SelectField("Police check", PoliceCheckOptions, "Not recorded", false, null, null, true), typeof(NewPayeeRequest), nameof(NewPayeeRequest.PoliceCheckStatus)),
            PoliceReference = NeverOfflineField.From(new TextField("Police check reference", null, false, null, null, null), typeof(NewPayeeRequest), nameof(NewPayeeRequest.PoliceCheckReference)),
            Permitted = new SelectField("Permitted to work in NZ as a contractor", ["Yes", PrimaryNo], null, true, null, "Their own confirmation, on the declaration below.", false),
            CompanyName = new TextField("Company name", null, true, null, "Legal name.", null),
            TradingName = new TextField("Trading name", null, false, null, null, null),
            ContactPerson = new TextField("Contact person", null, true, null, null, PayeeNameRules.ContactRefusal),
            ContactPhone = new TextField("Contact phone", null, true, null, "One number is enough for a business.", null),
            ContactEmail = new TextField("Contact email", null, true, null, null, null),
            Address = scope.AddressFieldFor(true),
            BureauName = new TextField("Bureau name", null, true, null, "Legal name of the bureau that runs the payroll.", null),
            FirstEmployeeStart = new DateField("First support worker start date", null, true, "The date the client's first support worker started, which is what the bureau's first payment covers."),
            BureauContact = new TextField("Contact person", null, false, null, null, PayeeNameRules.ContactRefusal),
            BureauPhone = new TextField("Contact phone", null, false, null, null, null),
            BureauEmail = new TextField("Email", null, false, null, null, null),
            BureauAddress = scope.AddressFieldFor(false),
        };

        // A payee type of None counts as a person, so the person fields show before a type is
        // picked. They are the fields of a payee being created: a reimbursement account or a
        // payee the search found shows none of them.
        var person = new Func<bool>(() => creating() && PayeeRouteRules.KindOf(lookup.Route) is null or PayeeKind.Person);
        // Each predicate needs creating() and a route kind, so the person, company and bureau rows
        // never show together.
        var company = new Func<bool>(() => creating() && PayeeRouteRules.KindOf(lookup.Route) == PayeeKind.Company);
        Func<bool> bureau = () => creating() && PayeeRouteRules.KindOf(lookup.Route) == PayeeKind.ServiceProvider;
        (scope.party, scope.person, scope.company) = (party, person, company);
        // The one IRD field is placed in both a person row and a company row. Their predicates
        // exclude each other, so it shows at most once.
        var ird = new DerivedField("IRD number", scope.IrdPrint, "Checked when you entered it: a valid number, and no other payee on this provider's register holds it.", true);

        Items.Add(new GroupHead("Who they are") { When = creating });
        Items.Add(new FieldRow(party.FirstName, party.LastName) { When = person });
        Items.Add(new FieldRow(ird, party.Mobile) { When = person });
        Items.Add(new FieldRow(party.Email, null) { When = person });
        Items.Add(new FieldRow(party.CompanyName, party.TradingName) { When = company });
        Items.Add(new FieldRow(party.ContactPerson, party.ContactPhone) { When = company });
        Items.Add(new FieldRow(party.ContactEmail, ird) { When = company });
        // Persons and companies share this address field. The bureau uses its own field, built by
        // AddressFieldFor(false).
        Items.Add(new FieldRow(party.Address, null) { When = () => person() || company() });
        Items.Add(new FieldRow(party.DateOfBirth, party.Police) { When = person });
        // The reference row shows only for Valid, Expired or Pending. "Not recorded" or any other
        // label maps to null and hides it.
        Items.Add(new FieldRow(party.PoliceReference, null) { When = () => person() && PoliceCheckValue(party.Police.Value) is PoliceCheckStatus.Valid or PoliceCheckStatus.Expired or PoliceCheckStatus.Pending });
        Items.Add(new FieldRow(party.Permitted, null) { When = person });
        Items.Add(new FieldRow(party.BureauName, party.FirstEmployeeStart) { When = bureau });
        Items.Add(new FieldRow(party.BureauContact, party.BureauPhone) { When = bureau });
        Items.Add(new FieldRow(party.BureauEmail, null) { When = bureau });
        Items.Add(new FieldRow(party.BureauAddress, null) { When = bureau });
        return party;
    }
    #endregion

    #region Payments

    /// <summary>The id of the payment arrangement the last save or restore touched.</summary>
    public int? SavedRecordId { get; private set; }

    /// <summary>Restores an archived payment arrangement, then reopens the editor on it and reports it saved.</summary>
    private async Task BringBackAsync(UserDetailDto user, int arrangementId)
    {
        // A failed restore sets Failure and FailureKind, raises Changed and returns before
        // reopening or reporting a save.
        try { await _apiClient.SetPaymentArrangementArchivedAsync(arrangementId, false); }
        catch (Exception exception) { Failure = exception.ToUserMessage(); FailureKind = FailureOf(exception); Changed?.Invoke(); return; }
        // The local copy is unarchived only if it is in _payments. The server change already
        // succeeded either way.
        if (_payments.FirstOrDefault(p => p.Id == arrangementId) is { } restored) restored.IsArchived = false;
        // The draft is released before Open builds the arrangement's screen.
        ReleaseDraft();
        Open(user, $"payment:{arrangementId}");
        // SavedScope and SavedRecordId are set before Saved is raised, so handlers read the
        // restored arrangement.
        SavedScope = $"payment:{arrangementId}";
        SavedRecordId = arrangementId;
        Saved?.Invoke();
    }

    /// <summary>Archives or restores a payment arrangement; refused without funding rights and for client arrangements.</summary>
    private bool BuildArchivePayment(int arrangementId)
    {
        // Refused without funding rights, for an id not in _payments, and for a reimbursement
        // account.
        if (!CanManageFunding || _payments.FirstOrDefault(p => p.Id == arrangementId) is not { } record || record.Type == PaymentInformationType.ReimbursementAccount) return false;
        // The action flips the current state. An archived record is restored and any other record
        // is archived.
        var archive = !record.IsArchived;
        Confirm(archive ? "Archive" : "Restore", archive ? "Archive this payee" : "Restore this payee", false);
        SetHead("Payment information", $"{record.Name} · {record.PurposeDisplay}");
        Items.Add(new GroupHead("What changes"));
        Items.Add(new FieldRow(new LockedField("New claims", archive ? "Cannot be paid to them for this client" : "Can be paid to them again"), null));
        Items.Add(new FieldRow(new LockedField("Older claims", "Still name them"), null));
        Items.Add(new FieldRow(new LockedField("Other clients they are paid for", "Not changed"), null));
        _commit = async () =>
        {
            // The local flag and SavedRecordId change only after the API call succeeds. The cast
            // to string? gives both branches of the lambda the same return type.
            try { await _apiClient.SetPaymentArrangementArchivedAsync(arrangementId, archive); record.IsArchived = archive; SavedRecordId = arrangementId; return (string?)null; }
            catch (Exception exception) { return Refused(exception); }
        };
        return true;
    }

    /// <summary>Opens the form for a new payment arrangement.</summary>
    private bool BuildAddPayment(UserDetailDto user) => BuildPaymentForm(user, null);

    /// <summary>Opens the form on one of the person's saved payment arrangements; false when they hold no arrangement with that id.</summary>
    private bool BuildPayment(UserDetailDto user, int id)
    {
        var arrangement = _payments.FirstOrDefault(p => p.Id == id);
        // An id the person does not hold returns false without building a form.
        return arrangement is not null && BuildPaymentForm(user, arrangement);
    }
    #endregion
}
