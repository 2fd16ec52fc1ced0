/*
 * Renders UserProfile with bUnit and the web head's services, then uses reflection to swap in a
 * model whose user has two phone numbers and two emails, each with the first one primary. It then
 * calls the private SetPrimaryAsync on the second entry. The stub captures the UpdateUserRequest,
 * and the test checks that only the chosen entry is marked primary.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using Bunit;
using EvtaRel.UI.Profile;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Raldalio.Application.DTOs.Users;
using Raldalio.Tests.UI.Roster;
using WebHead;

namespace Raldalio.Tests.UI.Profile;

public class UserProfileTests
{
    [Theory]
    [InlineData("09 555 222", false)]
    [InlineData("ana@home.nz", true)]
    public async Task Making_a_number_or_address_primary_sends_it_as_the_one_primary(string chosen, bool isEmail)
    {
        UpdateUserRequest? sent = null;
        using var ctx = new BunitContext();
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        ctx.Services.Options.ValidateScopes = false;
        var config = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["ApiSettings:BaseUrl"] = "http://127.0.0.1:9/" }).Build();
        ctx.Services.AddSingleton<IConfiguration>(config);
        ctx.Services.AddWebHead(config);
        // This is registered after AddWebHead; when one instance of a type is resolved, the
        // container returns its last registration.
        ctx.Services.AddSingleton(ApiStub.With((name, args) =>
        {
            if (name != "UpdateUserAsync") return null;
            // The request is the call's second argument.
            sent = (UpdateUserRequest)args![1]!;
            return Task.CompletedTask;
        }));
        var page = ctx.Render<UserProfile>(p => p.Add(u => u.Id, 7));
        // Creates a ProfileModel without running any constructor, so only the User set below is
        // populated.
        var model = (ProfileModel)RuntimeHelpers.GetUninitializedObject(typeof(ProfileModel));
        typeof(ProfileModel).GetProperty(nameof(ProfileModel.User))!.SetValue(model, new UserDetailDto
        {
            Id = 7, FirstName = "Ana", LastName = "Tui",
            PhoneNumbers = [new() { Id = 1, Number = "021 555 111", IsPrimary = true }, new() { Id = 2, Number = "09 555 222" }],
            Emails = [new() { Id = 3, Email = "ana@work.nz", IsPrimary = true }, new() { Id = 4, Email = "ana@home.nz" }],
        });
        typeof(UserProfile).GetField("_model", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(page.Instance, model);
        var setPrimary = typeof(UserProfile).GetMethod("SetPrimaryAsync", BindingFlags.NonPublic | BindingFlags.Instance)!;

        // Only the chosen value and the isEmail flag are filled in; the row's other two arguments
        // are passed as null!.
        await page.InvokeAsync(() => (Task)setPrimary.Invoke(page.Instance, [new ContactPointRow("Home", null!, null!, chosen, isEmail)])!);

        // Entries keep their order: the old primary becomes false and the chosen second entry
        // becomes true.
        Assert.Equal([false, true], isEmail ? sent!.Emails!.Select(e => e.IsPrimary) : sent!.PhoneNumbers!.Select(n => n.IsPrimary));
    }
}
