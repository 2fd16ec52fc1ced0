/*
 * A Blazor form, built by hand in BuildRenderTree, for one staff availability block. It seeds its
 * private fields once per distinct set of parameters. The seed comes, in that order of priority,
 * from a request being approved, a stored weekly series or dated absence named by EditKey, or a
 * prefill with defaults. Every pick or keystroke changes those fields and starts CheckAsync, which
 * waits out typing and asks the server for its verdict, keeping only the newest answer. SaveAsync
 * then sends an ask, or saves a weekly or day block and raises OnSaved. Typing() fingerprints the
 * picks, so the form can tell whether a check still matches what is shown and whether it holds
 * unsaved edits, which it reports to the EditorRegistry until disposed.
 */
using System.Globalization;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using Raldalio.Core.Entities.Tenant.Roster;
using Raldalio.Core.Roster;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using Microsoft.AspNetCore.Components.Web;
using ExceptionUserMessageExtensions = Raldalio.Client.ExceptionUserMessageExtensions;

namespace EvtaRel.UI.Appointments.Availability;

/// <summary>The form for one staff availability block - added, edited, asked for
/// or approved. The foot prints into <see cref="FootSection"/> when one is given,
/// otherwise below the form; in the editor the zone's head prints into
/// <see cref="HeadSection"/>.</summary>
public class BlockForm : ComponentBase, IDisposable
{
    /// <summary>
    /// Zero means no reason is picked; Options only adds a fallback entry for a non-zero id.
    /// </summary>
    private int _reasonId;
    /// <summary>
    /// Label of the reason on an edited block, kept so Options can still show a reason the centre's
    /// list no longer has.
    /// </summary>
    private string? _reasonLabel;
    private bool _weekly;
    /// <summary>
    /// A set of weekdays packed into a byte, read and changed only through AvailabilityTime.Only,
    /// Has and Toggle.
    /// </summary>
    private byte _days;
    /// <summary>
    /// The day of a one-day block; in the zone layout it also sets a new block's weekday and heads
    /// ZoneSub.
    /// </summary>
    private DateTime _date;
    /// <summary>
    /// Start of a weekly request being approved, held at today or later; WeeklyRequest sends Today
    /// when this is null.
    /// </summary>
    private DateTime? _from;
    /// <summary>
    /// Set only from FromRequest; both request builders pass it to the server, and it turns the
    /// save button into Approve.
    /// </summary>
    private int? _requestId;
    private string? _note;
    private DateTime? _until;
    private int? _interval;
    /// <summary>
    /// _seriesId and _dayKey between them decide Editing: either one being set means an existing
    /// block is changed.
    /// </summary>
    private int? _seriesId;
    /// <summary>
    /// Shown as the foot note while a weekly series is edited outside the zone layout.
    /// </summary>
    private string? _appliesFrom;
    private string? _dayKey;
    // drives the seed so re-renders keep hand-edits; per Edit/Prefill/FromRequest
    private string? _initFor;
    /// <summary>
    /// The last check answer the server gave; Checks, CheckVisits and Blocked all read it.
    /// </summary>
    private ApptBlockResultDto? _check;
    /// <summary>
    /// The Typing() fingerprint _check answered for; SaveAsync compares it with the form now to
    /// tell a current refusal from a stale one.
    /// </summary>
    private string? _checkedFor;
    /// <summary>
    /// Message from a check call that threw; shown as a warning and never blocks saving.
    /// </summary>
    private string? _checkFailure;
    /// <summary>
    /// Error from a save or ask, shown at the top of the foot.
    /// </summary>
    private string? _problem;
    /// <summary>
    /// Set for the length of SaveAsync; it disables the save button and makes repeat clicks return
    /// at once.
    /// </summary>
    private bool _saving;
    /// <summary>
    /// Set by Dispose so a check still waiting or in flight drops its result instead of writing
    /// state.
    /// </summary>
    private bool _disposed;
    /// <summary>
    /// Focus requests, carried out in OnAfterRenderAsync, because the element references only exist
    /// once a render has happened.
    /// </summary>
    private bool _focusBox;
    private bool _focusChecks;
    /// <summary>
    /// Raised by each CheckAsync call; a call whose number is no longer the latest throws its
    /// result away.
    /// </summary>
    private int _checkSeq;
    private ElementReference _box;
    private ElementReference _checks;
    /// <summary>
    /// Token from Editors.Track, released in Dispose.
    /// </summary>
    private IDisposable? _tracked;

