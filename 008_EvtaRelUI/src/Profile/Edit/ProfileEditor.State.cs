/*
 * Handles the profile editor's shared state and the flow that reads dropped credential documents
 * into a form. AttachCredentialFilesAsync reads each dropped file to text when a reader is
 * present, parses it for the current credential category, refuses expired documents, and attaches
 * the rest. It then passes the merged readable results to Fill. Fill seeds only fields the user
 * has not retyped, and rebuilds the note lines at the top of Items. The _sitting* fields and
 * _readNotes carry over between drops until ClearCredentialSitting resets them. Confirm-style
 * openings such as BuildWithdrawConsent fill Items and set _commit, a closure that returns null on
 * success or a message to show.
 */
using Raldalio.Client;
using Raldalio.Client.Profile;
using Raldalio.Client.Funding;
using Raldalio.Client.Import;
using Raldalio.Application.DTOs.Users;
using Raldalio.Application.DTOs.Consents;
using Raldalio.Application.DTOs.Common;
using Raldalio.Application.DTOs.MeetingPlaces;
using Raldalio.Application.DTOs.Services;
using Raldalio.Application.DTOs.Taxis;
using Raldalio.Core.Enums;
using Raldalio.Core.Entities.Tenant.Consents;
using Raldalio.Core;
using Raldalio.Core.Funding;
using Raldalio.Core.Time;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Diagnostics;
using EvtaRel.UI.Services.SaveStatus;
using Microsoft.AspNetCore.Components.Forms;
using QRCoder;

namespace EvtaRel.UI.Profile.Edit;

