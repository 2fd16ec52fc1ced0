/*
 * An immutable positional record holds one service type with its Id, and a PayrollCodeName beside
 * PayrollCodeId. It carries the request classes' other settings except SupersedeOnReissue.
 */
namespace Raldalio.Client;

using Raldalio.Core.Enums;

public record ServiceTypeReferenceDataDto(
    int Id,
    string Name,
    string Code,
    string DocumentName,
    string? Description,
    bool UsesBulkFunding,
    bool UsesFunding,
    bool AllowsRecurringAppointments,
    bool AllowsClaims,
    string? ChartOfAccountsNumber,
    int? PayrollCodeId,
    string? PayrollCodeName,
    InvoicingType InvoicingType,
    AdminFrequency AdminFrequency,
    decimal DefaultRate,
    int DisplayOrder,
    bool IsActive,
    bool MondayizeStartDate,
    bool SundayizeEndDate);
