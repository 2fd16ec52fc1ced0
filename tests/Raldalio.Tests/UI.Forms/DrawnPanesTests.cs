/*
 * Renders panes from several areas with bUnit. The web head's registrations are used, and every
 * API call goes to an ApiStub that records it and returns whatever the test's answer function
 * gives for that call name. Each test draws a pane, checks that its content appears, performs the
 * pane's action, and then reads the request the stub received through Sent, or reads a callback or
 * draft the test passed in. Calls the test does not list return null.
 */
using Bunit;
using EvtaRel.UI.Admin;
using EvtaRel.UI.Appointments.Availability;
using EvtaRel.UI.Appointments.Detail;
using EvtaRel.UI.Comms;
using EvtaRel.UI.Forms;
using EvtaRel.UI.Governance;
using EvtaRel.UI.Payroll;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Comms;
using Raldalio.Application.DTOs.Forms;
using Raldalio.Application.DTOs.Geocoding;
using Raldalio.Application.DTOs.Governance;
using Raldalio.Application.DTOs.Payroll;
using Raldalio.Application.DTOs.Property;
using Raldalio.Application.DTOs.Teams;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client.Governance;
using Raldalio.Core.Governance;
using Raldalio.Client;
using Raldalio.Tests.UI.Roster;
using WebHead;

namespace Raldalio.Tests.UI.Forms;

// Panes whose markup was missing: each draws what its job is for and its action reaches the client.
public class DrawnPanesTests
{
    // Every call the component makes, in order: its name and arguments.
    private readonly List<(string Name, object?[]? Args)> _calls = [];

