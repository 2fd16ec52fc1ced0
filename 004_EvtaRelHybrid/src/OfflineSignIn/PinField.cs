namespace EvtaRel.Hybrid.OfflineSignIn;

/// <summary>The PIN box a verdict points at.</summary>
internal enum PinField { First, Second }
