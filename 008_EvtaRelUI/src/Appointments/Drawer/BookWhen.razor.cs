using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using Raldalio.Core.Roster;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Appointments.Drawer;

/// <summary>
/// When the appointment starts and ends: the day, the start and end times, the holiday and
/// leave decisions, the travel of the workers running it and the checks on its timing.
/// </summary>
public partial class BookWhen : ComponentBase, IAsyncDisposable
{
    private ElementReference _root;
    private KeyboardLanding? _landing;

    [Inject] private IJSRuntime Js { get; set; } = default!;

    [Parameter, EditorRequired] public ApptBookRequest Booking { get; set; } = default!;
    [Parameter] public ApptBookCheckDto? Check { get; set; }
    [Parameter] public ApptSettingsDto? Settings { get; set; }
    [Parameter] public bool IsNew { get; set; }
    [Parameter] public EventCallback OnChanged { get; set; }

    /// <summary>
    /// The booking may repeat, so its repeats are offered even when it is not new.
    /// </summary>
    [Parameter] public bool MayRepeat { get; set; }

    /// <summary>
    /// The type already chosen, which governs whether it can repeat at all. Where it cannot,
    /// the part about repeating says so rather than offer a toggle that would refuse.
    /// </summary>
    [Parameter] public ApptKindDto? Kind { get; set; }

    /// <summary>
    /// Offer a one-off test shift for checking the clocks and a device end to end: minute
    /// steps, the roster's rules waived.
    /// </summary>
    [Parameter] public bool OffersTest { get; set; }

    /// <summary>What a shift on a public holiday is: worked, taken as holiday, or undecided.</summary>
    private static readonly (HolidayDecision? Key, string Word)[] HolidayChoices =
    {
        (HolidayDecision.Worked, "Worked"),
        (HolidayDecision.Taken, "Taken"),
        (null, "Decide later"),
    };

    /// <summary>What leave does with a shift taken during it.</summary>
    private static readonly (bool Works, string Word)[] LeaveChoices =
    {
        (true, "Works this during leave"),
        (false, "The leave takes it"),
    };

    /// <summary>The holiday choices, as a segment offers them.</summary>
    private static readonly DsSegment.Option[] HolidayOptions = HolidayChoices
        .Select(c => new DsSegment.Option(HolidayKey(c.Key), c.Word)).ToArray();

    /// <summary>
    /// The keys "worked" and "taken" must match the values the markup compares against in
    /// DuringLeaveAsync and the segment's Value.
    /// </summary>
    private static readonly DsSegment.Option[] LeaveOptions = LeaveChoices
        .Select(c => new DsSegment.Option(c.Works ? "worked" : "taken", c.Word)).ToArray();

    /// <summary>A decision's control value, "later" meaning none yet.</summary>
    private static string HolidayKey(HolidayDecision? decision) => decision?.ToString() ?? "later";

    /// <summary>Record whether the leave takes the shift or the shift is worked in it.</summary>
    private async Task DuringLeaveAsync(bool works)
    {
        // Choosing the option already set raises no change, so the parent does not recheck an
        // unchanged booking.
        if (Booking.WorksDuringLeave == works) return;
        Booking.WorksDuringLeave = works;
        await OnChanged.InvokeAsync();
    }

    /// <summary>Record whether a shift on a public holiday is worked or taken as holiday.</summary>
    private async Task HolidayAsync(HolidayDecision? decision)
    {
        // The same applies here: the segment can report the current value, and that should not
        // count as an edit.
        if (Booking.Holiday == decision) return;
        Booking.Holiday = decision;
        await OnChanged.InvokeAsync();
    }

    /// <summary>
    /// How far a start moves: the settings' step, or five minutes — unless this is a test
    /// shift, which goes on a minute.
    /// </summary>
    private int StartStep =>
        Booking.TestShift ? 1 : Settings is { StartStepMinutes: > 0 } ? Settings.StartStepMinutes : 5;

    /// <summary>How far a length moves — the settings' step or a quarter of an hour, or a minute on a test shift.</summary>
    private int LengthStep =>
        Booking.TestShift ? 1 : Settings is { DurationStepMinutes: > 0 } ? Settings.DurationStepMinutes : 15;

    /// <summary>
    /// The end times listed, which is the length field's alternative to the arrow keys.
    /// </summary>
    private (DateTime From, DateTime To) Range =>
        DrawerTimes.EndRange(Booking.Start, Kind is null ? null : BookingRules.IsOvernightKind(Kind.Category), LengthStep);

    /// <summary>
    /// The first day the booking spans, which the checks shown here belong to.
    /// </summary>
    private DateTime FirstDate => Check?.Start.Date ?? Booking.Start.Date;

    /// <summary>
    /// Each move of the workers running this booking, with the worker it belongs to, which
    /// only a multi-worker booking shows.
    /// </summary>
    private IEnumerable<(string Who, ApptTravelRowDto Row)> TravelRows
    {
        get
        {
            // Only staff with a worker assigned count. An empty slot has no travel to show.
            var staffed = Booking.Staff.Where(s => s.WorkerId.HasValue).Select(s => s.WorkerId!.Value).ToList();
            // With no check yet there is no travel, so nothing is yielded rather than failing on a
            // null.
            foreach (var w in Check?.Workers.Where(w => staffed.Contains(w.WorkerId)) ?? [])
                foreach (var r in w.Travel)
                    yield return ((staffed.Count > 1 ? DrawerSearch.First(w.Name) + " · " : ""), r);
        }
    }

