/*
 * Draws and runs the form that books a pool car, or moves an existing booking, as a Blazor
 * component with a hand-written render tree. OnInitialized seeds the times, office, purpose and
 * car from the booking being moved, or from the frame's picked time and car. The setters keep
 * start and end in step: they shift both ends together, snap the start, and pass each new end
 * through KeepEndAfter. Every render recomputes the cars free for the whole time at the chosen
 * office, and the picked card falls back to the first free car. BookAsync builds one
 * BookCarRequest and either changes the framed booking or books a new one through RunAsync. Once
 * that write has produced a message in Said, only that message and a Done button are drawn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Property;
using Raldalio.Client.Appointments;
using Raldalio.Core.Time;
using EvtaRel.UI.Appointments.Drawer;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using static Raldalio.Client.Property.PropertyBookingRules;

namespace EvtaRel.UI.Property.Flows;

// Book or move a pool car. Two times and what the booking is for, then the
// cars that are free for the WHOLE time.
//
// Repeat is staged here and committed with the booking.
public class BookFlow : PropFlowBase
{
    /// <summary>
    /// Staged repeat request; BookRepeats edits it through RepeatHolder, and only its Recurrence
    /// reaches the write, and only while Repeats holds.
    /// </summary>
    private readonly ApptBookRequest _repeat = new();
    private string _purpose = "";
    private DateTime _start;
    private DateTime _end;
    /// <summary>
    /// The office whose cars Free lists; SetOffice replaces it and clears the car choice.
    /// </summary>
    private int _officeId;
    /// <summary>
    /// The preferred car; when it is null or not free for the current time, Picked falls back to
    /// the first free car.
    /// </summary>
    private int? _carId;
    /// <summary>
    /// Whether a move also carries the later repeats along; BookAsync ignores it on a new booking.
    /// </summary>
    private bool _andLater;

    // The booking this flow moves.
    private PropertyBookingDto Editing =>
        Frame.Booking is { } id ? Ctx.Bookings.FirstOrDefault(b => b.Id == id) : null;
    /// <summary>
    /// New only when the frame names no booking; a named booking missing from Ctx.Bookings leaves
    /// Editing null but still counts as a move.
    /// </summary>
    private bool IsNew => Frame.Booking is null;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Once the write has been made, only its outcome and a way out remain.
        if (Said is { } said)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "pf-body");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "pf-note");
            builder.AddAttribute(4, "data-tone", "warn");
            builder.AddAttribute(5, "role", "status");
            builder.AddContent(6, said);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "dfoot");
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "dfoot-row");
            builder.OpenElement(11, "button");
            builder.AddAttribute(12, "type", "button");
            builder.AddAttribute(13, "class", "dsave");
            builder.AddAttribute(14, "data-key", "save");
            // Done finishes through Ctx.DoneAsync, not Cancel, because the write has already been
            // made.
            builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Ctx.DoneAsync));
            builder.AddContent(16, "Done");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            return;
        }

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "pf-body");

        // When: the day, then start and end.
        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "pf-fld");
        builder.AddMarkupContent(24, "<span class=\"pf-lbl\">When</span>");
        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "abk-whd");
        builder.OpenElement(27, "button");
        builder.AddAttribute(28, "type", "button");
        builder.AddAttribute(29, "class", "abk-ib");
        builder.AddAttribute(30, "aria-label", "Previous day");
        builder.AddAttribute(31, "title", "Previous day");
        // Stops the step back at today; ToDay clamps to today as well, so a stale click cannot go
        // earlier.
        builder.AddAttribute(32, "disabled", Start.Date <= Ctx.Today);
        builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToDay(Start.Date.AddDays(-1))));
        builder.AddMarkupContent(34, "‹");
        builder.CloseElement();
        builder.OpenElement(35, "b");
        builder.AddContent(36, DrawerTimes.LongDate(Start));
        builder.CloseElement();
        builder.OpenElement(37, "button");
        builder.AddAttribute(38, "type", "button");
        builder.AddAttribute(39, "class", "abk-ib");
        builder.AddAttribute(40, "aria-label", "Next day");
        builder.AddAttribute(41, "title", "Next day");
        // LastDay is counted from Ctx.Today by PropertyBookingRules, so the forward step stops
        // there.
        builder.AddAttribute(42, "disabled", Start.Date >= LastDay);
        builder.AddAttribute(43, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToDay(Start.Date.AddDays(1))));
        builder.AddMarkupContent(44, "›");
        builder.CloseElement();
        builder.OpenComponent<DsDateField<string>>(45);
        builder.AddComponentParameter(46, "Class", "abk-in abk-date");
        builder.AddComponentParameter(47, "aria-label", "Go to a date");
        builder.AddComponentParameter(48, "Title", "Go to a date");
        builder.AddComponentParameter(49, "Min", DateValue(Ctx.Today));
        builder.AddComponentParameter(50, "Max", DateValue(LastDay));
        builder.AddComponentParameter(51, "Value", DateValue(Start));
        // A picked date goes through ToDay, which clamps it to today through LastDay and moves
        // both ends by the same whole days.
        builder.AddComponentParameter(52, "OnChange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => ToDay(ParseDate(e.Value, Start.Date))));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(53, "div");
        builder.AddAttribute(54, "class", "abk-wht");
        builder.OpenComponent<TimeField>(55);
        builder.AddComponentParameter(56, "Label", "Start");
        builder.AddComponentParameter(57, "StepMinutes", 30);
        builder.AddComponentParameter(58, "ListStepMinutes", 30);
        // Start choices are limited to the day's FirstStart through LastStart.
        builder.AddComponentParameter(59, "DayFrom", (TimeSpan?)FirstStart);
        builder.AddComponentParameter(60, "DayTo", (TimeSpan?)LastStart);
        builder.AddComponentParameter(61, "Value", Start);
        builder.AddComponentParameter(62, "ValueChanged", EventCallback.Factory.Create<DateTime>(this, SetStart));
        builder.CloseComponent();
        builder.AddMarkupContent(63, "<span class=\"abk-arr\" aria-hidden=\"true\">→</span>");
        builder.OpenComponent<TimeField>(64);
        builder.AddComponentParameter(65, "Label", "End");
        builder.AddComponentParameter(66, "StepMinutes", 30);
        builder.AddComponentParameter(67, "ListStepMinutes", 30);
        builder.AddComponentParameter(68, "Value", End);
        builder.AddComponentParameter(69, "ValueChanged", EventCallback.Factory.Create<DateTime>(this, SetEnd));
        // The end list's range is recomputed from Start and the end's day on each render, so it
        // follows every change to either.
        builder.AddComponentParameter(70, "ListFrom", (DateTime?)EndRange.Item1);
        builder.AddComponentParameter(71, "ListTo", (DateTime?)EndRange.Item2);
        builder.AddComponentParameter(72, "ShowDuration", true);
        builder.AddComponentParameter(73, "LengthFrom", (DateTime?)Start);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(74, "span");
        builder.AddAttribute(75, "class", "pf-k");
        builder.AddAttribute(76, "role", "status");
        // The length label is recomputed from Start and End on each render.
        builder.AddContent(77, Raldalio.Core.Property.PropertyRules.Length(Start, End));
        builder.CloseElement();
        builder.CloseElement();

        // The day the booking ends on.
        builder.OpenElement(78, "div");
        builder.AddAttribute(79, "class", "pf-fld");
        builder.AddMarkupContent(80, "<span class=\"pf-lbl\" id=\"pf-book-ends\">Ends on <i>· the same day unless it runs longer</i></span>");
        builder.OpenComponent<DsDateField<string>>(81);
        builder.AddComponentParameter(82, "Class", "pf-inp");
        builder.AddComponentParameter(83, "aria-labelledby", "pf-book-ends");
        // The end day cannot be set before the start day here, and SetEndDay clamps to the same
        // range.
        builder.AddComponentParameter(84, "Min", DateValue(Start));
        builder.AddComponentParameter(85, "Max", DateValue(LastDay));
        builder.AddComponentParameter(86, "Value", DateValue(End));
        builder.AddComponentParameter(87, "OnChange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetEndDay(ParseDate(e.Value, End.Date))));
        builder.CloseComponent();
        builder.CloseElement();

        // A new booking may repeat; a moved one may carry later repeats along.
        if (IsNew)
        {
            builder.OpenElement(88, "div");
            builder.AddAttribute(89, "class", "pf-fld");
            // The repeat picker is offered only when MayRepeat accepts the current times;
            // otherwise a note says a booking over more than one day does not repeat.
            if (Raldalio.Core.Property.PropertyRepeatRules.MayRepeat(Start, End))
            {
                builder.OpenComponent<BookRepeats>(90);
                // RepeatHolder stamps the current Start into the staged request before handing it
                // over, so the picker always counts from the shown day.
                builder.AddComponentParameter(91, "Booking", RepeatHolder);
                builder.AddComponentParameter(92, "IsNew", true);
                builder.AddComponentParameter(93, "Noun", "booking");
                // Re-rendering after each picker change keeps the dates line and the foot button's
                // date count current.
                builder.AddComponentParameter(94, "OnChanged", EventCallback.Factory.Create(this, StateHasChanged));
                builder.CloseComponent();
                if (_repeat.Recurrence is { } rule)
                {
                    builder.OpenElement(95, "span");
                    builder.AddAttribute(96, "class", "pf-k");
                    // The second argument is true when the rule has neither an end date nor a
                    // count, so the line describes an open-ended repeat.
                    builder.AddContent(97, Raldalio.Core.Property.PropertyRepeatRules.MakesLine(RepeatDays, rule.EndDate is null && rule.Count is null));
                    builder.AddContent(98, " A date your car is taken gets another free car, or is skipped.");
                    builder.CloseElement();
                }
            }
            else
            {
                builder.AddMarkupContent(99, "<span class=\"pf-lbl\">Repeats</span>");
                builder.OpenElement(100, "span");
                builder.AddAttribute(101, "class", "pf-k");
                builder.AddContent(102, "A booking that runs over more than one day does not repeat.");
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        else if (Editing?.RepeatWords is { } words)
        {
            // Shown only when moving a booking whose RepeatWords is set, that is, one that belongs
            // to a repeat.
            builder.OpenElement(103, "div");
            builder.AddAttribute(104, "class", "pf-fld");
            builder.OpenElement(105, "span");
            builder.AddAttribute(106, "class", "pf-lbl");
            builder.AddAttribute(107, "id", "pf-book-later");
            builder.AddContent(108, "Change ");
            builder.OpenElement(109, "i");
            builder.AddMarkupContent(110, "· ");
            builder.AddContent(111, words);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenComponent<DsSegment>(112);
            builder.AddComponentParameter(113, "Options", (IReadOnlyList<DsSegment.Option>)LaterOptions);
            builder.AddComponentParameter(114, "Value", _andLater ? "later" : "this");
            // The option keys must match LaterOptions: "later" turns the carry-along on, any other
            // key turns it off.
            builder.AddComponentParameter(115, "ValueChanged", EventCallback.Factory.Create<string>(this, v => _andLater = v == "later"));
            builder.AddComponentParameter(116, "LabelledBy", "pf-book-later");
            builder.CloseComponent();
            if (_andLater)
            {
                builder.AddMarkupContent(117, "<span class=\"pf-k\">Every later booking in the repeat takes these times, on its own day, with this car where it is free.</span>");
            }
            builder.CloseElement();
        }

        // Where the car is picked up.
        builder.OpenElement(118, "label");
        builder.AddAttribute(119, "class", "pf-fld");
        builder.AddMarkupContent(120, "<span class=\"pf-lbl\">Pick up at</span>");
        builder.OpenElement(121, "select");
        builder.AddAttribute(122, "class", "pf-inp");
        // The select shows _officeId; SetOffice writes the user's choice back.
        builder.AddAttribute(123, "value", _officeId);
        builder.AddAttribute(124, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, SetOffice));
        // Option values are office ids, which SetOffice parses back to an int.
        foreach (var office in Index.Offices)
        {
            builder.OpenElement(125, "option");
            builder.AddAttribute(126, "value", office.Id);
            builder.AddContent(127, office.Name);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        // What the car is for.
        builder.OpenElement(128, "label");
        builder.AddAttribute(129, "class", "pf-fld");
        builder.AddMarkupContent(130, "<span class=\"pf-lbl\">Purpose</span>");
        builder.OpenElement(131, "textarea");
        builder.AddAttribute(132, "class", "pf-inp pf-tall");
        builder.AddAttribute(133, "rows", "3");
        builder.AddAttribute(134, "aria-required", "true");
        builder.AddAttribute(135, "placeholder", "For example, supporting a client in Glenfield, then the pharmacy");
        builder.AddAttribute(136, "value", BindConverter.FormatValue(_purpose));
        // The binder updates _purpose on every keystroke, so CanBook, Missing and the grammar
        // check follow the typing.
        builder.AddAttribute(137, "oninput", EventCallback.Factory.CreateBinder(this, new Action<string>(value => _purpose = value), _purpose));
        // Tells the renderer the value attribute is changed by the input event, so the textarea's
        // value stays in step with _purpose.
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenComponent<DsGrammar>(138);
        builder.AddComponentParameter(139, "Value", _purpose);
        builder.AddComponentParameter(140, "Label", "Purpose");
        builder.CloseComponent();

        // The cars free for the whole time.
        builder.OpenElement(141, "section");
        builder.AddAttribute(142, "class", "pf-sec");
        builder.AddMarkupContent(143, "<span class=\"pf-sh\">Free for the whole time</span>");
        // Read once into a local for this render; Picked below reads Free again on its own.
        var free = Free;
        if (free.Count > 0)
        {
            // Because Picked falls back to the first free car, one card shows as on even before
            // any click.
            var pickedId = Picked?.Id;
            builder.OpenElement(144, "div");
            builder.AddAttribute(145, "class", "pf-cards");
            builder.AddAttribute(146, "role", "group");
            builder.AddAttribute(147, "aria-label", "Free cars");
            foreach (var car in free)
            {
                var on = pickedId == car.Id;
                builder.OpenElement(148, "button");
                builder.AddAttribute(149, "type", "button");
                builder.AddAttribute(150, "class", "pf-card");
                builder.AddAttribute(151, "data-on", on ? "1" : "0");
                builder.AddAttribute(152, "aria-pressed", on ? "true" : "false");
                // A click only records the car; the next render marks it and the foot label names
                // it.
                builder.AddAttribute(153, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _carId = car.Id));
                builder.OpenElement(154, "b");
                builder.AddAttribute(155, "class", "pf-mono");
                builder.AddContent(156, car.Ident);
                builder.CloseElement();
                builder.OpenElement(157, "span");
                builder.AddAttribute(158, "class", "pf-k");
                builder.AddContent(159, car.Model);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(160, "div");
            builder.AddAttribute(161, "class", "pf-note");
            builder.AddContent(162, "No pool car at ");
            // Names the current office so the note says where nothing is free.
            builder.AddContent(163, Index.OfficeName(_officeId));
            builder.AddContent(164, " is free for the whole time. Try another time or office.");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenComponent<PropFlowFoot>(165);
        // The label names the car and, for a repeat, how many dates will be booked.
        builder.AddComponentParameter(166, "Label", FootLabel);
        builder.AddComponentParameter(167, "CanDone", CanBook);
        builder.AddComponentParameter(168, "Busy", Busy);
        builder.AddComponentParameter(169, "Problem", Problem);
        // A note appears only when a car and valid times are in place and just the purpose is
        // blank.
        builder.AddComponentParameter(170, "Note", Missing);
        builder.AddComponentParameter(171, "OnDone", EventCallback.Factory.Create(this, BookAsync));
        // Cancel leaves the flow without writing.
        builder.AddComponentParameter(172, "OnCancel", EventCallback.Factory.Create(this, Ctx.Cancel));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        // The viewer's office comes first, then the first listed office, then 0 when there are no
        // offices.
        _officeId = Index.Viewer.OfficeId ?? Index.Offices.FirstOrDefault()?.Id ?? 0;
        if (Editing is { } booking)
        {
            _start = booking.Start;
            _end = booking.End;
            // A moved booking keeps its own office when it has one, otherwise the default above.
            _officeId = booking.OfficeId ?? _officeId;
            _purpose = booking.Purpose;
            _carId = booking.CarItemId;
        }
        else
        {
            // A time picked on the day's lines wins; otherwise the next
            // bookable half hour.
            var now = Frame.At ?? NextHalfHour(NzClock.Now);
            // Only a time on an earlier day is replaced, by 09:00 today; an earlier hour today is
            // left to SnapStart.
            if (now.Date < Ctx.Today)
            {
                now = Ctx.Today.AddHours(9);
            }
            _start = SnapStart(now);
            // Two hours after the start, cut back to the day's LastEnd when that comes first, then
            // passed through KeepEndAfter; a 10:00 start gives 12:00 unless 12:00 falls after
            // LastEnd.
            _end = KeepEndAfter(_start, Earlier(_start.AddHours(2), _start.Date + LastEnd));
            // The car is taken only if Index.Item finds it, and its office then replaces the
            // default office.
            if (Frame.CarId is { } id && Index.Item(id) is { } car)
            {
                // A line pick carries the car across, so the tab needs no
                // second trip to book "this one".
                _carId = id;
                _officeId = car.OfficeId ?? _officeId;
            }
        }
    }

    /// <summary>
    /// On a tie it returns b, which has the same value.
    /// </summary>
    private static DateTime Earlier(DateTime a, DateTime b) => a < b ? a : b;

    // The next bookable half hour; 09:00 tomorrow once that is past the last
    // start.
    private static DateTime NextHalfHour(DateTime now)
    {
        // Rounds up to the next half hour: 10:10 gives 10.1667 hours, doubled 20.33, ceiling 21,
        // halved 10.5, so 10:30; an exact 10:30 stays 10:30.
        var half = now.Date.AddHours(Math.Ceiling(now.TimeOfDay.TotalHours * 2) / 2);
        // Past LastStart the start moves to 09:00 the next day.
        return half.TimeOfDay > LastStart ? now.Date.AddDays(1).AddHours(9) : half;
    }

    // Shift by whole days, kept between today and the last bookable day.
    private void ToDay(DateTime day)
    {
        // Clamps the target day to today through LastDay and drops any time of day.
        day = day.Date < Ctx.Today ? Ctx.Today : day.Date > LastDay ? LastDay : day.Date;
        // Returning early on the same day leaves the times untouched.
        if (day == _start.Date)
        {
            return;
        }
        // Both ends move by the same whole days, so the length and both times of day survive; 3
        // March 10:00 to 12:00 moved to 5 March becomes 5 March 10:00 to 12:00.
        var delta = day - _start.Date;
        _start += delta;
        _end += delta;
        // A booking over several days moved near LastDay could end past it, so its end comes back
        // onto the start day at the same time of day, through KeepEndAfter.
        if (_end.Date > LastDay)
        {
            _end = KeepEndAfter(_start, _start.Date + _end.TimeOfDay);
        }
    }

    private DateTime Start => _start;
    private DateTime End => _end;
    private DateTime LastDay => Raldalio.Client.Property.PropertyBookingRules.LastDay(Ctx.Today);
    /// <summary>
    /// Gives the range of the end list for the current start and end day.
    /// </summary>
    private (DateTime, DateTime) EndRange => Raldalio.Client.Property.PropertyBookingRules.EndRange(Start, End.Date);

    /// <summary>
    /// With no rule this is just the start day; with one, the dates the rule yields from the start
    /// day. Its count drives the foot label.
    /// </summary>
    private IReadOnlyList<DateTime> RepeatDays =>
        _repeat.Recurrence is not { } rule
            ? new[] { Start.Date }
            : Raldalio.Core.Property.PropertyRepeatRules.Days(
                Start.Date, rule.RuleType, rule.Interval, rule.WeekDays, rule.DayOfMonth,
                rule.WeekOfMonth, rule.Month, rule.EndDate, rule.Count);

    // The cars free for the whole time; none while the end is not after the
    // start.
    private List<PropertyItemRowDto> Free =>
        End > Start ? FreeCars(Index, Ctx.Bookings, _officeId, Start, End, Frame.Booking) : [];

    /// <summary>
    /// The chosen car when it is free, otherwise the first free car, or null when none is free.
    /// </summary>
    private PropertyItemRowDto Picked => Free.FirstOrDefault(c => c.Id == _carId) ?? Free.FirstOrDefault();

    /// <summary>
    /// Booking needs a free car, an end after the start and a purpose that is not blank.
    /// </summary>
    private bool CanBook => Picked is not null && End > Start && _purpose.Trim().Length > 0;

    /// <summary>
    /// Explains only a blank purpose; a missing car or bad times already show elsewhere.
    /// </summary>
    private string Missing =>
        Picked is not null && End > Start && _purpose.Trim().Length == 0
            ? "Say what the car is for under Purpose to book it."
            : null;

    /// <summary>
    /// The keys "this" and "later" are the values the segment's Value and ValueChanged use.
    /// </summary>
    private static readonly DsSegment.Option[] LaterOptions =
    [
        new("this", "This booking"),
        new("later", "This and every one after it"),
    ];

    /// <summary>
    /// A staged rule stays in _repeat but is dropped from the write once the booking is a move or
    /// the times stop passing MayRepeat.
    /// </summary>
    private bool Repeats => IsNew && _repeat.Recurrence is not null && Raldalio.Core.Property.PropertyRepeatRules.MayRepeat(Start, End);

    // The button says what it will do.
    private string FootLabel =>
        Picked is not { } car
            ? "Book"
            : !IsNew
                ? "Move to " + car.Ident
                : !Repeats || RepeatDays.Count <= 1
                    ? "Book " + car.Ident
                    : $"Book {car.Ident} · {RepeatDays.Count} dates";

    /// <summary>
    /// Gathers every editable value into one object; the recurrence is reduced to its interval,
    /// weekdays, end date and count.
    /// </summary>
    protected override object Typing() => new { Start, End, OfficeId = _officeId, CarId = _carId, _purpose, R = _repeat.Recurrence is { } r ? $"{r.Interval}.{r.WeekDays}.{r.EndDate:s}.{r.Count}" : "", AndLater = _andLater };

    // Staged, and committed by the write — see the class note.
    private ApptBookRequest RepeatHolder
    {
        get
        {
            // Stamping Start on each read keeps the staged rule anchored to the current start
            // after any move.
            _repeat.Start = Start;
            return _repeat;
        }
    }

    // A new start keeps the length while the end stays in hours.
    private void SetStart(DateTime value)
    {
        // The start is snapped first, and the end moves by the same amount the snapped start
        // moved.
        var snapped = SnapStart(value);
        var end = _end + (snapped - _start);
        _start = snapped;
        // 10:00 to 12:00 with a new 11:00 start gives 11:00 to 13:00; if the shifted end falls
        // outside hours, the old end is kept and passed through KeepEndAfter instead.
        _end = InHours(_start, end) ? end : KeepEndAfter(_start, _end);
    }

    /// <summary>
    /// Every picked end is passed through KeepEndAfter against the current start.
    /// </summary>
    private void SetEnd(DateTime value) => _end = KeepEndAfter(_start, value);

    // The end day stays between the start day and the last bookable day.
    private void SetEndDay(DateTime day)
    {
        // Clamps the end day to the start day through LastDay.
        day = day < _start.Date ? _start.Date : day > LastDay ? LastDay : day;
        // Only the day changes; the end keeps its time of day.
        _end = KeepEndAfter(_start, day + _end.TimeOfDay);
    }

    private void SetOffice(Microsoft.AspNetCore.Components.ChangeEventArgs e)
    {
        // Parses the option value, which the select fills from office ids.
        _officeId = int.Parse(e.Value.ToString());
        // Clearing the car makes Picked fall to the first free car at the new office.
        _carId = null;
    }

    private Task BookAsync()
    {
        // Picked is the same car the foot label names, so the car written is the one the button
        // showed.
        var request = new BookCarRequest
        {
            CarItemId = Picked.Id, Start = Start, End = End,
            OfficeId = _officeId, Purpose = _purpose.Trim(),
            Repeat = Repeats ? _repeat.Recurrence : null,
            // A set time moves what stands after it; on a new booking the
            // toggle means nothing.
            AndLater = !IsNew && _andLater
        };
        // A framed booking id means a change to that booking; no id means a new booking. RunAsync
        // carries out either call.
        return RunAsync(() => Frame.Booking is { } id
            ? Api.ChangeCarBookingAsync(id, request)
            : Api.BookCarAsync(request));
    }
}
