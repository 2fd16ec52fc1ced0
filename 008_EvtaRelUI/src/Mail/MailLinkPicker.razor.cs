/*
 * Reads the records the person has open now or opened recently, asks the server which of them they
 * may open, and offers those as rows. A typed record id goes through the same server read for that
 * one record. Either way an accepted row goes to the parent through OnAdd. Every check reads Links
 * and Full as they stand at that moment, so a second add of the same record is refused only once
 * Links holds it. A read counter lets only the latest list read land, and a flag set on dispose
 * stops a late typed-id reply from writing anything.
 */
using Raldalio.Application.DTOs.Mail;
using Raldalio.Client;
using Raldalio.Core.Mail;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services.Diagnostics;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Mail;

/// <summary>
/// Adds a record to one message or one thread.
///
/// There are two ways to add. The list shows what the person has opened now or recently. The
/// field takes a record id as it is copied ("Form #812"). Everyone on the thread sees that a
/// record is linked. Only those who can open it see what it is.
/// </summary>
public class MailLinkPicker : ComponentBase, IAsyncDisposable
{
    // How many recent records are read.
    private const int MostAsked = 20;
    /// <summary>
    /// Kept as a provider so OpenRecords may be missing. Candidates then finds nothing, and the
    /// list shows its empty hint.
    /// </summary>
    [Inject] private IServiceProvider Services { get; set; } = null!;
    [Inject] private IJSRuntime Js { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>
    /// The base for the ids of the head, the list label and the field. It must be unique on the
    /// page, because aria-labelledby and the label's for attribute point at them.
    /// </summary>
    [Parameter, EditorRequired] public string Id { get; set; } = string.Empty;

    [Parameter] public string? OpenerId { get; set; }

    /// <summary>
    /// The thread the links go on, when it is one. Linking a thread to itself is refused.
    /// </summary>
    [Parameter] public int? ThreadId { get; set; }

    /// <summary>The links already on this message or thread. Nothing is added again.</summary>
    [Parameter, EditorRequired] public IReadOnlyList<MailLinkDto> Links { get; set; } = Array.Empty<MailLinkDto>();

    /// <summary>The message or thread already holds as many links as it may.</summary>
    [Parameter] public bool Full { get; set; }

    /// <summary>
    /// The resolved row, for the panel to add.
    /// </summary>
    [Parameter] public EventCallback<MailLinkDto> OnAdd { get; set; }

    /// <summary>The person closed the picker, with Done or Escape.</summary>
    [Parameter] public EventCallback OnClose { get; set; }

    /// <summary>
    /// For Id "pick1" these give "pick1-h", "pick1-recent" and "pick1-id".
    /// </summary>
    private string HeadId => Id + "-h";
    private string RecentId => Id + "-recent";
    private string FieldId => Id + "-id";

    // The rows, and what a failed read says.
    private List<MailLinkDto>? _rows;
    /// <summary>
    /// A null _rows means a read is out, and the list part shows Loading. An empty list shows the
    /// hint. A failed read sets both _rows to empty and _failure, and the render checks _failure
    /// first.
    /// </summary>
    private string? _failure;

    // The most recent read wins. A read that has been overtaken must not put back what it found.
    private int _reads;

    // What a refused entry says, beneath the field.
    private string? _fieldError;
    /// <summary>
    /// True while a typed id is being read, so pressing Enter or Add again does nothing until the
    /// reply comes.
    /// </summary>
    private bool _reading;

    private bool _toPanel, _toField;
    private IJSObjectReference? _module;
    /// <summary>
    /// Set by DisposeAsync. After it, a late reply to a typed id writes no error.
    /// </summary>
    private bool _gone;
    /// <summary>
    /// _saidAt goes up on every Say and keys the status span, so the same words said twice replace
    /// the element instead of leaving it as it was.
    /// </summary>
    private string? _said;
    private int _saidAt;
    private string _typed = string.Empty;

    /// <summary>
    /// Draws the head, the recent list, the id field and the foot, in that order, inside one group
    /// labelled by the head.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ml-linkpick");
        builder.AddAttribute(2, "id", Id);
        builder.AddAttribute(3, "role", "group");
        builder.AddAttribute(4, "aria-labelledby", HeadId);
        // The count is capped at 2. No rows give 0, and five rows give 2.
        builder.AddAttribute(5, "style", "--ml-pick-rows:" + Math.Min(_rows?.Count ?? 0, 2));
        builder.AddAttribute(6, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKey));
        // Keydown inside the picker goes to OnKey and does not bubble further, so Escape here
        // reaches no outer handler.
        builder.AddEventStopPropagationAttribute(7, "onkeydown", true);

