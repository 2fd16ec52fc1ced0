/*
 * Renders a team org chart pane: a toolbar with zoom and Fit controls, a breadcrumb row, the focus
 * team's card with up to two levels of teams below it, and a footer line. The layout comes from
 * TeamChartLayout.Build, which runs on the first parameter set, when Version changes, and when a
 * breadcrumb or "deeper" button moves the focus. Zoom is one double, kept between 0.4 and 2.0,
 * written as a CSS zoom style on the inner element. After a render that follows a rebuild or a
 * zoom change, OnAfterRenderAsync loads a script module on first need and asks it to centre the
 * focus card, and Fit asks the same module for a zoom that fits the drawing. Clicking a card only
 * raises OnPick, while focus moves stay inside the pane.
 */
using Raldalio.Client.Teams;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Teams;

/// <summary>The org chart pane. It lays the chart out from the teams it is given and
/// rebuilds only when <see cref="Version"/> changes.</summary>
public class TeamsChartPane : ComponentBase, IAsyncDisposable
{
    /// <summary>How far each zoom step multiplies (15%).</summary>
    private const double Step = 1.15;
    /// <summary>
    /// Lower and upper bounds for SetZoom. Example: six presses of zoom out from 100% go 0.87,
    /// 0.757, 0.658, 0.572, 0.497, 0.432, and the seventh gives about 0.376, which is clamped to
    /// 0.4.
    /// </summary>
    private const double MinZoom = 0.4;
    /// <summary>
    /// Five presses of zoom in from 1.0 go 1.15, 1.323, 1.521, 1.749, 2.011, and the last is
    /// clamped to 2.0.
    /// </summary>
    private const double MaxZoom = 2.0;

    /// <summary>
    /// Read for Rank in the head and foot lines, and through Find for the total shown when the
    /// focus team has no children.
    /// </summary>
    [Parameter, EditorRequired] public TeamsModel Model { get; set; } = default!;
    /// <summary>Every team — the whole list the chart is laid out from.</summary>
    [Parameter, EditorRequired] public IReadOnlyList<TeamNode> Rows { get; set; } = [];

    /// <summary>The team the other panes have open; the card for it is marked as on.</summary>
    [Parameter] public int? SelectedId { get; set; }

    /// <summary>Bumps when the chart's teams change — a reload or a team saved. The chart
    /// is rebuilt only when it changes.</summary>
    [Parameter] public int Version { get; set; }

    /// <summary>Raised with the team's id when its card is clicked.</summary>
    [Parameter] public EventCallback<int> OnPick { get; set; }

    /// <summary>
    /// The Version that the current plan was built for. At the start the null _plan check alone
    /// forces the first build, whatever Version holds.
    /// </summary>
    private int _builtVersion = -1;

    protected override void OnParametersSet()
    {
        // A rebuild happens only for a new Version or a missing plan. A new Rows list or
        // SelectedId without a Version bump leaves the layout as it is, although card highlighting
        // still follows SelectedId because Card reads it at render time.
        if (_plan is not null && _builtVersion == Version) return;
        // Recorded before building so that later parameter sets carrying the same Version skip the
        // layout.
        _builtVersion = Version;
        Build();
    }

    // ---------- The plan: the laid-out chart, the focus and the zoom ----------

    private ChartPlan? _plan;
    /// <summary>
    /// The team the chart is drawn around. It is null until the first plan, then taken from that
    /// plan, and it is passed back into each rebuild so a Version bump keeps the same focus.
    /// </summary>
    private int? _focusId;
    /// <summary>
    /// Set by Build and SetZoom and cleared by OnAfterRenderAsync, so centring runs once per render
    /// that asked for it rather than after every render.
    /// </summary>
    private bool _recentre;
    /// <summary>
    /// The live zoom factor, always stored rounded to three places and clamped by SetZoom. The
    /// toolbar shows it as a percentage.
    /// </summary>
    private double _zoom = 1.0;

    // ---------- DOM: the stage and the zoomed inner are measured for Fit; the focus
    //            card is centred after render. ----------

    private ElementReference _stage;
    /// <summary>
    /// The zoomed element. FitAsync passes it to the script together with _stage so the script can
    /// compare the drawing's size with the stage's size.
    /// </summary>
    private ElementReference _inner;
    /// <summary>The focus card — centred after each render that asks for it.</summary>
    private ElementReference _focusCard;
    /// <summary>
    /// Shared by centring and fitting. Whichever of the two needs it first imports it, and
    /// DisposeAsync releases it.
    /// </summary>
    private IJSObjectReference? _module;

