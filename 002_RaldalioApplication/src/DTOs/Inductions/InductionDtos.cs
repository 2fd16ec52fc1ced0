namespace Raldalio.Application.DTOs.Inductions;

/// <summary>
/// One induction in full, with its weeks in the order they fall due.
/// </summary>
public sealed class InductionDto
{
    public int Id { get; set; }
    public DateTime StartsOn { get; set; }
    public int ManagerId { get; set; }
    public string ManagerName { get; set; } = "";
    /// <summary>
    /// Lists start empty rather than null, so callers can enumerate them without a null check.
    /// </summary>
    public List<InductionNamedPersonDto> Named { get; set; } = [];
    public string? StartWords { get; set; }
    public List<InductionWeekDto> Weeks { get; set; } = [];

    public List<InductionAreaDto> Areas { get; set; } = [];

    /// <summary>
    /// These four are nullable, so a blank value stays distinct from an empty string or a default
    /// date.
    /// </summary>
    public DateTime? CompletedAt { get; set; }
    public string? Outcome { get; set; }
    public DateTime? StoppedAt { get; set; }
    public string? StopReason { get; set; }

    /// <summary>Whether the current user may change this induction.</summary>
    public bool CanManage { get; set; }

    /// <summary>How many follow-ups on this induction are still open.</summary>
    public int OpenFollowUps { get; set; }
}

/// <summary>
/// Record equality compares the Weeks list by reference, so two areas with the same names but
/// separate lists are not equal.
/// </summary>
public sealed record InductionAreaDto(string Name, List<string> Weeks);

public sealed record InductionNamedPersonDto(string Role, string Label, int UserId, string Name);

/// <summary>
/// This record has settable properties, so a week can be changed after it is built, which also
/// changes its value-equality result.
/// </summary>
public sealed record InductionWeekDto
{
    public string Key { get; set; } = "";
    public int Number { get; set; }
    public string Name { get; set; } = "";
    public DateTime OpensOn { get; set; }
    public DateTime DueOn { get; set; }
    public int? FormRecordId { get; set; }

    /// <summary>completed | current | later in relation to this person's timetable.</summary>
    public string State { get; set; } = "later";

    /// <summary>What Core says about where it is up to: done | working | waiting-on-worker | waiting-on-named-reviewer.</summary>
    public string? Step { get; set; }

    public string? WaitingOn { get; set; }
    public bool Overdue { get; set; }
    public string? Outcome { get; set; }
}

/// <summary>What the start screen needs to lay out the setup table sensibly.</summary>
public sealed class InductionStartOptionsDto
{
    public List<string> WeekNames { get; set; } = [];
    public DateTime SuggestedStart { get; set; }
    /// <summary>
    /// Defaults to seven days, so weeks are spaced a week apart unless the caller sets another gap.
    /// </summary>
    public int EveryDays { get; set; } = 7;

    /// <summary>People the host names in the form - who holds each pass and who runs the plan.</summary>
    public List<InductionNamedOptionDto> Named { get; set; } = [];
    public string? PeopleNote { get; set; }

    /// <summary>The multiple-choice questions the host asks, with their options.</summary>
    public List<InductionChoiceDto> Choices { get; set; } = [];

    /// <summary>People the current user is allowed to start an induction for.</summary>
    public List<InductionCandidateDto> People { get; set; } = [];
}

public sealed record InductionNamedOptionDto(string Key, string Label, string Help);

/// <summary>One question the host asks, with the options it offers.</summary>
public sealed record InductionChoiceDto(string Key, string Label, string Help, bool Several, List<InductionOptionDto> Options);

public sealed record InductionOptionDto(string Key, string Label);
