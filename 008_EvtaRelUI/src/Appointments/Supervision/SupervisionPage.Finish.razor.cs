using System.Linq;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using Raldalio.Core.Roster;
using EvtaRel.UI.Shell;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Appointments.Supervision;

// The supervision on its own page: dialogue, not duration.
public partial class SupervisionPage : ComponentBase, IDisposable
{
    // a tick on the room: this client is seen to today's working, and the
    // count takes care of itself (bottom right)
    void FinishTick(ApptSupervisionPageDto p, (int Id, string Name) client, bool on)
    {
        var f = _finish;
        if (f == null) return;
        // The client is taken out first, so ticking twice never lists her twice and unticking just
        // drops her.
        var rows = f.Rows.Where(r => r.Id != client.Id).ToList();
        // A client is only added while there are fewer rows than the session has quarters, so
        // every row can get at least one quarter.
        if (on && rows.Count < p.Quarters)
        {
            var cap = CapOf(client.Id);
            // A client with no cap, or a cap of at least one quarter, can be added; a cap of zero
            // keeps her off the sheet.
            if (cap is null or >= 1) rows.Add(client);
        }
        // Any change to the rows throws the drawn split away and starts again from the even share.
        _finish = f with { Rows = rows, Split = EvenSplit(p, rows) };
    }

    void CloseFinish() => _finish = null;

    // the group's sign-off, laid out per staff member (242 162–167).
    // Each one starts from their claim; nobody starts away.
    void OpenGroupFinish(ApptSupervisionPageDto p)
    {
        _moreOpen = false;
        // Only staff with quarters to claim get a column, and nobody starts away.
        _groupFinish = new GroupFinishSheet(p.StaffSeats
            .Where(s => s.Quarters > 0)
            .Select(s => new GroupFinishStaff(s.Id, s.Name, s.First,
                From: s.PaidFrom ?? p.Start,
                Quarters: s.Quarters,
                Rows: s.Claim.Select(c => (c.ClientId, c.Name)).ToList(),
                Split: s.Claim.Select(c => c.Quarters * 15).ToList()))
            .ToList(), Away: []);
    }

    // the room as drawn — each one's parking only when it
    // fits theirs; a day changed since, redrawn even. The count is by the folk.
    static List<int> GroupSplit(GroupFinishStaff s) =>
        s.Split.Count == s.Rows.Count && s.Split.Sum() == s.Quarters * 15 && s.Split.All(m => m >= 15)
            ? s.Split
            : [.. SupervisionRules.Share(s.Quarters, s.Rows.Count).Select(q => q * 15)];

    static bool GroupSplitFits(GroupFinishStaff s) => GroupSplit(s).Count == s.Rows.Count;

    // the claim that'll stand, same logic the server applies:
    // staff sharing a person divide what her legs can carry
    static string SharedLine(ApptSupervisionPageDto p, GroupFinishSheet g)
    {
        // Staff with no clients, or whose split doesn't fit their rows, are left out of the shared
        // claim.
        var staff = g.Staff.Where(s => s.Rows.Count > 0 && GroupSplitFits(s)).ToList();
        var legs = SupervisionRules.SupervisorClaim(SupervisionRules.Quarters(p.Start, p.End),
            [.. staff.Select(s =>
            {
                var split = GroupSplit(s);
                return (IReadOnlyList<(int ClientId, int Quarters)>)[.. s.Rows.Select((r, i) => (r.Id, split[i] / 15))];
            })]);
        // A client shared by several staff takes the first name found; a client with no name shows
        // as "A client".
        var names = staff.SelectMany(s => s.Rows).GroupBy(r => r.Id).ToDictionary(x => x.Key, x => x.First().Name);
        return SupervisionView.SupervisorClaimLine([.. legs.Select(c => (names.GetValueOrDefault(c.Item1) ?? "A client", c.Item2))]);
    }

    void GroupSplitChanged(int staffId, IReadOnlyList<int> split)
    {
        var g = _groupFinish;
        if (g != null) _groupFinish = g with { Staff = [.. g.Staff.Select(s => s.StaffId == staffId ? s with { Split = [.. split] } : s)] };
    }

    void GroupAway(int supervisorId, bool away)
    {
        var g = _groupFinish;
        if (g == null) return;
        _groupFinish = g with
        {
            Away = away ? [.. g.Away.Where(x => x != supervisorId), supervisorId]
                        : [.. g.Away.Where(x => x != supervisorId)],
        };
    }

