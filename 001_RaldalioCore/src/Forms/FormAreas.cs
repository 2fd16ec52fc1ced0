namespace Raldalio.Core.Forms;

/* What the ratings on a form say about each area they are given against. */
public static class FormAreas
{
    /* The areas the form's ratings are given against, each once. */
    public static IReadOnlyList<string> Of(FormDefinitionBody design) => design.AllFields().Where(f => f.Kind == FormFieldKind.Rating && !f.Off).SelectMany(f => f.Areas).Distinct().ToList();

    public static FormAreaState In(FormDefinitionBody week, IReadOnlyDictionary<string, FormValue> answers, string area)
    {
        var rated = week.AllFields().Where(f => f.Kind == FormFieldKind.Rating && !f.Off && f.Areas.Contains(area) && FormRules.IsShown(f, answers)).ToList();
        if (rated.Count == 0)
            return FormAreaState.None;
        var scores = rated.Select(f => Score(week, f, answers)).ToList();
        // One score below the top of its scale settles it, wherever the other ratings stand.
        if (scores.Any(s => s.Score < s.Max))
            return FormAreaState.MoreSupport;
        // This is reached only when no score is below its maximum. A rating left unpicked, or
        // picked with a key its scale lacks, has no score, so the area waits.
        if (!scores.All(s => s.Score == s.Max))
            return FormAreaState.Awaiting;
        return FormAreaState.Demonstrated;
    }

    static (int? Score, int Max) Score(FormDefinitionBody week, FormFieldDef f, IReadOnlyDictionary<string, FormValue> answers)
    {
        // A rating with no scale, or one whose scale is not in this form, gets an empty scale.
        var scale = f.Scale is not null && week.Scales.TryGetValue(f.Scale, out var s) ? s : [];
        // An empty scale, or one whose scores are all unset, gives a maximum of 0.
        var max = scale.Max(x => x.Score) ?? 0;
        // Only the first chosen key of a rating is scored.
        var picked = answers.TryGetValue(f.Key, out var v) ? v.Keys.FirstOrDefault() : null;
        return (scale.FirstOrDefault(x => x.Key == picked)?.Score, max);
    }
}
