using Raldalio.Application.DTOs.Services;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Client.Import;
using Raldalio.Core.Enums;
using EvtaRel.UI.Components;
using EvtaRel.UI.Profile;
using EvtaRel.UI.Profile.Edit;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.SaveStatus;
using EvtaRel.UI.Shell;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;

namespace EvtaRel.UI.People;

/// <summary>
/// Bulk import of NASC service authorisation files — the queue.
///
/// Files are dropped at once and each one is read into one row, matched to a client and one of their
/// service lines. Nothing is written until you import. A row that is not ready opens the profile's add form,
/// prefilled from its file, and a row whose NHI is held by more than one client opens a list to pick from.
/// </summary>
[Route("/people/import")]
[Layout(typeof(AppLayout))]
public partial class BulkImportPage : ComponentBase, IDisposable
{
    public const string Route = "/people/import";
    private const string BackRoute = "/people?tab=services";

    // The words the page shows: the header, its Back button, the drop zone, the queue's search and the drag overlay.
    private static readonly MountWords Words = new(
        Title:       "Import service authorisations",
        Chip:        "People centre",
        Meta:        "One file per client · matched to their service line, or opened to add one · nothing is written until you import",
        BackLabel:   "Back to People",
        DropTitle:   "Drop service authorisation files here",
        DropBody:    "NASC emails and PDFs. Drop a whole funding year at once — each file is read and matched to a client and one of their service lines.",
        Foot:        "Reading a file does not record anything. Import adds service authorisations to lines the client already holds. A service they hold no line of opens the add form, where the line and its service authorisation are added together. Nothing here creates a client.",
        SearchPlaceholder: "Search file, client or NHI",
        Noun:        "service authorisation",
        Nouns:       "service authorisations",
        AddFilesLabel: "Add files",
        AddFilesTitle: "Read more files onto this queue. The rows already here stay as they are.",
        DragTitle:    "Drop to add to the queue",
        DragNote:     "Each file is read and matched, and joins the rows already here. Nothing is written until you import.");

    // The queue reads in the order that leaves needing a person first.
    private static readonly GridSort _initialSort = new("status", false);

    /// <summary>Carries the import's progress banner.</summary>
    [Inject] private SaveStatusState SaveStatus { get; set; }

    [Inject] private IFileOpener FileOpener { get; set; }

    // Finds the clients that hold an NHI.
    [Inject] private IServiceAuthorisationLookup Lookup { get; set; }

    // The add form's own write.
    [Inject] private ServiceAuthorisationImporter Importer { get; set; }

    // The files and their readings are app state, not this page's. See BulkImportSession.
    [Inject] private BulkImportSession Session { get; set; }

    [Inject] private BulkAuthorisationQueue Queue { get; set; }
    [Inject] private IRaldalioApiClient Api { get; set; }
    [Inject] private NavigationManager Nav { get; set; }
    [Inject] private AuthFlow Auth { get; set; }

    // The largest file we will read, and the most files one drop brings with it.
    private const long MaxFileBytes = 50L * 1024 * 1024;
    private const int MaxFiles = 1000;

    private bool _reading;
    private int _readingCount;
    private bool _importing;
    // The file pick's own refusals — too many files, a file too large, one that would not open.
    private string _pickNote;
    private string _openNote;
    private (string Text, string Href)? _openCollision;
    private string _importFailure;
    private ProfileEditor _editor;
    // The row whose form is open.
    private BulkImportRow _drawerRow;
    // The client the open drawer is for.
    private UserDetailDto _drawerUser;
    // While a drawer is being opened; a second open waits for it.
    private bool _opening;
    // Who may do what to a client's services — fetched once per page.
    private UserPermissionsDto _permissions;

    private List<GridColumn<BulkImportRow>> _columns = new();

    private int ReadyCount => Session.Rows.Count(r => r.IsReady);
    private int ImportedCount => Session.Rows.Count(r => r.Status == BulkImportStatus.Imported);
    // Offered until an import leaves nothing ready to import.
    private bool ShowImport => ImportedCount == 0 || ReadyCount > 0;

