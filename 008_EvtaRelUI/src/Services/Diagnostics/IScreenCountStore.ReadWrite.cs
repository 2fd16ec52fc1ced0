/*
 * Reads and writes a whole screen count file of the given entry and batch types.
 */
namespace EvtaRel.UI.Services.Diagnostics;

public interface IScreenCountStore<TEntry, TBatch>
{
    ScreenCountFile<TEntry, TBatch> Read();
    void Write(ScreenCountFile<TEntry, TBatch> file);
}
