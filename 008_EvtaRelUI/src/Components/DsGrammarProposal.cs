using Raldalio.Client.Profile;
using Raldalio.Core;

namespace EvtaRel.UI.Components;

/// <summary>
/// What a grammar rewrite would say, for <see cref="DataStewardshipDialog"/>'s
/// proposal strip: the text to apply and the fixes it carries.
/// </summary>
public sealed record DsGrammarProposal(
    string Text,
    IReadOnlyList<string> Fixes,
    string? Note = null)
{
    /// <summary>Built from <see cref="PlanGrammar.Diff"/>; with no fixes the text stays <paramref name="before"/>.</summary>
    public static DsGrammarProposal From(string before, string after, string? note = null)
    {
        // Only the display strings of the fixes are kept for the strip.
        var fixes = PlanGrammar.Diff(before, after).Select(f => f.Display).ToList();
        // A rewrite that carries no fixes offers the original text, so applying it changes
        // nothing.
        return new DsGrammarProposal(fixes.Count == 0 ? before : after, fixes, note);
    }
}
