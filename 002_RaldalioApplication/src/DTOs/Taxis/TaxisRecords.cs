/*
 * Taxi shapes: a confirmation document's file details keyed by a Guid, and a place given by
 * suburb, city and postcode, with an optional name and street.
 */
namespace Raldalio.Application.DTOs.Taxis;

public sealed class TaxiConfirmationDto
{
    public string ContentType { get; set; } = string.Empty;
    public Guid DocumentId { get; set; }
    public string FileName { get; set; } = string.Empty;
    public int FileSize { get; set; }
    public DateTime UploadedAt { get; set; }
}

public sealed class TaxiPlaceDto
{
    public string City { get; set; } = string.Empty;
    public string? Name { get; set; }
    public string Postcode { get; set; } = string.Empty;
    public string? Street { get; set; }
    public string Suburb { get; set; } = string.Empty;
}
