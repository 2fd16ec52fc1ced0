/*
 * Runs the bulk claim import. Picked files are read into rows by a fresh BulkClaimQueue, and the
 * rows and their bytes are kept on the injected session, with the bytes keyed by row object. A row
 * click dispatches on what that row opens: the shared ProfileEditor's add-claim form, a drawer to
 * match a client, or a choice of service authorisation, where Continue settles the row or
 * rematches it and dispatches again. The editor's Saved event marks the open row added.
 * OnInitializedAsync must run first to build the editor and permission flags, and the reading and
 * opening flags keep these steps from overlapping.
 */
using Raldalio.Application.DTOs.Services;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Client.Import;
using EvtaRel.UI.Components;
using EvtaRel.UI.Profile;
using EvtaRel.UI.Profile.Edit;
using EvtaRel.UI.Services;
using Raldalio.Core.Enums;
using Raldalio.Core.People;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Funding;

/// <summary>
/// Imports invoices as claims, a batch at a time.
///
/// Each file is one invoice. Reading it records nothing. It is matched to a client, the service
/// authorisation covering its period and the payee it is from, and listed here. Each claim opens on the
/// same `ProfileEditDrawer` the client's Funding tab uses, filled from its invoice, and is added there
/// once it has been checked.
///
/// Nothing here creates a client or a payee.
/// </summary>
[Route(Route)]
[Layout(typeof(EvtaRel.UI.Shell.AppLayout))]
public partial class BulkClaimImportPage : ComponentBase, IDisposable
{
    /// <summary>
    /// Used by the Route attribute above; it is public, so other code can link to this page.
    /// </summary>
    public const string Route = "/funding/import-claims";
    const string BackRoute = "/funding?tab=claims";
    /// <summary>
    /// 50 × 1024 × 1024 = 52,428,800 bytes. The same limit is checked against each file's reported
    /// size and passed to OpenReadStream.
    /// </summary>
    const long MaxFileBytes = 50L * 1024 * 1024; // 50 MB
    /// <summary>
    /// A drop with more files than this is refused whole, not cut short.
    /// </summary>
    const int MaxFiles = 500;

    /// <summary>One status in the tally, with how many rows have it.</summary>
    sealed record Bucket(BulkClaimStatus Status, int Count, string Note);

    /// <summary>A candidate client for an invoice the reading could not place.</summary>
    sealed record Candidate(int Id, string Name, string Nhi, string Sub);

    /// <summary>
    /// Filled once by BuildColumns during initialisation.
    /// </summary>
    List<GridColumn<BulkClaimRow>> _columns = new();
    /// <summary>
    /// Clients listed in the match drawer, either looked up from the reading's candidate ids or
    /// returned by the search. The list is replaced each time, never edited in place.
    /// </summary>
    List<Candidate> _candidates = new();
    string? _matchQuery = string.Empty;

    /// <summary>
    /// Passed to every file input as its accept filter: PDFs and any image type.
    /// </summary>
    static readonly string Accept = ".pdf,image/*";

    protected override async Task OnInitializedAsync()
    {
        // Without a signed-in account the page navigates home and sets nothing up, so the editor
        // and columns stay unset.
        if (!Auth.UserAccountId.HasValue)
        {
            Nav.NavigateTo("/", forceLoad: false);
            return;
        }

        BuildColumns();

        // The same editor the Funding tab uses.
        _editor = new ProfileEditor(Api, FileOpener, Importer, TextReader)
        {
            OurNames = ClaimFileReading.OurNames(Auth.TenantName),
        };
        // InvokeAsync runs the handler on the renderer's synchronisation context, so it can change
        // page state and call StateHasChanged whichever thread raised the event.
        _editor.Saved += () => InvokeAsync(OnDrawerSaved);

        try
        {
            _permissions = await Api.GetCurrentUserPermissionsAsync();
            var admin = _permissions.IsAdministrator;
            // The permissions nest: an administrator manages claims, and managing claims implies
            // adding them. Adding a payee needs administrator rights or either of two funding
            // permissions, and that flag goes on to each queue.
            _managesClaims = admin || _permissions.HasPermission("SERVICE_CLAIMS_MANAGE");
            _canAdd = _managesClaims || _permissions.HasPermission("SERVICE_CLAIMS_ADD");
            _mayAddPayee = admin
                || _permissions.HasPermission("SERVICES_FUNDING_MANAGE")
                || _permissions.HasPermission("SERVICES_PAYMENT_INFORMATION_ADD");

            // Without add rights the page shows only this refusal, and the header's Add files is
            // held back by the same flag.
            if (!_canAdd)
            {
                _refusal = "Your account cannot add claims, so there is nothing to import them into. Ask an administrator for Enter claims.";
            }
        }
        catch (Exception ex)
        {
            // A failed permission lookup also leaves the page refused, with every add flag still
            // false.
            _refusal = ex.ToUserMessage();
        }
    }

