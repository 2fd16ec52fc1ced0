using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.DTOs.Roles;
using Raldalio.Application.DTOs.Services;
using Raldalio.Application.DTOs.Users;
using Raldalio.Core.Enums;
using Raldalio.Core.Time;
using Raldalio.Client;
using Raldalio.Client.Profile;
using EvtaRel.UI.Services;
using EvtaRel.UI.Profile.Edit;
using EvtaRel.UI.Manager;
using EvtaRel.UI.Profile.Plan;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Profile;

public partial class UserProfile : ComponentBase, IDisposable
{
    private string PersonFirst => _model?.User switch
    {
        { IsCompany: true } company => company.ShownName(),
        _ => ProfileFormat.FirstWord(_model?.User.FirstName) ?? _model?.Band.DisplayName ?? string.Empty,
    };

    /// Set while a role is being viewed as, so every profile keeps saying which lens the page is behind.
    private string ViewingAs => ViewAs.IsActive ? ViewAs.PersonName ?? ViewAs.RoleName : null;

    // Only the facts already on the record, so that being able to reach nothing and having no reach still read differently.
    private string RestrictedMeta => _model is null
        ? string.Empty
        : RecordAccessRules.RestrictedMeta(
            _model.User.RegionName,
            _model.Information.MapsValue is { Length: > 0 },
            ProfileFormat.RealDate(_model.User.StartDate) ?? _model.User.CreatedAt,
            _model.IsClient,
            _model.Band.TypeBadge);

    private void AskReason(ReasonPrompt prompt)
    {
        _reasonPrompt = prompt;
        _reasonOpen = true;
    }

    private void CancelReason()
    {
        _reasonOpen = false;
        _heldWrite = null;
    }

    private async Task ConfirmReasonAsync(AccessBasis basis)
    {
        // Read once, so the server write and the reload that follows it both act on the same
        // answer, even if the flag changes mid-await.
        var served = ReasonsServed;
        if (served)
        {
            // Written before the lapse, so the server is told why and the next lapsed reader gets no box.
            try { await Api.GiveAccessReasonAsync(Id, basis.Phrase); }
            catch (Exception ex) { _action = ex.Message; _reasonOpen = false; _heldWrite = null; return; }
        }

        // The basis is set before the primary band is registered, so the labels are worked out
        // against the new access state.
        _basis = basis;
        _reasonOpen = false;
        StartBasisClock();
        RegisterPrimary();
        // A save that was stopped to ask for a reason runs now, once. Otherwise a served reason
        // reloads the record, because the server may now open more of it.
        if (_heldWrite is { } write) { _heldWrite = null; await write(); }
        else if (served) { await LoadAsync(); await InvokeAsync(StateHasChanged); }
    }

    /// Whether the server keeps the reasons given: the record's reasons are enforced.
    private bool ReasonsServed => _model?.RecordAccess?.ReasonsEnforced == true;

    /// Whatever the server remembers is the basis unless one is already being given here.
    private void TakeServerBasis()
    {
        // Without served reasons, the basis given on this page is the only one, and nothing from
        // the server replaces it.
        if (!ReasonsServed)
        {
            return;
        }

        var record = _model!.RecordAccess;
        var standing = RecordAccessRules.FromServer(record.ReasonGivenUntil, record.ReasonGiven);
        if (standing is null)
        {
            // The server holds no standing reason, so a local basis is dropped along with its
            // clock. If none was held, there is nothing to clear.
            if (_basis is null) return;
            _basis = null;
            _basisClock?.Dispose();
            _basisClock = null;
            return;
        }

        var held = _basis;
        // A basis already given here keeps its own phrase and takes only the server's expiry. With
        // none held, the server's whole basis is used.
        _basis = held is null ? standing : held with { Until = standing.Until };
        StartBasisClock();
    }

