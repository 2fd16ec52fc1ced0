namespace EvtaRel.UI.Payroll;

/// <summary>
/// The wording of the two pauses around confirming a termination. Lifted out
/// of the page so that it can be pinned by a test: this sentence is Payroll's
/// last chance to notice that the wrong person is about to be dated, and it is
/// the kind of line that gets quietly softened one day without anyone meaning
/// to.
/// </summary>
public static class TerminationPrompt
{
    /// <summary>Heads the summary that sits above the confirmation form.</summary>
    public static string Title(PendingTerminationRow row, bool confirming) =>
        confirming ? $"Confirm termination of {row.FullName}?" : $"Withdraw the request for {row.FullName}?";

    /// <summary>The confirming and the withdrawing buttons are not the same control.</summary>
    public static string Label(bool confirming) =>
        confirming ? "Confirm termination" : "Withdraw request";

    /// <summary>
    /// When confirming, the warning depends on the access state. An ended window needs no caution.
    /// An overdue row with open access warns against cutting off the check-out hour. A row due
    /// today warns against cutting off someone still on shift. When withdrawing, the wording says
    /// access is restored only where it had already ended.
    /// </summary>
    public static string Body(PendingTerminationRow row, bool confirming) => confirming
        ? $"Effective {row.EffectiveLabel}. This closes their employment record and removes their team memberships. " +
          (row.AccessEnded
              ? "Their access has already ended."
              : row.IsOverdue
                  ? "Their access lasts until an hour after their last shift finishes, so that they can check out. Confirming now ends their access straight away. Confirm it once that time has passed instead."
                  : "Confirming today ends their access straight away. If they are still working today, confirm it tomorrow instead.")
        : $"{row.FullName} stays active and the request is cleared. " +
          (row.AccessEnded
              ? "Their access has already ended; withdrawing gives it back."
              : "Nothing is terminated and their access is unaffected.");
}
