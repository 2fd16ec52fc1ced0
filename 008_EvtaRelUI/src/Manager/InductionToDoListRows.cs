using Raldalio.Application.DTOs.Manager;
using Raldalio.Client.Funding;

namespace EvtaRel.UI.Manager;

/// The to-do list rows for a staff induction, one to a stage.
public static class InductionToDoListRows
{
    /// <summary>
    /// Same text as the prefix From writes into every row key.
    /// </summary>
    public const string Kind = "induction";

    public const string Induction = "Induction";
    public const string InductionCheck = "Induction check";
    public const string InductionReview = "Induction review";
    public const string Tile = "Inductions";

    /// <summary>
    /// Picks out plain Induction rows whose key ends in the waiting or done turn, where Why tells
    /// the reader there is nothing to do or that the induction is complete.
    /// </summary>
    public static bool Follows(ToDoListRow row) =>
        row.What == Induction &&
        (row.Key.EndsWith(":waiting") || row.Key.EndsWith(":done"));

    /// `induction:{id}:{record}:{turn}` - one row to a stage.
    public static ToDoListRow From(ManagerToDoListRowDto dto, DateTime today, int age)
    {
        // These turns mark the reader's own induction, so Client shows "You" and Who falls back
        // from the form sender to the submitter to "Raldalio". The check and review turns show the
        // client's name in both places instead.
        bool stampedAsMine = dto.InductionTurn is "answer" or "returned" or "asked" or "waiting" or "done";
        // A waiting or done row is never urgent, even when InductionOverdue is set.
        var late = dto.InductionOverdue && dto.InductionTurn is not ("waiting" or "done");
        // Week 2 of 6 gives "Week 2 of 6", and a week of zero or less gives "Induction". A
        // non-empty week name is then appended as " · name".
        var week = dto.InductionWeek > 0
            ? $"Week {dto.InductionWeek} of {dto.InductionWeeks}"
            : Induction;

        var what = dto.InductionTurn switch
        {
            "check" => InductionCheck,
            "review" => InductionReview,
            _ => Induction,
        };

        return new ToDoListRow(
            Key: $"induction:{dto.InductionId}:{dto.InductionRecordId}:{dto.InductionTurn}", What: what, ClientId: dto.ClientId,
            Client: stampedAsMine ? "You" : dto.ClientName,
            Team: dto.PrimaryTeamName ?? string.Empty, TeamIds: dto.TeamIds,
            Record: dto.InductionWeekName is { Length: > 0 } name ? $"{week} · {name}" : week, RecordSub: Sub(dto),
            Who: stampedAsMine ? dto.FormFrom ?? dto.SubmittedByName ?? "Raldalio" : dto.ClientName,
            Since: dto.SubmittedOn, SinceLabel: FundingText.Stamp(dto.SubmittedOn), Why: Why(dto),
            AgeDays: age, AgeLabel: ToDoListRows.AgeLabel(age, late),
            Urgent: late,
            // A row with a record opens its form; one without opens the person's HR tab.
            Route: dto.InductionRecordId is { } form
                ? $"/forms?form={form}"
                : $"/people/{dto.ClientId}?tab=hr",
            AboutKind: "Staff");
    }

    /// The row's second line for the induction's current turn.
    public static string Sub(ManagerToDoListRowDto dto)
    {
        // The four action turns show a due date, worded by InductionOverdue. Without a due date
        // they break out to "Waiting on you".
        switch (dto.InductionTurn)
        {
            case "answer":
            case "review":
            case "returned":
            case "check":
                if (dto.InductionDueOn is { } due)
                    return dto.InductionOverdue
                        ? "Overdue since " + FundingText.Day(due)
                        : "Due " + FundingText.Day(due);
                break;

            case "asked":
                // The text is in `FormNote`, which `Why` reads.
                return "A question for you";

            // Prefers who the induction is with, then the date it opens.
            case "waiting":
                if (dto.InductionWaitingOn is { } waitingOn)
                    return "With " + waitingOn;
                if (dto.InductionDueOn is { } opens)
                    return "Opens " + FundingText.Day(opens);
                break;

            case "done":
                return "Complete";
        }

        // Reached by action turns with no due date, a waiting turn with neither field, or any
        // unknown turn.
        return "Waiting on you";
    }

    /// What the row asks of its reader at the induction's current turn.
    public static string Why(ManagerToDoListRowDto dto) => dto.InductionTurn switch
    {
        "asked" => dto.FormNote is { Length: > 0 } note ? $"“{note}”"
            : (dto.FormFrom ?? "Somebody") + " asked you a question about it. Reply under it; nothing else reopens.",
        "returned" => dto.FormNote is { Length: > 0 } note ? $"“{note}”"
            : "Sent back to you. Change your answers and submit the week again.",
        "answer" => "Answer the week's questions and read its policies, then submit the week.",
        "waiting" => dto.InductionWaitingOn is null
            ? "Nothing for you to do until the next week opens."
            : "Nothing for you to do. It comes back here when it is yours.",
        "done" => dto.FormNote is { Length: > 0 } note ? $"Your induction is complete: {note}."
            : "Your induction is complete.",
        "check" => $"{dto.ClientName} submitted the week. Rate what you saw on shift and write your evidence note.",
        "review" => "The week is ready for your review. Rate your activities, then write what was reviewed and the limits.",
        _ => "Waiting on you",
    };

    /// <summary>
    /// The three titles From can give a row.
    /// </summary>
    public static readonly string[] Whats = [Induction, InductionCheck, InductionReview];
}
