namespace EvtaRel.Hybrid;

/// <summary>How this build identifies itself to Microsoft when a person links their mailbox.</summary>
public sealed record MicrosoftMailOptions(string? ClientId, string Authority);
