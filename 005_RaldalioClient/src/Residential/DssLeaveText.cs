using Raldalio.Application.DTOs.Residential;
using Raldalio.Core;
using Raldalio.Core.Enums;

namespace Raldalio.Client.Residential;

/// <summary>
/// Leave and the DSS periods sheet: the wording, the choices and the rules the pages use.
/// </summary>
public static class DssLeaveText
{
    public static string EventType(DssEventType t) => t switch
    {
        DssEventType.Admission => "Admission",
        DssEventType.Discharge => "Discharge",
        DssEventType.Death => "Death",
        DssEventType.Transfer => "Transfer",
        DssEventType.FundingChange => "Funding change",
        DssEventType.TemporaryAbsence => "Temporary absence",
        DssEventType.PaymentNotification => "Payment notification",
        DssEventType.NoChange => "No change",
        _ => "Not recorded",
    };

    /// <summary>
    /// The sheet's status in words: a draft, an edited sheet, or one that has been submitted.
    /// </summary>
    public static string SheetStatus(DssCommentSheetStatus? s) => s switch
    {
        DssCommentSheetStatus.Submitted or DssCommentSheetStatus.Acknowledged => "Submitted",
        DssCommentSheetStatus.Draft or DssCommentSheetStatus.Generated => "Draft",
        DssCommentSheetStatus.Edited => "Edited",
        _ => "Not generated",
    };

    /// <summary>
    /// Whether a sheet is locked: it is once it has been submitted.
    /// </summary>
    public static bool IsLocked(DssCommentSheetStatus status) => DssCommentSheetStatusRules.IsSubmitted(status);

    /// <summary>"April 2026", the period a month is for.</summary>
    public static string Period(int month, int year) => new DateTime(year, month, 1).ToString("MMMM yyyy", NzCulture.Nz);

    /// <summary>The previous or next month from one already shown.</summary>
    public static (int Month, int Year) Step(int month, int year, int delta)
    {
        // AddMonths rolls over the year, so stepping back one month from January 2026 gives
        // December 2025.
        var d = new DateTime(year, month, 1).AddMonths(delta);
        return (d.Month, d.Year);
    }

    /// <summary>"3 items, 1 to process" and the other ways that line can end.</summary>
    public static string ProcessedLine(int items, int unprocessed) => items == 0
        ? "No items"
        : unprocessed == 0
            ? $"{items} {Plural(items, "item", "items")}, all processed"
            : $"{items} {Plural(items, "item", "items")}, {unprocessed} to process";

    /// <summary>
    /// Why adding this item cannot be saved, or nothing when it can.
    /// </summary>
    public static string AddItemError(string? description, DateTime? start, DateTime? end)
    {
        // Blank or whitespace-only text counts as missing.
        if (string.IsNullOrWhiteSpace(description))
        {
            return "Say what happened.";
        }
        // The length limit is counted after trimming, so spaces at either end do not count toward
        // the 1000 characters.
        if (description.Trim().Length > 1000)
        {
            return "The description is too long (1000 characters at most).";
        }
        if (start is null)
        {
            return "Enter the date it started.";
        }
        // Only the dates are compared, so an end later in the same day as the start is still
        // allowed. A missing end date passes.
        if (end is { } e && e.Date < start.Value.Date)
        {
            return "The end date is before the start date.";
        }
        return string.Empty;
    }

    /// <summary>How many of these houses' sheets could be sent now.</summary>
    public static int SubmittableSites(RegionalDssSheetDto sheet) =>
        sheet.Sites.Count(s => s.SheetId is not null && !DssCommentSheetStatusRules.IsSubmitted(s.Status));

    /// <summary>
    /// The houses in an area with no sheet for this month.
    /// </summary>
    public static IReadOnlyList<string> HousesWithoutSheet(RegionalDssSheetDto sheet) =>
        sheet.Sites.Where(s => s.SheetId is null).Select(s => s.SiteName.Trim()).ToList();

    /// <summary>
    /// True when there is at least one sheet for the area and every one of them has been sent.
    /// An area with no houses in it at all is not locked.
    /// </summary>
    public static bool AreaLocked(RegionalDssSheetDto sheet) =>
        sheet.Sites.Count > 0 && sheet.Sites.All(s => DssCommentSheetStatusRules.IsSubmitted(s.Status));