    /// Set while a basis is in hand, so the line underneath and the time it stays good describe themselves.
    private void StartBasisClock()
    {
        // The old timer is disposed first, so calling this again never leaves two clocks redrawing
        // the page.
        _basisClock?.Dispose();
        _basisDrawn = BasisDrawn();
        // The timer fires off the render thread, so the redraw goes through InvokeAsync. It checks
        // every 15 seconds, starting 15 seconds from now.
        _basisClock = new Timer(_ => _ = InvokeAsync(RedrawIfBasisMoved),
            null, TimeSpan.FromSeconds(15), TimeSpan.FromSeconds(15));
    }

    /// The state and line, but not the seconds falling away: one continuing sitting redraws the whole page the
    /// moment a second ticks by, which is decoration turning into work that never finishes.
    private string BasisDrawn() => _basis is { } basis
        ? $"{AccessState}|{RecordAccessRules.BasisLine(AccessState, basis, NzClock.Now)}"
        : null;

    private void RedrawIfBasisMoved()
    {
        var drawn = BasisDrawn();
        // An unchanged state and line means no render. A tick that moves nothing on screen costs
        // only this comparison.
        if (drawn == _basisDrawn) return;
        _basisDrawn = drawn;
        StateHasChanged();
    }

    /// No basis on a page nobody is behind any more: the clock dies with the line at the top of it.
    private void ClearBasis()
    {
        _basis = null;
        _reasonOpen = false;
        _heldWrite = null;
        _supervisorPhone = null;
        _basisClock?.Dispose();
        _basisClock = null;
    }

    /// The person to ring when a reason cannot be given — never shown once it can be.
    private async Task LoadSupervisorAsync()
    {
        // Only a supervisor who exists matters, and only while the record is restricted or has
        // reason-locked parts. Otherwise the number is never fetched.
        if (_model?.User is not { SupervisorId: { } supervisorId } || !(_model.Access.Restricted || _model.Access.ReasonLocked.Count > 0))
        {
            return;
        }

        var phone = _model.User.SupervisorPhone;
        // A phone number already on the record saves the extra user lookup.
        if (phone is { Length: > 0 }) { _supervisorPhone = phone; return; }

        try { _supervisorPhone = (await Api.GetUserByIdAsync(supervisorId))?.PrimaryPhone; }
        catch (Exception ex) when (ex is ApiException or HttpRequestException)
        {
            // Not knowing a number shows nothing.
        }
    }

    protected override void OnInitialized()
    {
        // Registered at most once for this component, even if initialisation runs again.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);

        if (Auth.UserAccountId is null)
        {
            // The rest still runs, so the editor and context are never null while the navigation
            // takes effect.
            Nav.NavigateTo("/", replace: false);
        }

        _editor = new ProfileEditor(Api, FileOpener, Importer, TextReader)
        {
            OurNames = ClaimFileReading.OurNames(Auth.TenantName),
            Tenant = () => SignedIn.TenantId,
            EditNoteAfterResend = string.Equals(
                Config["Offline:EditNoteAfterResend"], "true", StringComparison.OrdinalIgnoreCase),
            HeldNotes = NoteKeeper,
            DesktopAlerts = DesktopAlerts
        };
        _editor.UseDrafts(Drafts, SignedIn.TenantId);
        // Asked at each save, so a basis that lapses while the editor is open still stops the next
        // write.
        _editor.SaveNeedsReason = () => AccessState == RecordAccessState.Lapsed;
        // The write is held, not dropped: ConfirmReasonAsync replays it, and CancelReason discards
        // it.
        _editor.ReasonAsked += write => InvokeAsync(() => { _heldWrite = write; AskReason(ReasonPrompt.Save); StateHasChanged(); });

        _editor.Saved += () => InvokeAsync(async () =>
        {
            // Each bump makes its tab reload on the next render. A saved record can touch any of
            // them.
            _notesRevision++;
            _documentsRevision++;
            _taxisRevision++;
            _consentsRevision++;

            // The refusal answers an attempt, and there is a newer outcome on screen now.
            if (_action is not null && _action == _refusalSaid)
            {
                _action = null;
            }

            // A correction lands on the payment it fixed, because that is what was being looked at.
            var scope = _editor.SavedScope;
            // Example: a saved scope of "payment:42" switches to funding with record 42 selected.
            // The token changes even when the same id is saved twice, so the pane still reacts.
            if (scope is "addpayment" || scope.StartsWith("payment:", StringComparison.Ordinal) || scope.StartsWith("archivepayment:", StringComparison.Ordinal))
            {
                _tab = "funding";
                _savedPaymentId = _editor.SavedRecordId;
                _savedToken++;
            }

            await LoadAsync();

            // It may have cleared the thing waiting on them.
            if (ToDoListCount.Count.HasValue && ToDoListCount.ChangesWhatIsWaiting(scope))
            {
                await ToDoListCount.RefreshAsync(Api);
            }

            // Runs after the reload, so the follow-up opens against the updated user.
            if (_editor.HasFollowUp && _model is not null)
            {
                await _editor.OpenFollowUpAsync(_model.User);
            }

            // Said after the page, because by then the card to land on has arrived with it.
            if (_editor.SavedLastLine is { } next)
            {
                _lastLine = next;
                _editor.ClearSavedLastLine();
            }

            StateHasChanged();
        });

        _ctx = new ProfileContext
        {
            // The whole record is read-only and a record is saved, not a value, so nothing on this page edits inline.
            CanEdit = false,
            Copy = CopyAsync,
            Call = CallAsync,
            Email = EmailAsync,
            OpenMaps = OpenMapsAsync,
            Edit = Edit,
            Add = Add,
            SetPrimary = SetPrimary,
            Remove = Remove
        };
    }

