/*
 * One switch per to-do list kind key, with who set it and when.
 */
using System;

namespace Raldalio.Core.Entities.Tenant.Authorization;

public class LeaveCoverToDoListKind
{
    public string KindKey { get; set; } = string.Empty;
    public bool Moves { get; set; }
    public DateTime SetAt { get; set; }
    public int? SetByUserId { get; set; }
}
