/*
 * Renders a read-only admin panel listing the values held in BuiltInValues: a header row, a tab
 * strip built from BuiltInValues.Tabs, the sections of the tab on show, and the page's rules at
 * the foot. The only state is _tab. OnInitialized seeds it from the Needle filter through
 * BuiltInValues.TabOf, and Show updates it when the strip reports a new value. Every render reads
 * the shown tab through Shown, which falls back to the first tab, so a missing or unknown key
 * still draws something. Groups, items, chips and choices are drawn in the order the data gives
 * them.
 */
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Admin;

/// <summary>
/// Reference-data → Built-in values: the values fixed in code, shown tab by tab with each group, its members and
/// the answers they take. The vocabulary and the rules are the data in <see cref="BuiltInValues"/>; this file only
/// displays it.
/// </summary>
public class BuiltInValuesPanel : ComponentBase
{
    /// <summary>Back to the list of reference lists.</summary>
    [Parameter] public EventCallback OnBack { get; set; }

    /// <summary>Shift types live on their own card.</summary>
    [Parameter] public EventCallback OnTypes { get; set; }

    /// <summary>The page's filter — the panel opens on the tab it finds.</summary>
    [Parameter] public string Needle { get; set; }

    // The tab shown. A filter that names a value on another tab brings that tab up, so a hit is where
    // you can read it.
    private string _tab;

    /// <summary>
    /// Built once per type because it is static, so each segment's label and count come from
    /// BuiltInValues.Tabs as they were when the type was first used.
    /// </summary>
    private static IReadOnlyList<DsSegmentScope.Segment> Tabs { get; } = BuiltInValues.Tabs
        .Select(t => new DsSegmentScope.Segment(t.Key, t.Label, Count: t.Count)).ToList();

    /// <summary>
    /// Falls back to the first tab when _tab is null or matches no key. This relies on
    /// BuiltInValues.Tabs holding at least one tab.
    /// </summary>
    private BuiltInValues.Tab Shown => BuiltInValues.Tabs.FirstOrDefault(t => t.Key == _tab) ?? BuiltInValues.Tabs[0];

