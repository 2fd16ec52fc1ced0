/*
 * Renders PayrollCentre with the web head's registrations and an API stub. The stub grants
 * administration and returns a pay run period whose lock date equals the fortnight's last day. The
 * test checks that the end-pay-run confirm dialog states that lock date as a short day, month and
 * year.
 */
using Bunit;
using EvtaRel.UI.Components;
using EvtaRel.UI.Payroll;
using EvtaRel.UI.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Raldalio.Application.DTOs.Payroll;
using Raldalio.Application.DTOs.Users;
using Raldalio.Tests.UI.Roster;
using WebHead;

namespace Raldalio.Tests.UI;

// The end-of-pay-run dialog names the lock date as a day, as the line beside it does.
public class PayrollEndWordsTests
{
    [Fact]
    public void A_lock_date_that_already_covers_the_fortnight_is_said_as_a_day()
    {
        using var ctx = new BunitContext();
        // Loose mode makes JavaScript calls from the components return defaults instead of failing
        // the render.
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        // Scope validation is off so scoped services the registrations add can be resolved from
        // the root provider.
        ctx.Services.Options.ValidateScopes = false;
        var config = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["ApiSettings:BaseUrl"] = "http://127.0.0.1:9/" }).Build();
        ctx.Services.AddSingleton<IConfiguration>(config);
        ctx.Services.AddWebHead(config);
        // Only these two API calls are answered. Every other name falls to null, which the stub is
        // given for all other calls.
        ctx.Services.AddSingleton(ApiStub.With((name, _) => name switch
        {
            "GetCurrentUserPermissionsAsync" => Task.FromResult(new UserPermissionsDto { Administers = true }),
            "GetPayRunPeriodAsync" => Task.FromResult<PayRunPeriodDto?>(new()
            {
                Fortnight = new() { Start = new DateTime(2026, 11, 30), End = new DateTime(2026, 12, 13) },
                PayrollLockDate = new DateTime(2026, 12, 13),
            }),
            _ => null,
        }));
        // The session is marked authenticated before the render, so the page draws for a signed-in
        // user.
        ctx.Services.GetRequiredService<AuthFlow>().Authenticated(Guid.NewGuid(), "admin", []);

        var cut = ctx.Render<PayrollCentre>();

        // WaitForAssertion retries after each render because the period arrives asynchronously.
        // The dialog is picked out by its title prefix, and the trailing space in the expected
        // text is part of the check.
        cut.WaitForAssertion(() => Assert.Contains("so it stays at 13 Dec 26. ",
            cut.FindComponents<DsConfirm>().Single(c => c.Instance.Title.StartsWith("End the pay run")).Instance.Body));
    }
}
