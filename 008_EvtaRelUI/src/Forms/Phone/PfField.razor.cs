/*
 * Renders one question of a form in one of three layouts: as its input for filling in, as its
 * answer for reading, or, for a Criterion question, as a rating from the form's scale paired with
 * a comment. BuildRenderTree picks the layout from Field.Kind and Writing. The Input and Reading
 * switches then pick the markup for each kind, often by handing it to a child component. The
 * component keeps no answer of its own: it reads Field.Key out of Answers and sends every edit up
 * through Set and the Changed callback. Its only local state is the reveal flag for sensitive
 * answers and, for a Place question, the client's meeting places, loaded through the API whenever
 * the chosen client changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Forms;
using Raldalio.Application.DTOs.MeetingPlaces;
using Raldalio.Client;
using Raldalio.Core.Enums;
using Raldalio.Core.Forms;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Forms.Phone;

/// <summary>
/// One field. The same component writes a field and reads it back.
/// </summary>
public class PfField : ComponentBase
{
    /// <summary>
    /// Chooses the branch in BuildRenderTree: false shows the Reading fragment, true shows the
    /// Input fragment. A Criterion question reads it separately, to pick between the rating boxes
    /// and the read-only rating words.
    /// </summary>
    [Parameter] public bool Writing { get; set; }
    /// <summary>
    /// Passed to PfRules.RequiredNow and PfRules.NeededLater, so the same field can be marked
    /// required at one step and carry a "later" note at another.
    /// </summary>
    [Parameter] public string? WriteStep { get; set; }
    /// <summary>This question's own problem, already decided, said under it.</summary>
    [Parameter] public string? Problem { get; set; }
    /// <summary>The client on this report.</summary>
    [Parameter] public string? ClientName { get; set; }
    /// <summary>
    /// Forwarded to every input and child component the Input switch builds. The component itself
    /// still renders normally when it is set.
    /// </summary>
    [Parameter] public bool Disabled { get; set; }
    /// <summary>
    /// The only way an edit leaves this component. Each handler goes through Set, which passes the
    /// value through PfValues.OrNull first. Nothing here stores the value, so the box shows it only
    /// after the parent puts it back into Answers.
    /// </summary>
    [Parameter] public EventCallback<FormValue?> Changed { get; set; }
    /// <summary>The report being answered.</summary>
    [Parameter] public int RecordId { get; set; }
    /// <summary>
    /// Not used here except to forward it to PfDocs for a Files question, so the parent hears about
    /// the record returned by an upload.
    /// </summary>
    [Parameter] public EventCallback<FormRecordDto> Uploaded { get; set; }
    /// <summary>Looking at the form rather than filling it in.</summary>
    [Parameter] public bool Preview { get; set; }
    /// <summary>The client's assessment of themselves, on the same
    /// form, so that it can be seen and never altered from here.</summary>
    [Parameter] public IReadOnlyDictionary<string, FormValue>? SelfAnswers { get; set; }
    /// <summary>
    /// When set, the question keyed "type" offers only PfLeaveRules.Offered choices, and Sheet
    /// questions recognised by PfLeaveRules render the leave parts instead of plain text.
    /// </summary>
    [Parameter] public PfLeave? Leave { get; set; }
    /// <summary>
    /// When set, Sheet questions recognised by PfCashOutRules.IsPart render PfCashOutPart with it,
    /// in both reading and writing.
    /// </summary>
    [Parameter] public PfCashOut? CashOut { get; set; }
    /// <summary>A date and time question asked as a date only.</summary>
    [Parameter] public bool DateOnly { get; set; }
    /// <summary>Whether the grammar and clarity pass should be offered up
    /// beside a long answer.</summary>
    [Parameter] public bool Grammar { get; set; }
    /// <summary>The recent reports for each field that asks for them.</summary>
    [Parameter] public IReadOnlyDictionary<string, List<FormRecentDto>>? Recent { get; set; }
    /// <summary>The report a row was picked from, opened.</summary>
    [Parameter] public EventCallback<int> OnOpen { get; set; }

    /// <summary>
    /// Used only by OnParametersSetAsync, to fetch the chosen client's meeting places for a Place
    /// question.
    /// </summary>
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>One per component, so that a label and a message below can
    /// each point at the input above them by an id that cannot collide,
    /// because the same component is rendered any number of times on one page.</summary>
    private readonly string _id = $"pff-{Guid.NewGuid():N}";
    /// <summary>
    /// The three element ids share the per-instance prefix and differ only by suffix. The Place
    /// layout adds "-else" to two of them for its address box, so those ids stay unique as well.
    /// </summary>
    private string LabelId => _id + "-l";
    private string MetaId => _id + "-m";
    private string InputId => _id + "-i";

    /// <summary>
    /// One shared list for both YesNo and Checkbox kinds, so a tick box on the handset is answered
    /// as a single pick between the keys "yes" and "no".
    /// </summary>
    private static readonly IReadOnlyList<FormOptionDef> YesNo =
        new[] { new FormOptionDef("yes", "Yes"), new FormOptionDef("no", "No") };

    /// <summary>
    /// The defaults give every derived property something to read before the parent sets the
    /// parameter, so getters such as Value and Label do not dereference null.
    /// </summary>
    [Parameter, EditorRequired] public FormFieldDef Field { get; set; } = new();
    [Parameter, EditorRequired] public FormDefinitionBody Body { get; set; } = new();
    [Parameter, EditorRequired] public IReadOnlyDictionary<string, FormValue> Answers { get; set; } = new Dictionary<string, FormValue>();
    /// <summary>
    /// Defaults to an empty array, so PfDocs always receives a list even when the parent passes
    /// none.
    /// </summary>
    [Parameter] public IReadOnlyList<FormDocumentDto> Documents { get; set; } = Array.Empty<FormDocumentDto>();

    /// <summary>
    /// Null when Answers has no entry under Field.Key. That is why nearly every render step reads
    /// Value with "?." and the Reading switch treats null as "Not answered".
    /// </summary>
    private FormValue? Value => Answers.TryGetValue(Field.Key, out var fv) ? fv : null;
    /// <summary>
    /// Worked out from the field and the whole answer set by FormRules.LabelOf, so it can differ
    /// from Field.Label. HasLabel below still tests the raw Field.Label.
    /// </summary>
    private string Label => FormRules.LabelOf(Field, Answers);
    /// <summary>
    /// Policy and Paragraph never get the label span. A Policy question puts its text into the
    /// tick's own label, and a Paragraph is its own content. An empty Field.Label also suppresses
    /// the span.
    /// </summary>
    private bool HasLabel => Field.Label.Length > 0 && Field.Kind != FormFieldKind.Policy && Field.Kind != FormFieldKind.Paragraph;
    /// <summary>
    /// Re-evaluated on every render from the current WriteStep. It drives both the "Required" tag
    /// and the aria-required attribute on each input.
    /// </summary>
    private bool Required => PfRules.RequiredNow(Field, WriteStep);

    /// <summary>A required box whose answer is checked at another step.</summary>
    private string? Later => PfRules.NeededLater(Body, Field, WriteStep);

    /// <summary>
    /// Counted turns on the "n / max" counter, and Over marks the field bad. For example, with
    /// MaxLength 500 and a 512-character answer the counter reads "512 / 500" and carries
    /// data-over. TextLength is 0 when there is no text.
    /// </summary>
    private bool Counted => PfRules.Counted(Field);
    private bool Over => PfRules.Over(Field, Value);
    private int TextLength => Value?.Text?.Length ?? 0;
    /// <summary>
    /// The help or problem line under the input. It is rendered in the span with MetaId, which is
    /// why Described only points at MetaId when this is non-empty or the field is sensitive.
    /// </summary>
    private string? MetaLine => PfRules.MetaLine(Field, Answers, Problem);

    /// <summary>
    /// Read mode only: whether a sensitive answer has been revealed. It starts false for each
    /// instance and is flipped only by the Show and Hide buttons in Reading.
    /// </summary>
    private bool _shown;
    /// <summary>
    /// Sensitive fields switch off autocomplete, spellcheck and autocapitalise on their inputs, add
    /// the "Kept encrypted" note, lose the grammar helper, and are hidden in read mode until Show
    /// is pressed.
    /// </summary>
    private bool Secret => PfRules.Sensitive(Field);

    /// <summary>Ticks already made, for a choices box. Empty for any
    /// other answer.</summary>
    private IReadOnlyCollection<string> Picked => Value?.Keys ?? new List<string>();

    /// <summary>On a leave request the type offers only what the leave rules allow.</summary>
    private IReadOnlyList<FormOptionDef> Choices =>
        Leave != null && Field.Key == "type"
            ? PfLeaveRules.Offered(Field.Options, Picked)
            : Field.Options;

    /// <summary>What this box is described by, its help and its last
    /// mistake both, because aria-describedby takes one id.</summary>
    private string? Described => MetaLine is { Length: > 0 } || Secret ? MetaId : null;

    /// <summary>
    /// A string rather than a bool, so that a null value leaves aria-invalid off the element
    /// altogether. Child components get the same state as Invalid != null.
    /// </summary>
    private string? Invalid => Problem != null || Over ? "true" : null;

    /// <summary>The client's own answer to this one, by the key the form
    /// says to look it up under, or nothing where it does not.</summary>
    private FormValue? SelfOf() =>
        Field.Self != null && SelfAnswers != null && SelfAnswers.TryGetValue(Field.Self, out var v) ? v : null;

    /// <summary>
    /// The comment box under a Criterion rating uses this as both its placeholder and the start of
    /// its aria-label.
    /// </summary>
    private string CommentLabel => Field.Evidence != null ? "Comments and examples" : "Example or comment";

    /// <summary>The scale's ratings as options, in the scale's order.</summary>
    private IReadOnlyList<FormOptionDef> RatingMarks =>
        (Field.Scale != null && Body.Scales.TryGetValue(Field.Scale, out var marks) ? marks : new())
        .Select(m => new FormOptionDef(m.Key, m.Word)).ToList();

    /// <summary>
    /// Every edit funnels through here. PfValues.OrNull normalises the value before it goes to the
    /// parent, so handlers can build a value without checking whether it has become empty.
    /// </summary>
    private Task Set(FormValue? v) => Changed.InvokeAsync(PfValues.OrNull(v));

    // ---- writing ---------------------------------------------

    private RenderFragment Input => Field.Kind switch
    {
        FormFieldKind.Text when FormChanges.IsAddressLookup(Field) => b =>
        {
            // A Text question that FormChanges.IsAddressLookup accepts is handed to
            // PfAddressInput. That component reports a plain string, which PfValues.Text turns
            // into the answer.
            b.OpenComponent<PfAddressInput>(0);
            b.AddComponentParameter(1, "InputId", InputId);
            b.AddComponentParameter(2, "LabelledBy", LabelId);
            b.AddComponentParameter(3, "DescribedBy", Described);
            b.AddComponentParameter(4, "Disabled", Disabled);
            b.AddComponentParameter(5, "Value", Value?.Text);
            b.AddComponentParameter(6, "Changed", EventCallback.Factory.Create<string>(this, t => Set(PfValues.Text(Field, t))));
            b.CloseComponent();
        },
        FormFieldKind.Text => b =>
        {
            // A plain text box. Field.Format doubles as its placeholder and switches the handset
            // keyboard to numeric.
            b.OpenElement(0, "input");
            b.AddAttribute(1, "class", "pf-in");
            b.AddAttribute(2, "id", InputId);
            b.AddAttribute(3, "type", "text");
            b.AddAttribute(4, "aria-labelledby", LabelId);
            b.AddAttribute(5, "aria-describedby", Described);
            b.AddAttribute(6, "aria-required", Required ? "true" : null);
            b.AddAttribute(7, "aria-invalid", Invalid);
            b.AddAttribute(8, "disabled", Disabled);
            b.AddAttribute(9, "value", Value?.Text);
            b.AddAttribute(10, "placeholder", Field.Format);
            b.AddAttribute(11, "inputmode", Field.Format == null ? "text" : "numeric");
            // For a sensitive field these three attributes are set; for any other field they are
            // null, and Blazor then leaves them off the element.
            b.AddAttribute(12, "autocomplete", Secret ? "off" : null);
            b.AddAttribute(13, "spellcheck", Secret ? "false" : null);
            b.AddAttribute(14, "autocapitalize", Secret ? "off" : null);
            // Text with no Format is sent on every keystroke through oninput. Text with a Format
            // is sent only on change, when the box is committed, so a half-typed value in that
            // format is never pushed up. The two handlers are exclusive: each returns a completed
            // task for the case it does not own.
            b.AddAttribute(15, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
                e => Field.Format == null ? Set(PfValues.Text(Field, e.Value?.ToString())) : Task.CompletedTask));
            b.AddAttribute(16, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                e => Field.Format != null ? Set(PfValues.Text(Field, e.Value?.ToString())) : Task.CompletedTask));
            b.CloseElement();
        },
        FormFieldKind.LongText => Field.OfferClientPlans && !Preview
            ? b =>
            {
                // A long answer that offers the client's plans, outside Preview, is stacked above
                // PfPlanPicks. A pick is appended to the text through AddPick, not written over
                // it.
                b.OpenElement(0, "span");
                b.AddAttribute(1, "class", "pf-stack");
                b.AddContent(2, LongBox);
                b.OpenComponent<PfPlanPicks>(3);
                // ClientId comes from the answer to the first ClientRef question in the body. It
                // is null when the form has no such question, when that question is unanswered, or
                // when its answer has no Id.
                b.AddComponentParameter(4, "ClientId", ClientId);
                b.AddComponentParameter(5, "Label", Label);
                b.AddComponentParameter(6, "Disabled", Disabled);
                b.AddComponentParameter(7, "Picked", EventCallback.Factory.Create<string>(this, AddPick));
                b.CloseComponent();
                b.CloseElement();
            }
            : LongBox,
        FormFieldKind.Number => b =>
        {
            // Digits only, because a number input takes an 'e' and
            // characters nobody means.
            b.OpenElement(0, "span");
            // A text input with a decimal keyboard is used instead of type="number". The
            // browser-side filter and PfValues.Number on change decide what the figure is.
            b.AddAttribute(1, "class", "pf-affix");
            b.OpenElement(2, "input");
            b.AddAttribute(3, "class", "pf-in");
            b.AddAttribute(4, "id", InputId);
            b.AddAttribute(5, "type", "text");
            b.AddAttribute(6, "inputmode", "decimal");
            b.AddAttribute(7, "aria-labelledby", LabelId);
            b.AddAttribute(8, "aria-describedby", Described);
            b.AddAttribute(9, "aria-required", Required ? "true" : null);
            b.AddAttribute(10, "aria-invalid", Invalid);
            b.AddAttribute(11, "disabled", Disabled);
            b.AddAttribute(12, "value", PfValues.NumberText(Value));
            // Runs in the browser on each keystroke. It strips everything but digits, dots and
            // minus signs, drops any minus not in first place, and drops a second dot. For
            // example, "1a2.3.4-" becomes "12.3.4-", then "12.3.4", then "12.34".
            b.AddAttribute(13, "oninput", "this.value=this.value.replace(/[^0-9.-]/g,'').replace(/(?!^)-/g,'').replace(/(\\..*)\\./g,'$1')");
            // The filtered text is parsed by PfValues.Number only when the box is committed.
            // PfValues.NumberText formats the stored value back into the box.
            b.AddAttribute(14, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Set(PfValues.Number(e.Value?.ToString()))));
            b.CloseElement();
            // A unit, when the field has one, is drawn as a suffix beside the input rather than
            // typed into it.
            if (Field.Unit is { } u2)
            {
                b.OpenElement(15, "span");
                b.AddAttribute(16, "class", "pf-affix-suf");
                b.AddContent(17, u2);
                b.CloseElement();
            }
            b.CloseElement();
        },
        FormFieldKind.Money => b =>
        {
            // The currency sign is drawn, so that what somebody keys in is the figure.
            b.OpenElement(0, "span");
            b.AddAttribute(1, "class", "pf-affix");
            // The sign is aria-hidden, so a screen reader announces only the label and the figure.
            b.AddMarkupContent(2, "<span class=\"pf-affix-pre\" aria-hidden=\"true\">$</span>");
            b.OpenElement(3, "input");
            b.AddAttribute(4, "class", "pf-in");
            b.AddAttribute(5, "id", InputId);
            b.AddAttribute(6, "type", "text");
            b.AddAttribute(7, "inputmode", "decimal");
            b.AddAttribute(8, "aria-labelledby", LabelId);
            b.AddAttribute(9, "aria-describedby", Described);
            b.AddAttribute(10, "aria-required", Required ? "true" : null);
            b.AddAttribute(11, "aria-invalid", Invalid);
            b.AddAttribute(12, "disabled", Disabled);
            b.AddAttribute(13, "value", PfValues.NumberText(Value));
            // Same filter as Number but with no minus sign allowed. For example, "-1,250.5"
            // becomes "1250.5".
            b.AddAttribute(14, "oninput", "this.value=this.value.replace(/[^0-9.]/g,'').replace(/(\\..*)\\./g,'$1')");
            b.AddAttribute(15, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Set(PfValues.Number(e.Value?.ToString()))));
            b.CloseElement();
            b.CloseElement();
        },
        FormFieldKind.Date => b =>
        {
            // type="date" is the handset's own calendar, always sent as
            // yyyy-MM-dd so the value the service gets is exact.
            b.OpenElement(0, "input");
            // PfValues.DateIso writes the stored date back in the form the date input expects.
            b.AddAttribute(1, "class", "pf-in");
            b.AddAttribute(2, "id", InputId);
            b.AddAttribute(3, "type", "date");
            b.AddAttribute(4, "aria-labelledby", LabelId);
            b.AddAttribute(5, "aria-describedby", Described);
            b.AddAttribute(6, "aria-required", Required ? "true" : null);
            b.AddAttribute(7, "aria-invalid", Invalid);
            b.AddAttribute(8, "disabled", Disabled);
            b.AddAttribute(9, "value", PfValues.DateIso(Value));
            // PfValues.Date receives the current Value along with the new text. The last argument
            // is null here and in both DateTime layouts.
            b.AddAttribute(10, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Set(PfValues.Date(Value, e.Value?.ToString(), null))));
            b.CloseElement();
        },
        FormFieldKind.Time => b =>
        {
            // A time-only question. Its handler passes null where the DateTime layout passes the
            // current Value to PfValues.Time.
            b.OpenElement(0, "input");
            b.AddAttribute(1, "class", "pf-in");
            b.AddAttribute(2, "id", InputId);
            b.AddAttribute(3, "type", "time");
            b.AddAttribute(4, "aria-labelledby", LabelId);
            b.AddAttribute(5, "aria-describedby", Described);
            b.AddAttribute(6, "aria-required", Required ? "true" : null);
            b.AddAttribute(7, "aria-invalid", Invalid);
            b.AddAttribute(8, "disabled", Disabled);
            b.AddAttribute(9, "value", Value?.Time);
            b.AddAttribute(10, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Set(PfValues.Time(null, e.Value?.ToString()))));
            b.CloseElement();
        },
        FormFieldKind.DateTime when DateOnly => b =>
        {
            // With DateOnly set, a DateTime question shows just a date input. It is named by
            // aria-label, "Label, date", instead of by the label span.
            b.OpenElement(0, "input");
            b.AddAttribute(1, "class", "pf-in");
            b.AddAttribute(2, "id", InputId);
            b.AddAttribute(3, "type", "date");
            b.AddAttribute(4, "aria-label", Label + ", date");
            b.AddAttribute(5, "aria-describedby", Described);
            b.AddAttribute(6, "aria-required", Required ? "true" : null);
            b.AddAttribute(7, "aria-invalid", Invalid);
            b.AddAttribute(8, "disabled", Disabled);
            b.AddAttribute(9, "value", PfValues.DateIso(Value));
            b.AddAttribute(10, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Set(PfValues.Date(Value, e.Value?.ToString(), null))));
            b.CloseElement();
        },
        FormFieldKind.DateTime => b =>
        {
            // A DateTime question is a date input and a time input side by side. The date input
            // carries InputId, the description and the required and invalid states. The time input
            // is named only by its aria-label.
            b.OpenElement(0, "span");
            b.AddAttribute(1, "class", "pf-pair");
            b.OpenElement(2, "span");
            b.AddAttribute(3, "class", "pf-pair-part");
            // The visible "Date" and "Time" captions are aria-hidden because each input already
            // has an aria-label that includes the question's label.
            b.AddMarkupContent(4, "<span class=\"pf-cell-label\" aria-hidden=\"true\">Date</span>\r\n");
            b.OpenElement(5, "input");
            b.AddAttribute(6, "class", "pf-in");
            b.AddAttribute(7, "id", InputId);
            b.AddAttribute(8, "type", "date");
            b.AddAttribute(9, "aria-label", Label + ", date");
            b.AddAttribute(10, "aria-describedby", Described);
            b.AddAttribute(11, "aria-required", Required ? "true" : null);
            b.AddAttribute(12, "aria-invalid", Invalid);
            b.AddAttribute(13, "disabled", Disabled);
            b.AddAttribute(14, "value", PfValues.DateIso(Value));
            // The date handler passes the current Value, and the time handler below also passes
            // Value. Each edit is applied to the same answer that holds both parts.
            b.AddAttribute(15, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Set(PfValues.Date(Value, e.Value?.ToString(), null))));
            b.CloseElement();
            b.CloseElement();
            b.AddMarkupContent(16, "\r\n");
            b.OpenElement(17, "span");
            b.AddAttribute(18, "class", "pf-pair-part");
            b.AddMarkupContent(19, "<span class=\"pf-cell-label\" aria-hidden=\"true\">Time</span>\r\n");
            b.OpenElement(20, "input");
            b.AddAttribute(21, "class", "pf-in");
            b.AddAttribute(22, "type", "time");
            b.AddAttribute(23, "aria-label", Label + ", time");
            b.AddAttribute(24, "disabled", Disabled);
            b.AddAttribute(25, "value", Value?.Time);
            b.AddAttribute(26, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Set(PfValues.Time(Value, e.Value?.ToString()))));
            b.CloseElement();
            b.CloseElement();
            b.CloseElement();
        },
        FormFieldKind.YesNo or FormFieldKind.Checkbox => b =>
        {
            // YesNo and Checkbox both render as PfChoices over the shared YesNo list with Single
            // set, so only one of "yes" or "no" can be picked.
            b.OpenComponent<PfChoices>(0);
            b.AddComponentParameter(1, "Options", YesNo);
            b.AddComponentParameter(2, "Selected", Picked);
            b.AddComponentParameter(3, "Single", true);
            b.AddComponentParameter(4, "Label", Label);
            b.AddComponentParameter(5, "LabelledBy", LabelId);
            b.AddComponentParameter(6, "DescribedBy", Described);
            b.AddComponentParameter(7, "Invalid", Invalid != null);
            b.AddComponentParameter(8, "Disabled", Disabled);
            // PfValues.ToggleOne receives the current answer and the tapped key to work out the
            // new single pick.
            b.AddComponentParameter(9, "OnToggle", EventCallback.Factory.Create<string>(this, k => Set(PfValues.ToggleOne(Value, k))));
            b.CloseComponent();
        },
        FormFieldKind.Select when PfRules.AsSelect(Choices.Count) => b =>
        {
            // A dropdown where the choices are too many to wrap into rows of boxes.
            b.OpenElement(0, "select");
            // PfRules.AsSelect decides from the number of choices, after any leave filtering,
            // whether a dropdown is used instead of PfChoices. Fewer choices fall to the next arm.
            b.AddAttribute(1, "class", "pf-in");
            b.AddAttribute(2, "id", InputId);
            b.AddAttribute(3, "aria-labelledby", LabelId);
            b.AddAttribute(4, "aria-describedby", Described);
            b.AddAttribute(5, "aria-required", Required ? "true" : null);
            b.AddAttribute(6, "aria-invalid", Invalid);
            b.AddAttribute(7, "disabled", Disabled);
            // The "Choose…" option has an empty value. Picking it, or any empty value, sets the
            // answer to null; anything else becomes FormValue.OfKey of the option's key.
            b.AddAttribute(8, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Set(string.IsNullOrEmpty(e.Value?.ToString())
                ? null : FormValue.OfKey(e.Value!.ToString()!))));
            b.OpenElement(9, "option");
            b.AddAttribute(10, "value");
            // The placeholder is selected only while nothing is picked. Each real option below is
            // selected when its key is in Picked.
            b.AddAttribute(11, "selected", Picked.Count == 0);
            b.AddContent(12, "Choose…");
            b.CloseElement();
            foreach (var option in Choices)
            {
                b.OpenElement(13, "option");
                b.AddAttribute(14, "value", option.Key);
                b.AddAttribute(15, "selected", Picked.Contains(option.Key));
                b.AddContent(16, option.Label);
                b.CloseElement();
            }
            b.CloseElement();
        },
        FormFieldKind.Select => b =>
        {
            b.OpenComponent<PfChoices>(0);
            b.AddComponentParameter(1, "Options", Choices);
            b.AddComponentParameter(2, "Selected", Picked);
            b.AddComponentParameter(3, "Single", true);
            b.AddComponentParameter(4, "Label", Label);
            b.AddComponentParameter(5, "LabelledBy", LabelId);
            b.AddComponentParameter(6, "DescribedBy", Described);
            b.AddComponentParameter(7, "Invalid", Invalid != null);
            b.AddComponentParameter(8, "Disabled", Disabled);
            b.AddComponentParameter(9, "OnToggle", EventCallback.Factory.Create<string>(this, k => Set(PfValues.ToggleOne(Value, k))));
            b.CloseComponent();
        },
        FormFieldKind.Codes => b =>
        {
            // Codes leave out Single, so several keys can be ticked and PfValues.ToggleSeveral
            // adds or removes one at a time. This arm uses Field.Options directly, so the leave
            // filter in Choices never applies to it.
            b.OpenComponent<PfChoices>(0);
            b.AddComponentParameter(1, "Options", Field.Options);
            b.AddComponentParameter(2, "Selected", Picked);
            b.AddComponentParameter(3, "Label", Label);
            b.AddComponentParameter(4, "LabelledBy", LabelId);
            b.AddComponentParameter(5, "DescribedBy", Described);
            b.AddComponentParameter(6, "Invalid", Invalid != null);
            b.AddComponentParameter(7, "Disabled", Disabled);
            b.AddComponentParameter(8, "OnToggle", EventCallback.Factory.Create<string>(this, k => Set(PfValues.ToggleSeveral(Value, k))));
            b.CloseComponent();
        },
        FormFieldKind.Rating => b =>
        {
            b.OpenComponent<PfChoices>(0);
            // A Rating's options come from PfRules.ScaleChoices, given what is already picked,
            // with the scale's notes alongside.
            b.AddComponentParameter(1, "Options", PfRules.ScaleChoices(Field, Picked));
            b.AddComponentParameter(2, "Selected", Picked);
            b.AddComponentParameter(3, "Single", true);
            b.AddComponentParameter(4, "Notes", PfRules.ScaleNotes(Field));
            // PfRules.BelowMinimum works from all the answers to choose which rating keys
            // PfChoices shows as disabled.
            b.AddComponentParameter(5, "DisabledKeys", PfRules.BelowMinimum(Field, Answers));
            b.AddComponentParameter(6, "Label", Label);
            b.AddComponentParameter(7, "LabelledBy", LabelId);
            b.AddComponentParameter(8, "DescribedBy", Described);
            b.AddComponentParameter(9, "Invalid", Invalid != null);
            b.AddComponentParameter(10, "Disabled", Disabled);
            b.AddComponentParameter(11, "OnToggle", EventCallback.Factory.Create<string>(this, k => Set(PfValues.ToggleOne(Value, k))));
            b.CloseComponent();
        },
        FormFieldKind.Person => b =>
        {
            // The person picker reports an Id and a name as a tuple. PfValues.Picked turns the
            // pair into the answer, so Value.Id and Value.Text come back together.
            b.OpenComponent<PfPersonPick>(0);
            b.AddComponentParameter(1, "Id", Value?.Id);
            b.AddComponentParameter(2, "Name", Value?.Text);
            b.AddComponentParameter(3, "Label", Label);
            b.AddComponentParameter(4, "Levels", Field.AuthorityLevels);
            // In Preview the picker receives RecordId 0 instead of the real one.
            b.AddComponentParameter(5, "RecordId", Preview ? 0 : RecordId);
            b.AddComponentParameter(6, "FieldKey", Field.Key);
            b.AddComponentParameter(7, "LabelledBy", LabelId);
            b.AddComponentParameter(8, "DescribedBy", Described);
            b.AddComponentParameter(9, "Disabled", Disabled);
            b.AddComponentParameter(10, "Picked", EventCallback.Factory.Create<(int?, string)>(this, p => Set(PfValues.Picked(p.Item1, p.Item2))));
            b.CloseComponent();
        },
        FormFieldKind.ClientRef => b =>
        {
            b.OpenComponent<PfPersonPick>(0);
            b.AddComponentParameter(1, "Id", Value?.Id);
            // When the answer has no text of its own, the picker starts from the ClientName
            // parameter. Clients is set so the picker lists clients.
            b.AddComponentParameter(2, "Name", Value?.Text ?? ClientName);
            b.AddComponentParameter(3, "Clients", true);
            b.AddComponentParameter(4, "Label", Label);
            b.AddComponentParameter(5, "LabelledBy", LabelId);
            b.AddComponentParameter(6, "DescribedBy", Described);
            b.AddComponentParameter(7, "Disabled", Disabled);
            b.AddComponentParameter(8, "Picked", EventCallback.Factory.Create<(int?, string)>(this, p => Set(PfValues.Picked(p.Item1, p.Item2))));
            b.CloseComponent();
        },
        FormFieldKind.Place => PlaceInput,
        FormFieldKind.Rows => b =>
        {
            // Rows, Caused and Files pass Set itself as their Changed callback, so a value from
            // these children still goes through PfValues.OrNull.
            b.OpenComponent<PfRows>(0);
            b.AddComponentParameter(1, "Field", Field);
            b.AddComponentParameter(2, "Value", Value);
            b.AddComponentParameter(3, "Writing", true);
            b.AddComponentParameter(4, "Disabled", Disabled);
            b.AddComponentParameter(5, "LabelledBy", LabelId);
            b.AddComponentParameter(6, "DescribedBy", Described);
            b.AddComponentParameter(7, "Changed", EventCallback.Factory.Create<FormValue?>(this, Set));
            b.CloseComponent();
        },
        FormFieldKind.Caused => b =>
        {
            // PfCaused receives the whole body and answer set as well as its own value.
            b.OpenComponent<PfCaused>(0);
            b.AddComponentParameter(1, "Field", Field);
            b.AddComponentParameter(2, "Body", Body);
            b.AddComponentParameter(3, "Answers", Answers);
            b.AddComponentParameter(4, "Value", Value);
            b.AddComponentParameter(5, "Writing", true);
            b.AddComponentParameter(6, "Disabled", Disabled);
            b.AddComponentParameter(7, "LabelledBy", LabelId);
            b.AddComponentParameter(8, "DescribedBy", Described);
            b.AddComponentParameter(9, "Changed", EventCallback.Factory.Create<FormValue?>(this, Set));
            b.CloseComponent();
        },
        FormFieldKind.Files => b =>
        {
            // PfDocs is given the record, the documents already attached and Preview. Both its
            // value changes and its upload results are passed up.
            b.OpenComponent<PfDocs>(0);
            b.AddComponentParameter(1, "RecordId", RecordId);
            b.AddComponentParameter(2, "Field", Field);
            b.AddComponentParameter(3, "Value", Value);
            b.AddComponentParameter(4, "Documents", Documents);
            b.AddComponentParameter(5, "Writing", true);
            b.AddComponentParameter(6, "Disabled", Disabled);
            b.AddComponentParameter(7, "Label", Label);
            b.AddComponentParameter(8, "LabelledBy", LabelId);
            b.AddComponentParameter(9, "DescribedBy", Described);
            b.AddComponentParameter(10, "Preview", Preview);
            b.AddComponentParameter(11, "Changed", EventCallback.Factory.Create<FormValue?>(this, Set));
            b.AddComponentParameter(12, "Uploaded", EventCallback.Factory.Create<FormRecordDto>(this, Uploaded));
            b.CloseComponent();
        },
        FormFieldKind.Paragraph => Paragraphs,
        FormFieldKind.Score => ScoreView,
        // The reports somebody has already filed, named back to them.
        FormFieldKind.Sheet when Field.RecentDays > 0 => RecentView,
        FormFieldKind.Sheet when CashOut is not null && PfCashOutRules.IsPart(Field.Key) => b =>
        {
            // The Sheet arms are tried in order and the first match wins. A Sheet with RecentDays
            // above zero always shows the recent reports, even when a cash-out, pay-query or leave
            // rule would also recognise its key.
            b.OpenComponent<PfCashOutPart>(0);
            b.AddComponentParameter(1, "CashOut", CashOut);
            b.CloseComponent();
        },
        FormFieldKind.Sheet when !Preview && PfPayQueryRules.IsPart(Field.Key) => b =>
        {
            // The pay-query part is skipped in Preview. That key then falls through to the next
            // matching arm, ending at the plain note.
            b.OpenComponent<PfPayQueryPart>(0);
            b.AddComponentParameter(1, "RecordId", RecordId);
            b.CloseComponent();
        },
        FormFieldKind.Sheet when Leave is not null && PfLeaveRules.IsPart(Field.Key) => b =>
        {
            // PfLeavePart is told which leave part to show by the question's key. A report opened
            // from it is passed up through OnOpen.
            b.OpenComponent<PfLeavePart>(0);
            b.AddComponentParameter(1, "Leave", Leave);
            b.AddComponentParameter(2, "Part", Field.Key);
            b.AddComponentParameter(3, "OnOpen", EventCallback.Factory.Create<int>(this, OnOpen));
            b.CloseComponent();
        },
        FormFieldKind.Sheet when !Preview && Leave is not null && PfLeaveRules.IsReportPart(Field.Key) => b =>
        {
            b.OpenComponent<PfLeaveReportPart>(0);
            b.AddComponentParameter(1, "RecordId", RecordId);
            b.AddComponentParameter(2, "Writing", true);
            b.AddComponentParameter(3, "OnOpen", EventCallback.Factory.Create<int>(this, OnOpen));
            // Leave is already known to be non-null from the arm's condition.
            b.AddComponentParameter(4, "After", Leave!.Preview);
            b.CloseComponent();
        },
        FormFieldKind.Sheet when !Preview && RecordId > 0 && Field.Key == "lia" => b =>
        {
            // Runs only on a saved record outside Preview, for the key "lia". It is given the date
            // answered under the key "start", or null when that is unanswered, and the whole
            // answer set.
            b.OpenComponent<PfLeaveAdvancePart>(0);
            b.AddComponentParameter(1, "RecordId", RecordId);
            b.AddComponentParameter(2, "Start", Answers.GetValueOrDefault("start")?.Date);
            b.AddComponentParameter(3, "OnOpen", EventCallback.Factory.Create<int>(this, OnOpen));
            b.AddComponentParameter(4, "After", Answers);
            b.CloseComponent();
        },
        FormFieldKind.Sheet => b =>
        {
            // Any other Sheet is just its fixed text, shown as a note.
            b.OpenElement(0, "p");
            b.AddAttribute(1, "class", "pf-note");
            b.AddContent(2, Field.Text);
            b.CloseElement();
        },
        FormFieldKind.Policy => b =>
        {
            // The Policy text becomes the tick's own label, with " (required)" appended when
            // Required, because HasLabel gives a Policy no label span.
            b.OpenElement(0, "span");
            b.AddAttribute(1, "class", "fm-fb");
            b.OpenComponent<PfTick>(2);
            b.AddComponentParameter(3, "Label", Field.Text + (Required ? " (required)" : ""));
            b.AddComponentParameter(4, "Checked", Value?.Flag == true);
            b.AddComponentParameter(5, "Disabled", Disabled);
            b.AddComponentParameter(6, "DescribedBy", Described);
            b.AddComponentParameter(7, "Required", Required);
            b.AddComponentParameter(8, "Invalid", Invalid != null);
            // Ticking stores a value with Flag true. Unticking stores null rather than a false
            // flag, so an unticked policy reads as unanswered.
            b.AddComponentParameter(9, "Toggled", EventCallback.Factory.Create<bool>(this, on => Set(on ? new FormValue { Flag = true } : null)));
            b.CloseComponent();
            // The policy line for this record and field is shown under the tick in writing and
            // again in reading.
            b.OpenComponent<FormPolicyLine>(10);
            b.AddComponentParameter(11, "RecordId", RecordId);
            b.AddComponentParameter(12, "Field", Field);
            b.CloseComponent();
            b.CloseElement();
        },
        _ => b => b.AddMarkupContent(0, "<p class=\"pf-note\">This question is answered on the PC.</p>"),
    };

    /// <summary>A full-width box, rows proportioned from the size the
    /// question declared.</summary>
    private RenderFragment LongBox => b =>
    {
        // Used for every LongText question, alone or stacked above the plan picks. It sends its
        // text on every keystroke.
        b.OpenElement(0, "textarea");
        b.AddAttribute(1, "class", "pf-in");
        b.AddAttribute(2, "id", InputId);
        // Rows gives 3 for Short, 10 for Long, and 6 for any other size.
        b.AddAttribute(3, "rows", Rows);
        b.AddAttribute(4, "aria-labelledby", LabelId);
        b.AddAttribute(5, "aria-describedby", Described);
        b.AddAttribute(6, "aria-required", Required ? "true" : null);
        b.AddAttribute(7, "aria-invalid", Invalid);
        b.AddAttribute(8, "disabled", Disabled);
        b.AddAttribute(9, "autocomplete", Secret ? "off" : null);
        // Spellcheck is switched on for ordinary long answers and off for sensitive ones.
        b.AddAttribute(10, "spellcheck", Secret ? "false" : "true");
        b.AddAttribute(11, "value", Value?.Text);
        // Both this handler and AddPick build the answer with PfValues.Text, so a pick and a typed
        // edit are shaped the same way.
        b.AddAttribute(12, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Set(PfValues.Text(Field, e.Value?.ToString()))));
        b.CloseElement();
    };

    /// <summary>A plan picked from the client's list, added to the box.</summary>
    private Task AddPick(string who) => Set(PfValues.Text(Field, PfRules.AddPick(Value?.Text, who)));

    /// <summary>
    /// Any size other than Short or Long, including the default, gets 6 rows.
    /// </summary>
    private int Rows => Field.Size switch { FormTextSize.Short => 3, FormTextSize.Long => 10, _ => 6 };

    /// <summary>
    /// Loads meeting places only for a Place question being written outside Preview. Because of the
    /// check against _placesFor, it fetches once per change of client, not on every parameter set.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // While ClientId and _placesFor are both null, the method returns at once. No client means
        // nothing to fetch, and PlaceInput asks for a client first.
        if (Field.Kind != FormFieldKind.Place || !Writing || Preview || ClientId == _placesFor)
            return;
        // _placesFor is recorded before the await. If the client changes from 7 to 9 while 7's
        // places are loading, the second call sets it to 9, and the late result for 7 is dropped
        // by the check after the await.
        _placesFor = ClientId;
        // Clearing the list makes PlaceInput show the loading note until the fetch completes.
        _places = null;
        if (ClientId is not int id) return;
        List<MeetingPlaceDto>? loaded;
        // A failed fetch leaves an empty list, so the dropdown then offers only the placeholder
        // and "Somewhere else".
        try { loaded = await Api.GetMeetingPlacesAsync(id); }
        catch (Exception) { loaded = new(); }
        // Only the places of the client still chosen are kept.
        if (_placesFor == id) _places = loaded;
    }

    /// <summary>
    /// Null means not loaded for the current client. An empty list means loaded with no places.
    /// </summary>
    private List<MeetingPlaceDto>? _places;
    /// <summary>
    /// The client id whose places were last requested, compared on each parameter set.
    /// </summary>
    private int? _placesFor;

    /// <summary>The client's own places, chosen from a list rather than
    /// typed again on every report, or an address somewhere else.</summary>
    private RenderFragment PlaceInput => Preview ? b =>
        b.AddMarkupContent(0, "<p class=\"pf-note\">The client's places are listed here once the client is chosen on a real form.</p>\r\n")
    : ClientId is null ? b =>
        b.AddMarkupContent(0, "<p class=\"pf-note\">Choose the client first. Their places are listed here.</p>\r\n")
    : _places is null ? b =>
        b.AddMarkupContent(0, "<p class=\"pf-note\" role=\"status\">Loading the client's places…</p>\r\n")
    : b =>
    {
        // The select lists the placeholder, each of the client's places, and a "Somewhere else"
        // option. Choosing "Somewhere else" adds a typed address box below.
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "pf-addr");
        b.OpenElement(2, "select");
        b.AddAttribute(3, "class", "pf-in");
        b.AddAttribute(4, "id", InputId);
        b.AddAttribute(5, "aria-labelledby", LabelId);
        b.AddAttribute(6, "aria-describedby", Described);
        b.AddAttribute(7, "disabled", Disabled);
        b.AddAttribute(8, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, PickPlace));
        b.OpenElement(9, "option");
        b.AddAttribute(10, "value");
        // The placeholder is selected only when the answer names no place and "somewhere else" is
        // not in effect.
        b.AddAttribute(11, "selected", !PlaceIsElsewhere && Value?.Id == null);
        b.AddContent(12, "Choose one of the client's places…");
        b.CloseElement();
        foreach (var p in _places!)
        {
            b.OpenElement(13, "option");
            // Options carry the place Id as their value. PickPlace parses it back and matches it
            // against the loaded list.
            b.AddAttribute(14, "value", p.Id);
            b.AddAttribute(15, "selected", Value?.Id == p.Id);
            b.AddContent(16, p.DisplayTitle);
            b.AddContent(17, " · ");
            b.AddContent(18, p.DisplayAddress);
            b.CloseElement();
        }
        b.OpenElement(19, "option");
        // "elsewhere" is the one non-numeric value, and PickPlace tests for it by name.
        b.AddAttribute(20, "value", "elsewhere");
        b.AddAttribute(21, "selected", PlaceIsElsewhere);
        b.AddContent(22, "Somewhere else");
        b.CloseElement();
        b.CloseElement();
        // The address box appears while PlaceIsElsewhere holds, either from the local flag or
        // because FormPlaces.IsSomewhereElse accepts the stored answer.
        if (PlaceIsElsewhere)
        {
            b.OpenElement(23, "span");
            b.AddAttribute(24, "class", "pf-help");
            // The "Address" caption gets its own id so the box below can be labelled by the
            // question's label and this caption together.
            b.AddAttribute(25, "id", LabelId + "-else");
            b.AddContent(26, "Address");
            b.CloseElement();
            b.OpenComponent<PfAddressInput>(27);
            b.AddComponentParameter(28, "InputId", InputId + "-else");
            // Two ids separated by a space, so the accessible name reads as the question's label
            // followed by "Address".
            b.AddComponentParameter(29, "LabelledBy", LabelId + " " + LabelId + "-else");
            b.AddComponentParameter(30, "DescribedBy", Described);
            b.AddComponentParameter(31, "Disabled", Disabled);
            // The box shows the stored text only when the answer has no place Id. A previously
            // picked place never appears as typed text.
            b.AddComponentParameter(32, "Value", Value?.Id is null ? Value?.Text : null);
            // Passed to the address input so it can keep a typed address when no lookup result
            // matches.
            b.AddComponentParameter(33, "TypedWhenNotFound", true);
            b.AddComponentParameter(34, "Changed", EventCallback.Factory.Create<string>(this, SetElsewhere));
            b.CloseComponent();
        }
        b.CloseElement();
    };

    /// <summary>Somewhere other than one of the client's own places.</summary>
    private bool PlaceIsElsewhere => _placeElsewhere || FormPlaces.IsSomewhereElse(Value);

    /// <summary>Typed somewhere else, kept until a choice above goes back.</summary>
    private bool _placeElsewhere;

    /// <summary>
    /// Marks the answer as somewhere else before saving it. The box then stays open even if
    /// FormPlaces.IsSomewhereElse would not recognise the new text on its own.
    /// </summary>
    private Task SetElsewhere(string? address)
    {
        _placeElsewhere = true;
        return Set(PfValues.Text(Field, address));
    }

    /// <summary>
    /// Handles every choice in the place dropdown. A known place Id stores that Id with its title
    /// and address. Any other value, including "elsewhere" and the empty placeholder, stores null.
    /// </summary>
    private Task PickPlace(ChangeEventArgs e)
    {
        // Only "elsewhere" sets the flag. Picking a place or the placeholder clears it again,
        // which closes the address box.
        _placeElsewhere = e.Value?.ToString() == "elsewhere";
        // For example, choosing id 12 when a place with Id 12 is loaded stores Id 12 with the text
        // "Title · Address". An id not in the list falls back to null, as if nothing had been
        // chosen.
        return int.TryParse(e.Value?.ToString(), out var id)
            && _places?.FirstOrDefault(p => p.Id == id) is { } p
            ? Set(new FormValue { Id = id, Text = p.DisplayTitle + " · " + p.DisplayAddress })
            : Set(null);
    }

    /// <summary>
    /// Recomputed from the body, the field and all answers on every render, so the score follows
    /// ratings given elsewhere on the form.
    /// </summary>
    private RenderFragment ScoreView => Score(FormRatings.Of(Body, Field, Answers));

    /// <summary>The scale's own summary of the ratings given.</summary>
    private RenderFragment Score(FormRatings.Summary s) => b =>
    {
        // The summary is a polite live region, so a screen reader announces a changed score
        // without moving focus.
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "pf-facts");
        b.AddAttribute(2, "aria-live", "polite");
        // Each fact is one label-and-value pair. The suggested word always follows, and the
        // sub-line only when it has text.
        foreach (var row in s.Facts)
        {
            b.OpenElement(3, "span");
            b.OpenElement(4, "span");
            b.AddAttribute(5, "class", "pf-meta");
            b.AddContent(6, row.Label);
            b.CloseElement();
            b.OpenElement(7, "b");
            b.AddContent(8, row.Value);
            b.CloseElement();
            b.CloseElement();
        }
        b.OpenElement(9, "span");
        b.AddMarkupContent(10, "<span class=\"pf-meta\">Suggested</span>");
        b.OpenElement(11, "b");
        b.AddContent(12, s.Word);
        b.CloseElement();
        b.CloseElement();
        if (s.Sub is { Length: > 0 })
        {
            b.OpenElement(13, "span");
            b.AddAttribute(14, "class", "pf-help");
            b.AddContent(15, s.Sub);
            b.CloseElement();
        }
        b.CloseElement();
    };

    /// <summary>This account's own recent reports for this field, each
    /// opened with one tap.</summary>
    private RenderFragment RecentView
    {
        // The fragment is chosen again each time the property is read, from the Recent entry for
        // this field's key.
        get
        {
            // No Recent dictionary, or no entry for this key, shows the note about the client
            // being known. An entry with no rows says none were found in the window.
            if (Recent is null || !Recent.TryGetValue(Field.Key, out var rows))
                return b => b.AddMarkupContent(0, "<p class=\"pf-note\">Read when the client is known.</p>\r\n");
            if (rows.Count == 0)
                return b =>
                {
                    b.OpenElement(0, "p");
                    b.AddAttribute(1, "class", "pf-note");
                    // The count comes from the field. For example, with RecentDays 30 the note
                    // reads "None in the last 30 days."
                    b.AddContent(2, $"None in the last {Field.RecentDays} days.");
                    b.CloseElement();
                    b.AddMarkupContent(3, "\r\n");
                };
            return b =>
            {
                b.OpenElement(0, "div");
                b.AddAttribute(1, "class", "pf-recent");
                foreach (var row in rows)
                {
                    b.OpenElement(2, "button");
                    b.AddAttribute(3, "type", "button");
                    b.AddAttribute(4, "class", "pf-recent-row");
                    // Each button opens its own row's report through OnOpen, because the foreach
                    // variable is captured fresh on every pass.
                    b.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnOpen.InvokeAsync(row.Id)));
                    b.OpenElement(6, "span");
                    b.AddAttribute(7, "class", "pf-recent-ref");
                    // A row with no reference is shown as "A report".
                    b.AddContent(8, row.Reference ?? "A report");
                    b.CloseElement();
                    b.OpenElement(9, "span");
                    b.AddAttribute(10, "class", "pf-meta");
                    // Empty and null parts are dropped before joining. For example, Detail "Fall",
                    // no filed date, Level "High" and an empty Status give "Fall · High".
                    b.AddContent(11, string.Join(" · ", new[] { row.Detail, row.Filed is { } filed ? PfRules.Date(filed) : null, row.Level, row.Status }.Where(s => !string.IsNullOrEmpty(s))));
                    b.CloseElement();
                    b.CloseElement();
                }
                b.CloseElement();
            };
        }
    }

    /// <summary>The client named on the report this is part of.</summary>
    private int? ClientId =>
        Body.AllFields().FirstOrDefault(f => f.Kind == FormFieldKind.ClientRef) is { } cf
        && Answers.TryGetValue(cf.Key, out var v) ? v.Id : null;

    /// <summary>
    /// Each paragraph of the field is rendered through Paragraph, inside one fixed-text block.
    /// </summary>
    private RenderFragment Paragraphs => b =>
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "pf-fixed");
        // Every paragraph uses the same sequence number because each is its own fragment. The loop
        // changes only how many there are.
        foreach (var p in Field.Paragraphs)
            b.AddContent(2, Paragraph(p));
        b.CloseElement();
    };

    /// <summary>One paragraph, shown as text, or as a link that opens in
    /// another window where the whole paragraph is one https address.</summary>
    private static RenderFragment Paragraph(string p)
    {
        // A paragraph becomes a link only when its trimmed text parses as an absolute https
        // address. Plain text, http addresses, and addresses with other words around them stay
        // text.
        if (!Uri.TryCreate(p.Trim(), UriKind.Absolute, out var link) || link.Scheme != Uri.UriSchemeHttps)
            return b =>
            {
                b.OpenElement(0, "p");
                b.AddContent(1, p);
                b.CloseElement();
            };
        return b =>
        {
            b.OpenElement(0, "p");
            b.OpenElement(1, "a");
            b.AddAttribute(2, "class", "pf-link");
            // The link target is the parsed address, not the raw paragraph text.
            b.AddAttribute(3, "href", link.AbsoluteUri);
            b.AddAttribute(4, "target", "_blank");
            // Opens in a new window, and noopener keeps the opened page from reaching this window
            // through window.opener.
            b.AddAttribute(5, "rel", "noopener");
            b.AddContent(6, "Open it on ");
            // The visible text names only the host, for example "Open it on " followed by the
            // site's host name.
            b.AddContent(7, link.Host);
            b.CloseElement();
            b.CloseElement();
            b.AddMarkupContent(8, "\r\n");
        };
    }

    /// <summary>
    /// Three layouts: a Criterion question in either mode, any other question being read, and any
    /// other question being written. All three put the label span under LabelId so inputs can point
    /// at it.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Criterion questions ignore the Input and Reading switches entirely and build their own
        // rating, comment, evidence and self-assessment layout.
        if (Field.Kind == FormFieldKind.Criterion)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "pf-q");
            // data-bad here depends on Problem alone. The write branch below also counts Over.
            __builder.AddAttribute(2, "data-bad", Problem == null ? null : "1");
            __builder.OpenElement(3, "span");
            __builder.AddAttribute(4, "class", "pf-label");
            __builder.AddAttribute(5, "id", LabelId);
            __builder.AddContent(6, Field.Label);
            // The Required tag appears only while writing. A Criterion's label uses the raw
            // Field.Label, not the computed Label.
            if (Writing && Required)
                __builder.AddMarkupContent(7, "<span class=\"pf-req\">Required</span>");
            // The "Critical practice" pill marks the criterion itself. The "Critical action
            // required" line lower down depends on the rating given.
            if (Field.Critical)
                __builder.AddMarkupContent(8, "<span class=\"pf-pill\">Critical practice</span>");
            __builder.CloseElement();
            // The standard and the evidence hints are shown only when they have text.
            var std = Field.Standard;
            if (std is { Length: > 0 })
            {
                __builder.OpenElement(9, "span");
                __builder.AddAttribute(10, "class", "pf-help");
                __builder.AddContent(11, std);
                __builder.CloseElement();
            }
            var evidence = Field.Evidence;
            if (evidence is { Length: > 0 })
            {
                __builder.OpenElement(12, "span");
                __builder.AddAttribute(13, "class", "pf-help");
                __builder.AddMarkupContent(14, "<b>Evidence to consider</b> · ");
                __builder.AddContent(15, evidence);
                __builder.CloseElement();
            }
            // Shown only when the field names a self key and the client's answers contain it. The
            // client's rating is shown as a word and is never editable here.
            var self = SelfOf();
            if (self is not null)
            {
                __builder.OpenElement(16, "span");
                __builder.AddAttribute(17, "class", "pf-help");
                __builder.AddMarkupContent(18, "<b>Their self assessment</b> · ");
                // An answer whose rating does not match a mark on the scale reads "Not rated".
                __builder.AddContent(19, FormRatings.MarkOf(Body, Field, self)?.Word ?? "Not rated");
                // The client's comment follows the rating after " · " only when there is one.
                __builder.AddContent(20, self.Text is { Length: > 0 } t ? " · " + t : "");
                __builder.CloseElement();
            }
            // Writing shows rating boxes plus a comment box. Reading shows the rating words and
            // any comment.
            if (Writing)
            {
                __builder.OpenComponent<PfChoices>(21);
                // The options are the scale's marks in order. An unknown scale gives an empty
                // list, so no boxes appear.
                __builder.AddComponentParameter(22, "Options", RatingMarks);
                __builder.AddComponentParameter(23, "Selected", Picked);
                __builder.AddComponentParameter(24, "Single", true);
                __builder.AddComponentParameter(25, "Label", Field.Label);
                __builder.AddComponentParameter(26, "LabelledBy", LabelId);
                // The description points at MetaId only when a problem exists, because the span
                // with that id is rendered only in that case.
                __builder.AddComponentParameter(27, "DescribedBy", Problem == null ? null : MetaId);
                __builder.AddComponentParameter(28, "Invalid", Problem != null);
                __builder.AddComponentParameter(29, "Disabled", Disabled);
                // The rating boxes and the comment box both edit the one answer: the picked mark
                // is read from Value.Keys and the comment from Value.Text. PfValues.Mark and
                // PfValues.Comment each receive the current Value.
                __builder.AddComponentParameter(30, "OnToggle", EventCallback.Factory.Create<string>(this, k => Set(PfValues.Mark(Value, k))));
                __builder.CloseComponent();
                // Once a mark is picked, its meaning is shown under the boxes.
                if (FormRatings.MarkOf(Body, Field, Value) is { } mark)
                {
                    __builder.OpenElement(31, "span");
                    __builder.AddAttribute(32, "class", "pf-help");
                    __builder.AddContent(33, mark.Meaning);
                    __builder.CloseElement();
                }
                __builder.OpenElement(34, "textarea");
                __builder.AddAttribute(35, "class", "pf-in");
                __builder.AddAttribute(36, "rows", "3");
                __builder.AddAttribute(37, "aria-label", CommentLabel + " for " + Field.Label);
                __builder.AddAttribute(38, "placeholder", CommentLabel);
                __builder.AddAttribute(39, "disabled", Disabled);
                __builder.AddAttribute(40, "value", Value?.Text);
                // The comment is sent on every keystroke, like other long text.
                __builder.AddAttribute(41, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Set(PfValues.Comment(Value, e.Value?.ToString()))));
                __builder.CloseElement();
            }
            else
            {
                __builder.OpenElement(42, "span");
                __builder.AddAttribute(43, "class", "pf-value");
                // data-empty and "Not rated" are both driven by whether the answer matches a mark
                // on the scale.
                __builder.AddAttribute(44, "data-empty", FormRatings.MarkOf(Body, Field, Value) == null ? "1" : null);
                __builder.AddContent(45, FormRatings.MarkOf(Body, Field, Value) == null ? "Not rated" : FormRatings.ReadWords(Body, Field, Value));
                __builder.CloseElement();
                // A comment is shown under the rating only when it has text.
                if (Value?.Text is { Length: > 0 } comment)
                {
                    __builder.OpenElement(46, "span");
                    __builder.AddAttribute(47, "class", "pf-value");
                    __builder.AddContent(48, comment);
                    __builder.CloseElement();
                }
            }
            // FormRatings.CriticalNow is checked in both modes, so the warning shows while the
            // rating is being given and again when it is read.
            if (FormRatings.CriticalNow(Body, Field, Value))
                __builder.AddMarkupContent(49, "<span class=\"pf-bad\">Critical action required</span>");
            // The problem text takes MetaId, which matches the DescribedBy given to the rating
            // boxes above.
            if (Problem is { } weRaised)
            {
                __builder.OpenElement(50, "span");
                __builder.AddAttribute(51, "class", "pf-bad");
                __builder.AddAttribute(52, "id", MetaId);
                __builder.AddContent(53, weRaised);
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        else if (!Writing)
        {
            // Read mode: the label span, when the kind has one, followed by whatever the Reading
            // switch produces.
            __builder.OpenElement(54, "div");
            __builder.AddAttribute(55, "class", "pf-q pf-read");
            if (HasLabel)
            {
                __builder.OpenElement(56, "span");
                __builder.AddAttribute(57, "class", "pf-label");
                __builder.AddAttribute(58, "id", LabelId);
                __builder.AddContent(59, Label);
                __builder.CloseElement();
            }
            // The Reading arms are tried in order. Paragraph, Policy, Rows with rows, Caused,
            // Files, Score, the Sheet parts and a ClientRef known only by Id all come before the
            // empty check, so they render even with no answer. Every later arm can rely on a
            // non-empty Value.
            __builder.AddContent(60, Reading);
            __builder.CloseElement();
        }
        else
        {
            // Write mode: label and tags, the input for the kind, then the help or problem row and
            // the optional grammar helper.
            __builder.OpenElement(61, "div");
            __builder.AddAttribute(62, "class", "pf-q");
            // The question is marked bad for a decided problem or for text over its maximum
            // length.
            __builder.AddAttribute(63, "data-bad", Problem == null && !Over ? null : "1");
            if (HasLabel)
            {
                __builder.OpenElement(64, "span");
                __builder.AddAttribute(65, "class", "pf-label");
                __builder.AddAttribute(66, "id", LabelId);
                __builder.AddContent(67, Label);
                // Both Required and the Later note depend on WriteStep, so one field can show
                // either, or both, at different steps.
                if (Required)
                    __builder.AddMarkupContent(68, "<span class=\"pf-req\">Required</span>");
                // The Later text comes from PfRules.NeededLater and appears inside the label span.
                if (Later is { } nb)
                {
                    __builder.OpenElement(69, "span");
                    __builder.AddAttribute(70, "class", "pf-later");
                    __builder.AddContent(71, nb);
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            // In the Input switch, an arm with a condition is placed above the plain arm for the
            // same kind, so it is tried first. For example, an address-lookup Text gets
            // PfAddressInput, and a DateTime with DateOnly gets a single date box. Kinds the
            // switch does not name show the PC note.
            __builder.AddContent(72, Input);
            // The row is rendered when there is something to say: help or problem text, a counter,
            // or the encryption note. Its span must exist whenever Described points at MetaId.
            if (MetaLine is { Length: > 0 } || Counted || Secret)
            {
                __builder.OpenElement(73, "span");
                __builder.AddAttribute(74, "class", "pf-meta-row");
                __builder.OpenElement(75, "span");
                // The same span switches to the problem style when Problem is set or the text is
                // over length.
                __builder.AddAttribute(76, "class", Problem == null && !Over ? "pf-help" : "pf-bad");
                __builder.AddAttribute(77, "id", MetaId);
                __builder.AddContent(78, MetaLine);
                // For a sensitive field the encryption note is added after the help text, joined
                // by " · " only when there is help text before it.
                __builder.AddContent(79, Secret ? (MetaLine is { Length: > 0 } ? " · " : "") + "Kept encrypted. It is shown only on this form." : "");
                __builder.CloseElement();
                // The counter appears only for counted fields. It sits beside the help span rather
                // than inside it.
                if (Counted)
                {
                    __builder.OpenElement(80, "span");
                    __builder.AddAttribute(81, "class", "pf-count");
                    __builder.AddAttribute(82, "data-over", Over ? "1" : null);
                    // For example, 120 characters in a field with MaxLength 500 reads "120 / 500".
                    __builder.AddContent(83, $"{TextLength} / {Field.MaxLength}");
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            // The grammar helper is offered only for long text, only when the Grammar parameter
            // allows it, and never for a sensitive field. It is given the text but no callback.
            if (Grammar && Field.Kind == FormFieldKind.LongText && !Secret)
            {
                __builder.OpenComponent<PfGrammar>(84);
                __builder.AddComponentParameter(85, "Value", Value?.Text);
                __builder.AddComponentParameter(86, "Label", Label);
                __builder.AddComponentParameter(87, "Disabled", Disabled);
                __builder.CloseComponent();
            }
            __builder.CloseElement();
        }
    }

    /// <summary>What it says when this is read rather than filled in.</summary>
    private RenderFragment Reading => Field.Kind switch
    {
        FormFieldKind.Paragraph => Paragraphs,
        FormFieldKind.Policy => b =>
        {
            // The policy text with "Confirmed" only when Flag is true. Any other answer, including
            // none, reads "Not confirmed".
            b.OpenElement(0, "span");
            b.AddAttribute(1, "class", "fm-fb");
            b.OpenElement(2, "span");
            b.AddAttribute(3, "class", "pf-value");
            b.AddContent(4, Field.Text);
            b.OpenElement(5, "span");
            b.AddAttribute(6, "class", "pf-meta");
            // The leading space separates the status from the policy text, which sits in the same
            // span.
            b.AddContent(7, Value?.Flag == true ? " Confirmed" : " Not confirmed");
            b.CloseElement();
            b.CloseElement();
            b.OpenComponent<FormPolicyLine>(8);
            b.AddComponentParameter(9, "RecordId", RecordId);
            b.AddComponentParameter(10, "Field", Field);
            b.CloseComponent();
            b.CloseElement();
        },
        FormFieldKind.Rows when Value?.Rows is { Count: > 0 } => b =>
        {
            // Read-mode PfRows is given no Writing flag and no Changed callback. Rows with no
            // entries do not match this arm and fall through to the later arms.
            b.OpenComponent<PfRows>(0);
            b.AddComponentParameter(1, "Field", Field);
            b.AddComponentParameter(2, "Value", Value);
            b.AddComponentParameter(3, "LabelledBy", LabelId);
            b.CloseComponent();
        },
        FormFieldKind.Caused => b =>
        {
            // Caused renders the same child in reading, without Writing, Disabled or Changed.
            b.OpenComponent<PfCaused>(0);
            b.AddComponentParameter(1, "Field", Field);
            b.AddComponentParameter(2, "Body", Body);
            b.AddComponentParameter(3, "Answers", Answers);
            b.AddComponentParameter(4, "Value", Value);
            b.AddComponentParameter(5, "LabelledBy", LabelId);
            b.CloseComponent();
        },
        FormFieldKind.Files => b =>
        {
            // Files in reading lists the documents through PfDocs without the upload callbacks or
            // Preview.
            b.OpenComponent<PfDocs>(0);
            b.AddComponentParameter(1, "RecordId", RecordId);
            b.AddComponentParameter(2, "Field", Field);
            b.AddComponentParameter(3, "Value", Value);
            b.AddComponentParameter(4, "Documents", Documents);
            b.AddComponentParameter(5, "Label", Label);
            b.AddComponentParameter(6, "LabelledBy", LabelId);
            b.CloseComponent();
        },
        FormFieldKind.Score => ScoreView,
        FormFieldKind.Sheet when Field.RecentDays > 0 => RecentView,
        FormFieldKind.Sheet when CashOut is not null && PfCashOutRules.IsPart(Field.Key) => b =>
        {
            // The Sheet arms here repeat the Input ones in the same order, so a Sheet shows the
            // same part whichever mode it is in.
            b.OpenComponent<PfCashOutPart>(0);
            b.AddComponentParameter(1, "CashOut", CashOut);
            b.CloseComponent();
        },
        FormFieldKind.Sheet when !Preview && PfPayQueryRules.IsPart(Field.Key) => b =>
        {
            // Skipped in Preview, so a pay-query key then falls through to the next matching Sheet
            // arm.
            b.OpenComponent<PfPayQueryPart>(0);
            b.AddComponentParameter(1, "RecordId", RecordId);
            b.CloseComponent();
        },
        FormFieldKind.Sheet when Leave is not null && PfLeaveRules.IsPart(Field.Key) => b =>
        {
            // The same leave part is shown, with OnOpen passed through for opening linked reports.
            b.OpenComponent<PfLeavePart>(0);
            b.AddComponentParameter(1, "Leave", Leave);
            b.AddComponentParameter(2, "Part", Field.Key);
            b.AddComponentParameter(3, "OnOpen", EventCallback.Factory.Create<int>(this, OnOpen));
            b.CloseComponent();
        },
        FormFieldKind.Sheet when !Preview && Leave is not null && PfLeaveRules.IsReportPart(Field.Key) => b =>
        {
            // The only difference from the write arm is Writing set to false.
            b.OpenComponent<PfLeaveReportPart>(0);
            b.AddComponentParameter(1, "RecordId", RecordId);
            // The leave report part is told it is being read.
            b.AddComponentParameter(2, "Writing", false);
            b.AddComponentParameter(3, "OnOpen", EventCallback.Factory.Create<int>(this, OnOpen));
            b.AddComponentParameter(4, "After", Leave!.Preview);
            b.CloseComponent();
        },
        FormFieldKind.Sheet when !Preview && RecordId > 0 && Field.Key == "lia" => b =>
        {
            // Uses the same "start" answer and whole answer set as in writing.
            b.OpenComponent<PfLeaveAdvancePart>(0);
            b.AddComponentParameter(1, "RecordId", RecordId);
            b.AddComponentParameter(2, "Start", Answers.GetValueOrDefault("start")?.Date);
            b.AddComponentParameter(3, "OnOpen", EventCallback.Factory.Create<int>(this, OnOpen));
            b.AddComponentParameter(4, "After", Answers);
            b.CloseComponent();
        },
        FormFieldKind.Sheet => b =>
        {
            // The fallback Sheet shows its fixed text in both modes.
            b.OpenElement(0, "p");
            b.AddAttribute(1, "class", "pf-note");
            b.AddContent(2, Field.Text);
            b.CloseElement();
        },
        FormFieldKind.ClientRef when Value?.Id is not null && Value.Text is null && ClientName is not null => b =>
        {
            // A client answer saved with an Id but no name is shown using the ClientName parameter
            // instead of "Not answered".
            b.OpenElement(0, "span");
            b.AddAttribute(1, "class", "pf-value");
            b.AddContent(2, ClientName);
            b.CloseElement();
        },
        _ when Value == null || Value.IsEmpty => b =>
            b.AddMarkupContent(0, "<span class=\"pf-value\" data-empty=\"1\">Not answered</span>"),
        _ when Secret && !_shown => b =>
        {
            // A non-empty sensitive answer starts hidden. Show sets _shown, and the next render
            // falls through to the arms below.
            b.OpenElement(0, "span");
            b.AddAttribute(1, "class", "pf-secret");
            b.OpenElement(2, "span");
            b.AddAttribute(3, "class", "pf-value");
            b.AddAttribute(4, "data-empty", "1");
            // The placeholder is marked data-empty so it is styled like an unanswered value,
            // though an answer exists.
            b.AddContent(5, "Hidden. Press Show to read it.");
            b.CloseElement();
            b.OpenElement(6, "button");
            b.AddAttribute(7, "type", "button");
            b.AddAttribute(8, "class", "pf-link");
            b.AddAttribute(9, "aria-label", "Show " + Label);
            // A handler created through EventCallback.Factory on this component causes a re-render
            // after it runs, so setting the flag is enough to reveal the answer.
            b.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _shown = true; }));
            b.AddContent(11, "Show");
            b.CloseElement();
            b.CloseElement();
        },
        FormFieldKind.Rating => b =>
        {
            // The rating's words come from PfRules.ReadWords. The note of the first scale level
            // whose key is among the picked keys is added when it has text.
            b.OpenElement(0, "span");
            b.AddAttribute(1, "class", "pf-value");
            b.AddContent(2, PfRules.ReadWords(Field, Value));
            // Value cannot be null or empty here, because the empty check comes earlier in the
            // switch.
            if (Field.ScaleLevels.FirstOrDefault(l => Value!.Keys.Contains(l.Key))?.Note is { Length: > 0 } level)
            {
                b.OpenElement(3, "span");
                b.AddAttribute(4, "class", "pf-help");
                b.AddContent(5, level);
                b.CloseElement();
            }
            b.CloseElement();
        },
        FormFieldKind.Person or FormFieldKind.ClientRef or FormFieldKind.Place => b =>
        {
            // Person, ClientRef and Place answers show their stored text, or "Chosen" when only an
            // Id was saved.
            b.OpenElement(0, "span");
            b.AddAttribute(1, "class", "pf-value");
            // A ClientRef known only by Id has already been handled above when ClientName is set,
            // so "Chosen" is reached only without it.
            b.AddContent(2, Value!.Text ?? "Chosen");
            b.CloseElement();
        },
        _ when Secret => b =>
        {
            // A revealed sensitive answer of any other kind, with a Hide button that sets _shown
            // back to false.
            b.OpenElement(0, "span");
            b.AddAttribute(1, "class", "pf-secret");
            b.OpenElement(2, "span");
            b.AddAttribute(3, "class", "pf-value");
            b.AddContent(4, PfRules.ReadWords(Field, Value));
            b.CloseElement();
            b.OpenElement(5, "button");
            b.AddAttribute(6, "type", "button");
            b.AddAttribute(7, "class", "pf-link");
            b.AddAttribute(8, "aria-label", "Hide " + Label);
            // Hiding only flips the local flag. The answer itself is unchanged and nothing is sent
            // to the parent.
            b.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _shown = false; }));
            b.AddContent(10, "Hide");
            b.CloseElement();
            b.CloseElement();
        },
        _ => b =>
        {
            // Every remaining answered kind is shown as the words PfRules.ReadWords gives for the
            // field and its value.
            b.OpenElement(0, "span");
            b.AddAttribute(1, "class", "pf-value");
            b.AddContent(2, PfRules.ReadWords(Field, Value));
            b.CloseElement();
        },
    };
}
