namespace Raldalio.Core.Funding;

// The setup fee run, stated in one place so that the run's confirmation, the audit it writes, and
// the card the administrator reads do not drift apart.
public static class SetupFeeRules
{
    // The reasons the run records, and so the strings the portal reports.
    public const string NoFeeDueReason = "No setup fee due";
    public const string LeftOutReason = "Left out of this run";

    // Minimum and maximum lengths for a manual note. The minimum stops throwaway reasons; the
    // maximum keeps stored text bounded.
    public const int NoteMinimum = 12;
    public const int NoteMaximum = 500;

    /// <summary>
    /// This is static readonly rather than const because it interpolates an int, and a constant
    /// interpolated string may only use constant strings.
    /// </summary>
    public static readonly string NoteRefusal =
        $"Say why no setup fee is due, in at least {NoteMinimum} characters.";

    public static readonly string NoteTooLong =
        $"The reason is too long. Keep it under {NoteMaximum} characters.";

    public const string AlreadyCharged =
        "This setup fee has already been claimed. A claim made in error is corrected with a credit.";

    public const string NoFeeToMark =
        "There is no setup fee on this funding record to mark as not due.";

    // A one-line problem with a reason, or null when the reason will do.
    public static string? NoteProblem(string? note)
    {
        // A null or whitespace-only note becomes empty and fails the minimum. Surrounding spaces
        // never count towards either limit.
        var trimmed = note?.Trim() ?? string.Empty;
        if (trimmed.Length < NoteMinimum) return NoteRefusal;
        // The maximum is checked against the trimmed length, so a note padded past the limit with
        // spaces is still accepted.
        if (trimmed.Length > NoteMaximum) return NoteTooLong;
        return null;
    }

    // Which state a setup fee is in. Charged takes precedence over everything else.
    public static SetupFeeState StateOf(decimal fee, bool charged, DateTime? notDueAt)
    {
        // A claimed fee stays Charged even when the fee is now zero or a not-due mark exists.
        if (charged) return SetupFeeState.Charged;
        // A fee of zero or below is NoFee whether or not it was marked not due, so a not-due mark
        // only shows on a positive fee.
        if (fee <= 0m) return SetupFeeState.NoFee;
        return notDueAt is null ? SetupFeeState.NotChargedYet : SetupFeeState.NotDue;
    }

    // The card's note line. Null where there is nothing to say beyond what the fee and the claim
    // already show. No trailing full stop.
    public static string? CardNote(SetupFeeState state, DateTime? chargedOn, DateTime? notDueAt, string? notDueBy) =>
        state switch
        {
            SetupFeeState.Charged =>
                chargedOn is { } on ? "Claimed " + Day(on) : "Claimed",
            SetupFeeState.NotChargedYet =>
                "Not claimed yet. The next setup fee run claims it.",
            SetupFeeState.NotDue =>
                "No fee due, marked " + (notDueAt is { } at ? Day(at) : string.Empty) +
                (string.IsNullOrWhiteSpace(notDueBy) ? string.Empty : " by " + notDueBy),
            _ => null
        };

    /// <summary>
    /// The day is written without a leading zero, with the abbreviated month and a two-digit year,
    /// under the NZ culture whatever the server culture is.
    /// </summary>
    private static string Day(DateTime date) => date.ToString("d MMM yy", NzCulture.Nz);
}
