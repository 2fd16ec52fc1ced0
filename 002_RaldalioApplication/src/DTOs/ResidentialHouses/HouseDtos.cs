/*
 * A house's band state and briefing mode, where Gated also goes by ApplyOrganisationWide.
 */
namespace Raldalio.Application.DTOs.ResidentialHouses;

public enum HouseBandState
{
    Banded,
    NoBand,
    NotInForce,
    NoLine,
    LapsedAuth = NotInForce,
    Unbanded = NoBand,
}

public enum HouseBriefingMode
{
    Off,
    Notes,
    Gated,
    ApplyOrganisationWide = Gated
}
