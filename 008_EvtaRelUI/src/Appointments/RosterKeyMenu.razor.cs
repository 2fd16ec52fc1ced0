/*
 * Draws a Key toggle and, while the parent's Open is true, a popover explaining the roster's
 * marks; the component never changes Open itself and only asks the parent through OpenChanged. The
 * popover takes one of two forms: a flat list of chart colours, or three headed lists built by
 * filtering RosterKey.Entries by part, each entry getting a swatch drawn from its sample with the
 * same classes and data attributes a real roster card, ruler zone or availability rail uses. After
 * every render a single ShellPopover is synced with the current Open state and the captured
 * popover and toggle elements, and it is released when the component is disposed.
 */
using System.Linq;
using Raldalio.Client.Appointments;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using static EvtaRel.UI.Appointments.RosterMarks;
using static Raldalio.Client.Appointments.RosterKey;

namespace EvtaRel.UI.Appointments;

/// <summary>The roster's Key: a disclosure naming what the shading and borders mean. With
/// <see cref="Chart"/> it lists the chart's colours instead of the card, ruler and availability
/// swatches.</summary>
public class RosterKeyMenu : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Captured from the toggle button; FocusAsync focuses it, and each after-render passes it to
    /// the dismiss helper.
    /// </summary>
    ElementReference _trigger;
    /// <summary>
    /// Both popover branches assign this capture, and only one of them renders at a time, so it
    /// holds whichever popover was drawn.
    /// </summary>
    ElementReference _menu;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "keyw");
        builder.AddAttribute(2, "data-tour", "roster-key");
        builder.OpenElement(3, "button");
        builder.AddAttribute(4, "type", "button");
        builder.AddAttribute(5, "class", "dks-tab");
        builder.AddAttribute(6, "data-on", On(Open));
        builder.AddAttribute(7, "aria-expanded", Ar(Open));
        builder.AddAttribute(8, "aria-haspopup", "dialog");
        builder.AddAttribute(9, "title", "What the shading and borders mean");
        // The click only requests the flipped value; unless the parent writes it back into Open,
        // the popover never appears.
        builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenChanged.InvokeAsync(!Open)));
        builder.AddElementReferenceCapture(11, r => _trigger = r);
        builder.AddMarkupContent(12, "<span class=\"dks-l\" data-l=\"Key ▾\"><span>Key ▾</span></span>");
        builder.CloseElement();
        if (Open)
        {
            if (Chart)
            {
                builder.OpenElement(13, "div");
                builder.AddAttribute(14, "class", "keypop");
                builder.AddAttribute(15, "data-chart", "1");
                builder.AddAttribute(16, "role", "dialog");
                builder.AddAttribute(17, "aria-label", "Key");
                builder.AddElementReferenceCapture(18, r => _menu = r);
                // The first entry's Kind is null, and Blazor leaves out an attribute whose value
                // is null, so the neutral "Attended" swatch carries no data-k.
                foreach (var (kind, name) in ChartEntries)
                {
                    builder.OpenElement(19, "span");
                    builder.OpenElement(20, "i");
                    builder.AddAttribute(21, "data-k", kind);
                    builder.AddAttribute(22, "aria-hidden", "true");
                    builder.CloseElement();
                    builder.AddContent(23, name);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(24, "div");
                builder.AddAttribute(25, "class", "keypop rky");
                builder.AddAttribute(26, "data-chart", "0");
                builder.AddAttribute(27, "role", "dialog");
                builder.AddAttribute(28, "aria-label", "Key");
                builder.AddElementReferenceCapture(29, r => _menu = r);
                // Headings follow the order of Parts, and an entry appears only under a part
                // listed there.
                foreach (var (part, heading) in Parts)
                {
                    builder.OpenElement(30, "b");
                    builder.AddAttribute(31, "class", "rky-h");
                    // The enum name makes the id, for example "rky-Card", and the list below
                    // points back to it through aria-labelledby.
                    builder.AddAttribute(32, "id", "rky-" + part.ToString());
                    builder.AddContent(33, heading);
                    builder.CloseElement();
                    builder.AddMarkupContent(34, "\r\n                    ");
                    builder.OpenElement(35, "ul");
                    builder.AddAttribute(36, "class", "rky-l");
                    builder.AddAttribute(37, "aria-labelledby", "rky-" + part.ToString());
                    // Entries keep their order within RosterKey.Entries, and the whole collection
                    // is filtered again for each part.
                    foreach (var entry in RosterKey.Entries.Where(e => e.Part == part))
                    {
                        builder.OpenElement(38, "li");
                        builder.OpenElement(39, "span");
                        builder.AddAttribute(40, "class", "rky-sw");
                        builder.AddAttribute(41, "aria-hidden", "true");
                        builder.AddContent(42, Swatch(entry));
                        builder.CloseElement();
                        builder.AddContent(43, entry.Name);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
        }
        builder.CloseElement();
    }

    [Parameter] public bool Open { get; set; }

    [Parameter] public EventCallback<bool> OpenChanged { get; set; }

    /// <summary>Whether the Key lists the chart's colours rather than the roster's swatches.</summary>
    [Parameter] public bool Chart { get; set; }

    /// <summary>The three parts' headings, in their own order.</summary>
    static readonly (Part Part, string Heading)[] Parts =
    [
        (Part.Card, "Cards"),
        (Part.Ruler, "Across the day"),
        (Part.Availability, "Availability"),
    ];

    /// <summary>The chart's entries, first the neutral attended colour.</summary>
    static readonly (string? Kind, string Name)[] ChartEntries =
    [
        (null, "Attended"), ("open", "No check-out"),
        ("trv", "Travel"), ("pay", "Paid"),
        ("unpaid", "Unpaid"), ("leave", "Leave"),
        ("unav", "Unavailable"),
    ];

    /// <summary>
    /// Ruler and Availability entries get an empty span carrying only their sample's zone; every
    /// other part, Card included, goes to the full card markup.
    /// </summary>
    static RenderFragment Swatch(Entry e) => e.Part switch
    {
        Part.Ruler => t =>
        {
            t.OpenElement(44, "span"); t.AddAttribute(45, "class", "zn");
            t.AddAttribute(46, "data-zk", e.Sample.Zone); t.CloseElement();
        },
        Part.Availability => t =>
        {
            t.OpenElement(47, "span"); t.AddAttribute(48, "class", "rgd-rail");
            t.AddAttribute(49, "data-zk", e.Sample.Zone); t.CloseElement();
        },
        _ => CardSwatch(e.Sample),
    };

    /// <summary>A card swatch on one line, marked up like a roster card, with its life sign.</summary>
    static RenderFragment CardSwatch(RosterKey.Sample s) => t =>
    {
        t.OpenElement(50, "span");
        t.AddAttribute(51, "class", "vc");
        // An empty KindColour becomes null, so the attribute is dropped rather than rendered
        // empty.
        t.AddAttribute(52, "data-kc", s.KindColour.Length > 0 ? s.KindColour : null);
        t.AddAttribute(53, "data-tone", s.Tone);
        t.AddAttribute(54, "data-oc", s.Outcome);
        t.AddAttribute(55, "data-gn", s.Gone);
        t.AddAttribute(56, "data-pay", On(s.Paid));
        t.AddAttribute(57, "data-now", s.Now ? "1" : null);
        t.AddAttribute(58, "data-lv", s.Leave ? "1" : null);
        t.AddAttribute(59, "data-ph", s.Holiday);
        t.AddAttribute(60, "data-away", s.Away ? "1" : null);
        t.AddAttribute(61, "data-gk", s.Group);
        // data-ta is set only when Group is exactly "tail"; data-gk carries the group for every
        // case.
        t.AddAttribute(62, "data-ta", s.Group == "tail" ? "1" : null);
        // The bar count is written only for two or more bars, in invariant culture so the digits
        // never follow the user's locale.
        t.AddAttribute(63, "data-nb", s.Bars >= 2 ? s.Bars.ToString(System.Globalization.CultureInfo.InvariantCulture) : null);
        if (s.Handover)
            t.AddMarkupContent(64, "<span class=\"rgd-ho\" data-e=\"e\"></span>");
        if (s.UnpaidPart)
            t.AddMarkupContent(65, "<span class=\"rgd-us\" style=\"top:55%\"></span>");
        // Bar 0 is drawn blue and every later bar rose, each placed by BarStyle, for example i=1
        // gives left:9px;top:30%;height:70%.
        for (var i = 0; i < s.Bars; i++)
        {
            t.OpenElement(66, "span");
            t.AddAttribute(67, "class", "obar");
            t.AddAttribute(68, "data-kc", i == 0 ? "blue" : "rose");
            t.AddAttribute(69, "style", BarStyle(i));
            t.CloseElement();
        }
        if (s.Segments)
            t.AddMarkupContent(70, "<span class=\"gseg\" data-kc=\"blue\" data-first=\"1\" style=\"top:0;height:50%\"></span>\r\n"
                + "                <span class=\"gseg\" data-kc=\"rose\" data-first=\"0\" style=\"top:50%;height:50%\"></span>");
        t.OpenElement(71, "span");
        t.AddAttribute(72, "class", "ln");
        // Only one label is drawn: a ghost chip comes first, then a count above zero, then the
        // name, which appears only when there are no bars; with bars and no count the line stays
        // empty.
        if (s.Ghost)
            t.AddMarkupContent(73, "<span class=\"rgd-gh\" data-chip=\"1\"><b>Ana</b></span>");
        else if (s.Count > 0)
        {
            t.OpenElement(74, "span");
            t.AddAttribute(75, "class", "rgd-cnt");
            t.AddContent(76, s.Count); t.CloseElement();
        }
        else if (s.Bars == 0)
            t.AddMarkupContent(77, "<span class=\"tt\">Ana</span>");
        t.CloseElement();
        t.AddMarkupContent(78, "\r\n            ");
        // The life sign is added after the text line for every card swatch, using the sample's
        // Sign.
        t.OpenComponent<EvtaRel.UI.Appointments.Grid.LifeSign>(79);
        t.AddComponentParameter(80, "Mark", s.Sign);
        t.CloseComponent();
        t.CloseElement();
    };

    /// <summary>A bar's inset from the left edge and its share of the height.</summary>
    static string BarStyle(int i) =>
        $"left:{4 + (i * 5)}px;top:{i * 30}%;height:{100 - (i * 30)}%";

    /// <summary>Puts focus back on the Key's toggle without scrolling.</summary>
    public async Task FocusAsync()
    {
        // Passing true prevents the browser from scrolling when focus returns to the toggle.
        try { await _trigger.FocusAsync(true); }
        catch (JSException) { } // the page is leaving
        catch (JSDisconnectedException) { }
    }

    [Inject] IJSRuntime Js { get; set; } = default!;

    /// <summary>Shuts the Key on an outside press or Escape while it stays mounted.</summary>
    ShellPopover? _dismiss;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The helper is created once, on the first render after mounting; its close callback asks
        // the parent to set Open to false, and its dispatcher runs that request through
        // InvokeAsync on the component's sync context.
        _dismiss ??= new ShellPopover(
            Js,
            () => OpenChanged.InvokeAsync(false),
            f => InvokeAsync(f));
        // This runs after every render, so the outside-press and Escape handling always matches
        // the latest Open value and element references.
        await _dismiss.SyncAsync(Open, _menu, _trigger);
    }

    /// <summary>Lets go the press listener while it is loaded.</summary>
    public async ValueTask DisposeAsync()
    {
        // The helper exists only after a render has completed, so a component disposed before then
        // has nothing to release.
        if (_dismiss != null)
        {
            await _dismiss.DisposeAsync();
        }
    }
}
