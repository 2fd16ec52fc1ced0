using Raldalio.Core.Funding;

namespace Raldalio.Client.Funding;

/// <summary>
/// The six sheet tiles across the top of Payment Management.
/// A tile either counts a queue state, carries one of the run's own figures, or
/// - for DSS - carries the share that did not invoice. Every number arrives from
/// the server's run preview; none is summed or inferred in the browser.
/// </summary>
public sealed record PaymentTile(string Label, int Count, string Meta, string Title, FundingTone Tone, PaymentQueueState? State = null);
