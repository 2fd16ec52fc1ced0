namespace Raldalio.Core.Houses;

using System.Globalization;

/// <summary>
/// Pure rules for What Is Here: risk rating, maintenance cycles &amp; states, asset lifecycle,
/// utility presentation, subsidiary rooms and what a residential document may hold.
/// No I/O and no framework dependencies — the web and server layers keep no such
/// rules of their own.
/// </summary>
public static class PropertyRules
{
    /// <summary>
    /// These limits are counted in characters, and other layers check input against them.
    /// </summary>
    public const int NameMax = 200;
    public const int TaskNameMax = 255;
    public const int DescriptionMax = 2000;
    public const int NotesMax = 4000;
    public const int LocationMax = 100;
    public const int PhoneMax = 50;
    public const int AreaMax = 1000;
    public const int PersonNameMax = 200;
    public const int CodeMax = 60;
    public const int SecurityNotesMax = 2000;
    public const int AssemblyPointMax = 300;
    public const int ExitMax = 200;
    public const int PlanDetailsMax = 8000;

    /// <summary>
    /// A maintenance task is "due soon" within this many days.
    /// </summary>
    public const int DueSoonDays = 7;

    /// <summary>
    /// How far ahead the Bookings board looks, and how many it shows.
    /// </summary>
    public const int BookingsAheadDays = 31;
    /// <summary>
    /// This caps how many bookings are listed; the 31 days above cap how far ahead they may be.
    /// </summary>
    public const int BookingsAheadShown = 6;

    /// <summary>Re-reviewing a compliance plan every 12 months.</summary>
    public const int PlanReviewMonths = 12;

    /// <summary>Residential files are smaller than receipts — a hazard photo or a utility bill.</summary>
    public const long FileMaxBytes = 10L * 1024 * 1024;

    /// <summary>
    /// These fixed section slots must not begin with "room:", or RoomOfSlot would read them as
    /// rooms.
    /// </summary>
    public const string SlotAlarm = "alarm";
    public const string SlotDoor = "door";
    public const string SlotSafe = "safe";
    public const string SlotNotes = "notes";

    #region Risk

    /// <summary>
    /// Rates a risk from its likelihood and consequence: their sum, less one, taken into bands,
    /// so high likelihood with high consequence is the worst case.
    /// </summary>
    public static RiskLevel Rating(RiskLevel likelihood, RiskLevel consequence)
    {
        // The sum depends on the numeric values behind RiskLevel, so reordering or renumbering
        // that enum changes every rating. Subtracting one shifts the sum so the band edges read 2
        // and 3 rather than 3 and 4.
        var n = (byte)likelihood + (byte)consequence - 1;
        return n switch
        {
            <= 2 => RiskLevel.Low,
            3 => RiskLevel.Medium,
            _ => RiskLevel.High,
        };
    }

    /// <summary>
    /// Any value not matched, including Low, falls to the last arm, as in the word methods below.
    /// </summary>
    public static string RiskWord(RiskLevel r) => r switch
    {
        RiskLevel.Medium => "Medium",
        RiskLevel.High => "High",
        _ => "Low",
    };

    public static string LikelihoodWord(RiskLevel r) => r switch
    {
        RiskLevel.Medium => "Possible",
        RiskLevel.High => "Likely",
        _ => "Unlikely",
    };

    public static string ConsequenceWord(RiskLevel r) => r switch
    {
        RiskLevel.Medium => "Moderate",
        RiskLevel.High => "Major",
        _ => "Minor",
    };

    /// <summary>
    /// A printed register page needs a permanent, findable number, zero-padded.
    /// </summary>
    public static string HazardCode(int id) => "HAZ-" + id.ToString("D3", CultureInfo.InvariantCulture);
    #endregion
    #region Maintenance

