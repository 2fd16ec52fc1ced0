using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Reflection;
using Raldalio.Client;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace EvtaRel.Hybrid;

/// <summary>
/// The product and build this application reports to the server. The version is the
/// assembly's, as MAJOR.MINOR.BUILD, and is sent in a request header and in the
/// User-Agent of the probe client.
/// </summary>
public static class ClientVersion {
    /// <summary>
    /// The product identifier of this application.
    /// </summary>
    public const string Product = "EvtaRel-Hybrid";

    /// <summary>
    /// The header name the server reads the build information from.
    /// </summary>
    public const string HeaderName = "X-Client-Version";

    /// <summary>
    /// Computed once per process from this assembly.
    /// </summary>
    public static string Current { get; } = Of(typeof(ClientVersion).Assembly);

    public static string UserAgent { get; } = "EvtaRel-Hybrid/" + Current;

    /// <summary>
    /// A handler that adds the build header to requests that do not carry one.
    /// </summary>
    public static DelegatingHandler Handler() => new ClientVersionHandler(Current);

    /// <summary>
    /// Registers the probe client with this build's User-Agent and the build header.
    /// </summary>
    public static IServiceCollection AddProbeClient(IServiceCollection services, IConfiguration configuration) =>
        services.AddRaldalioProbeClient(configuration, UserAgent, http => http.AddHttpMessageHandler(Handler));

    internal static string Of(Assembly assembly) {
        var version = assembly.GetName().Version;
        // Build is -1 when the version has only two parts, so it is clamped: 2.4 becomes "2.4.0";
        // an assembly with no version reports "0.0.0".
        return version is null ? "0.0.0" : $"{version.Major}.{version.Minor}.{Math.Max(version.Build, 0)}";
    }
}

/// <summary>
/// Sets the build header on requests that do not already carry one.
/// </summary>
public sealed class ClientVersionHandler(string version) : DelegatingHandler {
    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) {
        // A header set by the caller is kept, so a request never carries two build values.
        if (!request.Headers.Contains(ClientVersion.HeaderName)) {
            request.Headers.TryAddWithoutValidation(ClientVersion.HeaderName, version);
        }
        return base.SendAsync(request, cancellationToken);
    }
}
