/*
 * Checks three ProfileEditor forms against a stubbed API. A returned journal entry is resubmitted
 * with its edited text under the right client and journal ids. The team form refuses a primary
 * team outside the teams chosen. Adding a disability that is not primary appends it and keeps the
 * existing primary. Fields are found by label across both halves of every row, and results are
 * read from Failure and the captured request.
 */
using EvtaRel.UI.Profile.Edit;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.DTOs.Teams;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Core.Enums;
using Raldalio.Tests.UI.Roster;

namespace Raldalio.Tests.UI.Profile;

public class ProfileEditorPeopleTests
{
    private static readonly UserDetailDto Person = new() { Id = 7, FirstName = "Ann", LastName = "Smith" };

    /// <summary>
    /// Searches both halves of every row and takes the first field of the given type with that
    /// label.
    /// </summary>
    private static T Field<T>(ProfileEditor editor, string label) where T : EditField =>
        editor.Items.OfType<FieldRow>().SelectMany(r => new[] { r.Left, r.Right }).OfType<T>().First(f => f.Label == label);

    [Fact]
    public async Task A_returned_journal_entry_is_sent_again_in_its_new_words()
    {
        object?[]? sent = null;
        var editor = new ProfileEditor(ApiStub.With((name, args) =>
        {
            // Every call other than the resubmit gets null. The resubmit's arguments are captured
            // for the checks below.
            if (name != "ResubmitJournalAsync") return null;
            sent = args;
            return Task.FromResult(new JournalWriteResultDto(5, 1, "Sent", null, false));
        }));
        // The returned entry, journal 5 for client 7, is handed to the editor before any open.
        editor.SetJournalReturn(new JournalReviewDetailDto { JournalId = 5, ClientId = 7, Text = "Old words", Type = "Progress", Status = 2 });

        // Open refuses a return key whose id differs from the entry handed over.
        Assert.False(editor.Open(Person, "journal:return:6"));   // not the entry that was handed over
        Assert.True(editor.Open(Person, "journal:return:5"));
        Field<AreaField>(editor, "Entry").Set("New words");
        await editor.SaveAsync();

        Assert.Null(editor.Failure);
        // The arguments are the client id, then the journal id, then the request carrying the new
        // text.
        Assert.Equal(7, sent![0]);
        Assert.Equal(5, sent[1]);
        Assert.Equal("New words", ((ResubmitJournalRequest)sent[2]!).Content);
    }

    [Fact]
    public async Task The_primary_team_has_to_be_one_of_the_teams_chosen()
    {
        // Only the team list is answered, and both teams are active, so both are offered.
        var editor = new ProfileEditor(ApiStub.With((name, _) => name switch
        {
            "GetTeamsAsync" => Task.FromResult(new List<TeamListDto>
            {
                new() { Id = 1, Name = "North", IsActive = true },
                new() { Id = 2, Name = "South", IsActive = true },
            }),
            _ => null,
        }));

        Assert.True(editor.Open(Person, "teams"));
        var teams = Field<ChipsField>(editor, "Teams");
        // Only South is chosen, so North as primary falls outside the selection and the save is
        // refused.
        teams.Toggle(teams.Chips.Single(c => c.Label == "South"));
        Field<SelectField>(editor, "Primary team").Set("North");
        await editor.SaveAsync();

        Assert.Equal("The primary team has to be one of the teams selected.", editor.Failure);
    }

    // Adding a disability that is not the primary one leaves the client's primary as it was.
    [Fact]
    public async Task A_disability_added_as_not_primary_keeps_the_primary_one()
    {
        UpdateUserRequest? sent = null;
        // The update's request is captured by an assignment inside the returned task.
        var editor = new ProfileEditor(ApiStub.With((name, args) => name switch
        {
            "GetDisabilitiesAsync" => Task.FromResult(new List<DisabilityDto>
            {
                new(1, "Autism", DisabilityType.Intellectual, null, 1, true),
                new(2, "Low vision", DisabilityType.Sensory, null, 2, true),
            }),
            "UpdateUserAsync" => Task.FromResult(sent = (UpdateUserRequest)args![1]!),
            _ => null,
        }));
        // The disability list is loaded before opening, so the Disability select has its options.
        // Offices are not loaded.
        await editor.EnsureReferenceListsAsync(offices: false);
        // The client already holds disability 1 as primary.
        var client = new UserDetailDto { Id = 7, FirstName = "Ann", LastName = "Smith", ServiceClientDetails = new() { DisabilityIds = [1], PrimaryDisabilityId = 1 } };

        Assert.True(editor.Open(client, "addDisability"));
        Field<SelectField>(editor, "Disability").Set("Low vision");
        Field<SelectField>(editor, "Primary").Set("No");
        await editor.SaveAsync();

        Assert.Null(editor.Failure);
        // The new disability is added after the existing one, and the primary stays 1.
        Assert.Equal([1, 2], sent!.DisabilityIds!);
        Assert.Equal(1, sent.PrimaryDisabilityId);
    }
}