    // each staff member's own claim is sent, then the one sign-off
    async Task ConfirmGroupFinishAsync()
    {
        // Nothing is sent unless a page is loaded, a group sheet is open, no write is running and
        // at least one staff member is listed.
        if (_page is not { } p || _groupFinish is not { } g || _busy || g.Staff.Count == 0) return;
        // One staff member with no clients, or a split that doesn't match their rows, holds back
        // the whole group, so no partial set of claims goes out.
        if (g.Staff.Any(s => s.Rows.Count == 0 || !GroupSplitFits(s))) return;
        // The sheet closes before the first await, so a second click can't send the claims again.
        _groupFinish = null;
        foreach (var s in g.Staff)
        {
            var split = GroupSplit(s);
            var asks = s.Rows.Select((r, i) => new ApptSupervisionClaimAsk { ClientId = r.Id, Quarters = split[i] / 15 }).ToList();
            // Each claim carries the newest version the page holds, because the claim before it
            // may have moved the version on; p.Version is used only when no page is loaded.
            var version = _page?.Version ?? p.Version;
            await WriteAsync(() => Api.ClaimSupervisionAsync(new ApptSupervisionClaimRequest
            {
                Key = p.Key, Version = version, Clients = asks, StaffId = s.StaffId,
            }), reloadRecords: false);
            // the first one failing stops the run, so the planner sees its message
            if (_problem != null) return;
        }
        // The sign-off only goes out if the refreshed page still allows it once every claim has
        // landed; the group's away list travels with it.
        if (_page is { CanFinish: true } now)
            await WriteAsync(() => Api.FinishSupervisionAsync(new ApptSupervisionActRequest
            {
                Key = now.Key, Version = now.Version, Away = [.. g.Away],
            }), reloadRecords: false);
    }

    static List<int> EvenSplit(ApptSupervisionPageDto p,
        IReadOnlyList<(int Id, string Name)> clients)
        => SupervisionRules.ShareCapped(p.Quarters, CapList(p, clients))
            .Select(q => q * 15).ToList();

    // no client past her week: the room's even share is
    // capped, the left over hers; any one at her cap's waiting at the sheet
    static List<int?> CapList(ApptSupervisionPageDto p, IReadOnlyList<(int Id, string Name)> clients)
    {
        var caps = Caps(p);
        return [.. clients.Select(c => (int?)(caps.TryGetValue(c.Id, out var cap) ? cap : null))];
    }

    static bool AllAtCaps(ApptSupervisionPageDto p, FinishSheet f)
        => f.Rows.Count > 0 && CapList(p, f.Rows) is { } caps
            && caps.All(c => c is not null) && caps.Sum(c => c!.Value) < p.Quarters;

    // the planner's own slide: a slide that puts a client past her cap
    // is simply not taken.
    void FinishSlid(ApptSupervisionPageDto p, FinishSheet f, IReadOnlyList<int> split)
    {
        var caps = CapList(p, f.Rows);
        // A leg in minutes is turned into quarters by integer division: 44 minutes is 2 quarters,
        // and a leg is refused only when that is more than the cap.
        if (split.Select((m, i) => caps[i] is { } cap && m / 15 > cap).Any(x => x)) return;
        _finish = f with { Split = [.. split] };
    }

    // the room at its drawing, the parked leg at its minutes;
    // the same quarter-hour legs the server checks with, every one
    // within her week
    static List<int> FinishSplit(ApptSupervisionPageDto p, FinishSheet f)
    {
        // When every client has a cap and the caps add up to fewer quarters than the session, the
        // drawn split can't add up, so the even share at the caps is used.
        if (AllAtCaps(p, f)) return EvenSplit(p, f.Rows); // 101: no spare, even share at the caps
        // A drawn split stands only if it has one leg per client, adds up to the session's minutes
        // (8 quarters means 120 minutes), gives every leg at least 15 minutes and keeps each
        // client within her cap. Otherwise the even share is used.
        var drawn = f.Split.Count == f.Rows.Count
            && f.Split.Sum() == p.Quarters * 15
            && f.Split.All(m => m >= 15)
            && SupervisionRules.Fits([.. f.Split.Select(m => m / 15)], CapList(p, f.Rows), p.Quarters);
        return drawn ? f.Split : EvenSplit(p, f.Rows);
    }

    async Task ConfirmFinishAsync()
    {
        // An empty sheet is sent only when the claim is optional or there is no room.
        if (_page is not { } p || _finish is not { } f || (f.Rows.Count == 0 && !p.ClaimOptional && !p.NoRoom) || _busy) return;
        var split = FinishSplit(p, f);
        // The split can hold fewer legs than there are rows, and then nothing is sent.
        if (split.Count != f.Rows.Count) return; // never send a card we'd have to reject
        // The stage is read before the write, because the page may change once the claim lands.
        var reclaim = p.Stage == SupervisionStage.Finished;
        // in a group, the claim is sent for this page's staff member
        var asks = f.Rows.Select((r, i) => new ApptSupervisionClaimAsk { ClientId = r.Id, Quarters = split[i] / 15 }).ToList();
        // The sheet closes before the await, so a double click can't claim twice.
        _finish = null;
        await WriteAsync(() => Api.ClaimSupervisionAsync(new ApptSupervisionClaimRequest
        {
            Key = p.Key, Version = p.Version, Clients = asks,
            StaffId = p.Group ? p.Staff.Id : null,
        }), reloadRecords: false);
        // A failed claim leaves its message on screen and the sign-off isn't sent.
        if (_problem != null) return;
        // a redo's claim stands and the written note stays as it was
        if (reclaim)
        {
            _reclaim = false;
            _working = null;
            return;
        }
        // the claim collected the day; the day finishes, and the partner's
        // copy with it.
        if (_page is { CanFinish: true } now)
            await WriteAsync(() => Api.FinishSupervisionAsync(new ApptSupervisionActRequest
            {
                Key = now.Key, Version = now.Version,
            }), reloadRecords: false);
    }

