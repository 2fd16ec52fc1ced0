using System.Linq;
using Raldalio.Application.DTOs.Meetings;
using Raldalio.Application.Help;
using Raldalio.Core.Enums;
using Raldalio.Core.Meetings;

namespace Raldalio.Client.Meetings;

/// <summary>The minute's slide as it would be shown to the room.</summary>
/// <remarks>
/// The state is built from the meeting and one of its items alone, so a slide
/// can be previewed whether or not the meeting is running. The wording comes
/// from <see cref="MeetingSlides"/>, <see cref="MeetingProperRules"/> and
/// <see cref="MeetingTryScreens"/> in Core, so every reader of a slide shows
/// the same words.
/// </remarks>
public static class MeetingSlidePreview
{
    /// <summary>The state of the minute's screen while that slide is on it.</summary>
    public static MeetingScreenStateDto Of(MeetingDetailDto m, MeetingItemDto item,
        bool guideWords = false)
    {
        // Items are ordered by Ordinal so the index and count match the agenda as it is shown,
        // whatever order the list came in.
        var items = m.Items.OrderBy(i => i.Ordinal).ToList();
        // This is -1 when the item is not yet on the agenda; ItemIndex and ItemCount then treat it
        // as one more item at the end.
        var at = items.FindIndex(i => i.Id == item.Id);

        // Status and Phase are fixed to a running, admitting meeting, so the preview looks like
        // the live screen even for a meeting that has not started.
        var state = new MeetingScreenStateDto
        {
            MeetingId  = m.Id,
            Title      = m.Title,
            Place      = m.Place,
            StartsAt   = m.StartsAt,
            Status     = MeetingStatus.Live,
            RoomCode      = m.RoomCode,
            RoomCodeShown = MeetingRules.ShowCode(m.RoomCode),
            Phase         = MeetingPhase.Admitting,
            Item       = item,
            ItemIndex  = at < 0 ? items.Count + 1 : at + 1,
            ItemCount  = items.Count + (at < 0 ? 1 : 0),
        };

        switch (item.Kind)
        {
            case MeetingItemKind.Slide:
            {
                // An item not yet on the agenda is added at the end, so the
                // preview shows it where it would go.
                var topics = items
                    .Select(i => (i.Id, i.Title, Proper: i.Kind == MeetingItemKind.Slide
                                    && i.Layout == MeetingSlideLayout.ApologiesMessages))
                    .ToList();
                // For a new item, the proper flag comes from its own layout, as it would once it
                // is added.
                if (at < 0)
                    topics.Add((item.Id, item.Title,
                        item.Layout == MeetingSlideLayout.ApologiesMessages));
                var (agenda, mark) = MeetingSlides.AgendaOf(topics, item.Id);

                var lines = MeetingSlides.Lines(item.Layout, item.Body,
                    new MeetingSlides.Facts(m.Title, m.StartsAt, m.HostName, m.Place, agenda, mark));
                state.SlideLines     = [.. lines];
                state.SlideLineCount = lines.Count;
                // Only the apologies layout carries the mark; other slide layouts leave it null,
                // so the screen highlights no agenda line.
                state.SlideMark      = item.Layout == MeetingSlideLayout.ApologiesMessages ? mark : null;
                // The item's own background and font win, and the meeting's are used when the item
                // has none.
                state.SlideBackground = item.Background ?? m.SlideBackground;
                state.SlideFont       = item.Font       ?? m.SlideFont;
                // Only layouts that take a pattern get one; the item's own
                // choice wins over the meeting's.
                state.SlidePattern    = MeetingSlides.TakesPattern(item.Layout)
                    ? item.Pattern ?? m.SlidePattern
                    : MeetingSlidePattern.None;
                break;
            }
            case MeetingItemKind.Discussion:
            case MeetingItemKind.Decision:
            {
                // The agenda is shown with this item marked; an item not yet
                // on it is added at the end.
                var topics = items
                    .Select(i => (i.Id, i.Title, Proper: i.Kind == MeetingItemKind.Slide
                                    && i.Layout == MeetingSlideLayout.ApologiesMessages))
                    .ToList();
                // On this path a new item is never flagged proper, because only a slide item can
                // be.
                if (at < 0)
                    topics.Add((item.Id, item.Title, false));
                var (agenda, mark) = MeetingProperRules.AgendaWithSelf(topics, item.Id);
                state.SlideLines     = [.. agenda];
                state.SlideLineCount = agenda.Count;
                state.SlideMark      = mark;

                // A discussion shows the points the chair typed in the body;
                // a decision lists the matters still arising.
                state.TopicPoints = item.Kind == MeetingItemKind.Discussion
                    ? MeetingRules.SlideLines(item.Body).ToList()
                    : [.. m.Arising
                        .Where(a => a.State == MeetingActionState.Arising)
                        .Select(a => MeetingProperRules.ArisingLine(a.Number, a.What, a.DueOn))];
                break;
            }
            case MeetingItemKind.Video:
                // The body holds the video link, and only its YouTube id is sent to the room.
                state.VideoId = MeetingRules.YouTubeId(item.Body);
                break;
            case MeetingItemKind.Help:
                var guide = HelpGuides.Find(item.Body);
                // A body that names no known guide leaves the guide fields unset, and the slide
                // shows no guide.
                if (guide is not null)
                {
                    state.GuideId    = guide.Id;
                    state.GuideTitle = guide.Title;
                    // The guide's words are sent only when asked for.
                    if (guideWords)
                        state.GuideHtml = HelpGuides.Html(guide.Id);
                }
                break;
            case MeetingItemKind.Try:
                // An unknown key leaves the try fields unset, in the same way as an unknown help
                // guide.
                var tryScreen = MeetingTryScreens.Find(item.Body);
                if (tryScreen is not null)
                {
                    state.TryKey   = tryScreen.Key;
                    state.TryLabel = tryScreen.Label;
                    state.TryHint  = tryScreen.Hint;
                }
                break;
            // Every kind not named above is treated as a question item here.
            default:
                // The room sees only how many questions there are, not who
                // asked them or the answers.
                state.SlideLines = [item.QuestionCount == 1
                    ? "1 question"
                    : $"{item.QuestionCount} questions"];
                break;
        }

        return state;
    }
}
