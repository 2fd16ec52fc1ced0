using Raldalio.Application.DTOs.Roles;
using Raldalio.Core;

namespace Raldalio.Client.Admin;

/// <summary>
///     An editable copy of a tier set: tiers can be added, renamed, reordered and removed,
///     and positions moved between them, all held here until the page saves the whole set
///     at once. It is only a model: it knows lanes, positions and names and sends nothing.
/// </summary>
public sealed class NoteTierBoard
{
    /// <summary>
    /// The saved set is never altered. Positions and every change count are measured against it.
    /// </summary>
    private readonly NoteTiersDto _saved;
    private readonly Dictionary<int, string> _savedAt;
    private int _added;

    /// <summary>The line shown when positions move on the approval ladder.</summary>
    public const string ApprovalMoveLine = "A step already waiting on someone stays with them.";

    /// <summary>Which set this board is working on.</summary>
    public TierLadder Ladder { get; }

    public NoteTierBoard(NoteTiersDto saved)
        : this(saved, TierLadder.Note)
    {
    }

    /// <summary>Works on the approval ladder, with each tier's steps counted where a note tier
    /// counts its notes.</summary>
    public NoteTierBoard(ApprovalTiersDto saved)
        : this(new NoteTiersDto
            {
                Tiers = saved.Tiers.Select(t => new NoteTierDto { Id = t.Id, Name = t.Name, Rank = t.Rank, Notes = t.Steps }).ToList(),
                Positions = saved.Positions.Select(p => new NoteTierPositionDto
                        { RoleId = p.RoleId, RoleName = p.RoleName, AuthorityLevel = p.AuthorityLevel, AuthorityOrder = p.AuthorityOrder, People = p.People, NoteTierId = p.ApprovalTierId })
                    .ToList(),
            }, TierLadder.Approval)
    {
    }

    /// <summary>One lane per tier, widest first.</summary>
    public List<Lane> Lanes { get; } = [];

    /// <summary>The lane key each position's chip currently sits in, keyed by the position's role Id.</summary>
    private readonly Dictionary<int, string> _at = [];

    /// <summary>How many notes each lane has been handed by removals on this board.</summary>
    private readonly Dictionary<string, int> _received = [];

    private NoteTierBoard(NoteTiersDto saved, TierLadder ladder)
    {
        Ladder = ladder;
        _saved = saved;
        // Lanes follow ascending Rank, and the rest of the class treats index 0 as the widest
        // tier.
        foreach (var stored in saved.Tiers.OrderBy(t => t.Rank))
        {
            Lanes.Add(new Lane { Id = stored.Id, Key = KeyOf(stored.Id), Name = stored.Name });
        }

        // Builds the baseline that Moved compares against. ToDictionary throws if two positions
        // share a role Id, so each role appears once.
        _savedAt = saved.Positions.ToDictionary(p => p.RoleId, p => KeyOf(p.NoteTierId));
        // Copied entry by entry so that _at can change while _savedAt keeps the saved placement.
        foreach (var (roleId, id) in _savedAt)
        {
            _at[roleId] = id;
        }
    }

    private static string KeyOf(int id)
        => "t" + id;

    /// <summary>Every position on the board, moved or not.</summary>
    public IReadOnlyList<NoteTierPositionDto> Positions => _saved.Positions;

    /// <summary>The lanes narrowest first.</summary>
    public IReadOnlyList<Lane> TopDown => [.. Lanes.Reverse<Lane>()];

    /// <summary>What currently sits in a lane, by authority order and then by name.</summary>
    public IReadOnlyList<NoteTierPositionDto> ChipsIn(Lane lane)
        // An office with no people behind it is still shown.
        => [.. Positions
            .Where(p => _at[p.RoleId] == lane.Key)
            .OrderBy(p => p.AuthorityOrder)
            .ThenBy(p => p.RoleName, StringComparer.OrdinalIgnoreCase)];

    /// <summary>Whether the office's chip is somewhere other than where it was saved.</summary>
    public bool Moved(int roleId) => _at[roleId] != _savedAt[roleId];

