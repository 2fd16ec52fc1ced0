using Raldalio.Application.DTOs.Agreements;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// The client service agreement: its drafts, generation, unlocking, signing
/// and finalising.
/// </summary>
public interface IClientAgreementService
{
    /// <summary>Agreements waiting to be signed, as to-do list rows.</summary>
    Task<List<DTOs.Manager.ManagerToDoListRowDto>> ToSignToDoListRowsAsync(int viewerId, CancellationToken cancellationToken = default);

    /// <summary>The agreement cells for one line.</summary>
    Task<LineAgreementCellsDto> GetLineCellsAsync(int clientId, int lineId, bool canChange, bool canChangeHazard, CancellationToken cancellationToken = default);

    /// <summary>The client's agreement bar.</summary>
    Task<AgreementBarDto> GetBarAsync(int clientId, bool canChange, CancellationToken cancellationToken = default);

    /// <summary>
    /// One line's agreements.
    /// </summary>
    Task<LineAgreementsDto> GetLineAgreementsAsync(int clientId, int lineId, bool canChange, CancellationToken cancellationToken = default);

    /// <summary>
    /// What generating an agreement for a line would offer.
    /// </summary>
    Task<AgreementGenerateOptionsDto> GetGenerateOptionsAsync(int clientId, int lineId, int? assessmentId = null, int? againOf = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Generates an agreement.
    /// </summary>
    Task<AgreementWriteResultDto> GenerateAsync(int clientId, GenerateAgreementRequest request, int viewerId, CancellationToken cancellationToken = default);

    /// <summary>An agreement's record for its page.</summary>
    Task<AgreementRecordDto> GetRecordAsync(int agreementId, int viewerId, bool canChange, bool canChangeHazard, CancellationToken cancellationToken = default);

    /// <summary>
    /// The client behind an agreement; null where there is none.
    /// </summary>
    Task<int?> ClientOfAsync(int agreementId, CancellationToken cancellationToken = default);

    /// <summary>Publishes the draft as signable.</summary>
    Task<AgreementWriteResultDto> PublishAsync(int agreementId, int viewerId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Unlocks an agreement back to a draft.
    /// </summary>
    Task<AgreementWriteResultDto> UnlockAsync(int agreementId, int viewerId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Deletes the selected draft.
    /// </summary>
    Task<AgreementWriteResultDto> DiscardDraftAsync(int agreementId, int viewerId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Rebuilds one group of an agreement.
    /// </summary>
    Task<AgreementWriteResultDto> RebuildGroupAsync(int agreementId, int group, int viewerId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Adds one signature.
    /// </summary>
    Task<AgreementWriteResultDto> SignAsync(int agreementId, SignAgreementRequest request, int viewerId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes one signature off the agreement.
    /// </summary>
    Task<AgreementWriteResultDto> RemoveSignatureAsync(int agreementId, int signatureId, int viewerId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Finalises the agreement.
    /// </summary>
    Task<AgreementWriteResultDto> FinaliseAsync(int agreementId, int viewerId, CancellationToken cancellationToken = default);

    /// <summary>
    /// The image of a signature; null where the signature carries no image.
    /// </summary>
    Task<byte[]?> GetSignatureImageAsync(int agreementId, int signatureId, CancellationToken cancellationToken = default);
}
