using Raldalio.Client.Import;

namespace Raldalio.Tests.Client.Rules;

/// <summary>The shifts read off an agency's invoice that is imported as a claim (job 48).</summary>
public class AgencyInvoiceReaderTests
{
    [Fact]
    public void A_coded_line_with_am_and_pm_times_reads_as_a_day_shift()
    {
        var reading = AgencyInvoiceReader.Read([(1, "3/3/2027, 7:00 am - 3:00 pm, CGL1 Jane Doe 8.00")]);
        var shift = Assert.Single(reading.Lines);
        Assert.Equal(new DateTime(2027, 3, 3, 7, 0, 0), shift.Start);
        Assert.Equal(new DateTime(2027, 3, 3, 15, 0, 0), shift.End);
    }
}
