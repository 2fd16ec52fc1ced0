using Raldalio.Client;

namespace EvtaRel.UI.Services;

/// <summary>
/// The API the signed-in client is talking to, and whether that is the published one.
/// </summary>
public sealed class ApiEndpoint
{
    public const string ProductionHost = "app.vendor.example";
    public const string FormerProductionHost = "app.former-vendor.example";

    public ApiEndpoint(string baseUrl) => BaseUrl = baseUrl;

    public string BaseUrl { get; }
    public string Host => Uri.TryCreate(BaseUrl, UriKind.Absolute, out var u)
        ? u.Authority
        : BaseUrl;
    /// <summary>
    /// Compares Host, not Authority, so a port never stops a production match; the former host
    /// still counts as production.
    /// </summary>
    public bool IsProduction => Uri.TryCreate(BaseUrl, UriKind.Absolute, out var u)
        && (u.Host.Equals(ProductionHost, StringComparison.OrdinalIgnoreCase)
            || u.Host.Equals(FormerProductionHost, StringComparison.OrdinalIgnoreCase));
}