    /// <summary>
    /// Where a task stands, which is never stored — it follows from the date.
    /// </summary>
    public static MaintenanceState State(MaintenanceStatus status, DateTime? nextDue, DateTime today, int dueSoonDays = DueSoonDays)
    {
        // Completed and Cancelled are checked before any date, so a finished task is never
        // reported overdue, however old its due date.
        if (status == MaintenanceStatus.Completed) return MaintenanceState.Completed;
        if (status == MaintenanceStatus.Cancelled) return MaintenanceState.Cancelled;
        if (nextDue is { } due)
        {
            // Only the date part counts: a task due earlier today is not overdue, and overdue
            // outranks InProgress.
            if (due.Date < today.Date) return MaintenanceState.Overdue;
            // The window is inclusive at both ends. With 7 days, a task due today or exactly a
            // week from today is DueSoon, and one due in 8 days is not.
            if (due.Date <= today.Date.AddDays(dueSoonDays)) return MaintenanceState.DueSoon;
        }
        // With no due date, or one beyond the window, only the stored status decides between
        // InProgress and Upcoming.
        return status == MaintenanceStatus.InProgress ? MaintenanceState.InProgress : MaintenanceState.Upcoming;
    }

    /// <summary>
    /// Moves a date forward by one interval of the frequency; a one-off task has no next date.
    /// </summary>
    public static DateTime? Step(DateTime from, MaintenanceFrequency f) => f switch
    {
        MaintenanceFrequency.Weekly => from.Date.AddDays(7),
        MaintenanceFrequency.Monthly => from.Date.AddMonths(1),
        MaintenanceFrequency.Quarterly => from.Date.AddMonths(3),
        MaintenanceFrequency.SixMonthly => from.Date.AddMonths(6),
        MaintenanceFrequency.Annually => from.Date.AddMonths(PlanReviewMonths),
        // A one-off task is done once.
        _ => null,
    };

    /// <summary>
    /// The next date counts from the day the task was completed, not from its previous due date, so
    /// a late completion moves the whole cycle later.
    /// </summary>
    public static DateTime? NextDue(MaintenanceFrequency f, DateTime completedOn) => Step(completedOn, f);

    /// <summary>
    /// The one-off wording is also the fallback for any frequency not listed here.
    /// </summary>
    public static string FrequencyWord(MaintenanceFrequency f) => f switch
    {
        MaintenanceFrequency.Weekly => "Weekly",
        MaintenanceFrequency.Monthly => "Monthly",
        MaintenanceFrequency.Quarterly => "Quarterly",
        MaintenanceFrequency.SixMonthly => "Six-monthly",
        MaintenanceFrequency.Annually => "Yearly",
        _ => "One-off",
    };

    /// <summary>
    /// "Every 12 months" matches Step only while PlanReviewMonths is 12, because yearly tasks step
    /// by that constant.
    /// </summary>
    public static string EveryWord(MaintenanceFrequency f) => f switch
    {
        MaintenanceFrequency.Weekly => "Every week",
        MaintenanceFrequency.Monthly => "Every month",
        MaintenanceFrequency.Quarterly => "Every 3 months",
        MaintenanceFrequency.SixMonthly => "Every 6 months",
        MaintenanceFrequency.Annually => "Every 12 months",
        _ => "Once",
    };

    public static string StateWord(MaintenanceState s) => s switch
    {
        MaintenanceState.Overdue => "Overdue",
        MaintenanceState.DueSoon => "Due soon",
        MaintenanceState.InProgress => "In progress",
        MaintenanceState.Completed => "Completed",
        MaintenanceState.Cancelled => "Cancelled",
        _ => "Upcoming",
    };
    #endregion
    #region Assets