    /// <summary>"No houses", "Not started", "Not submitted", "Partly submitted" or "Submitted" for an area's month.</summary>
    public static string AreaStatus(RegionalDssSheetDto sheet)
    {
        // The checks run in this order because an empty list would make All true and report the
        // area as Not started, or as locked.
        if (sheet.Sites.Count == 0)
        {
            return "No houses";
        }
        if (sheet.Sites.All(s => s.SheetId is null))
        {
            return "Not started";
        }
        // Every sheet counting as submitted implies every house has a sheet, assuming that no
        // sheet ID still counts as not submitted.
        if (AreaLocked(sheet))
        {
            return "Submitted";
        }
        return sheet.Sites.Any(s => DssCommentSheetStatusRules.IsSubmitted(s.Status))
            ? "Partly submitted"
            : "Not submitted";
    }

    /// <summary>
    /// What the person is about to do, said in words: which area, which month, what gets locked,
    /// what is still to process and which houses are not on the sheet yet.
    /// </summary>
    public static string SubmitSummary(RegionalDssSheetDto sheet, string areaWord)
    {
        string summary = $"The {areaWord} area's sheet for {Period(sheet.Month, sheet.Year)} will be locked. " +
            "A submitted sheet cannot be changed.";
        // Counts across the whole area's items, including any marked as left off.
        int unprocessed = sheet.Items.Count(i => !i.Processed);
        if (unprocessed > 0)
        {
            summary += $" {unprocessed} {Plural(unprocessed, "item is", "items are")} still to process.";
        }
        var missing = HousesWithoutSheet(sheet);
        if (missing.Count > 0)
        {
            summary += $" {string.Join(", ", missing)} {Plural(missing.Count, "is", "are")} not on it yet: bring the sheet up to date first.";
        }
        return summary;
    }

    public static string LeaveType(ResidentialLeaveType t) => t switch
    {
        ResidentialLeaveType.Holiday => "Holiday",
        ResidentialLeaveType.Hospital => "Hospital",
        ResidentialLeaveType.FamilyVisit => "Family visit",
        ResidentialLeaveType.Respite => "Respite",
        ResidentialLeaveType.Other => "Other",
        _ => "Not recorded",
    };

    public static string LeaveStatus(ResidentialLeaveStatus s) => s switch
    {
        ResidentialLeaveStatus.Requested => "Requested",
        ResidentialLeaveStatus.Approved => "Approved",
        ResidentialLeaveStatus.Declined => "Declined",
        ResidentialLeaveStatus.Cancelled => "Cancelled",
        _ => "Not recorded",
    };

    /// <summary>Whether leave like this still happens: a decline and a cancellation do not.</summary>
    public static bool Happens(ResidentialLeaveStatus s) =>
        s == ResidentialLeaveStatus.Requested || s == ResidentialLeaveStatus.Approved;

    /// <summary>
    /// Whether the leave still happens and has not ended before today.
    /// </summary>
    public static bool IsCurrent(ResidentialLeaveStatus status, DateTime end, DateTime today) =>
        Happens(status) && end.Date >= today.Date;

    /// <summary>
    /// Where an approved leave is now, for the word shown on it; any other leave shows its status.
    /// </summary>
    public static string Phase(ResidentialLeaveStatus status, DateTime start, DateTime end, DateTime today)
    {
        // Requested, declined and cancelled leave never get a phase; they show their status
        // instead.
        if (status != ResidentialLeaveStatus.Approved)
        {
            return LeaveStatus(status);
        }
        // Leave that ends today still counts as Away now, not Returned.
        if (end.Date < today.Date)
        {
            return "Returned";
        }
        if (start.Date > today.Date)
        {
            return "Planned";
        }
        return "Away now";
    }

    /// <summary>The days a leave covers, counting from the first to the last.</summary>
    public static int Days(DateTime start, DateTime end) => Math.Max(1, (end.Date - start.Date).Days + 1);

    /// <summary>
    /// Why a leave cannot be saved, or nothing when it can.
    /// </summary>
    public static string LeaveError(DateTime? start, DateTime? end, bool hasResident)
    {
        if (!hasResident)
        {
            return "Choose the resident.";
        }
        if (start is null)
        {
            return "Enter the first day away.";
        }
        if (end is null)
        {
            return "Enter the day they are back.";
        }
        if (end.Value.Date < start.Value.Date)
        {
            return "They cannot return before they leave.";
        }
        return string.Empty;
    }

    private static string Plural(int n, string one, string many) => n == 1 ? one : many;
}
