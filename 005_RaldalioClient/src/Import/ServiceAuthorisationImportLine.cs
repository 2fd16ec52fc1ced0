using Raldalio.Application.DTOs.Services;
using Raldalio.Core.Enums;

namespace Raldalio.Client.Import;

/// <summary>One row of the approval PDF's table, matched against this user's setup.</summary>
public class ServiceAuthorisationImportLine
{
    /// <summary>
    /// The service type this row's description matched to on this database, or
    /// none. Matched on the words (<see cref="ServiceAuthorisationLine.Description"/>),
    /// which are all this file carries that identifies a line.
    /// </summary>
    public int? ServiceTypeId { get; set; }
    public string? ServiceTypeName { get; set; }
    
    /// <summary>
    /// Defaults to an empty line, so Source is never null.
    /// </summary>
    public ServiceAuthorisationLine Source { get; set; } = new();
    /// <summary>
    /// Null when no existing line was found for this row.
    /// </summary>
    public int? ExistingServiceLineId { get; set; }
    public ServiceLineStatus? ExistingStatus { get; set; }
    public bool MondayizeStartDate { get; set; }
    public bool SundayizeEndDate { get; set; }

    /// <summary>
    /// An existing <b>active</b> line for this client under this service, with
    /// <i>different</i> dates — an authorisation that has been reissued,
    /// extended or amended — so it is <b>superseded</b> rather than refused.
    /// </summary>
    public bool SupersedeOnReissue { get; set; }

    /// <summary>
    /// What the import does with this row.
    /// </summary>
    public ImportLineAction Action { get; set; }

    /// <summary>
    /// Free text shown beside the row.
    /// </summary>
    public string? Note { get; set; }
    /// <summary>
    /// Null when the row carries no document to create.
    /// </summary>
    public CreateServiceDocumentRequest? Document { get; set; }
}
