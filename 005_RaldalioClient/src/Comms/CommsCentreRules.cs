using System.Collections.Generic;
using System.Linq;
using Raldalio.Application.DTOs.Comms;
using Raldalio.Client.Modules;
using Raldalio.Core.Comms;
using Raldalio.Core.Modules;

namespace Raldalio.Client.Comms
{
	/// <summary>One part of a send's result line, and whether it is shown in the warn tone.</summary>
	public sealed record CommsResultPart(string Text, bool Warn);

	/// <summary>The rules of the communications page: which tabs a viewer holds, what they count, and the
	/// words the page shows for sends, broadcasts and audiences.</summary>
	public static class CommsCentreRules
	{
		/// <summary>The mail merge tab.</summary>
		public const string Merge = "merge";

		/// <summary>The letters tab.</summary>
		public const string Letters = "letters";

		/// <summary>The groups tab.</summary>
		public const string Groups = "groups";

		/// <summary>The viewer's own broadcasts.</summary>
		public const string Broadcasts = "broadcasts";

		/// <summary>The send list.</summary>
		public const string Sent = "sent";

		/// <summary>The sends that did not arrive.</summary>
		public const string Undeliverable = "undeliverable";

		/// <summary>The audience scope that picks a group.</summary>
		public const string GroupScope = "group";

		/// <summary>Every tab this viewer holds, in reading order, leaving out any tab the module set has
		/// switched off. An absent module set is read as everything on.</summary>
		public static IReadOnlyList<CommsTab> For(CommsViewerDto viewer, ModuleSet? modules = null)
		{
			// A null module set turns every tab on, so a page without module data shows every tab
			// the viewer's rights allow.
			ModuleSet member = modules ?? ModuleSet.Everything;
			// Rights are applied first and the module switch second; a tab shows only when both
			// allow it, and the order from Held is kept.
			return Held(viewer).Where(t => ModuleSurfaces.TabOn(HubModule, t.Key, member)).ToList();
		}

		/// <summary>The module the tabs are switched by.</summary>
		const string HubModule = "comms";

		static List<CommsTab> Held(CommsViewerDto viewer)
		{
			List<CommsTab> tabs = new List<CommsTab>();
			// Mail merge and Groups both hang on the merge right, so a viewer who holds one holds
			// the other.
			if (viewer.CanMerge) tabs.Add(new CommsTab(Merge, "Mail merge", "send"));
			if (viewer.CanWriteLetters) tabs.Add(new CommsTab(Letters, "Letters", "document"));
			if (viewer.CanMerge) tabs.Add(new CommsTab(Groups, "Groups", "people"));
			if (CanBroadcast(viewer)) tabs.Add(new CommsTab(Broadcasts, "My broadcasts", "bell"));
			// Sent and Undeliverable always come and go together, on the one right to see sends.
			if (viewer.CanSeeSent)
			{
				tabs.Add(new CommsTab(Sent, "Sent", "list"));
				tabs.Add(new CommsTab(Undeliverable, "Undeliverable", "warning"));
			}
			return tabs;
		}

		/// <summary>Whether the viewer can make a broadcast at all, to the teams they lead or to everyone.</summary>
		public static bool CanBroadcast(CommsViewerDto viewer)
		{
			return viewer.CanBroadcastTeams || viewer.CanBroadcastEveryone;
		}

		/// <summary>The tab to open: the one asked for, when the viewer holds it, and otherwise the first
		/// one they do hold. Reads <c>null</c> when the viewer holds none.</summary>
		public static string? Pick(CommsViewerDto viewer, string asked, ModuleSet? modules = null)
		{
			IReadOnlyList<CommsTab> held = For(viewer, modules);
			// The asked-for key is matched without regard to case, but the key returned is the
			// tab's own, so callers always get the canonical spelling.
			return held.FirstOrDefault(t => string.Equals(t.Key, asked, System.StringComparison.OrdinalIgnoreCase))?.Key
				?? held.FirstOrDefault()?.Key;
		}

		/// <summary>The number a tab reads, or null when it has none. Merge has none.</summary>
		public static string? Count(string tab, CommsCentreDto centre)
		{
			// Counts go through the invariant culture, so the group separator is always a comma,
			// e.g. 12345 reads "12,345".
			return tab switch
			{
				Letters => centre.LetterCount.ToString("N0", Words),
				Groups => centre.GroupCount.ToString("N0", Words),
				Broadcasts => centre.MyBroadcastsShowing.ToString("N0", Words),
				Sent => centre.SendCount.ToString("N0", Words),
				Undeliverable => centre.UndeliverableCount.ToString("N0", Words),
				_ => null
			};
		}