    // The candidate list of the matcher drawer, and the search behind it. Every keystroke cancels the last.
    private string _matchQuery = string.Empty;
    private List<Candidate> _candidates = new();
    private CancellationTokenSource _matchSearch;

    protected override void OnInitialized()
    {
        // Nothing the queue could do would answer without a signed-in account.
        if (!Auth.UserAccountId.HasValue) { Nav.NavigateTo("/", false, false); return; }

        BuildColumns();
        _editor = new ProfileEditor(Api, FileOpener, Importer, null);
        // Saved may be raised off the renderer's context, so InvokeAsync brings the handler back
        // onto it.
        _editor.Saved += () => InvokeAsync(OnDrawerSavedAsync);
    }

    /// <summary>A search that outlives the page must not write to it.</summary>
    public void Dispose()
    {
        // Cancelling stops a pending search from writing to a disposed page.
        _matchSearch?.Cancel();
        _matchSearch?.Dispose();
    }

    private string PrimaryLabel => _importing
        ? "Importing…"
        : ReadyCount == 0 ? "Nothing ready to import" : $"Import {ReadyCount} ready";

    private string PrimaryTitle => ReadyCount == 0
        ? "No row read cleanly enough to import on its own."
        : $"Import the {ReadyCount} rows that read cleanly and matched one client. The rest stay in the queue.";

    private string ReadingLine => _readingCount == 1
        ? "Reading 1 file…"
        : $"Reading {_readingCount} files…";

    private string GridNote => ImportedCount == 0
        ? "Nothing is written until you import. A row that is not ready opens the same add form the profile uses, prefilled from its file — there is no second set of fields here, and no second set of rules about what is required. Two possible clients counts as NO match rather than a guess, and a period overlapping one already recorded is refused rather than merged; both are left for a person, which is why they are still on this list."
        : BulkImportRules.DoneNote(ImportedCount, Session.Rows.Count - ImportedCount);

    /// <summary>
    /// The failure comes first, then the open note, then the result of the last import.
    /// </summary>
    private string StatusLine => _importFailure
        ?? _openNote
        ?? (Session.Result is { } r
            ? BulkImportRules.DoneNote(ImportedCount, Session.Rows.Count - ImportedCount)
              + (r.Failures.Count > 0 ? " Did not go in: " + string.Join("; ", r.Failures) + "." : string.Empty)
            : null);

    private string StatusTone
        => _importFailure is not null || Session.Result?.Failures is { Count: > 0 } ? "bad"
         : _openNote is not null ? null
         : "good";

    // The tally of what is left.
    private IEnumerable<Bucket> Buckets =>
        Session.Rows.Where(r => r.Status != BulkImportStatus.Imported)
            .GroupBy(r => r.Status)
            .OrderBy(g => BulkImportRules.Rank(g.Key))
            .Select(g =>
            {
                // The hover shows what is wrong with these rows when they all say the same thing; otherwise the
                // generic word for the group.
                var notes = g.Select(r => r.Note).Distinct().ToList();
                return new Bucket(g.Key, g.Count(), notes.Count == 1 ? notes[0] : BulkImportRules.WordFor(g.Key));
            });

    // ---- Files ------------------------------------------------------------

