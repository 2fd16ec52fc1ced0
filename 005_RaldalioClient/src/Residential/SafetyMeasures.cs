namespace Raldalio.Client.Residential;

/// <summary>
/// The five mobility and evacuation measures of the onboarding safety section, in words.
/// </summary>
public static class SafetyMeasures
{
    private static readonly string[] Words =
        ["Wheelchair user", "Bed-bound", "Cannot use stairs", "Cannot use a lift", "Special evacuation equipment"];

    /// <summary>Whether any of the measures is set.</summary>
    public static bool Any(bool wheelchairUser, bool bedBound, bool noStairs, bool noLift, bool specialEquipment)
        => wheelchairUser || bedBound || noStairs || noLift || specialEquipment;

    /// <summary>The set measures joined in their order, e.g. "Wheelchair user, Cannot use stairs"; null when none is set.</summary>
    public static string? Join(bool wheelchairUser, bool bedBound, bool noStairs, bool noLift, bool specialEquipment)
    {
        bool[] set = [wheelchairUser, bedBound, noStairs, noLift, specialEquipment];
        var words = Words.Where((_, i) => set[i]).ToList();
        return words.Count == 0 ? null : string.Join(", ", words);
    }
}
