/*
 * Bundles a client dashboard with a journal composer; both stay null unless set during
 * initialization.
 */
using Raldalio.Application.DTOs.Plan;

namespace Raldalio.Application.DTOs.Offline.Copy;

public sealed record CopyPhoneClient
{
    public ClientDashboardDto Dashboard { get; init; } = null!;
    public JournalComposerDto Composer { get; init; } = null!;
}
