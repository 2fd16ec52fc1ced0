/*
 * Checks that the names the client shows or steps through match the enum members that writers set.
 * The cases cover the mail merge step order, meeting item kinds, the survey channel, closed
 * property statuses, attendance bases and invoice streams. Each test calls a static rule or reads
 * a static list directly, with no shared setup.
 */
using EvtaRel.UI.Payments.Workflows;
using Raldalio.Application.DTOs.Property;
using Raldalio.Client.Appointments;
using Raldalio.Client.Comms;
using Raldalio.Client.Forms;
using Raldalio.Client.Meetings;
using Raldalio.Client.Offline;
using Raldalio.Client.Property;
using Raldalio.Core.Comms;
using Raldalio.Core.Enums;
using Raldalio.Core.Forms;
using Raldalio.Core.Funding;

namespace Raldalio.Tests.Core;

/// <summary>A name a reader tests is the member the writer sets, not a value of its own.</summary>
public class EnumAliasJoinTests
{
    [Fact]
    public void The_mail_merge_moves_from_the_letter_to_the_people_to_the_check()
    {
        // Picking a letter writes Pick; the group pick writes Who; the foot's Next goes to Check.
        var atLetter = CommsComposeRules.Steps(CommsComposeStep.Pick, null, CommsChannel.Email, null, 0, 0, 0);
        // At People, with letter "Hello", group "Team" and counts 2, 2 and 0, the first of the
        // three steps is done and the second is current.
        var atWho = CommsComposeRules.Steps(CommsComposeStep.People, "Hello", CommsChannel.Email, "Team", 2, 2, 0);
        Assert.Equal(["cur", "todo", "todo"], atLetter.Select(f => f.State));
        Assert.Equal(["done", "cur", "todo"], atWho.Select(f => f.State));
        // The enum's order itself is checked, so renumbering cannot put Who ahead of Letter or
        // Check ahead of Who.
        Assert.True(CommsComposeStep.Letter < CommsComposeStep.Who && CommsComposeStep.Who < CommsComposeStep.Check);
    }

    [Fact]
    public void A_topic_and_matters_arising_go_out_as_the_kinds_the_service_knows()
    {
        // Page is pinned to 6, so renumbering the enum fails here; the reader shows Page as
        // "Topic" and Carryover as "Matters arising".
        Assert.Equal(6, (int)MeetingItemKind.Page);
        Assert.Equal("Topic", MeetingsCentreRules.ItemKindWord(MeetingItemKind.Page));
        Assert.Equal("Matters arising", MeetingsCentreRules.ItemKindWord(MeetingItemKind.Carryover));
    }

    [Fact]
    public void The_survey_drawer_starts_on_the_to_do_list_it_offers()
    {
        // Email must be among the offered channels, and its words name the To do list.
        Assert.Contains(SurveyListRules.Channels, c => c.Value == SurveyChannel.Email);
        Assert.Equal("In their To do list", SurveyRules.ChannelWord(SurveyChannel.Email));
    }

    /// <summary>
    /// InStore and Issued stay open; only Lost and Disposed count as closed.
    /// </summary>
    [Theory]
    [InlineData(PropertyStatus.InStore, false)]
    [InlineData(PropertyStatus.Issued, false)]
    [InlineData(PropertyStatus.Lost, true)]
    [InlineData(PropertyStatus.Disposed, true)]
    public void Only_lost_and_disposed_items_are_withdrawn(PropertyStatus status, bool closed) =>
        Assert.Equal(closed, PropertyLens.IsClosed(new PropertyItemRowDto { Status = status }));

    [Fact]
    public void Each_basis_offered_has_its_own_words()
    {
        // DetailWords.Basis is applied to every entry basis the attendance flow offers.
        var words = AttendanceFlow.EntryBases.Select(DetailWords.Basis).ToList();
        // The bases must give three distinct words, and none may fall back to "Not confirmed".
        Assert.Equal(3, words.Distinct().Count());
        Assert.DoesNotContain("Not confirmed", words);
    }

    [Fact]
    public void The_invoice_run_offers_three_streams_and_opens_on_the_first()
    {
        // Each stream's label must differ from the others, and NationalProgramme must come first
        // so the run opens on it.
        Assert.Equal(3, InvoiceRunWorkflow.Streams.Select(InvoiceRules.Label).Distinct().Count());
        Assert.Equal(InvoiceRunWorkflow.Streams[0], InvoiceStream.NationalProgramme);
    }
}
