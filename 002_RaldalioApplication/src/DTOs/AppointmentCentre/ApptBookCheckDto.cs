/*
 * Carries the save review for one booking: its notes in Checks, rows per worker, client and
 * repeated day, suggested staff, and open-seat choices held as key and wording pairs.
 */
namespace Raldalio.Application.DTOs.AppointmentCentre;

public sealed class ApptBookCheckDto
{
    public string Problem { get; set; }
    public bool CanSave { get; set; }
    /// <summary>
    /// Every list starts empty rather than null, so a reader can loop over one that was never
    /// filled.
    /// </summary>
    public List<ApptCheckDto> Checks { get; set; } = new();
    public int Issues { get; set; }
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public string HolidayName { get; set; }
    public string DuringLeave { get; set; }
    public ApptInsteadDto Instead { get; set; }
    public List<ApptBookWorkerCheckDto> Workers { get; set; } = new();
    public List<ApptBookClientCheckDto> Clients { get; set; } = new();
    public List<ApptOccurrenceCheckDto> Occurrences { get; set; } = new();
    public List<ApptOccurrenceCheckDto> Kept { get; set; } = new();
    public List<ApptOccurrenceCheckDto> Covers { get; set; } = new();
    public List<ApptSuggestedStaffDto> Suggested { get; set; } = new();
    public List<ApptOpenSeatChoiceDto> OpenSeats { get; set; } = new();
}

public sealed class ApptOpenSeatChoiceDto
{
    public string Key { get; set; } = "";
    public string Words { get; set; } = "";
}
