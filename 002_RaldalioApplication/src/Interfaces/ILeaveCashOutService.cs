using Raldalio.Application.DTOs.Leave;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Manager leave balances / the history leg — the money side. What cashing something out will cost, before anyone confirms it.
/// One calculation, called twice: here reading back from history, and at the point of action explaining an entry it's about to
/// write — the whole reason it's not inline in that action. Gratuity off a person's current rate would drift off what was
/// recorded all those weeks ago over exactly the window this exists to correct.
/// </summary>
public interface ILeaveCashOutService
{
    /// <summary>Leave to cash out. Giving one of a worker's entries (<paramref name="recordId"/>) gives exactly that one; taking a number, worst first. Nothing given is nothing to cash.</summary>
    Task<LeaveCashOutPreviewDto> PreviewAsync(string type, double? amount, int? recordId, CancellationToken ct = default);
}
