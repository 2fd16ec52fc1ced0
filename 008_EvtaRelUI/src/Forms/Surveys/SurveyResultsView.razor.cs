/*
 * Code-behind for the Blazor screen that shows one survey's answers. It loads the results through
 * a kept load keyed by the survey id, and reloads them when the freshness pill asks. From the
 * loaded results it builds the named-answer grid columns and an Excel sheet. It also runs the
 * actions on the page: copy a link, start an email letter, send a reminder or close the survey.
 * The letter, reminder and close actions report through the save-status bar and put a user-facing
 * message in _actFailure when they fail. Most of this reads _r, which stays null until the first
 * load succeeds.
 */
using Raldalio.Application.DTOs.Comms;
using Raldalio.Application.DTOs.Forms;
using Raldalio.Client;
using Raldalio.Client.Forms;
using Raldalio.Core;
using Raldalio.Core.Comms;
using Raldalio.Core.Forms;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.SaveStatus;
using EvtaRel.UI.Shell;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace EvtaRel.UI.Forms.Surveys;

/// <summary>
/// The answers to one survey.
///
/// <para>
/// The export carries the same privacy line the screen does, so a sheet that leaves the
/// building says how private the answers were.
/// </para>
/// </summary>
public partial class SurveyResultsView
{
    private readonly HashSet<string> _allTexts = [];

    private KeptLoad? _kept;
    /// <summary>
    /// Null until a load succeeds. ExcelAsync assumes it is set, and StartLetterAsync quietly does
    /// nothing without it.
    /// </summary>
    private SurveyResultsDto? _r;
    /// <summary>
    /// Set when a load throws, and cleared at the start of each load so a good reload hides it.
    /// </summary>
    private string? _failure;
    /// <summary>
    /// The last action's problem. Each action clears it before it starts.
    /// </summary>
    private string? _actFailure;

    /// <summary>
    /// True while a reminder or a close is under way.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// CloseAsync turns this off before it closes the survey.
    /// </summary>
    private bool _closing;
    private bool _named;
    /// <summary>
    /// True for about 1.5 seconds after a successful copy.
    /// </summary>
    private bool _copied;
    /// <summary>
    /// True while the letter is being saved.
    /// </summary>
    private bool _lettering;

    /// <summary>
    /// The registration with the freshness pill. It stays null when no tracker cascades in.
    /// </summary>
    private FreshnessSource? _freshnessSource;

    /// <summary>
    /// Made from the service provider on first use, then reused for every load.
    /// </summary>
    private KeptLoad Kept => _kept ??= KeptLoad.For(Provider);

    [Parameter, EditorRequired] public int Id { get; set; }

    [Parameter] public EventCallback OnBack { get; set; }

    /// <summary>
    /// True only when results are loaded, the send is not anonymous and there is at least one named
    /// row. An anonymous send with three rows gives false.
    /// </summary>
    private bool HasNamed => _r is { Send.Privacy: not SurveyPrivacy.Anonymous } && _r.NamedRows.Count > 0;

    [Inject] private NavigationManager Nav { get; set; } = default!;

    [Inject] private IJSRuntime Js { get; set; } = default!;

    [Inject] private SaveStatusState SaveStatus { get; set; } = default!;

    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    [Inject] private IServiceProvider Provider { get; set; } = default!;

    /// <summary>Named answers open sorted by name.</summary>
    private static readonly GridSort _namedSort = new("name", false);

    /// <summary>
    /// The ??= keeps the screen from registering twice. Without a tracker nothing registers, and
    /// the screen loads only here.
    /// </summary>
    protected override Task OnInitializedAsync()
    {
        // Register with the freshness pill; its refresh reloads the answers.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        return LoadAsync();
    }

    /// <summary>
    /// Ends the registration so the pill stops calling this screen once it is gone.
    /// </summary>
    public void Dispose() => _freshnessSource?.Dispose();

    /// <summary>
    /// The pill calls from outside the component's own event flow, so the load and the redraw go
    /// through InvokeAsync.
    /// </summary>
    private async Task RefreshForPillAsync()
    {
        // The load finishes before the redraw, so the redraw shows the new answers.
        await InvokeAsync(LoadAsync);
        await InvokeAsync(StateHasChanged);
    }
    private async Task LoadAsync()
    {
        _failure = null;
        try
        {
            // The id is read once, so the key and the fetch both use the id as it was when the
            // load began.
            var id = Id;
            // The key joins "forms.survey-results" with the id. The callback stores the results
            // and tells the pill they are fresh. StateHasChanged is handed over as the redraw.
            await Kept.RunAsync(
                KeptScreens.Key("forms.survey-results", id),
                () => Api.GetSurveyResultsAsync(id),
                r =>
                {
                    _r = r;
                    _freshnessSource?.Loaded();
                },
                StateHasChanged);
        }
        catch (Exception ex)
        {
            // Errors become a message on the screen instead of escaping OnInitializedAsync or the
            // refresh.
            _failure = ex.ToUserMessage();
        }
    }

