/*
 * A taxi company row with contacts, booking notes and a client count. IsArchived has no setter and
 * is computed from IsActive, so a row is archived only by clearing IsActive.
 */
namespace Raldalio.Application.DTOs.Taxis;

public sealed class TaxiCompanyDto
{
    public string? AccountNumber { get; set; }
    public string BookingNotes { get; set; } = string.Empty;
    public int ClientCount { get; set; }
    public string Email { get; set; } = string.Empty;
    public int Id { get; set; }
    public bool IsActive { get; set; }
    /// <summary>An archived company is one no longer active.</summary>
    public bool IsArchived => !IsActive;
    public string Name { get; set; } = string.Empty;
    public string Phone { get; set; } = string.Empty;
    public DateTime? ArchivedAt { get; set; }
    public string? ArchivedByName { get; set; }
}
