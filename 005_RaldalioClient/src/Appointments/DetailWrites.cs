namespace Raldalio.Client.Appointments;

/// <summary>
/// Rules shared by the places that write onto a shift's own card. No change there is
/// automatic, carer or manager: something said there is a change a person approved of,
/// so it is written after applying it and then refreshing the day — having the change
/// they saw replace the copy on screen.
/// </summary>
public static class DetailWrites
{
    /// <summary>
    /// The server's message is matched by how it starts, so whatever follows the lead does not stop
    /// it being recognised.
    /// </summary>
    public const string StaleLead = "That shift has changed since you opened it";
    // A copy opened before the server said "shift", still bearing the old word.
    private const string StaleLeadBefore = "That visit has changed since you opened it";

    /// <summary>
    /// True when a message means the shift moved and the card on screen should be
    /// re-read — the write found nothing under the link it carried.
    /// </summary>
    public static bool IsStale(string? problem)
        => problem?.StartsWith(StaleLead, StringComparison.Ordinal) == true
            || problem?.StartsWith(StaleLeadBefore, StringComparison.Ordinal) == true;
}