    protected override async Task OnParametersSetAsync()
    {
        // The dashboard always shows the signed-in person's own record, whatever the address says.
        _own = OnDashboard || MyRecord.IsOwnRoute(new Uri(Nav.Uri).AbsolutePath);

        // /me has no number until the profile has answered /users/me, so there is nothing to load yet.
        if (_own)
        {
            if (await SelfIdAsync() is not { } selfId)
            {
                // With no id for the signed-in person there is no record to show here.
                Nav.NavigateTo("/dashboard", replace: true);
                return;
            }

            Id = selfId;
        }
        else if (Popped is null && Mine.UserId is { } liveId && liveId == Id)
        {
            // Opening your own record by its number sends you to the own-record address, keeping
            // the tab and query. Popped views are exempt.
            Nav.NavigateTo(MyRecord.RouteFor(TabQuery, new Uri(Nav.Uri).Query), replace: true);
            return;
        }
        if (_own && OwnTab is { } fixedTab)
        {
            // The section names the tab, so {Id} is ignored rather than validated against the URL.
            _tab = fixedTab;
        }
        else if (TabQuery is { Length: > 0 } wanted)
        {
            _tab = wanted;
        }

        if (OpenQuery is { Length: > 0 } requested)
        {
            if (requested.StartsWith("note:", StringComparison.Ordinal) || requested.StartsWith("view:note:", StringComparison.Ordinal))
            {
                // The open query is taken off the address, so a reload or back step does not open
                // the note a second time.
                Nav.NavigateTo($"/people/{Id}?tab=notes", replace: true);

                // The note opens now only if this record's notes have already loaded. Otherwise it
                // waits in _pendingNoteScope until they have.
                if (_loadedId == Id && _model is not null && _notesLoadedFor == Id)
                {
                    RegisterPrimary();
                    Edit(requested);
                }
                else
                {
                    _pendingNoteScope = requested;
                }
            }
        }

        if (_loadedId == Id)
        {
            // A second parameter set for the same id waits for the load already running instead of
            // starting another.
            if (_loadInFlight is { } loading)
            {
                await loading;
            }

            // A tab this record does not have falls back to Landing, so an address naming a hidden
            // tab never shows an empty panel.
            if (_model is not null && _model.Tabs.All(t => t.Key != _tab))
            {
                _tab = Landing;
            }

            if (_model is not null)
            {
                OpenReturnedFromAddress();
                return;
            }
        }

        // Set before loading, so a parameter set arriving mid-load sees the id as taken and awaits
        // _loadInFlight.
        _loadedId = Id;
        var opening = Id;
        // A new record starts with no basis, no exports and no refusal carried over from the
        // previous one.
        ClearBasis();
        _exports.Clear();
        _recordExport?.Close();
        // One row until the notes call answers: otherwise every open record shows the composer before
        // its lines arrive, and the admin preference for hiding it was only ever consulted afterwards.
        _notesCanAdd = false;
        _notesFeed = "notes";

        // Cleared with the page: a double-edit only ever means the page was open in both places.
        _journalRefused = false;

        // Stored so concurrent callers can await it, and cleared in finally so a failed load never
        // leaves a stale task.
        _loadInFlight = LoadAsync();
        try
        {
            await _loadInFlight;
        }
        finally
        {
            _loadInFlight = null;
        }

        // The open is recorded only when the id asked for, the id loaded and the user returned
        // agree. It is not awaited, so a slow record call never delays the page.
        if (ProfileRecentOpen.ToRecord(opening, _loadedId, _model?.User.Id) is { } opened)
        {
            _ = RecentOpens.RecordOpenAsync(opened);
        }
    }

