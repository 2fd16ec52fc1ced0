/*
 * Checks ProfileJournals.OffersReview, which offers a review only to a key holder, on another
 * author's entry that is in a waiting status.
 */
using EvtaRel.UI.Profile;

namespace Raldalio.Tests.UI.People;

public class ProfileJournalsTests
{
    /// <summary>
    /// Statuses 1 and 4 count as waiting, and 5 does not. Having no key, being the entry's author,
    /// or having a null status each remove the offer.
    /// </summary>
    [Theory]
    [InlineData(true, 1, 5, 9, true)]
    [InlineData(true, 4, 5, 9, true)]
    [InlineData(false, 1, 5, 9, false)]
    [InlineData(true, 1, 9, 9, false)]
    [InlineData(true, 5, 5, 9, false)]
    [InlineData(true, null, 5, 9, false)]
    public void Review_is_for_a_key_holder_on_someone_elses_waiting_entry(bool key, int? status, int author, int reader, bool offered)
    {
        Assert.Equal(offered, ProfileJournals.OffersReview(key, status, author, reader));
    }
}
