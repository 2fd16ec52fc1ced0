using System.Collections.Generic;

namespace Raldalio.Core.Agreements
{
    /// <summary>
    /// Renderer-agnostic description of one paragraph or list inside a clause or a
    /// loose section -- the web renderer turns each into a <p> or a <ul>. Lists
    /// (steps, what happens next, what can trigger) carry talk in wording that reads
    /// well as prose but scans worse as a wall of text: SOURCE PASS 41 item 1. Rows
    /// carry an optional tone so an outcome line (approaching its 28-day event
    /// threshold, or past it) and a ten-day strike marker (an actual termination
    /// event NOT marked ACTIVE on a non-ARCHIVED termination row, Appeals and
    /// Licensing dashboard) read apart from the surrounding blue.
    /// </summary>
    public sealed record AgreementBlock(
        bool IsList,
        string Text,
        IReadOnlyList<string> Items,
        AgreementBlockTone Tone = AgreementBlockTone.Body,
        AgreementOutcomePair? Pair = null);
}
