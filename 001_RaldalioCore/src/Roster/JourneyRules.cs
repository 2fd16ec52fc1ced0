using System;
using System.Collections.Generic;
using System.Linq;

namespace Raldalio.Core.Roster
{
	/// <summary>
	/// What a staff member does between one stop and the next, and how far that is – the rules.
	/// No markup, no database: a day's stops and the roster settings go in, a day's driving comes
	/// out. Payroll prices it.
	/// </summary>
	public static class JourneyRules
	{
		/// <summary>
		/// The two-hour gap between one stop and the next that lets the worker go home in between.
		/// Not a setting: Award 3.19(d), to the minute.
		/// </summary>
		public const int HomeAndBackGapMinutes = 120;

		/// <summary>
		/// Whether an off spell was a stop.
		/// <para>
		/// A spell taken as holiday, at the worker's own home, or gone (see <see cref="Gone"/>)
		/// with no attendance is no stop; nor is one that needed a check-in, has ended, is awaiting
		/// review and has no attendance.
		/// </para>
		/// </summary>
		public static bool IsStop(StopFacts f)
		{
			if (f.HolidayTaken) return false;
			if (f.AtWorkersHome) return false;
			// A spell already marked done is a stop: what the toll claim read must keep saying.
			if (!f.HasAttendance && Gone(f.Outcome, f.ClientOutcomes)) return false;
			if (f.AwaitsReview && f.NeedsCheckIn && !f.HasAttendance && f.Ended) return false;
			return true;
		}

		/// <summary>
		/// Whether a spell starts and finishes at the worker's own home. False when no home is known.
		/// </summary>
		public static bool AtWorkersHome(int? start, int? finish, int? home)
		{
			// Both the start and the finish must equal home. An unknown start or finish never
			// matches.
			if (home is {} h) return start == h && finish == h;
			return false;
		}

		/// <summary>
		/// Whether a stop or work was for the client not there that day (cancelled or refused):
		/// a work stop is <c>gone</c> when its own outcome says so, when every client of the spell
		/// was gone, or when the spell was refused ahead
		/// (<see cref="OutcomeRules.RefusedAhead"/>).
		/// </summary>
		public static bool Gone(VisitOutcome? shift, IReadOnlyList<VisitOutcome?> clients)
		{
			bool G(VisitOutcome? o) => o is >= VisitOutcome.ClientNotHome and <= VisitOutcome.NotDelivered;
			// A spell counts as gone when its own outcome is in the ClientNotHome..NotDelivered range,
			// when every client outcome is, or when it was refused ahead. An empty client list
			// never makes it gone on its own.
			if (!G(shift) && !(clients.Count > 0 && clients.All(G)) && !OutcomeRules.RefusedAhead(shift, clients.Count)) return false;
			return true;
		}

