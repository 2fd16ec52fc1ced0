using Raldalio.Application.DTOs.Documents;

namespace EvtaRel.UI.Profile.Edit;

/// <summary>Sorts stored documents into one box per group by their category. A category no group names goes to
/// the group marked for every other category, so a file is never hidden.</summary>
public static class StoredFileRules
{
    /// <summary>One box per group, stored documents sorted into the matching category's box - one matching
    /// no group lands in the box of the group marked <c>EveryOtherCategory</c> (or the first group when none is).
    /// Empty when there is no group.</summary>
    public static IReadOnlyList<(T Group, List<DocumentListDto> Files)> Distribute<T>(
        IReadOnlyList<DocumentListDto> stored, IReadOnlyList<(T Value, string Heading, bool EveryOtherCategory)> groups)
    {
        // No group means nowhere to put a file, so nothing is returned rather than indexing an
        // empty list.
        if (groups.Count is 0) { return Array.Empty<(T, List<DocumentListDto>)>(); }

        var onGroup = groups.Select(g => (g.Value, Files: new List<DocumentListDto>())).ToList();
        // FindIndex gives -1 when no group is marked; Math.Max turns that into 0, the first group.
        var theRest = Math.Max(0, groups.ToList().FindIndex(g => g.EveryOtherCategory));

        foreach (var file in stored)
        {
            // Headings match case-insensitively; with two groups of the same heading the first one
            // takes the file.
            var index = groups.ToList().FindIndex(g => string.Equals(g.Heading, file.Category, StringComparison.OrdinalIgnoreCase));
            onGroup[index >= 0 ? index : theRest].Files.Add(file);
        }

        return onGroup;
    }
}
