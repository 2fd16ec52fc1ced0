using System.Globalization;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.SaveStatus;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Components;

/// <summary>The top strip's export control: one small button and one small
/// menu. The menu offers the page's files, every document on screen as a PDF
/// (<see cref="Pdf"/> plus <see cref="ExportHub"/>'s documents) and every
/// list on screen as Excel (<see cref="ExportHub"/>'s sources, or
/// <see cref="Fallback"/> when there are none). A line with a
/// <see cref="SpanAsk"/> asks for two dates before it runs.
/// <i>Exporting…</i> shows while one of them runs.</summary>
public class DsExportMenu : ComponentBase, IAsyncDisposable
{
    [Inject] private SaveStatusState SaveStatus { get; set; } = default!;
    [Inject] private IJSRuntime Js { get; set; } = default!;
    [Inject] private ExportLog ExportLog { get; set; } = null!;

    private bool _open;
    private Item? _asking;
    private DateTime _spanFrom;
    private DateTime _spanTo;
    private bool _badFrom;
    private bool _badTo;
    private bool _focusSpan;
    private DsDateField<string>? _fromField;
    private bool _working;
    private bool _failed;
    private string? _note;
    private CancellationTokenSource? _noteOff;
    private readonly string _uid = Guid.NewGuid().ToString("N")[..8];
    // The positioning: a DotNetObjectReference the JS calls back into, and the
    // JS module's own handle, fetched once.
    private DotNetObjectReference<DsExportMenu>? _self;
    private IJSObjectReference? _watch;
    // Which round of the watch owns `_watch`: Dispose can overlap a round, and
    // a round that finds itself superseded disposes what JS handed back
    // instead of keeping it in a field nothing will ever dispose.
    private int _watchRound;
    private IJSObjectReference? _module;
    // The owners the current watch reports on, in the order it reports them,
    // and the key of their anchors' ids: measured afresh only when it changes.
    private List<object> _watched = new();
    private string _watchKey = "";
    // The owners whose anchor is off screen: their lines are not offered.
    private readonly HashSet<object> _hidden = new(ReferenceEqualityComparer.Instance);
    private ElementReference _trigger;
    private ElementReference _menu;
    // Deferred focus hand-offs: _focusLine after the list opens (true = last
    // line), _focusTrigger after it closes.
    private bool? _focusLine;
    private bool _focusTrigger;

    /// <summary>The page's own PDF lines, shown before its documents'.</summary>
    [Parameter] public IReadOnlyList<Item>? Pdf { get; set; }
    /// <summary>The page's files, offered as CSV in the shape they are sent.</summary>
    [Parameter] public IReadOnlyList<Item>? Files { get; set; }
    /// <summary>The one Excel line offered while no list on screen has said
    /// what it carries.</summary>
    [Parameter] public Item? Fallback { get; set; }
    /// <summary>The trigger's hover text.</summary>
    [Parameter] public string? Title { get; set; }
    [CascadingParameter] public ExportHub? Hub { get; set; }

