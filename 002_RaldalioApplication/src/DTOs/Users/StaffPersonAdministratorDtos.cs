using System.ComponentModel.DataAnnotations;

namespace Raldalio.Application.DTOs.Users;

/// <summary>
/// Answers whether a person is an administrator and whether the caller may change that, with any
/// warnings to show first.
/// </summary>
public sealed class PersonAdministratorDto
{
    public int UserId { get; set; }

    /// <summary>Whether this person is an administrator.</summary>
    public bool IsAdministrator { get; set; }

    /// <summary>Whether the caller may grant or remove.</summary>
    public bool CanChange { get; set; }

    public string? Locked { get; set; }
    /// <summary>
    /// Initialised empty so callers can add to it without a null check.
    /// </summary>
    public List<string> Warnings { get; set; } = new();
    public List<string> Administrators { get; set; } = new();
}

/// <summary>
/// Carries only the wanted state, so posting the current value again asks for no change.
/// </summary>
public sealed class SetPersonAdministratorRequest
{
    public bool IsAdministrator { get; set; }
}
