namespace Raldalio.Core.Switches;

/// <summary>
/// Shift notifications: what the Roster centre tells clients and staff about the changes it
/// makes, and whether a shift shows the people it is reached with.
/// </summary>
public static class AppointmentSwitches
{
    /// <summary>
    /// The key of the row that says shifts are read from the Roster centre.
    /// </summary>
    public const string CutoverRowKey = "appointments.read-from-centre";

    /// <summary>Whether the Roster centre tells clients and staff about a shift it changes.</summary>
    public static readonly SwitchKey Notify = new(
        "appointments.notify",
        "The Roster centre tells clients and staff about the changes it makes to their shifts. " +
        "When this is off, the centre sends them nothing.");

    /// <summary>Whether a shift shows the people it is reached with.</summary>
    public static readonly SwitchKey ReachFromCentre = new(
        "appointments.reach-from-centre",
        "Staff, clients and managers can see the people the Roster centre books them with. " +
        "It counts only while shifts are read from the Roster centre. " +
        "When this is off, shifts let nobody see anyone more, as before.");

    /// <summary>Every switch in this group, for a caller that needs one place's list.</summary>
    public static readonly IReadOnlyList<SwitchKey> All = [Notify, ReachFromCentre];
}
