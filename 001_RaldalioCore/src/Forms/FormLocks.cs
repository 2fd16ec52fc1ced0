namespace Raldalio.Core.Forms;

/// <summary>
/// The lock rules on a form, checked when the builder saves it.
///
/// The rules catch broken logic in the form to be saved. Examples are a
/// question needed by a step that is not on the form, a question or outcome
/// that depends on a deleted question, and a hazard question on a form that
/// is not the home hazard assessment.
///
/// Against the published form, they also guard what earlier answers rely
/// on. Fields that hold answers, system fields and outcomes that forms have
/// closed on cannot be removed or changed in meaning.
/// </summary>
public static class FormLocks
{
    /// <summary>
    /// What is wrong with a form, and what, if anything, would be lost if it
    /// were saved over the published body. An empty list means it can be saved.
    /// </summary>
    public static List<string> Check(
        FormDefinitionBody? published,
        FormDefinitionBody next,
        IReadOnlySet<string> answeredFields,
        IReadOnlySet<string> usedOutcomes)
    {
        return CheckMarked(published, next, answeredFields, usedOutcomes).Select(p => p.Message).ToList();
    }

    /// <summary>
    /// "senior" counts as a step only on forms that start on a cadence, even though no step by that
    /// key exists on the body.
    /// </summary>
    private static bool KnownStep(FormDefinitionBody body, string key) =>
        body.Step(key) != null || key == "senior" && body.Settings.Start == FormStart.Cadence;

