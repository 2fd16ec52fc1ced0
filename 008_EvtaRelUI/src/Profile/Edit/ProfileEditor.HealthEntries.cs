/*
 * Handles a profile editor's file attachments, its read-only funder billing view, its health entry
 * forms and the status of drafts held while editing. Stored files are read once per record and
 * shared out to each files field. New files wait in a field's pending list and removals wait in
 * its removed list until FlushFilesAsync runs after a save: it uploads first, then deletes, and
 * stops at the first failure with a message for the user. Each Build method fills Items, sets the
 * heading and assigns _apply, which writes the edit onto a request and returns an error text, or
 * null once the edit is accepted. The draft properties at the end work out the save pill and the
 * failure wording from HeldScreens, Keeping and the draft state.
 */
using Raldalio.Application.DTOs.Documents;
using Raldalio.Application.DTOs.Funding;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Client.Profile;
using Raldalio.Core.Enums;
using EvtaRel.UI.Services.Drafts;
using EvtaRel.UI.Services.Connectivity;

namespace EvtaRel.UI.Profile.Edit;

public sealed partial class ProfileEditor
{
    // One read for every files field on the same record, routed to each field by what it asked for.
    private void LoadStoredFiles() { foreach (var g in _fileGroups.Where(g => g.DocumentId > 0).GroupBy(g => (g.Entity, g.DocumentId))) LoadStoredFilesAsync(g.Key.Entity, g.Key.DocumentId!.Value, g.ToList()); }

