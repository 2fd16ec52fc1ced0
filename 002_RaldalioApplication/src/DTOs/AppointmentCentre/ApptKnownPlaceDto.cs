/*
 * A place record holding an id, a name, an optional address and an optional client id, with
 * IsVisitPlace and HasPin flags.
 */
namespace Raldalio.Application.DTOs.AppointmentCentre;

public sealed class ApptKnownPlaceDto
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    public string? Address { get; set; }
    public int? ClientId { get; set; }
    public bool IsVisitPlace { get; set; }

    public bool HasPin { get; set; }
}