    /// <summary>
    /// The same walk as <see cref="Check"/>, but each problem is marked with
    /// the key of the field it is about. Problems that are not about a single
    /// field keep the field empty.
    /// </summary>
    public static List<FormProblem> CheckMarked(
        FormDefinitionBody? published,
        FormDefinitionBody next,
        IReadOnlySet<string> answeredFields,
        IReadOnlySet<string> usedOutcomes)
    {
        var problems = new List<FormProblem>();
        void Add(string message, string field = "") => problems.Add(new FormProblem(field, message));
        // A repeated key keeps the first field that carries it, so a form with two fields sharing
        // a key still reaches the duplicate check below.
        var nextFields = next.AllFields().GroupBy(f => f.Key).ToDictionary(g => g.Key, g => g.First());

        // The key is the identity of a field, so it has to be unique.
        foreach (var dupe in next.AllFields().Select(f => f.Key).ToList().GroupBy(k => k).Where(g => g.Count() > 1))
        {
            // The problem is marked with the shared key, even though two fields carry it.
            Add($"Two fields share the key {dupe.Key}. Each field needs its own.", dupe.Key);
        }

        foreach (var f in next.AllFields())
        {
            var called = Called(f);
            // Quiz, Info and Hazard fields are exempt because they have their own text, checked
            // elsewhere or not needed.
            if (string.IsNullOrWhiteSpace(f.Label) && f.Kind is not (FormFieldKind.Quiz or FormFieldKind.FixedText or FormFieldKind.Hazard))
                Add("Every question needs a label.", f.Key);
            // A list whose choices come from elsewhere has none until the form
            // is shown, so it counts as having them.
            if (f.Kind is FormFieldKind.OneChoice or FormFieldKind.SeveralChoices && f.Options.Count == 0 && f.OptionsList == null)
                Add($"{called} needs at least one choice.", f.Key);
            if (f.Kind == FormFieldKind.Rows && f.Sub.Count == 0)
                Add($"{called} needs at least one column.", f.Key);
            if (f.Kind == FormFieldKind.Quiz)
            {
                var problem = QuizProblem(f);
                if (problem != null) Add(problem, f.Key);
            }

            // A step is checked against the fields that remain, which is why
            // the check runs against the body to be saved.
            if (f.Required is { } condition && condition != "submit" && !KnownStep(next, condition))
                Add($"{called} is needed by a step that is not on this form.", f.Key);

            if (f.When is { Field: var missingKey } && !nextFields.ContainsKey(missingKey))
                Add(Gone(called, "is shown", missingKey, published,
                    "Change when it is shown"), f.Key);

            // A Rating field with no scale fails just as one naming a scale the form
            // lacks.
            if (f.Kind is FormFieldKind.Rating
                && (f.Scale == null || !next.Scales.ContainsKey(f.Scale)))
                Add($"{called} is marked on a scale that is not on this form.", f.Key);

            // Every part must name a section still on the form. One missing section is enough to
            // fail.
            if (f.Kind == FormFieldKind.Score && f.Parts.Any(p => next.Sections.All(s => s.Key != p.Section)))
                Add($"{called} averages a section that is not on this form.", f.Key);
        }

        foreach (var (scaleName, levels) in next.Scales)
        {
            // Marks that are off do not count toward the two. A scale with one scored mark and any
            // number of off marks fails.
            if (levels.Count(l => !l.Off) < 2)
                Add($"The rating scale {scaleName} needs two scored marks or more.");
            if (levels.GroupBy(l => l.Key).Any(g => g.Count() > 1))
                Add($"Two marks on the rating scale {scaleName} share a key.");
        }

        foreach (var outcome in next.Outcomes.Where(o => o.When != null && !nextFields.ContainsKey(o.When.Field)))
        {
            Add(Gone($"The outcome {outcome.Label}", "is reached", outcome.When.Field, published,
                "Change when it is reached"));
        }

        // The fill panel only shows one, so a second could never be seen.
        if (next.AllFields().Count(f => f.Size.GetValueOrDefault() == FormTextSize.Fill && !f.Off) > 1)
            Add("Only one long answer can fill the panel.");

        foreach (var section in next.Sections.Where(s => s.Step is not null && !KnownStep(next, s.Step)))
        {
            Add($"The section {section.Title} is filled by a step that is not on this form.");
        }

        foreach (var problem in FormWeeks.Problems(next))
            Add(problem);

        foreach (var problem in HeldProblems(next))
            Add(problem);

        foreach (var problem in SurveyRules.Problems(next))
            Add(problem);

        if (published != null)
        {
            foreach (var f in published.AllFields())
            {
                // A missing field leaves now null. The system and answered checks below rely on
                // that to tell removal from change.
                nextFields.TryGetValue(f.Key, out var now);

                // A system field cannot be removed, change its kind, be taken
                // off new forms or stop being a system field. Its limits may be
                // tightened, but not loosened.
                var answered = answeredFields.Contains(f.Key);
                if (f.IsSystem)
                {
                    if (now == null)
                    {
                        Add($"{f.Label} is a system field and cannot be removed.");
                        // A removed system field has nothing left to compare, so the remaining
                        // checks on it are skipped.
                        continue;
                    }

                    if (now.Kind != f.Kind) Add($"{f.Label} is a system field. Its kind cannot change.", f.Key);
                    if (now.Off) Add($"{f.Label} is a system field and cannot be taken off new forms.", f.Key);
                    if (!now.IsSystem) Add($"{f.Label} is a system field and stays one.", f.Key);
                    if (Loosened(f.Limits, now.Limits)) Add($"{f.Label} is a system field. Its limits can be tightened, not loosened.", f.Key);
                }

                if (answered)
                {
                    if (now == null)
                    {
                        // This message carries no field key, because the field is no longer on the
                        // form to mark.
                        Add($"{f.Label} holds answers. Take it off new forms instead of deleting it.");
                    }
                    else if (now.Kind != f.Kind)
                    {
                        Add($"{f.Label} holds answers, so its kind cannot change.", f.Key);
                    }
                }

                // Choice and level checks apply only to fields that hold answers and still exist.
                // Unanswered fields may lose choices freely.
                if (now == null || !answered) continue;
                foreach (var o in f.Options.Where(o => now.Options.All(n => n.Key != o.Key)))
                    Add($"The choice {o.Label} on {f.Label} may be on filed forms. Rename it instead of removing it.", f.Key);
                foreach (var level in f.ScaleLevels.Where(l => now.ScaleLevels.All(n => n.Key != l.Key)))
                    Add($"The level {level.Name} may be on filed forms. Take it off new forms instead of removing it.", f.Key);
            }
        }

        // An outcome that forms have closed on cannot be removed, and what it
        // counts as cannot change.
        foreach (var key in usedOutcomes)
        {
            // A used outcome may be absent from the published body, so the label falls back to the
            // raw key in the message.
            var was = published?.Outcome(key);
            var now = next.Outcome(key);
            // A changed result is only reported when the published body also has the outcome. A
            // used outcome that is new to the published body can take any result.
            if (now == null)
                Add($"Forms have closed on {was?.Label ?? key}. It cannot be removed.");
            else if (was != null && now.Result != was.Result)
                Add($"Forms have closed on {now.Label}. What it counts as cannot change.");
        }

        // Messages are deduplicated by text alone, so two problems with the same words on
        // different fields keep only the first field key. A dupe-key message, for example, would
        // hide a later one worded the same.
        return problems.DistinctBy(p => p.Message).ToList();
    }

    private static string Called(FormFieldDef f) =>
        string.IsNullOrWhiteSpace(f.Label) ? "A question with no label" : f.Label;

    private static string Gone(string what, string verb, string missingKey,
        FormDefinitionBody? published, string fix)
    {
        var missing = published?.Field(missingKey)?.Label;
        return missing is { Length: > 0 }
            ? $"{what} {verb} only when {missing} is answered, and {missing} has been deleted. {fix}, or put {missing} back."
            : $"{what} {verb} only when a question that has been deleted is answered. {fix}.";
    }

