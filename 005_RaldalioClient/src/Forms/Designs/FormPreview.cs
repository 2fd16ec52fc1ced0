namespace Raldalio.Client.Forms.Designs;

using Raldalio.Application.DTOs.Forms;
using Raldalio.Core.Forms;

/// <summary>
/// Fills a form in as though someone were doing it, so the design can be tried before it is published: the
/// questions as they will be asked, the rules and the offered answers, without saving anything.
///
/// The rules are the same object the server applies and the widget uses. The author is who the filer options
/// ask about, because there is nobody else to answer.
/// </summary>
public sealed class FormPreview
{
    /// <summary>Who the filer options are about. "_author" is the author; any other value is a step key.</summary>
    public string As { get; set; } = "_author";

    /// <summary>The answers so far, by key.</summary>
    public Dictionary<string, FormValue> Answers { get; } = new();

    /// <summary>
    /// The lists are filled into the body once, here; later changes to the lists do not reach this
    /// preview.
    /// </summary>
    public FormPreview(FormDefinitionBody body, IReadOnlyDictionary<string, List<FormOptionDef>> lists) =>
        Body = FormRules.FillLists(body, lists);

    public FormDefinitionBody Body { get; }

    /// <summary>True when the design has a field that is on, so there is something to preview.</summary>
    public static bool Offered(FormDefinitionBody body) =>
        !body.IsHeld && body.AllFields().Any(f => !f.Off);

    /// <summary>The step being written as, or none when the author is who is meant.</summary>
    public string? WriteStep => As == "_author" ? null : As;

    public void Set(string key, FormValue? value)
    {
        // An empty value removes the key rather than storing it, so Answers holds only real
        // answers.
        if (value is null || value.IsEmpty)
        {
            Answers.Remove(key);
        }
        else
        {
            Answers[key] = value;
        }
    }

    /// <summary>Who can be asked for, for the person being written as. The author always, then each step kept.</summary>
    public static IReadOnlyList<(string Key, string Label)> AsOptions(FormDefinitionBody body)
    {
        // The author's label follows who the form starts with; any other start shows "The author".
        var author = body.Settings.Start switch
        {
            FormStart.Staff => "The staff member it is sent to",
            FormStart.Candidate or FormStart.Client => "The person it is sent to",
            _ => "The author",
        };
        // System steps are never offered to write as; the author always comes first, under the
        // "_author" key that WriteStep reads as none.
        return body.Steps.Where(s => !s.System).Select(s => (s.Key, s.Name))
            .Prepend(("_author", author)).ToList();
    }

    /// <summary>The quiz as it stands, counting the answer being considered as settled: the questions that stand, the
    /// line the form will be done with, and the attempts there have been. Null for a form that is not a quiz.</summary>
    public FormQuizStateDto? Quiz
    {
        get
        {
            if (!FormQuiz.IsQuiz(Body))
            {
                return null;
            }
            var score = FormQuiz.ScoreOf(Body, Answers);
            // Earlier attempts are placeholders numbered from 1, one for each time TakeAgain has
            // run; the current one comes last and counts as passed only when done and passed.
            var earlier = Enumerable.Range(1, _earlier).Select(n => new FormQuizAttemptDto(n, DateTime.MinValue, "", false, 0, false)).ToList();
            var attempts = earlier.Append(new FormQuizAttemptDto(_earlier + 1, DateTime.MinValue, score.Line, score.Done && score.Passed, 0, true)).ToList();
            // A design being written has no one to be "earlier" for, no clock to say whether they may take it again, and
            // nothing earned yet, so the preview defaults each of those rather than guessing.
            return FormQuizStateDto.Of(Body, Answers, _earlier, attempts, null);
        }
    }

    private int _earlier;

    /// <summary>Marks a question the way the runner marks it as it is answered.</summary>
    public void Check(string key, IReadOnlyCollection<string> keys)
    {
        var q = FormQuiz.Questions(Body).FirstOrDefault(a => a.Key == key);
        if (q is null)
        {
            return;
        }
        Answers.TryGetValue(key, out var given);
        // A question already passed is not marked again, so later choices cannot change a passing
        // answer.
        if (FormQuiz.Passed(q, given))
        {
            return;
        }
        // Keys naming no option of the question are dropped and duplicates removed; unless the
        // question allows several, only the first stays. With nothing left, the answer is
        // unchanged.
        var chosen = keys.Where(k => q.Option(k) is not null).Distinct().Take(q.Quiz.Several ? int.MaxValue : 1).ToList();
        if (chosen.Count != 0)
        {
            Answers[key] = FormQuiz.Mark(q, given, chosen);
        }
    }

    /// <summary>Marks it read, where a question is to be read rather than answered.</summary>
    public void Acknowledge(string key, DateTime at)
    {
        // A question is marked read only once it holds a chosen key; with no answer or no keys
        // this does nothing.
        if (Answers.TryGetValue(key, out var given) && given.Keys.Count > 0)
        {
            Answers[key] = FormQuiz.Acknowledge(given, at);
        }
    }

    /// <summary>Starts the quiz again the way the runner does: the earlier answers cleared from the questions that
    /// stand, and the earlier result kept in the attempts there have been.</summary>
    public void TakeAgain()
    {
        // Starting again is allowed only when the quiz state says so; a form that is not a quiz
        // has no state and is left alone.
        if (Quiz is not { MayTakeAgain: true })
        {
            return;
        }
        // Only quiz questions are cleared; other answers stay, and the attempt count grows so the
        // cleared result is kept as an earlier attempt.
        foreach (var q in FormQuiz.Questions(Body))
        {
            Answers.Remove(q.Key);
        }
        _earlier++;
    }
}

/// <summary>
/// The words the confirmation asks: a published design goes out to a tier and everyone below it, so a widest
/// tier is also the stand-alone form's public page. Held, because the desktop and the mobile panel both ask.
/// </summary>
public static class FormReachWords
{
    public const string Title = "This design reaches a lot of people";
    public const string Intro = "A tier means that tier and every tier above it, and the widest tier is every staff member with a login. Check these are meant:";
    public const string Confirm = "Publish anyway";
    public const string Cancel = "Back to the design";

    /// <summary>
    /// People is written with group separators and no decimals, as 12,345.
    /// </summary>
    public static string Line(FormReachDto r) => $"{r.Where} {r.Who}: {r.People:N0} people.";
}
