namespace Raldalio.Application.Interfaces;

using Raldalio.Application.DTOs.Training;

/// <summary>
/// The lifetime training record for a person — what the study did, what is scheduled, what has
/// been certified — and the course catalogue for that person's agency.
///
/// A person's training is part of them, not a tenant's concern, so nothing
/// here reads one tenant's tables on the strength that another happens to be current.
///
/// Availability is different: a course an agency runs is that agency's to say.
/// </summary>
public interface ITrainingService
{
    /// <summary>
    /// The caller's own company in this installation — its name and what it holds its own
    /// list under — together with anything still waiting for them to act on it (a training
    /// agency's approval, read on the bell opening). EVERY company runs the training area
    /// on its own list: a programme a whole group works to goes in once, under a holding
    /// company, and is shown to that whole group, while a company's own training stays
    /// its own. A company may also run off its tenant profile's list, so one shared by a
    /// whole group never has to be loaded into each company's own.
    /// </summary>
    Task<TrainingCentreDto?> GetCentreAsync();

    /// <summary>
    /// A person's training record — totals, the incomplete, the recent, and everything scheduled.
    /// The caller has already established the caller may see this person.
    /// </summary>
    Task<TrainingPersonCardDto?> GetPersonCardAsync(int userId);

    /// <summary>
    /// Adds one training record; every write here reports back through TrainingWriteResultDto
    /// rather than throwing for an ordinary refusal.
    /// </summary>
    Task<TrainingWriteResultDto> RecordAsync(RecordTrainingRequest request);

    /// <summary>
    /// Finishing and correcting both work on an existing record by its id. Correcting changes what
    /// was entered, while deletion is only for a record that did not happen.
    /// </summary>
    Task<TrainingWriteResultDto> FinishAsync(int recordId, FinishTrainingRequest request);
    Task<TrainingWriteResultDto> CorrectAsync(int recordId, CorrectTrainingRequest request);

    /// <summary>Keeps a training record's scanned or uploaded certificate against it.</summary>
    Task<TrainingWriteResultDto> AttachCertificateAsync(int recordId, AttachTrainingCertificateRequest request);

    /// <summary>
    /// Removes a training record outright.
    ///
    /// NOT a status change — see TrainingRecord: a record that simply did not happen is taken
    /// away, a cancellation that matters is recorded on the record it affects, and a record that
    /// happened is never removed, because the permanence rule covers anything an earlier entry
    /// said exactly as much as anything that was done.
    /// </summary>
    Task<TrainingWriteResultDto> DeleteRecordAsync(int recordId);

    /// <summary>
    /// Deleted courses never appear in this list, as described on RemoveCourseAsync.
    /// </summary>
    Task<TrainingCoursesDto> GetCoursesAsync();

    Task<TrainingWriteResultDto> AddCourseAsync(SaveTrainingCourseRequest request);
    /// <summary>
    /// Uses the same request shape as AddCourseAsync, applied to the course with this id.
    /// </summary>
    Task<TrainingWriteResultDto> EditCourseAsync(int courseId, SaveTrainingCourseRequest request);

    /// <summary>
    /// Removes a course.
    ///
    /// GONE, not sitting in the catalogue switched off — because a course's identity is the record
    /// a person's training was recorded against, so one that stops being offered is not one whose
    /// people should go on seeing it offered to them. It vanishes from this installation and from
    /// every agency-scoped view (GetCoursesAsync filters deleted rows), but it survives on the
    /// platform for any other installation holding the same course, and a record kept against it
    /// keeps saying where its title came from.
    ///
    /// Attachment handling is deliberately not done here: the courses grid removes attachments
    /// through NetSuite.Data before calling this, and an endpoint does not mix data libraries.
    /// </summary>
    Task<TrainingWriteResultDto> RemoveCourseAsync(int courseId);

    /// <summary>
    /// The tidy screen is read as one snapshot and saved as one request, and adding a provider has
    /// its own result type.
    /// </summary>
    Task<TrainingTidyDto> GetTidyAsync();
    Task<TrainingWriteResultDto> SaveTidyAsync(TrainingTidySaveRequest request);
    Task<TrainingTidyProviderResultDto> AddTidyProviderAsync(TrainingTidyProviderRequest request);
}
