using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.SaveStatus;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Raldalio.Application.DTOs.Documents;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Client.Profile;
using Raldalio.Core.Documents;
using Raldalio.Core.Enums;
using Raldalio.Core.Time;

namespace EvtaRel.UI.Profile;

/// <summary>
/// Human resources on the person's profile: the employment record and right to work,
/// previous engagements, the credential cards with their files, and the paperwork
/// bands. Files are filed under <c>User/{id}/{category}</c>; a file dropped on a
/// credential card is read, and what it says opens the card's editor prefilled.
/// </summary>
public partial class ProfileHumanResourcesTab : ComponentBase, IDisposable
{
    private readonly Dictionary<string, List<DocumentListDto>> _files = new();
    [Inject] private SaveStatusState SaveStatus { get; set; } = null!;
    [Inject] private IDocumentTextReader TextReader { get; set; } = null!;
    [Inject] private IFileOpener FileOpener { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    [Inject] private IServiceProvider Provider { get; set; } = null!;

    /// <summary>
    /// Created on first use from the service provider. The files and the facts each get their own
    /// KeptLoad.
    /// </summary>
    private KeptLoad Kept => _kept ??= KeptLoad.For(Provider);
    private KeptLoad KeptFacts => _keptFacts ??= KeptLoad.For(Provider);

    [Parameter, EditorRequired] public ProfileHumanResources Hr { get; set; } = null!;
    [Parameter, EditorRequired] public int UserId { get; set; }

    /// <summary>
    /// Whether the payroll form bands are offered among the paperwork an editor can
    /// attach to while still empty; by default they are left out of
    /// <see cref="Paperwork"/>.
    /// </summary>
    [Parameter] public bool ReadsPayrollForm { get; set; }

    /// <summary>The profile's shared context: edit rights and the editor a read file opens.</summary>
    [CascadingParameter] public ProfileContext Ctx { get; set; } = null!;

    /// <summary>The page's freshness register, for welcome-home (optional).</summary>
    [CascadingParameter] public EvtaRel.UI.Services.FreshnessTracker? Freshness { get; set; }
    private FreshnessSource? _freshnessSource;

    public ProfileHumanResourcesTab() { }

    public void Dispose() => _freshnessSource?.Dispose();

    /// <summary>Keep the card up to date when a different pill comes home.</summary>
    private async Task RefreshForPillAsync()
    {
        // Without a person there is nothing to fetch.
        if (UserId <= 0) return;
        await LoadAsync();
        await InvokeAsync(StateHasChanged);
    }

    protected override async Task OnParametersSetAsync()
    {
        // Register with the freshness register once.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        if (UserId <= 0) return;
        // The tab loads again only when a different Hr instance arrives. Re-renders with the same
        // instance reuse what was loaded.
        if (_loaded && ReferenceEquals(_loadedFor, Hr)) return;
        _loaded = true;
        _loadedFor = Hr;
        await LoadAsync();
    }

    private KeptLoad? _kept;
    private KeptLoad? _keptFacts;
    private bool _loaded;
    private ProfileHumanResources? _loadedFor;
    private LifecycleFactsDto? _facts;
    private string? _busy;
    private string? _busyLine;
    private string? _loadFailure;
    private string? _actionFailure;
    private string _actionTitle = "That did not work";
    private string? _actionCategory;
    private (string Category, string Line)? _readNote;

    /// <summary>What a card's status reads as when nothing is recorded.</summary>
    private const string NotRecordedWord = "Not recorded";

    /// <summary>
    /// The most is the store's rule: 50 MB each.
    /// </summary>
    private const long MaxFileBytes = 50L * 1024 * 1024;

    /// <summary>
    /// How many would attach in one go — two passports, a licence with its back, a
    /// student visa with its work entitlement — and no more, so a drop on a stack is
    /// not a loop however many files were dragged under the pointer.
    /// </summary>
    private const int MaxFilesPerAttach = 10;

    /// <summary>
    /// Loads the person's documents, grouped by category, and their lifecycle facts.
    /// </summary>
    private async Task LoadAsync()
    {
        try
        {
            // Kept: each band's list and each pencil's read of the drawer are
            // re-reads of the same thing when the same person's profile is opened
            // again — the card comes back with what was confirmed, not a wait
            // with the ticks at zero.
            await Kept.RunAsync(
                KeptKeys.Person(UserId) + "hr-files",
                () => Api.GetDocumentsForEntityAsync("User", UserId.ToString()),
                all =>
                {
                    _freshnessSource?.Loaded();
                    // Cleared before regrouping, so a category whose last file is gone drops out
                    // of the bands.
                    _files.Clear();
                    // Group the list once; each band gets its own copy, newest first.
                    foreach (var group in all.GroupBy(d => d.Category))
                        _files[group.Key] = group.OrderByDescending(d => d.UploadedAt).ToList();
                    _loadFailure = null;
                },
                StateHasChanged,
                // No failure callback: a failure is caught below.
                onFail: null);
        }
        catch (Exception e)
        {
            // A failed document load leaves the previous lists in place and shows this message
            // under the credentials.
            _loadFailure = e.ToUserMessage();
        }

        // The lifecycle facts feed the previous engagements; a failure to load them
        // just leaves that list out.
        try
        {
            await KeptFacts.RunAsync(
                KeptKeys.Person(UserId) + "lifecycle-facts",
                () => Api.GetLifecycleFactsAsync(UserId),
                facts => _facts = facts,
                StateHasChanged,
                // No failure callback: a failure is caught below.
                onFail: null);
        }
        catch
        {
            // A failure here clears the facts, which hides the previous engagements group.
            _facts = null;
        }
    }

    /// <summary>
    /// The filed day is shown on the New Zealand clock, so an upload late in the evening UTC reads
    /// as the next day there.
    /// </summary>
    private static string FiledDay(DocumentListDto file) => NzClock.ToNz(file.UploadedAt).ToStamp("d MMM yyyy");

    /// <summary>The documents filed under a paperwork band, newest first.</summary>
    private List<DocumentListDto> FilesFor(string category)
        => _files.TryGetValue(category, out var files) ? files : [];

    /// <summary>
    /// The files under every category a card counts, oldest first.
    /// </summary>
    private List<DocumentListDto> FilesFor(CredentialCard card)
        => card.FileCategories.SelectMany(FilesFor)
                               .OrderBy(d => d.UploadedAt)
                               .ToList();

    /// <summary>
    /// The paperwork bands, each with its files newest first, ordered by label: every
    /// category with files that neither a credential card, the documents screen nor the
    /// training certificates own, and for an editor also the bands that can be attached
    /// to while still empty.
    /// </summary>
    private List<KeyValuePair<string, List<DocumentListDto>>> Paperwork
    {
        get
        {
            // A category a credential card already lists is read on that card, so the
            // column never names it a second time.
            var onCards = Hr.Credentials.SelectMany(c => c.FileCategories)
                                        .ToHashSet(StringComparer.OrdinalIgnoreCase);
            // The categories with files that no other place on the profile lists.
            var filed = _files.Where(pair => pair.Value.Count > 0)
                              .Select(pair => pair.Key)
                              .Where(category => !DocumentCategories.IsTrainingCertificate(category))
                              .Where(category => !PersonDocuments.ShowsOnDocuments(category, true));
            // The bands an editor can attach to while empty; the payroll forms only
            // where the page asked for them.
            IEnumerable<string> offered = ReadsPayrollForm
                ? HrCredentialFiles.Paperwork
                : HrCredentialFiles.Paperwork.Where(category => !DocumentCategories.IsPayrollForm(category));
            // Only an editor sees the empty offered bands. The offered bands come first, so when
            // case-insensitive Distinct meets the same category twice, the offered spelling is the
            // one kept.
            return (Ctx.CanEditHr ? offered.Concat(filed) : filed)
                   .Where(category => !onCards.Contains(category))
                   .Distinct(StringComparer.OrdinalIgnoreCase)
                   .Select(category => new KeyValuePair<string, List<DocumentListDto>>(category, FilesFor(category)))
                   .OrderBy(pair => HrCredentialFiles.Label(pair.Key), StringComparer.CurrentCulture)
                   .ToList();
        }
    }

    /// <summary>
    /// The band's file state while an attach is running — "Attaching 2 of 3…",
    /// "Reading…" — or, after one, "Attached. Nothing could be read from it to fill in
    /// the form."
    /// </summary>
    private RenderFragment FileProgress(string category) => builder =>
    {
        // A running attach takes precedence over a read note for the same band. Each branch uses
        // its own sequence numbers so the render tree can tell the two spans apart.
        if (_busy == category && _busyLine is { Length: > 0 } busy)
        {
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", "crfile-busy crf-full");
            builder.AddAttribute(2, "role", "status");
            builder.AddContent(3, busy);
            builder.CloseElement();
        }
        else if (_readNote is ({ } readCategory, { } readNote) && readCategory == category)
        {
            builder.OpenElement(4, "span");
            builder.AddAttribute(5, "class", "crfile-none crf-full");
            builder.AddAttribute(6, "role", "status");
            builder.AddContent(7, readNote);
            builder.CloseElement();
        }
    };

    /// <summary>
    /// Attach dropped or chosen files to one band, filed under <c>User/{id}/{category}</c>.
    /// On a credential card each file is read first; an expired one is refused, and what
    /// the attached ones read opens the card's editor prefilled. Files that could not be
    /// read or filed are named in the failure under the band.
    /// </summary>
    /// <param name="e">The file picker's or the drop's event — one file or ten.</param>
    /// <param name="category">The paperwork band, so its own progress reads.</param>
    /// <param name="credentialScope">The card's edit scope, when dropped on a credential card.</param>
    private async Task AttachAsync(InputFileChangeEventArgs e, string category, string? credentialScope = null)
    {
        // A new attach starts with no earlier failure or read note showing.
        ClearAction();
        _readNote = null;

        // What each attached file read, for the editor once all have filed.
        var attached = new List<(string File, CredentialDocumentRead? Read)>();

        // GetMultipleFiles throws when more files arrive than the maximum it is given. Checking
        // the count first turns an oversized drop into an empty list and a stated refusal, instead
        // of an exception or a silent cut to the first ten.
        var files = e.FileCount <= MaxFilesPerAttach
            ? e.GetMultipleFiles(MaxFilesPerAttach)
            : (IReadOnlyList<IBrowserFile>)[];
        if (files.Count == 0)
        {
            // Too many dropped is itself a refusal worth saying, not a quiet nothing.
            if (e.FileCount > MaxFilesPerAttach)
                Failed(category, "Nothing was attached",
                    $"That is {e.FileCount} files. Attach up to {MaxFilesPerAttach} at a time.");
            return;
        }

        // Read each file up front; one that cannot be read is refused along with
        // the upload's failures.
        var pending = new List<(string Name, string ContentType, byte[] Bytes)>();
        // What went wrong, in the words the attach report under the band uses.
        var refused = new List<string>();
        foreach (var file in files)
        {
            // Refusing on the reported size avoids streaming up to 50 MB only to have
            // OpenReadStream throw.
            if (file.Size > MaxFileBytes)
            {
                refused.Add($"{file.Name} is larger than the 50 MB the document store keeps.");
                continue;
            }
            try
            {
                using var stream = new MemoryStream();
                // OpenReadStream refuses anything over the size it is given, and its default is
                // far below the store's limit. Passing MaxFileBytes lets any file that passed the
                // check above be read in full.
                await using (var opened = file.OpenReadStream(MaxFileBytes))
                {
                    await opened.CopyToAsync(stream);
                }
                pending.Add((file.Name, file.ContentType, stream.ToArray()));
            }
            catch (Exception ex)
            {
                refused.Add($"{file.Name} could not be read: {ex.ToUserMessage()}");
            }
        }

        // Set only after the files are buffered. While it is set, every picker on the tab is
        // disabled, so only one attach runs at a time.
        _busy = category;
        try
        {
            // A credential's files are read before they are attached: what was there
            // to read fills the editor, and an expired one is refused.
            var reads = new Dictionary<string, CredentialDocumentRead?>();
            if (credentialScope is not null)
            {
                // This loop works on a copy, because an expired file is taken out of pending
                // further down. Removing items from the list being enumerated would throw.
                foreach (var (name, _, bytes) in pending.ToList())
                {
                    _busyLine = pending.Count == 1
                        ? $"Reading {name}…"
                        : $"Reading {reads.Count + 1} of {pending.Count}…";
                    StateHasChanged();
                    var read = await ReadOneAsync(category, name, bytes);
                    var expiryError = read is not null
                        ? CredentialDropRules.ExpiredRefusal(read, name, policeCheckYears: Hr.PoliceCheckYears)
                        : null;
                    if (expiryError is not null)
                    {
                        refused.Add(expiryError);
                        // The match is by name, so every pending file with that name is dropped
                        // along with the expired one.
                        pending.RemoveAll(p => p.Name == name);
                        continue;
                    }
                    // Reads are keyed by file name. Two files with the same name share whichever
                    // read was stored last.
                    reads[name] = read;
                }
            }

            using var saveState = SaveStatus.Begin(pending.Count == 1 ? pending[0].Name : $"{pending.Count} files");
            for (var i = 0; i < pending.Count; i++)
            {
                var (name, contentType, bytes) = pending[i];
                // For a paperwork band nothing was read, so this is null and the file files under
                // the band's own category.
                var read = reads.GetValueOrDefault(name);
                // An identity document dropped on the passport or birth certificate
                // band files under the category of what it was read as.
                var toCategory = category is "Passport" or "BirthCertificate"
                    && read?.DocumentType is { } docType
                        ? HrCredentialFiles.IdentityCategory(docType)
                        : category;
                _busyLine = pending.Count == 1
                    ? $"Attaching {name}…"
                    : $"Attaching {i + 1} of {pending.Count}…";
                StateHasChanged();
                try
                {
                    await Api.UploadDocumentAsync("User", UserId.ToString(), toCategory, name, contentType, bytes);
                    attached.Add((name, read));
                }
                catch (Exception ex)
                {
                    refused.Add($"{name}: {ex.ToUserMessage()}");
                }
            }

            // Any refusal fails the save; otherwise a batch that attached succeeds.
            if (refused.Count > 0)
                await saveState.FailedAsync(string.Join(" ", refused));
            else if (attached.Count > 0)
                await saveState.SucceededAsync();

            // Reload, so the counts and the bands show what just landed.
            if (attached.Count > 0)
                await LoadAsync();
            if (refused.Count > 0)
            {
                // files.Count is the number taken from the drop, including files refused for size
                // or expiry. For example, 3 taken and 1 attached reads "2 of 3 files were not
                // attached".
                var title = attached.Count == 0
                    ? files.Count == 1
                        ? $"{files[0].Name} was not attached"
                        : "The files were not attached"
                    : $"{files.Count - attached.Count} of {files.Count} files were not attached";
                Failed(category, title, string.Join(" ", refused));
            }

            // A credential's editor opens prefilled from what the attached files read.
            if (credentialScope is not null && attached.Count > 0
                && Ctx.CanEditHr && Ctx.EditFromDocument is { } editFromDocument)
            {
                Open(category, credentialScope, attached, editFromDocument);
            }
        }
        finally
        {
            // Cleared in finally so the pickers, which are disabled while _busy is set, come back
            // even if an upload or the reload throws.
            _busy = null;
            _busyLine = null;
        }
    }

    private async Task<CredentialDocumentRead?> ReadOneAsync(string category, string name, byte[] bytes)
    {
        try
        {
            var text = await TextReader.ReadAsync(name, bytes);
            return CredentialDocumentParser.Parse(category, text);
        }
        catch
        {
            // Any failure to read or parse yields null. The file still uploads; it just prefills
            // nothing.
            return null;
        }
    }

    /// <summary>
    /// Open the credential's editor with what the attached files read, merged; where
    /// nothing could be read, say so under the band instead.
    /// </summary>
    private void Open(string category, string scope,
        List<(string File, CredentialDocumentRead? Read)> attached,
        Action<string, CredentialDocumentRead?, IReadOnlyList<string>> open)
    {
        // A read counts if it found any fact or carried a note. Reads that found nothing are left
        // out of the merge and of the file list shown to the editor.
        var withReads = attached.Where(a => a.Read is not null && (a.Read.HasAny || a.Read.Notes.Count > 0)).ToList();
        if (withReads.Count == 0)
        {
            // The note stays under the band until the next attach clears it.
            _readNote = (category, attached.Count == 1
                ? "Attached. Nothing could be read from it to fill in the form."
                : "Attached. Nothing could be read from them to fill in the form.");
            return;
        }
        open(scope,
            CredentialDocumentRead.Merge(category, withReads.Select(a => a.Read!)),
            withReads.Select(a => a.File).ToList());
    }

    /// <summary>
    /// Download a filed document and open it.
    /// </summary>
    private async Task OpenAsync(DocumentListDto file)
    {
        ClearAction();
        try
        {
            var (bytes, contentType, fileName) = await Api.DownloadDocumentAsync(file.Id);
            await FileOpener.OpenAsync(contentType, fileName, bytes);
        }
        catch (Exception e)
        {
            Failed(file.Category, $"{file.OriginalFileName} did not open", e.ToUserMessage());
        }
    }

    /// <summary>
    /// Every category a credential card counts its files under.
    /// </summary>
    private IEnumerable<string> CredentialCategories =>
        Hr.Credentials.SelectMany(c => c.FileCategories);

    /// <summary>
    /// The cards out as an .xlsx, one row a card with its name, its status and every
    /// fact on it.
    /// </summary>
    private Task<byte[]> CredentialsExcelAsync()
    {
        // Every fact the tab knows, in card order, each once: the credentials are
        // not asked to share one layout — police check, student visa, trainer's
        // certificate each bring their own facts — so the profile carries what is
        // there rather than a column per fact of every credential it knows.
        var labels = Hr.Credentials
            .SelectMany(c => c.Cells.Select(x => x.Field.Label))
            .Distinct()
            .ToList();
        // Name and status come first, then one column per distinct label. A card without that
        // label leaves its cell empty.
        var verified = new List<GridExportPart<CredentialCard>>
                       {
                           XlsxSheet.Column<CredentialCard>("Credential", c => c.Name),
                           XlsxSheet.Column<CredentialCard>("Status", c => c.StatusLabel)
                       };
        verified.AddRange(labels.Select(label => XlsxSheet.Column<CredentialCard>(label,
                                                                                  c => CellValue(c, label))));
        return Task.FromResult(XlsxSheet.Build("Credentials", "Every credential card on this record",
                                               "Credentials", verified, Hr.Credentials.ToList()));
    }

    /// <summary>One card's fact by its label, as the cell line reads it; <c>null</c> when never recorded.</summary>
    internal static string? CellValue(CredentialCard card, string label)
    {
        // The label must match exactly, ordinal. The first cell with that label wins.
        var field = card.Cells.FirstOrDefault(x => x.Field.Label == label)?.Field;
        if (field is not { IsRecorded: true }) return null;
        // A value "5" with the suffix "years" exports as "5 years". A blank suffix leaves the
        // value alone.
        return string.IsNullOrWhiteSpace(field.Suffix) ? field.Value : $"{field.Value} {field.Suffix}";
    }

    /// <summary>
    /// The failure to show under a category's attach control, if there is a last one:
    /// a failure that carries a category is shown only under that category, and a
    /// failure none of the given categories accounts for still shows once, here,
    /// where there is room for it.
    /// </summary>
    private string? ActionFailureIn(IEnumerable<string> categories, bool isFallback = false)
    {
        // Only the last failure is kept. A new one replaces it, and opening a file or attaching
        // again clears it.
        if (string.IsNullOrEmpty(_actionFailure)) return null;
        var category = _actionCategory;
        // A failure with no category shows only in the fallback place, the credentials section.
        if (string.IsNullOrEmpty(category))
            return isFallback ? _actionFailure : null;
        if (categories.Contains(category, StringComparer.OrdinalIgnoreCase)) return _actionFailure;
        if (!isFallback) return null;
        // In the fallback, a failure whose category a card or a band already shows is not
        // repeated. One under a category shown nowhere on the tab still appears once.
        if (CredentialCategories.Contains(category, StringComparer.OrdinalIgnoreCase)) return null;
        if (Paperwork.Any(g => string.Equals(g.Key, category, StringComparison.OrdinalIgnoreCase))) return null;
        return _actionFailure;
    }

    /// <summary>Record a failure of an action the user took, against the category it was taken under.</summary>
    private void Failed(string category, string title, string message)
    {
        _actionCategory = category;
        _actionTitle = title;
        _actionFailure = message;
    }

    /// <summary>An action has been retried, so its last failure is no longer what it shows.</summary>
    private void ClearAction()
    {
        _actionCategory = null;
        _actionFailure = null;
    }
}
