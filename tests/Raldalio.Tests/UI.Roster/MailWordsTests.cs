/*
 * Checks the sentences MailWords builds about which asks a message replies to and where an ask
 * stands.
 */
using EvtaRel.UI.Mail;
using Raldalio.Application.DTOs.Mail;

namespace Raldalio.Tests.UI.Roster;

public class MailWordsTests
{
    private static MailReplyToDto To(bool carried, bool you, string name) =>
        new() { AskMessageId = 1, Carried = carried, AskerIsYou = you, AskerName = name };

    [Fact]
    public void Reply_for_puts_stated_before_carried_and_you_first()
    {
        // Four links: one carried, one from you, and two from the same other asker; stated ones
        // come first with you leading and the repeat merged, then the carried one in a sentence of
        // its own.
        var item = new MailItemDto { RepliesTo = [To(true, false, "Bo"), To(false, false, "Ann"), To(false, true, "Me"), To(false, false, "Ann")] };

        Assert.Equal("The reply you and Ann asked for. Taken as the reply Bo asked for.", MailWords.ReplyFor(item));
    }

    [Fact]
    public void Reply_for_a_message_that_answers_nothing_is_null() =>
        Assert.Null(MailWords.ReplyFor(new MailItemDto()));

    [Fact]
    public void Ask_stands_lists_sent_replies_before_your_pending_one_and_who_is_still_asked()
    {
        var now = new DateTime(2026, 5, 6, 12, 0, 0);
        var item = new MailItemDto
        {
            Asked = new MailAskedDto
            {
                People =
                [
                    new() { Name = "You", IsYou = true, State = "replied", Pending = true },
                    new() { Name = "Ann", State = "replied" },
                    new() { Name = "Bo", State = "asked" },
                ],
            },
        };

        // Sent replies are listed first, then your unsent one, then everyone still asked.
        var said = MailWords.AskStands(item, now);

        Assert.Equal(["Ann replied.", "Your reply is not sent yet.", "Still to reply: Bo."], said);
    }
}
