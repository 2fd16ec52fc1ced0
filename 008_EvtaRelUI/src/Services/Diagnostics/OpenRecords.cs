using Raldalio.Client;
using EvtaRel.UI.AppFeedback;

namespace EvtaRel.UI.Services.Diagnostics;

/// <summary>The record the user has open, and every one they have
/// opened of late. The crash id and problem code already say what
/// broke; this says what it was broken on.</summary>
public sealed record OpenRecord(string Kind, string Id)
{
    public override string ToString() => $"{Kind} #{Id}";
}

/// <summary>Open records, as they are at the moment a report goes
/// out.</summary>
/// <remarks>Opens and closes in any order — nested views, and detail
/// panes still winding down after their view is gone — so nothing is
/// taken off blindly but its own entry. Each open is also passed on
/// to the recent steps, when there are any.</remarks>
public sealed class OpenRecords
{
    /// <summary>How many could be open together.</summary>
    public const int MaxListed = 8;

    /// <summary>How many records are remembered.</summary>
    public const int MaxRecent = 12;

    /// <summary>
    /// Labels are dropped oldest-first past this many, so a long session does not grow the table
    /// without end.
    /// </summary>
    private const int MaxLabels = 64;

    private readonly RecentSteps? _steps;
    /// <summary>
    /// Each open carries its own sequence number, so the same record opened twice is two entries
    /// and closing one leaves the other.
    /// </summary>
    private readonly List<(long Seq, OpenRecord Record)> _open = [];
    private readonly List<OpenRecord> _recent = [];
    private readonly Dictionary<OpenRecord, string> _labels = [];
    private readonly Queue<OpenRecord> _labelOrder = [];
    private readonly Lock _gate = new();
    /// <summary>
    /// Only ever goes up, and only under the gate, so every handle's number is unique for the life
    /// of the collection.
    /// </summary>
    private long _seq;

    /// <summary>Watch the account being switched — a new account
    /// starts with nothing open, whatever the last one left
    /// behind.</summary>
    /// <param name="steps">Where the user has been in the order
    /// they went — null to keep none.</param>
    public OpenRecords(AuthFlow? auth = null, RecentSteps? steps = null)
    {
        _steps = steps;
        if (auth is not null)
        {
            // The subscription is never removed, so this collection stays reachable as long as the
            // auth flow is.
            auth.Cleared += Clear;
        }
    }

    /// <summary>Hold <paramref name="kind"/> <paramref name="id"/>
    /// open until the handle is disposed.</summary>
    /// <remarks>Disposing closes this open and no other — a view
    /// disposed on the way to another cannot close the record its
    /// successor opened. <paramref name="id"/> is
    /// <see cref="IdText"/> of the key: the plain number or text
    /// that identifies the record.</remarks>
    public IDisposable Open(string kind, string id)
    {
        // A blank kind or id opens nothing; the handle returned still disposes without effect.
        if (string.IsNullOrWhiteSpace(kind) || string.IsNullOrWhiteSpace(id))
        {
            return Closed.Instance;
        }

        var record = new OpenRecord(kind.Trim(), id.Trim());
        long seq;
        lock (_gate)
        {
            seq = ++_seq;
            _open.Add((seq, record));
            // Moving an existing entry to the front keeps each record in the recent list once,
            // newest first.
            _recent.Remove(record);
            _recent.Insert(0, record);
            if (_recent.Count > MaxRecent)
            {
                _recent.RemoveRange(MaxRecent, _recent.Count - MaxRecent);
            }
        }

        // Recorded outside the lock, so the steps are not called while the gate is held.
        _steps?.Record(record.ToString());
        return new Handle(this, seq);
    }

    /// <summary>What a loaded record is called — so it can be shown
    /// with a human label rather than the bare id.</summary>
    public void Label(string kind, string id, string label)
    {
        if (string.IsNullOrWhiteSpace(kind) || string.IsNullOrWhiteSpace(id)
            || string.IsNullOrWhiteSpace(label))
        {
            return;
        }

        var record = new OpenRecord(kind.Trim(), id.Trim());
        lock (_gate)
        {
            // Only a new record joins the queue; relabelling one keeps its original place in the
            // eviction order.
            if (!_labels.ContainsKey(record))
            {
                _labelOrder.Enqueue(record);
                while (_labelOrder.Count > MaxLabels)
                {
                    _labels.Remove(_labelOrder.Dequeue());
                }
            }

            _labels[record] = label.Trim();
        }
    }

