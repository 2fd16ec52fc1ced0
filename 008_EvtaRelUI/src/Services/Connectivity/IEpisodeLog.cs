/*
 * Takes each connection episode to be appended to a log.
 */
namespace EvtaRel.UI.Services.Connectivity;

public interface IEpisodeLog
{
    void Append(ConnectionEpisode episode);
}
