using System.ComponentModel.DataAnnotations;
using Raldalio.Application.DTOs.Users;

namespace EvtaRel.UI.Profile;

/// <summary>An email address on file, as the person's update sends it back.</summary>
public static class EmailField
{
    /// <summary>Whether the address would pass as an update: present, an email address, at most 255 characters.</summary>
    public static bool Usable(EmailAddressDto email) =>
        email.Email?.Trim() is { Length: > 0 and <= 255 } address && new EmailAddressAttribute().IsValid(address);

    public static EmailAddressUpdateDto ToUpdate(EmailAddressDto email) => new()
    {
        Id = email.Id,
        Email = email.Email.Trim(),
        Type = email.Type,
        IsPrimary = email.IsPrimary,
        Label = email.Label,
    };
}

/// <summary>A phone number on file, as the person's update sends it back.</summary>
public static class PhoneField
{
    /// <summary>Whether the number would pass as an update: present, a phone number, at most 20 characters.</summary>
    public static bool Usable(PhoneNumberDto phone) =>
        phone.Number?.Trim() is { Length: > 0 and <= 20 } number && new PhoneAttribute().IsValid(number);

    public static PhoneNumberUpdateDto ToUpdate(PhoneNumberDto phone) => new()
    {
        Id = phone.Id,
        Number = phone.Number.Trim(),
        Type = phone.Type,
        IsPrimary = phone.IsPrimary,
        Label = phone.Label,
    };
}
