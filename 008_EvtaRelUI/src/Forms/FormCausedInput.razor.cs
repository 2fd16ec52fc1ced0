/*
 * Renders an editable list of consequence rows as one form answer and reports each edit to the
 * parent through Changed as a whole new row list. Each row is a dictionary of cells keyed by name.
 * The row's "kind" cell picks which question group BuildRenderTree draws, and a level chip group
 * follows once a kind is set and the definition names a scale. Edit handlers go through SetCell,
 * Add or Remove, which copy Rows, change the copy and pass it to Emit, so the incoming Value's
 * dictionaries are not changed in place. The component holds no state beyond its parameters, so
 * new rows appear only once the parent passes them back in as Value.
 */
using System.Globalization;
using Raldalio.Core.Forms;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Forms;

/// <summary>
/// The "what did it cause" block: several consequences in one answer, kept as rows that are saved and
/// loaded together.
///
/// Rule. Each row picks a kind, and a kind reveals exactly the questions that belong to it. So a
/// damage row has the damage questions and an injury row has the injury ones; nothing from the others
/// appears.
///
/// A hurt staff member is a pick of an existing person; anyone else hurt is free text. A staff
/// injury is kept private: it is read by the person who recorded it, the person hurt, and the
/// positions allowed to read staff injuries.
///
/// Each row with a kind can be given a level from the definition's scale; the levels below the
/// minimum the answers call for are disabled.
/// </summary>
public class FormCausedInput : ComponentBase
{
    /// <summary>The yes or no choice of the ACC claim question.</summary>
    private static readonly IReadOnlyList<FormOptionDef> YesNo =
        [new("yes", "Yes"), new("no", "No")];

    [Parameter, EditorRequired] public FormFieldDef Field { get; set; } = new();
    /// <summary>
    /// Body supplies the level scale through Body.Levels and Body.Field; when Levels is null no
    /// level chips are drawn.
    /// </summary>
    [Parameter, EditorRequired] public FormDefinitionBody Body { get; set; } = new();
    /// <summary>
    /// The form's other answers, read here only by BelowMinimum to find which levels to disable.
    /// </summary>
    [Parameter, EditorRequired] public IReadOnlyDictionary<string, FormValue> Answers { get; set; } = new Dictionary<string, FormValue>();

    /// <summary>The rows this block shows (empty when there are none).</summary>
    [Parameter] public FormValue? Value { get; set; }

    /// <summary>
    /// Receives the complete new row list after each edit, or null once the last row is removed;
    /// the parent must feed it back as Value for the change to show.
    /// </summary>
    [Parameter] public EventCallback<FormValue?> Changed { get; set; }

    /// <summary>The rows, editable (empty when there are none).</summary>
    private List<Dictionary<string, FormValue>> Rows => Value?.Rows ?? [];

    /// <summary>
    /// The field holding the level scale, looked up by the name in Body.Levels; null when the
    /// definition has no levels, otherwise whatever Body.Field returns for that name.
    /// </summary>
    private FormFieldDef? Scale => Body.Levels is { } l ? Body.Field(l.Field) : null;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Blazor diffs frames by these sequence numbers, so each call site keeps a fixed number
        // even though the loop reuses numbers 2 to 115 for every row.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "fm-cz");

        for (var i = 0; i < Rows.Count; i++)
        {
            // Copied into a fresh variable so each row's handlers capture their own index; a
            // for-loop variable is shared across iterations, and the lambdas would otherwise all
            // see the final count when clicked.
            var at = i;
            var row = Rows[at];
            var kind = FormConsequences.KindOf(row);
            // Only added when there are two or more rows, so with three rows the second row's kind
            // label reads "What it caused, row 2" and screen readers can tell the groups apart.
            var suffix = Rows.Count > 1 ? $", row {at + 1}" : "";

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "fm-czr");

