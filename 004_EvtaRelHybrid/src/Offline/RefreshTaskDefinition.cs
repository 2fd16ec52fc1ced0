using System.Globalization;
using System.Xml.Linq;

namespace EvtaRel.Hybrid.Offline;

/// <summary>The Scheduled Task that keeps a copy fresh while the window is closed, as XML.</summary>
/// <remarks>
/// Defined in XML and handed to schtasks. It runs the app's own executable with <c>--offline-refresh</c>, as the user and only when they are logged on.
/// </remarks>
internal static class RefreshTaskDefinition
{
	/// <summary>
	/// Every element of the task must be in this namespace. The QueryList in Subscription is not,
	/// because it travels as text.
	/// </summary>
	private static readonly XNamespace Task = "http://schemas.microsoft.com/windows/2004/02/mit/task";

	/// <summary>The start of every task's name.</summary>
	public const string BaseName = "EvtaRel offline refresh";

	/// <summary>The name of the task for one user, so that each user has a task of their own.</summary>
	public static string NameFor(string userSid)
		=> $"{BaseName} {userSid}";

	/// <summary>The task as schtasks wants it: triggers on logon, on session unlock and every fifteen minutes, and optionally on <see cref="Events"/>.</summary>
	/// <remarks>
	/// <paramref name="command"/> and <paramref name="workingFolder"/> go through <see cref="XElement"/>, which escapes them.
	/// </remarks>
	public static string Xml(string command, string userSid, string workingFolder, DateTime startLocal, bool eventTriggers)
	{
		// The logon and unlock triggers name userSid, so only this user's logon or unlock starts
		// the task. The time trigger repeats every 15 minutes from startLocal with no end.
		var triggers = new XElement(Task + "Triggers",
			new XElement(Task + "LogonTrigger",
				new XElement(Task + "Enabled", "true"),
				new XElement(Task + "UserId", userSid)),
			new XElement(Task + "SessionStateChangeTrigger",
				new XElement(Task + "Enabled", "true"),
				new XElement(Task + "StateChange", "SessionUnlock"),
				new XElement(Task + "UserId", userSid)),
			new XElement(Task + "TimeTrigger",
				new XElement(Task + "Repetition",
					new XElement(Task + "Interval", "PT15M"),
					new XElement(Task + "StopAtDurationEnd", "false")),
				new XElement(Task + "StartBoundary", startLocal.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture)),
				new XElement(Task + "Enabled", "true")));

		// Each event trigger waits 30 seconds. Register tries again without these triggers when
		// Task Scheduler refuses them.
		if (eventTriggers)
			foreach (var (log, provider, eventId) in Events)
				triggers.Add(new XElement(Task + "EventTrigger",
					new XElement(Task + "Enabled", "true"),
					new XElement(Task + "Subscription", Subscription(log, provider, eventId)),
					new XElement(Task + "Delay", "PT30S")));

		// IgnoreNew drops a trigger that fires while a run is still going. PT2M stops a run after
		// two minutes. StartWhenAvailable false means missed times are not made up.
		// InteractiveToken runs the task only while the user is logged on.
		var task = new XElement(Task + "Task",
			new XAttribute("version", "1.2"),
			new XElement(Task + "RegistrationInfo",
				new XElement(Task + "Description", "Keeps this computer's Raldalio offline copy up to date while Raldalio is closed."),
				new XElement(Task + "URI", $"\\{NameFor(userSid)}")),
			triggers,
			new XElement(Task + "Principals",
				new XElement(Task + "Principal", new XAttribute("id", "Author"),
					new XElement(Task + "UserId", userSid),
					new XElement(Task + "LogonType", "InteractiveToken"),
					new XElement(Task + "RunLevel", "LeastPrivilege"))),
			new XElement(Task + "Settings",
				new XElement(Task + "MultipleInstancesPolicy", "IgnoreNew"),
				new XElement(Task + "DisallowStartIfOnBatteries", "false"),
				new XElement(Task + "StopIfGoingOnBatteries", "false"),
				new XElement(Task + "AllowHardTerminate", "true"),
				new XElement(Task + "StartWhenAvailable", "false"),
				new XElement(Task + "RunOnlyIfNetworkAvailable", "false"),
				new XElement(Task + "IdleSettings",
					new XElement(Task + "StopOnIdleEnd", "false"),
					new XElement(Task + "RestartOnIdle", "false")),
				new XElement(Task + "AllowStartOnDemand", "true"),
				new XElement(Task + "Enabled", "true"),
				new XElement(Task + "Hidden", "false"),
				new XElement(Task + "RunOnlyIfIdle", "false"),
				new XElement(Task + "WakeToRun", "false"),
				new XElement(Task + "ExecutionTimeLimit", "PT2M"),
				new XElement(Task + "Priority", "7")),
			new XElement(Task + "Actions", new XAttribute("Context", "Author"),
				new XElement(Task + "Exec",
					new XElement(Task + "Command", command),
					new XElement(Task + "Arguments", "--offline-refresh"),
					new XElement(Task + "WorkingDirectory", workingFolder))));

		// XElement.ToString omits the declaration, so it is prepended here. UTF-16 must match the
		// Encoding.Unicode that Register writes the file with.
		return new XDeclaration("1.0", "UTF-16", null) + Environment.NewLine + task;
	}

	/// <summary>The event query for one event in one log, as Task Scheduler takes it.</summary>
	internal static string Subscription(string log, string? provider, int eventId)
	{
		// Without a provider, any source of that event id in the log matches. For example,
		// ("System", "Microsoft-Windows-Kernel-Power", 105) gives
		// *[System[Provider[@Name='Microsoft-Windows-Kernel-Power'] and (EventID=105)]].
		var select = provider is null
			? $"*[System[(EventID={eventId})]]"
			: $"*[System[Provider[@Name='{provider}'] and (EventID={eventId})]]";

		// DisableFormatting keeps the query on one line. The whole string then becomes the text of
		// the Subscription element, which escapes it.
		return new XElement("QueryList",
			new XElement("Query", new XAttribute("Id", "0"), new XAttribute("Path", log),
				new XElement("Select", new XAttribute("Path", log), select)))
			.ToString(SaveOptions.DisableFormatting);
	}

	/// <summary>This process's own executable, which is what the task runs.</summary>
	public static string Command()
		=> Environment.ProcessPath!;

	/// <summary>The events that mean a refresh is worth trying, with the providers that announce them.</summary>
	public static System.Collections.Generic.IReadOnlyList<(string Log, string? Provider, int EventId)> Events { get; } =
	[
		("Microsoft-Windows-NetworkProfile/Operational", null, 10000),
		("System", "Microsoft-Windows-Kernel-Power", 105),
		("System", "Microsoft-Windows-Power-Troubleshooter", 1),
	];
}
