/*
 * Shows one supervision session, chosen by the route key, and lets the user move it through its
 * stages, claim clients against its quarter-hour slots and write a note about it.
 * OnParametersSetAsync resets per-key state and loads the page. After that, a freshness callback
 * and a 30-second timer re-read the page and any open records. Writes go through WriteAsync, which
 * lets one run at a time under _busy and passes the returned page to Take. The client claim is
 * rebuilt from the page on each read, except while a claim is being redone, when edits stay in
 * _working until saved. Note drafts are kept per tenant and supervision key.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using Raldalio.Core.Roster;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Drafts;
using EvtaRel.UI.Shell;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Appointments.Supervision;

[Route("/appointments/supervision/{Key}")]
[Layout(typeof(AppLayout))]
public partial class SupervisionPage : ComponentBase, IDisposable
{
    /// <summary>
    /// When no tracker cascades in, Register is never reached and no refresh callback exists, but
    /// the 30-second poll still runs.
    /// </summary>
    [CascadingParameter]
    public FreshnessTracker? Freshness
    {
        get;
        set;
    }

    [Inject]
    IDraftStore Drafts
    {
        get;
        set;
    } = default!;

    [Inject]
    Raldalio.Client.ISessionStorage SignedIn
    {
        get;
        set;
    } = default!;

    /// <summary>
    /// Null until a page has loaded, so KeepDraft and RestoreDraft do nothing before then. Tying
    /// the scope to tenant and page key gives each supervision its own draft.
    /// </summary>
    DraftScope? DraftScopeOf => _page is { } p
        ? DraftScope.ForSupervisionNote(SignedIn.TenantId, p.Key)
        : null;

    /// <summary>
    /// A restored quote whose About is null or this value takes the current about choice instead,
    /// or "staff" when there is none.
    /// </summary>
    const string AboutTheSupervision = "general";

    /// <summary>
    /// Makes the draft load happen once per key; OnParametersSetAsync clears it.
    /// </summary>
    bool _draftRestored;
    FreshnessSource? _freshnessSource;
    /// <summary>
    /// Made once and kept across keys; Dispose stops it.
    /// </summary>
    Timer? _poll;
    ApptSupervisionPageDto? _page;
    string? _loadProblem;
    string? _problem;
    /// <summary>
    /// Set for the whole of a write: further writes, staff picks and polls are dropped, not queued,
    /// while it is true.
    /// </summary>
    bool _busy;
    string? _loadedKey;
    bool _moreOpen;
    bool _lastOpen;
    bool _keyOpen;
    /// <summary>
    /// While true, claim edits stay in _working and are not sent, and Take keeps the working copy.
    /// </summary>
    bool _reclaim;
    /// <summary>
    /// The person picked in a group session; 0 means none has been picked.
    /// </summary>
    int _staff;
    string? _focusShared;
    string? _why;
    string? _kind;
    ApptSupervisionRecordsDto? _records;
    string? _openRecord;
    JForm? _jform;
    string? _aboutChoice;
    int? _typeChoice;
    int? _tierChoice;
    bool _supOnly;
    SupervisionReadBy? _readByChoice;
    Quote? _quote;
    int? _openNote;
    int? _wordsNote;
    int? _actionDraft;
    int? _actionBy;
    string? _actionWhat;
    DateTime? _actionDue;
    SupervisionClaim? _working;
    FinishSheet? _finish;
    GroupFinishSheet? _groupFinish;
    string? _keepGoingWarning;

    /// <summary>
    /// Holds the state's name only when it was answered here and is one of the Answers choices;
    /// otherwise empty, so nothing shows as picked.
    /// </summary>
    static IReadOnlySet<string> AnsweredSet(ApptSupervisionActionDto a) =>
        a.AnsweredHere && Answers.Any(x => x.Item1 == a.State)
            ? new HashSet<string> { a.State.ToString() }
            : new HashSet<string>();

    Task AnswerToggledAsync(ApptSupervisionActionDto a, IReadOnlySet<string> picked)
    {
        IReadOnlySet<string> was = AnsweredSet(a);
        // The symmetric difference yields the one choice that changed. If was holds the current
        // name and picked is empty, that name comes back and the action returns to Open; if was is
        // empty and picked holds one name, that name is parsed and sent.
        string? changed = picked.Except(was).Concat(was.Except(picked)).FirstOrDefault();
        if (changed == null)
        {
            return Task.CompletedTask;
        }

        // Clicking the answer already given takes it back.
        return AnswerAsync(a.NoteId, was.Contains(changed)
            ? SupervisionActionState.Open
            : Enum.Parse<SupervisionActionState>(changed));
    }

    static string Str(bool b) => b ? "true" : "false";

    static string Off(bool b) => b ? "true" : "false";

    protected override async Task OnParametersSetAsync()
    {
        // The component is reused as you move between supervisions, so reset per key.
        if (!Auth.UserAccountId.HasValue)
        {
            // No account means nothing is loaded; the user is sent to the root.
            Nav.NavigateTo("/");
            return;
        }

        // Parameters set again for the same key, such as after a parent re-renders, do not reload
        // or clear anything.
        if (_loadedKey == Key)
        {
            return;
        }

        // Recorded before the first await, so a second parameter set for this key during the load
        // returns early.
        _loadedKey = Key;
        Pages.Here(Nav.Uri, "the supervision");
        _page = null;
        // -1 means no place to look has been chosen, so Take picks a default when the page
        // arrives.
        _sel = -1;
        _staff = 0;
        _kind = null;
        _records = null;
        // The note being written, its stored draft and a claim being redone belong to the last key.
        _draftRestored = false;
        _reclaim = false;
        _body = ""; _title = ""; _quote = null;
        _aboutChoice = null;
        _typeChoice = null; _tierChoice = null; _supOnly = false; _readByChoice = null;
        await LoadAsync();
        // ??= keeps one registration for the component's life. The callback may run outside the
        // renderer, hence InvokeAsync for the re-render.
        _freshnessSource ??= Freshness?.Register(async () =>
        {
            await LoadAsync();
            await ReadRecordsAgainAsync();

            await InvokeAsync(StateHasChanged);
        });

        // Timer callbacks run on a pool thread, so InvokeAsync moves PollAsync onto the
        // component's dispatcher; the first tick is 30 seconds after creation.
        _poll ??= new Timer(_ => _ = InvokeAsync(PollAsync), null,
            TimeSpan.FromSeconds(30), TimeSpan.FromSeconds(30));
    }

    // Re-read while the session is still moving.
    async Task PollAsync()
    {
        // Skips while a write runs, before the first load, and once SupervisionView.StillMoving
        // says the stage has settled.
        if (_busy || _page == null || !SupervisionView.StillMoving(_page.Stage))
        {
            return;
        }

        await LoadAsync();
        await ReadRecordsAgainAsync();
        StateHasChanged();
    }

    async Task ReadRecordsAgainAsync()
    {
        // Only refreshes records already on show, and not while a form is open.
        if (_jform != null || _records == null || _page is not { } p || _kind is not { } kind)
        {
            return;
        }

        // The selection is captured so a reply can be checked against it. A -1 selection is sent
        // as 0.
        int sel = _sel;
        try
        {
            ApptSupervisionRecordsDto records = await Api.GetSupervisionRecordsAsync(
                p.Key, Math.Max(0, sel), kind, StaffOf(p));

            // If the user changed the kind, the selection or opened a form while the request ran,
            // the reply is out of date and is dropped.
            if (_kind == kind && _sel == sel && _jform == null)
            {
                _records = records;
            }
        }
        catch (Exception)
        {
            // Leave the last lot of records showing.
        }
    }

    /// <summary>
    /// Runs once per key, and only when the page allows composing.
    /// </summary>
    void RestoreDraft()
    {
        DraftScope? scope = DraftScopeOf;
        if (_draftRestored || scope == null || _page is not { CanCompose: true })
        {
            return;
        }

        // Set before reading, so a draft that fails to load is not tried again for this key.
        _draftRestored = true;
        NoteDraft? draft = null;
        try
        {
            draft = Drafts.Load<NoteDraft>(scope);
        }
        catch (Exception)
        {
            // The saved draft cannot be read; start fresh.
        }

        // A draft with blank body and blank title is not restored, even if it holds a quote.
        if (draft is null || (string.IsNullOrWhiteSpace(draft.Body) && string.IsNullOrWhiteSpace(draft.Title)))
        {
            return;
        }

        _body = draft.Body;
        _title = draft.Title ?? "";
        _aboutChoice = draft.About;
        _typeChoice = draft.Type;
        _tierChoice = draft.Tier;
        _supOnly = draft.SupervisionOnly;
        _readByChoice = draft.ReadBy;
        // The quote comes back only when its label, kind and reference were all stored.
        if (draft.QuoteLabel != null && draft.QuoteKind != null && draft.QuoteRef != null)
        {
            _quote = new Quote(draft.QuoteLabel, draft.QuoteKind, draft.QuoteRef,
                draft.QuoteAbout is null or AboutTheSupervision ? _aboutChoice ?? "staff" : draft.QuoteAbout,
                draft.Assessment, draft.GoalId, draft.Review, draft.ActionWhat);
        }
    }

    /// <summary>
    /// Saves the note in progress, or clears the stored draft when there is nothing in it.
    /// </summary>
    void KeepDraft()
    {
        DraftScope? scope = DraftScopeOf;
        if (scope is null)
        {
            return;
        }

        // Nothing to keep: no text and no quote, so any earlier draft is removed rather than left
        // behind.
        if (string.IsNullOrWhiteSpace(_body)
            && string.IsNullOrWhiteSpace(_title) && _quote is null)
        {
            Drafts.Clear(scope);
            return;
        }

        Drafts.Save(scope,
            new NoteDraft(_body, _aboutChoice, _quote?.Label,
                _quote?.Kind, _quote?.Ref, _quote?.About,
                _quote?.Assessment ?? false, _quote?.GoalId,
                _quote?.Review ?? false, _quote?.ActionWhat,
                _title, _typeChoice, _tierChoice, _supOnly, _readByChoice),
            "A supervision note about " + (_page?.Staff.First ?? "a staff member") + "'s work");
    }

    /// <summary>
    /// Stores a freshly read page and settles where a manager or viewer is looking.
    /// </summary>
    void Take(ApptSupervisionPageDto page)
    {
        _page = page;
        // If you can look at anyone's record, start on it when you have not yet
        // chosen where to look.
        if ((page.IsManager || page.IsViewer) &&
            (_sel == -1 || (_sel != 0 && page.People.All(r => r.Id != _sel))))
        {
            _sel = page.People.FirstOrDefault(r => !r.IsStaff && r.Recent)?.Id
                   ?? page.Staff.Id;
        }

        // A working copy only lives while a claim is being redone.
        if (!_reclaim)
        {
            _working = null;
        }
    }

    /// <summary>
    /// A result without a page keeps the current one. Problem wins over CopyProblem, and a result
    /// with neither clears the old message.
    /// </summary>
    void Apply(ApptSupervisionResultDto result)
    {
        if (result.Page is { } page)
        {
            Take(page);
        }

        _problem = result.Problem ?? result.CopyProblem;
    }

    /// <summary>
    /// All writes to the supervision pass through here so only one is in flight. A call made while
    /// busy is dropped.
    /// </summary>
    async Task WriteAsync(Func<Task<ApptSupervisionResultDto>> write, bool reloadRecords = false)
    {
        if (_busy)
        {
            return;
        }

        _busy = true;
        try
        {
            Apply(await write());
            // In a group session where a manager or viewer has picked someone other than the
            // returned page's staff member, the page is read again; otherwise focus is shared.
            if (_page is { } p && p.Group && _staff > 0 && p.Staff.Id != _staff
                && (p.IsManager || p.IsViewer))
            {
                await LoadAsync();
            }
            else
            {
                await ShareFocusAsync();
            }

            if (reloadRecords && _kind != null)
            {
                await LoadRecordsAsync();
            }
        }
        catch (Exception ex)
        {
            // A failed write shows its message instead of throwing into the renderer; finally
            // still clears _busy.
            _problem = ex.Message;
        }
        finally
        {
            _busy = false;
        }
    }

    public void Dispose()
    {
        // Stops the refresh callback and the timer, so neither reaches a removed component.
        _freshnessSource?.Dispose();
        _poll?.Dispose();
    }

    void Back() => Pages.Back(Places.Opens("/appointments") ? "/appointments" : "/to-do-list");

    /// <summary>
    /// Group sessions name their staff member in record requests; other sessions send 0.
    /// </summary>
    static int StaffOf(ApptSupervisionPageDto? p) =>
        p is { Group: true } ? p.Staff.Id : 0;

    async Task PickStaffAsync(string? key)
    {
        // Ignores a non-numeric key, the person already shown, a missing page, or a running write.
        if (!int.TryParse(key, out int id) || _page is not { } p
            || id == p.Staff.Id || _busy)
        {
            return;
        }

        _staff = id;
        // Selection, reason, open form and open record all belonged to the previous person, and -1
        // lets Take choose again.
        _sel = -1;
        _why = null;
        _jform = null;
        _openRecord = null;
        if (_aboutChoice is { } c && c.StartsWith('c'))
        {
            _aboutChoice = null; // about the person changes with them
        }

        await LoadAsync();
        if (_kind != null)
        {
            // The "record" view is switched to "journals" before records are read for the new
            // person.
            if (_kind == "record")
            {
                _kind = "journals";
            }

            await LoadRecordsAsync();
        }
    }

    Task LeadAsync(int leadId)
        => _page is { } p
            ? WriteAsync(() => Api.SetSupervisionLeadAsync(new ApptSupervisionLeadRequest
            {
                Key = p.Key,
                Version = p.Version,
                LeadId = leadId
            }))
            : Task.CompletedTask;

    /// <summary>
    /// No request is sent when the choice already matches the page.
    /// </summary>
    Task HowAsync(bool byPhone)
        => _page is { } p && p.ByPhone != byPhone
            ? WriteAsync(() => Api.SetSupervisionHowAsync(new ApptSupervisionHowRequest
            {
                Key = p.Key,
                Version = p.Version,
                ByPhone = byPhone
            }))
            : Task.CompletedTask;

    void OpenProfile()
    {
        if (_page is { } p)
        {
            Nav.NavigateTo($"/people/{p.Staff.Id}");
        }
    }

    void OpenPrevious(string key)
    {
        _moreOpen = false;
        // Same route, new key: the reused component sees a different Key and resets in
        // OnParametersSetAsync.
        Nav.NavigateTo("/appointments/supervision/" + Uri.EscapeDataString(key));
    }

    async Task ToggleApprovedAsync()
    {
        if (_page is not { } p)
        {
            return;
        }

        try
        {
            // Flips the stored hide-approved preference, then reads the page and any open records
            // again so the change shows. This does not go through WriteAsync, so it is not blocked
            // by _busy.
            await Api.SetSupervisionPrefsAsync(new ApptSupervisionPrefsRequest
            {
                HideApproved = !p.HideApproved
            });
            await LoadAsync();
            if (_kind != null)
            {
                await LoadRecordsAsync();
            }
        }
        catch (Exception ex)
        {
            _problem = ex.Message;
        }
    }

    Task BandAsync(SupervisionView.BandAct act)
    {
        if (_page is not { } p)
        {
            return Task.CompletedTask;
        }

        ApptSupervisionActRequest req = new() { Key = p.Key, Version = p.Version };
        // KeepGoing first asks without agreement. Any act not listed here reports that the session
        // did not happen.
        return act switch
        {
            SupervisionView.BandAct.KeepGoing => KeepGoingAsync(false),
            SupervisionView.BandAct.Start => WriteAsync(() => Api.StartSupervisionAsync(req)),
            SupervisionView.BandAct.Tap => WriteAsync(() => Api.TapSupervisionAsync(
                new ApptSupervisionTapRequest { Key = p.Key })),
            SupervisionView.BandAct.Happened => WriteAsync(() => Api.SaySupervisionHappenedAsync(
                new ApptSupervisionHappenedRequest { Key = p.Key, Version = p.Version, Happened = true })),
            _ => WriteAsync(() => Api.SaySupervisionHappenedAsync(
                new ApptSupervisionHappenedRequest { Key = p.Key, Version = p.Version, Happened = false }))
        };
    }

    async Task KeepGoingAsync(bool agreed)
    {
        if (_page is not { } p)
        {
            return;
        }

        _keepGoingWarning = null;
        string? warning = null;
        await WriteAsync(async () =>
        {
            var r = await Api.KeepGoingSupervisionAsync(new ApptSupervisionKeepGoingRequest
            {
                Key = p.Key,
                Version = p.Version,
                Agreed = agreed
            });
            // WriteAsync applies only the result, so the warning is caught in the closure. It
            // stays null if the write was skipped because another was running.
            warning = r.Warning;
            return r;
        });
        _keepGoingWarning = warning;
    }

    /// <summary>
    /// Rebuilt from the page on every read unless a redo is under way. A missing page gives 0
    /// quarters and no clients.
    /// </summary>
    SupervisionClaim Claim => _reclaim && _working != null
        ? _working
        : new SupervisionClaim(_page?.Quarters ?? 0, _page?.Claim ?? [], Caps(_page));

    int? CapOf(int clientId) => Caps(_page).TryGetValue(clientId, out int cap) ? cap : null;

    static string? RoomLine(ApptSupervisionRowDto r) =>
        !r.IsStaff && r.RoomMinutes is { } m ? SupervisionView.RoomWords(m) : null;

    /// <summary>
    /// The cap of each client who can be claimed for: the minutes of room
    /// they have left. A client listed more than once shows the longest.
    /// </summary>
    static Dictionary<int, int> Caps(ApptSupervisionPageDto? p) =>
        p is null
            ? []
            : p.People.Where(r => !r.IsStaff && r.RoomMinutes != null)
                .GroupBy(r => r.Id).ToDictionary(g => g.Key, g => g.Max(r => r.RoomMinutes ?? 0));

    /// <summary>
    /// The claim laid out into time slots from the session start.
    /// </summary>
    List<ApptSupervisionClaimDto> ClaimRows => _page is { }
        ? Claim.Rows(_page.Start)
        : [];

    string SlotOf(ApptSupervisionPageDto p, int clientId)
    {
        ApptSupervisionClaimDto? row = ClaimRows.FirstOrDefault(c => c.ClientId == clientId);
        return row == null ? "" : SupervisionView.Span(row.SlotStart, row.SlotEnd);
    }

    /// <summary>
    /// Copies the page's claim into a working copy that later edits change without sending.
    /// </summary>
    void StartReclaim()
    {
        if (_page is not { } p)
        {
            return;
        }

        _reclaim = true;
        _working = new SupervisionClaim(p.Quarters, p.Claim, Caps(p));
    }

    bool ClaimLive => _page is { } p && (p.CanClaim || _reclaim);

    /// <summary>
    /// Ticks also show once the session is finished, to display what was claimed.
    /// </summary>
    bool TicksShown(ApptSupervisionPageDto p) =>
        p.CanClaim || _reclaim || p.Stage == SupervisionStage.Finished;

    /// <summary>
    /// A client cannot be ticked straight off the list when there is no room
    /// left or no time left to claim for, but a client already ticked can
    /// always be unticked.
    /// </summary>
    bool TickOff(int clientId) =>
        _busy || !(ClaimLive && (Claim.Has(clientId) || (!Claim.Full && !Claim.Capped(clientId))));

    Task TickAsync(ApptSupervisionRowDto r, bool on) => ChangeClaimAsync(c =>
        on ? c.Add(r.Id, r.Name) : c.Remove(r.Id));

    /// <summary>
    /// The cases are checked in order: a settled finished claim shows its quarters and slot; a
    /// capped ticked client is told to untick; another ticked client hears when its share is set; a
    /// capped unticked client is refused; and a full claim explains the limit.
    /// </summary>
    string TickNote(ApptSupervisionPageDto p, int clientId, bool claimed)
    {
        if (claimed && p.Stage == SupervisionStage.Finished && !_reclaim)
        {
            return "Claimed " + SupervisionView.Quarters(Claim.QuartersOf(clientId))
                               + " · " + SlotOf(p, clientId);
        }

        bool live = ClaimLive;
        if (claimed && live && Claim.Capped(clientId))
        {
            return "No hours left in this claim period, so they cannot be claimed: untick them";
        }

        if (claimed)
        {
            return "Their share is set when you " + (_reclaim ? "save the claim" : "finish");
        }

        if (live && Claim.Capped(clientId))
        {
            return "No hours left in this claim period, so they cannot be claimed";
        }

        // One client per quarter: a 4-quarter session holds 4 clients, each getting at least 15
        // minutes.
        return live && Claim.Full
            ? SupervisionView.Quarters(p.Quarters) + " holds " + p.Quarters + " clients, at least 15 min each"
            : "";
    }

    async Task ChangeClaimAsync(Func<SupervisionClaim, bool> change)
    {
        if (_page is not { } p)
        {
            return;
        }

        // The change works on a copy, so a refused change leaves the current claim untouched.
        SupervisionClaim next = Claim.Copy(p.Quarters);
        if (!change(next))
        {
            return; // refused: a quarter is full, or the client is already there
        }

        // While redoing a claim, the copy is only kept locally until the claim is saved.
        if (_reclaim)
        {
            _working = next;
            return;
        }

        await WriteAsync(() => Api.ClaimSupervisionAsync(new ApptSupervisionClaimRequest
        {
            Key = p.Key,
            Version = p.Version,
            StaffId = p.Group ? p.Staff.Id : null,
            Clients = next.Asks()
        }));
    }

    void OpenFinish()
    {
        // Opens for an unfinished session that can claim, or a finished one being redone, and
        // never during a write.
        if (_page is not { } p || _busy || (p.Stage != SupervisionStage.Finished && !p.CanClaim)
            || (p.Stage == SupervisionStage.Finished && !_reclaim))
        {
            return;
        }

        // Group work is one session per person: each is claimed on their own.
        if (p.Group && p.Stage != SupervisionStage.Finished)
        {
            OpenGroupFinish(p);
            return;
        }

        // claimed and settled both come from the current rows. starting puts them first, followed
        // by recent clients not yet claimed.
        SupervisionClaim claim = Claim;
        List<ApptSupervisionClaimDto> row = claim.Rows(p.Start);
        List<(int, string)> claimed = row.Select(c => (c.ClientId, c.Name)).ToList();
        List<(int, string)> available = p.People.Where(r => !r.IsStaff && r.Recent && !claim.Has(r.Id))
            .Select(r => (r.Id, r.Name)).ToList();
        List<(int, string)> starting = claimed.Concat(available).ToList();
        List<(int, string)> settled = row.Select(c => (c.ClientId, c.Name)).ToList();

        List<(int, string)> rows = SupervisionView.FinishRows(settled, Caps(p), p.Quarters);

        _moreOpen = false;
        // When FinishRows keeps exactly the settled clients, each keeps its current minutes, for
        // example 2 quarters becoming 30. Otherwise the time is split evenly over the new rows.
        _finish = new FinishSheet(rows, rows.Count == settled.Count
            ? row.Select(c => c.Quarters * 15).ToList()
            : EvenSplit(p, rows), starting);
    }
}
