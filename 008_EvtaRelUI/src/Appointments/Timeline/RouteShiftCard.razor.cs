/*
 * Renders one shift of a day's timeline as a card, built directly through the render tree builder.
 * On each parameter set, TimelineShift.Of folds the day, the shift, the centre's kinds and its
 * clock into a card model, and the render pass walks it in order: the header, then the address and
 * in/out cells, then a track of segments placed by percentage, then one button per member.
 * Selection is not stored here. SelectedKey and FocusClientId come from the parent, and clicks
 * only report keys back through OnPick or OnPickClient, so the highlight changes once the parent
 * passes new values down.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client.Appointments;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Appointments.Timeline;

// One shift card:
//   <div class="tln-card tln-shift"> <button class="tln-shh"> header, the
//   address foot (Address / in / out) and the track </button> the row of
//   shift members, then an optional foot line </div>.
// A member's stroke toggles with data-on; struck members stay in the row.
public class RouteShiftCard : ComponentBase
{
    [Parameter][EditorRequired] public ApptReviewDayDto Day { get; set; } = null!;
    [Parameter][EditorRequired] public ApptShiftCardDto Shift { get; set; } = null!;
    /// <summary>
    /// Compared against the card's keys and each member's key; a null selection is looked up as an
    /// empty string in those tests.
    /// </summary>
    [Parameter] public string? SelectedKey { get; set; }
    [Parameter] public bool Continuous { get; set; }
    [Parameter] public EventCallback<string> OnPick { get; set; }
    [Parameter][EditorRequired] public ApptCentreDto Centre { get; set; } = null!;

    // The corrections panel's client: its row lights up while its shift is
    // selected. Group-off beats it.
    [Parameter] public int? FocusClientId { get; set; }
    /// <summary>
    /// Receives the member's key together with that member's client id.
    /// </summary>
    [Parameter] public EventCallback<(string Key, int ClientId)> OnPickClient { get; set; }

    /// <summary>
    /// The card model from the last parameter set; until one has arrived it is null and the render
    /// emits nothing.
    /// </summary>
    TimelineShift.Card? _card;

    protected override void OnParametersSet()
    {
        // Kinds are indexed by id so the title callback can look up each client's kind name;
        // ToDictionary throws if two kinds share an id, and a client whose kind id is absent
        // passes a null name to ReviewList.Title.
        var kinds = Centre.Kinds.ToDictionary(k => k.Id);
        // Rebuilt on every parameter set, even when the parent re-renders with unchanged values,
        // so time-dependent parts follow the current Centre.Now.
        _card = TimelineShift.Of(Day, Shift, kinds, Centre.Now,
            c => ReviewList.Title(c, kinds.GetValueOrDefault(c.KindId)?.Name));
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        if (_card is not { } card)
            return;

        // The card counts as selected when the parent's key is any of its keys, not only its own;
        // with keys {A, B} and SelectedKey B, the whole card gets data-sel 1 and aria-pressed
        // true.
        var selected = card.Keys.Contains(SelectedKey ?? "");

        // Sequence numbers are fixed constants per source position, which Blazor's diffing uses to
        // match old and new trees; reusing a number inside a loop is fine, but giving two
        // positions the same number would confuse that matching.
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "tln-card tln-shift");
        __builder.AddAttribute(2, "data-sel", selected ? "1" : "0");
        __builder.AddAttribute(3, "data-k", NodeKey(card.Node));

        __builder.OpenElement(4, "button");
        __builder.AddAttribute(5, "type", "button");
        __builder.AddAttribute(6, "class", "tln-shh");
        __builder.AddAttribute(7, "title", card.Tip);
        // The spoken label repeats the visible header parts in order and adds the tag after a
        // comma only when the card has one.
        __builder.AddAttribute(8, "aria-label",
            $"{card.Chip}, {card.Title}, {card.Time}, {card.Count}{(card.Tag is { } cardTag ? ", " + cardTag : "")}");
        __builder.AddAttribute(9, "aria-pressed", selected ? "true" : "false");
        __builder.AddAttribute(10, "data-vkey", HeaderKey(card));
        // HeaderKey runs when the click fires and reads SelectedKey as it stands then, not as it
        // was when this handler was built.
        __builder.AddAttribute(11, "onclick",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => OnPick.InvokeAsync(HeaderKey(card))));

        __builder.OpenElement(12, "span");
        __builder.AddAttribute(13, "class", "tln-ch");
        __builder.OpenElement(14, "span");
        __builder.AddAttribute(15, "class", "tm");
        __builder.AddContent(16, card.Time);
        __builder.CloseElement();
        __builder.OpenElement(17, "span");
        __builder.AddAttribute(18, "class", "tt");
        __builder.AddContent(19, card.Title);
        __builder.CloseElement();
        __builder.OpenElement(20, "span");
        __builder.AddAttribute(21, "class", "tln-shk");
        __builder.AddContent(22, card.Chip);
        __builder.CloseElement();
        __builder.AddMarkupContent(23, "\r\n                ");
        __builder.OpenElement(24, "span");
        __builder.AddAttribute(25, "class", "k");
        __builder.AddContent(26, card.Count);
        __builder.CloseElement();
        // The flex:1 spacer takes the free width, which pushes the optional km and tag to the end
        // of the header row.
        __builder.AddMarkupContent(27, "\r\n                <span style=\"flex:1\"></span>");
        if (card.Km is { } km)
        {
            __builder.OpenElement(28, "span");
            __builder.AddAttribute(29, "class", "vkm");
            __builder.AddContent(30, km);
            __builder.CloseElement();
        }
        if (card.Tag is { } tag)
        {
            __builder.OpenElement(31, "span");
            __builder.AddAttribute(32, "class", "tag");
            __builder.AddAttribute(33, "data-t", card.TagTone);
            __builder.AddContent(34, tag);
            __builder.CloseElement();
        }
        __builder.CloseElement();

        __builder.AddMarkupContent(35, "\r\n            ");
        __builder.OpenElement(36, "span");
        __builder.AddAttribute(37, "class", "tln-fx");
        __builder.OpenElement(38, "span");
        __builder.AddAttribute(39, "class", "tln-fc");
        __builder.AddMarkupContent(40, "<span>Address</span>");
        __builder.OpenElement(41, "b");
        __builder.AddContent(42, card.Address);
        __builder.CloseElement();
        if (card.AddressSub is { } addressSub)
        {
            __builder.OpenElement(43, "span");
            __builder.AddAttribute(44, "class", "g");
            __builder.AddContent(45, addressSub);
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.AddMarkupContent(46, "\r\n                ");
        // The in and out cells come from the Cell fragment, which has its own sequence space
        // starting again at 0.
        __builder.AddContent(47, Cell(card.In));
        __builder.AddMarkupContent(48, "\r\n                ");
        __builder.AddContent(49, Cell(card.Out));
        __builder.CloseElement();

        __builder.AddMarkupContent(50, "\r\n            ");
        __builder.OpenElement(51, "span");
        __builder.AddAttribute(52, "class", "tln-trk");
        __builder.AddAttribute(53, "aria-hidden", "true");
        foreach (var seg in card.Segments)
        {
            __builder.OpenElement(54, "span");
            __builder.AddAttribute(55, "class", "tln-seg");
            __builder.AddAttribute(56, "data-k", "m");
            __builder.AddAttribute(57, "data-alt", seg.Alt ? "1" : "0");
            __builder.AddAttribute(58, "data-sl", seg.Sleepover ? "1" : "0");
            // Segments are placed as percentages of the track width, so Left 25 and Width 10 give
            // left:25%;width:10%.
            __builder.AddAttribute(59, "style", $"left:{seg.Left}%;width:{seg.Width}%");
            __builder.CloseElement();
        }
        // The attended span is a tuple of left, width and an open flag. It is drawn after the
        // planned segments and carries data-k a, where those carry m.
        if (card.Attended is { } attended)
        {
            __builder.OpenElement(60, "span");
            __builder.AddAttribute(61, "class", "tln-seg");
            __builder.AddAttribute(62, "data-k", "a");
            __builder.AddAttribute(63, "data-open", attended.Item3 ? "1" : "0");
            __builder.AddAttribute(64, "style", $"left:{attended.Item1}%;width:{attended.Item2}%");
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.CloseElement();

        __builder.AddMarkupContent(65, "\r\n        ");
        __builder.OpenElement(66, "div");
        __builder.AddAttribute(67, "class", "tln-shm");
        __builder.AddAttribute(68, "role", "list");
        // The list's label depends on whether the card's members are clients or appointments.
        __builder.AddAttribute(69, "aria-label",
            card.Kind == TimelineShift.Kind.Clients ? "Clients in the shift" : "Appointments in the shift");
        foreach (var m in card.Members)
        {
            // A member tied to a client lights up only when this card is selected and the focused
            // client matches. A member for client 7 stays off while FocusClientId is 7 but another
            // card holds the selection. Members without a client id match their own key against
            // SelectedKey instead.
            var on = m.ClientId is { } cid ? selected && FocusClientId == cid : m.Key == SelectedKey;

            __builder.OpenElement(70, "span");
            __builder.AddAttribute(71, "role", "listitem");
            __builder.AddAttribute(72, "class", "tln-shi");
            __builder.OpenElement(73, "button");
            __builder.AddAttribute(74, "type", "button");
            __builder.AddAttribute(75, "class", "tln-shr");
            __builder.AddAttribute(76, "data-on", on ? "1" : "0");
            __builder.AddAttribute(77, "data-strike", m.Struck ? "1" : "0");
            __builder.AddAttribute(78, "title", m.Tip);
            __builder.AddAttribute(79, "aria-label",
                $"{m.Name}, {m.Time}, {m.Sub}{(m.Tag is { } memberTag ? ", " + memberTag : "")}");
            __builder.AddAttribute(80, "aria-pressed", on ? "true" : "false");
            __builder.AddAttribute(81, "data-vkey", m.Key);
            __builder.AddAttribute(82, "data-a", TimelineRoute.Css(m.From));
            __builder.AddAttribute(83, "data-z", TimelineRoute.Css(m.Until));
            // Each loop iteration has its own m, so every button's handler reports its own member.
            __builder.AddAttribute(84, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => PickMemberAsync(m)));
            __builder.OpenElement(85, "span");
            __builder.AddAttribute(86, "class", "tm");
            __builder.AddContent(87, m.Time);
            __builder.CloseElement();
            __builder.AddMarkupContent(88, "\r\n                        ");
            __builder.OpenElement(89, "span");
            __builder.AddAttribute(90, "class", "nm");
            __builder.OpenElement(91, "b");
            __builder.AddContent(92, m.Name);
            __builder.CloseElement();
            __builder.OpenElement(93, "span");
            __builder.AddAttribute(94, "class", "k");
            __builder.AddContent(95, m.Sub);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(96, "\r\n                        ");
            __builder.OpenElement(97, "span");
            __builder.AddAttribute(98, "class", "k");
            __builder.AddContent(99, m.Km);
            __builder.CloseElement();
            if (m.Tag is { } mTag)
            {
                __builder.OpenElement(100, "span");
                __builder.AddAttribute(101, "class", "tag");
                // A tag that is not a warning gets an empty data-t rather than no attribute.
                __builder.AddAttribute(102, "data-t", m.TagWarn ? "warn" : "");
                __builder.AddContent(103, mTag);
                __builder.CloseElement();
            }
            else
            {
                // An empty span takes the place of a missing tag, so every member button has the
                // same number of child elements.
                __builder.AddMarkupContent(104, "<span></span>");
            }
            __builder.CloseElement();
            __builder.CloseElement();
        }
        __builder.CloseElement();

        // Foot is read for its length, so the card model must supply a non-null string; an empty
        // one drops the foot line entirely.
        if (card.Foot.Length > 0)
        {
            __builder.OpenElement(105, "span");
            __builder.AddAttribute(106, "class", "tln-shf");
            __builder.AddContent(107, card.Foot);
            __builder.CloseElement();
        }
        __builder.CloseElement();
    }

    // The route head follows the selection inside its group: clicking client
    // B while A is selected drives A's card from A to B instead of leaving
    // the block wherever the last dot painted.
    string HeaderKey(TimelineShift.Card card) =>
        card.Keys.Contains(SelectedKey ?? "") ? SelectedKey! : card.Key;

    // Members with a client id go to OnPickClient; anything else keeps the
    // plain pick.
    Task PickMemberAsync(TimelineShift.Member m)
        => m.ClientId is { } cid ? OnPickClient.InvokeAsync((m.Key, cid)) : OnPick.InvokeAsync(m.Key);

    /// <summary>
    /// Used for both the in and the out cell; each call returns a fragment that renders one
    /// labelled value with an optional sub line.
    /// </summary>
    RenderFragment Cell(DayChain.Cell c) => __builder =>
    {
        __builder.OpenElement(0, "span");
        __builder.AddAttribute(1, "class", "tln-fc");
        // Alert maps to warn, Muted to none, and any other tone to an empty data-t.
        __builder.AddAttribute(2, "data-t",
            c.Tone == DayChain.CellTone.Alert ? "warn" : c.Tone == DayChain.CellTone.Muted ? "none" : "");
        __builder.OpenElement(3, "span");
        __builder.AddContent(4, c.Label);
        __builder.CloseElement();
        __builder.OpenElement(5, "b");
        __builder.AddContent(6, c.Value);
        __builder.CloseElement();
        // The sub line is left out when it is null or empty.
        if (!string.IsNullOrEmpty(c.Sub))
        {
            __builder.OpenElement(7, "span");
            __builder.AddAttribute(8, "class", "g");
            __builder.AddContent(9, c.Sub);
            __builder.CloseElement();
        }
        __builder.CloseElement();
    };

    // The card's data-k: stops and review-only blocks get their own key,
    // everything else is a ghost.
    static string NodeKey(DayChain.Node n) => n switch
    {
        DayChain.Node.Stop => "stop",
        DayChain.Node.Review => "rev",
        _ => "ghost"
    };
}
