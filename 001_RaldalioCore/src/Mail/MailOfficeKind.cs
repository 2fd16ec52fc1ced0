/*
 * Which audience an office mailing reaches, byte-backed, with Everyone numbered highest.
 */
namespace Raldalio.Core.Mail;

public enum MailOfficeKind : byte
{
    Managers = 1,
    Staff = 2,
    Everyone = 3,
}
