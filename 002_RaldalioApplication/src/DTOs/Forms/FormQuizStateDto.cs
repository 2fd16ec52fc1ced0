/*
 * Builds the quiz view for a form from its definition and stored answers. Scoring and retake rules
 * come from FormQuiz, and each quiz question is projected into a per-question record. Attempt
 * history and the due date are supplied by the caller and assigned as given.
 */
using Raldalio.Core.Forms;

namespace Raldalio.Application.DTOs.Forms;

public sealed record FormQuizStateDto
{
    public int PassMark { get; init; }
    public int RightFirst { get; init; }
    public int Total { get; init; }
    public int Percent { get; init; }
    public bool Done { get; init; }
    public bool Passed { get; init; }
    public bool MayTakeAgain { get; init; }
    /// <summary>
    /// Set to 0 when the form has no quiz.
    /// </summary>
    public int AttemptsAllowed { get; init; }
    public DateTime? DueBy { get; init; }
    /// <summary>
    /// Null unless the quiz sets DueDays above zero.
    /// </summary>
    public int? DueDays { get; init; }
    public List<FormQuizAttemptDto> Attempts { get; init; } = [];
    public List<FormQuizQuestionDto> Questions { get; init; } = [];

    public static FormQuizStateDto Of(FormDefinitionBody body,
                                      IReadOnlyDictionary<string, FormValue> answers,
                                      int earlier,
                                      List<FormQuizAttemptDto> attempts,
                                      DateTime? dueBy)
    {
        // The score is computed once, and six fields are copied from it.
        var score = FormQuiz.ScoreOf(body, answers);
        return new FormQuizStateDto
        {
            PassMark = score.PassMark,
            RightFirst = score.RightFirst,
            Total = score.Total,
            Percent = score.Percent,
            Done = score.Done,
            Passed = score.Passed,
            MayTakeAgain = FormQuiz.MayTakeAgain(body, answers, earlier),
            AttemptsAllowed = body.Quiz?.Attempts ?? 0,
            DueDays = body.Quiz is { DueDays: > 0 } q ? q.DueDays : null,
            DueBy = dueBy,
            Attempts = attempts,
            Questions = FormQuiz.Questions(body).Select(f =>
            {
                // A stays null for an unanswered question, so the lines below yield empty lists
                // and false flags.
                answers.TryGetValue(f.Key, out var a);
                var passed = FormQuiz.Passed(f, a);
                // Correct is shown when the question passed, or when it was answered and
                // RetryWhenWrong is off. A wrong answer with retry on gives null. Wrong holds each
                // row's "picked" keys, or an empty list for a row without them.
                return new FormQuizQuestionDto(
                    Key: f.Key,
                    Passed: passed,
                    Right: a is not null && FormQuiz.IsRight(f, a.Keys),
                    Answer: a?.Keys ?? [],
                    Wrong: a?.Rows.Select(row => row.TryGetValue("picked", out var p)
                        ? p.Keys : new List<string>()).ToList() ?? [],
                    Correct: passed || (a is { Keys.Count: > 0 } && !f.Quiz.RetryWhenWrong)
                        ? f.Quiz.Correct : null,
                    Status: FormQuiz.Status(f, a),
                    WaitingOnAcknowledgement: a is { Keys.Count: > 0 } && !passed
                );
            }).ToList()
        };
    }
}

/// <summary>
/// One entry per question from FormQuiz.Questions, in that order.
/// </summary>
public sealed record FormQuizQuestionDto(
    string Key,
    bool Passed,
    bool Right,
    List<string> Answer,
    List<List<string>> Wrong,
    List<string> Correct,
    string Status,
    bool WaitingOnAcknowledgement);

public sealed record FormQuizAttemptDto(
    int Number,
    DateTime At,
    string Score,
    bool Passed,
    int Version,
    bool Current);

public sealed record FormQuizCheckRequest(List<string> Keys);
