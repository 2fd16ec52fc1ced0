namespace Raldalio.Core;

/// <summary>
/// The decisions around approval tiers. A form step can name a tier; holders of a position at
/// that tier, or any tier above it, can act on the step. The top tier is the narrowest.
/// </summary>
public static class ApprovalTierRules
{
    /// <summary>A tier as it is said on a step: the widest tier takes everyone, any other names
    /// the tiers above it too.</summary>
    public static string Words(string name, int rank) =>
        rank <= NoteTierRules.WidestRank ? name : name + " and above";

    /// <summary>Whether a position at this rank can act on a step that names a tier of that rank.</summary>
    public static bool Meets(int ownRank, int tierRank) => ownRank >= tierRank;

    /// <summary>How many form steps name a tier, said beside its positions.</summary>
    public static string NamedBy(int steps) =>
        steps == 0 ? "named by no step" : $"named by {steps:N0} {(steps == 1 ? "step" : "steps")}";
}