    /// <summary>
    /// When false, payment-entity fields get a load failure and no read is made for them.
    /// </summary>
    public bool ReadsPayeeFiles { get; set; }
    /// <summary>
    /// Reads the record's documents once and hands each field its share. Changed is raised on
    /// success and on failure, so the view redraws either way.
    /// </summary>
    private async Task LoadStoredFilesAsync(string entity, int documentId, IReadOnlyList<FilesField> groups)
    {
        // The payment entity is refused before any call, and every field in the group gets the
        // same failure text.
        if (entity == PaymentEntity && !ReadsPayeeFiles) { foreach (var g in groups) g.SetLoadFailure(PayeeFilesNotRead); Changed?.Invoke(); return; }
        try
        {
            var listed = await _apiClient.GetDocumentsForEntityAsync(entity, documentId.ToString());
            // The list is narrowed to documents whose EntityId matches this record only when every
            // field in the group names a document id.
            if (groups.All(g => g.DocumentId.HasValue)) listed = listed.Where(d => d.EntityId == documentId.ToString()).ToList();
            // Documents with a non-zero AttachmentLevel are dropped only when every field in the
            // group accepts an audience.
            if (groups.All(g => g.AcceptsAudience)) listed = listed.Where(d => d.AttachmentLevel == 0).ToList();
            // Each field's category and catch-all flag go to Distribute, and each pair it returns
            // replaces that field's stored list.
            foreach (var (g, these) in StoredFileRules.Distribute(listed, groups.Select(g => (g, g.Category, g.CatchAll)).ToList())) g.SetStored(these);
        }
        catch (Exception ex)
        {
            // Every field in the group shows the same message, because one read served them all.
            foreach (var g in groups) g.SetLoadFailure(ex.ToUserMessage());
        }
        Changed?.Invoke();
    }
    /// <summary>
    /// With no target the default files field is used, and if there is none the call does nothing.
    /// The extension check is case-insensitive: "Scan.PDF" gives ".pdf". An empty or null
    /// AllowedTypes accepts any file.
    /// </summary>
    public void AttachFile(string name, string contentType, byte[] bytes, string note = null, FilesField target = null, string category = null)
    {
        var files = target ?? _files;
        if (files == null) return;
        var allowed = files.AllowedTypes;
        if (allowed is { Count: > 0 } && !allowed.Contains(Path.GetExtension(name).ToLowerInvariant()))
        {
            // A refusal raises Changed but not Edited, so a rejected file does not mark the
            // profile as changed.
            files.Refusal = name + " is not a type that can be attached here. Allowed: " + string.Join(" ", allowed) + ".";
            Changed?.Invoke();
            return;
        }
        // A successful attach clears any earlier refusal on that field.
        files.Refusal = null;
        files.Add(new PendingFile(name, contentType, bytes, note, category));
        Edited();
    }
    /// <summary>
    /// Any stops at the first field whose pending list held the file. If no field held it, nothing
    /// is marked as edited.
    /// </summary>
    public void DropPendingFile(PendingFile file) { if (!_fileGroups.Any(g => g.Pending.Remove(file))) return; Edited(); }
    /// <summary>
    /// Only marks the file for deletion; the delete happens in FlushFilesAsync. A file already
    /// marked, or one no field lists, is ignored.
    /// </summary>
    public void RemoveStoredFile(Guid documentId)
    {
        var files = _fileGroups.FirstOrDefault(g => g.Stored.Any(s => s.Id == documentId));
        if (files == null || files.Removed.Contains(documentId)) return;
        files.Removed.Add(documentId);
        Edited();
    }
    /// <summary>
    /// Returns null when the file was opened, otherwise a message to show the user.
    /// </summary>
    public async Task<string> OpenStoredFileAsync(Guid documentId)
    {
        try
        {
            var (bytes, fileName, contentType) = await _apiClient.DownloadDocumentAsync(documentId);
            if (_fileOpener is null) return "Opening files is not available in this client.";
            await _fileOpener.OpenAsync(fileName, contentType, bytes);
            return null;
        }
        catch (Exception ex) { return ex.ToUserMessage(); }
    }
    /// <summary>
    /// Uploads every pending file but leaves it in its pending list. A pending file's own category
    /// wins over the field's, and the first failed upload ends the run with its message.
    /// </summary>
    private async Task<string> AttachPendingToAsync(int documentId)
    {
        foreach (var files in _fileGroups.ToList())
            foreach (var pending in files.Pending.ToList())
            {
                try
                {
                    await _apiClient.UploadDocumentAsync(
                        files.Entity, documentId.ToString(), pending.Category ?? files.Category,
                        pending.Name, pending.ContentType, pending.Bytes);
                }
                catch (Exception ex) { return ex.ToUserMessage(); }
            }
        return null;
    }
    /// <summary>
    /// Runs after the document is saved. Each upload or delete that succeeds is taken off its list,
    /// so a later run only retries what is left. Null means every change was sent.
    /// </summary>
    private async Task<string> FlushFilesAsync(int documentId)
    {
        using var continuation = Continuation.Begin();
        // Outcome flags are reset so a result from an earlier flush does not carry over.
        _flushOutcome = default; _flushWasOutage = false;
        foreach (var files in _fileGroups.ToList())
            foreach (var pending in files.Pending.ToList())
            {
                // When the upload may already have landed, the file is still dropped from pending
                // so a retry cannot attach it twice. Other failures keep the file queued and only
                // note whether the cause was connectivity.
                try { await _apiClient.UploadDocumentAsync(files.Entity, documentId.ToString(), pending.Category ?? files.Category, pending.Name, pending.ContentType, pending.Bytes); files.Pending.Remove(pending); }
                catch (ConnectivityException ex) when (ex.Kind == ConnectivityKind.MightAlreadyHaveCommitted) { files.Pending.Remove(pending); _flushOutcome = (true, ex.MayStillLand); _flushWasOutage = true; _commitMayHaveLanded = true; return MayNotBeAttached + ex.Clause + "." + (ex.MayStillLand ? LookLaterBeforeAddingAgain : LookBeforeAddingAgain); }
                catch (Exception ex) { _flushWasOutage = FailureOf(ex) == ProfileFailure.Connectivity; return NotAttached + ex.ToClause(); }
            }
        // Deletes are reached only after every upload has succeeded.
        foreach (var files in _fileGroups.ToList())
            foreach (var id in files.Removed.ToList())
            {
                // Deletes follow the same rules as uploads: a delete that may have landed is
                // dropped from the list, and any other failure keeps it for a retry.
                try { await _apiClient.DeleteDocumentAsync(id); files.Removed.Remove(id); }
                catch (ConnectivityException ex) when (ex.Kind == ConnectivityKind.MightAlreadyHaveCommitted) { files.Removed.Remove(id); _flushOutcome = (true, ex.MayStillLand); _flushWasOutage = true; _commitMayHaveLanded = true; return "The document was saved, but a file may not have been removed: " + ex.Clause + "." + (ex.MayStillLand ? " It may still go, so look at its files in a few minutes before removing it again." : " Look at its files before removing it again."); }
                catch (Exception ex) { _flushWasOutage = FailureOf(ex) == ProfileFailure.Connectivity; return "The document was saved, but a file could not be removed. " + ex.ToClause(); }
            }
        return null;
    }
    /// <summary>
    /// Must be set before BuildBilledLineView, which returns false while it is null.
    /// </summary>
    public void SetFunderBilling(FunderBillingDto billing) => _funderBilling = billing;

