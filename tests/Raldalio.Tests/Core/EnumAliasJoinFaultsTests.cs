/*
 * Checks that a feedback report with a Withdrawn note reads as withdrawn in the fault feed, dated
 * at the note rather than at the send time.
 */
using EvtaRel.UI.Platform;
using Raldalio.Application.DTOs.Management;
using Raldalio.Core.Enums;

namespace Raldalio.Tests.Core;

public class EnumAliasJoinFaultsTests
{
    [Fact]
    public void FaultFeed_reads_the_senders_withdrawn_note_as_withdrawn()
    {
        var sent = new DateTime(2026, 3, 2, 9, 0, 0, DateTimeKind.Utc);
        var report = new FeedbackReportDto
        {
            Id = 7, Kind = FeedbackKind.Bug, SentAt = sent,
            Notes = [new FeedbackNoteDto { Kind = FeedbackNoteKind.Withdrawn, At = sent.AddHours(1) }],
        };

        Assert.Equal(("withdrawn", sent.AddHours(1)), FaultFeed.FeedbackActivity(report));
    }
}
