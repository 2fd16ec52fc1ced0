/*
 * Builds, through hand-written RenderTreeBuilder calls, the bodies of the board's editor sheets: a
 * card picker filterable by area, the header sheet, the new-tab sheet and the tab sheet. Every
 * edit to the open tab goes through Change with a fresh layout made by a `with` expression or a
 * rules helper. Every edit to the set of tabs goes through Tabs with a new set from
 * DashboardTabRules. The fragments read shared state on each render, chiefly _layout, _tab, _tabs,
 * _tabId, _pickArea and _fitRows, so they always draw the latest values. The sequence numbers
 * passed to the builder are fixed per call site, so the renderer can match frames between renders.
 */
using Raldalio.Client;
using Raldalio.Core;
using Raldalio.Core.Dashboards;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Manager;

/// <summary>The dashboard's editor for a position, and for the person on their own.</summary>
public partial class DashboardBoard
{
    // ----- putting a card into the tab ----------------------------------------------

    /// <summary>The picker's body: the cards on offer the way the Dashboard groups them, filterable to one area.</summary>
    private RenderFragment CardPicker(IReadOnlyList<DashboardCardDef> cards, Action<string> pick) =>
        builder =>
        {
            // GroupBy keeps the areas in the order each first appears in the list, and the group
            // count decides whether the area strip is drawn at all.
            var groups = cards.GroupBy(a => a.Area).ToList();
            // A remembered area that no longer matches any group falls back to null, meaning all
            // areas. For example, with _pickArea "Stock" and cards only in "Sales" and "Staff",
            // every card is shown.
            var scope = groups.Any(g => g.Key == _pickArea) ? _pickArea : null;
            // With one area or none there is nothing to filter, so the strip is left out and every
            // card is listed.
            if (groups.Count > 1)
            {
                builder.OpenComponent<DsKindStrip>(560);
                builder.AddComponentParameter(561, nameof(DsKindStrip.AriaLabel), "Cards from");
                builder.AddComponentParameter(562, nameof(DsKindStrip.Class), "dsb-add-strip");
                // The empty string stands for "All", matching the key of the first segment built
                // below.
                builder.AddComponentParameter(563, nameof(DsKindStrip.Value), scope ?? "");
                // The strip hands back "" for the All segment, and that is turned back into null
                // so the filter clears instead of matching an area named "".
                builder.AddComponentParameter(564, nameof(DsKindStrip.ValueChanged),
                    EventCallback.Factory.Create<string>(this, k => _pickArea = k.Length == 0 ? null : k));
                // The All segment carries the total count, then one segment follows per area with
                // its own count. For example, three cards in A and two in B give All 5, A 3, B 2.
                builder.AddComponentParameter(565, "Segments", new List<DsSegmentScope.Segment>
                {
                    new("", "All", cards.Count, null, null, null, null),
                }.Concat(groups.Select(g =>
                    new DsSegmentScope.Segment(g.Key, g.Key, g.Count(), null, null, null, null))).ToList());
                builder.CloseComponent();
            }
            builder.OpenElement(566, "div");
            builder.AddAttribute(567, "class", "dsb-add");
            // Without a scope, the groups are flattened area by area, so cards come out grouped
            // rather than in list order. For example, [A1, B1, A2] is listed A1, A2, B1.
            foreach (var def in groups.Where(g => scope == null || g.Key == scope).SelectMany(g => g))
            {
                // The click handler captures this card's id and hands it to pick, so the caller
                // decides what picking means (adding, filling a slot or starting a tab).
                var id = def.Id;
                builder.OpenElement(568, "button");
                builder.AddAttribute(569, "type", "button");
                builder.AddAttribute(570, "class", "dsb-add-c");
                builder.AddAttribute(571, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => pick(id)));
                // The area label is only useful when several areas are mixed in one list. With a
                // filter set, or a single area, it would repeat the same word on every card.
                if (scope == null && groups.Count > 1)
                {
                    builder.OpenElement(572, "span");
                    builder.AddAttribute(573, "class", "dsb-add-a");
                    builder.AddContent(574, def.Area);
                    builder.CloseElement();
                }
                builder.OpenElement(575, "span");
                builder.AddAttribute(576, "class", "dsb-add-t");
                builder.AddContent(577, def.Title);
                builder.CloseElement();
                // Literal whitespace between the spans keeps the same spacing the inline markup
                // would have.
                builder.AddMarkupContent(578, "\r\n                    ");
                builder.OpenElement(579, "span");
                builder.AddAttribute(580, "class", "dsb-add-l");
                builder.AddContent(581, def.Line);
                builder.CloseElement();
                builder.AddMarkupContent(582, "\r\n                    ");
                builder.OpenElement(583, "span");
                builder.AddAttribute(584, "class", "dsb-add-s");
                // Every size the card offers is turned into its word and joined with a middle dot,
                // and the content-card note is appended only when HoldsContent accepts the card.
                builder.AddContent(585, string.Join(" · ", def.Sizes.Select(DashboardCards.SizeWord)));
                builder.AddContent(586, DashboardCards.HoldsContent(def) ? " · Can be the content card" : "");
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        };

