namespace Raldalio.Core.Entities.Tenant.Meetings;

/// <summary>
/// One of an action's responsible people, in screen order
/// — half of the one insert-and-replace this
/// model replaces the hand-maintained <c>UserAudit</c> string with. Deleted by
/// <see cref="MeetingAction.Id"/> only, never tied to an ordinary user
/// lifecycle — a removed person's row remains a row, same as this family's
/// own <c>MeetingProposal.UserId</c>. Nothing in this tenancy writes it yet;
/// the case-added construction pass that does carries the active phase's own
/// predecessor correction rather than preserving a savepoint's "collapse to
/// empty" bug.
/// </summary>
public class MeetingActionPerson
{
    /// <summary>
    /// The row's own key.
    /// </summary>
    public int Id { get; set; }
    /// <summary>
    /// The action this person is responsible for; rows are removed only through this.
    /// </summary>
    public int ActionId { get; set; }
    /// <summary>
    /// Kept even after the user is removed.
    /// </summary>
    public int UserId { get; set; }
    /// <summary>
    /// Screen order; lower values come first.
    /// </summary>
    public int SortOrder { get; set; }
}