    private async Task OnFilesPicked(InputFileChangeEventArgs e)
    {
        // A second drop while the first is still being read is ignored.
        if (_reading) return;

        _pickNote = null;
        _openNote = null;
        _openCollision = null;

        // The whole drop is refused rather than reading the first 1000. GetMultipleFiles throws
        // when given more files than its limit.
        if (e.FileCount > MaxFiles)
        {
            _pickNote = $"{e.FileCount} files were dropped, and the queue reads up to {MaxFiles} at once. Drop them in smaller piles.";
            return;
        }

        var picked = new List<(string Name, byte[] Bytes)>();
        var skipped = new List<string>();
        foreach (var file in e.GetMultipleFiles(MaxFiles))
        {
            // A file over the size limit is skipped before opening, because OpenReadStream throws
            // past its maximum size.
            if (file.Size > MaxFileBytes)
            {
                skipped.Add(file.Name);
                continue;
            }

            try
            {
                using var buffer = new MemoryStream();
                await using var stream = file.OpenReadStream(MaxFileBytes);
                await stream.CopyToAsync(buffer);

                picked.Add((file.Name, buffer.ToArray()));
            }
            catch (Exception)
            {
                skipped.Add(file.Name);
            }
        }

        if (skipped.Count > 0)
            _pickNote = "Not read: " + string.Join(", ", skipped) + ". A file over 50 MB cannot be kept, and one that could not be opened has nothing to read. It is usually a scan of a whole file rather than the service authorisation.";

        // When no file could be read, the reading state is never entered and only the note is
        // shown.
        if (picked.Count == 0) return;

        _reading = true;
        _readingCount = picked.Count;
        // This render shows the reading line before the first awaited read.
        StateHasChanged();
        try
        {
            // The same bytes are what the drawer is offered and what an import makes of the file later.
            var read = await Queue.ReadAsync(picked.Select(p =>
                new BulkAuthorisationQueue.QueuedFile(p.Name, () => new MemoryStream(p.Bytes))));

            // Remember each row's own bytes before the list is sorted: ReadAsync hands back one row per file,
            // in the order the files were dropped.
            for (var i = 0; i < read.Count && i < picked.Count; i++)
                Session.Files[read[i]] = picked[i].Bytes;

            // Appended, not substituted: a second drop adds to what is already there.
            Session.Rows = BulkImportRules.InReadingOrder(read.Concat(Session.Rows));

            // The failures of an earlier import are out of date once rows join the queue, so they go.
            if (Session.Result is { } previous)
                Session.Result = previous with { Failures = Array.Empty<string>() };
        }
        catch (Exception ex)
        {
            _pickNote = "The files could not be read. Nothing was recorded. " + ex.Message;
        }
        finally
        {
            _reading = false;
        }
    }

    private async Task ImportAsync()
    {
        // A second press while one batch is going would put the same rows in twice.
        if (_importing || ReadyCount == 0) return;

        _importing = true;
        _importFailure = null;
        _openNote = null;
        _openCollision = null;
        StateHasChanged();

        // The count is taken before the import, because ReadyCount drops as rows are imported.
        var ready = ReadyCount;
        var job = SaveStatus.BeginJob("Bulk import", ready == 1 ? "Importing 1 row" : $"Importing {ready:N0} rows");

        try
        {
            // A row whose bytes are no longer held is handed a null rather than left out, so
            // ImportReadyAsync decides what that row becomes.
            Session.Result = await Queue.ImportReadyAsync(Session.Rows,
                r => Session.Files.TryGetValue(r, out var bytes) ? bytes : null);

            await job.CompletedAsync("Bulk import done");
        }
        catch (Exception ex)
        {
            // Whatever was already written stands; the rest of the queue is untouched.
            _importFailure = "The import stopped before it finished. Rows marked Imported went in; nothing else was changed. " + ex.Message;
            await job.FailedAsync(_importFailure);
        }
        finally
        {
            _importing = false;
            // This runs in the finally so rows whose status changed are sorted again even when the
            // import stops partway.
            Session.Rows = BulkImportRules.InReadingOrder(Session.Rows);
        }
    }

    // ---- Drawers: the same edit, a different client/line -------------------

