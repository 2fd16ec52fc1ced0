using System.Collections.Generic;

namespace Raldalio.Core.Mail;

/// <summary>
/// One staff employee, as the resolver sees them: personally, and through the positions they hold
/// right now. Fed in per resolution (<see cref="Db.MailPeople.BranchPeopleAsync"/>): who works in an
/// office changes while its mail waits.
/// </summary>
/// <param name="PositionId">The position whose title matched a branch office's defaults, when there is one (a person's latest position with it wins) (in Slovak, «pozícia»).</param>
/// <param name="Teams">Every team of the position's string of positions (warehouse + its parents; only warehouses on the staff side) — which branch offices the position serves.</param>
public sealed record MailBranchPerson(int UserId, bool IsStaff, int? PositionId, IReadOnlyCollection<int> Teams);
