using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client.Appointments;

namespace EvtaRel.UI.Appointments.Availability;

/// <summary>
/// Where the keyboard goes when a row's control closes. Scoped to that
/// row's list: a plain focus search starts at the top of the document and
/// lands on the first live control of another list.
/// </summary>
public static class AvailabilityFocus
{
    // The rows' actions, as their data-act values.
    public const string Open = "open", Edit = "edit", Stop = "stop", Remove = "remove",
        Cancel = "cancel", Add = "add";

    public const string Weekly = "weekly", Days = "days", Away = "away";

    public static IReadOnlyList<string> For(ApptAvailabilityDto a, string row, string act)
    {
        foreach (var (head, keys) in Lists(a))
            if (keys.Contains(row)) return After(keys, head, row, act);
        // A row found in no list still tries its own action, then the first add control on the
        // panel.
        return [ActOf(row, act), $"[data-act=\"{Add}\"]"];
    }

    /// <summary>Each list's head and the keys any action may return to.</summary>
    public static IReadOnlyList<(string Head, IReadOnlyList<string> Keys)> Lists(ApptAvailabilityDto a) =>
        a.IsClient
        ? [(Away, new List<string>([.. a.Weekly.Select(w => AvailabilityKeys.Series(w.SeriesId)),
                .. a.Away.Select(x => x.Key)]))]
        : [(Weekly, new List<string>(a.Weekly.Select(w => AvailabilityKeys.Series(w.SeriesId)))),
           (Days, new List<string>(a.Days.Select(d => d.Key)))];

    public static IReadOnlyList<string> After(IReadOnlyList<string> keys, string head, string row, string act)
    {
        var plan = new List<string>([ActOf(row, act)]);
        AddRow(plan, row);
        var at = -1;
        // With the row missing, at stays -1, so both sibling walks are skipped and the plan goes
        // straight from the row itself to the head and add.
        for (var i = 0; i < keys.Count; i++) if (keys[i] == row) { at = i; break; }

        // The rows that shifted up into the focused one's place first, then
        // back up the list, then the head where the removal leaves the list
        // empty, then the list's own add as the whole list's last resort.
        for (var i = at + 1; at >= 0 && i < keys.Count; i++) AddRow(plan, keys[i]);
        for (var i = at - 1; i >= 0; i--) AddRow(plan, keys[i]);
        plan.Add($"[data-head=\"{head}\"]");
        plan.Add($"[data-act=\"{Add}\"]");
        return plan;
    }

    static string RowOf(string key) => $"[data-row=\"{key}\"]";
    static string ActOf(string row, string act) => $"{RowOf(row)} [data-act=\"{act}\"]";

    static void AddRow(List<string> plan, string key)
    {
        // The row's other actions first, then its marker; where the row is
        // gone, the list's head below is where the walk lands.
        plan.Add($"{RowOf(key)} [data-act]:not([data-act=\"{Open}\"])");
        plan.Add(ActOf(key, Open)); // else the row's marker
    }
}
