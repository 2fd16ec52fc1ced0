/*
 * Renders one question of a form: an answering control while Writing is true, and a read-back of
 * the stored answer when it is false. The control is chosen by the field's kind and, for some
 * kinds, by extra guards such as a leave or cash-out context, the field's key or its option count.
 * Most controls turn their raw input into a FormValue through the Set helpers, which raise Changed
 * and send null for an empty value. The parent keeps Answers and passes the new value back in as a
 * parameter. BuildRenderTree wraps the control with the label, required star, "needed by" note,
 * help line and character counter, while place fields load the chosen client's meeting places in
 * OnParametersSetAsync and keep them in component state.
 */
using Raldalio.Application.DTOs.Forms;
using Raldalio.Client;
using Raldalio.Core.Enums;
using Raldalio.Core.Forms;
using EvtaRel.UI.Forms.Phone;
using EvtaRel.UI.Forms.Parts;
using EvtaRel.UI.Components;
using Raldalio.Client.Forms.Designs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Forms;

/// <summary>
/// One question of a form. While the form is being written it shows the control
/// for answering the question. Afterwards it reads the answer back. The question's
/// kind (<see cref="FormFieldKind" />) decides the control.
/// </summary>
public partial class FormField : ComponentBase
{
    /// <summary>
    /// Used only to load the chosen client's meeting places for a place field.
    /// </summary>
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>
    /// Its Key is how this component finds its own answer in Answers and how it builds its element
    /// ids.
    /// </summary>
    [Parameter, EditorRequired] public FormFieldDef Field { get; set; } = new();
    /// <summary>
    /// All answers given so far, keyed by field key. This component never changes it; it raises
    /// Changed and reads the new value back from here on the next render.
    /// </summary>
    [Parameter, EditorRequired] public IReadOnlyDictionary<string, FormValue> Answers { get; set; } = new Dictionary<string, FormValue>();
    /// <summary>
    /// The whole form definition, used to name a step for the "needed by" note and to find the
    /// form's client field.
    /// </summary>
    [Parameter] public FormDefinitionBody Body { get; set; } = new();
    /// <summary>The documents attached to the form, for a files field.</summary>
    [Parameter] public IReadOnlyList<FormDocumentDto> Documents { get; set; } = Array.Empty<FormDocumentDto>();
    /// <summary>
    /// True renders Input, the answering control; false renders Reading, the read-back.
    /// </summary>
    [Parameter] public bool Writing { get; set; }
    /// <summary>The writing step being shown. Drives the "needed by…" note.</summary>
    [Parameter] public string? WriteStep { get; set; }
    /// <summary>
    /// A non-null problem marks the field with data-bad="1" and takes the place of the help text
    /// under the question.
    /// </summary>
    [Parameter] public string? Problem { get; set; }
    /// <summary>The client's name, shown where a chosen client comes without one.</summary>
    [Parameter] public string? ClientName { get; set; }
    /// <summary>
    /// Receives the new answer. It gets null, not an empty value, when the control was cleared (see
    /// Set).
    /// </summary>
    [Parameter] public EventCallback<FormValue?> Changed { get; set; }
    /// <summary>The form's saved identity. 0 while a new one is being filled.</summary>
    [Parameter] public int RecordId { get; set; }
    /// <summary>Raised when a file has been attached to the form.</summary>
    [Parameter] public EventCallback<FormRecordDto?> Uploaded { get; set; }
    /// <summary>
    /// Showing what the form would look like. Holds back the parts that would
    /// load or send anything.
    /// </summary>
    [Parameter] public bool Preview { get; set; }
    /// <summary>
    /// The answers to this form's own fields, for a field that mirrors one of them.
    /// </summary>
    [Parameter] public IReadOnlyDictionary<string, FormValue>? SelfAnswers { get; set; }
    /// <summary>The client's recent reports, as a field that offers them for reuse.</summary>
    [Parameter] public IReadOnlyDictionary<string, List<FormRecentDto>>? Recent { get; set; }
    /// <summary>A recent report was chosen, by its record id.</summary>
    [Parameter] public EventCallback<int> OnOpen { get; set; }

    /// <summary>The client's places, where a place is wanted by name.</summary>
    private List<Raldalio.Application.DTOs.MeetingPlaces.MeetingPlaceDto>? _places;
    /// <summary>
    /// The client id that _places was last loaded for. OnParametersSetAsync compares it with
    /// ClientId so the places are fetched again only when the chosen client changes.
    /// </summary>
    private int? _placesFor;

    /// <summary>The form's own word for leave, where the structured leave part is showing.</summary>
    [Parameter] public PfLeave Leave { get; set; } = null!;
    /// <summary>The cash-out details, where the structured cash-out part runs.</summary>
    [Parameter] public PfCashOut CashOut { get; set; } = null!;

    /// <summary>
    /// Null when the field has no entry in Answers, which every control and read-back treats as
    /// unanswered.
    /// </summary>
    private FormValue? Value => Answers.TryGetValue(Field.Key, out var v) ? v : null;
    /// <summary>
    /// Element id of the label, referenced by aria-labelledby on the controls; a field keyed
    /// "start" gets "fmf-start".
    /// </summary>
    private string LabelId => "fmf-" + Field.Key;
    /// <summary>The question's label, in this form's wording.</summary>
    private string Label => FormRules.LabelOf(Field, Answers);
    /// <summary>
    /// Ack and Paragraphs carry their own text in the body, so they get no separate label even when
    /// Label is set.
    /// </summary>
    private bool HasLabel => Field.Label.Length > 0 && Field.Kind is not (FormFieldKind.Ack or FormFieldKind.Paragraphs);

    /// <summary>The answer to the field this one mirrors, where it has one.</summary>
    private FormValue? SelfOf(FormFieldDef f)
        => f.Self is { } k && SelfAnswers is not null && SelfAnswers.TryGetValue(k, out var v) ? v : null;

    /// <summary>
    /// A long text box being written, which takes the whole width of the form.
    /// </summary>
    private bool Fill => Writing && Field.Kind == FormFieldKind.LongText && Field.Size == FormTextSize.Long;

    /// <summary>
    /// A field counts as required now only when its Required step matches the step being written.
    /// With no WriteStep the step is taken as "submit", so Required "submit" shows the star on a
    /// plain form.
    /// </summary>
    private bool IsRequiredNow => Field.Required is { } req && req == (WriteStep ?? "submit");

    /// <summary>
    /// The "needed by" note appears only when no WriteStep is given and the field is required at a
    /// named step other than "submit". For Required "review" it reads "Needed by" plus that step's
    /// name from Body, or "review" itself if Body has no such step.
    /// </summary>
    private string? Later => Field.Required is { } req && req != "submit" && req != WriteStep && WriteStep is null
        ? "Needed by " + (Body.Step(req)?.Name ?? req)
        : null;

