/*
 * Input for setting a card number: it is required and at most 50 characters, with optional admin
 * notes.
 */
using System.ComponentModel.DataAnnotations;

namespace Raldalio.Application.DTOs.TransportCardRequests;

public class AssignCardNumberRequest
{
    [Required]
    [StringLength(50)]
    public string CardNumber { get; set; } = string.Empty;

    [StringLength(1000)]
    public string? AdminNotes { get; set; }
}
