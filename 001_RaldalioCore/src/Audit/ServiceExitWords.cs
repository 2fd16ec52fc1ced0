using System;
using Raldalio.Core.Enums;
using Raldalio.Core.Services;

namespace Raldalio.Core.Audit
{
    /// <summary>
    /// The words a service exit is put down in for the history. An exit raised, withdrawn,
    /// approved, declined or resubmitted is a change of the record, and a label must say
    /// what the change was.
    /// </summary>
    public static class ServiceExitWords
    {
        /// <summary>A NASC cancellation withdrawn; the line carries on.</summary>
        public const string NoticeWithdrawn = "NASC cancellation withdrawn — the line runs on as it was";

        /// <summary>A line ended because it was added in error.</summary>
        public const string RecordedInError = "Line ended — it was added in error; no approval was needed";

        /// <summary>Any other change to a service exit.</summary>
        public const string Changed = "Service exit changed";

        /// <summary>
        /// Exit raised. A transfer is recorded the same way: the line ended because the
        /// client moved to another service line.
        /// </summary>
        public static string Raised(ReasonForExit? reason, bool addedInError, bool transfer,
                                    DateTime lastDay)
            => transfer
                ? "Transferred to another service line — this line ended " + Day(lastDay)
                : addedInError
                    ? "Exit raised — the line was added in error"
                    : "Exit raised — last day " + Day(lastDay) + ", "
                      + ExitNascMail.ReasonText(reason);

        /// <summary>
        /// A cancellation from NASC loaded, waiting for a service manager to complete it.
        /// </summary>
        public static string NoticeLoaded(DateTime lastDay, DateTime received)
            => "NASC cancellation loaded — received " + Day(received) + ", last day " + Day(lastDay)
               + "; ready for a service manager to complete";

        /// <summary>
        /// A NASC cancellation completed into an exit.
        /// </summary>
        public static string Completed(ReasonForExit? reason, DateTime lastDay)
            => "Exit completed from the NASC cancellation — last day " + Day(lastDay)
               + ", " + ExitNascMail.ReasonText(reason);

        /// <summary>A decline, with its reason.</summary>
        public static string Declined(string reason) => "Exit declined — " + reason.Trim();

        /// <summary>
        /// The exit corrected on a declined line and sent again.
        /// </summary>
        public static string Resubmitted(ReasonForExit? reason, bool addedInError, DateTime lastDay)
            => addedInError
                ? "Exit corrected and sent again — the line was added in error"
                : "Exit corrected and sent again — last day " + Day(lastDay) + ", "
                  + ExitNascMail.ReasonText(reason);

        /// <summary>
        /// A withdrawal, worded by where the line stands now.
        /// </summary>
        public static string Withdrawn(ServiceLineStatus lineNow) => lineNow switch
        {
            ServiceLineStatus.Exited          => "Exit withdrawn — the line stays ended on its other exit",
            ServiceLineStatus.PendingExit     => "Exit withdrawn — the line's other exit is still waiting on a general manager",
            ServiceLineStatus.AwaitingSA      => "Exit withdrawn — the line is awaiting service authorisation again",
            ServiceLineStatus.OnHold          => "Exit withdrawn — the line is on hold again",
            _                                 => "Exit withdrawn — the line is current again"
        };

        /// <summary>
        /// A general manager's approval. The letter to NASC is said when it was sent, and its
        /// absence when NASC should have been told.
        /// </summary>
        public static string Approved(DateTime lastDay, DateTime? letterSent, bool tellsNasc)
            => "Exit approved — last day of service " + Day(lastDay)
               + (letterSent is { } sent ? "; NASC emailed " + Day(sent)
                  : tellsNasc            ? "; no NASC letter recorded"
                  : "");

        /// <summary>
        /// The date is formatted with the NZ culture rather than the thread's culture. Month names
        /// and day order in the history then stay the same on every machine.
        /// </summary>
        private static string Day(DateTime date) => date.ToString("d MMM yyyy", NzCulture.Nz);
    }
}
