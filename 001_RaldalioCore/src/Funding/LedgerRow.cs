using Raldalio.Core.Enums;

namespace Raldalio.Core.Funding;

/// <summary>A movement with the balance that stood on a client's account once it had settled.</summary>
public readonly record struct LedgerRow(LedgerMovement Movement, decimal? Balance);
