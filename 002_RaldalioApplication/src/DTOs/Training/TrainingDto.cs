namespace Raldalio.Application.DTOs.Training;

/// <summary>
/// What a staff member gets back from filing one certificate's paper.
/// </summary>
public sealed class TrainingWriteResultDto
{
    /// <summary>True when the certificate was filed.</summary>
    public bool Ok { get; set; }

    /// <summary>
    /// What went wrong, in the sector's words and to the visitor - not a
    /// stack trace. Null when <see cref="Ok"/> is true.
    /// </summary>
    public string? Problem { get; set; }

    /// <summary>The id of what was made, where there is one.</summary>
    public int? Id { get; set; }

    /// <summary>A success, with the id where there is one.</summary>
    public static TrainingWriteResultDto Done(int? id = null)
    {
        // Records keeps its empty-list initialiser here and is never filled by this factory, so a
        // caller that wants the per-person rows listed has to add them to Records after calling
        // Done. Problem stays null, which keeps the rule that it is null whenever Ok is true.
        // Leaving id out gives a success with a null Id, for a filing that made no single row
        // worth naming.
        return new TrainingWriteResultDto { Ok = true, Id = id };
    }

    /// <summary>
    /// A refusal - not a certificate at all, or one the model couldn't
    /// read. The problem is the words to show.
    /// </summary>
    public static TrainingWriteResultDto Refused(string problem)
    {
        // Id stays null and Records stays empty on a refusal, so a screen can read Ok alone and
        // never find a stray id or a half-filled record list beside a refusal. The problem string
        // is stored just as given, with no check for null or blank. A caller that passes an empty
        // string gets a refusal with nothing to show, so the words have to be made before this is
        // called.
        return new TrainingWriteResultDto { Ok = false, Problem = problem };
    }

    /// <summary>
    /// Every record this one certificate produced, one per named crowd
    /// member.
    /// </summary>
    public List<TrainingRecordRefDto> Records { get; set; } = [];
}

/// <summary>
/// One record a certificate was written into - who it belongs to and which
/// row.
/// </summary>
public sealed class TrainingRecordRefDto
{
    /// <summary>The crowd member the record belongs to.</summary>
    public int UserId { get; set; }

    /// <summary>The course record the certificate produced.</summary>
    public int RecordId { get; set; }
}

/// <summary>
/// A job role a course can be required for - a named crowd of people.
/// </summary>
public sealed class TrainingPositionDto
{
    /// <summary>The position's id, for the course form to say which it wants.</summary>
    public int Id { get; set; }

    /// <summary>The job title.</summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>How many people hold it - for knowing which is worth ticking.</summary>
    public int Holders { get; set; }
}

/// <summary>
/// The course list, for the people who keep it up to date.
/// </summary>
public sealed class TrainingCoursesDto
{
    /// <summary>
    /// Whether someone from the crowd may be opened from the course list.
    /// </summary>
    public bool CanOpenPeople { get; set; }

    /// <summary>
    /// Every course, retired ones included, so the tidy screen can show its
    /// work rather than only the live list.
    /// </summary>
    public List<TrainingCourseDto> Courses { get; set; } = [];

    /// <summary>
    /// The job roles a course can be required for.
    /// </summary>
    public List<TrainingPositionDto> Positions { get; set; } = [];

    /// <summary>
    /// The providers already used for a course.
    /// </summary>
    public List<string> Providers { get; set; } = [];
}

/// <summary>
/// What staff send for a course to be saved.
/// </summary>
public sealed class SaveTrainingCourseRequest
{
    /// <summary>
    /// The provider's code for the course - CCNA, IGCSE, Q50407. The same
    /// name turns up on many people's records, which is what makes them one
    /// course between them.
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// The scheme the course belongs to. May be left blank.
    /// </summary>
    public string Provider { get; set; } = string.Empty;

    /// <summary>
    /// What a certificate awarded under it is recorded as. Null where
    /// staff have not put one on it yet.
    /// </summary>
    public TrainingType? Type { get; set; }

    /// <summary>Professional development level, where the course earns one.</summary>
    public int? Level { get; set; }

    /// <summary>
    /// Months the course counts for after its completion date, null for
    /// one that never runs out.
    /// </summary>
    public int? ValidMonths { get; set; }

    /// <summary>
    /// The positions the course is required for. Empty means required for
    /// no one, which is a course nobody has to do.
    /// </summary>
    public List<int> RequiredForPositionIds { get; set; } = [];

    /// <summary>
    /// Whether the course is done with a client.
    /// </summary>
    public bool WithClient { get; set; }
}

/// <summary>
/// The tidy-up of certificates already filed.
/// </summary>
public sealed class TrainingTidyDto
{
    /// <summary>
    /// Whether courses and repeats may be dropped here at all.
    /// </summary>
    public bool CanDelete { get; set; }

    /// <summary>
    /// Whether a course may be made here that is in no list of courses.
    /// </summary>
    public bool CanAddCourse { get; set; }

