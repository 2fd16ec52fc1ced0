namespace EvtaRel.UI.Appointments.Supervision;

using Raldalio.Client.Appointments;
using EvtaRel.UI.Manager;

/// <summary>
/// One browser session's turns at answering arrivals, a question a coordinator answered must not come
/// back.
/// </summary>
public sealed class SupervisionArrivalTurns
{
    /// <summary>
    /// Ordinal keys, so two row keys differing only in case are separate answers.
    /// </summary>
    readonly HashSet<string> _answered = new(StringComparer.Ordinal);

    /// <summary>The row whose question stands, none while every lead here is answered.</summary>
    public ToDoListRow? Current(IReadOnlyList<ToDoListRow> here, DateTime now)
        => here.FirstOrDefault(r => !_answered.Contains(r.Key) && now - r.Since < SupervisionToDoListRows.PopsUpFor);

    /// <summary>Mark a row answered, dismissing the question, the entry stays in its worklist table.</summary>
    public void Answer(ToDoListRow row) => _answered.Add(row.Key);

    /// <summary>Every row at this path answered, a question answered at its destination is answered everywhere.</summary>
    public void At(IReadOnlyList<ToDoListRow> here, string path)
    {
        // Both sides are unescaped and compared ignoring case, so "/a%20b" and "/A b" count as the
        // same route.
        var answered = Uri.UnescapeDataString(path);
        // Every matching row is marked, not just the first, so all questions pointing at this
        // destination are dismissed together.
        foreach (var r in here)
            if (string.Equals(Uri.UnescapeDataString(r.Route), answered, StringComparison.OrdinalIgnoreCase))
                _answered.Add(r.Key);
    }

    /// <summary>A worklist route up to the path its location carries, slash, the route, and no query.</summary>
    public static string PathOf(string relative) => "/" + relative.Split('?', '#')[0];
}
