using System.Collections.Generic;

namespace Raldalio.Core.Agreements
{
    /// <summary>
    /// One goal in one of the six Family Goals tables -- model plan, agreement shape,
    /// SOURCE PASS 40 item 3. Ordinal-tolerant in honour of item 4: <see cref="GoalId"/>
    /// arrives here already resolved from its name (a rename ordinals could not
    /// survive), and every consumer reads the number from here rather than counting
    /// rows by position.
    /// <para>
    /// <see cref="Starting"/> is the goal's "starting few" -- the support and boundary
    /// lines that open the Staff and Safeguards columns. It stays out of the Staff and
    /// Safeguards lists on purpose, so the clause 7 list count is unchanged.
    /// </para>
    /// <para>
    /// <see cref="Closing"/> is the goal's one plain-text summary -- the Shared1
    /// dashboard's own paragraph for each of the six families, mapped by name on the
    /// same model as <see cref="Starting"/>. Empty when the table carries no passage for
    /// the goal.
    /// </para>
    /// </summary>
    public sealed record AgreementGoal(
        int Number,
        int GoalId,
        string Statement,
        string Starting,
        IReadOnlyList<string> Staff,
        IReadOnlyList<string> Safeguards,
        string Closing = "");
}
