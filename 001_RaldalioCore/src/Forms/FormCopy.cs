namespace Raldalio.Core.Forms;

/// <summary>
/// A definition copied as a new one: the fields an actor added, with
/// conditions, outcomes, suggestions and links trimmed to what was kept,
/// template approvals cleared, and the copy's own key prefix.
/// </summary>
public static class FormCopy
{
    /// <summary>
    /// Only a definition that starts as a form a worker fills can be
    /// copied.
    /// </summary>
    public static bool CanCopy(FormDefinitionBody body)
    {
        // Other start kinds are not copyable; callers check here before calling Of.
        return body.Settings.Start is FormStart.Staff or FormStart.SendStaff or FormStart.Induction;
    }

    /// <summary>
    /// A copy of <paramref name="source"/>; <paramref name="prefix"/> is
    /// what the copy's form keys start with, and <paramref name="name"/>
    /// titles the one section a copy with no kept fields gets.
    /// </summary>
    public static FormDefinitionBody Of(FormDefinitionBody source, string name, string prefix)
    {
        // System fields and fields switched off are not copied.
        var kept = source.AllFields().Where(f => !f.IsSystem && !f.Off).Select(f => f.Key).ToHashSet();
        // Fields are filtered before Field trims their own conditions against the same kept set.
        // Sections left empty are dropped.
        var sections = source.Sections.Select(s => s with { Fields = [.. s.Fields.Where(f => kept.Contains(f.Key)).Select(f => Field(f, kept))] }).Where(s => s.Fields.Count > 0).ToList();
        if (sections.Count == 0)
        {
            // A definition needs a section even when no fields survive; the new one is titled with
            // the copy's name.
            sections = [new() { Key = "s1", Title = name }];
        }

        var result = source with
        {
            Sections = sections,
            // A condition on a field that was not copied is dropped.
            Outcomes = source.Outcomes.Select(o => o with
            {
                When = Kept(o.When, kept),
                IsSystem = o.IsSystem && o.Reach is not (FormOutcomeReach.Sign or FormOutcomeReach.Send),
            }).ToList(),
            Suggestions = source.Suggestions.Select(s => s with { When = Kept(s.When, kept) }).ToList(),
            Links = source.Links.Select(l => l with
            {
                When = Kept(l.When, kept),
                Map = [.. l.Map.Where(m => kept.Contains(m.From))],
            }).ToList(),
        };
        // The level rule needs its field; without it DeriveLevel would find no target field
        // anyway.
        result.Levels = source.Levels != null && kept.Contains(source.Levels.Field) ? source.Levels : null;
        // Approvals belong to the source; the copy's templates must be approved again before
        // sending without review.
        result.Templates = source.Templates.Select(t => t with { Approved = false, ApprovedBy = null, ApprovedAt = null, SendWithoutReview = false }).ToList();
        // The copy is never a practice form, whatever the source was.
        result.Settings = source.Settings with { Prefix = prefix, Practice = false };
        return result;
    }

    private static FormFieldDef Field(FormFieldDef f, IReadOnlySet<string> kept)
    {
        return f with { When = Kept(f.When, kept) };
    }

    private static FormCondition? Kept(FormCondition? when, IReadOnlySet<string> kept)
    {
        // Only a condition whose fields, its chained ones too, are all kept survives; dropping one
        // leaves the item shown unconditionally.
        return when == null || !kept.Contains(when.Field) || when.And != null && Kept(when.And, kept) == null ? null : when;
    }
}
