/*
 * Saves a list of named byte files in one call and returns a string.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EvtaRel.UI.Services;

public interface IDownloadSaver
{
    Task<string> SaveAsync(IReadOnlyList<(string FileName, byte[] Bytes)> files);
}
