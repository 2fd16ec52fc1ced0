using Raldalio.Application.DTOs.Meetings;
using Raldalio.Application.Help;
using Raldalio.Client;
using Raldalio.Client.Meetings;
using Raldalio.Core.Enums;
using Raldalio.Core.Meetings;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Meetings;

/// <summary>
/// One meeting's programme — the list of slides and games down the side,
/// the one on screen to its right.
/// </summary>
public partial class MeetingProgrammePane : ComponentBase, IDisposable
{
    /// <summary>One string over what an edit form holds — its content — so a
    /// refetch that brings back what wasn't changed isn't news.</summary>
    private static string Key(ItemForm f) => string.Join('\u001F',
        f.Kind, f.Layout, f.LargeText, f.Background, f.Font, f.Pattern,
        f.Title.Trim(), BodyOf(f), (f.Notes ?? "").Trim(), f.Builds, f.DefaultSeconds,
        f.DefaultPoints, f.ScoresAfterEach, f.PlannedMinutes, f.OwnerUserId,
        CalloutOf(f), PictureOf(f));

    /// <summary>What the editor is holding, spoken aside — only a slide has one.</summary>
    private static string? CalloutOf(ItemForm f) =>
        f.Kind == MeetingItemKind.Slide && MeetingSlides.TakesAside(f.Layout) &&
        !string.IsNullOrWhiteSpace(f.Callout) ? f.Callout.Trim() : null;
    /// <summary>
    /// The picture only counts on a slide whose layout takes an aside. Otherwise it is dropped from
    /// both the key and the draft.
    /// </summary>
    private static int? PictureOf(ItemForm f) =>
        f.Kind == MeetingItemKind.Slide && MeetingSlides.TakesAside(f.Layout) ? f.PictureId : null;

    /// <summary>What the editor is holding, as the item it would save — for
    /// the preview, which redraws on every keystroke instead of waiting for Save.</summary>
    private static MeetingItemDto Draft(ItemForm f) => new()
    {
        Id = f.Id == 0 ? -1 : f.Id,
        Kind = f.Kind,
        Layout = f.Layout,
        LargeText = f.LargeText,
        Background = f.Background,
        Font = f.Font,
        Pattern = f.Pattern,
        Title = f.Title,
        Body = BodyOf(f),
        Notes = f.Notes,
        Builds = f.Builds && MeetingSlides.CanBuild(f.Layout),
        DefaultSeconds = f.DefaultSeconds,
        DefaultPoints = f.DefaultPoints,
        ScoresAfterEach = f.ScoresAfterEach,
        QuestionCount = f.QuestionCount,
        Ordinal = int.MaxValue,
        PlannedMinutes = f.PlannedMinutes,
        OwnerUserId = f.OwnerUserId,
        Callout = CalloutOf(f),
        PictureId = PictureOf(f),
    };

    private static string Meta(MeetingItemDto i) => i.Kind == MeetingItemKind.Slide
        ? "Slide · " + MeetingSlides.Name(i.Layout)
        : $"{MeetingsCentreRules.ItemKindWord(i.Kind)} · {MeetingsCentreRules.GameLine(i)}";

    /// <summary>The little tabs above an item's edit room.</summary>
    private static IReadOnlyList<DsSegmentScope.Segment> ItemTabs(ItemForm f) => f.Kind switch
    {
        MeetingItemKind.Slide => [
            new("template", "Template"),
            new("create", "Create"),
            new("preview", "Preview"),
        ],
        MeetingItemKind.Quickfire or MeetingItemKind.Poll => [
            new("questions", "Questions", Count: f.QuestionCount),
            new("settings", "Settings"),
        ],
        _ =>
        [new("create", "Create"), new("preview", "Preview")],
    };

    /// <summary>What the title box is called, for the kind this one has become.</summary>
    private static string TitleLabel(ItemForm f) => f.Kind != MeetingItemKind.Slide ? "Title"
        : f.Layout switch { MeetingSlideLayout.LargeText => "The words",
            MeetingSlideLayout.Section => "The part's name",
            MeetingSlideLayout.Minutes or MeetingSlideLayout.Prayer => "Its name on the programme",
            _ => "Title" };

    /// <summary>
    /// Only large-text slides get a hint. Null means no hint is shown.
    /// </summary>
    private static string? TitleHint(ItemForm f) => f.Kind == MeetingItemKind.Slide &&
        f.Layout == MeetingSlideLayout.LargeText ? "A line or two, drawn large" : null;

