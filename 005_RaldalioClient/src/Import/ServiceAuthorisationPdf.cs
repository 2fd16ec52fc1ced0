using Raldalio.Application.DTOs.Services;
using Raldalio.Core.Enums;

namespace Raldalio.Client.Import;

/// <summary>
/// What was read off a service authorisation PDF, and each row to create.
/// </summary>
public class ServiceAuthorisationPdf
{
    /// <summary>
    /// Whether the file was recognised as a service authorisation.
    /// </summary>
    public bool IsServiceAuthorisation { get; set; }

    /// <summary>
    /// Why the file was not taken as a service authorisation, when it was not.
    /// </summary>
    public string RejectionReason { get; set; }

    /// <summary>The client's NHI number.</summary>
    public string Nhi { get; set; }
    
    /// <summary>
    /// The client's name as printed on the form.
    /// </summary>
    public string? ClientName { get; set; }
    /// <summary>
    /// Read as printed; not validated here.
    /// </summary>
    public DateTime? DateOfBirth { get; set; }

    public string? Address { get; set; }
    public string? Mobile { get; set; }
    public string? HomePhone { get; set; }
    public string? CommunicationDetails { get; set; }
    
    /// <summary>
    /// A count kept as read from the page.
    /// </summary>
    public int NumbersOnThePage { get; set; }

    public string? PurchaseOrderNumber { get; set; }
    public DateTime? IssuedDate { get; set; }
    public string? ServiceCoordinator { get; set; }
    public string? SpaLevel { get; set; }
    public string? HostTier { get; set; }
    
    public string? CscNumber { get; set; }
    public DateTime? CscExpiry { get; set; }
    /// <summary>
    /// Starts empty rather than null, so a file with no rows has zero services.
    /// </summary>
    public List<ServiceAuthorisationLine> Services { get; set; } = [];
    
    /// <summary>
    /// Required labels that could not be found — empty when every required
    /// field was read.
    /// </summary>
    public List<string> MissingLabels { get; set; } = [];
}
