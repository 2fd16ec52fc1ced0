using Raldalio.Application.DTOs.Manager;

using Raldalio.Client;
using EvtaRel.UI.Appointments.Supervision;

namespace EvtaRel.UI.Manager;

/// <summary>The count of waiting to-do-list rows, held beside the one copy of the rows rather than derived afresh by
/// every sink that wants the count. Also keeps the arrivals, the visits and the rows that pop up.</summary>
public sealed class ToDoListCount {
	/// <summary>How long a whole read of the list stands before the next turn reads the whole list again.</summary>
	public static readonly TimeSpan WholeEvery = TimeSpan.FromMinutes(5);
	/// <summary>Reads the list, holds the rows, observes the awake work rows and sets the count. Stands through a
	/// connectivity failure when asked to; any other failure leaves the count unknown.</summary>
	public async Task RefreshAsync(IRaldalioApiClient api, bool standsThroughOutage = false, ScreenBundle? screen = null, bool minute = false) {
		// Set before the read, so Counted holds even when the read fails.
		Counted = true;
		try {
			List<ToDoListRow> rows = ToDoListRows.All(await RowsForTurnAsync(api, minute, () => screen is not null && screen.Has("to-do-list") ? screen.ToDoListAsync() : api.GetManagerToDoListAsync()), DateTime.Today);
			Hold(rows);
			List<ToDoListRow> work = rows.Where(ToDoListRows.IsWork).ToList();
			Observe(work);
			Set(work.Count);
		} catch (ConnectivityException) when (standsThroughOutage) {// Stand rather than reset.
		} catch {// The count is unknown.
			// Any failure but a tolerated outage clears the count to unknown, which fires Changed
			// if it was known.
			Set(null);
		}
	}
	/// <summary>Whether a saved scope is one that changes what is waiting on the list.</summary>
	public static bool ChangesWhatIsWaiting(string savedScope) =>
		savedScope.StartsWith("view:authorisation:", StringComparison.Ordinal) ||
		savedScope.StartsWith("approveexit:", StringComparison.Ordinal) ||
		savedScope.StartsWith("withdrawexit:", StringComparison.Ordinal) ||
		savedScope.StartsWith("declineexit:", StringComparison.Ordinal) ||
		savedScope.StartsWith("addexit:", StringComparison.Ordinal) ||
		savedScope.StartsWith("addexitnotice:", StringComparison.Ordinal);
	/// <summary>UTC, the clock the age of the held whole read is measured by.</summary>
	public Func<DateTime> UtcNow { get; set; } = () => DateTime.UtcNow;
	/// <summary>The arrivals - see <see cref="Arrivals"/>.</summary>
	private List<ToDoListRow> _arrivals = [];
	/// <summary>The keys of the rows seen so far; null until the first observation.</summary>
	private HashSet<string>? _known;
	/// <summary>The awake rows that are visits, in list order.</summary>
	private List<ToDoListRow> _visits = [];
	/// <summary>The rows newly lifted onto the list and not yet put away, newest lift first. Not persisted.</summary>
	public IReadOnlyList<ToDoListRow> Arrivals => _arrivals;
	/// <summary>Has the count been asked for at least once this session?</summary>
	public bool Counted { get; private set; }
	/// <summary>Fires when the count, the arrivals or the popping-up rows change.</summary>
	public event Action? Changed;
	/// <summary>Keeps count and informs subscribers only when the count changes.</summary>
	public void Set(int? count) {
		// Null equals null here, so an unknown count set again fires nothing.
		if (Count == count) {
			return;
		}
		Count = count;
		Changed?.Invoke();
	}
	/// <summary>The count: waiting rows awake this turn, and null when they could not be counted.</summary>
	public int? Count { get; private set; }
	/// <summary>The rows last held, as of <see cref="LatestAt"/> - or null while this session has none.</summary>
	public IReadOnlyList<ToDoListRow>? Latest { get; private set; }
	/// <summary>UTC, when <see cref="Latest"/> was held.</summary>
	public DateTime LatestAt { get; private set; }
	/// <summary>Holds rows read elsewhere and drops the held whole read, so the next turn reads the whole list.</summary>
	public void Took(IReadOnlyList<ToDoListRow> rows) {
		// The next turn reads the whole list, since rows taken from elsewhere may not match the
		// held whole read.
		_whole = null;
		Hold(rows);
	}
	/// <summary>Holds a reading's rows and when, then fires <see cref="Read"/>.</summary>
	private void Hold(IReadOnlyList<ToDoListRow> rows) {
		Latest = rows;
		LatestAt = DateTime.UtcNow;
		Read?.Invoke();
	}
	private List<ManagerToDoListRowDto>? _whole;
	private DateTime _wholeAt;
	private bool _noMinuteRead;
	/// <summary>The rows for a turn. For a minute's turn while a whole read younger than <see cref="WholeEvery"/> is
	/// held, the held rows of the kinds the minute's read names are replaced by its rows; a minute's read that returns
	/// nothing turns minute reads off. Otherwise the whole list is read and held.</summary>
	private async Task<List<ManagerToDoListRowDto>> RowsForTurnAsync(IRaldalioApiClient api, bool minute, Func<Task<List<ManagerToDoListRowDto>?>> whole) {
		// A minute's read only patches a held whole read younger than WholeEvery; with none held,
		// or one five minutes old or older, the whole list is read again. Once a minute's read
		// comes back null, minute reads stay off for the life of this instance.
		if (minute && !_noMinuteRead && _whole is not null && (UtcNow() - _wholeAt) < WholeEvery) {
			ManagerToDoListMinuteDto? read = await api.GetManagerToDoListMinuteAsync();
			if (read is not null) {
				HashSet<string> kinds = read.Kinds.ToHashSet(StringComparer.Ordinal);
				// Every held row whose kind the minute's read names is dropped, even when the read
				// brings no row of that kind, so a kind emptied since the whole read is emptied
				// here too. The patched list becomes the held whole read, but its age is not
				// reset.
				return _whole = [.. _whole.Where(r => !kinds.Contains(r.Kind)), .. read.Rows];
			}
			_noMinuteRead = true;
		}
		// A null whole read is held as an empty list, so the turn counts zero rows rather than
		// failing.
		List<ManagerToDoListRowDto> made = await whole() ?? [];
		_whole = made;
		_wholeAt = UtcNow();
		return made;
	}
	/// <summary>Fires after a reading holds its rows.</summary>
	public event Action? Read;
	/// <summary>Forgets what was read and seen: the person changed.</summary>
	public void Clear() {
		Latest = null;
		_whole = null;
		_known = null;
		_arrivals = [];
		_visits = [];
		_here = [];
		_urgent = [];
		Counted = false;
		Set(null);
	}
	/// <summary>Fires with the rows that enter <see cref="Arrivals"/>, every time some are lifted.</summary>
	public event Action<IReadOnlyList<ToDoListRow>>? Arrived;
	/// <summary>The awake rows that are visits, in list order.</summary>
	public IReadOnlyList<ToDoListRow> Visits => _visits;
	/// <summary>Fires after each observation has taken the visits.</summary>
	public event Action? VisitsRead;
	public void Observe(IReadOnlyList<ToDoListRow> awake) {
		_visits = [.. awake.Where(ToDoListRows.IsVisit)];
		VisitsRead?.Invoke();
		List<ToDoListRow> newHere = [.. awake.Where(SupervisionToDoListRows.PopsUp)];
		List<ToDoListRow> newUrgent = [.. awake.Where(UrgentToDoListRows.PopsUp)];
		// Compared by key and order only, so a row whose other fields change does not count as a
		// pop-up change on its own.
		bool popUpsChanged = !newHere.Select(r => r.Key).SequenceEqual(_here.Select(r => r.Key), StringComparer.Ordinal) || !newUrgent.Select(r => r.Key).SequenceEqual(_urgent.Select(r => r.Key), StringComparer.Ordinal);
		_here = newHere; _urgent = newUrgent;
		HashSet<string> keys = awake.Select(r => r.Key).ToHashSet(StringComparer.Ordinal);
		// The first observation only learns the keys; every row already waiting then is taken as
		// seen and none lifts as an arrival.
		if (_known is null) {
			_known = keys;
			// Any urgent row fires Changed on every observation, even when nothing moved, so
			// urgent pop-ups keep being raised.
			if (popUpsChanged || _urgent.Count > 0) {
				Changed?.Invoke();
			}
			return;
		}
		List<ToDoListRow> lifted = [.. awake.Where(r => !_known.Contains(r.Key) && ToDoListRows.Announces(r))];
		// Arrivals whose rows have left the list are dropped; newly lifted rows go in front,
		// keeping newest lift first.
		List<ToDoListRow> kept = [.. _arrivals.Where(a => keys.Contains(a.Key))];
		// Keys are only ever added, so a row that leaves and comes back does not lift a second
		// time until Clear.
		_known.UnionWith(keys);
		if (lifted.Count == 0 && kept.Count == _arrivals.Count) {
			if (popUpsChanged || _urgent.Count > 0) {
				Changed?.Invoke();
			}
			return;
		}
		_arrivals = [.. lifted, .. kept];
		if (lifted.Count > 0) {
			Arrived?.Invoke(lifted);
		}
		Changed?.Invoke();
	}
	/// <summary>These rows are already seen: none of them lifts as an arrival later, and the arrivals are put away.</summary>
	public void Seen(IEnumerable<ToDoListRow> rows) {
		(_known ??= new HashSet<string>(StringComparer.Ordinal)).UnionWith(rows.Select(r => r.Key));
		if (_arrivals.Count == 0) {
			return;
		}
		_arrivals = [];
		Changed?.Invoke();
	}
	public void PutAway(string key) {
		List<ToDoListRow> kept = [.. _arrivals.Where(a => !string.Equals(a.Key, key, StringComparison.Ordinal))];
		if (kept.Count == _arrivals.Count) {
			return;
		}
		_arrivals = kept;
		Changed?.Invoke();
	}
	/// <summary>Puts every arrival away.</summary>
	public void PutArrivalsAway() {
		if (_arrivals.Count == 0) {
			return;
		}
		_arrivals = [];
		Changed?.Invoke();
	}
	/// <summary>The awake rows that pop up on the supervision screen.</summary>
	public IReadOnlyList<ToDoListRow> Here => _here;
	/// <summary>The awake rows that pop up as urgent.</summary>
	public IReadOnlyList<ToDoListRow> Urgent => _urgent;
	private List<ToDoListRow> _here = [];
	private List<ToDoListRow> _urgent = [];
	/// <summary>An urgent row followed up, applied at once: the row leaves the urgent rows, <see cref="Latest"/> and the
	/// arrivals, and a known count falls by one when the row was urgent.</summary>
	public void FollowedUp(string key) {
		List<ToDoListRow> kept = [.. _urgent.Where(r => !string.Equals(r.Key, key, StringComparison.Ordinal))];
		bool fell = kept.Count != _urgent.Count;
		_urgent = kept;
		if (Latest is { } all) {
			Latest = [.. all.Where(r => !string.Equals(r.Key, key, StringComparison.Ordinal))];
		}
		// Read fires even when the key was not among the urgent rows, since Latest may still have
		// lost the row.
		Read?.Invoke();
		PutAway(key);
		if (fell && Count is int count) {
			// A known count never falls below zero; an unknown count stays unknown.
			Set(Math.Max(0, count - 1));
		}
		if (fell) {
			// Set may already have fired Changed; this fires again so the urgent rows' change is
			// told even when the count is unknown.
			Changed?.Invoke();
		}
	}
}
