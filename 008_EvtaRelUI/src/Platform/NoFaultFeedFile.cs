namespace EvtaRel.UI.Platform;

/// <summary>A fault feed file with no folder, which writes nothing.</summary>
public sealed class NoFaultFeedFile : IFaultFeedFile
{
    /// <summary>
    /// A null folder means nothing is stored, and every write below is dropped without error.
    /// </summary>
    public string? Folder => null;
    public void Write(string name, string text) { }
    public void WriteBytes(string name, byte[] bytes) { }
    public void Append(string line) { }
}
