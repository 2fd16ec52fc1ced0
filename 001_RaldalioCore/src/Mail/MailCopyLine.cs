/*
 * Immutable value record pairing a send id with a recipient user id.
 */
namespace Raldalio.Core.Mail
{
    public readonly record struct MailCopyLine(int SendId, int ToUserId);
}
