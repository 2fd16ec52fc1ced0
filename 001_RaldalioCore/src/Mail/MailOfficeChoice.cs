/*
 * Immutable value record combining a MailOfficeKind, a role id and an In flag.
 */
namespace Raldalio.Core.Mail
{
    public readonly record struct MailOfficeChoice(
        MailOfficeKind Kind, int RoleId, bool In);
}
