namespace Raldalio.Core.Entities.Tenant.Meetings;

/// <summary>
/// One seating group of a meeting — matched against
/// the moderator's own team plan by <see cref="Number"/>, not positionally.
/// </summary>
public class MeetingTable
{
    /// <summary>Longest <see cref="Name"/> accepted; mirrors the column's <c>HasMaxLength</c>.</summary>
    public const int NameMax = 60;
    /// <summary>Longest <see cref="Hint"/> accepted; mirrors the column's <c>HasMaxLength</c>.</summary>
    public const int HintMax = 120;
    /// <summary>Longest <see cref="Code"/> accepted — fixed-width, like the store's own authored <c>Code</c> column.</summary>
    public const int CodeMax = 12;

    /// <summary>
    /// The table's own key.
    /// </summary>
    public int Id { get; set; }
    /// <summary>
    /// The meeting this seating group belongs to.
    /// </summary>
    public int MeetingId { get; set; }
    /// <summary>Unique per meeting; the assignment report sizes itself from MAX(Number), since two groupings legitimately keep a different number of tables from each other.</summary>
    public int Number { get; set; }
    /// <summary>Nullable, a plain column considered nowhere else.</summary>
    public string? Name { get; set; }
    /// <summary>A <c>Teams</c> component's own free text, host's device only and never on the projector.</summary>
    public string? Hint { get; set; }
    /// <summary>Longest <see cref="CodeMax"/> characters; the column's <c>HasMaxLength</c> mirrored in the configuration.</summary>
    public string Code { get; set; } = string.Empty;
    /// <summary>Deleting a soft-deleted parent's child cannot go through this store's template-derived write, and is the seeder and root reset's job; the cascade this engine adds in <see cref="Meetings"/> never fires for it, because that rule runs only on an actual hard delete.</summary>
    public bool IsDeleted { get; set; }
}