    /// <summary>
    /// answer maps a call name to the value the stub returns; any name it does not list gets null.
    /// </summary>
    private BunitContext With(Func<string, object?> answer)
    {
        var ctx = new BunitContext();
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        ctx.Services.Options.ValidateScopes = false;
        // The web head's registrations, with the service answered by the stub.
        var config = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["ApiSettings:BaseUrl"] = "http://127.0.0.1:9/" }).Build();
        ctx.Services.AddSingleton<IConfiguration>(config);
        ctx.Services.AddWebHead(config);
        // Registered after AddWebHead, so this stub is the one the components resolve.
        ctx.Services.AddSingleton(ApiStub.With((name, args) => { _calls.Add((name, args)); return answer(name); }));
        return ctx;
    }

    // The first argument of the last call by that name.
    private T Sent<T>(string name) => (T)_calls.Last(c => c.Name == name).Args![0]!;

    [Fact]
    public void New_form_lists_the_types_and_starts_one()
    {
        // The type list, the form list and the start call are answered. Start must send the type's
        // key and pass the new record id 7 to OnOpen.
        using var ctx = With(name => name switch
        {
            "GetFormTypesAsync" => Task.FromResult(new List<FormTypeSummaryDto> { new() { Key = "leave", Name = "Leave request", CanFile = true } }),
            "GetFormsAsync" => Task.FromResult(new List<FormListRowDto>()),
            "StartFormAsync" => Task.FromResult(new FormMoveResultDto { Ok = true, NewRecordId = 7 }),
            _ => null,
        });
        int? opened = null;
        var cut = ctx.Render<FormStartPane>(p => p.Add(x => x.OnOpen, id => opened = id));
        // The types load after the first render, so the test waits for the name before pressing
        // Start.
        cut.WaitForAssertion(() => Assert.Contains("Leave request", cut.Markup));
        cut.FindAll("button").Single(b => b.TextContent == "Start").Click();
        Assert.Equal("leave", Sent<StartFormRequest>("StartFormAsync").TypeKey);
        Assert.Equal(7, opened);
    }

    [Fact]
    public void A_clients_time_away_is_listed_and_its_visits_can_be_cancelled()
    {
        using var ctx = With(_ => null);
        var now = new DateTime(2026, 3, 2, 9, 0, 0);
        // An absence starting 3 days and ending 10 days after Now, holding one booked visit that
        // will be cancelled.
        var away = new ApptAbsenceDto
        {
            Key = "away-1", Label = "Holiday", Start = now.AddDays(3), End = now.AddDays(10), BlockReasonId = 2,
            BookedInside = [new ApptZoneVisitDto { Key = "v1", WillCancel = true }],
        };
        string? cancelled = null;
        var cut = ctx.Render<ClientAwayList>(p => p
            .Add(x => x.Availability, new ApptAvailabilityDto { Name = "Ana Client", IsClient = true, CanChange = true, Away = [away] })
            .Add(x => x.Centre, new ApptCentreDto { Now = now })
            .Add(x => x.OnCancelVisits, key => cancelled = key));
        Assert.Contains("Holiday", cut.Markup);
        // The cancel button hands the absence's key to OnCancelVisits.
        cut.Find("button[data-act=cancel]").Click();
        Assert.Equal("away-1", cancelled);
    }

    [Fact]
    public void Where_a_shift_started_is_picked_and_saved()
    {
        // Only the place save is answered.
        using var ctx = With(name => name == "SetVisitPlaceAtAsync" ? Task.FromResult(new ApptWriteResultDto()) : null);
        var detail = new ApptShiftDetailDto
        {
            Card = new ApptShiftCardDto { Key = "shift-1", Version = 3 },
            KmOptions = new ApptKmOptionsDto { StartedAt = new ApptPlaceAtDto { Booked = "The office" }, Places = [new ApptPlaceChoiceDto { Id = 5, Name = "The depot" }] },
        };
        var cut = ctx.Render<VisitPlaceAt>(p => p.Add(x => x.Detail, detail));
        Assert.Contains("The depot", cut.Markup);
        // Choosing place 5 saves at once. The request carries the card's key and that place id,
        // with Finished false.
        cut.Find("select").Change("5");
        var sent = Sent<ApptPlaceAtRequest>("SetVisitPlaceAtAsync");
        Assert.Equal(("shift-1", 5, false), (sent.Key, sent.PlaceId, sent.Finished));
    }

    [Fact]
    public void Pay_run_locking_shows_the_team_leaders_and_reminds_one()
    {
        // The permissions, the locking data with one leader who has 2 shifts left, and the
        // reminder are answered.
        using var ctx = With(name => name switch
        {
            "GetCurrentUserPermissionsAsync" => Task.FromResult(new UserPermissionsDto { RoleRank = 10000 }),
            "GetPayrollLockingAsync" => Task.FromResult(new PayrollLockingDto { Leaders = [new PayrollLockingLeaderDto { LeaderId = 4, Name = "Tia Leader", Left = 2 }] }),
            "RemindApprovalsAsync" => Task.FromResult(new PayrollRemindResultDto { Count = 2 }),
            _ => null,
        });
        var cut = ctx.Render<PayrollLockingPane>();
        // The click is inside WaitForAssertion, so it is retried until the loaded pane draws the
        // Team leaders button.
        cut.WaitForAssertion(() => cut.FindAll("button").Single(b => b.TextContent.Contains("Team leaders")).Click());
        Assert.Contains("Tia Leader", cut.Markup);
        // Remind sends the leader's id, 4.
        cut.FindAll("button").Single(b => b.TextContent == "Remind").Click();
        Assert.Equal(4, Sent<PayrollRemindRequest>("RemindApprovalsAsync").LeaderId);
    }

    [Fact]
    public void A_policy_check_shows_the_gap_puts_it_back_and_saves_as_a_draft()
    {
        // Both the draft save and the keep-as-draft call are answered.
        using var ctx = With(name => name switch
        {
            "SaveGovPolicyDraftAsync" => Task.FromResult<GovPolicyDraftSavedDto?>(new GovPolicyDraftSavedDto()),
            "KeepGovImportAsDraftAsync" => Task.FromResult<GovWriteResultDto?>(new GovWriteResultDto()),
            _ => null,
        });
        // The page holds a heading and a sentence, but the blocks cover only the heading, so the
        // sentence is the gap the check shows.
        var draft = new GovPolicyDraftDto
        {
            DocumentId = 8, Pages = ["Purpose\nStaff wash their hands before every visit."],
            Blocks = [new PolicyBlock("b1", PolicyBlockKind.Paragraph, "Purpose")],
        };
        var cut = ctx.Render<GovPolicyCheck>(p => p
            .Add(x => x.Index, new GovIndex(new GovCentreDto { Today = new DateTime(2026, 3, 2) }))
            .Add(x => x.Document, new GovDocumentDto { Id = 8, Title = "Hand hygiene" })
            .Add(x => x.Draft, draft));
        Assert.Contains("Staff wash their hands", cut.Find(".gvp-gap").TextContent);
        cut.FindAll("button").Single(b => b.TextContent == "Put it back").Click();
        // The second radio option is chosen before saving, and the save then also sends the
        // keep-as-draft call.
        cut.FindAll("input[type=radio]")[1].Change(true);
        cut.FindAll("button").Single(b => b.TextContent == "Save as a draft").Click();
        // The one block plus the sentence put back makes two blocks. The keep-as-draft request
        // names document 8.
        Assert.Equal(2, Sent<SaveGovPolicyDraftRequest>("SaveGovPolicyDraftAsync").Blocks.Count);
        Assert.Equal(8, Sent<GovPolicyNotApprovedRequest>("KeepGovImportAsDraftAsync").DocumentId);
    }

    [Fact]
    public void More_than_200_policy_files_dropped_at_once_are_all_taken()
    {
        using var ctx = With(_ => null);
        var cut = ctx.Render<GovImportDrawer>(p => p
            .Add(x => x.Index, new GovIndex(new GovCentreDto { Today = new DateTime(2026, 3, 2) }))
            .Add(x => x.Open, true));
        // 201 files are uploaded in one go, one more than 200.
        cut.FindComponent<Microsoft.AspNetCore.Components.Forms.InputFile>().UploadFiles(
            Enumerable.Range(1, 201).Select(i => InputFileContent.CreateFromText("Purpose", $"policy-{i}.pdf")).ToArray());
        // The last file's name showing up means none of the 201 files was dropped.
        cut.WaitForAssertion(() => Assert.Contains("policy-201.pdf", cut.Markup), TimeSpan.FromSeconds(10));
    }

    [Fact]
    public void A_new_letter_is_written_and_saved()
    {
        using var ctx = With(name => name == "SaveCommsLetterAsync" ? Task.FromResult(new CommsWriteResultDto { Id = 3 }) : null);
        var cut = ctx.Render<CommsLetterEditor>(p => p
            .Add(x => x.Viewer, new CommsViewerDto { Name = "Mere" })
            .Add(x => x.Pictures, new Dictionary<int, string>()));
        // The first cml-in input takes the letter's name and the second its subject.
        cut.Find("input.cml-in").Input("Welcome");
        cut.FindAll("input.cml-in")[1].Input("Kia ora");
        cut.FindAll("button").Single(b => b.TextContent == "Save").Click();
        var sent = Sent<SaveCommsLetterRequest>("SaveCommsLetterAsync");
        Assert.Equal(("Welcome", "Kia ora"), (sent.Name, sent.Subject));
    }

    [Fact]
    public void Organisation_settings_show_leave_cover_and_save_a_change()
    {
        // Reading and updating both return one leave kind with Moves false.
        using var ctx = With(name => name switch
        {
            "GetLeaveCoverSettingsAsync" or "UpdateLeaveCoverSettingsAsync" => Task.FromResult(new LeaveCoverSettingsDto
            {
                Kinds = [new LeaveCoverKindDto { Key = "leave", Name = "Leave requests", Moves = false, Default = false }],
            }),
            _ => null,
        });
        var cut = ctx.Render<SettingsPane>(p => p.Add(x => x.Version, 1));
        cut.WaitForAssertion(() => Assert.Contains("Leave requests", cut.Markup));
        // The first "Person covering" button changes the leave kind, so the saved request holds
        // one change for "leave" carrying true.
        cut.FindAll("button").First(b => b.TextContent == "Person covering").Click();
        cut.FindAll("button").Single(b => b.TextContent == "Save changes").Click();
        Assert.Equal([new LeaveCoverKindChange("leave", true)], Sent<UpdateLeaveCoverSettingsRequest>("UpdateLeaveCoverSettingsAsync").Kinds);
    }

    [Fact]
    public void Property_settings_add_an_office_at_the_address_looked_up()
    {
        // The lookup returns a full address whatever is typed.
        using var ctx = With(name => name == "GeocodeDetailsAsync" ? Task.FromResult(new AddressDetailsDto(null, null, "1 Queen Street", "Auckland Central", "Auckland", "1010")) : null);
        var draft = new PropertySettingsDraft(new PropertySettingsDto());
        var cut = ctx.Render<PropertySettingsSection>(p => p.Add(x => x.Draft, draft));
        cut.FindAll("button").Single(b => b.TextContent == "Add an office").Click();
        cut.Find("input[aria-label=\"The office's name\"]").Input("City office");
        cut.Find("input[aria-label=\"The office's address\"]").Input("1 queen st");
        cut.FindAll("button").Single(b => b.TextContent == "Add").Click();
        // The typed address goes to the lookup exactly as typed, and the office is added to the
        // draft's NewOffices under the typed name.
        Assert.Equal("1 queen st", _calls.Single(c => c.Name == "GeocodeDetailsAsync").Args![0]);
        Assert.Equal("City office", Assert.Single(draft.NewOffices).Name);
    }
}
