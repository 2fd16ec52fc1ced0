/*
 * Registers the main API client: cache and session state with the chosen lifetime, module stamp
 * tracking, a typed RaldalioApiClient and its two public interfaces. Handlers nest in the order
 * they are added, the first outermost: return gate, request time limit, connectivity, the caller's
 * additions, connect retry, per-request retry, circuit breaker, in-flight watch, connect timeout,
 * then the renewing socket handler.
 */
using System;
using System.Net;
using System.Net.Http;
using Raldalio.Client.Modules;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Http;
using Microsoft.Extensions.Logging;
using Polly;

namespace Raldalio.Client;

public static class RaldalioClientServiceCollectionExtensions
{
    public static IServiceCollection AddRaldalioApiClient(
        this IServiceCollection services,
        IConfiguration configuration,
        Action<IHttpClientBuilder>? configureHttp = null,
        string userAgent = "Raldalio-Desktop/1.0",
        ServiceLifetime stateLifetime = ServiceLifetime.Singleton)
    {
        string apiBaseUrl = (configuration.GetValue<string>("ApiSettings:BaseUrl"))
            ?? throw new InvalidOperationException("ApiSettings:BaseUrl is not configured.");
        // Trailing slashes are collapsed to one, so relative paths extend the base path instead of
        // replacing its last segment.
        apiBaseUrl = apiBaseUrl.TrimEnd('/') + "/";

        services.AddMemoryCache();
        services.TryAdd(new ServiceDescriptor(
            typeof(Raldalio.Core.Interfaces.ICacheService), typeof(CacheService), stateLifetime));

        services.TryAdd(new ServiceDescriptor(typeof(SessionStorage), typeof(SessionStorage), stateLifetime));
        // Forwards to the SessionStorage registration, so with Singleton or Scoped lifetime the
        // two types share one instance.
        services.TryAdd(new ServiceDescriptor(
            typeof(ISessionStorage),
            sp => sp.GetRequiredService<SessionStorage>(),
            stateLifetime));

        services.TryAdd(new ServiceDescriptor(
            typeof(ModuleStampWatch),
            sp => new ModuleStampWatch(
                sp.GetRequiredService<Raldalio.Core.Interfaces.ICacheService>(),
                sp.GetService<ISessionStorage>(),
                sp.GetService<Microsoft.Extensions.Logging.ILogger<ModuleStampWatch>>()),
            stateLifetime));
        services.TryAddTransient<ModuleStampHandler>();

        // Connection renewal stays a singleton whatever stateLifetime is chosen.
        services.TryAddSingleton<ConnectionRenewal>();

        IHttpClientBuilder builder = services.AddHttpClient<RaldalioApiClient>(client =>
        {
            client.BaseAddress = new Uri(apiBaseUrl);
            client.DefaultRequestHeaders.Add("Accept", "application/json");
            client.DefaultRequestHeaders.UserAgent.ParseAdd(userAgent);
            // An infinite client timeout leaves time limits to RequestTimeoutHandler and the
            // connect timeouts.
            client.Timeout = System.Threading.Timeout.InfiniteTimeSpan;
        })
        .ConfigurePrimaryHttpMessageHandler(sp => new RenewingHttpHandler(
            () => new SocketsHttpHandler
            {
                UseProxy = false,
                AutomaticDecompression = DecompressionMethods.All,
                ConnectTimeout = TimeSpan.FromSeconds(6),
            },
            sp.GetService<ConnectionRenewal>()));

        services.TryAddTransient<ReturnGateHandler>();
        builder.AddHttpMessageHandler<ReturnGateHandler>();

        services.TryAddTransient<Raldalio.Client.RequestTimeoutHandler>();
        builder.AddHttpMessageHandler<Raldalio.Client.RequestTimeoutHandler>();

        // Inside the time limit, whose option it reads, and outside the retries and the breaker:
        // one report a request to the registered observer, and a sitting's reads from the copy.
        services.TryAddTransient<ConnectivityHandler>();
        builder.AddHttpMessageHandler<ConnectivityHandler>();

        configureHttp?.Invoke(builder);

        // The three policies are built once here and shared by every request of this client.
        IAsyncPolicy<HttpResponseMessage> connectRetryPolicy = GetConnectRetryPolicy();
        IAsyncPolicy<HttpResponseMessage> readRetryPolicy = GetRetryPolicy();
        IAsyncPolicy<HttpResponseMessage> writeRetryPolicy = GetWriteRetryPolicy();

        // The connect retry is the outermost retry: each of its retries reruns the whole
        // per-request retry and breaker beneath it.
        builder
            .AddPolicyHandler(connectRetryPolicy)
            .AddPolicyHandler(request =>
            {
                // A request carrying NoRetryOption set to true skips only this per-request retry;
                // the connect retry and breaker still apply.
                bool noRetry = request.Options.TryGetValue(HttpConfig.NoRetryOption, out bool opt) && opt;
                if (noRetry)
                    return Polly.Policy.NoOpAsync<HttpResponseMessage>();
                // Requests SendRules.SafeToRepeat accepts get the read policy; others get the
                // write policy, which retries only on status codes and never on exceptions.
                return SendRules.SafeToRepeat(request) ? readRetryPolicy : writeRetryPolicy;
            })
            .AddPolicyHandler((sp, _) => sp.GetRequiredService<ApiCircuitBreaker>().Policy);

        // Registering after the lambda that uses it works because the breaker is resolved per
        // request; as a singleton it gives every request through this pipeline one shared breaker
        // state.
        services.TryAddSingleton<ApiCircuitBreaker>();

        services.TryAddTransient<InFlightWatchHandler>();
        // Sits inside the retries and the breaker, so it sees each individual attempt.
        builder.AddHttpMessageHandler<InFlightWatchHandler>();

        services.TryAddTransient<ConnectTimeoutHandler>();
        builder.AddHttpMessageHandler<ConnectTimeoutHandler>();

        // Added with Add rather than TryAdd, so repeated calls stack registrations and the last
        // one wins when a single instance is resolved.
        services.Add(new ServiceDescriptor(
            typeof(IRaldalioApiClient),
            sp => new CachedRaldalioApiClient(
                sp.GetRequiredService<RaldalioApiClient>(),
                sp.GetRequiredService<Raldalio.Core.Interfaces.ICacheService>(),
                sp.GetRequiredService<Microsoft.Extensions.Logging.ILogger<CachedRaldalioApiClient>>()),
            stateLifetime));

        // ICommunityApi resolves the typed client directly, without the caching wrapper.
        services.Add(new ServiceDescriptor(
            typeof(ICommunityApi),
            sp => sp.GetRequiredService<RaldalioApiClient>(),
            stateLifetime));

        return services;
    }

