using Raldalio.Application.DTOs.Services;

namespace Raldalio.Client.Import;

/// <summary>
/// A service-authorisation file handed to a worker, and what Raldalio reads from it.
///
/// A service authorisation names what it can pay for, never who it is for beyond what it prints — so a
/// file that names nobody, or names two people, goes on to no client, and Raldalio never guesses an
/// owner.
/// </summary>
public sealed class BulkImportRow
{
    public required string FileName { get; init; }

    /// <summary>Null when the file could not be read at all, and the row says so.</summary>
    public ServiceAuthorisationImportPreview? Preview { get; init; }

    public BulkImportStatus Status { get; set; }
    public required string Note { get; set; }

    /// <summary>Null when no NHI or name in the file held up. The same fields the validator matches by,
    /// so the name reads the way the wizard reads it.</summary>
    public int? ServiceClientId { get; set; }
    public string? ClientName { get; set; }
    public string? Nhi { get; init; }
    public int? ServiceLineId { get; init; }
    public string? ServiceName { get; init; }
    public string? Period { get; init; }
    public string? Allocation { get; init; }
    public decimal? CoordinationBefore { get; init; }

    /// <summary>The overlap the file runs into, when there is one.</summary>
    public (int ServiceLineId, ServiceDocumentListDto Document)? Collision { get; init; }

    public List<CreateServiceDocumentRequest> Documents { get; init; } = [];
    public List<int> AttachTo { get; init; } = [];

    /// <summary>There is nothing to enter — the file is only to be kept on a line the client already has.
    /// </summary>
    public bool AttachesOnly => AttachTo.Count > 0 && Documents.Count == 0;
    public bool IsReady => Status == BulkImportStatus.Ready;
    /// <summary>
    /// Unlike the claims row, a name alone counts as a client here; ServiceClientId is not checked.
    /// </summary>
    public bool HasClient => !string.IsNullOrWhiteSpace(ClientName);
    public string NoClientReason => Status == BulkImportStatus.TwoPossiblePeople
        ? "Two possible people" : "Nobody";
    /// <summary>
    /// The extra wording is shown only on Ready rows; the tone stays that of Ready.
    /// </summary>
    public string StatusWord => AttachesOnly && Status == BulkImportStatus.Ready
        ? "Ready · attaches the file" : BulkImportRules.WordFor(Status);
    public string StatusTone => BulkImportRules.ToneFor(Status);

    /// <summary>The client's Services tab, for a file that reissues one of their lines. See
    /// also <see cref="BulkClaimRow.Opens"/>.</summary>
    public string? ClientRoute => Status == BulkImportStatus.Reissue && ServiceClientId is { } id
        ? BulkImportRules.ServicesRoute(id) : null;
    /// <summary>
    /// Once the row has been imported its route wins over everything. Before that, an attach-only
    /// row offers nothing to open whatever its status.
    /// </summary>
    public BulkRowOpens Opens => ImportedRoute is not null
        ? BulkRowOpens.Profile
        : AttachesOnly ? BulkRowOpens.Nothing : BulkImportRules.Opens(Status, ServiceClientId);
    public string? OpenRoute => ImportedRoute ?? BulkImportRules.OpenRoute(Status, ServiceClientId);

    /// <summary>Where the added line can be met, once it has been.</summary>
    public string? ImportedRoute => Status == BulkImportStatus.Imported && ServiceClientId is { } id
        ? BulkImportRules.AddedRoute(id, Added, ServiceLineId) : null;

    /// <summary>What the row added.</summary>
    public List<(int ServiceLineId, int DocumentId)> Added { get; } = [];

    /// <summary>What to call the row's open action once there is something to open: named for one line, named
    /// for the client when it added several.</summary>
    public string ImportedOpenWord => Added.Count == 1
        ? "Open the service authorisation" : $"Open {ClientName ?? "the client"}'s Services tab";
}
