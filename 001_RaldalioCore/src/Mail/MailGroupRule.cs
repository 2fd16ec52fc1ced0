using System;
using System.Collections.Generic;

namespace Raldalio.Core.Mail
{
    /// A mail group's audience rule: four sets of primary keys
    /// (Teams, Positions, Offices, People).
    public sealed record MailGroupRule(
        IReadOnlyCollection<int> Teams,
        IReadOnlyCollection<int> Positions,
        IReadOnlyCollection<int> Offices,
        IReadOnlyCollection<int> People)
    {
        /// <summary>
        /// Shared instance with all four sets empty, so IsEmpty is true. It is shared by every
        /// caller, so its sets must stay unchanged.
        /// </summary>
        public static readonly MailGroupRule Empty = new(
            Array.Empty<int>(), Array.Empty<int>(),
            Array.Empty<int>(), Array.Empty<int>());

        /// True when every set is empty.
        public bool IsEmpty =>
            Teams.Count == 0 && Positions.Count == 0
                && Offices.Count == 0 && People.Count == 0;

        /// True when the rule has no Teams and no Positions.
        public bool OfficesAlone => Teams.Count == 0 && Positions.Count == 0;
    }
}
