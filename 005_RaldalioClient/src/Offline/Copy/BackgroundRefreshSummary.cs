namespace Raldalio.Client.Offline.Copy;

/// <summary>What one offline refresh pass did. The host's background caller logs it.</summary>
/// <param name="Enrolled">Accounts with an enrolled copy found to plan against.</param>
/// <param name="Refreshed">Copies refreshed and kept.</param>
/// <param name="Skipped">Accounts left as they were.</param>
/// <param name="Failed">Copies whose refresh failed; the prior copy stands.</param>
/// <param name="OutOfTime">The pass ran out of time before every account was done.</param>
public sealed record BackgroundRefreshSummary(int Enrolled, int Refreshed, int Skipped, int Failed, bool OutOfTime);
