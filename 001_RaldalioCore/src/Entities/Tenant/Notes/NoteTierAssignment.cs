/*
 * Ties one note to one tier, recording when it was set and, where known, by which user.
 */
using System;

namespace Raldalio.Core.Entities.Tenant.Notes;

public class NoteTierAssignment
{
    public int NoteId { get; set; }
    public int NoteTierId { get; set; }
    public DateTime SetAt { get; set; }
    public int? SetByUserId { get; set; }
}
