using Raldalio.Application.DTOs.Funding;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Service-level funding summaries. Owns the contractors/claims-scoped read over the remote
/// client {0103}Support_Claims_{0109}(): who may see a contractor, and only their own.
/// </summary>
public interface IFundingService
{
    /// <summary>
    /// The Funding Centre overview totals over the caller's scope — contractors and claims counted only where they are
    /// the caller's, never the whole database. The caller's contractors and clients come from the signed-in user's
    /// tenant-local company memberships and verified person link (the earlier
    /// "ICurrentUserContext" this named is a Program.cs-comment artefact that was never registered in the DI container and
    /// kept-organisation/$"this id" org resolution since).
    /// </summary>
    Task<FundingOverviewDto> GetFundingOverviewAsync();

    /// <summary>
    /// Per-client funding breakdown behind the records page's fund-and-funding column. A person who is not already in a
    /// contractor's scope reads zeros without a probing error — the funding equivalent of the support-plan summary's one
    /// deliberately quiet guard (PersonAgreementsLoader.cs). Full history by default, since "how long has this person
    /// been funded" is a lifetime question.
    /// </summary>
    Task<FundingSummaryDto> GetClientFundingSummaryAsync(int serviceClientId);
}