    private async Task OpenRowAsync(BulkImportRow row)
    {
        // One opens at a time: a second tap would fall through the first's awaited fetch and open over it.
        if (_opening || _reading || _importing) return;

        _openNote = null;
        _openCollision = null;

        var opens = row.Opens;
        switch (opens)
        {
            // Matched to a client: open their add form, prefilled from the file.
            case BulkRowOpens.Line when row.ServiceClientId is { } clientId:
                await OpenDrawerAsync(row, clientId, chosen: null);
                break;

            // More than one client holds the NHI: pick one first.
            case BulkRowOpens.NominateClient:
                await OpenMatchAsync(row);
                break;

            // Already on the record — show them that instead of offering to put it in a second time.
            case BulkRowOpens.Person when row.OpenRoute is not null:
                Nav.NavigateTo(row.OpenRoute, false, false);
                break;

            default:
                _openNote = $"{row.FileName}: {row.StatusWord}. {row.Note}";
                // The link to the colliding record is only built when the row has both a collision
                // and a matched client id.
                _openCollision = row is { Collision: { } c, ServiceClientId: { } id }
                    ? (BulkImportRules.CollisionWords(row.Status, c.Item2), BulkImportRules.CollisionRoute(id, c.Item1, c.Item2.Id))
                    : null;
                break;
        }
    }

    /// <summary>
    /// Opens the shared editor for <paramref name="row"/> on <paramref name="clientId"/>'s record, with that
    /// client's access, prefilled from the row's file. The form is locked to the one service line the file
    /// belongs to when that can be told. <paramref name="chosen"/> is the client picked by hand, if any.
    /// </summary>
    private async Task OpenDrawerAsync(BulkImportRow row, int clientId, AuthorisationClient chosen)
    {
        if (!Session.Files.TryGetValue(row, out var bytes))
        {
            _openNote = row.FileName + ": the file is no longer held. Remove the row and drop the file again.";
            return;
        }

        _opening = true;
        // The previous drawer row and client are cleared before the awaited fetches. A save raised
        // meanwhile then finds no row and is ignored by OnDrawerSavedAsync.
        _drawerRow = null;
        _drawerUser = null;
        StateHasChanged();
        try
        {
            var user = await Api.GetUserByIdAsync(clientId);
            if (user is null)
            {
                _openNote = row.FileName + ": the client's record could not be opened. It may have been removed, or your account cannot see it.";
                return;
            }
            var lines = await Api.GetServiceLinesForClientAsync(clientId) ?? new List<ServiceLineListDto>();

            // Permissions are fetched on the first open and reused for every later row on this
            // page.
            _permissions ??= await Api.GetCurrentUserPermissionsAsync();
            var access = ProfileAccess.Resolve(user, _permissions);
            _editor.CanAddAuthorisation = access.CanAddAuthorisation;
            _editor.CanManageServices = access.CanManageServices;
            _editor.CanExitServices = access.CanExitServices;
            _editor.CanWithdrawExits = access.CanWithdrawExits;
            _editor.IsAdministrator = access.IsAdministrator;
            _editor.ViewerUserId = access.ViewerUserId;
            _editor.CanEditRecords = access.CanEdit;

            await _editor.SetServiceContextAsync(clientId, lines);
            // Documents from an earlier row's line are cleared first. Only the locked line below
            // sets them again.
            _editor.ForgetServiceDocuments();
            if (user.Status == UserStatus.ServiceEnded)
                await _editor.EnsureTeamsAsync();

            // When every line has ended, a new one may be refused; say why instead of opening.
            if (_editor.EveryLineHasEnded)
            {
                var blocker = _editor.NewReferralBlocker(user);
                if (blocker is not null)
                {
                    _openNote = row.FileName + ": " + blocker;
                    return;
                }
            }

            // Open on the line the file belongs to rather than making the author find it again.
            int? lockTo = BulkImportRules.LineToLock(row.Preview, lines);
            if (lockTo is { } lineId && await Api.GetServiceLineByIdAsync(lineId) is { } line)
                _editor.SetServiceDocuments(lineId, line.Documents, line.Holds);

            _editor.ForQueue(
                BulkImportRules.ForClient(user.ShownName(), user.ServiceClientDetails?.NHINumber),
                chosen);

            // The scope is "addauthorisation", with the line id added when a line is locked; line
            // 42 gives "addauthorisation:42". OnDrawerSavedAsync matches on the prefix only, so
            // both forms count.
            if (!_editor.Open(user, "addauthorisation" + (lockTo is int lockedId ? $":{lockedId}" : null)))
            {
                // The queue prefill is taken off again, so a form opened later from elsewhere does
                // not carry this file's client.
                _editor.ForQueue(null, null);
                _openNote = !access.CanAddAuthorisation
                    ? row.FileName + ": your account cannot add service authorisations, so the form does not open. Ask an administrator for the key."
                    : row.FileName + ": the add form did not open for " + user.ShownName() + ". Nothing was changed. Open their profile and add it from the Services tab.";
                return;
            }

            _drawerRow = row;
            _drawerUser = user;
            // The row and client are set only after the form opened, so a refused open leaves no
            // row for a later save to update.
            await _editor.ReadPrefillFileAsync(row.FileName, bytes);
        }
        catch (Exception ex)
        {
            _openNote = row.FileName + ": the form could not be opened. Nothing was changed. " + ex.ToUserMessage();
        }
        finally
        {
            _opening = false;
            StateHasChanged();
        }
    }

