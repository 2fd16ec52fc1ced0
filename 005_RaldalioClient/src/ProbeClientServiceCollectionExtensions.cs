/*
 * Registers the typed probe client and its HTTP pipeline, plus session storage, connection renewal
 * and a ReturnGate whose check succeeds when the probe client's health call does.
 */
using System;
using System.Net;
using System.Net.Http;
using Raldalio.Client;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Raldalio.Client;

public static class ProbeClientServiceCollectionExtensions
{
    public static IServiceCollection AddRaldalioProbeClient(
        this IServiceCollection services,
        IConfiguration configuration,
        string userAgent = "Raldalio-Desktop/1.0",
        Action<IHttpClientBuilder>? configureHttp = null)
    {
        string apiBaseUrl = (configuration.GetValue<string>("ApiSettings:BaseUrl"))
            ?? throw new InvalidOperationException("ApiSettings:BaseUrl is not configured.");
        // All trailing slashes are trimmed and exactly one added back, so a base ending in api//
        // becomes api/; without the slash, relative paths would replace the last segment instead
        // of extending it.
        apiBaseUrl = apiBaseUrl.TrimEnd('/') + "/";

        services.TryAddSingleton<SessionStorage>();
        // Resolves to the same SessionStorage instance, so both service types share one session.
        services.TryAddSingleton<ISessionStorage>(sp => sp.GetRequiredService<SessionStorage>());

        services.TryAddSingleton<ConnectionRenewal>();

        IHttpClientBuilder builder = services.AddHttpClient<IProbeClient, ProbeClient>(client =>
        {
            client.BaseAddress = new Uri(apiBaseUrl);
            client.DefaultRequestHeaders.Add("Accept", "application/json");
            client.DefaultRequestHeaders.UserAgent.ParseAdd(userAgent);
            // The infinite client timeout leaves time limits to the handlers and the connect
            // timeout.
            client.Timeout = System.Threading.Timeout.InfiniteTimeSpan;
        })
        .ConfigurePrimaryHttpMessageHandler(sp => new RenewingHttpHandler(
            () => new SocketsHttpHandler
            {
                UseProxy = false,
                AutomaticDecompression = DecompressionMethods.All,
                ConnectTimeout = ProbeClient.ConnectLimit,
            },
            sp.GetService<ConnectionRenewal>()))
        .AddHttpMessageHandler(() => new ConnectTimeoutHandler());

        configureHttp?.Invoke(builder);

        // IProbeClient is resolved on each check rather than captured once.
        services.TryAddSingleton(sp => new ReturnGate(
            async ct => (await sp.GetRequiredService<IProbeClient>().HealthAsync(ct).ConfigureAwait(false)).Succeeded,
            TimeProvider.System,
            null,
            sp.GetService<Microsoft.Extensions.Logging.ILogger<ReturnGate>>()));

        return services;
    }
}
