/*
 * Builds the words for the payroll locking screen from locking DTOs and counts: dates and counts
 * in one shared culture, the fortnight and pay headlines, each row's clients, leader and
 * suggestion, and the labels, titles and bodies of the approve confirmations and their result
 * message. Each method depends only on its arguments, the culture field and the constant
 * sentences, so calls can come in any order. ApproveLabel and ApproveBody clamp the accepted and
 * no-check-in counts the same way, and every ApproveBody text ends with the same sentence on
 * shifts that are left.
 */
using System.Globalization;
using Raldalio.Application.DTOs.Payroll;
using Raldalio.Client.Appointments;
using Raldalio.Core;

namespace EvtaRel.UI.Payroll;

/// <summary>The words of Locking are built in one place so the headline, the list, the detail card
/// and the button that writes say them the one way.</summary>
public static class LockingWords
{
    /// <summary>
    /// Every date and number in this class is formatted with this one culture, so day names, month
    /// names and digit grouping match across the views.
    /// </summary>
    private static readonly CultureInfo Nz = NzCulture.Nz;

    public const string LockDateMeans = "Decisions on shifts up to this day are locked. " +
                                        "Making the pay file moves it to the fortnight's last day, " +
                                        "which locks that fortnight's decisions. It is read here, " +
                                        "never moved.";

    public const string AcceptedInPc3 = "Accepted in the old system";

    public const string NoCheckInNow = "No check-in needed now";

    /// <summary>
    /// Every ApproveBody text ends with this sentence, whichever branch builds the rest.
    /// </summary>
    private const string ApproveLeaves = "A shift changed since this list was read, or not yours to decide, is left and named. " +
                                         "A decision can be changed in Variance review until the fortnight's file is made.";

    public static string Day(DateTime date) => date.ToString("ddd d MMM", Nz);

    public static string DayYear(DateTime date) => date.ToString("ddd d MMM yyyy", Nz);

    public static string Count(int n) => n.ToString("N0", Nz);

    public static string Week(DateTime first, DateTime last) => Day(first) + " to " + Day(last);

    /// <summary>
    /// A null date reads "Not set". Any other date is shown with its year through DayYear.
    /// </summary>
    public static string LockDate(DateTime? date) => date is { } d ? DayYear(d) : "Not set";

    /// <summary>
    /// Each fortnight becomes its label and its lowercased state, and the fortnights are joined
    /// with a middle dot. An empty list reads "None open".
    /// </summary>
    public static string Fortnights(PayrollLockingDto d) =>
        d.Fortnights.Count == 0
            ? "None open"
            : string.Join(" · ", d.Fortnights.Select(f => f.Label + ", " + f.State.ToLowerInvariant()));

    public static string CurrentPay(PayrollLockingDto d)
    {
        // Finds the fortnight whose start equals the current pay start.
        var open = d.Fortnights.FirstOrDefault(f => f.Start == d.CurrentPayStart);
        // With no match, a null current pay start and at least one fortnight fall back to the
        // fortnight list. Any other miss reads "No pay open".
        return open is null
            ? (d.CurrentPayStart is null && d.Fortnights.Count > 0 ? Fortnights(d) : "No pay open")
            : $"Pay for {open.Label}, paid {Day(open.PayDay)}";
    }

    /// <summary>
    /// Only exactly one takes the singular. Zero and larger counts take the plural with the count
    /// formatted.
    /// </summary>
    public static string Earlier(int n) =>
        n == 1 ? "1 shift from an earlier pay period is still waiting"
               : $"{Count(n)} shifts from earlier pay periods are still waiting";

    /// <summary>
    /// The second sentence changes with whether the earlier shifts are already shown in the list.
    /// </summary>
    public static string EarlierLine(bool shown) =>
        shown ? "They are in the list below, with their weeks. Their pay file is not made yet."
              : "Their pay file is not made yet. Show them to add them to the list below.";

