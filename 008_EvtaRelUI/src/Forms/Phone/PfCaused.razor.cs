/*
 * Renders a repeatable list of consequence rows for one form field, either as editable cells or as
 * read-only summaries depending on Writing. Each row is a dictionary of keyed FormValues, and its
 * "kind" entry decides which cells appear: text inputs, choice lists, a cost input or a
 * staff-injury block. Edits are not written into the row here; each handler builds a new value
 * through a PfValues helper and hands it to Changed, so the parent must pass it back in through
 * Value before the change shows. Level names and the serious tone come from the scale field that
 * the form definition's Levels points at. Element ids join a per-instance prefix, the row index
 * and a slot name so labels bind to the right input.
 */
using System.Globalization;
using Raldalio.Core.Forms;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Forms.Phone
{
    /// <summary>What it caused — repeatable consequences (what happened, what it cost).</summary>
    public class PfCaused : ComponentBase
    {
        /// <summary>The stored rows.</summary>
        [Parameter] public FormValue? Value { get; set; }
        /// <summary>Whether the rows are being edited rather than read.</summary>
        [Parameter] public bool Writing { get; set; }
        /// <summary>Whether editing is switched off.</summary>
        [Parameter] public bool Disabled { get; set; }
        [Parameter, EditorRequired] public FormFieldDef Field { get; set; } = new();
        /// <summary>The form definition, for its level scale.</summary>
        [Parameter, EditorRequired] public FormDefinitionBody Body { get; set; } = new();
        /// <summary>This submission's own saved answers, for rules that depend on them.</summary>
        [Parameter, EditorRequired] public IReadOnlyDictionary<string, FormValue> Answers { get; set; } = new Dictionary<string, FormValue>();
        /// <summary>
        /// Forwarded to the outer group's aria-labelledby attribute; DescribedBy below goes to
        /// aria-describedby in the same way.
        /// </summary>
        [Parameter] public string? LabelledBy { get; set; }
        [Parameter] public string? DescribedBy { get; set; }
        /// <summary>
        /// Receives the whole updated value after any add, remove or cell edit; this component
        /// never assigns Value itself.
        /// </summary>
        [Parameter] public EventCallback<FormValue> Changed { get; set; }

        /// <summary>
        /// The "N" format drops the hyphens, so the prefix stays a single token, and each instance
        /// gets its own prefix even when several are on one page.
        /// </summary>
        private readonly string _id = $"pf-cz-{Guid.NewGuid():N}";
        /// <summary>
        /// Options for the single-choice ACC claim cell, whose stored key Words later turns back
        /// into "Yes" or "No".
        /// </summary>
        private static readonly IReadOnlyList<FormOptionDef> YesNo = [new("yes", "Yes"), new("no", "No")];

        /// <summary>
        /// A null Value reads as no rows, so the counts and loops below work on a missing answer.
        /// </summary>
        private IReadOnlyList<Dictionary<string, FormValue>> Rows => Value?.Rows ?? [];

        /// <summary>
        /// Null when the definition has no Levels; otherwise whatever Body.Field returns for the
        /// named field. It is re-evaluated on every read.
        /// </summary>
        private FormFieldDef? Scale => Body.Levels is { } l ? Body.Field(l.Field) : null;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "pf-rows");
            builder.AddAttribute(2, "role", "group");
            builder.AddAttribute(3, "aria-labelledby", LabelledBy);
            builder.AddAttribute(4, "aria-describedby", DescribedBy);
            for (var i = 0; i < Rows.Count; i++)
            {
                // The for variable is shared by every iteration, so the click and change lambdas
                // below need this per-iteration copy; without it each row's Remove and edit
                // handlers would act on the final index.
                var at = i;
                var row = Rows[at];
                var kind = FormConsequences.KindOf(row);
                // The suffix is used only when there is more than one row, so with three rows the
                // second reads "What it caused, row 2", while a single row stays plain.
                var suffix = Rows.Count > 1 ? $", row {at + 1}" : "";
                // Every row reuses sequence numbers 5 to 8, which is how Blazor expects loop
                // output to be written; rows are matched by their position in the list.
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "class", "pf-row");
                builder.AddAttribute(7, "role", "group");
                builder.AddAttribute(8, "aria-label", "What it caused" + suffix);
                // The head is drawn in both modes, and the body then depends on Writing.
                RowHead(builder, at, row, kind);
                if (Writing)
                    WriteRow(builder, at, row, kind, suffix);
                else
                    ReadRow(builder, row, kind);
                builder.CloseElement();
            }
            // The "Not recorded" placeholder appears only when reading; when writing with no rows,
            // only the add button shows.
            if (!Writing && Rows.Count == 0)
            {
                builder.OpenElement(100, "span");
                builder.AddAttribute(101, "class", "pf-value");
                builder.AddAttribute(102, "data-empty", "1");
                builder.AddContent(103, "Not recorded");
                builder.CloseElement();
            }
            if (Writing && !Disabled)
            {
                builder.OpenElement(104, "button");
                builder.AddAttribute(105, "type", "button");
                builder.AddAttribute(106, "class", "pf-btn");
                builder.AddAttribute(107, "data-kind", "secondary");
                // PfValues.AddRow builds the extended value from the current one, and that result
                // goes straight to the parent.
                builder.AddAttribute(108, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Changed.InvokeAsync(PfValues.AddRow(Value))));
                builder.OpenComponent<DsStrokeIcon>(109);
                builder.AddComponentParameter(110, "Kind", "plus");
                builder.AddComponentParameter(111, "Size", "18px");
                builder.AddComponentParameter(112, "StrokeWidth", 2d);
                builder.CloseComponent();
                builder.OpenElement(113, "span");
                // With zero rows the button reads "Add what it caused"; after that it reads "Add
                // another row".
                builder.AddContent(114, Rows.Count == 0 ? "Add what it caused" : "Add another row");
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        /// <summary>
        /// Shows the headline once a kind is chosen, or a prompt before that. Writing and enabled
        /// adds a Remove button, reading adds a level pill, and writing while disabled adds
        /// neither.
        /// </summary>
        private void RowHead(RenderTreeBuilder builder, int at, Dictionary<string, FormValue> row, string? kind)
        {
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "pf-row-head");
            builder.OpenElement(12, "span");
            builder.AddAttribute(13, "class", "pf-row-title");
            builder.AddContent(14, kind is null ? "What did it cause?" : FormConsequences.Headline(row));
            builder.CloseElement();
            if (Writing && !Disabled)
            {
                builder.OpenElement(15, "button");
                builder.AddAttribute(16, "type", "button");
                builder.AddAttribute(17, "class", "pf-link");
                builder.AddAttribute(18, "aria-label", $"Remove row {at + 1}");
                // Uses the index captured for this row, so removing row 2 passes 1 to RemoveRow.
                builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Changed.InvokeAsync(PfValues.RemoveRow(Value, at))));
                builder.AddContent(20, "Remove");
                builder.CloseElement();
            }
            else if (!Writing)
            {
                var level = FormConsequences.LevelOf(row);
                builder.OpenElement(21, "span");
                builder.AddAttribute(22, "class", "pf-pill");
                // A null attribute value makes Blazor leave data-tone off, so only serious levels
                // get the "bad" tone.
                builder.AddAttribute(23, "data-tone", Serious(level) ? "bad" : null);
                // LevelName returns null only for a missing level, so "Not graded" marks rows that
                // have no level yet.
                builder.AddContent(24, LevelName(level) ?? "Not graded");
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        /// <summary>
        /// Read mode adds a meta line, which Meta fills only for damage rows, and injury details
        /// only for staff-hurt rows that are not redacted. Other kinds show just the head.
        /// </summary>
        private static void ReadRow(RenderTreeBuilder builder, Dictionary<string, FormValue> row, string? kind)
        {
            var meta = Meta(row);
            if (!string.IsNullOrEmpty(meta))
            {
                builder.OpenElement(30, "span");
                builder.AddAttribute(31, "class", "pf-meta");
                builder.AddContent(32, meta);
                builder.CloseElement();
            }
            // A redacted flag suppresses every injury detail, even when the row still holds
            // values.
            if (kind == "staff-hurt" && !Redacted(row))
            {
                // Injury has already dropped empty entries, so only answered items get a
                // label/value cell.
                foreach (var (label, words) in Injury(row))
                {
                    builder.OpenElement(33, "div");
                    builder.AddAttribute(34, "class", "pf-cell");
                    builder.OpenElement(35, "span");
                    builder.AddAttribute(36, "class", "pf-cell-label");
                    builder.AddContent(37, label);
                    builder.CloseElement();
                    builder.OpenElement(38, "span");
                    builder.AddAttribute(39, "class", "pf-value");
                    builder.AddContent(40, words);
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
        }

        /// <summary>
        /// The kind choice always comes first, then cells for the chosen kind, then the level. A
        /// null or unrecognised kind adds nothing between them.
        /// </summary>
        private void WriteRow(RenderTreeBuilder builder, int at, Dictionary<string, FormValue> row, string? kind, string suffix)
        {
            // Single choice stored under "kind"; picking a new kind changes which cells the next
            // render shows.
            ChoiceCell(builder, 41, at, "kind", "What it caused", "What it caused" + suffix, FormConsequences.Kinds, Keys(row, "kind"), true,
                k => Set(at, "kind", FormValue.OfKey(k)));
            switch (kind)
            {
                case "client-hurt":
                    // Text returns a RenderFragment, so it is added as content instead of being
                    // written straight into this builder.
                    builder.AddContent(42, Text(at, row, "what", "What happened to them"));
                    break;
                case "other-hurt":
                    builder.AddContent(43, Text(at, row, "who", "Who was hurt"));
                    builder.AddContent(44, Text(at, row, "what", "What happened to them"));
                    break;
                case "damage":
                    builder.AddContent(45, Text(at, row, "what", "What was damaged"));
                    // The owner is a single choice stored as a key under "whose", which Meta later
                    // turns back into its option label.
                    ChoiceCell(builder, 46, at, "whose", "Whose it was", "Whose it was", FormConsequences.Owners, Keys(row, "whose"), true,
                        k => Set(at, "whose", FormValue.OfKey(k)));
                    CostCell(builder, at, row);
                    break;
                case "staff-hurt":
                    StaffHurt(builder, at, row, suffix);
                    break;
            }
            // Scale is a computed property, so it is read once into a local instead of being
            // looked up three times.
            var scale = Scale;
            if (kind is not null && scale is not null)
            {
                // The level appears only after a kind is picked. ScaleChoices also receives the
                // current selection, and keys that BelowMinimum returns for this submission's
                // Answers are passed on as disabled.
                ChoiceCell(builder, 47, at, "level", "Level", "Level" + suffix, PfRules.ScaleChoices(scale, Keys(row, "level")), Keys(row, "level"), true,
                    k => Set(at, "level", FormValue.OfKey(k)), PfRules.ScaleNotes(scale), PfRules.BelowMinimum(scale, Answers));
            }
        }

        /// <summary>
        /// The "$" prefix is aria-hidden, so a screen reader announces the label and the number
        /// only. A stored 1234.5 fills the input as "1234.50".
        /// </summary>
        private void CostCell(RenderTreeBuilder builder, int at, Dictionary<string, FormValue> row)
        {
            var id = $"{_id}-{at}-cost";
            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "pf-cell");
            builder.OpenElement(52, "label");
            builder.AddAttribute(53, "class", "pf-cell-label");
            builder.AddAttribute(54, "for", id);
            builder.AddContent(55, "Roughly what it will cost");
            builder.CloseElement();
            builder.OpenElement(56, "span");
            builder.AddAttribute(57, "class", "pf-affix");
            builder.AddMarkupContent(58, "<span class=\"pf-affix-pre\" aria-hidden=\"true\">$</span>");
            NumberInput(builder, 59, at, row, "cost", id, "decimal", "0.00");
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Builds the staff-injury cells: a person picker, multi-select body parts and injury
        /// types, the date reported, the ACC yes/no, days off (only after yes), treatment text and
        /// a privacy note.
        /// </summary>
        private void StaffHurt(RenderTreeBuilder builder, int at, Dictionary<string, FormValue> row, string suffix)
        {
            var whoId = $"{_id}-{at}-who";
            var who = Cell(row, "who");
            builder.OpenElement(70, "div");
            builder.AddAttribute(71, "class", "pf-cell");
            builder.OpenElement(72, "span");
            builder.AddAttribute(73, "class", "pf-cell-label");
            builder.AddAttribute(74, "id", whoId);
            builder.AddContent(75, "Who was hurt");
            builder.CloseElement();
            // The picker is given the stored id and name of the current choice, and is labelled by
            // the span just above through whoId.
            builder.OpenComponent<PfPersonPick>(76);
            builder.AddComponentParameter(77, "Id", who?.Id);
            builder.AddComponentParameter(78, "Name", who?.Text);
            builder.AddComponentParameter(79, "Label", "Who was hurt" + suffix);
            builder.AddComponentParameter(80, "LabelledBy", whoId);
            builder.AddComponentParameter(81, "Disabled", Disabled);
            // The picker reports an optional id and a name; PfValues.Picked turns them into the
            // value stored under "who".
            builder.AddComponentParameter(82, "Picked", EventCallback.Factory.Create<(int?, string)>(this,
                p => Set(at, "who", PfValues.Picked(p.Item1, p.Item2))));
            builder.CloseComponent();
            builder.CloseElement();

            // The slot "where" only forms the label id, while the data key is "inj_where".
            // Multi-select cells go through PfValues.ToggleCaused, which is given the option key
            // and the whole value, not through Set.
            ChoiceCell(builder, 83, at, "where", "Where on the body", "Where on the body", FormConsequences.BodyParts, Keys(row, "inj_where"), false,
                k => Changed.InvokeAsync(PfValues.ToggleCaused(Value, at, "inj_where", k)));
            ChoiceCell(builder, 84, at, "nature", "What the injury was", "What the injury was", FormConsequences.Injuries, Keys(row, "inj_nature"), false,
                k => Changed.InvokeAsync(PfValues.ToggleCaused(Value, at, "inj_nature", k)));

            var reportedId = $"{_id}-{at}-rep";
            builder.OpenElement(85, "div");
            builder.AddAttribute(86, "class", "pf-cell");
            builder.OpenElement(87, "label");
            builder.AddAttribute(88, "class", "pf-cell-label");
            builder.AddAttribute(89, "for", reportedId);
            builder.AddContent(90, "Reported to a manager");
            builder.CloseElement();
            builder.OpenElement(91, "input");
            builder.AddAttribute(92, "class", "pf-in");
            builder.AddAttribute(93, "id", reportedId);
            builder.AddAttribute(94, "type", "date");
            builder.AddAttribute(95, "disabled", Disabled);
            // DateIso turns the stored cell into the value a date input expects; the change
            // handler passes the raw input text to PfValues.Date.
            builder.AddAttribute(96, "value", PfValues.DateIso(Cell(row, "inj_reported")));
            builder.AddAttribute(97, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                e => Set(at, "inj_reported", PfValues.Date(null, e.Value?.ToString(), null))));
            builder.CloseElement();
            builder.CloseElement();

            ChoiceCell(builder, 98, at, "acc", "An ACC claim", "An ACC claim", YesNo, Keys(row, "inj_acc"), true,
                k => Set(at, "inj_acc", FormValue.OfKey(k)));

            // Days off is shown only while "yes" is among the stored ACC keys.
            if (Keys(row, "inj_acc").Contains("yes"))
            {
                var lostId = $"{_id}-{at}-lost";
                builder.OpenElement(120, "div");
                builder.AddAttribute(121, "class", "pf-cell");
                builder.OpenElement(122, "label");
                builder.AddAttribute(123, "class", "pf-cell-label");
                builder.AddAttribute(124, "for", lostId);
                builder.AddContent(125, "Days off work");
                builder.CloseElement();
                // The same number input as cost, with a numeric keypad and whole-number display;
                // its text is also parsed by ParseMoney.
                NumberInput(builder, 126, at, row, "inj_lost", lostId, "numeric", "0");
                builder.CloseElement();
            }
            builder.AddContent(127, Text(at, row, "inj_treatment", "Treatment"));
            // Static markup, shown under every staff-hurt row in write mode.
            builder.AddMarkupContent(128, "<p class=\"pf-note\">Kept private: read by you, the person hurt, and the positions allowed to read staff injuries.</p>");
        }

        /// <summary>
        /// A labelled PfChoices block. Caption is the visible text and label is the accessible
        /// name. Toggle receives the option key. Notes and disabledKeys are passed on only when
        /// given, and Single only when true.
        /// </summary>
        private void ChoiceCell(RenderTreeBuilder builder, int sequence, int at, string slot, string caption, string label,
            IReadOnlyList<FormOptionDef> options, IReadOnlyCollection<string> selected, bool single, Func<string, Task> toggle,
            IReadOnlyDictionary<string, string>? notes = null, IReadOnlyCollection<string>? disabledKeys = null)
        {
            var labelId = $"{_id}-{at}-{slot}";
            // The region restarts sequence numbering, so the fixed 0 to 15 inside cannot clash
            // with the caller's numbers, whatever sequence the caller passes.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "pf-cell");
            builder.OpenElement(2, "span");
            builder.AddAttribute(3, "class", "pf-cell-label");
            builder.AddAttribute(4, "id", labelId);
            builder.AddContent(5, caption);
            builder.CloseElement();
            builder.OpenComponent<PfChoices>(6);
            builder.AddComponentParameter(7, "Options", options);
            builder.AddComponentParameter(8, "Selected", selected);
            if (single)
                builder.AddComponentParameter(9, "Single", true);
            if (notes is not null)
                builder.AddComponentParameter(10, "Notes", notes);
            if (disabledKeys is not null)
                builder.AddComponentParameter(11, "DisabledKeys", disabledKeys);
            builder.AddComponentParameter(12, "Disabled", Disabled);
            builder.AddComponentParameter(13, "Label", label);
            builder.AddComponentParameter(14, "LabelledBy", labelId);
            builder.AddComponentParameter(15, "OnToggle", EventCallback.Factory.Create<string>(this, toggle));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Shows the stored number in the given invariant format. On change the text is parsed by
        /// ParseMoney, and text it cannot parse clears the cell.
        /// </summary>
        private void NumberInput(RenderTreeBuilder builder, int sequence, int at, Dictionary<string, FormValue> row,
            string key, string id, string inputMode, string format)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "input");
            builder.AddAttribute(1, "class", "pf-in");
            builder.AddAttribute(2, "id", id);
            builder.AddAttribute(3, "type", "text");
            builder.AddAttribute(4, "inputmode", inputMode);
            builder.AddAttribute(5, "disabled", Disabled);
            builder.AddAttribute(6, "value", Cell(row, key)?.Number?.ToString(format, CultureInfo.InvariantCulture));
            builder.AddAttribute(7, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
                Set(at, key, FormRules.ParseMoney(e.Value?.ToString() ?? string.Empty) is { } n ? new FormValue { Number = n } : null)));
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Returns a fragment that closes over this row's index, row and key. The input id is built
        /// from the key, and a blank or whitespace-only entry is stored as null, while " bruise "
        /// is stored as "bruise".
        /// </summary>
        private RenderFragment Text(int at, Dictionary<string, FormValue> row, string key, string label) => builder =>
        {
            var id = $"{_id}-{at}-{key}";
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "pf-cell");
            builder.OpenElement(2, "label");
            builder.AddAttribute(3, "class", "pf-cell-label");
            builder.AddAttribute(4, "for", id);
            builder.AddContent(5, label);
            builder.CloseElement();
            builder.OpenElement(6, "input");
            builder.AddAttribute(7, "class", "pf-in");
            builder.AddAttribute(8, "id", id);
            builder.AddAttribute(9, "type", "text");
            builder.AddAttribute(10, "disabled", Disabled);
            builder.AddAttribute(11, "value", Cell(row, key)?.Text);
            builder.AddAttribute(12, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
                Set(at, key, string.IsNullOrWhiteSpace(e.Value?.ToString()) ? null : FormValue.OfText(e.Value!.ToString()!.Trim()))));
            builder.CloseElement();
            builder.CloseElement();
        };

        /// <summary>
        /// A missing key gives the default, so the caller gets null and not an exception.
        /// </summary>
        private static FormValue? Cell(Dictionary<string, FormValue> row, string key)
        {
            row.TryGetValue(key, out var v);
            return v;
        }

        /// <summary>
        /// Gives an empty collection when the key is absent or its Keys are null, so Contains and
        /// the Selected parameter always get a collection.
        /// </summary>
        private static IReadOnlyCollection<string> Keys(Dictionary<string, FormValue> row, string key) =>
            Cell(row, key)?.Keys ?? [];

        /// <summary>
        /// Tries the scale's level name for the key first, then LegacyForms.LevelWord, and finally
        /// the raw key itself.
        /// </summary>
        private string? LevelName(string? level) =>
            level is null ? null :
                Scale?.ScaleLevels.FirstOrDefault(l => l.Key == level)?.Name
                ?? LegacyForms.LevelWord(level) ?? level;

        /// <summary>
        /// False without a scale or a matching level; only a level whose Serious is true counts.
        /// </summary>
        private bool Serious(string? level) =>
            level is not null && Scale?.ScaleLevels.FirstOrDefault(l => l.Key == level)?.Serious == true;

        /// <summary>A staff-hurt row whose record may no longer be read is shown for what it is.</summary>
        private static bool Redacted(Dictionary<string, FormValue> row) =>
            row.TryGetValue("redacted", out var r) && r.Flag == true;

        /// <summary>
        /// Every single-cell edit goes through here: SetCaused builds the new whole value for row
        /// "at", and Changed sends it up.
        /// </summary>
        private Task Set(int at, string key, FormValue? cell) =>
            Changed.InvokeAsync(PfValues.SetCaused(Value, at, key, cell));

        /// <summary>
        /// Formats a stored value for reading, or gives null when it is missing or empty. Keys win
        /// over a number, a number over a date, and a date over text. Keys use their option label,
        /// then "Yes"/"No", then the raw key, joined with " · ". Numbers drop trailing zeros, so 3
        /// gives "3" and 2.5 gives "2.5".
        /// </summary>
        private static string? Words(Dictionary<string, FormValue> row, string key, IReadOnlyList<FormOptionDef>? options = null)
        {
            if (!row.TryGetValue(key, out var value) || value.IsEmpty)
                return null;
            if (value.Keys.Count > 0)
                return string.Join(" · ", value.Keys.Select(k =>
                    options?.FirstOrDefault(o => o.Key == k)?.Label
                    ?? k switch { "yes" => "Yes", "no" => "No", _ => k }));
            if (value.Number is { } number)
                return number.ToString("0.##", CultureInfo.InvariantCulture);
            if (value.Date is { } date)
                return PfRules.Date(date);
            return value.Text;
        }

        /// <summary>
        /// Only damage rows get a meta line, such as the owner's label joined to "about $1,234" for
        /// a cost of 1234. The result is empty when neither is stored, and ReadRow then skips it.
        /// </summary>
        private static string Meta(Dictionary<string, FormValue> row)
        {
            if (FormConsequences.KindOf(row) != "damage")
                return string.Empty;
            var parts = new List<string>();
            if (Words(row, "whose", FormConsequences.Owners) is { } whose)
                parts.Add(whose);
            if (row.TryGetValue("cost", out var cost) && cost.Number is { } amount)
                parts.Add("about " + amount.ToString("$#,0", CultureInfo.InvariantCulture));
            return string.Join(" · ", parts);
        }

        /// <summary>
        /// Lists the six injury items in a fixed order and drops those Words leaves null, so an
        /// unanswered item never gets an empty cell.
        /// </summary>
        private static IEnumerable<(string Label, string Words)> Injury(Dictionary<string, FormValue> row) =>
            new (string Label, string? Words)[]
            {
                ("Where on the body", Words(row, "inj_where", FormConsequences.BodyParts)),
                ("What the injury was", Words(row, "inj_nature", FormConsequences.Injuries)),
                ("Reported to a manager", Words(row, "inj_reported")),
                ("An ACC claim", Words(row, "inj_acc")),
                ("Days off work", Words(row, "inj_lost")),
                ("Treatment", Words(row, "inj_treatment")),
            }
            .Where(x => x.Words is not null)
            .Select(x => (x.Label, x.Words!));
    }
}
