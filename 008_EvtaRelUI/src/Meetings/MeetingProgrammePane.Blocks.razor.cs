/*
 * Edits one item of a meeting's programme through an ItemForm, drawing the point rows of a slide
 * and the question list of a poll or game as hand-built render fragments. Form and Fill turn a
 * saved item into that form, and BodyOf turns the form's rows back into the stored body text.
 * Dirty compares the form's Key with the _orig snapshot taken when the form was loaded.
 * OnParametersSetAsync refreshes the form only while it is not dirty, and DecideAsync saves a
 * dirty form before deciding a proposal. OnInitialized registers the dirty check with the editor
 * tracker, and Dispose releases it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvtaRel.UI.Services;
using Raldalio.Application.DTOs.Meetings;
using Raldalio.Client;
using Raldalio.Client.Meetings;
using Raldalio.Core.Enums;
using static Raldalio.Core.Meetings.MeetingSlides;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using EvtaRel.UI.Services.Editors;
using EvtaRel.UI.Components;

namespace EvtaRel.UI.Meetings;

/// <summary>Edits the items of a meeting's programme in order — slides, polls and games — and decides the
/// proposals waiting on it.</summary>
public partial class MeetingProgrammePane : ComponentBase, IDisposable
{
    /// <summary>The rows for a slide's points: each with its number, its text, and the buttons to make it bold,
    /// to move it under the point above or out again, to move it up or down and to remove it.</summary>
    private RenderFragment PointsBlock(List<Pt> points, string word) => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "mt-ptlist");
        for (var n = 0; n < points.Count; n++)
        {
            // The for loop's n is one variable shared by every pass, so each pass copies it into
            // k; otherwise the click handlers below would all see the final value, points.Count.
            var k = n;
            var pt = points[k];
            // The first point always counts, even when it is marked as under.
            var number = points.Take(k + 1).Count(x => !x.Under || points.IndexOf(x) == 0);
            // A first point marked under is still drawn as a point of its own, with a number and
            // no under look.
            var under = pt.Under && k > 0;

            builder.OpenElement(2, "div");
            // Keying by the point object keeps each row's element, and the reference captured into
            // pt.Box, with its point when rows are moved or removed.
            builder.SetKey(pt);
            builder.AddAttribute(3, "class", "mt-pt");
            // A null value leaves data-under off the element, so only rows drawn as under carry
            // it.
            builder.AddAttribute(4, "data-under", under ? "1" : null);

            builder.OpenElement(5, "i");
            // Rows under a point show no number.
            builder.AddContent(6, under ? "" : number.ToString());
            builder.CloseElement();
            builder.AddMarkupContent(7, "\n");

            builder.OpenElement(8, "input");
            builder.AddAttribute(9, "maxlength", 300);
            builder.AddAttribute(10, "autocomplete", "off");
            builder.AddAttribute(11, "aria-label", under ? $"A line under {word.ToLowerInvariant()} {number}" : $"{word} {number}");
            builder.AddAttribute(12, "value", pt.Text);
            // Typing writes straight into the Pt object held in the list; there is no separate
            // copy to update.
            builder.AddAttribute(13, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => { pt.Text = e.Value?.ToString() ?? string.Empty; }));
            // The captured element is what the Bold button passes to BoldAsync, so bolding acts on
            // this row's box.
            builder.AddElementReferenceCapture(14, box => pt.Box = box);
            builder.CloseElement();
            builder.AddMarkupContent(15, "\n");

            builder.OpenElement(16, "span");
            builder.AddAttribute(17, "class", "mt-row-acts");

            builder.OpenElement(18, "button");
            builder.AddAttribute(19, "type", "button");
            builder.AddAttribute(20, "class", "ds-lnk");
            builder.AddAttribute(21, "title", "Make the words picked in the box bold");
            builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => BoldAsync(pt.Box)));
            builder.AddContent(23, "Bold");
            builder.CloseElement();

            // The first row has no point above it, so it gets no Move under or Move out button.
            if (k > 0)
            {
                builder.OpenElement(24, "button");
                builder.AddAttribute(25, "type", "button");
                builder.AddAttribute(26, "class", "ds-lnk");
                builder.AddAttribute(27, "title", under ? "Make it a point of its own" : "Put it under the point above, as an example");
                // Inside this branch k is above 0, so under equals pt.Under and the click flips
                // the flag.
                builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { pt.Under = !under; }));
                builder.AddContent(29, under ? "Move out" : "Move under");
                builder.CloseElement();
            }

            builder.OpenElement(30, "button");
            builder.AddAttribute(31, "type", "button");
            builder.AddAttribute(32, "class", "ds-lnk");
            // The first row cannot move up and the last cannot move down; Swap is given the
            // neighbouring index.
            builder.AddAttribute(33, "disabled", k == 0);
            builder.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { Swap(points, k, k - 1); }));
            builder.AddContent(35, "Up");
            builder.CloseElement();
            builder.AddMarkupContent(36, "\n");

            builder.OpenElement(37, "button");
            builder.AddAttribute(38, "type", "button");
            builder.AddAttribute(39, "class", "ds-lnk");
            builder.AddAttribute(40, "disabled", k == points.Count - 1);
            builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { Swap(points, k, k + 1); }));
            builder.AddContent(42, "Down");
            builder.CloseElement();
            builder.AddMarkupContent(43, "\n");

            builder.OpenElement(44, "button");
            builder.AddAttribute(45, "type", "button");
            builder.AddAttribute(46, "class", "ds-lnk");
            // Removes by the index captured for this row; the re-render after the click draws the
            // rows again with new indexes.
            builder.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { points.RemoveAt(k); }));
            builder.AddContent(48, "Remove");
            builder.CloseElement();

            builder.CloseElement(); // span
            builder.CloseElement(); // div.mt-pt
        }

        builder.OpenElement(49, "button");
        builder.AddAttribute(50, "type", "button");
        builder.AddAttribute(51, "class", "ds-lnk mt-pt-add");
        // A new point starts empty at the end of the list.
        builder.AddAttribute(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { points.Add(new Pt()); }));
        builder.AddContent(53, "Add a point");
        builder.CloseElement();

        builder.CloseElement();
    };

    /// <summary>The questions of a poll or a game: written here, added from a bank or kept in one, and put in
    /// order. An unsaved item has none yet.</summary>
    private RenderFragment QuestionsBlock(ItemForm f) => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "mt-qblock");
        // An item with Id 0 is not saved yet, so only a hint is shown in place of its questions.
        if (f.Id == 0)
        {
            builder.OpenElement(2, "p");
            builder.AddAttribute(3, "class", "dhint");
            builder.AddContent(4, $"Save the {(f.Kind == MeetingItemKind.Poll ? "poll" : "game")} first (Settings), then write its questions here.");
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "mt-acts");

            builder.OpenComponent<DsButtonControl>(7);
            builder.AddComponentParameter(8, "Label", "Write a question");
            // Starts a new, empty question in _question; OnOpen below opens an existing one the
            // same way.
            builder.AddComponentParameter(9, "OnClick", EventCallback.Factory.Create(this, () => { _question = new MeetingQuestionDto(); }));
            builder.CloseComponent();
            builder.AddMarkupContent(10, "\n");

            builder.OpenComponent<DsButtonControl>(11);
            builder.AddComponentParameter(12, "Label", "Add from a bank");
            builder.AddComponentParameter(13, "OnClick", EventCallback.Factory.Create(this, OpenBanksAsync));
            builder.CloseComponent();

            // Keeping the questions in a bank is offered only once at least one question has
            // loaded.
            if (_questions is { Count: > 0 })
            {
                builder.OpenComponent<DsButtonControl>(14);
                builder.AddComponentParameter(15, "Label", "Keep these in a bank");
                builder.AddComponentParameter(16, "OnClick", EventCallback.Factory.Create(this, OpenKeepAsync));
                builder.CloseComponent();
            }

            builder.CloseElement();

            // _questions is null while loading and an empty list once loaded with none.
            if (_questions is null)
            {
                builder.OpenComponent<DsStateLoading>(17);
                builder.AddComponentParameter(18, "Lines", 3);
                builder.AddComponentParameter(19, "Label", "Loading the questions");
                builder.CloseComponent();
            }
            else if (_questions.Count == 0)
            {
                builder.AddMarkupContent(20, "<p class=\"dhint\">No questions yet. Write one, or add some from a bank.</p>");
            }
            else
            {
                builder.OpenElement(21, "div");
                builder.AddAttribute(22, "class", "sr-list");
                foreach (var (q, i) in _questions.Select((q, i) => (q, i)))
                {
                    var question = q;
                    var index = i;
                    builder.OpenComponent<DsLine>(23);
                    // Questions are shown numbered from 1 in list order.
                    builder.AddComponentParameter(24, "Name", $"{index + 1}. {question.Text}");
                    builder.AddComponentParameter(25, "Meta", QuestionLine(f, question));
                    builder.AddComponentParameter(26, "OnOpen", EventCallback.Factory.Create(this, () => { _question = question; }));
                    builder.AddComponentParameter(27, "OpenTitle", "Open this question");
                    builder.AddComponentParameter(28, "ChildContent", (RenderFragment)(inner =>
                    {
                        inner.OpenElement(0, "span");
                        inner.AddAttribute(1, "class", "sr-acts");

                        inner.OpenElement(2, "button");
                        inner.AddAttribute(3, "type", "button");
                        inner.AddAttribute(4, "class", "ds-lnk");
                        inner.AddAttribute(5, "disabled", index == 0);
                        // MoveQuestionAsync gets a step of -1 for up and 1 for down.
                        inner.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MoveQuestionAsync(question, -1)));
                        inner.AddContent(7, "Up");
                        inner.CloseElement();
                        inner.AddMarkupContent(8, "\n");

                        inner.OpenElement(9, "button");
                        inner.AddAttribute(10, "type", "button");
                        inner.AddAttribute(11, "class", "ds-lnk");
                        // The last question's Down button is disabled, as the first one's Up is.
                        inner.AddAttribute(12, "disabled", index == _questions!.Count - 1);
                        inner.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MoveQuestionAsync(question, 1)));
                        inner.AddContent(14, "Down");
                        inner.CloseElement();

                        inner.CloseElement();
                    }));
                    builder.CloseComponent();
                }
                builder.CloseElement();
            }
        }
        builder.CloseElement();
    };

    [Parameter, EditorRequired] public MeetingDetailDto Meeting { get; set; } = default!;
    /// <summary>Raised once a proposal has been decided.</summary>
    [Parameter] public EventCallback OnChanged { get; set; }

    /// <summary>
    /// Either cascading value may be missing; the code reads both through ?. only.
    /// </summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }

    /// <summary>
    /// Ties on Ordinal are broken by Id, so the order is stable: ordinals 1, 1, 2 with Ids 9, 4, 3
    /// list as 4, 9, 3.
    /// </summary>
    private List<MeetingItemDto> Ordered => Meeting.Items.OrderBy(i => i.Ordinal).ThenBy(i => i.Id).ToList();

    private bool Ended => Meeting.Status == MeetingStatus.Ended;
    /// <summary>The proposals worth deciding: the ones waiting, oldest first. None once the meeting has
    /// ended.</summary>
    private List<MeetingProposalDto> Waiting
        => Ended ? [] : Meeting.Proposals.Where(p => p.State == MeetingProposalState.Proposed).OrderBy(p => p.CreatedAt).ToList();
    /// <summary>Who could run one of this meeting's items: the people at it and the ones the host has gathered,
    /// each once and by name, the host left out.</summary>
    private IEnumerable<MeetingRunnerDto> Leaders => Meeting.Invitees.Concat(Meeting.Runners)
        .Where(p => p.UserId != Meeting.HostUserId).GroupBy(p => p.UserId).Select(g => g.First()).OrderBy(p => p.Name);

    /// <summary>Approves or declines a proposal. An open item with unsaved changes is saved first, and nothing
    /// is decided if that save fails.</summary>
    private async Task DecideAsync(MeetingProposalDto p, bool approve)
    {
        // _busy covers both the save and the decision; finally clears it on the early return and
        // on errors too.
        _busy = true;
        _problem = null;
        try
        {
            // A failed save returns before anything is sent, and OnChanged is not raised.
            if (Dirty && !await SaveAsync()) return;

            // A blank or whitespace note is sent as null, any other note trimmed; _after goes as
            // AfterItemId.
            await Api.DecideMeetingProposalAsync(Meeting.Id, p.Id,
                new DecideProposalRequest { Approve = approve, AfterItemId = _after, Note = string.IsNullOrWhiteSpace(_decideNote) ? null : _decideNote.Trim() });
            // _deciding is cleared and OnChanged raised only after the call returns without an
            // error.
            _deciding = null;
            await OnChanged.InvokeAsync();
        }
        catch (Exception ex) { _problem = ex.ToUserMessage(); }
        finally { _busy = false; }
    }

    /// <summary>
    /// A new form with Id 0 always counts as unsaved; a saved one is dirty once its Key differs
    /// from the _orig snapshot.
    /// </summary>
    private bool Dirty => _form is not null && (_form.Id == 0 || Key(_form) != _orig);

    /// <inheritdoc />
    protected override void OnInitialized()
    {
        // The registered callback reloads the questions, marks the source loaded and re-renders
        // through InvokeAsync, since it may run outside the component's own event handling.
        _freshnessSource ??= Freshness?.Register(async () =>
        {
            await LoadQuestionsAsync();
            _freshnessSource?.Loaded();
            await InvokeAsync(StateHasChanged);
        });
        // The source is marked loaded as soon as it is registered, and again after each reload.
        _freshnessSource?.Loaded();

        // The tracker is given a label only while there are unsaved edits and no save or decision
        // is running; null means there is nothing to warn about.
        _tracked = Editors.Track(() => Dirty && !_busy ? "A meeting's programme" : null, Lifetime?.Closed ?? default);
    }

    /// <inheritdoc />
    public void Dispose()
    {
        // Either may be null when there was no tracker to register with.
        _freshnessSource?.Dispose();
        _tracked?.Dispose();
    }

    /// <inheritdoc />
    protected override async Task OnParametersSetAsync()
    {
        // The form follows what is saved, unless somebody is typing.
        if (_form is { Id: > 0 } f)
        {
            // A form for a saved item is matched against the item as it now is in the meeting.
            var item = Meeting.Items.FirstOrDefault(i => i.Id == f.Id);
            // An item that was just added may not be in the meeting yet, so its form is left open.
            if (item is null && (f.Id != _justAdded))
            {
                _form = null; // the item is gone
            }
            else if (item is not null && !Dirty)
            {
                // Not dirty, so the form is rebuilt from the fresh item and a new snapshot taken;
                // later comparisons are then against what is now saved, and a dirty form keeps
                // what was typed.
                _form = Form(item);
                _orig = Key(_form);
            }
        }

        // With no open form and no add in progress, the first item in programme order is opened.
        if (_form is null && !_adding && Ordered.FirstOrDefault() is { } first) await OpenAsync(first);
    }

    /// <summary>
    /// Keeps each row's text and Under flag so Group in BodyOf can nest rows under their points.
    /// </summary>
    private static IEnumerable<PointLine> LinesOf(List<Pt> points) => points.Select(p => new PointLine(p.Text, p.Under));

    private static ItemForm Form(MeetingItemDto i)
    {
        // Copies the item's settings one to one; the body is split into rows by Fill below.
        var form = new ItemForm
        {
            Id = i.Id, Kind = i.Kind, Layout = i.Layout, LargeText = i.LargeText, Background = i.Background,
            Font = i.Font, Pattern = i.Pattern, Title = i.Title, Notes = i.Notes, Builds = i.Builds,
            DefaultSeconds = i.DefaultSeconds, DefaultPoints = i.DefaultPoints,
            ScoresAfterEach = i.ScoresAfterEach, QuestionCount = i.QuestionCount, PlannedMinutes = i.PlannedMinutes,
            OwnerUserId = i.OwnerUserId, Callout = i.Callout, PictureId = i.PictureId,
        };
        // Fill sets the body text and builds the row lists from it.
        Fill(form, i.Body);
        return form;
    }

    private static void Fill(ItemForm f, string? body)
    {
        f.Body = body;
        // The body is read both as a point list and as two columns, whatever the layout, so all
        // three row lists come from the same text.
        f.Points = Raldalio.Core.Meetings.MeetingSlides.PointLines(body).Select(x => new Pt(x)).ToList();

        var (a, b) = Raldalio.Core.Meetings.MeetingSlides.Columns(body);
        f.LeftHead = a.Heading;
        f.RightHead = b.Heading;
        // Column points are flattened into rows here; BodyOf groups them again with Group when
        // writing the body back.
        f.LeftPoints = Raldalio.Core.Meetings.MeetingSlides.Ungroup(a.Points).Select(x => new Pt(x)).ToList();
        f.RightPoints = Raldalio.Core.Meetings.MeetingSlides.Ungroup(b.Points).Select(x => new Pt(x)).ToList();

        // An empty slide still gets one row to type in.
        if (f.Kind == MeetingItemKind.Slide && f.Layout == MeetingSlideLayout.Points && f.Points.Count == 0)
        {
            f.Points.Add(new());
        }
        // Each empty column of a two-column slide also gets one row to type in.
        if (f.Kind == MeetingItemKind.Slide && f.Layout == MeetingSlideLayout.TwoColumns)
        {
            if (f.LeftPoints.Count == 0) f.LeftPoints.Add(new());
            if (f.RightPoints.Count == 0) f.RightPoints.Add(new());
        }
    }

    /// <summary>What is stored for the body: the points and the columns joined as one text, or what is typed.</summary>
    private static string? BodyOf(ItemForm f) => f.Kind switch
    {
        MeetingItemKind.Slide => f.Layout switch
        {
            MeetingSlideLayout.Points => JoinPoints(f.Points),
            MeetingSlideLayout.TwoColumns => string.IsNullOrWhiteSpace(f.LeftHead) && string.IsNullOrWhiteSpace(f.RightHead)
                && JoinPoints(f.LeftPoints) is null && JoinPoints(f.RightPoints) is null
                ? null
                : Raldalio.Core.Meetings.MeetingSlides.JoinColumns(
                    new Column(f.LeftHead, Raldalio.Core.Meetings.MeetingSlides.Group(LinesOf(f.LeftPoints))),
                    new Column(f.RightHead, Raldalio.Core.Meetings.MeetingSlides.Group(LinesOf(f.RightPoints)))),
            MeetingSlideLayout.Fill or MeetingSlideLayout.Quiet => null,
            _ => string.IsNullOrWhiteSpace(f.Body) ? null : f.Body.Trim(),
        },
        _ => string.IsNullOrWhiteSpace(f.Body) ? null : f.Body.Trim(),
    };
}
