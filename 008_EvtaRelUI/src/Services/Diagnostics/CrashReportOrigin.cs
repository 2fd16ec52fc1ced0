using Raldalio.Client;

namespace EvtaRel.UI.Services.Diagnostics;

/// <summary>
/// NEXT's report origin: the app version, followed by the app's name in parentheses.
/// </summary>
public sealed record CrashReportOrigin(string AppVersion)
{
	/// <param name="version">The app's version text.</param>
	/// <param name="appName">The app's name, appended in parentheses.</param>
	public static CrashReportOrigin For(string version, string appName) =>
		new($"{version} ({appName})");
}