            // Header: the row's headline and its remove button.
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "fm-czh");
            builder.OpenElement(6, "span");
            builder.AddAttribute(7, "class", "fm-czt");
            // A row without a kind shows a prompt; once a kind is set, the headline is built from
            // the row's cells by FormConsequences.
            builder.AddContent(8, kind is null ? "What did it cause?" : FormConsequences.Headline(row));
            builder.CloseElement();
            builder.AddMarkupContent(9, "\n");
            builder.OpenElement(10, "button");
            builder.AddAttribute(11, "type", "button");
            builder.AddAttribute(12, "class", "fm-tbtn");
            builder.AddAttribute(13, "aria-label", $"Remove row {at + 1}");
            // Remove gets the captured index and drops the row at that position in the current
            // Value.
            builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Remove(at)));
            builder.AddContent(15, "Remove");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(16, "\n");

            // The kind of the row.
            builder.OpenComponent<FormChips>(17);
            builder.AddComponentParameter(18, "Options", FormConsequences.Kinds);
            // The kind group is single-choice; picking a different kind clears the row's other
            // answers in SetCell.
            builder.AddComponentParameter(19, "Selected", Keys(row, "kind"));
            builder.AddComponentParameter(20, "Single", true);
            builder.AddComponentParameter(21, "Label", "What it caused" + suffix);
            builder.AddComponentParameter(22, "OnToggle",
                EventCallback.Factory.Create<string>(this, k => SetCell(at, "kind", FormValue.OfKey(k))));
            builder.CloseComponent();

            // Only one case runs per row, so a row never shows another kind's questions; a null
            // kind draws no questions here and no level below.
            switch (kind)
            {
                case "client-hurt":
                    builder.AddContent(23, Text(at, row, "what", "What happened to them", "What happened to the client" + suffix));
                    break;

                case "other-hurt":
                    builder.AddContent(24, Text(at, row, "who", "Who", "Who was hurt" + suffix));
                    builder.AddContent(25, Text(at, row, "what", "What happened to them", "What happened to them" + suffix));
                    break;

                case "damage":
                    builder.AddContent(26, Text(at, row, "what", "What was damaged", "What was damaged" + suffix));

                    builder.OpenElement(27, "div");
                    builder.AddAttribute(28, "class", "fm-czq");
                    builder.AddMarkupContent(29, "<span class=\"fm-czl\">Whose it was</span>\n");
                    builder.OpenComponent<FormChips>(30);
                    builder.AddComponentParameter(31, "Options", FormConsequences.Owners);
                    builder.AddComponentParameter(32, "Selected", Keys(row, "whose"));
                    builder.AddComponentParameter(33, "Single", true);
                    builder.AddComponentParameter(34, "Label", "Whose it was" + suffix);
                    builder.AddComponentParameter(35, "OnToggle",
                        EventCallback.Factory.Create<string>(this, k => SetCell(at, "whose", FormValue.OfKey(k))));
                    builder.CloseComponent();
                    builder.CloseElement();
                    builder.AddMarkupContent(36, "\n");

                    builder.OpenElement(37, "label");
                    builder.AddAttribute(38, "class", "fm-czq");
                    builder.AddMarkupContent(39, "<span class=\"fm-czl\">Roughly what it will cost</span>\n");
                    builder.OpenElement(40, "span");
                    builder.AddAttribute(41, "class", "fm-affix");
                    builder.AddMarkupContent(42, "<span class=\"fm-pre\">$</span>\n");
                    builder.OpenElement(43, "input");
                    builder.AddAttribute(44, "class", "fm-in");
                    builder.AddAttribute(45, "type", "text");
                    builder.AddAttribute(46, "inputmode", "decimal");
                    // Text boxes are filled from the row on each render, so the box shows the
                    // stored value, not what was typed, after the parent updates.
                    builder.AddAttribute(47, "value", Money(row));
                    builder.AddAttribute(48, "onchange",
                        EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetNumber(at, "cost", e.Value?.ToString())));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    break;

                case "staff-hurt":
                    builder.OpenElement(49, "div");
                    builder.AddAttribute(50, "class", "fm-czq");
                    builder.AddMarkupContent(51, "<span class=\"fm-czl\">Who was hurt</span>\n");
                    builder.OpenComponent<FormPersonPick>(52);
                    // The picked person is kept as an Id with the name as Text, and both are
                    // handed back to the picker on each render.
                    builder.AddComponentParameter(53, "Id", Cell(row, "who")?.Id);
                    builder.AddComponentParameter(54, "Name", Cell(row, "who")?.Text);
                    builder.AddComponentParameter(55, "Label", "Who was hurt" + suffix);
                    builder.AddComponentParameter(56, "Picked",
                        EventCallback.Factory.Create<(int?, string)>(this, p =>
                            SetCell(at, "who", p.Item1.HasValue ? new FormValue { Id = p.Item1, Text = p.Item2 } : null)));
                    builder.CloseComponent();
                    builder.CloseElement();
                    builder.AddMarkupContent(57, "\n");

                    builder.OpenElement(58, "div");
                    builder.AddAttribute(59, "class", "fm-czq");
                    builder.AddMarkupContent(60, "<span class=\"fm-czl\">Where on the body</span>\n");
                    builder.OpenComponent<FormChips>(61);
                    builder.AddComponentParameter(62, "Options", FormConsequences.BodyParts);
                    builder.AddComponentParameter(63, "Selected", Keys(row, "inj_where"));
                    builder.AddComponentParameter(64, "Label", "Where on the body" + suffix);
                    builder.AddComponentParameter(65, "OnToggle",
                        EventCallback.Factory.Create<string>(this, k => ToggleKey(at, "inj_where", k)));
                    builder.CloseComponent();
                    builder.CloseElement();
                    builder.AddMarkupContent(66, "\n");

                    builder.OpenElement(67, "div");
                    builder.AddAttribute(68, "class", "fm-czq");
                    builder.AddMarkupContent(69, "<span class=\"fm-czl\">What the injury was</span>\n");
                    builder.OpenComponent<FormChips>(70);
                    builder.AddComponentParameter(71, "Options", FormConsequences.Injuries);
                    builder.AddComponentParameter(72, "Selected", Keys(row, "inj_nature"));
                    builder.AddComponentParameter(73, "Label", "What the injury was" + suffix);
                    builder.AddComponentParameter(74, "OnToggle",
                        EventCallback.Factory.Create<string>(this, k => ToggleKey(at, "inj_nature", k)));
                    builder.CloseComponent();
                    builder.CloseElement();
                    builder.AddMarkupContent(75, "\n");

                    builder.OpenElement(76, "label");
                    builder.AddAttribute(77, "class", "fm-czq");
                    builder.AddMarkupContent(78, "<span class=\"fm-czl\">Reported to a manager</span>\n");
                    builder.OpenComponent<DsDateField<string>>(79);
                    builder.AddAttribute(80, "class", "fm-in fm-date");
                    builder.AddComponentParameter(81, "Value",
                        Cell(row, "inj_reported")?.Date?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
                    builder.AddAttribute(82, "onchange",
                        EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetDate(at, "inj_reported", e.Value?.ToString())));
                    builder.CloseComponent();
                    builder.CloseElement();
                    builder.AddMarkupContent(83, "\n");

                    builder.OpenElement(84, "div");
                    builder.AddAttribute(85, "class", "fm-czq");
                    builder.AddMarkupContent(86, "<span class=\"fm-czl\">An ACC claim</span>\n");
                    builder.OpenComponent<FormChips>(87);
                    builder.AddComponentParameter(88, "Options", YesNo);
                    builder.AddComponentParameter(89, "Selected", Keys(row, "inj_acc"));
                    builder.AddComponentParameter(90, "Single", true);
                    builder.AddComponentParameter(91, "Label", "An ACC claim" + suffix);
                    builder.AddComponentParameter(92, "OnToggle",
                        EventCallback.Factory.Create<string>(this, k => SetCell(at, "inj_acc", FormValue.OfKey(k))));
                    builder.CloseComponent();
                    builder.CloseElement();

                    // Days off work are asked only for an ACC claim.
                    if (Keys(row, "inj_acc").Contains("yes"))
                    {
                        builder.OpenElement(93, "label");
                        builder.AddAttribute(94, "class", "fm-czq");
                        builder.AddMarkupContent(95, "<span class=\"fm-czl\">Days off work</span>\n");
                        builder.OpenElement(96, "input");
                        builder.AddAttribute(97, "class", "fm-in");
                        builder.AddAttribute(98, "type", "text");
                        builder.AddAttribute(99, "inputmode", "numeric");
                        builder.AddAttribute(100, "value",
                            Cell(row, "inj_lost")?.Number?.ToString("0", CultureInfo.InvariantCulture));
                        builder.AddAttribute(101, "onchange",
                            EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetNumber(at, "inj_lost", e.Value?.ToString())));
                        builder.CloseElement();
                        builder.CloseElement();
                    }

                    builder.AddContent(102, Text(at, row, "inj_treatment", "Treatment", "Treatment" + suffix));
                    // Shown as static text under every staff injury row.
                    builder.AddMarkupContent(103, "<span class=\"fm-k\">Kept private: read by you, the person hurt, and the positions allowed to read staff injuries.</span>");
                    break;
            }

            // The level, once the row has a kind and the definition has a scale.
            if (kind is not null && Scale is { } scale)
            {
                builder.OpenElement(104, "div");
                builder.AddAttribute(105, "class", "fm-czq");
                builder.AddMarkupContent(106, "<span class=\"fm-czl\">Level</span>\n");
                builder.OpenComponent<FormChips>(107);
                builder.AddComponentParameter(108, "Options", LevelOptions(scale));
                builder.AddComponentParameter(109, "Selected", Keys(row, "level"));
                builder.AddComponentParameter(110, "Single", true);
                builder.AddComponentParameter(111, "Cards", true);
                builder.AddComponentParameter(112, "Notes", LevelNotes(scale));
                // Recomputed from Answers on every render, so changing another answer can disable
                // levels here.
                builder.AddComponentParameter(113, "DisabledKeys", BelowMinimum(scale));
                builder.AddComponentParameter(114, "Label", "Level" + suffix);
                builder.AddComponentParameter(115, "OnToggle",
                    EventCallback.Factory.Create<string>(this, k => SetCell(at, "level", FormValue.OfKey(k))));
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.OpenElement(116, "button");
        builder.AddAttribute(117, "type", "button");
        builder.AddAttribute(118, "class", "fm-add");
        // Add appends an empty row; the header, kind chips and level are drawn for it on the next
        // render.
        builder.AddAttribute(119, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Add));
        builder.AddContent(120, "+ Add a row");
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>A row's cell, or null.</summary>
    private static FormValue? Cell(Dictionary<string, FormValue> row, string key) =>
        row.TryGetValue(key, out var v) ? v : null;

    /// <summary>The keys a row's cell holds (empty when unset).</summary>
    private static IReadOnlyCollection<string> Keys(Dictionary<string, FormValue> row, string key) =>
        Cell(row, key)?.Keys ?? [];

    /// <summary>
    /// Formats the cost with two decimals in the invariant culture, so 12.5 displays as 12.50; a
    /// missing number leaves the box empty.
    /// </summary>
    private static string? Money(Dictionary<string, FormValue> row) =>
        Cell(row, "cost")?.Number is { } m ? m.ToString("0.00", CultureInfo.InvariantCulture) : null;

    /// <summary>
    /// Levels marked Off are left out of the choices, while LevelNotes and BelowMinimum still count
    /// them.
    /// </summary>
    private static IReadOnlyList<FormOptionDef> LevelOptions(FormFieldDef scale) =>
        scale.ScaleLevels.Where(l => !l.Off).Select(l => new FormOptionDef(l.Key, l.Name)).ToList();

    /// <summary>
    /// Keyed by every level, Off ones included; a missing note becomes an empty string, and two
    /// levels with the same key make ToDictionary throw during rendering.
    /// </summary>
    private static IReadOnlyDictionary<string, string> LevelNotes(FormFieldDef scale) =>
        scale.ScaleLevels.ToDictionary(l => l.Key, l => l.Note ?? "");

    /// <summary>
    /// The levels below the minimum the answers call for on this scale; none when there is no minimum.
    /// </summary>
    private IReadOnlyCollection<string> BelowMinimum(FormFieldDef scale)
    {
        // FormRules works out the lowest level the current answers require; null means there is no
        // requirement and nothing is disabled.
        var minimum = FormRules.MinimumLevel(scale, Answers);
        if (minimum is null) return [];
        // Position of the minimum in ScaleLevels, counting Off levels; a negative index is clamped
        // to 0 so nothing is disabled. With levels a, b, c and minimum c, the index is 2, and a
        // and b are disabled.
        var floor = Math.Max(0, FormRules.LevelIndex(scale, minimum));
        return scale.ScaleLevels.Take(floor).Select(l => l.Key).ToList();
    }

    /// <summary>A labelled text box for one cell of a row.</summary>
    private RenderFragment Text(int at, Dictionary<string, FormValue> row, string key, string label, string aria) =>
        builder =>
        {
            // Added through AddContent as a fragment, which gives it its own sequence range, so
            // 121 to 132 do not clash with the numbers in BuildRenderTree.
            builder.OpenElement(121, "label");
            builder.AddAttribute(122, "class", "fm-czq");
            builder.OpenElement(123, "span");
            builder.AddAttribute(124, "class", "fm-czl");
            builder.AddContent(125, label);
            builder.CloseElement();
            builder.AddMarkupContent(126, "\n");
            builder.OpenElement(127, "input");
            builder.AddAttribute(128, "class", "fm-in");
            builder.AddAttribute(129, "type", "text");
            builder.AddAttribute(130, "aria-label", aria);
            // The box is empty when the cell is missing or holds no text.
            builder.AddAttribute(131, "value", Cell(row, key)?.Text);
            builder.AddAttribute(132, "onchange",
                EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetText(at, key, e.Value?.ToString())));
            builder.CloseElement();
            builder.CloseElement();
        };

    /// <summary>
    /// An empty list is reported as null, so removing the last row clears the answer instead of
    /// saving an empty set.
    /// </summary>
    private Task Emit(List<Dictionary<string, FormValue>> rows) =>
        Changed.InvokeAsync(rows.Count == 0 ? null : new FormValue { Rows = rows });

    /// <summary>A copy of the rows, one dictionary per row.</summary>
    private List<Dictionary<string, FormValue>> Copy() => [.. Rows.Select(r => new Dictionary<string, FormValue>(r))];

    /// <summary>One cell of one row replaced, and reported.</summary>
    private Task SetCell(int at, string key, FormValue? value)
    {
        // An at beyond the current row count throws when the copy is indexed.
        var rows = Copy();
        // The kind is read before the change so the check below can tell whether it moved.
        // Example: a damage row holding what, whose, cost and level, switched to staff-hurt, keeps
        // only kind and level.
        var before = FormConsequences.KindOf(rows[at]);
        // Null or empty values delete the key, so unset cells are absent from the row rather than
        // stored empty.
        if (value is null || value.IsEmpty) rows[at].Remove(key);
        else rows[at][key] = value;

        // Changing the kind removes what that kind's questions asked: an injury row is not left
        // carrying a cost because it used to be a damage row.
        if (key == "kind" && FormConsequences.KindOf(rows[at]) != before)
            foreach (var k in rows[at].Keys.Where(k => k is not ("kind" or "level")).ToList())
                rows[at].Remove(k);

        // Returns the parent's callback task, so the handler completes when the parent has handled
        // the change.
        return Emit(rows);
    }

    /// <summary>
    /// Whitespace-only text removes the cell; other text is stored trimmed.
    /// </summary>
    private Task SetText(int at, string key, string? text) =>
        SetCell(at, key, string.IsNullOrWhiteSpace(text) ? null : FormValue.OfText(text.Trim()));

    /// <summary>
    /// Any text ParseMoney cannot turn into a number removes the cell; both cost and days off come
    /// through here.
    /// </summary>
    private Task SetNumber(int at, string key, string? text) =>
        SetCell(at, key, FormRules.ParseMoney(text ?? "") is { } n ? new FormValue { Number = n } : null);

    /// <summary>
    /// The date input's value is parsed with the invariant culture and its time part dropped by
    /// .Date; a blank or unreadable value removes the cell.
    /// </summary>
    private Task SetDate(int at, string key, string? iso) =>
        SetCell(at, key, DateTime.TryParse(iso, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)
            ? new FormValue { Date = d.Date }
            : null);

    /// <summary>Add or take an option off one of a row's chip cells.</summary>
    private Task ToggleKey(int at, string key, string option)
    {
        // Reads the current Value, not a copy; SetCell makes its own copy before writing.
        var current = Keys(Rows[at], key).ToList();
        // Clicking a chosen option takes it off, otherwise it is appended, so the stored order
        // follows the order of clicks.
        var next = current.Contains(option)
            ? current.Where(k => k != option).ToList()
            : current.Append(option).ToList();
        // An emptied list still goes through SetCell, which drops the cell when the value reports
        // itself empty.
        return SetCell(at, key, new FormValue { Keys = next });
    }

    /// <summary>A row added to the end.</summary>
    private Task Add()
    {
        var rows = Copy();
        // The new row is an empty dictionary, so it renders with no kind and only the kind chips.
        rows.Add([]);
        return Emit(rows);
    }

    private Task Remove(int at)
    {
        var rows = Copy();
        // RemoveAt shifts later rows down, so their row numbers in labels drop by one on the next
        // render.
        rows.RemoveAt(at);
        return Emit(rows);
    }
}
