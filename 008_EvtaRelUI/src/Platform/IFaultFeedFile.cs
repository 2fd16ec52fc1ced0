/*
 * Writes text or bytes to named files in a folder, or appends one line.
 */
namespace EvtaRel.UI.Platform;

public interface IFaultFeedFile
{
    string Folder { get; }
    void Write(string name, string text);
    void WriteBytes(string name, byte[] bytes);
    void Append(string line);
}
