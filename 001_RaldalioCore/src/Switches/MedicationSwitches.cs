namespace Raldalio.Core.Switches;

/// <summary>
/// Medication records and administration.
/// </summary>
public static class MedicationSwitches
{
    /// <summary>A repeated check answers with the one already saved.</summary>
    public static readonly SwitchKey CheckKeyLookedUp = new(
        "medications.check-key-looked-up",
        "A second check sent again after a dropped connection is answered with the " +
        "check already saved, instead of being refused.");

    /// <summary>A medication is locked before it is read.</summary>
    public static readonly SwitchKey DoseLockFirst = new(
        "medications.dose-lock-first",
        "Recording a dose takes the medicine's lock before it reads anything, so one given " +
        "dose per round still holds when Raldalio saves the dose together with other records.");
}
