using Raldalio.Application.Help;
using Raldalio.Application.DTOs.Updates;

namespace Raldalio.Application.Updates;

/// <summary>One person, for the benefit of <see cref="WhatsNewAudience"/>: a position, and what their account may read.</summary>
public sealed record WhatsNewPerson(int UserId, int PositionId, HelpReader Reader, bool Administrator);

/// <summary>
/// How far a set of changes reaches, for Administration > Updates: who, by position,
/// each line reaches.
/// </summary>
public static class WhatsNewAudience
{
    /// <summary>
    /// Everyone by position, and for each line the <see cref="WhatsNewLineReach"/>: the
    /// people it reaches by position, how many, and how many of those are
    /// administrators it would not reach without being administrators.
    /// </summary>
    public static WhatsNewAudienceDto Reach(
        IReadOnlyDictionary<int, string> positionNames,
        IReadOnlyList<WhatsNewPerson> people,
        IReadOnlyList<WhatsNewAudienceLine> lines)
    {
        ArgumentNullException.ThrowIfNull(positionNames);
        ArgumentNullException.ThrowIfNull(people);
        ArgumentNullException.ThrowIfNull(lines);

        // Everyone, by position.
        var audience = people
            .GroupBy(p => p.PositionId)
            .Select(g => new WhatsNewPositionDto(g.Key,
                positionNames.TryGetValue(g.Key, out var name) ? name : $"Position {g.Key}",
                g.Count()))
            .OrderBy(p => p.Name, StringComparer.OrdinalIgnoreCase)
            .ThenBy(p => p.Id)
            .ToList();

        var works = lines.Select(line =>
        {
            // A line naming a guide Help lacks is flagged and reaches nobody, instead of being
            // evaluated by the rules.
            if (Help.HelpGuides.Find(line.Guide) is null)
            {
                // A guide Help does not have reaches nobody.
                return new WhatsNewLineReach([], 0, 0) { GuideUnknown = true };
            }

            var reaching = people.Where(p => WhatsNewRules.Reaches(p.Reader, line.Guide, line.Narrow)).ToList();
            // Counts people reached only because they are administrators: each reached
            // administrator is tested again with the flag cleared.
            var extended = reaching.Count(p => p.Administrator && !WhatsNewRules.Reaches(p.Reader with { Administrator = false }, line.Guide, line.Narrow));
            return new WhatsNewLineReach(
                reaching.GroupBy(p => p.PositionId)
                    .Select(g => new WhatsNewPositionReach(g.Key, g.Count()))
                    .OrderByDescending(r => r.People)
                    .ThenBy(r => r.Id)
                    .ToList(), reaching.Count, extended);
        }).ToList();

        return new WhatsNewAudienceDto(audience, works);
    }
}
