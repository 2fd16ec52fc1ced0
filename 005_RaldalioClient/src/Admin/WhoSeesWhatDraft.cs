using Raldalio.Application.DTOs.Roles;
using Raldalio.Core.Visibility;

namespace Raldalio.Client.Admin;

/// <summary>
/// The Who sees what grid while it is being edited: one reach setting for each
/// position, the saved value and any unsaved change to it.
/// </summary>
public sealed class WhoSeesWhatDraft
{
    public const string RuleLine =
        "One setting for each position, used by every centre: people, clients, "
        + "roster, forms, plans, funding, houses and dashboards. The To do list is not "
        + "here. Where work goes is set on To do list and notifications.";

    /// <summary>
    /// The read-only line under the grid.
    /// </summary>
    public const string NotOnTheGrid =
        "Everyone sees their own records. A team covered for leave, observed, or "
        + "reached by a Teams › Access grant, counts as one they are in. "
        + "Whoever holds a money centre's permission sees everyone there. "
        + "Rank decides which records in reach open.";

    private readonly Dictionary<int, ReachDepth> _saved = new();
    /// <summary>
    /// Holds only settings that differ from the saved value; Set removes an entry that returns to
    /// its saved value, so the two maps never agree on a key.
    /// </summary>
    private readonly Dictionary<int, ReachDepth> _draft = new();

    public WhoSeesWhatDraft(WhoSeesWhatDto dto)
    {
        Dto = dto;
        // The incoming depth is an int, cast straight onto ReachDepth; a value outside the enum is
        // kept as is and shows with the "worked" tone.
        foreach (var p in dto.Positions) _saved[p.RoleId] = (ReachDepth)(int)p.Depth;
    }

    public WhoSeesWhatDto Dto { get; }
    public IReadOnlyList<WhoSeesWhatPositionDto> Positions => Dto.Positions;

    /// <summary>
    /// The settings offered on the grid.
    /// </summary>
    public static readonly IReadOnlyList<ReachDepth> Levels = new[]
        { ReachDepth.Below, ReachDepth.Own, ReachDepth.All };

    /// <summary>
    /// A position missing from the loaded list reads as All, the same default that Moved and Set
    /// compare against.
    /// </summary>
    public ReachDepth ValueOf(int roleId) =>
        _draft.TryGetValue(roleId, out var d) ? d
        : _saved.GetValueOrDefault(roleId, ReachDepth.All);

    /// <summary>
    /// Whether this position's setting differs from the one it was loaded with.
    /// </summary>
    public bool Moved(int roleId) =>
        _draft.TryGetValue(roleId, out var v)
        && _saved.GetValueOrDefault(roleId, ReachDepth.All) != v;

    /// <summary>
    /// Everyone overrides the stored setting, which stays editable in the draft but never shows.
    /// </summary>
    public string Label(WhoSeesWhatPositionDto position) =>
        position.Everyone ? "Everyone" : ReachRules.Label(ValueOf(position.RoleId));

    /// <summary>
    /// The position's colour: who its setting reaches.
    /// </summary>
    public string Tone(WhoSeesWhatPositionDto position) =>
        position.Everyone ? "everyone" : Tone(ValueOf(position.RoleId));

    /// <summary>
    /// One setting, one word, one colour. Shared with the person's page.
    /// </summary>
    public static string Tone(ReachDepth depth) => depth switch
    {
        ReachDepth.All => "all",
        ReachDepth.Below => "below",
        ReachDepth.Own => "own",
        _ => "worked",
    };

    /// <summary>
    /// Who each position's setting answers for, as a sentence.
    /// </summary>
    public string Means(WhoSeesWhatPositionDto position) =>
        position.Everyone ? "Administers Raldalio, so it reaches everyone."
        : position.Fixed ? "Fixed for contractors and clients. Themself, and the people they are booked with."
        : Capital(ReachRules.Line(ValueOf(position.RoleId))) + ".";

    /// <summary>
    /// An empty line would otherwise fail on s[0].
    /// </summary>
    private static string Capital(string s) =>
        s.Length == 0 ? s : char.ToUpperInvariant(s[0]) + s[1..];

    public void Set(WhoSeesWhatPositionDto position, ReachDepth depth)
    {
        // Fixed positions ignore every change, so a request never carries a cell for them.
        if (position.Fixed) return;
        // Choosing the saved value again drops the draft entry instead of storing it, so moving a
        // setting away and back counts as no change.
        if (_saved.GetValueOrDefault(position.RoleId, ReachDepth.All) == depth)
            _draft.Remove(position.RoleId);
        else
            _draft[position.RoleId] = depth;
    }

    /// <summary>
    /// Puts every setting back where it was found.
    /// </summary>
    public void Discard() => _draft.Clear();

    /// <summary>
    /// Re-evaluated on each read; ChangeTotal, IsDirty, ToRequest and ChangeLine each walk the
    /// draft again, and the order follows the dictionary's enumeration.
    /// </summary>
    private IEnumerable<WhoSeesWhatCellDto> Changes =>
        _draft.Where(c => Moved(c.Key))
              .Select(c => new WhoSeesWhatCellDto { RoleId = c.Key, Depth = (int)c.Value });

    public int ChangeTotal => Changes.Count();

    /// <summary>
    /// Drives the footer: the bar answers only when there are changes to
    /// answer.
    /// </summary>
    public bool IsDirty => ChangeTotal > 0;

    /// <summary>
    /// Only moved cells go out; an empty draft gives an empty Cells list, not null.
    /// </summary>
    public SaveWhoSeesWhatRequest ToRequest() => new() { Cells = Changes.ToList() };

    /// <summary>
    /// "3 changes" and "1 change": the footer names its own count.
    /// </summary>
    public string ChangeCount => ChangeTotal == 1 ? "1 change" : $"{ChangeTotal} changes";

    /// <summary>
    /// Every change as the bar names it: the position and its new setting, in the
    /// words the row uses.
    /// </summary>
    public string ChangeLine
    {
        get
        {
            // ToDictionary throws if two positions share a RoleId; a change for an id not in the
            // list is named "A position".
            var names = Positions.ToDictionary(p => p.RoleId, p => p.RoleName);
            return string.Join("; ", Changes.Select(c =>
                $"{names.GetValueOrDefault(c.RoleId, "A position")}: {ReachRules.Label((ReachDepth)(int)c.Depth)}")) + ".";
        }
    }

    /// <summary>"11 positions".</summary>
    public string CountLine => Positions.Count == 1 ? "1 position" : $"{Positions.Count} positions";
}