    /// <summary>Carries a position's chip to another lane; an unknown position is ignored.</summary>
    public void Move(int roleId, Lane to)
    {
        // A role missing from the board is skipped, so no new entry appears in _at.
        if (_at.ContainsKey(roleId))
        {
            _at[roleId] = to.Key;
        }
    }

    /// <summary>The lane a notch up — the narrower side.</summary>
    public Lane? Above(Lane lane)
    {
        var i = Lanes.IndexOf(lane);
        // Widest first means a higher index is narrower. The narrowest lane has nothing above it.
        return i < Lanes.Count - 1 ? Lanes[i + 1] : null;
    }

    /// <summary>The lane a notch down — the wider side.</summary>
    public Lane? Below(Lane lane)
    {
        var i = Lanes.IndexOf(lane);
        // Index 0 is the widest lane, so it has nothing below it.
        return i > 0 ? Lanes[i - 1] : null;
    }

    /// <summary>The lane an office's chip is in now.</summary>
    public Lane LaneOf(int roleId)
        => Lanes.First(l => l.Key == _at[roleId]);

    /// <summary>Adds an empty tier at the given index, clamped to the lanes there are.</summary>
    public Lane AddAt(int widestFirstIndex)
    {
        _added++;
        // Saved lanes are keyed "t" plus their Id and new ones "new" plus a counter, so the two
        // kinds never collide. _added only goes up, so a key is not reused after a removal.
        var added = new Lane { Key = "new" + _added, Name = "New tier" };
        // An out-of-range index is clamped. With 3 lanes, 10 appends at index 3 and -1 inserts at
        // index 0.
        Lanes.Insert(Math.Clamp(widestFirstIndex, 0, Lanes.Count), added);
        return added;
    }

    /// <summary>Whether a tier may be taken away: never the last one, never one with positions in
    /// it, and on the approval ladder never one with steps at it.</summary>
    public bool CanRemove(Lane lane)
        => Lanes.Count > 1 && ChipsIn(lane).Count == 0 && (Ladder == TierLadder.Note || NotesIn(lane) == 0);

    /// <summary>Takes an empty tier away. On the note ladder its notes are handed to the lane
    /// <see cref="NotesGoTo"/> names.</summary>
    public void Remove(Lane lane)
    {
        if (!CanRemove(lane))
        {
            return;
        }

        // Only the note ladder hands anything on. On the approval ladder CanRemove has already
        // required zero steps. NotesShown includes what this lane was handed earlier, so those
        // notes travel on too.
        var lost = Ladder == TierLadder.Note ? NotesShown(lane) : 0;
        // The receiver is found before the lane leaves Lanes, because NotesGoTo needs the lane's
        // index.
        var receiver = NotesGoTo(lane);
        // Drops the removed lane's own tally so ChangeLine stops reporting notes for a lane that
        // is gone.
        _received.Remove(lane.Key);
        Lanes.Remove(lane);
        if (lost > 0 && receiver != null)
        {
            _received[receiver.Key] = _received.GetValueOrDefault(receiver.Key) + lost;
        }
    }

    /// <summary>How many people are behind the offices standing in a lane.</summary>
    public int PeopleIn(Lane lane)
        => ChipsIn(lane).Sum(p => p.People);

    /// <summary>How many notes the saved set gives this tier — zero for a lane not yet saved.</summary>
    public int NotesIn(Lane lane)
    {
        if (lane.Id is not { } id)
        {
            return 0;
        }
        return _saved.Tiers.FirstOrDefault(t => t.Id == id)?.Notes ?? 0;
    }

    /// <summary>The saved notes of a lane plus whatever removals on this board have handed it.</summary>
    public int NotesShown(Lane lane)
        => NotesIn(lane) + _received.GetValueOrDefault(lane.Key);

