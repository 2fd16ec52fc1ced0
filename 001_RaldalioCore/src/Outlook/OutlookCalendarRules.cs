namespace Raldalio.Core.Outlook;

public static class OutlookCalendarRules
{
    /// <summary>
    /// Changing this name makes a different calendar the target.
    /// </summary>
    public const string CalendarName = "Raldalio";
    public const int DaysBack = 7;
    public const int DaysAhead = 56;
    public static readonly TimeSpan Every = TimeSpan.FromMinutes(5);
    public const string BusyWord = "Busy";
    public const string OutlookWord = "Outlook";
    public const string KindName = "From Outlook";
    /// <summary>
    /// The k, lv and ol prefixes keep keys for planned time, leave and events apart. EventIdOf
    /// reads only ol keys. It returns null for a bare "ol", for a sign or spaces, and for numbers
    /// past int's range.
    /// </summary>
    public const string PlannedPrefix = "k";
    public const string LeavePrefix = "lv";
    /// <summary>An event an employee booked out of Raldalio.</summary>
    public const string EventPrefix = "ol";
    /// <summary>Said on every shift this puts in an Outlook calendar, so a person who opens one knows what they are looking at, and that changing it means changing it in Raldalio.</summary>
    public const string ShiftBody = "A shift in Raldalio. Open it in Raldalio for its routines and notes. Change it in Raldalio: a change made here is put back.";
    /// <summary>Said on every booking out of Raldalio.</summary>
    public const string MeetingBody = "Booked in Raldalio. Change it in Raldalio: a change made here is put back.";
    /// <summary>Said on every block of planned time.</summary>
    public const string PlannedBody = "Blocked-out time on your Raldalio roster. Change it in Raldalio: a change made here is put back.";
    /// <summary>The same, for a day of leave.</summary>
    public const string LeaveBody = "Approved leave in Raldalio. Change it in Raldalio: a change made here is put back.";
    public const string BookingLabel = "Busy in Outlook";
    /// <summary>What an employee sees while Outlook calendars are not set up on the server.</summary>
    public const string NotSetUpWords = "Outlook calendars are not set up on this Raldalio server yet.";
    /// <summary>What an employee sees until the organisation turns Outlook calendars on.</summary>
    public const string OffWords = "Your organisation has not switched on Outlook calendars.";
    /// <summary>What an employee sees when their organisation's Microsoft administrator has not approved Raldalio yet.</summary>
    public const string NotApprovedWords = "Your organisation’s Microsoft administrator has not approved Raldalio yet, so calendars cannot be matched.";
    /// <summary>What an employee sees when Microsoft no longer knows their linked account.</summary>
    public const string GoneWords = "Microsoft no longer knows this account. Link Outlook again in Settings.";
    public const int SubjectMax = 255;
    public const int LocationMax = 255;
    /// <summary>The furthest back a shift gets put in Outlook.</summary>
    public static DateTime WindowFrom(DateTime todayNz) => todayNz.Date.AddDays(-DaysBack);
    /// <summary>The furthest ahead a shift gets put in Outlook.</summary>
    public static DateTime WindowTo(DateTime todayNz) => todayNz.Date.AddDays(DaysAhead + 1);
    /// <summary>A value's key from its id.</summary>
    public static string EventKey(int id) => EventPrefix + id;
    /// <summary>The id behind a key, or nothing if the key is for something else entirely.</summary>
    public static int? EventIdOf(string? key) =>
        key is not null
        && key.Length > EventPrefix.Length
        && key.StartsWith(EventPrefix, StringComparison.Ordinal)
        && int.TryParse(key.AsSpan(EventPrefix.Length), System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out var id)
            ? id
            : null;
    /// <summary>What a person reading a shift out of Outlook is told it is. Nothing left in there about the client at all once the settings say so.</summary>
    public static string ShiftSubject(IReadOnlyList<string> clientNames, string kind, OutlookShiftDetail detail)
    {
        // Blank names are dropped before joining, so an all-blank list gives just the shift type.
        // With ShiftOnly, no client name is ever used, whatever is passed in.
        var names = detail switch
        {
            OutlookShiftDetail.FullNameTypeAddress => clientNames.Where(n => !string.IsNullOrWhiteSpace(n)).Select(n => n.Trim()).ToList(),
            OutlookShiftDetail.ShiftOnly => new List<string>(),
            _ => clientNames.Where(n => !string.IsNullOrWhiteSpace(n)).Select(FirstName).ToList(),
        };
        // No serial comma before "and". Three names give "Ann, Bo and Cy"; four give "Ann, Bo, Cy
        // and Di".
        var who = names.Count switch
        {
            0 => null,
            1 => names[0],
            2 => names[0] + " and " + names[1],
            _ => string.Join(", ", names.Take(names.Count - 1)) + " and " + names[^1],
        };
        // A blank or whitespace kind falls back to "Shift". The subject is never empty, even with
        // no names.
        var shift = string.IsNullOrWhiteSpace(kind) ? "Shift" : kind.Trim();
        return who is null ? shift : who + " · " + shift;
    }
    /// <summary>Where a shift is, as another program reads its calendar. The address where the settings allow it, otherwise the suburb, and nothing at all once the settings say so.</summary>
    public static string? ShiftLocation(string? suburb, string? address, OutlookShiftDetail detail) => detail switch
    {
        OutlookShiftDetail.FullNameTypeAddress => Blank(address) ?? Blank(suburb),
        OutlookShiftDetail.ShiftOnly => null,
        _ => Blank(suburb),
    };
    /// <summary>What an appointment's subject is, as another program reads its calendar. The reader is shown what it says; anyone else is shown Busy unless the settings let them see it and it is not private. An empty subject is always shown as Busy.</summary>
    public static string SubjectFor(bool reader, OutlookOthersSee others, bool isPrivate, string? subject) =>
        (reader || others == OutlookOthersSee.WhatItSays && !isPrivate) && !string.IsNullOrWhiteSpace(subject) ? subject! : BusyWord;
    public static string DetailWords(OutlookShiftDetail d) => d switch
    {
        OutlookShiftDetail.FullNameTypeAddress => "Client’s full name, shift type and address",
        OutlookShiftDetail.ShiftOnly => "Shift type and the time, no client",
        _ => "Client’s first name, shift type and suburb",
    };
    public static string OthersWords(OutlookOthersSee o) => o == OutlookOthersSee.WhatItSays ? "What it says and the time" : "Busy and the time";
    /// <summary>What someone booking is told when a person is busy in their Outlook at that time. Booking is never stopped.</summary>
    public static string BookingWarning(string first, DateTime start, DateTime end) => first + " is busy " + Span(start, end) + " in their Outlook calendar. You can still book them.";
    /// <summary>A span of time, as a warning words it.</summary>
    public static string Span(DateTime a, DateTime b) => Clock(a) + "–" + Clock(b);
    /// <summary>A time as a person reads it.</summary>
    public static string Clock(DateTime t)
    {
        // A 12-hour clock: hour 0 gives 12am, 12 gives 12pm, 13 gives 1pm.
        var h = t.Hour % 12 == 0 ? 12 : t.Hour % 12;
        // Minutes appear only when not on the hour. 14:00 gives "2pm"; 9:05 gives "9:05am".
        var m = t.Minute == 0 ? "" : ":" + t.Minute.ToString("00");
        return h + m + (t.Hour < 12 ? "am" : "pm");
    }
    /// <summary>Whether an Outlook event takes up time: not cancelled, and not shown as free or working elsewhere.</summary>
    public static bool Shows(string? showAs, bool cancelled) =>
        !cancelled && !string.Equals(showAs, "free", StringComparison.OrdinalIgnoreCase) && !string.Equals(showAs, "workingElsewhere", StringComparison.OrdinalIgnoreCase);
    /// <summary>A hash of what is written into Outlook for a value.</summary>
    public static string HashOf(OutlookOut o)
    {
        // Changing the separator, the field order or the formats changes every hash at once, so
        // every value looks changed.
        const string sep = "\x1F";
        // A unit separator sits between fields so that text moving from one field into the next
        // still changes the hash. The "O" format keeps the DateTime Kind, so the same clock time
        // as Utc and as Unspecified hashes differently.
        var words = $"{o.Subject}{sep}{o.Start:O}{sep}{o.End:O}{sep}{(o.AllDay ? "1" : "0")}{sep}{o.Location ?? ""}{sep}{o.Body}";
        // SHA-256 is given as upper-case hex, 64 characters. A string compare of stored and new
        // hashes is enough to see whether anything written to Outlook changed.
        return Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(words)));
    }
    /// <summary>The first word of a name.</summary>
    private static string FirstName(string full)
    {
        var t = full.Trim();
        // After Trim there are no leading spaces, so a space is never at index 0. With no space,
        // the whole trimmed name is returned.
        var i = t.IndexOf(' ');
        return i <= 0 ? t : t[..i];
    }
    /// <summary>
    /// Trims what it keeps, so an address of " 1 High St " is written as "1 High St". Blank
    /// addresses fall through to the suburb.
    /// </summary>
    private static string? Blank(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();
}
