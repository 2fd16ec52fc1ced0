using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core.Roster;

namespace Raldalio.Client.Appointments;

/// <summary>
/// The taps behind one check-in and check-out, in plain words, so "when
/// did this happen" is answered in words and not only on the calendar.
/// Pure functions.
/// </summary>
public static class DetailTaps
{
    /// <summary>True when there is any tap to show.</summary>
    public static bool Shows(ApptShiftDetailDto d) =>
        d.Taps is { Count: > 0 };

    /// <summary>"1 tap" or "2 taps".</summary>
    public static string Count(int n) => n == 1 ? "1 tap" : $"{n} taps";

    /// <summary>The heading over the fold. "What was recorded" when any tap
    /// was entered by a team leader or on a computer rather than sent by
    /// the phone.</summary>
    public static string Title(ApptShiftDetailDto d) =>
        d.Taps is { } taps && taps.Any(
            t => t.Source is AttendanceSource.Backfilled or AttendanceSource.Desktop)
            ? "What was recorded"
            : "What the phone sent";

    /// <summary>A tap as a sentence: "Checked in".</summary>
    public static string What(AttendanceKind kind) => kind switch
    {
        AttendanceKind.CheckIn => "Checked in",
        AttendanceKind.CheckOut => "Checked out",
        AttendanceKind.Amendment => "Added details",
        AttendanceKind.PartialLocation => "Sent a better location",
        AttendanceKind.Explanation => "Explained",
        AttendanceKind.Retraction => "Took a tap back",
        AttendanceKind.Correction => "Corrected the times",
        AttendanceKind.Running => "Running late",
        AttendanceKind.Unable => "Cannot come",
        AttendanceKind.BackgroundFix => "Phone's location when the check-out was missed",
        _ => "Sent",
    };

    /// <summary>One row per tap, in the order given, in the words the list
    /// shows.</summary>
    public static IReadOnlyList<DetailTapRow> Rows(ApptShiftDetailDto d)
    {
        var taps = d.Taps ?? [];
        // With no attendance record the location is hidden on every row, including the far and
        // uncertain flags.
        var place = d.Attendance?.GpsShown ?? false;
        var day = d.Card.Start.Date;
        // The full tap list is passed to each row so a retraction can find the tap it withdraws.
        return taps.Select(t => Row(t, taps, day, place)).ToList();
    }

    /// <summary>
    /// Place, far and uncertain all depend on placeShown, so a hidden location leaves no trace of
    /// distance in the row.
    /// </summary>
    public static DetailTapRow Row(
        ApptAttendanceEventDto t, IReadOnlyList<ApptAttendanceEventDto> all,
        DateTime visitDay, bool placeShown) => new(
            What(t.Kind),
            When(t, visitDay),
            placeShown ? Place(t) : null,
            placeShown && t.Far,
            t.Withdrawn,
            Answers(t, all, visitDay),
            placeShown && t.Uncertain);

    /// <summary>When, in words. Time of day alone when the moment falls on
    /// the visit's own day, with the day named when it does not. The time
    /// the phone's clock gave, and also when the tap reached the server if
    /// that was a minute or more later.</summary>
    public static string When(ApptAttendanceEventDto t, DateTime visitDay)
    {
        // Desktop and backfilled taps return early, so the phone wording and the received time
        // never appear for them.
        if (t.Source is AttendanceSource.Desktop)
            return $"{At(t.DeviceAt, visitDay)} on a computer";

        if (t.Source is AttendanceSource.Backfilled)
        {
            var by = $"{At(t.DeviceAt, visitDay)} · entered by {Words(t.EnteredByName) ?? "a team leader"}";
            // The basis for a backfilled entry is appended only when EntryReason is set; otherwise
            // the line ends with who entered it.
            return t.EntryReason is { } reason ? $"{by} · {DetailWords.Basis(reason)}" : by;
        }

        // The clause "by its own clock" is chosen when VerifiedBy is ServerClock; any other value
        // gives just "on the phone".
        var phone = $"{At(t.DeviceAt, visitDay)}{(t.VerifiedBy == ClockVerifiedBy.ServerClock ? " on the phone, by its own clock" : " on the phone")}";
        // A gap under a minute is treated as the same moment, so only real delays add the second
        // time; a negative gap (device clock ahead) is also hidden.
        return (t.ReceivedAt - t.DeviceAt).TotalMinutes >= 1
            ? $"{phone} · reached Raldalio {At(t.ReceivedAt, visitDay)}"
            : phone;
    }