    public static string CountsLine(PayrollLockingCountsDto c) =>
        $"{Count(c.Approved)} approved · {Count(c.ApprovedByRule)} approved automatically · " +
        $"{Count(c.Suggested)} waiting with a suggestion · {Count(c.ForALook)} waiting for a look · " +
        $"{Count(c.StillToHappen)} still to happen";

    /// <summary>A state is words beside its colour, not only a colour.</summary>
    public static (string Label, string Tone) WeekState(PayrollLockingCountsDto c) =>
        c.Waiting > 0 ? ("Holds the file back", "bad")
        : c.StillToHappen > 0 ? ("Not over yet", "warn")
        : ("Clear", "good");

    public static string Clients(PayrollLockingRowDto r)
    {
        // The clients are copied into a new list, so adding the others entry leaves the row's own
        // list unchanged.
        var parts = new List<string>(r.Clients);
        // The others entry is added only when the count is above zero, and its text comes from
        // CoverBoard.Others.
        if (r.OtherClients > 0) parts.Add(CoverBoard.Others(r.OtherClients));
        return parts.Count == 0 ? "No client" : string.Join(", ", parts);
    }

    /// <summary>
    /// A whitespace-only name counts as missing. The null-forgiving operator rests on the
    /// IsNullOrWhiteSpace check before it.
    /// </summary>
    public static string Leader(PayrollLockingRowDto r) =>
        string.IsNullOrWhiteSpace(r.LeaderName) ? "No team leader" : r.LeaderName!;

    /// <summary>Where there is no suggestion, say why plainly.</summary>
    public static string Suggested(PayrollLockingRowDto r) =>
        r.Suggestion is { } s ? s + (r.SuggestedHours is { } h ? " · " + RosterView.HoursText(h) : "")
            : r.AcceptedInPc3 && r.CanPayAsRostered
                ? "Pay as rostered, accepted in the old system · " + RosterView.HoursText(r.PaidHours)
            : r.NoCheckInNow && r.CanPayAsRostered
                ? "Pay as rostered, no check-in needed now · " + RosterView.HoursText(r.PaidHours)
            : r.Why == "Not shown" ? "Not shown" : "Decide in the shift";

    /// <summary>
    /// Accepted in the old system is tested first, so a row that has both flags shows only that
    /// line. A row with neither flag gets null, which means no sub-line.
    /// </summary>
    public static string? WhySub(PayrollLockingRowDto r) =>
        r.AcceptedInPc3 ? AcceptedInPc3 :
        r.NoCheckInNow ? NoCheckInNow :
        null;

    /// <summary>
    /// For example, n 5 with 2 accepted and 1 needing no check-in gives "Approve 5 (2 accepted in
    /// the old system, 1 needing no check-in now)".
    /// </summary>
    public static string ApproveLabel(int n, int acceptedInPc3 = 0, int noCheckInNow = 0)
    {
        // Negative counts are clamped to zero, so they read the same as none.
        var accepted = Math.Max(acceptedInPc3, 0);
        var none = Math.Max(noCheckInNow, 0);
        if (accepted + none == 0) return "Approve " + Count(n) + " as suggested";
        // This test comes before the no-check-in test, so when both counts reach n, the accepted
        // wording wins.
        if (accepted >= n) return "Approve " + Count(n) + " accepted in the old system";
        if (none >= n) return "Approve " + Count(n) + " needing no check-in now";

        var parts = new List<string>();
        if (accepted > 0) parts.Add(Count(accepted) + " accepted in the old system");
        if (none > 0) parts.Add(Count(none) + " needing no check-in now");
        return $"Approve {Count(n)} ({string.Join(", ", parts)})";
    }

    /// <summary>
    /// Any positive as-rostered count switches to the wider question.
    /// </summary>
    public static string ApproveTitle(int asRostered) =>
        asRostered > 0 ? "Approve these shifts?" : "Approve as suggested?";