    /// <summary>
    /// The key is the billing line id as text. Returns false when it is not a number or no line has
    /// that id; otherwise it builds a wide, locked view.
    /// </summary>
    private bool BuildBilledLineView(string key)
    {
        if (!int.TryParse(key, out var lineId)) return false;
        var line = _funderBilling?.Lines.FirstOrDefault(l => l.Id == lineId);
        if (line == null) return false;

        SetHead(line.RunReference, $"{FunderBillingRules.Kind(line)} · {FunderBillingRules.Period(line.LineStart, line.LineEnd)}");
        IsWide = true;

        Items.Add(new GroupHead("What the funder was sent"));

        var billedAs = FunderBillingRules.BilledAs(line);
        if (billedAs != null)
            Items.Add(new FieldRow(new LockedField("Client, as invoiced", billedAs)));

        // Support lines are labelled by service type and other streams by what was invoiced, with
        // "Not recorded" when the subject is empty.
        Items.Add(new FieldRow(
            new LockedField(line.Stream == InvoiceStream.Support ? "Service type" : "Invoiced against",
                line.SubjectLabel is { Length: > 0 } subject ? subject : "Not recorded"),
            new LockedField("Service period", FunderBillingRules.Period(line.LineStart, line.LineEnd))));

        // Hour-billed lines show hours and rate; others show a claim count, for example 1 gives "1
        // claim" and 3 gives "3 claims".
        Items.Add(FunderBillingRules.BillsHours(line)
            ? new FieldRow(new LockedField("Hours", FunderBillingRules.Hours(line.Volume)),
                new LockedField("Rate", FunderBillingRules.PerHour(line.Rate)))
            : new FieldRow(new LockedField("Claims", line.ClaimCount == 1 ? "1 claim" : $"{line.ClaimCount} claims")));

        Items.Add(new FieldRow(
            new LockedField("Amount", FunderBillingRules.Money(line.Amount)),
            new LockedField("Raised", FunderBillingRules.Day(line.RaisedAt))));

        // The second field is null when the line is not a re-invoice.
        Items.Add(new FieldRow(
            new LockedField("Funder's invoice number",
                line.FunderInvoiceNumber is { Length: > 0 } number ? number : "None recorded"),
            line.ReinvoiceOf is { Length: > 0 } of ? new LockedField("Re-invoice of", of) : null));

        Items.Add(new GroupHead("What was in it"));
        Items.Add(new BilledClaimsItem(line, _funderBilling.ClientId));

        Items.Add(new GroupHead("The funder's answer"));

        Items.Add(new FieldRow(
            new LockedField("Answer", FunderBillingRules.Answer(line)),
            new LockedField("Answered", FunderBillingRules.AnsweredOn(line))));

        // The paid row appears only once the funder has answered and Counts accepts the line.
        if (line.FunderResult.HasValue && FunderBillingRules.Counts(line))
            Items.Add(new FieldRow(
                new LockedField("Paid", FunderBillingRules.Money(FunderBillingRules.PaidOf(line))),
                new LockedField("Funder's reference",
                    line.FunderReference is { Length: > 0 } reference ? reference : "None given")));

        Items.Add(new NoteLine(FunderBillingRules.AnswerNote(line)));

        Items.Add(new NoteLine(
            $"The run is {line.RunReference} in Payments › Invoices, where a rejection is routed and "
            + "a file of the funder's answers is loaded."));

        // Fields are locked before the editor is put into viewing mode.
        LockForViewing();
        IsViewing = true;

        return true;
    }