    private async Task OnDrawerSavedAsync()
    {
        // Saved is raised for every save the editor makes; only the add form this queue opened counts here.
        if (_drawerRow is not { } row || !_editor.SavedScope.StartsWith("addauthorisation", StringComparison.Ordinal))
            return;

        // The row's documents are cleared once the add form saved for it.
        row.Documents.Clear();

        // The client may have been picked by hand rather than matched from the file.
        UserDetailDto user = _drawerUser;
        // When the client was picked by hand, the row is moved to that client, so its matched name
        // and id follow what was saved.
        if (user is not null && row.ServiceClientId != user.Id)
        {
            row.ServiceClientId = user.Id;
            row.ClientName = user.ShownName();
        }

        // The && chain short-circuits, so the follow-up is only fetched and opened when the editor
        // asks for one and a client is known.
        var followUp = _editor.HasFollowUp && user is not null && await OpenFollowUpAsync(user);
        if (followUp)
        {
            // The drawer stays on this row for the rest of the file.
            row.Status = BulkImportStatus.NeedsReview;
            row.Note = "Part of this file is on the client's record. Open it to add the rest; what is already recorded is skipped.";
        }
        else
        {
            (row.Status, row.Note) = BulkImportRules.AfterLastAdd(_editor.PageNotAdded);

            // The drawer state and prefill are dropped here, so a later save in the editor no
            // longer touches this row.
            _drawerRow = null;
            _drawerUser = null;
            _editor.ForQueue(null, null);
        }

        // The row's status changed, so the queue is sorted again to move it to its new place.
        Session.Rows = BulkImportRules.InReadingOrder(Session.Rows);
        StateHasChanged();
    }

    /// <summary>
    /// Opens the editor's follow-up form for the client just saved, over their service lines read fresh.
    /// Answers whether it opened.
    /// </summary>
    private async Task<bool> OpenFollowUpAsync(UserDetailDto user)
    {
        try
        {
            await _editor.SetServiceContextAsync(user.Id, await Api.GetServiceLinesForClientAsync(user.Id) ?? new List<ServiceLineListDto>());
            _editor.ForgetServiceDocuments();
        }
        catch
        {
            // The follow-up is still offered on what the editor already holds.
        }

        return await _editor.OpenFollowUpAsync(user);
    }

    // ---- Matching a row by hand -------------------------------------------

