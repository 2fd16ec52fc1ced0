namespace EvtaRel.UI.Profile;

/// <summary>One cell of a system-credential panel — a labelled field.
/// Wide cells span the full row.</summary>
public sealed record CredentialCell(ProfileField Field, bool Wide = false);