    private async Task LoadAsync()
    {
        _loading = true;
        _failure = null;
        _refused = false;

        try
        {
            // Each callback compares against this copy, so an answer for a record the user has
            // already left is dropped unseen.
            var opening = Id; // a clicked card can move Id while the head is still in flight
            await (_keptRecord ??= KeptLoad.For(Provider)).RunAsync(
                KeptKeys.Person(opening) + "record",
                () => Offline.InSitting ? ProfileModel.LoadAsync(Api, opening, null, Host) : ProfileModel.LoadBundledAsync(Api, opening, Host),
                model => opening == Id ? ApplyModelAsync(model) : Task.CompletedTask,
                () =>
                {
                    if (opening != Id)
                    {
                        return;
                    }
                    _loading = false;
                    StateHasChanged();
                });
        }
        catch (Exception ex)
        {
            _model = null;
            // A refusal and a failure are shown differently. A refused open carries no failure
            // message.
            _refused = ProfileModel.IsRefusedOpen(ex);
            _failure = _refused ? null : ex.ToUserMessage();
        }
        finally
        {
            _loading = false;
        }
    }

    /// Before anything due is shown: the checks below are awaited and the draws are not, so a draft that arrived first
    /// would, for a moment, be judged by lists that had not answered yet. Given those lists first, it opens once.
    private async Task OpenHeldDraftWhenReadyAsync(Task lists, Task serviceContext)
    {
        try
        {
            await Task.WhenAll(lists, serviceContext);
        }
        catch
        {
            // Each reports its own failure. This only waits for the outcome, then runs the cold-open decision afresh.
        }

        await InvokeAsync(OpenHeldDraft);
    }

    /// An interrupted edit comes back over whatever has meanwhile opened, not instead of its own notes and files: the
    /// page settles first, and only what the record has that is newer is left to sit under the editor.
    private void OpenHeldDraft()
    {
        if (_heldDraft is not { } draft || _model is null)
        {
            return;
        }

        // A draft is given up once the editor is busy with something else, or once its deadline
        // has passed.
        if (_editor.IsOpen || DateTime.UtcNow > _heldDraftUntilUtc)
        {
            // Cleared so a later render does not try to open it again.
            _heldDraft = null;

            return;
        }

        // Cleared only after it opens, so a failed open can be retried on the next call.
        if (!_editor.Open(_model.User, draft))
        {
            // A draft that would not open stays where it was: nothing here has been read, so nothing is lost.
            return;
        }

        _heldDraft = null;

        StateHasChanged();
    }