		/// <summary>
		/// The journey a day's stops cost, stop by stop. Each stop is reached from the one before
		/// it: the road, the drive time, the allowance for the wait, whether it travels and how
		/// much it costs. A stop joined to the one before without a break has no drive of its own.
		/// </summary>
		public static List<Leg> Legs(
			IReadOnlyList<Stop> stops,
			int? homePlaceId,
			Func<int, int, Route?> route,
			RosterSettings s,
			IReadOnlyCollection<Split>? splits = null)
		{
			var legs = new List<Leg>();
			bool opensInside = OpensInside(stops);
			int? previous = homePlaceId;
			bool atHome = true;
			Stop? fromStop = null;
			Stop? last = null;
			foreach (var v in stops) {
				int? place = PlaceOf(v);
				// The first stop counts as joined only when the day opens inside a running spell.
				// Any later stop is joined only when it shares the previous stop's JoinedId and
				// starts exactly when that stop ends. A joined stop gets no drive leg but can
				// still get extra or manual legs.
				bool joined = last is null ? opensInside : v.JoinedId is {} jg && jg == last.JoinedId && last.End == v.Start;
				if (!joined) {
					if (ViaHome(v, last, atHome, homePlaceId)) legs.AddRange(HomeAndBackLegs(v, last, fromStop, previous, homePlaceId!.Value, place, route, s));
					else legs.Add(DriveLeg(v, last, fromStop, previous, atHome, place, route, s));
				}
				if (!v.PoolCar && v.ExtraClaimedKm is > 0 && v.KmPolicy != WorkKmPolicy.None)
					legs.Add(new Leg { Key = v.Key, FromKey = v.Key, FromPlaceId = place, ToPlaceId = place,
						Kind = LegKind.Extra, Policy = v.KmPolicy, Route = new Route(v.ExtraClaimedKm.Value, 0, false),
						NetKm = Math.Clamp(v.Km?.ExtraApprovedKm ?? 0, 0, v.ExtraClaimedKm.Value) });
				// Kilometres set by hand are a leg of their own.
				if (!v.PoolCar && v.Km is {Method: KmMethod.Manual, ManualKm: { } manual}
					 && v.KmPolicy != WorkKmPolicy.None)
					legs.Add(new Leg { Key = v.Key, FromKey = v.Key, FromPlaceId = place, ToPlaceId = place,
						Kind = LegKind.Manual, Policy = v.KmPolicy, NetKm = Math.Max(0, manual) });
				int? finish = FinishOf(v);
				// A phone call has no finish place, so the next drive still leaves from the last
				// real place and the worker is not treated as away from home.
				if (finish is { } placeInRange) { atHome = false; previous = placeInRange; fromStop = v; }
				last = v;
			}
			// The way back: from the last place reached to home, unless the day's last spell
			// runs on into the next day.
			if (last is not null && !EndsInside(stops)) {
				var d = RouteOf(previous, homePlaceId, route);
				// The home-leg deduction never exceeds the road's own kilometres, so net km stays
				// at zero or above. An unknown road deducts nothing.
				decimal ded = d is {} x ? Math.Min((decimal)s.HomeLegDeductionKm, x.Km) : 0;
				// Keyed to the last stop, so the way back counts toward that stop's kilometres.
				legs.Add(new Leg { Key = last.Key, FromKey = fromStop?.Key, ToHome = true, FromHome = atHome, FromPlaceId = previous,
					ToPlaceId = homePlaceId, Route = d, Policy = last.KmPolicy, DeductionKm = ded, NetKm = Net(last.KmPolicy, d, ded) });
			}
			// Decide runs after every leg is built because it needs the from-stop of each drive,
			// and that stop may be a pool car.
			Decide(legs, stops);
			// Capping runs after Decide and only when a split is given, so a day with no splits
			// keeps the paid minutes set per drive in DriveLeg.
			if (splits is not null && splits.Count > 0) Cap(legs, stops, splits, s);
			return legs;
		}

		/// <summary>
		/// The pairs of places a day's journey puts apart, and so the roads to read.
		/// </summary>
		public static HashSet<(int, int)> RoutePairs(IReadOnlyList<Stop> stops, int? homePlaceId, RosterSettings s)
		{
			var pairs = new HashSet<(int, int)>();
			// Runs the full leg build with a router that only records the pair and returns no
			// road, so the pairs match exactly what Legs would ask for. No splits are passed, so
			// no capping happens.
			Legs(stops, homePlaceId, (a, b) => { pairs.Add((a, b)); return null; }, s);
			return pairs;
		}

		/// <summary>
		/// Whether a stop may be reached by way of the staff member's home. Null when it may;
		/// decline words when it may not:
		/// <list type="bullet">
		/// <item><description>Not a stop on the day's journey.</description></item>
		/// <item><description>The day's first stop, or no stop before it has a place.</description></item>
		/// <item><description>Under a two-hour gap since the stop before (Award 3.19(d)).</description></item>
		/// <item><description>No home on record.</description></item>
		/// </list>
		/// </summary>
		public static string? HomeAndBackBlock(IReadOnlyList<Stop> stops, string key, int? homePlaceId)
		{
			var home = stops.Select((x, i) => (x, i)).FirstOrDefault(p => p.x.Key == key);
			if (home.x == null) return "Not a stop on the day's journey";
			// Blocked when every earlier stop lacks a finish place, such as phone calls, since
			// there is then no place to drive home from.
			if (home.i == 0 || stops.Take(home.i).All(x => FinishOf(x) is null)) return "Not for the day's first stop";
			// Compares against the stop directly before in the list, even when that stop has no
			// place.
			if ((home.x.Start - stops[home.i - 1].End).TotalMinutes < HomeAndBackGapMinutes) return "Needs a gap of 2 h or more";
			if (homePlaceId is null) return "Needs the staff member's home on record";
			return null;
		}