    /// <summary>The label for a record, or null.</summary>
    public string? LabelOf(string kind, string id)
    {
        lock (_gate)
        {
            // Kind and id are not trimmed here as they are in Open and Label, so a caller with
            // surrounding spaces finds no label.
            return _labels.GetValueOrDefault(new OpenRecord(kind, id));
        }
    }

    /// <summary>What is open at the moment, most recently opened
    /// first.</summary>
    public IReadOnlyList<OpenRecord> Now()
    {
        lock (_gate)
        {
            // Distinct keeps the newest of a record opened more than once, and at most MaxListed
            // come back.
            return [.. _open.OrderByDescending(o => o.Seq).Select(o => o.Record).Distinct()
                .Take(MaxListed)];
        }
    }

    /// <summary>Every record opened lately, most recently opened
    /// first — most of them closed again.</summary>
    public IReadOnlyList<OpenRecord> Recent()
    {
        lock (_gate)
        {
            return [.. _recent];
        }
    }

    /// <summary>What is open, for a report — null when nothing
    /// is.</summary>
    public string? Line() => Line(Now());

    /// <summary>The plain number or text of a record id — null for
    /// nothing, zero or an empty id.</summary>
    public static string? IdText(object? id) => id switch
    {
        null => null,
        int number => number > 0 ? number.ToString(System.Globalization.CultureInfo.InvariantCulture) : null,
        long number => number > 0 ? number.ToString(System.Globalization.CultureInfo.InvariantCulture) : null,
        Guid guid => guid == Guid.Empty ? null : guid.ToString(),
        string text => string.IsNullOrWhiteSpace(text) || text.Trim() == "0" ? null : text.Trim(),
        _ => Convert.ToString(id, System.Globalization.CultureInfo.InvariantCulture) is { Length: > 0 } s ? s : null,
    };

    /// <summary>The plain number or text from a record key: the part
    /// after the colon, or without one, what follows the leading
    /// letters — <c>OrderView:E12440I006</c> becomes
    /// <c>E12440I006</c>.</summary>
    public static string? StoredId(string? key)
    {
        if (string.IsNullOrWhiteSpace(key))
        {
            return null;
        }

        var text = key.Trim();
        var names = text.IndexOf(':');
        // With no colon, the leading ASCII letters are skipped: "Order42" gives "42". The result
        // still passes through IdText, so "Order0" gives null.
        return IdText(names >= 0 ? text[(names + 1)..]
            : text[text.TakeWhile(char.IsAsciiLetter).Count()..]);
    }

    /// <summary>What <paramref name="records"/> make up for a
    /// report — null when there are none.</summary>
    public static string? Line(IReadOnlyList<OpenRecord> records) =>
        records.Count == 0 ? null : string.Join(" · ", records);

    /// <summary>Forget everything open, recent and labelled.</summary>
    public void Clear()
    {
        lock (_gate)
        {
            _open.Clear();
            _recent.Clear();
            _labels.Clear();
            _labelOrder.Clear();
        }
    }

    private void Close(long seq)
    {
        lock (_gate)
        {
            // Removes only this handle's entry; another open of the same record stays.
            _open.RemoveAll(o => o.Seq == seq);
        }
    }

    /// <summary>One open's worth of the collection — its own seq, so
    /// disposing it closes nothing else.</summary>
    private sealed class Handle(OpenRecords owner, long seq) : IDisposable
    {
        private int _closed;

        public void Dispose()
        {
            // The exchange makes a second Dispose, from any thread, close nothing.
            if (Interlocked.Exchange(ref _closed, 1) == 0)
            {
                owner.Close(seq);
            }
        }
    }

    private sealed class Closed : IDisposable
    {
        public static readonly Closed Instance = new();

        public void Dispose()
        {
        }
    }
}
