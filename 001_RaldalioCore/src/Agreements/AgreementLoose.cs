using System.Collections.Generic;

namespace Raldalio.Core.Agreements
{
    /// <summary>
    /// One loose, un-numbered section -- "Relevant People", the Orders "Additional
    /// Terms" or its "DON'T Adhere to Orders" subsection, a goals-table title, the
    /// Signature apparatus. Carried as data rather than as inline build code so the
    /// wording can be changed and the order regrouped later without re-doing any
    /// rendering; an HTML build function is the renderer's business.
    /// </summary>
    public sealed record AgreementLoose(string Title, IReadOnlyList<AgreementBlock> Blocks);
}
