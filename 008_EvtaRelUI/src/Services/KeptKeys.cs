namespace EvtaRel.UI.Services;

/// <summary>
/// The prefixes of kept-screen keys (<see cref="KeptScreens"/>): every screen of one person
/// starts with the same prefix, so a write about that person can drop them all
/// (<see cref="KeptScreens.Invalidate"/>).
/// </summary>
public static class KeptKeys
{
    public static string Person(int personId) => $"person/{personId}/";
}
