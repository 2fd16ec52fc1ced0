using Raldalio.Application.DTOs.Payments;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Links to online banking and the keys that go with them.
/// </summary>
public interface IBankLinkService
{
    /// <summary>The bank links with their keys.</summary>
    Task<BankLinksDto> GetAsync();

    /// <summary>
    /// Make new keys for the bank links.
    /// </summary>
    Task<BankLinkResultDto> MakeKeysAsync(MakeBankLinkKeysRequest request);
}
