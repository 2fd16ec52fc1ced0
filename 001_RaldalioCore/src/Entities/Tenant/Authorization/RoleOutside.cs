using System;

namespace Raldalio.Core.Entities.Tenant.Authorization;

/// <summary>
/// One row per type of outside profile a role is set up as. A role with
/// no rows is not set up as any outside type. Row presence is the value —
/// not a bit flag, because <see cref="ProfileType"/> has more values than a byte holds.
/// </summary>
public class RoleOutside
{
    public int RoleId { get; set; }
    /// <summary>
    /// Holds a ProfileType value as a byte; one row per type, so a role can have several.
    /// </summary>
    public byte Kind { get; set; } // ProfileType
    public DateTime SetAt { get; set; }
    public int? SetByUserId { get; set; }
}
