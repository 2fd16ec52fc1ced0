namespace Raldalio.Application.DTOs.Access;

/// <summary>
/// Which client a test family member is made for. HasMainLogin tells the page
/// whether the client already has a main login.
/// </summary>
public sealed record TestClientChoiceDto(
    int ClientId,
    string Name,
    bool HasMainLogin);
