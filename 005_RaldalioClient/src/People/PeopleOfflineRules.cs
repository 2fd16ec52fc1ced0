namespace Raldalio.Client.People;

/// <summary>
/// The note the People page keeps under its figures while it is searching the copy this machine holds.
/// </summary>
/// <remarks>
/// With nothing typed there is no search running, so the note says how many people are on the computer, which is the honest
/// account of what the page is searching.
/// </remarks>
public static class PeopleOfflineRules
{
    /// <summary>The note under the figures: a search's result while one is typed, the size of what is searched while not.</summary>
    public static string Note(int matched, string typed) =>
        !string.IsNullOrWhiteSpace(typed)
            ? matched == 1 ? "1 person on this computer matches." : $"{matched:N0} people on this computer match."
            : matched == 1 ? "Searching the 1 person on this computer." : $"Searching the {matched:N0} people on this computer.";
}
