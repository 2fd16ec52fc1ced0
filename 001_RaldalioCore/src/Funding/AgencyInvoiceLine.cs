namespace Raldalio.Core.Funding;

/// <summary>
/// One line of an agency invoice: a span of time, optionally for a
/// person and marked as a sleepover, with its length in hours.
/// </summary>
public sealed record AgencyInvoiceLine(DateTime Start, DateTime End, string? Person = null, bool Sleepover = false)
{
    /// <summary>
    /// Rounded to two places of an hour. An end before the start gives negative hours.
    /// </summary>
    public decimal Hours => (decimal)Math.Round((End - Start).TotalHours, 2);
}