		/// <summary>
		/// Whether the day's first spell carries on from the one before it: the day then has no
		/// first drive of its own.
		/// </summary>
		public static bool OpensInside(IReadOnlyList<Stop> stops) => stops.Count > 0 && stops[0] is {JoinedId: not null} s && s.JoinedBefore;

		/// <summary>
		/// Whether the day's last spell was still rolling at midnight (joined to the night after):
		/// the day then has no way back.
		/// </summary>
		public static bool EndsInside(IReadOnlyList<Stop> stops) => stops.Count > 0 && stops[^1] is {JoinedId: not null} s
			&& (s.JoinedAfter || s.End > s.Start.Date.AddDays(1));

		// A phone call is nothing to go to. Names the place a stop goes to (null for a phone call,
		// which has none), and the place a drive from it must leave: another address when one is
		// said (not under a pool car), otherwise the stop's finish place or its own.
		private static int? PlaceOf(Stop v) => v.ByPhone ? null : !v.PoolCar && v.Km is { Method: KmMethod.AltAddress, AltPlaceId: { } a } ? a : v.PlaceId;
		private static int? FinishOf(Stop v) => v.ByPhone ? null : !v.PoolCar && v.Km is {Method: KmMethod.AltAddress, AltPlaceId: {} a} ? a : v.FinishPlaceId ?? v.PlaceId;

		/// <summary>
		/// Going via home needs a stop before this one, the worker already away from home, a known
		/// home and a gap of at least HomeAndBackGapMinutes since the previous stop ended. A pool
		/// car never goes via home.
		/// </summary>
		private static bool ViaHome(Stop v, Stop? prev, bool fromHome, int? homePlaceId)
			=> !v.PoolCar && v.Km?.Method == KmMethod.HomeAndBack && prev is not null && !fromHome && homePlaceId is not null && (v.Start - prev.End).TotalMinutes >= HomeAndBackGapMinutes;

		private static Leg DriveLeg(Stop v, Stop? prev, Stop? fromStop, int? from, bool fromHome, int? place, Func<int, int, Route?> route, RosterSettings s)
		{
			var d = RouteOf(from, place, route);
			// Only a drive that leaves home is deducted. Only a drive between stops earns travel
			// minutes, so the first drive from home is unpaid travel.
			decimal ded = fromHome && d is {} x ? Math.Min((decimal)s.HomeLegDeductionKm, x.Km) : 0;
			// Travel minutes come from the road's drive time through the settings. A missing road
			// gives zero.
			int drive = !fromHome && d is {} y ? ShiftRules.TravelMinutes(y.DriveMinutes, s) : 0;
			return new Leg { Key = v.Key, FromKey = fromStop?.Key, FromHome = fromHome, FromPlaceId = from, ToPlaceId = place,
				Route = d, Policy = v.KmPolicy, DeductionKm = ded, NetKm = Net(v.KmPolicy, d, ded),
				GapMinutes = prev is null ? null : (int)Math.Round((v.Start - prev.End).TotalMinutes), TravelMinutes = drive,
				TravelOn = v.TravelOn && !v.ByPhone, PaidTravelMinutes = v.TravelOn && !v.ByPhone ? ShiftRules.PaidTravelMinutes(drive, s) : 0,
				ExceptionMinutes = v.TravelOn && !v.ByPhone ? ShiftRules.ExceptionTravelMinutes(drive, s) : 0, ExceptionApproved = v.ExceptionApproved,
				MinimumGapMinutes = prev is null || v.TravelInside ? 0 : ShiftRules.MinimumGapMinutes(drive, s), NoPlace = place is null };
		}