    /// <summary>
    /// A null existingId means adding. Returns false when the disability list or client details are
    /// missing, or when the id being edited is not in the list.
    /// </summary>
    private bool BuildDisability(UserDetailDto user, int? existingId)
    {
        if (_disabilities == null || user.ServiceClientDetails is not { } client) return false;

        var adding = existingId is null;
        var lookup = existingId.GetValueOrDefault() ;
        var held = adding ? null : _disabilities.FirstOrDefault(d => d.Id == lookup);
        if (!adding && held is null) return false;

        // No card is passed here, unlike the health entry cards.
        var offered = ClientHealthRules.Offered(_disabilities, null, existingId);

        MarkAdd(adding);
        SetHead(adding ? "Add a disability" : "Disability",
            adding ? "Pick it from your organisation's list. Its type and plain-English line come with it."
                   : $"{client.DisabilityIds.Count} on file.",
            "The same list feeds Medical conditions. Which card an entry lands on is decided"
            + " by where it was added, not by the entry.");

        var picker = new SelectField("Disability", offered.Select(d => d.Name).ToList(),
            held?.Name, required: true);
        var type = new GlossField("Type", picker, name => offered.FirstOrDefault(d => d.Name == name)?.TypeName, "Follows what you pick above");
        var plain = new GlossField("Plain English", picker, name => offered.FirstOrDefault(d => d.Name == name)?.Description, "Follows what you pick above");

        // The entry counts as primary only when an existing id matches the client's primary
        // disability.
        var primary = existingId is { } id && client.PrimaryDisabilityId == id;
        // New entries start with no answer, so the user must choose. The note warns only when some
        // other entry is primary now.
        var primaryField = new SelectField("Primary",
            new[] { PrimaryNo, PrimaryYes }, adding ? null : primary ? PrimaryYes : PrimaryNo, required: true,
            note: client.PrimaryDisabilityId is not null && !primary
                ? "Marking this primary unmarks " + client.PrimaryDisabilityName + ", which is primary now."
                : null);

        Items.Add(new FieldRow(picker));
        Items.Add(new FieldRow(type));
        Items.Add(new FieldRow(plain));
        Items.Add(new FieldRow(primaryField));

        // Rebuilds the whole id list with comments kept in step by position. For example, with ids
        // [4, 9], editing 9 into 12 sends [4, 12] and moves 9's comment to 12.
        _apply = request =>
        {
            if (picker.SelectedIndex < 0) return "Pick a disability.";
            var map = client.DisabilityIds.Select(i => (Id: i, Comment: client.DisabilityComments.GetValueOrDefault(i))).ToList();
            var at = map.FindIndex(m => m.Id == lookup);
            // A new disability is appended with an empty comment.
            if (adding) map.Add((offered[picker.SelectedIndex].Id, ""));
            else
            {
                var kept = at < 0 ? "" : map[at].Comment;
                map[at] = (offered[picker.SelectedIndex].Id, kept);
            }

            request.DisabilityIds = map.Select(m => m.Id).ToList();
            request.DisabilityComments = map.Select(m => m.Comment).ToList();
            // Answering "No" clears the primary only when this entry was the one marked; otherwise
            // the current primary is kept.
            request.PrimaryDisabilityId = primaryField.SelectedIndex == 1
                ? offered[picker.SelectedIndex].Id : primary ? null : client.PrimaryDisabilityId;
            // Null tells the caller the request is ready to send.
            return null;
        };
        return true;
    }

    public bool CanChangeMentalHealth { get; set; }

    /// <summary>
    /// Builds the add or edit form for a medical condition or a mental health entry; the card
    /// decides which list is read and which request field is written.
    /// </summary>
    private bool BuildHealthEntry(UserDetailDto user, HealthEntryCard card, int? existingId)
    {
        if (_disabilities == null || user.ServiceClientDetails is not { } client) return false;

        // Mental health entries are offered only where they are visible and the editor may change them.
        var isMental = card == HealthEntryCard.MentalHealth;
        if (isMental && (client.MentalHealthVisible != true || !CanChangeMentalHealth)) return false;

        // The card picks which of the client's lists is edited; both draw on the shared disability
        // list.
        var held = isMental ? client.MentalHealthEntries : client.Conditions;

        var adding = existingId is null;
        var lookup = existingId.GetValueOrDefault();
        var disability = adding ? null : _disabilities.FirstOrDefault(d => d.Id == lookup);
        // Editing needs the id in the shared list and also in this card's entries, so a condition
        // cannot be opened from the mental health card.
        if (!adding && (disability is null || held.All(e => e.DisabilityId != lookup)))
            return false;

        var offered = ClientHealthRules.Offered(_disabilities, card, existingId);

        MarkAdd(adding);
        SetHead(adding
                ? isMental ? "Add a mental health entry" : "Add a medical condition"
                : isMental ? "Mental health entry" : "Medical condition",
            adding ? null : disability.Name + ".",
            isMental
                ? "Only roles with mental health access can see this."
                : "Adding here puts it on Medical conditions, not Disabilities.");

        var picker = new SelectField("Condition", offered.Select(d => d.Name).ToList(),
            disability?.Name, required: true);
        var plain = new GlossField("Plain English", picker, name => offered.FirstOrDefault(d => d.Name == name)?.Description, "Follows what you pick above");

        Items.Add(new FieldRow(picker));
        Items.Add(new FieldRow(plain));

        _apply = request =>
        {
            if (picker.SelectedIndex < 0) return "Pick a condition.";
            // When editing, the old id is removed and the new pick appended, so the entry moves to
            // the end: [3, 5, 8] editing 5 into 7 gives [3, 8, 7].
            var kept = held.Where(e => adding || e.DisabilityId != lookup).Select(e => e.DisabilityId).ToList();
            kept.Add(offered[picker.SelectedIndex].Id);
            // Only this card's list is sent; the other list on the request is left alone.
            if (isMental) request.MentalHealthIds = kept; else request.ConditionIds = kept;
            return null;
        };
        return true;
    }

