/*
 * Positional record of a user id, Leads and Assessed flags, and an optional LastJournal time.
 */
using System;

namespace Raldalio.Core.Mail
{
    public sealed record MailPlanPerson(
        int UserId,
        bool Leads,
        bool Assessed,
        DateTime? LastJournal);
}
