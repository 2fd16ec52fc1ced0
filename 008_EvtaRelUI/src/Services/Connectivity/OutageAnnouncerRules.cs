namespace EvtaRel.UI.Services.Connectivity;

/// <summary>How the layout speaks the band — never while the page does not have focus, which would be a
/// promise made into a window the user cannot see.</summary>
/// <remarks>A sentence taken while the page is occupied is set aside — never spoken over the dialog, and
/// never counted as taken — so the band's one say succeeds only when the page is in a state that listens.</remarks>
public static class OutageAnnouncerRules
{
    /// <summary>Whether the layout needs to know about the page's focus at all — only when it has
    /// something to hold, so the watch stays away while neither is anywhere near being acted on.</summary>
    public static bool NeedsFocus(string? said, bool bandDue) => said is { Length: > 0 } || said is null && bandDue;

    /// <summary>What to do with this pulse: say it, or set it aside while the page does not have focus.
    /// <paramref name="said"/> is the capsule's own non-taking read — the layout must never consume what it only reads.</summary>
    public static Step Decide(string? said, bool bandDue, bool hasFocus)
    {
        // The band is taken only when nothing capsule-side is pending and the band is due.
        var take = said is null && bandDue ? true : false;
        // With no focus, a non-empty sentence is set aside as empty and the band is not taken, so
        // neither is spent on a page that cannot hear; an empty sentence passes through unchanged.
        return said switch { null => new(null, take && hasFocus), { Length: > 0 } when !hasFocus => new(string.Empty, false), _ => new(said, false) };
    }

    /// <summary>One pulse's outcome: the capsule's taking read to say now (null = nothing, empty = set aside), and
    /// whether to take the band's say once.</summary>
    public readonly record struct Step(string? Say, bool TakeBand);
}
