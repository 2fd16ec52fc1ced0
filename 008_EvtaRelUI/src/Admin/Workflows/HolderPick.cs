using Raldalio.Application.DTOs.Roles;

namespace EvtaRel.UI.Admin.Workflows;

/// <summary>
/// One holder of a position, and whether they move with it.
/// </summary>
public sealed class HolderPick
{
    public required RoleUserDto Source { get; init; }
    public int UserId => Source.UserId;
    /// <summary>
    /// When the full name is blank or only spaces, the email is shown instead.
    /// </summary>
    public string Name => Source.FullName.Trim().Length > 0 ? Source.FullName.Trim() : Source.Email;
    public bool HasLeft => !Source.IsActive;
    /// <summary>
    /// Every holder moves by default and has to be opted out one by one.
    /// </summary>
    public bool Moves { get; set; } = true;
}