    private static string QuestionLine(ItemForm f, MeetingQuestionDto q)
    {
        var go = $"{MeetingsCentreRules.QuestionKindWord(q.Kind)} · {q.Seconds} s" +
                 (f.Kind == MeetingItemKind.Quickfire ? $" · {q.Points:N0} pts" : "");
        // A RightIndex past the end of Options falls through to RightNumber, and to nothing if
        // that is null too, rather than indexing out of range.
        var right = q.RightIndex is int r && r < q.Options.Count
            ? " · " + MeetingsCentreRules.Letter(r) + " " + q.Options[r]
            : q.RightNumber is { } n ? $" · {n:0.##}" : "";
        return go + right + (q.Source is null ? "" : " · from " + q.Source);
    }

    private static void Swap<T>(List<T> xs, int a, int b)
    {
        // Out-of-range positions make this a no-op, so moving the first item up or the last down
        // is harmless.
        if (a < 0 || b < 0 || a >= xs.Count || b >= xs.Count) return;
        (xs[a], xs[b]) = (xs[b], xs[a]);
    }

    /// <summary>Choosing a layout carries the words across and settles what
    /// the layout starts with — its starting title, and builds only where the
    /// layout allows them.</summary>
    private void PickLayout(ItemForm f, MeetingSlideLayout to)
    {
        // Carry must read the old layout, so it runs before Layout is overwritten.
        var joined = MeetingSlides.Carry(f.Layout, to, BodyOf(f));
        f.Layout = to;
        Fill(f, joined);
        // A layout that can't build never keeps a build.
        if (!MeetingSlides.CanBuild(to)) f.Builds = false;
        // The title is replaced only while it is blank or still one of the stock starting titles.
        // A typed title survives a layout change. When the new layout has no starting title, the
        // old one stays.
        if (string.IsNullOrWhiteSpace(f.Title) ||
            MeetingSlides.Filled.Any(x => x.Item2 == f.Title.Trim()))
            f.Title = MeetingSlides.StartTitle(to) is { Length: > 0 } start ? start : f.Title;
        _tab = "create";
    }

    private static string Low<T>(T e) where T : struct, Enum => e.ToString().ToLowerInvariant();

    /// <summary>
    /// An unknown or empty key gives the enum's default value instead of throwing.
    /// </summary>
    private static T Parse<T>(string key) where T : struct, Enum =>
        Enum.TryParse<T>(key, true, out var v) ? v : default;