    /// <summary>
    /// None known or Not recorded, for a client with no allergy on file.
    /// </summary>
    private bool BuildAllergyNone(UserDetailDto user)
    {
        var client = user.ServiceClientDetails;
        // Returns false when there are no client details or at least one allergy is on file.
        if (client is null || client.Allergies.Count > 0) return false;

        SetHead("Allergies", "No allergy recorded.");

        var choice = new SelectField("Allergies",
            new[] { "None known", "Not recorded" }, "None known", required: true);

        Items.Add(new FieldRow(choice));

        _apply = request =>
        {
            if (choice.SelectedIndex < 0) return "Pick None known or Not recorded.";
            // The first option, "None known", sets true and "Not recorded" sets false.
            request.AllergiesNoneKnown = choice.SelectedIndex == 0;
            return null;
        };
        return true;
    }

    /// <summary>
    /// A null existingId adds an allergy; an id not found among the client's allergies returns
    /// false.
    /// </summary>
    private bool BuildAllergy(UserDetailDto user, int? existingId)
    {
        if (user.ServiceClientDetails is not { } client) return false;

        var lookup = existingId.GetValueOrDefault();
        var held = existingId is null ? null : client.Allergies.FirstOrDefault(a => a.Id == lookup);
        if (existingId is not null && held is null) return false;

        MarkAdd(existingId is null);
        SetHead(existingId is null ? "Add an allergy" : held.Allergen,
            existingId is null ? "Free text. Allergies are not on the shared list."
                : ClientHealthRules.SeverityLabel(held.Severity) + " allergy.",
            "A life-threatening allergy is listed first on the card.");

        var allergen = new TextField("Allergen", held?.Allergen, true);
        var detail = new TextField("Detail", held?.Detail, false);
        var severity = new SelectField("Severity",
            SeverityValues.Select(ClientHealthRules.SeverityLabel).ToList(),
            held is null ? null : ClientHealthRules.SeverityLabel(held.Severity), required: true);

        Items.Add(new FieldRow(allergen));
        Items.Add(new FieldRow(detail));
        Items.Add(new FieldRow(severity));

        _apply = request =>
        {
            if (severity.SelectedIndex < 0) return "Pick a severity.";

            // Every current allergy is copied, so the request carries the full list with this one
            // added or changed.
            var entries = client.Allergies.Select(a => new ClientAllergyInput
            {
                Id = a.Id,
                Allergen = a.Allergen,
                Detail = a.Detail,
                Severity = a.Severity
            }).ToList();

            // When editing, the copy with the same id is changed in place. It exists because the
            // allergy was found when the form was built.
            var entry = existingId is null
                ? new ClientAllergyInput()
                : entries.First(r => r.Id == lookup);
            if (existingId is null) entries.Add(entry);

            entry.Allergen = allergen.Value.Trim();
            entry.Detail = detail.Blank;
            // Severity labels were built from SeverityValues in order, so the chosen index maps
            // straight back to the stored value.
            entry.Severity = SeverityValues[severity.SelectedIndex];

            request.Allergies = entries;
            return null;
        };
        return true;
    }

