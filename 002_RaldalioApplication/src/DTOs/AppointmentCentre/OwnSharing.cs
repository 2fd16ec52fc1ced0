/*
 * Lists the people a client's own roster is shared with, each with an optional role and a Since
 * date, next to the people who could be chosen. OwnShareRequest pairs a client id with a person
 * id.
 */
namespace Raldalio.Application.DTOs.AppointmentCentre;

public sealed class OwnSharingDto
{
    public int ClientId { get; set; }
    public string ClientFirst { get; set; } = "";
    public List<OwnSharePersonDto> Staff { get; set; } = new();
    public List<OwnShareChoiceDto> Choices { get; set; } = new();
}

public sealed class OwnSharePersonDto
{
    public int PersonId { get; set; }
    public string Name { get; set; } = "";

    public string? Role { get; set; }
    public DateTime Since { get; set; }
}

public sealed class OwnShareChoiceDto
{
    public int PersonId { get; set; }
    public string Name { get; set; } = "";
    public string? Role { get; set; }
}

public sealed class OwnShareRequest
{
    public int ClientId { get; set; }
    public int PersonId { get; set; }
}
