/*
 * Positional record pairing an optional send id with a read-only list of thread ids.
 */
using System.Collections.Generic;

namespace Raldalio.Core.Mail
{
    public sealed record MailRow(int? SendId, IReadOnlyList<int> ThreadIds);
}
