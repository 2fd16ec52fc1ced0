using Raldalio.Core.Medications;

namespace Raldalio.Client.Residential;

/// <summary>
/// Named rules for the residential-centre one-pane. Pure functions over plain
/// strings and medication models — no markup, no state — so the renderer
/// describes and the rules *decide*.
/// </summary>
public static partial class ResidentialCentreRules
{
    /// <summary>One captioned value in the hero band.</summary>
    public sealed partial record PaneCell;

    /// <summary>One person who lives here, for the living-with line.</summary>
    public sealed record LivingLine(string Initials, string Name, string? Line, string? Flag, bool FlagWarn, int? ProfileId = null);

    /// <summary>One person on the care team, for the staff line.</summary>
    public sealed record StaffLine(string Initials, string Name, string? Role, int? ProfileId = null);

    /// <summary>One administration round about the body, for the medication shift.</summary>
    public sealed partial record RoundCell(MedicationRound Round, string Label, string Window, string State, string Tone, bool Now);

    /// <summary>A small status string and its strong tone.</summary>
    public sealed record Badge(string Word, string Tone);

    /// <summary>One captioned value in the funding strip.</summary>
    public sealed record FundTile(string Label, string Value, string Sub, string? Tone = null);

    /// <summary>One captioned value in the full record card, spanning what it needs.</summary>
    public sealed record DetailField(string Label, string Value, string? Sub = null, string? Tone = null, bool Wide = false);
}
