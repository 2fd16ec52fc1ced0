using Bunit;
using EvtaRel.Hybrid;
using EvtaRel.UI.Services.OfflineSignIn;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Raldalio.Client.Offline;
using Raldalio.Core.Offline;
using Raldalio.Core.Offline.Copy;
using Raldalio.Core.Offline.Sealing;
using WebHead;

namespace Raldalio.Tests.UI;

// Signing in on this computer when Raldalio is not answering: the sign-in page draws what the offline
// gate decides and says how the offline sign-in ended. The web head's registrations, with offline sign-in
// switched on and added as the desktop host adds it, and a service that does not answer.
public class OfflineSignInOfferTests
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(30);
    private static readonly OfflineAccount Account = new(Guid.NewGuid(), Guid.NewGuid());

    private static BunitContext Computer(Action<IServiceCollection>? more = null)
    {
        var ctx = new BunitContext();
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        ctx.Services.Options.ValidateScopes = false;
        var config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["ApiSettings:BaseUrl"] = "http://127.0.0.1:9/",
            [OfflineSignInSettings.VaultEnabledKey] = "true",
            [OfflineSittingSettings.CopyEnabledKey] = "true",
        }).Build();
        ctx.Services.AddSingleton<IConfiguration>(config);
        // The host's pieces that the UI only stands in for: an index that keeps, and a PIN window.
        ctx.Services.AddSingleton<IOfflineEnrolmentIndex, MemoryOfflineEnrolmentIndex>();
        ctx.Services.AddSingleton<IPinPrompt, TypedPin>();
        ctx.Services.AddWebHead(config);
        ctx.Services.AddOfflineSitting(config);
        more?.Invoke(ctx.Services);
        return ctx;
    }

    private static IRenderedComponent<Routes> SignIn(BunitContext ctx, string username)
    {
        var app = ctx.Render<Routes>();
        app.WaitForAssertion(() => app.Find("#login-username"), Wait);
        app.Find("#login-username").Input(username);
        app.Find("#login-password").Input("pass-1");
        app.InvokeAsync(() => app.FindAll("button").First(b => b.TextContent.Contains("Sign in")).Click()).Wait();
        return app;
    }

    [Fact]
    public void An_enrolment_whose_device_key_cannot_be_read_is_explained_and_no_PIN_offered()
    {
        using var ctx = Computer();
        var keys = ctx.Services.GetRequiredService<IOfflineLocalKeys>();
        using (var hasher = new NamingHasher(keys.NamingKeyAsync(Account).Result!))
        {
            var enrolment = new OfflineEnrolmentRecord(Guid.NewGuid(), Account.TenantId, Account.AccountId,
                OfflineUsername.Hash(hasher, "ann"), DateTime.UtcNow, OfflineDeviceStatus.Active,
                "", "device-key", "pin-key", "naming-key", false);
            Assert.True(ctx.Services.GetRequiredService<IOfflineEnrolmentStore>().WriteAsync(enrolment).Result.Kept);
        }

        var app = SignIn(ctx, "ann");

        app.WaitForAssertion(() => Assert.Equal("The offline copy could not be read just now. Try again.",
            app.Find(".auth-card[role=status] p").TextContent), Wait);
        Assert.DoesNotContain(app.FindAll("button"), b => b.TextContent.Contains("Sign in on this computer"));
    }

    [Fact]
    public void A_PIN_offered_is_asked_for_and_a_copy_not_enrolled_here_says_why()
    {
        using var ctx = Computer(s => s.AddSingleton<IOfflineSignInGate, PinOffered>());

        var app = SignIn(ctx, "ann");
        app.WaitForAssertion(() => Assert.Contains(app.FindAll("button"), b => b.TextContent.Contains("Sign in on this computer")), Wait);
        app.InvokeAsync(() => app.FindAll("button").First(b => b.TextContent.Contains("Sign in on this computer")).Click()).Wait();

        app.WaitForAssertion(() =>
        {
            var error = app.FindAll(".ds-inline-error").Single(e => e.QuerySelector(".ds-inline-error-title")!.TextContent == "Offline sign-in did not open");
            Assert.Equal(OfflineSittingChecks.SentenceFor(SittingRefusal.NotEnrolled), error.QuerySelector(".ds-inline-error-message")!.TextContent);
        }, Wait);
        Assert.Equal(1, ((TypedPin)ctx.Services.GetRequiredService<IPinPrompt>()).Asked);
    }

    // What OfflineSignInGate decides when the copy may be opened with the PIN; reaching it for real takes a
    // device key in the Windows vault.
    private sealed class PinOffered : IOfflineSignInGate
    {
        public Task<OfflineSignInDecision> DecideAsync(string username, Guid? tenantId = null, CancellationToken cancellationToken = default)
            => Task.FromResult(new OfflineSignInDecision(OfflineSignInChoice.OfferPin, "Your offline copy is from this morning.", Account));

        public Task<OfflineSignInDecision> DecideAtCoverAsync(OfflineAccount account, CancellationToken cancellationToken = default)
            => DecideAsync("");
    }

    // The host's PIN window, answered with a PIN.
    private sealed class TypedPin : IPinPrompt
    {
        public int Asked { get; private set; }

        public bool IsAvailable => true;

        public Task<PinPromptAnswer?> AskAsync(PinPromptRequest request, CancellationToken cancellationToken = default)
        {
            Asked++;
            PinSecret.TryCreate("482916", out var pin);
            return Task.FromResult<PinPromptAnswer?>(new PinPromptAnswer(pin!));
        }
    }
}
