using Raldalio.Application.DTOs.Updates;

namespace Raldalio.Application.Interfaces
{
    /// <summary>
    /// Who will read the system-feed item being sent. Answered the way the system itself
    /// answers between its hourly recounts, because the reach read is served from
    /// StaffCardSnapshot and every teacher asks this just before they send.
    /// </summary>
    public interface IWhatsNewAudienceService
    {
        /// <summary>
        /// Whether the caller's tenant has at least one enabled, subscribing reader. The
        /// client's tenant list cannot tell a tenant with no one reading it — every tenant is
        /// on it — so the check of "may this teacher reach anyone at all" is held here.
        /// </summary>
        Task<bool> CallerReadsAsync(CancellationToken ct = default);

        /// <summary>
        /// The group that will read this, without reading any of its work: the universe the
        /// teacher allowed, intersected with the distinct live staff, minus switched-off
        /// users and the demo staff when the tenant has live data. Honest about what it
        /// cannot answer even to SysAdmin — an unsubscribed person is the subscription's
        /// reason, and null means the snapshot is absent.
        ///
        /// A scoped group is resolved here too: the role/audience join is tenant-local, and a
        /// caller refusing for another tenant has just given their tenant's list away — ask
        /// the tenant whose list it is, as the feed does. On those screens the narrowing is
        /// the account's own scope and the server intersects it; on the teacher's screen the
        /// client designer's own query is never narrowed, so the one already targeted is the
        /// whole truth.
        /// </summary>
        Task<WhatsNewAudienceDto> ReachAsync(
            WhatsNewAudienceRequest request, bool demoOn, CancellationToken ct = default);
    }
}