    /// <summary>
    /// Records which figure the area sheet is for before switching to it. StateHasChanged asks for
    /// a render so the new sheet appears.
    /// </summary>
    private void OpenArea(RoleFigure figure)
    {
        _sheetArea = figure;
        _sheet = Sheets.Area;
        StateHasChanged();
    }

    /// <summary>
    /// When a slot is waiting to be filled, the card goes into that slot via Fill. Otherwise Add
    /// places it by the layout rules. FillingSlot is read before _fillSlot is cleared below.
    /// </summary>
    private void AddCard(string id)
    {
        var second = FillingSlot;
        Change(second != null ? DashboardPresets.Fill(_layout, second.Card, id) : DashboardLayoutRules.Add(_layout, id));
        // After the change, the fill target and the drawn state are dropped and the sheet closes.
        // The new card is remembered so the "card-added" tour step can point at it.
        _fillSlot = null;
        _drawn = null;
        _sheet = Sheets.None;
        _tourCard = id;
        Tour("card-added");
    }

    // ----- the editor's page, reshaped: the header ------------------------------------

    private RenderFragment HeaderSheet => builder =>
    {
        // The offered actions are worked out once per render for the viewer and shared by both
        // button choices below.
        var offered = DashboardActions.Offered(Viewer);
        builder.OpenElement(587, "div");
        builder.AddAttribute(588, "class", "dsb-hd");
        builder.OpenComponent<DsInputCheckbox>(589);
        builder.AddComponentParameter(590, nameof(DsInputCheckbox.Label), "Show the header");
        builder.AddComponentParameter(591, nameof(DsInputCheckbox.Checked), _layout.ShowHeader);
        // The checkbox writes back through Change with a copy of the layout, so the layout record
        // itself is never altered in place.
        builder.AddComponentParameter(592, nameof(DsInputCheckbox.CheckedChanged),
            EventCallback.Factory.Create<bool>(this, v => Change(_layout with { ShowHeader = v })));
        builder.CloseComponent();
        builder.AddMarkupContent(593, "\r\n            ");
        builder.OpenComponent<DsFormField>(594);
        builder.AddComponentParameter(595, nameof(DsFormField.Label), "Title");
        builder.AddComponentParameter(596, nameof(DsFormField.For), "dsb-hd-title");
        // The hint names the tab because a blank title falls back to the tab's name.
        builder.AddComponentParameter(597, nameof(DsFormField.Hint), "Empty, it reads " + _tab.Name + ".");
        builder.AddAttribute(598, "ChildContent", (RenderFragment)(builder2 =>
        {
            builder2.OpenComponent<DsInputText>(599);
            builder2.AddComponentParameter(600, nameof(DsInputText.Id), "dsb-hd-title");
            builder2.AddComponentParameter(601, nameof(DsInputText.Value), _layout.Title);
            builder2.AddComponentParameter(602, nameof(DsInputText.Placeholder), _tab.Name);
            builder2.AddComponentParameter(603, nameof(DsInputText.ValueChanged),
                EventCallback.Factory.Create<string>(this, v => Change(_layout with { Title = Clip(v, 60) })));
            builder2.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(604, "\r\n            ");
        builder.OpenComponent<DsFormField>(605);
        builder.AddComponentParameter(606, nameof(DsFormField.Label), "Line under the title");
        builder.AddComponentParameter(607, nameof(DsFormField.For), "dsb-hd-line");
        builder.AddComponentParameter(608, nameof(DsFormField.Hint), "Empty, it reads today's date.");
        builder.AddAttribute(609, "ChildContent", (RenderFragment)(builder2 =>
        {
            builder2.OpenComponent<DsInputText>(610);
            builder2.AddComponentParameter(611, nameof(DsInputText.Id), "dsb-hd-line");
            builder2.AddComponentParameter(612, nameof(DsInputText.Value), _layout.Line);
            // The placeholder shows today's date as weekday, day, month name and year, formatted
            // by the current culture, because a blank line falls back to the date.
            builder2.AddComponentParameter(613, nameof(DsInputText.Placeholder), DateTime.Today.ToString("dddd d MMMM yyyy"));
            builder2.AddComponentParameter(614, nameof(DsInputText.ValueChanged),
                EventCallback.Factory.Create<string>(this, v => Change(_layout with { Line = Clip(v, 120) })));
            builder2.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(615, "\r\n            ");
        // Choosing a main button clears Second when it holds the same id, so one action is never
        // shown twice. For example, with Main=a and Second=b, choosing b as main gives Main=b and
        // Second=null.
        builder.AddContent(616, ActionChoice("dsb-hd-main", "Main button",
            "The coloured button, rightmost.", _layout.Main,
            id => Change(_layout with { Main = id, Second = _layout.Second == id ? null : _layout.Second }), offered));
        builder.AddMarkupContent(617, "\r\n            ");
        // This mirrors the main choice: taking the main button's id for Second clears Main.
        builder.AddContent(618, ActionChoice("dsb-hd-second", "Second button",
            "Beside the main one.", _layout.Second,
            id => Change(_layout with { Second = id, Main = _layout.Main == id ? null : _layout.Main }), offered));
        // Each stored id is looked up, and OfType drops unset or unknown ids. What is left is the
        // actions the viewer may no longer use, and each one gets its own notice.
        foreach (var gone in new[] { _layout.Main, _layout.Second }
            .Select(DashboardActions.Find)
            .OfType<DashboardAction>().Where(a => !a.Allowed(Viewer)))
        {
            builder.OpenElement(619, "p");
            builder.AddAttribute(620, "class", "dsb-sh-none");
            builder.AddContent(621, gone.Label);
            builder.AddContent(622, " is no longer available");
            // With DefaultFor null the notice says "to you". Otherwise it names DefaultFor.
            builder.AddContent(623, DefaultFor == null ? " to you" : " to " + DefaultFor);
            builder.AddContent(624, ", so it is not shown. Choose another, or None.");
            builder.CloseElement();
        }
        // TabOf gives the tab an action opens, or null, which OfType drops. One notice covers both
        // buttons if either points at a tab id missing from _tabs.
        if (new[] { _layout.Main, _layout.Second }
            .Select(DashboardActions.TabOf).OfType<string>()
            .Any(want => _tabs.Tabs.All(x => x.Id != want)))
        {
            builder.AddMarkupContent(625, "<p class=\"dsb-sh-none\">A button went to a tab that has been deleted, so it is not shown. Choose another, or None.</p>");
        }
        builder.CloseElement();
    };

    /// <summary>The choice of the button for one place in the header.</summary>
    private RenderFragment ActionChoice(string id, string label, string hint, string value,
        Action<string> pick, IReadOnlyList<DashboardAction> offered) => builder =>
    {
        builder.OpenComponent<DsFormField>(626);
        builder.AddComponentParameter(627, nameof(DsFormField.Label), label);
        builder.AddComponentParameter(628, nameof(DsFormField.For), id);
        builder.AddComponentParameter(629, nameof(DsFormField.Hint), hint);
        builder.AddAttribute(630, "ChildContent", (RenderFragment)(builder2 =>
        {
            builder2.OpenElement(631, "select");
            builder2.AddAttribute(632, "id", id);
            builder2.AddAttribute(633, "class", "ds-select");
            // A null value maps to "", which selects the None option.
            builder2.AddAttribute(634, "value", value ?? "");
            builder2.AddAttribute(635, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
            {
                // The chosen id is only passed on if Find knows it. The empty None value and any
                // unknown id both reach pick as null.
                var chosen = (string?)e.Value;
                pick(chosen != null && DashboardActions.Find(chosen) is { } found ? found.Id : null);
            }));
            builder2.OpenElement(636, "option");
            builder2.AddAttribute(637, "value", "");
            builder2.AddContent(638, "None");
            builder2.CloseElement();
            foreach (var action in offered)
            {
                builder2.OpenElement(639, "option");
                builder2.AddAttribute(640, "value", action.Id);
                builder2.AddContent(641, action.Label);
                builder2.CloseElement();
            }
            builder2.CloseElement();
        }));
        builder.CloseComponent();
    };

    // ----- the editor's page, reshaped: the cards ------------------------------------

    /// <summary>The ways to start a new tab.</summary>
    private RenderFragment NewTabSheet => builder =>
    {
        builder.OpenElement(656, "div");
        builder.AddAttribute(657, "class", "dsb-new");
        builder.OpenElement(658, "button");
        builder.AddAttribute(659, "type", "button");
        builder.AddAttribute(660, "class", "dsb-add-c");
        builder.AddAttribute(661, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
            () => NewTab(DashboardTabRules.Start.Blank)));
        builder.AddMarkupContent(662, "<span class=\"dsb-add-t\">Blank</span>\r\n                ");
        builder.AddMarkupContent(663, "<span class=\"dsb-add-l\">An empty tab to add cards to.</span>");
        builder.CloseElement();
        builder.AddMarkupContent(664, "\r\n            ");
        builder.OpenElement(665, "button");
        builder.AddAttribute(666, "type", "button");
        builder.AddAttribute(667, "class", "dsb-add-c");
        builder.AddAttribute(668, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
            () => NewTab(DashboardTabRules.Start.Copy)));
        builder.OpenElement(669, "span");
        builder.AddAttribute(670, "class", "dsb-add-t");
        builder.AddContent(671, "Copy of ");
        builder.AddContent(672, _tab.Name);
        builder.CloseElement();
        builder.AddMarkupContent(673, "\r\n                ");
        builder.AddMarkupContent(674, "<span class=\"dsb-add-l\">This tab's cards, header and buttons, to change.</span>");
        builder.CloseElement();
        builder.AddMarkupContent(675, "\r\n            ");
        builder.OpenElement(676, "button");
        builder.AddAttribute(677, "type", "button");
        builder.AddAttribute(678, "class", "dsb-add-c");
        builder.AddAttribute(679, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
            () => NewTab(DashboardTabRules.Start.AsItCame)));
        builder.AddMarkupContent(680, "<span class=\"dsb-add-t\">Your dashboard as it came</span>\r\n                ");
        builder.OpenElement(681, "span");
        builder.AddAttribute(682, "class", "dsb-add-l");
        // The description for the starting dashboard depends on Client first, then on whether Role
        // is set.
        builder.AddContent(683, Client
            ? "Your own dashboard, whole."
            : Role == null ? "The To do list, your shift, broadcasts and your reminders." : "The cards of your position's dashboard, to change.");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(684, "\r\n        ");
        builder.AddMarkupContent(685, "<h3 class=\"dsb-add-g dsb-new-g\">From a design</h3>\r\n        ");
        builder.AddMarkupContent(686, "<p class=\"dsb-sh-none\">Boxes laid out ready for this window, each empty: press a box to choose the card that goes in it.</p>\r\n        ");
        builder.OpenElement(687, "div");
        builder.AddAttribute(688, "class", "dsb-new dsb-pres");
        // Each preset button draws a small grid preview of its boxes at the current _fitRows, so
        // the preview matches what the new tab will hold for this window.
        foreach (var preset in DashboardPresets.All)
        {
            // The preset is copied into a local so the click handler and the box loop work on this
            // preset.
            var drawn = preset;
            builder.OpenElement(689, "button");
            builder.AddAttribute(690, "type", "button");
            builder.AddAttribute(691, "class", "dsb-add-c");
            builder.AddAttribute(692, "onclick", EventCallback.Factory.Create(this, () => NewPresetTab(drawn)));
            builder.OpenElement(693, "span");
            builder.AddAttribute(694, "class", "dsb-pre-m");
            builder.AddAttribute(695, "aria-hidden", "true");
            // The preview's row count comes from RowsFor on the same _fitRows the boxes are laid
            // out for.
            builder.AddAttribute(696, "style", $"--dsb-pre-rows:{DashboardPresets.RowsFor(_fitRows)}");
            foreach (var box in drawn.Boxes(_fitRows))
            {
                builder.OpenElement(697, "span");
                // Box positions are zero-based while CSS grid lines start at 1, hence the +1. For
                // example, X=0 and W=2 give "grid-column:1 / span 2".
                builder.AddAttribute(698, "style", $"grid-column:{box.X + 1} / span {box.W};grid-row:{box.Y + 1} / span {box.H}");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(699, "\r\n                    ");
            builder.OpenElement(700, "span");
            builder.AddAttribute(701, "class", "dsb-add-t");
            builder.AddContent(702, drawn.Name);
            builder.CloseElement();
            builder.AddMarkupContent(703, "\r\n                    ");
            builder.OpenElement(704, "span");
            builder.AddAttribute(705, "class", "dsb-add-l");
            builder.AddContent(706, drawn.Line);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(707, "\r\n        ");
        builder.AddMarkupContent(708, "<h3 class=\"dsb-add-g dsb-new-g\">One card, full size</h3>\r\n        ");
        builder.AddMarkupContent(709, "<p class=\"dsb-sh-none\">A tab that is one card, as big as it goes, with no header: a workspace.</p>");
        // The card picker is reused with only the cards the viewer is allowed. Here picking a card
        // starts a one-card tab instead of adding it to the current one.
        builder.AddContent(710, CardPicker(
            DashboardCards.All.Where(d => d.Allowed(Viewer)).ToList(), id => NewOneCardTab(id)));
    };

    /// <summary>
    /// Edits the current tab's name, order, duplication, deletion and sharing. Every change builds
    /// a new tab set through DashboardTabRules and passes it to Tabs.
    /// </summary>
    private RenderFragment TabSheet => builder =>
    {
        // The position of the open tab within the set decides which move buttons are disabled.
        var at = _tabs.Tabs.FindIndex(t => t.Id == _tabId);
        builder.OpenElement(711, "div");
        builder.AddAttribute(712, "class", "dsb-hd");
        builder.OpenComponent<DsFormField>(713);
        builder.AddComponentParameter(714, nameof(DsFormField.Label), "Name on the tab");
        builder.AddComponentParameter(715, nameof(DsFormField.For), "dsb-tab-name");
        builder.AddComponentParameter(716, nameof(DsFormField.Hint), "Up to 30 letters.");
        builder.AddAttribute(717, "ChildContent", (RenderFragment)(builder2 =>
        {
            builder2.OpenComponent<DsInputText>(718);
            builder2.AddComponentParameter(719, nameof(DsInputText.Id), "dsb-tab-name");
            builder2.AddComponentParameter(720, nameof(DsInputText.Value), _tab.Name);
            builder2.AddComponentParameter(721, nameof(DsInputText.ValueChanged),
                EventCallback.Factory.Create<string>(this, v => Tabs(DashboardTabRules.Rename(_tabs, _tabId, v))));
            builder2.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(722, "\r\n            ");
        builder.OpenElement(723, "span");
        builder.AddAttribute(724, "class", "dsb-tab-acts");
        builder.OpenComponent<DsButtonControl>(725);
        builder.AddComponentParameter(726, nameof(DsButtonControl.Icon), "back");
        builder.AddComponentParameter(727, nameof(DsButtonControl.Label), "Move left");
        // Move left is disabled on the first tab, and Move right on the last, so Move is only
        // offered with -1 or +1 where there is room.
        builder.AddComponentParameter(728, nameof(DsButtonControl.Disabled), at == 0);
        builder.AddComponentParameter(729, nameof(DsButtonControl.OnClick),
            EventCallback.Factory.Create(this, () => Tabs(DashboardTabRules.Move(_tabs, _tabId, -1))));
        builder.CloseComponent();
        builder.AddMarkupContent(730, "\r\n                ");
        builder.OpenComponent<DsButtonControl>(731);
        builder.AddComponentParameter(732, nameof(DsButtonControl.Icon), "chev-right");
        builder.AddComponentParameter(733, nameof(DsButtonControl.Label), "Move right");
        builder.AddComponentParameter(734, nameof(DsButtonControl.Disabled), at == _tabs.Tabs.Count - 1);
        builder.AddComponentParameter(735, nameof(DsButtonControl.OnClick),
            EventCallback.Factory.Create(this, () => Tabs(DashboardTabRules.Move(_tabs, _tabId, +1))));
        builder.CloseComponent();
        // Duplicate is offered only while there are fewer than 8 tabs. It reuses the Copy start of
        // the new-tab sheet.
        if (_tabs.Tabs.Count < 8)
        {
            builder.OpenComponent<DsButtonControl>(736);
            builder.AddComponentParameter(737, nameof(DsButtonControl.Icon), "copy");
            builder.AddComponentParameter(738, nameof(DsButtonControl.Label), "Duplicate");
            builder.AddComponentParameter(739, nameof(DsButtonControl.OnClick),
                EventCallback.Factory.Create(this, () => NewTab(DashboardTabRules.Start.Copy)));
            builder.CloseComponent();
        }
        // Delete is offered only when more than one tab exists, so the last tab cannot be removed
        // from here. Pressing it only raises _confirmDelete, and the removal itself waits for a
        // confirmation.
        if (_tabs.Tabs.Count > 1)
        {
            builder.OpenComponent<DsButtonControl>(740);
            builder.AddComponentParameter(741, nameof(DsButtonControl.Icon), "trash");
            builder.AddComponentParameter(742, nameof(DsButtonControl.Label), "Delete tab");
            builder.AddComponentParameter(743, nameof(DsButtonControl.OnClick),
                EventCallback.Factory.Create(this, () => _confirmDelete = true));
            builder.CloseComponent();
        }
        builder.CloseElement();
        // The share checkbox and its explanation appear only when MayShare allows it. The choice
        // is applied with Share on the whole set.
        if (MayShare)
        {
            builder.OpenComponent<DsInputCheckbox>(744);
            builder.AddComponentParameter(745, nameof(DsInputCheckbox.Label), "Share with the people who report to you");
            builder.AddComponentParameter(746, nameof(DsInputCheckbox.Checked), _tab.Shared);
            builder.AddComponentParameter(747, nameof(DsInputCheckbox.CheckedChanged),
                EventCallback.Factory.Create<bool>(this, v => Tabs(DashboardTabRules.Share(_tabs, _tabId, v))));
            builder.CloseComponent();
            builder.AddMarkupContent(748, "\r\n                ");
            builder.AddMarkupContent(749, "<p class=\"dsb-sh-none\">It shows first on their dashboards, and they cannot change it. Each card shows them their own figures, and a card they cannot see is left off. One tab is shared at a time: sharing this one stops sharing any other.</p>");
        }
        builder.OpenElement(750, "p");
        builder.AddAttribute(751, "class", "dsb-sh-none");
        builder.AddContent(752, "The first tab is where the Dashboard opens. Once you press ");
        builder.AddContent(753, KeepWord);
        builder.AddContent(754, ", the button at the end of the tabs opens a tab in a window of its own.");
        builder.CloseElement();
        builder.CloseElement();
    };

    /// <summary>
    /// Blank or whitespace-only text becomes null. Longer text is cut to its first max characters,
    /// and anything else is kept as typed, spaces included. For example, Clip("   ", 60) is null,
    /// and a 70-character title keeps 60.
    /// </summary>
    private static string? Clip(string text, int max) =>
        string.IsNullOrWhiteSpace(text) ? null : text.Length > max ? text[..max] : text;

    // ----- what the page reads from outside it ----------------------------------------

    [Inject] private ShellActions ShellActs { get; set; } = null!;

    /// <summary>
    /// Both services are set by dependency injection after construction, and the null! initialisers
    /// only silence the nullability warning until then.
    /// </summary>
    [Inject] private ToDoListCount ToDoListNow { get; set; } = null!;
}
