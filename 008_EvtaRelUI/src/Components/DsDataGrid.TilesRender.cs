/*
 * Draws the grid's tile navigator and its toolbar into a Blazor render tree. RenderStrip splits
 * the tiles into seatable ones and an overflow with GridToolbarRules, asks FitFor which seatable
 * tiles the bar can hold, and sends the rest to a More popover. Beside it sits a tools area of
 * toggles, scope selects, extras, a note and lifecycle toggles. RenderSegments draws the tiles as
 * a segmented button group or, when GridToolbarRules refuses, as one select; RenderToggles draws
 * the bar toggles on their own. Renders record the tile signature in _tilesDrawn, and clicks route
 * to PickTile, PickScope, ToggleMore or a caller's callback.
 */
using Raldalio;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Components;

// The navigator, in both of its shapes: the pill strip with a More stem (RenderStrip), and the segmented
// group that falls back to a labelled select (RenderSegments).
public partial class DsDataGrid<TRow>
{
    // The More popover grows a find box once it holds this many tiles.
    private const int FindAt = 12;

    /// <summary>
    /// Draws nothing at all when there is no tile list and the tools area would be empty. With
    /// tiles but no tools only the navigator half appears, with tools but no tiles only the tools
    /// half, both inside the one strip div.
    /// </summary>
    private void RenderStrip(RenderTreeBuilder __builder)
    {
        var tiles = TileList;
        var scope = ScopeFields;
        // Null toggle and lifecycle lists become empty arrays, so the Count checks below need no
        // null tests.
        var toggles = BarToggles ?? Array.Empty<GridToggle>();
        var lifecycle = BarLifecycle ?? Array.Empty<GridToggle>();
        // True when any tools part has content; it gates both the early return and the tools div
        // drawn at the end.
        bool roomful = toggles.Count > 0 || scope.Count > 0 || BarExtras != null || !string.IsNullOrEmpty(BarNote) || lifecycle.Count > 0;
        if (tiles == null && !roomful) return;

        // Records which tile list this render drew from; with no tiles the empty string is stored
        // instead of a computed signature.
        _tilesDrawn = tiles == null ? string.Empty : TilesSignature(tiles);

        IReadOnlyList<GridTile> seatable = Array.Empty<GridTile>();
        IReadOnlyList<GridTile> more = Array.Empty<GridTile>();
        // Split divides the tiles into those that may sit on the bar and the overflow, given the
        // cap from Tiles and Toolbar, the current tile and Tiles.Rank; Tiles is dereferenced here
        // only when a tile list exists.
        if (tiles != null)
        {
            (seatable, more) = GridToolbarRules.Split(tiles, GridToolbarRules.Max(Tiles, Toolbar), _tile, Tiles!.Rank);
        }
        // Actions listed in the popover below its tiles; empty when Tiles is null.
        var moreActions = Tiles?.MoreActions ?? Array.Empty<GridTileAction>();
        // Counts only the split overflow and the actions, not seatable tiles the fit later leaves
        // off; it goes into the shape passed to FitFor, while showsMore below decides whether the
        // stem is drawn.
        var hasMore = GridToolbarRules.ShowsMore(more.Count, moreActions.Count);
        var picked = -1;
        // Index of the current tile among the seatable ones, or -1 when it sits in the overflow or
        // no tile matches.
        for (int i = 0; i < seatable.Count; i++) if (seatable[i].Value == _tile) { picked = i; break; }

        // The shape (seat count, picked index, whether a More stem is needed) is kept in
        // _stripShape, and the fit FitFor returns for it is kept in _stripDrawn as well as used
        // here.
        _stripShape = (seatable.Count, picked, hasMore);
        // Seats are indices into seatable. Example: five seatable tiles and a fit with seats 0, 1
        // and 2 put the first three on the bar; with no fit every seatable tile goes on the bar.
        var fit = _stripDrawn = FitFor(_stripShape);
        var bar = fit is { } f
            ? f.Seats.Select(i => seatable[i]).ToList()
            : seatable;

        // Seatable tiles the fit left off, then the overflow: together they fill the More popover.
        var emptied = new List<GridTile>();
        // A seatable tile goes to the popover when the bar holds no equal tile; when fit is null
        // the bar is seatable itself and this adds nothing.
        emptied.AddRange(seatable.Where(t => !bar.Contains(t)));
        // Overflow tiles follow the left-off ones. Example: two left-off tiles plus ten overflow
        // tiles make twelve, which reaches FindAt and turns on the find box.
        emptied.AddRange(more);

        __builder.OpenElement(563, "div");
        __builder.AddAttribute(564, "class", "dks dsg-strip");
        // The attribute is written only when the fit reports Spans; a null value leaves it off the
        // element.
        __builder.AddAttribute(565, "data-span", fit?.Spans == true ? "1" : null);
        // Marked bare whenever the grid is not IsFull.
        __builder.AddAttribute(566, "data-bare", IsFull ? null : "1");
        if (tiles != null)
        {
            // The current tile when it ended up in the popover, whether left off by the fit or
            // split into the overflow; null when it is on the bar.
            var pickedEmptied = emptied.FirstOrDefault(t => t.Value == _tile);
            // Recomputed from emptied, so a stem appears when the fit pushed tiles off even though
            // the split overflow alone was empty.
            bool showsMore = GridToolbarRules.ShowsMore(emptied.Count, moreActions.Count);
            bool finding = emptied.Count >= FindAt;
            // The query filters only while the find box shows; below FindAt tiles any text left in
            // _moreFind is ignored and every popover tile is listed.
            var filtered = finding ? GridToolbarRules.Find(emptied, _moreFind) : emptied;
            // Looks only in the split overflow, not among seatable tiles the fit left off.
            var morePicked = more.FirstOrDefault(t => t.Value == _tile);
            // The picked overflow tile's label, or a More label counted over all tiles and
            // actions; it is used only by the measuring copy, and no part of it depends on the fit
            // result.
            var moreLabel = morePicked != null
                ? $"{morePicked.Label} ▾"
                : GridToolbarRules.MoreLabel(seatable.Count + more.Count, moreActions.Count) + " ▾";

            // A hidden copy of the seatable tiles and the More stem, measured to find how many fit.
            __builder.OpenElement(567, "div");
            // The copy mirrors the classes and nesting of the visible tab buttons and is hidden
            // from assistive technology.
            __builder.AddAttribute(568, "class", "dsg-smeasure");
            __builder.AddAttribute(569, "aria-hidden", "true");
            // Every seatable tile is copied, not just those on the bar.
            foreach (var t in seatable)
            {
                __builder.OpenElement(570, "span");
                __builder.AddAttribute(571, "class", "dks-tab");
                __builder.OpenElement(572, "span");
                __builder.AddAttribute(573, "class", "dks-n");
                __builder.AddContent(574, t.Count.ToString("N0"));
                __builder.CloseElement();
                __builder.OpenElement(575, "span");
                __builder.AddAttribute(576, "class", "dks-l");
                // The wrapper repeats the label text in data-l as well as holding it in its inner
                // span.
                __builder.AddAttribute(577, "data-l", t.Label);
                __builder.OpenElement(578, "span");
                __builder.AddContent(579, t.Label);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            // The measured stem carries a count only when the picked tile is in the overflow,
            // matching moreLabel.
            __builder.OpenElement(580, "span");
            __builder.AddAttribute(581, "class", "dks-tab");
            if (morePicked != null)
            {
                __builder.OpenElement(582, "span");
                __builder.AddAttribute(583, "class", "dks-n");
                __builder.AddContent(584, morePicked.Count.ToString("N0"));
                __builder.CloseElement();
            }
            __builder.OpenElement(585, "span");
            __builder.AddAttribute(586, "class", "dks-l");
            __builder.AddAttribute(587, "data-l", moreLabel);
            __builder.OpenElement(588, "span");
            __builder.AddContent(589, moreLabel);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(590, "\r\n        ");

            // Holds the visible tile row and, after it, the More stem and popover.
            __builder.OpenElement(591, "div");
            __builder.AddAttribute(592, "class", "dsg-stiles");
            __builder.OpenElement(593, "div");
            __builder.AddAttribute(594, "class", "dks-row");
            __builder.AddAttribute(595, "role", "group");
            __builder.AddAttribute(596, "aria-label", TileGroupLabel);
            // Only the tiles the fit seated are drawn as buttons here.
            foreach (var tile in bar)
            {
                var tzn = tile;
                // Marks the button whose value equals the current tile; bar buttons write "0"
                // rather than dropping the attribute.
                bool onn = _tile == tile.Value;
                __builder.OpenElement(597, "button");
                __builder.AddAttribute(598, "type", "button");
                __builder.AddAttribute(599, "class", "dks-tab");
                __builder.AddAttribute(600, "data-on", onn ? "1" : "0");
                __builder.AddAttribute(601, "aria-pressed", onn ? "true" : "false");
                // A tile with no Sub gets no title attribute.
                __builder.AddAttribute(602, "title", tile.Sub);
                // The spoken name comes from TileName, which adds the count and any Sub to the
                // label.
                __builder.AddAttribute(603, "aria-label", TileName(tile));
                __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(604, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)this, () => PickTile(tzn.Value)));
                __builder.OpenElement(605, "span");
                __builder.AddAttribute(606, "class", "dks-n");
                // Attention tiles get the accent tone on their count; others get no tone
                // attribute.
                __builder.AddAttribute(607, "data-tone", tile.Attention ? "accent" : null);
                // Counts use the N0 format, so 1234 reads "1,234" under an English culture.
                __builder.AddContent(608, tile.Count.ToString("N0"));
                __builder.CloseElement();
                __builder.AddMarkupContent(609, "\r\n                        ");
                __builder.OpenElement(610, "span");
                __builder.AddAttribute(611, "class", "dks-l");
                __builder.AddAttribute(612, "data-l", tile.Label);
                __builder.OpenElement(613, "span");
                __builder.AddContent(614, tile.Label);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();

            // The stem and its popover are drawn only when there are popover tiles or actions.
            if (showsMore)
            {
                // The picked tile, when it sits in the popover, shows its own label and count on the stem.
                __builder.OpenElement(615, "span");
                __builder.AddAttribute(616, "class", "dsg-smore");
                __builder.OpenElement(617, "button");
                __builder.AddAttribute(618, "type", "button");
                __builder.AddAttribute(619, "class", "dks-tab");
                // The stem shows as on when the current tile is in the popover, so the selection
                // stays marked while hidden from the bar.
                __builder.AddAttribute(620, "data-on", pickedEmptied == null ? "0" : "1");
                // Writes "true" or "false" by lowercasing the bool's text.
                __builder.AddAttribute(621, "aria-expanded", _moreOpen.ToString().ToLowerInvariant());
                __builder.AddAttribute(622, "title", pickedEmptied?.Sub);
                __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(623, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)this, () => ToggleMore()));
                // The stem element is captured into _moreButton on each render.
                __builder.AddElementReferenceCapture(624, (__value) => {
_moreButton = __value;
                });
                // With the current tile in the popover, the stem shows that tile's count and label
                // in place of the More label.
                if (pickedEmptied != null)
                {
                    var pk = pickedEmptied;
                    __builder.OpenElement(625, "span");
                    __builder.AddAttribute(626, "class", "dks-n");
                    __builder.AddAttribute(627, "data-tone", pk.Attention ? "accent" : null);
                    __builder.AddContent(628, pk.Count.ToString("N0"));
                    __builder.CloseElement();
                    __builder.AddMarkupContent(629, "\r\n                            ");
                    __builder.OpenElement(630, "span");
                    __builder.AddAttribute(631, "class", "dks-l");
                    // data-l carries the same text as the visible label, arrow included.
                    __builder.AddAttribute(632, "data-l", pk.Label + " ▾");
                    __builder.OpenElement(633, "span");
                    __builder.AddContent(634, pk.Label);
                    __builder.AddMarkupContent(635, " ▾");
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                else
                {
                    // Counts only the popover tiles and actions, so it can differ from the
                    // measuring copy's label, which counts every tile.
                    var label = GridToolbarRules.MoreLabel(emptied.Count, moreActions.Count) + " ▾";
                    __builder.OpenElement(636, "span");
                    __builder.AddAttribute(637, "class", "dks-l");
                    __builder.AddAttribute(638, "data-l", label);
                    __builder.OpenElement(639, "span");
                    __builder.AddContent(640, label);
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                __builder.CloseElement();

                // The popover body exists only while _moreOpen is set.
                if (_moreOpen)
                {
                    __builder.OpenElement(641, "div");
                    __builder.AddAttribute(642, "class", "dsg-tpop");
                    __builder.AddAttribute(643, "role", "group");
                    __builder.AddAttribute(644, "aria-label", "More");
                    // The popover element is captured into _morePop each time it is drawn.
                    __builder.AddElementReferenceCapture(645, (__value) => {
_morePop = __value;
                    });
                    if (finding)
                    {
                        __builder.OpenElement(646, "label");
                        __builder.AddAttribute(647, "class", "dsg-tfind");
                        __builder.OpenComponent<DsStrokeIcon>(648);
                        __builder.AddComponentParameter(649, "Kind", (object)"search");
                        __builder.AddComponentParameter(650, "Size", (object)"14px");
                        __builder.CloseComponent();
                        __builder.AddMarkupContent(651, "\r\n                                    ");
                        __builder.OpenElement(652, "input");
                        __builder.AddAttribute(653, "type", "search");
                        // Placeholder and accessible name are built from Tiles.Noun.
                        __builder.AddAttribute(654, "placeholder", ("Find " + Tiles.Noun));
                        __builder.AddAttribute(655, "aria-label", ("Find " + Tiles.Noun));
                        __builder.AddAttribute(656, "value", _moreFind);
                        // Each keystroke stores the text in _moreFind, a null value becoming
                        // empty, and the next render refilters the list.
                        __builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(657, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, (Microsoft.AspNetCore.Components.ChangeEventArgs e) => _moreFind = e.Value?.ToString() ?? string.Empty));
                        __builder.CloseElement();
                        __builder.CloseElement();
                    }
                    // Rows come from the filtered list, which is all of emptied when the find box
                    // is off.
                    foreach (var tile in filtered)
                    {
                        var tzn = tile;
                        __builder.OpenElement(658, "button");
                        __builder.AddAttribute(659, "type", "button");
                        __builder.AddAttribute(660, "class", "dsg-trow");
                        // Unlike the bar buttons, unpicked rows drop data-on instead of writing
                        // "0".
                        __builder.AddAttribute(661, "data-on", _tile == tile.Value ? "1" : null);
                        __builder.AddAttribute(662, "data-empty", tile.Empty ? "1" : null);
                        __builder.AddAttribute(663, "data-tone", tile.Attention ? "accent" : null);
                        __builder.AddAttribute(664, "aria-pressed", (_tile == tile.Value).ToString().ToLowerInvariant());
                        __builder.AddAttribute(665, "title", tile.Sub);
                        // The row calls PickTile; this handler does not close the popover itself.
                        __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(666, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)this, () => PickTile(tzn.Value)));
                        __builder.OpenElement(667, "span");
                        __builder.AddContent(668, tile.Label);
                        __builder.CloseElement();
                        __builder.OpenElement(669, "span");
                        __builder.AddAttribute(670, "class", "dsg-trn");
                        // The row count is added as a raw number without the N0 grouping the bar
                        // uses.
                        __builder.AddContent(671, tile.Count);
                        __builder.CloseElement();
                        __builder.CloseElement();
                    }
                    // Shown only when the find box is on and the query leaves no tile; it quotes
                    // the query trimmed.
                    if (finding && filtered.Count == 0)
                    {
                        __builder.OpenElement(672, "span");
                        __builder.AddAttribute(673, "class", "dsg-tnone");
                        __builder.AddMarkupContent(674, "Nothing matches “");
                        __builder.AddContent(675, _moreFind.Trim());
                        __builder.AddMarkupContent(676, "”");
                        __builder.CloseElement();
                    }
                    if (moreActions.Count > 0)
                    {
                        // The rule depends on emptied, not filtered, so it still appears when a
                        // query hides every tile.
                        if (emptied.Count > 0)
                        {
                            __builder.AddMarkupContent(677, "<hr class=\"dsg-trule\">");
                        }

                        foreach (var action in moreActions)
                        {
                            var actzn = action;
                            __builder.OpenElement(678, "button");
                            __builder.AddAttribute(679, "type", "button");
                            __builder.AddAttribute(680, "class", "dsg-trow dsg-tact");
                            __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(681, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)this, () =>
                            {
                                // The popover closes before the action's own callback runs.
                                _moreOpen = false;
                                actzn.OnClick();
                            }));
                            __builder.AddContent(682, action.Label);
                            __builder.CloseElement();
                        }
                    }
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }

        // The tools area follows the navigator inside the same strip div.
        if (roomful)
        {
            __builder.OpenElement(683, "div");
            __builder.AddAttribute(684, "class", "dks-end dsg-stools");
            if (toggles.Count > 0)
            {
                __builder.OpenElement(685, "div");
                __builder.AddAttribute(686, "class", "dks-row");
                foreach (var tg in toggles)
                {
                    __builder.OpenElement(687, "button");
                    __builder.AddAttribute(688, "type", "button");
                    __builder.AddAttribute(689, "class", "dks-tab");
                    __builder.AddAttribute(690, "data-on", tg.On ? "1" : "0");
                    __builder.AddAttribute(691, "aria-pressed", tg.On ? "true" : "false");
                    __builder.AddAttribute(692, "title", tg.Title);
                    // The toggle's own OnToggle callback is wired directly as the click handler.
                    __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(693, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)this, tg.OnToggle));
                    {
                        var __count = tg.Count;
                        // A toggle shows a count only when it has one.
                        if (__count is { } __countValue)
                        {
                            __builder.OpenElement(694, "span");
                            __builder.AddAttribute(695, "class", "dks-n");
                            __builder.AddContent(696, __countValue.ToString("N0"));
                            __builder.CloseElement();
                        }
                    }
                    __builder.OpenElement(697, "span");
                    __builder.AddAttribute(698, "class", "dks-l");
                    __builder.AddAttribute(699, "data-l", tg.Label);
                    __builder.OpenElement(700, "span");
                    __builder.AddContent(701, tg.Label);
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                // A separator follows the toggles only when scope selects or extras come next; the
                // lifecycle group adds its own.
                if (scope.Count > 0 || BarExtras != null)
                {
                    __builder.AddMarkupContent(702, "<span class=\"dks-sep\" aria-hidden=\"true\"></span>");
                }
            }

            // Each scope field as a labelled select: "All" first, then every value.
            foreach (var field in scope)
            {
                var fd = field;
                __builder.OpenElement(703, "label");
                __builder.AddAttribute(704, "class", "dsg-psel");
                __builder.AddContent(705, fd.Label);
                __builder.AddMarkupContent(706, "\r\n                    ");
                __builder.OpenElement(707, "select");
                // The current pick is looked up by the field's Key; a field with no pick shows the
                // empty value, which selects the "All" option.
                __builder.AddAttribute(708, "value", (_scopePicks.GetValueOrDefault(fd.Key) ?? string.Empty));
                __builder.AddAttribute(709, "aria-label", fd.Label);
                // Choosing "All" passes the empty string to PickScope.
                __builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(710, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, (Microsoft.AspNetCore.Components.ChangeEventArgs e) => PickScope(fd.Key, e.Value?.ToString() ?? string.Empty)));
                __builder.OpenElement(711, "option");
                __builder.AddAttribute(712, "value");
                // A field's AllLabel replaces "All" when it has one.
                __builder.AddContent(713, fd.AllLabel ?? "All");
                __builder.CloseElement();
                // Options after "All" come from ValuesOf for this field, each used as both value
                // and text.
                foreach (var v in ValuesOf(fd))
                {
                    __builder.OpenElement(714, "option");
                    __builder.AddAttribute(715, "value", v);
                    __builder.AddContent(716, v);
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.CloseElement();
            }
            if (BarExtras != null)
            {
                __builder.OpenElement(717, "span");
                __builder.AddAttribute(718, "class", "dsg-px");
                // Caller-supplied content is placed inside its own span.
                __builder.AddContent(719, BarExtras);
                __builder.CloseElement();
            }
            if (!string.IsNullOrEmpty(BarNote))
            {
                __builder.OpenElement(720, "span");
                __builder.AddAttribute(721, "class", "dsg-pnote");
                __builder.AddContent(722, BarNote);
                __builder.CloseElement();
            }
            if (lifecycle.Count > 0)
            {
                // A separator precedes the lifecycle group only when some other tools part was
                // drawn before it.
                if (toggles.Count > 0 || scope.Count > 0 || BarExtras != null || !string.IsNullOrEmpty(BarNote))
                {
                    __builder.AddMarkupContent(723, "<span class=\"dks-sep\" aria-hidden=\"true\"></span>");
                }
                __builder.OpenElement(724, "div");
                __builder.AddAttribute(725, "class", "dks-row");
                __builder.AddAttribute(726, "role", "group");
                __builder.AddAttribute(727, "aria-label", "Current or ended");
                foreach (var lx in lifecycle)
                {
                    __builder.OpenElement(728, "button");
                    __builder.AddAttribute(729, "type", "button");
                    __builder.AddAttribute(730, "class", "dks-tab");
                    __builder.AddAttribute(731, "data-on", lx.On ? "1" : "0");
                    __builder.AddAttribute(732, "aria-pressed", lx.On ? "true" : "false");
                    __builder.AddAttribute(733, "title", lx.Title);
                    // Like the toggles, each lifecycle button runs its own OnToggle and shows a
                    // count only when it has one.
                    __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(734, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)this, lx.OnToggle));
                    {
                        var __count = lx.Count;
                        if (__count is { } __countValue)
                        {
                            __builder.OpenElement(735, "span");
                            __builder.AddAttribute(736, "class", "dks-n");
                            __builder.AddContent(737, __countValue.ToString("N0"));
                            __builder.CloseElement();
                        }
                    }
                    __builder.OpenElement(738, "span");
                    __builder.AddAttribute(739, "class", "dks-l");
                    __builder.AddAttribute(740, "data-l", lx.Label);
                    __builder.OpenElement(741, "span");
                    __builder.AddContent(742, lx.Label);
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }

        __builder.CloseElement();
    }

    /// <summary>
    /// Builds the spoken name, e.g. label "Open", count 1234 and Sub "due today" give "Open, 1234,
    /// due today"; with no Sub it is "Open, 1234". The count is not grouped.
    /// </summary>
    private static string TileName(GridTile t) => t.Sub is { } sub ? $"{t.Label}, {t.Count}, {sub}" : $"{t.Label}, {t.Count}";

    /// <summary>
    /// Draws the bar toggles alone as compact buttons, and nothing at all when the list is null or
    /// empty.
    /// </summary>
    private void RenderToggles(RenderTreeBuilder __builder)
    {
        var toggles = BarToggles;
        if (toggles == null || toggles.Count == 0) return;

        __builder.OpenElement(743, "span");
        __builder.AddAttribute(744, "class", "dsg-togs");
        foreach (var t in toggles)
        {
            __builder.OpenElement(745, "button");
            __builder.AddAttribute(746, "type", "button");
            __builder.AddAttribute(747, "class", "dsg-tog");
            __builder.AddAttribute(748, "title", t.Title);
            __builder.AddAttribute(749, "aria-pressed", t.On ? "true" : "false");
            __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(750, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)this, t.OnToggle));
            __builder.AddContent(751, t.Label);
            // The count follows the label only when the toggle has one, formatted with N0.
            if (t.Count is { } __count)
            {
                __builder.OpenElement(752, "span");
                __builder.AddAttribute(753, "class", "dsg-segn");
                __builder.AddContent(754, __count.ToString("N0"));
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        __builder.CloseElement();
    }

    /// <summary>
    /// Draws nothing when there is no tile list; otherwise it records the tile signature and draws
    /// either segments or a select.
    /// </summary>
    private void RenderSegments(RenderTreeBuilder __builder)
    {
        var tiles = TileList;
        if (tiles == null) return;

        _tilesDrawn = TilesSignature(tiles);

        // An empty tile earns no segment.
        var tl = tiles.Where(t => !t.Empty).ToList();
        // GridToolbarRules decides from Tiles and the count of non-empty tiles whether segments
        // are used.
        if (GridToolbarRules.Segmented(Tiles, tl.Count))
        {
            __builder.OpenElement(755, "span");
            __builder.AddAttribute(756, "class", "dsg-seg");
            __builder.AddAttribute(757, "role", "group");
            __builder.AddAttribute(758, "aria-label", TileGroupLabel);
            foreach (var tile in tl)
            {
                var tzn = tile;
                __builder.OpenElement(759, "button");
                __builder.AddAttribute(760, "type", "button");
                // Only the current tile's segment carries data-on.
                __builder.AddAttribute(761, "data-on", _tile == tile.Value ? "1" : null);
                __builder.AddAttribute(762, "data-tone", tile.Attention ? "accent" : null);
                __builder.AddAttribute(763, "aria-pressed", (_tile == tile.Value).ToString().ToLowerInvariant());
                // The spoken name is the label and raw count, e.g. "Open, 12", without any Sub.
                __builder.AddAttribute(764, "aria-label", (string)($"{tile.Label}, {tile.Count}"));
                __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(765, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>((object)this, () => PickTile(tzn.Value)));
                __builder.AddContent(766, tile.Label);
                __builder.OpenElement(767, "span");
                __builder.AddAttribute(768, "class", "dsg-segn");
                // The count is added as a raw number without N0 grouping.
                __builder.AddContent(769, tile.Count);
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        else
        {
            // Too many tiles to segment: a labelled select instead.
            __builder.OpenElement(770, "label");
            __builder.AddAttribute(771, "class", "dsg-psel");
            __builder.AddContent(772, TileGroupLabel);
            __builder.AddMarkupContent(773, "\r\n    ");
            __builder.OpenElement(774, "select");
            // The select shows the current tile through its value.
            __builder.AddAttribute(775, "value", _tile);
            __builder.AddAttribute(776, "aria-label", TileGroupLabel);
            // A change picks the chosen tile's value, a null value becoming the empty string.
            __builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(777, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, (Microsoft.AspNetCore.Components.ChangeEventArgs e) => PickTile(e.Value?.ToString() ?? string.Empty)));
            // Every tile, empty ones included, so the picked tile always has an option to show.
            foreach (var t in tiles)
            {
                __builder.OpenElement(778, "option");
                __builder.AddAttribute(779, "value", t.Value);
                // Each option reads as label and raw count, e.g. "Open · 12".
                __builder.AddContent(780, (string)($"{t.Label} · {t.Count}"));
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }
}
