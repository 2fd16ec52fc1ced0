namespace Raldalio.Application.DTOs.Taxis;

/// <summary>
/// The fields of a taxi company as they are saved.
/// </summary>
public class SaveTaxiCompanyRequest
{
    /// <summary>
    /// Only Name has a non-null default, and every contact field may be left null.
    /// </summary>
    public string Name { get; set; } = string.Empty;
    public string? Phone { get; set; }
    public string? Email { get; set; }
    public string? AccountNumber { get; set; }
    public string? BookingNotes { get; set; }
}
