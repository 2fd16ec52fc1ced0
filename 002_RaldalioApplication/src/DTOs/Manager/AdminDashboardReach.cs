using Raldalio.Core;

namespace Raldalio.Application.DTOs.Manager;

// The Admin dashboard uses exactly what the worker's home screen uses: to-do kinds are
// filtered by kind before they reach here, so a month with no payment claims shows no
// claims row at all.
public sealed record AdminDashboardReach(
    bool Payments, bool Funding, bool Authorisations, bool MarksRuns)
{
    /// <summary>
    /// A shared instance with every flag set, so callers that see every area need not build their
    /// own.
    /// </summary>
    public static readonly AdminDashboardReach Everything = new(true, true, true, true);
}
