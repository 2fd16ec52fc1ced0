namespace Raldalio.Core.Mail;

/// <summary>
/// One branch office a piece of mail shows up among — which team it belongs to, and its
/// human-readable name.
/// </summary>
public sealed record MailBranch(int TeamId, string Name);
