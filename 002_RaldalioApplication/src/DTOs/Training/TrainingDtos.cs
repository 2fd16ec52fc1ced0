namespace Raldalio.Application.DTOs.Training;

/// <summary>What the person looking at the page is allowed to do with it.</summary>
public sealed class TrainingViewerDto
{
    /// <summary>True when they may correct someone else's record.</summary>
    public bool CanChange { get; set; }

    /// <summary>True when a record may be removed outright rather than corrected.</summary>
    public bool CanDelete { get; set; }

    /// <summary>True when they may add a course to the register from the record form.</summary>
    public bool CanAddCourse { get; set; }
}

/// <summary>One course on the register.</summary>
public sealed class TrainingCourseDto
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Provider { get; set; } = string.Empty;
    public TrainingType? Type { get; set; }
    /// <summary>
    /// Null when the course has no level.
    /// </summary>
    public int? Level { get; set; }
    /// <summary>
    /// Null when the course does not lapse; records on it then carry no expiry date.
    /// </summary>
    public int? ValidMonths { get; set; }
    public bool WithClient { get; set; }
    public bool IsActive { get; set; } = true;

    /// <summary>The positions this course is required of.</summary>
    public List<int> RequiredForPositionIds { get; set; } = [];

    /// <summary>How many records name the course.</summary>
    public int RecordCount { get; set; }

    /// <summary>How many records on the course are finished.</summary>
    public int Completed { get; set; }

    /// <summary>How many are not.</summary>
    public int InProgress { get; set; }

    /// <summary>The sessions the course is given in.</summary>
    public List<TrainingDoseDto> Doses { get; set; } = [];
}

/// <summary>One training record as the page draws it.</summary>
public sealed class TrainingRecordDto
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public string PersonName { get; set; } = string.Empty;
    public string Initials { get; set; } = string.Empty;
    public string? Position { get; set; }
    public string? TeamName { get; set; }
    public string? LeaderName { get; set; }
    public List<int> TeamIds { get; set; } = [];
    /// <summary>
    /// Null when the record names no course on the register.
    /// </summary>
    public int? CourseId { get; set; }
    public string CourseName { get; set; } = string.Empty;
    public string Provider { get; set; } = string.Empty;
    public TrainingType? Type { get; set; }
    public int? Level { get; set; }
    /// <summary>What the record is: training on the course list, shown on the person's card.</summary>
    public TrainingRecordCategory Category { get; set; }

    /// <summary>
    /// Stage is not nullable, so every record carries one, even when its dates are blank.
    /// </summary>
    public TrainingStage Stage { get; set; }
    public DateTime? StartedOn { get; set; }
    public DateTime? FinishedOn { get; set; }

    /// <summary>Blank when the course does not lapse.</summary>
    public DateTime? ExpiresOn { get; set; }
    /// <summary>
    /// Id and name come in pairs; both are null until a certificate is attached.
    /// </summary>
    public Guid? CertificateId { get; set; }
    public string? CertificateName { get; set; }
    /// <summary>
    /// Null when the record names no client.
    /// </summary>
    public int? ClientId { get; set; }
    public string? ClientName { get; set; }
}

/// <summary>
/// A client a record can name, keyed by the client's user id.
/// </summary>
public sealed class TrainingClientDto
{
    public int UserId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? TeamName { get; set; }
}

/// <summary>A person the form may record, with what the register needs to say who they are.</summary>
public sealed class TrainingPersonDto
{
    public int UserId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? LegalName { get; set; }
    public string Initials { get; set; } = string.Empty;
    public string? Position { get; set; }
    public string? TeamName { get; set; }
    public string? LeaderName { get; set; }
    public List<int> TeamIds { get; set; } = [];

    /// <summary>The sector level the person is placed at; null when they are not placed.</summary>
    public int? Level { get; set; }
}

/// <summary>Everything the manage-training page needs in one answer.</summary>
public sealed class TrainingCentreDto
{
    public TrainingViewerDto Viewer { get; set; } = new();
    public List<TrainingRecordDto> Records { get; set; } = [];
    public List<TrainingCourseDto> Courses { get; set; } = [];
    public List<TrainingPersonDto> People { get; set; } = [];
    public List<TrainingClientDto> Clients { get; set; } = [];

    /// <summary>
    /// Count of tidy-up jobs still pending, shown with TidyLine.
    /// </summary>
    public int TidyJobsLeft { get; set; }

    public string? TidyLine { get; set; }

