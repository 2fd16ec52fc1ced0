namespace Raldalio.Core.Houses;

/// <summary>
///     The rules a damage report is checked against, decided here and not on the page that shows
///     it, so the two cannot drift and so a test can hold them.
/// </summary>
public static class DamageRules {
    /// <summary>The longest a description is.</summary>
    public const int DescriptionMax = 2000;

    /// <summary>The longest the longer free writing is: an assessment, a repair, a claim.</summary>
    public const int TextMax = 4000;

    /// <summary>The longest a name is: a contractor, an assessor, an insurer.</summary>
    public const int NameMax = 200;

    /// <summary>The longest a way to reach a contractor is.</summary>
    public const int PhoneMax = 50;

    /// <summary>The longest a claim reference is.</summary>
    public const int ClaimMax = 100;

    /// <summary>Whether the repair is still to be settled: not yet completed or further along.</summary>
    public static bool IsOpen(DamageStatus s) => s < DamageStatus.Completed;

    /// <summary>Where in the run an item has got to: the words behind the dot on the register and in the banner.</summary>
    public static string StatusWord(DamageStatus s) => s switch {
        DamageStatus.Reported => "Reported",
        DamageStatus.Assessed => "Assessed",
        DamageStatus.QuoteReceived => "Quote received",
        DamageStatus.Approved => "Approved",
        DamageStatus.InRepair => "In repair",
        DamageStatus.Completed => "Repaired",
        DamageStatus.InsuranceClaimed => "Insurance claimed",
        DamageStatus.InsurancePaid => "Insurance paid",
        DamageStatus.Closed => "Closed",
        _ => "Reported",
    };

    /// <summary>How badly something is broken, in words rather than a number.</summary>
    public static string SeverityWord(DamageSeverity s) => s switch {
        DamageSeverity.Minor => "Minor",
        DamageSeverity.Moderate => "Moderate",
        DamageSeverity.Major => "Major",
        DamageSeverity.Critical => "Critical",
        _ => "Minor",
    };

    /// <summary>
    ///     What tone a severity carries, or none at all where one would only crowd the line.
    /// </summary>
    public static string? SeverityTone(DamageSeverity s) => s switch {
        DamageSeverity.Major => "warn",
        DamageSeverity.Critical => "error",
        _ => null,
    };
}