    /// <summary>One of the focus / voice / cover choices, drawn as the thing
    /// it names — the words behind a backdrop as it will look behind one,
    /// a letter as it will be typed, a pattern as it will tile — so what a
    /// press of a button will change is on the button.</summary>
    private RenderFragment LookPick(string look, string? value,
        Func<string?, Task> pick, string? programme) => builder =>
    {
        // The sequence numbers are fixed per position in this builder. The loop reuses 14–21 for
        // every choice, which Blazor allows for repeated content.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "mt-bgs");
        builder.AddAttribute(2, "role", "group");
        builder.AddAttribute(3, "aria-label", look);
        if (programme is not null)
        {
            // The programme's own look, as the first button — the default for
            // every slide that never chose one.
            builder.OpenElement(4, "button");
            builder.AddAttribute(5, "type", "button");
            builder.AddAttribute(6, "class", "mt-bg");
            builder.AddAttribute(7, "aria-pressed", value is null ? "true" : "false");
            builder.AddAttribute(8, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => pick(null)));
            builder.AddContent(9, Sample(look, programme));
            builder.OpenElement(10, "span");
            builder.AddContent(11, "Same as every slide (");
            // First throws if the programme's value isn't among this family's choices.
            builder.AddContent(12, LookChoices[look].First(c => c.Item1 == programme).Item2);
            builder.AddContent(13, ")");
            builder.CloseElement();
            builder.CloseElement();
        }
        foreach (var (val, say) in LookChoices[look])
        {
            // Each button's click handler captures its own value.
            var current = val;
            builder.OpenElement(14, "button");
            builder.AddAttribute(15, "type", "button");
            builder.AddAttribute(16, "class", "mt-bg");
            builder.AddAttribute(17, "aria-pressed", value == current ? "true" : "false");
            builder.AddAttribute(18, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => pick(current)));
            builder.AddContent(19, Sample(look, current));
            builder.OpenElement(20, "span");
            builder.AddContent(21, say);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
    };

    /// <summary>The miniature each family draws itself as. `Aa` behind a focus
    /// and a voice in that voice; the pattern as itself, over the programme's
    /// backdrop.</summary>
    private RenderFragment Sample(string look, string key) => look switch
    {
        "bg" => builder =>
        {
            builder.OpenElement(0, "i");
            builder.AddAttribute(1, "class", "mt-bg-sw");
            builder.AddAttribute(2, "data-bg", key);
            builder.AddAttribute(3, "aria-hidden", "true");
            builder.AddContent(4, "Aa");
            builder.CloseElement();
        },
        "font" => builder =>
        {
            builder.OpenElement(0, "i");
            builder.AddAttribute(1, "class", "mt-bg-sw");
            // Font and pattern samples are drawn over the programme's backdrop, so each is
            // previewed as it would actually appear.
            builder.AddAttribute(2, "data-bg", Low(Meeting.SlideBackground));
            builder.AddAttribute(3, "data-font", key);
            builder.AddAttribute(4, "aria-hidden", "true");
            builder.AddContent(5, "Aa");
            builder.CloseElement();
        },
        _ => builder =>
        {
            builder.OpenElement(0, "i");
            builder.AddAttribute(1, "class", "mt-bg-sw");
            builder.AddAttribute(2, "data-bg", Low(Meeting.SlideBackground));
            builder.AddAttribute(3, "data-pattern", key);
            builder.AddAttribute(4, "aria-hidden", "true");
            builder.CloseElement();
        },
    };

    /// <summary>Saves the programme's own look — what every slide that never
    /// chose one of its own is drawn with — and tells the page above.</summary>
    private async Task SetProgrammeLookAsync(MeetingSlideBackground? bg = null,
        MeetingSlideFont? font = null, MeetingSlidePattern? pattern = null)
    {
        var look = new MeetingSlideLookRequest
        {
            Background = bg ?? Meeting.SlideBackground,
            Font = font ?? Meeting.SlideFont,
            Pattern = pattern ?? Meeting.SlidePattern,
        };
        // Nothing is sent when every part already matches the meeting's look.
        if (look.Background == Meeting.SlideBackground && look.Font == Meeting.SlideFont &&
            look.Pattern == Meeting.SlidePattern) return;
        try
        {
            await MeetingsApi.SetMeetingLookAsync(Api, Meeting.Id, look);
            // The local meeting takes the new look only after the server call succeeds. A failure
            // leaves it unchanged and shows the problem instead.
            Meeting.SlideBackground = look.Background;
            Meeting.SlideFont = look.Font;
            Meeting.SlidePattern = look.Pattern;
            await OnChanged.InvokeAsync();
        }
        catch (Exception ex) { _problem = ex.ToUserMessage(); }
    }

    private static IReadOnlyList<DsPickList.Group> GuideGroups(string? q)
    {
        // A null or blank query matches every guide. Matching is case-insensitive over title,
        // summary and centre.
        var term = (q ?? string.Empty).Trim();
        return HelpGuides.All
            .Where(g => term.Length == 0
                || g.Title.Contains(term, StringComparison.OrdinalIgnoreCase)
                || g.Summary.Contains(term, StringComparison.OrdinalIgnoreCase)
                || g.Centre.Contains(term, StringComparison.OrdinalIgnoreCase))
            .GroupBy(g => g.Centre)
            .OrderBy(g => g.Key)
            .Select(c =>
            {
                var items = new List<DsPickList.Item>();
                items.AddRange(c.OrderBy(g => g.Order).ThenBy(g => g.Title)
                    .Select(g => new DsPickList.Item(g.Id, g.Title, null, g.Summary, g.Summary)));
                var key = c.Key;
                return new DsPickList.Group(key, items);
            })
            .ToList();
    }

    private void GuidePicked(ItemForm f, string id)
    {
        // A blank id clears the body. The guide's title fills the title only when none has been
        // typed.
        f.Body = string.IsNullOrWhiteSpace(id) ? null : id;
        if (string.IsNullOrWhiteSpace(f.Title) && HelpGuides.Find(id) is { } g)
            f.Title = g.Title;
    }

    /// <summary>The app area picked — its saved key, and the title the
    /// programme will show it by if the owner hasn't typed one of their own.</summary>
    private void TryPicked(ItemForm f, string key)
    {
        // Same rule as for guides: a blank key clears the body, and an existing title is never
        // overwritten.
        f.Body = string.IsNullOrWhiteSpace(key) ? null : key;
        if (string.IsNullOrWhiteSpace(f.Title) &&
            Raldalio.Core.Meetings.MeetingTryScreens.Find(key) is { } area)
            f.Title = area.Label;
    }

    private async Task OpenAsync(MeetingItemDto item)
    {
        _menu = false;
        _adding = false;
        _problem = _bad = null;
        // The open tab is kept only when moving between items of the same kind and that tab exists
        // for the new one. Otherwise it resets, to questions for kinds that have them and create
        // for the rest.
        var keep = _form is not null && _form.Kind == item.Kind;
        _form = Form(item);
        // Snapshot of the content just loaded. Dirty compares against this, so a freshly opened
        // item starts clean.
        _orig = Key(_form);
        if (!keep || ItemTabs(_form).All(t => t.Key != _tab))
            _tab = MeetingRules.HasQuestions(item.Kind) ? "questions" : "create";
        _questions = null;
        await LoadQuestionsAsync();
    }

    private async Task LoadQuestionsAsync()
    {
        // Skips items not yet saved (Id 0) and kinds without questions. There is nothing on the
        // server to fetch for them.
        if (_form is not { Id: > 0 } f || !MeetingRules.HasQuestions(f.Kind)) return;
        try
        {
            _questions = await MeetingsApi.GetMeetingQuestionsAsync(Api, Meeting.Id, f.Id);
        }
        catch (Exception ex)
        {
            _problem = ex.ToUserMessage();
            // On failure the list becomes empty rather than null, so it shows as no questions
            // instead of still loading.
            _questions = [];
        }
    }

    private async Task GoAsync(int id)
    {
        _menu = false;
        // Choosing the item already open does nothing, so the form and its edits are left as they
        // are.
        if (_form?.Id == id) return;
        // A failed save keeps the current item open, so unsaved words are never dropped by moving
        // on.
        if (Dirty && !await SaveAsync()) return;
        if (Meeting.Items.FirstOrDefault(i => i.Id == id) is { } it)
            await OpenAsync(it);
    }

    private async Task StepAsync(int by)
    {
        var items = Ordered;
        // FindIndex gives -1 when the form isn't in the ordered list, for example a new unsaved
        // item. The guard below then refuses to step, instead of moving to index by-1.
        var at = items.FindIndex(i => i.Id == _form?.Id);
        var to = at + by;
        if (at < 0 || to < 0 || to >= items.Count) return;
        await GoAsync(items[to].Id);
    }

    /// <summary>Finishes with the page above: saves any edit in hand, so
    /// stepping away can't lose it.</summary>
    public async Task<bool> LeaveAsync() => !Dirty || await SaveAsync();

    /// <summary>From the page above: set a new slide going — but only once
    /// what was being edited is saved, or "+ Add a slide" would throw it away.</summary>
    public async Task StartAddAsync()
    {
        // Called from the page above, outside this component's own events, so the render must be
        // asked for. It happens even when the save fails, so the problem shows.
        if (Dirty && !await SaveAsync()) { StateHasChanged(); return; }
        _menu = false;
        _problem = null;
        _adding = true;
        StateHasChanged();
    }

    private void Start(MeetingItemKind kind, MeetingSlideLayout layout)
    {
        // Remembers the saved item being left, so Discard on the new one can return to it. Null
        // when nothing saved was open.
        _back = _form?.Id is > 0 ? _form.Id : null;
        _adding = false;
        _problem = _bad = null;
        _questions = null;
        var f = new ItemForm
        {
            Kind = kind,
            Layout = kind == MeetingItemKind.Slide ? layout : 0,
            Title = kind switch
            {
                MeetingItemKind.Quickfire => "Quickfire",
                MeetingItemKind.Poll => "Poll",
                MeetingItemKind.Slide => MeetingSlides.StartTitle(layout),
                MeetingItemKind.Timer => "Matters arising",
                _ => "",
            },
            PlannedMinutes = kind is MeetingItemKind.Timer or MeetingItemKind.Question ? 10 : null,
            DefaultPoints = kind == MeetingItemKind.Poll ? 0 : 1000,
        };
        Fill(f, null);
        _form = f;
        // Key always contains separator characters, so it never equals an empty string. A new item
        // therefore counts as unsaved from the start.
        _orig = "";
        // A new item has Id 0, so it has no questions to load yet, and question kinds open on
        // their settings instead.
        _tab = MeetingRules.HasQuestions(kind) ? "settings" : "create";
    }

    private async Task Discard()
    {
        _problem = _bad = null;
        MeetingItemDto? keep;
        // Discarding an unsaved new item goes back to the item it was started from. If that is
        // gone, it goes to the first in order. With no items left, it only closes the add menu.
        if (_form is { Id: 0 })
        {
            _form = null;
            keep = Meeting.Items.FirstOrDefault(i => i.Id == _back) ?? Ordered.FirstOrDefault();
            if (keep is not null) await OpenAsync(keep);
            else _adding = false;
            return;
        }
        // A saved item reverts to the copy in Meeting.Items and takes a new snapshot, so it reads
        // as clean again.
        if (_form is { } f && Meeting.Items.FirstOrDefault(i => i.Id == f.Id) is { } cur)
        {
            _form = Form(cur);
            _orig = Key(_form);
        }
    }

    private async Task SaveClickedAsync() => await SaveAsync();

    private async Task BoldAsync(ElementReference field)
    {
        // When the browser connection is gone or the call fails, bolding does nothing and raises
        // no error.
        try
        {
            // The script module is imported on first use and then reused from _caret.
            _caret ??= await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/caret.js");
            await _caret.InvokeVoidAsync("wrapSelection", field, "**");
        }
        catch (Exception ex) when (ex is JSException or JSDisconnectedException or InvalidOperationException
                                   or TaskCanceledException) { }
    }
}
