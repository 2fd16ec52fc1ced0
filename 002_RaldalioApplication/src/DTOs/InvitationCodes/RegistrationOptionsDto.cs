/*
 * Lists the available languages for registration, each as an id and name pair.
 */
namespace Raldalio.Application.DTOs.InvitationCodes;

public record RegistrationOptionsDto(List<LanguageOptionDto> Languages);

public record LanguageOptionDto(int Id, string Name);