		// A stop reached by way of home: the drive from the last place back to the staff member's
		// own home, then the drive from home to this stop.
		private static IEnumerable<Leg> HomeAndBackLegs(Stop v, Stop? prev, Stop? fromStop, int? from, int home,
			int? place, Func<int, int, Route?> route, RosterSettings s)
		{
			// The drive back is keyed to the stop being reached, not the one left, so both halves
			// of the home-and-back count toward this stop. It carries no travel minutes.
			var back = RouteOf(from, home, route);
			decimal dedBack = back is {} b ? Math.Min((decimal)s.HomeLegDeductionKm, b.Km) : 0;
			yield return new Leg { Key = v.Key, FromKey = fromStop?.Key, ToHome = true, FromPlaceId = from, ToPlaceId = home, Route = back,
				Policy = v.KmPolicy, DeductionKm = dedBack, NetKm = Net(v.KmPolicy, back, dedBack) };
			var forward = RouteOf(home, place, route);
			decimal dedFwd = forward is {} f ? Math.Min((decimal)s.HomeLegDeductionKm, f.Km) : 0;
			// The forward drive leaves home, so it carries a gap but no travel minutes and no
			// minimum gap.
			yield return new Leg { Key = v.Key, FromHome = true, FromPlaceId = home, ToPlaceId = place, Route = forward,
				Policy = v.KmPolicy, DeductionKm = dedFwd, NetKm = Net(v.KmPolicy, forward, dedFwd),
				GapMinutes = (int)Math.Round((v.Start - prev!.End).TotalMinutes), TravelOn = v.TravelOn,
				ExceptionApproved = v.ExceptionApproved, NoPlace = place is null };
		}

		/// <summary>
		/// Blanks the kilometres of a drive that touches a pool car, and of a drive to a stop whose
		/// kilometres are not owed.
		/// </summary>
		private static void Decide(List<Leg> legs, IReadOnlyList<Stop> stops)
		{
			// Keys may repeat. The first stop with a key is the one whose pool car and km method
			// decide.
			var byKey = stops.GroupBy(x => x.Key).ToDictionary(g => g.Key, g => g.First());
			for (int i = 0; i < legs.Count; i++) {
				Leg leg = legs[i];
				if (leg.Kind == LegKind.Drive) {
					// The from-stop is looked up by key. A drive from home has no FromKey, so only
					// the destination stop is checked.
					Stop? v = byKey.GetValueOrDefault(leg.Key), p = leg.FromKey is {} fk ? byKey.GetValueOrDefault(fk) : null;
					// If either end is a pool car, the car's kilometres are not paid as private car.
					if (v?.PoolCar == true || p?.PoolCar == true) legs[i] = leg with { NetKm = 0, DeductionKm = 0, PoolCar = true };
					else if (v?.Km?.Method is KmMethod.NoMileage) legs[i] = leg with { NetKm = 0 };
				}
			}
		}

		/// <summary>
		/// Caps the paid travel minutes of each split's drives: in the day's order, each drive is
		/// paid until the cap is used up, and what is over becomes exception minutes. The cap is
		/// the settings' travel cap, none at all, or the cap applied to each share of the split.
		/// <para>
		/// The kilometres are shared out separately (<see cref="Shares"/>, <see cref="ClientKm"/>).
		/// </para>
		/// </summary>
		private static void Cap(List<Leg> legs, IReadOnlyList<Stop> stops, IReadOnlyCollection<Split> splits, RosterSettings s)
		{
			foreach (var split in splits) {
				var members = stops.Where(x => x.SplitId == split.Id).ToList();
				if (members.Count == 0) continue;
				var keys = members.Select(x => x.Key).ToHashSet();
				// Only drives with travel switched on and minutes above zero count toward the cap.
				// Extra and manual legs, and drives Decide has marked, keep their own values.
				var between = Enumerable.Range(0, legs.Count)
					.Where(i => legs[i] is { Kind: LegKind.Drive, TravelOn: true, TravelMinutes: > 0 } l && keys.Contains(l.Key))
					.ToList();
				int total = between.Sum(i => legs[i].TravelMinutes);
				int cap = split.Cap switch {
					GroupTravelCap.PerClientShare => PaidOnShares(total, Parts(members, split.By), s.TravelCapMinutes),
					GroupTravelCap.NoCap => total,
					_ => Math.Min(total, s.TravelCapMinutes) };
				// The per-share sum can round above total, so the cap is clamped to it. Paid plus
				// exception minutes on these drives then always add up to their travel minutes.
				int left = Math.Min(cap, total);
				// Walks the drives in leg order, which is the day's order, so the earlier drives
				// are paid first and the later ones absorb the excess as exception minutes.
				foreach (int i in between) {
					Leg l = legs[i];
					int paid = Math.Min(l.TravelMinutes, left);
					left -= paid;
					legs[i] = l with { PaidTravelMinutes = paid, ExceptionMinutes = l.TravelMinutes - paid };
				}
			}
		}

