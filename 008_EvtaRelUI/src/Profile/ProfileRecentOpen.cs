namespace EvtaRel.UI.Profile;

/// <summary>
/// Decides which profile subject counts as a recent opening.
/// </summary>
public static class ProfileRecentOpen
{
    /// <summary>
    /// The subject to record, or <see langword="null"/> when there is none.
    /// <paramref name="opening"/> is the subject the page was opened on,
    /// <paramref name="showing"/> is the subject shown, and
    /// <paramref name="loaded"/> is the subject the page has finished loading,
    /// or <see langword="null"/> for a page not loaded at all. A subject is
    /// recorded only when all three agree.
    /// </summary>
    public static int? ToRecord(int opening, int showing, int? loaded) =>
        opening > 0 && showing == opening && loaded == opening ? opening : null;
}
