using System.Collections.Generic;

namespace Raldalio.Core.Agreements
{
    /// <summary>
    /// One whole goals table -- one of the six clause-4 family blocks, all three
    /// shapes, with its clause-7 list entries alongside on each goal. A family with no
    /// materialised rows (a first-year medium-form COMMENCEMENT agreement) carries no
    /// block at all: absent rather than an empty table, which is what the webapp's own
    /// generator does.
    /// </summary>
    public sealed record AgreementGoalBlock(AgreementGoalGroup Group, string Title, IReadOnlyList<AgreementGoal> Goals);
}
