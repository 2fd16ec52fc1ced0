using System.Globalization;
using Raldalio.Core.Forms;

namespace Raldalio.Core.Roster;

/// <summary>
/// Paid leave in advance against leave the person has not yet earned, asked for in a form her
/// manager approves. A leave reads <i>used</i> only because it falls inside an approved advance.
/// </summary>
public static class LeaveAdvanceRules
{
    /// <summary>The field that holds the first date asked for.</summary>
    public const string StartField = "start";

    /// <summary>The field that holds the last date asked for.</summary>
    public const string EndField = "end";

    /// <summary>The field that says what she is asking for.</summary>
    public const string AgreedField = "agreed";

    /// <summary>What an advance's form is called.</summary>
    public const string Part = "lia";

    /// <summary>The form's one approval, which is what <i>approved</i> means here.</summary>
    public const string ApprovalStep = "approval";

    /// <summary>The answer that approves it.</summary>
    public const string ApprovedOutcome = "approved";

    /// <summary>The answer that declines it.</summary>
    public const string DeclinedOutcome = "declined";

    /// <summary>Where an advance stands.</summary>
    public enum Standing
    {
        /// <summary>She has not asked.</summary>
        Asking,

        /// <summary>Asked, and waiting on the approval.</summary>
        Waiting,

        /// <summary>Approved, and not yet over.</summary>
        Approved,

        /// <summary>Approved, and a leave has been taken inside it.</summary>
        Used,

        /// <summary>Approved, and every date in it has gone by with no leave taken.</summary>
        Lapsed,

        /// <summary>Refused.</summary>
        Declined,

        /// <summary>Withdrawn.</summary>
        Withdrawn,
    }

    /// <summary>The first and last date the person asked for, whatever the work stored them as.</summary>
    public static (DateTime? Start, DateTime? End) DatesOf(IReadOnlyDictionary<string, FormValue> answers)
    {
        // The extra .Date drops any time of day, so a date stored with a time still compares as a
        // whole day; a missing field or a field with no date gives null.
        DateTime? start = answers.GetValueOrDefault(StartField)?.Date?.Date;
        DateTime? end = answers.GetValueOrDefault(EndField)?.Date?.Date;
        return (start, end);
    }

    /// <summary>
    /// What an approved advance is now: used once a leave has been taken inside it, lapsed once its
    /// dates have run out. <paramref name="leaveLinked"/> is whether a leave has been taken inside it.
    /// </summary>
    public static Standing OfApproved(DateTime end, DateTime today, bool leaveLinked) =>
        leaveLinked ? Standing.Used
        : today.Date > end.Date ? Standing.Lapsed
        : Standing.Approved;

    /// <summary>Yes if the leave's dates fall inside the advance's dates.</summary>
    public static bool Covers(DateTime start, DateTime end, DateTime leaveStart, DateTime leaveEnd) =>
        leaveStart.Date >= start.Date && leaveEnd.Date <= end.Date;

    /// <summary>The dates, as the person wrote them down.</summary>
    public static string DatesWords(DateTime start, DateTime end)
    {
        // The year on the first date only when the two years differ.
        string first = start.Year == end.Year ? start.ToString("d MMM", NzCulture.Nz) : start.ToString("d MMM yyyy", NzCulture.Nz);
        // The last date always carries its year, so 28 Dec 2025 to 3 Jan 2026 reads "28 Dec 2025
        // to 3 Jan 2026" and 3 Mar to 7 Mar 2026 reads "3 Mar to 7 Mar 2026".
        return first + " to " + end.ToString("d MMM yyyy", NzCulture.Nz);
    }

    /// <summary>How much, once the dates are worked out, in weeks.</summary>
    public static string Weeks(double weeks)
    {
        // Rounding first lets 0.999 count as exactly 1 and read "1 week" rather than "1 weeks".
        double rounded = System.Math.Round(weeks, 2);
        // Invariant culture keeps a full stop as the decimal mark, so 1.5 reads "1.5 weeks" and 2
        // reads "2 weeks".
        return (rounded == 1 ? "1 week" : rounded.ToString("0.##", CultureInfo.InvariantCulture) + " weeks");
    }

    /// <summary>What the pay it takes back says of the advance.</summary>
    public static string PayNote(string reference, string approver, DateTime approvedOn) =>
        $"leave in advance {reference}".TrimEnd() + ", approved by " + approver + " on " + approvedOn.ToString("d MMM yyyy", NzCulture.Nz);

    /// <summary>What the person is being shown about the advance on a leave form.</summary>
    public static string LeaveFormWords(Standing standing, string reference, string approver, DateTime? approvedOn, bool covers) => standing switch
    {
        Standing.Approved or Standing.Used =>
            covers
                ? $"Leave in advance {reference} was approved by {approver} on {approvedOn?.ToString("d MMM yyyy", NzCulture.Nz)}: what is over is paid from the leave still building up."
                : "Leave in advance " + reference + " was approved for other dates, so it does not cover this leave. What is over is paid as unpaid leave.",
        Standing.Asking or Standing.Waiting => "Leave in advance " + reference + " is waiting to be approved.",
        Standing.Declined => "Leave in advance " + reference + " was declined. What is over is paid as unpaid leave.",
        Standing.Lapsed => "Leave in advance " + reference + " lapsed. What is over is paid as unpaid leave.",
        _ => "Leave in advance " + reference + " was withdrawn. What is over is paid as unpaid leave.",
    };
}
