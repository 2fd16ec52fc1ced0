/*
 * Describes one worker's visit by its start and end, with an IsYou flag; WorkerName has no
 * default, so it starts null.
 */
namespace Raldalio.Application.DTOs.Taxis;

public class TaxiVisitDto
{
    public string WorkerName { get; set; }
    public bool IsYou { get; set; }
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
}
