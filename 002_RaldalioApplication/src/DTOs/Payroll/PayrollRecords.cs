/*
 * Carries one decision over a batch of holiday keys, the result of that decision, and the
 * fortnights listed for locking.
 */
namespace Raldalio.Application.DTOs.Payroll;

public sealed class PayrollHolidayDecideRequest
{
    /// <summary>
    /// Nullable, so a request can arrive with no decision chosen.
    /// </summary>
    public Raldalio.Core.Roster.HolidayDecision? Decision { get; set; }
    public List<string> Keys { get; set; } = new();
    /// <summary>The version each key was read at, by key.</summary>
    public Dictionary<string, int> Versions { get; set; } = new();
}

public sealed class PayrollHolidayDecideResultDto
{
    public List<string> Decided { get; set; } = new();
    public List<string> Refused { get; set; } = new();
    /// <summary>
    /// A count, unlike Decided and Refused, which list the keys themselves.
    /// </summary>
    public int Unchanged { get; set; }
}

public sealed class PayrollLockingFortnightDto
{
    public DateTime Start { get; set; }
    public string Label { get; set; } = string.Empty;
    public string State { get; set; } = string.Empty;
    public DateTime PayDay { get; set; }
}