    /// <summary>
    /// Each Excel line wraps its source's Save, and Label and Note are read again on each build, so
    /// a source's changing label or count shows without re-registering.
    /// </summary>
    private IReadOnlyList<Item> Excel => (Hub?.Sources ?? Array.Empty<ExportHub.Source>())
            .Where(s => !_hidden.Contains(s.Owner)).Select(s => new Item(s.Label(), async () =>
                (await s.Save()), s.Note(),
                $"Save {s.Label()} to Excel, with every property, as it is filtered and sorted")).ToList() is { Count: > 0 } lists
        ? lists
        // Nothing has said what it carries yet: the page's own one is all
        // this can offer, logged once it has run.
        : Fallback is { } fallback
            ? new[] { fallback with { Run = async () =>
                {
                    var headline = await fallback.Run();
                    ExportLog.Record(fallback.Label, "CSV", null, null);
                    return headline;
                } } }
            : Array.Empty<Item>();
    /// <summary>
    /// The page's own Pdf lines always come first; hub documents are appended only while at least
    /// one of them is on screen.
    /// </summary>
    private IReadOnlyList<Item> PdfLines =>
        (Hub?.Documents ?? Array.Empty<ExportHub.Document>())
            .Where(d => !_hidden.Contains(d.Owner)).ToList() is { Count: > 0 } docs
        ? (Pdf ?? Array.Empty<Item>()).Concat(docs.Select(d => new Item(d.Label(),
                () => d.Open(), null, d.Title)))
            .ToList()
        : Pdf ?? Array.Empty<Item>();
    private bool Offers => PdfLines.Count > 0 || Excel.Count > 0 || (Files?.Count ?? 0) > 0;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The component renders nothing only while it has nothing to offer and no menu, export or
        // note is showing; an export or note in progress keeps the button even after its sources
        // go.
        if (!Offers && !_open && !_working && _note is null) return;
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "ds-tsm dsx");
        builder.AddAttribute(2, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKey));
        builder.OpenElement(3, "button");
        builder.AddAttribute(4, "type", "button");
        builder.AddAttribute(5, "class", "ds-btn-control");
        builder.AddAttribute(6, "data-size", "band");
        builder.AddAttribute(7, "data-on", _open ? "1" : "0");
        builder.AddAttribute(8, "aria-haspopup", "menu");
        builder.AddAttribute(9, "aria-expanded", _open ? "true" : "false");
        builder.AddAttribute(10, "title", Title ?? "Print or save this page as a PDF, or a list on it as an Excel spreadsheet");
        builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Toggle));
        builder.AddAttribute(12, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnTriggerKey));
        builder.AddElementReferenceCapture(13, r => _trigger = r);
        builder.OpenElement(14, "span");
        builder.AddAttribute(15, "class", "ds-btn-control-glyph");
        builder.OpenComponent<DsStrokeIcon>(16);
        builder.AddComponentParameter(17, "Kind", "download");
        builder.AddComponentParameter(18, "Size", "14");
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(19, "\r\n            ");
        builder.OpenElement(20, "span");
        builder.AddContent(21, _working ? "Exporting…" : "Export");
        builder.CloseElement();
        builder.AddMarkupContent(22, "\r\n            ");
        builder.AddMarkupContent(23, "<span class=\"ds-tsm-caret\" aria-hidden=\"true\">▾</span>");
        builder.CloseElement();

        var note = _note;
        if (!string.IsNullOrEmpty(note))
        {
            builder.OpenElement(24, "span");
            builder.AddAttribute(25, "class", "dsx-note");
            builder.AddAttribute(26, "data-t", _failed ? "bad" : "ok");
            builder.AddAttribute(27, "role", "status");
            builder.AddContent(28, note);
            builder.CloseElement();
        }

        if (_open && _asking is { } asking)
        {
            // The span question: two dates, then Back or Export.
            var refusal = SpanRefusal(asking.Span!);
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "ds-tsm-scrim");
            builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Dismiss));
            builder.CloseElement();
            builder.AddMarkupContent(32, "\r\n            ");
            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "ds-tsm-menu dsx-menu");
            builder.AddAttribute(35, "data-align", "end");
            builder.AddAttribute(36, "role", "dialog");
            builder.AddAttribute(37, "aria-label", asking.Label + ": pick the dates");
            builder.AddElementReferenceCapture(38, r => _menu = r);
            builder.OpenElement(39, "span");
            builder.AddAttribute(40, "class", "ds-tsm-head");
            builder.AddContent(41, asking.Label);
            builder.AddMarkupContent(42, " · between two dates");
            builder.CloseElement();
            builder.AddMarkupContent(43, "\r\n                ");
            builder.OpenElement(44, "div");
            builder.AddAttribute(45, "class", "dsx-span");
            builder.OpenElement(46, "label");
            builder.AddAttribute(47, "class", "dsx-span-k");
            builder.AddAttribute(48, "for", "dsx-from-" + _uid);
            builder.AddContent(49, "From");
            builder.CloseElement();
            builder.AddMarkupContent(50, "\r\n                    ");
            builder.OpenComponent<DsDateField<string>>(51);
            builder.AddComponentParameter(52, "id", "dsx-from-" + _uid);
            builder.AddComponentParameter(53, "class", "dsx-date");
            builder.AddComponentParameter(54, "Value", Iso(_spanFrom));
            // Null leaves the attribute off, so a valid field carries no aria-invalid at all.
            builder.AddComponentParameter(55, "aria-invalid", _badFrom ? "true" : null);
            builder.AddComponentParameter(56, "onchange",
                EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetSpan(e, true)));
            builder.AddComponentReferenceCapture(57, r => _fromField = (DsDateField<string>)r);
            builder.CloseComponent();
            builder.AddMarkupContent(58, "\r\n                    ");
            builder.OpenElement(59, "label");
            builder.AddAttribute(60, "class", "dsx-span-k");
            builder.AddAttribute(61, "for", "dsx-to-" + _uid);
            builder.AddContent(62, "to");
            builder.CloseElement();
            builder.AddMarkupContent(63, "\r\n                    ");
            builder.OpenComponent<DsDateField<string>>(64);
            builder.AddComponentParameter(65, "id", "dsx-to-" + _uid);
            builder.AddComponentParameter(66, "class", "dsx-date");
            builder.AddComponentParameter(67, "Value", Iso(_spanTo));
            builder.AddComponentParameter(68, "aria-invalid", _badTo ? "true" : null);
            builder.AddComponentParameter(69, "onchange",
                EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetSpan(e, false)));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(70, "\r\n                ");
            builder.OpenElement(71, "span");
            builder.AddAttribute(72, "class", "dsx-span-note");
            builder.AddAttribute(73, "data-t", refusal is null ? null : "bad");
            builder.AddAttribute(74, "role", "status");
            builder.AddContent(75, refusal ?? SpanAsk.Days(_spanFrom, _spanTo));
            builder.CloseElement();
            builder.AddMarkupContent(76, "\r\n                ");
            builder.OpenElement(77, "div");
            builder.AddAttribute(78, "class", "dsx-span-acts");
            builder.OpenElement(79, "button");
            builder.AddAttribute(80, "type", "button");
            builder.AddAttribute(81, "class", "ds-btn-text");
            builder.AddAttribute(82, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Back));
            builder.AddContent(83, "Back");
            builder.CloseElement();
            builder.AddMarkupContent(84, "\r\n                    ");
            builder.OpenElement(85, "button");
            builder.AddAttribute(86, "type", "button");
            builder.AddAttribute(87, "class", "ds-btn-primary");
            builder.AddAttribute(88, "data-size", "band");
            builder.AddAttribute(89, "disabled", refusal is not null);
            builder.AddAttribute(90, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RunSpanAsync));
            builder.AddContent(91, "Export");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (_open)
        {
            // The lines: files, then PDF, then Excel.
            builder.OpenElement(92, "div");
            builder.AddAttribute(93, "class", "ds-tsm-scrim");
            builder.AddAttribute(94, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Dismiss));
            builder.CloseElement();
            builder.AddMarkupContent(95, "\r\n            ");
            builder.OpenElement(96, "div");
            builder.AddAttribute(97, "class", "ds-tsm-menu dsx-menu");
            builder.AddAttribute(98, "data-align", "end");
            builder.AddAttribute(99, "role", "menu");
            builder.AddAttribute(100, "aria-label", "Export");
            builder.AddElementReferenceCapture(101, r => _menu = r);

            var files = Files;
            if (files is { Count: > 0 })
            {
                builder.AddMarkupContent(102, "<span class=\"ds-tsm-head\">Files · in the shape they are sent</span>");
                foreach (var it in files)
                {
                    builder.OpenElement(103, "button");
                    builder.AddAttribute(104, "type", "button");
                    builder.AddAttribute(105, "class", "ds-tsm-row");
                    builder.AddAttribute(106, "role", "menuitem");
                    builder.AddAttribute(107, "tabindex", "-1");
                    builder.AddAttribute(108, "title", it.Title);
                    builder.AddAttribute(109, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RunAsync(it.Run)));
                    builder.AddMarkupContent(110, "<span class=\"dsx-kind\" aria-hidden=\"true\">CSV</span>\r\n                            ");
                    builder.OpenElement(111, "span");
                    builder.AddAttribute(112, "class", "ds-tsm-stack");
                    builder.OpenElement(113, "span");
                    builder.AddAttribute(114, "class", "ds-tsm-name");
                    builder.AddContent(115, it.Label);
                    builder.CloseElement();
                    if (!string.IsNullOrEmpty(it.Note))
                    {
                        builder.OpenElement(116, "span");
                        builder.AddAttribute(117, "class", "dsx-note");
                        builder.AddContent(118, it.Note);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                }
                // The rule after the files is drawn only when another group follows, so the menu
                // never ends with a divider.
                if (PdfLines.Count > 0 || Excel.Count > 0)
                    builder.AddMarkupContent(119, "<span class=\"ds-tsm-rule\"></span>");
            }

            var pdf = PdfLines;
            if (pdf is { Count: > 0 })
            {
                builder.AddMarkupContent(120, "<span class=\"ds-tsm-head\">PDF · to print or save</span>");
                foreach (var it in pdf)
                {
                    builder.OpenElement(121, "button");
                    builder.AddAttribute(122, "type", "button");
                    builder.AddAttribute(123, "class", "ds-tsm-row");
                    builder.AddAttribute(124, "role", "menuitem");
                    builder.AddAttribute(125, "tabindex", "-1");
                    builder.AddAttribute(126, "title", it.Title);
                    builder.AddAttribute(127, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                        () => it.Span is null ? (it.Preview ? OpenPreviewAsync(it.Run) : RunAsync(it.Run)) : Ask(it)));
                    builder.AddMarkupContent(128, "<span class=\"dsx-kind\" aria-hidden=\"true\">PDF</span>\r\n                            ");
                    builder.OpenElement(129, "span");
                    builder.AddAttribute(130, "class", "ds-tsm-name");
                    builder.AddContent(131, it.Label);
                    builder.CloseElement();
                    if (!string.IsNullOrEmpty(it.Note))
                    {
                        builder.OpenElement(132, "span");
                        builder.AddAttribute(133, "class", "ds-tsm-count");
                        builder.AddContent(134, it.Note);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
            }

            if (Excel.Count > 0)
            {
                if (PdfLines.Count > 0)
                    builder.AddMarkupContent(135, "<span class=\"ds-tsm-rule\"></span>");
                builder.AddMarkupContent(136, "<span class=\"ds-tsm-head\">Excel · every property, as filtered</span>");
                foreach (var it in Excel)
                {
                    builder.OpenElement(137, "button");
                    builder.AddAttribute(138, "type", "button");
                    builder.AddAttribute(139, "class", "ds-tsm-row");
                    builder.AddAttribute(140, "role", "menuitem");
                    builder.AddAttribute(141, "tabindex", "-1");
                    builder.AddAttribute(142, "title", it.Title);
                    builder.AddAttribute(143, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RunAsync(it.Run)));
                    builder.AddMarkupContent(144, "<span class=\"dsx-kind\" data-x=\"1\" aria-hidden=\"true\">XLS</span>\r\n                            ");
                    builder.OpenElement(145, "span");
                    builder.AddAttribute(146, "class", "ds-tsm-name");
                    builder.AddContent(147, it.Label);
                    builder.CloseElement();
                    if (!string.IsNullOrEmpty(it.Note))
                    {
                        builder.OpenElement(148, "span");
                        builder.AddAttribute(149, "class", "ds-tsm-count");
                        builder.AddContent(150, it.Note);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
            }

            // This shows only when the menu was opened, or kept open, with nothing to offer, since
            // Offers is checked again on each render.
            if (!Offers)
                builder.AddMarkupContent(151, "<span class=\"ds-tsm-foot\">Nothing on this page to export yet. A list or a document appears here once it is on screen.</span>");
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>A menu line's run for an export that only says whether it
    /// saved: no headline on success; otherwise it throws with the reason
    /// <paramref name="takeWhy"/> gives, or "Nothing was saved.".</summary>
    public static Func<Task<string>> CentreRun(Func<Task<bool>> export, Func<string?> takeWhy) => async () =>
    {
        // The null stands for "no headline"; RunAsync then shows no note.
        if (await export()) return null!;
        var why = takeWhy();
        // The reason is read only after the export returns false, so takeWhy sees the state that
        // export left.
        throw new InvalidOperationException(string.IsNullOrEmpty(why) ? "Nothing was saved." : why);
    };

    protected override void OnInitialized()
    {
        // Told of the sources and documents that come and go ever after.
        if (Hub is null) return;
        // The component registers with the hub only when a hub cascades to it; DisposeAsync makes
        // the matching MenuLeft call.
        Hub.MenuArrived();
        Hub.SourcesChanged += OnSourcesChanged;
    }

    /// <summary>
    /// Hub events may fire off the renderer's context, so the render is marshalled through
    /// InvokeAsync.
    /// </summary>
    private void OnSourcesChanged() => InvokeAsync(StateHasChanged);

    // Each anchored owner with its anchor element, sources first, then
    // documents — only those whose anchor has an id.
    private List<(object Owner, ElementReference Anchor)> Anchored() =>
        Hub is null ? new()
        : Hub.Sources.Where(s => s.Anchor is not null)
            .Select(s => (s.Owner, s.Anchor!()))
            .Concat(Hub.Documents.Where(d => d.Anchor is not null)
                .Select(d => (d.Owner, d.Anchor!())))
            .Where(p => !string.IsNullOrEmpty(p.Item2.Id)).ToList();

    /// <summary>Keeps one JS watch over the anchors' visibility; it answers
    /// through <see cref="Shown"/>. Restarted only when the anchors' ids
    /// change.</summary>
    private async Task WatchAsync()
    {
        var anchored = Anchored();
        var key = string.Join(",", anchored.Select(p => p.Anchor.Id));
        // The key is the anchors' ids joined with commas, for example "a1,b2"; the same ids in the
        // same order keep the running watch, so re-renders do not restart it.
        if (key == _watchKey) return;
        _watchKey = key;
        await StopWatchAsync();
        // A new round supersedes the running one; answers only count for
        // their own round.
        var round = ++_watchRound;
        // _watched is set before the await so Shown's indexes match the array the JS receives for
        // this round.
        _watched = anchored.Select(p => p.Owner).ToList();
        // With nothing anchored, the old watch is already stopped and the round advanced, so no
        // watch runs and _watched is empty.
        if (anchored.Count == 0) return;
        try
        {
            _module ??= await Js.InvokeAsync<IJSObjectReference>(
                "import", "./_content/EvtaRel.UI/export-menu.js");
            _self ??= DotNetObjectReference.Create(this);
            var watch = await _module.InvokeAsync<IJSObjectReference>("watch",
                anchored.Select(p => p.Anchor).ToArray(), _self, round);
            // A round superseded meanwhile (Dispose overlapping it) keeps
            // nothing: its watch is disposed here instead.
            if (round == _watchRound) _watch = watch;
            else await StopAsync(watch);
        }
        catch (Exception ex) when (ex is JSException or JSDisconnectedException or InvalidOperationException)
        {
        }
    }

    /// <summary>The watch's answer: which of <see cref="_watched"/> are on
    /// screen. Answers from a superseded round are ignored.</summary>
    [JSInvokable]
    public Task Shown(int round, bool[] shown) => InvokeAsync(() =>
    {
        // An answer is for the _watched list captured at the same round; an older round's booleans
        // would line up with the wrong owners.
        if (round != _watchRound) return;
        var hidden = new HashSet<object>(ReferenceEqualityComparer.Instance);
        // Both bounds are checked so a reply shorter or longer than the owner list cannot index
        // past either; owners with no answer count as shown.
        for (var i = 0; i < _watched.Count && i < shown.Length; i++)
            if (!shown[i]) hidden.Add(_watched[i]);
        // An unchanged hidden set skips the re-render, so repeated visibility reports that change
        // nothing cost no render.
        if (hidden.SetEquals(_hidden)) return;
        _hidden.Clear();
        _hidden.UnionWith(hidden);
        StateHasChanged();
    });

    private async Task StopWatchAsync()
    {
        var watch = _watch;
        _watch = null;
        if (watch is not null) await StopAsync(watch);
    }

    /// <summary>A watch's own dispose, quiet with JS gone.</summary>
    private static async Task StopAsync(IJSObjectReference watch)
    {
        try { await watch.InvokeVoidAsync("dispose"); await watch.DisposeAsync(); }
        catch (Exception ex) when (ex is JSException or JSDisconnectedException) { }
    }

    private async Task Toggle()
    {
        if (_open) { _open = false; return; }
        await OpenAsync(last: false);
    }

    /// <summary>A day as an <c>&lt;input type="date"&gt;</c> speaks it.</summary>
    private static string Iso(DateTime day) => day.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

    /// <summary>Opens the span question for <paramref name="item"/>, seeded
    /// with its span's own days.</summary>
    private Task Ask(Item item)
    {
        _asking = item;
        // The question starts at the span's own From and To days, with times dropped, and both
        // fields are cleared of bad marks.
        var today = item.Span!.From.Date;
        var end = item.Span.To.Date;
        _spanFrom = today;
        _spanTo = end;
        _badFrom = _badTo = false;
        _focusSpan = true;
        return Task.CompletedTask;
    }

    private void Back()
    {
        // Back to the lines rather than closing the menu, focus on the first line
        (_asking, _focusLine) = (null, false);
    }

    /// <summary>One of the span question's two boxes changed: a whole day
    /// between the years 2000 and 2100 is taken; anything else marks the box
    /// bad and keeps the last good day.</summary>
    private void SetSpan(ChangeEventArgs e, bool from)
    {
        // Only a full yyyy-MM-dd day in years 2000 to 2100 is accepted; a rejected value marks the
        // box but keeps the last good day, so Days and Refusal always have two real dates.
        DateTime? day = DateTime.TryParseExact(e.Value?.ToString(), "yyyy-MM-dd", CultureInfo.InvariantCulture,
                DateTimeStyles.None, out var parsed) && parsed.Year is >= 2000 and <= 2100
            ? parsed
            : null;
        if (from)
        {
            _badFrom = day is null;
            _spanFrom = day ?? _spanFrom;
        }
        else
        {
            _badTo = day is null;
            _spanTo = day ?? _spanTo;
        }
    }

    /// <summary>Why Export is off right now; <c>null</c> while it is on.</summary>
    private string? SpanRefusal(SpanAsk span) =>
        !_badFrom && !_badTo ? span.Refusal(_spanFrom, _spanTo) : "Type both days in full.";

    private async Task RunSpanAsync()
    {
        // This repeats the refusal check in case the click arrives after the disabled state went
        // stale, and it keeps _asking when the span is refused.
        if (_asking?.Span is not { } span || SpanRefusal(span) is not null) return;
        // The span is ordered here, so Run always gets from <= to, both at midnight, even if the
        // days were typed in reverse.
        var (from, to) = SpanAsk.Ordered(_spanFrom, _spanTo);
        var preview = _asking.Preview;
        // _asking is cleared before the run, so the menu renders its lines again, not the
        // question.
        _asking = null;
        if (preview) await OpenPreviewAsync(() => span.Run(from, to));
        else await RunAsync(() => span.Run(from, to));
    }

    /// <summary>Opens the menu at its lines, measures which anchors are on
    /// screen, then focuses the first line, or the last when
    /// <paramref name="last"/>.</summary>
    private async Task OpenAsync(bool last)
    {
        _open = true;
        _asking = null; // A fresh look at the menu starts at its lines
        _note = null;
        await MeasureAsync();
        // Only if still open: nothing to hand focus to otherwise.
        if (_open) _focusLine = last;
    }

    /// <summary>One round trip: the hidden set starts empty and takes every
    /// anchor the JS reports off screen.</summary>
    private async Task MeasureAsync()
    {
        // Clearing first means a failed or cut-short round trip leaves every line offered rather
        // than hiding lines on old answers.
        _hidden.Clear();
        var anchored = Anchored();
        if (anchored.Count == 0) return;
        try
        {
            _module ??= await Js.InvokeAsync<IJSObjectReference>(
                "import", "./_content/EvtaRel.UI/export-menu.js");
            var visible = await _module.InvokeAsync<bool[]>("visible",
                anchored.Select(p => p.Anchor).ToArray());
            for (var i = 0; i < anchored.Count && i < visible.Length; i++)
                if (!visible[i]) _hidden.Add(anchored[i].Owner);
        }
        catch (Exception ex) when (ex is JSException or JSDisconnectedException or InvalidOperationException) { }
    }

    private void Dismiss()
    {
        (_open, _asking, _focusLine, _focusTrigger) = (false, null, null, true);
    }

    private void OnKey(KeyboardEventArgs e)
    {
        if (!_open) return;
        if (e.Key == "Escape") Dismiss();
        // Tab off the list closes it; the span question keeps Tab for its
        // own fields and buttons.
        else if (e.Key == "Tab" && _asking is null) _open = false;
    }

    private async Task OnTriggerKey(KeyboardEventArgs e)
    {
        if (e.Key is not ("ArrowDown" or "ArrowUp")) return;
        var last = e.Key == "ArrowUp";
        // ArrowUp lands on the last line, ArrowDown on the first; the list
        // does not exist until it renders, hence the deferred flag.
        if (_open) _focusLine = last;
        else await OpenAsync(last);
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // This runs after every render, but WatchAsync returns early unless the anchors' ids have
        // changed.
        await WatchAsync();
        if (_open && _asking is not null && _focusSpan)
        {
            // The span question focuses its first date.
            _focusSpan = false;
            try { if (_fromField is not null) await _fromField.FocusAsync(); }
            catch (Exception ex) when (ex is JSException or JSDisconnectedException or InvalidOperationException) { }
        }
        else
        {
            // The deferred focus hand-offs
            if (_open && _asking is null && _focusLine is { } last)
            {
                // The flag is spent before the call it means
                _focusLine = null;
                try { _module ??= await Js.InvokeAsync<IJSObjectReference>(
                    "import", "./_content/EvtaRel.UI/export-menu.js");
                    await _module.InvokeVoidAsync("focusLine", _menu, last); }
                catch (Exception ex) when (ex is JSException or JSDisconnectedException or InvalidOperationException) { }
            }
            else if (!_open && _focusTrigger)
            {
                _focusTrigger = false;
                try { await _trigger.FocusAsync(); }
                catch (Exception ex) when (ex is JSException or JSDisconnectedException or InvalidOperationException) { }
            }
        }
    }

    /// <summary>A preview (<see cref="Item.Preview"/>): nothing saved to
    /// report; a failure is a short note.</summary>
    private async Task OpenPreviewAsync(Func<Task<string>> run)
    {
        // A preview never sets _working and never registers a save job, so it can start even while
        // an export is running.
        Dismiss();
        (_failed, _note) = (false, null);
        try { await run(); }
        catch (Exception) { (_failed, _note) = (true, "The preview could not be opened."); }
        StateHasChanged();
    }

    /// <summary>Runs one export as a save job: its headline shows as a note
    /// under the button for a moment, longer when it failed.</summary>
    private async Task RunAsync(Func<Task<string>> run)
    {
        Dismiss();
        // Dismiss runs first so the menu closes even when a second export is refused because one
        // is still running.
        if (_working) return;
        (_working, _failed, _note) = (true, false, null);
        // This renders "Exporting…" before the export starts its own awaits.
        StateHasChanged();
        var job = SaveStatus.BeginJob("Export", "Making the file");
        try
        {
            // A null headline, as CentreRun returns on success, still completes the job but shows
            // no note and starts no timer.
            _note = await run();
            await job.CompletedAsync("Exported", _note);
        }
        catch (SaveCancelledException)
        {
            (_note, _failed) = (null, false);
            await job.CompletedAsync("Not saved", "Nothing was saved.");
        }
        catch (InvalidOperationException ex)
        {
            (_note, _failed) = (ex.Message, true);
            await job.FailedAsync(_note);
        }
        catch (Exception)
        {
            (_note, _failed) = ("It could not be exported. Nothing was saved.", true);
            await job.FailedAsync(_note);
        }
        finally { _working = false; }
        StateHasChanged();
        if (_note is null) return;
        // A newer note cancels the older one's timer, so the older one cannot clear the newer note
        // early; the cancelled run returns without touching _note.
        _noteOff?.Cancel();
        var off = _noteOff = new CancellationTokenSource();
        // A failure stays 6000 ms, a success 2600 ms.
        try { await Task.Delay(_failed ? 6000 : 2600, off.Token); }
        catch (OperationCanceledException) { return; } // Replaced by a newer one
        _note = null;
        StateHasChanged();
    }

    /// <summary>One thing the menu offers. <paramref name="Run"/> does the
    /// export and returns the headline to show, or throws
    /// <see cref="SaveCancelledException"/>/<see cref="InvalidOperationException"/>
    /// (its message shown). <paramref name="Title"/> is the line's hover text.
    /// <paramref name="Span"/>, when set, asks for two dates first
    /// (<see cref="Ask"/>). <paramref name="Preview"/> opens a preview
    /// instead of reporting a save.</summary>
    public sealed record Item(string Label, Func<Task<string>> Run, string? Note = null,
        string? Title = null, SpanAsk? Span = null, bool Preview = false);

    /// <summary>A line's date question: its starting days, the run that
    /// takes the chosen days, and the most days it allows, counted
    /// inclusively on both ends.</summary>
    public sealed record SpanAsk(DateTime From, DateTime To,
        Func<DateTime, DateTime, Task<string>> Run,
        int MaxDays = 366)
    {
        /// <summary>Orders a span's bounds: an end before the start is
        /// swapped, not refused.</summary>
        public static (DateTime From, DateTime To) Ordered(DateTime a, DateTime b) =>
            a.Date <= b.Date ? (a.Date, b.Date) : (b.Date, a.Date);

        /// <summary>The span's length in whole days, inclusive of both
        /// bounds.</summary>
        public static string Days(DateTime a, DateTime b)
        {
            var (from, to) = Ordered(a, b);
            // Both ends count: 1 March to 1 March gives 1 day, and 1 March to 31 March gives 31.
            var days = (to - from).Days + 1;
            return days == 1 ? "1 day" : $"{days} days";
        }

        /// <summary>Why the span cannot run: <c>null</c> while it is within
        /// <see cref="MaxDays"/>, otherwise the ceiling to keep to.</summary>
        public string? Refusal(DateTime a, DateTime b)
        {
            var (from, to) = Ordered(a, b);
            // With MaxDays 366, 1 January 2024 to 31 December 2024 is 366 days and runs, and one
            // more day is refused.
            return (to - from).Days + 1 <= MaxDays
                ? null
                : $"Pick {MaxDays} days or fewer.";
        }
    }

    public async ValueTask DisposeAsync()
    {
        _noteOff?.Cancel();
        if (Hub is not null)
        {
            Hub.SourcesChanged -= OnSourcesChanged;
            Hub.MenuLeft();
        }
        // Bumping the round before stopping makes any Shown call or WatchAsync still in flight see
        // a stale round: a late Shown is ignored, and a late watch handle is disposed by its own
        // round instead of being stored.
        _watchRound++; // Nothing reports back into a disposed component
        await StopWatchAsync();
        // The DotNetObjectReference is released only after the watch is stopped, so the JS has no
        // live watch left to call Shown.
        _self?.Dispose();
        if (_module is null) return;
        // A circuit that is already gone makes the module's dispose throw; that is ignored, since
        // nothing is left to free.
        try { await _module.DisposeAsync(); }
        catch (JSDisconnectedException) { } // The page went first
        catch (JSException) { }
    }
}