    /// <summary>
    /// The list is rebuilt on every read. It holds two fixed columns and then one column per
    /// question.
    /// </summary>
    private IReadOnlyList<GridColumn<SurveyNamedRowDto>> NamedColumns
    {
        get
        {
            var columns = new List<GridColumn<SurveyNamedRowDto>>
            {
                new()
                {
                    // The key matches _namedSort, so the grid opens sorted on this column.
                    Key = "name",
                    FilterSection = "Who",
                    Label = "Name",
                    Width = "minmax(180px,1.2fr)",
                    Noun = "name",
                    Value = x => x.Name,
                    Sub = x => x.Team,
                },
                new()
                {
                    Key = "when",
                    FilterSection = "When",
                    Label = "Answered",
                    Width = "100px",
                    Tone = "muted",
                    Noun = "when they answered",
                    // NZ time; blank when the answer carries no time.
                    Value = x => x.AnsweredAt is { } utc
                        ? Raldalio.Core.Time.NzClock.FromUtc(utc).ToString("d MMM", System.Globalization.CultureInfo.InvariantCulture)
                        : string.Empty,
                    SortValue = x => x.AnsweredAt ?? DateTime.MinValue,
                },
            };

            // Before the results load this is empty, and only the name and answered columns show.
            var questions = _r?.Questions ?? [];
            for (var i = 0; i < questions.Count; i++)
            {
                // Each pass declares its own q, so each column's Value reads its own question. The
                // third question gets the label "Q3" and the key "q-" plus its key. A row with no
                // answer to it shows blank.
                var q = questions[i];
                columns.Add(q.IsText
                    // Written: it is neither sorted nor grouped.
                    ? new GridColumn<SurveyNamedRowDto>
                    {
                        Key = $"q-{q.Key}",
                        Label = $"Q{i + 1}",
                        Width = "minmax(160px,1.4fr)",
                        Tone = "muted",
                        Sortable = false,
                        // The question's own words rather than the column label "Q4".
                        Noun = q.Text,
                        Value = x => x.Answers.GetValueOrDefault(q.Key) ?? string.Empty,
                    }
                    // Chosen: it filters and groups.
                    : new GridColumn<SurveyNamedRowDto>
                    {
                        Key = $"q-{q.Key}",
                        FilterSection = "What",
                        Label = $"Q{i + 1}",
                        Width = "minmax(110px,1fr)",
                        Filter = true,
                        Groupable = true,
                        Noun = q.Text,
                        Value = x => x.Answers.GetValueOrDefault(q.Key) ?? string.Empty,
                    });
            }

            return columns;
        }
    }

    /// <summary>
    /// Makes one sheet row per written answer and one per option of each chosen question.
    /// </summary>
    private Task<byte[]> ExcelAsync()
    {
        var r = _r!;
        var rows = new List<SheetRow>();
        foreach (var q in r.Questions)
        {
            // Written rows leave count, per cent and last time empty, and carry the writer in Who.
            if (q.IsText)
            {
                rows.AddRange(q.Texts.Select(t => new SheetRow(q.Text, t.Text, null, null, null, t.Who)));
            }
            else
            {
                // The total is the sum of that question's option counts. Each option's per cent
                // comes from SurveyRules.Percent with its count and this total.
                var total = q.Options.Sum(o => o.Count);
                rows.AddRange(q.Options.Select(o => new SheetRow(
                    q.Text, o.Label, o.Count, SurveyRules.Percent(o.Count, total), o.PreviousPercent, null)));
            }
        }

        // The last-time header names the earlier send's heading when there is one, and says "Per
        // cent last time" otherwise.
        var columns = new[]
        {
            XlsxSheet.Column<SheetRow>("Question", x => x.Question),
            XlsxSheet.Column<SheetRow>("Answer", x => x.Answer),
            XlsxSheet.Figure<SheetRow>("Count", x => x.Count),
            XlsxSheet.Figure<SheetRow>("Per cent", x => x.Percent),
            XlsxSheet.Figure<SheetRow>(
                r.PreviousHead is not null ? $"Per cent, {r.PreviousHead}" : "Per cent last time",
                x => x.Previous),
            XlsxSheet.Column<SheetRow>("Name", x => x.Who),
        };

        // Reference, answered line and privacy word, joined by middle dots.
        var subtitle = $"{r.Send.Reference} · {SurveyRules.AnsweredLine(r.Send.Channel, r.Send.Answered, r.Send.SentTo)} answered · {SurveyRules.PrivacyWord(r.Send.Privacy)}";
        // The sheet is built right away. FromResult only fits the Task-returning shape.
        return Task.FromResult(XlsxSheet.Build(
            title: r.Send.Title,
            shown: subtitle,
            sheetName: "Answers",
            columns: columns,
            rows: rows));
    }