    /// <summary>Lays the chart out around the focus and marks it for re-centring.</summary>
    private void Build()
    {
        // The layout receives the wanted focus, which may be null, and the selection, and it
        // decides which team actually becomes the focus.
        _plan = TeamChartLayout.Build(Rows, _focusId, SelectedId);
        // The focus is taken from the plan, not from the request, so a null or replaced focus
        // settles on whatever team the layout chose.
        _focusId = _plan.FocusId;
        // Re-centering happens after this render — the ref is not set yet — and the module
        // loads on its first need.
        _recentre = true;
    }

    /// <summary>
    /// Called by breadcrumb and "deeper" buttons. It moves the chart without a Version change and
    /// without telling the host, and rebuilds at once so the render that follows the click shows
    /// the new plan.
    /// </summary>
    private void Focus(int teamId)
    {
        _focusId = teamId;
        Build();
    }

    // ---------- Render ----------

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "tm-oc-chart");
        __builder.OpenElement(2, "div");
        __builder.AddAttribute(3, "class", "tm-obar");
        __builder.AddMarkupContent(4, "<span class=\"tm-ot\">Org chart</span>\r\n        ");
        __builder.OpenElement(5, "span");
        __builder.AddAttribute(6, "class", "tm-ok");
        // The headline is built from the count of all rows, not only the teams drawn, plus the
        // model's Rank.
        __builder.AddContent(7, TeamChartLayout.HeadLine(Rows.Count, Model.Rank));
        __builder.CloseElement();
        __builder.AddMarkupContent(8, "\r\n        <span class=\"tm-gap\"></span>\r\n        ");
        __builder.OpenElement(9, "span");
        __builder.AddAttribute(10, "class", "tm-zoom");
        __builder.AddAttribute(11, "role", "group");
        __builder.AddAttribute(12, "aria-label", "Zoom");
        __builder.OpenElement(13, "button");
        __builder.AddAttribute(14, "type", "button");
        __builder.AddAttribute(15, "title", "Zoom out");
        __builder.AddAttribute(16, "aria-label", "Zoom out");
        // Zooming out divides by Step, so one press in and one press out return exactly to the
        // start, for example 1.0 → 1.15 → 1.0.
        __builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ZoomBy(1 / Step)));
        __builder.AddMarkupContent(18, "−");
        __builder.CloseElement();
        __builder.AddMarkupContent(19, "\r\n            ");
        __builder.OpenElement(20, "button");
        __builder.AddAttribute(21, "type", "button");
        __builder.AddAttribute(22, "title", "Back to 100%");
        __builder.AddAttribute(23, "aria-label", "Zoom to 100%");
        __builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetZoom(1)));
        // Example: a zoom of 0.872 shows as 87%. Clicking this label resets the zoom to 1.
        __builder.AddContent(25, (int)Math.Round(_zoom * 100));
        __builder.AddContent(26, "%");
        __builder.CloseElement();
        __builder.AddMarkupContent(27, "\r\n            ");
        __builder.OpenElement(28, "button");
        __builder.AddAttribute(29, "type", "button");
        __builder.AddAttribute(30, "title", "Zoom in");
        __builder.AddAttribute(31, "aria-label", "Zoom in");
        __builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ZoomBy(Step)));
        __builder.AddContent(33, "+");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(34, "\r\n        ");
        __builder.OpenElement(35, "button");
        __builder.AddAttribute(36, "type", "button");
        __builder.AddAttribute(37, "class", "tm-obtn");
        __builder.AddAttribute(38, "title", "Fit the whole drawing in the stage");
        // FitAsync is passed directly, so the click awaits the script call before the component
        // re-renders with the new zoom.
        __builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, FitAsync));
        __builder.AddContent(40, "Fit");
        __builder.CloseElement();
        __builder.CloseElement();

        // When there is no plan or the plan has no focus team, only the toolbar and an empty
        // message are drawn, so no card reference is captured.
        if (_plan?.Here is null)
        {
            __builder.AddMarkupContent(41, "<div class=\"tm-oempty\"><span class=\"tm-oet\">No teams to draw</span></div>");
        }
        else
        {
            var here = _plan.Here;

            // ---------- Breadcrumbs: the chain above the focus, root first, each a button ----------

            __builder.OpenElement(42, "div");
            __builder.AddAttribute(43, "class", "tm-crumbs");
            // Crumbs run root first, and each crumb is followed by a separator. The focus itself
            // comes after them as plain text rather than as a button.
            foreach (var step in _plan.Crumbs)
            {
                // Each button's click handler is bound to the id of its own crumb.
                var crumb = step;
                __builder.OpenElement(44, "button");
                __builder.AddAttribute(45, "type", "button");
                __builder.AddAttribute(46, "class", "tm-cb");
                __builder.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Focus(crumb.Id)));
                __builder.AddContent(48, crumb.Name);
                __builder.CloseElement();
                __builder.AddMarkupContent(49, "\r\n                ");
                __builder.AddMarkupContent(50, "<span class=\"tm-cbsep\">›</span>");
            }

            __builder.OpenElement(51, "span");
            __builder.AddAttribute(52, "class", "tm-cbhere");
            __builder.AddContent(53, here.Name);
            __builder.CloseElement();
            __builder.AddMarkupContent(54, "\r\n            <span class=\"tm-gap\"></span>\r\n            ");
            __builder.OpenElement(55, "span");
            __builder.AddAttribute(56, "class", "tm-ok");
            // The note is told whether the focus has any crumbs above it.
            __builder.AddContent(57, TeamChartLayout.CrumbNote(here.Name, _plan.Crumbs.Count > 0));
            __builder.CloseElement();
            __builder.CloseElement();

            __builder.OpenElement(58, "div");
            __builder.AddAttribute(59, "class", "tm-ostage");
            // Captured for FitAsync, which measures this element as the visible area.
            __builder.AddElementReferenceCapture(60, value => _stage = value);
            __builder.OpenElement(61, "div");
            __builder.AddAttribute(62, "class", "tm-ozoom");
            // Invariant culture keeps a dot as the decimal mark in the CSS value. The "0.###"
            // format matches the three-place rounding, for example 1.15 gives "zoom:1.15" and 1.0
            // gives "zoom:1".
            __builder.AddAttribute(63, "style", "zoom:" + _zoom.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture));
            __builder.AddElementReferenceCapture(64, value => _inner = value);
            __builder.OpenElement(65, "div");
            __builder.AddAttribute(66, "class", "tm-onode");
            __builder.AddContent(67, Card(here));
            // At most three levels are drawn: the focus, its children and its grandchildren.
            // Deeper teams are reached only through the "deeper" buttons, which refocus the chart
            // on them.
            if (here.HasChildren)
            {
                __builder.OpenElement(68, "div");
                __builder.AddAttribute(69, "class", "tm-okids");
                foreach (var depth2 in here.Children)
                {
                    var child = depth2;
                    __builder.OpenElement(70, "div");
                    __builder.AddAttribute(71, "class", "tm-onode");
                    __builder.AddContent(72, Card(child));
                    if (child.HasChildren)
                    {
                        __builder.OpenElement(73, "div");
                        __builder.AddAttribute(74, "class", "tm-okids");
                        foreach (var depth3 in child.Children)
                        {
                            var grandchild = depth3;
                            __builder.OpenElement(75, "div");
                            __builder.AddAttribute(76, "class", "tm-onode");
                            __builder.AddContent(77, Card(grandchild));
                            // Grandchildren never show their own children. Instead, when they have
                            // any, a button refocuses the chart on the grandchild.
                            if (grandchild.CanGoDeeper)
                            {
                                __builder.OpenElement(78, "div");
                                __builder.AddAttribute(79, "class", "tm-ointo");
                                __builder.OpenElement(80, "button");
                                __builder.AddAttribute(81, "type", "button");
                                __builder.AddAttribute(82, "class", "tm-ointob");
                                __builder.AddAttribute(83, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Focus(grandchild.Id)));
                                __builder.AddContent(84, grandchild.DeeperLabel);
                                __builder.CloseElement();
                                __builder.CloseElement();
                            }

                            __builder.CloseElement();
                        }

                        __builder.CloseElement();
                    }
                    else if (child.CanGoDeeper)
                    {
                        // A child whose teams are not drawn here but can go deeper gets the same
                        // refocus button as a grandchild.
                        __builder.OpenElement(85, "div");
                        __builder.AddAttribute(86, "class", "tm-ointo");
                        __builder.OpenElement(87, "button");
                        __builder.AddAttribute(88, "type", "button");
                        __builder.AddAttribute(89, "class", "tm-ointob");
                        __builder.AddAttribute(90, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Focus(child.Id)));
                        __builder.AddContent(91, child.DeeperLabel);
                        __builder.CloseElement();
                        __builder.CloseElement();
                    }

                    __builder.CloseElement();
                }

                __builder.CloseElement();
            }
            else
            {
                // A focus team with no children shows a leaf note instead of a child row.
                __builder.OpenElement(92, "div");
                __builder.AddAttribute(93, "class", "tm-oempty");
                __builder.AddMarkupContent(94, "<span class=\"tm-oet\">No teams under this one</span>\r\n                            ");
                __builder.OpenElement(95, "span");
                __builder.AddAttribute(96, "class", "tm-ok");
                // The total comes from the model, not from the card. It falls back to 0 when Find
                // returns no team for the id.
                __builder.AddContent(97, TeamChartLayout.LeafNote(here.Name, Model.Find(here.Id)?.Total ?? 0));
                __builder.CloseElement();
                __builder.CloseElement();
            }

            // These close the focus node, the zoom wrapper and the stage, in that order.
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();

            __builder.OpenElement(98, "div");
            __builder.AddAttribute(99, "class", "tm-ofoot");
            __builder.OpenElement(100, "span");
            // The foot line reports how many teams the plan drew, along with the focus name.
            __builder.AddContent(101, TeamChartLayout.FootLine(_plan.Drawn, here.Name));
            __builder.CloseElement();
            __builder.AddMarkupContent(102, "\r\n            <span class=\"tm-gap\"></span>\r\n            ");
            __builder.OpenElement(103, "span");
            __builder.AddContent(104, TeamChartLayout.FootNote(Model.Rank));
            __builder.CloseElement();
            __builder.CloseElement();
        }

        __builder.CloseElement();
    }

    /// <summary>One card. Clicking it hands the team to the host.</summary>
    private RenderFragment Card(ChartCard c) => __builder =>
    {
        // The selection is compared at render time, so the highlight and aria-pressed follow the
        // host's SelectedId even when no rebuild happened.
        bool on = c.Id == SelectedId;
        // The focus card is captured so it can be centred after render.
        if (c.IsFocus)
        {
            // Only the focus card carries data-focus and has its element captured into _focusCard
            // for the centring script.
            __builder.OpenElement(105, "button");
            __builder.AddAttribute(106, "type", "button");
            __builder.AddAttribute(107, "class", "tm-ocard");
            __builder.AddAttribute(108, "data-focus", "1");
            __builder.AddAttribute(109, "data-on", on ? "1" : "0");
            __builder.AddAttribute(110, "aria-pressed", on ? "true" : "false");
            // Clicking any card, the focus card included, only reports the id to the host. It
            // never changes the focus.
            __builder.AddAttribute(111, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnPick.InvokeAsync(c.Id)));
            __builder.AddElementReferenceCapture(112, value => _focusCard = value);
            __builder.AddContent(113, CardBody(c));
            __builder.CloseElement();
        }
        else
        {
            // Same markup as the focus card, without data-focus and without an element capture.
            __builder.OpenElement(114, "button");
            __builder.AddAttribute(115, "type", "button");
            __builder.AddAttribute(116, "class", "tm-ocard");
            __builder.AddAttribute(117, "data-on", on ? "1" : "0");
            __builder.AddAttribute(118, "aria-pressed", on ? "true" : "false");
            __builder.AddAttribute(119, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnPick.InvokeAsync(c.Id)));
            __builder.AddContent(120, CardBody(c));
            __builder.CloseElement();
        }
    };

    /// <summary>The card's content — shared by the ordinary card and the focus card.</summary>
    private RenderFragment CardBody(ChartCard c) => __builder =>
    {
        // ---------- Head: kind mark + name + the leader line ----------
        __builder.OpenElement(121, "span");
        __builder.AddAttribute(122, "class", "tm-ocrow");
        __builder.OpenElement(123, "span");
        __builder.AddAttribute(124, "class", "tm-oav");
        // The kind goes into a data attribute so styling can vary by kind.
        __builder.AddAttribute(125, "data-kind", c.Kind);
        __builder.AddContent(126, c.Abbr);
        __builder.CloseElement();
        __builder.AddMarkupContent(127, "\r\n            ");
        __builder.OpenElement(128, "span");
        __builder.AddAttribute(129, "class", "tm-ocn");
        __builder.OpenElement(130, "span");
        __builder.AddAttribute(131, "class", "tm-ocnm");
        __builder.AddContent(132, c.Name);
        __builder.CloseElement();
        __builder.OpenElement(133, "span");
        __builder.AddAttribute(134, "class", "tm-oclr");
        __builder.AddContent(135, c.LeaderLine);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(136, "\r\n        ");
        // ---------- Foot: count + split, then the flags ----------
        __builder.OpenElement(137, "span");
        __builder.AddAttribute(138, "class", "tm-ocfoot");
        __builder.OpenElement(139, "span");
        __builder.AddAttribute(140, "class", "tm-onum");
        __builder.AddContent(141, c.Total);
        __builder.CloseElement();
        __builder.OpenElement(142, "span");
        __builder.AddAttribute(143, "class", "tm-ok");
        __builder.AddContent(144, c.Split);
        __builder.CloseElement();
        __builder.AddMarkupContent(145, "\r\n            <span class=\"tm-gap\"></span>");
        // Each chip is drawn only when its text is present. The Tag chip uses the chip's default
        // tone, and the YourTag chip uses the "info" tone.
        if (c.Tag is not null)
        {
            __builder.OpenComponent<EvtaRel.UI.Components.DsChip>(146);
            __builder.AddComponentParameter(147, "Label", c.Tag);
            __builder.CloseComponent();
        }

        if (c.YourTag is not null)
        {
            __builder.OpenComponent<EvtaRel.UI.Components.DsChip>(148);
            __builder.AddComponentParameter(149, "Label", c.YourTag);
            __builder.AddComponentParameter(150, "Tone", "info");
            __builder.CloseComponent();
        }

        __builder.CloseElement();
    };

    /// <summary>Centres the focus card after a render that asked for it.</summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Nothing happens unless a centre was requested and a focus card was drawn. With an empty
        // plan the flag stays set until a later render can act on it.
        if (!_recentre || _plan?.Here is null) return;
        // The flag is cleared before the awaits, so a render that finishes during the import does
        // not start a second centring.
        _recentre = false;
        try
        {
            // The module is imported once and kept, whichever of this method or FitAsync gets here
            // first.
            _module ??= await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/teams.js");
            // The captured focus card is handed to the script. The reference is valid here because
            // this runs after the render that filled it.
            await _module.InvokeVoidAsync("centre", _focusCard);
        }
        catch
        {
            /* circuit gone */
        }
    }

    // ---------- Zoom: one live value ----------

    /// <summary>One zoom step in or out.</summary>
    private void ZoomBy(double factor) => SetZoom(_zoom * factor);

    /// <summary>Rounded and clamped to the allowed range.</summary>
    private void SetZoom(double zoom)
    {
        // Rounding happens before clamping. Example: 1.521 × 1.15 = 1.74915, which rounds to 1.749
        // and stays inside 0.4–2.0.
        _zoom = Math.Clamp(Math.Round(zoom, 3), MinZoom, MaxZoom);
        _recentre = true; // re-centre on the focus card after this render
    }

    /// <summary>Asks the script for the zoom that fits the whole drawing in the stage, at
    /// most 100%; falls back to 100% when that fails.</summary>
    private async Task FitAsync()
    {
        // Any failure, whether in the import or in the fit call, falls through to 100%.
        try
        {
            _module ??= await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/teams.js");
            // The script measures the stage and the zoomed inner element and returns a zoom
            // factor.
            double fit = await _module.InvokeAsync<double>("fit", _stage, _inner);
            // The result is held between 0.4 and 1.0, so Fit never zooms in. Example: a result of
            // 1.6 gives 1.0, 0.35 gives 0.4, and 0.6234 gives 0.623 after SetZoom rounds it.
            SetZoom(Math.Max(MinZoom, Math.Min(1.0, fit)));
        }
        catch
        {
            // Resets to 100% and, through SetZoom, asks for the focus card to be re-centred.
            SetZoom(1.0);
        }
    }

    /// <summary>
    /// Releases the script module only if it was ever imported.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        if (_module is not null)
        {
            // Errors during disposal are swallowed, so disposal itself does not throw here.
            try { await _module.DisposeAsync(); }
            catch { /* circuit gone */ }
        }
    }

    /// <summary>Loads the chart's script module for fitting and centring.</summary>
    [Inject] private IJSRuntime Js { get; set; } = default!;
}
