/*
 * Describes one person's link to a service client: how they relate, whether and how far they may
 * act for them, and from when the link runs.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Users;

public class ContactPersonDetailsDto
{
    public int ServiceClientId { get; set; }
    public string? ServiceClientName { get; set; }
    public string Relationship { get; set; } = string.Empty;
    public bool CanActOnBehalf { get; set; }
    public string? AuthorizationDocument { get; set; }
    public PermissionLevel PermissionLevel { get; set; }
    public DateTime EffectiveFrom { get; set; }
    /// <summary>
    /// Nullable, unlike EffectiveFrom, so a link can carry no end date.
    /// </summary>
    public DateTime? EffectiveTo { get; set; }
}
