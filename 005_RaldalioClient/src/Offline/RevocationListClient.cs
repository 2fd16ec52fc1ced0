using System.Net;
using Microsoft.Extensions.DependencyInjection;

namespace Raldalio.Client.Offline;

/// <summary>How reading the revocation list ended.</summary>
public enum RevocationFetchEnding
{
    /// <summary>The list came back; it is trusted only once verified against the key here.</summary>
    Fetched,

    /// <summary>The feed has no list.</summary>
    NoList,

    /// <summary>The feed could not be reached in the time given.</summary>
    Unreachable,
}

/// <summary>What reading the revocation list gave: the file as sent, when there was one.</summary>
public sealed record RevocationFetch(RevocationFetchEnding Ending, byte[]? File = null);

/// <summary>Reads the signed revocation list that is published beside the updates.</summary>
public interface IRevocationListClient
{
    Task<RevocationFetch> FetchAsync(TimeSpan budget, CancellationToken cancellationToken = default);
}

/// <summary>
/// Reads the revocation list from the updates feed, once, within the time the caller gives.
/// It never throws for a feed that cannot be reached; the caller keeps its last verified list.
/// </summary>
public sealed class RevocationListClient : IRevocationListClient
{
    /// <summary>The list's name beside the updates.</summary>
    public const string FileName = "revocation.bin";

    private readonly HttpClient _http;

    public RevocationListClient(HttpClient http) => _http = http;

    /// <summary>
    /// The address the list is read from: <see cref="FileName"/> in the feed's folder. A feed
    /// that is not an absolute https address is refused.
    /// </summary>
    public static Uri AddressFor(string feed)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(feed);
        var folder = new Uri(feed.Trim().TrimEnd('/') + "/", UriKind.Absolute);
        if (folder.Scheme != Uri.UriSchemeHttps)
            throw new ArgumentException("The revocation list is read over https only.", nameof(feed));
        return new Uri(folder, FileName);
    }

    public async Task<RevocationFetch> FetchAsync(TimeSpan budget, CancellationToken cancellationToken = default)
    {
        if (budget <= TimeSpan.Zero) return new RevocationFetch(RevocationFetchEnding.Unreachable);
        using var limit = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        limit.CancelAfter(budget);
        try
        {
            using var response = await _http.GetAsync((Uri?)null, HttpCompletionOption.ResponseContentRead, limit.Token).ConfigureAwait(false);
            if (response.StatusCode == HttpStatusCode.NotFound) return new RevocationFetch(RevocationFetchEnding.NoList);
            if (!response.IsSuccessStatusCode) return new RevocationFetch(RevocationFetchEnding.Unreachable);
            var file = await response.Content.ReadAsByteArrayAsync(limit.Token).ConfigureAwait(false);
            return new RevocationFetch(RevocationFetchEnding.Fetched, file);
        }
        catch (Exception ex) when (ex is HttpRequestException
                                   || (ex is OperationCanceledException && !cancellationToken.IsCancellationRequested))
        {
            return new RevocationFetch(RevocationFetchEnding.Unreachable);
        }
    }
}

public static class RevocationListClientServiceCollectionExtensions
{
    /// <summary>Registers the revocation list client on the list's address beside the given feed.</summary>
    public static IServiceCollection AddRaldalioRevocationListClient(this IServiceCollection services, string feed, string userAgent)
    {
        var address = RevocationListClient.AddressFor(feed);
        services.AddHttpClient<IRevocationListClient, RevocationListClient>(client =>
        {
            client.BaseAddress = address;
            client.DefaultRequestHeaders.UserAgent.ParseAdd(userAgent);
            // The caller's budget bounds each read.
            client.Timeout = Timeout.InfiniteTimeSpan;
        });
        return services;
    }
}
