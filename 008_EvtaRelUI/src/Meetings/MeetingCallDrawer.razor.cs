using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Meetings;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using Raldalio.Client.Meetings;
using Raldalio.Core.Enums;
using EvtaRel.UI.Appointments.CoverTab;
using EvtaRel.UI.Appointments.Drawer;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Meetings;

/// <summary>The call tab. For every person the meeting touches there are three things: do
/// what it takes to reach them, read what they say about the shifts, and record what was
/// agreed across all of those shifts at once.
///
/// Every row that is still to do is shown, but only the rows this manager can record are
/// offered a choice. The others are read, and say so, so what was agreed is still on the
/// record without anyone being asked to act on a person they do not manage.</summary>
public class MeetingCallDrawer : ComponentBase
{
    /// <summary>The outcome and the times are edited together, so they travel as one.</summary>
    private sealed class Pick
    {
        /// <summary>There is no default outcome: left blank, the manager chooses.</summary>
        public MeetingCallOutcome? Outcome;
        public DateTime NewStart;
        public DateTime NewEnd;
        public bool Bad;
    }

    private readonly Dictionary<string, Pick> _picks = [];
    private readonly Dictionary<string, string> _notes = [];
    private readonly Dictionary<int, UserDetailDto> _clients = [];
    private readonly Dictionary<string, ApptShiftDetailDto> _shifts = [];
    private readonly Dictionary<string, ApptCoverCandidatesDto> _cover = [];
    private readonly Dictionary<string, string> _coverProblem = [];

    /// <summary>The switch is labelled by the sentence it sits in.</summary>
    private readonly string _placeId = "mtplace" + Guid.NewGuid().ToString("N")[..8];

    [Inject] private IJSRuntime Js { get; set; } = default!;
    [Inject] private IContactLauncher Contact { get; set; } = default!;
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>Whether recording the calls should put the staff member on the roster once
    /// every shift of theirs is agreed. On by default.</summary>
    private bool _place = true;

    /// <summary>A new person's call, so the switch is back on. Switching to another shift's
    /// call of the same person, or to the same one re-read after a save, keeps what was chosen.</summary>
    private string _callKey = string.Empty;
    private UserDetailDto? _worker;
    private bool _clientsLoading;
    private bool _shiftsLoading;
    private bool _busy;
    private string? _problem;

    /// <summary>What the last tap did that is not a recording: nothing on this computer could
    /// ring a number, or an address could not be copied either.</summary>
    private string? _action;

    /// <summary>The state the form was last read in, so saving and reading it again does not
    /// take the draft away from the contact working through it.</summary>
    private string _loaded = string.Empty;

    /// <summary>Every shift that touches this call; the focused row alone when no list was
    /// given.</summary>
    private IReadOnlyList<MeetingAffectedRowDto> Rows
        => Shifts is { Count: > 0 } rows ? rows : [Row];

    /// <summary>The people to ring about these shifts.</summary>
    private IReadOnlyList<MeetingRosterRules.PersonCall> Calls
        => MeetingRosterRules.CallsFor(Rows);

    /// <summary>The shifts this user can record that are still to call; none once the
    /// meeting is cancelled.</summary>
    private List<MeetingAffectedRowDto> ToCall
        => Meeting.Status == MeetingStatus.Cancelled
            ? []
            : Rows.Where(x => x.CanRecord && x.State == MeetingCallState.ToCall).ToList();

    private bool Ready => ToCall.Any(x => _picks.GetValueOrDefault(x.ShiftKey)?.Outcome != null);

    /// <summary>Every choice an affected shift can be given, as one group for the pick.</summary>
    private IReadOnlyList<DsPick.Group> OutcomeGroups(MeetingAffectedRowDto x)
        => [new(null, MeetingRosterRules.Outcomes(x.MustCover, MeetingRosterRules.Replaceable(x, Roster.StartsAt, Roster.EndsAt))
            .Select(o => new DsPick.Option(o.Answer.ToString(), o.Label, Note: o.Does))
            .ToList())];

    [Parameter, EditorRequired] public MeetingRowDto Meeting { get; set; } = default!;
    [Parameter, EditorRequired] public MeetingRosterDto Roster { get; set; } = default!;

    /// <summary>The shift or the first of the person's shifts this is about. The rest of the
    /// person's shifts are Shifts.</summary>
    [Parameter, EditorRequired] public MeetingAffectedRowDto Row { get; set; } = default!;

    /// <summary>Every shift of this person's that touches the meeting. When known, the call
    /// records all of them in the one recording.</summary>
    [Parameter] public IReadOnlyList<MeetingAffectedRowDto>? Shifts { get; set; }

    [Parameter] public EventCallback OnClose { get; set; }
    [Parameter] public EventCallback<MeetingRosterDto> OnRecorded { get; set; }

    /// <summary>Fired after a recording with the roster freshly read, so a caller moving
    /// through the people in order has the state of the room to hand to the next call.</summary>
    [Parameter] public EventCallback<MeetingRosterDto> OnNext { get; set; }

