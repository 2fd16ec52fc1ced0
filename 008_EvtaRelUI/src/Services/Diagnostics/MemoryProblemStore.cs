namespace EvtaRel.UI.Services.Diagnostics;

/// <summary>Holds problems in memory alone — lost on restart.</summary>
public sealed class MemoryProblemStore : IProblemStore
{
    /// <summary>
    /// Read hands back the very list last written, so a caller that changes it afterwards changes
    /// what is held.
    /// </summary>
    private IReadOnlyList<ProblemRecord> _problems = [];

    /// <inheritdoc/>
    public IReadOnlyList<ProblemRecord> Read() => _problems;

    /// <inheritdoc/>
    public void Write(IReadOnlyList<ProblemRecord> problems) => _problems = problems;
}
