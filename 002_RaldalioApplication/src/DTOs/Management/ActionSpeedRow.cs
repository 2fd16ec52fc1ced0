using Raldalio.Core;
using Raldalio.Core.Plan;
using Raldalio.Core.Agreements;
using Raldalio.Core.Enums;





using Raldalio.Application.DTOs.Funding;

namespace Raldalio.Application.DTOs.Management;

// Slowest screens for one action, worst first — the view laid on the self check.
public sealed record ActionSpeedRow(
    string Action, string Screen, int Runs, int MedianMs, int P95Ms, int SlowestMs, int Failed);
