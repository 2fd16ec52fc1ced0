/*
 * Drives the person picker through a stubbed API client. Each call's name and arguments are
 * logged, the two search methods answer with one person each, and text is typed into the input
 * before the test looks. Arg reads a logged argument back by its parameter name, so the tests
 * check what the picker asked for and not only what it showed.
 */
using Bunit;
using EvtaRel.UI.Forms;
using Microsoft.Extensions.DependencyInjection;
using Raldalio.Application.DTOs.Common;
using Raldalio.Application.DTOs.Forms;
using Raldalio.Application.DTOs.Users;
using Raldalio.Core.Enums;
using Raldalio.Tests.UI.Roster;

namespace Raldalio.Tests.UI.Forms;

// A person field with no form record behind it, as Issue property and New form use it.
public class FormPersonPickTests
{
    /// <summary>
    /// Every call the stub receives, in order; Arg reads the last one with a given name.
    /// </summary>
    private readonly List<(string Name, object?[]? Args)> _calls = [];

    private IRenderedComponent<FormPersonPick> Typed(BunitContext ctx, Action<ComponentParameterCollectionBuilder<FormPersonPick>> parameters)
    {
        // Calls other than the two searches answer null.
        ctx.Services.AddSingleton(ApiStub.With((name, args) =>
        {
            _calls.Add((name, args));
            return name switch
            {
                "GetUsersAsync" => Task.FromResult(new PagedResult<UserListDto> { Items =
                [
                    new UserListDto(5, null, "Ann Smith", "Ann Smith", "", "", "", UserType.Staff, 2, "Support worker", AuthorityLevel.Staff,
                        null, null, true, default, null, null, null, null, null, [], [], null, null, null, null, null, null, null, null, []),
                ] }),
                "GetFormPeopleToAskAsync" => Task.FromResult(new List<FormPersonChoiceDto> { new() { Id = 6, Name = "Ben Ng", Line = "Team leader" } }),
                _ => null,
            };
        }));
        var cut = ctx.Render<FormPersonPick>(parameters);
        // The typed text becomes the search argument that the first test checks.
        cut.Find("input").Input("An");
        return cut;
    }

    private object? Arg(string call, string parameter)
    {
        // Finds the parameter by name on the interface, so a renamed parameter gives index -1 and
        // the array read throws rather than returning the wrong argument.
        var method = typeof(Raldalio.Client.IRaldalioApiClient).GetMethod(call)!;
        var at = Array.FindIndex(method.GetParameters(), p => p.Name == parameter);
        return _calls.Last(c => c.Name == call).Args![at];
    }

    [Fact]
    public void With_no_record_the_people_are_searched_narrowed_to_the_positions_and_levels()
    {
        using var ctx = new BunitContext();
        var cut = Typed(ctx, p => p
            .Add(x => x.Positions, new[] { 4 })
            .Add(x => x.Levels, new[] { AuthorityLevel.Staff }));

        cut.WaitForAssertion(() => Assert.Contains("Ann Smith", cut.Markup));
        Assert.Equal("An", Arg("GetUsersAsync", "search"));
        Assert.Equal([4], (IEnumerable<int>)Arg("GetUsersAsync", "roleIds")!);
        Assert.Equal([AuthorityLevel.Staff], (IEnumerable<AuthorityLevel>)Arg("GetUsersAsync", "authorityLevels")!);
        // Clients are kept out of the user types searched, whatever positions or levels are asked
        // for.
        Assert.DoesNotContain((IEnumerable<UserType>)Arg("GetUsersAsync", "userTypes")!, t => t == UserType.Client);
    }

    // A question put to a named person asks on the record it is put on.
    [Fact]
    public void Asking_searches_the_people_who_may_be_asked_on_that_record()
    {
        using var ctx = new BunitContext();
        var cut = Typed(ctx, p => p.Add(x => x.AskOn, 12));

        cut.WaitForAssertion(() => Assert.Contains("Ben Ng", cut.Markup));
        // With AskOn set, the picker uses the people-to-ask read and passes it the record id.
        Assert.Equal(12, Arg("GetFormPeopleToAskAsync", "recordId"));
    }
}
