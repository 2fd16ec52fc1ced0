/*
 * Reads and writes the full list of problem records at once.
 */
using System.Collections.Generic;

namespace EvtaRel.UI.Services.Diagnostics;

public interface IProblemStore
{
    IReadOnlyList<ProblemRecord> Read();
    void Write(IReadOnlyList<ProblemRecord> problems);
}
