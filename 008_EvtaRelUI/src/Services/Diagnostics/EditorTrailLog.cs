using Raldalio.Application.DTOs.Management;
using Raldalio.Client;

namespace EvtaRel.UI.Services.Diagnostics;

/// <summary>
/// Edit sittings, counted per FLOW, across saves and outcomes, e.g.
/// <c>inventory-edit-kit-bins-zone-aisle-block</c>.
///
/// This is its OWN log, built on the generic counting machinery of
/// <see cref="ScreenCountLog{TEntry,TBatch}"/>: sittings of the same flow are
/// added together and sent up in batches.
/// </summary>
public sealed class EditorTrailLog : ScreenCountLog<EditorTrailEntry, EditorTrailBatch>
{
	/// <summary>Most distinct fields one flow's entry carries — past it the rest fold away.</summary>
	public const int MaxFields = 80;

	/// <summary>Most distinct jumps one flow's entry carries — past it the rest fold away.</summary>
	public const int MaxJumps = 40;

	/// <summary>Longest time a field may be accounted per visit.</summary>
	public const long StayCapMs = 300_000;

	/// <summary>
	/// Every dependency but the API factory and session storage is optional and passed straight to
	/// the base log.
	/// </summary>
	public EditorTrailLog(Func<IRaldalioApiClient> api, ISessionStorage session,
		IScreenCountStore<EditorTrailEntry, EditorTrailBatch>? store = null, TimeProvider? clock = null,
		Func<Connectivity.IConnectionState>? connection = null, string? appVersion = null, string? app = null)
		: base(api, session, store, clock, connection, appVersion, app) { }

	/// <summary>The editor's one call — counts a sitting whose flow name is valid.</summary>
	public void Record(EditorSitting sitting)
	{
		// Sittings with an invalid or unnormalised flow are dropped silently rather than counted
		// under another name.
		if (Of(sitting) is { } @this) Count(@this);
	}

	protected override string ScreenOf(EditorTrailEntry entry) => entry.Flow;
	protected override EditorTrailEntry Merge(EditorTrailEntry was, EditorTrailEntry add) => Add(was, add);
	protected override EditorTrailBatch Close(Guid batchId, DateTime fromUtc, DateTime toUtc, IReadOnlyList<EditorTrailEntry> screens)
		=> new(batchId, fromUtc, toUtc, App, AppVersion, screens);
	protected override DateTime ToUtcOf(EditorTrailBatch batch) => batch.ToUtc;
	protected override Task<bool> SendBatchAsync(IRaldalioApiClient api, EditorTrailBatch batch)
		=> api.SendEditorTrailsAsync(batch);

	/// <summary>
	/// One edit sitting as one flow entry. A sitting whose flow is not already
	/// a normalised flow name gives <c>null</c>.
	///
	/// A sitting opened and closed without being touched or saved counts only
	/// as opened-only, with no time, fields or jumps.
	///
	/// Otherwise fields are grouped by key (at most <see cref="MaxFields"/>),
	/// their time capped at <see cref="StayCapMs"/> per visit, and jumps are
	/// grouped by path and kept to the <see cref="MaxJumps"/> most made.
	/// </summary>
	public static EditorTrailEntry? Of(EditorSitting s)
	{
		// Flow is idempotent on its own output, so a name that changes when renormalised was not
		// built by Flow and is rejected.
		var flow = EditorTrail.Flow(s.Flow);   // a name already built is the same name
		if (flow is null || flow != s.Flow) return null;
		// Negative durations count as zero, so they land in the lowest band and never subtract
		// from totals.
		var ms = Math.Max(0, s.Ms);
		if (!s.Touched && !s.Saved)
			// One opened-only count, with nothing else measured.
			return new(flow, 0, 0, 0, 1, 0, new int[EditorTrailBands.Count], 0, 0, 0,
				Array.Empty<EditorFieldCount>(), Array.Empty<EditorJumpCount>());
		// Exactly one band gets 1 per sitting, so band totals always equal the count of
		// non-opened-only sittings.
		var band = new int[EditorTrailBands.Count];
		band[EditorTrailBands.Of(ms)] = 1;

		// Take applies in group order, so the first MaxFields distinct keys in the list survive
		// and later ones are dropped.
		var fields = (s.Fields ?? new()).Where(f => !string.IsNullOrWhiteSpace(f.Key))
			.GroupBy(f => f.Key.Trim(), StringComparer.Ordinal).Take(MaxFields)
			.Select(g =>
		{
			// Order and blankness come from the first entry of a duplicated key; later duplicates
			// only add visits and time.
			var first = g.First();
			// One visit counts as first, the rest as returns: 3 visits give ReturnVisits 2.
			var visits = g.Sum(f => Math.Max(0, f.Visits));
			return new EditorFieldCount(
				Key: g.Key,
				Seen: 1,
				OrderSum: Math.Max(0, first.Order),
				Visits: visits,
				ReturnVisits: Math.Max(0, visits - 1),
				SavedSeen: (s.Saved && first.Blank is not null) ? 1 : 0,
				LeftBlank: (s.Saved && first.Blank == true) ? 1 : 0,
				// Time is capped per visit, so a screen left open barely moves it.
				TimeMs: Math.Clamp(g.Sum(f => f.Ms), 0, StayCapMs * Math.Max(1, visits)));
		}).ToList();

		// The jumps made — grouped by path, kept to the ones made most.
		var groups = (s.Jumps ?? new()).Where(j => j.Count > 0 && !string.IsNullOrWhiteSpace(j.From) && !string.IsNullOrWhiteSpace(j.To))
			.GroupBy(j => (j.From.Trim(), j.To.Trim()))
			.Select(g => new EditorJumpCount(g.Key.Item1, g.Key.Item2, g.Sum(j => j.Count)))
			.OrderByDescending(j => j.Jumps).Take(MaxJumps).ToList();

		// Summed after Take, so jumps past MaxJumps are not counted as back jumps.
		var navs = groups.Sum(j => j.Jumps);
		return new(
			Flow: flow,
			Sittings: 1,
			Saved: s.Saved ? 1 : 0,
			Abandoned: s.Saved ? 0 : 1,
			OpenedOnly: 0,
			TimeMs: ms,
			TimeBands: band,
			StraightDown: navs == 0 ? 1 : 0,
			BackJumps: navs,
			ScrollReversals: Math.Max(0, s.Reversals),
			Fields: fields,
			Jumps: groups);
	}

