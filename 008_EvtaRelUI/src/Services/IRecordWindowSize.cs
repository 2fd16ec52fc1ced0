/*
 * Width and height of a record window, as doubles.
 */
namespace EvtaRel.UI.Services;

public interface IRecordWindowSize
{
    double Width { get; }
    double Height { get; }
}