		/// <summary>The minutes paid when each part's share of the total time is capped on its own.</summary>
		private static int PaidOnShares(int total, IReadOnlyList<Part> parts, int cap)
		{
			decimal sum = parts.Sum(p => p.Weight);
			// With no positive weight, the plain cap applies to the whole total.
			if (sum <= 0) return Math.Min(total, cap);
			// Each part's share is rounded on its own and then capped on its own, so the sum can
			// differ from total by a minute or so. Example: 90 minutes over weights 1,1 with a cap
			// of 40 gives 45 and 45, each capped to 40, so 80 are paid.
			return parts.Sum(p => Math.Min(cap, (int)Math.Round(total * p.Weight / sum, MidpointRounding.AwayFromZero)));
		}

		/// <summary>The road between two places, as <see cref="SamePlace"/> reads it.</summary>
		private static Route? RouteOf(int? from, int? to, Func<int, int, Route?> route) => SamePlace.Between(from, to, route);

		/// <summary>A stop's kilometre policy: none for a phone call, otherwise the kind's own, routed when the kind says none.</summary>
		public static WorkKmPolicy PolicyOf(WorkKmPolicy? kindPolicy, bool byPhone) => byPhone ? WorkKmPolicy.None : kindPolicy ?? WorkKmPolicy.Routed;

		/// <summary>
		/// What a stop falls on: the times it actually started and finished, else the booked ones.
		/// </summary>
		public static (int? Start, int? End) StartAndFinish(int? booked, int? bookedEnd, int? startedAt, int? finishedAt)
			=> (startedAt ?? booked, finishedAt ?? bookedEnd ?? booked);

		private static decimal Net(WorkKmPolicy policy, Route? r, decimal deduction)
			=> policy == WorkKmPolicy.Routed && r is {} x ? Math.Max(0, x.Km - deduction) : 0;

		/// <summary>
		/// When the day's first drive leaves home: the first stop's start less the drive time.
		/// Null unless the first leg is a drive from home to the first stop.
		/// </summary>
		public static DateTime? LeftHome(IReadOnlyList<Stop> stops, IReadOnlyList<Leg> legs)
			=> stops.Count > 0 && legs.Count > 0 && legs[0] is {Kind: LegKind.Drive, FromHome: true, Route: { } r} && legs[0].Key == stops[0].Key
				? stops[0].Start.AddMinutes(-r.DriveMinutes) : null;

		/// <summary>
		/// When the day ends at home: the last stop's close and its drive back. Null unless the
		/// last leg is a drive home.
		/// </summary>
		public static DateTime? BackHome(IReadOnlyList<Stop> stops, IReadOnlyList<Leg> legs)
			=> stops.Count > 0 && legs.Count > 0 && legs[^1] is {Kind: LegKind.Drive, ToHome: true, Route: { } r}
				? (stops[^1].CheckOut ?? stops[^1].End).AddMinutes(r.DriveMinutes) : null;

		/// <summary>
		/// When the day's clock stops: the last stop's close (its check-out when that is later)
		/// plus the day's closing minutes. Null for an empty journey.
		/// </summary>
		public static DateTime? ClosesAt(IReadOnlyList<Stop> stops, RosterSettings s)
		{
			if (stops.Count == 0) return null;
			var last = stops[^1];
			// A check-out before the booked end is ignored, so the day never closes earlier than
			// the booking.
			DateTime end = last.CheckOut is { } c && c > last.End ? c : last.End;
			return end.AddMinutes(s.DayCloseMinutes);
		}

		/// <summary>
		/// What each of the day's stops goes down for in kilometres: the sum of the legs keyed to
		/// it (<see cref="Legs"/> is the one journey), so the hours screen and the payroll say the
		/// same. Under a pool car a leg's kilometres stay with the car, not the staff member.
		/// </summary>
		public static Dictionary<string, decimal> KmByStop(IEnumerable<Leg> legs) => legs.GroupBy(l => l.Key).ToDictionary(g => g.Key, g => g.Sum(l => l.NetKm));

