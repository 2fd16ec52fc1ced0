/*
 * Contract for agency sign-in. One side manages an agency's login by id: check, read, switch on or
 * off, issue a new password, and set sites. The other side runs the current sitting: read it, say
 * who is signing in, choose a site, and end it.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using Raldalio.Application.DTOs.Access;

namespace Raldalio.Application.Interfaces;

public interface IAgencyLoginService
{
    Task<bool> IsAgencyAsync(int agencyId);
    Task<AgencyLoginDto> ReadAsync(int agencyId);
    Task<(AgencyLoginGivenDto, string)> SwitchOnAsync(int agencyId);
    Task SwitchOffAsync(int agencyId);
    Task<AgencyLoginGivenDto> NewPasswordAsync(int agencyId);
    Task<string> SetSitesAsync(int agencyId, IReadOnlyCollection<int> siteIds);
    Task<AgencySittingDto> SittingAsync();
    Task<AgencySittingDto> SayWhoAsync(AgencySignInRequest request);
    Task<AgencySittingDto> ChooseSiteAsync(int siteId);
    Task EndAsync();
}
