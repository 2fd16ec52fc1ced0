/*
 * Draws a help panel whose content is chosen from the shared HelpState: a strip of views at the
 * top, then an Ask view, a list of walk-throughs, one open guide, or a search box with either
 * results or the guide list, and finally the feedback buttons. Every choice the user makes is
 * handed to Help, which holds all the view state; this component keeps only element references and
 * two focus markers. It subscribes to Help.Changed and ViewAs.Changed on start, so it draws again
 * or fetches the reader's permissions again, and Dispose removes both handlers. After each render
 * it moves focus to the search box when asked to, or to a guide's article when a different guide
 * has opened.
 */
using EvtaRel.UI.Components;
using EvtaRel.UI.Services.ViewAs;
using Raldalio.Application.Help;
using EvtaRel.UI.Services.OfflineSignIn;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Help;

/// <summary>
/// Implements IDisposable so that the two event handlers added in OnInitializedAsync are removed
/// when the component goes away.
/// </summary>
public class HelpBody : ComponentBase, IDisposable
{
    [Inject] private ViewAsState           ViewAs { get; set; } = default!;
    [Inject] private OfflineSignInFlow     Offline { get; set; } = default!;
    /// <summary>
    /// Used only by KnowReaderAsync, to fetch the current user's permissions, from which the
    /// HelpReader is made.
    /// </summary>
    [Inject] private Raldalio.Client.IRaldalioApiClient Api { get; set; } = default!;
    // Keeps the search box's id apart from any other on the same page.
    private readonly string _searchId = "hlp-find-" + Guid.NewGuid().ToString("N")[..8];

    /// <summary>
    /// Holds the shared view state that every branch of the render reads (View, GuideId, Search and
    /// the lists) and receives every action; its Changed event is what makes this component draw
    /// again.
    /// </summary>
    [Inject] private HelpState      Help      { get; set; } = default!;

    // The guide that is open. Focused when it first appears, so the page is read from its top.
    private ElementReference _doc;
    /// <summary>
    /// The GuideId that OnAfterRenderAsync last saw. Comparing against it makes focus move once for
    /// each guide that is opened, rather than on every render.
    /// </summary>
    private string?          _shown;

    // The search box. Focused when asked for, so the words can be typed at once.
    private ElementReference _search;
    /// <summary>
    /// Set by ClearSearch and cleared only after a render in the guides list with no guide open,
    /// where the box exists. It may therefore wait across several renders.
    /// </summary>
    private bool             _focusSearch;

