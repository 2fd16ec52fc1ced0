using Raldalio.Application.DTOs.Forms;
using Raldalio.Core.Forms;

namespace Raldalio.Client.Forms.Designs;

/// <summary>
/// What Form design offers under "Who was this told to?", and what a tick on
/// it means. A choice is either a held <see cref="FormWhoKind"/>, checked
/// against the kinds present, or a position or tier, checked against the ones
/// picked.
/// </summary>
public static class FormToldChoices
{
    private static readonly FormWhoKind[] Kinds =
    {
        FormWhoKind.Whole,
        FormWhoKind.Managers
    };

    /// <summary>
    /// The rows offered, in order. Where the form has Senior management told
    /// but the tiers do not carry StandsForBand, a plain no-position Senior
    /// Management row is inserted so the option is not silently lost.
    /// </summary>
    public static IReadOnlyList<(string Key, string Label)> Options(
        IReadOnlyList<FormPositionDto> positions,
        IReadOnlyList<FormTierDto> tiers,
        IReadOnlyList<FormWho> told)
    {
        var options = Kinds
            .Select(k => (Key: k.ToString(), Label: FormDesignWords.WhoKind(k)))
            .ToList();

        // The extra row is needed only when no tier can stand in for it. Otherwise Selected maps
        // Senior Management onto that tier's "t" key.
        bool seniorToldWithoutTier = told.Any(w => w.Kind == FormWhoKind.SeniorManagement)
                                     && Senior(tiers) == null;

        if (seniorToldWithoutTier)
            options.Add((FormWhoKind.SeniorManagement.ToString(), FormDesignWords.WhoKind(FormWhoKind.SeniorManagement)));

        // The "p" and "t" prefixes keep position ids and tier ids apart, so position 5 and tier 5
        // give "p5" and "t5".
        options.AddRange(positions.Select(p => ($"p{p.Id}", p.Name)));
        options.AddRange(tiers.Select(t => ($"t{t.Id}", FormDesignWords.TierWords(t))));
        return options;
    }

    /// <summary>
    /// The keys that should be ticked for what is stored. A no-position
    /// Senior Management row ticks the tier that stands for the band when one
    /// is set up, so the two never appear separately.
    /// </summary>
    public static IReadOnlyCollection<string> Selected(IReadOnlyList<FormWho> told,
                                                       IReadOnlyList<FormTierDto> tiers)
    {
        var senior = Senior(tiers);

        // Distinct keeps a key that two stored items produce from being listed twice, such as a
        // tier that is stored both as itself and as Senior Management.
        return told
            .SelectMany(w => w.Kind switch
            {
                FormWhoKind.Position => w.PositionIds.Select(id => $"p{id}"),
                FormWhoKind.Tier when w.TierId is int tierId => [$"t{tierId}"],
                FormWhoKind.Tier => [],
                FormWhoKind.SeniorManagement when senior != null => [$"t{senior.Id}"],
                FormWhoKind.ManagersByPositions => ["AuthorsManager"],
                _ => [w.Kind.ToString()]
            })
            .Distinct()
            .ToList();
    }

    /// <summary>
    /// What Told holds after a row is ticked or unticked.
    ///
    /// Every row is its own item, except positions, which are grouped into the
    /// one Position item carrying all of them. Ticking another kind
    /// therefore does not cost the ticks already made.
    /// </summary>
    public static List<FormWho> Toggle(IReadOnlyList<FormWho> told, string key,
                                       IReadOnlyList<FormTierDto> tiers)
    {
        // Whether the row is ticked now decides the direction, so toggling the same key twice
        // comes back to the same rows.
        bool ticked = Selected(told, tiers).Contains(key);

        // A key of "p" with a number is read as a position, but "pX" fails the parse and falls
        // through to the kind parse further down.
        if (key.StartsWith('p') && int.TryParse(key[1..], out int positionId))
        {
            var positions = told.Where(w => w.Kind == FormWhoKind.Position)
                                .SelectMany(w => w.PositionIds).ToList();

            // A tick removes every copy of the id, and an untick appends it once. Toggling p7
            // against [3, 7] gives [3], and toggling it again gives [3, 7].
            positions = (ticked
                            ? positions.Where(x => x != positionId)
                            : [.. positions, positionId])
                        .ToList();

            // Only Position items that carry ids are dropped and rebuilt. An empty one stays as it
            // was, and the rebuilt item goes last.
            var rest = told.Where(w => w.Kind != FormWhoKind.Position || w.PositionIds.Count == 0).ToList();

            // When the last position is unticked, no empty Position item is left behind.
            if (positions.Count > 0)
                rest.Add(new FormWho { Kind = FormWhoKind.Position, PositionIds = positions });

            return rest;
        }

        if (key.StartsWith('t') && int.TryParse(key[1..], out int tierId))
        {
            var senior = Senior(tiers);

            // Unticking a tier also drops a stored Senior Management item when that tier stands
            // for the band, because Selected showed both as this one key.
            return ticked
                ? told.Where(w => !(w.Kind == FormWhoKind.Tier && w.TierId == tierId)
                               && !(w.Kind == FormWhoKind.SeniorManagement
                                    && senior?.Id == tierId)).ToList()
                : [.. told, new FormWho { Kind = FormWhoKind.Tier, TierId = tierId }];
        }

        if (Enum.TryParse(key, out FormWhoKind kind))
        {
            // Unticking a manager kind drops every manager kind together, so no hidden manager
            // item can keep the row ticked.
            return ticked
                ? told.Where(w => w.Kind != kind && !(FormWho.IsManager(kind) && FormWho.IsManager(w.Kind))).ToList()
                : [.. told, new FormWho { Kind = kind }];
        }

        // An unknown key leaves Told as it was, returned as a new list.
        return told.ToList();
    }

    /// <summary>
    /// The Senior Management tier, which is what decides whether that row
    /// appears at all.
    /// </summary>
    private static FormTierDto? Senior(IReadOnlyList<FormTierDto> tiers)
        => tiers.FirstOrDefault(t => t.StandsForBand);
}
