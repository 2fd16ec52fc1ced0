using Raldalio.Core;

namespace EvtaRel.UI.Profile;

/// <summary>
/// Whether a service line's completion has gone live: its day, and whether the window knows it
/// has, so the confirmation is offered at most once.
/// </summary>
/// <remarks>
/// The line's last day is not the end. Service ends the day after its last day and not on it.
/// The prompt says so rather than leaving the person guessing why nothing has changed.
/// </remarks>
public sealed record LastLinePrompt(int ClientId, string First, DateTime From, DateTime Today,
    DateTime? EndedOn = null)
{
    public const string Title = "Exit approved";
    public const string ActLabel = "Exit service…";

    public const string Scope = "exitservice";

    /// <summary>
    /// EndedOn is set only once the exit has gone live; its presence alone decides Ended.
    /// </summary>
    public bool Ended => EndedOn is not null;

    /// <summary>Whether the exit can be run now: not yet ended, and its day has come.</summary>
    public bool Runnable => !Ended && From.Date <= Today.Date;

    public string Body
    {
        get
        {
            // The ended wording is checked first, so it shows whatever From and Today say.
            if (Ended)
            {
                return $"This was {First}'s last service line, so their service has ended. "
                    + "They have left their teams and are listed under Ended on the People list.";
            }

            return Runnable
                ? $"This was {First}'s last service line. Exit their service now to end them as a client."
                : $"This was {First}'s last service line. Their service ends by itself on {Long(From)}, "
                    + "the day after their last day, and they leave their teams then.";
        }
    }

    /// <summary>The dismissal, which stays useful when nothing can be done from this side.</summary>
    public string CloseLabel => Runnable ? "Not now" : "Close";

    /// <summary>
    /// Dates are written in the NZ culture's long form, for example "4 March 2025".
    /// </summary>
    static string Long(DateTime day) => day.ToString("d MMMM yyyy", NzCulture.Nz);
}
