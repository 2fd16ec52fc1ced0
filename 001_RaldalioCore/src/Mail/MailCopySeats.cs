/*
 * Immutable value record holding a recipient user id and a read-only collection of ints named
 * OnNow.
 */
using System.Collections.Generic;

namespace Raldalio.Core.Mail
{
    public readonly record struct MailCopySeats(
        int ToUserId,
        IReadOnlyCollection<int> OnNow);
}
