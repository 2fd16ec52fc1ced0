using System.Collections.Generic;
using Raldalio.Core.Funding;

namespace Raldalio.Client.Import;

/// <summary>What reading an agency invoice found (7.10.12.1).</summary>
/// <remarks>
/// <see cref="Lines"/> are the lines worth taking in, for accountancy to check
/// and commit. <see cref="LeftOut"/> is everything the reading dropped, and
/// <see cref="Text"/> is every word the file said, kept so a line can be
/// checked against the file.
/// </remarks>
public sealed record AgencyInvoiceReading(
    AgencyInvoiceLayout Layout,
    IReadOnlyList<AgencyInvoiceLine> Lines,
    IReadOnlyList<string> LeftOut,
    IReadOnlyList<string> Text)
{
    /// <summary>A reading that found nothing.</summary>
    public static readonly AgencyInvoiceReading Nothing =
        new(AgencyInvoiceLayout.None, [], [], []);

    /// <summary>True when the reading found any lines.</summary>
    public bool HasLines => Lines.Count > 0;
}