public sealed partial class ProfileEditor(
    IRaldalioApiClient api,
    IFileOpener? fileOpener = null,
    ServiceAuthorisationImporter? importer = null,
    IDocumentTextReader? textReader = null)
{
    /// <summary>
    /// Returns false when records cannot be edited, the consent is not found, or it is already
    /// withdrawn, so the caller knows nothing was opened. Otherwise it switches to confirm mode, so
    /// saving needs no edits. It then builds a locked summary plus a date defaulting to today.
    /// </summary>
    private bool BuildWithdrawConsent(UserDetailDto user, string key)
    {
        if (!CanEditRecords) return false;
        var consent = Consent(key);
        if (consent is null || consent.WithdrawnOn.HasValue) return false;

        var eyebrow = ConsentRules.EndWord(consent.Kind);
        // Only the Wish kind is "ended"; every other kind is worded as a withdrawal, both here and
        // in the head and card text below.
        var ends = consent.Kind == ConsentKind.Wish;
        Confirm(eyebrow, ends ? "End it" : "Withdraw consent", false);
        SetHead(ConsentRules.Title(consent), ConsentRules.Meta(consent),
            ends ? "It stays on the record, ended." : "It stays on the record, withdrawn. Nothing is deleted.");
        var from = new DateField(ends ? "No longer applies from" : "Withdrawn on", NzClock.Now.Date, true, null);
        Items.Clear();
        Items.Add(new FieldRow(new LockedField(ConsentRules.KindLabel(consent.Kind), ConsentRules.Title(consent), null), null));
        Items.Add(new FieldRow(from, null));
        Items.Add(new GroupHead("What changes", null));
        Items.Add(new FieldRow(new LockedField("On the card", ends
            ? "It moves under the standing ones, marked Ended, so " + TaxiFirst(user) + "'s wish stays readable as it was."
            : "It moves under the standing ones, marked Withdrawn, and " + TaxiFirst(user) + "'s consent no longer counts.", null), null));
        WireFields();
        _commit = async () =>
        {
            // An empty or unparsable date returns this message before any API call is made.
            // Returning null is what signals success to the caller of _commit.
            if (!from.TryParse(out DateTime? day) || !day.HasValue) return "Give the day.";
            try
            {
                await _apiClient.WithdrawClientConsentAsync(user.Id, consent.Id,
                    new WithdrawClientConsentRequest { WithdrawnOn = day.Value });
                return null;
            }
            catch (Exception ex)
            {
                // An API failure comes back as the returned message rather than escaping the
                // commit closure.
                return Refused(ex);
            }
        };
        return true;
    }

    private bool OpenCredentialFollowUp(UserDetailDto user)
    {
        // The pending follow-up is cleared before Open runs, so it is used at most once, even when
        // Open fails and false is returned.
        var followUp = _credentialFollowUp;
        if (followUp is null) return false;
        _credentialFollowUp = null;
        if (!Open(user, followUp.Scope)) return false;
        // The follow-up's lead goes above every other item in the section.
        Items.Insert(0, new NoteLine(followUp.Lead, null));
        Changed?.Invoke();
        return true;
    }

    /// <summary>
    /// A drop is accepted only while a credential form and its files item both exist and the editor
    /// is not in view mode.
    /// </summary>
    public bool TakesCredentialDrop => _credentialForm is not null && _credentialFiles is not null && !IsViewing;

    private void AddCredentialFiles(UserDetailDto user, string category, params string[] alsoShows)
    {
        // The category stored here is what AttachCredentialFilesAsync later parses dropped text
        // against.
        _credentialCategory = category;
        _credentialFiles = AddFilesItem(user.Id, "User", category, null, "Documents",
            HrCredentialFiles.AttachPrompt(category) + " — drop it anywhere on this panel, and what can be read fills the form.",
            HrCredentialFiles.AttachPrompt(category), false, null, false, null);
        // The files item lists the main category plus any extra categories the caller asks to show
        // alongside it.
        _credentialFiles.OnlyCategories = [category, .. alsoShows];
    }

    public bool OpenFromDocument(UserDetailDto user, string scope, CredentialDocumentRead read, IReadOnlyList<string> fileNames)
    {
        // Nothing is filled unless Open succeeds and the opened section actually has a credential
        // form.
        if (!Open(user, scope) || _credentialForm is null) return false;
        Fill(user, read, fileNames);
        return true;
    }

    public Task AttachCredentialFileAsync(string name, string contentType, byte[] bytes) =>
        AttachCredentialFilesAsync([(name, contentType, bytes)]);

    public async Task AttachCredentialFilesAsync(IReadOnlyList<(string Name, string ContentType, byte[] Bytes)> dropped)
    {
        // Returns silently unless a user is open and a credential files item and category have
        // been set by AddCredentialFiles.
        if (_user is not { } user || _credentialFiles is not { } files || _credentialCategory is not { } category) return;

        var reads = new List<CredentialDocumentRead>();
        var names = new List<string>();
        var refusals = new List<string>();
        foreach (var (name, contentType, bytes) in dropped)
        {
            CredentialDocumentRead? read = null;
            // Without a text reader, every dropped file is attached unread. A read failure is
            // swallowed the same way, leaving read null.
            if (_textReader is not null)
            {
                try
                {
                    var text = await _textReader.ReadAsync(name, bytes);
                    read = CredentialDocumentParser.Parse(category, text);
                }
                catch
                {
                    // A file that cannot be read is still attached, unread.
                }
            }
            if (read is not null)
            {
                // When the staff details or their police-check years are missing, 3 years is used.
                // A refused file is skipped entirely and is not attached.
                var refusal = CredentialDropRules.ExpiredRefusal(read, name, null, user.StaffDetails?.PoliceCheckYears ?? 3);
                if (refusal is not null)
                {
                    refusals.Add(refusal);
                    continue;
                }
            }
            // For Passport or BirthCertificate drops with a detected document type, the file is
            // filed under that type's identity category. Any other case keeps the credential
            // category.
            var fileCategory = category is "Passport" or "BirthCertificate" && read?.DocumentType is { } documentType
                ? HrCredentialFiles.IdentityCategory(documentType)
                : category;
            // The file is only described as "read to fill this form" when the read produced at
            // least one value.
            AttachFile(name, contentType, bytes, read is not null && read.HasAny ? "read to fill this form" : null, files, fileCategory);
            // A read with no values but some notes is still kept, so its notes can appear as
            // warning lines.
            if (read is not null && read.HasAny || read?.Notes.Count > 0)
            {
                reads.Add(read);
                names.Add(name);
            }
        }
        if (refusals.Count > 0)
        {
            // All refusals from this drop are joined with spaces and replace any earlier refusal
            // text on the files item.
            files.Refusal = string.Join(" ", refusals);
            Changed?.Invoke();
        }
        if (reads.Count > 0)
            Fill(user, CredentialDocumentRead.Merge(category, reads), names);
    }

    /// <summary>
    /// Resets what earlier drops accumulated, so the next drop is treated as the first one.
    /// </summary>
    private void ClearCredentialSitting()
    {
        _sittingRead = null;
        _sittingFiles.Clear();
        _sittingFilled.Clear();
    }

    private void Fill(UserDetailDto user, CredentialDocumentRead incoming, IReadOnlyList<string> fileNames)
    {
        var form = _credentialForm;
        if (form is null) return;

        // For a later drop, the incoming read is first put through CredentialDocumentRead.Gaps
        // against the earlier sitting. The result is what drives the seeding below.
        var read = _sittingRead is { } sitting ? CredentialDocumentRead.Gaps(sitting, incoming) : incoming;
        // The sitting keeps the merge of every drop so far. The reference-field choice, identity
        // warnings and notes below all use this full picture.
        _sittingRead = _sittingRead is { } earlier
            ? CredentialDocumentRead.Merge(incoming.Category, [earlier, incoming])
            : incoming;
        // File names are appended once each, keeping the order in which they first arrived.
        _sittingFiles.AddRange(fileNames.Where(n => !_sittingFiles.Contains(n)));

        var filled = new List<string>();
        // Each field below is seeded only when three things hold: the read has a value, the form
        // has that field, and the user has not changed an earlier seeded value.
        if (read.DocumentType is { } documentType && form.DocumentType is { } typeField && !Typed(typeField))
            filled.Add(SeedAndName(typeField, IdentityDocumentRules.TypeLabel(documentType)));
        // When the merged read is a birth certificate, its number goes into BirthCertificateNumber
        // if the form has that field, otherwise into Reference.
        var referenceField = _sittingRead.DocumentType == IdentityDocumentType.BirthCertificate
            ? form.BirthCertificateNumber ?? form.Reference
            : form.Reference;
        if (read.Reference is { } reference && referenceField is not null && !Typed(referenceField))
            filled.Add(SeedAndName(referenceField, reference));
        if (read.LicenceClass is { } licence && form.LicenceClass is { } licenceField && !Typed(licenceField))
            filled.Add(SeedAndName(licenceField, Humanize(licence.ToString())));
        if (read.Outcome is { } outcome && form.Outcome is { } outcomeField && !Typed(outcomeField))
            filled.Add(SeedAndName(outcomeField, Humanize(outcome.ToString())));
        if (read.ImmigrationStatus is { } status && form.Status is { } statusField && !Typed(statusField))
            filled.Add(SeedAndName(statusField, RightToWork.Label(status)));
        // Dates are written as yyyy-MM-dd; for example, 5 March 2024 becomes "2024-03-05".
        if (read.Checked is { } checkedOn && form.Checked is { } checkedField && !Typed(checkedField))
            filled.Add(SeedAndName(checkedField, checkedOn.ToString("yyyy-MM-dd")));
        // A country is filled only when its ISO code resolves to a known country, and the field
        // shows that country's name.
        if (read.Country is { } isoCode && Countries.ByIsoCode(isoCode) is { } country
            && form.Country is { } countryField && !Typed(countryField))
            filled.Add(SeedAndName(countryField, country.Name));
        if (read.Issued is { } issued && form.Issued is { } issuedField && !Typed(issuedField))
            filled.Add(SeedAndName(issuedField, issued.ToString("yyyy-MM-dd")));
        if (read.Expires is { } expires && form.Expires is { } expiresField && !Typed(expiresField))
            filled.Add(SeedAndName(expiresField, expires.ToString("yyyy-MM-dd")));
        // The running list of filled field labels keeps one entry per label across drops.
        _sittingFilled.AddRange(filled.Where(f => !_sittingFilled.Contains(f)));

        // Earlier read notes are removed by reference before rebuilding. Without this, repeated
        // drops would stack duplicate summaries and warnings.
        Items.RemoveAll(i => i is NoteLine note && _readNotes.Contains(note));
        _readNotes.Clear();
        _readNotes.Add(new NoteLine(FilledLine(_sittingFiles, _sittingFilled), null));
        // The identity check compares the merged read against the user's names and date of birth;
        // each warning becomes a "warn" line.
        _readNotes.AddRange(CredentialIdentityCheck.Warnings(_sittingRead, user.FirstName, user.LastName, user.DateOfBirth)
            .Select(w => new NoteLine(w, "warn")));
        _readNotes.AddRange(_sittingRead.Notes.Select(n => new NoteLine(n, "warn")));
        // The summary line comes first, then identity warnings, then the read's own notes, all
        // above the existing items.
        Items.InsertRange(0, _readNotes);
        // When fields were filled, the change goes through Edited; otherwise only Changed is
        // raised for the new notes.
        if (filled.Count > 0)
        {
            Edited();
            return;
        }
        Changed?.Invoke();
    }

    /// <summary>
    /// A field counts as typed only if it was seeded from a file and now shows something else. A
    /// field never seeded has a null FromFileValue, so it can still be seeded.
    /// </summary>
    private static bool Typed(EditField field) => field.FromFileValue != null && !field.IsFromFile;

    private static string SeedAndName(TextField field, string value)
    {
        Seed(field, value);
        // The lowercased label is what FilledLine lists; for example, "Expires" becomes "expires".
        return field.Label.ToLowerInvariant();
    }

    private static string SeedAndName(DateField field, string value)
    {
        Seed(field, value);
        return field.Label.ToLowerInvariant();
    }

    private static string SeedAndName(SelectField field, string value)
    {
        // Select fields are set directly and record their file value here instead of going through
        // Seed.
        field.Set(value);
        field.FromFileValue = value;
        return field.Label.ToLowerInvariant();
    }

    private static string FilledLine(IReadOnlyList<string> fileNames, IReadOnlyList<string> filled)
    {
        // One file is named; for example, two files give "2 files" as the source.
        var source = fileNames.Count == 1 ? fileNames[0] : $"{fileNames.Count} files";
        // For example, one file "scan.pdf" that filled "reference" and "expires" gives "Read from
        // scan.pdf: reference, expires. Check them against the file before you save."
        if (filled.Count != 0)
            return $"Read from {source}: {string.Join(", ", filled)}. Check them against the file before you save.";
        return "Nothing on this form could be read from " + source + ". The file is attached.";
    }

    public bool CanCredit { get; set; }
    public bool CreditIsRequest { get; set; }
    public string? ViewCreditScope { get; private set; }

    public void CreditFromView()
    {
        // Does nothing unless a user is open and the view has offered a credit scope.
        if (_user is null || ViewCreditScope is null) return;
        Open(_user, ViewCreditScope);
    }

    public event Action? Saved;

    public string SavedScope { get; private set; } = string.Empty;
    public LastLinePrompt? SavedLastLine { get; private set; }
    public void ClearSavedLastLine() => SavedLastLine = null;
    public bool CanSetGstRegistered { get; set; }
    public bool IsAdministrator { get; set; }
    public bool CanAddContractors { get; set; }
    public bool CanDeleteClaims { get; set; }
    public bool ManagesClaims { get; set; }
    public bool CanAddPaymentInformation { get; set; }
    public bool CanAddClaims { get; set; }
    public bool CanManageFunding { get; set; }
    /// <summary>Payment information — who is paid, and where — may be entered
    /// and amended.</summary>
    public bool CanChangePaymentInformation { get; set; }
    public bool CanChangeReviewRule { get; set; }
    public bool ApprovesPayeesOnEntry { get; set; }
    /// <summary>The people who are paid directly may be named.</summary>
    public bool CanChangePaidDirect { get; set; }
    /// <summary>The rates authorised for the client may be changed.</summary>
    public bool CanChangeRates { get; set; }
    /// <summary>The administration percentage may be changed.</summary>
    public bool CanChangeAdminPercentage { get; set; }
    /// <summary>The list of items that may be purchased may be changed.</summary>
    public bool CanChangePlannedPurchases { get; set; }
    /// <summary>The contract's services may be added to, emptied or removed.</summary>
    public bool CanChangeServicesPurchased { get; set; }
    public int? ViewerUserId { get; set; }
    public event Action? Changed;

    private readonly IRaldalioApiClient _apiClient = api;
    private readonly Dictionary<int, ServiceDocumentClaimsDto> _documentClaims = new();   // service document → its claims; absent from a lookup is a document with none
    private CredentialDocumentRead? _sittingRead;
    private readonly List<string> _sittingFiles = new();
    private readonly List<string> _sittingFilled = new();
    private readonly List<NoteLine> _readNotes = new();
    private readonly IFileOpener? _fileOpener = fileOpener;
    private readonly IDocumentTextReader? _textReader = textReader;
    private readonly ServiceAuthorisationImporter? _importer = importer;

    public List<EditItem> Items { get; } = new();

    public bool IsOpen { get; private set; }
    /// <summary>What the editor has open, for the diagnostic report.</summary>
    public OpenRecord? OpenRecord => IsOpen ? ProfileScopeRecord.Of(_scope) : null;

    /// <summary>
    /// A trail flow exists only while a section is open for editing, not while viewing or
    /// confirming.
    /// </summary>
    public string? TrailFlow => IsOpen && !IsViewing && !IsConfirm ? EditorTrail.Flow("profile", _scope) : null;
    public bool IsWide { get; private set; }
    public string Title { get; private set; } = string.Empty;
    public string? Subtitle { get; private set; }
    public string? HeadPerson { get; private set; }
    public Func<string?>? HeadCompany { get; private set; }
    /// <summary>What to put below the fields — read at each render.</summary>
    public string? Footnote => _footnoteRead?.Invoke() ?? _footnote;
    public bool IsConfirming { get; private set; }
    public bool IsSaving { get; private set; }

    public SaveStatusState SaveStatus { get; set; }

    public bool IsSavedTick { get; private set; }

    /// <summary>
    /// For example, Title "Address" for a user with no shown name gives "Address for " followed by
    /// their full name.
    /// </summary>
    public string SaveStatusTitle => _user is null ? Title
        : $"{Title} for {(_user.ShownName() is { Length: > 0 } shown ? shown : _user.FullName)}";

    public bool IsDirty { get; private set; }
    public string StatusLine { get; private set; } = string.Empty;
    public string? Failure { get; private set; }

    public ProfileFailure FailureKind { get; private set; }

    public bool FailureIsFault => FailureKind == ProfileFailure.Fault;

    public static ProfileFailure FailureOf(Exception ex)
    {
        // Connectivity is checked first; any other exception is a refusal if IsRefusal says so,
        // and otherwise a fault.
        if (ex is ConnectivityException) return ProfileFailure.Connectivity;
        return ex.IsRefusal() ? ProfileFailure.Refusal : ProfileFailure.Fault;
    }

    private string Said(Exception ex) => Said(ex, ex.ToUserMessage());

    private string Said(Exception ex, string words)
    {
        // The failure kind and whether it may have landed are kept for later, while the words pass
        // through unchanged.
        _caught = FailureOf(ex);
        _caughtMayHaveLanded = ex.MayHaveLanded();
        return words;
    }

    public bool FailureMayHaveLanded { get; private set; }
    /// <summary>Scope of the profile the editor has open, so a save can say
    /// what it changed rather than just that something did. Empty until a
    /// section is opened.</summary>
    private string _scope = string.Empty;
    /// <summary>The words at the top of the drawer — the operation itself rather
    /// than the object, and not always "Edit".</summary>
    public string Eyebrow { get; private set; } = "Edit";

    private string _saveLabel = "Save changes";

    public string SaveLabel
    {
        // A label reader, when set and returning non-null, overrides the stored label at every
        // read.
        get => _saveLabelRead?.Invoke() ?? _saveLabel;
        private set => _saveLabel = value;
    }

    public string? EndingLabel { get; private set; }

    /// <summary>Which item a section's ending ends. Set by <see cref="Ending"/>,
    /// nowhere else.</summary>
    public string? EndingScope { get; private set; }

    public bool IsDangerFinish { get; private set; }

    public bool IsConfirm { get; private set; }

    private void Confirm(string eyebrow, string saveLabel, bool danger = false,
        bool destructive = false, bool delete = false, bool isCaution = false)
    {
        Eyebrow = eyebrow;
        SaveLabel = saveLabel;
        IsConfirm = true;
        // Any of the four flags marks the finish as dangerous; they differ only to callers.
        IsDangerFinish = danger || destructive || delete || isCaution;
        // Lets CanSave be true in confirm mode even though nothing was edited.
        _savesWithoutEdits = true;
    }

    private void Ending(string label, string scope)
    {
        EndingLabel = label;
        EndingScope = scope;
    }

    public void EndFromRecord()
    {
        // Reopens the editor on the item the current section's ending points at, if any.
        if (_user is not null && EndingScope is not null) Open(_user, EndingScope);
    }

    public string? SaveQuestion { get; private set; }

    public bool IsAskingToSave => SaveQuestion is not null;

    public IReadOnlyList<QueueCheck> CheckWarnings { get; private set; } = Array.Empty<QueueCheck>();

    public string? CheckTitle { get; private set; }
    public IReadOnlyList<CheckRow> CheckRows { get; private set; } = Array.Empty<CheckRow>();
    public string? CheckSourceLine { get; private set; }

    public bool IsChecking => CheckTitle is not null;

    /// <summary>
    /// The wording follows the eyebrow; every eyebrow other than exactly "Add" reads as a save.
    /// </summary>
    public string CheckConfirmLabel =>
        Eyebrow == "Add" ? "Confirm and add" : "Confirm and save";

    public async Task ConfirmCheckAsync()
    {
        if (!IsChecking) return;
        // The check is cleared before saving. _checkConfirmed stays true only for this SaveAsync
        // call and is reset in finally, even if the save throws.
        CheckTitle = null;
        _checkConfirmed = true;
        try { await SaveAsync(); } finally { _checkConfirmed = false; }
    }

    public void GoBack()
    {
        CheckTitle = null;
        Changed?.Invoke();
    }

    /// <summary>
    /// Saving needs edits (or a confirm mode) and no save in progress. It also needs no blocked
    /// file and no visible date field marked unread.
    /// </summary>
    public bool CanSave => (IsDirty || _savesWithoutEdits) && !IsSaving
        && !IsFileBlocked
        && !Fields().OfType<DateField>().Any(d => d.Unread);

    public void DateValidity(DateField field, bool valid)
    {
        // An invalid date marks the field unread, which keeps CanSave false until it becomes
        // valid.
        field.SetUnread(!valid);
        RefreshStatus();
        Changed?.Invoke();
    }

    /// <summary>
    /// For example, Title "Contact Details" gives "Your changes to contact details will be lost."
    /// </summary>
    public string DiscardLine => "Your changes to " + Title.ToLowerInvariant() + " will be lost.";

    /// <summary>Every field in the editor, whether standing alone in a row or
    /// beside another one.</summary>
    private IEnumerable<EditField> AllFields()
    {
        foreach (var item in Items)
        {
            // Only field rows hold fields; each row can give a left field, a right field, or both.
            if (item is not FieldRow row) continue;
            if (row.Left is EditField left) yield return left;
            if (row.Right is EditField right) yield return right;
        }
    }

    /// <summary>
    /// Unlike AllFields, this goes through VisibleFields, so CanSave only weighs fields in that
    /// set.
    /// </summary>
    private IEnumerable<EditField> Fields() => VisibleFields(Items);
}
