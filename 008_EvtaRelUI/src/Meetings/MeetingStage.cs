/*
 * Draws a meeting's big-screen view as a Blazor component from the MeetingScreenStateDto its
 * parent passes in. The render has a top bar, a main area and a footer, and the main area is
 * chosen by the meeting phase and, during slides, by the item's kind and layout. The tree is built
 * by hand in BuildRenderTree, and attributes given a null value are left off, so the stylesheet
 * keys on whichever data attributes are present. OnParametersSetAsync fetches each needed slide
 * picture and stores it as a data URI in a static cache, which every instance shares and which
 * keeps the sixteen most recent; the render reads pictures from that cache. Countdown figures are
 * worked out again from the local clock and ReadAt each time the component renders, and this class
 * sets no timer of its own.
 */
using System.Collections.Concurrent;
using Raldalio.Application.DTOs.Meetings;
using Raldalio.Client;
using Raldalio.Client.Meetings;
using Raldalio.Core.Enums;
using Raldalio.Core.Meetings;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Meetings;

/// <summary>
/// The slide, the scores, the countdown — drawn from the meeting's screen state.
/// </summary>
public class MeetingStage : ComponentBase
{
    /// <summary>The meeting as the screen should show it.</summary>
    [Parameter, EditorRequired]
    public MeetingScreenStateDto State { get; set; } = new();

    /// <summary>
    /// When the state was read, in this browser's clock; the countdown counts from it.
    /// </summary>
    [Parameter]
    public DateTime ReadAt { get; set; }

    /// <summary>
    /// The display window smaller than its monitor (a phone heading to the venue's
    /// screen): the score board shows fewer rows and a video shows as a still.
    /// </summary>
    [Parameter] public bool Compact { get; set; }

    /// <summary>
    /// The site's own guest entrance. Set, the lobby shows it as the address to type.
    /// </summary>
    [Parameter] public string? JoinAddress { get; set; }

    /// <summary>Seconds of the current question left, on this component's own clock.</summary>
    private double SecondsLeft => MeetingsCentreRules.SecondsLeft(State, DateTime.Now, ReadAt);

    /// <summary>How full the countdown bar should be, 0–100.</summary>
    private string BarPercent
    {
        get
        {
            // With no question, or a question of zero or fewer seconds, the bar is empty rather
            // than dividing by zero. For example, a 20-second question with 5 seconds left gives
            // 100 * 5 / 20 = 25, which becomes "25". A negative time left clamps to 0, and a value
            // above the limit clamps to 100.
            var q = State.Question;
            return q is null || q.Seconds <= 0
                ? "0"
                : Pct(Math.Clamp(100 * SecondsLeft / q.Seconds, 0, 100));
        }
    }

    /// <summary>A percentage as the CSS width the markup wants.</summary>
    private static string Pct(double pct)
        => Math.Clamp(pct, 0, 100).ToString("0.#", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// Supplied by dependency injection. In this class it is used only to fetch slide pictures in
    /// OnParametersSetAsync.
    /// </summary>
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>Pictures already asked for, so a slide is fetched once whatever each poll says.</summary>
    private readonly HashSet<(int MeetingId, int PictureId)> _asked = [];

    /// <summary>
    /// Runs on first render and again whenever the parent passes parameters. On each run it works
    /// out whether the current slide needs a picture that is not yet cached. When the task
    /// finishes, ComponentBase renders again, and that render finds the picture in the cache.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // Outside the slide phase no picture is shown, so nothing is fetched.
        if (State.Phase is not MeetingPhase.Slide)
            return;
        // Only a Slide item with a PictureId qualifies. Videos, guides and the other kinds are
        // skipped here.
        if (State.Item is not { Kind: MeetingItemKind.Slide, PictureId: { } id })
            return;

        // The key pairs meeting and picture, so the same picture id in two meetings is cached as
        // two entries.
        var key = (State.MeetingId, id);
        // The cache is checked first, so a picture another instance already stored is not
        // requested again. The HashSet Add returns false for a key already present, so a parameter
        // set that arrives while an earlier fetch is still awaiting returns here instead of
        // starting a second request.
        if (Pictures.ContainsKey(key) || !_asked.Add(key))
            return;

        // A null result means the picture was not found this time; the else branch handles that.
        var picture = await Api.GetMeetingPictureAsync(State.MeetingId, id);
        // The API returns base64 text. It is decoded to bytes here, and Remember encodes it again
        // into the data URI. Convert.FromBase64String throws a FormatException on text that is not
        // valid base64.
        if (picture is not null)
            Remember(State.MeetingId, id, picture.ContentType, Convert.FromBase64String(picture.Base64));
        else
            _asked.Remove(key); // gone this time; ask again on the next poll
    }

    /// <summary>
    /// Every picture handed here, as a data URI; only the latest ones are kept.
    /// </summary>
    private const int PicturesKept = 16;

    /// <summary>
    /// Static, so every MeetingStage in the process reads and writes one cache. The concurrent
    /// collections let it be touched from more than one thread.
    /// </summary>
    private static readonly ConcurrentDictionary<(int MeetingId, int PictureId), string> Pictures = new();
    /// <summary>
    /// Records keys in the order they were first added, so the oldest entry can be dropped first.
    /// It holds one entry per key in Pictures because a key is queued only when TryAdd succeeds.
    /// </summary>
    private static readonly ConcurrentQueue<(int MeetingId, int PictureId)> PictureOrder = new();

    /// <summary>
    /// Public and static, so a picture can be stored without a MeetingStage instance. The stored
    /// value is the string "data:" + contentType + ";base64," + the encoded bytes, which an img src
    /// attribute can use directly.
    /// </summary>
    public static void Remember(int meetingId, int pictureId, string contentType, byte[] bytes)
    {
        // TryAdd keeps the existing entry when the key is already present and returns false. In
        // that case the key is not queued a second time, so a repeated call neither duplicates the
        // order nor pushes out another picture.
        if (Pictures.TryAdd((meetingId, pictureId), "data:" + contentType + ";base64,"
                + Convert.ToBase64String(bytes)))
            PictureOrder.Enqueue((meetingId, pictureId));

        // Drops the oldest entries until at most PicturesKept remain. For example, adding a
        // seventeenth picture makes the queue count 17, so one oldest key is dequeued and removed,
        // leaving 16. The count is tested before dequeuing, so the loop stops at the limit.
        while (PictureOrder.Count > PicturesKept && PictureOrder.TryDequeue(out var oldest))
            Pictures.TryRemove(oldest, out _);
    }

