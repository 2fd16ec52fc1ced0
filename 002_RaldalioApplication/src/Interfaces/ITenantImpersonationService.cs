namespace Raldalio.Application.Interfaces
{
    using Raldalio.Application.DTOs.PlatformAdmin;

    /// <summary>
    /// Support mode — lets a platform administrator see a tenant they are otherwise
    /// locked out of. A separate service, not a relaxation of the rules that keep one
    /// tenant's people from reaching another: those still stand for everyone else.
    ///
    /// Starting support mode is itself recorded, and the record is not modifiable.
    /// The transcript is kept by the platform (SystemLogEntry), never in the tenant's
    /// own database — a tenant's administrator can reach that, and the guest's
    /// activity has to be evidence they cannot edit.
    /// </summary>
    public interface ITenantImpersonationService
    {
        // Guard functions (CheckStartAsync and friends) live on the concrete class — this interface
        // is Scoped-injectable, so calling them here side-steps the singleton/scoped divide.
        Task<SupportModeResponse> StartSupportModeAsync(Guid sessionId, Guid targetTenantId);
        /// <summary>
        /// Support mode is keyed by the sign-in session, so stopping it ends it for that session
        /// only and leaves the audited start record as it is.
        /// </summary>
        Task<SupportModeResponse> StopSupportModeAsync(Guid sessionId);
        /// <summary>
        /// Returns null when the session has no support-mode status to report.
        /// </summary>
        Task<SupportModeStatusDto?> GetSupportModeStatusAsync(Guid sessionId);
    }
}
