/*
 * Renders PersonPhoto for user 1 and then for user 2, and makes user 1's photo arrive last. The
 * test checks that the component shows only the photo of the person it is now showing.
 */
using Bunit;
using EvtaRel.UI.People;
using Microsoft.Extensions.DependencyInjection;
using Raldalio.Tests.UI.Roster;

namespace Raldalio.Tests.UI.People;

/// <summary>A person's photo, shown for one person and then for another.</summary>
public class PersonPhotoTests
{
    [Fact]
    public void A_photo_that_answers_after_the_next_person_is_not_shown()
    {
        var first = new TaskCompletionSource<byte[]?>();
        var second = new TaskCompletionSource<byte[]?>();
        using var ctx = new BunitContext();
        ctx.Services.AddSingleton(ApiStub.With((name, args) =>
            name == "GetUserPhotoAsync" ? ((int)args![0]! == 1 ? first.Task : second.Task) : null));

        var cut = ctx.Render<PersonPhoto>(p => p.Add(x => x.UserId, 1));
        cut.Render(p => p.Add(x => x.UserId, 2));
        // The completions run on the renderer's dispatcher through InvokeAsync. The later person's
        // bytes answer first.
        cut.InvokeAsync(() => second.SetResult([2, 2, 2, 2])).Wait();
        cut.InvokeAsync(() => first.SetResult([1, 1, 1, 1])).Wait();

        // The test looks for user 2's bytes in their base64 form in the markup.
        cut.WaitForAssertion(() => Assert.Contains(Convert.ToBase64String([2, 2, 2, 2]), cut.Markup));
    }
}
