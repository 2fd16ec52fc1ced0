using Bunit;
using EvtaRel.UI.Components;
using Microsoft.Extensions.DependencyInjection;

namespace Raldalio.Tests.UI;

public class JournalPhotosTests
{
    // A photo open in the full view is closed when the entry's list gets shorter under it.
    [Fact]
    public void A_photo_list_cut_short_under_the_open_photo_closes_the_view()
    {
        using var ctx = new BunitContext();
        ctx.Services.AddSingleton(WaitingApi.With(_ => null));
        var photos = ctx.Render<JournalPhotos>(p => p.Add(j => j.PhotoIds, [4, 5]));
        photos.Find(".jph-link").Click();

        photos.Render(p => p.Add(j => j.PhotoIds, []));

        Assert.DoesNotContain("jph-view", photos.Markup);
    }
}