		/// <summary>
		/// The same, with each split stop's drives replaced by its share (<see cref="Share"/>),
		/// plus the stop's own extra and manual legs.
		/// </summary>
		public static Dictionary<string, decimal> KmByStop(IReadOnlyList<Leg> legs, IReadOnlyDictionary<string, Share> shares)
		{
			var all = KmByStop(legs);
			foreach (Share share in shares.Values)
				all[share.Key] = share.Km + legs.Where(l => l.Key == share.Key && l.Kind != LegKind.Drive).Sum(l => l.NetKm);
			return all;
		}

		public enum LegKind : byte { Drive = 1, Extra = 2, Manual = 3,
    Travel = Drive,
    Breakdown = Extra,
    Shift = 4, }

		/// <summary>
		/// What each stop of each split is for (<see cref="Share"/>): the split's drive kilometres,
		/// rounded to a tenth, divided in tenths among the split's parts.
		/// </summary>
		public static Dictionary<string, Share> Shares(IReadOnlyList<Stop> stops, IReadOnlyList<Leg> legs,
			IReadOnlyCollection<Split> splits)
		{
			var shares = new Dictionary<string, Share>();
			foreach (var split in splits) {
				var members = stops.Where(x => x.SplitId == split.Id).ToList();
				if (members.Count == 0) continue;
				var keys = members.Select(x => x.Key).ToHashSet();
				// The total is rounded to a tenth before it is divided, so the shares sum to that
				// rounded figure.
				decimal total = Math.Round(legs.Where(l => l.Kind == LegKind.Drive && keys.Contains(l.Key)).Sum(l => l.NetKm), 1);
				var parts = Parts(members, split.By);
				var values = SplitTenths(total, parts.Select(p => p.Weight).ToList());
				for (int j = 0; j < members.Count; j++) {
					Stop m = members[j];
					var mine = parts.Select((p, i) => (p, i)).Where(x => x.p.Key == m.Key).Select(x => (x.p, km: values[x.i])).ToList();
					// Index is one-based, in the stops' order.
					shares[m.Key] = new Share(m.Key, split.Id, j + 1, members.Count, total, mine.Sum(x => x.km),
						split.By, split.Charge, mine.Where(x => x.p.ClientId is not null).GroupBy(x => x.p.ClientId!.Value)
							.ToDictionary(g => g.Key, g => g.Sum(x => x.km)));
				}
			}
			return shares;
		}

		/// <summary>
		/// How much of a stop's kilometres each of its clients is the reason for: the split share
		/// (<see cref="Share"/>) as said, and the rest divided among the stop's clients, equally or
		/// by each client's minutes (<see cref="GroupSplitMode"/>).
		/// </summary>
		/// <returns>Each client's kilometres, tenths of a kilometre; shares sum to the total.</returns>
		public static Dictionary<int, decimal> ClientKm(Stop stop, decimal stopKm, Share? share)
		{
			var said = share is null ? new Dictionary<int, decimal>() : share.ByClient.ToDictionary(x => x.Key, x => x.Value);
			decimal rest = share is null ? stopKm : stopKm - share.Km;
			// With a share that already covers all the kilometres, or with no clients, the share's
			// own per-client figures stand unchanged.
			if (stop.Clients.Count == 0 || (share is not null && rest == 0)) return said;
			// Equal parts, or by each client's minutes for a group split by the hour.
			var list = stop.Clients.Select(c => stop.ClientSplit == GroupSplitMode.ByHours ? (decimal)c.Minutes : 1).ToList();
			// To tenths, so the parts sum exactly to what was said.
			var parts = SplitTenths(rest, list);
			// Adds to a client's split share rather than replacing it, so a client in both the
			// share and the rest gets both.
			for (int i = 0; i < stop.Clients.Count; i++) said[stop.Clients[i].ClientId] = said.GetValueOrDefault(stop.Clients[i].ClientId) + parts[i];
			return said;
		}

