using System.Collections.Generic;

namespace Raldalio.Core.Agreements
{
    /// <summary>
    /// One numbered clause -- §1.1, §10.3 and so on: a number, a title, and an ordered
    /// run of blocks. Renderer-agnostic; the web renderer turns the number into the
    /// "1.1" marker in the clause-number column.
    /// </summary>
    public sealed record AgreementClause(int Number, string Title, IReadOnlyList<AgreementBlock> Blocks);
}