    /// <summary>
    /// Picks one of three bodies from Help.View: "ask", "walks", and anything else, which falls to
    /// the guides view. Each sequence number marks one fixed place in the tree so the renderer can
    /// match elements between renders, so new markup needs numbers of its own.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<Components.DsKindStrip>(0);
        __builder.AddComponentParameter(1, "Bare", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
        __builder.AddComponentParameter(2, "Class", (object?)"hlp-views");
        __builder.AddComponentParameter(3, "AriaLabel", (object?)"Help");
        __builder.AddComponentParameter(4, "Segments", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Collections.Generic.IReadOnlyList<global::EvtaRel.UI.Components.DsSegmentScope.Segment>>(Views));
        __builder.AddComponentParameter(5, "Value", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Help.View));
        // The strip keeps no selection of its own: Value is read from Help.View on every render,
        // and a picked segment goes to Help.ShowView.
        __builder.AddComponentParameter(6, "ValueChanged", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<string>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, new Action<string>(Help.ShowView))));
        __builder.CloseComponent();
        if (Help.View == "ask")
        {
            __builder.OpenComponent<HelpAsk>(7);
            __builder.CloseComponent();
        }
        else if (Help.View == "walks")
        {
            // An empty list shows a single message; otherwise a lead line is shown, then up to two
            // groups.
            var list = Help.Walks;
            __builder.OpenElement(8, "div");
            __builder.AddAttribute(9, "class", "hlp-list hlp-walks");
            if (list.Count == 0)
            {
            __builder.AddMarkupContent(10, "<p class=\"hlp-none\">There are no walk-throughs for what you can do yet. The guides say how each job is done.</p>");
            }
            else
            {
            __builder.AddMarkupContent(11, "<p class=\"hlp-walks-lead\">Raldalio takes you to the right screen and through each step, lighting what to press or fill in. What you make is real, unless it says practice.</p>");
            if (list.Here.Count > 0)
            {
            __builder.AddMarkupContent(12, "<div class=\"hlp-group\">On this screen</div>");
            foreach (var guide in list.Here)
            {
            __builder.AddContent(13, WalkRow(guide));
            }
            }
            if (list.Elsewhere.Count > 0)
            {
            __builder.OpenElement(14, "div");
            __builder.AddAttribute(15, "class", "hlp-group");
            // The second group is called "Elsewhere" only when an "On this screen" group appears
            // above it; with no walk-throughs here, it takes the plain heading "Walk-throughs".
            __builder.AddContent(16, list.Here.Count > 0 ? "Elsewhere" : "Walk-throughs");
            __builder.CloseElement();
            foreach (var guide in list.Elsewhere)
            {
            __builder.AddContent(17, WalkRow(guide));
            }
            }
            }
            __builder.CloseElement();
        }
        else
        {
            HelpGuide? guide;
            // A guide is drawn only when an id is set, HelpGuides.Find returns a guide for it, and
            // the reader may read that guide. If any of these fails, the else branch draws the
            // search and list instead, so an unknown or forbidden id shows the list.
            if (Help.GuideId is { } gid && (guide = HelpGuides.Find(gid)) is not null && Help.ReaderHere.MayRead(guide))
            {
                __builder.OpenElement(18, "div");
                __builder.AddAttribute(19, "class", "hlp-guide");
                __builder.OpenElement(20, "button");
                __builder.AddAttribute(21, "class", "ds-btn-text hlp-back");
                __builder.AddAttribute(22, "type", "button");
                __builder.AddAttribute(23, "onclick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () =>
                {
                    // Clears the guide id. While GuideId reads null, the render takes the search
                    // and list branch.
                    Help.ShowGuide(null);
                    return;
                } ));
                __builder.AddMarkupContent(24, "‹ All guides");
                __builder.CloseElement();
                __builder.AddMarkupContent(25, "\r\n        ");
                __builder.OpenElement(26, "article");
                __builder.AddAttribute(27, "class", "hlp-doc");
                __builder.AddAttribute(28, "aria-labelledby", "hlp-guide-title");
                // A tabindex of -1 lets OnAfterRenderAsync focus the article through _doc without
                // adding it to the Tab order.
                __builder.AddAttribute(29, "tabindex", "-1");
                __builder.AddElementReferenceCapture(30, (global::Microsoft.AspNetCore.Components.ElementReference __value) => {
                  _doc = __value;
                }
                );
                __builder.OpenElement(31, "h1");
                __builder.AddAttribute(32, "class", "hlp-doc-title");
                __builder.AddAttribute(33, "id", "hlp-guide-title");
                __builder.AddContent(34, guide.TitleFor(Help.ReaderHere));
                __builder.CloseElement();
                __builder.AddMarkupContent(35, "\r\n            ");
                __builder.OpenElement(36, "div");
                __builder.AddAttribute(37, "class", "hlp-where");
                __builder.AddContent(38, guide.Centre);
                __builder.CloseElement();
                // Only walkable guides get a start button, labelled and explained by WalkLabel and
                // WalkLine, the same as the walk-through rows and the tour button.
                if (guide.Walkable)
                {
                __builder.OpenElement(39, "div");
                __builder.AddAttribute(40, "class", "hlp-walk");
                __builder.OpenComponent<DsButtonControl>(41);
                __builder.AddComponentParameter(42, "Label", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(WalkLabel(guide)));
                __builder.AddComponentParameter(43, "OnClick", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, () =>
                {
                    Help.Walk(guide.Id);
                    return;
                } )));
                __builder.CloseComponent();
                __builder.AddMarkupContent(44, "\r\n                    ");
                __builder.OpenElement(45, "span");
                __builder.AddAttribute(46, "class", "hlp-walk-line");
                __builder.AddContent(47, WalkLine(guide));
                __builder.CloseElement();
                __builder.CloseElement();
                }
            // The guide's HTML for this reader is split into pieces. A piece with a Go target
            // becomes a button that calls Help.Go with that target; any other piece is inserted as
            // markup after Drawn.
            foreach (var piece in HelpGuides.Pieces(HelpGuides.Html(guide.Id, Help.ReaderHere)))
            {
            // Copied into a local so that each button's handler keeps its own piece's target.
            var go = piece.Go;
                if (go is not null)
                {
                __builder.OpenElement(48, "p");
                __builder.AddAttribute(49, "class", "hlp-go");
                __builder.OpenComponent<DsButtonControl>(50);
                __builder.AddComponentParameter(51, "Label", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(piece.Label));
                __builder.AddComponentParameter(52, "OnClick", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, () =>
                {
                    Help.Go(go);
                    return;
                } )));
                __builder.CloseComponent();
                __builder.CloseElement();
                }
                else
                {
                // As a MarkupString the HTML is inserted as it stands, not escaped as text.
                __builder.AddContent(53, (global::Microsoft.AspNetCore.Components.MarkupString)Drawn(piece.Html));
                }
            }
            // The Related guides block is left out entirely when SeeNext returns nothing.
            var next = Help.SeeNext(guide);
                if (next.Count > 0)
                {
                __builder.OpenElement(54, "nav");
                __builder.AddAttribute(55, "class", "hlp-see");
                __builder.AddAttribute(56, "aria-label", "Related guides");
                __builder.AddMarkupContent(57, "<div class=\"hlp-group\">Related guides</div>");
            foreach (var g in next)
            {
            __builder.AddContent(58, Row(g));
            }
                __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.CloseElement();
            }
            else
            {
                // Reached in the guides view with no readable guide open. It draws the search box,
                // then either the results or the guide list.
                __builder.OpenElement(59, "div");
                __builder.AddAttribute(60, "class", "hlp-find");
                __builder.AddAttribute(61, "role", "search");
                __builder.OpenElement(62, "label");
                __builder.AddAttribute(63, "class", "hlp-find-label");
                // The label, the input's id, the count line's id and its aria-describedby are all
                // derived from _searchId, so they stay paired even if this panel appears more than
                // once on a page.
                __builder.AddAttribute(64, "for", _searchId);
                __builder.AddContent(65, "Search every guide");
                __builder.CloseElement();
                __builder.AddMarkupContent(66, "\r\n        ");
                __builder.OpenElement(67, "span");
                __builder.AddAttribute(68, "class", "ds-input-wrap");
                __builder.OpenElement(69, "input");
                __builder.AddAttribute(70, "id", _searchId);
                __builder.AddAttribute(71, "class", "ds-input hlp-find-box");
                __builder.AddAttribute(72, "type", "search");
                __builder.AddAttribute(73, "placeholder", "Search every guide");
                __builder.AddAttribute(74, "autocomplete", "off");
                __builder.AddAttribute(75, "spellcheck", "false");
                // Caps typed input at 100 characters in the browser.
                __builder.AddAttribute(76, "maxlength", 100);
                __builder.AddAttribute(77, "aria-describedby", _searchId + "-count");
                __builder.AddAttribute(78, "value", Help.Search);
                __builder.AddAttribute(79, "oninput", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.ChangeEventArgs>(this, (global::Microsoft.AspNetCore.Components.ChangeEventArgs e) => {
                                                           // Runs on every keystroke rather than on change. A
                                                           // null value is passed on as null, and SetSearch
                                                           // receives it unchanged.
                                                           Help.SetSearch(e.Value?.ToString());
                }
                ));
                __builder.AddAttribute(80, "onkeydown", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.KeyboardEventArgs>(this, OnSearchKey));
                // Keydown stops propagating only while the box had text at the last render. For
                // example, Escape in a box holding "rota" is handled by OnSearchKey and goes no
                // further, but a second Escape in the now empty box reaches the outer handlers.
                global::Microsoft.AspNetCore.Components.Web.WebRenderTreeBuilderExtensions.AddEventStopPropagationAttribute(__builder, 81, "onkeydown", Help.Search.Length > 0);
                __builder.AddElementReferenceCapture(82, (global::Microsoft.AspNetCore.Components.ElementReference __value) => {
                  _search = __value;
                }
                );
                __builder.CloseElement();
                // The Clear button appears only while there is text to clear.
                if (Help.Search.Length > 0)
                {
                __builder.OpenElement(83, "button");
                __builder.AddAttribute(84, "class", "ds-input-reveal");
                __builder.AddAttribute(85, "type", "button");
                __builder.AddAttribute(86, "aria-label", "Clear the search");
                __builder.AddAttribute(87, "onclick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ClearSearch));
                __builder.AddContent(88, "Clear");
                __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.AddMarkupContent(89, "\r\n        ");
                __builder.OpenElement(90, "div");
                __builder.AddAttribute(91, "class", "hlp-found");
                __builder.AddAttribute(92, "id", _searchId + "-count");
                __builder.AddAttribute(93, "role", "status");
                __builder.AddAttribute(94, "aria-live", "polite");
                // Outside a search the live region is kept empty, so nothing is announced.
                __builder.AddContent(95, Help.Searching ? FoundLine(Help.Found) : string.Empty);
                __builder.CloseElement();
                __builder.CloseElement();
            if (Help.Searching)
            {
            var found = Help.Found;
                __builder.OpenElement(96, "div");
                __builder.AddAttribute(97, "class", "hlp-list");
                if (found.Here.Count > 0)
                {
                __builder.AddMarkupContent(98, "<div class=\"hlp-group\">On this screen</div>");
            foreach (var hit in found.Here)
            {
            __builder.AddContent(99, Hit(hit));
            }
                }
                if (found.Elsewhere.Count > 0)
                {
                __builder.AddMarkupContent(100, "<div class=\"hlp-group\">Elsewhere</div>");
            foreach (var hit in found.Elsewhere)
            {
            __builder.AddContent(101, Hit(hit));
            }
                }
                __builder.OpenElement(102, "div");
                __builder.AddAttribute(103, "class", "hlp-ask-on");
                // "Not what you need?" appears only when there are results; with none, FoundLine
                // already says that no guide matched.
                if (found.Count > 0)
                {
                __builder.AddMarkupContent(104, "<span>Not what you need?</span>");
                }
                // Hidden when Help.ValraNix holds, which matches Views dropping the Ask segment in
                // the same case.
                if (!Help.ValraNix)
                {
                __builder.OpenElement(105, "button");
                __builder.AddAttribute(106, "class", "hlp-link");
                __builder.AddAttribute(107, "type", "button");
                __builder.AddAttribute(108, "onclick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, AskAboutSearch));
                __builder.AddContent(109, "Ask Raldalio \"");
                // Trimmed only for display; AskAboutSearch hands over Help.Search as typed.
                __builder.AddContent(110, Help.Search.Trim());
                __builder.AddMarkupContent(111, "\" ›");
                __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.CloseElement();
            }
            else
            {
            var list = Help.Guides;
            // When there is a tour for this screen, it is offered as a walk button above the list
            // and filtered out of the Here rows below.
            var tour = Help.TourHere;
                if (tour is not null)
                {
                __builder.OpenElement(112, "div");
                __builder.AddAttribute(113, "class", "hlp-walk");
                __builder.OpenComponent<DsButtonControl>(114);
                __builder.AddComponentParameter(115, "Label", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(WalkLabel(tour)));
                __builder.AddComponentParameter(116, "OnClick", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, () =>
                {
                    Help.Walk(tour.Id);
                    return;
                } )));
                __builder.CloseComponent();
                __builder.AddMarkupContent(117, "\r\n            ");
                __builder.OpenElement(118, "span");
                __builder.AddAttribute(119, "class", "hlp-walk-line");
                __builder.AddContent(120, WalkLine(tour));
                __builder.CloseElement();
                __builder.CloseElement();
                }
                __builder.OpenElement(121, "div");
                __builder.AddAttribute(122, "class", "hlp-list");
                // The empty message names the screen through Screen. General guides are drawn
                // after this if/else, so they still appear when IsEmpty holds.
                if (list.IsEmpty)
                {
                __builder.OpenElement(123, "p");
                __builder.AddAttribute(124, "class", "hlp-none");
                __builder.AddContent(125, "There are no guides for ");
                __builder.AddContent(126, Screen);
                __builder.AddContent(127, " yet. If something here is not clear, send feedback and say what you were trying to do.");
                __builder.CloseElement();
                }
                else
                {
            // Drops the tour guide so it is not shown both as the button above and as a row.
            var here = list.Here.Where(g => g != Help.TourHere).ToList();
                    if (here.Count > 0)
                    {
                    __builder.OpenElement(128, "div");
                    __builder.AddAttribute(129, "class", "hlp-group");
                    // With Elsewhere rows present, this group says "On this tab" to set it apart;
                    // without them it names the whole centre, for example "Guides for " followed
                    // by list.Centre.
                    __builder.AddContent(130, list.Elsewhere.Count > 0 ? "On this tab" : "Guides for " + list.Centre);
                    __builder.CloseElement();
            foreach (var g in here)
            {
            __builder.AddContent(131, Row(g));
            }
                    }
                    if (list.Elsewhere.Count > 0)
                    {
                    __builder.OpenElement(132, "div");
                    __builder.AddAttribute(133, "class", "hlp-group");
                    __builder.AddContent(134, "Elsewhere in ");
                    __builder.AddContent(135, list.Centre);
                    __builder.CloseElement();
            foreach (var g in list.Elsewhere)
            {
            __builder.AddContent(136, Row(g));
            }
                    }
                }
                if (list.General.Count > 0)
                {
                __builder.OpenElement(137, "div");
                __builder.AddAttribute(138, "class", "hlp-group");
                __builder.AddContent(139, "Using Raldalio");
                __builder.CloseElement();
            foreach (var g in list.General)
            {
            __builder.AddContent(140, Row(g));
            }
                }
                __builder.CloseElement();
            }
            }
        }

        // The reports row and both feedback buttons are left out during an offline sitting or when
        // Help.ValraNix holds.
        if (!Offline.InSitting && !Help.ValraNix)
        {
            __builder.OpenComponent<HelpReportsRow>(141);
            __builder.CloseComponent();
            __builder.AddMarkupContent(142, "\r\n    ");
            __builder.OpenElement(143, "div");
            __builder.AddAttribute(144, "class", "hlp-foot");
            __builder.OpenElement(145, "button");
            __builder.AddAttribute(146, "class", "ds-btn-outline fbk-hlp-btn");
            __builder.AddAttribute(147, "type", "button");
            __builder.AddAttribute(148, "title", "Something is not working: the form opens over the screen, with a picture of it");
            __builder.AddAttribute(149, "onclick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () =>
            {
                // Both buttons call the same method, differing only in the FeedbackOpening they
                // pass: Problem here, Idea below.
                Help.WantFeedback(AppFeedback.FeedbackOpening.Problem);
                return;
            } ));
            __builder.AddContent(150, "Report a problem");
            __builder.CloseElement();
            __builder.AddMarkupContent(151, "\r\n        ");
            __builder.OpenElement(152, "button");
            __builder.AddAttribute(153, "class", "ds-btn-outline fbk-hlp-btn");
            __builder.AddAttribute(154, "type", "button");
            __builder.AddAttribute(155, "title", "Something you would like Raldalio to do");
            __builder.AddAttribute(156, "onclick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () =>
            {
                Help.WantFeedback(AppFeedback.FeedbackOpening.Idea);
                return;
            } ));
            __builder.AddContent(157, "Suggest an idea");
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }

    /// <summary>
    /// A null input becomes empty. Only the exact opening tag &lt;div class="rky"&gt; is matched,
    /// ordinally, and it gains two classes: it becomes &lt;div class="rky appt rost"&gt;. Any other
    /// quoting, spacing or case is left untouched.
    /// </summary>
    private static string Drawn(string html) =>
        (html ?? string.Empty).Replace("<div class=\"rky\">", "<div class=\"rky appt rost\">", StringComparison.Ordinal);

    // How a reader is offered a walk-through moves with the kind of one it is: the practice
    // one, the show where nothing is saved, and the one made real.
    private static string WalkLabel(HelpGuide guide) => guide.Walk switch
    {
        HelpWalk.Practice => "Practise it",
        HelpWalk.Show     => "Show me around",
        _                 => "Show me"
    };

    /// <summary>
    /// The Practice and Show kinds have fixed lines, with Show starting from the guide's title. A
    /// real walk whose start resolves to "/people?tab=people" and whose Start OnARecord accepts
    /// says that it begins in People; a null Start reaches OnARecord as an empty string. Every
    /// other walk gets the plain line.
    /// </summary>
    private string WalkLine(HelpGuide guide) => guide.Walk switch
    {
        HelpWalk.Practice => "Takes you through it on the screen, on a practice one that is removed at the end.",
        HelpWalk.Show     => guide.TitleFor(Help.ReaderHere) + ". Nothing is changed.",
        _ when Help.WalkStart(guide) == "/people?tab=people" && HelpState.OnARecord(guide.Start ?? "")
            => "Takes you through it on the screen, step by step, starting with finding the client in People. What you make is real.",
        _ => "Takes you through it on the screen, step by step. What you make is real."
    };

    // A walk-through can be started, and can be read, and the two choices are separate:
    // somebody rushed can do it and come back for the reading another time.
    private RenderFragment WalkRow(HelpGuide g) => __b =>
    {
        // The second line falls back to the guide's Centre when Summary is empty, so every walk
        // row has one.
        __b.OpenElement(158, "div");
        __b.AddAttribute(159, "class", "hlp-walk-row");
        __b.OpenElement(160, "span");
        __b.AddAttribute(161, "class", "hlp-row-text");
        __b.OpenElement(162, "b");
        __b.AddContent(163, g.TitleFor(Help.ReaderHere));
        __b.CloseElement();
        __b.OpenElement(164, "i");
        __b.AddContent(165, g.Summary.Length > 0 ? g.Summary : g.Centre);
        __b.CloseElement();
        __b.CloseElement();
        __b.AddMarkupContent(166, "\r\n            ");
        __b.OpenElement(167, "span");
        __b.AddAttribute(168, "class", "hlp-walk-acts");
        __b.OpenComponent<DsButtonControl>(169);
        __b.AddComponentParameter(170, "Label", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(WalkLabel(g)));
        // The same sentence that sits beside the button on a guide page is used here as the
        // button's title.
        __b.AddComponentParameter(171, "Title", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(WalkLine(g)));
        __b.AddComponentParameter(172, "OnClick", (object?)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, () =>
        {
            Help.Walk(g.Id);
            return;
        } )));
        __b.CloseComponent();
        __b.AddMarkupContent(173, "\r\n                ");
        __b.OpenElement(174, "button");
        __b.AddAttribute(175, "type", "button");
        __b.AddAttribute(176, "class", "ds-btn-text");
        __b.AddAttribute(177, "onclick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () =>
        {
            ReadWalk(g.Id);
            return;
        } ));
        __b.AddContent(178, "Read the guide");
        __b.CloseElement();
        __b.CloseElement();
        __b.CloseElement();
    };

    // Reading a walk-through is opening its guide, which is how every other guide is opened:
    // the walk-throughs page is left behind rather than remembered.
    private void ReadWalk(string id)
    {
        // The view is switched first because a guide is drawn only when the view is neither "ask"
        // nor "walks". Setting only the guide id would leave the walk-throughs list on screen.
        Help.ShowView("guides");
        Help.ShowGuide(id);
    }

    // The views a panel can show are laid out as one strip, with their counts beside the words.
    private IReadOnlyList<DsSegmentScope.Segment> Views
    {
        get
        {
            // Read on every render, so the counts follow whatever Help.Guides and Help.Walks hold
            // at that moment.
            var list  = Help.Guides;
            // The count beside Guides covers guides for this screen and elsewhere in its centre,
            // but not the general "Using Raldalio" ones.
            var guides = list.Here.Count + list.Elsewhere.Count;
            // A count of zero is passed as null rather than 0. For example, 3 guides here and 2
            // elsewhere give Guides 5, and no walk-throughs gives Walk-throughs null.
            var walks  = Help.Walks.Count;
            // Under Help.ValraNix the strip has two segments and no Ask, matching the hidden Ask
            // link and footer.
            if (Help.ValraNix)
            {
                return new[]
                {
                    new DsSegmentScope.Segment("guides", "Guides", guides   > 0 ? guides   : null),
                    new DsSegmentScope.Segment("walks",  "Walk-throughs", walks > 0 ? walks : null)
                };
            }

            return new[]
            {
                new DsSegmentScope.Segment("guides", "Guides", guides   > 0 ? guides   : null),
                new DsSegmentScope.Segment("walks",  "Walk-throughs", walks > 0 ? walks : null),
                new DsSegmentScope.Segment("ask",    "Ask Raldalio")
            };
        }
    }

    /// <summary>
    /// The "Unknown screen" value is swapped for "this screen", so the empty message reads "There
    /// are no guides for this screen yet."
    /// </summary>
    private string Screen => Help.Screen == "Unknown screen" ? "this screen" : Help.Screen;

    /// <summary>
    /// A near match is reported only when something was found; zero always gives the "No guide
    /// mentions" line. For example, a count of 3 that is not near reads 3 guides mention "rota",
    /// and a count of 1 uses the singular.
    /// </summary>
    private static string FoundLine(HelpSearchResult found)
    {
        var count = found.Count;
        return count != 0 && found.Near
            ? "No guide has all of those words. The closest:"
            : count switch
            {
                0 => "No guide mentions \"" + found.Words + "\".",
                1 => "1 guide mentions \"" + found.Words + "\"",
                _ => $"{count} guides mention \"{found.Words}\""
            };
    }

    // Escape empties the box before it leaves the panel, so the next question starts empty.
    private void OnSearchKey(KeyboardEventArgs e)
    {
        // Escape in an empty box does nothing here, and by then stopPropagation is off, so outer
        // handlers receive it.
        if (e.Key == "Escape" && Help.Search.Length > 0)
        {
            Help.SetSearch(string.Empty);
        }
    }

    /// <summary>
    /// The flag asks OnAfterRenderAsync to put focus back in the box, since clicking Clear moved
    /// focus onto that button, and that button disappears once the box is empty.
    /// </summary>
    private void ClearSearch()
    {
        Help.SetSearch(string.Empty);
        _focusSearch = true;
    }

    // Asking about the search hands the searched words over to the Ask view.
    private void AskAboutSearch()
    {
        Help.AskAbout(Help.Search);
    }

    // A result row is a button that opens its guide. The title and the line carry the matched words.
    private RenderFragment Hit(HelpSearchHit hit) => __b =>
    {
        // The whole row is one button that opens the hit's guide by id, the same way Row opens a
        // listed guide.
        __b.OpenElement(179, "button");
        __b.AddAttribute(180, "type", "button");
        __b.AddAttribute(181, "class", "hlp-row");
        __b.AddAttribute(182, "onclick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () =>
        {
            Help.ShowGuide(hit.Guide.Id);
            return;
        } ));
        __b.OpenElement(183, "span");
        __b.AddAttribute(184, "class", "hlp-row-text");
        __b.OpenElement(185, "b");
        __b.AddContent(186, Marked(hit.Title));
        __b.CloseElement();
        // The italic line is drawn only when there is a Where or a matched line. The " · "
        // separator is added only when both exist.
        if (hit.Where is not null || hit.Line.Count > 0)
        {
        __b.OpenElement(187, "i");
        if (hit.Where is not null)
        {
        __b.AddContent(188, hit.Where + (hit.Line.Count > 0 ? " · " : string.Empty));
        }
        // A snippet is the same marked text inside an extra span, so only its styling differs.
        if (hit.Snippet)
        {
        __b.OpenElement(189, "span");
        __b.AddAttribute(190, "class", "hlp-snippet");
        __b.AddContent(191, Marked(hit.Line));
        __b.CloseElement();
        }
        else
        {
        __b.AddContent(192, Marked(hit.Line));
        }
        __b.CloseElement();
        }
        __b.CloseElement();
        __b.AddMarkupContent(193, "\r\n            ");
        __b.AddMarkupContent(194, "<span class=\"hlp-row-go\" aria-hidden=\"true\">›</span>");
        __b.CloseElement();
    };

    // Draws a line of text with the matched words marked.
    private static RenderFragment Marked(IReadOnlyList<HelpMatchPart> parts) => __b =>
    {
        // Each part is drawn in order, marked or plain, so the text reads as one line; an empty
        // list draws nothing.
        foreach (var part in parts)
        {
            if (part.Marked)
            {
                __b.OpenElement(195, "mark");
                __b.AddAttribute(196, "class", "hlp-mark");
                __b.AddContent(197, part.Text);
                __b.CloseElement();
            }
            else
            {
                __b.AddContent(198, part.Text);
            }
        }
    };

    /// <summary>
    /// Unlike WalkRow, a row with an empty Summary gets no second line and no fallback to Centre.
    /// </summary>
    private RenderFragment Row(HelpGuide g) => __b =>
    {
        __b.OpenElement(199, "button");
        __b.AddAttribute(200, "type", "button");
        __b.AddAttribute(201, "class", "hlp-row");
        __b.AddAttribute(202, "onclick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () =>
        {
            Help.ShowGuide(g.Id);
            return;
        } ));
        __b.OpenElement(203, "span");
        __b.AddAttribute(204, "class", "hlp-row-text");
        __b.OpenElement(205, "b");
        __b.AddContent(206, g.TitleFor(Help.ReaderHere));
        __b.CloseElement();
        if (g.Summary.Length > 0)
        {
        __b.OpenElement(207, "i");
        __b.AddContent(208, g.Summary);
        __b.CloseElement();
        }
        __b.CloseElement();
        __b.AddMarkupContent(209, "\r\n            ");
        __b.AddMarkupContent(210, "<span class=\"hlp-row-go\" aria-hidden=\"true\">›</span>");
        __b.CloseElement();
    };

    /// <summary>
    /// The handlers are attached before the permissions call is awaited, so changes raised while it
    /// runs still cause a redraw.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        Help.Changed += OnChanged;
        ViewAs.Changed += OnViewAsChanged;
        await KnowReaderAsync();
    }

    private async Task KnowReaderAsync()
    {
        HelpReader reader;
        // Any failure of the call gives HelpReader.Unknown, so Help.Know is reached on both paths.
        try { reader = HelpReader.From(await Api.GetCurrentUserPermissionsAsync()); }
        catch (Exception) { reader = HelpReader.Unknown; }
        Help.Know(reader);
    }

    /// <summary>
    /// A ViewAs change runs KnowReaderAsync again through InvokeAsync, so Help.Know receives a
    /// newly fetched reader on the renderer's context.
    /// </summary>
    private void OnViewAsChanged() => _ = InvokeAsync(KnowReaderAsync);
    /// <summary>
    /// Help may raise Changed from outside a render, so the redraw is queued through InvokeAsync.
    /// </summary>
    private void OnChanged()       => _ = InvokeAsync(StateHasChanged);

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Since | binds tighter than && and does not short-circuit, TakeSearchFocus is called on
        // every render even while _focusSearch is already true. Focus happens only in the guides
        // view with no guide open.
        if (_focusSearch | Help.TakeSearchFocus()
         && Help.GuideId is null && Help.View == "guides")
        {
            _focusSearch = false;
            // Focus only helps, so these three failures, such as an element that is no longer
            // attached, are swallowed and do not fail the render.
            try { await _search.FocusAsync(); }
            catch (Exception e) when (e is InvalidOperationException or JSException or TaskCanceledException) { }
        }

        // Returning here when the id is unchanged keeps focus from jumping back to the article on
        // every redraw while the guide is being read.
        if (Help.GuideId == _shown) return;
        _shown = Help.GuideId;
        // Closing a guide records null and moves focus nowhere.
        if (_shown is null) return;

        try { await _doc.FocusAsync(); }
        catch (Exception e) when (e is InvalidOperationException or JSException or TaskCanceledException) { }
    }

    public void Dispose()
    {
        // Removes the same two handlers added in OnInitializedAsync, so the shared HelpState and
        // ViewAs no longer call into this disposed component.
        Help.Changed -= OnChanged;
        ViewAs.Changed -= OnViewAsChanged;
    }
}
