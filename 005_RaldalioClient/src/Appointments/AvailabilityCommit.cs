namespace Raldalio.Client.Appointments;

// What the away entry offers to commit with: save, save or cancel the visits inside it, fix it
// first, or wait while it is still being checked.
//
// Pure states so the translation is testable without standing up the service.
public static class AvailabilityCommit
{
    public static AwayCommit Away(bool current, bool failed, bool blocked, int cancellable)
    {
        if (current)
        {
            // A block outranks the cancel offer: an entry that must be fixed is never offered for
            // saving.
            return blocked ? AwayCommit.Fix
                : cancellable > 0 ? AwayCommit.SaveOrCancel
                : AwayCommit.Save;
        }
        // Until the check is current, only a failed check offers to try again.
        return failed ? AwayCommit.CheckAgain : AwayCommit.Checking;
    }
}