    /// <summary>
    /// Compared by date alone, so a check-out at 00:10 after an evening visit gets its day named,
    /// while any time on the visit's own date shows just the clock.
    /// </summary>
    private static string At(DateTime at, DateTime visitDay) =>
        at.Date == visitDay.Date
            ? RosterView.Clock(at)
            : $"{DetailWords.Day(at)} {RosterView.Clock(at)}";

    /// <summary>Where the phone was, in words, or why there is no pin.</summary>
    public static string? Place(ApptAttendanceEventDto t)
    {
        // These kinds carry no location of their own, so no place text is shown for them even when
        // the place is shown for the visit.
        if (t.Kind is AttendanceKind.Explanation or AttendanceKind.Retraction or AttendanceKind.Unable)
            return null;

        // The reason given when the phone could not get a fix at all.
        if (!t.HasFix)
            return string.IsNullOrEmpty(t.NoFixReason)
                ? "No location"
                : $"No location: {t.NoFixReason}";

        var parts = new List<string>();
        // Far wins over Uncertain, so at most one qualifier follows the distance.
        if (t.DistanceM is { } m)
            parts.Add($"{DetailWords.Metres(m)} from the place"
                + (t.Far ? ", away from it" : t.Uncertain ? ", location uncertain" : ""));
        else
            parts.Add("Location sent, no pin on the place to measure from");
        if (t.AccuracyM is { } a)
            parts.Add($"accurate to {DetailWords.Metres(a)}");

        if (t.MockLocation)
            parts.Add("from a mock location app");

        return string.Join(" · ", parts);
    }

    /// <summary>What the staff member said, in plain order. Empty when they
    /// said nothing. <paramref name="all"/> is the whole visit, for finding the
    /// tap a Take back points at.</summary>
    public static IReadOnlyList<string> Answers(
        ApptAttendanceEventDto t, IReadOnlyList<ApptAttendanceEventDto> all, DateTime visitDay)
    {
        var lines = new List<string>();

        if (t.Kind is AttendanceKind.Retraction)
        {
            // Event ids are matched ignoring case; when no tap in the visit has the id, the
            // wording falls back to an unnamed earlier tap.
            var withdrawn = t.Answers?.Withdraws is { } id
                ? all.FirstOrDefault(x => string.Equals(x.EventId, id, StringComparison.OrdinalIgnoreCase))
                : null;
            // A retraction that extends the shift says which check-out was set aside; a plain one
            // names the withdrawn tap instead.
            if (t.Answers?.ExtendedTo is { } to)
                lines.Add($"Shift extended to {At(to, visitDay)}, so "
                    + (withdrawn is null
                        ? "an earlier check-out"
                        : $"the check-out at {At(withdrawn.DeviceAt, visitDay)}")
                    + " was set aside. Their next check-out counts.");
            else
                lines.Add(withdrawn is null
                    ? "Took back an earlier tap"
                    : $"Took back: {What(withdrawn.Kind)} at {At(withdrawn.DeviceAt, visitDay)}");
        }

        // A retraction with no answers still returns its one line, since the lines list is
        // returned as built so far.
        var a = t.Answers;
        if (a is null)
            return lines;

        if (Words(a.LateNote) is { } why) lines.Add($"Why late: {why}");
        if (Words(a.Reason) is { } left) lines.Add($"Why they left early: {Reason(left)}");
        if (Words(a.LateReason) is { } stayed) lines.Add($"Why they left late: {Reason(stayed)}");
        // Note is skipped when it equals LateNote after trimming, so the same text entered in both
        // fields is not shown twice.
        if (Words(a.Note) is { } note && !string.Equals(note, Words(a.LateNote), StringComparison.Ordinal))
            lines.Add($"Note: {note}");
        // Either field qualifies, but a zero or negative EtaMinutes with an empty Eta adds
        // nothing.
        if (!string.IsNullOrEmpty(a.Eta) || a.EtaMinutes is > 0) lines.Add(Eta(a, t, visitDay));
        if (a.LeftAt is { } lastLeft) lines.Add($"Says they left at {At(lastLeft, visitDay)}");
        if (Words(a.CorrectsKey) is not null) lines.Add("Says this tap was meant for another shift");

        // Zero or negative km are not reported as distance; a KmNote is then shown on its own.
        if (a.ExtraKm is { } km && km > 0)
        {
            lines.Add($"{DetailWords.Km(km)} extra"
                + (a.VehicleUsed is true ? " in their vehicle" : "")
                + (Words(a.KmNote) is { } detail ? $": {detail}" : ""));
        }
        else if (Words(a.KmNote) is { } kmDetail)
        {
            lines.Add($"About the km: {kmDetail}");
        }

        if (a.HopCard is true) lines.Add("Used a HOP card");
        if (a.MedicationConfirmed is true)
            lines.Add("Ticked that the client took their supervised medication");
        else if (a.MedicationConfirmed is false)
        {
            // Medication not taken is shown only when a note explains it; false with no note adds
            // no line.
            if (Words(a.MedicationNote) is { } medication)
                lines.Add($"Medication not taken: {medication}");
        }

        // The first present of address, place name and place id wins, so only one "Says they were
        // at" line appears.
        if (Words(a.ProposedAddress) is { } addressed) lines.Add($"Says they were at: {addressed}");
        else if (Words(t.ProposedPlaceName) is { } named) lines.Add($"Says they were at: {named}");
        else if (a.ProposedPlaceId is not null) lines.Add("Says they were at another of the client's places");

        if (Words(a.WhereReason) is { } where) lines.Add($"Why away from the place: {where}");
        if (Words(a.MissedInReason) is { } missed) lines.Add($"Why no check-in: {MissedInReason(missed)}");
        if (Words(a.MissedInNote) is { } missedNote) lines.Add($"About the missed check-in: {missedNote}");

        // Null means the question was not answered and adds nothing; only an explicit false says
        // they did not tell.
        if (a.ToldManagerOrOffice is true)
            lines.Add($"Told their manager or the office{(Words(a.ToldWho) is { } who ? $": {who}" : "")}");
        else if (a.ToldManagerOrOffice is false)
            lines.Add("Did not tell their manager or the office");

        if (a.DocumentLater is true) lines.Add("Will write the note or journal entry after checking out");
        if (a.DocumentNotWritable is true)
            lines.Add("Was not asked for the note or journal entry: it is not one they can write");

        return lines;
    }