    /// <summary>How many positions, how many people behind them, and how many notes a lane holds.</summary>
    public string Meta(Lane lane)
    {
        var chips = ChipsIn(lane);
        // On the approval ladder removals hand nothing on, so the saved step count is shown.
        var notes = Ladder == TierLadder.Note ? NotesShown(lane) : NotesIn(lane);
        var positions = $"{chips.Count} {(chips.Count == 1 ? "position" : "positions")} · {PositionPaneRules.People(PeopleIn(lane))}";
        return Ladder == TierLadder.Note
            ? $"{positions} · {notes:N0} {(notes == 1 ? "note" : "notes")}"
            : positions + " · " + Raldalio.Core.ApprovalTierRules.NamedBy(notes);
    }

    /// <summary>The tier a lane's notes go to when it is removed: for the widest lane the next
    /// one up, otherwise the first saved lane above it, failing that the last other lane.</summary>
    public Lane? NotesGoTo(Lane lane)
    {
        var i = Lanes.IndexOf(lane);
        // A lane not on this board has nowhere to send its notes.
        if (i < 0)
        {
            return null;
        }
        if (i == 0)
        {
            // The widest lane passes its notes to the next lane up, even one not yet saved.
            return Lanes.Count > 1 ? Lanes[1] : null;
        }
        // Lanes run widest first, so the lanes after i are the narrower ones. Lanes without an Id
        // are passed over. If none is saved, the last other lane takes the notes.
        return Lanes.Skip(i + 1).FirstOrDefault(l => l.Id is not null)
            ?? Lanes.LastOrDefault(l => l != lane);
    }

    /// <summary>What removing a lane will do to its notes, or null when there is nothing to say —
    /// always so on the approval ladder.</summary>
    public string? RemoveLine(Lane lane)
    {
        if (Ladder == TierLadder.Approval)
        {
            return null;
        }
        var notes = NotesShown(lane);
        if (notes == 0 || NotesGoTo(lane) is not { } goTo)
        {
            return null;
        }
        return $"{notes:N0} {(notes == 1 ? "note moves" : "notes move")} to {goTo.Name.Trim()}.";
    }

    /// <summary>How many tiers there are, said as such.</summary>
    public string TierCount => Lanes.Count == 1 ? "1 tier" : $"{Lanes.Count} tiers";

    private IEnumerable<NoteTierPositionDto> MovedPositions
        => Positions.Where(p => Moved(p.RoleId));

    /// <summary>
    /// Saved names are compared untrimmed against the trimmed lane name. First cannot fail here,
    /// because a lane's Id only ever comes from a saved tier.
    /// </summary>
    private IEnumerable<Lane> Renamed
        => Lanes.Where(l => l.Id is { } id
            && _saved.Tiers.First(t => t.Id == id).Name != l.Name.Trim());

    private IEnumerable<Lane> Added
        => Lanes.Where(l => l.Id is null);

    /// <summary>
    /// A saved tier counts as removed once no lane carries its Id.
    /// </summary>
    private IEnumerable<NoteTierDto> Removed
        => _saved.Tiers.Where(t => Lanes.All(l => l.Id != t.Id));

    /// <summary>Every position that has moved, plus every tier that has been added, renamed
    /// or taken away.</summary>
    public int ChangeTotal
        => MovedPositions.Count() + Renamed.Count() + Added.Count() + Removed.Count();

    /// <summary>Whether there is anything unsaved.</summary>
    public bool IsDirty
        => ChangeTotal > 0;

    /// <summary>How many changes there are to make, said as such.</summary>
    public string ChangeCount => ChangeTotal == 1 ? "1 change" : $"{ChangeTotal} changes";

