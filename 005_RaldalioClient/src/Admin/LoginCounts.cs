namespace Raldalio.Client.Admin;

/// <summary>
/// The login counts the admin centre's meta line reads: every login, those that can sign in to the
/// desktop, and those terminated.
/// </summary>
public sealed record LoginCounts(int Total, int Desktop, int Terminated);
