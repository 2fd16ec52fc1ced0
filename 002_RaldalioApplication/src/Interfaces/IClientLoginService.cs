using Raldalio.Application.DTOs.Access;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// A client's logins.
/// </summary>
public interface IClientLoginService
{
    /// <summary>The client's logins.</summary>
    Task<ClientLoginsDto> GetAsync(int clientId);

    /// <summary>Makes the client their main login.</summary>
    Task<ClientLoginMadeDto> MakeMainAsync(int clientId);

    /// <summary>Switches the client's main login on or off.</summary>
    Task<ClientLoginsDto> SwitchMainAsync(int clientId, bool on);

    /// <summary>Shares a login with the client, with the given ticks.</summary>
    Task<ClientLoginMadeDto> ShareWithClientAsync(int clientId, uint ticks);

    /// <summary>A new password for one login.</summary>
    Task<ClientLoginMadeDto> NewPasswordAsync(int clientId, int loginId);

    /// <summary>Invites one login again.</summary>
    Task<ClientLoginMadeDto> InviteAgainAsync(int clientId, int loginId);

    /// <summary>Ends one login's access.</summary>
    Task<ClientLoginsDto> EndAsync(int clientId, int loginId);

    /// <summary>
    /// A family member's login.
    /// </summary>
    Task<ClientLoginMadeDto> AddFamilyAsync(int clientId, ClientFamilyLoginRequest request);

    /// <summary>
    /// A contractor's login.
    /// </summary>
    Task<ClientLoginMadeDto> AddContractorAsync(int clientId, ClientContractorLoginRequest request);

    /// <summary>
    /// Sets a login's ticks.
    /// </summary>
    Task<ClientLoginsDto> SetTicksAsync(int clientId, int loginId, ClientLoginTicksRequest request);
}
