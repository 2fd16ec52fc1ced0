using System.Globalization;
using System.Text.RegularExpressions;
using Raldalio.Application.DTOs.MeetingPlaces;
using Raldalio.Application.DTOs.Taxis;
using Raldalio.Client.Appointments;
using Raldalio.Core;
using Raldalio.Core.Enums;
using Raldalio.Core.Roster;
using Raldalio.Core.Time;

namespace Raldalio.Client.Profile;

/// <summary>
/// The taxi booking screens' wording and rules, kept apart from the screens.
/// </summary>
public static class TaxiRules
{
    /// <summary>
    /// Every date and day name below is formatted with this culture, so day and month words follow
    /// the New Zealand English spelling.
    /// </summary>
    private static readonly CultureInfo En = NzCulture.Nz;

    public const string ComingUp = "Coming up";
    public const string Past = "Past";
    public const string Cancelled = "Cancelled";
    public const string NewCompany = "Set up a new company…";
    public const string OneWay = "One way";
    public const string ReturnTrip = "Return trip";
    public const string SomewhereElse = "Somewhere else";

    public static readonly IReadOnlyList<string> Tiles = [ComingUp, Past, Cancelled];
    public static readonly IReadOnlyList<string> Trips = [OneWay, ReturnTrip];

    public static readonly IReadOnlyList<string> CancelReasons =
    [
        "No longer needed",
        "Family arranged travel instead",
        "Booked again for another time",
        "Unwell",
        "Booked by mistake",
        "Something else",
    ];

    public static readonly IReadOnlyList<(string Label, TaxiCancelledWithCompany State)> Told =
    [
        ("Yes, by phone", TaxiCancelledWithCompany.ByPhone),
        ("Yes, online", TaxiCancelledWithCompany.Online),
        ("Not yet", TaxiCancelledWithCompany.NotOneYet),
    ];

    public const string TimeRefusal = "Type the time as 9:15am or 14:30.";

    public const string ReturnBookingNumber = "Return booking number";
    public const string WhichTaxi = "Which taxi";
    public const string BothTaxis = "Both";
    public const string TaxiThere = "The taxi there";
    public const string TaxiBack = "The taxi back";

    public static readonly IReadOnlyList<string> WhichTaxis = [BothTaxis, TaxiThere, TaxiBack];
    public const string PickAccount = "Pick the taxi account for this booking.";
    public const string GiveDay = "Give the pick-up day.";
    public const string SayFrom = "Say where the taxi picks up from.";
    public const string SayTo = "Say where the taxi is going.";
    public const string PickFromAddress = "Pick the pick-up address from the list so it can be mapped.";
    public const string PickToAddress = "Pick the destination address from the list so it can be mapped.";
    public const string NoPart = "Not recorded";
    public const string PublicHolidaysLabel = "Book on public holidays";

    /// <summary>How near another pick-up has to be to count as a clash.</summary>
    public static readonly TimeSpan ClashWindow = TimeSpan.FromMinutes(60);

    public static readonly IReadOnlyList<(string Label, TaxiVehicle Vehicle)> Vehicles =
    [
        (Car, TaxiVehicle.Car),
        (MobilityVan, TaxiVehicle.MobilityVan),
    ];

    public const string Car = "Car";
    public const string MobilityVan = "Mobility van";
    public const string UseTotalMobility = "Taxi company told about the Total Mobility card";
    public const string UseTotalMobilityHint = "Tick once you have told the company, so the card is used for this taxi.";

    public const string WhichBookings = "Which bookings";
    public const string ThisOne = "This one";
    public const string RepeatUntilLabel = "Repeat ends";
    public const string PrimaryAccount = "Primary account";
    public const string PrimaryMark = "Primary";