    /// <summary>An event that takes the thing out of use.</summary>
    public static bool Removes(AssetEventType t) =>
        t is AssetEventType.Replaced or AssetEventType.Disposed or AssetEventType.Removed;
    /// <summary>
    /// An event type not listed here reads as "Other".
    /// </summary>
    public static string EventWord(AssetEventType t) => t switch
    {
        AssetEventType.Damaged => "Damaged",
        AssetEventType.Repaired => "Repaired",
        AssetEventType.Replaced => "Replaced",
        AssetEventType.Disposed => "Disposed",
        AssetEventType.Removed => "Removed",
        AssetEventType.ReturnedToUse => "Returned to use",
        _ => "Other",
    };

    /// <summary>An asset's standing from its log — the log is the history, the standing its latest entry.</summary>
    public static string ConditionWord(AssetEventType? latest, bool removed) => removed
        ? "Removed"
        : latest switch
        {
            AssetEventType.Damaged => "Repairing",
            AssetEventType.Repaired => "Repaired",
            _ => "In use",
        };
    #endregion
    #region Utilities

    /// <summary>
    /// Any method not listed here reads as "Manual".
    /// </summary>
    public static string PaymentWord(UtilityPaymentMethod m) => m switch
    {
        UtilityPaymentMethod.DirectDebit => "Direct debit",
        UtilityPaymentMethod.DirectCredit => "Direct credit",
        UtilityPaymentMethod.AutomaticPayment => "Automatic payment",
        _ => "Manual",
    };

    /// <summary>An account number shown only by its last four characters.</summary>
    public static string MaskAccount(string account)
    {
        var a = account.Trim();
        // Trimming first keeps padding out of the last four characters. Four characters or fewer
        // show nothing at all, for example "1234" gives "••••", and "12-3456-0001234-00" gives
        // "••••4-00". A null account throws.
        return a.Length > 4 ? "••••" + a[^4..] : "••••";
    }
    #endregion
    #region Rooms and files
    /// <summary>
    /// A subsidiary room's slot: the fixed sections are single slots, a
    /// room's slot is "room:{id}".
    /// </summary>
    public static string RoomSlot(int roomId) => "room:" + roomId.ToString(CultureInfo.InvariantCulture);

    /// <summary>The room behind a slot, or <c>null</c> for a section (and for a <c>room:</c> slot without a number).</summary>
    public static int? RoomOfSlot(string slot) =>
        slot.StartsWith("room:", StringComparison.Ordinal) &&
        int.TryParse(slot[5..], NumberStyles.Integer, CultureInfo.InvariantCulture, out var id)
            ? id : null;

    /// <summary>A label starting with a digit reads as "Room …", an empty one as "Room"; any other is itself.</summary>
    public static string RoomWord(string label) => label is [] ? "Room" : label is [var c, ..] && char.IsDigit(c) ? "Room " + label : label;

    /// <summary>
    /// Any slot that is not one of the four sections reads "Room", including every "room:{id}" slot
    /// and unknown text.
    /// </summary>
    public static string SlotWord(string slot) => slot switch
    {
        SlotAlarm => "Alarm",
        SlotDoor => "Front door",
        SlotSafe => "Safe",
        SlotNotes => "Security notes",
        _ => "Room",
    };

    /// <summary>
    /// What a residential document may be, by its bytes. A service
    /// history is a PDF, a hazard photo a picture.
    /// </summary>
    public static string? FileContentType(ResidentialFileKind kind, ReadOnlySpan<byte> head)
    {
        // The type is detected from the leading bytes, not from the file name or a type the client
        // declares. A hazard photo accepts only JPEG or PNG, and every other kind also accepts
        // PDF. Anything else gives null.
        var type = FundRules.ReceiptContentType(head);
        return type switch
        {
            "image/jpeg" or "image/png" => type,
            "application/pdf" when kind != ResidentialFileKind.HazardPhoto => type,
            _ => null,
        };
    }

    /// <summary>
    /// Keep this text in step with the switch in FileContentType.
    /// </summary>
    public static string FileTypesWord(ResidentialFileKind kind) =>
        kind == ResidentialFileKind.HazardPhoto ? "JPEG or PNG" : "PDF, JPEG or PNG";
    #endregion
}