    /// <summary>
    /// Counts the characters of the text answer; 0 when there is no answer or no text.
    /// </summary>
    private int TextLength => Value?.Text?.Length ?? 0;
    /// <summary>
    /// Whether the field shows a character counter, decided by PfRules.
    /// </summary>
    private bool Counted => PfRules.Counted(Field);
    /// <summary>
    /// Only counted fields can be over. With MaxLength 200 and 230 characters typed, Over is true
    /// and the overflow is 30.
    /// </summary>
    private bool Over => Counted && TextLength > Field.MaxLength;

    /// <summary>
    /// One line under the question: the problem if there is one, else how far the
    /// text runs over its limit, else the help (or a scale's minimum) and the limits.
    /// </summary>
    private string? MetaLine
    {
        // Checks run in priority order, and only the first non-empty message source plus the
        // limits are joined.
        get
        {
            // A problem from the parent hides every other hint.
            if (Problem is not null) return Problem;
            // For MaxLength 200 and 230 characters this gives "30 characters over the limit.
            // Shorten it to send."
            if (Over) return $"{TextLength - Field.MaxLength} characters over the limit. Shorten it to send.";
            // A scale with a minimum shows that minimum's reason in place of its help text.
            var bits = new List<string>();
            if (Field.Kind == FormFieldKind.Scale && MinimumReason is { } minimum) bits.Add(minimum);
            else if (Field.Help is { Length: > 0 } help) bits.Add(help);
            // Limit wording from FormRules is added after the help, and all parts are joined with
            // " · "; with nothing to show the result is null.
            bits.AddRange(FormRules.LimitWords(Field));
            return bits.Count > 0 ? string.Join(" · ", bits) : null;
        }
    }
    /// <summary>
    /// Why the lower levels of a scale can't be chosen: the level the answers so far
    /// call for at least.
    /// </summary>
    private string? MinimumReason
    {
        // Returns null unless the answers give a floor and that floor is the key of one of the
        // field's levels.
        get
        {
            // MinimumLevel works out the lowest allowed level from the other answers; the level's
            // display name is then found by matching keys.
            if (FormRules.MinimumLevel(Field, Answers) is not { } floor
                || Field.ScaleLevels.FirstOrDefault(l => l.Key == floor) is not { } level)
                return null;
            // For a floor whose level is named "Moderate" this reads "This type is graded Moderate
            // or above."
            return "This type is graded " + level.Name + " or above.";
        }
    }

