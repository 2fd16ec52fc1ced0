/*
 * Fetches one meeting's results from the API and renders them as headline figures, the table
 * standings with awards, the refresher list, the poll counts and an attendance grid. Rendering is
 * hand-built with a RenderTreeBuilder: BuildRenderTree picks a state from the two fields _failure
 * and _results, and the static helpers each draw one section inside their own region. LoadAsync is
 * the single path that fills those fields; it runs on initialisation, from the retry button, and
 * whenever a cascaded FreshnessTracker asks for a refresh. The registration with that tracker is
 * made once and released in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Meetings;
using Raldalio.Client;
using Raldalio.Client.Meetings;
using Raldalio.Core.Enums;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Meetings
{
    /// <summary>
    /// What a meeting produced: who was there, how the tables finished, the refresher list and
    /// the polls.
    ///
    /// <para><b>This pane lays the numbers out; it carries no rules of its own.</b> The split of
    /// attendance into <em>was there</em>, <em>did not come</em>, <em>excused</em> and
    /// <em>away</em> is <see cref="MeetingRosterRules.RegisterStandingWord"/>. Each read brings
    /// the results back whole.</para>
    /// </summary>
    public class MeetingResultsPane : ComponentBase, IDisposable
    {
        /// <summary>Who was there, read from the roster.</summary>
        private static readonly IReadOnlyList<GridColumn<MeetingRegisterRowDto>> RegisterColumns = new[]
        {
            new GridColumn<MeetingRegisterRowDto>
            {
                // Sub puts the team name under the person's name.
                Key = "name", Label = "Person", Width = "minmax(170px,1.1fr)",
                Value = static a => a.Name, Sub = static a => a.TeamName
            },
            new GridColumn<MeetingRegisterRowDto>
            {
                Key = "roster", Label = "On the roster", Width = "minmax(190px,1.2fr)",
                Value = static a => a.RosterWords, Filter = true
            },
            new GridColumn<MeetingRegisterRowDto>
            {
                Key = "came", Label = "Attendance", Width = "minmax(200px,1.3fr)",
                Value = static a => a.CameWords, Filter = true,
                Render = a => __b =>
                {
                    // Render builds the cell from the row's Standing, drawn as a chip whose label
                    // and tone both come from MeetingRosterRules, followed by the detail derived
                    // from CameWords. Value still hands the grid the plain CameWords text.
                    __b.OpenElement(0, "span");
                    __b.AddAttribute(1, "class", "mt-cl");
                    __b.OpenComponent<DsChip>(2);
                    __b.AddComponentParameter(3, "Label", MeetingRosterRules.RegisterStandingWord(a.Standing));
                    __b.AddComponentParameter(4, "Tone", MeetingRosterRules.RegisterTone(a.Standing));
                    __b.CloseComponent();
                    __b.AddContent(5, MeetingRosterRules.CameDetail(a.CameWords));
                    __b.CloseElement();
                    __b.AddContent(6, " ");
                }
            },
            new GridColumn<MeetingRegisterRowDto>
            {
                Key = "table", Label = "Table", Width = "minmax(100px,max-content)",
                Value = static a => a.Table ?? "", Filter = true
            },
            new GridColumn<MeetingRegisterRowDto>
            {
                Key = "answered", Label = "Answered", Width = "minmax(90px,max-content)",
                Value = static a => a.Answered?.ToString("N0") ?? "", Mono = true, Align = "end"
            }
        };

        /// <summary>Who joined, used when the meeting has no roster.</summary>
        private static readonly IReadOnlyList<GridColumn<MeetingAttendeeDto>> AttendColumns = new[]
        {
            new GridColumn<MeetingAttendeeDto>
            {
                // Sub marks guests with "Guest" and gives null for everyone else.
                Key = "name", Label = "Name", Width = "minmax(180px,2fr)",
                Value = static a => a.Name, Sub = static a => a.IsGuest ? "Guest" : null
            },
            new GridColumn<MeetingAttendeeDto>
            {
                Key = "table", Label = "Table", Width = "minmax(120px,1fr)",
                Value = static a => a.Table ?? "", Filter = true
            },
            new GridColumn<MeetingAttendeeDto>
            {
                Key = "joined", Label = "Joined", Width = "minmax(110px,max-content)",
                Value = static a => a.JoinedAt.ToString("h:mmtt").ToLowerInvariant(),
                SortValue = static a => a.JoinedAt.ToString("s")
            },
            new GridColumn<MeetingAttendeeDto>
            {
                Key = "answered", Label = "Answered", Width = "minmax(90px,max-content)",
                Value = static a => a.Answered.ToString("N0"), Mono = true, Align = "end"
            }
        };

        /// <summary>
        /// Null until the first read succeeds. A later read does not clear it, so a refresh keeps
        /// showing the previous results until new ones arrive.
        /// </summary>
        private MeetingResultsDto? _results;
        /// <summary>
        /// When set, BuildRenderTree shows the error and the retry button ahead of any results.
        /// LoadAsync clears it at the start of every read.
        /// </summary>
        private string? _failure;
        /// <summary>
        /// Stays null when no FreshnessTracker is cascaded, and every use of it is
        /// null-conditional.
        /// </summary>
        private FreshnessSource? _freshnessSource;

        /// <summary>Which meeting.</summary>
        [Parameter, EditorRequired] public MeetingDetailDto Meeting { get; set; } = null!;
        /// <summary>
        /// Supplies GetMeetingResultsAsync, which LoadAsync calls with Meeting.Id.
        /// </summary>
        [Inject] private IRaldalioApiClient Api { get; set; } = null!;
        /// <summary>Null when this renders outside a tracker.</summary>
        [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

        /// <summary>
        /// The checks run in priority order: an error, then not loaded yet, then nobody joined,
        /// then the full results. Because an error is checked first, a failed refresh replaces
        /// results that were already shown. The helpers open regions 11, 12 and 13, which sit after
        /// this method's own sequence numbers 0 to 10.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "mt-results");
            // The pattern copies the field into a local and only matches when it is non-null.
            if (_failure is { } failure)
            {
                builder.OpenComponent<DsStateInlineError>(2);
                builder.AddComponentParameter(3, "Title", "The results did not load");
                builder.AddComponentParameter(4, "Message", failure);
                // The retry button is passed as the error component's child content.
                builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(retry =>
                {
                    retry.OpenElement(0, "button");
                    retry.AddAttribute(1, "class", "pctl");
                    retry.AddAttribute(2, "type", "button");
                    // The callback is created with this component as its receiver, so Blazor
                    // re-renders the pane when LoadAsync finishes. No explicit StateHasChanged is
                    // needed here.
                    retry.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(LoadAsync)));
                    retry.AddContent(4, "Try again");
                    retry.CloseElement();
                }));
                builder.CloseComponent();
            }
            else if (_results is null)
            {
                builder.OpenComponent<DsStateLoading>(6);
                builder.AddComponentParameter(7, "Label", "Reading the results");
                builder.CloseComponent();
            }
            else if (_results.JoinedCount == 0)
            {
                builder.OpenElement(8, "p");
                builder.AddAttribute(9, "class", "dhint");
                // The wording depends on whether the meeting has ended. A meeting in any other
                // status is described as still able to gain joiners.
                builder.AddContent(10, Meeting.Status == MeetingStatus.Ended
                    ? "Nobody joined this meeting, so there are no results."
                    : "Nobody has joined this meeting yet. The results fill in as it runs.");
                builder.CloseElement();
            }
            else
            {
                // These three must run in this order, because it is the order the sections appear
                // on the page.
                RenderFigures(builder, _results);
                RenderCards(builder, _results);
                RenderAttendance(builder, _results);
            }
            builder.CloseElement();
        }

        /// <summary>
        /// OpenRegion gives each figure its own sequence space, so the fixed numbers 0 to 5 inside
        /// it can be reused by every call without confusing Blazor's diff. The count is typed
        /// object so that ints and preformatted text such as "87%" both pass through AddContent.
        /// </summary>
        private static void AddFigure(RenderTreeBuilder builder, int sequence, object count, string word)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", "mt-fig");
            builder.OpenElement(2, "b");
            builder.AddContent(3, count);
            builder.CloseElement();
            builder.OpenElement(4, "span");
            builder.AddContent(5, word);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        private static void RenderFigures(RenderTreeBuilder builder, MeetingResultsDto results)
        {
            // Region 11 keeps this section's sequence numbers apart from those in BuildRenderTree
            // and in the other helpers.
            builder.OpenRegion(11);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "mt-figs");
            // With InvitedCount 30 and JoinedCount 24 this shows "24 came of 30". A null
            // InvitedCount leaves just "came".
            AddFigure(builder, 2, results.JoinedCount,
                results.InvitedCount is int invited ? $"came of {invited}" : "came");
            // The newline markup puts whitespace between the inline figures, so they do not run
            // together.
            builder.AddMarkupContent(3, "\n");
            // Exactly 1 takes the singular, and every other count, including 0, takes the plural.
            AddFigure(builder, 4, results.GuestCount, results.GuestCount == 1 ? "guest" : "guests");
            builder.AddMarkupContent(5, "\n");
            AddFigure(builder, 6, results.QuestionsAsked,
                results.QuestionsAsked == 1 ? "question asked" : "questions asked");
            // When RightPercent is null the whole figure is left out rather than shown as zero.
            if (results.RightPercent is int right)
            {
                AddFigure(builder, 7, $"{right}%", "answered right");
            }
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Builds the line one part at a time. The first part is either the percentage right out of
        /// the number answered, or just the count when RightPercent is null. RightAnswer, Source
        /// and Topic are each appended only when non-null. For example, 40, 15, "Blue", null and
        /// "Safety" give "40% right of 15 · answer: Blue · Safety".
        /// </summary>
        private static string RefresherLine(MeetingRefresherDto item)
        {
            var line = item.RightPercent is int right
                ? $"{right}% right of {item.AnsweredCount}"
                : $"{item.AnsweredCount} answered";
            if (item.RightAnswer != null) line += " · answer: " + item.RightAnswer;
            if (item.Source != null) line += " · from " + item.Source;
            if (item.Topic != null) line += " · " + item.Topic;
            return line;
        }

        private static void RenderCards(RenderTreeBuilder builder, MeetingResultsDto results)
        {
            // Each card is drawn only when its list has at least one entry. If every list is
            // empty, only the empty grid wrapper is emitted.
            builder.OpenRegion(12);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "mt-results-grid");

            if (results.Tables.Count > 0)
            {
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "mt-card");
                builder.AddMarkupContent(4, "<h3>How the tables finished</h3>\n");
                builder.OpenElement(5, "ol");
                builder.AddAttribute(6, "class", "mt-tally");
                // Inside the loop the sequence numbers stay constant for each position, as
                // Blazor's diff requires. No @key is set, so rows are matched by their order in
                // the list.
                foreach (var table in results.Tables)
                {
                    builder.OpenElement(7, "li");
                    builder.OpenElement(8, "span");
                    builder.AddContent(9, MeetingStage.TableWord(table));
                    builder.CloseElement();
                    builder.OpenElement(10, "span");
                    builder.AddAttribute(11, "class", "mt-tally-j");
                    builder.AddContent(12, table.JoinedCount);
                    builder.CloseElement();
                    builder.OpenElement(13, "b");
                    // The score is formatted with group separators from the current culture, so
                    // 1234 appears as "1,234" in an English culture.
                    builder.AddContent(14, table.Score.ToString("N0"));
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();

                // Awards are nested inside the tables card, so they only appear when there is at
                // least one table.
                if (results.Awards.Count > 0)
                {
                    builder.OpenElement(15, "ul");
                    builder.AddAttribute(16, "class", "mt-awards mt-awards-list");
                    foreach (var award in results.Awards)
                    {
                        builder.OpenElement(17, "li");
                        builder.OpenElement(18, "span");
                        builder.AddAttribute(19, "class", "mt-award-k");
                        builder.AddContent(20, award.Title);
                        builder.CloseElement();
                        builder.OpenElement(21, "b");
                        builder.AddContent(22, award.Who);
                        builder.CloseElement();
                        builder.OpenElement(23, "span");
                        builder.AddAttribute(24, "class", "mt-award-l");
                        builder.AddContent(25, award.Line);
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            if (results.Refresher.Count > 0)
            {
                builder.OpenElement(26, "div");
                builder.AddAttribute(27, "class", "mt-card");
                builder.AddMarkupContent(28, "<h3>The refresher list</h3>\n");
                // The hint states the refresher's order, but this loop renders the items in
                // whatever order the DTO supplies them.
                builder.AddMarkupContent(29, "<p class=\"dhint\">The questions most got wrong, hardest first. Each says where the answer lives.</p>\n");
                builder.OpenElement(30, "ol");
                builder.AddAttribute(31, "class", "mt-refresher");
                foreach (var item in results.Refresher)
                {
                    builder.OpenElement(32, "li");
                    builder.OpenElement(33, "b");
                    builder.AddContent(34, item.Text);
                    builder.CloseElement();
                    builder.AddMarkupContent(35, "\n");
                    builder.OpenElement(36, "span");
                    builder.AddContent(37, RefresherLine(item));
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }

            if (results.Polls.Count > 0)
            {
                builder.OpenElement(38, "div");
                builder.AddAttribute(39, "class", "mt-card");
                builder.AddMarkupContent(40, "<h3>Polls</h3>");
                foreach (var poll in results.Polls)
                {
                    // Using at least 1 as the divisor avoids dividing by zero when nobody voted.
                    // In that case every bar is 0% wide.
                    var total = Math.Max(1, poll.CountByOption.Sum());
                    builder.OpenElement(41, "p");
                    builder.AddAttribute(42, "class", "mt-poll-q");
                    builder.AddContent(43, poll.Text);
                    builder.CloseElement();
                    builder.OpenElement(44, "ol");
                    builder.AddAttribute(45, "class", "mt-counts");
                    for (var option = 0; option < poll.Options.Count; option++)
                    {
                        // An option with no matching entry in CountByOption is shown with a count
                        // of 0, so a short counts list cannot index out of range.
                        var count = option < poll.CountByOption.Count ? poll.CountByOption[option] : 0;
                        // With a count of 3 and a total of 12 this gives "25". The invariant
                        // culture keeps the CSS width value free of culture-specific formatting.
                        var width = (100d * count / total).ToString("0", CultureInfo.InvariantCulture);
                        builder.OpenElement(46, "li");
                        builder.OpenElement(47, "span");
                        builder.AddAttribute(48, "class", "mt-opt-l");
                        // Letter maps the zero-based option index to its label.
                        builder.AddContent(49, MeetingsCentreRules.Letter(option));
                        builder.CloseElement();
                        builder.OpenElement(50, "span");
                        builder.AddAttribute(51, "class", "mt-opt-t");
                        builder.AddContent(52, poll.Options[option]);
                        builder.CloseElement();
                        builder.OpenElement(53, "span");
                        builder.AddAttribute(54, "class", "mt-opt-bar");
                        builder.OpenElement(55, "i");
                        builder.AddAttribute(56, "style", "width:" + width + "%");
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.OpenElement(57, "b");
                        builder.AddContent(58, count);
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// When the register has any rows, the roster breakdown figures and the register grid are
        /// shown. Otherwise the grid lists joiners from Attendance, with no breakdown.
        /// </summary>
        private static void RenderAttendance(RenderTreeBuilder builder, MeetingResultsDto results)
        {
            builder.OpenRegion(13);
            // A meeting with a roster produces register rows, so this test decides between the two
            // views.
            if (results.Register.Count > 0)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "mt-figs");
                // These counts come straight from the DTO, and this method derives none of them.
                AddFigure(builder, 2, results.CameCount, "came");
                builder.AddMarkupContent(3, "\n");
                AddFigure(builder, 4, results.FollowedCount, "followed on their phone");
                builder.AddMarkupContent(5, "\n");
                AddFigure(builder, 6, results.DidNotComeCount, "on the roster and did not come");
                builder.AddMarkupContent(7, "\n");
                AddFigure(builder, 8, results.ExcusedCount, "excused");
                builder.AddMarkupContent(9, "\n");
                AddFigure(builder, 10, results.AwayCount, "away");
                builder.AddMarkupContent(11, "\n");
                AddFigure(builder, 12, results.WalkInCount, "walk-ins");
                builder.CloseElement();
                builder.AddMarkupContent(13, "\n");
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "mt-gridslot mt-attend");
                builder.OpenComponent<DsDataGrid<MeetingRegisterRowDto>>(16);
                // The two grids use distinct StateKey values and different column sets, so neither
                // reuses the other's key.
                builder.AddComponentParameter(17, "StateKey", "meetings.register");
                builder.AddComponentParameter(18, "Toolbar", GridToolbar.Compact);
                builder.AddComponentParameter(19, "Title", "Who was there");
                builder.AddComponentParameter(20, "ShowTitle", true);
                builder.AddComponentParameter(21, "Columns", RegisterColumns);
                builder.AddComponentParameter(22, "Rows", results.Register);
                builder.AddComponentParameter(23, "RowKey",
                    new Func<MeetingRegisterRowDto, object>(a => a.Name + a.UserId.GetValueOrDefault().ToString()));
                builder.AddComponentParameter(24, "SearchPlaceholder", "Search a name or team");
                builder.AddComponentParameter(25, "CountNoun", new GridCountNoun("person", "people"));
                builder.AddComponentParameter(26, "EmptyTitle", "Nobody");
                builder.CloseComponent();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(27, "div");
                builder.AddAttribute(28, "class", "mt-gridslot mt-attend");
                builder.OpenComponent<DsDataGrid<MeetingAttendeeDto>>(29);
                builder.AddComponentParameter(30, "StateKey", "meetings.attendance");
                builder.AddComponentParameter(31, "Toolbar", GridToolbar.Compact);
                builder.AddComponentParameter(32, "Title", "Who was there");
                builder.AddComponentParameter(33, "ShowTitle", true);
                builder.AddComponentParameter(34, "Columns", AttendColumns);
                builder.AddComponentParameter(35, "Rows", results.Attendance);
                builder.AddComponentParameter(36, "RowKey",
                    new Func<MeetingAttendeeDto, object>(a => a.Name + a.JoinedAt.Ticks.ToString()));
                builder.AddComponentParameter(37, "SearchPlaceholder", "Search a name or table");
                builder.AddComponentParameter(38, "CountNoun", new GridCountNoun("person", "people"));
                builder.AddComponentParameter(39, "EmptyTitle", "Nobody joined");
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.CloseRegion();
        }

        protected override Task OnInitializedAsync()
        {
            // The ??= makes the registration happen once. Without a tracker, Freshness is null and
            // nothing is registered.
            _freshnessSource ??= Freshness?.Register(async () =>
            {
                await LoadAsync();
                // A refresh triggered by the tracker is not an event callback, so the component
                // re-renders itself here. InvokeAsync moves that call onto the renderer's
                // dispatcher.
                await InvokeAsync(StateHasChanged);
            });

            // Blazor renders once while this task is pending, which shows the loading state, and
            // again when it completes.
            return LoadAsync();
        }

        private async Task LoadAsync()
        {
            // Clearing the error first means that a retry after a failed first read shows the
            // loading state while the request runs, rather than the old error.
            _failure = null;
            try
            {
                _results = await Api.GetMeetingResultsAsync(Meeting.Id);
                // The tracker is told a read succeeded only on success. A failed read never calls
                // Loaded.
                _freshnessSource?.Loaded();
            }
            catch (Exception e)
            {
                // Any exception is caught and turned into text for the error state, so a failed
                // read never escapes the component.
                _failure = e.ToUserMessage();
            }
        }

        /// <summary>
        /// Disposing releases the tracker registration so that refreshes stop reaching this pane.
        /// It does nothing when no tracker was cascaded.
        /// </summary>
        public void Dispose() => _freshnessSource?.Dispose();
    }
}