    /// <summary>
    /// What is wrong with the form kept back for home hazard assessments.
    /// </summary>
    public static IEnumerable<string> HeldProblems(FormDefinitionBody next)
    {
        // On any other form, one hazard question is enough to fail, and no further hazard rules
        // are checked.
        if (!next.IsHeld)
        {
            if (next.AllFields().Any(f => f.Kind == FormFieldKind.Hazard))
                yield return "Hazard questions are asked on the home hazard assessment only.";
            yield break;
        }

        if (next.Steps.Count > 0) yield return "The home hazard assessment has no steps.";

        foreach (var f in next.AllFields())
        {
            if (f.Kind != FormFieldKind.Hazard)
            {
                // A non-hazard field gets only this message, since its hazard and skip settings
                // have no meaning here.
                yield return $"{Named(f)} is not a hazard question. The home hazard assessment asks hazard questions only.";
                continue;
            }
            // Null is accepted, along with "yes" and "no".
            if (f.HazardOn is not (null or "yes" or "no")) yield return $"{Named(f)} needs Yes, No or Never as its hazard.";

            if (f.Skips is not { } skip) continue;
            if (skip.On is not ("yes" or "no")) yield return $"{Named(f)} skips on an answer that is not Yes or No.";
            if (skip.Sections.Count == 0) yield return $"{Named(f)} skips sections, but none are ticked.";
            if (skip.Sections.Any(k => next.Sections.All(s => s.Key != k))) yield return $"{Named(f)} skips a section that is not on this form.";
        }
    }

    private static string Named(FormFieldDef f) =>
        f.Label.Length > 60 ? $"\"{f.Label[..57]}…\"" : $"\"{f.Label}\"";

    /// <summary>
    /// Whether the limits left any capped answer with more room than it had.
    /// The form master may tighten a limit, but not take it off once it is
    /// there.
    /// </summary>
    public static bool Loosened(FormLimits? was, FormLimits? now)
    {
        // A field that had no limits cannot be loosened, whatever it has now.
        if (was is null) return false;
        // A cleared limits object is treated as having every limit off, so any limit set before
        // counts as loosened.
        now ??= new FormLimits();
        // Min and Max loosen when moved outward or cleared. Earliest, Latest and NotMore loosen
        // only when cleared, so moving their values is allowed. For example, Max 10 to 12 is
        // loosened, and 10 to 8 is not.
        return was.Min != null && (now.Min == null || now.Min < was.Min)
            || was.Max != null && (now.Max == null || now.Max > was.Max)
            || was.Fewest != null && (now.Fewest == null || now.Fewest < was.Fewest)
            || was.Most != null && (now.Most == null || now.Most > was.Most)
            || was.Earliest != null && now.Earliest == null
            || was.Latest != null && now.Latest == null
            || was.NotMore != null && now.NotMore == null;
    }

    // ── Quiz cards ──────────────────────────────────────────────────────────

    // A link the learner can follow has to be a web address, not text for a
    // person to type over. An empty one shows nothing.
    private static bool IsWebAddress(string? url) =>
        url == null || (Uri.TryCreate(url, UriKind.Absolute, out var uri)
            && (uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeHttp));

    /// <summary>
    /// What is wrong with one quiz question, or null when it is one a learner
    /// can answer.
    /// </summary>
    private static string? QuizProblem(FormFieldDef f)
    {
        var q = f.Quiz;
        // The name is taken before the null check, so the fallback text covers a missing quiz.
        var called = q is { Question.Length: > 0 } ? $"The question \"{q.Question}\"" : "A quiz question";

        // Checks return at the first problem, so a quiz question reports one fault per save.
        if (q == null || string.IsNullOrWhiteSpace(q.Question)) return "Every quiz question needs its question.";
        // A question with fewer than two answers is reported before any tick is looked at.
        if (f.Options.Count < 2) return $"{called} needs two answers or more.";

        // A right answer has to be one of the answers, or a learner could
        // never choose it. The ticks are held as keys, so one left behind by
        // a choice the writer deleted is not counted.
        var right = q.Correct.Count(k => f.Option(k) != null);
        if (right == 0) return $"{called} needs a right answer ticked.";
        // The count holds only ticks on choices that still exist. Three ticks with one on a
        // deleted choice count as 2.
        if (!q.Several && right > 1) return $"{called} is One is right, but has {right} ticked.";
        if (!IsWebAddress(q.LinkUrl) || !IsWebAddress(q.VideoUrl))
            return $"{called} has a link that is not a web address (https://…).";

        return null;
    }
}
