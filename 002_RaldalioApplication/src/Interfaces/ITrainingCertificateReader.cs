namespace Raldalio.Application.Interfaces;

using Raldalio.Application.DTOs.Training;

/// <summary>
/// Turns one scanned or uploaded training certificate into the fields that can be filled in.
///
/// Pure reading: nothing is saved, no record is created, and no document is stored by this. Saving
/// the record that results, and keeping the file against it, is the training feature's own
/// AttachTrainingCertificate. Keeping those apart is deliberate — a read that wrote would waste the
/// AI cost on every preview the person looked at and did not go on to save.
/// </summary>
public interface ITrainingCertificateReader
{
    /// <summary>
    /// Only reads the certificate and returns the fields it finds; to keep the result, the caller
    /// saves it through ITrainingService.AttachCertificateAsync.
    /// </summary>
    Task<TrainingCertificateReadDto> ReadAsync(ReadTrainingCertificateRequest request);
}