    public bool HeldScreens { get; set; }
    /// <summary>
    /// Clearing the ledger clears the recorded user. Setting it records SignedInNow only when no
    /// user is recorded yet, so swapping ledgers keeps the first user.
    /// </summary>
    public HeldWorkLedger HeldWork
    {
        get => _heldWork; set
        {
            _heldWork = value;
            if (value == null) { _heldFor = null; return; } if (_heldFor == null) _heldFor = value.SignedInNow;
        }
    }
    /// <summary>
    /// Records whoever is signed in now as the person typing.
    /// </summary>
    private void NoteWhoIsTyping() => _heldFor = HeldWork?.SignedInNow;

    /// <summary>
    /// Both pill texts are shown only in the NotKept phase.
    /// </summary>
    public string PillWhy => PillPhase == EvtaRel.UI.Services.SaveStatus.SaveStatusPhase.NotKept ? EvtaRel.UI.Services.SaveStatus.SavePill.Why(_drafts?.WhyNotKept) : null;
    public string PillCopy => PillPhase == EvtaRel.UI.Services.SaveStatus.SaveStatusPhase.NotKept ? TypedText() : null;
    /// <summary>
    /// A failure counts as an outage only on held screens and only for connectivity failures.
    /// </summary>
    public bool FailureIsOutage { get => HeldScreens && FailureKind == ProfileFailure.Connectivity; }
    public string FailureLead { get => FailureIsOutage && Keeping is DraftKeeping.Kept or DraftKeeping.PartlyKept or DraftKeeping.KeptElsewhere ? HeldWord : null; }
    /// <summary>
    /// NotKept when an outage left the draft unkept, or when saving the draft was refused and there
    /// are unsaved edits; Idle in every other case.
    /// </summary>
    public EvtaRel.UI.Services.SaveStatus.SaveStatusPhase PillPhase
    { get => FailureIsOutage && Keeping == DraftKeeping.NotKept ? EvtaRel.UI.Services.SaveStatus.SaveStatusPhase.NotKept : HeldScreens && _draftRefused && IsDirty ? EvtaRel.UI.Services.SaveStatus.SaveStatusPhase.NotKept : EvtaRel.UI.Services.SaveStatus.SaveStatusPhase.Idle; }

    /// <summary>
    /// Off held screens, or with no draft store or scope, the refusal flag is cleared. An Idle
    /// state leaves the flag alone, so a failure stays flagged until some later non-idle state
    /// replaces it.
    /// </summary>
    public void NoteDraftState()
    {
        if (!HeldScreens || _drafts == null || _draftScope == null) { _draftRefused = false; return; }
        var state = _drafts.StateOf(_draftScope);
        if (state == DraftSaveState.Idle) return;
        _draftRefused = state == DraftSaveState.Failed;
    }
    /// <summary>
    /// Lists held work at once if the draft is already kept or partly kept.
    /// </summary>
    public void KeptAsItem(System.Guid itemId) { _heldItem = itemId; if (Keeping is DraftKeeping.Kept or DraftKeeping.PartlyKept) ListHeld(); }

    /// <summary>
    /// Shown only on held screens with no failure, when a restored draft applied at least one
    /// value, was not set aside and has a held time.
    /// </summary>
    public string GivenBackLine { get => HeldScreens && Failure == null && RestoredDraft is { Applied: > 0, SetAside: false, HeldAtUtc: { } held } ? GivenBack(held) : null; }
    /// <summary>
    /// The UTC time is shown in New Zealand time, with the date formatted as day and short month,
    /// such as "3 Mar".
    /// </summary>
    public static string GivenBack(System.DateTime heldAtUtc) { var at = Raldalio.Core.Time.NzClock.ToNz(heldAtUtc); return $"Given back from what you typed at {Raldalio.Core.Time.NzStamp.Clock(at)} on {at.ToString("d MMM", Raldalio.Core.NzCulture.Nz)}. Not saved yet."; }

    /// <summary>
    /// True only on held screens when the draft was not kept. For a kept or partly kept draft it
    /// lists held work and returns false.
    /// </summary>
    private bool SayHeld()
    {
        if (!HeldScreens) return false;
        if (Keeping == DraftKeeping.NotKept) return true;
        if (Keeping is DraftKeeping.Kept or DraftKeeping.PartlyKept) ListHeld();
        return false;
    }
}
