using Raldalio.Application.DTOs.Training;

namespace EvtaRel.UI.Training;

/// <summary>What opening the training drawer needs: the person, the initial mode and their card, optionally a record and file to review, a callback after saving and a course to pre-select.</summary>
public sealed record TrainingOpen(
    int UserId,
    string Name,
    TrainingDrawerMode Mode,
    TrainingPersonCardDto Card,
    TrainingRecordDto? Record = null,
    TrainingDrawer.PendingFile? File = null,
    Func<string, Task>? OnSaved = null,
    int? CourseId = null);