    public void Dispose()
    {
        // Stops a search that is still waiting or running, so it does not go on after the page has
        // gone.
        _matchSearch?.Cancel();
        _matchSearch?.Dispose();
    }

    /// <summary>Rows whose claim has been added.</summary>
    int AddedCount => Session.Rows.Count(r => r.Status == BulkClaimStatus.Added);

    /// <summary>The first invoice that is fully matched and not yet added, in queue order.</summary>
    BulkClaimRow? NextReady => Session.Rows.FirstOrDefault(r => r.Status == BulkClaimStatus.Ready);

    string NextLabel
    {
        get
        {
            // For example, three Ready rows give "Check the next ready (3)"; none gives the
            // wording shown on the disabled button.
            var left = Session.Rows.Count(r => r.Status == BulkClaimStatus.Ready);
            return left == 0 ? "Nothing ready to check" : $"Check the next ready ({left})";
        }
    }

    string ReadingLine => _readingCount == 1 ? "Reading 1 invoice…" : $"Reading {_readingCount} invoices…";

    IEnumerable<Bucket> Buckets => Session.Rows
        .Where(r => r.Status != BulkClaimStatus.Added)
        .GroupBy(r => r.Status)
        .OrderBy(g => BulkClaimRules.Rank(g.Key))
        .Select(g =>
        {
            var notes = g.Select(r => r.Note).Distinct().ToList();
            // A bucket's tooltip is the rows' shared note when all of them say the same thing,
            // otherwise the generic word for the status. Two NoAuthorisation rows with different
            // notes therefore show the word, not either note.
            return new Bucket(g.Key, g.Count(), notes.Count == 1 ? notes[0] : BulkClaimRules.WordFor(g.Key));
        });

    /// <summary>
    /// A fresh queue for each read or rematch, built with the editor's own names and the current
    /// permission flags, so it relies on OnInitializedAsync having created the editor.
    /// </summary>
    BulkClaimQueue NewQueue() => new(Api, Lookup, TextReader, _editor.OurNames, _managesClaims, _mayAddPayee);

    async Task OnFilesPicked(InputFileChangeEventArgs e)
    {
        // Guards against a second pick during a read, and against a pick from an account that
        // cannot add claims.
        if (_reading || !_canAdd)
        {
            return;
        }

        _pickNote = null;
        ClearOpenNote();

        // GetMultipleFiles throws when more files are given than its limit, so the count is
        // checked first and the whole drop is refused with a note.
        if (e.FileCount > MaxFiles)
        {
            _pickNote = $"{e.FileCount} files were dropped, and the queue reads up to {MaxFiles} at once. Drop them in smaller piles.";
            return;
        }

        var picked = new List<(string Name, byte[] Bytes)>();
        var skipped = new List<string>();
        foreach (var file in e.GetMultipleFiles(MaxFiles))
        {
            // Oversized files are skipped on their reported size before any bytes are read;
            // OpenReadStream with the same limit also refuses a stream that runs past it.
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
                // A file whose stream fails is named in the note instead of stopping the rest of
                // the batch.
                skipped.Add(file.Name);
            }
        }

        // Skipped files are reported, and the files that were read still go on to the queue.
        if (skipped.Count > 0)
        {
            _pickNote = $"Not read: {string.Join(", ", skipped)}. A file over 50 MB cannot be kept, and one that could not be opened has nothing to read.";
        }

