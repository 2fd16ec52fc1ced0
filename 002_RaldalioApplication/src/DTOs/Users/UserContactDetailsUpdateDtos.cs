using System.ComponentModel.DataAnnotations;
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Users;

/// <summary>
/// Structured phone number update payload for the Account Hub.
/// </summary>
public class PhoneNumberUpdateDto
{
    /// <summary>
    /// Null means no existing record is referred to.
    /// </summary>
    public int? Id { get; set; }

    /// <summary>
    /// Phone checks the format and StringLength caps the number at 20 characters; both must pass.
    /// </summary>
    [Required]
    [Phone]
    [StringLength(20)]
    public string Number { get; set; } = string.Empty;

    /// <summary>
    /// Defaults to Mobile when the type is omitted.
    /// </summary>
    public PhoneNumberType Type { get; set; } = PhoneNumberType.Mobile;
    public bool IsPrimary { get; set; }

    [StringLength(50)]
    public string? Label { get; set; }
}

/// <summary>
/// Structured email address update payload for the Account Hub.
/// </summary>
public class EmailAddressUpdateDto
{
    public int? Id { get; set; }

    /// <summary>
    /// EmailAddress checks the format, and StringLength caps the address at 255 characters.
    /// </summary>
    [Required]
    [EmailAddress]
    [StringLength(255)]
    public string Email { get; set; } = string.Empty;

    /// <summary>
    /// Defaults to Personal when the type is omitted.
    /// </summary>
    public EmailAddressType Type { get; set; } = EmailAddressType.Personal;
    public bool IsPrimary { get; set; }

    [StringLength(50)]
    public string? Label { get; set; }
}
