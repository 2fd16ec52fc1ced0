namespace EvtaRel.UI.Manager;

/// <summary>
/// One tile of the general manager's dashboard.
/// </summary>
public sealed record GmTile(string Key, int Number, string Label, string Sub, bool Warn, string Title, string? Route = null);

/// <summary>One service line of the service-mix panel.</summary>
public sealed record GmServiceRow(string Label, int Number, int Width, string Title);

/// <summary>The service-mix panel: the client count and one row per service.</summary>
public sealed record GmServiceMix(int Clients, IReadOnlyList<GmServiceRow> Rows);
