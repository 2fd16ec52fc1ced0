using Raldalio.Application.DTOs.AppointmentCentre;

namespace Raldalio.Client.Appointments;

/// <summary>
/// Approves one shift on the register's decision. Pure: the HTTP call is the
/// seam, and what the carer sees after it is here so it can be tested.
/// </summary>
public static class ApproveOne
{
    /// <summary>
    /// The rule's words for the one case that needs a different action.
    /// </summary>
    public const string DecideWords = "to decide in the shift";

    /// <summary>
    /// Versions stays null when no version is given, so the approval is not pinned.
    /// </summary>
    public static ApptApproveSuggestedRequest Request(string key,
        int? version) => new()
    {
        Keys = new List<string> { key },
        Versions = version is int version_ ? new Dictionary<string, int> { [key] = version_ } : null,
    };

    public static (Next Next, string Toast) Of(
        ApptApproveSuggestedResultDto result, string title)
    {
        if (result.Approved.Count > 0)
        {
            var toast = $"Approved {title} as suggested · "
                + RosterView.HoursText(result.PaidHours) + " paid";
            // Any late entry adds the next-pay-run note.
            return (Next.Done, result.Late.Count > 0
                ? toast + " · paid late, in the next pay run" : toast);
        }
        // With nothing approved and no refusal given, the shift is taken as already handled.
        var refusal = result.Refused.FirstOrDefault() ?? "no longer awaiting review";
        // A refusal counts as needing a decision when it is exactly the rule's words or ends with
        // ": " plus them, so a key-prefixed refusal matches too; the match is ordinal and
        // case-sensitive.
        return refusal.EndsWith($": {DecideWords}", StringComparison.Ordinal) || refusal == DecideWords
            ? (Next.Decide, $"No suggestion for {title}: decide what happened in the shift")
            : (Next.Refused, $"Not approved: {refusal}");
    }

    public enum Next { Done, Decide, Refused }
}
