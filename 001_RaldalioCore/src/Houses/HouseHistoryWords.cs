using System.Text.Json;
using Raldalio.Core.Roster;

namespace Raldalio.Core.Houses;

/// <summary>
/// The words a house record's history reads in. A change is logged with its arguments as JSON beside it, and the sentence
/// is built from them here, so the record carries what actually happened and reads the same tomorrow as today.
/// </summary>
public static class HouseHistoryWords
{
    /// <summary>The arguments as JSON. Empty pairs are left out, so a detail need not know which of them a change carried.</summary>
    public static string? Args(params (string Key, string? Value)[] pairs)
    {
        // Pairs with a null or empty value are dropped before the dictionary is built. A repeated
        // key among the kept pairs makes ToDictionary throw, so each key may be passed with a
        // value at most once.
        var shown = pairs
            .Where(p => !string.IsNullOrEmpty(p.Value))
            .ToDictionary(p => p.Key, p => p.Value!);
        // Null rather than "{}" when nothing is left, so a change with no details stores no JSON
        // at all. Read turns either back into an empty dictionary.
        return shown.Count == 0 ? null : JsonSerializer.Serialize(shown);
    }

    /// <summary>The arguments a detail was built with. Empty when there are none, or when the JSON will not read.</summary>
    public static IReadOnlyDictionary<string, string> Read(string? json)
    {
        // Null, empty or whitespace JSON means no arguments. The empty dictionary lets every
        // lookup in Sentence fall back to "".
        if (string.IsNullOrWhiteSpace(json)) return new Dictionary<string, string>();
        // Any JsonException yields no arguments, so one malformed row still renders a sentence
        // instead of failing the whole history. A literal JSON null deserialises to null and is
        // caught by the ?? as well.
        try { return JsonSerializer.Deserialize<Dictionary<string, string>>(json) ?? new Dictionary<string, string>(); }
        catch (JsonException) { return new Dictionary<string, string>(); }
    }

    /// <summary>
    /// What a change is <i>about</i> — <c>Resident</c>, <c>Money</c>, <c>Codes</c> — rather than how it read. History
    /// narrows to these.
    /// </summary>
    public static string KindWord(ResidentialHistoryKind kind) => unchecked((short)kind) switch
    {
        < 10 => "House",
        < 20 => "Room",
        < 40 => "Resident",
        < 60 => "Absence",
        < 80 => "Staff",
        < 200 => "Setting",
        < 300 => "Note",
        < 400 => "Money",
        < 450 => "Property",
        < 480 => "Safety",
        < 500 => "Codes",
        _ => "Other",
    };

