/*
 * Summarizes a pending payroll form; SubmittedAt may be null.
 */
namespace Raldalio.Application.DTOs.Forms;

public sealed record PendingPayrollFormDto(
    int InvitationId, string Name, DateTime? SubmittedAt, string Why);
