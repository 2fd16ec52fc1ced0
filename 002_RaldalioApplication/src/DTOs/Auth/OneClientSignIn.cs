namespace Raldalio.Application.DTOs.Auth;

/// <summary>
/// One client the name typed could match, for the one-client follow-from-a-shift sign-in.
///
/// We do not return a username. The initials and date of birth help tell two clients
/// who share a name apart.
/// </summary>
public record OneClientMatchDto(
    int UserId,
    string Name,
    string Initials,
    DateTime? DateOfBirth
);

/// <summary>
/// Names the client by the same UserId a OneClientMatchDto carries rather than by name, so two
/// clients who share a name cannot be mixed up.
/// </summary>
public record StartOneClientRequest(int UserId);

/// <summary>
/// The client that was started, or the clients the page has to choose between when the
/// answer matched more than one.
/// </summary>
public record OneClientFromShiftDto(
    OneClientMatchDto? Started,
    List<OneClientMatchDto> Choices
);