    /// <summary>A table's name, or its number when it has none.</summary>
    public static string TableWord(MeetingTableDto t)
        => string.IsNullOrWhiteSpace(t.Name) ? $"Table {t.Number}" : $"{t.Name} (table {t.Number})";

    /// <summary>
    /// A slide's wording with <c>**emphasised**</c> runs drawn bold.
    /// </summary>
    private static RenderFragment Words(string text) => b =>
    {
        // Sequence numbers for this fragment's own frames. They restart at 0 each time the
        // fragment runs and rise by one per frame, so every run and every bold element gets its
        // own number.
        var i = 0;
        // MeetingSlides.Runs splits the text into pieces, each flagged as emphasised or not.
        // Emphasised pieces are wrapped in a b element. The text is added as content, not markup,
        // so it is HTML-escaped.
        foreach (var (run, emphasised) in MeetingSlides.Runs(text))
            if (emphasised) { b.OpenElement(i++, "b"); b.AddContent(i++, run); b.CloseElement(); }
            else b.AddContent(i++, run);
    };

    /// <summary>
    /// A point and its nested ones.
    /// </summary>
    private static RenderFragment Point(string point) => b =>
    {
        // MeetingSlides.Split gives the point's own wording and the list of lines nested under it.
        var (head, under) = MeetingSlides.Split(point);
        b.OpenElement(0, "span");
        b.AddContent(1, Words(head));
        b.CloseElement();
        // With no nested lines the fragment stops after the span, so no empty list is emitted.
        if (under.Count == 0)
            return;
        b.OpenElement(2, "ul");
        b.AddAttribute(3, "class", "mt-under");
        foreach (var nested in under)
        {
            b.OpenElement(4, "li");
            b.AddContent(5, Words(nested));
            b.CloseElement();
        }
        b.CloseElement();
    };

    /// <summary>
    /// Every branch opens and closes its elements in pairs. The outermost div, opened at sequence
    /// 0, is closed by the last CloseElement in this method, so an unbalanced change in any branch
    /// would break the whole tree.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed integers per code location. Blazor uses them to match frames
        // between renders, so each location keeps its own number.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "mt-stage");
        builder.AddAttribute(2, "data-phase", (int)State.Phase);
        // Blazor leaves out an attribute whose value is null. The "1"-or-null pattern used here
        // and throughout therefore makes data-compact present only when Compact is true.
        builder.AddAttribute(3, "data-compact", Compact ? "1" : null);
        // Set only for a Slide item shown in the slide phase whose LargeText flag is on.
        builder.AddAttribute(4, "data-large", (State.Phase is MeetingPhase.Slide && State.Item is { Kind: MeetingItemKind.Slide, LargeText: true }) ? "1" : null);
        // The background enum's name in lower case, sent only for a non-default background on a
        // slide. A White background, or any other phase or item kind, leaves the attribute off.
        // The font and pattern attributes below follow the same rule, each with its own default.
        builder.AddAttribute(5, "data-bg", (State.Phase is MeetingPhase.Slide && State.Item is { Kind: MeetingItemKind.Slide } && State.SlideBackground != MeetingSlideBackground.White) ? State.SlideBackground.ToString().ToLowerInvariant() : null);
        builder.AddAttribute(6, "data-font", (State.Phase is MeetingPhase.Slide && State.Item is { Kind: MeetingItemKind.Slide } && State.SlideFont != MeetingSlideFont.Open_Sans) ? State.SlideFont.ToString().ToLowerInvariant() : null);
        builder.AddAttribute(7, "data-pattern", (State.Phase is MeetingPhase.Slide && State.Item is { Kind: MeetingItemKind.Slide } && State.SlidePattern != MeetingSlidePattern.Dot) ? State.SlidePattern.ToString().ToLowerInvariant() : null);

