using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Training;
using Raldalio.Core.Training;

namespace EvtaRel.UI.Training;

public partial class TrainingDrawer
{
    /// <summary>The record a certificate goes on, and whether a hand-picked course already stood on the person's file.</summary>
    sealed record CourseAttach(int RecordId, bool Duplicate);

    /// <summary>The row as the list holds it now, with its person's name, or null once it has been taken off.</summary>
    AttachRow? RowOf(AttachRow row)
    {
        var now = _attach.FirstOrDefault(r => ReferenceEquals(r.File, row.File));
        if (now?.UserId is { } who) now.FamilyName = PersonName(who);
        return now;
    }

    /// <summary>
    /// The record a row's certificate goes on: the person's record of the course where one stands,
    /// else a finished record made now, on the row's course, or on its new course (made with the
    /// first record). A new course already made by its owner row is found on the course list.
    /// </summary>
    async Task<CourseAttach> AtCourseAsync(AttachPlan plan)
    {
        var who = plan.Row.UserId!.Value;
        var day = plan.Row.Finished!.Value;
        var courseId = plan.IsNew ? null : plan.CourseId ?? await MadeCourseAsync(plan.Draft);
        if (!plan.IsNew && courseId is null)
            throw new InvalidOperationException("The new course is not on the course list yet.");

        if (courseId is { } known && Standing(who, known, day) is { } on)
        {
            plan.Row.CourseName = on.CourseName;
            return new CourseAttach(on.Id, true);
        }

        var result = await Api.RecordTrainingAsync(new RecordTrainingRequest
        {
            CourseId = courseId ?? 0,
            NewCourse = courseId is null ? plan.Draft?.ToRequest() : null,
            Finished = true,
            Date = day,
            UserIds = [who],
            ClientIds = plan.Row.ClientId is { } client ? new Dictionary<int, int> { [who] = client } : new Dictionary<int, int>(),
        });
        Check(result);
        var made = result.Records.FirstOrDefault(r => r.UserId == who)
            ?? throw new InvalidOperationException("The training was not recorded for " + PersonName(who) + ".");
        plan.Row.CourseName = courseId is null ? plan.Draft?.Name.Trim() : CourseOf(courseId)?.Name;
        return new CourseAttach(made.RecordId, false);
    }

    /// <summary>The course a new-course draft made, read back from the course list.</summary>
    async Task<int?> MadeCourseAsync(NewCourseDraft? draft)
    {
        if (draft is null) return null;
        var list = await Api.GetTrainingCoursesAsync();
        return list?.Courses.FirstOrDefault(c => c.IsActive
            && TrainingRules.SameCourse(c.Name, c.Provider, draft.Name, draft.Provider))?.Id;
    }

    sealed partial class AttachRow
    {
        /// <summary>The name of the row's person, as <see cref="RowOf"/> last found it.</summary>
        public string FamilyName { get; set; } = string.Empty;

        /// <summary>The course the row's certificate went on, once it is known.</summary>
        public string? CourseName { get; set; }

        /// <summary>What was set by hand rather than read from the certificate, for the record's history.</summary>
        public List<string> Changes(CourseAttach stand, string familyName)
        {
            var changes = new List<string>();
            if (PersonPicked) changes.Add(familyName + " was chosen by hand");
            else if (FromFileName) changes.Add(familyName + " was taken from the file name");
            if (CoursePicked) changes.Add((CourseName ?? "The course") + " was chosen by hand");
            if (DatePicked) changes.Add("The date was set by hand");
            if (stand.Duplicate) changes.Add("Put on the record already on file");
            return changes;
        }
    }
}
