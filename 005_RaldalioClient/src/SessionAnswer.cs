namespace Raldalio.Client;

/// <summary>
/// The session answer and the reason behind a signed-out one, together.
/// </summary>
public readonly record struct SessionAnswer(SessionCheck Check, SessionOverReason Over = SessionOverReason.Unknown);
