using Raldalio.Application.DTOs.Leave;
using Raldalio.Client;
using Raldalio.Core;
using Raldalio.Core.Forms;
using Raldalio.Core.Payroll;

namespace EvtaRel.UI.Forms.Phone;

/// <summary>The reading of a leave request's balance impact.</summary>
/// <param name="Preview">The server's reading; null until one has been worked out.</param>
/// <param name="Loading">True while the first reading is on its way.</param>
/// <param name="Failure">Why the balance could not be read, or null.</param>
/// <param name="Waiting">Why a reading is not yet possible, or null.</param>
/// <param name="ShownAbove">True when the reading stands in the answers' block.</param>
/// <param name="Beside">True when it stands beside its question.</param>
public sealed record PfLeave(
    LeavePreviewDto? Preview,
    bool Loading = false,
    string? Failure = null,
    string? Waiting = null,
    bool ShownAbove = false,
    bool Beside = false);
