using Raldalio.Core;
using Raldalio.Application.DTOs.Roles;

namespace Raldalio.Client.Admin;

/// <summary>The edit a page keeps up while an Admin is setting who is sent what,
/// so the matrix comes down once and a cell can change on screen before Save.
///
/// It holds what has been changed and nothing more. Reading up the rows is left
/// to whatever is showing them, which already has every role's name. The tells
/// and the hints below say it in plain words, so the matrix never shows a number
/// an Admin has to decide what to do with.</summary>
public sealed class AlertSwitchesDraft
{
    private readonly AlertSwitchBoardDto _saved;
    private readonly Dictionary<(AlertList, string), AlertBoardKindDto> _kinds;
    /// <summary>
    /// The dictionary holds only cells whose value differs from storage. Its size is part of
    /// ChangeTotal, and each entry becomes one AlertCellChange in ToRequest.
    /// </summary>
    private readonly Dictionary<(AlertList List, string Key, int RoleId), AlertCell> _cells = [];
    /// <summary>
    /// The dictionary holds only rows whose RowState differs from SavedRow. Each entry becomes one
    /// AlertKindChange in ToRequest.
    /// </summary>
    private readonly Dictionary<(AlertList List, string Key), RowState> _rows = [];

    public AlertSwitchesDraft(AlertSwitchBoardDto saved)
    {
        _saved = saved;
        // Keys are (List, Key) pairs, so the same Key may appear in both lists without a clash.
        // ToDictionary throws if the board sends one pair twice.
        _kinds = saved.Kinds.ToDictionary(k => (k.List, k.Key));
    }

    /// <summary>The positions that can get the selected sort, in the board's own order.</summary>
    public IReadOnlyList<AlertBoardPositionDto> Positions => _saved.Positions;

    /// <summary>
    /// Changing the list does not clear pending edits. Edits in both lists stay staged together and
    /// are saved in one request.
    /// </summary>
    public AlertList List { get; set; }

    /// <summary>The rows of the selected sort, under their headings.
    ///
    /// A row the server has not vouched for is left out, because a switch cannot
    /// be turned on for a column it does not connect to.</summary>
    public IReadOnlyList<(string Group, IReadOnlyList<AlertKind> Kinds)> Groups
        => [.. AlertSwitches.Of(List)
            .Where(k => _kinds.ContainsKey((k.List, k.Key)))
            .GroupBy(k => k.Group)
            .Select(g => (g.Key, (IReadOnlyList<AlertKind>)g.ToList()))];

    /// This one cell from the board, or null when the server has not vouched for it.
    private AlertBoardCellDto? CellOf(AlertKind kind, int roleId)
        => _kinds.GetValueOrDefault((kind.List, kind.Key))?.Cells.FirstOrDefault(c => c.RoleId == roleId);
    public bool CanGet(AlertKind kind, int roleId) => CellOf(kind, roleId)?.CanGet ?? false;

    /// What this cell does if nobody has decided otherwise, so Back to default
    /// can put it there.
    public AlertCell DefaultOf(AlertKind kind, int roleId) => CellOf(kind, roleId)?.Default ?? AlertCell.Off;

    /// What the cell is set to in storage, before this sitting's edit.
    private AlertCell SavedOf(AlertKind kind, int roleId) => CellOf(kind, roleId)?.Value ?? AlertCell.Off;

    /// What the cell is set to now, including any change not yet saved.
    public AlertCell ValueOf(AlertKind kind, int roleId)
        => _cells.TryGetValue((kind.List, kind.Key, roleId), out var v) ? v : SavedOf(kind, roleId);

    /// True when this cell has been changed here but not yet saved.
    public bool Moved(AlertKind kind, int roleId) => ValueOf(kind, roleId) != SavedOf(kind, roleId);

    /// The row the user has clicked, for the card beside the matrix. Null until
    /// they click one.
    public string? Picked { get; private set; }
    private AlertList _pickedList;
    /// <summary>
    /// The Key is kept with its list. PickedKind looks that Key up in the list it was picked from.
    /// </summary>
    public void Pick(AlertKind kind) => (Picked, _pickedList) = (kind.Key, kind.List);

    /// The row that is showing.
    public AlertKind? PickedKind => Picked is null ? null : AlertSwitches.Find(_pickedList, Picked);

    /// How many teams have no leader, as the board reports it.
    public int TeamsWithNoLeader => _saved.TeamsWithNoLeader;
    public AlertRoute RouteOf(AlertKind kind) => RowOf(kind).Route;