	// ─────────────────────────────────────────────────────────────
	// Adding — field for field, jump for jump. Fields past the cap
	// are dropped; jumps are kept to the ones made most.

	/// <summary>Two rows, by FLOW.</summary>
	public static EditorTrailEntry Add(EditorTrailEntry a, EditorTrailEntry b)
	{
		// Keys from a are unique because Of and Add both key fields ordinally, so ToDictionary
		// cannot throw on a duplicate key.
		var fa = a.Fields.ToDictionary(f => f.Key, StringComparer.Ordinal);
		foreach (var f in b.Fields)
			if (fa.TryGetValue(f.Key, out var had))
				fa[f.Key] = had with
				{
					Seen = had.Seen + f.Seen,
					OrderSum = had.OrderSum + f.OrderSum,
					Visits = had.Visits + f.Visits,
					ReturnVisits = had.ReturnVisits + f.ReturnVisits,
					SavedSeen = had.SavedSeen + f.SavedSeen,
					LeftBlank = had.LeftBlank + f.LeftBlank,
					TimeMs = had.TimeMs + f.TimeMs
				};
			else if (fa.Count < MaxFields) fa[f.Key] = f;

		// Jumps are merged uncapped, then sorted and cut to MaxJumps, so ties keep a fixed order
		// by From then To.
		var ja = a.Jumps.ToDictionary(j => (j.From, j.To));
		foreach (var j in b.Jumps)
			ja[(j.From, j.To)] = ja.TryGetValue((j.From, j.To), out var had) ? had with { Jumps = had.Jumps + j.Jumps } : j;

		var band = new int[EditorTrailBands.Count];
		for (var n = 0; n < band.Length; n++)
			band[n] = (n < a.TimeBands.Length ? a.TimeBands[n] : 0) + (n < b.TimeBands.Length ? b.TimeBands[n] : 0);

		return new(
			Flow: a.Flow,
			Sittings: a.Sittings + b.Sittings,
			Saved: a.Saved + b.Saved,
			Abandoned: a.Abandoned + b.Abandoned,
			OpenedOnly: a.OpenedOnly + b.OpenedOnly,
			TimeMs: a.TimeMs + b.TimeMs,
			TimeBands: band,
			StraightDown: a.StraightDown + b.StraightDown,
			BackJumps: a.BackJumps + b.BackJumps,
			ScrollReversals: a.ScrollReversals + b.ScrollReversals,
			Fields: fa.Values.ToArray(),
			Jumps: ja.Values.OrderByDescending(j => j.Jumps).ThenBy(j => j.From, StringComparer.Ordinal)
				.ThenBy(j => j.To, StringComparer.Ordinal).Take(MaxJumps).ToArray());
	}
}
