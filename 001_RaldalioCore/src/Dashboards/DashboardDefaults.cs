using System.Text.Json;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;

namespace Raldalio.Core.Dashboards;

/// <summary>Where a card's setting came from, when what is shown is the standard one.</summary>
public static class DashboardDefaults
{
    /// <summary>
    /// These prefixes come first in each source string, before the colon that Parse splits on.
    /// Changing one would stop sources that are already stored from parsing.
    /// </summary>
    public const string FromPosition = "position";
    public const string FromBand = "band";
    public const string FromPurchase = "purchase";

    /// <summary>The source of a position setting — "position:{Id}" (<c>role-dashboards-guide</c>).</summary>
    public static string ForPosition(int roleId) => $"{FromPosition}:{roleId}";
    /// <summary>The source of an access setting — "band:{AuthorityLevel}".</summary>
    public static string ForBand(AuthorityLevel band) => $"{FromBand}:{band}";
    /// <summary>The source of a service-purchase setting — "purchase:{ServicePurchase}" (<c>client-dashboard-guide</c>).</summary>
    public static string ForPurchase(ServicePurchase purchase) => $"{FromPurchase}:{purchase}";

    /// <summary>
    /// The order a person's dashboard is built up in when no one of theirs has one of their
    /// own (<c>dashboards-guide</c>): the organisation's defaults in the order they are
    /// wanted to be — their own service purchases' where they are a client, every purchase
    /// they are entitled to merged (<c>feature-dashboard-guide</c>), then their position's,
    /// then their band's. None means none at all.
    /// </summary>
    /// <remarks>
    /// Built on its own, outside the service a card reads.
    /// </remarks>
    public static IReadOnlyList<string> Order(int? roleId, AuthorityLevel band,
        ServicePurchase purchased = ServicePurchase.None) => [
            .. band is AuthorityLevel.Client
                ? ServicePurchaseRules.All.Where(p => purchased.HasFlag(p))
                    .Select(ForPurchase) : [],
            .. roleId is > 0 ? new[] { ForPosition(roleId.Value) } : [],
            .. Bands.Contains(band) ? new[] { ForBand(band) } : []];

    /// <summary>The setting a source is: what it reads, and what was asked of it.</summary>
    public static (int? RoleId, AuthorityLevel? Band, ServicePurchase? Purchase)? Parse(string? target)
    {
        // A source must have exactly one colon. Both "position" and "position:1:2" are rejected
        // here, and so is a null target.
        var parts = target?.Split(':');
        if (parts is not { Length: 2 })
        {
            return null;
        }

        // The round-trip check through id.ToString() accepts only the canonical form.
        // "position:07", "position:+7" and "position: 7" are all rejected, so every position has
        // exactly one source string. Zero and negative ids are rejected as well, which matches
        // Order, where only roleId > 0 produces a position source.
        if (parts[0] == FromPosition
            && int.TryParse(parts[1], out var id) && id > 0 && parts[1] == id.ToString())
        {
            return (id, null, null);
        }

        // Enum.TryParse also accepts numbers and ignores the difference between names on a flags
        // combination, so the exact name is compared as well. For example, "band:4" fails this
        // test even when 4 is a defined value. After that the band must also be one of Bands, the
        // bands that have standard layouts.
        if (parts[0] == FromBand
            && Enum.TryParse<AuthorityLevel>(parts[1], out var band)
            && band.ToString() == parts[1]
            && Bands.Contains(band))
        {
            return (null, band, null);
        }

        // A purchase name is matched only against ServicePurchaseRules.All by its exact name. A
        // combined flags value therefore never parses, and neither does a number.
        if (parts[0] == FromPurchase)
        {
            var purchase = ServicePurchaseRules.All.FirstOrDefault(p => p.ToString() == parts[1]);
            // If no name matches, FirstOrDefault returns the default value. That is taken to be
            // None and rejected, so "purchase:None" also returns null.
            if (purchase != ServicePurchase.None)
            {
                return (null, null, purchase);
            }
        }

        // Any unknown prefix, or any value that fails its own check above, comes back as null
        // rather than throwing.
        return null;
    }

    /// <summary>The name one shows (<c>feature-dashboard-guide</c>).</summary>
    public static string PurchaseName(ServicePurchase purchase) =>
        ServicePurchaseRules.LabelOne(purchase);

    /// <summary>
    /// The bands with standard layouts — administrators down to contractors, in order
    /// (<c>client-dashboard-guide</c>).
    /// </summary>
    public static readonly IReadOnlyList<AuthorityLevel> Bands =
        [AuthorityLevel.SystemAdmin, AuthorityLevel.SeniorManagement, AuthorityLevel.Management, AuthorityLevel.Supervisor, AuthorityLevel.Staff, AuthorityLevel.Contractor];

    /// <summary>
    /// The SystemAdmin band is given its own plural name here. Every other band uses its display
    /// name unchanged.
    /// </summary>
    public static string BandName(AuthorityLevel band) =>
        band == AuthorityLevel.SystemAdmin ? "Administrators" : band.GetDisplayName();
}
