namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>A prompt's own check of a PIN being chosen: the refusal to show, or null.</summary>
public delegate string? PinCheck(ReadOnlySpan<char> pin);
