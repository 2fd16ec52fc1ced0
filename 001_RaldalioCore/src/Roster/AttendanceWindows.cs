namespace Raldalio.Core.Roster;

/// <summary>
/// The attendance words and place checks that the check-in and check-out rules share:
/// the stored missed check-in reasons in plain words, whether a reason says the staff
/// member had to leave, and how far a fix lies from a place.
/// </summary>
public static class AttendanceWindows
{
    /// <summary>A stored missed check-in reason in the staff member's words; null for "Other"
    /// and for a reason not listed, which the caller says as it was given.</summary>
    public static string? MissedInWords(string? reason) => reason?.Trim() switch
    {
        "Forgot To Check In" => "I forgot to check in",
        "Phone Not Working" => "My phone or Raldalio was not working",
        "Arrived After Check-In Closed" => "I got there after check-in had closed",
        _ => null,
    };

    /// <summary>Whether the early-finish reason is the staff member having to leave.</summary>
    public static bool StaffLeft(string? reason) =>
        string.Equals(reason?.Trim(), "Staff Had To Leave", StringComparison.OrdinalIgnoreCase);

    /// <summary>A fix needs both coordinates, and 0,0 together is taken as none.</summary>
    public static bool HasFix(decimal? latitude, decimal? longitude) =>
        latitude is not null && longitude is not null && (latitude != 0 || longitude != 0);

    /// <summary>The great-circle distance in whole metres between two fixes; null when either is missing.</summary>
    public static int? DistanceMetres(decimal? latitude, decimal? longitude, decimal? otherLatitude, decimal? otherLongitude)
    {
        if (!HasFix(latitude, longitude) || !HasFix(otherLatitude, otherLongitude))
        {
            return null;
        }

        static double Rad(decimal? d) => (double)d!.Value * Math.PI / 180;
        var dLat = Rad(otherLatitude) - Rad(latitude);
        var dLng = Rad(otherLongitude) - Rad(longitude);
        var h = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(Rad(latitude)) * Math.Cos(Rad(otherLatitude)) * Math.Pow(Math.Sin(dLng / 2), 2);
        return (int)Math.Round(2 * 6371000 * Math.Asin(Math.Min(1, Math.Sqrt(h))));
    }

    /// <summary>What a check-out asks to be written under the organisation's documentation kind:
    /// a journal entry on the service side (SIL) and a note elsewhere for the SIL-else-note kind.</summary>
    public static AttendanceDocumentNeed NeedOf(AttendanceDocumentKind kind, bool serviceSide) => kind switch
    {
        AttendanceDocumentKind.JournalForSilElseNote => serviceSide ? AttendanceDocumentNeed.Journal : AttendanceDocumentNeed.Note,
        AttendanceDocumentKind.Journal => AttendanceDocumentNeed.Journal,
        AttendanceDocumentKind.Note => AttendanceDocumentNeed.Note,
        _ => AttendanceDocumentNeed.JournalOrNote,
    };

    /// <summary>The need in words: "journal entry", "note", or "journal entry or note".</summary>
    public static string NeedWords(AttendanceDocumentNeed need) => need switch
    {
        AttendanceDocumentNeed.Journal => "journal entry",
        AttendanceDocumentNeed.Note => "note",
        _ => "journal entry or note",
    };

    /// <summary>
    /// The range each check-in and check-out setting may take, both ends inclusive, where the
    /// service sends none of its own. The yes/no settings take 0 or 1; the choices their values.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, (int Min, int Max)> SettingRanges =
        new Dictionary<string, (int Min, int Max)>(StringComparer.Ordinal)
        {
            ["CheckInOpensMinutes"] = (0, 120),
            ["ReviewLateInMinutes"] = (0, 120),
            ["CheckInMissedMinutes"] = (0, 240),
            ["MissedCheckInAlertMinutes"] = (0, 240),
            ["ReviewEarlyOutMinutes"] = (0, 120),
            ["ReviewLateOutMinutes"] = (0, 240),
            ["CheckOutOpenHours"] = (1, 24),
            ["NoCheckOutMinutes"] = (0, 1440),
            ["CheckOutMissedOnNextCheckIn"] = (0, 1),
            ["ApproveCleanCheckOut"] = (0, 1),
            ["LocationAtMissedCheckOut"] = (0, 1),
            ["ReviewFarMetres"] = (0, 5000),
            ["GpsAccuracyHintMetres"] = (0, 5000),
            ["ReviewAccuracyAllowanceMetres"] = (0, 5000),
            ["BetterFixMinutes"] = (0, 60),
            ["CheckOutDocumentation"] = (1, 3),
            ["DocumentationKind"] = (1, 4),
            ["DocumentationLookBackDays"] = (0, 90),
            ["MedicationNoteCategory"] = (0, int.MaxValue),
            ["TrendTimes"] = (1, 50),
            ["TrendPercent"] = (1, 100),
            ["TrendWeeks"] = (1, 52),
            ["TrendMinShifts"] = (1, 100),
            ["TrendCountFar"] = (0, 1),
        };

    /// <summary>A setting's value in <paramref name="s"/> by its key, a yes/no as 1 or 0; zero for
    /// a key not in <see cref="SettingRanges"/>.</summary>
    public static int ValueOf(RosterSettings s, string key) => key switch
    {
        "CheckInOpensMinutes" => s.CheckInOpensMinutes,
        "ReviewLateInMinutes" => s.ReviewLateInMinutes,
        "CheckInMissedMinutes" => s.CheckInMissedMinutes,
        "MissedCheckInAlertMinutes" => s.MissedCheckInAlertMinutes,
        "ReviewEarlyOutMinutes" => s.ReviewEarlyOutMinutes,
        "ReviewLateOutMinutes" => s.ReviewLateOutMinutes,
        "CheckOutOpenHours" => s.CheckOutOpenHours,
        "NoCheckOutMinutes" => s.NoCheckOutMinutes,
        "CheckOutMissedOnNextCheckIn" => s.CheckOutMissedOnNextCheckIn ? 1 : 0,
        "ApproveCleanCheckOut" => s.ApproveCleanCheckOut ? 1 : 0,
        "LocationAtMissedCheckOut" => s.LocationAtMissedCheckOut ? 1 : 0,
        "ReviewFarMetres" => s.ReviewFarMetres,
        "GpsAccuracyHintMetres" => s.GpsAccuracyHintMetres,
        "ReviewAccuracyAllowanceMetres" => s.ReviewAccuracyAllowanceMetres,
        "BetterFixMinutes" => s.BetterFixMinutes,
        "CheckOutDocumentation" => (int)s.CheckOutDocumentation,
        "DocumentationKind" => (int)s.DocumentationKind,
        "DocumentationLookBackDays" => s.DocumentationLookBackDays,
        "MedicationNoteCategory" => s.MedicationNoteCategory,
        "TrendTimes" => s.TrendTimes,
        "TrendPercent" => s.TrendPercent,
        "TrendWeeks" => s.TrendWeeks,
        "TrendMinShifts" => s.TrendMinShifts,
        "TrendCountFar" => s.TrendCountFar ? 1 : 0,
        _ => 0,
    };
}