    private static string Eta(
        ApptAttendanceAnswers a, ApptAttendanceEventDto t, DateTime visitDay)
    {
        // Minutes count from the tap; otherwise the text is said as sent.
        if (a.EtaMinutes is { } min and > 0)
            return $"Expects to arrive at {At(t.DeviceAt.AddMinutes(min), visitDay)} ({min} min after the tap)";
        // Reached only when Eta is non-empty, because the caller requires Eta or a positive
        // EtaMinutes and positive minutes return above. A whitespace-only Eta still passes
        // IsNullOrEmpty and prints an empty time.
        return $"Expects to arrive {a.Eta!.Trim()}";
    }

    /// <summary>The stored left-early and left-late reasons, in plain words.
    /// What is not listed is said as it is sent.</summary>
    public static string Reason(string stored) => stored.Trim() switch
    {
        "Client Not Home" => "the client was not home",
        "Client Refused Support" => "the client refused support",
        "Client Ended Support" => "the client ended the support",
        "Staff Member Unwell" => "they were unwell",
        "Staff Had To Leave" => "they had to leave",
        "Forgot" => "they forgot to check out",
        "Shift Extended" => "the shift went longer",
        var other => other,
    };

    /// <summary>The stored missed check-in reasons, in plain words. What is
    /// not listed is said as it is sent.</summary>
    public static string MissedInReason(string stored) => stored.Trim() switch
    {
        "Forgot To Check In" => "they forgot to check in",
        "Phone Not Working" => "their phone or Raldalio was not working",
        "Arrived After Check-In Closed" => "they got there after check-in had closed",
        "Other" => "something else",
        var other => other,
    };

    /// <summary>Null for an empty or blank string, trimmed otherwise.</summary>
    private static string? Words(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();
}

/// <summary>One item on the check: its text, the section it sits in, where
/// it jumps to, and what was said.</summary>
public sealed record DetailCheckItem(
    string Text,
    string Section,
    string Jump,
    string Said,
    string? Phone = null);

/// <summary>Several items of one section that share what was said, shown
/// together.</summary>
public sealed record DetailCheckGroup(
    string Section,
    string Jump,
    IReadOnlyList<string> Texts,
    string Said,
    IReadOnlyList<string>? Phones = null);