    public static string ApproveBody(int n, double hours, int acceptedInPc3 = 0, int noCheckInNow = 0)
    {
        var accepted = Math.Max(acceptedInPc3, 0);
        var none = Math.Max(noCheckInNow, 0);
        // With no as-rostered shifts, one paragraph states the suggested decision and the total
        // hours.
        if (accepted + none == 0)
        {
            return (n == 1 ? "This shift is" : "These " + Count(n) + " shifts are") +
                   " approved with the decision Variance review suggests, paying " +
                   RosterView.HoursText(hours) + " in all: as rostered, or to the check-out. " +
                   ApproveLeaves;
        }

        // The sentence on suggested shifts is dropped when the as-rostered shifts cover all of n.
        // For example, n 4 with 3 accepted and 1 needing no check-in has no suggested shifts left
        // to mention.
        var text = (n == 1 ? "This shift is" : "These " + Count(n) + " shifts are") +
                   " approved, paying " + RosterView.HoursText(hours) + " in all. " +
                   (accepted + none >= n ? "" : "Those with a suggestion are approved as Variance review suggests. ");
        if (accepted > 0)
        {
            // The singular and plural wording both turn on whether exactly one shift is accepted.
            text += $"{(accepted == 1 ? "The one" : "The " + Count(accepted))} with no suggestion " +
                    $"the old system had already accepted, so {(accepted == 1 ? "it is" : "they are")} " +
                    $"paid as rostered, and History says {(accepted == 1 ? "it was" : "they were")} " +
                    "approved from payroll as the old system had accepted it. ";
        }

        if (none > 0)
        {
            // The same singular and plural choice as above, this time for the shifts that need no
            // check-in.
            text += (none == 1 ? "The one" : "The " + Count(none)) +
                    " whose shift type no longer asks for a check-in " +
                    (none == 1 ? "is" : "are") +
                    " paid as rostered, and History says so. ";
        }

        return text + ApproveLeaves;
    }

    /// <summary>
    /// Only ToCheckOut has its own label. Every other choice falls to "Pay as rostered".
    /// </summary>
    public static string PayLabel(PayrollApproveChoice choice) => choice switch
    {
        PayrollApproveChoice.ToCheckOut => "Pay to check-out",
        _ => "Pay as rostered",
    };

    public static string PayTitle(PayrollApproveChoice choice) => PayLabel(choice) + "?";

    /// <summary>
    /// The wording depends only on the choice: ToCheckOut describes the check-out rule, and any
    /// other choice states the rostered paid hours.
    /// </summary>
    public static string PayBody(PayrollLockingRowDto r, PayrollApproveChoice choice) =>
        $"{r.StaffName}'s shift on {Day(r.Start)}, {RosterView.Clock(r.Start)} to {RosterView.Clock(r.End)}, " +
        (choice == PayrollApproveChoice.ToCheckOut
            ? "is approved and paid from its start to the quarter hour before the check-out (as rostered when the check-out is after the end). "
            : $"is approved and paid as rostered, {RosterView.HoursText(r.PaidHours)}. ") +
        "Its History names you and says it was approved from payroll. The decision can be changed in Variance review until the fortnight's file is made.";

    public static string Done(int approved, IReadOnlyList<string> refused,
        PayrollApproveChoice choice = PayrollApproveChoice.AsSuggested)
    {
        // Any choice not listed, AsSuggested included, reads "approved as suggested".
        var manner = choice switch
        {
            PayrollApproveChoice.AsRostered => "paid as rostered",
            PayrollApproveChoice.ToCheckOut => "paid to the check-out",
            PayrollApproveChoice.ThoseShown => "approved",
            _ => "approved as suggested",
        };
        // Only exactly one takes the singular, so zero reads "0 shifts".
        var text = approved == 1 ? "1 shift " + manner + "." : Count(approved) + " shifts " + manner + ".";
        if (refused.Count == 0) return text;
        // The first three refused shifts are named and the rest are counted. For example, 5
        // refused gives three names, then "· 2 more", after "5 left:".
        var named = string.Join(" · ", refused.Take(3)) + (refused.Count > 3 ? " · " + Count(refused.Count - 3) + " more" : "");
        return $"{text} {Count(refused.Count)} left: {named}";
    }
}
