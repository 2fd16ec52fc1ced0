using EvtaRel.UI.Manager;

namespace EvtaRel.UI.Shell;

/// <summary>Pure Up Next logic — no I/O, no render process, so the cap and the promotion are tested directly.</summary>
public static class UpNextRules
{
    /// <summary>
    /// Upper bound on pins; Toggle refuses to add past it, so a list holds at most five keys.
    /// </summary>
    public const int Max = 5;

    const string TaskPrefix = "task:";

    /// <summary>The pin for one cycle of a manager's task. Cycle-qualified, so a new cycle is a new row.</summary>
    public static string TaskPin(string taskKey, string cycleKey) => TaskPrefix + taskKey + "@" + cycleKey;

    public static bool IsTaskPin(string pin) => pin.StartsWith(TaskPrefix, StringComparison.Ordinal);

    /// <summary>Toggled off always; toggled on only while there is room.</summary>
    public static IReadOnlyList<string> Toggle(IReadOnlyList<string> pins, string key)
    {
        if (pins.Contains(key))
        {
            // Removes every copy of the key, so a duplicated key also clears in one tap.
            return pins.Where(p => p != key).ToList();
        }

        // At the cap the same list instance comes back unchanged, so SequenceEqual in the save
        // path sees no change and skips the write.
        return pins.Count < Max ? [.. pins, key] : pins;
    }

    /// <summary>Whether the eye reads as live and useful. Mirrors <see cref="Toggle"/>.</summary>
    public static bool Offers(IReadOnlyList<string> pins, string key) => pins.Contains(key) || pins.Count < Max;

    /// <summary>
    /// Resolves pinned keys against the two live loaders. Caseload work resolves against the to-do list —
    /// the key is the row, so a fresh read covers everything already in hand. Task pins resolve against
    /// the task schedule, matched on both task and cycle. Keys that resolve to nothing are handed back
    /// to be unpinned — finished work off the surface is how it stays up to date.
    /// </summary>
    public static (IReadOnlyList<UpNextItem> Items, IReadOnlyList<string> StaleKeys) Resolve(
        IReadOnlyList<string> pins,
        IReadOnlyList<ToDoListRow>? toDoList,
        IReadOnlyList<AdminRunRow>? schedule)
    {
        var items = new List<UpNextItem>();
        var stale = new List<string>();
        foreach (var pin in pins)
        {
            if (IsTaskPin(pin))
            {
                // A schedule that failed to load is not evidence the task is done, so the pin is
                // kept, neither shown nor dropped.
                if (schedule is null) continue;
                var body = pin[TaskPrefix.Length..];
                // The last '@' splits task from cycle, so a task key that itself holds '@' still
                // parses; "task:a@b@c" gives task "a@b", cycle "c".
                var at = body.LastIndexOf('@');
                var taskKey = at < 0 ? body : body[..at];
                // With no '@' the cycle is empty, which only matches a run whose CycleKey is
                // empty; otherwise the pin goes stale.
                var cycleKey = at < 0 ? string.Empty : body[(at + 1)..];
                var run = schedule.FirstOrDefault(r => r.Key == taskKey);
                // Same task in a later cycle counts as finished: the old-cycle pin goes stale and
                // is unpinned.
                if (run is null || run.CycleKey != cycleKey) stale.Add(pin);
                else items.Add(FromRun(pin, run));
                continue;
            }

            // As with tasks, a missing to-do list skips the pin instead of marking it stale.
            if (toDoList is null) continue;
            var row = toDoList.FirstOrDefault(r => r.Key == pin);
            if (row is null) stale.Add(pin);
            else items.Add(FromToDoList(row));
        }
        return (items, stale);
    }

    /// <summary>
    /// A task run pinned. It is one task-cycle, not a caseload row, so the eye is the only way to put
    /// it up here — and the row's own button is how it comes back down, once the cycle is reported.
    /// </summary>
    public static UpNextItem FromRun(string pin, AdminRunRow run) =>
        new(pin, "Task", run.Task, run.DueLabel, run.Overdue,
            $"Task — {run.Task} · {run.What}. {run.DueLabel}.",
            run.Route ?? "/dashboard", run.CanMarkDone, run.Key, run.CycleKey);

    /// <summary>The promotion. Caseload context stops being decoration and becomes a prompt.</summary>
    public static UpNextItem FromToDoList(ToDoListRow row) =>
        new(row.Key, row.What, row.Client, row.AgeLabel, row.Urgent,
            $"{row.What} — {row.Client} · {row.Record}"
                + (string.IsNullOrEmpty(row.RecordSub) ? "" : $", {row.RecordSub}") + ". "
                + $"{row.Why}. Waiting {row.AgeLabel}.",
            row.Route, false, null, null);
}