    private async Task OpenMatchAsync(BulkImportRow row)
    {
        _matchSearch?.Cancel();
        _matchRow = row;
        _candidates = new List<Candidate>();
        _pickedId = null;
        _matchQuery = string.Empty;
        _matchFailure = null;

        // Without the nominating status or an NHI, no lookup runs. The list stays empty and, for a
        // row that is not nominating, the name search is offered instead.
        if (row.Status != BulkImportStatus.NeedsNominating
            || string.IsNullOrEmpty(row.Nhi))
            return;

        // Every client holding the file's NHI is offered.
        _matchLoading = true;
        StateHasChanged();
        try
        {
            var holders = await Lookup.FindClientsByNhiAsync(row.Nhi);
            var candidates = new List<Candidate>();
            foreach (var holder in holders)
            {
                // Their open service lines help tell two holders of one NHI apart.
                IReadOnlyList<ServiceLineListDto> lines = Array.Empty<ServiceLineListDto>();
                try { lines = await Api.GetServiceLinesForClientAsync(holder.Id) ?? new List<ServiceLineListDto>(); }
                catch { /* a holder whose lines cannot be read is still offered by name and date of birth */ }

                candidates.Add(new Candidate(holder.Id, holder.DisplayName, holder.Nhi,
                    CandidateSub(holder.DateOfBirth, lines), holder));
            }

            // The list belongs to the row that asked for it or to nobody.
            if (ReferenceEquals(_matchRow, row)) _candidates = candidates;
        }
        catch (Exception ex)
        {
            _matchFailure = "The clients holding NHI " + row.Nhi + " could not be read. " + ex.ToUserMessage();
        }
        finally
        {
            _matchLoading = false;
        }
    }

    // ---- Search the person yourself ---------------------------------------

    private async Task OnMatchQuery(ChangeEventArgs e)
    {
        _matchQuery = e.Value?.ToString() ?? string.Empty;
        _pickedId = null;
        _matchSearch?.Cancel();
        _matchSearch?.Dispose();
        // Each keystroke gets its own token. The previous one is cancelled and disposed, and the
        // local copy lets this call tell whether it is still the latest.
        var search = _matchSearch = new CancellationTokenSource();

        var query = _matchQuery.Trim();
        // The query is trimmed first, so " a " counts as one character. Under two characters the
        // list is cleared and no request is made.
        if (query.Length < 2)
        {
            _candidates = new List<Candidate>();
            _matchFailure = null;
            return;
        }

        try
        {
            // Waiting 250 ms lets a quicker keystroke cancel this one before any request goes out.
            await Task.Delay(250, search.Token);

            _matchLoading = true;
            StateHasChanged();
            var found = await Api.GetUsersAsync(
                new[] { UserType.Client }, null, null, null, query,
                page: 1, pageSize: 12);
            // A result that arrives after a newer keystroke is dropped rather than shown over the
            // newer list.
            if (search.IsCancellationRequested) return;

            _candidates = found.Items.Select(h => new Candidate(h.Id,
                h.FullName,
                h.SecondaryIdentifier,
                string.IsNullOrWhiteSpace(h.PrimaryTeamName) ? null : "Team " + h.PrimaryTeamName,
                null)).ToList();
            _matchFailure = null;
        }
        catch (OperationCanceledException)
        {
            // A newer keystroke is already on its way.
        }
        catch (Exception ex)
        {
            if (search.IsCancellationRequested) return;
            _matchFailure = "The search did not finish. " + ex.ToUserMessage();
        }
        finally
        {
            // Only the latest search clears the loading flag. A cancelled one leaves it to the
            // search that replaced it.
            if (!search.IsCancellationRequested) _matchLoading = false;
        }
    }

    // A person can be chosen from either list. A searched client carries nothing yet, so their record is read first.
    private async Task ContinueMatchAsync()
    {
        // The pick must still be in the current list. A search that replaced the list after the
        // pick means nothing continues.
        if (_matchRow is not { } row || _pickedId is not int id
            || _candidates.FirstOrDefault(c => c.Id == id) is not { } candidate) return;

        var chosen = candidate.Client;
        if (chosen is null)
        {
            try
            {
                var user = await Api.GetUserByIdAsync(id);
                if (user is null) { _matchFailure = "That client's record could not be opened."; return; }

                chosen = new AuthorisationClient(user.Id, user.FirstName, user.LastName,
                    user.ServiceClientDetails?.NHINumber, user.DateOfBirth, user.AlsoKnownAs);
            }
            catch (Exception ex)
            {
                _matchFailure = "That client's record could not be opened. " + ex.ToUserMessage();
                return;
            }
        }

        // The match drawer is closed before the add form opens. The row was already captured
        // above, so clearing _matchRow does not lose it.
        CloseMatch();
        await OpenDrawerAsync(row, id, chosen);
    }