    /// <summary>Courses with people on them and places still to fill, and how far each has come.</summary>
    public List<TrainingVacancyDto> Vacancies { get; set; } = [];

    /// <summary>Courses being given in sessions, and how many sessions are still to happen.</summary>
    public List<TrainingScheduledDto> Scheduled { get; set; } = [];

    /// <summary>How many courses have people part-way through them.</summary>
    public int CoursesUnderWay { get; set; }

    /// <summary>How many learners need another trainer or course to go on.</summary>
    public int PeopleNeedingAnotherTrainer { get; set; }

    /// <summary>The open course teams and their sessions.</summary>
    public List<TrainingTeamDto> Teams { get; set; } = [];

    /// <summary>How many people wait for a place in a course team.</summary>
    public int WaitingInTeams { get; set; }

    /// <summary>The viewer's own induction; null when none is assigned.</summary>
    public TrainingInductionDto? MyInduction { get; set; }

    /// <summary>Why the viewer's induction cannot go on, when something holds it back.</summary>
    public string? MyInductionProblem { get; set; }

    /// <summary>The reviews of the viewer's induction modules, in module order.</summary>
    public List<ComponentReview> ModuleReviews { get; set; } = [];
}

/// <summary>One person's training, for the page that shows it.</summary>
public sealed class TrainingPersonCardDto
{
    /// <summary>True when it is the viewer's own record.</summary>
    public bool IsOwn { get; set; }
    public TrainingViewerDto Viewer { get; set; } = new();
    public List<TrainingRecordDto> Records { get; set; } = [];
    public List<TrainingCourseDto> Courses { get; set; } = [];
    public List<TrainingClientDto> Clients { get; set; } = [];
}

/// <summary>What runs through the record form: the course given and who it was given to.</summary>
public sealed class RecordTrainingRequest
{
    /// <summary>One or more people.</summary>
    public List<int> UserIds { get; set; } = [];

    /// <summary>An existing course, or 0 to record a new one with <see cref="NewCourse"/>.</summary>
    public int CourseId { get; set; }

    /// <summary>A course to record on the register in the same step.</summary>
    public SaveTrainingCourseRequest? NewCourse { get; set; }

    /// <summary>True when the person has already done it.</summary>
    public bool Finished { get; set; }

    /// <summary>
    /// The start date, or the finish date when Finished is true.
    /// </summary>
    public DateTime Date { get; set; }

    /// <summary>A client per person, keyed by the person's id.</summary>
    public Dictionary<int, int> ClientIds { get; set; } = new();
}

/// <summary>What runs through the finish form.</summary>
public sealed class FinishTrainingRequest
{
    public DateTime FinishedOn { get; set; }
}

/// <summary>The terms a record is corrected with.</summary>
public sealed class CorrectTrainingRequest
{
    /// <summary>
    /// Null fields are left as they stand on the record.
    /// </summary>
    public int? CourseId { get; set; }
    public DateTime? StartedOn { get; set; }
    public DateTime? FinishedOn { get; set; }
}

/// <summary>What runs through the certificate form.</summary>
public sealed class AttachTrainingCertificateRequest
{
    /// <summary>
    /// A Guid, matching the CertificateId on the record.
    /// </summary>
    public Guid DocumentId { get; set; }

    /// <summary>
    /// Null leaves the record's finish date unchanged.
    /// </summary>
    public DateTime? FinishedOn { get; set; }

    /// <summary>The body that issued the certificate.</summary>
    public string? Issuer { get; set; }

    public string? Nsn { get; set; }

    /// <summary>
    /// True when the certificate covers only part of the course.
    /// </summary>
    public bool PartOnly { get; set; }

    /// <summary>What was set by hand rather than read, for the record's verification history.</summary>
    public List<string> Changes { get; set; } = [];

    /// <summary>
    /// True when a hand-picked course already stood on the person's file, so the certificate goes
    /// on that record; null when the course was not picked by hand.
    /// </summary>
    public bool? Duplicate { get; set; }
}

/// <summary>A named file to be read as a certificate.</summary>
public sealed class ReadTrainingCertificateRequest
{
    public string FileName { get; set; } = "";
    public string ContentType { get; set; } = "";
    /// <summary>
    /// Empty by default, so a request with no file still has a non-null array.
    /// </summary>
    public byte[] Data { get; set; } = [];
}

/// <summary>What a training record is.</summary>
public enum TrainingRecordCategory
{
    Training,
}