        if (picked.Count == 0)
        {
            return;
        }

        _reading = true;
        _readingCount = picked.Count;
        // Rendering before the await lets the reading bar and disabled controls show while the
        // batch is read.
        StateHasChanged();

        try
        {
            var rows = await NewQueue().ReadAsync(picked);
            // Each returned row is paired with the file at the same index, so the pairing depends
            // on the queue returning rows in the order given. The loop stops at the shorter of the
            // two lists.
            for (var i = 0; i < rows.Count && i < picked.Count; i++)
            {
                // Files is keyed by the row object itself, and later lookups, removals and
                // rematches all go through that same reference.
                Session.Files[rows[i]] = picked[i].Bytes;
            }

            // MarkRepeats gets the existing rows and the new ones together, so it sees the whole
            // queue and not only this batch.
            BulkClaimRules.MarkRepeats([.. Session.Rows, .. rows]);
            // New rows are placed ahead of the old before InReadingOrder sorts the combined list.
            Session.Rows = BulkClaimRules.InReadingOrder([.. rows, .. Session.Rows]);
        }
        catch (Exception ex)
        {
            // On failure Session.Rows keeps its old list, and the reason goes in the pick note.
            _pickNote = $"The invoices could not be read. Nothing was recorded. {ex.ToUserMessage()}";
        }
        finally
        {
            // The picker's event callback re-renders the page when this handler finishes, so
            // clearing the flag here needs no StateHasChanged.
            _reading = false;
        }
    }

    // ── Opening a row ───────────────────────────────────────────────────

    async Task OpenNextAsync()
    {
        if (NextReady is { } row)
        {
            await OpenRowAsync(row);
        }
    }

    async Task OpenRowAsync(BulkClaimRow row)
    {
        // Only one row opens at a time, and none opens while a batch is being read.
        if (_opening || _reading)
        {
            return;
        }

        ClearOpenNote();
        switch (row.Opens)
        {
            case BulkClaimOpens.Form:
                await OpenFormAsync(row);
                break;
            case BulkClaimOpens.Match:
                await OpenMatchAsync(row);
                break;
            case BulkClaimOpens.Choose:
                OpenChoose(row);
                break;
            // A Client row links to that client's Funding tab only when it has a client id;
            // without one it falls to the default case and shows the note alone.
            case BulkClaimOpens.Client when row.ClientId is { } cid:
                _openNote = $"{row.FileName}: {row.StatusWord}. {row.Note}";
                _openRoute = BulkClaimRules.FundingRoute(cid);
                break;
            default:
                _openNote = $"{row.FileName}: {row.StatusWord}. {row.Note}";
                break;
        }
    }

    async Task OpenFormAsync(BulkClaimRow? row)
    {
        // A row without both a client and a matched authorisation cannot fill the add form, so
        // nothing happens.
        if (row is not { ClientId: { } clientId, Authorisation: { } against })
        {
            return;
        }

        // The bytes live only in the session's map, and a row whose file has gone cannot be read
        // into the form.
        if (!Session.Files.TryGetValue(row, out var bytes))
        {
            _openNote = $"{row.FileName}: the file is no longer held. Remove the row and drop the file again.";
            return;
        }

        _opening = true;
        // Clearing the drawer row before opening means a save that arrives meanwhile cannot mark
        // any row as added.
        _drawerRow = null;
        StateHasChanged();

        try
        {
            // The client is read fresh, so the drawer is the same client a staff member would open from
            // their profile right now, and any claim added since the reading is already there.
            var user = await Api.GetUserByIdAsync(clientId);
            if (user is null)
            {
                _openNote = $"{row.FileName}: the client's record could not be opened. It may have been removed, or your account cannot see it.";
                return;
            }

            var lines = await Api.GetServiceLinesForClientAsync(clientId) ?? new List<ServiceLineListDto>();
            // Fetched again only when the first lookup left it null.
            _permissions ??= await Api.GetCurrentUserPermissionsAsync();

            // Access is resolved against this client's record and copied onto the shared editor
            // before it opens, so each open rewrites every flag the previous one set.
            var access = ProfileAccess.Resolve(user, _permissions);
            _editor.CanAddClaims = access.CanAddClaims;
            _editor.ManagesClaims = access.ManagesClaims;
            _editor.CanAddPaymentInformation = access.CanAddPaymentInformation;
            _editor.IsAdministrator = access.IsAdministrator;
            _editor.ViewerUserId = access.ViewerUserId;
            _editor.CanEditRecords = access.CanEdit;

            await _editor.SetServiceContextAsync(clientId, lines);

            // Seed the claims already on the authorisation the reading matched.
            var claims = await Api.GetClaimsForDocumentAsync(against.DocumentId);
            if (claims is not null)
            {
                _editor.SetClaims(against.DocumentId, claims);
            }
            _editor.SetPayments(await Api.GetPaymentArrangementsAsync(clientId) ?? new List<PaymentArrangementDto>());

            // The editor's own check runs first. If it blocks adding against this authorisation,
            // the reason and a link to the Funding tab are shown instead of the form.
            var blocker = _editor.AddClaimBlocker(against.DocumentId);
            if (blocker is not null)
            {
                _openNote = $"{row.FileName}: {blocker}";
                _openRoute = BulkClaimRules.FundingRoute(clientId);
                return;
            }

            var name = user.ShownName();
            // ForQueue is set before Open, and reset to null when the open fails or the claim is
            // saved.
            _editor.ForQueue(BulkClaimRules.ForClient(name, user.ServiceClientDetails?.NHINumber));

            // The scope's "addclaim:" prefix is what OnDrawerSaved checks to tell an added claim
            // from any other save.
            if (!access.CanAddClaims || !_editor.Open(user, $"addclaim:{against.DocumentId}"))
            {
                _editor.ForQueue(null);
                _openNote = access.CanAddClaims
                    ? $"{row.FileName}: the add form did not open for {name}. Nothing was changed. Add it from their Funding tab."
                    : $"{row.FileName}: your account cannot add claims for {name}, so the form does not open.";
                _openRoute = access.CanAddClaims ? BulkClaimRules.FundingRoute(clientId) : null;
                return;
            }

            // The row is remembered before the invoice is read into the form, so a save made from
            // the drawer is credited to this row.
            _drawerRow = row;
            await _editor.ReadClaimInvoiceAsync(row.FileName, bytes);
        }
        catch (Exception ex)
        {
            _openNote = $"{row.FileName}: the form could not be opened. Nothing was changed. {ex.ToUserMessage()}";
        }
        finally
        {
            // Always re-enables opening and re-renders, whether the form opened, was blocked, or
            // threw.
            _opening = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Fires when the editor saves. Only a save of an add-claim scope marks the open row as added.
    /// </summary>
    void OnDrawerSaved()
    {
        // Any other save through the editor, or a save with no queue row open, leaves the queue
        // alone.
        if (_drawerRow is not { } row || !_editor.SavedScope.StartsWith("addclaim:", StringComparison.Ordinal))
        {
            return;
        }

        row.Status = BulkClaimStatus.Added;
        row.Note = "Added. It is on the client's Funding tab now.";
        _drawerRow = null;
        _editor.ForQueue(null);

        // Sorted again so the added row takes the place InReadingOrder gives added rows.
        Session.Rows = BulkClaimRules.InReadingOrder(Session.Rows);
        StateHasChanged();
    }

    // ── Matching a client ───────────────────────────────────────────────

    string MatchTitle => _choosing ? "Choose the service authorisation" : "Match to a client";

    /// <summary>
    /// Gives the drawer heading and the picks' accessible name, chosen by what the row is missing.
    /// </summary>
    static string MatchHead(BulkClaimRow row) => row.Status switch
    {
        BulkClaimStatus.NoClient => "Which client is this invoice for?",
        BulkClaimStatus.NoAuthorisation => "Which service authorisation is it claimed against?",
        _ => "Find the client this invoice is for",
    };

    async Task OpenMatchAsync(BulkClaimRow? row)
    {
        // Clears any earlier drawer state, including a search in flight, before this row takes the
        // drawer.
        ResetMatch();
        _matchRow = row;

        // Only a NoClient row that carries candidate ids from the reading is filled here; every
        // other row starts with an empty list and a focused search field.
        if (row is not { Status: BulkClaimStatus.NoClient, CandidateIds.Count: > 0 })
        {
            // No candidates came from the reading, so the search field is focused instead.
            _focusMatch = true;
            return;
        }

        _matchLoading = true;
        StateHasChanged();

        try
        {
            var found = new List<Candidate>();
            // Candidates are fetched one at a time, and an id that no longer returns a user is
            // skipped.
            foreach (var id in row.CandidateIds)
            {
                var user = await Api.GetUserByIdAsync(id);
                if (user is null)
                {
                    continue;
                }
                // A date of birth left at its default value gives no sub line instead of a
                // year-one date.
                var sub = user.DateOfBirth is { } dob && dob != default
                    ? $"Born {dob:d MMM yyyy}"
                    : null;
                found.Add(new Candidate(user.Id, user.ShownName(), user.ServiceClientDetails?.NHINumber, sub));
            }

            // If the drawer was closed or moved to another row during the lookups, the results no
            // longer belong to anything on screen and are dropped.
            if (ReferenceEquals(_matchRow, row))
            {
                _candidates = found;
            }
        }
        catch (Exception ex)
        {
            _matchFailure = $"The possible clients could not be read. {ex.ToUserMessage()}";
        }
        finally
        {
            _matchLoading = false;
        }
    }

    void OpenChoose(BulkClaimRow? row)
    {
        ResetMatch();
        _matchRow = row;
        // No lookup is needed: the choices came with the row, so the drawer opens straight into
        // the list.
        _choosing = true;
    }

    /// <summary>
    /// The drawer's Continue. In the choice, the picked service authorisation is settled on the row
    /// and the form opens on it. In the matching, the row's file is read again against the picked
    /// client, and the row goes on as that reading says: to the form, to the choice, or to its note.
    /// </summary>
    async Task ContinueMatchAsync()
    {
        if (_matchRow is not { } row || _pickedId is not { } picked || _opening)
        {
            return;
        }

        if (_choosing)
        {
            // A picked id that is not among this row's choices leads nowhere, and the drawer stays
            // as it is.
            if (row.Choices.FirstOrDefault(c => c.DocumentId == picked) is not { } chosen)
            {
                return;
            }
            row.Authorisation = chosen;
            // With an authorisation settled, the row is Ready if its payee was matched and
            // otherwise still needs the payee checked; the form is tried either way.
            row.Status = row.PayeeId is null ? BulkClaimStatus.CheckPayee : BulkClaimStatus.Ready;
            row.Note = row.PayeeId is null ? BulkClaimRules.CheckPayeeNote(row.PayeeName, _mayAddPayee) : BulkClaimRules.ReadyNote;
            // Closes the match drawer before the form opens, so the two drawers are never open
            // together.
            ResetMatch();
            await OpenFormAsync(row);
            return;
        }

        if (!Session.Files.TryGetValue(row, out var bytes))
        {
            _continueNote = "The file is no longer held. Remove the row and drop the file again.";
            return;
        }

        BulkClaimRow matched;
        _opening = true;
        _continueNote = null;
        try
        {
            // The rematch produces a new row object instead of changing the old one.
            matched = await NewQueue().RematchAsync(row, bytes, picked);
        }
        catch (Exception ex)
        {
            // The drawer stays open with the reason in its footer, so another client can be
            // picked.
            _continueNote = $"The file could not be matched to that client. {ex.ToUserMessage()}";
            return;
        }
        finally
        {
            // Cleared here, before OpenRowAsync below, which would otherwise return at once while
            // opening is still set.
            _opening = false;
        }

        // The matched row takes the old one's place, and its file goes with it.
        Session.Files.Remove(row);
        Session.Files[matched] = bytes;
        // The new row takes the old one's position by reference and the list is sorted;
        // MarkRepeats then runs over the whole list with the new row in it.
        Session.Rows = BulkClaimRules.InReadingOrder(Session.Rows.Select(r => ReferenceEquals(r, row) ? matched : r));
        BulkClaimRules.MarkRepeats(Session.Rows);
        ResetMatch();
        // The new row goes through the same dispatch as a click, so it may open the form, the
        // choice, or only a note.
        await OpenRowAsync(matched);
    }

    /// <summary>What was read from the invoice, so the reviewer sees what they are choosing between.</summary>
    static IEnumerable<(string Label, string Value)> MatchRead(BulkClaimRow row)
    {
        if (row.HasClient)
        {
            yield return ("Client", row.ClientName);
        }
        yield return ("NHI", row.Nhi is { Length: > 0 } n ? n : "Not read");
        yield return ("From", row.PayeeName ?? "Not read");
        yield return ("Invoice", row.InvoiceNumber ?? "Not read");
        // Amounts use N2 under the current culture: 1234.5 shows as $1,234.50 in an English
        // culture.
        yield return ("Amount", row.Amount is { } amount ? $"${amount:N2}" : "Not read");
        yield return ("Period", row.Period ?? "Not read");
    }

    async Task OnMatchQuery(ChangeEventArgs e)
    {
        _matchQuery = e.Value?.ToString() ?? string.Empty;
        // Typing clears any pick, because the list it came from is about to change.
        _pickedId = null;

        // Each keystroke cancels the previous search, so only the latest query's results are
        // applied.
        _matchSearch?.Cancel();
        _matchSearch?.Dispose();
        var search = _matchSearch = new CancellationTokenSource();

        var query = _matchQuery.Trim();
        // Fewer than two characters after trimming clear the list without calling the API, so a
        // single letter searches nothing.
        if (query.Length < 2)
        {
            _candidates = new List<Candidate>();
            _matchFailure = null;
            _matchLoading = false;
            return;
        }

        try
        {
            // A 250 ms pause. If another keystroke lands within it, the delay throws
            // OperationCanceledException, which the empty catch below ignores.
            await Task.Delay(250, search.Token);
            _matchLoading = true;
            StateHasChanged();

            // Asks for service clients only, first page, at most twelve.
            var page = await Api.GetUsersAsync(
                userTypes: new[] { UserType.ServiceClient },
                search: query,
                page: 1,
                pageSize: 12);

            // A newer query may have started while this one waited on the API, and its results
            // must not be overwritten by these.
            if (search.IsCancellationRequested)
            {
                return;
            }

            // Each hit's sub line reads "Team" and the team name, or is left empty when no team
            // name is given.
            _candidates = page.Items.Select(h => new Candidate(
                h.Id,
                h.FullName,
                h.SecondaryIdentifier,
                string.IsNullOrWhiteSpace(h.PrimaryTeamName) ? null : $"Team {h.PrimaryTeamName}")).ToList();
            _matchFailure = null;
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            if (!search.IsCancellationRequested)
            {
                _matchFailure = $"The search did not finish. {ex.ToUserMessage()}";
            }
        }
        finally
        {
            // Only the search that is still current clears the loading flag; a cancelled search
            // leaves it to the newer one that replaced it.
            if (!search.IsCancellationRequested)
            {
                _matchLoading = false;
            }
        }
    }

    void ResetMatch()
    {
        // Cancels an unfinished search; disposal is left to the next query or to Dispose.
        _matchSearch?.Cancel();
        // Clearing the match row closes the drawer, because its Open parameter follows it.
        _matchRow = null;
        _choosing = false;
        _candidates = new List<Candidate>();
        _pickedId = null;
        _matchQuery = string.Empty;
        _matchLoading = false;
        _matchFailure = null;
        _continueNote = null;
    }

    void CloseMatch() => ResetMatch();

    /// <summary>
    /// Focus the search field once the match drawer has rendered, so an invoice that needs one client
    /// found by hand goes straight there instead of waiting for another click.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!_focusMatch)
        {
            return;
        }
        // Cleared first, so focus is tried once per opened match even when the attempt fails.
        _focusMatch = false;
        await Task.Yield();
        try
        {
            await _matchInput.FocusAsync();
        }
        catch
        {
            // The field may not be in the DOM yet; the reviewer can still click in.
        }
    }

    void ClearOpenNote()
    {
        _openNote = null;
        _openRoute = null;
    }

    IReadOnlyList<GridMenuItem> RowActionsFor(BulkClaimRow? row)
    {
        // An added row that has a client also offers a link to that client's Funding tab; every
        // row offers removal.
        if (row is { Status: BulkClaimStatus.Added, ClientId: { } client })
        {
            return new[]
            {
                new GridMenuItem("Open their Funding tab", () => Nav.NavigateTo(BulkClaimRules.FundingRoute(client))),
                new GridMenuItem($"Remove {row.FileName} from the queue", () => Remove(row)),
            };
        }
        return new[] { new GridMenuItem($"Remove {row?.FileName} from the queue", () => Remove(row)) };
    }

    void Remove(BulkClaimRow? row)
    {
        if (row is null)
        {
            return;
        }
        // The file bytes go with the row, removed by the same reference the map is keyed on.
        Session.Files.Remove(row);
        Session.Rows = Session.Rows.Where(r => !ReferenceEquals(r, row)).ToList();

        ClearOpenNote();
        // Removing the last row also clears the session, which returns the page to its empty
        // state.
        if (Session.Rows.Count == 0)
        {
            Session.Clear();
        }
        StateHasChanged();
    }

    void Leave()
    {
        // Leaving the queue ends it. Claims that were added before this stay where they are; nothing else
        // is written, so there is nothing to undo.
        Session.Clear();
        Nav.NavigateTo(BackRoute);
    }

    // ── Grid columns ─────────────────────────────────────────────────────

    void BuildColumns()
    {
        // Built once. The amount column sorts an unread amount as -1, below every read amount. The
        // against column shows "3 cover it" for a row with three choices and no authorisation yet.
        // The status column sorts by rule rank, not by its wording.
        _columns =
        [
            new GridColumn<BulkClaimRow>
            {
                Key = "file",
                Label = "File",
                Width = "minmax(170px,1.3fr)",
                Value = r => r.FileName,
                Sub = r => r.InvoiceNumber is { Length: > 0 } invoice ? $"Invoice {invoice}" : null,
            },
            new GridColumn<BulkClaimRow>
            {
                Key = "client",
                FilterSection = "What",
                Label = "Client",
                Width = "minmax(150px,1fr)",
                Value = r => r.HasClient ? r.ClientName : r.NoClientReason,
                Sub = r => r.Nhi,
                Filter = true,
                Groupable = true,
                AllLabel = "Anyone",
                Render = r => builder =>
                {
                    builder.OpenElement(0, "span");
                    builder.AddAttribute(1, "class", "bi-cell");
                    builder.OpenElement(2, "span");
                    builder.AddAttribute(3, "class", "bi-v");
                    // Marks rows without a client, whose cell then shows the reason instead of a
                    // name; the client column's value, filter and grouping use that same reason.
                    builder.AddAttribute(4, "data-none", r.HasClient ? null : "1");
                    builder.AddContent(5, r.HasClient ? r.ClientName : r.NoClientReason);
                    builder.CloseElement();
                    if (r.Nhi is { Length: > 0 } nhi)
                    {
                        builder.OpenElement(6, "span");
                        builder.AddAttribute(7, "class", "bi-sub");
                        builder.AddContent(8, nhi);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                },
            },
            new GridColumn<BulkClaimRow>
            {
                Key = "payee",
                FilterSection = "What",
                Label = "Paid to",
                Width = "minmax(140px,1fr)",
                Value = r => r.PayeeName ?? "Not read",
                Filter = true,
                Groupable = true,
                AllLabel = "Any payee",
                Render = r => builder =>
                {
                    builder.OpenElement(0, "span");
                    builder.AddAttribute(1, "class", "bi-v");
                    // Muted when no payee was matched to the row, and marked as none when no payee
                    // name was read at all.
                    builder.AddAttribute(2, "data-muted", r.PayeeId is null ? "1" : null);
                    builder.AddAttribute(3, "data-none", r.PayeeName is null ? "1" : null);
                    builder.AddContent(4, r.PayeeName ?? "Not read");
                    builder.CloseElement();
                },
            },
            new GridColumn<BulkClaimRow>
            {
                Key = "amount",
                Label = "Amount",
                Width = "110px",
                Align = "end",
                Value = r => r.Amount is { } amount ? $"${amount:N2}" : "Not read",
                SortValue = r => r.Amount ?? -1m,
                Render = r => builder =>
                {
                    builder.OpenElement(0, "span");
                    builder.AddAttribute(1, "class", "bi-v bi-num");
                    // Flags a row whose amount could not be read.
                    builder.AddAttribute(2, "data-warn", r.Amount is null ? "1" : null);
                    builder.AddContent(3, r.Amount is { } amount ? $"${amount:N2}" : "Not read");
                    builder.CloseElement();
                },
            },
            new GridColumn<BulkClaimRow>
            {
                Key = "against",
                Label = "Against",
                Width = "minmax(160px,1fr)",
                Value = r => r.Authorisation?.Label ?? (r.Choices.Count > 1 ? $"{r.Choices.Count} cover it" : "—"),
                Sub = r => r.Period,
            },
            new GridColumn<BulkClaimRow>
            {
                Key = "status",
                FilterSection = "Status",
                Label = "Status",
                Width = "200px",
                Value = r => r.StatusWord,
                SortValue = r => BulkClaimRules.Rank(r.Status),
                SortLabels = ("most needing first", "least needing first"),
                Filter = true,
                Groupable = true,
                AllLabel = "Any status",
                Render = r => builder =>
                {
                    builder.OpenElement(0, "span");
                    builder.AddAttribute(1, "class", "bi-st");
                    builder.AddAttribute(2, "title", r.Note);
                    builder.OpenComponent<DsStatusDot>(3);
                    builder.AddComponentParameter(4, "Tone", r.StatusTone);
                    builder.AddComponentParameter(5, "Label", r.StatusWord);
                    builder.CloseComponent();
                    builder.CloseElement();
                },
            },
        ];
    }

    // ── State ────────────────────────────────────────────────────────────

    bool _reading;
    /// <summary>
    /// Number of files in the batch being read, used for the reading line.
    /// </summary>
    int _readingCount;
    string? _pickNote;
    string? _openNote;
    /// <summary>
    /// A Funding route set alongside some open notes and shown as a link after them; ClearOpenNote
    /// clears both together.
    /// </summary>
    string? _openRoute;
    string? _refusal;

    bool _canAdd;
    bool _managesClaims;
    bool _mayAddPayee;
    UserPermissionsDto? _permissions;

    /// <summary>
    /// Assigned in OnInitializedAsync unless the page redirected there.
    /// </summary>
    ProfileEditor _editor = null!;
    /// <summary>
    /// The queue row whose form is open in the editor, so a save can be credited to it.
    /// </summary>
    BulkClaimRow? _drawerRow;
    bool _opening;

    BulkClaimRow? _matchRow;
    bool _choosing;
    /// <summary>
    /// Holds a document id while choosing an authorisation and a client id while matching;
    /// _choosing says which.
    /// </summary>
    int? _pickedId;
    bool _matchLoading;
    string? _matchFailure;
    string? _continueNote;
    ElementReference _matchInput;
    /// <summary>
    /// Set when a match opens without candidates from the reading, and consumed by
    /// OnAfterRenderAsync.
    /// </summary>
    bool _focusMatch;
    /// <summary>
    /// Source for the search in flight, replaced on each keystroke.
    /// </summary>
    CancellationTokenSource? _matchSearch;

    /// <summary>
    /// The grid opens sorted on the status column, whose sort value is the rule rank.
    /// </summary>
    static readonly GridSort _initialSort = new("status");

    [Inject] IDocumentTextReader TextReader { get; set; } = null!;
    [Inject] IFileOpener FileOpener { get; set; } = null!;
    [Inject] IServiceAuthorisationLookup Lookup { get; set; } = null!;
    [Inject] ServiceAuthorisationImporter Importer { get; set; } = null!;
    /// <summary>
    /// Holds the rows and their file bytes outside the page; Leave, and removing the last row,
    /// clear it.
    /// </summary>
    [Inject] BulkClaimSession Session { get; set; } = null!;
    [Inject] IRaldalioApiClient Api { get; set; } = null!;
    [Inject] NavigationManager Nav { get; set; } = null!;
    [Inject] AuthFlow Auth { get; set; } = null!;
}