		// The weights a split is shared by. By hand: each stop's set minutes (equal when none is
		// set), spread evenly over its clients. Otherwise: when no stop has clients, each stop by
		// its length or equally; else each client once, by their minutes summed over the split's
		// stops when split by the hour, or equally.
		private static List<Part> Parts(IReadOnlyList<Stop> members, GroupShareSplit by)
		{
			var parts = new List<Part>();
			if (by == GroupShareSplit.ByHand) {
				// The set minutes, else equal.
				bool even = members.All(m => (m.ShareMinutes ?? 0) <= 0);
				foreach (var m in members) {
					decimal weight = even ? 1 : Math.Max(0, m.ShareMinutes ?? 0);
					if (m.Clients.Count == 0) parts.Add(new Part(m.Key, null, weight)); // an ordinary stop holds all of its own
					else parts.AddRange(m.Clients.Select(c => new Part(m.Key, c.ClientId, weight / m.Clients.Count)));
				}
				return parts;
			}
			// Stops without clients are weighed by their own booked length, or equally.
			if (members.All(m => m.Clients.Count == 0)) return members.Select(m => new Part(m.Key, null, by == GroupShareSplit.ByHours ? (decimal)(m.End - m.Start).TotalMinutes : 1)).ToList();
			var seen = new Dictionary<int, int>();
			foreach (var m in members) foreach (var c in m.Clients) {
				// A client seen earlier in the split keeps their first part. When split by hours,
				// only the minutes are added to it, so the kilometres land on the stop where the
				// client first appears.
				if (seen.TryGetValue(c.ClientId, out int idx)) { if (by == GroupShareSplit.ByHours) parts[idx] = parts[idx] with { Weight = parts[idx].Weight + c.Minutes }; }
				else { seen[c.ClientId] = parts.Count; parts.Add(new Part(m.Key, c.ClientId, by == GroupShareSplit.ByHours ? c.Minutes : 1)); }
			}
			return parts;
		}

		/// <summary>The tenths of a total that weights divide it into: every part a whole number of tenths, summing exactly to the total rounded to a tenth. Equal weights when none are said.</summary>
		public static IReadOnlyList<decimal> SplitTenths(decimal total, IReadOnlyList<decimal> weights)
		{
			if (weights.Count == 0) return [];
			// Each part takes its whole tenths; the tenths left over go to the largest remainders.
			long tenths = (long)Math.Round(total * 10, MidpointRounding.AwayFromZero);
			// When the weights sum to zero or less, every part weighs the same, so an all-zero
			// weight list still divides the total rather than dividing by zero.
			var w = weights.Sum() > 0 ? weights : (IReadOnlyList<decimal>)weights.Select(_ => 1m).ToList();
			decimal sum = w.Sum();
			var share = w.Select(x => tenths * x / sum).ToList();
			var floor = share.Select(x => (long)Math.Floor(x)).ToList();
			long left = tenths - floor.Sum();
			// Hands the leftover tenths to the largest fractional remainders, ties to the earlier
			// index, so the parts sum exactly to the rounded total. Example: 1.0 km over weights
			// 1,1,1 gives 10 tenths, shares of 3.33 each, floors 3,3,3, one tenth left that goes
			// to index 0: 0.4, 0.3, 0.3.
			foreach (int i in share.Select((x, i) => (d: x - Math.Floor(x), i)).OrderByDescending(x => x.d).ThenBy(x => x.i).Select(x => x.i)) { if (left <= 0) break; floor[i]++; left--; }
			return floor.Select(x => x / 10m).ToList();
		}

		private sealed record Part(string Key, int? ClientId, decimal Weight);

		/// <summary>
		/// When a client's car is taken: for a whole day, 07:00 to 19:00; otherwise the booking
		/// widened by the drive there, the drive back and the extra minutes on each side, with the
		/// start rounded down and the end rounded up to the quarter hour.
		/// </summary>
		public static (DateTime Start, DateTime End) CarWindow(DateTime start, DateTime end,
			int minutesThere, int minutesBack, int extraMinutes, bool allDay)
		{
			if (allDay) return (start.Date.AddHours(7), start.Date.AddHours(19));
			// Negative minutes count as zero, so the window never narrows inside the booking.
			DateTime s = start.AddMinutes(-(Math.Max(0, minutesThere) + Math.Max(0, extraMinutes)));
			DateTime e = end.AddMinutes(Math.Max(0, minutesBack) + Math.Max(0, extraMinutes));
			return (Quarter(s, down: true), Quarter(e, down: false));
		}

