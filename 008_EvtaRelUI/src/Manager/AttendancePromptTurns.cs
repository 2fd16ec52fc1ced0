using System;
using System.Collections.Generic;
using System.Linq;

namespace EvtaRel.UI.Manager;

/// <summary>
/// Which visit's prompt is showing right now. Shut for the visit whether it was
/// saved or set aside, and for any visit whose form is already open.
/// </summary>
public sealed class AttendancePromptTurns
{
    private readonly HashSet<string> _answered = new(StringComparer.Ordinal);

    public ToDoListRow? Current(IEnumerable<ToDoListRow> visits, DateTime nowNz, string uri)
    {
        // A visit drops out once it is answered, or once it no longer pops up at this time.
        var open = visits.Where(r => AttendancePromptRules.PopsUp(r, nowNz) && !_answered.Contains(r.Key)).ToList();
        // If the form for a visit is already open, its prompt counts as answered and stays shut
        // after the form is left.
        foreach (var row in open.Where(r => AttendancePromptRules.OnItsForm(r, uri))) _answered.Add(row.Key);
        // Only the first open visit shows, in the order the visits are given. The next one comes
        // up once that one is answered.
        return open.FirstOrDefault(r => !_answered.Contains(r.Key));
    }

    public void Answer(ToDoListRow row) => _answered.Add(row.Key);

    public void Clear() => _answered.Clear();
}