    /// The one job the page offers, named for what using it will do. Blank when there is nowhere to offer.
    private void RegisterPrimary()
    {
        // A person who cannot reach what this tab holds gets no job for it either: the label and its
        // panel must keep describing the same access, or the control promises what the panel withholds.
        if (_model is not null && _model.IsTabLocked(_tab))
        {
            // Both labels are blanked together, so no secondary job remains either.
            _primaryLabel = string.Empty;
            _secondaryLabel = string.Empty;

            return;
        }

        if (_model is not null && !Restricted && ShowsClientJournal)
        {
            _secondaryLabel = string.Empty;
            // The journal tab gets one job, and only for people who write journals.
            _primaryLabel = _model.Access.WritesJournals ? JournalLabel : string.Empty;

            return;
        }

        if (_model is not null && !Restricted && _tab == "roster")
        {
            _secondaryLabel = string.Empty;
            // A shift can be offered only when the roster books shifts and the viewer has roster
            // access.
            _primaryLabel = _rosterBooks && _model.Access.RosterAccess ? "New shift" : string.Empty;

            return;
        }

        if (_model is not null && !Restricted && _tab == "notes")
        {
            // Notes carries the journal as a secondary job only for clients whose viewer writes
            // journals but has no plan access, since the plan tab would otherwise offer it.
            _secondaryLabel = _model is { IsClient: true } && _model.Access.WritesJournals && !_model.Access.PlanAccess
                ? JournalLabel
                : string.Empty;
            _primaryLabel = _notesCanAdd && _model.Access.CanAddNotes ? "Add note" : string.Empty;

            return;
        }

        if (_model is not null && !Restricted && _tab == "documents")
        {
            _secondaryLabel = string.Empty;
            _primaryLabel = _model.Access.CanAddDocuments ? "Add document" : string.Empty;

            return;
        }

        if (_model is not null && !Restricted && _tab == "taxis")
        {
            _secondaryLabel = string.Empty;
            _primaryLabel = _model.Access.CanChangeTaxiBookings ? TaxiBookingLabel : string.Empty;

            return;
        }

        if (_model is { IsClient: true } && !Restricted && _tab == "plan" && _model.Access.WritesJournals)
        {
            var plan = _model.Access.WritesAssessments ? _model.Plan : null;
            var assessment = plan is null ? string.Empty
                : PlanBandPrimary.Label(plan, _model.Access.ReviewsAssessments, _model.Access.ViewerUserId, _model.Access.StartsAssessments);

            // An assessment job takes the primary button and moves the journal to secondary. With
            // no assessment job, the journal becomes the primary job and nothing is secondary.
            _primaryLabel = assessment.Length > 0 ? assessment : JournalLabel;
            _secondaryLabel = assessment.Length > 0 ? JournalLabel : string.Empty;

            return;
        }

        if (_model is not { IsClient: true } || Restricted
            || (!_model.Access.CanEdit && _tab is not ("funding" or "plan")))
        {
            _primaryLabel = string.Empty;
            _secondaryLabel = string.Empty;

            return;
        }

        _secondaryLabel = _tab == "funding" && _fundingSelection is { } selected
            ? ClientFundingRules.BandSecondary(selected.Pane, selected.Reading, _model.Access.CanAdjustFunding)
              ?? string.Empty
            : string.Empty;

        _primaryLabel = _tab switch
        {
            "services" => _model.Services is { LoadFailure: null, HasLines: true } services
                ? services.LiveLines.Any()
                    ? _model.Access.CanAddAuthorisation ? "Add service authorisation" : string.Empty
                    : _model.Access.CanManageServices ? "New referral" : string.Empty
                : string.Empty,

            "funding" => _fundingSelection is { } sel
                ? ClientFundingRules.BandPrimary(
                    sel.Pane, sel.Reading, sel.AllowsClaims,
                    _model.Access.CanAddClaims, _model.Access.CanManageFunding, _model.Access.CanManageDeposits, _model.Access.CanAddPaymentInformation, _model.Access.CanChangePlannedPurchases) ?? string.Empty
                : string.Empty,

            "plan" => _model.Access.WritesAssessments && _model.Plan is { } plan
                ? PlanBandPrimary.Label(plan, _model.Access.ReviewsAssessments, _model.Access.ViewerUserId, _model.Access.StartsAssessments)
                : string.Empty,
            _ => string.Empty,
        };
    }