    /// <summary>
    /// Runs once per component instance, so a later change to Needle does not move the tab. When
    /// TabOf finds nothing, _tab stays null and Shown gives the first tab. Surrounding spaces are
    /// trimmed before the lookup, so "  word " is searched as "word".
    /// </summary>
    protected override void OnInitialized()
    {
        // start on the tab the filter has been searched into, so a hit lands where you can read it
        if (!string.IsNullOrWhiteSpace(Needle)) _tab = BuiltInValues.TabOf(Needle.Trim())?.Key;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Header row: back button, title, two chips, a spacer, and the optional shift-types
        // button. Blazor's diffing relies on the sequence numbers that follow staying fixed for
        // each call site.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "adm-rec-head");
        builder.OpenElement(2, "button");
        builder.AddAttribute(3, "type", "button");
        builder.AddAttribute(4, "class", "adm-back-sq");
        builder.AddAttribute(5, "title", "Back to the list of reference lists (Alt+←)");
        builder.AddAttribute(6, "aria-label", "Back to the list of reference lists");
        // Creating the callback with this as receiver re-renders this panel after OnBack runs.
        builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBack));
        builder.AddMarkupContent(8, "‹");
        builder.CloseElement();
        builder.AddMarkupContent(9, "\r\n    ");
        builder.OpenElement(10, "span");
        builder.AddAttribute(11, "class", "tm-v");
        builder.AddContent(12, "Built-in values");
        builder.CloseElement();
        builder.AddMarkupContent(13, "\r\n    ");
        builder.OpenComponent<DsChip>(14);
        builder.AddComponentParameter(15, nameof(DsChip.Label), "Fixed in code");
        builder.CloseComponent();
        builder.AddMarkupContent(16, "\r\n    ");
        builder.OpenComponent<DsChip>(17);
        builder.AddComponentParameter(18, nameof(DsChip.Label), $"{BuiltInValues.Count} values");
        builder.CloseComponent();
        builder.AddMarkupContent(19, "\r\n    <span class=\"tm-gap\"></span>");
        // The button appears only when a parent has bound OnTypes, so the panel never shows a
        // button that does nothing.
        if (OnTypes.HasDelegate)
        {
            builder.OpenElement(20, "button");
            builder.AddAttribute(21, "type", "button");
            builder.AddAttribute(22, "class", "tm-btn");
            builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnTypes));
            builder.AddContent(24, "Shift types");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(25, "\r\n\r\n");

        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", "adm-rec-body");
        builder.OpenElement(28, "div");
        builder.AddAttribute(29, "class", "adm-sec");
        // The strip's Value is Shown.Key rather than _tab, so the fallback tab is also the one
        // marked as selected.
        builder.OpenComponent<DsKindStrip>(30);
        builder.AddComponentParameter(31, "Bare", true);
        builder.AddComponentParameter(32, "Class", "adm-views");
        builder.AddComponentParameter(33, "AriaLabel", "Built-in values");
        builder.AddComponentParameter(34, "Segments", Tabs);
        builder.AddComponentParameter(35, "Value", Shown.Key);
        // A segment pick goes to Show, which stores the key; because the receiver is this, the
        // panel then re-renders with the new tab's groups.
        builder.AddComponentParameter(36, "ValueChanged", EventCallback.Factory.Create<string>(this, Show));
        builder.CloseComponent();
        builder.AddMarkupContent(37, "\r\n        ");
        builder.OpenElement(38, "span");
        builder.AddAttribute(39, "class", "tm-k");
        builder.AddContent(40, Shown.Lead);
        builder.CloseElement();
        builder.CloseElement();

        // Each group becomes a section labelled by its own heading. Every iteration reuses the
        // same sequence numbers, which Blazor's diffing expects from a loop.
        foreach (var group in Shown.Groups)
        {
            builder.OpenElement(41, "section");
            builder.AddAttribute(42, "class", "adm-sec");
            // Must match the Id given to the heading below; both come from GroupId. For example,
            // the title "Shift kinds" gives "biv-shift-kinds". Only spaces are replaced, so two
            // groups with the same title would produce the same id.
            builder.AddAttribute(43, "aria-labelledby", GroupId(group));
            builder.OpenComponent<DsCardHead>(44);
            builder.AddComponentParameter(45, "Title", group.Title);
            builder.AddComponentParameter(46, "Level", 3);
            builder.AddComponentParameter(47, "Size", "body");
            builder.AddComponentParameter(48, "Id", GroupId(group));
            builder.AddComponentParameter(49, "Count", (int?)group.Items.Count);
            builder.CloseComponent();
            builder.AddMarkupContent(50, "\r\n            ");
            builder.OpenElement(51, "span");
            builder.AddAttribute(52, "class", "tm-k");
            builder.AddContent(53, group.Lead);
            builder.CloseElement();
            builder.AddMarkupContent(54, "\r\n            ");
            builder.OpenElement(55, "div");
            builder.AddAttribute(56, "class", "adm-rf-vals aty-gd");
            foreach (var item in group.Items)
            {
                builder.OpenElement(57, "div");
                builder.AddAttribute(58, "class", "adm-rf-vrow");
                builder.OpenElement(59, "span");
                builder.AddAttribute(60, "class", "adm-rf-vstack");
                builder.OpenElement(61, "span");
                builder.AddAttribute(62, "class", "adm-rf-vline");
                builder.OpenElement(63, "span");
                builder.AddAttribute(64, "class", "adm-rf-vn");
                builder.AddContent(65, item.Name);
                builder.CloseElement();
                // A null Chips is treated as no chips, so the name stands alone.
                foreach (var chip in item.Chips ?? Array.Empty<BuiltInValues.Chip>())
                {
                    builder.OpenComponent<DsChip>(66);
                    builder.AddComponentParameter(67, nameof(DsChip.Label), chip.Word);
                    // A chip with no tone falls back to "neutral".
                    builder.AddComponentParameter(68, nameof(DsChip.Tone), chip.Tone ?? "neutral");
                    builder.CloseComponent();
                }
                builder.CloseElement();
                builder.AddMarkupContent(69, "\r\n                            ");
                builder.OpenElement(70, "span");
                builder.AddAttribute(71, "class", "tm-k");
                builder.AddContent(72, item.What);
                builder.CloseElement();

                // answers without meanings read as a row of chips; answers with meanings as a word list
                if (item.Choices.Count > 0 && item.Choices.All(c => c.Means.Length == 0))
                {
                    // Reached only when there is at least one choice and every choice has an empty
                    // meaning, for example two bare words shown side by side.
                    builder.OpenElement(73, "span");
                    builder.AddAttribute(74, "class", "aty-gd-ws");
                    builder.AddAttribute(75, "role", "list");
                    builder.AddAttribute(76, "aria-label", "The answers " + item.Name + " takes");
                    foreach (var choice in item.Choices)
                    {
                        builder.OpenComponent<DsChip>(77);
                        builder.AddComponentParameter(78, nameof(DsChip.Label), choice.Word);
                        builder.AddComponentParameter(79, "role", "listitem");
                        builder.CloseComponent();
                    }
                    builder.CloseElement();
                }
                else if (item.Choices.Count > 0)
                {
                    // Reached when at least one choice carries a meaning; all choices then go into
                    // the list, and any without a meaning get an empty dd. An item with no choices
                    // skips both branches.
                    builder.OpenElement(80, "dl");
                    builder.AddAttribute(81, "class", "aty-gd-ch");
                    builder.AddAttribute(82, "aria-label", "The answers " + item.Name + " takes");
                    foreach (var choice in item.Choices)
                    {
                        builder.OpenElement(83, "div");
                        builder.AddAttribute(84, "class", "aty-gd-c");
                        builder.OpenElement(85, "dt");
                        builder.AddContent(86, choice.Word);
                        builder.CloseElement();
                        builder.AddMarkupContent(87, "\r\n                                            ");
                        builder.OpenElement(88, "dd");
                        builder.AddContent(89, choice.Means);
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }

                // The pattern also rejects null, so an item without a note adds nothing.
                if (item.Note is string note)
                {
                    builder.OpenElement(90, "span");
                    builder.AddAttribute(91, "class", "tm-k");
                    builder.AddContent(92, note);
                    builder.CloseElement();
                }
                if (item.ReadBy is string readBy)
                {
                    builder.OpenElement(93, "span");
                    builder.AddAttribute(94, "class", "tm-k aty-gd-rd");
                    builder.AddContent(95, "Read by: ");
                    builder.AddContent(96, readBy);
                    builder.CloseElement();
                }
                // Closes the stack of name, description and answers, then the item's row.
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        // The rules box sits below the groups of every tab and does not change with the selection.
        builder.OpenElement(97, "div");
        builder.AddAttribute(98, "class", "adm-sec");
        builder.OpenElement(99, "div");
        builder.AddAttribute(100, "class", "wf-will");
        builder.AddMarkupContent(101, "<span class=\"wf-wt\">How this page behaves</span>");
        foreach (string rule in BuiltInValues.Rules)
        {
            builder.OpenElement(102, "span");
            builder.AddAttribute(103, "class", "wf-wl");
            builder.AddMarkupContent(104, "<span>›</span>");
            builder.OpenElement(105, "span");
            builder.AddContent(106, rule);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Stores the key exactly as the strip sends it. Shown resolves an unknown key to the first
    /// tab.
    /// </summary>
    private void Show(string key) => _tab = key;

    // The heading's id, taken from the group's title, which the section points at as its label.
    private static string GroupId(BuiltInValues.Group g) => $"biv-{g.Title.Replace(' ', '-').ToLowerInvariant()}";
}
