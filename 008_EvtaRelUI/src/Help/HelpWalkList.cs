using Raldalio.Application.Help;

namespace EvtaRel.UI.Help;

/// <summary>
/// The guides offered to one person when asking how something works, with the ones
/// for the part the person is at first and the rest after them.
/// </summary>
public sealed record HelpWalkList(
    IReadOnlyList<HelpGuide> Here,
    IReadOnlyList<HelpGuide> Elsewhere)
{
    /// <summary>How many guides both sets hold together.</summary>
    public int Count => Here.Count + Elsewhere.Count;
}
