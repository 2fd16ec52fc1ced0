using Raldalio.Application.DTOs.Management;
using Raldalio.Client.AppFeedback;

namespace EvtaRel.UI.Platform;

/// <summary>
/// Reports that tell of the same thing: sent from the same screen under the same heading. Each
/// group is named after its earliest report; a report alone is in no group.
/// </summary>
public static class FeedbackAlike
{
    /// <summary>The group of each report that has company, by report id.</summary>
    public static IReadOnlyDictionary<int, string> Groups(IEnumerable<FeedbackReportDto> reports)
    {
        var groups = new Dictionary<int, string>();
        foreach (var same in reports.GroupBy(Key).Where(g => g.Count() > 1))
        {
            var first = same.Min(r => r.Id);
            foreach (var report in same) groups[report.Id] = $"Like #{first}";
        }
        return groups;
    }

    /// <summary>The other reports in <paramref name="id"/>'s group, lowest first; none when it is on its own.</summary>
    public static IReadOnlyList<int> Others(IReadOnlyDictionary<int, string> groups, int id) =>
        groups.TryGetValue(id, out var group)
            ? groups.Where(g => g.Key != id && g.Value == group).Select(g => g.Key).Order().ToList()
            : [];

    private static string Key(FeedbackReportDto r) =>
        (r.Screen ?? string.Empty).Trim().ToLowerInvariant() + "|" + FeedbackText.Title(r.Heading ?? string.Empty, r.Words ?? string.Empty).Trim().ToLowerInvariant();
}