    /// <summary>The jobs open.</summary>
    public List<TrainingTidyJobDto> Jobs { get; set; } = [];

    /// <summary>
    /// Every course, retired ones included.
    /// </summary>
    public List<TrainingCourseDto> Courses { get; set; } = [];
}

/// <summary>One job of work in the tidy-up pass.</summary>
public sealed class TrainingTidyJobDto
{
    /// <summary>
    /// The job's own kind. Of no consequence to singling a row out, which
    /// goes by <see cref="TrainingTidyRowDto.Key"/>.
    /// </summary>
    public TrainingTidyJob Job { get; set; }

    /// <summary>What the job is for, in a plain phrase.</summary>
    public string Title { get; set; } = "";

    /// <summary>Whose certificates the job looks at - a person's name, or "all".</summary>
    public string Sub { get; set; } = "";

    /// <summary>
    /// The label the line carries in every screen that names it.
    /// </summary>
    public string Line { get; set; } = "";

    /// <summary>How many are still waiting.</summary>
    public int Left { get; set; }

    /// <summary>How many there are before any are done, to show progress against.</summary>
    public int Total { get; set; }

    /// <summary>The rows still waiting.</summary>
    public List<TrainingTidyRowDto> Rows { get; set; } = [];

    /// <summary>
    /// The providers the catalogue holds and how much is left of each.
    /// </summary>
    public List<TrainingTidyProviderDto> Providers { get; set; } = [];
}

/// <summary>One name offered in the tidy-up, with the certificates it covers.</summary>
public sealed class TrainingTidyRowDto
{
    /// <summary>
    /// Which line this row answers to - a row is identified by this and not by where
    /// it happens to sit.
    /// </summary>
    public string Key { get; set; } = "";

    /// <summary>The name as printed.</summary>
    public string Title { get; set; } = "";

    /// <summary>What this name stands for - the courses and the certificates behind it.</summary>
    public string Meta { get; set; } = "";

    /// <summary>The course this name is suggested to stand for, where there is one.</summary>
    public int? SuggestedCourseId { get; set; }
}

/// <summary>
/// What staff answered about one job, sent in one batch.
/// </summary>
public sealed class TrainingTidySaveRequest
{
    /// <summary>
    /// This names which job the whole batch answers. Every answer in the list is read against this
    /// one job, so answers for two different jobs need two requests. If a client leaves the field
    /// out, deserialisation leaves the enum at its zero member instead of failing, so a missing job
    /// quietly becomes whichever job that member is.
    /// </summary>
    public TrainingTidyJob Job { get; set; }
    /// <summary>
    /// Each answer finds its row by Key, never by its place in this list, so the order here carries
    /// no meaning and a screen may send only the rows it touched. An empty list is a valid batch
    /// that answers nothing. This type does nothing to stop two answers carrying the same Key;
    /// which of them wins is left to the code that applies them. An answer may carry a CourseId, a
    /// Value, or neither.
    /// </summary>
    public List<TrainingTidyAnswer> Answers { get; set; } = [];
}

/// <summary>What staff said about one row of a job.</summary>
public sealed class TrainingTidyAnswer
{
    /// <summary>Which row, by the <see cref="TrainingTidyRowDto.Key"/> it was sent out under.</summary>
    public string Key { get; set; } = "";

    /// <summary>The course it stands for, where they took one already made.</summary>
    public int? CourseId { get; set; }

    /// <summary>What they typed, where they made one.</summary>
    public string? Value { get; set; }
}

/// <summary>What to do about one provider in the tidy-up pass.</summary>
public sealed class TrainingTidyProviderRequest
{
    /// <summary>
    /// The provider's name, as the screen sent it out.
    /// </summary>
    public string Provider { get; set; } = "";
}

/// <summary>What a provider run came down to.</summary>
public sealed class TrainingTidyProviderResultDto
{
    /// <summary>
    /// Whether anything was done. False leaves the screen as it was, with
    /// the reason as words to show rather than to look up.
    /// </summary>
    public bool Ok { get; set; }

    /// <summary>What actually happened, when <see cref="Ok"/> is false.</summary>
    public string? Problem { get; set; }

    /// <summary>Courses newly added to the catalogue.</summary>
    public int CoursesAdded { get; set; }

    /// <summary>Names newly filed against a course.</summary>
    public int NamesAdded { get; set; }

    /// <summary>Names still waiting under this provider once the run is done.</summary>
    public int NamesLeft { get; set; }
}

/// <summary>One provider the catalogue holds and what is left of it.</summary>
public sealed class TrainingTidyProviderDto
{
    /// <summary>The provider, spelled as the catalogue spells it.</summary>
    public string Provider { get; set; } = "";

    /// <summary>Certificate names still waiting under it.</summary>
    public int Names { get; set; }

    /// <summary>Lines involved - for telling a small job from a big one.</summary>
    public int Records { get; set; }

    /// <summary>Courses the catalogue holds under it.</summary>
    public int Courses { get; set; }

    /// <summary>Questions put to the model for this provider.</summary>
    public int Questions { get; set; }
}