    /// <summary>A description of what differs from the saved set: the moves, what was added,
    /// renamed and removed, the notes handed on by removals, and what saving means for the
    /// people in moved positions.</summary>
    public string ChangeLine
    {
        get
        {
            static string Count(int n, string one, string many) => n == 1 ? one : $"{n} {many}";

            var notes = new List<string>();
            var moved = MovedPositions.ToList();
            if (moved.Count > 0)
            {
                notes.Add(string.Join(", ", moved.Select(p => p.RoleName + " to " + LaneOf(p.RoleId).Name.Trim())));
            }
            var added = Added.Count();
            if (added > 0)
            {
                notes.Add(Count(added, "one new tier", "new tiers"));
            }
            var renamed = Renamed.Count();
            if (renamed > 0)
            {
                notes.Add(Count(renamed, "one tier renamed", "tiers renamed"));
            }
            var removed = Removed.Count();
            if (removed > 0)
            {
                notes.Add(Count(removed, "one tier removed", "tiers removed"));
            }
            foreach (var lane in TopDown.Where(l => _received.GetValueOrDefault(l.Key) > 0))
            {
                var count = _received[lane.Key];
                notes.Add($"{count:N0} {(count == 1 ? "note" : "notes")} to {lane.Name.Trim()}");
            }
            var subject = string.Join("; ", notes) + ".";
            // The first letter is raised, as in "clerk to Senior." becoming "Clerk to Senior.".
            subject = char.ToUpperInvariant(subject[0]) + subject[1..];
            if (Ladder == TierLadder.Approval)
            {
                return moved.Count > 0 ? subject + " A step already waiting on someone stays with them." : subject;
            }
            // Only people in moved positions are counted. Positions that stay put change nothing
            // for anyone.
            var persons = moved.Sum(p => p.People);
            return persons > 0
                ? subject + " " + $"{PositionPaneRules.People(persons)} read by their new tier once saved."
                : subject;
        }
    }

    /// <summary>Why the set cannot be saved as it stands, or null when it can.</summary>
    public string? Problem
    {
        get
        {
            if (Lanes.Any(l => l.Name.Trim().Length == 0))
            {
                return "Every tier needs a name.";
            }
            // The limit applies after trimming, so surrounding spaces do not count towards the 60.
            if (Lanes.Any(l => l.Name.Trim().Length > 60))
            {
                return "A tier name is at most 60 characters.";
            }
            var names = Lanes.Select(l => l.Name.Trim()).ToList();
            // Names are compared trimmed and without regard to case, so "Senior" and " senior"
            // clash.
            return names.Distinct(StringComparer.OrdinalIgnoreCase).Count() == names.Count
                ? null
                : "Two tiers cannot share a name.";
        }
    }

    /// <summary>The board as an approval tier save request, built from <see cref="ToRequest"/>.</summary>
    public UpdateApprovalTiersRequest ToApprovalRequest()
    {
        // Both ladders share one build path. The note fields are then renamed to their approval
        // counterparts.
        var request = ToRequest();
        return new UpdateApprovalTiersRequest
        {
            Tiers = [.. request.Tiers.Select(t => new ApprovalTierDraft { Id = t.Id, DraftKey = t.DraftKey, Name = t.Name })],
            Assignments = [.. request.Assignments.Select(a => new ApprovalTierAssignment { RoleId = a.RoleId, ApprovalTierId = a.NoteTierId, DraftKey = a.DraftKey })],
        };
    }

    /// <summary>
    /// Only moved positions become assignments. A saved lane is named by Id, and a new one by its
    /// DraftKey, which is null for saved lanes.
    /// </summary>
    public UpdateNoteTiersRequest ToRequest() =>
        new()
        {
            Tiers = [.. Lanes.Select(l => new NoteTierDraft { Id = l.Id, DraftKey = l.Id is null ? l.Key : null, Name = l.Name.Trim() })],
            Assignments = [.. MovedPositions.Select(p =>
            {
                var lane = LaneOf(p.RoleId);
                // A draft key lets the server match an assignment to a tier it creates in the same
                // request.
                return new NoteTierAssignment { RoleId = p.RoleId, NoteTierId = lane.Id, DraftKey = lane.Id is null ? lane.Key : null };
            })],
        };

    /// <summary>One tier on the board: its saved Id, if any, the key chips refer to it by, and its name.</summary>
    public sealed class Lane
    {
        public int? Id { get; init; }

        public string Key { get; init; } = string.Empty;

        public string Name { get; set; } = string.Empty;
    }
}
