/*
 * Eleven ethnicity subtypes numbered one to eleven, kept apart from the Ethnicity codes, where
 * Maori is two rather than eleven.
 */
namespace Raldalio.Core.Enums;

public enum EthnicitySubType
{
    NewZealandEuropean = 1,
    European = 2,
    PacificPeoples = 3,
    SoutheastAsian = 4,
    Chinese = 5,
    Indian = 6,
    OtherAsian = 7,
    MiddleEastern = 8,
    LatinAmerican = 9,
    African = 10,
    Maori = 11
}