    /// The secondary band button runs whatever {_secondaryLabel} currently promises.
    private void Secondary()
    {
        if (_tab is "plan" or "notes")
        {
            if (_secondaryLabel == JournalLabel)
            {
                _ = OpenJournalAsync();
            }
            return;
        }

        if (_model is not {} model
            || _fundingSelection?.Authorisation is not {} auth)
        {
            return;
        }

        var full = auth;
        full.ClientId = model.User.Id;
        full.ClientName = model.Band.DisplayName;

        _adjustSubject = full;
        // Only the transfer-accrual job opens with a prepared fix. Any other secondary job opens
        // the adjustment screen blank for this authorisation.
        _adjustFix = _secondaryLabel == "Transfer accrual" ? new FundingFix(full, null, null, AdjustmentMovement.AccrualToFunding) : null;

        // Unsaved service answers settle first, or the page would open the screen with a panel still up.
        _editor.RequestClose();
    }

    /// Leaves the adjustment screen for wherever it was opened from.
    private void CloseAdjust()
    {
        _adjustSubject = null;
        _adjustFix = null;
    }

    /// Everything the screen needs arrives here, because the screen is a page of the shell and can open nothing.
    private void OpenFix(FundingFix fix)
    {
        if (_model is not { } model)
        {
            return;
        }

        // Client id and name are filled in here because the screen cannot look them up itself.
        fix.Authorisation.ClientId = model.User.Id;
        fix.Authorisation.ClientName = model.Band.DisplayName;
        _adjustSubject = fix.Authorisation;
        _adjustFix = fix;

        _editor.RequestClose();
        StateHasChanged();
    }

    private async Task OnAdjustmentPostedAsync(string reference)
    {
        var fix = _adjustFix;
        _adjustSubject = null;
        _adjustFix = null;

        // Example: reversing adjustment A1 as A2 reads "Adjustment A1 reversed as A2." An override
        // claim reads "Claim R", a reference starting "claim " reads as an accrual transfer, and
        // any other reads "Adjustment R posted."
        var message = fix?.Reverse is null
            ? fix?.Claim is { Correction: ClaimCorrection.OverrideClaim }
                ? $"Claim {reference}"
                : reference.StartsWith("claim ", StringComparison.Ordinal)
                    ? $"Accrual transfer posted as {reference}."
                    : $"Adjustment {reference} posted."
            : $"Adjustment {fix.Reverse!.Reference} reversed as {reference}.";

        NoteDone(message);
        await LoadAsync();
    }

    private void Primary()
    {
        // Its own window: a new shift is on a date chosen in the window, which the page's one job has no room for.
        if (_tab == "roster")
        {
            // Not awaited. The shift window reports its own outcome.
            _roster?.NewShiftAsync();
            return;
        }

        if (ShowsClientJournal)
        {
            OpenJournalAsync();
            return;
        }

        if (_tab == "notes")
        {
            Edit("note:new");
            return;
        }

        if (_tab == "documents")
        {
            Edit("adddocument");
            return;
        }

        if (_tab == "taxis")
        {
            if (_editor.AddTaxiBookingBlocker() is { } blocked)
            {
                Refuse(TaxiBookingLabel, blocked);
                return;
            }

            Edit("addtaxibooking");
            return;
        }

        if (_tab == "plan" && _primaryLabel == JournalLabel)
        {
            OpenJournalAsync();
            return;
        }

        if (_tab == "plan")
        {
            Nav.NavigateTo(
                _primaryLabel == "New assessment" || _model?.Plan?.Draft is not null
                    ? $"/people/{Id}/assessment?new=1"
                    : $"/people/{Id}/assessment",
                forceLoad: false);

            return;
        }

        if (_tab == "funding")
        {
            if (_fundingSelection is not { } sel || ClientFundingRules.BandPrimaryScope(sel.Pane, sel.DocumentId, sel.LineId) is not { } scope)
            {
                return;
            }

            // Only the ledger pane adds claims, so only it checks the claim blocker first.
            if (sel.Pane == "ledger" && _editor.AddClaimBlocker(sel.DocumentId) is { } claimBlock)
            {
                Refuse("Add claim", claimBlock);
                return;
            }

            Edit(scope);
            return;
        }

        // The same rule that chose "New referral" over an authorisation label on the services tab.
        if (_editor.EveryLineHasEnded)
        {
            if (_model is not null && _editor.NewReferralBlocker(_model.User) is { } referralBlock)
            {
                Refuse("New referral", referralBlock);
                return;
            }

            Edit("newreferral");
            return;
        }

        Edit("addauthorisation");
    }

