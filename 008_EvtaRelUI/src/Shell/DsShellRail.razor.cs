/*
 * Draws the left navigation rail as a hand-built render tree: rows grouped under section headers,
 * groups that open a flyout of their member centres, a per-entry menu for opening, popping out and
 * rearranging, and an account menu with session actions. The component holds only passing UI
 * state: which menu, flyout or drag is active, which sections are collapsed, and the name being
 * typed. Every real change goes up through callbacks such as CurrentChanged and OnArrange, and the
 * caller passes new Items back. Handlers raise flags that OnAfterRenderAsync consumes through a
 * JavaScript module once the elements exist, and redraws are skipped when a text key of all drawn
 * inputs is unchanged.
 */
using EvtaRel.UI.Components;
using EvtaRel.UI.Services.Diagnostics;
using Raldalio.Core.Rail;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Shell;

/// <summary>
/// The left rail: entries in sections and groups, and an account menu. It keeps no
/// navigation state: it reports a picked key and the caller navigates.
/// </summary>
public class DsShellRail : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Compared against "expanded", "compact" and "icons". Only "expanded" draws sections as
    /// collapsible buttons and lets a collapsed section hide its rows. "compact" puts a row's count
    /// inline beside its label instead of in a separate badge. "icons" drops the urgent mark. Any
    /// other value draws like a rail that is neither expanded nor compact. The value is also
    /// written out as data-width.
    /// </summary>
    [Parameter] public string Width { get; set; } = "expanded";
    /// <summary>
    /// The top-level rows in drawing order, where a row with Members is a group. Each row's Key is
    /// its render key and its key in _itemRefs, so keys must differ between rows, since Blazor
    /// rejects duplicate keys among siblings.
    /// </summary>
    [Parameter, EditorRequired] public IReadOnlyList<RailItem> Items { get; set; } = Array.Empty<RailItem>();
    /// <summary>
    /// Key of the centre on screen. It sets aria-current, lights the group that holds it, and keeps
    /// its row visible inside a collapsed section. The rail never changes it: a pick is reported
    /// through CurrentChanged, and the caller is expected to pass the new key back.
    /// </summary>
    [Parameter] public string? Current { get; set; }
    [Parameter] public EventCallback<string> CurrentChanged { get; set; }

    /// <summary>
    /// When null or empty, the whole account foot, menu included, is left out of the drawing.
    /// </summary>
    [Parameter] public string? AccountName { get; set; }
    [Parameter] public string? Position { get; set; }
    /// <summary>
    /// Each choice becomes a button at the top of the account menu, and its Key is what
    /// OnOrganisationChoice receives.
    /// </summary>
    [Parameter] public IReadOnlyList<MenuChoice> OrganisationChoices { get; set; } = Array.Empty<MenuChoice>();
    /// <summary>
    /// The settings choice is drawn only when this has a delegate. The shortcuts, lock and sign-out
    /// choices are drawn whether or not their callbacks are set.
    /// </summary>
    [Parameter] public EventCallback OnSettings { get; set; }
    [Parameter] public EventCallback OnShortcuts { get; set; }
    [Parameter] public EventCallback OnLock { get; set; }
    [Parameter] public EventCallback OnSignOut { get; set; }
    [Parameter] public EventCallback<string> OnOrganisationChoice { get; set; }
    /// <summary>
    /// Gates the menu button that calls OnDevSignOff. The callback alone does not make the button
    /// appear.
    /// </summary>
    [Parameter] public bool ShowDevSignOff { get; set; }

    /// <summary>Signs off as the session timeout would, offered in development only.</summary>
    [Parameter] public EventCallback OnDevSignOff { get; set; }

    /// <summary>The wording of the pop-out choice in the menu, which reads differently on a desktop and a browser.</summary>
    [Parameter] public string PopOutLabel { get; set; } = "Open in a new window";

    /// <summary>
    /// Opens a centre in a window of its own. When a delegate is given, a centre's
    /// menu gains the choice and a middle-click opens one directly.
    /// </summary>
    [Parameter] public EventCallback<RailItem> OnPopOut { get; set; }

    /// <summary>A status line shown below the rail's entries.</summary>
    [Parameter] public string? Notice { get; set; }

    /// <summary>
    /// The open entry menu: the entry, the pointer's client coordinates at the right-click, and the
    /// group whose flyout it was opened from (null for a top-level row). Null when no entry menu is
    /// open. Opening this menu closes the flyout and the account menu, and opening either of those
    /// closes this one.
    /// </summary>
    private (RailItem Item, double X, double Y, RailItem? InGroup)? _itemMenu;
    /// <summary>
    /// Element references are filled in as the elements render, so they are read only in
    /// OnAfterRenderAsync, after the element they point at exists.
    /// </summary>
    private ElementReference _itemMenuEl;
    /// <summary>
    /// Watches for a press outside the entry menu. It is created on the first render, like the
    /// other two watchers, and stays null until then.
    /// </summary>
    private PopoverDismiss? _itemDismiss;
    /// <summary>
    /// Raised when the entry menu opens or changes mode. The next OnAfterRenderAsync positions the
    /// menu at the stored pointer position through rail.place and then lowers the flag.
    /// </summary>
    private bool _placeItemMenu;
    /// <summary>
    /// Reset to Main each time an entry menu opens, so a new menu never starts in the groups list
    /// or the naming prompt.
    /// </summary>
    private MenuMode _menuMode;
    /// <summary>
    /// True when renaming an existing group and false when making a new group around the entry. It
    /// picks both the prompt's wording and the arrange kind that SubmitName reports.
    /// </summary>
    private bool _renaming;
    /// <summary>
    /// The message from RailLayoutRules.NameProblem for the last submitted name, or null. When set,
    /// it replaces the hint under the input and marks the input aria-invalid.
    /// </summary>
    private string? _nameProblem;
    private ElementReference _nameInput;
    /// <summary>
    /// Raised by StartNaming so that focus moves into the name input once the prompt has been
    /// drawn.
    /// </summary>
    private bool _focusName;
    /// <summary>
    /// The group whose flyout is open. The flyout is drawn only while this value has Members, and
    /// it is positioned after render through _placeFlyout.
    /// </summary>
    private RailItem? _flyout;
    private ElementReference _flyoutEl;
    private PopoverDismiss? _flyoutDismiss;
    private bool _placeFlyout;
    /// <summary>
    /// Key of the entry being dragged. DragStart sets it only when the rail can be rearranged.
    /// _dropOn holds the row currently under the drag, and together the two drive DropMark.
    /// </summary>
    private string? _dragging;
    private string? _dropOn;
    /// <summary>
    /// Key to focus after a keyboard move, so that focus follows the entry to its new place once
    /// the caller has passed back the reordered Items.
    /// </summary>
    private string? _refocus;
    /// <summary>
    /// Announcement of the last keyboard move, read by the polite live region. It stays until the
    /// next keyboard move replaces it.
    /// </summary>
    private string? _moved;
    /// <summary>
    /// Whether the account menu is open. ToggleMenu flips it, and any account-menu choice or a Tab
    /// out of the menu clears it.
    /// </summary>
    private bool _menuOpen;
    private ElementReference _menuEl;
    private ElementReference _accountEl;
    private PopoverDismiss? _dismiss;
    /// <summary>
    /// The ./js/shell.js module, imported on the first render. Its uses sit only in later renders,
    /// where it is already set.
    /// </summary>
    private IJSObjectReference? _shell;
    private ElementReference _navBox;
    /// <summary>
    /// Handle returned by rail.watch for the nav box. DisposeAsync calls its dispose function first
    /// and then releases the handle.
    /// </summary>
    private IJSObjectReference? _scrollWatch;
    /// <summary>
    /// Raised when the account menu opens, so the module's focusFirst moves focus into the menu
    /// after it is drawn.
    /// </summary>
    private bool _focusFirst;
    /// <summary>
    /// Told when a render is asked for and when one has been drawn, tagged with this component's
    /// part name.
    /// </summary>
    private RenderMeter _renderMeter;

    /// <summary>
    /// Sequence numbers are tied to each source position, so numbers repeat inside the loops.
    /// SetKey on every section header and row lets the diff match elements by key rather than by
    /// position when Items are reordered.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "nav");
        builder.AddAttribute(1, "class", "ds-rail");
        builder.AddAttribute(2, "data-width", Width);
        builder.AddAttribute(3, "aria-label", "Main");
        // The rail's head, emitted as one fixed markup block that is not rebuilt from parameters.
        builder.AddMarkupContent(4, "<div class=\"ds-rail-head\"><svg class=\"ds-rail-mark\" viewBox=\"96 96 256 256\" role=\"img\" aria-label=\"EvtaRel\"><rect x=\"115\" y=\"185\" width=\"45\" height=\"160\" rx=\"8\" fill=\"currentColor\"></rect>\r\n            <circle cx=\"137.5\" cy=\"130\" r=\"30\" fill=\"currentColor\"></circle>\r\n            <rect x=\"195\" y=\"115\" width=\"45\" height=\"230\" rx=\"8\" fill=\"currentColor\"></rect>\r\n            <rect x=\"296\" y=\"115\" width=\"45\" height=\"230\" rx=\"8\" fill=\"currentColor\"></rect>\r\n            <polygon points=\"195,115 240,115 341,310 341,345 296,345 195,150\" fill=\"currentColor\"></polygon></svg>\r\n        <span class=\"ds-rail-word\"><b>raldalio</b><i>NEXT</i></span></div>\r\n\r\n    ");

        // -- entries --------------------------------------------------------
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "ds-rail-navbox");
        // The nav box, with its scroll-up and scroll-down marks on either side of the list, is the
        // element handed to rail.watch on the first render.
        builder.AddElementReferenceCapture(7, r => _navBox = r);
        builder.OpenElement(8, "span");
        builder.AddAttribute(9, "class", "ds-rail-more");
        builder.AddAttribute(10, "data-dir", "up");
        builder.AddAttribute(11, "aria-hidden", "true");
        builder.AddAttribute(12, "title", "Scroll up");
        builder.OpenComponent<DsStrokeIcon>(13);
        builder.AddComponentParameter(14, "Kind", "chev-up");
        builder.AddComponentParameter(15, "Size", "14");
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(16, "\r\n    ");
        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "ds-rail-nav");

        // A header is drawn at the start of each run of rows sharing a section. For example, rows
        // A(S1), B(S1), C(none) and D(S1) produce a header before A and another before D, because
        // C resets lastSection to null.
        string? lastSection = null;
        foreach (var item in Items)
        {
            // Rows with no section never draw a header, and a repeated section only draws one when
            // the row before it had a different section.
            if (!string.IsNullOrEmpty(item.Section) && item.Section != lastSection)
            {
                // Only the expanded rail draws a header as a button that collapses its section.
                // Other widths draw a plain label, and HidesItem ignores collapse state for those
                // widths anyway.
                if (Width == "expanded")
                {
                    // bool.ToString gives "True" or "False", so it is lowercased to the "true" or
                    // "false" that aria-expanded expects.
                    var open = !IsCollapsed(item.Section);
                    builder.OpenElement(19, "button");
                    builder.AddAttribute(20, "class", "ds-rail-section");
                    builder.AddAttribute(21, "data-section", item.Section);
                    builder.AddAttribute(22, "type", "button");
                    builder.AddAttribute(23, "aria-expanded", open.ToString().ToLowerInvariant());
                    // The callback is bound to this component, so Blazor redraws after
                    // ToggleSection without the method calling StateHasChanged itself.
                    builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleSection(item.Section)));
                    // The "section:" prefix keeps a header's render key apart from a row whose Key
                    // happens to equal the section name.
                    builder.SetKey("section:" + item.Section);
                    builder.OpenElement(25, "span");
                    builder.AddAttribute(26, "class", "ds-rail-section-label");
                    builder.AddContent(27, item.Section);
                    builder.CloseElement();
                    builder.AddMarkupContent(28, "\r\n                        ");
                    builder.OpenElement(29, "span");
                    builder.AddAttribute(30, "class", "ds-rail-section-chev");
                    builder.AddAttribute(31, "aria-hidden", "true");
                    builder.OpenComponent<DsStrokeIcon>(32);
                    builder.AddComponentParameter(33, "Kind", "chev-down");
                    builder.AddComponentParameter(34, "Size", "12");
                    builder.CloseComponent();
                    builder.CloseElement();
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(35, "div");
                    builder.AddAttribute(36, "class", "ds-rail-section");
                    builder.AddAttribute(37, "data-section", item.Section);
                    builder.SetKey("section:" + item.Section);
                    builder.AddContent(38, item.Section);
                    builder.CloseElement();
                }
            }
            // lastSection is updated before the hidden check, so rows hidden by a collapsed
            // section still count toward the run and do not cause a second header.
            lastSection = item.Section;
            // In the expanded rail, a collapsed section hides every row but the current one. For
            // example, with section "Admin" collapsed and Current "users", the row "users" stays
            // drawn while "roles" is skipped. In compact or icons width, nothing is hidden.
            if (IsHidden(item)) continue;

            // Count is nullable, and a null compared with > 0 is false, so a row with no count
            // draws no badge.
            var counted = item.Count > 0;
            var title = Title(item);
            var isGroup = item.Members is not null;
            builder.OpenElement(39, "button");
            builder.AddAttribute(40, "class", "ds-rail-item");
            builder.AddAttribute(41, "type", "button");
            // The title doubles as the accessible name, and it already carries the count and any
            // urgent matter. That is why the visual badges are aria-hidden or left out of the
            // label.
            builder.AddAttribute(42, "title", title);
            builder.AddAttribute(43, "aria-label", title);
            // Only an ordinary centre can be the current page. A group is lit through data-holds
            // instead.
            builder.AddAttribute(44, "aria-current", !isGroup && item.Key == Current ? "page" : null);
            // Groups always announce a popup because pressing one opens its flyout. Centres
            // announce one only when MenuOffered, that is, when a pop-out or arrange callback
            // gives the entry menu something to show.
            builder.AddAttribute(45, "aria-haspopup", isGroup || MenuOffered ? "menu" : null);
            // aria-expanded is set only on groups, tracking whether this group's flyout is the one
            // open.
            builder.AddAttribute(46, "aria-expanded", isGroup ? (_flyout?.Key == item.Key ? "true" : "false") : null);
            builder.AddAttribute(47, "data-group", isGroup ? "1" : null);
            // data-holds marks a group whose members include Current. Holds compares with == true,
            // so a group with no members list counts as not holding it.
            builder.AddAttribute(48, "data-holds", isGroup && Holds(item) ? "1" : null);
            builder.AddAttribute(49, "data-urgent", item.Urgent is null ? null : "1");
            // data-menu marks the row whose entry menu or flyout is open, so the row stays
            // highlighted while its popup is up.
            builder.AddAttribute(50, "data-menu", _itemMenu?.Item.Key == item.Key || _flyout?.Key == item.Key ? "1" : null);
            builder.AddAttribute(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Press(item)));
            builder.AddAttribute(52, "oncontextmenu", EventCallback.Factory.Create<MouseEventArgs>(this, e => OpenItemMenu(item, e, null)));
            // The browser's own context menu is suppressed only when the rail has a menu to show.
            // Otherwise OpenItemMenu returns early and the browser menu appears as usual.
            builder.AddEventPreventDefaultAttribute(53, "oncontextmenu", MenuOffered);
            // A middle click is read on mouseup, and MiddleClick filters it by button number.
            builder.AddAttribute(54, "onmouseup", EventCallback.Factory.Create<MouseEventArgs>(this, e => MiddleClick(item, e)));
            builder.AddAttribute(55, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, e => ArrangeKey(item, e)));
            // A null value removes the attribute, so rows can be dragged only while the rail can
            // be rearranged.
            builder.AddAttribute(56, "draggable", Arranging ? "true" : null);
            builder.AddAttribute(57, "data-drop", DropMark(item));
            builder.AddAttribute(58, "ondragstart", EventCallback.Factory.Create<DragEventArgs>(this, () => DragStart(item)));
            builder.AddAttribute(59, "ondragend", EventCallback.Factory.Create<DragEventArgs>(this, () => DragEnd()));
            // Both dragenter and dragover update the drop target, so the mark follows the pointer
            // from row to row.
            builder.AddAttribute(60, "ondragenter", EventCallback.Factory.Create<DragEventArgs>(this, () => DragOver(item)));
            builder.AddAttribute(61, "ondragover", EventCallback.Factory.Create<DragEventArgs>(this, () => DragOver(item)));
            // In HTML drag and drop, an element accepts a drop only when dragover's default is
            // prevented. Preventing the default on drop as well stops the browser's own handling
            // of the dropped data.
            builder.AddEventPreventDefaultAttribute(62, "ondragover", Arranging);
            builder.AddAttribute(63, "ondrop", EventCallback.Factory.Create<DragEventArgs>(this, () => Drop(item)));
            builder.AddEventPreventDefaultAttribute(64, "ondrop", Arranging);
            builder.SetKey(item.Key);
            // Row references are kept by key. They anchor the flyout, tell each dismiss watcher
            // which row counts as inside, and receive focus after a keyboard move.
            builder.AddElementReferenceCapture(65, r => _itemRefs[item.Key] = r);
            builder.OpenElement(66, "span");
            builder.AddAttribute(67, "class", "ds-rail-glyph");
            builder.OpenComponent<DsStrokeIcon>(68);
            builder.AddComponentParameter(69, "Kind", item.Icon);
            builder.AddComponentParameter(70, "Size", "var(--icon-size-large)");
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(71, "\r\n                ");
            builder.OpenElement(72, "span");
            builder.AddAttribute(73, "class", "ds-rail-label");
            builder.OpenElement(74, "span");
            builder.AddAttribute(75, "class", "ds-rail-itemname");
            builder.OpenComponent<CentreName>(76);
            builder.AddComponentParameter(77, "Text", item.Label);
            builder.CloseComponent();
            builder.CloseElement();
            // In compact width the count sits inline in the label. An urgent row forces the "bad"
            // tone over the row's own CountTone.
            if (counted && Width == "compact")
            {
                builder.AddContent(78, " ");
                builder.OpenElement(79, "span");
                builder.AddAttribute(80, "class", "ds-rail-count-inline");
                builder.AddAttribute(81, "data-tone", item.Urgent is null ? item.CountTone : "bad");
                builder.AddContent(82, item.Count);
                builder.CloseElement();
            }
            builder.CloseElement();
            // The urgent mark is left out in icons width. The urgent text still reaches users
            // through the title.
            if (item.Urgent is not null && Width != "icons")
                builder.AddMarkupContent(83, "<span class=\"ds-rail-urgent\" aria-hidden=\"true\">!</span>");
            // Outside compact width, the count is a separate badge. It is aria-hidden because
            // Title already includes it in the accessible name.
            if (counted && Width != "compact")
            {
                builder.OpenElement(84, "span");
                builder.AddAttribute(85, "class", "ds-rail-count");
                builder.AddAttribute(86, "data-tone", item.Urgent is null ? item.CountTone : "bad");
                builder.AddAttribute(87, "aria-hidden", "true");
                builder.AddContent(88, item.Count);
                builder.CloseElement();
            }
            // Groups get a trailing chevron to show that pressing them opens a flyout rather than
            // a centre.
            if (isGroup)
            {
                builder.OpenElement(89, "span");
                builder.AddAttribute(90, "class", "ds-rail-groupchev");
                builder.AddAttribute(91, "aria-hidden", "true");
                builder.OpenComponent<DsStrokeIcon>(92);
                builder.AddComponentParameter(93, "Kind", "chev-right");
                builder.AddComponentParameter(94, "Size", "12");
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.AddMarkupContent(95, "\r\n    ");
        builder.OpenElement(96, "span");
        builder.AddAttribute(97, "class", "ds-rail-more");
        builder.AddAttribute(98, "data-dir", "down");
        builder.AddAttribute(99, "aria-hidden", "true");
        builder.AddAttribute(100, "title", "Scroll down");
        builder.OpenComponent<DsStrokeIcon>(101);
        builder.AddComponentParameter(102, "Kind", "chev-down");
        builder.AddComponentParameter(103, "Size", "14");
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        // The notice is a status line and is drawn only when non-empty.
        if (!string.IsNullOrEmpty(Notice))
        {
            builder.OpenElement(104, "p");
            builder.AddAttribute(105, "class", "ds-rail-notice");
            builder.AddAttribute(106, "role", "status");
            builder.AddContent(107, Notice);
            builder.CloseElement();
        }
        // A polite live region that carries _moved, so a keyboard move is announced without moving
        // focus.
        builder.OpenElement(108, "span");
        builder.AddAttribute(109, "class", "ds-sr");
        builder.AddAttribute(110, "role", "status");
        builder.AddAttribute(111, "aria-live", "polite");
        builder.AddContent(112, _moved);
        builder.CloseElement();

        // -- a group's flyout -----------------------------------------------
        if (_flyout is { Members: { } members } group)
        {
            // The flyout is drawn outside the list of rows and placed against the group's row
            // after render. Its dismiss watcher closes it on a press outside.
            builder.OpenElement(113, "div");
            builder.AddAttribute(114, "class", "ds-menu ds-rail-itemmenu ds-rail-flyout");
            builder.AddAttribute(115, "role", "menu");
            builder.AddAttribute(116, "aria-label", group.Label);
            builder.AddElementReferenceCapture(117, r => _flyoutEl = r);
            builder.OpenElement(118, "div");
            builder.AddAttribute(119, "class", "ds-menu-head ds-rail-itemmenu-head");
            builder.AddAttribute(120, "role", "presentation");
            builder.OpenElement(121, "b");
            builder.AddContent(122, group.Label);
            builder.CloseElement();
            builder.OpenElement(123, "span");
            builder.AddAttribute(124, "class", "ds-rail-flyout-sub");
            // The heading's count follows the list, for example "1 centre" for one member or "3
            // centres" for three.
            builder.AddContent(125, members.Count == 1 ? "1 centre" : $"{members.Count} centres");
            builder.CloseElement();
            builder.CloseElement();
            // Members are not tab stops. A right-click passes the group as InGroup, so the
            // member's menu offers taking it out and leaves out pin-to-top. Members can start a
            // drag but carry no drop handlers, so they can only be dropped onto top-level rows.
            foreach (var member in members)
            {
                builder.OpenElement(126, "button");
                builder.AddAttribute(127, "class", "ds-menu-item ds-rail-flyout-item");
                builder.AddAttribute(128, "type", "button");
                builder.AddAttribute(129, "role", "menuitem");
                builder.AddAttribute(130, "tabindex", "-1");
                builder.AddAttribute(131, "title", Title(member));
                builder.AddAttribute(132, "data-key", member.Key);
                // A member shows aria-current when it is the centre on screen, even though its
                // group row is not marked that way.
                builder.AddAttribute(133, "aria-current", member.Key == Current ? "page" : null);
                builder.AddAttribute(134, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChooseOpen(member)));
                builder.AddAttribute(135, "oncontextmenu", EventCallback.Factory.Create<MouseEventArgs>(this, e => OpenItemMenu(member, e, group)));
                builder.AddEventPreventDefaultAttribute(136, "oncontextmenu", MenuOffered);
                builder.AddAttribute(137, "onmouseup", EventCallback.Factory.Create<MouseEventArgs>(this, e => MiddleClick(member, e)));
                builder.AddAttribute(138, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, e => ArrangeKey(member, e)));
                builder.AddAttribute(139, "draggable", Arranging ? "true" : null);
                builder.AddAttribute(140, "ondragstart", EventCallback.Factory.Create<DragEventArgs>(this, () => DragStart(member)));
                builder.AddAttribute(141, "ondragend", EventCallback.Factory.Create<DragEventArgs>(this, () => DragEnd()));
                builder.SetKey(member.Key);
                builder.OpenComponent<DsStrokeIcon>(142);
                builder.AddComponentParameter(143, "Kind", member.Icon);
                builder.AddComponentParameter(144, "Size", "15");
                builder.CloseComponent();
                builder.AddMarkupContent(145, "\r\n                    ");
                builder.OpenElement(146, "span");
                builder.AddContent(147, member.Label);
                builder.CloseElement();
                if (member.Count > 0)
                {
                    builder.OpenElement(148, "span");
                    builder.AddAttribute(149, "class", "ds-rail-flyout-count");
                    builder.AddAttribute(150, "data-tone", member.CountTone);
                    builder.AddAttribute(151, "aria-hidden", "true");
                    builder.AddContent(152, member.Count);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        // -- an entry's menu ------------------------------------------------
        if (_itemMenu is { } shown)
        {
            // The entry menu has three modes. Main lists the actions, Groups lists target groups,
            // and Name prompts for a group name.
            var menuItem = shown.Item;
            var isGroup = menuItem.Members is not null;
            builder.OpenElement(153, "div");
            builder.AddAttribute(154, "class", "ds-menu ds-rail-itemmenu");
            // In Name mode the popup holds a text field and buttons, so it is announced as a
            // dialog rather than a menu.
            builder.AddAttribute(155, "role", _menuMode == MenuMode.Name ? "dialog" : "menu");
            builder.AddAttribute(156, "aria-label", menuItem.Label);
            // Tab handling lives in OnItemMenuKey, which closes the menu except while naming.
            builder.AddAttribute(157, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, e => OnItemMenuKey(e)));
            builder.AddElementReferenceCapture(158, r => _itemMenuEl = r);

            if (_menuMode == MenuMode.Groups)
            {
                builder.OpenElement(159, "div");
                builder.AddAttribute(160, "class", "ds-menu-head ds-rail-itemmenu-head");
                builder.AddAttribute(161, "role", "presentation");
                builder.OpenElement(162, "b");
                builder.AddContent(163, "Move ");
                builder.AddContent(164, menuItem.Label);
                builder.AddContent(165, " to");
                builder.CloseElement();
                builder.CloseElement();
                // Lists every group row except the one that already holds the entry. Picking one
                // reports AddToGroup with the entry's key and the target group's key.
                foreach (var to in Items.Where(i => i.Members is not null && i.Key != shown.InGroup?.Key))
                {
                    builder.OpenElement(166, "button");
                    builder.AddAttribute(167, "class", "ds-menu-item");
                    builder.AddAttribute(168, "type", "button");
                    builder.AddAttribute(169, "role", "menuitem");
                    builder.AddAttribute(170, "tabindex", "-1");
                    builder.AddAttribute(171, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Arrange(RailArrange.AddToGroup, menuItem.Key, to.Key)));
                    builder.OpenComponent<DsStrokeIcon>(172);
                    builder.AddComponentParameter(173, "Kind", "layers");
                    builder.AddComponentParameter(174, "Size", "15");
                    builder.CloseComponent();
                    builder.AddMarkupContent(175, "\r\n                        ");
                    builder.OpenElement(176, "span");
                    builder.AddContent(177, to.Label);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                // Below the groups list, "New group" switches to the naming prompt for a fresh
                // group, and "Back" returns to the main list.
                builder.AddMarkupContent(178, "<span class=\"ds-rail-menusep\" role=\"separator\"></span>\r\n                ");
                builder.OpenElement(179, "button");
                builder.AddAttribute(180, "class", "ds-menu-item");
                builder.AddAttribute(181, "type", "button");
                builder.AddAttribute(182, "role", "menuitem");
                builder.AddAttribute(183, "tabindex", "-1");
                builder.AddAttribute(184, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => StartNaming(false)));
                builder.OpenComponent<DsStrokeIcon>(185);
                builder.AddComponentParameter(186, "Kind", "plus");
                builder.AddComponentParameter(187, "Size", "15");
                builder.CloseComponent();
                builder.AddMarkupContent(188, "\r\n                    ");
                builder.AddMarkupContent(189, "<span>New group</span>");
                builder.CloseElement();
                builder.AddMarkupContent(190, "\r\n                ");
                builder.OpenElement(191, "button");
                builder.AddAttribute(192, "class", "ds-menu-item");
                builder.AddAttribute(193, "type", "button");
                builder.AddAttribute(194, "role", "menuitem");
                builder.AddAttribute(195, "tabindex", "-1");
                builder.AddAttribute(196, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetMode(MenuMode.Main)));
                builder.OpenComponent<DsStrokeIcon>(197);
                builder.AddComponentParameter(198, "Kind", "back");
                builder.AddComponentParameter(199, "Size", "15");
                builder.CloseComponent();
                builder.AddMarkupContent(200, "\r\n                    ");
                builder.AddMarkupContent(201, "<span>Back</span>");
                builder.CloseElement();
            }
            else if (_menuMode == MenuMode.Name)
            {
                // The naming prompt serves two cases, a new group and a rename. _renaming picks
                // the heading, the field label, the hint and the primary button's words.
                builder.OpenElement(202, "div");
                builder.AddAttribute(203, "class", "ds-menu-head ds-rail-itemmenu-head");
                builder.OpenElement(204, "b");
                builder.AddContent(205, _renaming ? "Rename the group" : "New group");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(206, "\r\n                ");
                builder.OpenElement(207, "label");
                builder.AddAttribute(208, "class", "ds-field ds-rail-namefield");
                builder.OpenElement(209, "span");
                builder.AddAttribute(210, "class", "ds-field-label");
                builder.AddContent(211, _renaming ? "Its new name" : "Name it what suits you");
                builder.CloseElement();
                builder.AddMarkupContent(212, "\r\n                    ");
                builder.OpenElement(213, "input");
                builder.AddAttribute(214, "class", "ds-input");
                // maxlength caps what can be typed, but SubmitName still checks the name with
                // RailLayoutRules.NameProblem before reporting anything.
                builder.AddAttribute(215, "maxlength", 30);
                builder.AddAttribute(216, "aria-describedby", "ds-rail-name-note");
                builder.AddAttribute(217, "aria-invalid", _nameProblem is null ? null : "true");
                builder.AddAttribute(218, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, e => OnNameKey(e)));
                builder.AddAttribute(219, "value", BindConverter.FormatValue(_name));
                // Bound on oninput rather than onchange, so _name is current on every keystroke
                // and Enter in OnNameKey submits the latest text.
                builder.AddAttribute(220, "oninput", EventCallback.Factory.CreateBinder(this, value => _name = value ?? "", _name));
                // Tells the renderer that the value attribute is updated by this event, so the
                // diff does not reset the text the user is typing.
                builder.SetUpdatesAttributeName("value");
                builder.AddElementReferenceCapture(221, r => _nameInput = r);
                builder.CloseElement();
                builder.AddMarkupContent(222, "\r\n                    ");
                builder.OpenElement(223, "span");
                builder.AddAttribute(224, "class", "ds-field-message");
                builder.AddAttribute(225, "id", "ds-rail-name-note");
                builder.AddAttribute(226, "data-problem", _nameProblem is null ? null : "1");
                // A problem message takes precedence over the hint. A new group's hint names the
                // entry that will go in first.
                builder.AddContent(227, _nameProblem ?? (_renaming ? "Its centres stay as they are." : menuItem.Label + " goes in first. Add more from any centre's menu."));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(228, "\r\n                ");
                builder.OpenElement(229, "div");
                builder.AddAttribute(230, "class", "ds-rail-nameacts");
                builder.OpenComponent<DsButtonControl>(231);
                builder.AddComponentParameter(232, "Label", "Cancel");
                builder.AddComponentParameter(233, "Size", "band");
                // Cancel closes the menu without reporting a change. The typed text stays in _name
                // until the next StartNaming resets it.
                builder.AddComponentParameter(234, "OnClick", EventCallback.Factory.Create(this, () => CloseItemMenu()));
                builder.CloseComponent();
                builder.AddMarkupContent(235, "\r\n                    ");
                builder.OpenComponent<DsButtonPrimary>(236);
                builder.AddComponentParameter(237, "Label", _renaming ? "Rename" : "Make the group");
                builder.AddComponentParameter(238, "Size", "band");
                builder.AddComponentParameter(239, "OnClick", EventCallback.Factory.Create(this, () => SubmitName()));
                builder.CloseComponent();
                builder.CloseElement();
            }
            else
            {
                // The main mode starts with how to open the entry, then adds the arrange actions
                // when OnArrange has a delegate.
                builder.OpenElement(240, "div");
                builder.AddAttribute(241, "class", "ds-menu-head ds-rail-itemmenu-head");
                builder.AddAttribute(242, "role", "presentation");
                builder.OpenElement(243, "b");
                builder.AddContent(244, menuItem.Label);
                builder.CloseElement();
                builder.CloseElement();
                // For a group, the menu's first choice opens its flyout through ChooseOpen instead
                // of picking a centre.
                if (isGroup)
                {
                    builder.OpenElement(245, "button");
                    builder.AddAttribute(246, "class", "ds-menu-item");
                    builder.AddAttribute(247, "type", "button");
                    builder.AddAttribute(248, "role", "menuitem");
                    builder.AddAttribute(249, "tabindex", "-1");
                    builder.AddAttribute(250, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChooseOpen(menuItem)));
                    builder.OpenComponent<DsStrokeIcon>(251);
                    builder.AddComponentParameter(252, "Kind", "layers");
                    builder.AddComponentParameter(253, "Size", "15");
                    builder.CloseComponent();
                    builder.AddMarkupContent(254, "\r\n                        ");
                    builder.AddMarkupContent(255, "<span>Show its centres</span>");
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(256, "button");
                    builder.AddAttribute(257, "class", "ds-menu-item");
                    builder.AddAttribute(258, "type", "button");
                    builder.AddAttribute(259, "role", "menuitem");
                    builder.AddAttribute(260, "tabindex", "-1");
                    builder.AddAttribute(261, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChooseOpen(menuItem)));
                    builder.OpenComponent<DsStrokeIcon>(262);
                    builder.AddComponentParameter(263, "Kind", menuItem.Icon);
                    builder.AddComponentParameter(264, "Size", "15");
                    builder.CloseComponent();
                    builder.AddMarkupContent(265, "\r\n                        ");
                    builder.AddMarkupContent(266, "<span>Open</span>");
                    builder.CloseElement();
                    // The pop-out choice appears only when OnPopOut has a delegate, the same
                    // condition under which MiddleClick acts.
                    if (OnPopOut.HasDelegate)
                    {
                        builder.OpenElement(267, "button");
                        builder.AddAttribute(268, "class", "ds-menu-item");
                        builder.AddAttribute(269, "type", "button");
                        builder.AddAttribute(270, "role", "menuitem");
                        builder.AddAttribute(271, "tabindex", "-1");
                        builder.AddAttribute(272, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChoosePopOut(menuItem)));
                        builder.OpenComponent<DsStrokeIcon>(273);
                        builder.AddComponentParameter(274, "Kind", "popout");
                        builder.AddComponentParameter(275, "Size", "15");
                        builder.CloseComponent();
                        builder.AddMarkupContent(276, "\r\n                            ");
                        builder.OpenElement(277, "span");
                        builder.AddContent(278, PopOutLabel);
                        builder.CloseElement();
                        builder.AddMarkupContent(279, "\r\n                            ");
                        builder.AddMarkupContent(280, "<kbd class=\"ds-menu-kbd\" aria-hidden=\"true\">Middle-click</kbd>");
                        builder.CloseElement();
                    }
                }

                // Every rearranging action below is drawn only when OnArrange has a delegate.
                if (Arranging)
                {
                    builder.AddMarkupContent(281, "<span class=\"ds-rail-menusep\" role=\"separator\"></span>");
                    // A group can be renamed but not moved into another group.
                    if (isGroup)
                    {
                        builder.OpenElement(282, "button");
                        builder.AddAttribute(283, "class", "ds-menu-item");
                        builder.AddAttribute(284, "type", "button");
                        builder.AddAttribute(285, "role", "menuitem");
                        builder.AddAttribute(286, "tabindex", "-1");
                        builder.AddAttribute(287, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => StartNaming(true)));
                        builder.OpenComponent<DsStrokeIcon>(288);
                        builder.AddComponentParameter(289, "Kind", "pencil");
                        builder.AddComponentParameter(290, "Size", "15");
                        builder.CloseComponent();
                        builder.AddMarkupContent(291, "\r\n                            ");
                        builder.AddMarkupContent(292, "<span>Rename</span>");
                        builder.CloseElement();
                    }
                    else if (RailLayoutRules.CanGroup(menuItem.Key))
                    {
                        // Counts the groups this centre could move to, excluding its own holder.
                        // For example, with top-level groups g1 and g2 and the menu opened from
                        // g1's flyout, others is 1. The choice then reads "Move to another group"
                        // and opens the groups list with g2. With no groups at all, others is 0,
                        // and the choice reads "Make a group" and goes straight to naming.
                        var others = Items.Count(i => i.Members is not null && i.Key != shown.InGroup?.Key);
                        builder.OpenElement(293, "button");
                        builder.AddAttribute(294, "class", "ds-menu-item");
                        builder.AddAttribute(295, "type", "button");
                        builder.AddAttribute(296, "role", "menuitem");
                        builder.AddAttribute(297, "tabindex", "-1");
                        // The popup type follows what the click will open: the groups list is a
                        // menu, and the naming prompt is a dialog.
                        builder.AddAttribute(298, "aria-haspopup", others > 0 ? "menu" : "dialog");
                        builder.AddAttribute(299, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                        {
                            if (others > 0) SetMode(MenuMode.Groups);
                            else StartNaming(false);
                        }));
                        builder.OpenComponent<DsStrokeIcon>(300);
                        builder.AddComponentParameter(301, "Kind", "layers");
                        builder.AddComponentParameter(302, "Size", "15");
                        builder.CloseComponent();
                        builder.AddMarkupContent(303, "\r\n                            ");
                        builder.OpenElement(304, "span");
                        // MoveWords maps in-group and others-greater-than-zero to one of four
                        // phrases. For example, a top-level centre with no groups to join gets
                        // "Make a group".
                        builder.AddContent(305, MoveWords(shown.InGroup is not null, others));
                        builder.CloseElement();
                        if (others > 0)
                        {
                            builder.OpenElement(306, "span");
                            builder.AddAttribute(307, "class", "ds-rail-menuchev");
                            builder.AddAttribute(308, "aria-hidden", "true");
                            builder.OpenComponent<DsStrokeIcon>(309);
                            builder.AddComponentParameter(310, "Kind", "chev-right");
                            builder.AddComponentParameter(311, "Size", "12");
                            builder.CloseComponent();
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                        // Only an entry opened from inside a flyout has a holder, and for it
                        // TakeOut reports both its key and the holder's key.
                        if (shown.InGroup is { } holder)
                        {
                            builder.OpenElement(312, "button");
                            builder.AddAttribute(313, "class", "ds-menu-item");
                            builder.AddAttribute(314, "type", "button");
                            builder.AddAttribute(315, "role", "menuitem");
                            builder.AddAttribute(316, "tabindex", "-1");
                            builder.AddAttribute(317, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Arrange(RailArrange.TakeOut, menuItem.Key, holder.Key)));
                            builder.OpenComponent<DsStrokeIcon>(318);
                            builder.AddComponentParameter(319, "Kind", "out");
                            builder.AddComponentParameter(320, "Size", "15");
                            builder.CloseComponent();
                            builder.AddMarkupContent(321, "\r\n                                ");
                            builder.OpenElement(322, "span");
                            builder.AddContent(323, "Take out of ");
                            builder.AddContent(324, holder.Label);
                            builder.CloseElement();
                            builder.CloseElement();
                        }
                    }
                    // Pin to top is offered only for top-level entries, not for members inside a
                    // group.
                    if (shown.InGroup is null)
                    {
                        builder.OpenElement(325, "button");
                        builder.AddAttribute(326, "class", "ds-menu-item");
                        builder.AddAttribute(327, "type", "button");
                        builder.AddAttribute(328, "role", "menuitem");
                        builder.AddAttribute(329, "tabindex", "-1");
                        builder.AddAttribute(330, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Arrange(RailArrange.PinToTop, menuItem.Key)));
                        builder.OpenComponent<DsStrokeIcon>(331);
                        builder.AddComponentParameter(332, "Kind", "pin");
                        builder.AddComponentParameter(333, "Size", "15");
                        builder.CloseComponent();
                        builder.AddMarkupContent(334, "\r\n                            ");
                        builder.AddMarkupContent(335, "<span>Pin to top</span>");
                        builder.CloseElement();
                    }
                    // Move up and move down are reported with just the entry's key. The caller
                    // decides what a step means inside or outside a group.
                    builder.OpenElement(336, "button");
                    builder.AddAttribute(337, "class", "ds-menu-item");
                    builder.AddAttribute(338, "type", "button");
                    builder.AddAttribute(339, "role", "menuitem");
                    builder.AddAttribute(340, "tabindex", "-1");
                    builder.AddAttribute(341, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Arrange(RailArrange.MoveUp, menuItem.Key)));
                    builder.OpenComponent<DsStrokeIcon>(342);
                    builder.AddComponentParameter(343, "Kind", "chev-up");
                    builder.AddComponentParameter(344, "Size", "15");
                    builder.CloseComponent();
                    builder.AddMarkupContent(345, "\r\n                        ");
                    builder.AddMarkupContent(346, "<span>Move up</span>");
                    builder.CloseElement();
                    builder.AddMarkupContent(347, "\r\n                    ");
                    builder.OpenElement(348, "button");
                    builder.AddAttribute(349, "class", "ds-menu-item");
                    builder.AddAttribute(350, "type", "button");
                    builder.AddAttribute(351, "role", "menuitem");
                    builder.AddAttribute(352, "tabindex", "-1");
                    builder.AddAttribute(353, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Arrange(RailArrange.MoveDown, menuItem.Key)));
                    builder.OpenComponent<DsStrokeIcon>(354);
                    builder.AddComponentParameter(355, "Kind", "chev-down");
                    builder.AddComponentParameter(356, "Size", "15");
                    builder.CloseComponent();
                    builder.AddMarkupContent(357, "\r\n                        ");
                    builder.AddMarkupContent(358, "<span>Move down</span>");
                    builder.CloseElement();
                    // A group can be dissolved. The note under it comes from UngroupNote, for
                    // example "Its centre goes back on the rail" for one member and "Its 3 centres
                    // go back on the rail" for three.
                    if (isGroup)
                    {
                        builder.AddMarkupContent(359, "<span class=\"ds-rail-menusep\" role=\"separator\"></span>\r\n                        ");
                        builder.OpenElement(360, "button");
                        builder.AddAttribute(361, "class", "ds-menu-item");
                        builder.AddAttribute(362, "type", "button");
                        builder.AddAttribute(363, "role", "menuitem");
                        builder.AddAttribute(364, "tabindex", "-1");
                        builder.AddAttribute(365, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Arrange(RailArrange.Ungroup, menuItem.Key)));
                        builder.OpenComponent<DsStrokeIcon>(366);
                        builder.AddComponentParameter(367, "Kind", "out");
                        builder.AddComponentParameter(368, "Size", "15");
                        builder.CloseComponent();
                        builder.AddMarkupContent(369, "\r\n                            ");
                        builder.OpenElement(370, "span");
                        builder.AddAttribute(371, "class", "ds-rail-menutwo");
                        builder.AddMarkupContent(372, "<span>Ungroup</span>");
                        builder.OpenElement(373, "span");
                        builder.AddAttribute(374, "class", "ds-rail-menunote");
                        // UngroupNote picks the singular phrase only when Members.Count is 1. Any
                        // other count is written into the plural phrase.
                        builder.AddContent(375, UngroupNote(menuItem));
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    else if (!RailLayoutRules.CanGroup(menuItem.Key))
                    {
                        // When RailLayoutRules.CanGroup refuses a centre, the grouping choice is
                        // replaced by a fixed note explaining why.
                        builder.OpenElement(376, "div");
                        builder.AddAttribute(377, "class", "ds-rail-menufixed");
                        builder.AddAttribute(378, "role", "note");
                        builder.OpenComponent<DsStrokeIcon>(379);
                        builder.AddComponentParameter(380, "Kind", "lock");
                        builder.AddComponentParameter(381, "Size", "14");
                        builder.CloseComponent();
                        builder.AddMarkupContent(382, "\r\n                            ");
                        builder.AddMarkupContent(383, "<span>The To do list and the Dashboard always stay on the rail, so they cannot go in a group.</span>");
                        builder.CloseElement();
                    }
                    // Reset is reported with the entry's key like the other kinds, even though the
                    // caller resets the whole rail.
                    builder.AddMarkupContent(384, "<span class=\"ds-rail-menusep\" role=\"separator\"></span>\r\n                    ");
                    builder.OpenElement(385, "button");
                    builder.AddAttribute(386, "class", "ds-menu-item");
                    builder.AddAttribute(387, "type", "button");
                    builder.AddAttribute(388, "role", "menuitem");
                    builder.AddAttribute(389, "tabindex", "-1");
                    builder.AddAttribute(390, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Arrange(RailArrange.Reset, menuItem.Key)));
                    builder.OpenComponent<DsStrokeIcon>(391);
                    builder.AddComponentParameter(392, "Kind", "refresh");
                    builder.AddComponentParameter(393, "Size", "15");
                    builder.CloseComponent();
                    builder.AddMarkupContent(394, "\r\n                        ");
                    builder.AddMarkupContent(395, "<span>Reset my rail</span>");
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
        }

        builder.AddMarkupContent(396, "<div class=\"ds-rail-spacer\"></div>\r\n\r\n    ");
        builder.OpenComponent<DsSessionBlock>(397);
        // The session block is collapsed whenever the rail is not at full width.
        builder.AddComponentParameter(398, "Collapsed", Width != "expanded");
        builder.CloseComponent();

        // -- account --------------------------------------------------------
        if (!string.IsNullOrEmpty(AccountName))
        {
            // The account foot holds the avatar button and, while open, the account menu anchored
            // to it.
            builder.OpenElement(399, "div");
            builder.AddAttribute(400, "class", "ds-rail-foot");
            builder.OpenElement(401, "button");
            builder.AddAttribute(402, "class", "ds-rail-account");
            builder.AddAttribute(403, "type", "button");
            builder.AddAttribute(404, "title", AccountName);
            builder.AddAttribute(405, "aria-haspopup", "menu");
            builder.AddAttribute(406, "aria-expanded", _menuOpen.ToString().ToLowerInvariant());
            // ToggleMenu opens or closes this menu, and it closes any entry menu or flyout that is
            // open.
            builder.AddAttribute(407, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleMenu()));
            builder.AddElementReferenceCapture(408, r => _accountEl = r);
            builder.OpenComponent<DsAvatar>(409);
            builder.AddComponentParameter(410, "Name", AccountName);
            builder.AddComponentParameter(411, "Size", 26);
            builder.AddComponentParameter(412, "Muted", true);
            builder.CloseComponent();
            builder.AddMarkupContent(413, "\r\n                ");
            builder.OpenElement(414, "span");
            builder.AddAttribute(415, "class", "ds-rail-who");
            builder.OpenElement(416, "b");
            builder.AddContent(417, AccountName);
            builder.CloseElement();
            if (!string.IsNullOrEmpty(Position))
            {
                builder.OpenElement(418, "span");
                builder.AddContent(419, Position);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            // The account menu's choices are not tab stops. OnMenuKey closes the menu on Tab, and
            // focusFirst moves focus into it when it opens.
            if (_menuOpen)
            {
                builder.OpenElement(420, "div");
                builder.AddAttribute(421, "class", "ds-menu");
                builder.AddAttribute(422, "role", "menu");
                builder.AddAttribute(423, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, e => OnMenuKey(e)));
                builder.AddElementReferenceCapture(424, r => _menuEl = r);
                builder.OpenElement(425, "div");
                builder.AddAttribute(426, "class", "ds-menu-head");
                builder.OpenComponent<DsAvatar>(427);
                builder.AddComponentParameter(428, "Name", AccountName);
                builder.AddComponentParameter(429, "Size", 30);
                builder.CloseComponent();
                builder.AddMarkupContent(430, "\r\n                        ");
                builder.OpenElement(431, "span");
                builder.AddAttribute(432, "class", "ds-menu-who");
                builder.OpenElement(433, "b");
                builder.AddContent(434, AccountName);
                builder.CloseElement();
                builder.AddMarkupContent(435, "\r\n                            ");
                builder.OpenElement(436, "span");
                // The menu always shows a second line, falling back to a fixed phrase when
                // Position is empty.
                builder.AddContent(437, string.IsNullOrEmpty(Position) ? "Position not recorded" : Position);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                // Organisation choices come first, each reporting its own Key.
                foreach (var choice in OrganisationChoices)
                {
                    builder.OpenElement(438, "button");
                    builder.AddAttribute(439, "class", "ds-menu-item");
                    builder.AddAttribute(440, "type", "button");
                    builder.AddAttribute(441, "role", "menuitem");
                    builder.AddAttribute(442, "tabindex", "-1");
                    builder.AddAttribute(443, "data-organisation", choice.Key);
                    builder.AddAttribute(444, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChooseOrganisation(choice.Key)));
                    builder.OpenComponent<DsStrokeIcon>(445);
                    builder.AddComponentParameter(446, "Kind", "transfer");
                    builder.AddComponentParameter(447, "Size", "15");
                    builder.CloseComponent();
                    builder.AddMarkupContent(448, "\r\n                            ");
                    builder.OpenElement(449, "span");
                    builder.AddContent(450, choice.Label);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                if (OnSettings.HasDelegate)
                {
                    builder.OpenElement(451, "button");
                    builder.AddAttribute(452, "class", "ds-menu-item");
                    builder.AddAttribute(453, "type", "button");
                    builder.AddAttribute(454, "role", "menuitem");
                    builder.AddAttribute(455, "tabindex", "-1");
                    builder.AddAttribute(456, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChooseSettings()));
                    builder.OpenComponent<DsStrokeIcon>(457);
                    builder.AddComponentParameter(458, "Kind", "settings");
                    builder.AddComponentParameter(459, "Size", "15");
                    builder.CloseComponent();
                    builder.AddMarkupContent(460, "\r\n                            ");
                    builder.AddMarkupContent(461, "<span>Settings</span>");
                    builder.CloseElement();
                }
                builder.OpenElement(462, "button");
                builder.AddAttribute(463, "class", "ds-menu-item");
                builder.AddAttribute(464, "type", "button");
                builder.AddAttribute(465, "role", "menuitem");
                builder.AddAttribute(466, "tabindex", "-1");
                // Announces the shortcut to assistive technology. The button itself only calls
                // ChooseShortcuts, and this component binds no handler for that key.
                builder.AddAttribute(467, "aria-keyshortcuts", "Control+/");
                builder.AddAttribute(468, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChooseShortcuts()));
                builder.OpenComponent<DsStrokeIcon>(469);
                builder.AddComponentParameter(470, "Kind", "key");
                builder.AddComponentParameter(471, "Size", "15");
                builder.CloseComponent();
                builder.AddMarkupContent(472, "\r\n                        ");
                builder.AddMarkupContent(473, "<span>Keyboard shortcuts</span>\r\n                        ");
                builder.AddMarkupContent(474, "<kbd class=\"ds-menu-kbd\" aria-hidden=\"true\">Ctrl+/</kbd>");
                builder.CloseElement();
                builder.AddMarkupContent(475, "\r\n\r\n                    ");
                builder.OpenElement(476, "button");
                builder.AddAttribute(477, "class", "ds-menu-item");
                builder.AddAttribute(478, "type", "button");
                builder.AddAttribute(479, "role", "menuitem");
                builder.AddAttribute(480, "tabindex", "-1");
                builder.AddAttribute(481, "data-session-group", "true");
                builder.AddAttribute(482, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChooseLock()));
                builder.OpenComponent<DsStrokeIcon>(483);
                builder.AddComponentParameter(484, "Kind", "lock");
                builder.AddComponentParameter(485, "Size", "15");
                builder.CloseComponent();
                builder.AddMarkupContent(486, "\r\n                        ");
                builder.AddMarkupContent(487, "<span>Lock screen</span>");
                builder.CloseElement();
                builder.AddMarkupContent(488, "\r\n\r\n                    ");
                builder.OpenElement(489, "button");
                builder.AddAttribute(490, "class", "ds-menu-item");
                builder.AddAttribute(491, "type", "button");
                builder.AddAttribute(492, "role", "menuitem");
                builder.AddAttribute(493, "tabindex", "-1");
                builder.AddAttribute(494, "data-ends-session", "true");
                builder.AddAttribute(495, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChooseSignOut()));
                builder.OpenComponent<DsStrokeIcon>(496);
                builder.AddComponentParameter(497, "Kind", "back");
                builder.AddComponentParameter(498, "Size", "15");
                builder.CloseComponent();
                builder.AddMarkupContent(499, "\r\n                        ");
                builder.AddMarkupContent(500, "<span>Sign out</span>");
                builder.CloseElement();
                // The development-only choice is drawn only when ShowDevSignOff is true.
                if (ShowDevSignOff)
                {
                    builder.OpenElement(501, "button");
                    builder.AddAttribute(502, "class", "ds-menu-item");
                    builder.AddAttribute(503, "type", "button");
                    builder.AddAttribute(504, "role", "menuitem");
                    builder.AddAttribute(505, "tabindex", "-1");
                    builder.AddAttribute(506, "data-dev", "true");
                    builder.AddAttribute(507, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChooseDevSignOff()));
                    builder.OpenComponent<DsStrokeIcon>(508);
                    builder.AddComponentParameter(509, "Kind", "back");
                    builder.AddComponentParameter(510, "Size", "15");
                    builder.CloseComponent();
                    builder.AddMarkupContent(511, "\r\n                            ");
                    builder.AddMarkupContent(512, "<span>Dev: sign off as the timeout would</span>");
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>The entry's tooltip and accessible name: its label, what it holds or waits with, and any pressing matter.</summary>
    public static string Title(RailItem item)
    {
        // A group's title lists its members' labels. For example, "Tools" holding "Intake" and
        // "Audit" with Count 2 gives "Tools, a group: Intake, Audit — 2 waiting". Urgent and
        // CountTitle are not used for groups.
        if (item.Members is { } members)
        {
            var group = item.Label + ", a group: " + string.Join(", ", members.Select(m => m.Label));
            return item.Count > 0 ? $"{group} — {item.Count} waiting" : group;
        }

        // CountTitle replaces the default wording only when the count is above zero. A null or
        // zero count means nothing is waiting.
        var waiting = item.Count > 0 ? item.CountTitle ?? $"{item.Count} waiting on you" : null;
        // The urgent matter comes before the waiting text. For example, "Intake" with Urgent
        // "Overdue" and Count 3 gives "Intake — Overdue, 3 waiting on you", and the same row with
        // Count 0 gives "Intake — Overdue".
        return (item.Urgent, waiting) switch
        {
            (null, null) => item.Label,
            (null, _) => item.Label + " — " + waiting,
            (_, null) => item.Label + " — " + item.Urgent,
            _ => $"{item.Label} — {item.Urgent}, {waiting}",
        };
    }

    /// <summary>Opens a group's flyout from outside the rail.</summary>
    public void ShowGroup(string key)
    {
        // An unknown key, or the key of an ordinary centre, is ignored. Opening a flyout this way
        // closes the entry and account menus.
        var found = Items.FirstOrDefault(i => i.Key == key && i.Members is not null);
        if (found is null) return;
        _itemMenu = null;
        _menuOpen = false;
        _flyout = found;
        _placeFlyout = true;
        // This is called from outside any rail event handler, so it asks for the redraw itself. As
        // with any StateHasChanged call, it has to run on the renderer's context.
        StateHasChanged();
    }

    /// <summary>Reports a change to the rail's arrangement. When a delegate is given, the rail can be rearranged.</summary>
    [Parameter] public EventCallback<RailArrange> OnArrange { get; set; }

    /// <summary>Whether an entry's menu has anything to offer.</summary>
    private bool MenuOffered => OnPopOut.HasDelegate || OnArrange.HasDelegate;

    /// <summary>Whether the rail can be rearranged.</summary>
    private bool Arranging => OnArrange.HasDelegate;

    /// <summary>
    /// Whether the centre on screen sits in the group. That is what lights it: a
    /// group is a way in, so the line shows where you came from, not where the
    /// group goes.
    /// </summary>
    private bool Holds(RailItem group) => group.Members?.Any(m => m.Key == Current) == true;

    /// <summary>The wording of the menu's choice that moves a centre into a group or makes one.</summary>
    private static string MoveWords(bool inGroup, int others) => (inGroup, others > 0) switch
    {
        (false, true) => "Move to a group",
        (false, false) => "Make a group",
        (true, true) => "Move to another group",
        (true, false) => "Make a new group",
    };

    /// <summary>What ungrouping does to the group's centres.</summary>
    private static string UngroupNote(RailItem group) =>
        group.Members?.Count == 1 ? "Its centre goes back on the rail" : $"Its {group.Members?.Count} centres go back on the rail";

    /// <summary>
    /// A null section is never collapsed.
    /// </summary>
    private bool IsCollapsed(string? section) => section is not null && _collapsed.Contains(section);

    private void ToggleSection(string? section)
    {
        if (section is null) return;
        // HashSet.Remove returns false when the section was not collapsed, and then the section is
        // added, so one call toggles the section either way.
        if (!_collapsed.Remove(section)) _collapsed.Add(section);
    }

    /// <summary>Whether an item is left out of the drawn rail.</summary>
    private bool IsHidden(RailItem item) => HidesItem(Width, IsCollapsed(item.Section), item.Key, Current);

    /// <summary>
    /// Whether an item is left out of the drawn rail: in the expanded rail a collapsed
    /// section hides its entries, all but the centre on screen.
    /// </summary>
    public static bool HidesItem(string width, bool sectionCollapsed, string itemKey, string? current) =>
        width == "expanded" && sectionCollapsed && itemKey != current;

    /// <summary>Picks a centre, or opens or closes a group's flyout.</summary>
    private Task Press(RailItem item)
    {
        // An ordinary centre is reported upward, and the rail does not change Current itself.
        // Pressing a group toggles its flyout: pressing the open group closes it, and pressing
        // another group switches to that one.
        if (item.Members is null) return CurrentChanged.InvokeAsync(item.Key);
        _itemMenu = null;
        _menuOpen = false;
        _flyout = _flyout?.Key == item.Key ? null : item;
        // Raised only when a flyout is now open, so OnAfterRenderAsync positions it against its
        // row.
        _placeFlyout = _flyout is not null;
        return Task.CompletedTask;
    }

    private void OpenItemMenu(RailItem item, Microsoft.AspNetCore.Components.Web.MouseEventArgs e, RailItem? inGroup)
    {
        // Without a pop-out or arrange callback the menu would be empty, so nothing opens. The
        // browser's menu was not suppressed in that case either.
        if (!MenuOffered) return;
        _menuOpen = false;
        _flyout = null;
        _menuMode = MenuMode.Main;
        _nameProblem = null;
        // Client coordinates are stored so that rail.place can put the menu where the right-click
        // happened.
        _itemMenu = (item, e.ClientX, e.ClientY, inGroup);
        _placeItemMenu = true;
    }

    private async Task MiddleClick(RailItem item, Microsoft.AspNetCore.Components.Web.MouseEventArgs e)
    {
        // In DOM mouse events, button 1 is the middle button. Groups are never popped out, and
        // nothing happens without an OnPopOut delegate.
        if (e.Button != 1 || !OnPopOut.HasDelegate || item.Members is not null) return;

        // Open popups are closed before handing off, so the redraw after the callback shows none.
        _itemMenu = null;
        _flyout = null;
        await OnPopOut.InvokeAsync(item);
    }

    /// <summary>What an entry's menu shows.</summary>
    private enum MenuMode
    {
        Main,   // the full menu
        Groups, // the groups a centre can be moved to
        Name,   // a name for a group, made here or given to an existing one
    }

    /// <summary>Opens a centre from a menu, or a group's flyout.</summary>
    private Task ChooseOpen(RailItem item)
    {
        // Choosing from a menu closes that menu first. A group opens its flyout, and a centre
        // closes any flyout and is reported through CurrentChanged.
        _itemMenu = null;
        if (item.Members is not null)
        {
            _flyout = item;
            _placeFlyout = true;
            return Task.CompletedTask;
        }
        _flyout = null;
        return CurrentChanged.InvokeAsync(item.Key);
    }

    /// <summary>Opens a centre in a window of its own, from the menu.</summary>
    private Task ChoosePopOut(RailItem item)
    {
        // Closes the menu and flyout, then passes the centre to the caller to open in its own
        // window.
        _itemMenu = null;
        _flyout = null;
        return OnPopOut.InvokeAsync(item);
    }

    /// <summary>Switches what the entry's menu shows.</summary>
    private void SetMode(MenuMode mode)
    {
        // Changing mode changes the menu's size, so it is placed again after the redraw.
        _menuMode = mode;
        _placeItemMenu = true;
    }

    /// <summary>Opens the prompt for a group's name; a rename starts from the current name.</summary>
    private void StartNaming(bool renaming)
    {
        _renaming = renaming;
        // A rename starts from the label of the entry whose menu is open. A new group, or a rename
        // with no open menu, starts empty.
        _name = renaming && _itemMenu is var (item, _, _, _) ? item.Label : "";
        // Any earlier problem is cleared so the prompt opens with its hint, not a stale error.
        _nameProblem = null;
        _menuMode = MenuMode.Name;
        _placeItemMenu = true;
        _focusName = true;
    }

    private void CloseItemMenu()
    {
        // Only the entry menu closes. The flyout and account menu are left as they are.
        _itemMenu = null;
    }

    /// <summary>Checks, then asks the caller for the change.</summary>
    private async Task SubmitName()
    {
        // A submit with no open menu does nothing, for example an Enter arriving after an outside
        // press closed the prompt.
        if (_itemMenu is null) return;
        _nameProblem = RailLayoutRules.NameProblem(_name);
        // With a problem, the prompt stays open and shows the message. Nothing is reported.
        if (_nameProblem is not null) return;

        // The name is checked untrimmed but reported trimmed. The id is the group's key for a
        // rename and the centre's key for a new group, which is then expected to hold that centre.
        await Arrange(_renaming ? RailArrange.Rename : RailArrange.NewGroup, _itemMenu.Value.Item1.Key, null, _name.Trim());
    }

    private async Task OnNameKey(Microsoft.AspNetCore.Components.Web.KeyboardEventArgs e)
    {
        // Only Enter submits. Escape and other keys fall through to the menu's own handler.
        if (e.Key == "Enter") await SubmitName();
    }

    /// <summary>Closes the menu and reports a change.</summary>
    private Task Arrange(string kind, string id, string? group = null, string? name = null)
    {
        // Every arrange closes the menu and flyout before reporting. Group carries the target
        // group for AddToGroup, the holder for TakeOut and the target row for Place, and Name
        // carries the name for NewGroup and Rename.
        _itemMenu = null;
        _flyout = null;
        return OnArrange.InvokeAsync(new RailArrange(kind, id, group, name));
    }

    /// <summary>The line a drag is dropped against: above it or below it, by which way it came.</summary>
    private string? DropMark(RailItem item)
    {
        var from = _dragging;
        // Only the row under the drag gets a mark, and never the dragged row itself.
        if (from is null || _dropOn != item.Key || from == item.Key) return null;

        // An entry that can be grouped goes into a group's row; a group never goes inside another.
        if (item.Members is not null && !from.StartsWith("grp-", StringComparison.Ordinal) && RailLayoutRules.CanGroup(from))
            return "into";

        // The mark depends on which way the drag came. For example, with rows [a, b, c], dragging
        // a over b gives 0 < 1, so "after", while dragging c over b gives "before". A dragged
        // flyout member is not a top-level row, so IndexOf returns -1 and it always marks
        // "before".
        var at = IndexOf(from);
        return at >= 0 && at < IndexOf(item.Key) ? "after" : "before";
    }

    /// <summary>The entry's place in the whole rail -- a row or a group.</summary>
    private int IndexOf(string key)
    {
        // Searches only the top-level rows with ordinal key comparison, returning -1 when the key
        // is not among them.
        for (var i = 0; i < Items.Count; i++)
            if (Items[i].Key == key) return i;
        return -1;
    }

    /// <summary>Alt+Shift+arrow moves an entry; plain Alt+arrow steps focus.</summary>
    private async Task ArrangeKey(RailItem item, Microsoft.AspNetCore.Components.Web.KeyboardEventArgs e)
    {
        // Only Alt with Shift and the up or down arrow acts, and only while arranging. Every other
        // key passes through untouched.
        if (!Arranging || !e.AltKey || !e.ShiftKey || e.Key is not ("ArrowUp" or "ArrowDown")) return;

        var up = e.Key == "ArrowUp";
        // Focus and the announcement are set before the await, so the redraw that follows the
        // caller's update can act on them.
        _refocus = item.Key;
        _moved = $"{item.Label} moved {(up ? "up" : "down")}";
        // The open flyout is captured before the await, because the caller may pass new Items
        // during it. The group is then looked up again so the flyout shows its members in their
        // new order.
        var flyout = _flyout;
        // A link is moved alone; a group moves with its links.
        await OnArrange.InvokeAsync(new RailArrange(up ? RailArrange.MoveUp : RailArrange.MoveDown, item.Key));
        // A member moved inside an open flyout keeps the flyout open on the group as it now stands.
        if (flyout is not null && item.Members is null)
        {
            var moved = Items.FirstOrDefault(i => i.Key == flyout.Key);
            // If the group is no longer among the rows, _flyout keeps the record it had before the
            // move.
            if (moved is not null)
            {
                _flyout = moved;
                _placeFlyout = true;
            }
        }
    }

    private void DragStart(RailItem item)
    {
        // Without an arrange callback, a drag is not tracked, so the rows show no drop marks and
        // Drop reports nothing.
        if (!Arranging) return;
        _dragging = item.Key;
        // Starting a drag closes any entry menu so it does not sit over the drop targets.
        _itemMenu = null;
    }

    private void DragOver(RailItem item)
    {
        // A drag that did not start in this rail leaves _dragging null and is ignored here.
        if (_dragging is null || _dropOn == item.Key) return;
        _dropOn = item.Key;
    }

    private void DragEnd()
    {
        // Clears both the source and the target, which removes every drop mark on the next redraw.
        // Drop calls this too.
        _dragging = null;
        _dropOn = null;
    }

    private async Task Drop(RailItem target)
    {
        var from = _dragging;
        // The source is read before DragEnd clears it. Dropping a row onto itself ends the drag
        // without reporting.
        DragEnd();
        if (from is null || from == target.Key) return;

        _flyout = null;
        // A drop is reported as Place with the target row's key. The caller decides whether that
        // means into a group or before or after the row.
        await OnArrange.InvokeAsync(new RailArrange(RailArrange.Place, from, target.Key));
    }

    private void OnItemMenuKey(Microsoft.AspNetCore.Components.Web.KeyboardEventArgs e)
    {
        // Tab leaves the menu and closes it, but not the naming prompt, whose fields are tabbed through.
        if (e.Key == "Tab" && _menuMode != MenuMode.Name) _itemMenu = null;
    }

    /// <summary>
    /// Maps row keys to their rendered elements, with ordinal comparison to match the key checks
    /// elsewhere. Entries are overwritten on each render.
    /// </summary>
    private readonly Dictionary<string, ElementReference> _itemRefs = new(StringComparer.Ordinal);
    [Inject] private IJSRuntime Js { get; set; } = null!;
    /// <summary>
    /// The key of the inputs the last drawing was made from, and whether the latest parameters
    /// matched it.
    /// </summary>
    private string? _drawnFrom;
    private bool _sameAsDrawn;

    public override Task SetParametersAsync(ParameterView parameters)
    {
        // Parameters are applied here so the key can be built from them. The base call then gets
        // an empty view, so nothing is assigned twice, while the usual lifecycle and render
        // request still run.
        parameters.SetParameterProperties(this);
        var from = DrawnFrom();
        // When a parent re-renders and passes equal Items in a new list, the key is unchanged and
        // the render the base call asks for is refused in ShouldRender.
        _sameAsDrawn = from == _drawnFrom;
        _drawnFrom = from;
        if (!_sameAsDrawn) _renderMeter.Asked();
        return base.SetParametersAsync(ParameterView.Empty);
    }

    protected override bool ShouldRender()
    {
        // The flag is cleared as it is read, so only the render caused by unchanged parameters is
        // skipped. Event-driven renders after it go ahead. ComponentBase does not consult this
        // method for the first render.
        if (_sameAsDrawn) { _sameAsDrawn = false; return false; }

        _renderMeter.Asked();
        return true;
    }

    /// <summary>
    /// Everything this rail draws, so that parameters given again unchanged do not
    /// redraw it.
    /// </summary>
    private string DrawnFrom()
    {
        // Fields are separated by the ASCII record separator, and the delegate flags are appended
        // as True or False. Only inputs that change what is drawn are included.
        var key = new System.Text.StringBuilder()
            .Append(Width).Append('\u001E').Append(Current).Append('\u001E')
            .Append(AccountName).Append('\u001E').Append(Position).Append('\u001E').Append(ShowDevSignOff)
            .Append(OnPopOut.HasDelegate).Append(PopOutLabel)
            .Append(OnShortcuts.HasDelegate).Append(OnLock.HasDelegate)
            .Append(OnSettings.HasDelegate).Append(OnSignOut.HasDelegate).Append(OnDevSignOff.HasDelegate)
            .Append(OnArrange.HasDelegate).Append('\u001E').Append(Notice);

        foreach (var item in Items)
        {
            // Each row is written with Members set to null. A list property would print only its
            // type name in a record's text, so each member is appended after a unit separator
            // instead, and a change inside a group changes the key.
            key.Append('\u001E').Append(item with { Members = null });
            foreach (var member in item.Members ?? Array.Empty<RailItem>())
                key.Append('\u001F').Append(member);
        }

        return key.ToString();
    }

    /// <summary>
    /// Runs after every render, including ones asked for by this component's own handlers, and
    /// records the drawing.
    /// </summary>
    protected override void OnAfterRender(bool firstRender) => _renderMeter.Drawn(RenderedPart.DsShellRail);

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The first render only sets up JavaScript. Every later render syncs the outside-press
        // watchers, places popups and moves focus.
        if (!firstRender)
        {
            // Each later render keeps the outside-press watches in step with what is open, and
            // places menus and moves focus where a handler flagged it once the element it wants
            // has been drawn.
            if (_flyoutDismiss is not null)
            {
                // The three watchers are created together on the first render, so checking one of
                // them stands for all. Each is told whether its popup is open, which element it
                // is, and which element opened it.
                await _dismiss!.SyncAsync(_menuOpen, _menuEl, _accountEl);
                // An entry menu opened from a flyout member has no captured row, so its anchor
                // falls back to a default reference.
                await _itemDismiss!.SyncAsync(_itemMenu is not null, _itemMenuEl, _itemMenu is { } m ? _itemRefs.GetValueOrDefault(m.Item.Key) : default);
                await _flyoutDismiss.SyncAsync(_flyout is not null, _flyoutEl, _flyout is { } f ? _itemRefs.GetValueOrDefault(f.Key) : default);
            }
            // Each flag is lowered before its awaited call, so the move happens once. The entry
            // menu is placed at the pointer with no anchor.
            if (_placeItemMenu && _itemMenu is { } at) { _placeItemMenu = false; await _shell!.InvokeVoidAsync("rail.place", _itemMenuEl, at.X, at.Y, null); }
            // The flyout is placed against its group's row, with zero coordinates.
            if (_placeFlyout && _flyout is { } fl) { _placeFlyout = false; await _shell!.InvokeVoidAsync("rail.place", _flyoutEl, 0, 0, _itemRefs.GetValueOrDefault(fl.Key)); }
            if (_focusName) { _focusName = false; await _nameInput.FocusAsync(); }
            if (_focusFirst) { _focusFirst = false; await _shell!.InvokeVoidAsync("focusFirst", _menuEl, null); }
            // Only top-level rows capture references, so a refocus key not among them is dropped
            // without moving focus.
            if (_refocus is { } key) { _refocus = null; if (_itemRefs.TryGetValue(key, out var entry)) await entry.FocusAsync(); }
            return;
        }
        // Imported once and kept for the component's lifetime. Later renders and DisposeAsync use
        // this handle.
        _shell = await Js.InvokeAsync<IJSObjectReference>("import", "./js/shell.js");
        // Each watcher's callback goes through InvokeAsync so that the state change and
        // StateHasChanged run on the component's dispatcher.
        _dismiss = new PopoverDismiss(Js, () => InvokeAsync(() => { _menuOpen = false; StateHasChanged(); }));
        _itemDismiss = new PopoverDismiss(Js, () => InvokeAsync(() => { CloseItemMenu(); StateHasChanged(); }));
        _flyoutDismiss = new PopoverDismiss(Js, () => InvokeAsync(() => { _flyout = null; StateHasChanged(); }));
        // Hands the nav box to the module, and the returned handle is kept so the watch can be
        // torn down on dispose.
        _scrollWatch = await _shell.InvokeAsync<IJSObjectReference>("rail.watch", _navBox);
    }

    public async ValueTask DisposeAsync()
    {
        if (_dismiss is not null) await _dismiss.DisposeAsync();
        if (_itemDismiss is not null) await _itemDismiss.DisposeAsync();
        if (_flyoutDismiss is not null) await _flyoutDismiss.DisposeAsync();
        try
        {
            if (_scrollWatch is not null)
            {
                // The watch's own dispose function is called before the handle is released, so the
                // module can tear down the watch it created.
                await _scrollWatch.InvokeVoidAsync("dispose");
                await _scrollWatch.DisposeAsync();
            }
        }
        catch (JSException) { }
        catch (JSDisconnectedException) { }

        // The module handle is released last, after the watch it created.
        try { if (_shell is not null) await _shell.DisposeAsync(); }
        catch (JSException) { }
        catch (JSDisconnectedException) { }
    }

    // -- account menu -------------------------------------------------------

    private void OnMenuKey(Microsoft.AspNetCore.Components.Web.KeyboardEventArgs e)
    {
        // Tab moves focus out of the menu, so the menu closes rather than staying open behind it.
        if (e.Key == "Tab") _menuOpen = false;
    }

    /// <summary>Closes any open menu or flyout from outside the rail.</summary>
    public void CloseMenu()
    {
        // Returns without a redraw when nothing is open. Otherwise it closes all three popups and
        // asks for the render itself, since it is called from outside.
        if (!_menuOpen && _itemMenu is null && _flyout is null) return;
        _menuOpen = false;
        _itemMenu = null;
        _flyout = null;
        StateHasChanged();
    }

    private void ToggleMenu()
    {
        _itemMenu = null;
        _flyout = null;
        _menuOpen = !_menuOpen;
        // Focus moves into the menu only when it opens. Closing the menu leaves focus where it is.
        _focusFirst = _menuOpen;
    }

    private async Task ChooseOrganisation(string key)
    {
        // Each account-menu choice closes the menu before awaiting the caller, so the redraw after
        // the handler shows the menu closed.
        _menuOpen = false;
        await OnOrganisationChoice.InvokeAsync(key);
    }

    private async Task ChooseSettings()
    {
        _menuOpen = false;
        await OnSettings.InvokeAsync();
    }

    private async Task ChooseShortcuts()
    {
        _menuOpen = false;
        await OnShortcuts.InvokeAsync();
    }

    private async Task ChooseSignOut()
    {
        _menuOpen = false;
        await OnSignOut.InvokeAsync();
    }

    private async Task ChooseLock()
    {
        _menuOpen = false;
        await OnLock.InvokeAsync();
    }

    private async Task ChooseDevSignOff()
    {
        _menuOpen = false;
        await OnDevSignOff.InvokeAsync();
    }

    /// <summary>
    /// Names of collapsed sections, compared ordinally. They live only in this component and are
    /// kept across width changes, though only the expanded rail reads them.
    /// </summary>
    private readonly HashSet<string> _collapsed = new(StringComparer.Ordinal);
    /// <summary>
    /// The text in the naming prompt, never null. The binder stores an empty string in place of a
    /// null value.
    /// </summary>
    private string _name = "";

    /// <summary>One choice in the account menu.</summary>
    public sealed record MenuChoice(string Key, string Label);

    /// <summary>A change to the rail's arrangement that the rail asks the shell to make.</summary>
    public sealed record RailArrange(string Kind, string Id, string? Group = null, string? Name = null)
    {
        /// <summary>Makes a new group holding the entry.</summary>
        public const string NewGroup = "new-group";

        /// <summary>Puts one entry into an existing group.</summary>
        public const string AddToGroup = "add-to-group";

        /// <summary>Takes an entry out of its group, back into its place on the rail.</summary>
        public const string TakeOut = "take-out";

        /// <summary>Takes every centre out of a group and removes the group.</summary>
        public const string Ungroup = "ungroup";

        /// <summary>Renames a group.</summary>
        public const string Rename = "rename";

        /// <summary>Puts an entry at the top of the rail.</summary>
        public const string PinToTop = "pin";

        /// <summary>
        /// Move up and move down carry only the entry's key. Both the menu and Alt+Shift+arrow
        /// report them.
        /// </summary>
        public const string MoveUp = "up";
        public const string MoveDown = "down";

        /// <summary>Puts the rail back to the order it was shipped in.</summary>
        public const string Reset = "reset";

        /// <summary>Moves an entry to another entry's place.</summary>
        public const string Place = "place";
    }

    /// <summary>One entry on the rail.</summary>
    public sealed record RailItem(
        string Key,
        string Label,
        string Icon,
        int? Count = null,
        string? CountTitle = null,
        string? CountTone = null,
        string? Section = null,
        // A pressing matter, set only when it applies. It outranks the count's tone and comes first in the title.
        string? Urgent = null,
        // The centres of a group, shown in its flyout; null for an ordinary centre.
        IReadOnlyList<RailItem>? Members = null);

}