    /// True when the route has been changed here but not yet saved, so the page
    /// can say clearly that what it holds is not stored.
    public bool RouteMoved(AlertKind kind) => RowOf(kind).Route != SavedRow(kind).Route;

    /// <summary>Send this alert to another group of people.
    ///
    /// A route the alert cannot take, or Off, is refused. Every cell the position
    /// can get and <paramref name="mayChange"/> allows is put to the new route's
    /// default.</summary>
    public void SetRoute(AlertKind kind, AlertRoute route, Func<int, bool> mayChange)
    {
        // Off is refused here even when MayRoute would allow it. Turning an alert off for everyone
        // goes through SetOffForAll instead.
        if (!AlertSwitches.MayRoute(kind, route) || route == AlertRoute.Off) return;

        // The row is staged before the cells because Default is handed the new route directly. The
        // cells' reset does not depend on reading the row back.
        StageRow(kind, RowOf(kind) with { Route = route });
        // Only positions that can get the alert are reset. A cell the board does not list stays
        // Off through SavedOf and is never staged.
        foreach (var p in Positions.Where(p => CanGet(kind, p.RoleId) && mayChange(p.RoleId)))
            Stage(kind, p.RoleId, AlertSwitches.Default(kind, route, CellOf(kind, p.RoleId)?.Today ?? false));
    }

    /// <summary>Move a cell on to the next step of its route's cycle, back to the
    /// first after the last.
    ///
    /// Does nothing to a locked alert or to a cell the server has not vouched for,
    /// so a refused cell is never moved on screen.</summary>
    public void Cycle(AlertKind kind, int roleId)
    {
        // This is the same guard as in Set, so a cell that cannot take this alert is never staged,
        // and the request never carries a cell the board left out.
        if (kind.Locked || !CanGet(kind, roleId)) return;

        var line = AlertSwitches.Cycle(kind, RouteOf(kind));
        // IndexOf gives -1 for a value not in the cycle, so a cell holding such a value steps to
        // the first entry. With a three-step cycle, the last entry at index 2 gives (2 + 1) % 3 =
        // 0, back to the first.
        var next = (line.ToList().IndexOf(ValueOf(kind, roleId)) + 1) % line.Count;
        Stage(kind, roleId, line[next]);
    }

    /// <summary>Put a cell exactly where a control has been moved to.
    ///
    /// A value outside the route's cycle is refused rather than clamped, and the
    /// cell is left without a change.</summary>
    public void Set(AlertKind kind, int roleId, AlertCell value)
    {
        if (kind.Locked || !CanGet(kind, roleId)) return;
        // The cycle is read from the route now in effect, including an unsaved route change. A
        // value valid only for the stored route is refused.
        if (!AlertSwitches.Cycle(kind, RouteOf(kind)).Contains(value)) return;
        Stage(kind, roleId, value);
    }

    /// <summary>How a cell calls attention to itself, from the look
    /// <see cref="Look"/> gives it.</summary>
    public static string Tone(string look) => look switch
    {
        "lead" => "info",
        "on" or "team" => "good",
        "off" => "muted",
        _ => "neutral",
    };

    /// How many positions get this alert, in plain words, or Off when it is off
    /// for the whole organisation.
    public string GetsWord(AlertKind kind)
    {
        if (OffForAll(kind)) return "Off";
        // OffForAll is checked first, so an alert off for everyone reads as Off even when cells
        // are still on. Positions that cannot get the alert are skipped.
        var n = Positions.Count(p => CanGet(kind, p.RoleId) && ValueOf(kind, p.RoleId) != AlertCell.Off);
        return n == 1 ? "1 position" : $"{n} positions";
    }

    // ─── changes not yet saved ─────────────────────────────────────────────

    /// Keeps only what has moved, so a cell put back where it was saved is no
    /// longer counted as a change.
    private void Stage(AlertKind kind, int roleId, AlertCell value)
    {
        // Comparing against the stored value, not the previous edit, means moving a cell away and
        // back leaves no entry, so IsDirty and ChangeCount stay true to what Save would send.
        if (value == SavedOf(kind, roleId)) _cells.Remove((kind.List, kind.Key, roleId));
        else _cells[(kind.List, kind.Key, roleId)] = value;
    }

    /// What a row is held as in storage, before this sitting's edit. A row the
    /// server has not vouched for reads as on, open to muting, and on its own
    /// route.
    private RowState SavedRow(AlertKind kind) => _kinds.TryGetValue((kind.List, kind.Key), out var row)
        ? new RowState(row.OffForAll, row.PeopleCanMute, row.Route)
        : new RowState(false, true, kind.Route);

