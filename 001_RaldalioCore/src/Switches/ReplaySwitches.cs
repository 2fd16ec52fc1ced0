namespace Raldalio.Core.Switches;

/// <summary>
/// What replay-on-recovery has learned to recognise as already saved.
/// </summary>
public static class ReplaySwitches
{
    /// <summary>A note sent twice, because the answer to the first send was lost, is added once.</summary>
    public static readonly SwitchKey NoteReceipts = new(
        "notes.receipts",
        "A note sent twice, because the answer to the first send was lost, is added only once.");

    /// <summary>An assessment saved after an outage is not saved over other changes made since.</summary>
    public static readonly SwitchKey AssessmentBaseCheck = new(
        "assessments.base-check",
        "An assessment saved after an outage is not saved over changes someone else made " +
        "in the meantime.");


    /// <summary>A journal entry keeps its identity until the server takes it, and is added once.</summary>
    public static readonly SwitchKey JournalReplay = new(
        "journals.replay",
        "A journal entry written on a phone while Raldalio could not be reached is kept on " +
        "the phone, sent when it can be, and added only once.");

    /// <summary>Restoring the database from a backup tells each computer, so what was sent since is checked and resent.</summary>
    public static readonly SwitchKey Epoch = new(
        "replay.epoch",
        "After Raldalio is restored from a backup, each computer checks that the changes it " +
        "sent are still there, and sends again any that are not.");

    /// <summary>A file is sent ahead of work attached to it kept on the device, so the work lands with its file.</summary>
    public static readonly SwitchKey StagedUploads = new(
        "replay.staged-uploads",
        "A file attached to work kept on a computer during an outage can be sent ahead of that " +
        "work, so the work is added with its file.");
}
