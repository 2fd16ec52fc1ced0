using Raldalio.Core.Enums;

namespace Raldalio.Client.Residential;

/// <summary>How a resident registration reads on a person's terminal: the same words on
/// its case record, so a capacity and classification share their vocabulary.</summary>
public static class TerminalText
{
    /// <summary>A place's region, as its name ("Northern"), or "Not recorded" when unset.</summary>
    public static string Region(ResidentialRegion region) => region switch
    {
        ResidentialRegion.Northern => "Northern",
        ResidentialRegion.Midland => "Midland",
        ResidentialRegion.Central => "Central",
        ResidentialRegion.Southern => "Southern",
        _ => "Not recorded",
    };

    /// <summary>A band, as the OIA's numeral ("Band 5").</summary>
    public static string Band(ResidentialBand band) => $"Band {(int)band}";

    /// <summary>A resident's disability type, named the way a chart reads it.</summary>
    public static string DisabilityType(ResidentialDisabilityType type) => type switch
    {
        ResidentialDisabilityType.Intellectual => "Intellectual",
        ResidentialDisabilityType.Physical => "Physical",
        _ => "Not recorded",
    };

    /// <summary>Whether a resident is current on <paramref name="today"/> — recorded as such and
    /// not past an exit date.</summary>
    public static bool IsCurrent(bool isActive, DateTime? exitDate, DateTime today) =>
        isActive && (exitDate is null || exitDate.Value.Date > today.Date);
}
