/*
 * Tests the two JournalPhotoSend checks: how many more photos an entry can take, and whether a
 * single file may be sent.
 */
using Raldalio.Client;

namespace Raldalio.Tests.UI;

public class JournalPhotoSendTests
{
    /// <summary>
    /// Trace, with the limit of five these cases show: 0 kept + 0 chosen leaves 5, and 2 + 1 leaves
    /// 2. 4 + 3 would be 5 − 7 = −2, but Room gives 0, so it never goes negative.
    /// </summary>
    [Theory]
    [InlineData(0, 0, 5)]
    [InlineData(2, 1, 2)]
    [InlineData(4, 3, 0)]
    public void An_entry_takes_photos_up_to_its_limit(int kept, int chosen, int room) =>
        Assert.Equal(room, JournalPhotoSend.Room(kept, chosen));

    /// <summary>
    /// Problem is null when the file may go. A PDF is refused by its type, 11 MiB by the size cap,
    /// and an empty file is refused as well.
    /// </summary>
    [Theory]
    [InlineData("image/jpeg", 1024L, true)]
    [InlineData("application/pdf", 1024L, false)]
    [InlineData("image/png", 11L * 1024 * 1024, false)]
    [InlineData("image/png", 0L, false)]
    public void A_photo_goes_only_when_it_is_a_picture_within_the_cap(string type, long size, bool goes) =>
        Assert.Equal(goes, JournalPhotoSend.Problem(type, size) is null);
}