    private static IAsyncPolicy<HttpResponseMessage> GetConnectRetryPolicy()
    {
        // Only failures SendRules.NeverSent accepts are retried here, twice: attempt 1 waits one
        // Retry.Unit, attempt 2 waits two.
        return Policy<HttpResponseMessage>
            .Handle<HttpRequestException>(SendRules.NeverSent)
            .WaitAndRetryAsync(
                retryCount: 2,
                sleepDurationProvider: retryAttempt => HttpConfig.Retry.Unit * retryAttempt,
                onRetry: (outcome, timespan, retryAttempt, context) =>
                {
                    Serilog.Log.Warning(
                        "HTTP connect retry {RetryAttempt} after {DelaySeconds:F1}s - {Reason}",
                        retryAttempt,
                        timespan.TotalSeconds,
                        outcome.Exception?.Message);
                });
    }

    private static IAsyncPolicy<HttpResponseMessage> GetRetryPolicy()
    {
        // Retries exceptions NeverSent rejects, leaving those to the connect policy, plus 408, 429
        // and 5xx answers other than maintenance refusals, up to three times.
        return Policy<HttpResponseMessage>
            .Handle<HttpRequestException>(ex => !SendRules.NeverSent(ex))
            .OrResult(msg => msg.StatusCode == HttpStatusCode.RequestTimeout
                || msg.StatusCode == HttpStatusCode.TooManyRequests
                || ((int)msg.StatusCode >= 500 && !Raldalio.Application.DTOs.Maintenance.MaintenanceRefusal.IsRefusal(msg)))
            .WaitAndRetryAsync(
                retryCount: 3,
                HttpConfig.Retry.Delay,
                onRetry: (outcome, timespan, retryAttempt, context) =>
                {
                    Serilog.Log.Warning(
                        "HTTP retry {RetryAttempt} after {DelaySeconds:F1}s - {Reason}",
                        retryAttempt,
                        timespan.TotalSeconds,
                        outcome.Exception?.Message ?? outcome.Result?.StatusCode.ToString());
                });
    }

    private static IAsyncPolicy<HttpResponseMessage> GetWriteRetryPolicy()
    {
        // && binds tighter than ||, so this retries any 429, but a 503 only when IsGatewayPage
        // accepts it.
        return Policy
            .HandleResult<HttpResponseMessage>(msg =>
                msg.StatusCode == HttpStatusCode.TooManyRequests ||
                msg.StatusCode == HttpStatusCode.ServiceUnavailable && ConnectivityHandler.IsGatewayPage(msg))
            .WaitAndRetryAsync(
                retryCount: 3,
                HttpConfig.Retry.Delay,
                onRetry: (outcome, timespan, retryAttempt, context) =>
                {
                    Serilog.Log.Warning(
                        "HTTP write retry {RetryAttempt} after {DelaySeconds:F1}s - {Reason}",
                        retryAttempt,
                        timespan.TotalSeconds,
                        outcome.Exception?.Message ?? outcome.Result?.StatusCode.ToString());
                });
    }
}
