/*
 * Renders the pharmacies pane for an organisation with one pharmacy and one person, opens the
 * People segment, and checks that the person is listed. The API answers only the pharmacies centre
 * request.
 */
using Bunit;
using EvtaRel.UI.Residential;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Raldalio.Application.DTOs.ResidentialHouses;
using Raldalio.Tests.UI.Roster;
using WebHead;

namespace Raldalio.Tests.UI.Residential;

// The pharmacies' People segment opens when the organisation has one pharmacy.
public class PharmaciesPaneTests
{
    [Fact]
    public void One_pharmacy_opens_its_people()
    {
        // One pharmacy and one person tied to it by PharmacyId.
        var centre = new PharmaciesCentreDto
        {
            Pharmacies = [new PharmacyRowDto { Id = 1, Name = "Kauri Chemist" }],
            People = [new PharmacyPersonDto { Id = 2, PharmacyId = 1, PharmacyName = "Kauri Chemist", FirstName = "Pita", LastName = "Rangi" }],
        };
        using var ctx = new BunitContext();
        // Loose interop lets components call JavaScript without each call being set up, and the
        // configuration feeds AddWebHead the API base URL.
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        ctx.Services.Options.ValidateScopes = false;
        var config = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["ApiSettings:BaseUrl"] = "http://127.0.0.1:9/" }).Build();
        ctx.Services.AddSingleton<IConfiguration>(config);
        ctx.Services.AddWebHead(config);
        ctx.Services.AddSingleton(ApiStub.With((name, _) => name == "GetPharmaciesCentreAsync" ? Task.FromResult(centre) : null));
        var pane = ctx.Render<PharmaciesPane>();

        // The pane loads asynchronously, so finding and clicking the People button is retried
        // until the button exists.
        pane.WaitForAssertion(() => pane.FindAll("button").First(b => b.TextContent.Contains("People")).Click());

        // The person's first name appears once the segment has rendered.
        pane.WaitForAssertion(() => Assert.Contains("Pita", pane.Markup));
    }
}
