using System;
using System.Collections.Generic;

namespace EvtaRel.UI.Services.OfflineSignIn;

// process-local, for the tests
public sealed class MemoryPinTryStore : IPinTryStore
{
    /// <summary>
    /// Guarded by a lock on the dictionary itself; an account never written reads as the default
    /// record.
    /// </summary>
    readonly Dictionary<VaultAccount, PinTryRecord> _held = new();

    public PinTryRecord Read(VaultAccount account) { lock (_held) return _held.GetValueOrDefault(account); }
    public bool Write(VaultAccount account, PinTryRecord record)
    {
        lock (_held) _held[account] = record;
        // Always reports success, since an in-memory write cannot fail here.
        return true;
    }
}

// how many it takes, and how long the wait gets - the one place either is decided.
// Declared as data so a test can ask what the rule is without waiting it out, and so
// the difference between the two sets is a value rather than two compiled paths.
public sealed class PinTryPolicy
{
    // erasure at the 5th
    public static PinTryPolicy FiveThenErase { get; } = new PinTryPolicy(
        eraseAt: 5, pauseFrom: 5, pauses: Array.Empty<TimeSpan>());

    // pauses after the 5th and on the 6th-9th, erase at the 10th
    public static PinTryPolicy PausesThenEraseAtTen { get; } = new PinTryPolicy(
        eraseAt: 10, pauseFrom: 5,
        pauses: new[] { TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(5), TimeSpan.FromMinutes(15), TimeSpan.FromHours(1) });

    PinTryPolicy(int eraseAt, int pauseFrom, TimeSpan[] pauses)
    {
        EraseAt = eraseAt; PauseFrom = pauseFrom; Pauses = pauses;
    }

    public int EraseAt { get; }
    public int PauseFrom { get; }
    public IReadOnlyList<TimeSpan> Pauses { get; }

    // how long to wait after the *nth* wrong answer in a row, or null to offer another
    // try now. The account is destroyed on reaching EraseAt, so there is never one
    // waiting there
    public TimeSpan? PauseAfter(int consecutiveWrong)
    {
        // With pauseFrom 5 and eraseAt 10, counts 5 to 9 wait; below 5 or at 10 they do not.
        if (Pauses.Count == 0 || consecutiveWrong < PauseFrom || consecutiveWrong >= EraseAt) return null;
        // Indexes from PauseFrom and holds the last entry: 5 gives one minute, 8 and 9 both give
        // an hour.
        return Pauses[Math.Min(consecutiveWrong - PauseFrom, Pauses.Count - 1)];
    }
}
