namespace EvtaRel.UI.Manager;

/// <summary>The wording rules the area cards share.</summary>
public static class AreaRules
{
    /// <summary>
    /// Where one send stands, for a card row: booked for a day ahead, still sending, or sent on a day.
    /// <paramref name="at"/> is when it started, or when it is booked where it has not.
    /// </summary>
    public static string SendSavedWelcome(DateTime at, DateTime? startedAt, bool finished, DateTime now) =>
        startedAt is null
            ? (at > now ? "booked for " : "was booked for ") + at.ToString("ddd d MMM HH:mm")
            : finished ? "sent " + at.ToString("ddd d MMM") : "sending since " + at.ToString("ddd d MMM HH:mm");
}