    private string PrimaryTitle => ShowsClientJournal ? "Write a journal entry on one of " + PersonFirst + "'s goals."
        : _tab == "roster" ? "Add a shift for " + PersonFirst + ". It opens on the date the roster shows, or on tomorrow if that date is today or earlier."
        : _tab == "notes" ? "Write a note on this record."
        : _tab == "documents" ? Raldalio.Client.Profile.PersonDocuments.AddTitle(_model?.IsStaff == true)
        : _tab == "taxis" ? "Record a taxi booked with the company, so whoever is with " + PersonFirst + " can see it."
        : _tab == "services" ? (_editor.EveryLineHasEnded
            ? "Every service line has ended. A new referral starts a new line, following the one that ended most recently."
            : "Add a service authorisation — pick the line, or drop the NASC file and it names the service.")
        : _tab == "plan" && _model?.Plan is { } plan ? PlanBandPrimary.Title(plan)
        : null;

    /// Writes one entry against a goal, because an entry is only ever about one of those.
    private async Task OpenJournalAsync()
    {
        if (_model is not { } model)
        {
            return;
        }

        if (!model.Access.WritesJournals)
        {
            Refuse(JournalLabel,
                "You cannot write journal entries on this record, so no entry can be added here.");

            return;
        }

        try
        {
            // Server-side eligibility, not the cached plan.
            var composer = await Api.GetJournalComposerAsync(model.User.Id);
            // The goals come from the server's composer call, so an entry is refused when none are
            // open there, even if the cached plan shows some.
            if (composer.Goals.Count == 0)
            {
                Refuse(JournalLabel,
                    model.Band.DisplayName + " has no goal on the live plan yet, so there is nothing to write an entry against.");

                return;
            }

            _editor.SetJournalComposer(composer);
            Edit("journal:new");
        }
        catch (Exception ex)
        {
            Refuse(JournalLabel, ex.ToUserMessage());
        }

        StateHasChanged();
    }

    private bool OpenNewFromAddress()
    {
        var (wanted, taken) = _newFromAddress.Arrive(OpenQuery);

        if (taken)
        {
            // Moves to the plan tab and strips the open query from the address, so the composer is
            // not reopened on a reload.
            Nav.NavigateTo($"/people/{Id}?tab=plan", replace: true);
            RegisterPrimary();
            _ = OpenJournalAsync();
        }

        return wanted;
    }

    private void OpenReturnedFromAddress()
    {
        // A fresh entry beats a returned one.
        if (OpenNewFromAddress())
        {
            return;
        }

        var query = OpenQuery;
        if (query is not { Length: > 0 } || !query.StartsWith(ReturnOpen, StringComparison.Ordinal))
        {
            // Reset when the address no longer asks for a returned entry, so the same entry can be
            // opened again later.
            _returnOpenedFor = 0;
            return;
        }

        // An unparsable id, or the entry already opened for this address, does nothing, so
        // repeated parameter sets open it only once.
        if (!int.TryParse(query.Substring(ReturnOpen.Length), out var journalId) || _returnOpenedFor == journalId)
        {
            return;
        }

        _returnOpenedFor = journalId;
        Nav.NavigateTo($"/people/{Id}?tab=plan", replace: true);
        RegisterPrimary();
        _ = OpenReturnedJournalAsync(journalId);
    }

