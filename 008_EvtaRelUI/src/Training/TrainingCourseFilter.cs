using System.Globalization;
using Raldalio.Application.DTOs.Training;

namespace EvtaRel.UI.Training;

/// <summary>One course and one stage, carried in a link to the people page's training tab.</summary>
public sealed record TrainingCourseFilter(int CourseId, TrainingStage Stage)
{
    /// <summary>
    /// These short values appear in the link's stage parameter; Route and From must agree on them.
    /// </summary>
    public const string Done = "done";
    public const string InProgress = "prog";

    /// <summary>The link to the people page's training tab, filtered to one course and stage.</summary>
    public static string Route(int courseId, TrainingStage stage) =>
        string.Create(CultureInfo.InvariantCulture, $"/people?tab=training&course={courseId}&stage={(stage == TrainingStage.InProgress ? InProgress : Done)}");

    /// <summary>Reads the course and stage back from the link's values.</summary>
    public static TrainingCourseFilter From(int courseId, string? stage) =>
        new(courseId, stage == InProgress ? TrainingStage.InProgress : TrainingStage.Done);

    /// <summary>Whether any record in the sequence runs what this names.</summary>
    public bool Holds(IEnumerable<TrainingRecordDto> records) =>
        records.Any(r => r.CourseId == CourseId && r.Stage == Stage);

    /// <summary>The filter's wording for the given course.</summary>
    public string Label(string course) => Stage == TrainingStage.InProgress ? $"doing {course} now" : $"completed {course}";
}
