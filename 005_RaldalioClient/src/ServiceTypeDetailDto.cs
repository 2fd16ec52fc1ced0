/*
 * Two mutable request shapes carry the same service type settings, one for creating and one for
 * updating. They share the enums and nullable optional fields, and differ only in their defaults
 * and in how SupersedeOnReissue is typed.
 */
namespace Raldalio.Client;

using Raldalio.Core.Enums;

public class CreateServiceTypeRequest
{
    public string Name { get; set; } = string.Empty;
    public string Code { get; set; } = string.Empty;
    public string DocumentName { get; set; } = string.Empty;
    public string? Description { get; set; }
    public bool UsesBulkFunding { get; set; }
    public bool UsesFunding { get; set; }
    public bool AllowsRecurringAppointments { get; set; }
    public bool AllowsClaims { get; set; }
    public string? ChartOfAccountsNumber { get; set; }
    public int? PayrollCodeId { get; set; }
    public InvoicingType InvoicingType { get; set; }
    public AdminFrequency AdminFrequency { get; set; }
    public decimal DefaultRate { get; set; }
    /// <summary>
    /// A new service type sorts at 100 unless set. The update request has no initializer, so an
    /// unset DisplayOrder there is 0.
    /// </summary>
    public int DisplayOrder { get; set; } = 100;
    /// <summary>
    /// New service types start active. In the update request an unset IsActive is false, so an
    /// update built without setting it sends false.
    /// </summary>
    public bool IsActive { get; set; } = true;
    public bool MondayizeStartDate { get; set; }
    public bool SundayizeEndDate { get; set; }
    public bool SupersedeOnReissue { get; set; }
}

public class UpdateServiceTypeRequest
{
    public string Name { get; set; } = string.Empty;
    public string Code { get; set; } = string.Empty;
    public string DocumentName { get; set; } = string.Empty;
    public string? Description { get; set; }
    public bool UsesBulkFunding { get; set; }
    public bool UsesFunding { get; set; }
    public bool AllowsRecurringAppointments { get; set; }
    public bool AllowsClaims { get; set; }
    public string? ChartOfAccountsNumber { get; set; }
    public int? PayrollCodeId { get; set; }
    public InvoicingType InvoicingType { get; set; }
    public AdminFrequency AdminFrequency { get; set; }
    public decimal DefaultRate { get; set; }
    public int DisplayOrder { get; set; }
    public bool IsActive { get; set; }
    public bool MondayizeStartDate { get; set; }
    public bool SundayizeEndDate { get; set; }
    /// <summary>
    /// Nullable here, unlike the create request, so an update can carry no value for this field
    /// rather than false.
    /// </summary>
    public bool? SupersedeOnReissue { get; set; }
}
