/*
 * Fields a requester submits to open a transport card request, checked by data annotations when
 * validated. Every text field is required, so null, empty or whitespace-only strings fail, and
 * each text field also has a maximum length.
 */
using System.ComponentModel.DataAnnotations;

namespace Raldalio.Application.DTOs.TransportCardRequests;

public class CreateTransportCardRequestRequest
{
    [Required]
    public DateTime RequestDate { get; set; }

    [Required]
    [StringLength(100)]
    public string FirstName { get; set; } = string.Empty;

    [Required]
    [StringLength(100)]
    public string LastName { get; set; } = string.Empty;

    [Required]
    [StringLength(100)]
    public string SupervisorName { get; set; } = string.Empty;

    /// <summary>
    /// Both email fields must pass the email format check, be present, and be at most 255
    /// characters.
    /// </summary>
    [Required]
    [EmailAddress]
    [StringLength(255)]
    public string SupervisorEmail { get; set; } = string.Empty;

    [Required]
    [EmailAddress]
    [StringLength(255)]
    public string WorkEmail { get; set; } = string.Empty;

    [Required]
    [StringLength(500)]
    public string ClientName { get; set; } = string.Empty;

    [Required]
    [StringLength(1000)]
    public string ReasonForRequest { get; set; } = string.Empty;

    [Required]
    [StringLength(200)]
    public string AcknowledgmentName { get; set; } = string.Empty;

    [Required]
    public bool AcknowledgedDisclaimer { get; set; }
}
