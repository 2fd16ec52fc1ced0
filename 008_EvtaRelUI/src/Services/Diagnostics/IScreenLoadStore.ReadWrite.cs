/*
 * Reads and writes the whole screen load file in one call.
 */
namespace EvtaRel.UI.Services.Diagnostics;

public interface IScreenLoadStore
{
    ScreenLoadFile Read();
    void Write(ScreenLoadFile file);
}
