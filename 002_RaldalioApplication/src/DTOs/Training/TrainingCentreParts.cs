namespace Raldalio.Application.DTOs.Training;

/// <summary>One session a course is given in.</summary>
public sealed class TrainingDoseDto
{
    /// <summary>True when every learner on the course must attend it.</summary>
    public bool IsCompulsory { get; set; }
}

/// <summary>A course with people on it, and what is left to do for them.</summary>
public sealed class TrainingVacancyDto
{
    /// <summary>Null when the course is not on the register.</summary>
    public int? CourseId { get; set; }
    public string CourseName { get; set; } = string.Empty;

    /// <summary>The people on the course.</summary>
    public List<int> People { get; set; } = [];

    /// <summary>Learners who finished an older version and need topping up.</summary>
    public int TopUps { get; set; }

    /// <summary>Learners who still have compulsory sessions to attend.</summary>
    public int ToBeDone { get; set; }

    /// <summary>Learners part-way through.</summary>
    public int InProgress { get; set; }

    /// <summary>Learners who have not made a start.</summary>
    public int StillToStart { get; set; }

    /// <summary>Sessions with no date yet.</summary>
    public int EmptyDoses { get; set; }

    /// <summary>True when a new session must be put on for its learners.</summary>
    public bool NeedsCourse { get; set; }

    /// <summary>True when its learners need another trainer.</summary>
    public bool NeedsTrainer { get; set; }

    /// <summary>What the service says of the course when it has no compulsory session.</summary>
    public string? Message { get; set; }
}

/// <summary>A course being given in sessions.</summary>
public sealed class TrainingScheduledDto
{
    public string CourseName { get; set; } = string.Empty;
    public int Learners { get; set; }
    public int Doses { get; set; }
    public int DosesStillToHappen { get; set; }
}

/// <summary>An open course team: its places, trainer and sessions.</summary>
public sealed class TrainingTeamDto
{
    public string Name { get; set; } = string.Empty;
    public string CourseName { get; set; } = string.Empty;
    public int People { get; set; }
    public string? Trainer { get; set; }

    /// <summary>Places left; null when the team has no limit of its own.</summary>
    public int? Left { get; set; }
    public int? Limit { get; set; }
    public List<TrainingSessionDto> Sessions { get; set; } = [];
}

/// <summary>One session of a course team.</summary>
public sealed class TrainingSessionDto
{
    /// <summary>0 when the session has no capacity set.</summary>
    public int MaxAttendees { get; set; }
    public int Attendees { get; set; }

    /// <summary>Places left; null when the session has no capacity set.</summary>
    public int? Left { get; set; }
}

/// <summary>How far an induction of modules has come.</summary>
public sealed class TrainingInductionDto
{
    public int Completed { get; set; }
    public int TotalModules { get; set; }

    /// <summary>Null when the induction runs as set.</summary>
    public TrainingOverride? Override { get; set; }
}

/// <summary>How an induction is held other than as set.</summary>
public enum TrainingOverride
{
    Paused,
}

/// <summary>The review of one induction module.</summary>
public sealed class ComponentReview
{
    public int ModuleNumber { get; set; }
    public string Title { get; set; } = string.Empty;
    public ReviewStatus Status { get; set; }

    /// <summary>Where a module's review stands; Passed and what follows it count as passed.</summary>
    public enum ReviewStatus
    {
        ToDo,
        WaitingForReview,
        Failed,
        Passed,
        PlacementVerification,
    }
}