		private static DateTime Quarter(DateTime t, bool down)
		{
			// Example: 09:07 is 36.47 quarters, which rounds down to 09:00 and up to 09:15.
			double m = t.TimeOfDay.TotalMinutes / 15.0;
			// Works on time of day, so an end after 23:45 rounds up to the next day's midnight.
			return t.Date.AddMinutes((down ? Math.Floor(m) : Math.Ceiling(m)) * 15);
		}

		public sealed record StopFacts(VisitOutcome? Outcome, IReadOnlyList<VisitOutcome?> ClientOutcomes, bool HolidayTaken,
			bool NeedsCheckIn, bool HasAttendance, bool AwaitsReview, bool Ended)
		{
			public bool AtWorkersHome { get; init; }
		}
		/// <summary>
		/// One thing to go for. PlaceId null: the stop has no place; rate and kilometres 0 rather
		/// than a made-up estimate.
		/// </summary>
		public sealed record Stop(string Key, DateTime Start, DateTime End, DateTime? CheckOut, int? PlaceId, WorkKmPolicy KmPolicy,
			bool TravelOn, bool ExceptionApproved)
		{
			public int? JoinedId { get; init; }
			public bool JoinedBefore { get; init; }
			public bool JoinedAfter { get; init; }
			public int? SplitId { get; init; }
			public int? ShareMinutes { get; init; }
			public IReadOnlyList<ClientPart> Clients { get; init; } = Array.Empty<ClientPart>();
			public GroupSplitMode ClientSplit { get; init; } = GroupSplitMode.Even;
			public bool PoolCar { get; init; }
			public bool ByPhone { get; init; }
			public KmDecision? Km { get; init; }
			public decimal? ExtraClaimedKm { get; init; }
			public int? FinishPlaceId { get; init; }
			public bool TravelInside { get; init; }
		}
		public sealed record ClientPart(int ClientId, int Minutes);
		public sealed record KmDecision(KmMethod Method, decimal? ManualKm = null, int? AltPlaceId = null, decimal? ExtraApprovedKm = null);
		public sealed record Split(int Id, GroupTravelCap Cap, GroupShareSplit By, GroupShareCharge Charge);
		public readonly record struct Route(decimal Km, int DriveMinutes, bool Estimated);

		/// <summary>
		/// One leg of the journey: a drive between two places, or kilometres a stop claims on its
		/// own (extra, or set by hand). <see cref="Key"/> is the stop a drive leads to, or the stop
		/// that claims; <see cref="FromKey"/> the stop a drive left from.
		/// </summary>
		public sealed record Leg
		{
			public string Key { get; init; } = ""; public string? FromKey { get; init; }
			public bool FromHome { get; init; } public bool ToHome { get; init; }
			public int? FromPlaceId { get; init; } public int? ToPlaceId { get; init; }
			public Route? Route { get; init; } public WorkKmPolicy Policy { get; init; }
			public decimal DeductionKm { get; init; } public decimal NetKm { get; init; }
			public int? GapMinutes { get; init; } public int TravelMinutes { get; init; }
			public bool TravelOn { get; init; } public int PaidTravelMinutes { get; init; }
			public int ExceptionMinutes { get; init; } public bool ExceptionApproved { get; init; }
			public int MinimumGapMinutes { get; init; }
			/// <summary>
			/// No gap, as for the day's first drive, is never too short.
			/// </summary>
			public bool GapTooShort => GapMinutes is { } g && g < MinimumGapMinutes;
			public bool NoPlace { get; init; }
			/// <summary>
			/// Drives to or from home never count as at the same place.
			/// </summary>
			public bool AtSamePlace => Kind == LegKind.Drive && !FromHome && !ToHome && Route is { } r && SamePlace.NoDrive(r.Km, r.DriveMinutes);
			public LegKind Kind { get; init; } = LegKind.Drive;
			public bool PoolCar { get; init; }
		}

		/// <summary>A stop's portion of a split (<see cref="Shares"/>), in tenths of a kilometre.</summary>
		public sealed record Share(string Key, int SplitId, int Index, int Count, decimal TotalKm, decimal Km,
			GroupShareSplit By, GroupShareCharge Charge, IReadOnlyDictionary<int, decimal> ByClient);
	}
}
