/*
 * Renders the residential house drawer's forms and checks what they draw and send. HouseFlows.For
 * builds a form spec from a flow and a context, and HouseDrawer renders that spec as inputs. On
 * save, HouseDrawer calls the API through the delegate registered by Context, and each test
 * captures the request it inspects from that delegate. Saving runs asynchronously, so a test waits
 * until the request is captured before asserting on it.
 */
using Bunit;
using EvtaRel.UI.Residential;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Raldalio.Application.DTOs.Medications;
using Raldalio.Application.DTOs.ResidentialHouses;
using Raldalio.Client.Residential;
using Raldalio.Tests.UI.Roster;
using WebHead;

namespace Raldalio.Tests.UI.Residential;

// The house drawer's forms as they are drawn and sent.
public class HouseDrawerTests
{
    /// <summary>
    /// Shared by every test and never changed; its Today anchors the dose time and the note's
    /// house.
    /// </summary>
    private static readonly HouseDto House = new() { Name = "Kauri", Today = new DateTime(2026, 5, 4) };

    // "Somewhere else" closes the house areas once; the place choice keys its options by value.
    [Fact]
    public void Report_damage_offers_each_place_once()
    {
        // For the damage flow, the location options' values must all differ, and the last one must
        // be the somewhere-else value.
        var spec = HouseFlows.For(HouseFlows.DamageAdd, new HouseFlows.Ctx(House, Property: new HousePropertyDto()));
        var places = spec!.Fields.First(f => f.Key == "location").Options!.Select(o => o.Value).ToList();
        Assert.Equal(places.Distinct(), places);
        Assert.Equal(HouseFlows.SomewhereElse, places[^1]);
    }

    [Fact]
    public void A_dose_given_sends_each_right_ticked()
    {
        RecordDoseRequest? sent = null;
        // Only RecordMedicationDoseAsync is answered, and the request is its third argument.
        using var ctx = Context((name, args) =>
        {
            if (name != "RecordMedicationDoseAsync") return null;
            sent = (RecordDoseRequest)args![2]!;
            return Task.FromResult(new HouseWriteResultDto());
        });
        // The board's current time is eight hours into the house's day.
        var at = House.Today.AddHours(8);
        var cut = ctx.Render<HouseDrawer>(p => p
            .Add(x => x.Flow, HouseFlows.MedDose)
            .Add(x => x.Ctx, new HouseFlows.Ctx(House, Board: new PlaceBoardDto { Day = House.Today, Now = at },
                MedResident: new BoardResidentDto { ClientId = 7, Name = "Ana" }, MedLine: new BoardLineDto { Id = 3, Name = "Panadol", Checked = true })));

        // Ticks every checkbox by index, querying the markup again on each pass because a change
        // can re-render and replace the elements found earlier.
        for (var i = 0; i < cut.FindAll("input[type=checkbox]").Count; i++)
            cut.FindAll("input[type=checkbox]")[i].Change(true);
        // Single fails the test if the save button is missing or appears twice.
        cut.FindAll("button").Single(b => b.TextContent.Trim() == "Save dose").Click();

        cut.WaitForAssertion(() => Assert.NotNull(sent));
        Assert.True(sent!.RightPatient && sent.RightMedication && sent.RightDose && sent.RightRoute && sent.RightTime);
    }

    // A check with options ("Also post to") is ticked house by house and sent as those houses' ids.
    [Fact]
    public void A_note_is_posted_to_the_houses_ticked()
    {
        SaveHouseNoteRequest? sent = null;
        using var ctx = Context((name, args) =>
        {
            if (name != "AddHouseNoteAsync") return null;
            sent = (SaveHouseNoteRequest)args![1]!;
            return Task.FromResult(new HouseWriteResultDto());
        });
        // Two other houses supply the Also post to options; only the second is ticked, so the
        // request should carry just its id, 6.
        var house = new HouseDto { Name = "Kauri", Today = House.Today, OtherHouses = [new() { Id = 5, Name = "Rimu" }, new() { Id = 6, Name = "Totara" }] };
        var cut = ctx.Render<HouseDrawer>(p => p
            .Add(x => x.Flow, HouseFlows.NoteAdd)
            .Add(x => x.Ctx, new HouseFlows.Ctx(house, Notes: new HouseNotesDto { Categories = [new() { Id = 1, Name = "General" }] })));

        cut.Find("input[type=text]").Input("Water off");
        cut.Find("textarea").Input("Until noon");
        // Each house checkbox sits inside the label that holds the house name.
        cut.FindAll("label").Single(l => l.TextContent.Trim() == "Totara").QuerySelector("input")!.Change(true);
        cut.FindAll("button").Single(b => b.TextContent.Trim() == "Save note").Click();

        cut.WaitForAssertion(() => Assert.NotNull(sent));
        Assert.Equal([6], sent!.AlsoHouseIds);
    }

    // A form whose file is required cannot be saved with nothing attached.
    [Fact]
    public void A_receipt_cannot_be_saved_without_its_file()
    {
        // No call is answered; the test reads only the first render.
        using var ctx = Context((_, _) => null);
        var cut = ctx.Render<HouseDrawer>(p => p
            .Add(x => x.Flow, HouseFlows.FundReceipt)
            .Add(x => x.Ctx, new HouseFlows.Ctx(House, Entry: new FundEntryDto { Id = 4, Description = "Groceries" })));

        // With no file attached, the notice asking for required fields is already in the markup.
        Assert.Contains("Fill in everything marked Required.", cut.Markup);
    }

    /// <summary>
    /// Builds a bUnit context with loose JavaScript interop, scope validation off, an in-memory API
    /// base URL registered as configuration and passed to AddWebHead, and the test's API delegate.
    /// </summary>
    private static BunitContext Context(Func<string, object?[]?, object?> api)
    {
        var ctx = new BunitContext();
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        ctx.Services.Options.ValidateScopes = false;
        var config = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["ApiSettings:BaseUrl"] = "http://127.0.0.1:9/" }).Build();
        ctx.Services.AddSingleton<IConfiguration>(config);
        ctx.Services.AddWebHead(config);
        ctx.Services.AddSingleton(ApiStub.With(api));
        return ctx;
    }
}
