/*
 * Builds the filter-and-arrange sheet as a Blazor render tree inside a dialog element. The sheet
 * has a header with a count sentence and a close button, a tab strip, and a body that hands off to
 * the arrange, columns or filter tab. An optional save strip and a footer follow. The filter tab
 * groups fields into sections matching a find term, and RenderFilterRow draws each field as an
 * accordion holding either a from/to range or a picker of values. Handlers change shared fields
 * such as _sheetTab, _filterFind, _openSec, _pickerQuery and _openAll, or call grid methods. Each
 * EventCallback created with this as receiver makes the component render again, so the sheet is
 * rebuilt from those fields.
 */
namespace EvtaRel.UI.Components;

using Microsoft.AspNetCore.Components.Web;

// The sheet offers Filter, Arrange and Columns as tabs, with a save strip
// for an edited view and a footer that closes it and shows the rows.
public partial class DsDataGrid<TRow>
{
    /// <summary>
    /// CurrentView and ViewEdited are read once into locals, so the header, save strip and footer
    /// all use the same view and edited flag for this render.
    /// </summary>
    void RenderSheet(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder) {
        var view = CurrentView;
        var edited = ViewEdited;
        var tabs = SheetTabs();
        // A stored _sheetTab that SheetTabs no longer offers falls back to the first tab. This
        // needs SheetTabs to return at least one entry.
        var tab = tabs.Any(t => t.Key == _sheetTab) ? _sheetTab : tabs[0].Key;
        __builder.OpenElement(781, "dialog");
        __builder.AddAttribute(782, "class", "dsg-shw");
        __builder.AddAttribute(783, "aria-label", "Filter and arrange " + ListWord + "");
        // The captured dialog element is kept in _sheetElement so code outside this render method
        // can address the dialog.
        __builder.AddElementReferenceCapture(784, __value => { _sheetElement = __value; });
    #nullable restore
        __builder.OpenElement(785, "div");
        __builder.AddAttribute(786, "class", "dsg-sh");
        __builder.OpenElement(787, "div");
        __builder.AddAttribute(788, "class", "dsg-shh");
        __builder.OpenElement(789, "div");
        __builder.AddAttribute(790, "class", "dsg-sht");
        __builder.OpenElement(791, "b");
        __builder.AddContent(792, "Filter and arrange ");
        __builder.AddContent(793, ListWord);
        __builder.CloseElement();
        __builder.AddMarkupContent(794, "\r\n                ");
        __builder.OpenElement(795, "span");
        __builder.AddContent(796, "Showing ");
        // The count text comes entirely from GridRules.CountSentence, fed with the shown and total
        // row counts plus PageTotal and Count.
        __builder.AddContent(797, GridRules.CountSentence(Shown.Count, Rows.Count, PageTotal, Count));
        // The view part appears only when ViewsOffered is true. For a view named Open that has
        // been changed, the suffix reads " · view: Open, edited".
        __builder.AddContent(798, ViewsOffered ? " · view: " + view.Name + (edited ? ", edited" : string.Empty) : string.Empty);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(799, "\r\n            ");
        __builder.OpenElement(800, "button");
        __builder.AddAttribute(801, "class", "dsg-shx");
        __builder.AddAttribute(802, "type", "button");
        __builder.AddAttribute(803, "aria-label", "Close the filters");
        __builder.AddAttribute(804, "title", "Close");
        // The header close button and the footer Show button both call CloseSheet, so closing the
        // sheet follows one path.
        __builder.AddAttribute(805, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, CloseSheet));
        __builder.AddMarkupContent(806, "✕");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(807, "\r\n        ");
        __builder.OpenElement(808, "div");
        __builder.AddAttribute(809, "class", "dsg-shtabs");
        __builder.AddAttribute(810, "role", "tablist");
        __builder.AddAttribute(811, "aria-label", "Filter and arrange");
        // Each tab entry is a key, label and count tuple. A badge is drawn only for a count above
        // zero, so tabs with nothing set stay plain.
        foreach (var (key, label, count) in tabs) {
            __builder.OpenElement(812, "button");
            __builder.AddAttribute(813, "type", "button");
            __builder.AddAttribute(814, "role", "tab");
            __builder.AddAttribute(815, "aria-selected", tab == key ? "true" : "false");
            // Each iteration of foreach has its own key variable, so each tab button's lambda sets
            // _sheetTab to its own key, not the last one.
            __builder.AddAttribute(816, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, () => { _sheetTab = key; }));
            __builder.AddContent(817, label);
            if (count > 0) {
                __builder.OpenElement(818, "span");
                __builder.AddAttribute(819, "class", "dsg-bn");
                __builder.AddContent(820, count);
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.AddMarkupContent(821, "\r\n        ");
        __builder.OpenElement(822, "div");
        __builder.AddAttribute(823, "class", "dsg-shbody");
        __builder.AddAttribute(824, "role", "tabpanel");
        // Any resolved key other than arrange or columns draws the filter tab, which makes the
        // filter tab the default.
        if (tab == "arrange") {
            RenderArrangeTab(__builder);
        } else if (tab == "columns") {
            RenderColumnsTab(__builder);
        } else {
            RenderFilterTab(__builder);
        }
        __builder.CloseElement();
        // The save strip needs both an edited view and ViewsOffered. While _naming is set, the
        // naming form takes the place of the status text and buttons.
        if (edited && ViewsOffered) {
            __builder.OpenElement(825, "div");
            __builder.AddAttribute(826, "class", "dsg-shsave");
            if (_naming is not null) {
                RenderNameForm(__builder);
            } else {
                __builder.OpenElement(827, "span");
                __builder.AddAttribute(828, "class", "dsg-shst");
                // Built-in views get a different status line and no Save button below, so they can
                // only be saved as a new view.
                __builder.AddContent(829, view.BuiltIn ? "Not saved as a view" : "Changes to " + view.Name + " are not saved");
                __builder.CloseElement();
                if (!view.BuiltIn) {
                    __builder.OpenElement(830, "button");
                    __builder.AddAttribute(831, "type", "button");
                    __builder.AddAttribute(832, "class", "dsg-shl");
                    __builder.AddAttribute(833, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, SaveOverAsync));
                    __builder.AddContent(834, "Save");
                    __builder.CloseElement();
                }
                __builder.OpenElement(835, "button");
                __builder.AddAttribute(836, "type", "button");
                __builder.AddAttribute(837, "class", "dsg-shl");
                __builder.AddAttribute(838, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, StartNaming));
                __builder.AddContent(839, "Save as new view");
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        __builder.OpenElement(840, "div");
        __builder.AddAttribute(841, "class", "dsg-shf");
        // Reset is offered whenever the view is edited, even if views are not offered and the save
        // strip is hidden.
        if (edited) {
            __builder.OpenElement(842, "button");
            __builder.AddAttribute(843, "type", "button");
            __builder.AddAttribute(844, "class", "dsg-shl");
            __builder.AddAttribute(845, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, ResetViewAsync));
            __builder.AddContent(846, "Reset to ");
            __builder.AddContent(847, view.Name);
            __builder.CloseElement();
        }
        __builder.OpenElement(848, "button");
        __builder.AddAttribute(849, "type", "button");
        __builder.AddAttribute(850, "class", "dsg-shdone");
        __builder.AddAttribute(851, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, CloseSheet));
        __builder.AddContent(852, "Show ");
        // The footer button label is Count applied to ShowCount, so it states how many rows
        // closing the sheet will show.
        __builder.AddContent(853, Count(ShowCount));
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
    #nullable disable
    }

    /// <summary>
    /// The trimmed term drives matching and the no-match message. The input itself keeps the
    /// untrimmed _filterFind, so typed spaces are not removed as the user types.
    /// </summary>
    void RenderFilterTab(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder) {
        var find = _filterFind.Trim();
        // SheetSectionsFor returns head and column groups already narrowed by the term, and each
        // group becomes one section below.
        var sections = SheetSectionsFor(find);
        __builder.OpenElement(854, "div");
        __builder.AddAttribute(855, "class", "dsg-shtab");
    #nullable restore
        __builder.OpenElement(856, "label");
        __builder.AddAttribute(857, "class", "dsg-shq");
        __builder.AddMarkupContent(858, "<span style=\"display:grid\"><svg width=\"13\" height=\"13\" viewBox=\"0 0 16 16\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.6\" stroke-linecap=\"round\" aria-hidden=\"true\"><circle cx=\"7\" cy=\"7\" r=\"4.2\"></circle><path d=\"M10.3 10.3 14 14\"></path></svg></span>\r\n        ");
        __builder.OpenElement(859, "input");
        __builder.AddAttribute(860, "type", "search");
        __builder.AddAttribute(861, "value", _filterFind);
        __builder.AddAttribute(862, "placeholder", "Find a filter or a value");
        __builder.AddAttribute(863, "aria-label", "Find a filter or a value");
        // _filterFind is updated on every keystroke, and a null event value becomes an empty
        // string.
        __builder.AddAttribute(864, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, e => _filterFind = e.Value?.ToString() ?? string.Empty));
        __builder.CloseElement();
        __builder.CloseElement();
        // The no-match line is shown whenever no section comes back, quoting the trimmed term.
        if (sections.Count == 0) {
            __builder.OpenElement(865, "div");
            __builder.AddAttribute(866, "class", "dsg-shnone");
            __builder.AddMarkupContent(867, "Nothing matches “");
            __builder.AddContent(868, find);
            __builder.AddMarkupContent(869, "”");
            __builder.CloseElement();
        }
        foreach (var (head, columns) in sections) {
            // sectionSet counts the columns in this section whose filter is on. Two active filters
            // among five columns gives the badge "2 set".
            var sectionSet = columns.Count(FilterOn);
            __builder.OpenElement(870, "div");
            __builder.AddAttribute(871, "class", "dsg-sec");
            // A section with an empty head gets no heading row, so its filter rows follow one
            // another without a title.
            if (head.Length > 0) {
                __builder.OpenElement(872, "div");
                __builder.AddAttribute(873, "class", "dsg-sech");
                __builder.OpenElement(874, "span");
                __builder.AddContent(875, head);
                __builder.CloseElement();
                if (sectionSet > 0) {
                    __builder.OpenElement(876, "span");
                    __builder.AddAttribute(877, "class", "dsg-sechn");
                    __builder.AddContent(878, sectionSet);
                    __builder.AddContent(879, " set");
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            foreach (var column in columns) {
                // The term is passed down so each row can decide whether it is open and narrow its
                // picker options by the same text.
                RenderFilterRow(__builder, column, find);
            }
            __builder.CloseElement();
        }
        __builder.CloseElement();
    #nullable disable
    }

    // One filter: a head that carries its summary, and a body - when open -
    // with that filter's own control: a from/to range, or a picker with
    // show-only-or-leave-out.
    void RenderFilterRow(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, Field column, string term) {
        // The key, on, open and summary values are computed once, so the head, clear button and
        // body agree for this render.
        var key = column.Key;
        var on = FilterOn(column);
        var open = FilterOpen(column, term);
        var summary = FilterSummary(column);
        __builder.OpenElement(880, "div");
        __builder.AddAttribute(881, "class", "dsg-acc");
        // An attribute given a null value is left out by Blazor, so data-open and data-on appear
        // only when true and styles can test for their presence.
        __builder.AddAttribute(882, "data-open", open ? "1" : null);
        __builder.AddAttribute(883, "data-on", on ? "1" : null);
        __builder.OpenElement(884, "div");
        __builder.AddAttribute(885, "class", "dsg-acch");
        __builder.OpenElement(886, "button");
        __builder.AddAttribute(887, "type", "button");
        __builder.AddAttribute(888, "class", "dsg-acct");
        __builder.AddAttribute(889, "aria-expanded", open ? "true" : "false");
        // The click stores the opposite of the open value just computed with the term. The
        // explicit _openSec entry therefore flips whatever state was on screen.
        __builder.AddAttribute(890, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, () => _openSec[key] = !open));
        __builder.OpenElement(891, "span");
        __builder.AddAttribute(892, "class", "dsg-accl");
        __builder.AddAttribute(893, "title", column.Label);
        __builder.AddContent(894, column.Label);
        __builder.CloseElement();
        __builder.AddMarkupContent(895, "\r\n            ");
        __builder.OpenElement(896, "span");
        __builder.AddAttribute(897, "class", "dsg-accv");
        __builder.AddAttribute(898, "data-on", on ? "1" : null);
        __builder.AddAttribute(899, "title", summary);
        __builder.AddContent(900, summary);
        __builder.CloseElement();
        __builder.AddMarkupContent(901, "\r\n            ");
        __builder.AddMarkupContent(902, "<span class=\"dsg-accc\"><svg width=\"10\" height=\"10\" viewBox=\"0 0 16 16\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.6\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\"><path d=\"M4 6.2 8 10l4-3.8\"></path></svg></span>");
        __builder.CloseElement();
        // The clear button sits outside the toggle button and appears only while this filter is
        // on. It calls ClearOneAsync for this key alone.
        if (on) {
            __builder.OpenElement(903, "button");
            __builder.AddAttribute(904, "type", "button");
            __builder.AddAttribute(905, "class", "dsg-accx");
            __builder.AddAttribute(906, "title", "Clear " + column.Label + "");
            __builder.AddAttribute(907, "aria-label", "Clear " + column.Label + "");
            __builder.AddAttribute(908, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, () => ClearOneAsync(key)));
            __builder.AddMarkupContent(909, "✕");
            __builder.CloseElement();
        }
        __builder.CloseElement();
        if (open) {
            __builder.OpenElement(910, "div");
            __builder.AddAttribute(911, "class", "dsg-accb");
            // Range fields get two inputs. Every other kind gets the value picker in the else
            // branch.
            if (column.Kind == GridFilterKind.Range) {
                __builder.OpenElement(912, "div");
                __builder.AddAttribute(913, "class", "dsg-rg");
                __builder.OpenElement(914, "input");
                // Both ends use RangeInputType(column), so from and to always share one input
                // type.
                __builder.AddAttribute(915, "type", RangeInputType(column));
                __builder.AddAttribute(916, "aria-label", column.Label + " from");
                __builder.AddAttribute(917, "value", RangeFrom(key));
                // The raw string, or null when the event carries no value, goes to SetRangeFrom.
                // The to input does the same with SetRangeTo.
                __builder.AddAttribute(918, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, e => SetRangeFrom(key, e.Value?.ToString())));
                __builder.CloseElement();
                __builder.AddMarkupContent(919, "\r\n                    ");
                __builder.AddMarkupContent(920, "<span>to</span>\r\n                    ");
                __builder.OpenElement(921, "input");
                __builder.AddAttribute(922, "type", RangeInputType(column));
                __builder.AddAttribute(923, "aria-label", column.Label + " to");
                __builder.AddAttribute(924, "value", RangeTo(key));
                __builder.AddAttribute(925, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, e => SetRangeTo(key, e.Value?.ToString())));
                __builder.CloseElement();
                __builder.CloseElement();
            } else {
                // out_ is true when this key is in leave-out mode. It sets the pressed state of
                // the two mode buttons and the mark on chosen options.
                var out_ = IsLeftOut(key);
                var options = SheetOptions(column, term);
                // Without a Noun the lowercased label is used. A label of Status gives the
                // placeholder "Find a status".
                var noun = column.Noun ?? column.Label.ToLowerInvariant();
                // The show-only or leave-out toggle appears only when CanLeaveOut(key) allows it.
                if (CanLeaveOut(key)) {
                    __builder.OpenElement(926, "div");
                    __builder.AddAttribute(927, "class", "dsg-md");
                    __builder.AddAttribute(928, "role", "group");
                    __builder.AddAttribute(929, "aria-label", column.Label + ": show only or leave out");
                    __builder.OpenElement(930, "button");
                    __builder.AddAttribute(931, "type", "button");
                    // The two buttons use opposite aria-pressed values, so exactly one of them is
                    // pressed at any time.
                    __builder.AddAttribute(932, "aria-pressed", out_ ? "false" : "true");
                    __builder.AddAttribute(933, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, () => SetLeftOut(key, false)));
                    __builder.AddContent(934, "Show only");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(935, "\r\n                        ");
                    __builder.OpenElement(936, "button");
                    __builder.AddAttribute(937, "type", "button");
                    __builder.AddAttribute(938, "aria-pressed", out_ ? "true" : "false");
                    __builder.AddAttribute(939, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, () => SetLeftOut(key, true)));
                    __builder.AddContent(940, "Leave out");
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                // The per-field search box appears only when more than eight options match. Eight
                // options give no box, and nine give one.
                if (options.TotalMatching > 8) {
                    __builder.OpenElement(941, "label");
                    __builder.AddAttribute(942, "class", "dsg-opq");
                    __builder.AddMarkupContent(943, "<span style=\"display:grid\"><svg width=\"13\" height=\"13\" viewBox=\"0 0 16 16\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.6\" stroke-linecap=\"round\" aria-hidden=\"true\"><circle cx=\"7\" cy=\"7\" r=\"4.2\"></circle><path d=\"M10.3 10.3 14 14\"></path></svg></span>\r\n                        ");
                    __builder.OpenElement(944, "input");
                    __builder.AddAttribute(945, "type", "search");
                    __builder.AddAttribute(946, "value", PickerQuery(key));
                    __builder.AddAttribute(947, "placeholder", "Find a " + noun + "");
                    __builder.AddAttribute(948, "aria-label", "Find a " + noun + "");
                    // Each field keeps its own query in _pickerQuery under its key, and
                    // PickerQuery reads it back for the value above.
                    __builder.AddAttribute(949, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, e => _pickerQuery[key] = e.Value?.ToString() ?? string.Empty));
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                __builder.OpenElement(950, "div");
                __builder.AddAttribute(951, "class", "dsg-ops");
                __builder.AddAttribute(952, "role", "group");
                __builder.AddAttribute(953, "aria-label", column.Label);
                // The Any radio appears only while the picker has no find text. It is checked when
                // nothing is picked, and clicking it calls ClearPick.
                if (options.Find.Length == 0) {
                    var anyOn = Picked(key).Count == 0;
                    __builder.OpenElement(954, "button");
                    __builder.AddAttribute(955, "type", "button");
                    __builder.AddAttribute(956, "class", "dsg-op");
                    __builder.AddAttribute(957, "role", "radio");
                    __builder.AddAttribute(958, "aria-checked", anyOn ? "true" : "false");
                    __builder.AddAttribute(959, "data-on", anyOn ? "1" : null);
                    __builder.AddAttribute(960, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, () => ClearPick(key)));
                    __builder.OpenElement(961, "span");
                    __builder.AddAttribute(962, "class", "dsg-opm");
                    __builder.AddAttribute(963, "data-shape", "round");
                    if (anyOn) {
                        __builder.AddMarkupContent(964, "<i></i>");
                    }
                    __builder.CloseElement();
                    __builder.AddMarkupContent(965, "\r\n                            ");
                    __builder.OpenElement(966, "span");
                    __builder.AddAttribute(967, "class", "dsg-opl");
                    __builder.AddContent(968, column.AllLabel ?? "Any");
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                foreach (var option in options.Options) {
                    // An option counts as chosen when it is in Picked(key). A chosen option shows
                    // ✓ in show-only mode and ✕ in leave-out mode, and data-out marks the
                    // leave-out case.
                    var chosen = Picked(key).Contains(option.Value);
                    var outOfIt = chosen && out_;
                    __builder.OpenElement(969, "button");
                    __builder.AddAttribute(970, "type", "button");
                    __builder.AddAttribute(971, "class", "dsg-op");
                    __builder.AddAttribute(972, "role", "checkbox");
                    __builder.AddAttribute(973, "aria-checked", chosen ? "true" : "false");
                    __builder.AddAttribute(974, "title", option.Value);
                    __builder.AddAttribute(975, "data-on", chosen ? "1" : null);
                    __builder.AddAttribute(976, "data-out", outOfIt ? "1" : null);
                    // An option with a zero count is disabled unless it is chosen, so an already
                    // chosen option can still be unpicked. A false value leaves the disabled
                    // attribute out.
                    __builder.AddAttribute(977, "disabled", option.Count == 0 && !chosen);
                    __builder.AddAttribute(978, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, () => TogglePick(key, option.Value)));
                    __builder.OpenElement(979, "span");
                    __builder.AddAttribute(980, "class", "dsg-opm");
                    __builder.AddContent(981, chosen ? (out_ ? "✕" : "✓") : "");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(982, "\r\n                            ");
                    __builder.OpenElement(983, "span");
                    __builder.AddAttribute(984, "class", "dsg-opl");
                    __builder.AddContent(985, option.Value);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(986, "\r\n                            ");
                    __builder.OpenElement(987, "span");
                    __builder.AddAttribute(988, "class", "dsg-opn");
                    __builder.AddContent(989, option.Count);
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                // The no-match line needs non-empty find text and an empty option list. Without
                // find text, the Any radio still fills the group.
                if (options.Find.Length > 0 && options.Options.Count == 0) {
                    __builder.OpenElement(990, "div");
                    __builder.AddAttribute(991, "class", "dsg-opnone");
                    __builder.AddContent(992, "No ");
                    __builder.AddContent(993, noun);
                    __builder.AddMarkupContent(994, " matches “");
                    __builder.AddContent(995, options.Find);
                    __builder.AddMarkupContent(996, "”");
                    __builder.CloseElement();
                }
                // When options are held back, a link offers them. An Overflow of 12 reads "Show 12
                // more", and clicking it adds the key to _openAll.
                if (options.Overflow > 0) {
                    __builder.OpenElement(997, "button");
                    __builder.AddAttribute(998, "type", "button");
                    __builder.AddAttribute(999, "class", "dsg-shlink");
                    __builder.AddAttribute(1000, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, () => _openAll.Add(key)));
                    __builder.AddContent(1001, "Show ");
                    __builder.AddContent(1002, options.Overflow);
                    __builder.AddContent(1003, " more");
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        __builder.CloseElement();
    #nullable disable
    }
}
