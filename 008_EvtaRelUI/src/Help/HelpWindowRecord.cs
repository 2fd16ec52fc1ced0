using Raldalio.Client;

using EvtaRel.UI.Services;

namespace EvtaRel.UI.Help;

/// <summary>
/// The help shown in a window of its own, with the size of that window.
/// </summary>
public sealed record HelpWindowRecord() : IRecordWindowSize
{
    /// <summary>
    /// The kind that marks this window as the help window.
    /// </summary>
    public const string Kind = "help";

    /// <summary>
    /// The help window has a fixed size of 480 by 820, whatever it shows.
    /// </summary>
    public double Width => 480;

    public double Height => 820;

    /// <summary>
    /// Every call gives the same kind, number and title.
    /// </summary>
    public static RecordHandle Handle() => new(Kind, 1, "Help", new HelpWindowRecord());
}
