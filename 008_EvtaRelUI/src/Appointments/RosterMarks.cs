using System.Globalization;
using Raldalio.Client.Appointments;

namespace EvtaRel.UI.Appointments;

/// <summary>
/// Markup helpers for roster cards.
/// </summary>
public static class RosterMarks
{
    /// <summary>Shared on/off marker for timesheet panels and controls.</summary>
    public static string On(bool on) => on ? "1" : "0";

    /// <summary>ARIA pressed state for the same controls.</summary>
    public static string Ar(bool on) => on ? "true" : "false";

    /// <summary>Card tone as a class name.</summary>
    public static string ToneOf(RosterView.Card c) => c.Tone switch
    {
        RosterView.Tone.Open => "open",
        RosterView.Tone.Void => "void",
        RosterView.Tone.Warn => "warn",
        RosterView.Tone.Err => "err",
        _ => "",
    };

    /// <summary>Percent values such as rates use one culture-proof string.</summary>
    public static string Pct(double v)
        => v.ToString("0.###", CultureInfo.InvariantCulture) + "%";
}
