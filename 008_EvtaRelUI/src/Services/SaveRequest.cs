using System.Collections.Generic;
using System.Threading.Tasks;

namespace EvtaRel.UI.Services;

/// <summary>One file handed to the host's <see cref="IDownloadSaver"/>.</summary>
public sealed record SaveRequest<T>(T File);

/// <summary>The single-file forms of <see cref="IDownloadSaver.SaveAsync"/> that pages call.</summary>
public static class DownloadSaverExtensions
{
    public static Task<string> SaveAsync(this IDownloadSaver saver, SaveRequest<(string FileName, byte[] Bytes)> request)
        => saver.SaveAsync([request.File]);

    public static Task<string> SaveAsync(this IDownloadSaver saver, (string FileName, byte[] Bytes) file)
        => saver.SaveAsync([file]);
}
