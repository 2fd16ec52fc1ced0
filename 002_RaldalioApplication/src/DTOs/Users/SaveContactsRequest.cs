using Raldalio.Core.Enums;
using System.ComponentModel.DataAnnotations;

namespace Raldalio.Application.DTOs.Users;

/// <summary>
/// Request to save the contact association record.
/// </summary>
public class SaveContactsRequest
{
    /// <summary>
    /// Initialised empty, so a missing list binds as an empty collection rather than null.
    /// </summary>
    public List<ContactDto> Contacts { get; set; } = new();
}
