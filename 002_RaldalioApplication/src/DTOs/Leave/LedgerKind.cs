using Raldalio.Application.Interfaces;

namespace Raldalio.Application.DTOs.Leave;

/// <summary>
/// How a ledger line is styled by its ROLE, and not by reading the text.
/// </summary>
public enum LedgerKind
{
    /// <summary>The entitlement line — unstyled.</summary>
    Start,
    /// <summary>Used against what is requested.</summary>
    Less,
    /// <summary>Used against what the family leaves free.</summary>
    More,
    /// <summary>The final figure.</summary>
    Total,
}