    private void CloseMatch()
    {
        _matchSearch?.Cancel();
        _matchRow = null;
        _candidates = new List<Candidate>();
        _pickedId = null;
        _matchLoading = false;
        _matchFailure = null;
    }

    // ---- The drawer's matching work: own state, own actions ---------------

    private BulkImportRow _matchRow;
    private int? _pickedId;
    private bool _matchLoading;
    private string _matchFailure;

    /// <summary>What the file said about who it is for, shown beside the candidates.</summary>
    private static IEnumerable<(string Label, string Value)> MatchRead(BulkImportRow row)
    {
        if (row.Preview?.Source.ClientName is { Length: > 0 } name) yield return ("Name on the file", name);
        yield return ("NHI on the file", row.Nhi is { Length: > 0 } nhi ? nhi : "Not read");
        yield return ("Service line", row.ServiceName ?? "Not read");
        yield return ("Period", row.Period ?? "Not read");
        yield return ("Weekly hours", row.Allocation ?? "Not read");
    }

    /// <summary>What is known about a person that tells two holders of one NHI apart.</summary>
    private static string CandidateSub(DateTime? born, IEnumerable<ServiceLineListDto> lines)
    {
        var bits = new List<string>();
        // An unset date of birth, default(DateTime), is treated as unknown and not shown.
        if (born is { } b && b != default) bits.Add($"Born {b:d MMM yyyy}");
        bits.AddRange(lines.Where(l => l.Status != ServiceLineStatus.Ended)
            .Select(l => string.IsNullOrWhiteSpace(l.ServiceTypeCode)
                ? l.ServiceTypeName : l.ServiceTypeName + " · " + l.ServiceTypeCode));
        // With no date and no open line, null is returned so the template shows no second line.
        return bits.Count == 0 ? null! : string.Join(" · ", bits);
    }

    /// <summary>The words the page shows.</summary>
    private sealed record MountWords(
        string Title,
        string Chip,
        string Meta,
        string BackLabel,
        string DropTitle,
        string DropBody,
        string Foot,
        string SearchPlaceholder,
        string Noun,
        string Nouns,
        string AddFilesLabel,
        string AddFilesTitle,
        string DragTitle,
        string DragNote);

    /// <summary>A client offered in the match drawer. Client is set when they came from the NHI lookup.</summary>
    private sealed record Candidate(int Id, string Name, string Nhi, string Sub, AuthorisationClient Client);

    /// <summary>What one tally dot stands for, and the words under it.</summary>
    private sealed record Bucket(BulkImportStatus Status, int Count, string Note);

    private IReadOnlyList<GridMenuItem> RowActionsFor(BulkImportRow row)
    {
        var route = row.ImportedRoute;
        // A row that has not been imported offers only removal. An imported row also offers to
        // open what was recorded.
        if (route is null)
            return [new GridMenuItem("Remove " + row.FileName + " from the queue", () => Remove(row), false, null)];

        return
        [
            new GridMenuItem(row.ImportedOpenWord, () => Nav.NavigateTo(route, false, false), false, null),
            new GridMenuItem("Remove " + row.FileName + " from the queue", () => Remove(row), false, null),
        ];
    }

    private void Remove(BulkImportRow row)
    {
        // Bytes and row are removed together, because the bytes are keyed by the row reference.
        Session.Files.Remove(row);
        Session.Rows = Session.Rows.Where(r => !ReferenceEquals(r, row)).ToList();
        _openNote = null;
        _openCollision = null;

        // Removing the last file clears the session, so one more drop reads fresh.
        if (Session.Rows.Count == 0) Session.Clear();
        StateHasChanged();
    }

    private void Leave()
    {
        // Back to the people centre's services tab. The session is cleared with it: a queue that was left is
        // not still being imported.
        Session.Clear();
        Nav.NavigateTo(BackRoute, false, false);
    }