    Task AnswerAsync(int noteId, SupervisionActionState state)
        => _page is { } p ? WriteAsync(() => Api.AnswerSupervisionActionAsync(noteId, new ApptSupervisionAnswerRequest
        {
            Key = p.Key, State = state,
        }), reloadRecords: false) : Task.CompletedTask;

    /// <summary>
    /// With nothing selected, or with the staff member themselves selected, the note is about the
    /// staff member.
    /// </summary>
    string PickedAbout(ApptSupervisionPageDto p) => _sel <= 0 || _sel == p.Staff.Id
        ? "staff" : $"c{_sel}";

    // the supervision's own note is kept here, and so is every note when
    // only the supervision's own man is offered to write.
    bool KeptHere(string about) => about == AboutTheSupervision || _supOnly;

    // the planner's pick, else whoever is selected on the page
    string AboutValue(ApptSupervisionPageDto p) => _aboutChoice ?? PickedAbout(p);

    // who the note can be about: a client picked before, the selected
    // client, the staff member, the other staff, then the supervision itself.
    List<(string Value, string Label, string Summary)> Abouts(ApptSupervisionPageDto p)
    {
        var b = new List<(string, string, string)>();
        var staffName = p.Group ? p.Staff.Name : null;
        // A client picked earlier stays on offer after the selection moves on, but isn't listed
        // twice when it matches the selected client.
        if (_aboutChoice is { } c && c.StartsWith('c') && int.TryParse(c[1..], out var cid) && cid != _sel)
            b.Add((c, ClientLabel(cid), staffName));
        if (_sel > 0 && _sel != p.Staff.Id)
            b.Add(($"c{_sel}", ClientLabel(_sel), staffName));
        b.Add(("staff", $"{p.Staff.Name} (staff member)", staffName));
        foreach (var s in p.StaffSeats.Where(IsOtherSeat))
            b.Add(($"s{s.Id}", $"{s.Name} (staff member)", s.Name));
        b.Add((AboutTheSupervision, "The supervision", null));
        return b;
    }

    static int? ClientOf(string about) => about.StartsWith('c') && int.TryParse(about[1..], out var id) ? id : null;
    /// <summary>
    /// The check against "staff" matters, since that value also starts with 's'.
    /// </summary>
    static int? OtherStaffOf(string about) => about.StartsWith('s') && about != "staff" && int.TryParse(about[1..], out var id) ? id : null;

    string ComposerHint(ApptSupervisionPageDto p)
    {
        var about = AboutValue(p);
        if (about == AboutTheSupervision) return "Write a note about the supervision itself";
        if (ClientOf(about) is { } cid)
            return $"Write a note about {SupervisionView.First(p.People.FirstOrDefault(r => r.Id == cid)?.Name)}";
        return _sel == 0
            ? $"Write a note about {p.Staff.First}, or pick a client on the right to write about them"
            : $"Write a note about {p.Staff.First}";
    }

    // about the staff → staff categories; about a client →
    // client categories; about the supervision → none
    static List<ApptSupervisionOptionDto> TypesFor(ApptSupervisionPageDto p, string about)
        => about == AboutTheSupervision ? NoTypes
            : ClientOf(about) is not null ? p.ClientCategories : p.StaffCategories;

    static string WhoseNotes(ApptSupervisionPageDto p, string about)
        => (ClientOf(about) is { } cid ? SupervisionView.First(p.People.FirstOrDefault(r => r.Id == cid)?.Name)
            : OtherStaffOf(about) is { } other ? p.StaffSeats.FirstOrDefault(s => s.Id == other)?.First ?? "Someone"
            : p.Staff.First) + "'s";

    // the drafted category; always on the server's list
    int? TypeValue(List<ApptSupervisionOptionDto> types)
        => _typeChoice is { } t && types.Any(x => x.Id == t) ? t : SupervisionView.DefaultCategory(types);

    // their evaluation proposal: the writer's own choice,
    // else the first offered, else none.
    int? TierValue(ApptSupervisionPageDto p)
        => _tierChoice is { } t && p.Tiers.Any(x => x.Id == t) ? t
            : p.Tiers.FirstOrDefault()?.Id;

    void OnType(string value)
    {
        // Text that doesn't parse clears the choice, and the default category takes over again.
        _typeChoice = int.TryParse(value, out var id) ? id : null;
        KeepDraft();
    }
}