    private static readonly Regex CostCentreAfter = new(
        @"^\s*(?<name>.+?)\s*[\(\[]\s*cost\s*cent(?:re|er)\s*[\)\]]\s*$",
        RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

    private static readonly Regex CostCentreBefore = new(
        @"^\s*cost\s*cent(?:re|er)\s*[-–—:]?\s*(?<name>.+?)\s*$",
        RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

    public const string TotalMobility = "Total Mobility card";
    public const string HasTotalMobility = "Has a Total Mobility card";
    public const string NoTotalMobility = "No Total Mobility card recorded.";

    public static readonly IReadOnlyList<(string Label, TaxiVoucherCardState State)> CardStates =
    [
        ("In use", TaxiVoucherCardState.Active),
        ("Lost", TaxiVoucherCardState.Lost),
        ("Cancelled", TaxiVoucherCardState.Cancelled),
        ("Handed back", TaxiVoucherCardState.Returned),
    ];

    /// <summary>
    /// The state a card taken off an account is archived in: one still in use has been handed
    /// back; a lost, cancelled or handed-back card keeps its own.
    /// </summary>
    public static TaxiVoucherCardState Card(TaxiVoucherCardState state) =>
        state == TaxiVoucherCardState.InUse ? TaxiVoucherCardState.Returned : state;

    public static string CardStateLabel(TaxiVoucherCardState state) =>
        CardStates.FirstOrDefault(s => s.State == state).Label ?? "In use";

    public static string ToldLabel(TaxiCancelledWithCompany? told) => told is { } t
        ? Told.FirstOrDefault(x => x.State == t).Label ?? NoPart
        : NoPart;

    // ----------------------------------------------------------------- time

    // 9:15, 9.15, 9am, 9:15am, 9:15 pm, 14:30. Without am or pm the minutes are needed.
    private static readonly Regex TimeShape = new(
        @"^\s*(?<h>\d{1,2})(?:[:.](?<m>\d{2}))?\s*(?<ap>a\.?m\.?|p\.?m\.?)?\s*$",
        RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

    /// <summary>The time the dispatcher typed, or <c>null</c> when the shape is not one of them.</summary>
    public static TimeSpan? ReadTime(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return null;
        }
        var match = TimeShape.Match(text);
        if (!match.Success)
        {
            return null;
        }
        // The regex has already limited the hour to one or two digits, so this parse cannot fail
        // or overflow.
        var hour = int.Parse(match.Groups["h"].Value, CultureInfo.InvariantCulture);
        var minute = match.Groups["m"].Success ? int.Parse(match.Groups["m"].Value, CultureInfo.InvariantCulture) : 0;
        // The pattern accepts 00 to 99 as minutes, so anything past 59 is caught here.
        if (minute > 59)
        {
            return null;
        }
        // With am or pm, the hour must be 1 to 12. 12am becomes 0 and 12pm becomes 12 through the
        // modulo, so "9:15pm" gives 21:15 and "12:30am" gives 00:30.
        if (match.Groups["ap"].Success)
        {
            if (hour is < 1 or > 12)
            {
                return null;
            }
            // Only the first letter decides, which covers "pm", "p.m." and "PM" alike.
            var pm = match.Groups["ap"].Value.StartsWith('p') || match.Groups["ap"].Value.StartsWith('P');
            hour = (hour % 12) + (pm ? 12 : 0);
        }
        else if (!match.Groups["m"].Success || hour > 23)
        {
            // A bare "9" or "25" is not a time.
            return null;
        }
        return new TimeSpan(hour, minute, 0);
    }

    /// <summary>24-hour, the way a timetable is read.</summary>
    public static string Time(DateTime at) => NzStamp.Clock(at);

    public static string Pickup(DateTime at, DateTime today)
    {
        // "Today" and "Tomorrow" compare dates only, so a pick-up at 23:59 today still reads
        // "Today". The year is shown only when it differs from today's.
        var day = at.Date == today.Date
            ? "Today"
            : at.Date == today.Date.AddDays(1)
                ? "Tomorrow"
                : at.Year == today.Year
                    ? at.ToString("ddd d MMM", En)
                    : at.ToString("ddd d MMM yyyy", En);
        return $"{day} {Time(at)}";
    }

    /// <summary>
    /// Cancelled wins over the date. Any other booking counts as coming up for the whole of its
    /// pick-up day, even after the pick-up time has gone by.
    /// </summary>
    public static string When(TaxiBookingDto booking, DateTime today) =>
        booking.State == TaxiBookingState.Cancelled
            ? Cancelled
            : booking.PickupAt.Date >= today.Date
                ? ComingUp
                : Past;

    /// <summary>A cancelled booking and a past one are not changed.</summary>
    public static bool IsChangeable(TaxiBookingDto booking, DateTime today) =>
        When(booking, today) == ComingUp;

    /// <summary>Coming-up bookings first, soonest first; then past ones and cancelled ones, latest first.</summary>
    public static long SortKey(TaxiBookingDto booking, DateTime today)
    {
        // Whole minutes since the start of the DateTime calendar. Each group is then placed in its
        // own numeric range so one ordering can sort across all three tiles.
        var when = booking.PickupAt.Ticks / TimeSpan.TicksPerMinute;
        return When(booking, today) switch
        {
            ComingUp => when,
            Past => 100_000_000_000 - when + 100_000_000_000,
            _ => 300_000_000_000 - when,
        };
    }

    // ------------------------------------------------------------- the list

    /// <summary>
    /// The place as the list and the card show it: the name, and not the whole line of
    /// the address.
    /// </summary>
    public static string Short(string place)
    {
        var value = place.Trim();
        // " — " is the separator PlaceOption puts between a place's name and its address. The
        // check needs cut > 0, so a line that starts with the separator is left whole.
        var cut = value.IndexOf(" — ", StringComparison.Ordinal);
        if (cut > 0)
        {
            return value[..cut];
        }
        // A typed address up to its first comma.
        var comma = value.IndexOf(',');
        // With no comma, or a comma in first position, the whole trimmed text is shown.
        return comma > 0 ? value[..comma] : value;
    }

    public static string Trip(TaxiBookingDto booking) =>
        $"{Short(booking.PickupFrom)} → {Short(booking.GoingTo)}";

    /// <summary>
    /// The second line of a pick-up's card: one way, or the return and when it comes back.
    /// </summary>
    public static string ReturnLine(TaxiBookingDto booking) =>
        ReturnLine(
            booking.IsReturn,
            booking.ReturnPickup,
            booking.CancelledPart);

    public static string ReturnLine(
        bool isReturn,
        string? returnPickup,
        TaxiTripPart? cancelledPart = null)
    {
        if (!isReturn)
        {
            return OneWay;
        }
        // When the return is cancelled, its time is no longer shown.
        if (cancelledPart == TaxiTripPart.Return)
        {
            return "Return cancelled";
        }
        // A return time that reads as a time is rewritten as 24-hour, so "5pm" shows as "Return
        // 17:00". Any other text is shown as typed, after "Return: ". Today's date only carries
        // the time of day and never shows.
        var travelling = string.IsNullOrWhiteSpace(returnPickup)
            ? ReturnTrip
            : ReadTime(returnPickup.Trim()) is { } back
                ? "Return " + Time(DateTime.Today.Add(back))
                : $"Return: {returnPickup.Trim()}";
        // When only the onward taxi is cancelled, the return line stays and the cancellation is
        // added after it.
        return cancelledPart == TaxiTripPart.Onward ? $"{travelling} · Taxi there cancelled" : travelling;
    }

    /// <summary>
    /// The number for the taxi back, only where the booking is a return and has one.
    /// </summary>
    public static string? ReturnNumber(bool isReturn, string? returnNumber)
    {
        // A return number left over on a booking that is not a return is never shown.
        if (!isReturn || string.IsNullOrWhiteSpace(returnNumber))
        {
            return null;
        }
        return returnNumber.Trim();
    }

    public static string BookingLine(bool isReturn, string? number, string? returnNumber)
    {
        var booking = string.IsNullOrWhiteSpace(number) ? null : number.Trim();
        var back = ReturnNumber(isReturn, returnNumber);
        // A blank or whitespace booking number counts as missing, the same as null.
        return (booking, back) switch
        {
            (null, null) => "No booking number",
            (_, null) => $"Booking {booking}",
            (null, _) => $"Return booking {back}",
            _ => $"Booking {booking} · return {back}",
        };
    }

    public static string BookingLine(TaxiBookingDto booking) =>
        BookingLine(booking.IsReturn, booking.BookingNumber, booking.ReturnBookingNumber);

    /// <summary>
    /// "Both", and any other text, gives null, which means the whole booking rather than one part.
    /// </summary>
    public static TaxiTripPart? PartFor(string option) => option switch
    {
        TaxiThere => TaxiTripPart.Onward,
        TaxiBack => TaxiTripPart.Return,
        _ => null,
    };

    /// <summary>
    /// Anything other than Onward is labelled as the taxi back.
    /// </summary>
    public static string PartLabel(TaxiTripPart part) =>
        part == TaxiTripPart.Onward ? TaxiThere : TaxiBack;

    public static TaxiTripPart OtherPart(TaxiTripPart cancelled) =>
        cancelled == TaxiTripPart.Onward ? TaxiTripPart.Return : TaxiTripPart.Onward;

    // ------------------------------------------------------- company and client

    public static string CompanyLine(string company, string? phone) =>
        $"{company.Trim()} · {(string.IsNullOrWhiteSpace(phone) ? "No phone recorded" : phone.Trim())}";

    public static string ClientLine(
        string name,
        string? phone,
        bool withheld,
        bool rerouted,
        string? viaName,
        string? viaRelationship,
        bool totalMobilityCard = false)
    {
        var line = $"{name.Trim()} · {PhoneLine(phone, withheld, rerouted, viaName, viaRelationship)}";
        return totalMobilityCard ? $"{line} · {HasTotalMobility}" : line;
    }

    private static string PhoneLine(string? phone, bool withheld, bool rerouted, string? viaName, string? viaRelationship)
    {
        // Withheld is checked before the number, so a withheld phone never shows, even when one is
        // recorded.
        if (withheld)
        {
            return "Phone not open to you";
        }
        if (string.IsNullOrWhiteSpace(phone))
        {
            return "No phone recorded";
        }
        // The caller is told whom to ring only when the call is rerouted and a name is given.
        // Without a name, the number shows on its own.
        if (rerouted && !string.IsNullOrWhiteSpace(viaName))
        {
            var who = string.IsNullOrWhiteSpace(viaRelationship) ? viaName.Trim() : $"{viaName.Trim()}, {viaRelationship.Trim()}";
            return $"Ring {who} on {phone.Trim()}";
        }
        return phone.Trim();
    }

    /// <summary>
    /// What the booking remembers: the place the dispatcher typed, with the full address a
    /// meeting place supplies. Where they changed the name, the typed name is the one kept.
    /// </summary>
    public static string TypedPlace(string? name, string address) =>
        string.IsNullOrWhiteSpace(name) ? address.Trim() : PlaceOption(name, address);

    // ------------------------------------------------ recorded places and partners

    public static string PlaceOption(string name, string address) =>
        string.IsNullOrWhiteSpace(address) ? name.Trim() : $"{name.Trim()} — {address.Trim()}";

    public static TaxiPlaceDto? Parts(string? name, string? street, string? suburb, string? city, string? postcode)
    {
        var parts = new[] { name, street, suburb, city, postcode };
        // Null only when all five parts are blank. Blank parts inside a returned place are null,
        // not empty strings.
        return parts.All(string.IsNullOrWhiteSpace)
            ? null
            : new TaxiPlaceDto { Name = Blank(name), Street = Blank(street), Suburb = Blank(suburb), City = Blank(city), Postcode = Blank(postcode) };
    }

    /// <summary>
    /// The line's parts: a recorded place's own, a meeting place's as its option lists them,
    /// or nothing where the line is one the dispatcher typed.
    /// </summary>
    public static TaxiPlaceDto? PartsFor(
        TaxiPlaceDto? recorded,
        string line,
        IEnumerable<(string Option, TaxiPlaceDto Place)> clientPlaces) =>
        recorded ?? clientPlaces.FirstOrDefault(p => string.Equals(p.Option, line.Trim(), StringComparison.Ordinal)).Place;

    /// <summary>The client's meeting places as options, the default first, each option once.</summary>
    public static List<(string Option, TaxiPlaceDto Place)> ClientPlaces(
        IEnumerable<MeetingPlaceDto> places,
        bool openOnly) =>
        places
            .Where(p => !openOnly || p.IsActive)
            .OrderByDescending(p => p.IsDefault)
            .ThenBy(p => p.DisplayOrder)
            .Select(p =>
            {
                // Blank address parts are dropped, so there are no doubled commas. With every part
                // blank, the option is just the title.
                var option = PlaceOption(
                    p.DisplayTitle,
                    string.Join(", ", new[] { p.AddressLine1, p.Suburb, p.City }.Where(s => !string.IsNullOrWhiteSpace(s))));
                // Parts is null only when every field is blank. The fallback still returns a place
                // that carries the title.
                return (Option: option, Place: Parts(p.DisplayTitle, p.AddressLine1, p.Suburb, p.City, p.PostCode)
                               ?? new TaxiPlaceDto { Name = p.DisplayTitle });
            })
            .DistinctBy(p => p.Option)
            .ToList();

    private static string? Blank(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    // --------------------------------------------------------- other details

    /// <summary>
    /// The cost centre a booking reference carries: named before the words "cost centre"
    /// in brackets, or after them, or not at all when the reference carries none.
    /// </summary>
    public static string? CostCentre(string? reference)
    {
        if (string.IsNullOrWhiteSpace(reference))
        {
            return null;
        }
        // The bracketed form is tried first. "Ward 3 (cost centre)" gives "Ward 3", and "Cost
        // center: Ward 3" gives the same through the second pattern. Both patterns ignore case and
        // accept either spelling.
        var match = CostCentreAfter.Match(reference);
        if (!match.Success)
        {
            match = CostCentreBefore.Match(reference);
        }
        // A match whose name is only spaces counts as no cost centre.
        return match.Success && match.Groups["name"].Value.Trim() is { Length: > 0 } centre ? centre : null;
    }

    /// <summary>
    /// How the booking shows its reference: a cost centre as a fact of its own; anything
    /// else the dispatcher wrote, as they wrote it.
    /// </summary>
    public static (string Label, string? Value) ReferenceFact(string? reference)
    {
        // When no cost centre is found, the reference is shown whole and trimmed. When it is
        // blank, the value is null.
        var centre = CostCentre(reference);
        return centre is null
            ? ("Reference", string.IsNullOrWhiteSpace(reference) ? null : reference.Trim())
            : ("Cost centre", centre);
    }

    public static IReadOnlyList<(int Count, string Label)> RepeatChoices => DrawerRepeats.Choices;

    /// <summary>The week as <see cref="DrawerRepeats"/> lays it out.</summary>
    public static IReadOnlyList<DayOfWeek> Week => DrawerRepeats.Week;

    public static string DayShort(DayOfWeek day) => DrawerRepeats.DayWords(day).Short;

    /// <summary>
    /// The days are ORed into one mask, so a day listed twice sets its bit only once.
    /// </summary>
    public static byte WeekDays(IEnumerable<DayOfWeek> days) =>
        (byte)days.Aggregate(0, (mask, d) => mask | SeriesRules.Bit(d));

    public static string RepeatLine(TaxiBookingRepeatDto repeat, DateTime today) =>
        Raldalio.Core.TaxiRepeatRules.Describe(repeat.WeekDays, repeat.EveryWeeks, repeat.FirstDate)
            + $", until {Day(repeat.LastDate, today)}";

    /// <summary>
    /// The sentence the booking screen shows while the repeat is being laid out, and
    /// whether what is laid out is something it would refuse.
    /// </summary>
    public static (string Message, bool Refusal) RepeatPreview(
        DateTime? first,
        TimeSpan? time,
        DateTime? until,
        byte weekDays,
        int everyWeeks,
        DateTime today,
        IReadOnlyList<TaxiHolidayDto>? holidays = null,
        bool onHolidays = false)
    {
        // A missing first date is refused before the repeat rules are asked.
        if (first is not { } from)
        {
            return ("Give the first pick-up's date.", true);
        }
        // With holidays turned on, no holiday dates are passed, so none are left out of the dates.
        var offered = onHolidays ? null : HolidayDays(holidays);
        var refusal = Raldalio.Core.TaxiRepeatRules.Refusal(from, until, weekDays, everyWeeks, offered);
        if (refusal is not null)
        {
            return (refusal, true);
        }

        var days = Raldalio.Core.TaxiRepeatRules.Dates(from, until!.Value, weekDays, everyWeeks, offered);
        // The time is added to the first date only to format it as a clock time. With no time
        // given, the phrase is left out.
        var each = time is { } at ? $", each at {Time(from.Date.Add(at))}" : string.Empty;
        var message = days.Count == 1
            ? $"Records 1 booking, {Day(days[0], today)}{each}."
            : $"Records {days.Count} bookings, {Day(days[0], today)} to {Day(days[^1], today)}{each}.";
        // The holidays are found against every pick-up day, holidays included, so the message can
        // name the ones being skipped as well as the ones being booked.
        var holidaysFalling = RepeatHolidays(from, until!.Value, weekDays, everyWeeks, holidays);
        if (holidaysFalling.Count > 0)
        {
            message += onHolidays
                ? $" It books {HolidayList(holidaysFalling, today)} too."
                : $" It skips {HolidayList(holidaysFalling, today)}. Turn on {PublicHolidaysLabel} if the taxi comes then.";
        }
        return (message, false);
    }

    /// <summary>The public holiday the dispatcher's date is, if it is one.</summary>
    public static TaxiHolidayDto? HolidayOn(DateTime day, IEnumerable<TaxiHolidayDto>? holidays) =>
        holidays?.FirstOrDefault(h => h.Date.Date == day.Date);

    /// <summary>
    /// The holidays that fall on one of the repeat's pick-up days, in date order.
    /// </summary>
    public static IReadOnlyList<TaxiHolidayDto> RepeatHolidays(
        DateTime first, DateTime until, byte weekDays, int everyWeeks, IReadOnlyList<TaxiHolidayDto>? holidays)
    {
        if (holidays is not { Count: > 0 })
        {
            return [];
        }
        // Null is passed here so the dates keep the holidays. Otherwise no holiday could ever be
        // found among them.
        var days = Raldalio.Core.TaxiRepeatRules.Dates(first, until, weekDays, everyWeeks, null).ToHashSet();
        return holidays.Where(h => days.Contains(h.Date.Date)).OrderBy(h => h.Date).ToList();
    }

    /// <summary>The dispatcher's question, where the holiday is named rather than folded in.</summary>
    public static string HolidayAsk(TaxiHolidayDto holiday, DateTime today, bool turnedOn) =>
        turnedOn
            ? $"{Day(holiday.Date, today)} is {holiday.Name}. It is recorded for that day."
            : $"{Day(holiday.Date, today)} is {holiday.Name}. Is the taxi needed that day? Turn on {PublicHolidaysLabel} to record it.";

    /// <summary>Why one holiday in the span keeps the booking back.</summary>
    public static string HolidayRefusal(TaxiHolidayDto holiday, DateTime today) =>
        $"{Day(holiday.Date, today)} is {holiday.Name}. Turn on {PublicHolidaysLabel} if the taxi is needed that day.";

    private static string HolidayList(IReadOnlyList<TaxiHolidayDto> among, DateTime today)
    {
        var names = among.Select(h => $"{h.Name} ({Day(h.Date, today)})").ToList();
        // More than three holidays are summed up. Five give "5 public holidays, the first Anzac
        // Day (Fri 25 Apr)".
        if (names.Count > 3)
        {
            return $"{names.Count} public holidays, the first {names[0]}";
        }
        // Two give "A and B", three give "A, B and C".
        return names.Count == 1
            ? names[0]
            : string.Join(", ", names.Take(names.Count - 1)) + " and " + names[^1];
    }

    /// <summary>
    /// Null rather than an empty set, so "no holidays known" reaches the rules the same way as
    /// holidays turned on.
    /// </summary>
    private static IReadOnlySet<DateTime>? HolidayDays(IReadOnlyList<TaxiHolidayDto>? holidays) =>
        holidays is { Count: > 0 }
            ? holidays.Select(h => h.Date.Date).ToHashSet()
            : null;

    /// <summary>
    /// The booked taxis whose pick-up falls within <see cref="ClashWindow"/> of one of the
    /// new pick-ups, soonest first. A taxi whose onward part is cancelled does not count.
    /// </summary>
    public static IReadOnlyList<TaxiBookingDto> Clashes(
        IEnumerable<DateTime> days,
        TimeSpan at,
        IEnumerable<TaxiBookingDto> bookings,
        int? exceptId = null)
    {
        // Every new pick-up has the same time of day, set on each given day.
        var pickups = days.Select(d => d.Date.Add(at)).ToList();
        return bookings
            .Where(b => b.State == TaxiBookingState.Booked
                        && b.Id != exceptId
                        && b.CancelledPart != TaxiTripPart.Onward
                        && pickups.Any(p => (b.PickupAt - p).Duration() < ClashWindow))
            .OrderBy(b => b.PickupAt)
            .ToList();
    }

    public static string? ClashLine(IReadOnlyList<TaxiBookingDto> clashes, string first, DateTime today)
    {
        if (clashes.Count == 0)
        {
            return null;
        }
        // The clashes arrive sorted by pick-up, so the first one is the soonest.
        var nearest = clashes[0];
        var at = $"{Time(nearest.PickupAt)} on {Day(nearest.PickupAt, today)}: {Trip(nearest)}";
        // The wording depends on how many distinct days clash, not how many bookings. Two clashes
        // on the same day still read as one day.
        var days = clashes.Select(c => c.PickupAt.Date).Distinct().Count();
        return days == 1
            ? $"{first.Trim()} already has a taxi at {at}. Check it is not the same one."
            : $"{days} of these days already have a taxi near this time, the first at {at}. Check they are not the same ones.";
    }

    public static string VehicleLabel(TaxiVehicle? vehicle) => vehicle switch
    {
        TaxiVehicle.Car => Car,
        TaxiVehicle.MobilityVan => MobilityVan,
        _ => NoPart,
    };

    public static string TotalMobilityUse(bool used) =>
        used ? "Taxi company told" : "Taxi company not told";

    /// <summary>The trip's extras on one line: a mobility van, the card, the note.</summary>
    public static string? TripSub(TaxiBookingDto booking)
    {
        var parts = new List<string>();
        if (booking.Vehicle == TaxiVehicle.MobilityVan)
        {
            parts.Add(MobilityVan);
        }
        if (booking.UsesTotalMobility)
        {
            parts.Add("TM card");
        }
        if (!string.IsNullOrWhiteSpace(booking.Note))
        {
            parts.Add(booking.Note.Trim());
        }
        return parts.Count == 0 ? null : string.Join(" · ", parts);
    }

    /// <summary>How many booked taxis of the same repeat come on a later day.</summary>
    public static int Later(TaxiBookingDto booking, IEnumerable<TaxiBookingDto> all)
    {
        if (booking.Repeat is not { } repeat)
        {
            return 0;
        }
        // Only later calendar days count. A second taxi of the same repeat on the same day is not
        // included.
        return all.Count(b => b.Id != booking.Id
                              && b.Repeat?.Id == repeat.Id
                              && b.State == TaxiBookingState.Booked
                              && b.PickupAt.Date > booking.PickupAt.Date);
    }

    public static string AndLater(int later) =>
        later == 1 ? "This and the next one" : $"This and the {later} after it";

    /// <summary>
    /// What moving the repeat's end does: the taxis it cancels or the ones it adds, or a
    /// refusal. Nothing where there is no repeat, no day or the day is unchanged.
    /// </summary>
    public static (string Message, bool Refusal, int Cancelled)? RepeatEndPreview(
        TaxiBookingDto booking,
        IEnumerable<TaxiBookingDto> all,
        DateTime? until,
        DateTime today,
        IReadOnlyList<TaxiHolidayDto>? holidays = null)
    {
        var repeat = booking.Repeat;
        // Moving the end to the day it already has is not a change, so nothing is shown.
        if (repeat is null || until is not { } end || end.Date == repeat.LastDate.Date)
        {
            return null;
        }
        var refusal = Raldalio.Core.TaxiRepeatRules.EndRefusal(booking.PickupAt.Date, end);
        if (refusal is not null)
        {
            return (refusal, true, 0);
        }
        // Shortening the end cancels every still-booked taxi of this repeat after the new end,
        // apart from this booking itself. The number is returned so the caller knows how many.
        if (end.Date < repeat.LastDate.Date)
        {
            var dropped = all.Count(b => b.Id != booking.Id
                                         && b.Repeat?.Id == repeat.Id
                                         && b.State == TaxiBookingState.Booked
                                         && b.PickupAt.Date > end.Date);
            return dropped == 0
                ? ("No taxi is booked after that day, so none is cancelled.", false, 0)
                : ($"The {(dropped == 1 ? "taxi" : $"{dropped} taxis")} after {Day(end, today)} {(dropped == 1 ? "is" : "are")} cancelled here. Ring the company as well.", false, dropped);
        }
        // Lengthening the end asks the rules for the new dates only. Holidays are left out unless
        // the repeat books on them.
        var added = Raldalio.Core.TaxiRepeatRules.Added(
            repeat.FirstDate,
            repeat.LastDate,
            booking.PickupAt.Date,
            end,
            repeat.WeekDays,
            repeat.EveryWeeks,
            repeat.OnPublicHolidays ? null : HolidayDays(holidays));
        return added.Count switch
        {
            0 => ("No pick-up day falls before that, so nothing is added.", false, 0),
            1 => ($"Records 1 more taxi, {Day(added[0], today)}. Tell the company as well.", false, 0),
            _ => ($"Records {added.Count} more taxis, {Day(added[0], today)} to {Day(added[^1], today)}. Tell the company as well.", false, 0),
        };
    }

    public static string PickupSub(TaxiBookingDto booking) =>
        booking.Repeat is not null ? ReturnLine(booking) + " · Repeats" : ReturnLine(booking);

    /// <summary>
    /// Like Pickup but without "Today" and "Tomorrow", and without the time.
    /// </summary>
    private static string Day(DateTime day, DateTime today) =>
        day.ToString(day.Year == today.Year ? "ddd d MMM" : "ddd d MMM yyyy", En);

    /// <summary>
    /// An account as the pickers show it: the company, with its reference where it has one.
    /// </summary>
    public static string AccountLabel(string company, string? reference) =>
        string.IsNullOrWhiteSpace(reference) ? company : $"{company} · {reference.Trim()}";

    public static string AccountLabel(TaxiAccountDto account) => AccountLabel(account.CompanyName, account.Reference);

    public static string PrimaryHint(string first) =>
        $"Listed first, and picked first when a taxi is booked for {first.Trim()}.";

    /// <summary>The primary mark shows only where there is more than one account to tell apart.</summary>
    public static bool ShowsPrimary(TaxiAccountDto account, int accounts) => account.IsPrimary && accounts > 1;

    /// <summary>
    /// The account the booking starts on: the person's primary one where they have one, and
    /// the only one there is. Several with none chosen start empty, so the dispatcher cannot
    /// book the wrong taxi company by leaving the list untouched.
    /// </summary>
    public static TaxiAccountDto? StartingAccount(IReadOnlyList<TaxiAccountDto> accounts) =>
        accounts.FirstOrDefault(a => a.IsPrimary) ?? (accounts.Count == 1 ? accounts[0] : null);

    /// <summary>The card a company is using now: the one a dispatcher places a booking against.</summary>
    public static TaxiVoucherCardDto? CardInUse(TaxiAccountDto account) =>
        account.Cards.FirstOrDefault(c => c.State == TaxiVoucherCardState.Active);

    /// <summary>The cards no longer in use, spelled the way the account screen spells them.</summary>
    public static string? OldCards(TaxiAccountDto account)
    {
        var old = account.Cards
            .Where(c => c.State != TaxiVoucherCardState.Active)
            .Select(c => $"{c.CardNumber} {CardStateLabel(c.State).ToLowerInvariant()}{(c.StateDate is { } d ? " " + d.ToString("d MMM yyyy", En) : string.Empty)}")
            .ToList();
        return old.Count == 0 ? null : string.Join(" · ", old);
    }

    // ------------------------------------------------------- the account screen

    /// <summary>Two decimal places and a currency sign, for money the client only shows.</summary>
    public static string Money(decimal amount) => "$" + amount.ToString("#,##0.00", CultureInfo.InvariantCulture);

    /// <summary>
    /// The budget as the dispatcher typed it. Empty is allowed and leaves the budget out.
    /// </summary>
    public static (decimal? Amount, string? Refusal) ReadBudget(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return (null, null);
        }
        // Dollar signs, commas and spaces are removed, so "$4,695.00" reads as 4695.00.
        var cleaned = text.Replace("$", string.Empty).Replace(",", string.Empty).Replace(" ", string.Empty).Trim();
        // Only a decimal point is allowed, so a sign such as "-5" fails to parse and is refused.
        // Rounding to two places uses the decimal default of rounding a midpoint to even, so 1.005
        // becomes 1.00.
        return decimal.TryParse(cleaned, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var amount) && amount >= 0
            ? (Math.Round(amount, 2), null)
            : ((decimal?)null, "Type the budget as an amount, such as 4695.00.");
    }

    public static string Contact(string? phone, string? email) =>
        string.Join(" · ", new[] { phone, email }.Where(s => !string.IsNullOrWhiteSpace(s)).Select(s => s!.Trim()));

    // ---------------------------------------------------------- the read panel

    /// <summary>Whether the roster was read, so the list can show each pick-up's shift.</summary>
    public static bool ShowsVisits(TaxiVisitsRead read) =>
        read is TaxiVisitsRead.Checked or TaxiVisitsRead.NothingBooked;

    /// <summary>
    /// A shift that ends on a later day names that day's short name, for example "22:00–Sat 07:00".
    /// </summary>
    public static string VisitSpan(DateTime start, DateTime end) =>
        start.Date == end.Date
            ? $"{Time(start)}–{Time(end)}"
            : $"{Time(start)}–{end.ToString("ddd", En)} {Time(end)}";

    /// <summary>Whose booked shift covers the pick-up: the worker's, "You", or nobody's yet.</summary>
    public static string VisitWho(TaxiBookingDto booking, TaxiVisitsRead read) =>
        !booking.VisitChecked
            ? "Not read"
            : booking.Visit is { } visit
                ? visit.IsYou ? "You" : visit.WorkerName is { Length: > 0 } worker ? worker : "Nobody booked yet"
                : read == TaxiVisitsRead.NothingBooked
                    ? "Not on your roster"
                    : "No shift at pick-up";

    public static string? VisitSub(TaxiBookingDto booking)
    {
        if (!booking.VisitChecked)
        {
            return "Outside the weeks the roster is read for";
        }
        return booking.Visit is { } visit
            ? (visit.WorkerName == null && !visit.IsYou ? "Available shift" : "Shift") +
              " " + VisitSpan(visit.Start, visit.End)
            : null;
    }

    /// <summary>The card's second part, in full, for the booking screen.</summary>
    public static string VisitLine(TaxiBookingDto booking, TaxiVisitsRead read) =>
        !booking.VisitChecked
            ? "Not read: the pick-up is outside the weeks the roster is read for"
            : booking.Visit is { } visit
                ? $"{VisitWho(booking, read)} · {(visit.WorkerName == null && !visit.IsYou ? "available shift" : "shift")} {VisitSpan(visit.Start, visit.End)}"
                : read == TaxiVisitsRead.NothingBooked
                    ? "Not on your roster"
                    : "No shift at pick-up on the roster";

    /// <summary>A moment of the NZ clock, the day spelled out and in full.</summary>
    public static string Moment(DateTime at, DateTime today) =>
        at.ToString(at.Year == today.Year ? "ddd d MMM" : "ddd d MMM yyyy", En) + " " + Time(at);

    /// <summary>Who booked it, or who cancelled it and when: what the detail screen reads out.</summary>
    public static string ByLine(TaxiBookingDto booking, DateTime today)
    {
        // A whole cancellation is checked before a part one, so its reason is the one shown.
        if (booking.State == TaxiBookingState.Cancelled)
        {
            return "Cancelled by " + (booking.CancelledByName ?? "somebody") +
                   (string.IsNullOrEmpty(booking.CancelReason) ? string.Empty : " · " + booking.CancelReason);
        }
        if (booking.CancelledPart is { } gone)
        {
            return PartLabel(gone) + " cancelled by " + (booking.PartCancelledByName ?? "somebody") +
                   (string.IsNullOrEmpty(booking.PartCancelReason) ? string.Empty : " · " + booking.PartCancelReason);
        }
        // Changes show the day only. An unchanged booking shows when it was booked, with the time.
        return booking.ChangedAt is { } changed
            ? "Changed by " + (booking.ChangedByName ?? "somebody") + ", " + changed.ToString("ddd d MMM", En)
            : Moment(booking.BookedAt, today);
    }

    /// <summary>A name, a day and the time.</summary>
    public static string Stamp(string? who, DateTime at) =>
        $"{(string.IsNullOrWhiteSpace(who) ? NoPart : who)}, {at.ToString("ddd d MMM yyyy", En)}, {Time(at)}";
}