    /// <summary>
    /// The sentence a change reads as. <paramref name="person"/> is only for the kinds that plainly concern one person —
    /// a placement, its correction, staffing their team, their hours and their absences — where naming them reads truer
    /// than the generic word.
    /// </summary>
    public static string Sentence(ResidentialHistoryKind kind, string? argsJson, string? person,
        string? endReason = null, string? absenceReason = null)
    {
        // Every argument is optional. Arg returns "" for a missing key, so a sentence may lose a
        // word but never throws.
        var args = Read(argsJson);
        // The two generic words must stay exactly "A resident" and "A staff member": Lower only
        // recognises these strings when lower-casing them mid-sentence.
        var who = person ?? "A resident";
        var staff = person ?? "A staff member";
        string Arg(string key) => args.TryGetValue(key, out var v) ? v : "";
        var room = Arg("room");
        // An empty room label reads as the given fallback, so "Added " becomes "Added a room"
        // rather than a sentence with a gap.
        string Room(string fallback) => room.Length > 0 ? room : fallback;

        // Arms are tried in order. Each guarded arm, such as HoursSet with hours, has to come
        // before its unguarded twin, or the guarded one is never reached. Any kind without an arm
        // reads "Changed the house".
        return kind switch
        {
            ResidentialHistoryKind.HouseCreated => "Added the house",
            ResidentialHistoryKind.HouseDetailsChanged => Arg("fields").Length > 0
                ? "Changed the house details: " + Arg("fields")
                : "Changed the house details",
            ResidentialHistoryKind.HouseAddressChanged => "Changed the address",
            ResidentialHistoryKind.TenancyChanged => "Changed the tenancy",
            ResidentialHistoryKind.HouseClosed => "Closed the house",
            ResidentialHistoryKind.HouseReopened => "Reopened the house",
            ResidentialHistoryKind.LayoutChanged => "Changed the layout",
            ResidentialHistoryKind.HouseJoinedSite => "Put the house on the site " + Arg("site"),
            ResidentialHistoryKind.HouseLeftSite => "Took the house off the site " + Arg("site"),
            ResidentialHistoryKind.RoomAdded => "Added " + Room("a room"),
            ResidentialHistoryKind.RoomChanged => "Changed " + Room("a room"),
            ResidentialHistoryKind.RoomDeleted => "Deleted " + Room("a room"),
            ResidentialHistoryKind.RoomAvailabilityChanged => Room("A room") + " is now " + Arg("to"),
            ResidentialHistoryKind.ResidentPlaced => who + " placed, entry " + Arg("entry"),
            ResidentialHistoryKind.ResidentMovedHouse =>
                who + " moved " + (Arg("direction") == "in" ? "in from " : "to ") + Arg("house") + ", " + Arg("date"),
            ResidentialHistoryKind.ResidentExited =>
                who + (Arg("planned") == "1" ? " planned to leave " : " left ") + Arg("exit")
                    + (endReason is null ? "" : ", " + endReason),
            ResidentialHistoryKind.PlacementCorrected =>
                "Corrected the stay of " + Lower(who) + (Arg("what").Length > 0 ? ": " + Arg("what") : ""),
            ResidentialHistoryKind.RoomAssigned => who + " assigned to " + Room("a room"),
            ResidentialHistoryKind.RoomUnassigned => who + " taken out of " + Room("their room"),
            ResidentialHistoryKind.ChecklistItemDone => "Ticked " + Arg("item") + " for " + Lower(who),
            ResidentialHistoryKind.ChecklistItemCleared => "Cleared " + Arg("item") + " for " + Lower(who),
            ResidentialHistoryKind.PlacementRemoved => "Removed a stay of " + Lower(who) + " recorded in error",
            ResidentialHistoryKind.PlacementReopened => "Reopened the stay of " + Lower(who),
            ResidentialHistoryKind.OwnStaffSet => who + " has their own staff: " + Arg("staff"),
            ResidentialHistoryKind.OwnStaffEnded => who + " shares the house's staff again",
            ResidentialHistoryKind.HoursSet when Arg("hours") is { Length: > 0 } hours =>
                who + " is funded " + hours + "h a week from " + Arg("from"),
            ResidentialHistoryKind.HoursSet => who + " has no funded hours from " + Arg("from"),
            ResidentialHistoryKind.AbsenceRecorded =>
                who + " away" + (absenceReason is null ? "" : ", " + absenceReason.ToLowerInvariant()) + " from " + Arg("from"),
            ResidentialHistoryKind.AbsenceReturned => who + " returned " + Arg("returned"),
            ResidentialHistoryKind.AbsenceCorrected => "Corrected an absence of " + Lower(who),
            ResidentialHistoryKind.AbsenceDeleted => "Deleted an absence of " + Lower(who),
            ResidentialHistoryKind.AbsenceClippedAtExit => "Ended an absence of " + Lower(who) + " at their exit",
            ResidentialHistoryKind.StaffAdded => "Added " + staff + " to the house, from " + Arg("start"),
            ResidentialHistoryKind.StaffEnded =>
                staff + (Arg("planned") == "1" ? " ends at the house " : " ended at the house ") + Arg("end"),
            ResidentialHistoryKind.StintEndedAtTermination => staff + " ended at the house on termination",
            ResidentialHistoryKind.MembershipApplied => "Applied a planned team change for " + Lower(staff),
            ResidentialHistoryKind.MembershipBlocked => "Could not apply a planned team change for " + Lower(staff),
            ResidentialHistoryKind.MembershipAligned => "Aligned the house team",
            ResidentialHistoryKind.MarkerEnded => "Ended a house team link",
            ResidentialHistoryKind.HouseSettingChanged => "Changed the briefing look-back",
            ResidentialHistoryKind.SiteMinimumChanged =>
                "Set the staff on the site " + Arg("site") + " at all times to " + Arg("to"),
            ResidentialHistoryKind.SiteBudgetChanged when Arg("to") is { Length: > 0 } to =>
                "Set the site's own hours a week for the site " + Arg("site") + " to " + to,
            ResidentialHistoryKind.SiteBudgetChanged =>
                "Cleared the site's own hours a week for the site " + Arg("site"),
            ResidentialHistoryKind.SiteManagerChanged when Arg("to") is { Length: > 0 } to =>
                "Made " + to + " the residential manager of the site " + Arg("site"),
            ResidentialHistoryKind.SiteManagerChanged =>
                "Cleared the residential manager of the site " + Arg("site"),
            ResidentialHistoryKind.HouseNoteAdded => "Added house note: " + Arg("title"),
            ResidentialHistoryKind.HouseNoteChanged => "Changed house note: " + Arg("title"),
            ResidentialHistoryKind.HouseNoteDeleted => "Deleted a house note written by " + staff,
            ResidentialHistoryKind.FundSetUp =>
                "Set up the house fund: " + Arg("amount") + " " + Arg("frequency").ToLowerInvariant() + ", next top-up " + Arg("next"),
            ResidentialHistoryKind.FundScheduleChanged =>
                "Changed the house fund: " + Arg("amount") + " " + Arg("frequency").ToLowerInvariant() + ", next top-up " + Arg("next"),
            ResidentialHistoryKind.FundTopUpsSkipped => "Moved the next top-up on, skipping " + Arg("skipped"),
            ResidentialHistoryKind.FundTurnedOff => "Turned the house fund off",
            ResidentialHistoryKind.FundBankReferenceChanged => "Changed the house fund's bank reference",
            ResidentialHistoryKind.FundBankReferenceRevealed => "Revealed the house fund's bank reference",
            ResidentialHistoryKind.FundEntryReversed => "Reversed entry " + Arg("entry") + ", " + Arg("what") + ": " + Arg("reason"),
            ResidentialHistoryKind.FundEntryCorrected => "Corrected entry " + Arg("entry") + ", " + Arg("what") + ": " + Arg("reason"),
            ResidentialHistoryKind.FundReceiptAddedToOthersEntry =>
                "Added a receipt to entry " + Arg("entry") + ", " + Arg("what"),
            ResidentialHistoryKind.FundReceiptRemoved =>
                "Removed receipt " + Arg("file") + " from entry " + Arg("entry") + (Arg("reason").Length > 0 ? ": " + Arg("reason") : ""),

            // Asset and belonging words carry the item's name, never its id.
            ResidentialHistoryKind.AssetAdded => "Added " + Arg("name") + " to the asset register",
            ResidentialHistoryKind.AssetEdited => "Changed asset " + Arg("name"),
            ResidentialHistoryKind.AssetRemoved => "Took " + Arg("name") + " off the asset register" + Because(Arg("reason")),
            ResidentialHistoryKind.AssetReturned => "Returned " + Arg("name") + " to use",
            ResidentialHistoryKind.AssetEventLogged => Arg("name") + ": " + Arg("event").ToLowerInvariant() + " on " + Arg("date"),
            ResidentialHistoryKind.AssetEventDeleted =>
                "Deleted a " + Arg("event").ToLowerInvariant() + " event on " + Arg("name") + Because(Arg("reason")),
            ResidentialHistoryKind.BelongingAdded =>
                "Added " + Arg("name") + " to the belongings of " + Lower(who),
            ResidentialHistoryKind.BelongingEdited => "Changed belonging " + Arg("name") + " of " + Lower(who),
            ResidentialHistoryKind.BelongingRemoved =>
                "Took " + Arg("name") + " of " + Lower(who) + " off the register" + Because(Arg("reason")),
            // A belonging's move names the person it belongs to.
            ResidentialHistoryKind.BelongingMoved =>
                Arg("name") + " of " + Lower(who) + " moved " + (Arg("direction") == "in" ? "in from " : "to ") + Arg("house"),
            ResidentialHistoryKind.BelongingEventLogged =>
                Arg("name") + " of " + Lower(who) + ": " + Arg("event").ToLowerInvariant() + " on " + Arg("date"),
            ResidentialHistoryKind.BelongingEventDeleted =>
                "Deleted a " + Arg("event").ToLowerInvariant() + " event on " + Arg("name") + " of " + Lower(who) + Because(Arg("reason")),
            ResidentialHistoryKind.BelongingReturned => "Returned " + Arg("name") + " of " + Lower(who) + " to use",

            // House-property words carry the task's title and never its id.
            ResidentialHistoryKind.MaintenanceAdded =>
                "Added maintenance task " + Arg("task") + (Arg("due").Length > 0 ? ", next due " + Arg("due") : ""),
            ResidentialHistoryKind.MaintenanceEdited => "Changed maintenance task " + Arg("task"),
            ResidentialHistoryKind.MaintenanceStarted => "Started " + Arg("task"),
            ResidentialHistoryKind.MaintenanceCompleted =>
                "Completed " + Arg("task") + " on " + Arg("date") + (Arg("next").Length > 0 ? ", next due " + Arg("next") : ""),
            ResidentialHistoryKind.MaintenanceCancelled => "Cancelled " + Arg("task") + Because(Arg("reason")),
            ResidentialHistoryKind.MaintenanceReactivated => "Reactivated " + Arg("task") + ", next due " + Arg("due"),
            ResidentialHistoryKind.MaintenanceBooked => "Booked a visit for " + Arg("task") + " on " + Arg("date"),
            ResidentialHistoryKind.MaintenanceBookingCleared => "Cleared the booking for " + Arg("task"),
            ResidentialHistoryKind.MaintenanceDeleted => "Deleted maintenance task " + Arg("task") + Because(Arg("reason")),
            ResidentialHistoryKind.CompletionCorrected =>
                "Corrected the completion of " + Arg("task") + " on " + Arg("date"),
            ResidentialHistoryKind.CompletionDeleted =>
                "Deleted the completion of " + Arg("task") + " on " + Arg("date") + Because(Arg("reason")),
            ResidentialHistoryKind.InvoiceAdded => "Added an invoice to " + Arg("task") + ", " + Arg("date"),
            ResidentialHistoryKind.InvoiceReplaced => "Replaced the invoice on " + Arg("task") + ", " + Arg("date"),
            ResidentialHistoryKind.InvoiceRemoved => "Removed the invoice on " + Arg("task") + ", " + Arg("date") + Because(Arg("reason")),
            ResidentialHistoryKind.LastDoneSetByHand =>
                "Set the last done date of " + Arg("task") + " to " + Arg("date"),

            // Utility and trade words carry the contract's label and never its id.
            ResidentialHistoryKind.UtilityAdded => "Added utility " + Arg("what"),
            ResidentialHistoryKind.UtilityEdited => "Changed utility " + Arg("what"),
            ResidentialHistoryKind.UtilityDeleted => "Deleted utility " + Arg("what") + Because(Arg("reason")),
            ResidentialHistoryKind.TradeAdded => "Added trade " + Arg("what"),
            ResidentialHistoryKind.TradeEdited => "Changed trade " + Arg("what"),
            ResidentialHistoryKind.TradeDeleted => "Deleted trade " + Arg("what") + Because(Arg("reason")),

            // The damage report carries the text, never its id; severity and status read in lower case.
            ResidentialHistoryKind.DamageReported =>
                "Reported damage: " + Arg("what") + (Arg("severity").Length > 0 ? ", " + Arg("severity").ToLowerInvariant() : ""),
            ResidentialHistoryKind.DamageChanged =>
                "Changed the damage report " + Arg("what") + (Arg("status").Length > 0 ? ", now " + Arg("status").ToLowerInvariant() : ""),
            ResidentialHistoryKind.DamageBooked => "Booked a repair visit for " + Arg("what") + " on " + Arg("date"),
            ResidentialHistoryKind.DamageBookingCleared => "Cleared the repair visit for " + Arg("what"),
            ResidentialHistoryKind.DamageRepaired => "Repaired " + Arg("what") + " on " + Arg("date"),
            ResidentialHistoryKind.DamageDeleted => "Deleted the damage report " + Arg("what") + Because(Arg("reason")),
            ResidentialHistoryKind.DamageDocumentAdded => "Added a document to the damage report " + Arg("what"),

            // The hazard words carry the one-line summary, never its id; the rating reads as the score it is.
            ResidentialHistoryKind.HazardRaised =>
                "Raised hazard " + Arg("hazard") + ", rated " + Arg("rating"),
            ResidentialHistoryKind.HazardEdited =>
                "Changed hazard " + Arg("hazard") + (Arg("rating").Length > 0 ? ", now rated " + Arg("rating") : ""),
            ResidentialHistoryKind.HazardReviewed =>
                "Reviewed hazard " + Arg("hazard") + (Arg("rating").Length > 0 ? ", rated " + Arg("rating") : ""),
            ResidentialHistoryKind.HazardClosed => "Closed hazard " + Arg("hazard"),
            ResidentialHistoryKind.HazardReopened => "Reopened hazard " + Arg("hazard") + Because(Arg("reason")),
            ResidentialHistoryKind.HazardDeleted => "Deleted hazard " + Arg("hazard") + Because(Arg("reason")),
            ResidentialHistoryKind.HazardPhotoAdded =>
                "Added " + Arg("count") + (Arg("count") == "1" ? " photo" : " photos") + " to hazard " + Arg("hazard"),
            ResidentialHistoryKind.HazardPhotoDeleted => "Deleted a photo of hazard " + Arg("hazard") + Because(Arg("reason")),

            ResidentialHistoryKind.EvacuationPlanChanged => "Changed the evacuation plan",
            ResidentialHistoryKind.EvacuationPlanReviewed =>
                "Recorded a review of the evacuation plan on " + Arg("date")
                    + (Arg("next").Length > 0 ? ", next due " + Arg("next") : ""),
            ResidentialHistoryKind.PlanDocumentAdded => "Added the evacuation plan document",
            ResidentialHistoryKind.PlanDocumentReplaced => "Replaced the evacuation plan document",
            ResidentialHistoryKind.PlanDocumentRemoved => "Removed the evacuation plan document" + Because(Arg("reason")),

            ResidentialHistoryKind.FireInspectionRecorded =>
                "Recorded a fire inspection on " + Arg("date")
                    + (Arg("result").Length > 0 ? ", " + Arg("result").ToLowerInvariant() : ""),
            ResidentialHistoryKind.FireInspectionChanged => "Changed the fire inspection of " + Arg("date"),
            ResidentialHistoryKind.FireInspectionDeleted =>
                "Deleted the fire inspection of " + Arg("date") + Because(Arg("reason")),

            ResidentialHistoryKind.FireDrillRecorded => "Recorded a fire drill on " + Arg("date"),
            ResidentialHistoryKind.FireDrillChanged => "Changed the fire drill of " + Arg("date"),
            ResidentialHistoryKind.FireDrillDeleted => "Deleted the fire drill of " + Arg("date") + Because(Arg("reason")),

            ResidentialHistoryKind.FireAlarmRecorded => "Recorded a fire alarm activation on " + Arg("date"),
            ResidentialHistoryKind.FireAlarmChanged => "Changed the fire alarm activation of " + Arg("date"),
            ResidentialHistoryKind.FireAlarmDeleted =>
                "Deleted the fire alarm activation of " + Arg("date") + Because(Arg("reason")),

            ResidentialHistoryKind.CodesChanged => "Changed the codes: " + Arg("slots"),
            ResidentialHistoryKind.SecurityNotesChanged =>
                Arg("cleared") == "1" ? "Cleared the security notes" : "Changed the security notes",
            ResidentialHistoryKind.CodeRevealed =>
                "Revealed the " + Arg("slot").ToLowerInvariant() + (Arg("slot") == "Security notes" ? "" : " code"),
            _ => "Changed the house",
        };
    }

    /// <summary>The reason a line gives, written as part of the sentence — or nothing at all when none was given.</summary>
    private static string Because(string reason) => reason.Length > 0 ? ": " + reason : "";

    /// <summary>Lower-cases the generic word so it reads mid-sentence; a person's name stays as written.</summary>
    private static string Lower(string s) => s is "A resident" or "A staff member"
        ? char.ToLowerInvariant(s[0]) + s[1..] : s;
}
