using Raldalio.Core.Enums;

namespace Raldalio.Core.Forms;

/// <summary>
/// Keeps a Person field's authority levels when a definition is saved without them.
/// </summary>
public static class FormPersonLevels
{
    /// <summary>
    /// The body with its People fields' levels copied from the same definition
    /// as it stands now - used only when the definition being saved left them blank.
    /// </summary>
    public static FormDefinitionBody FromCurrent(FormDefinitionBody body, FormDefinitionBody? current)
    {
        if (current is null || !NeedsLevels(body)) return body;

        // Levels are gathered from top-level fields and their direct sub-fields; when a key
        // appears more than once, the first field with levels wins.
        var levels = current.AllFields()
            .SelectMany(f => f.Sub.Prepend(f))
            .Where(f => f.Kind == FormFieldKind.Person && f.AuthorityLevels.Count > 0)
            .GroupBy(f => f.Key)
            .ToDictionary(g => g.Key, g => g.First().AuthorityLevels);

        // Nothing to carry over, so the saved body is returned unchanged rather than rebuilt.
        if (levels.Count == 0) return body;

        return body with
        {
            Sections = body.Sections.Select(s => s with
            {
                Fields = s.Fields.Select(f => Carry(f, levels)).ToList()
            }).ToList()
        };
    }

    public static bool NeedsLevels(FormDefinitionBody body) =>
        body.AllFields().SelectMany(f => f.Sub.Prepend(f))
            .Any(f => f.Kind == FormFieldKind.Person && f.AuthorityLevels.Count == 0);

    private static FormFieldDef Carry(
        FormFieldDef f, Dictionary<string, List<AuthorityLevel>> levels)
    {
        // Sub-fields are carried first, so a Person field nested under another field gets its
        // levels too.
        var d = f.Sub.Count == 0 ? f : f with { Sub = f.Sub.Select(s => Carry(s, levels)).ToList() };
        // Only blank levels are filled; levels the saved definition already set are never
        // replaced.
        return d.Kind == FormFieldKind.Person
            && d.AuthorityLevels.Count == 0
            && levels.TryGetValue(d.Key, out var l)
                ? d with { AuthorityLevels = [.. l] }
                : d;
    }
}