        // The top bar: brand, meeting title, a spacer, and then either the question counter or the
        // room code.
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "mt-stage-top");
        // Inserted as raw markup, so the span and i elements are kept as elements rather than
        // escaped text.
        builder.AddMarkupContent(10, "<span class=\"mt-brand\"><i>iN</i> Raldalio</span> ");
        builder.OpenElement(11, "b");
        builder.AddAttribute(12, "class", "mt-stage-title");
        builder.AddContent(13, State.Title);
        builder.CloseElement();
        builder.AddMarkupContent(14, " <span class=\"mt-sp\"></span>");
        // The or combinator belongs to the pattern, so this reads as (Phase is Question or Reveal)
        // and a question is present. A question phase without a question falls through to the
        // room-code test.
        if (State.Phase is MeetingPhase.Question or MeetingPhase.Reveal && State.Question is not null)
        {
            builder.OpenElement(15, "span");
            builder.AddAttribute(16, "class", "mt-stage-where");
            builder.AddContent(17, "Question ");
            builder.AddContent(18, State.QuestionIndex);
            builder.AddContent(19, " of ");
            builder.AddContent(20, State.QuestionCount);
            builder.CloseElement();
        }
        else if (State.Status == MeetingStatus.InProgress)
        {
            builder.OpenElement(21, "span");
            builder.AddAttribute(22, "class", "mt-stage-where");
            builder.AddContent(23, "Join with ");
            builder.AddContent(24, State.RoomCodeShown);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(25, " ");

        // The main area. Exactly one switch case fills it. Unlisted phases, and a question or
        // reveal phase with no question, fall to the default case.
        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", "mt-stage-main");
        switch (State.Phase)
        {
            /* The waiting room: how to join, and who is there so far. */
            case MeetingPhase.Lobby:
            {
                builder.OpenElement(28, "div");
                builder.AddAttribute(29, "class", "mt-lobby");
                builder.AddMarkupContent(30, "<p class=\"mt-lobby-k\">Join on your phone</p> ");
                builder.OpenElement(31, "p");
                builder.AddAttribute(32, "class", "mt-code");
                builder.AddContent(33, State.RoomCodeShown);
                builder.CloseElement();
                builder.AddMarkupContent(34, " ");
                builder.OpenElement(35, "p");
                builder.AddAttribute(36, "class", "mt-lobby-how");
                builder.AddContent(37, "Open the Raldalio app and press ");
                builder.AddMarkupContent(38, "<b>Join the meeting</b>");
                // The guest entrance is appended only when guests may join and the parent gave a
                // JoinAddress. Otherwise an empty string is added, and the sentence ends after the
                // bold button name.
                builder.AddContent(39, (State.GuestsMayJoin && JoinAddress is { } address) ? ", or go to " + address : "");
                builder.CloseElement();
                builder.AddMarkupContent(40, " ");
                builder.OpenElement(41, "p");
                builder.AddAttribute(42, "class", "mt-lobby-n");
                builder.OpenElement(43, "b");
                builder.AddContent(44, State.JoinedCount);
                builder.CloseElement();
                builder.AddContent(45, " ");
                // Singular wording only for exactly one person, so zero reads "0 people have
                // joined".
                builder.AddContent(46, State.JoinedCount == 1 ? "person has" : "people have");
                builder.AddContent(47, " joined");
                // With InvitedCount known, this adds " of 40" for 40 invited. With it null,
                // nothing is added.
                builder.AddContent(48, State.InvitedCount is { } of ? $" of {of}" : "");
                builder.CloseElement();
                // The table list appears only when the state carries tables.
                if (State.Tables.Count > 0)
                {
                    builder.OpenElement(49, "ul");
                    builder.AddAttribute(50, "class", "mt-lobby-tables");
                    // The list is shown in table-number order. OrderBy returns a new sequence and
                    // leaves State.Tables as it was.
                    foreach (var t in State.Tables.OrderBy(t => t.Number))
                    {
                        builder.OpenElement(51, "li");
                        // Marks tables with at least one person, so the stylesheet can tell
                        // occupied tables from empty ones.
                        builder.AddAttribute(52, "data-on", t.JoinedCount > 0 ? "1" : null);
                        builder.OpenElement(53, "span");
                        builder.AddContent(54, TableWord(t));
                        builder.CloseElement();
                        builder.OpenElement(55, "b");
                        builder.AddContent(56, t.JoinedCount);
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                builder.CloseElement();
                break;
            }

            case MeetingPhase.Slide:
            {
                /* A video, given a space to itself. A compact window holds a still
                   instead of a second player. */
                if (State.Item is { Kind: MeetingItemKind.Video } && State.VideoId is { } vid)
                {
                    // A video needs both the Video kind and a VideoId. A Video item without an id
                    // skips this and every later branch, and reaches the final else.
                    builder.OpenElement(57, "div");
                    builder.AddAttribute(58, "class", "mt-video");
                    builder.OpenElement(59, "h2");
                    builder.AddContent(60, State.Item.Title);
                    builder.CloseElement();
                    // A compact window shows the still from MeetingRules.YouTubeThumb instead of
                    // embedding another player. The empty alt marks it as decorative.
                    if (Compact)
                    {
                        builder.OpenElement(61, "img");
                        builder.AddAttribute(62, "class", "mt-video-still");
                        builder.AddAttribute(63, "src", MeetingRules.YouTubeThumb(vid));
                        builder.AddAttribute(64, "alt");
                        builder.CloseElement();
                    }
                    else
                    {
                        // The full window embeds the player from MeetingRules.YouTubeEmbed. The
                        // allow list lets it autoplay and go fullscreen, and the referrer policy
                        // sends only the page's origin to another origin.
                        builder.OpenElement(65, "iframe");
                        builder.AddAttribute(66, "class", "mt-video-player");
                        builder.AddAttribute(67, "src", MeetingRules.YouTubeEmbed(vid));
                        builder.AddAttribute(68, "title", State.Item.Title);
                        builder.AddAttribute(69, "allow", "autoplay; fullscreen; encrypted-media");
                        builder.AddAttribute(70, "allowfullscreen");
                        builder.AddAttribute(71, "referrerpolicy", "strict-origin-when-cross-origin");
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                /* A Help page, on the glass, for someone to read out or talk through. */
                else if (State.Item is { Kind: MeetingItemKind.Guide })
                {
                    builder.OpenElement(72, "div");
                    builder.AddAttribute(73, "class", "mt-guide");
                    builder.OpenElement(74, "h2");
                    // The guide's own title when the state carries one, otherwise the item's
                    // title.
                    builder.AddContent(75, State.GuideTitle ?? State.Item.Title);
                    builder.CloseElement();
                    // Null or empty guide HTML falls to the else branch's notice.
                    if (State.GuideHtml is { Length: > 0 } guideHtml)
                    {
                        builder.OpenElement(76, "div");
                        builder.AddAttribute(77, "class", "mt-guide-body hlp-guide");
                        // Cast to MarkupString, so the guide HTML is inserted as markup and not
                        // escaped. Every other string in this render is added as escaped text.
                        builder.AddContent(78, (MarkupString)guideHtml);
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.AddMarkupContent(79, "<p class=\"mt-waiting\">That guide is not in Help any more.</p>");
                    }
                    builder.CloseElement();
                }
                /* "Try it on your phone": a heading and a number of people. */
                else if (State.Item is { Kind: MeetingItemKind.TryItNow })
                {
                    builder.OpenElement(80, "div");
                    builder.AddAttribute(81, "class", "mt-try");
                    builder.AddMarkupContent(82, "<p class=\"mt-lobby-k\">On your phone</p> ");
                    builder.OpenElement(83, "h2");
                    // TryLabel when present, otherwise the item's title. The hint paragraph below
                    // appears only when it has text.
                    builder.AddContent(84, State.TryLabel ?? State.Item.Title);
                    builder.CloseElement();
                    if (State.TryHint is { Length: > 0 } tryHint)
                    {
                        builder.OpenElement(85, "p");
                        builder.AddContent(86, tryHint);
                        builder.CloseElement();
                    }
                    builder.OpenElement(87, "p");
                    builder.AddAttribute(88, "class", "mt-lobby-n");
                    builder.OpenElement(89, "b");
                    // For example, 1 reached of 20 joined reads "1 of 20 has it open", and 3 reads
                    // "3 of 20 have it open".
                    builder.AddContent(90, State.ReachedCount);
                    builder.CloseElement();
                    builder.AddContent(91, " of ");
                    builder.AddContent(92, State.JoinedCount);
                    builder.AddContent(93, " ");
                    builder.AddContent(94, State.ReachedCount == 1 ? "has" : "have");
                    builder.AddContent(95, " it open");
                    builder.CloseElement();
                    builder.CloseElement();
                }
                /* A two-column slide: the points revealed so far run down the left
                   column first, then the right. */
                else if (State.Item is { Kind: MeetingItemKind.Slide, Layout: MeetingSlideLayout.TwoColumns })
                {
                    // The points drawn come from the item's Body, split into the two columns.
                    // State.SlideLines is used only for how many points have been revealed.
                    var (left, right) = MeetingSlides.Columns(State.Item.Body);
                    var shown = State.SlideLines.Count; // points already revealed
                    builder.OpenElement(96, "div");
                    builder.AddAttribute(97, "class", "mt-slide");
                    builder.AddAttribute(98, "data-lay", "two");
                    builder.OpenElement(99, "h2");
                    builder.AddContent(100, State.SlideTitle ?? State.Item.Title);
                    builder.CloseElement();
                    builder.AddMarkupContent(101, " ");
                    builder.OpenElement(102, "div");
                    builder.AddAttribute(103, "class", "mt-cols");
                    // Each column is paired with the overall index of its first point. The right
                    // column starts after all the left column's points, so the left column fills
                    // before any right-hand point appears.
                    foreach (var (column, first) in new (MeetingSlides.Column Col, int First)[] { (left, 0), (right, left.Points.Count) })
                    {
                        builder.OpenElement(104, "div");
                        if (column.Heading is { Length: > 0 } heading)
                        {
                            builder.OpenElement(105, "h3");
                            builder.AddContent(106, heading);
                            builder.CloseElement();
                        }
                        builder.OpenElement(107, "ul");
                        builder.AddAttribute(108, "class", "mt-slide-lines");
                        builder.AddAttribute(109, "data-builds", State.Item.Builds ? "1" : null);
                        // Take(shown - first) shows the revealed part of each column. For example,
                        // with 3 left points, 2 right points and 4 revealed, the left column takes
                        // 4 and shows its 3, and the right column takes 4 − 3 = 1. With 2
                        // revealed, the right column gets Math.Max(0, −1) = 0.
                        foreach (var p in column.Points.Take(Math.Max(0, shown - first)))
                        {
                            builder.OpenElement(110, "li");
                            builder.AddContent(111, Point(p));
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                }
                /* A statement: the words, and who said them. */
                else if (State.Item is { Kind: MeetingItemKind.Slide, Layout: MeetingSlideLayout.Statement })
                {
                    // A statement slide shows its title as the words themselves.
                    builder.OpenElement(112, "div");
                    builder.AddAttribute(113, "class", "mt-statement");
                    builder.OpenElement(114, "p");
                    builder.AddAttribute(115, "class", "mt-statement-w");
                    builder.AddContent(116, State.SlideTitle ?? State.Item.Title);
                    builder.CloseElement();
                    if (State.SlideLines.Count > 0)
                    {
                        builder.OpenElement(117, "p");
                        builder.AddAttribute(118, "class", "mt-statement-by");
                        // The attribution is every slide line joined with spaces, so ["Head of",
                        // "Sales"] reads "Head of Sales".
                        builder.AddContent(119, string.Join(" ", State.SlideLines));
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                /* A section slide: a small line above the section's name. */
                else if (State.Item is { Kind: MeetingItemKind.Slide, Layout: MeetingSlideLayout.Section })
                {
                    builder.OpenElement(120, "div");
                    builder.AddAttribute(121, "class", "mt-section");
                    if (State.SlideLines.Count > 0)
                    {
                        builder.OpenElement(122, "small");
                        // Only the first slide line is used. Any further lines are not drawn on a
                        // section slide.
                        builder.AddContent(123, State.SlideLines[0]);
                        builder.CloseElement();
                    }
                    builder.OpenElement(124, "b");
                    builder.AddContent(125, State.SlideTitle ?? State.Item.Title);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                /* The opening: a greeting above the meeting's title, and the rest
                   of the lines below it. */
                else if (State.Item is { Kind: MeetingItemKind.Slide, Layout: MeetingSlideLayout.Welcome })
                {
                    builder.OpenElement(126, "div");
                    builder.AddAttribute(127, "class", "mt-slide");
                    builder.AddAttribute(128, "data-lay", "welcome");
                    if (State.SlideLines.Count > 0)
                    {
                        builder.OpenElement(129, "p");
                        builder.AddAttribute(130, "class", "mt-lobby-k");
                        builder.AddContent(131, State.SlideLines[0]);
                        builder.CloseElement();
                    }
                    // This heading is the meeting's title, not the slide's title, so SlideTitle is
                    // not used on the welcome layout.
                    builder.OpenElement(132, "h2");
                    builder.AddContent(133, State.Title);
                    builder.CloseElement();
                    if (State.SlideLines.Count > 1)
                    {
                        builder.OpenElement(134, "p");
                        // Lines after the greeting share one paragraph separated by " · ". For
                        // example, ["Welcome", "Room 2", "10:00"] shows "Welcome", then the title,
                        // then "Room 2 · 10:00".
                        builder.AddContent(135, string.Join(" · ", State.SlideLines.Skip(1)));
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                /* An agenda: the points are numbered and read as steps. */
                else if (State.Item is { Kind: MeetingItemKind.Slide, Layout: MeetingSlideLayout.Agenda })
                {
                    builder.OpenElement(160, "div");
                    builder.AddAttribute(161, "class", "mt-slide");
                    builder.AddAttribute(162, "data-lay", "agenda");
                    builder.OpenElement(163, "h2");
                    builder.AddContent(164, State.SlideTitle ?? State.Item.Title);
                    builder.CloseElement();
                    builder.AddMarkupContent(165, " ");
                    builder.OpenElement(166, "ol");
                    builder.AddAttribute(167, "class", "mt-agenda");
                    // More than 7 agenda lines sets data-many, so the stylesheet can fit the
                    // longer list.
                    builder.AddAttribute(168, "data-many", State.SlideLines.Count > 7 ? "1" : null);
                    for (var i = 0; i < State.SlideLines.Count; i++)
                    {
                        builder.OpenElement(169, "li");
                        // The line whose index equals SlideMark is flagged as next. Numbering in
                        // the b element starts at 1, while SlideMark is compared with the
                        // zero-based index.
                        builder.AddAttribute(170, "data-next", i == State.SlideMark ? "1" : null);
                        builder.OpenElement(171, "b");
                        builder.AddContent(172, i + 1);
                        builder.CloseElement();
                        builder.OpenElement(173, "span");
                        builder.AddContent(174, State.SlideLines[i]);
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                }
                /* A standing topic or the items still open: the agenda beside the
                   topic's points. */
                else if (State.Item is { Kind: MeetingItemKind.TopicAgenda or MeetingItemKind.OpenItems })
                {
                    // Both TopicAgenda and OpenItems items use this layout, and its title is
                    // always the item's title.
                    builder.OpenElement(136, "div");
                    builder.AddAttribute(137, "class", "mt-slide");
                    builder.AddAttribute(138, "data-lay", "topic");
                    builder.OpenElement(139, "h2");
                    builder.AddContent(140, State.Item.Title);
                    builder.CloseElement();
                    builder.AddMarkupContent(141, " ");
                    builder.OpenElement(142, "div");
                    builder.AddAttribute(143, "class", "mt-topic");
                    builder.OpenElement(144, "ol");
                    builder.AddAttribute(145, "class", "mt-agenda");
                    builder.AddAttribute(146, "aria-label", "The agenda");
                    // The threshold here is more than 9 lines, not the 7 used by the agenda
                    // layout.
                    builder.AddAttribute(147, "data-many", State.SlideLines.Count > 9 ? "1" : null);
                    for (var i = 0; i < State.SlideLines.Count; i++)
                    {
                        builder.OpenElement(148, "li");
                        builder.AddAttribute(149, "data-next", i == State.SlideMark ? "1" : null);
                        // The same line is also marked for assistive technology with aria-current.
                        builder.AddAttribute(150, "aria-current", i == State.SlideMark ? "true" : null);
                        builder.OpenElement(151, "b");
                        builder.AddContent(152, i + 1);
                        builder.CloseElement();
                        builder.OpenElement(153, "span");
                        builder.AddContent(154, State.SlideLines[i]);
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    // The topic points are added as plain text, without the Words or Point
                    // formatting used on other slides.
                    if (State.TopicPoints.Count > 0)
                    {
                        builder.OpenElement(155, "ul");
                        builder.AddAttribute(156, "class", "mt-slide-lines");
                        foreach (var p in State.TopicPoints)
                        {
                            builder.OpenElement(157, "li");
                            builder.AddContent(158, p);
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                    }
                    else if (State.Item.Kind == MeetingItemKind.OpenItems)
                    {
                        // Only OpenItems gets this notice when it has no points. A TopicAgenda
                        // with no points shows the agenda alone.
                        builder.AddMarkupContent(159, "<p class=\"mt-topic-none\">Nothing is still open from last time.</p>");
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                }
                /* Title slides and the pins that stand in for one. */
                else if (State.Item is
                    { Kind: MeetingItemKind.Slide, Layout: MeetingSlideLayout.HeadlineCentre or MeetingSlideLayout.Anchor })
                {
                    // Every slide line is drawn as its own paragraph under the title.
                    builder.OpenElement(175, "div");
                    builder.AddAttribute(176, "class", "mt-slide");
                    builder.AddAttribute(177, "data-lay", "title");
                    builder.OpenElement(178, "h2");
                    builder.AddContent(179, State.SlideTitle ?? State.Item.Title);
                    builder.CloseElement();
                    foreach (var line in State.SlideLines)
                    {
                        builder.OpenElement(180, "p");
                        builder.AddContent(181, line);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                /* Any other slide: its lines, with an aside (a picture and a callout)
                   when its layout takes one. */
                else
                {
                    // Reached by every other Slide layout, by a Video item without a VideoId, by
                    // any kind not matched above, and when there is no item at all. That is why
                    // item may be null here and later uses guard it.
                    var item = State.Item;
                    // Whether a layout has room for an aside is decided by
                    // MeetingSlides.TakesAside, and only Slide items can have one.
                    var takesAside = item is { Kind: MeetingItemKind.Slide } && MeetingSlides.TakesAside(item.Layout);
                    // The null-forgiving operator relies on takesAside being true only when item
                    // matched the Slide pattern, which means it is not null.
                    IReadOnlyList<string> callout = takesAside ? MeetingSlides.CalloutLines(item!.Callout) : Array.Empty<string>();
                    int? pictureId = takesAside ? item!.PictureId : null;
                    // Reads the static cache filled by OnParametersSetAsync. Until that fetch
                    // finishes, src stays null while pictureId is set, so the aside still renders
                    // but without its image.
                    var src = pictureId is { } picId && Pictures.TryGetValue((State.MeetingId, picId), out var uri)
                        ? uri
                        : null;
                    // The aside counts as present whenever there is a picture id, even before the
                    // picture arrives, so the layout does not jump when the image loads.
                    var aside = callout.Count > 0 || pictureId is not null;
                    // The lines the text is sized by: a plain slide's own points, or
                    // the lines the state carries.
                    var lines = item is { Kind: MeetingItemKind.Slide, Layout: MeetingSlideLayout.Picture }
                        ? MeetingSlides.Points(item.Body)
                        : State.SlideLines;
                    // MeetingSlides.FitSize turns the lines, the aside flag and LargeText into a
                    // number. It is written with an invariant dot and at most one decimal, for
                    // example 1.25 becomes "1.2" or "1.3" by .NET's rounding, so the CSS variable
                    // never receives a comma.
                    var fit = MeetingSlides.FitSize(lines, aside, item is { LargeText: true })
                        .ToString("0.#", System.Globalization.CultureInfo.InvariantCulture);
                    // Built once and then placed either inside the aside body or on its own below
                    // the title. Each line goes through Point, so nested lines and bold runs are
                    // drawn.
                    RenderFragment linesList = b =>
                    {
                        b.OpenElement(182, "ul");
                        b.AddAttribute(183, "class", "mt-slide-lines");
                        b.AddAttribute(184, "data-builds", item is { Builds: true } ? "1" : null);
                        b.AddAttribute(185, "data-fit", "1");
                        b.AddAttribute(186, "style", "--mt-fit:" + fit);
                        foreach (var l in State.SlideLines)
                        {
                            b.OpenElement(187, "li");
                            b.AddContent(188, Point(l));
                            b.CloseElement();
                        }
                        b.CloseElement();
                    };
                    builder.OpenElement(189, "div");
                    builder.AddAttribute(190, "class", "mt-slide");
                    // With no aside the attribute is left off. With an aside and a SlideLineCount
                    // of zero it is "only", so the aside takes the whole body. Otherwise it is
                    // "1".
                    builder.AddAttribute(191, "data-aside", !aside ? null : State.SlideLineCount == 0 ? "only" : "1");
                    // The fit size is set on both the slide div and the list, and each element's
                    // own style rules can read it.
                    builder.AddAttribute(192, "style", "--mt-fit:" + fit);
                    builder.OpenElement(193, "h2");
                    builder.AddContent(194, State.SlideTitle ?? item?.Title);
                    builder.CloseElement();
                    // The same test as aside, so the aside box appears whenever there is a callout
                    // or a picture id.
                    if (callout.Count > 0 || pictureId is not null)
                    {
                        builder.OpenElement(195, "div");
                        builder.AddAttribute(196, "class", "mt-slide-body");
                        // This test uses SlideLineCount, while the no-aside branch uses
                        // SlideLines.Count. The two properties come from the state separately.
                        if (State.SlideLineCount > 0)
                            builder.AddContent(197, linesList);
                        builder.OpenElement(198, "div");
                        builder.AddAttribute(199, "class", "mt-aside");
                        // The image is emitted only once the picture is cached. Before that the
                        // aside holds only the callout, or nothing.
                        if (src is not null)
                        {
                            builder.OpenElement(200, "img");
                            builder.AddAttribute(201, "class", "mt-pic");
                            builder.AddAttribute(202, "src", src);
                            builder.AddAttribute(203, "alt");
                            builder.CloseElement();
                        }
                        if (callout.Count > 0)
                        {
                            builder.OpenElement(204, "div");
                            builder.AddAttribute(205, "class", "mt-box");
                            foreach (var box in callout)
                            {
                                builder.OpenElement(206, "p");
                                builder.AddContent(207, Words(box));
                                builder.CloseElement();
                            }
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    else if (State.SlideLines.Count > 0)
                    {
                        // With no aside the list appears only when there are lines, so an untitled
                        // empty slide shows just the heading.
                        builder.AddContent(208, linesList);
                    }
                    builder.CloseElement();
                }
                break;
            }

            /* The question, with its time. */
            case MeetingPhase.Question when State.Question is { } q:
            {
                // The when guard sends a question phase with no question to the default case,
                // which shows the waiting notice.
                builder.OpenElement(209, "div");
                builder.AddAttribute(210, "class", "mt-q");
                builder.OpenElement(211, "div");
                builder.AddAttribute(212, "class", "mt-q-head");
                builder.OpenElement(213, "span");
                builder.AddAttribute(214, "class", "mt-q-kind");
                // A poll item is labelled "Poll" whatever the question's kind. Otherwise
                // MeetingsCentreRules.QuestionKindWord names the kind.
                builder.AddContent(215, State.Item is { Kind: MeetingItemKind.Poll } ? "Poll" : MeetingsCentreRules.QuestionKindWord(q.Kind));
                // Points appear only for positive points on a non-poll item. N0 uses the current
                // culture's grouping, so 1500 shows as "1,500" under an English culture.
                builder.AddContent(216, q.Points > 0 && State.Item is not { Kind: MeetingItemKind.Poll } ? $" · {q.Points:N0} points" : "");
                builder.CloseElement();
                builder.AddMarkupContent(217, " ");
                builder.OpenElement(218, "span");
                builder.AddAttribute(219, "class", "mt-q-clock");
                // Marked low at 5 seconds or fewer while not paused. The flag can stay on after
                // time runs out, because SecondsLeft is not checked against Closed here.
                builder.AddAttribute(220, "data-low", SecondsLeft <= 5 && !State.Paused ? "1" : null);
                // Paused takes precedence over Closed. Otherwise the clock shows whole seconds
                // rounded up, so 4.2 shows "5" and 0.3 shows "1". Each read of SecondsLeft checks
                // DateTime.Now again.
                builder.AddContent(221, State.Paused ? "Paused" : State.Closed ? "Time" : $"{Math.Ceiling(SecondsLeft):0}");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(222, " ");
                builder.OpenElement(223, "div");
                builder.AddAttribute(224, "class", "mt-q-bar");
                builder.OpenElement(225, "i");
                // BarPercent already returns an invariant, clamped number, so the width stays
                // between 0% and 100%.
                builder.AddAttribute(226, "style", "width:" + BarPercent + "%");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(227, " ");
                builder.OpenElement(228, "h2");
                builder.AddAttribute(229, "class", "mt-q-text");
                builder.AddContent(230, q.Text);
                builder.CloseElement();
                // An estimate question has no options, so only the typing instruction is shown.
                if (q.Kind == MeetingQuestionKind.Estimate)
                {
                    builder.AddMarkupContent(231, "<p class=\"mt-q-closest\">Type your number on your phone. Closest wins.</p>");
                }
                else
                {
                    builder.OpenElement(232, "ol");
                    builder.AddAttribute(233, "class", "mt-opts");
                    // Options are labelled by MeetingsCentreRules.Letter from their zero-based
                    // index, and data-i carries the same index for styling.
                    for (var i = 0; i < q.Options.Count; i++)
                    {
                        builder.OpenElement(234, "li");
                        builder.AddAttribute(235, "data-i", i);
                        builder.OpenElement(236, "span");
                        builder.AddAttribute(237, "class", "mt-opt-l");
                        builder.AddContent(238, MeetingsCentreRules.Letter(i));
                        builder.CloseElement();
                        builder.OpenElement(239, "span");
                        builder.AddAttribute(240, "class", "mt-opt-t");
                        builder.AddContent(241, q.Options[i]);
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                builder.OpenElement(242, "p");
                builder.AddAttribute(243, "class", "mt-q-n");
                builder.OpenElement(244, "b");
                // Answered against joined, for example "12 answered of 20".
                builder.AddContent(245, State.AnsweredCount);
                builder.CloseElement();
                builder.AddContent(246, " answered of ");
                builder.AddContent(247, State.JoinedCount);
                builder.CloseElement();
                builder.CloseElement();
                break;
            }

            /* The answer, with how the room did. */
            case MeetingPhase.Reveal when State.Question is { } q:
            {
                builder.OpenElement(248, "div");
                builder.AddAttribute(249, "class", "mt-q");
                // A fixed header, written as raw markup, replaces the kind and clock shown during
                // the question.
                builder.AddMarkupContent(250, "<div class=\"mt-q-head\"><span class=\"mt-q-kind\">The answer</span></div> ");
                builder.OpenElement(251, "h2");
                builder.AddAttribute(252, "class", "mt-q-text");
                builder.AddContent(253, q.Text);
                builder.CloseElement();
                if (q.Kind == MeetingQuestionKind.Estimate)
                {
                    builder.OpenElement(254, "p");
                    builder.AddAttribute(255, "class", "mt-reveal-n");
                    // The right number is formatted with up to two decimals, so 12.345 shows
                    // "12.35" and 3 shows "3". A missing reveal or number passes null, which
                    // renders nothing.
                    builder.AddContent(256, State.Reveal?.RightNumber?.ToString("0.##"));
                    builder.CloseElement();
                    // The closest names appear only when the list has at least one entry, joined
                    // with commas.
                    if (State.Reveal is { ClosestNames: { Count: > 0 } closest })
                    {
                        builder.OpenElement(257, "p");
                        builder.AddAttribute(258, "class", "mt-reveal-who");
                        builder.AddContent(259, "Closest: ");
                        builder.AddContent(260, string.Join(", ", closest));
                        builder.CloseElement();
                    }
                }
                else
                {
                    builder.OpenElement(261, "ol");
                    builder.AddAttribute(262, "class", "mt-opts mt-opts-rev");
                    for (var i = 0; i < q.Options.Count; i++)
                    {
                        // The index bound means a count list shorter than the options gives 0 for
                        // the missing options instead of throwing.
                        var count = State.Reveal is { } r && i < r.CountByOption.Count ? r.CountByOption[i] : 0;
                        // The share is of those who answered. For example, 3 of 12 gives 25. With
                        // no answers it is 0, which avoids dividing by zero.
                        var share = State.Reveal is { } p && p.AnsweredCount > 0 ? 100.0 * count / p.AnsweredCount : 0;
                        builder.OpenElement(263, "li");
                        builder.AddAttribute(264, "data-i", i);
                        // Flags the option whose index matches RightIndex. With no reveal, no
                        // option is flagged.
                        builder.AddAttribute(265, "data-right", State.Reveal is { } rv && rv.RightIndex == i ? "1" : null);
                        builder.OpenElement(266, "span");
                        builder.AddAttribute(267, "class", "mt-opt-l");
                        builder.AddContent(268, MeetingsCentreRules.Letter(i));
                        builder.CloseElement();
                        builder.AddMarkupContent(269, " ");
                        builder.OpenElement(270, "span");
                        builder.AddAttribute(271, "class", "mt-opt-t");
                        builder.AddContent(272, q.Options[i]);
                        builder.CloseElement();
                        builder.AddMarkupContent(273, " ");
                        builder.OpenElement(274, "span");
                        builder.AddAttribute(275, "class", "mt-opt-bar");
                        builder.OpenElement(276, "i");
                        builder.AddAttribute(277, "style", "width:" + Pct(share) + "%");
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(278, " ");
                        builder.OpenElement(279, "span");
                        builder.AddAttribute(280, "class", "mt-opt-n");
                        builder.AddContent(281, count);
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                // With no reveal data only the question and options are shown, with zero counts.
                if (State.Reveal is { } rev)
                {
                    builder.OpenElement(282, "p");
                    builder.AddAttribute(283, "class", "mt-reveal-line");
                    // The right-count part appears only for questions that have a right answer, so
                    // polls skip it.
                    if (q.HasRightAnswer)
                    {
                        builder.OpenElement(284, "span");
                        builder.OpenElement(285, "b");
                        builder.AddContent(286, rev.RightCount);
                        builder.CloseElement();
                        builder.AddContent(287, " of ");
                        builder.AddContent(288, rev.AnsweredCount);
                        builder.AddContent(289, " right");
                        builder.CloseElement();
                    }
                    if (rev.FastestName is { } fast)
                    {
                        builder.OpenElement(290, "span");
                        builder.AddContent(291, "Fastest: ");
                        builder.OpenElement(292, "b");
                        builder.AddContent(293, fast);
                        builder.CloseElement();
                        // When the fastest person's table is known, it follows in parentheses, as
                        // in "(Table 3)".
                        builder.AddContent(294, rev.FastestTable is { } ft ? $" ({ft})" : "");
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    if (!string.IsNullOrWhiteSpace(rev.Explanation))
                    {
                        builder.OpenElement(295, "p");
                        builder.AddAttribute(296, "class", "mt-reveal-why");
                        builder.AddContent(297, rev.Explanation);
                        builder.CloseElement();
                    }
                    if (!string.IsNullOrWhiteSpace(rev.Source))
                    {
                        builder.OpenElement(298, "p");
                        builder.AddAttribute(299, "class", "mt-reveal-src");
                        builder.AddContent(300, "From ");
                        builder.AddContent(301, rev.Source);
                        builder.CloseElement();
                    }
                }
                builder.CloseElement();
                break;
            }

            /* The leader board, or the podium once the meeting is finished. Only
               tables someone has joined are listed; the bars run to the leader. */
            case MeetingPhase.Scores or MeetingPhase.Finished:
            {
                // Tables no one has joined are dropped. Places follow the order of State.Tables,
                // since nothing here sorts by score.
                var ranked = State.Tables.Where(t => t.JoinedCount > 0).ToList();
                // The leader is the highest score, but never below 1, so the bar division below
                // cannot divide by zero. If every score is 0, the leader is 1 and all bars are 0%.
                var leader = ranked.Count > 0 ? Math.Max(1, ranked.Max(t => t.Score)) : 1;
                builder.OpenElement(302, "div");
                builder.AddAttribute(303, "class", "mt-scores");
                builder.OpenElement(304, "h2");
                builder.AddContent(305, State.Phase == MeetingPhase.Finished ? "The podium" : "The scores");
                builder.CloseElement();
                // No occupied tables shows a notice in place of both the podium and the board.
                if (ranked.Count == 0)
                {
                    builder.AddMarkupContent(306, "<p class=\"mt-waiting\">Nobody has joined a table yet.</p>");
                }
                else if (State.Phase == MeetingPhase.Finished)
                {
                    builder.OpenElement(307, "ol");
                    builder.AddAttribute(308, "class", "mt-podium");
                    // The first three ranked tables become places 1 to 3, taken from their
                    // positions in the list. With fewer tables the podium is shorter.
                    foreach (var (table, place) in ranked.Take(3).Select((t, i) => (t, i)))
                    {
                        builder.OpenElement(309, "li");
                        builder.AddAttribute(310, "data-place", place + 1);
                        builder.OpenElement(311, "span");
                        builder.AddAttribute(312, "class", "mt-place");
                        builder.AddContent(313, place + 1);
                        builder.CloseElement();
                        builder.OpenElement(314, "span");
                        builder.AddAttribute(315, "class", "mt-pod-t");
                        builder.AddContent(316, TableWord(table));
                        builder.CloseElement();
                        builder.OpenElement(317, "b");
                        builder.AddContent(318, table.Score.ToString("N0"));
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    // Awards are listed only on the finished podium, each with its title, who won
                    // it and a line about it.
                    if (State.Awards.Count > 0)
                    {
                        builder.OpenElement(319, "ul");
                        builder.AddAttribute(320, "class", "mt-awards");
                        foreach (var a in State.Awards)
                        {
                            builder.OpenElement(321, "li");
                            builder.OpenElement(322, "span");
                            builder.AddAttribute(323, "class", "mt-award-k");
                            builder.AddContent(324, a.Title);
                            builder.CloseElement();
                            builder.OpenElement(325, "b");
                            builder.AddContent(326, a.Who);
                            builder.CloseElement();
                            builder.OpenElement(327, "span");
                            builder.AddAttribute(328, "class", "mt-award-l");
                            builder.AddContent(329, a.Line);
                            builder.CloseElement();
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                    }
                }
                else
                {
                    builder.OpenElement(330, "ol");
                    builder.AddAttribute(331, "class", "mt-board");
                    // The board shows up to 10 tables, or 6 in a compact window.
                    foreach (var (table, place) in ranked.Take(Compact ? 6 : 10).Select((t, i) => (t, i)))
                    {
                        builder.OpenElement(332, "li");
                        builder.AddAttribute(333, "data-place", place + 1);
                        builder.OpenElement(334, "span");
                        builder.AddAttribute(335, "class", "mt-place");
                        builder.AddContent(336, place + 1);
                        builder.CloseElement();
                        builder.AddMarkupContent(337, " ");
                        builder.OpenElement(338, "span");
                        builder.AddAttribute(339, "class", "mt-board-t");
                        builder.AddContent(340, TableWord(table));
                        builder.CloseElement();
                        builder.AddMarkupContent(341, " ");
                        builder.OpenElement(342, "span");
                        builder.AddAttribute(343, "class", "mt-board-bar");
                        builder.OpenElement(344, "i");
                        // Each bar is relative to the leader. For example, 200 against a leader of
                        // 800 gives 25%. Pct clamps negative scores to 0.
                        builder.AddAttribute(345, "style", "width:" + Pct(100.0 * table.Score / leader) + "%");
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(346, " ");
                        builder.OpenElement(347, "b");
                        builder.AddContent(348, table.Score.ToString("N0"));
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                builder.CloseElement();
                break;
            }

            /* Over. */
            case MeetingPhase.Ended:
                // The closing card names the meeting as it ended.
                builder.OpenElement(349, "div");
                builder.AddAttribute(350, "class", "mt-slide");
                builder.AddMarkupContent(351, "<h2>Thanks for coming</h2>");
                builder.OpenElement(352, "p");
                builder.AddContent(353, State.Title);
                builder.AddContent(354, " has ended.");
                builder.CloseElement();
                builder.CloseElement();
                break;

            // Any phase without a case of its own, and a question or reveal phase whose state has
            // no question, ends up here.
            default:
                builder.AddMarkupContent(355, "<p class=\"mt-waiting\">Waiting for the host…</p>");
                break;
        }
        builder.CloseElement();
        builder.AddMarkupContent(356, " ");

        builder.OpenElement(357, "div");
        builder.AddAttribute(358, "class", "mt-stage-foot");
        // The footer repeats the joined count and code while the meeting is in progress, except in
        // the lobby, which already shows both large, and once it has ended.
        if (State.Status == MeetingStatus.InProgress && State.Phase is not (MeetingPhase.Lobby or MeetingPhase.Ended))
        {
            builder.OpenElement(359, "span");
            builder.AddContent(360, State.JoinedCount);
            builder.AddMarkupContent(361, " joined · join with ");
            builder.AddContent(362, State.RoomCodeShown);
            builder.CloseElement();
        }
        // The current item and its position appear for every phase except the lobby and the end,
        // including questions and scores.
        if (State.Item is { } current && State.Phase is not (MeetingPhase.Lobby or MeetingPhase.Ended))
        {
            // MeetingsCentreRules.BuildWords gives the build-progress text. It is appended after "
            // · " only when it is not empty, so the footer never ends in a bare separator.
            var builds = MeetingsCentreRules.BuildWords(State);
            builder.AddMarkupContent(363, "<span class=\"mt-sp\"></span>");
            builder.OpenElement(364, "span");
            builder.AddContent(365, current.Title);
            builder.AddMarkupContent(366, " · item ");
            builder.AddContent(367, State.ItemIndex);
            builder.AddContent(368, " of ");
            builder.AddContent(369, State.ItemCount);
            builder.AddContent(370, builds.Length > 0 ? " · " + builds : "");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }
}
