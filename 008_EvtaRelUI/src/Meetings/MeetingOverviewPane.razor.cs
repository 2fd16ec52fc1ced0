/*
 * Shows one meeting's overview as two cards: the saved details, the on-the-day switches and the
 * people who run it, then a grouped list of what the meeting still needs, built by
 * MeetingsCentreRules.Needs from the meeting and its roster. The roster is read when a new meeting
 * id arrives, and again whenever the cascading freshness tracker calls back. Co-host changes go
 * through one path. The debounced search fills _found, and both adding and taking off call
 * SaveAsync with the full new list of co-host ids, then raise OnChanged so the parent can re-read
 * and pass a fresh Meeting back in. _busy, _problem, _q and _found are shared between the save and
 * search code and the render code.
 */
using Raldalio.Application.DTOs.Meetings;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Client.Meetings;
using Raldalio.Core.Enums;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace EvtaRel.UI.Meetings
{
    /// The meeting's overview: what was saved, who runs it, and where the meeting stands.
    public class MeetingOverviewPane : ComponentBase, IDisposable
    {
        /// <summary>
        /// Roster for the current meeting, or null before the first read or after a failed one; it
        /// is passed to Needs either way.
        /// </summary>
        private MeetingRosterDto? _roster;
        /// <summary>
        /// Meeting id the roster was last requested for, used to skip re-reading when the parent
        /// re-renders with the same meeting.
        /// </summary>
        private int _readFor;
        /// <summary>
        /// Registration with the cascading FreshnessTracker; stays null when no tracker is
        /// cascaded.
        /// </summary>
        private Services.FreshnessSource? _freshnessSource;
        /// <summary>
        /// Message shown in the inline error above the co-host list; set by a failed save or search
        /// and cleared when a save starts.
        /// </summary>
        private string? _problem;

        [Inject] private IRaldalioApiClient Api { get; set; } = default!;

        [Parameter, EditorRequired] public MeetingDetailDto Meeting { get; set; } = default!;

        /// Asked after a save, to re-read.
        [Parameter] public EventCallback OnChanged { get; set; }

        /// Asks the page to open the named tab.
        [Parameter] public EventCallback<string> OnTab { get; set; }

        protected override async Task OnParametersSetAsync()
        {
            // The roster is re-read only for a different meeting id, or when the last read left
            // nothing. After a save, the parent passes a meeting with the same id, so no second
            // request is made; a failed read is retried on the next parameter set.
            if (_readFor == Meeting.Id && _roster is not null) return;
            _readFor = Meeting.Id;
            await ReadRosterAsync();
        }

        private async Task ReadRosterAsync()
        {
            try
            {
                // Any failure is swallowed and leaves _roster null, so the needs card still
                // renders, just without roster data.
                _roster = await MeetingsApi.GetMeetingRosterAsync(Api, Meeting.Id);
                // The tracker is told of a load only after a successful read.
                _freshnessSource?.Loaded();
            }
            catch
            {
                _roster = null;
            }
        }

        [CascadingParameter] public Services.FreshnessTracker? Freshness { get; set; }

        protected override void OnInitialized()
        {
            // OnInitialized runs before the first OnParametersSetAsync, and ??= registers only
            // once. The callback re-reads the roster and re-renders through InvokeAsync, which
            // dispatches onto the component's renderer context.
            _freshnessSource ??= Freshness?.Register(async () =>
            {
                await ReadRosterAsync();
                await InvokeAsync(StateHasChanged);
            });
        }

        public void Dispose()
        {
            // Unregisters from the tracker and cancels a pending search, so its delay throws
            // instead of calling the API after disposal.
            _freshnessSource?.Dispose();
            _searching?.Cancel();
        }

        /// Who runs it may be changed by those who can run it, until the meeting has closed.
        private bool Changing => Meeting.CanRun && Meeting.Status != MeetingStatus.Closed;

        // ---- layout -----------------------------------------------------------------------

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed literals so the diff can match frames between renders.
            // Each helper opens its own region, which lets its numbering restart at zero.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "ds-page mt-over");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "ds-card");
            PaneHead(builder, 4, "Details", "What was saved. Edit, at the top right, changes it.");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "mt-over-scroll");
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "mt-over-body");
            BuildDetails(builder, 9);
            builder.AddMarkupContent(10, "<span class=\"mt-side-h\">On the day</span>");
            BuildOnTheDay(builder, 11);
            builder.CloseElement();
            builder.AddMarkupContent(12, "<div class=\"mt-over-sec\"><b>Who runs it</b><span>They choose the people, write the programme and run the day. Administrators can too.</span></div>");
            BuildRunners(builder, 13);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "ds-card");
            // The title comes from MeetingsCentreRules.Until with today's date; the line joins the
            // meeting's time span with a hint that rows are clickable.
            PaneHead(builder, 16, MeetingsCentreRules.Until(Meeting, DateTime.Today),
                MeetingsCentreRules.When(Meeting.StartsAt, Meeting.EndsAt) + " · where the meeting stands; press a line to go to it");
            BuildNeeds(builder, 17);
            builder.CloseElement();

            builder.CloseElement();
        }

        private void BuildDetails(RenderTreeBuilder builder, int seq)
        {
            builder.OpenRegion(seq);
            builder.OpenElement(0, "dl");
            builder.AddAttribute(1, "class", "mt-kv");
            Term(builder, 2, "When", MeetingsCentreRules.When(Meeting.StartsAt, Meeting.EndsAt));
            // The Repeats row appears only when RepeatWords is not null.
            if (Meeting.RepeatWords is { } repeats)
                Term(builder, 3, "Repeats", repeats);
            // An address equal to the place name is dropped, so the name is not shown twice.
            // Without a PlaceId the text notes that no drive is measured; with no place at all it
            // reads "Not said · not an address, so no drive is measured".
            Term(builder, 4, "Where", (Meeting.Place ?? "Not said")
                + (Meeting.PlaceAddress is { } address && address != Meeting.Place ? " · " + address : "")
                + (Meeting.PlaceId.HasValue ? "" : " · not an address, so no drive is measured"));
            if (!string.IsNullOrEmpty(Meeting.Audience))
                Term(builder, 5, "Who", Meeting.Audience);
            // With no tables this shows "None"; otherwise it shows the teams-by wording and the
            // count, for example three tables give "… · 3 tables".
            Term(builder, 6, "Tables", Meeting.Tables.Count == 0 ? "None"
                : $"{MeetingsCentreRules.TeamsByWord(Meeting.TeamsBy)} · {Meeting.Tables.Count} tables");
            Term(builder, 7, "Room code", MeetingsCentreRules.ShowCode(Meeting.RoomCode), "mt-mono");
            builder.CloseElement();
            builder.CloseRegion();
        }

        private void BuildOnTheDay(RenderTreeBuilder builder, int seq)
        {
            builder.OpenRegion(seq);
            builder.OpenElement(0, "dl");
            builder.AddAttribute(1, "class", "mt-day");
            // Each setting is shown as an On chip in the good tone or an Off chip in the muted
            // tone.
            Switch(builder, 2, "Guests may join by the link", Meeting.GuestsMayJoin);
            Switch(builder, 3, "More time on request", Meeting.MoreTimeOnRequest);
            Switch(builder, 4, "Late joiners", Meeting.LateJoin);
            Switch(builder, 5, "Own score on the phone", Meeting.OwnScore == MeetingOwnScore.OnPhone);
            builder.CloseElement();
            builder.CloseRegion();
        }

        private void BuildRunners(RenderTreeBuilder builder, int seq)
        {
            builder.OpenRegion(seq);
            // The search bar is shown only while Changing holds. Its text is bound back to _q, so
            // clearing _q in AddAsync empties the box on the next render.
            if (Changing)
            {
                builder.OpenComponent<DsListBar>(0);
                builder.AddComponentParameter(1, "Search", _q);
                builder.AddComponentParameter(2, "SearchChanged", EventCallback.Factory.Create<string>(this, SearchAsync));
                builder.AddComponentParameter(3, "Placeholder", "Add a co-host by name");
                builder.CloseComponent();
            }
            if (_problem is { } problem)
            {
                builder.OpenComponent<DsStateInlineError>(4);
                builder.AddComponentParameter(5, "Title", "That did not work");
                builder.AddComponentParameter(6, "Message", problem);
                builder.CloseComponent();
            }

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "mt-over-lines");

            // The host always comes first with a fixed Host chip and never gets a Take off button.
            builder.OpenComponent<DsLine>(9);
            builder.AddComponentParameter(10, "Name", Meeting.HostName);
            builder.AddAttribute(11, "ChildContent", (RenderFragment)(b => WordChip(b, 0, "Host", "accent")));
            builder.CloseComponent();

            foreach (var r in Meeting.Runners)
            {
                builder.OpenComponent<DsLine>(12);
                builder.AddComponentParameter(13, "Name", r.Name);
                builder.AddAttribute(14, "ChildContent", (RenderFragment)(b =>
                {
                    b.OpenElement(0, "span");
                    b.AddAttribute(1, "class", "sr-acts");
                    WordChip(b, 2, "Co-host", "neutral");
                    if (Changing)
                    {
                        b.OpenElement(3, "button");
                        b.AddAttribute(4, "type", "button");
                        b.AddAttribute(5, "class", "ds-lnk");
                        // Action buttons are disabled while a save is running, so a second change
                        // cannot start mid-save.
                        b.AddAttribute(6, "disabled", _busy);
                        b.AddAttribute(7, "title", r.Name + " no longer runs this meeting");
                        // Taking off saves the current co-hosts minus this one; r is captured per
                        // loop pass, so each button removes its own person.
                        b.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                            () => SaveAsync(Meeting.Runners.Where(x => x.UserId != r.UserId).Select(x => x.UserId))));
                        b.AddContent(9, "Take off");
                        b.CloseElement();
                    }
                    b.CloseElement();
                }));
                builder.CloseComponent();
            }

            // Search results are drawn faint below the co-hosts, each with its own add button.
            foreach (var u in _found)
            {
                builder.OpenComponent<DsLine>(15);
                builder.AddComponentParameter(16, "Name", u.FullName);
                builder.AddComponentParameter(17, "Meta", u.RoleName);
                builder.AddComponentParameter(18, "Faint", true);
                builder.AddAttribute(19, "ChildContent", (RenderFragment)(b =>
                {
                    b.OpenElement(0, "span");
                    b.AddAttribute(1, "class", "sr-acts");
                    b.OpenElement(2, "button");
                    b.AddAttribute(3, "type", "button");
                    b.AddAttribute(4, "class", "ds-lnk");
                    b.AddAttribute(5, "disabled", _busy);
                    b.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AddAsync(u)));
                    b.AddContent(7, "Add as a co-host");
                    b.CloseElement();
                    b.CloseElement();
                }));
                builder.CloseComponent();
            }

            // The empty note appears only when there are neither co-hosts nor search results; its
            // wording depends on whether adding is allowed.
            if (Meeting.Runners.Count == 0 && _found.Count == 0)
            {
                builder.OpenElement(20, "p");
                builder.AddAttribute(21, "class", "sr-note");
                builder.AddContent(22, Changing
                    ? "No co-hosts. Search a name above to add someone who may run it besides the host."
                    : "No co-hosts.");
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseRegion();
        }

        private void BuildNeeds(RenderTreeBuilder builder, int seq)
        {
            builder.OpenRegion(seq);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "sr-list");
            // Needs are grouped by their Group label; LINQ GroupBy keeps groups in the order their
            // first item appears.
            foreach (var group in MeetingsCentreRules.Needs(Meeting, _roster).GroupBy(n => n.Group))
            {
                builder.OpenComponent<DsLineGroup>(2);
                builder.AddComponentParameter(3, "Label", group.Key);
                builder.AddAttribute(4, "ChildContent", (RenderFragment)(b =>
                {
                    foreach (var job in group)
                    {
                        b.OpenComponent<DsLine>(0);
                        b.AddComponentParameter(1, "Name", job.Name);
                        b.AddComponentParameter(2, "Meta", job.Line);
                        // Pressing a line asks the page, through OnTab, to open the tab named by
                        // that need.
                        b.AddComponentParameter(3, "OnOpen", EventCallback.Factory.Create(this, () => OnTab.InvokeAsync(job.Tab)));
                        b.AddComponentParameter(4, "OpenTitle", "Open " + job.Name);
                        b.AddAttribute(5, "ChildContent", (RenderFragment)(c => WordChip(c, 0, job.Word, job.Tone)));
                        b.CloseComponent();
                    }
                }));
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.CloseRegion();
        }

        private static void PaneHead(RenderTreeBuilder builder, int seq, string title, string line)
        {
            builder.OpenRegion(seq);
            builder.OpenComponent<DsPaneHead>(0);
            builder.AddComponentParameter(1, "Title", title);
            builder.AddComponentParameter(2, "Line", line);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        private static void Term(RenderTreeBuilder builder, int seq, string term, string? value, string? cssClass = null)
        {
            builder.OpenRegion(seq);
            builder.OpenElement(0, "dt");
            builder.AddContent(1, term);
            builder.CloseElement();
            builder.OpenElement(2, "dd");
            // A class attribute is written only when one is given, as for the monospaced room
            // code.
            if (cssClass is not null) builder.AddAttribute(3, "class", cssClass);
            builder.AddContent(4, value);
            builder.CloseElement();
            builder.CloseRegion();
        }

        private static void Switch(RenderTreeBuilder builder, int seq, string term, bool on)
        {
            builder.OpenRegion(seq);
            builder.OpenElement(0, "dt");
            builder.AddContent(1, term);
            builder.CloseElement();
            builder.OpenElement(2, "dd");
            Chip(builder, 3, on ? "On" : "Off", on ? "good" : "muted");
            builder.CloseElement();
            builder.CloseRegion();
        }

        private static void WordChip(RenderTreeBuilder builder, int seq, string label, string tone)
        {
            builder.OpenRegion(seq);
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", "sr-word");
            Chip(builder, 2, label, tone);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Chip is shared by the on/off switches and the word chips.
        /// </summary>
        private static void Chip(RenderTreeBuilder builder, int seq, string label, string tone)
        {
            builder.OpenRegion(seq);
            builder.OpenComponent<DsChip>(0);
            builder.AddComponentParameter(1, "Label", label);
            builder.AddComponentParameter(2, "Tone", tone);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        // ---- who runs it ------------------------------------------------------------------

        private List<UserListDto> _found = new();
        /// <summary>
        /// Current search text, trimmed only when it is checked and sent.
        /// </summary>
        private string _q = string.Empty;
        private bool _busy;
        /// <summary>
        /// Source for the latest pending search; replaced on every keystroke that starts a new
        /// search.
        /// </summary>
        private CancellationTokenSource? _searching;

        // ---- saving -----------------------------------------------------------------------

        /// Adds a person found by the search as a co-host.
        private Task AddAsync(UserListDto u)
        {
            // Results and query are cleared before saving, so the added person's row and the typed
            // name disappear at once.
            _found = new();
            _q = string.Empty;
            // The new id is appended to the existing co-host ids; the host is not part of this
            // list. For example, co-hosts 4 and 7 plus person 9 save as 4, 7, 9.
            return SaveAsync(Meeting.Runners.Select(r => r.UserId).Append(u.Id));
        }

        /// Saves the meeting with the given co-hosts, then asks the parent to re-read.
        private async Task SaveAsync(IEnumerable<int> runners)
        {
            // Clearing the old problem first means a successful save leaves no stale error behind.
            _problem = null;
            _busy = true;
            try
            {
                // The request is built from the current Meeting with its co-hosts replaced by the
                // given ids; the other saved fields come from Meeting.
                await MeetingsApi.UpdateMeetingAsync(Api, Meeting.Id,
                    MeetingsCentreRules.RequestOf(Meeting, runners));
                // The parent is asked to re-read only after the update succeeds. A failure instead
                // sets _problem, and finally resets _busy in both cases.
                await OnChanged.InvokeAsync();
            }
            catch (Exception ex) { _problem = ex.ToUserMessage(); }
            finally { _busy = false; }
        }

        /// Searches active users a quarter of a second after the last keystroke; an earlier
        /// search is cancelled, and the host and existing co-hosts are left out.
        private async Task SearchAsync(string value)
        {
            // _q is set and the previous search cancelled before the length check, so a cleared
            // box also stops a pending search.
            _q = value;
            _searching?.Cancel();
            // Fewer than two characters after trimming, as with "a ", empties the results without
            // calling the API.
            if (_q.Trim().Length < 2) { _found = new(); return; }

            // The source is kept locally as well as in _searching, so this call checks its own
            // cancellation even after a newer keystroke replaces the field.
            var cts = _searching = new();
            try
            {
                // Waits 250 ms; a newer keystroke cancels this delay, and the resulting
                // OperationCanceledException is swallowed below.
                await Task.Delay(250, cts.Token);
                var list = await Api.GetUsersAsync(userTypes: new[] { UserType.Standard },
                    isActive: true, search: _q.Trim(), pageSize: 6);
                // The API call itself is not given the token, so a search cancelled while in
                // flight drops its results here.
                if (cts.IsCancellationRequested) return;
                // The host and existing co-hosts are filtered out after paging, so fewer than six
                // rows may show.
                _found = list.Items.Where(u => u.Id != Meeting.HostUserId
                    && Meeting.Runners.All(r => r.UserId != u.Id)).ToList();
                StateHasChanged();
            }
            catch (OperationCanceledException) { }
            catch (Exception ex) { _problem = "The search did not run: " + ex.ToClause(); }
        }
    }
}
