/*
 * Collapses a detailed ethnicity code to its top-level group.
 */
namespace Raldalio.Core.Enums;

public static class EthnicityGroups
{
    /// <summary>
    /// Four codes map to themselves, and the inclusive Indian–OtherAsian and Melaa–MELAAOther
    /// ranges become Asian or MELAA. Any other integer becomes Other.
    /// </summary>
    public static Ethnicity Level1Of(int subType) => subType switch
    {
        (int)Ethnicity.NZEuropean => Ethnicity.NZEuropean,
        (int)Ethnicity.OtherEuropean => Ethnicity.OtherEuropean,
        (int)Ethnicity.Maori => Ethnicity.Maori,
        (int)Ethnicity.PacificPeoples => Ethnicity.PacificPeoples,
        >= (int)Ethnicity.Indian and <= (int)Ethnicity.OtherAsian => Ethnicity.Asian,
        >= (int)Ethnicity.Melaa and <= (int)Ethnicity.MELAAOther => Ethnicity.MELAA,
        _ => Ethnicity.Other
    };
}