    private async Task CopyLinkAsync(string link)
    {
        _actFailure = null;
        try
        {
            // Writes the link through the browser's clipboard API.
            await Js.InvokeVoidAsync("navigator.clipboard.writeText", link);
        }
        catch (Exception)
        {
            // Not every browser will let the page write to the clipboard.
            _actFailure = "The link was not copied. Select it and copy it yourself.";
            return;
        }

        // The flag is shown now, then turned off after 1.5 seconds.
        _copied = true;
        StateHasChanged();
        await Task.Delay(1500);
        _copied = false;
    }

    /// <summary>Start a Comms letter that carries the link.</summary>
    private async Task StartLetterAsync(string link)
    {
        // A local copy of the results. With nothing loaded the method returns before it sets any
        // flag.
        var r = _r;
        if (r is null) return;

        _lettering = true;
        _actFailure = null;
        // The status is disposed when the method ends, on every path.
        using var status = SaveStatus.Begin("Starting a letter with the link");
        try
        {
            var result = await Api.SaveCommsLetterAsync(new SaveCommsLetterRequest
            {
                Name = SurveyRules.LetterName(r.Send.Title),
                Channel = CommsChannel.Email,
                Subject = SurveyRules.LetterSubject(r.Send.Title),
                Body = SurveyRules.LetterBody(link, r.QuestionCount, r.Send.DueOn),
                Letterhead = true,
                Signature = true,
                IsShared = false,
            });

            // A save with no id counts as failed, since there would be no letter to open.
            if (!result.Ok || result.Id is not { } id)
            {
                _actFailure = result.Problem ?? "The letter was not saved.";
                await status.FailedAsync(_actFailure);
                return;
            }

            await status.SucceededAsync();
            // The Comms editor opens the letter and takes the choice there.
            Nav.NavigateTo(SurveyListRules.LetterRoute(id));
        }
        catch (Exception ex)
        {
            _actFailure = ex.ToUserMessage();
            await status.FailedAsync(_actFailure);
        }
        finally
        {
            // Runs whether the save worked, failed or threw.
            _lettering = false;
        }
    }

    private async Task RemindAsync()
    {
        _busy = true;
        _actFailure = null;
        using var status = SaveStatus.Begin("Sending the reminder");
        try
        {
            var result = await Api.RemindSurveyAsync(Id);
            if (!result.Ok)
            {
                // When no problem text comes back, the status bar shows a fixed message instead.
                _actFailure = result.Problem;
                await status.FailedAsync(result.Problem ?? "The reminder was not sent.");
                return;
            }

            await status.SucceededAsync();
            // Reloads so the screen shows the survey's new state. A failure in that load goes to
            // _failure and is not reported by this action.
            await LoadAsync();
        }
        catch (Exception ex)
        {
            _actFailure = ex.ToUserMessage();
            await status.FailedAsync(_actFailure);
        }
        finally
        {
            _busy = false;
        }
    }

    private async Task CloseAsync()
    {
        _closing = false;
        _busy = true;
        _actFailure = null;
        // Before any results load, the title in this message is empty.
        using var status = SaveStatus.Begin($"Closing {_r?.Send.Title}");
        try
        {
            var result = await Api.CloseSurveyAsync(Id);
            if (!result.Ok)
            {
                _actFailure = result.Problem;
                await status.FailedAsync(result.Problem ?? "The survey was not closed.");
                return;
            }

            await status.SucceededAsync();
            await LoadAsync();
        }
        catch (Exception ex)
        {
            _actFailure = ex.ToUserMessage();
            await status.FailedAsync(_actFailure);
        }
        finally
        {
            _busy = false;
        }
    }

    /// <summary>One row of the results sheet.</summary>
    private sealed record SheetRow(string Question, string Answer, int? Count, int? Percent, int? Previous, string? Who);
}
