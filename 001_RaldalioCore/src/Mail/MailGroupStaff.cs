/*
 * Immutable value record of one staff member: user id, optional position and office ids, and a
 * team flag.
 */
namespace Raldalio.Core.Mail
{
    public readonly record struct MailGroupStaff(
        int UserId,
        int? PositionId,
        int? OfficeId,
        bool InTeams);
}
