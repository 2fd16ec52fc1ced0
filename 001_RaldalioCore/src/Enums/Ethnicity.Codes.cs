namespace Raldalio.Core.Enums;

/// <summary>
/// Other is 9, not 7; keep the gap when adding groups.
/// </summary>
public enum Ethnicity
{
    NZEuropean = 1,
    Maori = 2,
    PacificPeoples = 3,
    Asian = 4,
    MELAA = 5,
    OtherEuropean = 6,
    Other = 9,

    // Detailed (level-2) codes that EthnicityGroups.Level1Of folds into their group: the Asian codes
    // run 41 to 44 and the MELAA codes 51 to 53, each numbered contiguously between these bounds.
    Indian = 41,
    OtherAsian = 44,
    Melaa = 51,
    MELAAOther = 53
}
