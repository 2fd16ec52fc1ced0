namespace Raldalio.Client.Agreements;

/// <summary>One of the tabs across the top of the Agreements centre.</summary>
public sealed record AgreementsCentreTabItem(AgreementsCentreTab Key, string RouteKey, string Label, string Note, string Glyph);