    /// What a row is held as now, including any change not yet saved.
    private RowState RowOf(AlertKind kind) =>
        _rows.TryGetValue((kind.List, kind.Key), out var row) ? row : SavedRow(kind);

    /// Keeps only rows that have actually moved, as for a single cell.
    private void StageRow(AlertKind kind, RowState row)
    {
        // RowState is a record struct, so this is a comparison of all three fields by value. A row
        // that has moved on one setting and back on another counts as unchanged.
        if (row == SavedRow(kind)) _rows.Remove((kind.List, kind.Key));
        else _rows[(kind.List, kind.Key)] = row;
    }

    private readonly record struct RowState(bool OffForAll, bool PeopleCanMute, AlertRoute Route);

    /// True when an Admin has turned this alert off for the whole organisation,
    /// waiting for Save. Lets the page put the row's cells to rest and offer to
    /// turn it on again, rather than showing the alert as both off and sending.
    public bool OffForAll(AlertKind kind) => RowOf(kind).OffForAll;

    /// True unless an Admin has closed the way a person can turn this alert off.
    public bool PeopleCanMute(AlertKind kind) => RowOf(kind).PeopleCanMute;

    public void SetOffForAll(AlertKind kind, bool off)
    {
        // Locked alerts are refused for this setting only. SetPeopleCanMute and SetRoute carry no
        // such guard.
        if (kind.Locked) return;
        StageRow(kind, RowOf(kind) with { OffForAll = off });
    }

    /// Close, or open again, the way a person can turn this alert off. Only
    /// notifications have this switch.
    public void SetPeopleCanMute(AlertKind kind, bool canMute)
    {
        // Calls for to-do items are ignored, so a to-do row's PeopleCanMute can only come from
        // storage or from BackToDefault.
        if (kind.List != AlertList.Notifications) return;
        StageRow(kind, RowOf(kind) with { PeopleCanMute = canMute });
    }

    /// True when any part of this alert has been moved from where it is by default:
    /// off for the organisation, closed to muting, given to a different group of
    /// people, or a cell away from its default.
    public bool ChangedFromDefault(AlertKind kind)
        => OffForAll(kind) || !PeopleCanMute(kind) || RouteOf(kind) != kind.Route || Positions.Any(p => CanGet(kind, p.RoleId) && ValueOf(kind, p.RoleId) != DefaultOf(kind, p.RoleId));

    /// <summary>Back to default, putting the alert, the people who can mute it, which
    /// group it is sent to, and every cell the server has vouched for, together
    /// in one click with nothing left to forget.
    ///
    /// A cell that <paramref name="mayChange"/> refuses is left as it is.</summary>
    public void BackToDefault(AlertKind kind, Func<int, bool> mayChange)
    {
        // Cells refused by mayChange keep any pending edit they already had, so Back to default
        // can leave the row still changed from its default.
        foreach (var p in Positions.Where(p => CanGet(kind, p.RoleId) && mayChange(p.RoleId)))
            Stage(kind, p.RoleId, DefaultOf(kind, p.RoleId));
        // The row is staged as on, open to muting and on the alert's own route, the same shape
        // SavedRow gives a row with no board entry. If that matches storage, the row's pending
        // change is dropped rather than kept.
        StageRow(kind, new RowState(false, true, kind.Route));
    }

    /// <summary>True when anything has been changed here and not yet saved, so the
    /// Save button can stay inert until there is something for it to do, and the
    /// page can say plainly what it is going to save.</summary>
    public bool IsDirty => _cells.Count > 0 || _rows.Count > 0;

    /// <summary>
    /// One row counts once however many of its three settings moved. A cell and a row count alike.
    /// </summary>
    private int ChangeTotal => _cells.Count + _rows.Count;

    /// <summary>How many changes are waiting for Save, in plain words.</summary>
    public string ChangeCount => ChangeTotal == 1 ? "1 change" : $"{ChangeTotal} changes";

    /// <summary>Throws away every change that has not been saved.</summary>
    public void Discard()
    {
        _cells.Clear();
        _rows.Clear();
    }

    /// What is to be saved, in the shape the API takes.
    public UpdateAlertSwitchesRequest ToRequest() => new()
    {
        Cells = [.. _cells.Select(c => new AlertCellChange { List = c.Key.List, Key = c.Key.Key, RoleId = c.Key.RoleId, Value = c.Value })],
        Kinds = [.. _rows.Select(r => new AlertKindChange { List = r.Key.List, Key = r.Key.Key, OffForAll = r.Value.OffForAll, PeopleCanMute = r.Value.PeopleCanMute, Route = r.Value.Route })],
    };

