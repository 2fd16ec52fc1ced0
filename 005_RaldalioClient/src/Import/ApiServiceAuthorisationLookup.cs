using Raldalio.Application.DTOs.Users;
using Raldalio.Core.Enums;

namespace Raldalio.Client.Import;

/// <summary>
/// Resolves NHIs to clients and their service documents, for the window at START UP — before
/// anyone has logged in, so the cookie session cannot answer. Authenticated with the machine's
/// key instead: this runs on the hospital PC as part of what it is for, not as the person
/// pressing the button.
/// </summary>
public class ApiServiceAuthorisationLookup : IServiceAuthorisationLookup
{
    /// <summary>
    /// Every call below goes through this client only; the cancellation tokens the methods take are
    /// never passed to it, so a cancelled lookup still runs to the end.
    /// </summary>
    private readonly IRaldalioApiClient _api;

    public ApiServiceAuthorisationLookup(IRaldalioApiClient api) => _api = api;

    public async Task<IReadOnlyList<AuthorisationClient>> FindClientsByNhiAsync(
        string nhi, CancellationToken cancellationToken = default)
    {
        // The site-administrator list filters nhiNumber server-side, and compares after
        // stripping spaces — which is the rule here too. Two pages: the list as it comes by
        // default, and the discharged clients, so a departed client is still found for the
        // banner rather than read as having no authorisation in the world.
        var current = await _api.GetUsersAsync(
            [UserType.ServiceClient],
            nhiNumber: nhi, pageSize: 20);
        // Both pages are capped at 20, so a number shared by more records than that finds only the
        // first of each page.
        var notCurrent = await _api.GetUsersAsync(
            [UserType.ServiceClient],
            status: UserStatus.Discharged, nhiNumber: nhi, pageSize: 20);

        var matches = new List<AuthorisationClient>();
        // DistinctBy keeps a client who appears on both pages from being fetched and matched
        // twice.
        foreach (var holder in current.Items.Concat(notCurrent.Items).DistinctBy(h => h.Id))
        {
            // The full record carries the details the list does not: date of birth, and the
            // other name which lets a matched surname be recognised for what it is.
            var detail = await _api.GetUserByIdAsync(holder.Id);
            // The record's NHI is compared with its spaces stripped, and so is the number passed
            // in.
            var holderNhi = detail?.ServiceClientDetails?.NHINumber?.Replace(" ", string.Empty);
            // A client whose full record cannot be fetched is dropped rather than matched on the
            // list's details alone.
            if (detail != null && string.Equals(holderNhi, nhi?.Replace(" ", string.Empty), StringComparison.OrdinalIgnoreCase))
                matches.Add(new AuthorisationClient(
                    detail.Id, detail.FirstName, detail.LastName, holderNhi,
                    detail.DateOfBirth, detail.AlsoKnownAs));
        }
        return matches;
    }

    public async Task<IReadOnlyList<AuthorisationServiceType>> GetServiceTypesAsync(
        CancellationToken cancellationToken = default)
    {
        // Inactive types are included so a line whose type has since been retired still resolves
        // to a name.
        var types = await _api.GetServiceLineTypesAsync(includeInactive: true);
        return types.Select(t => new AuthorisationServiceType(t.Id, t.Name, t.Code)).ToList();
    }

    public async Task<IReadOnlyList<Raldalio.Application.DTOs.Services.ServiceLineListDto>>
        GetServiceLinesAsync(int serviceClientId, CancellationToken cancellationToken = default)
        => await _api.GetServiceLinesForClientAsync(serviceClientId);

    /// <summary>
    /// An unknown line gives an empty list rather than null, so callers can treat it like a line
    /// with no documents.
    /// </summary>
    public async Task<IReadOnlyList<Raldalio.Application.DTOs.Services.ServiceDocumentListDto>>
        GetLineDocumentsAsync(int serviceLineId, CancellationToken cancellationToken = default)
        => (await _api.GetServiceLineByIdAsync(serviceLineId))?.Documents
           ?? new List<Raldalio.Application.DTOs.Services.ServiceDocumentListDto>();

    /// <summary>
    /// Null when the document is not found, kept apart from a document with zero files.
    /// </summary>
    public async Task<int?> GetDocumentFileCountAsync(int serviceDocumentId,
        CancellationToken cancellationToken = default)
        => (await _api.GetServiceDocumentByIdAsync(serviceDocumentId))?.FileCount;
}