    /// <summary>
    /// The checks that belong to the booking's first day.
    /// </summary>
    private IEnumerable<ApptCheckDto> WhenChecks =>
        Check?.Checks.Where(c => DrawerChecks.InWhen(c, FirstDate)) ?? [];

    /// <summary>
    /// A Fix when a route blocks; otherwise the checks' own tag, or a Check when a route
    /// warns.
    /// </summary>
    private (string Word, string Tone)? Tag
    {
        get
        {
            var travel = TravelRows.Select(r => r.Row).ToList();
            // A blocking route outranks every other tag, including the checks' own, so it is
            // tested before them.
            if (travel.Any(r => r.Level == ApptCheckLevel.Block)) return ("Fix", "err");
            return DrawerChecks.Tag(WhenChecks)
                   ?? (travel.Any(r => r.Level == ApptCheckLevel.Warn) ? ("Check", "warn") : null);
        }
    }

    /// <summary>
    /// Moving the start carries the length with it. Length is what the booking needs and
    /// where it ends follows from it, which is what a manager means when they move a shift a
    /// couple of hours later.
    /// </summary>
    private async Task StartAsync(DateTime value)
    {
        (Booking.Start, Booking.End) = DrawerTimes.MoveStart(Booking.Start, Booking.End, value);
        // The parent is told after both ends have moved together, so it never rechecks a
        // half-moved booking.
        await OnChanged.InvokeAsync();
    }

    /// <summary>
    /// A test shift for checking the clocks and the device end to end, starting in a minute.
    /// </summary>
    private async Task TestShiftAsync()
    {
        // The flag is set before the times so that the minute steps in StartStep and LengthStep
        // apply from the next render.
        Booking.TestShift = true;
        (Booking.Start, Booking.End) = DrawerTimes.TestShift(NzClock.Now);
        await OnChanged.InvokeAsync();
    }

    /// <summary>Changing the length moves the end and holds the start.</summary>
    private async Task EndAsync(DateTime value)
    {
        // Only the end moves, so the start and the length shown from it follow what was picked.
        Booking.End = value;
        await OnChanged.InvokeAsync();
    }

    /// <summary>The one-click day step, keeping the same times of day.</summary>
    private Task DayAsync(int days) => ToDayAsync(Booking.Start.Date.AddDays(days));

    /// <summary>
    /// The day as typed or picked. A native date input reports an incomplete date as blank, so
    /// an unparsed value is simply not a date yet, which is why parsing rather than converting.
    /// </summary>
    private Task DateAsync(ChangeEventArgs e) =>
        DateTime.TryParseExact(e.Value?.ToString(), "yyyy-MM-dd",
                System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.None, out var day)
            ? ToDayAsync(day)
            : Task.CompletedTask;

    /// <summary>
    /// Move the booking to a day, keeping its start and end times.
    /// </summary>
    private async Task ToDayAsync(DateTime day)
    {
        // Picking the day already shown changes nothing. Returning here spares the parent a change
        // it would recheck for no reason.
        if (day.Date == Booking.Start.Date) return;
        (Booking.Start, Booking.End) = DrawerTimes.MoveToDay(Booking.Start, Booking.End, day);
        // Raised only after both start and end are set, so the length never appears changed
        // partway.
        await OnChanged.InvokeAsync();
    }

    /// <summary>
    /// Apply a fix and send the keyboard to the values it changed: the start first when it
    /// moved the start, otherwise the end.
    /// </summary>
    private async Task FixAsync(ApptCheckFixDto fix)
    {
        // Each side is applied only when the fix carries it. A fix that sets just the end keeps
        // the current start.
        if (fix.Start is { } start) Booking.Start = start;
        if (fix.End is { } end) Booking.End = end;
        // Created on the first fix only, so a section that never applies a fix never touches the
        // JS runtime.
        _landing ??= new KeyboardLanding(Js);
        // Land on the end first when the fix left the start alone, since only the end can have
        // changed. A fix that moved the start lands on the start first. The remaining selectors
        // are the fallbacks in order.
        _landing.On(fix.Start is null
            ? new[] { "[data-wh=\"e\"]", "[data-wh=\"sh\"]", ".abk-tpo" }
            : new[] { "[data-wh=\"sh\"]", "[data-wh=\"e\"]", ".abk-tpo" });
        await OnChanged.InvokeAsync();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The landing waits until after the render, because the fields the fix changed exist in
        // their new state only once the booking has re-rendered.
        if (_landing is { Waiting: true } landing) await landing.LandAsync(_root);
    }

    public async ValueTask DisposeAsync()
    {
        // A landing exists only after a fix has been applied, so there may be nothing to dispose.
        if (_landing != null) await _landing.DisposeAsync();
    }
}