    private async Task OpenReturnedJournalAsync(int journalId)
    {
        if (_model?.Access is not { WritesJournals: true })
        {
            Refuse(ReturnTitle, "Your position does not write journal entries, so this entry cannot be rewritten here. Its reviewer can still approve it as it stands.");
            return;
        }

        try
        {
            var detail = await Api.GetCaseloadJournalAsync(journalId);
            // An entry belonging to another client is refused like a missing one.
            if (detail is null || detail.ClientId != Id)
            {
                Refuse(ReturnTitle, "That entry is not open to you, or it is no longer waiting on you.");
                return;
            }

            // Only entries with status 2 can be rewritten here. Any other status is refused.
            if (detail.Status != 2)
            {
                Refuse(ReturnTitle, "That entry is back with its reviewer already. Nothing is waiting on you.");
                return;
            }

            _editor.SetJournalReturn(detail);
            Edit($"{ReturnOpen}{journalId}");
        }
        catch (Exception ex)
        {
            Refuse(ReturnTitle, ex.ToUserMessage());
        }

        StateHasChanged();
    }

    /// A refused write still needs somewhere to be seen, and the Notes feed under it is not it.
    private void Refuse(string title, string reason)
    {
        _refusalTitle = title;
        _refusal = reason;
        // _refusalSaid keeps this text, so a later save clears the line only while it still shows
        // this refusal.
        _action = _refusalSaid = reason;

        StateHasChanged();
    }

    private void CloseRefusal()
    {
        // Only the dialog closes. The refusal line in _action stays.
        _refusal = null;

        StateHasChanged();
    }

    private void OpenPlan(int? domainId)
    {
        _planDomain = domainId;
        SetTab("plan");
    }

    private void OpenTeams() => Nav.NavigateTo("/teams", replace: false);

    private async Task AddClaimFromDashboardAsync(int documentId)
    {
        if (_model is null)
        {
            return;
        }

        if (!_model.Access.CanAddClaims)
        {
            Refuse("Add claim", "Your account cannot add claims, so the claim form does not open.");
            return;
        }

        try
        {
            if (await Api.GetClaimsForDocumentAsync(documentId) is { } claims)
            {
                _editor.SetClaims(documentId, claims);
            }
            if (_model.Access.ReadsClientLedger)
            {
                _editor.SetPayments(await Api.GetPaymentArrangementsAsync(Id) ?? []);
            }
        }
        catch (Exception ex)
        {
            Refuse("Add claim", $"The claim form could not be opened. Nothing was changed. {ex.ToUserMessage()}");
            return;
        }

        // The server still answers again; doing it here is what stops the screen opening at all, not what refuses the save.
        if (_editor.AddClaimBlocker(documentId) is { } blocked)
        {
            Refuse("Add claim", blocked);

            return;
        }

        Edit($"addclaim:{documentId}");
    }

    /// Notes composes on the record, so it switches to that tab rather than opening over whatever else was on screen:
    /// the note is about this person, and the form belongs with the feed it lands in. The editor is then opened once
    /// the selected record has loaded — here, or straight after it loads when writing begins from the portal.
    private void AddNoteFromDashboard()
    {
        if (_model is null || _model.Tabs.All(tab => tab.Key != "notes"))
        {
            return;
        }

        SetTab("notes");

        if (_notesLoadedFor == Id)
        {
            Edit("note:new");
        }
        else
        {
            _pendingNoteScope = "note:new";
        }
    }

    private void NoteAction(string action)
    {
        _action = action + " is not built yet.";
        StateHasChanged();
    }

    private void NoteDone(string done)
    {
        _action = done;
        StateHasChanged();
    }

    private void SetTab(string tab)
    {
        // _planDomain names a card in the choices' own column, which every other tab does not contain.
        if (tab != "plan")
        {
            // Leaving the plan tab drops the selected domain, so returning later does not scroll
            // to a stale card.
            _planDomain = null;
        }

        _agreementPick = null;
        var left = _tab;

        _tab = tab;
        if (!_own)
        {
            // Tab views are tracked only for other people's records. The own-record sections have
            // their own addresses.
            NavigationTracker.TabShown(Provider, $"/people/{Id}", left, tab);
        }

        // A message about the last tab does not follow the user to the new one.
        _action = null;
        RegisterPrimary();
        RecordTrail();

        // A section with its own address keeps that address for it.
        if (_own && OwnTab != tab)
        {
            // Each own-record section has its own address, so switching tabs there adds a history
            // entry.
            Nav.NavigateTo(MyRecord.RouteFor(tab, null), replace: false);
        }
    }
}
