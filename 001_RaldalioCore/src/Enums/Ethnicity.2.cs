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
    Other = 9
}