        // --- Head ---
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "ml-linkpick-head");
        builder.OpenElement(10, "span");
        builder.AddAttribute(11, "class", "ml-linkpick-h");
        builder.AddAttribute(12, "id", HeadId);
        builder.AddContent(13, "Add a link");
        builder.CloseElement();
        builder.AddMarkupContent(14, " ");
        builder.OpenElement(15, "span");
        builder.AddAttribute(16, "class", "ml-k");
        builder.AddContent(17, "Everyone on the thread sees that a record is linked. Only those who can open it see what it is.");
        builder.CloseElement();
        builder.CloseElement();

        // --- Recently opened ---
        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "ml-linkpick-part ml-linkpick-recent");
        builder.OpenElement(20, "span");
        builder.AddAttribute(21, "class", "ml-linkpick-k");
        builder.AddAttribute(22, "id", RecentId);
        builder.AddContent(23, "Recently opened");
        builder.CloseElement();
        // A failure wins over the rows, because a failed read also leaves _rows empty.
        var failure = _failure;
        if (failure != null)
        {
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "ml-linkpick-failed");
            builder.AddAttribute(26, "role", "alert");
            builder.OpenElement(27, "span");
            builder.AddAttribute(28, "class", "dbad");
            builder.AddContent(29, failure);
            builder.CloseElement();
            builder.AddMarkupContent(30, " ");
            builder.OpenElement(31, "button");
            builder.AddAttribute(32, "type", "button");
            builder.AddAttribute(33, "class", "pctl");
            // Try again raises _reads, so any earlier read still out is dropped when it answers.
            builder.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ReadRecentAsync));
            builder.AddContent(35, "Try again");
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            var rows = _rows;
            if (rows == null)
            {
                builder.OpenElement(36, "span");
                builder.AddAttribute(37, "class", "dhint");
                builder.AddAttribute(38, "role", "status");
                builder.AddContent(39, "Loading what you recently opened…");
                builder.CloseElement();
            }
            else if (rows.Count == 0)
            {
                builder.OpenElement(40, "span");
                builder.AddAttribute(41, "class", "dhint");
                builder.AddContent(42, "People, plans, forms, policies and threads you open show here.");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(43, "ul");
                builder.AddAttribute(44, "class", "ml-linkpick-list");
                builder.AddAttribute(45, "aria-labelledby", RecentId);
                foreach (var row in rows)
                {
                    // IsOn matches the kind trimmed and in any case, and the key trimmed but with
                    // exact case. "Form" matches " form ", but key "A1" does not match "a1".
                    var on = IsOn(row.Kind, row.RecordKey);
                    builder.OpenElement(46, "li");
                    builder.OpenElement(47, "button");
                    builder.AddAttribute(48, "type", "button");
                    builder.AddAttribute(49, "class", "ml-linkpick-row");
                    // The button stays clickable. AddRowAsync does the refusing for rows already
                    // added, and when the links are full.
                    builder.AddAttribute(50, "aria-disabled", on || Full ? "true" : null);
                    builder.AddAttribute(51, "aria-label", on ? null : MailWords.AddLinkTo(row.Kind, row.Title, row.Detail));
                    // A full picker shows why in the tooltip, except on rows already added.
                    builder.AddAttribute(52, "title", Full && !on ? MailWords.LinksFull : MailWords.LinkLine(row.Kind, row.Title, row.Detail));
                    // The foreach variable is new on each pass, so each button adds its own row.
                    builder.AddAttribute(53, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AddRowAsync(row)));
                    builder.OpenElement(54, "span");
                    builder.AddAttribute(55, "class", "ml-link-k");
                    builder.AddContent(56, MailWords.LinkKind(row.Kind));
                    builder.CloseElement();
                    builder.AddMarkupContent(57, " ");
                    builder.OpenElement(58, "span");
                    builder.AddAttribute(59, "class", "ml-linkpick-t");
                    builder.AddContent(60, row.Title);
                    builder.CloseElement();
                    if (!string.IsNullOrWhiteSpace(row.Detail))
                    {
                        builder.OpenElement(61, "span");
                        builder.AddAttribute(62, "class", "ml-linkpick-d");
                        builder.AddContent(63, row.Detail);
                        builder.CloseElement();
                    }
                    if (on)
                    {
                        builder.OpenElement(64, "span");
                        builder.AddAttribute(65, "class", "ml-linkpick-on");
                        builder.AddMarkupContent(66, "✓ ");
                        builder.AddContent(67, "Added");
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
        }
        builder.CloseElement();

        // --- Record id ---
        builder.OpenElement(68, "div");
        builder.AddAttribute(69, "class", "ml-linkpick-part");
        builder.OpenElement(70, "div");
        builder.AddAttribute(71, "class", "ml-linkpick-id");
        builder.OpenElement(72, "div");
        builder.AddAttribute(73, "class", "dfield");
        // A null value leaves the attribute off, so data-bad is present only while there is an
        // error.
        builder.AddAttribute(74, "data-bad", _fieldError == null ? null : "1");
        builder.OpenElement(75, "label");
        builder.AddAttribute(76, "class", "dlab");
        builder.AddAttribute(77, "for", FieldId);
        builder.OpenElement(78, "span");
        builder.AddContent(79, "Record ID");
        builder.CloseElement();
        builder.OpenElement(80, "span");
        builder.AddContent(81, "As it is copied, for example Form #812.");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(82, " ");
        // Typed is called on every change and clears the error. Enter and the Add button both call
        // AddTypedAsync.
        builder.OpenComponent<DsInputText>(83);
        builder.AddComponentParameter(84, "Id", FieldId);
        builder.AddComponentParameter(85, "Value", _typed);
        builder.AddComponentParameter(86, "ValueChanged", EventCallback.Factory.Create<string>(this, Typed));
        builder.AddComponentParameter(87, "OnEnter", EventCallback.Factory.Create(this, AddTypedAsync));
        builder.AddComponentParameter(88, "AutoComplete", "off");
        builder.AddComponentParameter(89, "State", _fieldError == null ? "rest" : "error");
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(90, " ");
        builder.OpenElement(91, "button");
        builder.AddAttribute(92, "type", "button");
        builder.AddAttribute(93, "class", "dcancel");
        builder.AddAttribute(94, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddTypedAsync));
        builder.AddContent(95, "Add");
        builder.CloseElement();
        builder.CloseElement();
        var fieldError = _fieldError;
        if (fieldError != null)
        {
            builder.OpenElement(96, "span");
            builder.AddAttribute(97, "class", "dbad");
            builder.AddAttribute(98, "role", "alert");
            builder.AddContent(99, fieldError);
            builder.CloseElement();
        }
        builder.CloseElement();

        // --- Foot ---
        builder.OpenElement(100, "div");
        builder.AddAttribute(101, "class", "ml-linkpick-foot");
        builder.OpenElement(102, "span");
        builder.AddAttribute(103, "class", "ml-k");
        builder.AddAttribute(104, "role", "status");
        var said = _said;
        if (said != null)
        {
            builder.OpenElement(105, "span");
            // A new key on each Say makes the span a new element, even when the words are the
            // same.
            builder.SetKey(_saidAt);
            builder.AddContent(106, said);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(107, " ");
        builder.OpenElement(108, "button");
        builder.AddAttribute(109, "type", "button");
        builder.AddAttribute(110, "class", "dcancel");
        builder.AddAttribute(111, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
        builder.AddContent(112, "Done");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// The first list read uses Links and ThreadId as they are when the picker first opens.
    /// </summary>
    protected override Task OnInitializedAsync() => ReadRecentAsync();

    // --- Reading ---

    private bool IsOn(string kind, string recordKey) =>
        Links.Any(l =>
            string.Equals(l.Kind?.Trim(), kind?.Trim(), StringComparison.OrdinalIgnoreCase)
            && string.Equals(l.RecordKey?.Trim(), recordKey?.Trim(), StringComparison.Ordinal));

    /// <summary>What is open now, then what was opened recently, each once.</summary>
    private List<MailLinkRequest> Candidates()
    {
        // Builds the request list. Open records come first, then recent ones, and each record
        // comes once. Records that cannot be linked, the thread itself and records already linked
        // are all dropped.
        var list = new List<MailLinkRequest>();
        var opens = Services.GetService<OpenRecords>();
        if (opens == null)
        {
            return list;
        }
        // Pairs of kind and key. Because open records are walked first, a record both open and
        // recent keeps its place among the open ones.
        var seen = new HashSet<(string, string)>();
        foreach (var open in opens.Now().Concat(opens.Recent()))
        {
            var copied = MailLinkRules.FromOpenRecord(open.Kind, open.Id);
            // A record that cannot be linked gives null and is skipped. When Add returns false,
            // the record was met before.
            if (copied == null || !seen.Add(copied.Value))
            {
                continue;
            }
            // A thread is never offered as a link on itself.
            if (copied.Value.Kind == "thread"
                && ThreadId is int here
                && MailLinkRules.RecordId(copied.Value.Key) == here)
            {
                continue;
            }
            if (IsOn(copied.Value.Kind, copied.Value.Key))
            {
                continue;
            }
            list.Add(new MailLinkRequest { Kind = copied.Value.Kind, RecordKey = copied.Value.Key });
            // The count is taken after the filters. With 25 records where 5 are already linked,
            // all 20 others are asked for.
            if (list.Count == MostAsked)
            {
                break;
            }
        }
        return list;
    }

    // Nothing to read reads nothing.
    private async Task ReadRecentAsync()
    {
        // This read's number. It is compared after the await with whatever _reads holds then.
        var read = ++_reads;
        _failure = null;
        var asked = Candidates();
        // With no candidates there is no server call, and the hint shows at once.
        if (asked.Count == 0)
        {
            _rows = new List<MailLinkDto>();
            _toPanel = true;
            return;
        }
        // Clearing the rows shows Loading while the server is asked.
        _rows = null;
        try
        {
            var links = await Api.ReadMailLinksAsync(asked);
            // A newer read, or dispose, has raised _reads since this one started. That read owns
            // _rows now.
            if (read != _reads)
            {
                return;
            }
            // Only what the person can open and what has a title is offered.
            _rows = (links ?? new List<MailLinkDto>())
                .Where(l => l.CanOpen && !string.IsNullOrWhiteSpace(l.Title))
                .ToList();
        }
        catch (Exception ex)
        {
            if (read != _reads)
            {
                return;
            }
            _rows = new List<MailLinkDto>();
            // ToClause adds what the exception says to the sentence. _rows is empty, but the
            // failure text is what shows.
            _failure = "What you recently opened did not load. " + ex.ToClause();
        }
        _toPanel = true;
    }

    // --- Adding ---

    private void Say(string words)
    {
        _said = words;
        _saidAt++;
    }

    // A refused entry says why, beneath the field, and clears what the status line last said.
    private void Refuse(string words)
    {
        // The status line is cleared so an old "Link added." does not stand beside the error.
        _fieldError = words;
        _said = null;
        _toField = true;
    }

    // Typing again takes the refused words away — they named what was written, and the
    // writing is gone.
    private void Typed(string value)
    {
        _typed = value;
        _fieldError = null;
    }

    private async Task AddRowAsync(MailLinkDto row)
    {
        // A row already linked is ignored without a word. Its row already shows Added.
        if (IsOn(row.Kind, row.RecordKey))
        {
            return;
        }
        if (Full)
        {
            // The list says "full" on the status line, not under the field.
            Say(MailWords.LinksFull);
            return;
        }
        // The status is said only after the parent has handled the row.
        await OnAdd.InvokeAsync(row);
        Say("Link added.");
    }

    private async Task AddTypedAsync()
    {
        // Only one typed id is read at a time.
        if (_reading)
        {
            return;
        }
        var copied = MailLinkRules.ReadCopiedId(_typed);
        // Any parse problem, or a missing kind or key, is refused with no server call.
        if (copied.Problem != MailCopiedIdProblem.None || copied.Kind == null || copied.Key == null)
        {
            Refuse(copied.Problem == MailCopiedIdProblem.NotLinkable
                ? "Only people, plans, forms, policies and threads can be linked."
                : "Write it as it is copied, for example Form #812.");
            return;
        }
        // The id in its copied form, used in each refusal below.
        var id = MailWords.LinkId(copied.Kind, copied.Key);
        if (copied.Kind == "thread" && ThreadId is int here
            && MailLinkRules.RecordId(copied.Key) == here)
        {
            Refuse(MailWords.ThisThread(id));
            return;
        }
        // These checks run before the read, so a refused entry costs no server call.
        if (IsOn(copied.Kind, copied.Key))
        {
            Refuse(MailWords.AlreadyLinked(id));
            return;
        }
        if (Full)
        {
            Refuse(MailWords.LinksFull);
            return;
        }
        // The old error is cleared while the read is out.
        _reading = true;
        _fieldError = null;
        // Kept so that text typed during the read is not wiped when the link is added.
        var idWhenAsked = _typed;
        try
        {
            var read = await Api.ReadMailLinksAsync(new List<MailLinkRequest> { new MailLinkRequest { Kind = copied.Kind, RecordKey = copied.Key } });
            // The picker has closed. Nothing is said.
            if (_gone)
            {
                return;
            }
            var row = (read ?? new List<MailLinkDto>()).FirstOrDefault();
            // Unknown, closed and untitled records all get the same refusal, so it says no more
            // than that the record is not open to this person.
            if (row is null || !row.CanOpen || string.IsNullOrWhiteSpace(row.Title))
            {
                Refuse(MailWords.NotOpenToYou(id));
                return;
            }
            // Links and Full are checked again, because the parent may have changed them during
            // the await.
            if (IsOn(copied.Kind, copied.Key))
            {
                Refuse(MailWords.AlreadyLinked(id));
                return;
            }
            if (Full)
            {
                Refuse(MailWords.LinksFull);
                return;
            }
            await OnAdd.InvokeAsync(row);
            // The field is cleared only if it still holds what was asked: what was typed
            // meanwhile stays.
            if (_typed == idWhenAsked)
            {
                _typed = string.Empty;
            }
            Say("Link added.");
        }
        catch (Exception ex)
        {
            // After dispose, a failure is dropped silently.
            if (!_gone)
            {
                Refuse("The link was not added. " + ex.ToClause());
            }
        }
        finally
        {
            // This runs on every return, so the field takes entries again even after a refusal.
            _reading = false;
        }
    }

    private Task OnKey(KeyboardEventArgs e)
    {
        // Only Escape closes. Every other key passes through untouched.
        if (e.Key == "Escape")
        {
            return CloseAsync();
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// The picker does not hide itself. The parent decides what closing does.
    /// </summary>
    private Task CloseAsync() => OnClose.InvokeAsync();

    public async ValueTask DisposeAsync()
    {
        _gone = true;
        // Raising _reads makes any list read still out drop its answer.
        _reads++;
        try
        {
            // The listed exceptions are swallowed, so disposing goes quiet when the browser side
            // is already gone. Any other exception still goes out.
            if (_module is not null)
            {
                await _module.DisposeAsync();
            }
        }
        catch (Exception ex) when (ex is InvalidOperationException
                                      or JSException
                                      or TaskCanceledException
                                      or JSDisconnectedException)
        {
        }
    }
}