		/// <summary>Whether the Undeliverable tab is worth a warning: the viewer sees sends and at least one
		/// did not arrive.</summary>
		public static bool Warn(CommsCentreDto centre)
		{
			// A viewer who cannot see sends never gets the warning, whatever the count.
			return centre.Viewer.CanSeeSent && centre.UndeliverableCount > 0;
		}

		/// <summary>The line under the tab bar: how many sends since the first one, and how many of the
		/// viewer's broadcasts are showing.</summary>
		public static string MetaLine(CommsCentreDto centre, System.DateTime nzToday)
		{
			List<string> parts = new List<string>();
			if (centre.Viewer.CanSeeSent)
			{
				// A non-zero count without a first send time is read as nothing sent, so the
				// "since" month always has a date behind it.
				if (centre.SendCount == 0 || centre.FirstSentAt is not { } first)
				{
					parts.Add("Nothing sent yet");
				}
				else
				{
					// The month comes from the NZ day of the first send, not its UTC instant. The
					// year is shown only when it differs from today's NZ year, e.g. "March" this
					// year but "March 2023" before.
					System.DateTime since = Raldalio.Core.Time.NzClock.FromUtc(first);
					string month = since.Year == nzToday.Year ? since.ToString("MMMM", Words) : since.ToString("MMMM yyyy", Words);
					parts.Add($"{centre.SendCount.ToString("N0", Words)} {(centre.SendCount == 1 ? "send" : "sends")} since {month}");
				}
			}
			// The broadcast part shows for anyone who may broadcast, even when the number showing
			// is zero.
			if (CanBroadcast(centre.Viewer)) parts.Add(centre.MyBroadcastsShowing.ToString("N0", Words) + " of your broadcasts showing");
			return string.Join(" · ", parts);
		}

		/// <summary>Whether the current tab's rows can be exported: mail merge, Sent and Undeliverable.</summary>
		public static bool CanExport(string tab)
		{
			// Letters, Groups and Broadcasts have no export; ListWord falls back to "sent" for any
			// tab that is not merge or undeliverable.
			return tab is Merge or Sent or Undeliverable;
		}

		/// <summary>The export control's title for a tab.</summary>
		public static string ExportTitle(string tab)
			=> "Export the " + ListWord(tab) + " list as it is filtered";

		/// <summary>The list a tab's rows are, for the wording above.</summary>
		public static string ListWord(string tab)
			=> tab switch { Merge => "mail merge", Undeliverable => Undeliverable, _ => Sent };

		/// <summary>A row's <see cref="CommsMessageStatus"/> as a word.</summary>
		public static string ResultWord(CommsMessageStatus status) => status switch
		{
			CommsMessageStatus.Delivered => "Delivered",
			CommsMessageStatus.Sent => "Sent",
			CommsMessageStatus.Scheduled => "Sending",
			CommsMessageStatus.Unsubscribed => "Left out",
			CommsMessageStatus.Cancelled => "Stopped",
			CommsMessageStatus.Unchanged => "Shared copy",
			_ => "Failed"
		};

		/// <summary>A result's tone: delivered reads <c>good</c>, sending, sent, stopped and shared read
		/// <c>neutral</c>, and the rest read <c>warn</c>.</summary>
		public static string ResultTone(CommsMessageStatus status) => status switch
		{
			CommsMessageStatus.Delivered => "good",
			CommsMessageStatus.Scheduled or CommsMessageStatus.Sent or CommsMessageStatus.Cancelled or CommsMessageStatus.Unchanged => "neutral",
			_ => "warn"
		};

		/// <summary>Whether a result is a send that did not arrive.</summary>
		public static bool Failed(CommsMessageStatus status) => status is CommsMessageStatus.Bounced or CommsMessageStatus.Invalid or CommsMessageStatus.Failed;

		/// <summary>A send's counts as the parts of its result line; not-delivered and left-out parts are
		/// marked to be shown in the warn tone.</summary>
		public static IReadOnlyList<CommsResultPart> Results(CommsSendRowDto send)
		{
			List<CommsResultPart> parts = new List<CommsResultPart>();
			if (send.Delivered > 0) parts.Add(new CommsResultPart($"{send.Delivered:N0} delivered", false));
			if (send.Sent > 0) parts.Add(new CommsResultPart($"{send.Sent:N0} sent", false));
			// A send that has only sending rows and a scheduled time reads as booked for that NZ
			// day; once anything has been sent, delivered or failed, it reads as sending.
			if (send.Sending > 0) parts.Add(new CommsResultPart(
				send.Sent + send.Delivered + send.NotDelivered == 0 && send.ScheduledFor is { } then
				? $"{send.Sending:N0} booked for {Raldalio.Core.Time.NzStamp.ToStamp(then, "d MMM yyyy")}"
				: $"{send.Sending:N0} sending", false));
			if (send.Shared > 0) parts.Add(new CommsResultPart($"{send.Shared:N0} shared a copy", false));
			if (send.Stopped > 0) parts.Add(new CommsResultPart($"{send.Stopped:N0} stopped", false));
			if (send.Replies > 0) parts.Add(new CommsResultPart(send.Replies == 1 ? "1 reply" : $"{send.Replies:N0} replies", false));
			// Only the not-delivered and left-out parts carry the warn flag; all the other parts
			// read in the plain tone.
			if (send.NotDelivered > 0) parts.Add(new CommsResultPart($"{send.NotDelivered:N0} not delivered", true));
			if (send.LeftOut > 0) parts.Add(new CommsResultPart($"{send.LeftOut:N0} left out", true));
			return parts;
		}