    /// How many rows this sort has and how many of them have been changed from
    /// the default, so its heading can say so without counting anything itself.
    public string CountLine
    {
        get
        {
            // This goes through Groups, so rows the server has not listed are counted neither in
            // the total nor as changed.
            var all = Groups.SelectMany(g => g.Kinds).ToList();
            var opened = all.Count(ChangedFromDefault);
            // Counts of zero take the plural: "0 notifications".
            var named = List == AlertList.ToDo ? all.Count == 1 ? "To do list item" : "To do list items"
                                               : all.Count == 1 ? "notification" : "notifications";
            return $"{all.Count} {named} · {opened} changed from the default";
        }
    }

    /// <summary>What would be saved, in the same plain words as everything else
    /// on this page.
    ///
    /// Joins the cells that have moved and the rows that have changed, against
    /// the position for a cell and the alert for a row. A change whose alert is
    /// not known is left out.</summary>
    public string ChangeLine
    {
        get
        {
            // ToDictionary throws if two positions share a RoleId. A cell whose role is not among
            // Positions reads as "A position".
            var names = Positions.ToDictionary(p => p.RoleId, p => p.RoleName);
            var written = _cells.Select(c => AlertSwitches.Find(c.Key.List, c.Key.Key) is { } kind
                ? $"{names.GetValueOrDefault(c.Key.RoleId, "A position")} {kind.Label}: {AlertSwitches.Word(kind, c.Value)}"
                : null)
                .Concat(_rows.Select(r => AlertSwitches.Find(r.Key.List, r.Key.Key) is { } kind ? RowWords(kind, r.Value) : null));
            // Changes whose alert Find cannot place come back as null and are dropped here. With
            // nothing left to show, the line is just ".".
            return string.Join("; ", written.OfType<string>()) + ".";
        }
    }

    /// What a changed row would do, one clause per setting that moved: off for
    /// the organisation, whether people can turn it off, or given to a different
    /// group of people. A row that moved more than one of them says all of it
    /// after its name.
    private string RowWords(AlertKind kind, RowState row)
    {
        var before = SavedRow(kind);
        var said = new List<string>();
        if (row.OffForAll != before.OffForAll) said.Add(row.OffForAll ? "off for the whole organisation" : "back on for the organisation");
        if (row.PeopleCanMute != before.PeopleCanMute) said.Add(row.PeopleCanMute ? "people can turn it off" : "people cannot turn it off");
        // The new route is named, but the one it replaces is not.
        if (row.Route != before.Route) said.Add("goes to " + AlertSwitches.RouteWord(row.Route));
        return kind.Label + ": " + string.Join(", ", said);
    }

    /// The word shown in a cell, or a dash when the position cannot get the alert.
    public string Label(AlertKind kind, int roleId)
        => !CanGet(kind, roleId) ? "–" : AlertSwitches.Word(kind, ValueOf(kind, roleId));

    /// What a cell does and what it would be by default, for a tooltip.
    public string Title(AlertKind kind, AlertBoardPositionDto p)
    {
        if (!CanGet(kind, p.RoleId))
            return $"{p.RoleName} · {kind.Label}: cannot get it. It needs: {kind.Needs}";
        var cell = ValueOf(kind, p.RoleId);
        var what = cell switch
        {
            AlertCell.Off => "not sent",
            AlertCell.Lead when kind.List == AlertList.ToDo => "only someone in this position who is the person's leader today",
            AlertCell.Lead => "sent to the leaders of the person's teams",
            AlertCell.Team => "sent to everyone in this position in the person's teams",
            _ => kind.Locked ? "always sent, as it is sent to someone by name"
                : RouteOf(kind) is AlertRoute.Organisation or AlertRoute.TeamLeaders ? "everyone in this position"
                : "sent",
        };
        // Both sides use the server's default for the cell, not the default of a route changed in
        // this sitting.
        var saved = cell == DefaultOf(kind, p.RoleId) ? " (the default)"
                  : " (the default is " + AlertSwitches.Word(kind, DefaultOf(kind, p.RoleId)) + ")";
        return $"{p.RoleName} · {kind.Label}: {what}{saved}";
    }

    /// The shade to give a cell. <c>none</c> means the position cannot get this
    /// alert at all.
    public string Look(AlertKind kind, int roleId)
        => !CanGet(kind, roleId) ? "none"
         : ValueOf(kind, roleId) switch
         {
             AlertCell.Off => "off",
             AlertCell.Lead when kind.List == AlertList.ToDo => "lead",
             AlertCell.Team => "team",
             _ => kind.Locked ? "always" : "on",
         };
}
