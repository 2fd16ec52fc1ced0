using Raldalio.Application.DTOs.Consents;
using Raldalio.Core.Entities.Tenant.Consents;

namespace Raldalio.Client.Profile;

/// <summary>
/// A consent saved whole, over the consent calls: an id of 0 adds it, any other id replaces what
/// that consent says.
/// </summary>
public static class ClientConsentApi
{
    public static Task<ClientConsentDto> SaveClientConsentAsync(this IRaldalioApiClient api, int clientId, ClientConsentDto consent)
    {
        var request = new SaveClientConsentRequest
        {
            Kind = consent.Kind,
            // Only a photos-and-video consent says what it may be used for.
            MediaUse = consent.Kind == ConsentKind.MediaUse ? consent.MediaUse : null,
            Name = consent.Name,
            Relationship = consent.Relationship,
            Organisation = consent.Organisation,
            Note = consent.Note,
            GivenOn = consent.GivenOn,
        };
        return consent.Id == 0
            ? api.AddClientConsentAsync(clientId, request)
            : api.UpdateClientConsentAsync(clientId, consent.Id, request);
    }
}