		/// <summary>The result column's single line, joined with '·'. A send with nothing on file reads
		/// "Nothing sent".</summary>
		public static string ResultsLine(CommsSendRowDto send)
		{
			IReadOnlyList<CommsResultPart> parts = Results(send);
			// A send whose counts are all zero reads "Nothing sent" instead of an empty cell.
			return parts.Count == 0 ? "Nothing sent" : string.Join(" · ", parts.Select(p => p.Text));
		}

		/// <summary>The word for a channel.</summary>
		public static string ChannelWord(Raldalio.Core.Comms.CommsChannel channel)
			=> channel == Raldalio.Core.Comms.CommsChannel.Text ? "Text" : "Email";

		/// <summary>A number of people, as "1 person" or "N people".</summary>
		public static string People(int n)
			=> n == 1 ? "1 person" : n.ToString("N0", Words) + " people";

		/// <summary>A day as <c>d MMM yyyy</c>.</summary>
		public static string Day(System.DateTime value)
			=> value.ToString("d MMM yyyy", Words);

		/// <summary>A stored instant as an NZ stamp (<c>d MMM yyyy</c>).</summary>
		public static string Stamp(System.DateTime utc) => Raldalio.Core.Time.NzStamp.ToStamp(Raldalio.Core.Time.NzClock.FromUtc(utc), "d MMM yyyy");

		/// <summary>A broadcast's state as a word; every state other than showing, withdrawn and upcoming
		/// reads "Ended".</summary>
		public static string StateWord(Raldalio.Core.Comms.BroadcastState state) => state switch
		{
			Raldalio.Core.Comms.BroadcastState.Showing => "Showing",
			Raldalio.Core.Comms.BroadcastState.Withdrawn => "Withdrawn",
			Raldalio.Core.Comms.BroadcastState.Upcoming => "Upcoming",
			_ => "Ended"
		};

		/// <summary>The state's tone (<c>good</c>, <c>bad</c>, <c>neutral</c>, <c>muted</c>).</summary>
		public static string StateTone(Raldalio.Core.Comms.BroadcastState state) => state switch
		{
			Raldalio.Core.Comms.BroadcastState.Showing => "good",
			Raldalio.Core.Comms.BroadcastState.Withdrawn => "bad",
			Raldalio.Core.Comms.BroadcastState.Upcoming => "neutral",
			_ => "muted"
		};

		/// <summary>When a broadcast shows.</summary>
		public static string Shows(System.DateTime from, System.DateTime until)
			=> Day(from) + " to " + Day(until);

		/// <summary>What has been confirmed, as "N of M". "Not asked" when no confirmation was asked for.</summary>
		public static string ConfirmedWord(CommsBroadcastRowDto b)
			=> b.ConfirmRead ? $"{b.Confirmed.ToString("N0", Words)} of {b.Reached.ToString("N0", Words)}" : "Not asked";

		/// <summary>Confirmed as a share of the people it reached, or null when there is none.</summary>
		public static string? ConfirmedShare(CommsBroadcastRowDto b)
			=> b.ConfirmRead && b.Reached > 0
				? System.Math.Round(b.Confirmed * 100d / b.Reached, System.MidpointRounding.AwayFromZero).ToString("0", Words) + "%"
				: null;

		/// <summary>Names joined as "a, b and c".</summary>
		public static string Join(IReadOnlyList<string> names) => names.Count switch
		{
			0 => "",
			1 => names[0],
			_ => string.Join(", ", names.Take(names.Count - 1)) + " and " + names[^1]
		};

		/// <summary>The line saying whom the viewer can broadcast to.</summary>
		public static string LimitLine(CommsAudienceDto audience)
		{
			if (audience.Everyone) return "You can broadcast to everyone, or to any team.";
			// Only an everyone-scope viewer gets the everyone line; otherwise the wording turns on
			// how many teams they lead.
			List<string> names = audience.Teams.Select(t => t.Name).ToList();
			return names.Count switch
			{
				0 => "You lead no team, so there is nobody you can broadcast to.",
				1 => "You can broadcast to " + names[0] + ".",
				_ => "You can broadcast to the teams you lead: " + Join(names) + "."
			};
		}

