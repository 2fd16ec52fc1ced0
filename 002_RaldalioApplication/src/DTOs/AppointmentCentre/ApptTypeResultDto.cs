/*
 * Returns the result of an appointment type change: a nullable Problem, the resulting settings and
 * ids, and Before and After maps of string values that both start empty.
 */
namespace Raldalio.Application.DTOs.AppointmentCentre;

public sealed class ApptTypeResultDto
{
    public string? Problem { get; set; }
    public ApptTypeSettingsDto? Settings { get; set; }
    public int? TypeId { get; set; }
    public int? TagId { get; set; }
    public DateTime? From { get; set; }
    public Dictionary<string, string> Before { get; set; } = new();
    public Dictionary<string, string> After { get; set; } = new();
}
