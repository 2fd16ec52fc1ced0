using System;
using System.Net;
using System.Net.Http;
using Raldalio.Client.Offline;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Raldalio.Client
{
    /// <summary>
    /// Registration for the offline device client.
    /// </summary>
    public static class DeviceClientServiceCollectionExtensions
    {
        /// <summary>
        /// Connect deadline for device requests: 3 seconds.
        /// </summary>
        public static readonly TimeSpan ConnectLimit = TimeSpan.FromSeconds(3);

        /// <summary>
        /// Registers the offline device client against the configured API.
        /// Timeout is infinite so each request runs to its own cancellation;
        /// the connect deadline abandons a hung connect instead.
        /// </summary>
        public static IServiceCollection AddRaldalioDeviceClient(
            this IServiceCollection services,
            IConfiguration configuration,
            string userAgent = "Raldalio-Desktop/1.0",
            Action<IHttpClientBuilder> configureHttp = null)
        {
            // Unlike the copy sync registration, neither argument is checked for null here. A null
            // configuration throws on this line instead.
            var apiBaseUrl = configuration.GetValue<string>("ApiSettings:BaseUrl")
                ?? throw new InvalidOperationException(
                    "ApiSettings:BaseUrl is not configured.");

            // The API layer assumes a trailing slash.
            apiBaseUrl = apiBaseUrl.TrimEnd('/') + "/";

            // TryAdd lets this client share the one ConnectionRenewal with the copy sync client,
            // whichever registration runs first.
            services.TryAddSingleton<ConnectionRenewal>();

            IHttpClientBuilder builder = services
                .AddHttpClient<IOfflineDeviceClient, OfflineDeviceClient>(client =>
                {
                    client.BaseAddress = new Uri(apiBaseUrl);

                    client.DefaultRequestHeaders.Add("Accept", "application/json");
                    client.DefaultRequestHeaders.UserAgent.ParseAdd(userAgent);

                    // Any request sent without a cancellation token can wait indefinitely once the
                    // connection is made.
                    client.Timeout = System.Threading.Timeout.InfiniteTimeSpan;
                })
                .ConfigurePrimaryHttpMessageHandler(sp =>
                {
                    // MaxConnectionsPerServer is left at its default here, so device requests may
                    // open parallel connections, unlike the copy sync client.
                    return new RenewingHttpHandler(
                        () => new SocketsHttpHandler
                        {
                            UseProxy = false,

                            AutomaticDecompression = DecompressionMethods.All,

                            // Bound the TCP+TLS handshake.
                            ConnectTimeout = ConnectLimit
                        },
                        sp.GetService<ConnectionRenewal>());
                })
                .AddHttpMessageHandler(() => new ConnectTimeoutHandler());

            // This runs last, so host changes on the builder override the defaults set above.
            configureHttp?.Invoke(builder);

            return services;
        }
    }
}
