namespace Raldalio.Application.DTOs.Users
{
    /// <summary>
    /// A user account queued for admin approval. TenantUserId is the unapproved tenant
    /// stub awaiting activation — pass it to ActivateUserAsync/RejectUserAsync to join
    /// them to this tenant or clean up their stub.
    /// Submission carries the registration form's safety answers for the certifier's
    /// desktop verification; null for accounts awaiting
    /// approval that predate those fields.
    /// </summary>
    public record PendingUserApprovalDto(
        Guid UserAccountId,
        string Email,
        int TenantUserId,
        string FullName,
        string UserType,
        string RoleName,
        int? PrimaryTeamId,
        string? PrimaryTeamName,
        DateTime RegisteredAt,
        RegistrationSubmissionDto? Submission = null);
}