    protected override async Task OnParametersSetAsync()
    {
        // The drawer stays put while the caller re-reads the focused row or the list it sits
        // in. Loading on every one of those renders would wipe a typed note and start a round
        // trip per careless selection.
        var key = string.Join("|", Rows.Select(x => x.ShiftKey));
        // The key is every shift key joined by "|", in row order. Shifts "a" and "b" give "a|b",
        // so re-rendering with those same rows in that order returns here and keeps the typed
        // notes and picks.
        if (_callKey == key)
        {
            return;
        }
        // Same person only when a key was already loaded and the worker read so far has the
        // focused row's WorkerId. On the first load _callKey is empty, so the state is always
        // reset. If the worker read failed, _worker is null and the drafts are dropped even for
        // the same person.
        var sameWorker = _callKey.Length > 0 && _worker?.Id == Row.WorkerId;

        // The key is stored before any await. A second parameter set that arrives while the loads
        // below are running then sees the same key and does not start them again.
        _callKey = key;
        _problem = null;
        _action = null;

        if (!sameWorker)
        {
            // Picks, notes, cover candidates and shift detail are all keyed by shift key. They
            // belong to the previous person, so they are dropped together with the worker and the
            // clients read for them.
            _picks.Clear();
            _notes.Clear();
            _cover.Clear();
            _coverProblem.Clear();
            _shifts.Clear();
            _clients.Clear();
            _worker = null;
            _place = true;

            // Seeded from what the roster already carries, so a note still being worked
            // through is what comes back.
            foreach (var call in Calls)
            {
                // The first non-empty note on any row of the call is taken. Rows whose note is
                // null or empty are skipped, and if every row is blank the call has no seeded
                // note.
                var stated = call.Rows.Select(x => x.Note).FirstOrDefault(n => n is { Length: > 0 });
                if (stated != null)
                {
                    _notes[KeyOf(call)] = stated;
                }
            }
        }
        // Taken after the seeding and before the load. The drawer then reads as unchanged until
        // the manager edits something, even when notes were seeded from the roster.
        _loaded = Snapshot();
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        // Only clients not already held are asked for. Two calls about the same client ask once,
        // and a call with no client contributes nothing.
        var ids = Calls.Select(c => c.Client?.ClientId).OfType<int>().Distinct()
            .Where(id => !_clients.ContainsKey(id)).ToList();
        // Said before the first await, so the loading state shows from the first render.
        _clientsLoading = ids.Count > 0;
        // Both flags are set before the first await, so the render that happens during the await
        // already shows the loading state.
        _shiftsLoading = Rows.Any(x => !_shifts.ContainsKey(x.ShiftKey));

        // The reads run side by side, and one that fails is simply left out.
        var clientReads = ids
            .Select(async id => (id, await Quiet(() => Api.GetUserByIdAsync(id))))
            .ToList();
        // The person whose calls these are, asked once however many shifts they work.
        var worker = _worker != null
            ? Task.FromResult<UserDetailDto?>(_worker)
            : Quiet(() => Api.GetUserByIdAsync(Row.WorkerId));
        // The detail of every shift not yet read: what the shift is, and the client's
        // routines for the hours it covers.
        var shifts = Rows
            .Where(x => !_shifts.ContainsKey(x.ShiftKey))
            .Select(async x => (x.ShiftKey, await Quiet(() => Api.GetApptShiftAsync(x.ShiftKey))))
            .ToList();

        // A client whose read failed is left out of _clients. Its call then shows the "not on
        // their record" hint instead of a spinner, because _clientsLoading is cleared straight
        // after.
        foreach (var (id, client) in await Task.WhenAll(clientReads))
        {
            if (client != null)
            {
                _clients[id] = client;
            }
        }
        // The clients and the worker are shown before the shift details are awaited. Contact
        // points can appear while the shifts are still loading.
        _clientsLoading = false;
        // The worker stays null if the read failed. The next load tries again, because a null
        // _worker means a fresh read.
        _worker = await worker;
        StateHasChanged();

        // Shifts whose read failed stay out of _shifts. Their rows render without detail, and the
        // loading line disappears once this loop ends.
        foreach (var (key, shift) in await Task.WhenAll(shifts))
        {
            if (shift != null)
            {
                _shifts[key] = shift;
            }
        }
        _shiftsLoading = false;
        StateHasChanged();
    }

    /// <summary>A read that fails must not take the whole drawer with it.</summary>
    private static async Task<T?> Quiet<T>(Func<Task<T?>> read) where T : class
    {
        try
        {
            return await read();
        }
        catch
        {
            // Any exception, including a cancellation, becomes null. Callers treat null as "not
            // read" and render the part without it.
            return null;
        }
    }

    /// <summary>Records the choice for the shift. Choosing Cover also reads who could take
    /// the shift.</summary>
    private async Task PickAsync(MeetingAffectedRowDto x, MeetingCallOutcome outcome)
    {
        // PickOf creates the pick with the row's own times on first use. A later Moved or
        // Shortened choice then starts from the shift's real hours.
        var pick = PickOf(x);
        pick.Outcome = outcome;
        // A new choice clears the red mark left by an earlier bad end time.
        pick.Bad = false;

        // Who could take the shift is read once per shift.
        if (outcome != MeetingCallOutcome.Cover || _cover.ContainsKey(x.ShiftKey))
        {
            return;
        }
        // A failure from an earlier attempt is cleared before retrying. The row then shows the
        // loading line again rather than the old message.
        _coverProblem.Remove(x.ShiftKey);
        // Rendered now so that "Finding who could take it" appears while the read below is
        // awaited.
        StateHasChanged();
        try
        {
            // The shift card is needed before candidates can be shown, because CoverCandidates
            // takes the card as its seat. That read goes through Quiet, but the candidates read is
            // not wrapped, so its failure lands in the catch below.
            if (!_shifts.ContainsKey(x.ShiftKey)
                && await Quiet(() => Api.GetApptShiftAsync(x.ShiftKey)) is { } shift)
            {
                _shifts[x.ShiftKey] = shift;
            }
            // Offered against the shift as if it were vacated.
            _cover[x.ShiftKey] = await Api.GetCoverCandidatesIfVacatedAsync(x.ShiftKey);
        }
        catch (Exception ex)
        {
            // Nothing is stored in _cover on failure. Choosing Cover again therefore retries.
            _coverProblem[x.ShiftKey] = "Who could take it did not load: " + ex.ToUserMessage();
        }
    }

    private Pick PickOf(MeetingAffectedRowDto x)
    {
        if (_picks.TryGetValue(x.ShiftKey, out var pick))
        {
            return pick;
        }
        // New end defaults to EndBy when the row has one, otherwise End. A shift running 9:00 to
        // 17:00 with EndBy 15:00 opens with the end field at 15:00.
        pick = new Pick { NewStart = x.Start, NewEnd = x.EndBy ?? x.End };
        _picks[x.ShiftKey] = pick;
        return pick;
    }

    /// <summary>The choices and notes as one string, to tell whether anything has changed
    /// since the form was read.</summary>
    private string Snapshot()
        => string.Join("\u0001", _picks
               .Where(k => k.Value.Outcome != null)
               .OrderBy(k => k.Key)
               .Select(k => $"{k.Key}:{k.Value.Outcome}:{k.Value.NewStart:s}:{k.Value.NewEnd:s}"))
           + "\u0001"
           + string.Join("\u0001", _notes
               .OrderBy(k => k.Key)
               .Select(k => k.Key + ":" + k.Value));

