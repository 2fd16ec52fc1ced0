using Raldalio.Application.Interfaces;

namespace Raldalio.Application.DTOs.Training;

/// <summary>
/// Where a person is in the training, named for the workbench column that holds them.
/// </summary>
public enum TrainingStage
{
    /// <summary>
    /// Order follows the workbench columns from left to right.
    /// </summary>
    CertificateToCome,

    InProgress,

    Complete,
    Active = InProgress,
    Expected = InProgress,
    AwaitingCertificate = CertificateToCome,
    CertificateRequired = CertificateToCome,
    Completed = Complete,
    Done = Complete,
    Certified = Complete,
    OnlineTraining = InProgress,
}
