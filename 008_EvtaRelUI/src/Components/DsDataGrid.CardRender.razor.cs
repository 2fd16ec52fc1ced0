/*
 * Builds the whole grid markup for one render with a RenderTreeBuilder, in this order: a root div
 * whose data- attributes and CSS variables carry layout state, a toolbar, a row of applied-filter
 * chips, banners, a header row, a body, a footer with counts and pager, then the filter sheet and
 * a row context menu. The body shows exactly one of loading, failure, empty, grouped, line or
 * windowed content. It reads component state (sort, grouping, collapsed groups, dropped columns,
 * open panel, menu position) and helpers kept elsewhere in the partial class, and wires each
 * control to a handler through EventCallback.Factory, so a click re-renders the component. While
 * building it assigns only _viewDrawn; the two element references and _noteOpen change through
 * callbacks. Every OpenElement needs its matching CloseElement, and each sequence number must stay
 * fixed and unique here so the renderer can diff one render against the next.
 */
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
namespace EvtaRel.UI.Components
{
    public partial class DsDataGrid<TRow> : ComponentBase, IAsyncDisposable
    {
        // ._* Rendering
        private void RenderCard(RenderTreeBuilder __builder)
        {
            // Root element of the grid. Most data- flags below are either "1" or null, and a null
            // attribute value makes Blazor leave the attribute out entirely, so stylesheet and
            // script selectors test only whether the attribute is present.
            __builder.OpenElement(3, "div");
            __builder.AddAttribute(4, "class", "dsg");
            __builder.AddAttribute(5, "data-stack", (Stacked) ? "1" : (string)null);
            __builder.AddAttribute(6, "data-narrow", (Narrow) ? "1" : (string)null);
            __builder.AddAttribute(7, "data-many", (LongList) ? "1" : (string)null);
            // RowSetVersion is written on every render, so the attribute value changes whenever
            // that version changes; the cast to object passes the number as the attribute value.
            __builder.AddAttribute(8, "data-rowset", (object)RowSetVersion);
            // These two attributes are present only when their condition holds; the casts to
            // object give both arms of each conditional a common type with null.
            __builder.AddAttribute(9, "data-lead", (Selecting) ? (object)26 : null);
            __builder.AddAttribute(10, "data-act", (HasRowActions) ? (object)ActionTrack : null);
            __builder.AddAttribute(11, "data-tail", (HasTail) ? "1" : (string)null);
            __builder.AddAttribute(12, "data-nodrop", (KeepColumns) ? "1" : (string)null);
            // Title is used when set and StateKey otherwise; if both are null the attribute is
            // omitted.
            __builder.AddAttribute(13, "data-ui-area", Title ?? StateKey);
            __builder.AddAttribute(14, "data-tour", Tour);
            __builder.AddAttribute(15, "data-cards", (Card != null) ? "1" : (string)null);
            // The minimum width is computed only for the plain table layout, when rows are neither
            // stacked nor drawn as cards: TrackFloor() pixels go through GridRules.ScaledWidth, so
            // a floor of 640 passes "640px". Stacked and card layouts get "0px" instead.
            __builder.AddAttribute(16, "style", "--dsg-row-h:var(--grid-row-height);--dsg-min-w:" + ((!Stacked && Card == null) ? GridRules.ScaledWidth(TrackFloor() + "px") : "0px"));
            // The reference is filled in once the renderer attaches the element, so _root holds
            // nothing useful until the first render has completed.
            __builder.AddElementReferenceCapture(17, (__value) => { _root = __value; });
            // Toolbar. With _twoLines set, segments, toggles and bar extras move out of this bar
            // and are drawn by RenderStrip after it closes; data-lines marks that state as "2".
            __builder.OpenElement(18, "div");
            __builder.AddAttribute(19, "class", "dsg-bar");
            __builder.AddAttribute(20, "data-lines", (_twoLines) ? "2" : (string)null);
            // The title span appears only when ShowTitle is on and Title has text; an empty or
            // null title draws nothing.
            if (ShowTitle && !string.IsNullOrEmpty(Title))
            {
                __builder.OpenElement(21, "span");
                __builder.AddAttribute(22, "class", "dsg-title");
                __builder.AddContent(23, Title);
                __builder.CloseElement();
            }
            if (CanPopOut)
            {
                __builder.OpenElement(24, "button");
                __builder.AddAttribute(25, "class", "dsg-btn dsg-popout");
                __builder.AddAttribute(26, "type", "button");
                __builder.AddAttribute(27, "title", "Open this list on its own in a new window");
                // With no Title the label reads "Pop out this list into its own window".
                __builder.AddAttribute(28, "aria-label", "Pop out " + (Title ?? "this list") + " into its own window");
                __builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PopOutAsync));
                __builder.AddMarkupContent(30, "<span style=\"display:grid;place-items:center\"><svg width=\"13\" height=\"13\" viewBox=\"0 0 16 16\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.6\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\"><path d=\"M9.4 2.3h4.3v4.3 M13.7 2.3 8.5 7.5\"></path><rect x=\"2.3\" y=\"5.5\" width=\"8.2\" height=\"8.2\" rx=\"1.6\"></rect></svg></span>");
                __builder.CloseElement();
            }
            if (TeamMenu != null)
            {
                __builder.OpenElement(31, "span");
                __builder.AddAttribute(32, "class", "dsg-team");
                __builder.AddContent(33, TeamMenu);
                __builder.CloseElement();
            }
            // Segments, toggles and bar extras share one rule: they go in the bar only when the
            // grid is not IsFull and uses one line. With two lines RenderStrip draws them instead,
            // and with IsFull they appear in neither place.
            if (!IsFull && !_twoLines)
                RenderSegments(__builder);
            if (Searchable)
            {
                // The label wraps both the icon and the input, so a click on the icon focuses the
                // field, as HTML labels do.
                __builder.OpenElement(34, "label");
                __builder.AddAttribute(35, "class", "dsg-srch");
                __builder.AddMarkupContent(36, "<span><svg width=\"13\" height=\"13\" viewBox=\"0 0 16 16\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.6\" stroke-linecap=\"round\" aria-hidden=\"true\"><circle cx=\"7\" cy=\"7\" r=\"4.2\"></circle>\r\n                        <path d=\"M10.3 10.3 14 14\"></path></svg></span>\r\n                ");
                __builder.OpenElement(37, "input");
                __builder.AddAttribute(38, "type", "search");
                // The box shows _typed; each input event hands the current text to OnQueryInput,
                // and a null event value is sent as the empty string.
                __builder.AddAttribute(39, "value", _typed);
                // Without SearchPlaceholder the placeholder is "Search " plus the lower-cased
                // title, or "rows" when there is no title: Title "Orders" gives "Search orders".
                __builder.AddAttribute(40, "placeholder", SearchPlaceholder ?? "Search " + (Title ?? "rows").ToLowerInvariant());
                __builder.AddAttribute(41, "aria-label", SearchPlaceholder ?? "Search");
                __builder.AddAttribute(42, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => OnQueryInput(e.Value?.ToString() ?? string.Empty)));
                __builder.CloseElement();
                __builder.CloseElement();
            }
            if (!IsFull && !_twoLines)
                RenderToggles(__builder);
            if (!IsFull && !_twoLines && BarExtras != null)
            {
                __builder.OpenElement(43, "span");
                __builder.AddAttribute(44, "class", "dsg-px");
                __builder.AddContent(45, BarExtras);
                __builder.CloseElement();
            }
            // The dsg-sp spacer span is added only when there is no search box.
            if (!Searchable)
                __builder.AddMarkupContent(46, "<span class=\"dsg-sp\"></span>");
            if (ViewsOffered)
            {
                // CurrentView and ViewEdited are read once here, so the button, the menu and the
                // action list below all use the same snapshot. _viewDrawn records it as the view
                // name, the control character with code 29, and the flag's text, for example
                // Overdue followed by that character and "True"; it is refreshed on every render
                // that draws the view button.
                var __view = CurrentView;
                bool __edited = ViewEdited;
                _viewDrawn = __view.Name + (char)29 + __edited;
                __builder.OpenElement(47, "span");
                __builder.AddAttribute(48, "class", "dsg-fw");
                __builder.OpenElement(49, "button");
                __builder.AddAttribute(50, "class", "dsg-btn dsg-vbtn");
                __builder.AddAttribute(51, "type", "button");
                __builder.AddAttribute(52, "title", "Saved views");
                __builder.AddAttribute(53, "data-panel", "view");
                // The expression yields "true" or "false" in lower case, as ARIA expects;
                // ToggleViewMenu switches _panel.
                __builder.AddAttribute(54, "aria-expanded", (_panel == "view").ToString().ToLowerInvariant());
                __builder.AddAttribute(55, "aria-haspopup", "menu");
                __builder.AddAttribute(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleViewMenu));
                __builder.OpenElement(57, "span");
                __builder.AddAttribute(58, "class", "dsg-star");
                // The star lights when the shown view is the shelf's Primary, the view the list
                // opens with, as the menu heading's "★ opens with" says.
                __builder.AddAttribute(59, "data-on", (Shelf.Primary == __view.Id) ? "1" : (string)null);
                __builder.AddAttribute(60, "aria-hidden", "true");
                __builder.AddMarkupContent(61, "★");
                __builder.CloseElement();
                __builder.AddMarkupContent(62, "\r\n                    ");
                __builder.OpenElement(63, "span");
                __builder.AddAttribute(64, "class", "dsg-vl");
                __builder.AddContent(65, __view.Name);
                __builder.CloseElement();
                // The "edited" badge appears whenever the snapshot flag says the shown view has
                // changes.
                if (__edited)
                    __builder.AddMarkupContent(66, "<span class=\"dsg-ved\">edited</span>");
                __builder.AddMarkupContent(67, "<span style=\"display:grid;place-items:center\"><svg width=\"10\" height=\"10\" viewBox=\"0 0 16 16\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.6\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\"><path d=\"M4 6.2 8 10l4-3.8\"></path></svg></span>");
                __builder.CloseElement();
                // The menu body exists only while _panel is "view"; closing the panel removes it
                // from the tree rather than hiding it.
                if (_panel == "view")
                {
                    __builder.OpenElement(68, "div");
                    __builder.AddAttribute(69, "class", "dsg-pop dsg-vpop");
                    __builder.AddAttribute(70, "role", "menu");
                    __builder.AddAttribute(71, "aria-label", "Saved views");
                    __builder.AddMarkupContent(72, "<div class=\"dsg-vh\"><span>Views</span><span>★ opens with</span></div>");
                    // One row per view: a pick button, a star to make it the opening view, and
                    // either a delete button or a spacer. Each iteration binds its own view, so
                    // every lambda below acts on its own entry.
                    foreach (var __entry in AllViews)
                    {
                        var view = __entry;
                        // __chosen compares against the snapshot taken above, so the dot and
                        // aria-checked mark the view shown in the bar, while __primary marks the
                        // shelf's opening view; the two can differ.
                        bool __chosen = view.Id == __view.Id;
                        bool __primary = Shelf.Primary == view.Id;
                        __builder.OpenElement(73, "div");
                        __builder.AddAttribute(74, "class", "dsg-vrow");
                        __builder.AddAttribute(75, "data-on", (__chosen) ? "1" : (string)null);
                        __builder.OpenElement(76, "button");
                        __builder.AddAttribute(77, "type", "button");
                        __builder.AddAttribute(78, "class", "dsg-vpick");
                        __builder.AddAttribute(79, "role", "menuitemradio");
                        __builder.AddAttribute(80, "aria-checked", __chosen ? "true" : "false");
                        __builder.AddAttribute(81, "data-ui", "saved view: open");
                        __builder.AddAttribute(82, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PickViewAsync(view)));
                        __builder.OpenElement(83, "span");
                        __builder.AddAttribute(84, "class", "dsg-mark");
                        __builder.AddAttribute(85, "data-shape", "round");
                        __builder.AddAttribute(86, "aria-hidden", "true");
                        __builder.AddContent(87, __chosen ? "●" : "");
                        __builder.CloseElement();
                        __builder.AddMarkupContent(88, "\r\n                                    ");
                        __builder.OpenElement(89, "span");
                        __builder.AddContent(90, view.Name);
                        __builder.CloseElement();
                        // Built-in views are tagged "Built in", except the one whose Id is
                        // "_default", which gets no tag.
                        if (view.BuiltIn && view.Id != "_default")
                            __builder.AddMarkupContent(91, "<i>Built in</i>");
                        __builder.CloseElement();
                        __builder.AddMarkupContent(92, "\r\n                                ");
                        __builder.OpenElement(93, "button");
                        __builder.AddAttribute(94, "type", "button");
                        __builder.AddAttribute(95, "class", "dsg-vstar");
                        __builder.AddAttribute(96, "data-on", (__primary) ? "1" : (string)null);
                        __builder.AddAttribute(97, "aria-pressed", __primary ? "true" : "false");
                        __builder.AddAttribute(98, "data-ui", "saved view: open with");
                        __builder.AddAttribute(99, "title", __primary ? "This list opens with " + view.Name : "Open this list with " + view.Name);
                        __builder.AddAttribute(100, "aria-label", __primary ? "This list opens with " + view.Name : "Open this list with " + view.Name);
                        __builder.AddAttribute(101, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetPrimaryAsync(view.Id)));
                        __builder.AddMarkupContent(102, "★");
                        __builder.CloseElement();
                        // Only views that are not built in can be deleted; built-in rows get an
                        // empty dsg-vgap span in that place, so every row has the same number of
                        // children.
                        if (!view.BuiltIn)
                        {
                            __builder.OpenElement(103, "button");
                            __builder.AddAttribute(104, "type", "button");
                            __builder.AddAttribute(105, "class", "dsg-vstar");
                            __builder.AddAttribute(106, "title", "Delete " + view.Name);
                            __builder.AddAttribute(107, "aria-label", "Delete " + view.Name);
                            __builder.AddAttribute(108, "data-ui", "saved view: delete");
                            __builder.AddAttribute(109, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteViewAsync(view.Id)));
                            __builder.AddMarkupContent(110, "✕");
                            __builder.CloseElement();
                        }
                        else
                            __builder.AddMarkupContent(111, "<span class=\"dsg-vgap\"></span>");
                        __builder.CloseElement();
                    }
                    __builder.AddMarkupContent(112, "<div class=\"dsg-vsep\"></div>");
                    // While _naming is set, RenderNameForm replaces the whole action list below
                    // the separator.
                    if (_naming != null)
                        RenderNameForm(__builder);
                    else
                    {
                        __builder.OpenElement(113, "div");
                        __builder.AddAttribute(114, "class", "dsg-vacts");
                        // The actions depend on the snapshot. A user view with changes offers save
                        // over, save as new and reset; a built-in view with changes offers only
                        // the last two. An unchanged view offers "Save a copy…" unless its Id is
                        // "_default", where the dsg-vacts div stays empty.
                        if (!__view.BuiltIn & __edited)
                        {
                            __builder.OpenElement(115, "button");
                            __builder.AddAttribute(116, "type", "button");
                            __builder.AddAttribute(117, "class", "dsg-mi");
                            __builder.AddAttribute(118, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveOverAndCloseAsync));
                            __builder.AddContent(119, "Save changes to ");
                            __builder.OpenElement(120, "b");
                            __builder.AddContent(121, __view.Name);
                            __builder.CloseElement();
                            __builder.CloseElement();
                        }
                        if (__edited)
                        {
                            __builder.OpenElement(122, "button");
                            __builder.AddAttribute(123, "type", "button");
                            __builder.AddAttribute(124, "class", "dsg-mi");
                            __builder.AddAttribute(125, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StartNaming));
                            __builder.AddContent(126, "Save as new view");
                            __builder.CloseElement();
                            __builder.AddMarkupContent(127, "\r\n                                    ");
                            __builder.OpenElement(128, "button");
                            __builder.AddAttribute(129, "type", "button");
                            __builder.AddAttribute(130, "class", "dsg-mi");
                            __builder.AddAttribute(131, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetViewAndCloseAsync));
                            __builder.AddContent(132, "Reset to ");
                            __builder.AddContent(133, __view.Name);
                            __builder.CloseElement();
                        }
                        else if (__view.Id != "_default")
                        {
                            __builder.OpenElement(134, "button");
                            __builder.AddAttribute(135, "type", "button");
                            __builder.AddAttribute(136, "class", "dsg-mi");
                            __builder.AddAttribute(137, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StartNaming));
                            __builder.AddMarkupContent(138, "Save a copy…");
                            __builder.CloseElement();
                        }
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            // The Filters button is lit when at least one filter is applied or a grouping is set;
            // aria-expanded reflects _sheet as "true" or "false", and OpenSheet opens it.
            if (SheetOffered)
            {
                __builder.OpenElement(139, "button");
                __builder.AddAttribute(140, "class", "dsg-btn");
                __builder.AddAttribute(141, "type", "button");
                __builder.AddAttribute(142, "title", "Filter, group, sort and choose columns");
                __builder.AddAttribute(143, "data-on", (AppliedFilterCount > 0 || !string.IsNullOrEmpty(_group)) ? "1" : (string)null);
                __builder.AddAttribute(144, "aria-expanded", (_sheet.ToString().ToLowerInvariant()));
                __builder.AddAttribute(145, "aria-haspopup", "dialog");
                __builder.AddAttribute(146, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenSheet));
                __builder.AddMarkupContent(147, "<span style=\"display:grid;place-items:center\"><svg width=\"13\" height=\"13\" viewBox=\"0 0 16 16\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.6\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\"><path d=\"M2.4 3.6h11.2\"></path><path d=\"M4.6 8h6.8\"></path><path d=\"M6.8 12.4h2.4\"></path></svg></span>\r\n                ");
                __builder.AddMarkupContent(148, "<span class=\"dsg-bl\">Filters</span>");
                // The count badge appears only for a positive AppliedFilterCount, so zero shows no
                // badge.
                if (AppliedFilterCount > 0)
                {
                    __builder.OpenElement(149, "span");
                    __builder.AddAttribute(150, "class", "dsg-bn");
                    __builder.AddContent(151, AppliedFilterCount);
                    __builder.CloseElement();
                }
                // When columns have been dropped and the layout is not stacked, a badge shows how
                // many; HiddenColumnsWords serves as both its spoken label and its tooltip.
                if (_dropped.Count > 0 && !Stacked)
                {
                    __builder.OpenElement(152, "span");
                    __builder.AddAttribute(153, "class", "dsg-bhid");
                    __builder.AddAttribute(154, "role", "img");
                    __builder.AddAttribute(155, "aria-label", HiddenColumnsWords);
                    __builder.AddAttribute(156, "title", HiddenColumnsWords);
                    __builder.AddMarkupContent(157, "<svg width=\"13\" height=\"13\" viewBox=\"0 0 16 16\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.6\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\"><rect x=\"2.4\" y=\"2.8\" width=\"11.2\" height=\"10.4\" rx=\"1.4\"></rect><path d=\"M6.2 2.8v10.4\"></path><path d=\"M9.8 2.8v10.4\"></path></svg>\r\n                        ");
                    __builder.AddContent(158, _dropped.Count);
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            // The pattern `is not { HasMenu: true }` is true both when Hub is null and when it has
            // no menu, so the Excel button is drawn in those two cases only.
            if (OffersExcel)
            {
                var __hub = Hub;
                if (__hub is not { HasMenu: true })
                {
                    __builder.OpenElement(159, "button");
                    __builder.AddAttribute(160, "class", "dsg-btn");
                    __builder.AddAttribute(161, "type", "button");
                    // The tooltip explains there is nothing to export only when no load or update
                    // is running, since otherwise the row count may still change. The button is
                    // disabled while an export, update or load is under way, or when there is
                    // nothing to export.
                    __builder.AddAttribute(162, "title", NothingToExport && Loading == null && !Updating ? NoRowsWords : ExportTitle);
                    __builder.AddAttribute(163, "data-on", (_exported) ? "1" : (string)null);
                    __builder.AddAttribute(164, "disabled", (_exporting || Updating || Loading != null || NothingToExport));
                    __builder.AddAttribute(165, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ExportAsync));
                    __builder.OpenElement(166, "span");
                    __builder.AddAttribute(167, "style", "display:grid;place-items:center");
                    // While _exported is true the icon turns into a tick, the label reads
                    // "Exported" and data-on is set.
                    if (_exported)
                        __builder.AddMarkupContent(168, "<svg width=\"13\" height=\"13\" viewBox=\"0 0 16 16\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.6\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\"><path d=\"M3 8.4 6.2 11.4 13 4.6\"></path></svg>");
                    else
                        __builder.AddMarkupContent(169, "<svg width=\"13\" height=\"13\" viewBox=\"0 0 16 16\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.6\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\"><path d=\"M3.4 2.4h6.4l2.8 2.8v8.4H3.4z\"></path><path d=\"M9.6 2.4v3h3\"></path><path d=\"M5.8 8.2l2.8 3.4\"></path><path d=\"M8.6 8.2l-2.8 3.4\"></path></svg>");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(170, "\r\n                ");
                    __builder.OpenElement(171, "span");
                    __builder.AddAttribute(172, "class", "dsg-bl");
                    __builder.AddContent(173, _exported ? "Exported" : "Excel");
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(174, "\r\n            ");
                    // A screen-reader-only live region: role status with aria-live polite
                    // announces _exportNote whenever its text changes.
                    __builder.OpenElement(175, "span");
                    __builder.AddAttribute(176, "class", "ds-sr");
                    __builder.AddAttribute(177, "role", "status");
                    __builder.AddAttribute(178, "aria-live", "polite");
                    __builder.AddContent(179, _exportNote);
                    __builder.CloseElement();
                }
            }
            // The copy button follows the same pattern as export: _copied swaps icon, label and
            // aria-label, and _copyNote is announced through its own polite live region.
            if (CopyRows)
            {
                __builder.OpenElement(180, "button");
                __builder.AddAttribute(181, "class", "dsg-btn");
                __builder.AddAttribute(182, "type", "button");
                __builder.AddAttribute(183, "title", CopyTitle);
                __builder.AddAttribute(184, "aria-label", _copied ? "Copied the rows as shown" : "Copy the rows as shown");
                __builder.AddAttribute(185, "data-on", (_copied) ? "1" : (string)null);
                __builder.AddAttribute(186, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CopyRowsAsync));
                __builder.OpenElement(187, "span");
                __builder.AddAttribute(188, "style", "display:grid;place-items:center");
                if (_copied)
                    __builder.AddMarkupContent(189, "<svg width=\"13\" height=\"13\" viewBox=\"0 0 16 16\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.6\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\"><path d=\"M3 8.4 6.2 11.4 13 4.6\"></path></svg>");
                else
                    __builder.AddMarkupContent(190, "<svg width=\"13\" height=\"13\" viewBox=\"0 0 16 16\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.6\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\"><path d=\"M5.6 5.6h7.2v7.2H5.6z\"></path><path d=\"M10.4 5.6V3.2H3.2v7.2h2.4\"></path></svg>");
                __builder.CloseElement();
                __builder.AddMarkupContent(191, "\r\n                ");
                __builder.OpenElement(192, "span");
                __builder.AddAttribute(193, "class", "dsg-bl");
                __builder.AddContent(194, _copied ? "Copied" : "Copy");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(195, "\r\n            ");
                __builder.OpenElement(196, "span");
                __builder.AddAttribute(197, "class", "ds-sr");
                __builder.AddAttribute(198, "role", "status");
                __builder.AddAttribute(199, "aria-live", "polite");
                __builder.AddContent(200, _copyNote);
                __builder.CloseElement();
            }
            // Caller-supplied Actions content ends the bar, inside its own dsg-acts span.
            if (Actions != null)
            {
                __builder.OpenElement(201, "span");
                __builder.AddAttribute(202, "class", "dsg-acts");
                __builder.AddContent(203, Actions);
                __builder.CloseElement();
            }
            __builder.CloseElement();
            // In two-line mode the strip goes right after the bar, outside it.
            if (!IsFull && _twoLines)
                RenderStrip(__builder);
            // The chip row appears only when Chips holds at least one entry. Each chip is a tuple:
            // Item1 is the label, Item2 the value, which is repeated as the tooltip, and Item3 the
            // remove handler.
            if (Chips.Count > 0)
            {
                __builder.OpenElement(204, "div");
                __builder.AddAttribute(205, "class", "dsg-applied");
                foreach (var __chip in Chips)
                {
                    __builder.OpenElement(206, "span");
                    __builder.AddAttribute(207, "class", "dsg-chip");
                    __builder.OpenElement(208, "span");
                    __builder.AddAttribute(209, "class", "dsg-chipk");
                    __builder.AddContent(210, __chip.Item1);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(211, "\r\n                    ");
                    __builder.OpenElement(212, "span");
                    __builder.AddAttribute(213, "class", "dsg-chipv");
                    __builder.AddAttribute(214, "title", __chip.Item2);
                    __builder.AddContent(215, __chip.Item2);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(216, "\r\n                    ");
                    __builder.OpenElement(217, "button");
                    __builder.AddAttribute(218, "class", "dsg-chipx");
                    __builder.AddAttribute(219, "type", "button");
                    __builder.AddAttribute(220, "aria-label", "Remove " + __chip.Item1 + " " + __chip.Item2);
                    __builder.AddAttribute(221, "data-ui", "filter chip: remove");
                    // Item3 is handed to EventCallback.Factory.Create as it is, so each chip's ✕
                    // runs that chip's own remove handler and then re-renders.
                    __builder.AddAttribute(222, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, __chip.Item3));
                    __builder.AddMarkupContent(223, "✕");
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                // The fold button needs an active grouping and at least one shown row. Because it
                // sits inside the chip row, it is absent whenever Chips is empty, even while
                // grouping is on.
                if (!string.IsNullOrEmpty(_group) && Shown.Count > 0)
                {
                    __builder.OpenElement(224, "button");
                    __builder.AddAttribute(225, "class", "dsg-fold");
                    __builder.AddAttribute(226, "type", "button");
                    __builder.AddAttribute(227, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, FoldEveryGroup));
                    // AnyGroupOpen picks the wording: with any group open the button closes them
                    // all, otherwise it opens them all.
                    __builder.AddContent(228, AnyGroupOpen ? "Close every group" : "Open every group");
                    __builder.CloseElement();
                }
                // "Clear all" appears only with two or more chips; a single chip is removed with
                // its own ✕.
                if (Chips.Count > 1)
                {
                    __builder.OpenElement(229, "button");
                    __builder.AddAttribute(230, "class", "dsg-clear");
                    __builder.AddAttribute(231, "type", "button");
                    __builder.AddAttribute(232, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearAll));
                    __builder.AddContent(233, "Clear all");
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }

            // ActionFailure is shown above the table whenever it is set, independently of Failure
            // and Loading.
            if (ActionFailure != null)
            {
                __builder.OpenElement(234, "div");
                __builder.AddAttribute(235, "class", "dsg-afail");
                __builder.AddContent(236, ActionFailure);
                __builder.CloseElement();
            }

            // The updating overlay shows only while an update runs without a load or a failure;
            // without UpdatingNote it says the old rows stay visible and their actions return
            // after the reread.
            if (Updating && Loading == null && Failure == null)
            {
                __builder.OpenComponent<DsStateLoading>(237);
                __builder.AddComponentParameter(238, "Variant", "over");
                __builder.AddComponentParameter(239, "Label", "Updating");
                __builder.AddComponentParameter(240, "Note", (string)(UpdatingNote ?? "Showing the list as it was. Its actions return once it has been read again."));
                __builder.CloseComponent();
            }
            // Table wrapper. In card mode (Card set) the table role and its aria-label are
            // dropped, since cards are not laid out as a table.
            __builder.OpenElement(241, "div");
            __builder.AddAttribute(242, "class", "dsg-pass dsg-table");
            __builder.AddAttribute(243, "role", (Card == null) ? "table" : null);
            __builder.AddAttribute(244, "aria-label", (Card == null) ? TableName : null);
            // The header row is drawn only when there is no failure and rows are neither stacked
            // nor cards. Its columns come from the CSS variable --dsg-tracks when that is set,
            // with Tracks() as the fallback value.
            if (Failure == null && !Stacked && Card == null)
            {
                __builder.OpenElement(245, "div");
                __builder.AddAttribute(246, "class", "dsg-hwrap");
                __builder.AddAttribute(247, "role", "rowgroup");
                __builder.OpenElement(248, "div");
                __builder.AddAttribute(249, "class", "dsg-hd");
                __builder.AddAttribute(250, "role", "row");
                __builder.AddAttribute(251, "style", "grid-template-columns:var(--dsg-tracks," + Tracks() + ")");
                if (Selecting)
                {
                    // Select-all works on SelectPool(Shown), not on all rows. All is true only
                    // when the pool is non-empty and every entry is in SelSet; the box is mixed
                    // when some but not all are ticked. Example: pool 5, picked 2 gives all false,
                    // mixed true, and the title "Tick all 5 — …". An empty pool disables the
                    // button.
                    var pool = SelectPool(Shown);
                    int picked = pool.Count(SelSet.Contains);
                    bool all = pool.Count > 0 && picked == pool.Count;
                    __builder.OpenElement(252, "span");
                    __builder.AddAttribute(253, "class", "dsg-pass");
                    __builder.AddAttribute(254, "role", "columnheader");
                    __builder.OpenElement(255, "button");
                    __builder.AddAttribute(256, "class", "dsg-selall");
                    __builder.AddAttribute(257, "type", "button");
                    __builder.AddAttribute(258, "disabled", (pool.Count == 0));
                    __builder.AddAttribute(259, "aria-label", all ? "Untick every row showing" : "Tick every row showing");
                    __builder.AddAttribute(260, "title", pool.Count == 0 ? "Nothing in this list can be ticked" : all ? $"Untick all {pool.Count} — every row this list is showing" : $"Tick all {pool.Count} — every row this list is showing, not what the filters have hidden");
                    __builder.AddAttribute(261, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleAllTicks));
                    __builder.AddContent(262, TickBox(all, !all && picked > 0));
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                // One header cell per drawn column. main marks the primary sort column; second
                // marks the then-by column, and only when it differs from the primary one.
                foreach (var column in Drawn)
                {
                    bool main = _sort?.Key == column.Key;
                    bool second = _then != null && _then.Key == column.Key && !main;
                    __builder.OpenElement(263, "span");
                    __builder.AddAttribute(264, "class", "dsg-pass");
                    __builder.AddAttribute(265, "role", "columnheader");
                    // aria-sort is given only on sortable columns: "ascending" or "descending" on
                    // the primary sort column and "none" elsewhere. The secondary sort is shown
                    // only through data-then and its arrow.
                    __builder.AddAttribute(266, "aria-sort", column.Sortable ? (main ? (_sort.Descending ? "descending" : "ascending") : "none") : null);
                    __builder.OpenElement(267, "button");
                    __builder.AddAttribute(268, "class", "dsg-th");
                    __builder.AddAttribute(269, "type", "button");
                    __builder.AddAttribute(270, "data-col", column.Key);
                    __builder.AddAttribute(271, "data-c", FitIndex(column));
                    // The primary sort column always gets rank 0; every other column takes
                    // RankOf(column).
                    __builder.AddAttribute(272, "data-rank", (_sort?.Key == column.Key) ? 0 : RankOf(column));
                    // data-keep marks columns in _added, and data-w carries a stored width from
                    // _widths only when one exists for the key; otherwise the attribute is
                    // omitted.
                    __builder.AddAttribute(273, "data-keep", (_added.Contains(column.Key)) ? "1" : (string)null);
                    __builder.AddAttribute(274, "data-w", _widths.TryGetValue(column.Key, out int fixedWidth) ? (object)fixedWidth : null);
                    __builder.AddAttribute(275, "data-sortable", (column.Sortable) ? "1" : (string)null);
                    __builder.AddAttribute(276, "data-on", (main) ? "1" : (string)null);
                    __builder.AddAttribute(277, "data-then", (second) ? "1" : (string)null);
                    __builder.AddAttribute(278, "data-align", (column.Align == "end") ? "end" : null);
                    __builder.AddAttribute(279, "title", HeaderTitle(column));
                    // The lambda passes the click's MouseEventArgs to HeaderClick together with
                    // the column.
                    __builder.AddAttribute(280, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (e) => HeaderClick(column, e)));
                    __builder.OpenElement(281, "span");
                    __builder.AddContent(282, column.Label);
                    __builder.CloseElement();
                    // ▲ or ▼ follows the primary sort direction, and the dsg-ar2 arrow follows the
                    // then-by direction; both are hidden from screen readers because aria-sort
                    // carries the primary one.
                    if (main)
                    {
                        __builder.OpenElement(283, "span");
                        __builder.AddAttribute(284, "class", "dsg-ar");
                        __builder.AddAttribute(285, "aria-hidden", "true");
                        __builder.AddContent(286, _sort.Descending ? "▼" : "▲");
                        __builder.CloseElement();
                    }
                    if (second)
                    {
                        __builder.OpenElement(287, "span");
                        __builder.AddAttribute(288, "class", "dsg-ar2");
                        __builder.AddAttribute(289, "aria-hidden", "true");
                        __builder.AddContent(290, _then.Descending ? "▼" : "▲");
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                    __builder.CloseElement();
                    // A focusable resize separator follows each header button. It carries the same
                    // FitIndex value as the header's data-c, plus the column key, and states a
                    // width range of 40 to 1200 for assistive technology.
                    __builder.OpenElement(291, "span");
                    __builder.AddAttribute(292, "class", "dsg-rz");
                    __builder.AddAttribute(293, "role", "separator");
                    __builder.AddAttribute(294, "aria-orientation", "vertical");
                    __builder.AddAttribute(295, "tabindex", "0");
                    __builder.AddAttribute(296, "data-rz", FitIndex(column));
                    __builder.AddAttribute(297, "data-col", column.Key);
                    __builder.AddAttribute(298, "aria-valuemin", "40");
                    __builder.AddAttribute(299, "aria-valuemax", "1200");
                    __builder.AddAttribute(300, "aria-label", "Width of " + column.Label);
                    __builder.AddAttribute(301, "title", "Drag to change the width of " + column.Label + ". Double-click to fit it to what it holds.");
                    __builder.CloseElement();
                }
                // With row actions, an empty filler span is added first when no drawn column's
                // width contains "fr". A null width counts as "minmax(0,1fr)" and so as flexible.
                // Example: every column at "120px" adds the filler; one null width does not. The
                // actions header text is for screen readers only.
                if (HasRowActions)
                {
                    if (!Drawn.Any(c => (c.Width ?? "minmax(0,1fr)").Contains("fr", StringComparison.Ordinal)))
                        __builder.AddMarkupContent(302, "<span aria-hidden=\"true\"></span>");
                    __builder.AddMarkupContent(303, "<span class=\"dsg-th\" role=\"columnheader\"><span class=\"ds-sr\">Actions</span></span>");
                }

                __builder.CloseElement();
                __builder.CloseElement();
            }
            // Body. While an update runs without a load, the body is inert and aria-busy, so the
            // old rows under the overlay cannot be clicked or focused. Card mode again drops the
            // rowgroup role.
            __builder.OpenElement(304, "div");
            __builder.AddAttribute(305, "class", "dsg-body");
            __builder.AddAttribute(306, "role", (Card == null) ? "rowgroup" : null);
            __builder.AddAttribute(307, "inert", (Updating && Loading == null) ? (object)true : null);
            __builder.AddAttribute(308, "aria-busy", (Updating && Loading == null) ? "true" : null);
            // Only one body state is drawn, checked in order: loading, then failure, then empty,
            // then grouped, then line mode, then flat rows. A load that is still running therefore
            // hides any failure.
            if (Loading != null)
            {
                __builder.OpenElement(309, "div");
                __builder.AddAttribute(310, "class", "dsg-pass");
                __builder.AddAttribute(311, "role", TRole("row"));
                __builder.OpenElement(312, "div");
                __builder.AddAttribute(313, "class", "dsg-pass");
                __builder.AddAttribute(314, "role", TRole("cell"));
                __builder.OpenElement(315, "div");
                __builder.AddAttribute(316, "class", "dsg-loading");
                __builder.OpenComponent<DsStateLoading>(317);
                __builder.AddComponentParameter(318, "Label", (string)(Loading.Title));
                __builder.AddComponentParameter(319, "Note", (string)(Loading.Note));
                __builder.AddComponentParameter(320, "Lines", 1);
                __builder.CloseComponent();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            else if (Failure != null)
            {
                __builder.OpenElement(321, "div");
                __builder.AddAttribute(322, "class", "dsg-pass");
                __builder.AddAttribute(323, "role", TRole("row"));
                __builder.OpenElement(324, "div");
                __builder.AddAttribute(325, "class", "dsg-pass");
                __builder.AddAttribute(326, "role", TRole("cell"));
                __builder.OpenElement(327, "div");
                __builder.AddAttribute(328, "class", "dsg-failed");
                __builder.AddContent(329, Failure);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            else if (Shown.Count == 0)
            {
                // The list counts as emptied by filters when any filter key is active, the query
                // has non-blank text, a tile key is set while Tiles has no picked tile (or Tiles
                // is null), or scope picks exist. In that case the title reads "Nothing matches"
                // instead of EmptyTitle.
                bool __byFilter = ActiveFilterKeys.Count > 0 || !string.IsNullOrWhiteSpace(_query) || (_tile.Length > 0 && Tiles?.Picked == null) || _scopePicks.Count > 0;
                __builder.OpenElement(330, "div");
                __builder.AddAttribute(331, "class", "dsg-pass");
                __builder.AddAttribute(332, "role", TRole("row"));
                __builder.OpenElement(333, "div");
                __builder.AddAttribute(334, "class", "dsg-pass");
                __builder.AddAttribute(335, "role", TRole("cell"));
                __builder.OpenElement(336, "div");
                __builder.AddAttribute(337, "class", "dsg-empty");
                __builder.OpenElement(338, "span");
                __builder.AddAttribute(339, "class", "dsg-et");
                __builder.AddContent(340, __byFilter ? "Nothing matches" : EmptyTitle);
                __builder.CloseElement();
                // With filters and loaded rows, the clue offers the full count: One "order" and 12
                // rows give "No order matches what is applied above. Clear it to see all "
                // followed by Count(12). With no rows it refers to the whole list, and without
                // filters it uses EmptyNote; a null or empty clue draws no span.
                string emptyClue = __byFilter ? Rows.Count > 0 ? $"No {One} matches what is applied above. Clear it to see all {Count(Rows.Count)}." : "No " + One + " matches what is applied above. Clear it to see the whole list." : EmptyNote;
                if (!string.IsNullOrEmpty(emptyClue))
                {
                    __builder.OpenElement(341, "span");
                    __builder.AddAttribute(342, "class", "dsg-ek");
                    __builder.AddContent(343, emptyClue);
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            else if (!string.IsNullOrEmpty(_group))
            {
                // Grouped body. FieldFor(_group) supplies the label shown in each group header; a
                // bucket is open unless its key is in _collapsed, and ToggleBucket switches that
                // key.
                var groupBy = FieldFor(_group);
                foreach (var bucket in Buckets())
                {
                    bool open = !_collapsed.Contains(bucket.Key);
                    // GroupCount returns a pair: Item1 is the number shown in the header, and a
                    // false Item2 adds the "on this page" tag beside it.
                    var shownCount = GroupCount(bucket);
                    __builder.OpenElement(344, "div");
                    __builder.AddAttribute(345, "class", "dsg-pass");
                    __builder.AddAttribute(346, "role", TRole("row"));
                    __builder.OpenElement(347, "div");
                    __builder.AddAttribute(348, "class", "dsg-pass");
                    __builder.AddAttribute(349, "role", TRole("cell"));
                    // Group headers are single cells spanning ColumnSpan columns, so the header
                    // button runs the full width of the row.
                    __builder.AddAttribute(350, "aria-colspan", (object)ColumnSpan);
                    __builder.OpenElement(351, "button");
                    __builder.AddAttribute(352, "class", "dsg-gh");
                    __builder.AddAttribute(353, "type", "button");
                    __builder.AddAttribute(354, "aria-expanded", open.ToString().ToLowerInvariant());
                    __builder.AddAttribute(355, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleBucket(bucket.Key)));
                    __builder.OpenElement(356, "span");
                    __builder.AddAttribute(357, "class", "dsg-gd");
                    __builder.AddAttribute(358, "aria-hidden", "true");
                    __builder.AddContent(359, open ? "▾" : "▸");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(360, "\r\n                    ");
                    __builder.OpenElement(361, "span");
                    __builder.AddAttribute(362, "class", "dsg-gt");
                    __builder.AddContent(363, groupBy.Label);
                    __builder.AddContent(364, ": ");
                    __builder.AddContent(365, bucket.Key);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(366, "\r\n                    ");
                    __builder.OpenElement(367, "span");
                    __builder.AddAttribute(368, "class", "dsg-count");
                    __builder.AddContent(369, shownCount.Item1);
                    __builder.CloseElement();
                    if (!shownCount.Item2)
                        __builder.AddMarkupContent(370, "<span class=\"dsg-gscope\">on this page</span>");
                    // GroupNote is optional; it receives the grouping key, the bucket key and all
                    // rows of the bucket. A null result draws nothing, Plain drops the ▲ marker,
                    // and a null Title falls back to the note's Text for the tooltip.
                    var groupNote = GroupNote?.Invoke(_group, bucket.Key, bucket.All);
                    if (groupNote != null)
                    {
                        __builder.OpenElement(371, "span");
                        __builder.AddAttribute(372, "class", "dsg-gnote");
                        __builder.AddAttribute(373, "data-plain", (groupNote.Plain) ? "1" : (string)null);
                        __builder.AddAttribute(374, "title", groupNote.Title ?? groupNote.Text);
                        if (!groupNote.Plain)
                            __builder.AddMarkupContent(375, "<span aria-hidden=\"true\">▲</span>");
                        __builder.OpenElement(376, "span");
                        __builder.AddAttribute(377, "class", "dsg-gnote-t");
                        __builder.AddContent(378, groupNote.Text);
                        __builder.CloseElement();
                        __builder.CloseElement();
                    }
                    // Group totals need at least one total column, and they are drawn only when
                    // Item2 is false or OnPage has no delegate; a true Item2 together with an
                    // OnPage delegate leaves them out.
                    if (GroupTotalColumns.Count > 0)
                    {
                        if (!shownCount.Item2 || !OnPage.HasDelegate)
                        {
                            __builder.OpenElement(379, "span");
                            __builder.AddAttribute(380, "class", "dsg-gsum");
                            __builder.AddContent(381, GroupTotals(bucket.All));
                            __builder.CloseElement();
                        }
                    }
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                    if (open)
                    {
                        // Second-level grouping applies only inside open buckets and when
                        // Group2Field is set.
                        var groupBy2 = Group2Field;
                        if (groupBy2 != null)
                        {
                            // Sub-groups are built twice: once from all rows of the bucket, keyed
                            // ordinally, and once from the drawn rows only. Each header's count
                            // and totals come from the full sub-group when one is found, otherwise
                            // from the drawn rows. Example: ten "North" rows in bucket.All with
                            // three drawn shows a count of 10 but renders three rows.
                            var completeGroups = BucketsOf(bucket.All, groupBy2).ToDictionary(b => b.Key, b => b.Value, StringComparer.Ordinal);
                            foreach (var two in BucketsOf(bucket.Drawn, groupBy2))
                            {
                                string subKey = bucket.Key + '\u0001' + two.Key;
                                bool open2 = !_collapsed.Contains(subKey);
                                var complete = completeGroups.TryGetValue(two.Key, out var doneGroup) ? doneGroup : two.Value;
                                __builder.OpenElement(382, "div");
                                __builder.AddAttribute(383, "class", "dsg-pass");
                                __builder.AddAttribute(384, "role", TRole("row"));
                                __builder.OpenElement(385, "div");
                                __builder.AddAttribute(386, "class", "dsg-pass");
                                __builder.AddAttribute(387, "role", TRole("cell"));
                                __builder.AddAttribute(388, "aria-colspan", (object)ColumnSpan);
                                __builder.OpenElement(389, "button");
                                __builder.AddAttribute(390, "class", "dsg-gh");
                                __builder.AddAttribute(391, "data-lvl", "2");
                                __builder.AddAttribute(392, "type", "button");
                                __builder.AddAttribute(393, "aria-expanded", open2.ToString().ToLowerInvariant());
                                __builder.AddAttribute(394, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleBucket(subKey)));
                                __builder.OpenElement(395, "span");
                                __builder.AddAttribute(396, "class", "dsg-gd");
                                __builder.AddAttribute(397, "aria-hidden", "true");
                                __builder.AddContent(398, open2 ? "▾" : "▸");
                                __builder.CloseElement();
                                __builder.AddMarkupContent(399, "\r\n                            ");
                                __builder.OpenElement(400, "span");
                                __builder.AddAttribute(401, "class", "dsg-gt");
                                __builder.AddContent(402, groupBy2.Label);
                                __builder.AddContent(403, ": ");
                                __builder.AddContent(404, two.Key);
                                __builder.CloseElement();
                                __builder.AddMarkupContent(405, "\r\n                            ");
                                __builder.OpenElement(406, "span");
                                __builder.AddAttribute(407, "class", "dsg-count");
                                __builder.AddContent(408, complete.Count);
                                __builder.CloseElement();
                                if (GroupTotalColumns.Count > 0)
                                {
                                    __builder.OpenElement(409, "span");
                                    __builder.AddAttribute(410, "class", "dsg-gsum");
                                    __builder.AddContent(411, GroupTotals(complete));
                                    __builder.CloseElement();
                                }
                                __builder.CloseElement();
                                __builder.CloseElement();
                                __builder.CloseElement();
                                if (open2)
                                {
                                    // Each row is added as a RenderFragment under one fixed
                                    // sequence number; RenderRow's false argument is passed the
                                    // same way at every call here.
                                    foreach (var row in two.Value) __builder.AddContent(412, RenderRow(row, false));
                                }
                            }
                            // continue skips the single-level row loop below, which would
                            // otherwise draw this bucket's rows a second time.
                            continue;
                        }
                    }
                    if (open)
                    {
                        foreach (var row in bucket.Drawn) __builder.AddContent(413, RenderRow(row, false));
                    }
                }
            }
            else if (LinesOn)
            {
                // Line mode renders WindowedLines through RenderLine instead of rows.
                foreach (var line in WindowedLines) __builder.AddContent(414, RenderLine(line));
            }
            else
            {
                // Flat body. When OutsideRow is set, GridRules.OutsideSplit receives each windowed
                // row's IsOutside flag and returns the index where a divider goes; -1, or any
                // index the loop never reaches, means no divider. Example: 8 rows, split 5,
                // OutsideShown null puts a divider showing 3 before the sixth row.
                var windowed = Windowed;
                int split = OutsideRow == null ? -1 : GridRules.OutsideSplit(windowed.Select(IsOutside).ToList());
                for (int i = 0; i < windowed.Count; i++)
                {
                    // The divider's second argument is true only when the split falls on the first
                    // row of page 1.
                    if (i == split) __builder.AddContent(415, OutsideDivider(OutsideShown ?? windowed.Count - split, split == 0 && CurrentPage == 1));
                    __builder.AddContent(416, RenderRow(windowed[i], false));
                }
            }

            // The load-more strip needs an OnMore delegate, a finished load without failure, and
            // at least one shown row. It shows a loading text while MoreLoading, a button calling
            // NearEndAsync while HasMore, and otherwise the end text; data-auto is set only in the
            // button state.
            if (OnMore.HasDelegate && Loading == null && Failure == null && Shown.Count > 0)
            {
                __builder.OpenElement(417, "div");
                __builder.AddAttribute(418, "class", "dsg-pass");
                __builder.AddAttribute(419, "role", TRole("row"));
                __builder.OpenElement(420, "div");
                __builder.AddAttribute(421, "class", "dsg-pass");
                __builder.AddAttribute(422, "role", TRole("cell"));
                __builder.AddAttribute(423, "aria-colspan", (object)ColumnSpan);
                __builder.OpenElement(424, "div");
                __builder.AddAttribute(425, "class", "dsg-more");
                __builder.AddAttribute(426, "data-auto", (HasMore && !MoreLoading) ? "1" : (string)null);
                __builder.AddAttribute(427, "aria-live", "polite");
                if (MoreLoading)
                {
                    __builder.OpenElement(428, "span");
                    __builder.AddAttribute(429, "class", "dsg-morel");
                    __builder.AddContent(430, MoreWords ?? "Loading more");
                    __builder.CloseElement();
                }
                else if (HasMore)
                {
                    __builder.OpenElement(431, "button");
                    __builder.AddAttribute(432, "type", "button");
                    __builder.AddAttribute(433, "class", "dsg-pbtn");
                    __builder.AddAttribute(434, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NearEndAsync));
                    __builder.AddContent(435, MoreWords ?? "Load more");
                    __builder.CloseElement();
                }
                else
                {
                    __builder.OpenElement(436, "span");
                    __builder.AddAttribute(437, "class", "dsg-moree");
                    __builder.AddContent(438, EndWords ?? "That is everything");
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            // Closes the body and then the table wrapper opened above.
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(439, "\r\n\r\n    ");

            // Footer. The state text reads "Counting..." during a load and "No count" after a
            // failure; otherwise it is FooterBits joined with " · ".
            __builder.OpenElement(440, "div");
            __builder.AddAttribute(441, "class", "dsg-foot");
            __builder.OpenElement(442, "span");
            __builder.AddAttribute(443, "class", "dsg-state");
            __builder.AddContent(444, Loading != null ? "Counting..." : Failure != null ? "No count" : string.Join(" · ", FooterBits()));
            __builder.CloseElement();
            // A failure replaces TotalNote with a fixed explanation; TotalNote shows only after a
            // load completes and when it has text.
            if (Failure != null)
                __builder.AddMarkupContent(445, "<span class=\"dsg-note\">The rows did not load, so this footer states nothing about them. Nothing in the table changed.</span>");
            else if (Loading == null && !string.IsNullOrEmpty(TotalNote))
            {
                __builder.OpenElement(446, "span");
                __builder.AddAttribute(447, "class", "dsg-note dsg-total");
                __builder.AddContent(448, TotalNote);
                __builder.CloseElement();
            }
            if (Failure == null && Loading == null && !string.IsNullOrEmpty(FootNote))
            {
                __builder.OpenElement(449, "span");
                __builder.AddAttribute(450, "class", "dsg-note");
                __builder.AddAttribute(451, "title", FootNote);
                __builder.AddContent(452, FootNote);
                __builder.CloseElement();
            }
            // The footer link repeats the hidden-columns state: Drawn 9 with 2 dropped gives the
            // tooltip "Showing 7 of 9.", and OpenColumnsTab opens the sheet on its columns tab.
            if (_dropped.Count > 0 && !Stacked)
            {
                __builder.OpenElement(453, "button");
                __builder.AddAttribute(454, "type", "button");
                __builder.AddAttribute(455, "class", "dsg-shlink dsg-fcols");
                __builder.AddAttribute(456, "title", "Showing " + (Drawn.Count - _dropped.Count) + " of " + (Drawn.Count) + ". Add the others from Filters, Columns.");
                __builder.AddAttribute(457, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenColumnsTab));
                __builder.AddContent(458, HiddenColumnsWords);
                __builder.CloseElement();
            }
            __builder.AddMarkupContent(459, "<span class=\"dsg-fsp\"></span>");
            // Figures is called with Shown only when it is set, nothing is loading or failed, and
            // rows are shown; an empty result draws no wrapper. Each figure passes its Tone as
            // data-t.
            if (Figures != null && Loading == null && Failure == null && Shown.Count > 0)
            {
                var figures = Figures(Shown);
                if (figures.Count > 0)
                {
                    __builder.OpenElement(460, "span");
                    __builder.AddAttribute(461, "class", "dsg-figs");
                    foreach (var f in figures)
                    {
                        __builder.OpenElement(462, "span");
                        __builder.AddAttribute(463, "class", "dsg-fig");
                        __builder.OpenElement(464, "span");
                        __builder.AddAttribute(465, "class", "dsg-figl");
                        __builder.AddContent(466, f.Label);
                        __builder.CloseElement();
                        __builder.OpenElement(467, "span");
                        __builder.AddAttribute(468, "class", "dsg-figv");
                        __builder.AddAttribute(469, "data-t", f.Tone);
                        __builder.AddContent(470, f.Value);
                        __builder.CloseElement();
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                }
            }
            // Aggregate figures over Shown appear whenever aggregate columns exist and the load
            // has finished without failure, even if no rows are shown.
            if (Loading == null && Failure == null && AggregateColumns.Count > 0)
            {
                __builder.OpenElement(471, "span");
                __builder.AddAttribute(472, "class", "dsg-sum");
                foreach (string figure in AllAggregateFigures(Shown))
                {
                    __builder.OpenElement(473, "span");
                    __builder.AddAttribute(474, "class", "dsg-sf");
                    __builder.AddContent(475, figure);
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            // The info button flips _noteOpen in an inline lambda; since it is wrapped as an
            // EventCallback the component re-renders, and the hint span further down appears or
            // disappears.
            if (Failure == null && Loading == null && !string.IsNullOrEmpty(Note))
            {
                __builder.OpenElement(476, "button");
                __builder.AddAttribute(477, "class", "dsg-i");
                __builder.AddAttribute(478, "type", "button");
                __builder.AddAttribute(479, "data-on", (_noteOpen) ? "1" : (string)null);
                __builder.AddAttribute(480, "title", _noteOpen ? "Hide what this list holds" : "What this list holds");
                __builder.AddAttribute(481, "aria-expanded", _noteOpen.ToString().ToLowerInvariant());
                __builder.AddAttribute(482, "aria-label", "What this list holds");
                __builder.AddAttribute(483, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _noteOpen = !_noteOpen));
                __builder.AddMarkupContent(484, "<svg viewBox=\"0 0 16 16\" aria-hidden=\"true\"><circle cx=\"8\" cy=\"8\" r=\"6.85\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.3\"></circle><circle cx=\"8\" cy=\"4.85\" r=\"1.05\" fill=\"currentColor\"></circle><rect x=\"7.25\" y=\"6.75\" width=\"1.5\" height=\"5.4\" rx=\"0.45\" fill=\"currentColor\"></rect></svg>");
                __builder.CloseElement();
            }
            // The pager appears only when not loading and there is more than one page. It reads
            // FirstOnPage–LastOnPage of EffectivePageTotal, for example 26–50 of 112; Previous is
            // disabled on page 1 and Next on the last page.
            if (Loading == null && PageCount > 1)
            {
                __builder.OpenElement(485, "span");
                __builder.AddAttribute(486, "class", "dsg-pager");
                __builder.OpenElement(487, "span");
                __builder.AddAttribute(488, "class", "dsg-pnum");
                __builder.AddContent(489, FirstOnPage);
                __builder.AddMarkupContent(490, "–");
                __builder.AddContent(491, LastOnPage);
                __builder.AddContent(492, " of ");
                __builder.AddContent(493, EffectivePageTotal);
                __builder.CloseElement();
                __builder.AddMarkupContent(494, "\r\n                ");
                __builder.OpenElement(495, "button");
                __builder.AddAttribute(496, "class", "dsg-pbtn");
                __builder.AddAttribute(497, "type", "button");
                __builder.AddAttribute(498, "disabled", CurrentPage <= 1);
                __builder.AddAttribute(499, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToPage(CurrentPage - 1)));
                __builder.AddContent(500, "Previous");
                __builder.CloseElement();
                __builder.AddMarkupContent(501, "\r\n                ");
                __builder.OpenElement(502, "button");
                __builder.AddAttribute(503, "class", "dsg-pbtn");
                __builder.AddAttribute(504, "type", "button");
                __builder.AddAttribute(505, "disabled", CurrentPage >= PageCount);
                __builder.AddAttribute(506, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToPage(CurrentPage + 1)));
                __builder.AddContent(507, "Next");
                __builder.CloseElement();
                __builder.CloseElement();
            }
            // The hint shows Note under the same conditions as its button, plus _noteOpen; it is
            // placed after the pager inside the footer.
            if (_noteOpen && Failure == null && Loading == null && !string.IsNullOrEmpty(Note))
            {
                __builder.OpenElement(508, "span");
                __builder.AddAttribute(509, "class", "dsg-hint");
                __builder.AddContent(510, Note);
                __builder.CloseElement();
            }
            __builder.CloseElement();
            // The filter sheet is drawn after the footer, still inside the root, and only while
            // _sheet is true.
            if (_sheet)
                RenderSheet(__builder);
            // Context menu, drawn while _menu holds a position. In ActionsOnly mode there are no
            // copy values and the items come from RowActions instead of RowMenu; a null callback
            // yields an empty list. canOpen is true when an Open item or any menu item will be
            // drawn.
            if (_menu is { } __menuAt)
            {
                var menuRow = __menuAt.Row;
                var menuColumn = FieldFor(__menuAt.ColKey);
                string mainValue = __menuAt.ActionsOnly ? null : MenuValue(menuColumn.Value(menuRow));
                string subValue = __menuAt.ActionsOnly ? null : MenuSubValue(__menuAt.ColKey, menuRow);
                IReadOnlyList<GridMenuItem> items = __menuAt.ActionsOnly ? RowActions?.Invoke(menuRow) ?? Array.Empty<GridMenuItem>() : RowMenu?.Invoke(menuRow) ?? Array.Empty<GridMenuItem>();
                bool canOpen = OnRowClick.HasDelegate || items.Count > 0;
                __builder.OpenElement(511, "div");
                __builder.AddAttribute(512, "class", "dsg-menu");
                __builder.AddAttribute(513, "role", "menu");
                // Coordinates are formatted with the invariant culture, so 12.5 stays "12.5px"
                // under cultures whose decimal separator is a comma.
                __builder.AddAttribute(514, "style", "left:" + __menuAt.X.ToString(CultureInfo.InvariantCulture) + "px;top:" + __menuAt.Y.ToString(CultureInfo.InvariantCulture) + "px");
                // Mousedown events inside the menu stop here and do not reach handlers on ancestor
                // elements.
                __builder.AddEventStopPropagationAttribute(515, "onmousedown", true);
                __builder.AddElementReferenceCapture(516, (__value) => { _menuElement = __value; });
                if (OnRowClick.HasDelegate)
                {
                    // The Open item shows the row's value in the first drawn column as its
                    // caption; with no drawn columns openWith is null and the bold caption is left
                    // out.
                    string openWith = Drawn.Count > 0 ? MenuValue(Drawn[0].Value(menuRow)) : null;
                    __builder.OpenElement(517, "button");
                    __builder.AddAttribute(518, "type", "button");
                    __builder.AddAttribute(519, "class", "dsg-mi");
                    __builder.AddAttribute(520, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MenuRun(() => OnRowClick.InvokeAsync(menuRow))));
                    __builder.AddMarkupContent(521, "<span>Open</span>");
                    if (openWith != null)
                    {
                        __builder.OpenElement(522, "b");
                        __builder.AddContent(523, openWith);
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                }
                foreach (var item in items)
                {
                    __builder.OpenElement(524, "button");
                    __builder.AddAttribute(525, "type", "button");
                    __builder.AddAttribute(526, "class", "dsg-mi");
                    // Items with Off text are disabled and show that text as their tooltip; the
                    // click handler checks Off again, so such an item never runs even if a click
                    // arrives.
                    __builder.AddAttribute(527, "disabled", item.Off != null);
                    __builder.AddAttribute(528, "title", item.Off ?? item.Label);
                    __builder.AddAttribute(529, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { if (item.Off == null) MenuRun(item.Run); }));
                    __builder.OpenElement(530, "span");
                    __builder.AddAttribute(531, "class", "dsg-mil");
                    __builder.AddContent(532, item.Label);
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                // A separator is added only when something sits above it (an Open item or a menu
                // item) and at least one copy item follows.
                if (canOpen && (mainValue != null || subValue != null))
                    __builder.AddMarkupContent(533, "<span class=\"dsg-msep\"></span>");
                // The copy item names the column in lower case and shows the value that MenuCopy
                // will copy.
                if (mainValue != null)
                {
                    __builder.OpenElement(534, "button");
                    __builder.AddAttribute(535, "type", "button");
                    __builder.AddAttribute(536, "class", "dsg-mi");
                    __builder.AddAttribute(537, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MenuCopy(mainValue)));
                    __builder.OpenElement(538, "span");
                    __builder.AddContent(539, "Copy ");
                    __builder.AddContent(540, menuColumn.Label.ToLowerInvariant());
                    __builder.CloseElement();
                    __builder.OpenElement(541, "b");
                    __builder.AddContent(542, mainValue);
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                if (subValue != null)
                {
                    __builder.OpenElement(543, "button");
                    __builder.AddAttribute(544, "type", "button");
                    __builder.AddAttribute(545, "class", "dsg-mi");
                    __builder.AddAttribute(546, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MenuCopy(subValue)));
                    __builder.AddMarkupContent(547, "<span>Copy</span>");
                    __builder.OpenElement(548, "b");
                    __builder.AddContent(549, subValue);
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                // "Show only" is offered for Text and Band columns that have a value, and passes
                // that value to MenuShowOnly for this column.
                if (mainValue != null && (menuColumn.Kind == GridFilterKind.Text || menuColumn.Kind == GridFilterKind.Band))
                {
                    __builder.AddMarkupContent(550, "<span class=\"dsg-msep\"></span>\r\n                ");
                    __builder.OpenElement(551, "button");
                    __builder.AddAttribute(552, "type", "button");
                    __builder.AddAttribute(553, "class", "dsg-mi");
                    __builder.AddAttribute(554, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MenuShowOnly(menuColumn.Key, mainValue)));
                    __builder.AddMarkupContent(555, "<span>Show only</span>");
                    __builder.OpenElement(556, "b");
                    __builder.AddContent(557, mainValue);
                    __builder.CloseElement();
                    __builder.CloseElement();
                }

                // Grouping is offered for columns listed in GroupFields, outside ActionsOnly mode.
                // When the list is already grouped by this column, the item reads "Stop grouping
                // by" instead; MenuGroup receives the key in both cases.
                if (!__menuAt.ActionsOnly && GroupFields.Any(f => f.Key == menuColumn.Key))
                {
                    __builder.OpenElement(558, "button");
                    __builder.AddAttribute(559, "type", "button");
                    __builder.AddAttribute(560, "class", "dsg-mi");
                    __builder.AddAttribute(561, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MenuGroup(menuColumn.Key)));
                    __builder.AddContent(562, _group == menuColumn.Key ? "Stop grouping by " + Noun(menuColumn) : "Group by " + Noun(menuColumn));
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
    }
}