    /// <summary>Where to reach the person on this call: every number and email the record
    /// holds, each one tappable and copyable, so a number can be rung without being
    /// retyped.</summary>
    private RenderFragment Points(IReadOnlyList<MeetingCallContacts.Point> points, string none)
        => builder =>
        {
            if (points.Count == 0)
            {
                // The empty case is said plainly: a blank panel reads as a missing case,
                // and nothing on it says what would live there.
                builder.OpenElement(313, "span");
                builder.AddAttribute(314, "class", "mt-k");
                builder.AddContent(315, none);
                builder.CloseElement();
                return;
            }

            builder.OpenElement(316, "span");
            builder.AddAttribute(317, "class", "mt-cpts");
            foreach (var p in points)
            {
                builder.OpenElement(318, "span");
                builder.AddAttribute(319, "class", "mt-cpt ds-copy-host");
                builder.OpenElement(320, "span");
                builder.AddAttribute(321, "class", "mt-k");
                builder.AddContent(322, p.Label);
                builder.CloseElement();
                builder.OpenElement(324, "span");
                builder.AddAttribute(325, "class", "mt-cptv");
                builder.AddContent(326, p.Value);
                builder.CloseElement();
                builder.OpenComponent<DsCopyGlyph>(328);
                builder.AddComponentParameter(329, "Value", p.Value);
                builder.AddComponentParameter(330, "Title", p.IsEmail ? "Copy email" : "Copy number");
                builder.CloseComponent();
                builder.OpenElement(332, "button");
                builder.AddAttribute(333, "class", "pctl");
                builder.AddAttribute(334, "type", "button");
                builder.AddAttribute(335, "title", p.Value);
                builder.AddAttribute(336, "onclick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => ReachAsync(p.Value, !p.IsEmail)));
                builder.OpenComponent<DsStrokeIcon>(337);
                builder.AddComponentParameter(338, "Kind", p.IsEmail ? "email" : "call");
                builder.AddComponentParameter(339, "Size", "14px");
                builder.CloseComponent();
                builder.OpenElement(340, "span");
                builder.AddContent(341, p.IsEmail ? "Email" : "Call");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        };

    /// <summary>Hands the number to the calling app and the address to the mail app, then
    /// copies it if neither is registered on this computer, where the call cannot be placed.</summary>
    private async Task ReachAsync(string value, bool ring)
    {
        _action = null;
        // The launcher returns whether an app took the value. Only when it did not is the value
        // copied to the clipboard.
        if (await (ring ? Contact.CallAsync(value) : Contact.EmailAsync(value)))
        {
            return;
        }

        var noun = ring ? "number" : "address";
        var app = ring ? "calling app" : "email app";
        bool copied;
        try
        {
            // The browser clipboard call can throw, for example when the page lacks permission or
            // focus. That is caught and reported instead of copying.
            await Js.InvokeVoidAsync("navigator.clipboard.writeText", value);
            copied = true;
        }
        catch
        {
            copied = false;
        }
        // This message is shown in the status line under the recording controls.
        _action = copied
            ? $"No {app} on this computer. The {noun} was copied instead."
            : $"No {app} on this computer, and the {noun} could not be copied.";
    }

    private Task CloseAsync() => OnClose.InvokeAsync();

    /// <summary>Records that nobody answered, on every shift of the call still to do, with
    /// the call's note.</summary>
    private Task NoAnswerAsync(MeetingRosterRules.PersonCall call)
        => SendAsync(
            call.Rows
                .Where(x => x.CanRecord && x.State == MeetingCallState.ToCall)
                .Select(x => new MeetingCallRequest
                {
                    ShiftKey = x.ShiftKey,
                    Version = x.Version,
                    NoAnswer = true,
                    Note = _notes.GetValueOrDefault(KeyOf(call)),
                })
                .ToList(),
            next: false, place: false);

    /// <summary>Puts an agreed shift back to To call.</summary>
    private Task ReopenAsync(MeetingAffectedRowDto x)
        => SendAsync([new MeetingCallRequest { ShiftKey = x.ShiftKey, Version = x.Version, Reopen = true }],
            next: false, place: false);

    /// <summary>
    /// One request is built per row to call that has an outcome. Rows left blank are skipped, not
    /// refused.
    /// </summary>
    private async Task RecordAsync(bool next)
    {
        _problem = null;
        var requests = new List<MeetingCallRequest>();
        foreach (var x in ToCall)
        {
            var pick = PickOf(x);
            // Every row's red mark is cleared first, so only the row that fails this pass stays
            // marked.
            pick.Bad = false;
            if (pick.Outcome is not { } outcome)
            {
                continue;
            }
            var on = new MeetingCallRequest
            {
                ShiftKey = x.ShiftKey,
                Version = x.Version,
                Outcome = outcome.ToString(),
                Note = NoteFor(x),
            };
            // Moving the shift and shortening it carry their end; Moving also carries the
            // new start. An end that is not after the start is refused here.
            if (outcome is MeetingCallOutcome.Moved or MeetingCallOutcome.Shortened)
            {
                on.NewEnd = pick.NewEnd;
                if (outcome == MeetingCallOutcome.Moved)
                {
                    // A Shortened outcome keeps NewStart null, and the check below falls back to
                    // the row's start.
                    on.NewStart = pick.NewStart;
                }
                // A Moved pick with start 14:00 and end 14:00 is refused. A Shortened pick on a
                // 9:00 shift with end 8:45 is refused as well.
                var begins = on.NewStart ?? x.Start;
                if (on.NewEnd <= begins)
                {
                    pick.Bad = true;
                    _problem = "The end must be after the start.";
                    // Nothing is sent when any row is bad. Rows already checked earlier in the
                    // loop are held back too.
                    return;
                }
            }
            requests.Add(on);
        }
        // Only a next that records everything moves on: stopping half way leaves the
        // room one call short and the next person would be rung in error.
        await SendAsync(requests, next && requests.Count == ToCall.Count,
            place: _place && PlaceOffered && requests.Count == ToCall.Count);
    }

    /// <summary>The note of the call the shift belongs to, as typed.</summary>
    private string? NoteFor(MeetingAffectedRowDto x)
    {
        // The note key is the call's first shift, so the note comes from whichever call holds this
        // shift.
        var group = Calls.FirstOrDefault(c => c.Rows.Any(r => r.ShiftKey == x.ShiftKey));
        return group is null ? null : _notes.GetValueOrDefault(KeyOf(group));
    }

    /// <summary>Sends the recordings one by one, stopping at the first problem, then puts
    /// the staff member on the roster when asked and nothing of theirs is still to call.</summary>
    private async Task SendAsync(List<MeetingCallRequest> requests, bool next, bool place)
    {
        // An empty batch does nothing. No callback fires and the error line is left as it was.
        if (requests.Count == 0)
        {
            return;
        }
        _problem = null;
        _action = null;
        _busy = true;
        MeetingRosterDto? roster = null;
        try
        {
            // Requests go out one after another, in order. Each result carries the roster as it
            // stands after that request, so the last one received is the newest.
            foreach (var request in requests)
            {
                var result = await MeetingsApi.RecordMeetingCallAsync(Api, Meeting.Id, request);
                roster = result.Roster;
                // Requests already sent before a problem stay recorded. Those after the problem
                // are not sent.
                if (result.Problem is { } problem)
                {
                    _problem = problem;
                    break;
                }
            }
            // Everything sent went through, so what the form holds now is what was read back.
            if (_problem is null)
            {
                _loaded = Snapshot();
            }
            // Every shift of this person is now agreed, so put them on the roster for the
            // meeting, by the same action the roster tab offers for an agreed person.
            if (place && _problem is null && roster is not null
                && roster.Rows.Where(x => x.WorkerId == Row.WorkerId)
                    .All(x => x.State != MeetingCallState.ToCall))
            {
                // The roster from placing replaces the one from recording, since it is the later
                // read.
                var person = await MeetingsApi.PlaceMeetingClearAsync(Api, Meeting.Id, [Row.WorkerId]);
                roster = person.Roster;
                if (person.Problem is { } placed)
                {
                    _problem = placed;
                }
                else if (person.LeftOut.Count > 0)
                {
                    // The recordings stand even when placing leaves the person out. The message
                    // says so rather than reporting a failure.
                    _problem = "Recorded, but not put on the roster: "
                        + MeetingRosterRules.LeftOutWords(person.LeftOut);
                }
            }
        }
        catch (Exception ex)
        {
            _problem = ex.ToUserMessage();
        }
        finally
        {
            // The busy flag is cleared on every path, so the buttons come back after a failure.
            _busy = false;
        }
        // With no roster back, as when the first request threw, the parent is not told anything.
        // The error stays in this drawer.
        if (roster is null)
        {
            return;
        }
        // The parent is moved to the next person only when asked and nothing went wrong. Otherwise
        // it gets the fresh roster and the drawer stays on this person.
        await (next && _problem is null ? OnNext : OnRecorded).InvokeAsync(roster);
    }

    // --- rendering ---

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DsDrawer>(0);
        builder.AddComponentParameter(1, "Open", true);
        builder.AddComponentParameter(2, "OnClose", EventCallback.Factory.Create(this, CloseAsync));
        builder.AddComponentParameter(3, "Kicker", "In the way of " + Meeting.Title);
        builder.AddComponentParameter(4, "Title", CallTitle);
        builder.AddComponentParameter(5, "Wide", 2);
        // While saving, the drawer is not marked dirty. Until every recording has gone through
        // the draft differs from _loaded, which was taken before the recording.
        builder.AddComponentParameter(6, "Dirty", Snapshot() != _loaded && !_busy);
        builder.AddComponentParameter(7, "TrackAs", "Record the calls about a staff member's shifts");
        builder.AddAttribute(8, "ChildContent", (RenderFragment)DrawerBody);
        builder.AddAttribute(197, "Foot", (RenderFragment)DrawerFoot);
        builder.CloseComponent();
    }

    private void DrawerBody(RenderTreeBuilder builder)
    {
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "mt-callcols");

        // ===== who to call =====
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "mt-callcol");

