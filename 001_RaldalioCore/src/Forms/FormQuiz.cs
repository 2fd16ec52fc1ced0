using System.Globalization;

namespace Raldalio.Core.Forms;

/// <summary>
/// The correct answers live on the quiz field itself; the score is taken
/// against them and the pass mark applied.
/// </summary>
public static partial class FormQuiz
{
    public const string Picked = "picked";

    /// <summary>
    /// Switched-off questions are left out of scoring, done checks and retakes.
    /// </summary>
    public static IReadOnlyList<FormFieldDef> Questions(FormDefinitionBody body) =>
        body.AllFields().Where(f => f.Kind == FormFieldKind.Quiz && f.Quiz is not null && !f.Off).ToList();

    public static bool IsQuiz(FormDefinitionBody body) => Questions(body).Count > 0;

    /// <summary>
    /// A question is done when it was answered right, or answered wrong and
    /// the wrong answer has been acknowledged.
    /// </summary>
    public static bool Passed(FormFieldDef q, FormValue? v) =>
        v is { Keys.Count: > 0 } && (IsRight(q, v.Keys) || v.Flag == true);

    /// <summary>Right when the picks are exactly the question's correct answers, in any order.</summary>
    public static bool IsRight(FormFieldDef q, IEnumerable<string>? keys) =>
        q.Quiz is { Correct.Count: > 0 } quiz && (keys ?? []).ToHashSet(StringComparer.Ordinal).SetEquals(quiz.Correct);

    public static int WrongTries(FormValue? v) => v?.Rows.Count ?? 0;

    public static bool RightFirstTime(FormFieldDef q, FormValue? v) =>
        v is not null && WrongTries(v) == 0 && IsRight(q, v.Keys);

    /// <summary>
    /// Records what was picked, always the whole set. Each wrong pick is also
    /// kept as a row.
    /// </summary>
    public static FormValue Mark(FormFieldDef q, FormValue? v, IReadOnlyCollection<string> keys)
    {
        var rows = v?.Rows.ToList() ?? [];

        // A right pick drops any earlier flag and date, keeping only the wrong-try rows.
        if (IsRight(q, keys)) return new FormValue { Keys = [.. keys], Rows = rows };

        // Every wrong pick adds a row, so WrongTries counts them and a later right answer reports
        // its attempt number.
        rows.Add(new Dictionary<string, FormValue> { [Picked] = new() { Keys = [.. keys] } });

        // With a retry the answer is cleared for another go; without one the
        // wrong pick stands as the answer.
        return q.Quiz!.RetryWhenWrong ? new FormValue { Rows = rows } : new FormValue { Keys = [.. keys], Rows = rows };
    }

    /// <summary>
    /// The tick, with the moment kept like every other - a date and a time,
    /// never a timestamp.
    /// </summary>
    public static FormValue Acknowledge(FormValue v, DateTime at) =>
        v with { Flag = true, Date = at.Date, Time = at.ToString("HH:mm") };

    public sealed record Score(int RightFirst, int Total, int Percent, int PassMark, bool Done)
    {
        public bool Passed => Percent >= PassMark;
        public string Line => $"{RightFirst} of {Total} · {Percent}%";
    }

    public static Score ScoreOf(FormDefinitionBody body, IReadOnlyDictionary<string, FormValue> answers)
    {
        var qs = Questions(body);
        // Only first-try right answers count towards the score; a later right answer still leaves
        // the question done but earns nothing.
        var right = qs.Count(q => RightFirstTime(q, answers.GetValueOrDefault(q.Key)));
        // Rounded half away from zero, so 1 right of 8 (12.5) shows 13%; an empty quiz scores 0
        // rather than dividing by zero.
        var pct = qs.Count == 0 ? 0 : (int)Math.Round(100.0 * right / qs.Count, MidpointRounding.AwayFromZero);

        return new Score(right, qs.Count, pct, body.Quiz?.PassMark ?? 0,
            qs.All(q => Passed(q, answers.GetValueOrDefault(q.Key))));
    }

    /// <summary>A failed set may be taken again while attempts remain.</summary>
    public static bool MayTakeAgain(FormDefinitionBody body, IReadOnlyDictionary<string, FormValue> answers, int attemptsSoFar)
    {
        var s = ScoreOf(body, answers);
        var allowed = body.Quiz?.Attempts ?? 0;
        // Zero or no attempts setting means unlimited retakes. With 3 allowed, a retake is offered
        // after the first and second attempts (0+1<3, 1+1<3) but not the third.
        return s.Done && !s.Passed && (allowed <= 0 || attemptsSoFar + 1 < allowed);
    }

    /// <summary>
    /// Removes the correct answers from a body before it goes to the reader.
    /// </summary>
    public static FormDefinitionBody WithoutAnswers(FormDefinitionBody body) =>
        IsQuiz(body) ? body with
        {
            Sections = body.Sections.Select(s => s with
            {
                Fields = s.Fields.Select(f => f.Quiz is { } q ? f with { Quiz = q with { Correct = [] } } : f).ToList()
            }).ToList()
        } : body;

    public static string Status(FormFieldDef q, FormValue? v)
    {
        // An answer cleared for retry has rows but no keys, so it reads as not answered.
        if (v is null || v.Keys.Count == 0) return "Not answered";
        // Attempt number is wrong tries plus one, so two earlier wrong picks read "Right on
        // attempt 3".
        if (IsRight(q, v.Keys)) return WrongTries(v) == 0 ? "Right first time" : $"Right on attempt {WrongTries(v) + 1}";
        if (v.Flag != true) return "Wrong · not yet acknowledged";
        return $"Wrong · read and acknowledged {v.Date?.ToString("d MMM yy", CultureInfo.InvariantCulture)}" +
               (v.Time != null ? $", {v.Time}" : "");
    }

    /// <summary>Letter and wording of each pick, for prose.</summary>
    public static string Words(FormFieldDef q, IEnumerable<string> keys) =>
        string.Join("; ", keys.Select(k =>
        {
            // Letters follow option order, so the third option is C; a key no longer among the
            // options is shown as the key itself.
            var i = q.Options.FindIndex(o => o.Key == k);
            return i >= 0 ? $"{(char)('A' + i)} · {q.Options[i].Label}" : k;
        }));
}