		/// <summary>Whether the audience offers a choice of scopes: to everyone, or among more than one team.</summary>
		public static bool ShowsScopes(CommsAudienceDto audience) => audience.Everyone || audience.Teams.Count > 1;

		/// <summary>The audience scopes on offer, with a group scope when the viewer has any groups.</summary>
		public static IReadOnlyList<(string Key, string Word)> Scopes(CommsAudienceDto audience)
		{
			// The keys stay "all" and "teams" in both cases; only the words change with whether
			// the viewer may reach everyone.
			List<(string, string)> tabs = audience.Everyone
				? [("all", "Everyone"), ("teams", "Some teams")]
				: [("all", "All my teams"), ("teams", "Some of my teams")];
			// The group scope is offered only when the viewer has at least one group.
			if (audience.Groups.Count > 0) tabs.Add((GroupScope, "A group"));
			return tabs;
		}

		/// <summary>How one group is named wherever it is listed.</summary>
		public static string GroupOption(CommsAudienceGroupDto group)
			=> group.Name + " · fixed list";

		/// <summary>The reach line under a picked group: how many of its staff it reaches, and how many are
		/// outside the viewer's teams.</summary>
		public static string GroupReachLine(CommsAudienceGroupDto? group) => group switch
		{
			null => "Pick a group.",
			_ => $"Reaches {group.Count.ToString("N0", Words)} of the {(group.Count + group.Outside).ToString("N0", Words)} staff on {group.Name}."
				+ group.Outside switch
				{
					0 => "",
					1 => " 1 is outside your teams.",
					var n => " " + n.ToString("N0", Words) + " are outside your teams.",
				}
		};

		/// <summary>
		/// How many staff a broadcast would show to, for the chosen scope. Picked team ids outside
		/// the audience's teams add nothing.
		/// </summary>
		public static int Reach(CommsAudienceDto audience, bool all, IReadOnlyCollection<int> picked)
		{
			// Only a viewer who may broadcast to everyone and has asked for all gets the
			// whole-staff count; any other request is summed from the team counts.
			if (all && audience.Everyone) return audience.EveryoneCount;
			// When there is no choice of scopes on offer (not everyone, and one team or none),
			// every listed team counts even with nothing picked, so a single-team leader reaches
			// their team without ticking it.
			IEnumerable<CommsAudienceTeamDto> shown = all || !ShowsScopes(audience)
				? audience.Teams
				: audience.Teams.Where(t => picked.Contains(t.TeamId));
			return shown.Sum(t => t.Count);
		}

		/// <summary>
		/// The reach line under the scope picker, worded from the same reach as the go button.
		/// </summary>
		public static string ReachLine(CommsAudienceDto audience, bool all, IReadOnlyCollection<int> picked)
		{
			int reach = Reach(audience, all, picked);
			// A reach of zero means nothing was picked when the viewer has a team or may reach
			// everyone; with neither, nobody can be reached at all.
			if (reach == 0) return audience.Teams.Count != 0 || audience.Everyone
				? "Pick at least one team."
				: "There is nobody to broadcast to.";
			// Team names follow the count only when the reach is all of the viewer's own teams; a
			// picked subset or an everyone broadcast reads as a bare count.
			string teams = !audience.Everyone && (all || !ShowsScopes(audience))
				? " in " + Join(audience.Teams.Select(t => t.Name).ToList())
				: "";
			return $"Shows to {reach.ToString("N0", Words)} staff{teams}.";
		}

		/// <summary>
		/// A reach of zero or less drops the count so the button never reads "Broadcast to 0
		/// staff".
		/// </summary>
		public static string GoLabel(int reach) => reach <= 0 ? "Broadcast" : "Broadcast to " + reach.ToString("N0", Words) + " staff";

		/// <summary>The line that says what asking for confirmation does.</summary>
		public static string ConfirmLine(bool confirm) => confirm
			? "It stays on their dashboard until they confirm, and you see who has."
			: "It shows on their dashboard until the date above.";

		/// <summary>One broadcast's audience in the manager list: whom it went to and how many staff.</summary>
		public static string ToLine(CommsBroadcastRowDto b) => $"{b.To} · {b.Reached.ToString("N0", Words)} staff";

		/// <summary>
		/// Every number and date on the page is formatted in the invariant culture, so output does
		/// not follow the machine's locale.
		/// </summary>
		static readonly System.Globalization.CultureInfo Words = System.Globalization.CultureInfo.InvariantCulture;
	}
}
