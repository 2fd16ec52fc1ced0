/*
 * Immutable value record pairing a role id with its AuthorityLevel band.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Core.Mail
{
    public readonly record struct MailOfficePosition(int RoleId, AuthorityLevel Band);
}