    private void BuildColumns()
    {
        _columns = new List<GridColumn<BulkImportRow>>
        {
            new()
            {
                Key = "file", Label = "File", Width = "minmax(190px,1.5fr)",
                Value = r => r.FileName, Sub = r => r.Period
            },
            new()
            {
                Key = "client", FilterSection = "What", Label = "Matched to", Width = "minmax(150px,1fr)",
                // Who it matched to, with the NHI their record is found by.
                Value = r => r.HasClient ? r.ClientName : r.NoClientReason,
                Sub = r => r.Nhi,
                Filter = true, Groupable = true, AllLabel = "Anyone",
                Render = r => b =>
                {
                    // The sequence numbers are fixed for each position. The optional NHI span
                    // keeps 6 to 8 whether or not it is written, so the diff lines up.
                    b.OpenElement(0, "span");
                    b.AddAttribute(1, "class", "bi-cell");
                    b.OpenElement(2, "span");
                    b.AddAttribute(3, "class", "bi-v");
                    b.AddAttribute(4, "data-none", r.HasClient ? null : "1");
                    b.AddContent(5, r.HasClient ? r.ClientName : r.NoClientReason);
                    b.CloseElement();
                    if (!string.IsNullOrEmpty(r.Nhi))
                    {
                        b.OpenElement(6, "span");
                        b.AddAttribute(7, "class", "bi-sub");
                        b.AddContent(8, r.Nhi);
                        b.CloseElement();
                    }
                    b.CloseElement();
                }
            },
            new()
            {
                Key = "line", FilterSection = "What", Label = "Service line", Width = "minmax(0,190px)",
                Value = r => r.ServiceName ?? "Not read",
                Filter = true, Groupable = true, AllLabel = "Any line",
                Render = r => b =>
                {
                    b.OpenElement(0, "span");
                    b.AddAttribute(1, "class", "bi-v");
                    b.AddAttribute(2, "data-muted", "1");
                    b.AddAttribute(3, "data-none", r.ServiceName is null ? "1" : null);
                    b.AddContent(4, r.ServiceName ?? "Not read");
                    b.CloseElement();
                }
            },
            new()
            {
                Key = "hours", Label = "Weekly hours", Width = "132px", Align = "end", Sortable = false,
                Value = r => r.Allocation ?? "Not read",
                Render = r => b =>
                {
                    b.OpenElement(0, "span");
                    b.AddAttribute(1, "class", "bi-v bi-num");
                    b.AddAttribute(2, "data-warn", r.Allocation is null ? "1" : null);
                    b.AddContent(3, r.Allocation ?? "Not read");
                    b.CloseElement();
                }
            },
            // The coordination already on their record before this file. A row without it sorts last.
            new()
            {
                Key = "coordination", Label = "Coordination before", Width = "150px", Align = "end",
                Value = r => BulkImportRules.CoordinationWord(r.CoordinationBefore),
                SortValue = r => r.CoordinationBefore ?? decimal.MinusOne,
                Render = r => b =>
                {
                    b.OpenElement(0, "span");
                    b.AddAttribute(1, "class", "bi-v bi-num");
                    b.AddAttribute(2, "data-muted", r.CoordinationBefore is null ? "1" : null);
                    b.AddContent(3, BulkImportRules.CoordinationWord(r.CoordinationBefore));
                    b.CloseElement();
                }
            },
            new()
            {
                Key = "status", FilterSection = "Status", Label = "Status", Width = "186px",
                Value = r => r.StatusWord,
                // Ranked by what needs a person first.
                SortValue = r => BulkImportRules.Rank(r.Status), SortLabels = ("most needing first", "least needing first"),
                Filter = true, Groupable = true, AllLabel = "Any status",
                Render = r => b =>
                {
                    b.OpenElement(0, "span");
                    b.AddAttribute(1, "class", "bi-st");
                    // The hover gives the row's reason in full.
                    b.AddAttribute(2, "title", r.Note);
                    b.OpenComponent<DsStatusDot>(3);
                    b.AddComponentParameter(4, "Tone", r.StatusTone);
                    b.AddComponentParameter(5, "Label", r.StatusWord);
                    b.CloseComponent();
                    b.CloseElement();
                }
            },
        };
    }
}
