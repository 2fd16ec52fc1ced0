namespace Raldalio.Core.Houses;

/// <summary>
///     The rules a fire safety record is checked against, decided here and not on the page that
///     shows it, so the two cannot drift and so a test can hold them.
/// </summary>
public static class FireLogRules {
    /// <summary>The longest a name is: a contractor or an inspector.</summary>
    public const int ConductedByMax = 150;

    /// <summary>The longest the free writing is.</summary>
    public const int TextMax = 4000;

    /// <summary>The longest the list of people who took part in a drill is.</summary>
    public const int ParticipantsMax = 500;

    /// <summary>The longest an evacuation is recorded as taking: more than two hours cannot be written by accident.</summary>
    public const int EvacuationMinutesMax = 120;

    /// <summary>What sort of record this is, in the words the register shows.</summary>
    public static string KindWord(FireLogKind k) => k switch {
        FireLogKind.Inspection => "Inspection",
        FireLogKind.Drill => "Drill",
        FireLogKind.AlarmActivation => "Alarm activation",
        _ => "Fire safety",
    };

    /// <summary>What a check of the equipment found, in words a non-planner reads.</summary>
    public static string ResultWord(FireInspectionResult r) => r switch {
        FireInspectionResult.Pass => "Pass",
        FireInspectionResult.ActionRequired => "Action required",
        FireInspectionResult.Fail => "Fail",
        _ => "Not recorded",
    };

    /// <summary>
    ///     What tone a check carries. There is no green: a pass is what a house is meant to do, not
    ///     something worth colouring in.
    /// </summary>
    public static string? ResultTone(FireInspectionResult? r) => r switch {
        FireInspectionResult.ActionRequired => "warn",
        FireInspectionResult.Fail => "error",
        _ => null,
    };

    /// <summary>How long an evacuation took, written once here so a record reads the same everywhere.</summary>
    public static string MinutesWord(int minutes) =>
        minutes > 0 ? minutes + " min" : "Under a minute";
}