    /// <summary>The worker the block is for.</summary>
    [Parameter] public int PersonId { get; set; }
    /// <summary>The person's stored availability - the blocks an edit key points into.</summary>
    [Parameter] public ApptAvailabilityDto? Availability { get; set; }
    /// <summary>The centre being seen.</summary>
    [Parameter, EditorRequired] public ApptCentreDto Centre { get; set; } = null!;
    /// <summary>A block to edit - a masters row's key - or <see langword="null"/> to add one.</summary>
    [Parameter] public string? EditKey { get; set; }
    /// <summary>Raised once the block is saved or the request is sent.</summary>
    [Parameter] public EventCallback<ApptBlockResultDto> OnSaved { get; set; }
    /// <summary>Raised on Cancel.</summary>
    [Parameter] public EventCallback OnBack { get; set; }
    /// <summary>True when shown as a new zone in the editor - the compact layout, with the zone in the head.</summary>
    [Parameter] public bool InZone { get; set; }
    /// <summary>The slot a picker's Block page takes, to start from.</summary>
    [Parameter] public AvailabilityPrefill? Prefill { get; set; }
    /// <summary>True to send the block as a request for the manager to decide.</summary>
    [Parameter] public bool Ask { get; set; }
    /// <summary>A request to approve - the form starts from it.</summary>
    [Parameter] public ApptAvailabilityRequestDto? FromRequest { get; set; }
    /// <summary>The section the foot - note and buttons - prints into, if any.</summary>
    [Parameter] public object? FootSection { get; set; }
    /// <summary>The section the zone's head prints into, in the editor.</summary>
    [Parameter] public object? HeadSection { get; set; }
    /// <summary>The hosting window's lifetime, which ends the unsaved-edit tracking.</summary>
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }
    /// <summary>
    /// Polled through the callback given in OnInitialized for the form's name while it holds edits.
    /// </summary>
    [Inject] private EditorRegistry Editors { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    /// <summary>
    /// The first 8 of the Guid's 32 hex digits make the prefix unique per instance, so the aria ids
    /// of two forms on one page don't clash.
    /// </summary>
    private readonly string _id = "abl-bf" + Guid.NewGuid().ToString("N")[..8];
    /// <summary>
    /// Times are kept as typed text and parsed on demand by Span, so a half-typed time is never
    /// thrown away.
    /// </summary>
    private string _startText = "", _endText = "";
    /// <summary>
    /// Lines describing what an edit to a weekly series replaces; Replaced shows them only while
    /// editing weekly.
    /// </summary>
    private IReadOnlyList<string> _replaces = [];
    /// <summary>
    /// Typing() as it was when seeded or last saved; HoldsTyping compares against it.
    /// </summary>
    private string _openedAs = "";

    /// <summary>
    /// One segment per day in MondayFirst order, keyed by the DayOfWeek name that DayToggled parses
    /// back with Enum.Parse.
    /// </summary>
    private static readonly DsSegment.Option[] WeekOptions = AvailabilityTime.MondayFirst
        .Select(d => new DsSegment.Option(d.ToString(), AvailabilityTime.Short(d), null, d.ToString(), false))
        .ToArray();
    /// <summary>
    /// The keys "can" and "cannot" are the values the kind segment's ValueChanged lambda tests.
    /// </summary>
    private static readonly DsSegment.Option[] KindOptions =
    [
        new("can", "I can work", null, null, false),
        new("cannot", "I can't work", null, null, false),
    ];
    /// <summary>
    /// The "weekly" key is what the repeats segment's lambda compares against; any other value
    /// means one day.
    /// </summary>
    private static readonly DsSegment.Option[] RepeatOptions =
    [
        new("weekly", "Every week", null, null, false),
        new("once", "One day", null, null, false),
    ];

    /// <summary>The centre's today - trading days pass at its own midnight.</summary>
    private DateTime Today => Centre.Now.Date;
    /// <summary>True when saving changes a block - one the picker holds, or a standing rule - not a new one.</summary>
    private bool Editing => _seriesId is { } || _dayKey is not null;
    /// <summary>
    /// Ask wins over approval, and approval over edit or new. TrimEnd drops the trailing space when
    /// the first-name part comes back empty.
    /// </summary>
    private string Title => Ask
        ? Editing ? "Ask to change this block" : "Ask for a block"
        : FromRequest is not null ? AvailabilityWords.First(FromRequest.PersonName) + " asked for this"
        : Editing ? "Change this block" : ("New block for " + AvailabilityWords.First(Availability?.Name ?? "")).TrimEnd();
    /// <summary>
    /// The worker reasons, plus a made-up Unavailable entry built from _reasonLabel when the picked
    /// id is in neither that list nor the centre's full list, so an edited block whose reason has
    /// gone still shows as selected.
    /// </summary>
    private IReadOnlyList<ApptBlockReasonDto> Options
    {
        get
        {
            var list = AvailabilityWords.WorkerReasons(Centre.BlockReasons).ToList();
            if (_reasonId != 0 && list.All(r => r.Id != _reasonId) && Centre.BlockReasons.All(r => r.Id != _reasonId) && _reasonLabel is { } label)
                list.Add(new ApptBlockReasonDto { Id = _reasonId, Name = label, Zone = BlockRules.Zone(BlockEnforcement.Block, BlockAppliesTo.Both, label, BlockReasonKind.Unavailable) });
            return list;
        }
    }
    /// <summary>
    /// The centre's list is searched first, so the made-up entry from Options is only used when the
    /// centre no longer has the id.
    /// </summary>
    private ApptBlockReasonDto? Reason => Centre.BlockReasons.FirstOrDefault(r => r.Id == _reasonId) ?? Options.FirstOrDefault(r => r.Id == _reasonId);
    private ApptBlockReasonDto? AvailableOption => AvailabilityWords.AvailableReason(Centre.BlockReasons);
    private ApptBlockReasonDto? CoverOption => AvailabilityWords.CoverReason(Centre.BlockReasons);
    /// <summary>
    /// CanWork and Covering are read from the picked reason's zone; with no reason both are false.
    /// </summary>
    private bool CanWork => Reason?.Zone == AbsenceZone.Availability;
    private bool Covering => Reason?.Zone == AbsenceZone.AvailabilityHold;
    /// <summary>
    /// While covering, the reason segment marks the Unavailable option and the checkbox carries the
    /// cover part; with no Unavailable option it falls back to the real id.
    /// </summary>
    private int ShownReasonId => Covering ? UnavailableOption?.Id ?? _reasonId : _reasonId;
    private ApptBlockReasonDto? UnavailableOption => Options.FirstOrDefault(r => r.Zone == AbsenceZone.Unavailable);

    /// <summary>
    /// Only acts when the form is on a can-work reason; it switches to the Unavailable reason, or
    /// the first option when there is none.
    /// </summary>
    private void PickCannot()
    {
        if (!CanWork) return;
        var pick = UnavailableOption ?? Options.FirstOrDefault();
        if (pick is not null) PickReason(pick);
    }

    /// <summary>
    /// Ticking picks the centre's cover reason if it has one; unticking goes back to the
    /// Unavailable reason.
    /// </summary>
    private void SetCovering(bool cover)
    {
        if (cover)
        {
            if (CoverOption is { } cover2) PickReason(cover2);
            return;
        }
        if (!cover) { if (UnavailableOption is { } un) PickReason(un); }
    }

    // the picks together, and what they check
    private string Typing() => string.Join("|", _reasonId, _weekly, _days, _date.ToString("yyyyMMdd", CultureInfo.InvariantCulture), _startText.Trim(), _endText.Trim());

    /// <summary>
    /// False before the first seed, because _initFor is still null.
    /// </summary>
    private bool HoldsTyping => _initFor is not null && Typing() != _openedAs;
    /// <summary>
    /// Both texts must parse, the end with the extra flag, or the whole span is null. A null span
    /// blocks saving and shows the Fix line.
    /// </summary>
    private (TimeSpan Start, TimeSpan End)? Span => AvailabilityTime.Parse(_startText) is { } s && AvailabilityTime.Parse(_endText, true) is { } e ? (s, e) : null;
    /// <summary>
    /// Refused when the times don't parse or the last check's verdicts refuse; with no check yet,
    /// only the times count.
    /// </summary>
    private bool Blocked => Span is null || AvailabilityWords.Refuses(_check?.Checks);
    /// <summary>
    /// Ask comes first because asks are never checked, so a refusal can't relabel the button.
    /// </summary>
    private string SaveLabel
    {
        get
        {
            if (Ask) return "Send request";
            if (Blocked) return "Fix to save";
            if (_requestId is not null) return "Approve";
            return Editing ? "Save changes" : "Save";
        }
    }
    /// <summary>
    /// Empty while the times don't parse, so visits from an older check aren't shown against times
    /// that are invalid.
    /// </summary>
    private IReadOnlyList<ApptZoneVisitDto> CheckVisits => Span is null ? [] : _check?.Visits ?? [];

    /// <summary>
    /// An ask says the manager decides, the zone layout says no approval is needed, and the full
    /// form names the date a weekly edit applies from, or nothing.
    /// </summary>
    private string FootNote => Ask
        ? "Your manager decides"
        : !InZone
            ? Editing && _weekly ? _appliesFrom ?? "Applies from today" : ""
            : "Needs no approval";

    /// <summary>
    /// The long date, then the time span if it parses, then the repeat days when weekly, joined
    /// with middle dots.
    /// </summary>
    private string ZoneSub => AvailabilityWords.LongDay(_date)
        + (Span is { } s ? " · " + BlockRules.Span(s.Start, s.End) : "")
        + (_weekly ? " · " + BlockRules.Every(_days) : "");

    /// <summary>
    /// Worked out from _days on every read, as day names that match the WeekOptions keys.
    /// </summary>
    private HashSet<string> DaysOn => AvailabilityTime.MondayFirst
        .Where(d => AvailabilityTime.Has(_days, d))
        .Select(d => d.ToString())
        .ToHashSet();

    /// <summary>
    /// The registry gets a name only while the form holds edits. Tracking ends with the window's
    /// Closed token, or never if there is no Lifetime.
    /// </summary>
    protected override void OnInitialized() => _tracked = Editors.Track(
        () => HoldsTyping ? EditorRegistry.Name(Title, Availability?.Name) : null,
        Lifetime?.Closed ?? default);

    /// <summary>
    /// The seed covers only the inputs that decide the starting state, so re-renders from the
    /// parent with the same values keep the user's edits.
    /// </summary>
    protected override void OnParametersSet()
    {
        // Prefill goes in by its string form and FromRequest by its id.
        var seed = $"{PersonId}|{EditKey}|{Prefill}|{Ask}|{FromRequest?.Id}";
        if (seed == _initFor) return;
        _initFor = seed;
        Seed();
        _openedAs = Typing();
        // Only the full form takes focus on open; the zone layout is left alone.
        _focusBox = !InZone;
        // A first check goes out at once, without the typing pause, and isn't awaited; asks skip
        // it.
        if (!Ask) _ = CheckAsync(immediate: true);
    }

    /// <summary>
    /// Clears the check and edit state, then takes the first branch that matches: a weekly request,
    /// a day request, a stored series, a stored absence, or a new block. Each branch returns.
    /// </summary>
    private void Seed()
    {
        _check = null; _checkedFor = _checkFailure = _problem = null;
        _seriesId = null; _dayKey = null; _note = null; _until = null; _interval = null; _reasonLabel = null;
        _replaces = []; _appliesFrom = null; _from = null;
        _requestId = FromRequest?.Id;
        if (FromRequest?.Weekly is { } w)
        {
            // a weekly request - what shows is today onwards
            _seriesId = w.SeriesId;
            _weekly = true;
            _reasonId = w.ReasonId;
            _interval = w.Interval;
            _days = w.WeekDays;
            // A request that began in the past is shown from today; a later start keeps its own
            // date, and _date follows it.
            _from = w.From.Date < Today ? Today : w.From.Date;
            _date = _from.Value;
            _startText = AvailabilityTime.Format(w.StartTime);
            _endText = AvailabilityTime.Format(w.EndTime);
            _note = w.Note;
            _until = w.Until;
            return;
        }
        if (FromRequest?.Day is { } da)
        {
            _dayKey = da.Key;
            _weekly = false;
            _reasonId = da.ReasonId;
            _date = da.Start.Date;
            // Keeps _days in step with the date, though repeats stay locked while editing.
            _days = AvailabilityTime.Only(da.Start.DayOfWeek);
            _startText = AvailabilityTime.Format(da.Start.TimeOfDay);
            _endText = AvailabilityTime.Format(EndOfDay(da.Start, da.End));
            _note = da.Note;
            return;
        }
        // Only applies when the key names a series and that series is in Availability; otherwise
        // the later branches are tried.
        if (AvailabilityKeys.SeriesOf(EditKey) is int sid && Availability?.Weekly.FirstOrDefault(b => b.SeriesId == sid) is { } wb)
        {
            _seriesId = sid;
            _weekly = true;
            _reasonId = wb.ReasonId;
            _reasonLabel = wb.Label;
            _interval = wb.Interval;
            _days = wb.WeekDays;
            // A series edit shows tomorrow as its date; _from stays null, so WeeklyRequest sends
            // Today as the start.
            _date = Today.AddDays(1);
            _startText = AvailabilityTime.Format(wb.StartTime);
            _endText = AvailabilityTime.Format(wb.EndTime);
            _note = wb.Note;
            _until = wb.Until;
            // Both are worked out against the centre's today.
            _replaces = AvailabilityVersions.Replaces(wb, Today);
            _appliesFrom = AvailabilityVersions.AppliesFrom(wb, Today);
            return;
        }
        // The key must look like an absence and also be found among the stored days.
        if (AvailabilityKeys.IsAbsence(EditKey) && Availability?.Days.FirstOrDefault(d => d.Key == EditKey) is { } ab)
        {
            _dayKey = ab.Key;
            _weekly = false;
            // A day with no reason id gets 0, meaning nothing picked.
            _reasonId = ab.BlockReasonId ?? 0;
            _reasonLabel = ab.Label;
            _date = ab.Start.Date;
            _days = AvailabilityTime.Only(ab.Start.DayOfWeek);
            _startText = AvailabilityTime.Format(ab.Start.TimeOfDay);
            _endText = AvailabilityTime.Format(EndOfDay(ab.Start, ab.End));
            _note = ab.Note;
            return;
        }

        // A new block takes the first worker reason in the prefill's zone, or Unavailable, and
        // falls back to the first worker reason, or 0 when there are none.
        var zone = Prefill?.Zone ?? AbsenceZone.Unavailable;
        var reasons = AvailabilityWords.WorkerReasons(Centre.BlockReasons);
        _reasonId = (reasons.FirstOrDefault(r => r.Zone == zone) ?? reasons.FirstOrDefault())?.Id ?? 0;
        // A prefill that starts before today is ignored and the block starts tomorrow.
        _date = Prefill?.Start is { } s && s.Date >= Today ? s.Date : Today.AddDays(1);
        // With no prefill choice the full form starts weekly and the zone layout starts as one
        // day.
        _weekly = Prefill?.Weekly ?? !InZone;
        _days = AvailabilityTime.Only(_date.DayOfWeek);
        // Both prefill times are used only when the end comes after the start.
        if (Prefill?.Start is { } start && Prefill.End is { } end && end > start)
        {
            _startText = AvailabilityTime.Format(start.TimeOfDay);
            _endText = AvailabilityTime.Format(EndOfDay(start, end));
        }
        else if (Prefill?.Start is { } only && only.TimeOfDay > TimeSpan.Zero)
        {
            // A start-only prefill gets one hour, capped at midnight: a 23:30 start would reach
            // 24:30 and is cut to 24:00.
            var next = only.TimeOfDay + TimeSpan.FromHours(1);
            _startText = AvailabilityTime.Format(only.TimeOfDay);
            _endText = AvailabilityTime.Format(next > TimeSpan.FromDays(1) ? TimeSpan.FromDays(1) : next);
        }
        else if (Reason?.Zone == AbsenceZone.Break)
        {
            // Reason reads the _reasonId just set, so a break gets half an hour at noon.
            _startText = "12pm";
            _endText = "12:30pm";
        }
        else
        {
            // otherwise a new block starts at 9am - an hour in the editor, the morning elsewhere
            _startText = "9am";
            _endText = InZone ? "10am" : "12pm";
        }
    }

    /// <summary>The end as a time of the start's day, capped at midnight.</summary>
    private static TimeSpan EndOfDay(DateTime start, DateTime end)
    {
        // Measured from the start's midnight: 09:00 to 17:00 on one day gives 17:00, while an end
        // at 02:00 next day gives 26h and is cut to 24:00.
        var span = end - start.Date;
        return span > TimeSpan.FromDays(1) ? TimeSpan.FromDays(1) : span;
    }

    private void PickReason(ApptBlockReasonDto reason)
    {
        // Picking the current reason again does nothing, so it neither resets break times nor
        // starts a check.
        if (_reasonId == reason.Id) return;
        _reasonId = reason.Id;
        // a new break defaults to half an hour at noon; an edit keeps its times
        if (reason.Zone == AbsenceZone.Break && !Editing)
        {
            _startText = "12pm";
            _endText = "12:30pm";
        }
        _ = CheckAsync();
    }

    /// <summary>
    /// Keys are the reason ids as strings, which PickReasonById parses back.
    /// </summary>
    private static IReadOnlyList<DsSegment.Option> ReasonOptions(IEnumerable<ApptBlockReasonDto> reasons) =>
        reasons.Select(r => new DsSegment.Option(r.Id.ToString(), r.Name, null, null, false)).ToList();

    private void PickReasonById(string key)
    {
        // The key is one of the ids ReasonOptions wrote.
        var id = int.Parse(key);
        // Searches the same list the zone segment shows: the available reason, Options, then the
        // cover reason, with nulls dropped.
        var reason = new ApptBlockReasonDto?[] { AvailableOption }.Concat(Options).Append(CoverOption)
            .OfType<ApptBlockReasonDto>()
            .FirstOrDefault(r => r.Id == id);
        if (reason is not null) PickReason(reason);
    }

    private void SetWeekly(bool weekly)
    {
        if (_weekly == weekly) return;
        _weekly = weekly;
        _ = CheckAsync();
    }

    /// <summary>
    /// "w1" is the select's value for every week; any other value means one day.
    /// </summary>
    private void SetRepeats(ChangeEventArgs e) => SetWeekly(e.Value?.ToString() == "w1");

    private void ToggleDay(DayOfWeek day)
    {
        // Flips one weekday in the set, then checks again.
        _days = AvailabilityTime.Toggle(_days, day);
        _ = CheckAsync();
    }

    private void DayToggled(IReadOnlySet<string> days)
    {
        var on = DaysOn;
        // The segment reports its whole new set, so the day that changed is the difference either
        // way. With {Monday} on and {Monday, Wednesday} reported, Wednesday is toggled.
        var changed = days.Except(on).Concat(on.Except(days)).FirstOrDefault();
        if (changed is not null) ToggleDay(Enum.Parse<DayOfWeek>(changed));
    }

    private void SetDate(ChangeEventArgs e)
    {
        // Empty or unreadable input is ignored and the old date stays.
        if (!DateTime.TryParseExact(e.Value?.ToString(), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)) return;
        _date = date;
        // In the zone layout a new block's weekday follows its date.
        if (InZone && !Editing) _days = AvailabilityTime.Only(date.DayOfWeek);
        _ = CheckAsync();
    }

    // typing - times are words, so nothing numeric is committed on the way
    private void TypeStart(ChangeEventArgs e) { _startText = e.Value?.ToString() ?? ""; _ = CheckAsync(); }
    /// <summary>
    /// Each keystroke in either time field stores the text and starts a check that waits for typing
    /// to settle.
    /// </summary>
    private void TypeEnd(ChangeEventArgs e) { _endText = e.Value?.ToString() ?? ""; _ = CheckAsync(); }
    /// <summary>
    /// On commit, text that parses is rewritten in the standard form and checked at once. Text that
    /// doesn't parse is left as typed.
    /// </summary>
    private void TidyStart()
    {
        if (AvailabilityTime.Parse(_startText) is { } t && AvailabilityTime.Format(t) != _startText)
        {
            _startText = AvailabilityTime.Format(t);
            _ = CheckAsync(immediate: true);
        }
    }
    private void TidyEnd()
    {
        // Parses with the same flag as Span's end, so the tidied text and the checked span agree.
        if (AvailabilityTime.Parse(_endText, true) is { } t && AvailabilityTime.Format(t) != _endText)
        {
            _endText = AvailabilityTime.Format(t);
            _ = CheckAsync(immediate: true);
        }
    }

    /// <summary>
    /// The format the date field takes, and the one SetDate parses back.
    /// </summary>
    private static string Iso(DateTime d) => d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

    /// <summary>
    /// Null when the times don't parse; a missing _from sends today.
    /// </summary>
    private ApptWeeklyBlockRequest? WeeklyRequest() => Span is not { } s ? null : new()
    {
        SeriesId = _seriesId,
        PersonId = PersonId,
        ReasonId = _reasonId,
        WeekDays = _days,
        StartTime = s.Start,
        EndTime = s.End,
        From = _from ?? Today,
        Until = _until,
        Note = _note,
        RequestId = _requestId,
    };

    /// <summary>
    /// Adds the times to the date's midnight, so an end of 24:00 lands on the next midnight.
    /// </summary>
    private ApptDayBlockRequest? DayRequest() => Span is not { } s ? null : new()
    {
        Key = _dayKey,
        PersonId = PersonId,
        ReasonId = _reasonId,
        Start = _date.Date + s.Start,
        End = _date.Date + s.End,
        Note = _note,
        RequestId = _requestId,
    };

    /// <summary>Asks the server what its rules say about the form as it is set, after a short pause while typing.</summary>
    private async Task CheckAsync(bool immediate = false)
    {
        // a request is not checked - the manager decides
        if (Ask) return;
        // Numbers this call so a later call can overtake it.
        var seq = ++_checkSeq;
        // the times settle after a keystroke - ask once they have
        if (!immediate) await Task.Delay(250);
        // After the pause, a newer call or disposal ends this one, so a burst of keystrokes within
        // 250 ms reaches the server once.
        if (seq != _checkSeq || _disposed) return;
        // Taken before the await so _checkedFor records what was asked, not what the form shows
        // when the answer arrives.
        var typing = Typing();
        try
        {
            ApptBlockResultDto? result = null;
            // When the times don't parse no call is made and result stays null, which clears
            // _check.
            if (_weekly)
            {
                if (WeeklyRequest() is { } w) result = await Api.CheckWeeklyBlockAsync(w);
            }
            else if (DayRequest() is { } d)
                result = await Api.CheckDayBlockAsync(d);
            // The form may have changed while the server answered; only the newest call may store
            // its result.
            if (seq != _checkSeq || _disposed) return;
            _check = result;
            _checkedFor = typing;
            _checkFailure = null;
        }
        catch (Exception ex)
        {
            // Stale failures are dropped too; a current failure keeps the previous _check.
            if (seq != _checkSeq || _disposed) return;
            _checkFailure = ex.ToUserMessage();
        }
        // The check finishes outside an event handler, so the component asks for its own
        // re-render.
        await InvokeAsync(StateHasChanged);
    }

    private async Task SaveAsync()
    {
        // Stops a second click while a save is in flight.
        if (_saving) return;
        // a refused form, checked as it stands, goes to its checks instead of saving
        if (Blocked && (Span is null || _checkedFor == Typing())) { _focusChecks = true; return; }
        // Taken before the call so a refusal's checks are only adopted if nothing changed
        // meanwhile.
        var typing = Typing();
        _saving = true;
        _problem = null;
        try
        {
            if (Ask)
            {
                // An ask carries its note, plus a weekly or a day block, whichever the form is set
                // to.
                ApptAvailabilityAskRequest ask = new() { Note = _note };
                if (_weekly && WeeklyRequest() is { } w) { ask.Act = AvailabilityAsk.Weekly; ask.Weekly = w; }
                else if (!_weekly && DayRequest() is { } d) { ask.Act = AvailabilityAsk.Day; ask.Day = d; }
                else return;
                // A problem from the server stays in the foot and the form stays open.
                if ((await Api.AskAvailabilityAsync(ask)).Problem is { } asked) { _problem = asked; return; }
                // Resets the baseline so the registry sees no unsaved edits before OnSaved runs.
                _openedAs = Typing();
                // An ask has no block result, so OnSaved gets an empty one.
                await OnSaved.InvokeAsync(new());
                return;
            }
            ApptBlockResultDto? result = null;
            if (_weekly) { if (WeeklyRequest() is { } w) result = await Api.SaveWeeklyBlockAsync(w); }
            else if (DayRequest() is { } d) result = await Api.SaveDayBlockAsync(d);
            // Null only when the times don't parse and nothing was sent.
            if (result is null) return;
            if (result.Problem is { } problem)
            {
                _problem = problem;
                // A refusal's checks replace the shown ones only when the form is unchanged since
                // the save began.
                if (result.Checks.Count > 0 && Typing() == typing) { _check = result; _checkedFor = typing; }
                return;
            }
            _openedAs = Typing();
            await OnSaved.InvokeAsync(result);
        }
        catch (Exception ex) { _problem = ex.ToUserMessage(); }
        finally { _saving = false; }
    }

    /// <summary>
    /// Cancel only raises OnBack; nothing in the form is reset.
    /// </summary>
    private Task BackAsync() => OnBack.InvokeAsync();

    /// <summary>
    /// Each flag is cleared before its await, so a failed focus is not tried again on the next
    /// render.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        try
        {
            if (_focusBox) { _focusBox = false; await _box.FocusAsync(); }
            if (_focusChecks) { _focusChecks = false; await _checks.FocusAsync(); }
        }
        catch { /* the element has gone */ }
    }

    /// <summary>
    /// Stops pending checks from writing state and ends the unsaved-edit tracking.
    /// </summary>
    public void Dispose()
    {
        _disposed = true;
        _tracked?.Dispose();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The compact layout, used as a new zone in the editor: every reason in one segment, then
        // date, times, repeats, checks and booked visits.
        if (InZone)
        {
            // Sequence numbers are fixed literals, as the renderer's diff needs, and each branch
            // uses its own range.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "azn-fw");
            builder.OpenElement(2, "span");
            builder.AddAttribute(3, "class", "abl-k");
            builder.AddAttribute(4, "id", _id + "-what");
            builder.AddContent(5, "What");
            builder.CloseElement();
            builder.OpenComponent<DsSegment>(7);
            builder.AddComponentParameter(8, "Wrap", true);
            // Available, Options and cover in one segment; nulls are dropped.
            builder.AddComponentParameter(9, "Options", ReasonOptions(new ApptBlockReasonDto?[] { AvailableOption }.Concat(Options).Append(CoverOption).OfType<ApptBlockReasonDto>()));
            builder.AddComponentParameter(10, "Value", _reasonId.ToString());
            builder.AddComponentParameter(11, "ValueChanged", EventCallback.Factory.Create<string>(this, PickReasonById));
            builder.AddComponentParameter(12, "LabelledBy", _id + "-what");
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "azn-fl");
            builder.OpenElement(16, "label");
            builder.AddAttribute(17, "class", "dfield azn-fr");
            builder.AddMarkupContent(18, "<span class=\"abl-k\">Date</span>");
            builder.OpenComponent<DsDateField<string>>(19);
            builder.AddComponentParameter(20, "Value", Iso(_date));
            builder.AddComponentParameter(21, "OnChange", EventCallback.Factory.Create<ChangeEventArgs>(this, SetDate));
            builder.CloseComponent();
            builder.CloseElement();
            builder.OpenElement(23, "span");
            builder.AddAttribute(24, "class", "azn-fr abl-fr2");
            builder.AddContent(25, Times);
            builder.CloseElement();
            // An edit can't change whether it repeats, so the repeat choice is shown locked.
            if (Editing)
            {
                builder.OpenElement(26, "span");
                builder.AddAttribute(27, "class", "dfield azn-fr");
                builder.AddMarkupContent(28, "<span class=\"abl-k\">Repeats</span>");
                builder.OpenElement(29, "span");
                builder.AddAttribute(30, "class", "dlocked");
                builder.AddContent(31, _weekly ? "Every week" : "Does not repeat");
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(32, "label");
                builder.AddAttribute(33, "class", "dfield azn-fr");
                builder.AddMarkupContent(34, "<span class=\"abl-k\">Repeats</span>");
                builder.OpenElement(35, "select");
                builder.AddAttribute(36, "value", _weekly ? "w1" : "none");
                builder.AddAttribute(37, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, SetRepeats));
                builder.OpenElement(38, "option");
                builder.AddAttribute(39, "value", "none");
                builder.AddContent(40, "Does not repeat");
                builder.CloseElement();
                builder.OpenElement(42, "option");
                builder.AddAttribute(43, "value", "w1");
                builder.AddContent(44, "Every week");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            // Weekday picks appear only for weekly blocks.
            if (_weekly)
            {
                builder.OpenElement(45, "div");
                builder.AddAttribute(46, "class", "azn-fr");
                builder.AddAttribute(47, "data-wide", "1");
                builder.OpenElement(48, "span");
                builder.AddAttribute(49, "class", "abl-k");
                builder.AddAttribute(50, "id", _id + "-on");
                builder.AddContent(51, "On");
                builder.CloseElement();
                builder.AddContent(53, Weekdays);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(55, "div");
            builder.AddAttribute(56, "class", "abl-sec");
            builder.AddMarkupContent(57, "<div class=\"abl-sh\"><h3 class=\"abl-st\">Checks</h3></div>");
            builder.AddContent(58, Checks);
            builder.AddContent(60, Replaced);
            builder.CloseElement();

            // Visits from the last check that the block would sit over; WithDay marks them with
            // their day when weekly.
            builder.OpenComponent<AvailabilityVisits>(62);
            builder.AddComponentParameter(63, "Head", "Booked over it");
            builder.AddComponentParameter(64, "Visits", CheckVisits);
            builder.AddComponentParameter(65, "WithDay", _weekly);
            builder.CloseComponent();
        }
        else
        {
            // The full form. Its box is captured as _box, the element OnAfterRenderAsync focuses
            // on open.
            builder.OpenElement(66, "div");
            builder.AddAttribute(67, "class", "abl-frm");
            builder.AddAttribute(68, "tabindex", "-1");
            builder.AddAttribute(69, "role", "group");
            builder.AddAttribute(70, "aria-labelledby", _id + "-title");
            builder.AddElementReferenceCapture(71, element => _box = element);
            builder.OpenElement(72, "h3");
            builder.AddAttribute(73, "class", "abl-frt");
            builder.AddAttribute(74, "id", _id + "-title");
            builder.AddContent(75, Title);
            builder.CloseElement();
            builder.OpenComponent<DsRecordId>(77);
            builder.AddComponentParameter(78, "Kind", "Availability block");
            // Shows an absence key without its first character, and nothing for other keys.
            builder.AddComponentParameter(79, "Id", AvailabilityKeys.IsAbsence(EditKey) ? EditKey![1..] : null);
            builder.CloseComponent();
            builder.OpenComponent<DsRecordId>(81);
            builder.AddComponentParameter(82, "Kind", "Weekly availability block");
            // Shows the series id when the key names a series.
            builder.AddComponentParameter(83, "Id", AvailabilityKeys.SeriesOf(EditKey));
            builder.CloseComponent();

            // The can/cannot choice appears only when the centre has an available reason.
            if (AvailableOption is { } available)
            {
                builder.OpenElement(84, "div");
                builder.AddAttribute(85, "class", "abl-fr");
                builder.OpenElement(86, "span");
                builder.AddAttribute(87, "class", "abl-k");
                builder.AddAttribute(88, "id", _id + "-kind");
                builder.AddContent(89, "What");
                builder.CloseElement();
                builder.OpenComponent<DsSegment>(91);
                builder.AddComponentParameter(92, "Fill", true);
                builder.AddComponentParameter(93, "Options", KindOptions);
                // "Cannot" takes PickCannot, which keeps the current reason unless the form was on
                // can-work.
                builder.AddComponentParameter(94, "Value", CanWork ? "can" : "cannot");
                builder.AddComponentParameter(95, "LabelledBy", _id + "-kind");
                builder.AddComponentParameter(96, "ValueChanged", EventCallback.Factory.Create<string>(this, v =>
                {
                    if (v == "can") PickReason(available);
                    else PickCannot();
                }));
                builder.CloseComponent();
                builder.CloseElement();
            }

            // The reason choice is hidden while the form is on can-work.
            if (!CanWork)
            {
                builder.OpenElement(97, "div");
                builder.AddAttribute(98, "class", "abl-fr");
                builder.OpenElement(99, "span");
                builder.AddAttribute(100, "class", "abl-k");
                builder.AddAttribute(101, "id", _id + "-what");
                // Without the can/cannot row this row is the only "What" choice.
                builder.AddContent(102, AvailableOption is null ? "What" : "Reason");
                builder.CloseElement();
                builder.OpenComponent<DsSegment>(104);
                builder.AddComponentParameter(105, "Wrap", true);
                builder.AddComponentParameter(106, "Options", ReasonOptions(Options));
                builder.AddComponentParameter(107, "Value", ShownReasonId.ToString());
                builder.AddComponentParameter(108, "ValueChanged", EventCallback.Factory.Create<string>(this, PickReasonById));
                builder.AddComponentParameter(109, "LabelledBy", _id + "-what");
                builder.CloseComponent();
                builder.CloseElement();
                // The cover checkbox needs a cover reason in the centre and a current reason that
                // is Unavailable or cover.
                if (CoverOption is not null && (Covering || Reason?.Zone == AbsenceZone.Unavailable))
                {
                    builder.OpenComponent<DsInputCheckbox>(110);
                    builder.AddComponentParameter(111, "Label", "I could cover if needed");
                    builder.AddComponentParameter(112, "Checked", Covering);
                    builder.AddComponentParameter(113, "CheckedChanged", EventCallback.Factory.Create<bool>(this, SetCovering));
                    builder.CloseComponent();
                }
            }

            builder.OpenElement(114, "div");
            builder.AddAttribute(115, "class", "abl-fr");
            builder.OpenElement(116, "span");
            builder.AddAttribute(117, "class", "abl-k");
            builder.AddAttribute(118, "id", _id + "-rep");
            builder.AddContent(119, "Repeats");
            builder.CloseElement();
            if (Editing)
            {
                builder.OpenElement(120, "span");
                builder.AddAttribute(121, "class", "dlocked");
                // A locked weekly edit describes its interval through RepeatsWord.
                builder.AddContent(122, _weekly ? AvailabilityWords.RepeatsWord(_interval) : "One day");
                builder.CloseElement();
            }
            else
            {
                builder.OpenComponent<DsSegment>(123);
                builder.AddComponentParameter(124, "Wrap", true);
                builder.AddComponentParameter(125, "Options", RepeatOptions);
                builder.AddComponentParameter(126, "Value", _weekly ? "weekly" : "once");
                builder.AddComponentParameter(127, "ValueChanged", EventCallback.Factory.Create<string>(this, v => SetWeekly(v == "weekly")));
                builder.AddComponentParameter(128, "LabelledBy", _id + "-rep");
                builder.CloseComponent();
            }
            builder.CloseElement();

            if (_weekly)
            {
                builder.OpenElement(129, "div");
                builder.AddAttribute(130, "class", "abl-fr");
                builder.OpenElement(131, "span");
                builder.AddAttribute(132, "class", "abl-k");
                builder.AddAttribute(133, "id", _id + "-on");
                builder.AddContent(134, "On");
                builder.CloseElement();
                builder.AddContent(136, Weekdays);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(137, "label");
                builder.AddAttribute(138, "class", "dfield abl-fr");
                builder.AddMarkupContent(139, "<span class=\"abl-k\">Date</span>");
                builder.OpenComponent<DsDateField<string>>(140);
                builder.AddComponentParameter(141, "Value", Iso(_date));
                builder.AddComponentParameter(142, "OnChange", EventCallback.Factory.Create<ChangeEventArgs>(this, SetDate));
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.OpenElement(143, "span");
            builder.AddAttribute(144, "class", "abl-fr2");
            builder.AddContent(145, Times);
            builder.CloseElement();
            builder.AddContent(147, Checks);
            builder.AddContent(149, Replaced);
            builder.OpenComponent<AvailabilityVisits>(151);
            builder.AddComponentParameter(152, "Head", "Booked over it");
            builder.AddComponentParameter(153, "Visits", CheckVisits);
            builder.AddComponentParameter(154, "WithDay", _weekly);
            builder.AddComponentParameter(155, "Compact", true);
            builder.CloseComponent();
            builder.CloseElement();
        }

        // With a section given, the foot renders in that outlet elsewhere on the page; otherwise
        // it renders below the form.
        if (FootSection is not null)
        {
            builder.OpenComponent<SectionContent>(156);
            builder.AddComponentParameter(157, "SectionId", FootSection);
            // Wraps Foot in a fragment, because SectionContent takes its content as ChildContent.
            builder.AddComponentParameter(158, "ChildContent", (RenderFragment)(foot => foot.AddContent(159, Foot)));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(160, "div");
            builder.AddAttribute(161, "class", "dfoot");
            builder.AddContent(162, Foot);
            builder.CloseElement();
        }

        // The head goes out only in the zone layout, and only when a head section is given.
        if (InZone && HeadSection is not null)
        {
            builder.OpenComponent<SectionContent>(163);
            builder.AddComponentParameter(164, "SectionId", HeadSection);
            builder.AddComponentParameter(165, "ChildContent", (RenderFragment)(head =>
            {
                head.OpenElement(166, "span");
                head.AddAttribute(167, "class", "dhead-k");
                // The zone word falls back to Unavailable when no reason is picked.
                head.AddContent(168, "New zone · " + AvailabilityWords.ZoneWord(Reason?.Zone ?? AbsenceZone.Unavailable));
                head.CloseElement();
                head.OpenElement(170, "span");
                head.AddAttribute(171, "class", "dhead-n");
                head.AddContent(172, Availability?.Name ?? "");
                head.CloseElement();
                head.OpenElement(174, "span");
                head.AddAttribute(175, "class", "dhead-s");
                head.AddContent(176, ZoneSub);
                head.CloseElement();
            }));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// A multi-select segment; its Values come from DaysOn, and DayToggled works out the single day
    /// that changed.
    /// </summary>
    private RenderFragment Weekdays => builder =>
    {
        builder.OpenComponent<DsSegment>(177);
        builder.AddComponentParameter(178, "Multi", true);
        builder.AddComponentParameter(179, "Fill", true);
        builder.AddComponentParameter(180, "Options", WeekOptions);
        builder.AddComponentParameter(181, "Values", (IReadOnlySet<string>)DaysOn);
        builder.AddComponentParameter(182, "ValuesChanged", EventCallback.Factory.Create<IReadOnlySet<string>>(this, DayToggled));
        builder.AddComponentParameter(183, "LabelledBy", _id + "-on");
        builder.CloseComponent();
    };

    /// <summary>
    /// Two free-text time fields: oninput stores and checks on each keystroke, onchange tidies the
    /// text once it is committed.
    /// </summary>
    private RenderFragment Times => builder =>
    {
        builder.OpenElement(185, "label");
        builder.AddAttribute(186, "class", "dfield abl-fr");
        builder.AddMarkupContent(187, "<span class=\"abl-k\">Start</span>");
        builder.OpenElement(188, "input");
        builder.AddAttribute(189, "type", "text");
        builder.AddAttribute(190, "inputmode", "text");
        builder.AddAttribute(191, "autocomplete", "off");
        builder.AddAttribute(192, "spellcheck", "false");
        builder.AddAttribute(193, "value", _startText);
        builder.AddAttribute(194, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, TypeStart));
        builder.AddAttribute(195, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, TidyStart));
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(197, "label");
        builder.AddAttribute(198, "class", "dfield abl-fr");
        builder.AddMarkupContent(199, "<span class=\"abl-k\">End</span>");
        builder.OpenElement(200, "input");
        builder.AddAttribute(201, "type", "text");
        builder.AddAttribute(202, "inputmode", "text");
        builder.AddAttribute(203, "autocomplete", "off");
        builder.AddAttribute(204, "spellcheck", "false");
        builder.AddAttribute(205, "value", _endText);
        builder.AddAttribute(206, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, TypeEnd));
        builder.AddAttribute(207, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, TidyEnd));
        builder.CloseElement();
        builder.CloseElement();
    };

    /// <summary>
    /// Captured as _checks so a refused save can move focus here; aria-live lets screen readers
    /// hear new verdicts.
    /// </summary>
    private RenderFragment Checks => builder =>
    {
        builder.OpenElement(209, "div");
        builder.AddAttribute(210, "class", "abl-chk");
        builder.AddAttribute(211, "tabindex", "-1");
        builder.AddAttribute(212, "aria-live", "polite");
        builder.AddElementReferenceCapture(213, element => _checks = element);
        // Times that don't parse replace the server's checks with one Fix line.
        if (Span is null)
        {
            builder.OpenElement(214, "span");
            builder.AddAttribute(215, "class", "abl-ck");
            builder.AddAttribute(216, "data-t", "error");
            builder.AddMarkupContent(217, "<span>✕ Fix</span>");
            builder.OpenElement(218, "span");
            builder.AddContent(219, "End must be after the start, on the quarter hour.");
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            // One line per check, with its mark and tone from AvailabilityWords.CheckMark.
            foreach (var check in _check?.Checks ?? new List<ApptCheckDto>())
            {
                var (mark, tone) = AvailabilityWords.CheckMark(check.Level);
                builder.OpenElement(220, "span");
                builder.AddAttribute(221, "class", "abl-ck");
                builder.AddAttribute(222, "data-t", tone);
                builder.OpenElement(223, "span");
                builder.AddContent(224, mark + " " + check.Label);
                builder.CloseElement();
                builder.OpenElement(225, "span");
                builder.AddContent(226, check.Text);
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        // A problem the server sent with its check answer, shown after the checks.
        if (_check?.Problem is { } problem)
        {
            builder.OpenElement(227, "span");
            builder.AddAttribute(228, "class", "abl-ck");
            builder.AddAttribute(229, "data-t", "error");
            builder.AddMarkupContent(230, "<span>✕ Fix</span>");
            builder.OpenElement(231, "span");
            builder.AddContent(232, problem);
            builder.CloseElement();
            builder.CloseElement();
        }
        // A failed check call shows as a warning, not a Fix.
        if (_checkFailure is { } failure)
        {
            builder.OpenElement(233, "span");
            builder.AddAttribute(234, "class", "abl-ck");
            builder.AddAttribute(235, "data-t", "warn");
            builder.AddMarkupContent(236, "<span>! Check</span>");
            builder.OpenElement(237, "span");
            builder.AddContent(238, failure);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
    };

    /// <summary>
    /// Lists what a weekly edit replaces; empty for new blocks and one-day edits.
    /// </summary>
    private RenderFragment Replaced => builder =>
    {
        if (Editing && _weekly)
        {
            foreach (var line in _replaces)
            {
                builder.OpenElement(239, "p");
                builder.AddAttribute(240, "class", "abl-k abl-repl");
                builder.AddAttribute(241, "data-w", "1");
                builder.AddContent(242, line);
                builder.CloseElement();
            }
        }
    };

    /// <summary>
    /// The problem line, then the note, Cancel and Save.
    /// </summary>
    private RenderFragment Foot => builder =>
    {
        if (_problem is { } problem)
        {
            builder.OpenElement(243, "div");
            builder.AddAttribute(244, "class", "derr");
            builder.AddAttribute(245, "role", "alert");
            builder.AddContent(246, problem);
            builder.CloseElement();
        }
        builder.OpenElement(247, "div");
        builder.AddAttribute(248, "class", "dfoot-row");
        builder.OpenElement(249, "span");
        builder.AddAttribute(250, "class", "dstat");
        builder.AddContent(251, FootNote);
        builder.CloseElement();
        builder.OpenElement(253, "button");
        builder.AddAttribute(254, "type", "button");
        builder.AddAttribute(255, "class", "dcancel");
        builder.AddAttribute(256, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, BackAsync));
        builder.AddContent(257, "Cancel");
        builder.CloseElement();
        builder.OpenElement(259, "button");
        builder.AddAttribute(260, "type", "button");
        // A refused form gets the quieter style but stays clickable, so a click can send focus to
        // the checks.
        builder.AddAttribute(261, "class", Blocked ? "dcancel" : "dsave");
        builder.AddAttribute(262, "data-key", "save");
        // Disabled only while a save is in flight.
        builder.AddAttribute(263, "disabled", _saving);
        builder.AddAttribute(264, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
        builder.AddContent(265, SaveLabel);
        builder.CloseElement();
        builder.CloseElement();
    };
}