        builder.OpenElement(13, "section");
        builder.AddAttribute(14, "class", "mt-card mt-callcard");
        builder.AddAttribute(15, "aria-label", First(Row.WorkerName) + "'s day");
        builder.OpenElement(16, "h3");
        builder.AddContent(17, First(Row.WorkerName));
        builder.AddContent(18, "'s day");
        builder.AddMarkupContent(19, "<span class=\"mt-k\">against the meeting and its drive</span>");
        builder.CloseElement();
        builder.OpenComponent<MeetingDayChart>(21);
        builder.AddComponentParameter(22, "Rows", Rows);
        builder.AddComponentParameter(23, "MeetingStart", Roster.StartsAt);
        builder.AddComponentParameter(24, "MeetingEnd", Roster.EndsAt);
        builder.CloseComponent();
        builder.CloseElement();

        foreach (var (call, number) in Calls.Select((call, i) => (call, i + 1)))
        {
            // Same rule as ToCall, applied to this call's rows only. It decides whether the note
            // and No answer are offered.
            var toCall = Meeting.Status == MeetingStatus.Cancelled
                ? new List<MeetingAffectedRowDto>()
                : call.Rows.Where(x => x.CanRecord && x.State == MeetingCallState.ToCall).ToList();
            var key = KeyOf(call);

            builder.OpenElement(25, "section");
            builder.AddAttribute(26, "class", "mt-card mt-callcard");
            builder.AddAttribute(27, "aria-label", $"Call {number}, {call.Name}");
            builder.OpenElement(28, "h3");
            builder.AddContent(29, "Call ");
            builder.AddContent(30, number);
            builder.AddContent(31, " · ");
            builder.AddContent(32, call.Name);
            builder.OpenElement(33, "span");
            builder.AddAttribute(34, "class", "mt-k");
            builder.AddContent(35, call.About);
            builder.CloseElement();
            builder.CloseElement();

            // Contact points need the client read. When the read failed, this falls through to the
            // named hint below once loading has finished.
            if (call.Client is { } link && _clients.GetValueOrDefault(link.ClientId) is { } client)
            {
                foreach (var alert in AlertsOf(client))
                {
                    builder.OpenElement(36, "div");
                    builder.AddAttribute(37, "class", "mt-callalert");
                    builder.AddAttribute(38, "role", "note");
                    builder.OpenComponent<DsStrokeIcon>(39);
                    builder.AddComponentParameter(40, "Kind", "alert");
                    builder.AddComponentParameter(41, "Size", "16px");
                    builder.CloseComponent();
                    builder.OpenElement(43, "span");
                    builder.OpenElement(44, "b");
                    builder.AddContent(45, alert.AlertTypeName);
                    builder.CloseElement();
                    builder.OpenElement(46, "span");
                    builder.AddAttribute(47, "class", "mt-k");
                    builder.AddContent(48, alert.Note);
                    builder.AddContent(49, alert.HasDirective ? " " + alert.StaffDirective : "");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
                // Reach them wherever they live: every number and address the record
                // already carries.
                builder.OpenElement(50, "div");
                builder.AddAttribute(51, "class", "mt-person");
                builder.AddContent(52, Points(MeetingCallContacts.WhoToCall(client).Points, "No number or email you can see on their record."));
                builder.CloseElement();
            }
            else if (call.Client is not null && _clientsLoading)
            {
                builder.OpenComponent<DsStateLoading>(53);
                builder.AddComponentParameter(54, "Label", "Reading the contact details");
                builder.CloseComponent();
            }
            else if (call.Client is { } named)
            {
                builder.OpenElement(55, "p");
                builder.AddAttribute(56, "class", "dhint");
                builder.AddContent(57, named.Name);
                builder.AddContent(58, "'s contact details are not on their record for you. ");
                // The phone from the call's own list is shown as a fallback when the client record
                // could not be read.
                builder.AddContent(59, named.Phone is { Length: > 0 } phone ? $"The number on the list is {phone}." : "");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(60, "p");
                builder.AddAttribute(61, "class", "dhint");
                builder.AddContent(62, "A shift with no client on it. Ring the house, or tell ");
                builder.AddContent(63, First(Row.WorkerName));
                builder.AddContent(64, " directly.");
                builder.CloseElement();
            }
            if (call.Rows.Any(x => x.Clients.Count > 1))
            {
                builder.AddMarkupContent(65, "<p class=\"dhint\">A shared shift: everyone on it is named on its line under What was agreed.</p>");
            }

            if (toCall.Count > 0)
            {
                // One note for the whole call, because every shift of it records
                // the same thing — saying it once per shift meant saying it two
                // or three times for one conversation.
                builder.OpenElement(66, "label");
                builder.AddAttribute(67, "class", "dfield");
                builder.AddMarkupContent(68, "<span class=\"dlab\"><span>What they said</span><span>Goes on the record for whoever covers or reads the shift</span></span>");
                builder.OpenElement(69, "textarea");
                builder.AddAttribute(70, "rows", "2");
                builder.AddAttribute(71, "maxlength", "400");
                builder.AddAttribute(72, "value", _notes.GetValueOrDefault(key));
                builder.AddAttribute(73, "oninput",
                    EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => _notes[key] = e.Value?.ToString()!));
                builder.CloseElement();
                builder.OpenComponent<DsGrammar>(75);
                builder.AddComponentParameter(76, "Value", _notes.GetValueOrDefault(key));
                builder.AddComponentParameter(77, "Label", "What they said");
                builder.CloseComponent();
                builder.CloseElement();
                builder.OpenElement(79, "div");
                builder.AddAttribute(80, "class", "mt-callna");
                builder.OpenComponent<DsButtonControl>(81);
                builder.AddComponentParameter(82, "Label", "No answer");
                builder.AddComponentParameter(83, "Disabled", _busy);
                builder.AddComponentParameter(84, "OnClick", EventCallback.Factory.Create(this, () => NoAnswerAsync(call)));
                builder.CloseComponent();
                builder.OpenElement(86, "span");
                builder.AddAttribute(87, "class", "mt-k");
                builder.AddContent(88, toCall.Count == 1 ? "Counts on its shift" : $"Counts once on all {toCall.Count} shifts on this call");
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.OpenElement(89, "section");
        builder.AddAttribute(90, "class", "mt-card mt-callcard");
        // The staff member is always the last call, numbered after the client calls.
        builder.AddAttribute(91, "aria-label", $"Call {Calls.Count + 1}, {Row.WorkerName}");
        builder.OpenElement(92, "h3");
        builder.AddContent(93, "Call ");
        builder.AddContent(94, Calls.Count + 1);
        builder.AddContent(95, " · ");
        builder.AddContent(96, Row.WorkerName);
        builder.AddMarkupContent(97, "<span class=\"mt-k\">once the shifts are agreed</span>");
        builder.CloseElement();
        builder.OpenElement(99, "div");
        builder.AddAttribute(100, "class", "mt-person");
        builder.OpenElement(101, "span");
        builder.AddAttribute(102, "class", "mt-k");
        builder.AddContent(103, Row.TeamName is { Length: > 0 } team ? $"{team} · " : "");
        builder.AddContent(104, "tell them what changed");
        builder.AddContent(105, PlaceOffered ? " and that they are on the roster for the meeting" : "");
        builder.CloseElement();
        if (_worker is { } member)
        {
            builder.AddContent(106, Points(MeetingCallContacts.StaffPoints(member), "No number or email you can see on their record."));
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(108, "section");
        builder.AddAttribute(109, "class", "mt-card mt-callcard");
        builder.AddAttribute(110, "aria-label", "The shifts");
        builder.OpenElement(111, "h3");
        builder.AddContent(112, Rows.Count == 1 ? "The shift" : "The shifts");
        builder.AddMarkupContent(113, "<span class=\"mt-k\">as the roster has them</span>");
        builder.CloseElement();
        foreach (var day in Rows)
        {
            var shift = _shifts.GetValueOrDefault(day.ShiftKey);
            builder.OpenElement(114, "dl");
            builder.AddAttribute(115, "class", "mt-facts");
            builder.AddMarkupContent(116, "<dt>What it is</dt>");
            // The group term the client or place uses for the shift's clients, when it
            // has one.
            builder.OpenElement(117, "dd");
            builder.AddContent(118, MeetingRosterRules.CallGroup(day));
            builder.AddContent(119, ": ");
            builder.AddContent(120, day.KindName);
            builder.AddContent(121, ", ");
            builder.AddContent(122, MeetingRosterRules.Length(day.End - day.Start));
            builder.OpenElement(123, "span");
            builder.AddAttribute(124, "class", "mt-k mt-ddsub");
            builder.AddContent(125, Day(day));
            builder.AddContent(126, " · ");
            builder.AddContent(127, Span(day.Start, day.End));
            builder.AddContent(128, shift?.Card.RepeatsLine is { Length: > 0 } repeats
                ? " · " + repeats
                : shift?.Card.Repeats is { Length: > 0 } pattern ? " · " + pattern : "");
            builder.CloseElement();
            builder.CloseElement();
            // Where to be: the address, falling back to the place.
            if (Where(shift?.Card, day) is { Length: > 0 } where)
            {
                builder.AddMarkupContent(129, "<dt>Where</dt>");
                builder.OpenElement(130, "dd");
                builder.AddContent(131, where);
                builder.CloseElement();
            }
            if (shift?.Routines is { Windows: { Count: > 0 } } routines)
            {
                builder.AddMarkupContent(132, "<dt>Its routines</dt>");
                builder.OpenElement(133, "dd");
                builder.OpenElement(134, "ul");
                builder.AddAttribute(135, "class", "mt-tasks");
                foreach (var window in routines.Windows)
                {
                    foreach (var item in window.Items)
                    {
                        builder.OpenElement(136, "li");
                        builder.OpenElement(137, "span");
                        builder.AddContent(138, window.Label);
                        builder.CloseElement();
                        builder.OpenElement(139, "span");
                        builder.AddContent(140, item.Name);
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                }
                builder.CloseElement();
                builder.OpenElement(142, "span");
                builder.AddAttribute(143, "class", "mt-k");
                builder.AddContent(144, "From the client's routines for that time of day · ");
                builder.AddContent(145, routines.Summary);
                builder.CloseElement();
                builder.CloseElement();
            }
            if (shift?.Card.Notes is { Length: > 0 } notes)
            {
                builder.AddMarkupContent(146, "<dt>Note on the shift</dt>");
                builder.OpenElement(147, "dd");
                builder.AddContent(148, notes);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        if (_shiftsLoading)
        {
            builder.OpenComponent<DsStateLoading>(149);
            builder.AddComponentParameter(150, "Label", "Reading the shifts");
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(152, "div");
        builder.AddAttribute(153, "class", "mt-callcol");

        // ===== what was agreed =====
        builder.OpenElement(154, "section");
        builder.AddAttribute(155, "class", "mt-card mt-callshift");
        builder.AddAttribute(156, "aria-label", "What was agreed");
        builder.AddMarkupContent(157, "<h3>What was agreed<span class=\"mt-k\">the roster's own action, with the reason Staff meeting</span></h3>");
        foreach (var (call, number) in Calls.Select((call, i) => (call, i + 1)))
        {
            builder.OpenElement(158, "div");
            builder.AddAttribute(159, "class", "mt-agreecall");
            builder.AddContent(160, "Call ");
            builder.AddContent(161, number);
            builder.AddContent(162, " · ");
            builder.AddContent(163, call.Name);
            builder.CloseElement();
            foreach (var shift in call.Rows)
            {
                // Every row is listed, including rows this manager cannot record. AgreedLine
                // decides which of them are offered a pick.
                builder.AddContent(164, AgreedLine(shift));
            }
        }
        builder.CloseElement();

        if (PlaceOffered)
        {
            builder.OpenElement(165, "section");
            builder.AddAttribute(166, "class", "mt-card mt-callcard");
            builder.AddAttribute(167, "aria-label", $"{First(Row.WorkerName)} and the meeting");
            builder.OpenElement(168, "h3");
            builder.AddContent(169, First(Row.WorkerName));
            builder.AddContent(170, " and the meeting");
            builder.CloseElement();
            builder.OpenElement(172, "div");
            builder.AddAttribute(173, "class", "mt-placeline");
            builder.OpenElement(174, "span");
            builder.AddAttribute(175, "id", _placeId);
            builder.OpenElement(176, "b");
            builder.AddContent(177, "Put ");
            builder.AddContent(178, First(Row.WorkerName));
            builder.AddContent(179, " on the roster for it");
            builder.CloseElement();
            builder.AddMarkupContent(180, "<span class=\"mt-k\">Once every shift of theirs is agreed, recording this puts their Meeting shift on the roster, as Put the clear people on the roster does.</span>");
            builder.CloseElement();
            builder.OpenComponent<DsSwitch>(182);
            builder.AddComponentParameter(183, "On", _place);
            builder.AddComponentParameter(184, "OnChanged", EventCallback.Factory.Create<bool>(this, (bool v) => _place = v));
            builder.AddComponentParameter(185, "LabelledBy", _placeId);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (Person is { State: MeetingPersonState.Rostered })
        {
            builder.OpenElement(186, "p");
            builder.AddAttribute(187, "class", "dhint");
            builder.AddContent(188, First(Row.WorkerName));
            builder.AddContent(189, " is on the roster for the meeting.");
            builder.CloseElement();
        }

        if (_problem is not null)
        {
            builder.OpenComponent<DsStateInlineError>(190);
            builder.AddComponentParameter(191, "Title", "Not recorded");
            builder.AddComponentParameter(192, "Message", _problem);
            builder.CloseComponent();
        }
        if (_action is not null)
        {
            builder.OpenElement(193, "p");
            builder.AddAttribute(194, "class", "mt-action");
            builder.AddAttribute(195, "role", "status");
            builder.AddContent(196, _action);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    private void DrawerFoot(RenderTreeBuilder builder)
    {
        builder.OpenElement(198, "div");
        builder.AddAttribute(199, "class", "dfoot");
        builder.OpenElement(200, "div");
        builder.AddAttribute(201, "class", "dfoot-row");
        builder.OpenComponent<DsButtonControl>(202);
        builder.AddComponentParameter(203, "Label", "Close");
        builder.AddComponentParameter(204, "OnClick", EventCallback.Factory.Create(this, CloseAsync));
        builder.CloseComponent();
        // Without rows to call there is nothing to record, so only Close is shown.
        if (ToCall.Count > 0)
        {
            builder.AddMarkupContent(205, "<span class=\"mt-sp\"></span>");
            builder.OpenComponent<DsButtonControl>(206);
            builder.AddComponentParameter(207, "Label", RecordLabel);
            builder.AddComponentParameter(208, "Disabled", _busy || !Ready);
            builder.AddComponentParameter(209, "OnClick", EventCallback.Factory.Create(this, () => RecordAsync(false)));
            builder.CloseComponent();
            builder.OpenComponent<DsButtonPrimary>(211);
            builder.AddComponentParameter(212, "Label", RecordLabel + " and go to the next person");
            builder.AddComponentParameter(213, "Busy", _busy);
            builder.AddComponentParameter(214, "Disabled", _busy || !Ready);
            builder.AddComponentParameter(215, "OnClick", EventCallback.Factory.Create(this, () => RecordAsync(true)));
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>The footer's label, by how many shifts have a choice.</summary>
    private string RecordLabel => ToCall.Count(x => _picks.GetValueOrDefault(x.ShiftKey)?.Outcome != null) switch
    {
        0 => "Record it",
        1 => "Record it",
        2 => "Record both",
        var count => $"Record all {count}",
    };

    /// <summary>Whether putting the staff member on the roster can be offered with the
    /// recording.</summary>
    private bool PlaceOffered => Roster.CanChoose && Roster.CanChangeRosters
        && Meeting.Status != MeetingStatus.Cancelled
        && Person is { State: not MeetingPersonState.Rostered and not MeetingPersonState.Unchanged };

    // The staff member's place in the meeting.
    private MeetingPersonDto? Person => Roster.People.FirstOrDefault(p => p.UserId == Row.WorkerId);

    private string CallTitle => Rows.Count == 1
        ? $"{Row.WorkerName} · {Day(Row)}, {Span(Row.Start, Row.End)}"
        : $"{Row.WorkerName} · {Rows.Count} shifts in the way";

    // --- formatting ---

    /// <summary>Alerts for the clients on this call. Only the ones meant to be seen by staff;
    /// nothing to show leaves the place empty rather than saying so as though it were news.</summary>
    private static IEnumerable<UserAlertDto> AlertsOf(UserDetailDto client)
        => client.ServiceClientDetails?.Alerts.Where(a => a.ShouldDisplay)
            .OrderBy(a => a.DisplayOrder).ToList() ?? [];

    /// <summary>The key a call's note is kept under: its first shift.</summary>
    private static string KeyOf(MeetingRosterRules.PersonCall call) => call.Rows[0].ShiftKey;

    /// <summary>What was agreed, in roster language: the roster's own action, and of the
    /// ones that say more than either — move and shorten — the shift's own times, since
    /// both are about where the hours now fall.</summary>
    private static string AgreedWords(MeetingAffectedRowDto x)
        => x is { State: MeetingCallState.Covered, Outcome: MeetingCallOutcome.Moved }
            ? "Moved, " + Span(x.Start, x.End)
            : x is { State: MeetingCallState.Covered, Outcome: MeetingCallOutcome.Shortened }
                ? "Shortened, ends " + Time(x.End)
                : MeetingRosterRules.OutcomeWord(x);

    /// <summary>
    /// The time is formatted invariantly then lowercased. 14:05 becomes "2:05pm" whatever the
    /// browser's culture.
    /// </summary>
    private static string Time(DateTime t) => t.ToString("h:mmtt", System.Globalization.CultureInfo.InvariantCulture).ToLowerInvariant();
    private static string Span(DateTime s, DateTime e) => Time(s) + " to " + Time(e);
    private static string Day(MeetingAffectedRowDto x) => x.Start.ToString("ddd d MMM", System.Globalization.CultureInfo.InvariantCulture);
    /// <summary>
    /// The first word of the name. A name made only of spaces returns the name unchanged.
    /// </summary>
    private static string First(string name) => name.Split(' ', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() ?? name;

    /// <summary>Where the shift is: the address the record has, with the suburb where the
    /// address does not already carry it, falling back to the place when the record has
    /// nothing.</summary>
    private static string? Where(ApptShiftCardDto? card, MeetingAffectedRowDto row)
    {
        var more = card?.PlaceAddress;
        // An address that is null or empty falls back to the place name, which itself may be null.
        // The caller then leaves the Where line out.
        if (more is not { Length: > 0 })
        {
            return row.PlaceName;
        }
        var suburb = card!.PlaceSuburb;
        // The suburb is added only when the address lacks it. "1 High St" with suburb "Hill" gives
        // "1 High St, Hill", and "1 High St, hill" stays as it is because the check ignores case.
        return suburb is { Length: > 0 } && !more.Contains(suburb, StringComparison.OrdinalIgnoreCase)
            ? more + ", " + suburb
            : more;
    }

    // --- one shift's line ---

    private RenderFragment AgreedLine(MeetingAffectedRowDto x)
    {
        // Called while rendering, so every row gets a pick in _picks. Picks without an outcome do
        // not count in Snapshot or Ready.
        var pick = PickOf(x);
        var agreed = x.State != MeetingCallState.ToCall;
        // A manager who cannot record the shift sees what was agreed, but not the
        // pick beside it. Neither is offered once the meeting itself has been cancelled.
        var open = x.CanRecord && !agreed
            && Meeting.Status != MeetingStatus.Cancelled;
        return builder =>
        {
            builder.OpenElement(216, "div");
            builder.AddAttribute(217, "class", "mt-agree");
            builder.AddAttribute(218, "data-agreed", agreed ? "1" : null);
            builder.OpenElement(219, "span");
            builder.AddAttribute(220, "class", "mt-agree-tick");
            builder.AddAttribute(221, "aria-hidden", "true");
            if (agreed)
            {
                builder.OpenComponent<DsStrokeIcon>(222);
                builder.AddComponentParameter(223, "Kind", "tick");
                builder.AddComponentParameter(224, "Size", "15px");
                builder.CloseComponent();
            }
            builder.CloseElement();

            builder.OpenElement(226, "span");
            builder.AddAttribute(227, "class", "mt-agree-what");
            builder.OpenElement(228, "b");
            builder.AddContent(229, Span(x.Start, x.End));
            builder.AddContent(230, " · ");
            builder.AddContent(231, MeetingRosterRules.CallGroup(x));
            builder.CloseElement();
            builder.OpenElement(233, "span");
            builder.AddAttribute(234, "class", "mt-k");
            builder.OpenElement(235, "span");
            builder.AddAttribute(236, "class", "mt-kind");
            builder.AddAttribute(237, "data-kc", x.KindColour);
            builder.AddContent(238, x.KindName);
            builder.CloseElement();
            builder.AddContent(239, " · ");
            builder.AddContent(240, MeetingRosterRules.InTheWayWords(x, Roster.StartsAt, Roster.EndsAt));
            builder.AddContent(241, x.Clients.Count > 1 ? " · shared with " + string.Join(", ", x.Clients.Skip(1).Select(c => c.Name)) : "");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(243, "span");
            builder.AddAttribute(244, "class", "mt-agree-do");
            if (open)
            {
                builder.OpenComponent<DsPick>(245);
                builder.AddComponentParameter(246, "Groups", OutcomeGroups(x));
                builder.AddComponentParameter(247, "Value", pick.Outcome?.ToString());
                builder.AddComponentParameter(248, "Text",
                    pick.Outcome == null ? (x.Attempts > 0 ? $"Choose · tried {x.Attempts}" : "Choose what was agreed") : null);
                builder.AddComponentParameter(249, "Title", "What was agreed for " + Span(x.Start, x.End));
                builder.AddComponentParameter(250, "ValueChanged",
                    EventCallback.Factory.Create<string>(this, (string v) => PickAsync(x, Enum.Parse<MeetingCallOutcome>(v))));
                builder.CloseComponent();
            }
            else if (agreed)
            {
                builder.OpenElement(251, "span");
                builder.AddAttribute(252, "class", "mt-agree-word");
                builder.AddContent(253, AgreedWords(x));
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(254, "span");
                builder.AddAttribute(255, "class", "mt-k");
                builder.AddContent(256, MeetingRosterRules.OutcomeWord(x));
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(258, "span");
            builder.AddAttribute(259, "class", "mt-agree-more");
            if (x.MustCover && open)
            {
                builder.AddMarkupContent(260, "<p class=\"dhint mt-warn\">A Must cover client: the shift is not cancelled for a meeting. Move it, shorten it, or keep the staff member on it.</p>");
            }
            if (x.SoleCover && x.State == MeetingCallState.Keep)
            {
                builder.AddMarkupContent(261, "<p class=\"dhint\">Nobody else is rostered at the house over this shift, so the staff member is excused from the start. Record a different outcome if that changes.</p>");
            }

            // The pattern binds as pick.Outcome is (Moved or Shortened), so both outcomes show the
            // time fields.
            if (open && pick.Outcome is MeetingCallOutcome.Moved or MeetingCallOutcome.Shortened)
            {
                // The end list and the length are measured from the new start when moving, and
                // from the shift's start when shortening.
                var endBegins = pick.Outcome == MeetingCallOutcome.Moved ? pick.NewStart : x.Start;
                var (listFrom, listTo) = DrawerTimes.EndRange(endBegins, null);
                builder.OpenElement(262, "div");
                builder.AddAttribute(263, "class", "dfield");
                builder.AddAttribute(264, "data-bad", pick.Bad ? "1" : null);
                builder.OpenElement(265, "div");
                builder.AddAttribute(266, "class", "abk-wht");
                if (pick.Outcome == MeetingCallOutcome.Moved)
                {
                    builder.OpenComponent<TimeField>(267);
                    builder.AddComponentParameter(268, "Label", "New start");
                    builder.AddComponentParameter(269, "StepMinutes", 5);
                    builder.AddComponentParameter(270, "Value", pick.NewStart);
                    builder.AddComponentParameter(271, "ValueChanged", EventCallback.Factory.Create<DateTime>(this, (DateTime v) =>
                    {
                        // Changing the start goes through DrawerTimes.MoveStart, which returns
                        // both times, and both are stored from its result. Setting only the start
                        // would leave the end as it was.
                        var moved = DrawerTimes.MoveStart(pick.NewStart, pick.NewEnd, v);
                        pick.NewStart = moved.Start; pick.NewEnd = moved.End;
                    }));
                    builder.CloseComponent();
                    builder.AddMarkupContent(273, "<span class=\"abk-arr\" aria-hidden=\"true\">→</span>");
                }
                builder.OpenComponent<TimeField>(274);
                builder.AddComponentParameter(275, "Label", "New end");
                builder.AddComponentParameter(276, "StepMinutes", 15);
                builder.AddComponentParameter(277, "Value", pick.NewEnd);
                builder.AddComponentParameter(278, "ValueChanged", EventCallback.Factory.Create<DateTime>(this, (DateTime v) => pick.NewEnd = v));
                builder.AddComponentParameter(279, "ListFrom", (DateTime?)listFrom);
                builder.AddComponentParameter(280, "ListTo", (DateTime?)listTo);
                builder.AddComponentParameter(281, "ShowDuration", true);
                builder.AddComponentParameter(282, "LengthFrom", (DateTime?)endBegins);
                builder.CloseComponent();
                builder.CloseElement();
                if (MeetingRosterRules.ToBeClear(x) is { } clear)
                {
                    builder.OpenElement(283, "span");
                    builder.AddAttribute(284, "class", "dhint");
                    builder.AddContent(285, clear);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            if (open && pick.Outcome == MeetingCallOutcome.Cover)
            {
                // The same offer the roster tab makes once a seat is open, shown here so a
                // manager working a person's calls in order never leaves for the roster.
                if (_cover.GetValueOrDefault(x.ShiftKey) is { } candidates
                    && _shifts.GetValueOrDefault(x.ShiftKey) is { } shift)
                {
                    builder.OpenElement(286, "span");
                    builder.AddAttribute(287, "class", "acv mt-callcover");
                    builder.OpenComponent<CoverCandidates>(288);
                    builder.AddComponentParameter(289, "Seat", shift.Card);
                    builder.AddComponentParameter(290, "Candidates", candidates);
                    // Read-only here. The offer itself is made from the Cover board after
                    // recording.
                    builder.AddComponentParameter(291, "CanChange", false);
                    builder.CloseComponent();
                    builder.AddMarkupContent(293, "<span class=\"dhint\">Offers are made from the Cover board once it is recorded and the shift is open.</span>");
                    builder.CloseElement();
                }
                else if (_coverProblem.GetValueOrDefault(x.ShiftKey) is { } problem)
                {
                    builder.OpenElement(294, "span");
                    builder.AddAttribute(295, "class", "dhint");
                    builder.AddContent(296, problem);
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenComponent<DsStateLoading>(297);
                    builder.AddComponentParameter(298, "Label", "Finding who could take it");
                    builder.CloseComponent();
                }
            }
            if (agreed && x.Note is { Length: > 0 } note)
            {
                builder.OpenElement(299, "span");
                builder.AddAttribute(300, "class", "mt-k");
                builder.AddContent(301, note);
                builder.CloseElement();
            }
            // Reopening is only offered for rows this user can record, on a meeting that is not
            // cancelled.
            if (agreed && x.CanRecord
                && Meeting.Status != MeetingStatus.Cancelled)
            {
                builder.OpenElement(302, "span");
                builder.OpenElement(303, "button");
                builder.AddAttribute(304, "class", "pctl");
                builder.AddAttribute(305, "type", "button");
                builder.AddAttribute(306, "disabled", _busy);
                builder.AddAttribute(307, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ReopenAsync(x)));
                builder.AddContent(308, "Put it back to To call");
                builder.CloseElement();
                builder.CloseElement();
            }
            // Rows someone else must record show who records them, and only while still to call.
            if (!x.CanRecord && !agreed)
            {
                builder.OpenElement(309, "span");
                builder.AddAttribute(310, "class", "mt-k");
                builder.AddContent(311, x.WorkerName);
                builder.AddContent(312, " is not someone whose roster you change, so their manager records this call.");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        };
    }
}