    /// <summary>
    /// Builds the wrapper for one question. The sequence numbers are fixed literals, and each
    /// branch uses its own range, so Blazor's diff can match elements between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A rating field renders entirely inside FormRatingField, label and problem included, and
        // returns before the common layout.
        if (Field.Kind == FormFieldKind.Rating)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "fm-f");
            // data-bad="1" marks the field when the parent reports a problem.
            builder.AddAttribute(2, "data-bad", Problem is null ? "0" : "1");
            builder.OpenComponent<FormRatingField>(3);
            builder.AddComponentParameter(4, "Field", Field);
            builder.AddComponentParameter(5, "Body", Body);
            builder.AddComponentParameter(6, "Value", Value);
            builder.AddComponentParameter(7, "Writing", Writing);
            builder.AddComponentParameter(8, "Required", IsRequiredNow);
            builder.AddComponentParameter(9, "Problem", Problem);
            // Only the rating field receives the answer of the field it mirrors.
            builder.AddComponentParameter(10, "Self", SelfOf(Field));
            // The rating's changes go through Set so that an empty rating is stored as null.
            builder.AddComponentParameter(11, "Changed", EventCallback.Factory.Create<FormValue?>(this, Set));
            builder.CloseComponent();
            builder.CloseElement();
            return;
        }

        // The common layout: a label line, then the control or read-back, then the hint and
        // counter line.
        builder.OpenElement(12, "div");
        // A half-width field gets the class "half" and a full-width long text box gets "fill", so
        // both together give "fm-f half fill".
        builder.AddAttribute(13, "class", "fm-f " + (Field.Half ? "half" : null) + " " + (Fill ? "fill" : null));
        // Unlike the rating branch, an over-length text also marks the field as bad here.
        builder.AddAttribute(14, "data-bad", Problem is null && !Over ? "0" : "1");
        // Fields without a label still render the body below; only the label span is skipped.
        if (HasLabel)
        {
            builder.OpenElement(15, "span");
            builder.AddAttribute(16, "class", "fm-fl");
            builder.AddAttribute(17, "id", LabelId);
            builder.AddContent(18, Label);
            // The star and the "needed by" note show only while writing; the read-back shows the
            // label alone.
            if (Writing && IsRequiredNow)
                builder.AddMarkupContent(19, "<span class=\"fm-req\" title=\"Required\">*</span>");
            if (Writing && Later is { } later)
            {
                builder.OpenElement(20, "span");
                builder.AddAttribute(21, "class", "fm-later");
                builder.AddContent(22, later);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "fm-fb");
        // The two fragments are computed on each render from the current parameters and answer.
        if (Writing) builder.AddContent(25, Input);
        else builder.AddContent(26, Reading);
        // The hint line renders when there is a message or a counter; a counted field with no
        // message still gets an empty hint span next to the counter.
        if (Writing && (MetaLine is { Length: > 0 } || Counted))
        {
            builder.OpenElement(27, "span");
            builder.AddAttribute(28, "class", "fm-fmeta");
            builder.OpenElement(29, "span");
            builder.AddAttribute(30, "class", "fm-fh");
            // The hint is marked bad in the same cases as the wrapper, so a problem or overflow
            // can be styled in red.
            builder.AddAttribute(31, "data-bad", Problem is null && !Over ? "0" : "1");
            builder.AddContent(32, MetaLine);
            builder.CloseElement();
            // The counter reads as current length over limit, for example "230 / 200" with
            // data-over="1".
            if (Counted)
            {
                builder.OpenElement(33, "span");
                builder.AddAttribute(34, "class", "fm-cnt");
                builder.AddAttribute(35, "data-over", Over ? "1" : "0");
                builder.AddContent(36, TextLength);
                builder.AddContent(37, " / ");
                // MaxLength is boxed as object so AddContent renders it as text.
                builder.AddContent(38, (object?)Field.MaxLength);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Every answer change passes through here. A value that reports itself empty is sent as null,
    /// so clearing a control removes the answer rather than storing an empty value.
    /// </summary>
    private Task Set(FormValue? v) => Changed.InvokeAsync(v is { IsEmpty: true } ? null : v);

    /// <summary>
    /// When the field has a Format, the typed text is reshaped by FormRules.ApplyFormat before it
    /// is stored; a null text is stored as given.
    /// </summary>
    private Task SetText(string? text)
        => Set(new() { Text = Field.Format is { } f && text is not null ? FormRules.ApplyFormat(f, text) : text });

    /// <summary>
    /// Blank input clears the answer. Text that FormRules.ParseMoney can't read also becomes null,
    /// so an unreadable number clears the answer rather than keeping the last good one.
    /// </summary>
    private Task SetNumber(string? text)
        => Set(string.IsNullOrWhiteSpace(text) ? null
            : FormRules.ParseMoney(text) is { } n ? new() { Number = n } : null);

    /// <summary>
    /// The time chosen in the box, as a <c>HH:mm</c> the field can keep. A shape
    /// that can't be read as a time is kept as given.
    /// </summary>
    private static string? TimeOf(ChangeEventArgs e)
        => e.Value?.ToString() is { } s ? Raldalio.Core.Time.TimeFieldText.HourMinute(s) ?? s : null;

    /// <summary>
    /// Parses the date box's text with the invariant culture and keeps only the date part. When no
    /// time is passed in, the time already in the answer is kept, so changing the date leaves the
    /// time alone.
    /// </summary>
    private Task SetDate(string? iso, string? time = null)
        => Set(DateTime.TryParse(iso, System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.None, out var d)
            ? new() { Date = d.Date, Time = time ?? Value?.Time }
            : time is { } t ? new() { Time = t } : null);

    /// <summary>
    /// Single choice: picking the key that is already picked clears the answer; any other key
    /// replaces the current pick.
    /// </summary>
    private Task ToggleOne(string key) => Set(Value?.Keys.FirstOrDefault() == key
        ? null : FormValue.OfKey(key));

    /// <summary>
    /// Multiple choice: a picked key is removed and an unpicked one is appended, keeping the order
    /// in which keys were picked. A list emptied this way goes through Set like any other value.
    /// </summary>
    private Task ToggleSeveral(string key) => Set(new()
    {
        Keys = (Value?.Keys ?? []).Contains(key)
            ? [.. (Value?.Keys ?? []).Where(k => k != key)]
            : [.. (Value?.Keys ?? []), key],
    });

    /// <summary>
    /// The picked option keys, empty when there is no answer, so the chip and select controls never
    /// see null.
    /// </summary>
    private IReadOnlyCollection<string> Picked => Value?.Keys ?? [];
    /// <summary>
    /// Only fields bound to a named options list get a list name for the chips.
    /// </summary>
    private string? ListName => Field.OptionsList is { } slug ? FormDesignWords.ListName(slug) : null;

    /// <summary>
    /// The date as yyyy-MM-dd for the date box, or an empty string when there is no date so the box
    /// shows blank.
    /// </summary>
    private string DateIso => Value?.Date is { } d
        ? d.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture) : "";

    /// <summary>A line of a paragraph: an https address links out, anything else is shown as written.</summary>
    private static RenderFragment Paragraph(string p) => p.Trim() is var line
        && Uri.TryCreate(line, UriKind.Absolute, out var link) && link.Scheme == Uri.UriSchemeHttps
        ? builder =>
        {
            // Only an absolute https address becomes a link, labelled with its host, for example
            // "Open it on" followed by the site's host name. An http address or any other line
            // falls to the plain branch.
            builder.OpenElement(0, "p");
            builder.OpenElement(1, "a");
            builder.AddAttribute(2, "class", "fm-lnk");
            // AbsoluteUri is the parsed, normalised form of the trimmed line.
            builder.AddAttribute(3, "href", link.AbsoluteUri);
            builder.AddAttribute(4, "target", "_blank");
            // The link opens in a new tab, and rel="noopener" keeps the opened page from reaching
            // back through window.opener.
            builder.AddAttribute(5, "rel", "noopener");
            builder.AddContent(6, "Open it on ");
            builder.AddContent(7, link.Host);
            builder.CloseElement();
            builder.CloseElement();
        }
        : builder =>
        {
            // Plain lines are rendered as given, untrimmed, as text content so any markup in them
            // is escaped.
            builder.OpenElement(8, "p");
            builder.AddContent(9, p);
            builder.CloseElement();
        };

    /// <summary>
    /// Numbers are shown with at most two decimals and no thousands separators, so 3 shows as "3"
    /// and 2.5 as "2.5"; no answer shows an empty box.
    /// </summary>
    private string NumberText => Value is { } v && FormRules.NumberOf(v) is { } n
        ? n.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) : "";

    /// <summary>The widget for the question being answered.</summary>
    private RenderFragment Input => Field.Kind switch
    {
        FormFieldKind.Text when FormChanges.IsAddressLookup(Field) => builder =>
        {
            // An arm with a when guard must stay above the unguarded arm of the same kind, or it
            // would never be reached; here a text field set up for address lookup gets the address
            // widget.
            builder.OpenComponent<FormAddressInput>(0);
            builder.AddComponentParameter(1, "LabelId", LabelId);
            builder.AddComponentParameter(2, "Value", Value?.Text);
            builder.AddComponentParameter(3, "Changed", EventCallback.Factory.Create<string?>(this, SetText));
            builder.CloseComponent();
        },

        FormFieldKind.Text => builder =>
        {
            // The value is applied on change, when the box loses focus or Enter is pressed, not on
            // each keystroke.
            builder.OpenElement(0, "input");
            builder.AddAttribute(1, "class", "fm-in");
            builder.AddAttribute(2, "type", "text");
            builder.AddAttribute(3, "aria-labelledby", LabelId);
            builder.AddAttribute(4, "value", Value?.Text);
            // The format doubles as the placeholder, and a formatted field asks for the numeric
            // keyboard on phones.
            builder.AddAttribute(5, "placeholder", Field.Format);
            builder.AddAttribute(6, "inputmode", Field.Format is null ? "text" : "numeric");
            builder.AddAttribute(7, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetText(e.Value?.ToString())));
            builder.CloseElement();
        },

        // Long text, with a grammar check and, where the field offers them, the client's plans to add.
        FormFieldKind.LongText => builder =>
        {
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", "fm-long");
            builder.OpenElement(2, "textarea");
            builder.AddAttribute(3, "class", "fm-ta");
            // The size name in lower case drives the box height; with no size it is "medium".
            builder.AddAttribute(4, "data-size", Field.Size?.ToString().ToLowerInvariant() ?? "medium");
            builder.AddAttribute(5, "aria-labelledby", LabelId);
            builder.AddAttribute(6, "value", Value?.Text);
            builder.AddAttribute(7, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetText(e.Value?.ToString())));
            builder.CloseElement();
            // The grammar check is handed the stored text, so it reflects the last committed
            // change, not unsaved typing.
            builder.OpenComponent<DsGrammar>(8);
            builder.AddComponentParameter(9, "Value", Value?.Text);
            builder.AddComponentParameter(10, "Label", Label);
            builder.CloseComponent();
            if (Field.OfferClientPlans)
            {
                // Picked plans are appended to the text through AddPick. ClientId is null until
                // the form's client field has an answer.
                builder.OpenComponent<FormPlanPicks>(11);
                builder.AddComponentParameter(12, "ClientId", ClientId);
                builder.AddComponentParameter(13, "Picked", EventCallback.Factory.Create<string>(this, AddPick));
                builder.CloseComponent();
            }
            builder.CloseElement();
        },

        FormFieldKind.Number => builder =>
        {
            // The number box keeps the field's unit as a suffix after the input.
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", "fm-affix");
            builder.OpenElement(2, "input");
            builder.AddAttribute(3, "class", "fm-in");
            builder.AddAttribute(4, "type", "text");
            builder.AddAttribute(5, "inputmode", "decimal");
            builder.AddAttribute(6, "aria-labelledby", LabelId);
            builder.AddAttribute(7, "value", NumberText);
            // Filters keystrokes in the browser: anything but digits, dots and minus is dropped, a
            // minus not at the start is dropped, and a second dot is removed, so "1.2.3" becomes
            // "1.23". Parsing on change is still done by SetNumber.
            builder.AddAttribute(8, "oninput", "this.value=this.value.replace(/[^0-9.-]/g,'').replace(/(?!^)-/g,'').replace(/(\\..*)\\./g,'$1')");
            builder.AddAttribute(9, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetNumber(e.Value?.ToString())));
            builder.CloseElement();
            if (Field.Unit is { } unit)
            {
                builder.OpenElement(10, "span");
                builder.AddAttribute(11, "class", "fm-suf");
                builder.AddContent(12, unit);
                builder.CloseElement();
            }
            builder.CloseElement();
        },

        FormFieldKind.Money => builder =>
        {
            // Money shows a fixed "$" prefix and uses the same parsing as a number.
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", "fm-affix");
            builder.AddMarkupContent(2, "<span class=\"fm-pre\">$</span>");
            builder.OpenElement(3, "input");
            builder.AddAttribute(4, "class", "fm-in");
            builder.AddAttribute(5, "type", "text");
            builder.AddAttribute(6, "inputmode", "decimal");
            builder.AddAttribute(7, "aria-labelledby", LabelId);
            builder.AddAttribute(8, "value", NumberText);
            // Same filter as the number box, but with no minus, so a money amount can't be typed
            // as negative.
            builder.AddAttribute(9, "oninput", "this.value=this.value.replace(/[^0-9.]/g,'').replace(/(\\..*)\\./g,'$1')");
            builder.AddAttribute(10, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetNumber(e.Value?.ToString())));
            builder.CloseElement();
            builder.CloseElement();
        },

        FormFieldKind.Date => builder =>
        {
            // Changing only the date keeps any time already in the answer, through SetDate's
            // fallback.
            builder.OpenComponent<DsDateField<string>>(0);
            builder.AddComponentParameter(1, "Class", "fm-in fm-date");
            builder.AddComponentParameter(2, "aria-labelledby", LabelId);
            builder.AddComponentParameter(3, "Value", DateIso);
            builder.AddComponentParameter(4, "OnChange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetDate(e.Value?.ToString())));
            builder.CloseComponent();
        },

        FormFieldKind.Time => builder =>
        {
            // A native time input; clearing it removes the answer instead of storing an empty
            // time.
            builder.OpenElement(0, "input");
            builder.AddAttribute(1, "class", "fm-in fm-time");
            builder.AddAttribute(2, "type", "time");
            builder.AddAttribute(3, "aria-labelledby", LabelId);
            builder.AddAttribute(4, "value", Value?.Time);
            builder.AddAttribute(5, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Set(string.IsNullOrEmpty(e.Value?.ToString()) ? null
                : new FormValue { Time = TimeOf(e) })));
            builder.CloseElement();
        },

        // Leave taken in whole days: a date only, with the time cleared.
        FormFieldKind.DateTime when Leave is not null && PfLeaveRules.IsWhen(Field.Key)
            && PfLeaveRules.Whole(Answers) => builder =>
        {
            // Passing an empty string as the time makes SetDate store "" rather than keep the
            // earlier time, because the ?? fallback applies only to null.
            builder.OpenComponent<DsDateField<string>>(0);
            builder.AddComponentParameter(1, "Class", "fm-in fm-date");
            builder.AddComponentParameter(2, "aria-labelledby", LabelId);
            builder.AddComponentParameter(3, "Value", DateIso);
            // Whole-day leave has no time box, so each date pick overwrites the stored time with
            // "".
            builder.AddComponentParameter(4, "OnChange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetDate(e.Value?.ToString(), "")));
            builder.CloseComponent();
        },

        FormFieldKind.DateTime => builder =>
        {
            // Date and time are two boxes writing into one answer.
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", "fm-dt");
            builder.OpenComponent<DsDateField<string>>(2);
            builder.AddComponentParameter(3, "Class", "fm-in fm-date");
            builder.AddComponentParameter(4, "aria-labelledby", LabelId);
            builder.AddComponentParameter(5, "Value", DateIso);
            builder.AddComponentParameter(6, "OnChange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetDate(e.Value?.ToString())));
            builder.CloseComponent();
            builder.OpenElement(7, "input");
            builder.AddAttribute(8, "class", "fm-in fm-time");
            builder.AddAttribute(9, "type", "time");
            builder.AddAttribute(10, "aria-label", Label + ", time");
            builder.AddAttribute(11, "value", Value?.Time);
            // A time picked before any date goes through SetDate with an empty date, which fails
            // to parse and stores a time-only answer; the date is added later and keeps this time.
            builder.AddAttribute(12, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetDate(DateIso, TimeOf(e))));
            builder.CloseElement();
            builder.CloseElement();
        },

        FormFieldKind.CheckList => builder =>
        {
            // A check-list question is a single yes or no chip pair; tapping the picked answer
            // again clears it.
            builder.OpenComponent<FormChips>(0);
            builder.AddComponentParameter(1, "Options", YesNo);
            builder.AddComponentParameter(2, "Selected", Picked);
            builder.AddComponentParameter(3, "Single", true);
            builder.AddComponentParameter(4, "Label", Label);
            builder.AddComponentParameter(5, "OnToggle", EventCallback.Factory.Create<string>(this, ToggleOne));
            builder.CloseComponent();
        },

        // The leave form's type is chosen on cards.
        FormFieldKind.Dropdown when Leave is { } leave && Field.Key == "type" =>
            LeaveTypeCards(leave),
        FormFieldKind.Dropdown when Field.Options.Count > 15 => builder =>
        {
            builder.OpenElement(0, "select");
            builder.AddAttribute(1, "class", "fm-in");
            builder.AddAttribute(2, "aria-labelledby", LabelId);
            builder.AddAttribute(3, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Set(string.IsNullOrEmpty(e.Value?.ToString())
                ? null : FormValue.OfKey(e.Value!.ToString()!))));
            builder.OpenElement(4, "option");
            builder.AddAttribute(5, "value", "");
            // The placeholder stays selected while nothing is picked, so the select never shows a
            // stale choice after a clear.
            builder.AddAttribute(6, "selected", Picked.Count == 0);
            builder.AddContent(7, "Choose…");
            builder.CloseElement();
            foreach (var o in Field.Options)
            {
                builder.OpenElement(8, "option");
                builder.AddAttribute(9, "value", o.Key);
                builder.AddAttribute(10, "selected", Picked.Contains(o.Key));
                builder.AddContent(11, o.Label);
                builder.CloseElement();
            }
            builder.CloseElement();
        },
        FormFieldKind.Dropdown => builder =>
        {
            // Up to 15 options show as single-choice chips, with ToggleOne allowing a second tap
            // to clear.
            builder.OpenComponent<FormChips>(0);
            builder.AddComponentParameter(1, "Options", Field.Options);
            builder.AddComponentParameter(2, "Selected", Picked);
            builder.AddComponentParameter(3, "Single", true);
            builder.AddComponentParameter(4, "Label", Label);
            builder.AddComponentParameter(5, "OnToggle", EventCallback.Factory.Create<string>(this, ToggleOne));
            builder.AddComponentParameter(6, "ListName", ListName);
            builder.CloseComponent();
        },

        FormFieldKind.Chips => builder =>
        {
            // Chips without Single allow several picks, handled by ToggleSeveral.
            builder.OpenComponent<FormChips>(0);
            builder.AddComponentParameter(1, "Options", Field.Options);
            builder.AddComponentParameter(2, "Selected", Picked);
            builder.AddComponentParameter(3, "Label", Label);
            builder.AddComponentParameter(4, "OnToggle", EventCallback.Factory.Create<string>(this, ToggleSeveral));
            builder.AddComponentParameter(5, "ListName", ListName);
            builder.CloseComponent();
        },

        FormFieldKind.Scale => builder =>
        {
            // A scale is shown as single-choice cards. Levels below the minimum from the other
            // answers are passed as disabled keys and each card shows its note.
            builder.OpenComponent<FormChips>(0);
            builder.AddComponentParameter(1, "Options", ScaleOptions);
            builder.AddComponentParameter(2, "Selected", Picked);
            builder.AddComponentParameter(3, "Single", true);
            builder.AddComponentParameter(4, "Cards", true);
            builder.AddComponentParameter(5, "Notes", ScaleNotes);
            builder.AddComponentParameter(6, "DisabledKeys", BelowMinimum);
            builder.AddComponentParameter(7, "Label", Label);
            builder.AddComponentParameter(8, "OnToggle", EventCallback.Factory.Create<string>(this, ToggleOne));
            builder.CloseComponent();
        },

        FormFieldKind.Entity => builder =>
        {
            builder.OpenComponent<FormPersonPick>(0);
            // The picker is handed the stored id and name so it can show the current person
            // without a lookup.
            builder.AddComponentParameter(1, "Id", Value?.Id);
            builder.AddComponentParameter(2, "Name", Value?.Text);
            builder.AddComponentParameter(3, "Label", Label);
            builder.AddComponentParameter(4, "Levels", Field.AuthorityLevels);
            // A preview passes record 0, so the picker works as if no record had been saved.
            builder.AddComponentParameter(5, "RecordId", Preview ? 0 : RecordId);
            builder.AddComponentParameter(6, "FieldKey", Field.Key);
            builder.AddComponentParameter(7, "Picked", EventCallback.Factory.Create<(int? Id, string Name)>(this, p
                => Set(p.Id is null ? null : new FormValue { Id = p.Id, Text = p.Name })));
            builder.CloseComponent();
        },

        FormFieldKind.ClientEntity => builder =>
        {
            builder.OpenComponent<FormPersonPick>(0);
            builder.AddComponentParameter(1, "Id", Value?.Id);
            // An answer saved with an id but no name falls back to the client name given by the
            // parent.
            builder.AddComponentParameter(2, "Name", Value?.Text ?? ClientName);
            builder.AddComponentParameter(3, "Clients", true);
            builder.AddComponentParameter(4, "Label", Label);
            builder.AddComponentParameter(5, "Picked", EventCallback.Factory.Create<(int? Id, string Name)>(this, p
                => Set(p.Id is null ? null : new FormValue { Id = p.Id, Text = p.Name })));
            builder.CloseComponent();
        },

        FormFieldKind.Place => PlaceInput,

        FormFieldKind.Rows => builder =>
        {
            // Row answers are edited wholly inside FormRowsInput, which reports the whole new
            // value.
            builder.OpenComponent<FormRowsInput>(0);
            builder.AddComponentParameter(1, "Field", Field);
            builder.AddComponentParameter(2, "Value", Value);
            builder.AddComponentParameter(3, "Changed", EventCallback.Factory.Create<FormValue?>(this, Set));
            builder.CloseComponent();
        },

        FormFieldKind.Caused => builder =>
        {
            // The caused field needs the whole body and every answer, besides its own value.
            builder.OpenComponent<FormCausedInput>(0);
            builder.AddComponentParameter(1, "Field", Field);
            builder.AddComponentParameter(2, "Body", Body);
            builder.AddComponentParameter(3, "Answers", Answers);
            builder.AddComponentParameter(4, "Value", Value);
            builder.AddComponentParameter(5, "Changed", EventCallback.Factory.Create<FormValue?>(this, Set));
            builder.CloseComponent();
        },

        FormFieldKind.Files => builder =>
        {
            // Writing is fixed to true here; the read-back uses the same component without it.
            builder.OpenComponent<FormDocsField>(0);
            builder.AddComponentParameter(1, "RecordId", RecordId);
            builder.AddComponentParameter(2, "Field", Field);
            builder.AddComponentParameter(3, "Value", Value);
            builder.AddComponentParameter(4, "Documents", Documents);
            builder.AddComponentParameter(5, "Writing", true);
            builder.AddComponentParameter(6, "Changed", EventCallback.Factory.Create<FormValue?>(this, Set));
            // Wraps the parent's Uploaded callback so the child's uploads are passed straight
            // through.
            builder.AddComponentParameter(7, "Uploaded", EventCallback.Factory.Create<FormRecordDto?>(this, Uploaded));
            builder.AddComponentParameter(8, "Preview", Preview);
            builder.CloseComponent();
        },

        FormFieldKind.Paragraphs => builder =>
        {
            // Fixed text renders the same while writing and reading; each entry is one paragraph.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "fm-fixed");
            foreach (var p in Field.Paragraphs)
                builder.AddContent(2, Paragraph(p));
            builder.CloseElement();
        },

        FormFieldKind.Score => builder =>
        {
            // The score box computes its result from the body and all answers; it has no value of
            // its own to change.
            builder.OpenComponent<FormScoreBox>(0);
            builder.AddComponentParameter(1, "Field", Field);
            builder.AddComponentParameter(2, "Body", Body);
            builder.AddComponentParameter(3, "Answers", Answers);
            builder.CloseComponent();
        },

        FormFieldKind.System => SystemPart(true),

        // A confirmation worded as a statement, ticked rather than answered yes or no.
        FormFieldKind.Ack => builder =>
        {
            // The statement itself is the checkbox's label, which is why HasLabel leaves the field
            // label out.
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", "fm-fb");
            builder.OpenElement(2, "label");
            builder.AddAttribute(3, "class", "fm-ack");
            builder.OpenElement(4, "input");
            builder.AddAttribute(5, "type", "checkbox");
            builder.AddAttribute(6, "checked", Value?.Flag == true);
            // Only a ticked box stores an answer; unticking clears it, so "not confirmed" is
            // stored as no answer.
            builder.AddAttribute(7, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Set(e.Value is true ? new FormValue { Flag = true } : null)));
            builder.CloseElement();
            builder.OpenElement(8, "span");
            builder.AddContent(9, Field.Text);
            builder.CloseElement();
            builder.CloseElement();
            // A policy line is shown under the statement in both writing and reading.
            builder.OpenComponent<FormPolicyLine>(10);
            builder.AddComponentParameter(11, "RecordId", RecordId);
            builder.AddComponentParameter(12, "Field", Field);
            builder.CloseComponent();
            builder.CloseElement();
        },

        _ => builder => builder.AddMarkupContent(0, "<div class=\"fm-sysb\">This kind of question is answered on the phone for now.</div>")
    };

    /// <summary>
    /// A system field: the client's recent reports, the structured part it stands
    /// for, or else its text.
    /// </summary>
    private RenderFragment SystemPart(bool writing)
    {
        // The order of checks decides which part a system field shows. A positive RecentDays wins
        // over every structured part, and a null or zero RecentDays skips this branch.
        if (Field.RecentDays is > 0) return RecentView;

        // The cash-out part shows whenever its context is given, previews included, because it
        // only displays data handed in.
        if (CashOut is { } cashOut && PfCashOutRules.IsPart(Field.Key))
            return builder =>
            {
                builder.OpenComponent<FormCashOutPart>(0);
                builder.AddComponentParameter(1, "CashOut", cashOut);
                builder.CloseComponent();
            };

        // Parts that load from the server by record id are left out of a preview.
        if (!Preview && PfPayQueryRules.IsPart(Field.Key))
            return builder =>
            {
                builder.OpenComponent<FormPayQueryPart>(0);
                builder.AddComponentParameter(1, "RecordId", RecordId);
                builder.CloseComponent();
            };

        // Leave parts show from the leave context and raise OnOpen when an item in them is chosen.
        if (Leave is { } leave && PfLeaveRules.IsPart(Field.Key))
            return builder =>
            {
                builder.OpenComponent<FormLeavePart>(0);
                builder.AddComponentParameter(1, "Leave", leave);
                builder.AddComponentParameter(2, "Part", Field.Key);
                builder.AddComponentParameter(3, "OnOpen", OnOpen);
                builder.CloseComponent();
            };

        // The writing flag is passed only to the leave report part; the other parts render the
        // same in both modes.
        if (!Preview && Leave is not null && PfLeaveRules.IsReportPart(Field.Key))
            return builder =>
            {
                builder.OpenComponent<FormLeaveReportPart>(0);
                builder.AddComponentParameter(1, "RecordId", RecordId);
                builder.AddComponentParameter(2, "Writing", writing);
                builder.AddComponentParameter(3, "OnOpen", OnOpen);
                // The leave preview is passed as After, boxed as object.
                builder.AddComponentParameter(4, "After", (object?)Leave.Preview);
                builder.CloseComponent();
            };

        // Needs a saved record (RecordId above 0) and reads the start date from the answer keyed
        // "start", which may be null.
        if (!Preview && RecordId > 0 && Field.Key == "lia")
            return builder =>
            {
                builder.OpenComponent<FormLeaveAdvancePart>(0);
                builder.AddComponentParameter(1, "RecordId", RecordId);
                builder.AddComponentParameter(2, "Start", Answers.GetValueOrDefault("start")?.Date);
                builder.AddComponentParameter(3, "OnOpen", OnOpen);
                // The whole answers dictionary is passed as After.
                builder.AddComponentParameter(4, "After", (object?)Answers);
                builder.CloseComponent();
            };

        // Any other system field shows its fixed text.
        return builder =>
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "fm-sysb");
            builder.AddContent(2, Field.Text);
            builder.CloseElement();
        };
    }

    /// <summary>The form's leave types, on cards: those drawn from a balance first,
    /// then the other leave.</summary>
    private RenderFragment LeaveTypeCards(PfLeave leave)
    {
        // The types on offer are worked out from the options and the current pick, so a picked
        // type can still show among them.
        var offered = PfLeaveRules.Offered(Field.Options, Picked);
        // Splits the offered types by whether the previewed balances cover them; notes serve both
        // card groups.
        var (withBalance, other, notes) = PfLeaveRules.TypeGroups(offered, leave.Preview?.Balances);
        var fromBalances = PfLeaveRules.BalancesGroupWords(leave.Preview);
        return builder =>
        {
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", "fm-lv-types");
            // Each group renders only when it has types. Both groups share Picked and ToggleOne,
            // so picking a card in one group replaces a pick in the other.
            if (withBalance.Count > 0)
            {
                builder.OpenElement(2, "span");
                builder.AddAttribute(3, "class", "fm-lv-group");
                builder.AddContent(4, fromBalances);
                builder.CloseElement();
                builder.OpenComponent<FormChips>(5);
                builder.AddComponentParameter(6, "Options", withBalance);
                builder.AddComponentParameter(7, "Selected", Picked);
                builder.AddComponentParameter(8, "Single", true);
                builder.AddComponentParameter(9, "Cards", true);
                builder.AddComponentParameter(10, "Notes", notes);
                // Each group's accessible label names the group, such as the question label
                // followed by ", other leave" for the second group.
                builder.AddComponentParameter(11, "Label", Label + ", " + fromBalances.ToLowerInvariant());
                builder.AddComponentParameter(12, "OnToggle", EventCallback.Factory.Create<string>(this, ToggleOne));
                builder.CloseComponent();
            }
            if (other.Count > 0)
            {
                builder.AddMarkupContent(13, "<span class=\"fm-lv-group\">Other leave</span>");
                builder.OpenComponent<FormChips>(14);
                builder.AddComponentParameter(15, "Options", other);
                builder.AddComponentParameter(16, "Selected", Picked);
                builder.AddComponentParameter(17, "Single", true);
                builder.AddComponentParameter(18, "Cards", true);
                builder.AddComponentParameter(19, "Notes", notes);
                builder.AddComponentParameter(20, "Label", Label + ", other leave");
                builder.AddComponentParameter(21, "OnToggle", EventCallback.Factory.Create<string>(this, ToggleOne));
                builder.CloseComponent();
            }
            builder.CloseElement();
        };
    }

    /// <summary>
    /// Adds a picked client plan to the long text as a new line. Empty or blank text is replaced by
    /// the plan.
    /// </summary>
    private Task AddPick(string pick)
    {
        var now = Value?.Text;
        // Trailing whitespace is trimmed before the newline, so "Walk daily  " plus "Cook" becomes
        // "Walk daily", a line break, then "Cook". The result still goes through SetText and so
        // through the field's format.
        return SetText(string.IsNullOrWhiteSpace(now) ? pick : now.TrimEnd()
            + Environment.NewLine + pick);
    }

    /// <summary>The scale's levels as options; a level that is off shows only while it is picked.</summary>
    private IReadOnlyList<FormOptionDef> ScaleOptions => [.. Field.ScaleLevels
        .Where(l => !l.Off || Picked.Contains(l.Key))
        .Select(l => new FormOptionDef(l.Key, l.Name))];

    /// <summary>
    /// A note per level key, shown on its card; a serious level adds "Counts as serious." Level
    /// keys must be unique, as ToDictionary throws on a repeat.
    /// </summary>
    private IReadOnlyDictionary<string, string> ScaleNotes => Field.ScaleLevels
        .ToDictionary(l => l.Key, l => l.Note + (l.Serious ? " Counts as serious." : ""));

    /// <summary>Levels below a choice's minimum, greyed and not to be chosen.</summary>
    private IReadOnlyCollection<string> BelowMinimum
        => FormRules.MinimumLevel(Field, Answers) is { } floor
            ? [.. Field.ScaleLevels.Take(Math.Max(0, FormRules.LevelIndex(Field, floor))).Select(l => l.Key)]
            : [];

    /// <summary>The client being reported about, for fields that draw on that client's places.</summary>
    private int? ClientId => Body.AllFields()
        .FirstOrDefault(f => f.Kind == FormFieldKind.ClientEntity) is { } target
        && Answers.TryGetValue(target.Key, out var v) ? v.Id : null;

    /// <summary>
    /// Loads the client's places only for a place field while writing, and only when the chosen
    /// client differs from the one last loaded.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        if (Field.Kind != FormFieldKind.Place || !Writing || ClientId == _placesFor) return;

        // Records the client before the await, so a render during loading doesn't start a second
        // request for the same client.
        _placesFor = ClientId;
        // Clearing the list makes PlaceInput show the loading message until the request returns.
        _places = null;
        // With no client the list stays null, and PlaceInput shows "Choose the client first"
        // because ClientId is null.
        if (ClientId is not { } id) return;

        // A failed load gives an empty list, so the select offers only "Somewhere else" rather
        // than waiting forever.
        try { _places = await Api.GetMeetingPlacesAsync(id); }
        catch (Exception) { _places = []; }
    }

    /// <summary>
    /// The client's recent reports, each one to open. When there are none, that is
    /// said; when the client isn't known yet, that is said instead.
    /// </summary>
    private RenderFragment RecentView
    {
        get
        {
            // No entry for this field's key means the recent reports haven't been read, which is
            // taken as the client not being known.
            if (Recent is { } by && by.TryGetValue(Field.Key, out var rows))
            {
                if (rows.Count > 0)
                    return builder =>
                    {
                        builder.OpenElement(0, "span");
                        builder.AddAttribute(1, "class", "fm-recent");
                        foreach (var row in rows)
                        {
                            builder.OpenElement(2, "span");
                            builder.AddAttribute(3, "class", "fm-recent-row");
                            builder.OpenElement(4, "button");
                            builder.AddAttribute(5, "type", "button");
                            builder.AddAttribute(6, "class", "fm-lnk");
                            // Each button raises OnOpen with that report's record id.
                            builder.AddAttribute(7, "onclick", EventCallback.Factory.Create(this, () => OnOpen.InvokeAsync(row.Id)));
                            builder.AddContent(8, row.Reference ?? "A report");
                            builder.CloseElement();
                            builder.OpenElement(9, "span");
                            // The details join the non-empty parts with " · ", for example "Fall ·
                            // " followed by the filed day, "Serious · Open"; a missing filed date
                            // is left out.
                            builder.AddContent(10, string.Join(" · ", new[] { row.Detail, row.Filed is { } d ? FormThreadWords.Day(d) : null, row.Level, row.Status }.Where(s => !string.IsNullOrEmpty(s))));
                            builder.CloseElement();
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                    };

                // An entry with no rows means the lookup ran and found none in the window, such as
                // "None in the last 30 days." for RecentDays 30.
                return builder =>
                {
                    builder.OpenElement(11, "span");
                    builder.AddAttribute(12, "class", "fm-k");
                    builder.AddContent(13, "None in the last ");
                    builder.AddContent(14, (object?)Field.RecentDays);
                    builder.AddContent(15, " days.");
                    builder.CloseElement();
                };
            }

            // Reached when Recent is null or has no entry for this key.
            return builder => builder.AddMarkupContent(16, "<span class=\"fm-k\">Read when the client is known.</span>");
        }
    }

    /// <summary>
    /// Where, for a client being reported about: one of their own places, or
    /// somewhere else, which takes an address.
    /// </summary>
    private RenderFragment PlaceInput
    {
        get
        {
            // Three states: no client chosen, places still loading, and places ready.
            if (ClientId is null)
                return builder => builder.AddMarkupContent(0, "<span class=\"fm-k\">Choose the client first. Their places are listed here.</span>");

            if (_places is not { } places)
                return builder => builder.AddMarkupContent(1, "<span class=\"fm-k\">Loading the client's places…</span>");

            return builder =>
            {
                builder.OpenElement(2, "span");
                builder.AddAttribute(3, "class", "fm-addr");
                builder.OpenElement(4, "select");
                builder.AddAttribute(5, "class", "fm-in");
                builder.AddAttribute(6, "aria-labelledby", LabelId);
                // The select's values are "" for none, a place id, or "elsewhere"; PickPlace turns
                // each into an answer.
                builder.AddAttribute(7, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, PickPlace));
                builder.OpenElement(8, "option");
                builder.AddAttribute(9, "value", "");
                // The placeholder is selected only when the answer has no id and is not somewhere
                // else.
                builder.AddAttribute(10, "selected", !PlaceIsElsewhere && Value?.Id is null);
                builder.AddContent(11, "Choose one of the client's places…");
                builder.CloseElement();
                foreach (var p in places)
                {
                    builder.OpenElement(12, "option");
                    // Place ids are written as option values and read back in PickPlace with
                    // int.TryParse.
                    builder.AddAttribute(13, "value", p.Id);
                    builder.AddAttribute(14, "selected", Value?.Id == p.Id);
                    builder.AddContent(15, p.DisplayTitle);
                    builder.AddContent(16, " · ");
                    builder.AddContent(17, p.DisplayAddress);
                    builder.CloseElement();
                }
                builder.OpenElement(18, "option");
                builder.AddAttribute(19, "value", "elsewhere");
                builder.AddAttribute(20, "selected", PlaceIsElsewhere);
                builder.AddContent(21, "Somewhere else");
                builder.CloseElement();
                builder.CloseElement();
                // The address box appears for "Somewhere else", whether chosen just now or already
                // in the answer.
                if (PlaceIsElsewhere)
                {
                    builder.OpenElement(22, "span");
                    builder.AddAttribute(23, "class", "fm-k");
                    builder.AddAttribute(24, "id", LabelId + "-else");
                    builder.AddContent(25, "Address");
                    builder.CloseElement();
                    builder.OpenComponent<FormAddressInput>(26);
                    // aria-labelledby takes both ids, space-separated, so the box is read as the
                    // question label followed by "Address".
                    builder.AddComponentParameter(27, "LabelId", LabelId + " " + LabelId + "-else");
                    // Only an answer without a place id is an address, so a picked place's text
                    // never fills the box.
                    builder.AddComponentParameter(28, "Value", Value?.Id is null ? Value?.Text : null);
                    // Typed text is kept as the address even when the lookup finds nothing.
                    builder.AddComponentParameter(29, "TypedWhenNotFound", true);
                    builder.AddComponentParameter(30, "Changed", EventCallback.Factory.Create<string?>(this, SetElsewhere));
                    builder.CloseComponent();
                }
                builder.CloseElement();
            };
        }
    }

    /// <summary>
    /// Set when "Somewhere else" is chosen. Choosing it stores a null answer, so without this flag
    /// the address box would disappear on the next render before anything was typed.
    /// </summary>
    private bool _placeElsewhere;
    /// <summary>
    /// The stored answer can also mark the place as elsewhere, through FormPlaces.IsSomewhereElse.
    /// </summary>
    private bool PlaceIsElsewhere => _placeElsewhere || FormPlaces.IsSomewhereElse(Value);

    /// <summary>
    /// An address stores text without an id, which is how an elsewhere answer differs from a picked
    /// place.
    /// </summary>
    private Task SetElsewhere(string? address)
    {
        // Keeps the address box showing even when the typed address is cleared to null.
        _placeElsewhere = true;
        return SetText(address);
    }

    private Task PickPlace(ChangeEventArgs e)
    {
        // Any choice other than "elsewhere" turns the flag off, closing the address box.
        _placeElsewhere = e.Value?.ToString() == "elsewhere";
        // "" and "elsewhere" fail to parse and clear the answer, as does an id missing from the
        // loaded list. A found place stores its id with "title · address", the same text its
        // option shows.
        return int.TryParse(e.Value?.ToString(), out var placeId)
            && _places?.FirstOrDefault(p => p.Id == placeId) is { } place
            ? Set(new FormValue { Id = placeId, Text = place.DisplayTitle + " · " + place.DisplayAddress })
            : Set(null);
    }

    /// <summary>
    /// Read back: the fixed text, a confirmation, rows, a caused field's parts,
    /// the structured parts, or the value as words.
    /// </summary>
    private RenderFragment Reading => Field.Kind switch
    {
        FormFieldKind.Paragraphs => builder =>
        {
            // Arm order matters: the arms above the `_ when` empty check render even with no
            // answer, and the arms after it can rely on Value being non-null.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "fm-fixed");
            foreach (var p in Field.Paragraphs)
                builder.AddContent(2, Paragraph(p));
            builder.CloseElement();
        },

        FormFieldKind.Ack => builder =>
        {
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", "fm-fb");
            builder.OpenElement(2, "span");
            builder.AddAttribute(3, "class", "fm-rv");
            builder.AddContent(4, Field.Text);
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", "fm-rs");
            // With no answer the statement still shows, marked "Not confirmed".
            builder.AddContent(7, Value?.Flag == true ? "Confirmed" : "Not confirmed");
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenComponent<FormPolicyLine>(8);
            builder.AddComponentParameter(9, "RecordId", RecordId);
            builder.AddComponentParameter(10, "Field", Field);
            builder.CloseComponent();
            builder.CloseElement();
        },

        FormFieldKind.Rows when Value is { Rows.Count: > 0 } => builder =>
        {
            builder.OpenComponent<FormRowsRead>(0);
            builder.AddComponentParameter(1, "Field", Field);
            builder.AddComponentParameter(2, "Value", Value);
            builder.CloseComponent();
        },

        FormFieldKind.Caused when Value is { Rows.Count: > 0 } => builder =>
        {
            builder.OpenComponent<FormCausedRead>(0);
            builder.AddComponentParameter(1, "Value", Value);
            builder.AddComponentParameter(2, "Body", Body);
            builder.CloseComponent();
        },

        FormFieldKind.Caused => builder =>
        {
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", "fm-rv");
            builder.AddAttribute(2, "data-empty", "1");
            builder.AddContent(3, "Not recorded");
            builder.CloseElement();
        },

        FormFieldKind.Files => builder =>
        {
            // Without Writing set, the documents are only listed.
            builder.OpenComponent<FormDocsField>(0);
            builder.AddComponentParameter(1, "RecordId", RecordId);
            builder.AddComponentParameter(2, "Field", Field);
            builder.AddComponentParameter(3, "Value", Value);
            builder.AddComponentParameter(4, "Documents", Documents);
            builder.CloseComponent();
        },

        FormFieldKind.Score => builder =>
        {
            builder.OpenComponent<FormScoreBox>(0);
            builder.AddComponentParameter(1, "Field", Field);
            builder.AddComponentParameter(2, "Body", Body);
            builder.AddComponentParameter(3, "Answers", Answers);
            builder.CloseComponent();
        },

        FormFieldKind.System => SystemPart(false),

        FormFieldKind.ClientEntity when Value is { Id: not null, Text: null } && ClientName is not null => builder =>
        {
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", "fm-rv");
            builder.AddContent(2, ClientName);
            builder.CloseElement();
        },

        _ when Value is not { IsEmpty: false } =>
            builder => builder.AddMarkupContent(0, "<span class=\"fm-rv\" data-empty=\"1\">Not answered</span>"),

        FormFieldKind.Scale => builder =>
        {
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", "fm-rv");
            builder.AddContent(2, FormRules.ReadWords(Field, Value));
            builder.OpenElement(3, "span");
            builder.AddAttribute(4, "class", "fm-rs");
            // The note of the first level whose key is picked shows beside the level's words; with
            // no match the note is left empty.
            builder.AddContent(5, Field.ScaleLevels.FirstOrDefault(l => Value!.Keys.Contains(l.Key))?.Note);
            builder.CloseElement();
            builder.CloseElement();
        },

        FormFieldKind.Entity or FormFieldKind.ClientEntity or FormFieldKind.Place => builder =>
        {
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", "fm-rv");
            // A pick saved without a name reads "Chosen".
            builder.AddContent(2, Value!.Text ?? "Chosen");
            builder.CloseElement();
        },

        _ => builder =>
        {
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", "fm-rv");
            // Every other kind is turned into words by FormRules.ReadWords.
            builder.AddContent(2, FormRules.ReadWords(Field, Value));
            builder.CloseElement();
        }
    };

    /// <summary>The two answers of a yes-or-no question.</summary>
    private static readonly IReadOnlyList<FormOptionDef> YesNo =
        [new("yes", "Yes"), new("no", "No")];
}
