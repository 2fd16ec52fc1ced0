/*
 * Shows either the list of surveys already sent or, once a row is picked, that survey's results,
 * with a drawer on top for sending a new survey. On first start the component registers with the
 * page's freshness tracker and editor registry and then loads the list through the kept-load hold.
 * Picking a row sets `_openId`, which swaps the grid for `SurveyResultsView`; going back reloads
 * the list. Opening the drawer resets every send choice, fetches the send setup and takes the
 * default design, and records a fingerprint of the drawer. The fields then edit private state that
 * `Reach` and `CanSend` read on every render, and `SendAsync` posts that state before reloading
 * and opening the new result.
 */
using Raldalio.Application.DTOs.Forms;
using Raldalio.Client;
using Raldalio.Client.Forms;
using Raldalio.Core.Forms;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using EvtaRel.UI.Services.Editors;
using SaveStatus = EvtaRel.UI.Services.SaveStatus.SaveStatusState;

namespace EvtaRel.UI.Forms.Surveys;

/// <summary>
/// The surveys that were sent, with when each went out, when it is due and how much came back, and the drawer that sends a
/// new one. Picking a row opens its results.
/// </summary>
public class SurveysPane : ComponentBase, IDisposable
{
    /// <summary>The channel choices in the send drawer's "How it reaches them" control, derived once from the presentation facts.</summary>
    private static readonly IReadOnlyList<DsSegment.Option> ChannelOptions = SurveyListRules.Channels
        .Select(c => new DsSegment.Option(c.Value.ToString(), c.Label))
        .ToList();

    /// <summary>
    /// The grid's columns, built per instance; each `Key` is the name other code uses for the
    /// column, as `_initialSort` does with "sent".
    /// </summary>
    private readonly List<GridColumn<SurveySendRowDto>> _columns = new()
    {
        new GridColumn<SurveySendRowDto>
        {
            Key = "title", FilterSection = "What", Label = "Survey", Width = "minmax(200px,1.4fr)", Filter = true, Groupable = true,
            Noun = "survey", Value = r => r.Title, Sub = r => r.Reference
        },
        new GridColumn<SurveySendRowDto>
        {
            Key = "sentto", FilterSection = "Who", Label = "Sent to", Width = "minmax(170px,1fr)", Filter = true, Groupable = true,
            Noun = "who it went to", Value = SurveyListRules.SentTo
        },
        new GridColumn<SurveySendRowDto>
        {
            Key = "sent", FilterSection = "When", Label = "Sent", Width = "110px", Tone = "muted", Noun = "when it was sent",
            Value = r => SurveyRules.Day(NzClock.FromUtc(r.SentAt)),
            SortValue = r => r.SentAt,
            SortLabels = ("oldest first", "newest first")
        },
        new GridColumn<SurveySendRowDto>
        {
            Key = "due", FilterSection = "When", Label = "Due", Width = "110px", Tone = "muted", Noun = "due date",
            Value = r => SurveyRules.Day(r.DueOn),
            SortValue = r => r.DueOn,
            SortLabels = ("soonest first", "latest first")
        },
        new GridColumn<SurveySendRowDto>
        {
            Key = "answered", FilterSection = "Status", Label = "Answered", Width = "120px", Noun = "answered",
            Value = SurveyListRules.AnsweredCell,
            SortValue = r => r.Channel == SurveyChannel.Link ? r.Answered : SurveyRules.Percent(r.Answered, r.SentTo),
            Sub = SurveyListRules.AnsweredSub
        },
        new GridColumn<SurveySendRowDto>
        {
            Key = "state", FilterSection = "Status", Label = "State", Width = "96px", Filter = true, Groupable = true,
            Noun = "state", Value = r => r.Open ? "Open" : "Closed", Render = StateCell
        },
        new GridColumn<SurveySendRowDto>
        {
            Key = "privacy", FilterSection = "What", Label = "Who knows who answered", Width = "170px", Filter = true, Groupable = true,
            Tone = "muted", Noun = "privacy", Value = r => SurveyRules.PrivacyWord(r.Privacy)
        },
        GridColumn<SurveySendRowDto>.RecordId(r => r.Id, "ID", true)
    };
    /// <summary>
    /// Refers to the Sent column by its key, so renaming that key means changing this too.
    /// </summary>
    private static readonly GridSort _initialSort = new("sent", true);

    /// <summary>The hold read from the page's shared stash ahead of the data, so it shows at once on a revisit.</summary>
    private KeptLoad Kept => _kept ??= KeptLoad.For(Provider);
    private KeptLoad? _kept;
    /// <summary>
    /// Stays null when no `FreshnessTracker` cascades in, so the `?.` calls on it do nothing.
    /// </summary>
    private FreshnessSource? _freshnessSource;
    /// <summary>
    /// Null until the first load succeeds; the render then treats it as no rows, no team scope and
    /// no right to send.
    /// </summary>
    private SurveyListDto? _list;
    /// <summary>
    /// Cleared to null once a load ends, whether it succeeded or failed; the grid receives it as
    /// its `Loading` parameter.
    /// </summary>
    private GridLoading _loading = new("Loading surveys");
    /// <summary>
    /// The message from the last failed load, shown by `FailureContent`; `LoadAsync` clears it at
    /// the start of every load.
    /// </summary>
    private string? _failure;

    private bool _sending;
    /// <summary>
    /// Fetched on each opening of the drawer and not cleared first, so a reopening shows the
    /// previous setup until the new one arrives.
    /// </summary>
    private SurveySendSetupDto? _setup;
    private string? _setupFailure;
    /// <summary>
    /// The picked design's `FormTypeId`; while it matches no design in the setup, `Design` falls
    /// back to the first one.
    /// </summary>
    private int? _designId;
    /// <summary>
    /// Values used here are "all", "teams" and "people"; `OpenSendAsync` resets it to "all" on
    /// every opening.
    /// </summary>
    private string _scope = "all";
    /// <summary>
    /// Holds the enum's default until `OpenSendAsync` sets Email.
    /// </summary>
    private SurveyChannel _channel;
    /// <summary>
    /// Team and person picks are cleared on each opening and whenever a different design is picked.
    /// </summary>
    private readonly HashSet<int> _teamIds = new();
    private readonly HashSet<int> _personIds = new();
    /// <summary>
    /// Search text shared by `PeopleSearch` and `TeamMembers`, so switching between them keeps what
    /// was typed.
    /// </summary>
    private string _personQ = string.Empty;
    private DateTime? _due;
    private string? _sendFailure;
    /// <summary>
    /// True while a send request is in flight; the drawer shows the busy label, and `SendAsync`
    /// clears it in `finally`.
    /// </summary>
    private bool _busy;

    /// <summary>The result on show, or <c>null</c> for the list.</summary>
    [Parameter] public int? OpenId { get; set; }

    /// <summary>True when the send drawer should open as soon as the list has loaded, if sending is allowed.</summary>
    [Parameter] public bool StartSending { get; set; }

    /// <summary>The page's freshness tracker, told each time the list loads.</summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
    /// <summary>
    /// Only `OnInitializedAsync` copies `OpenId` in; after that, row clicks, going back and a
    /// successful send change it.
    /// </summary>
    private int? _openId;

    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    [Inject] private IServiceProvider Provider { get; set; } = null!;

    /// <summary>
    /// Renders the results view or the list, then the send drawer outside that choice, so an open
    /// drawer is drawn over either one.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        if (_openId is { } openId)
        {
            __builder.OpenComponent<SurveyResultsView>(0);
            __builder.AddComponentParameter(1, "Id", openId);
            __builder.AddComponentParameter(2, "OnBack", EventCallback.Factory.Create(this, CloseResults));
            // Keying by the id makes Blazor build a fresh results view when the id changes instead
            // of reusing the old instance with new parameters.
            __builder.SetKey(openId);
            __builder.CloseComponent();
        }
        else
        {
            // An empty list stands in while loading or after a failure, so the stats and the grid
            // always get rows.
            var rows = _list?.Rows ?? new List<SurveySendRowDto>();
            __builder.OpenElement(3, "div");
            __builder.AddAttribute(4, "class", "svy-wrap");
            __builder.OpenElement(5, "div");
            __builder.AddAttribute(6, "class", "svy-head");
            // Each stat is a figure and its label from `SurveyListRules.Stats`, worded by whether
            // the caller is limited to their teams.
            foreach (var (figure, label) in SurveyListRules.Stats(rows, _list?.TeamScoped ?? false))
            {
                __builder.OpenElement(7, "span");
                __builder.AddAttribute(8, "class", "svy-stat");
                __builder.OpenElement(9, "b");
                __builder.AddContent(10, figure);
                __builder.CloseElement();
                __builder.OpenElement(11, "span");
                __builder.AddContent(12, label);
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.AddMarkupContent(13, "<span class=\"svy-gap\"></span>");
            // Compared with true, so a list that has not loaded yet hides the button.
            if (_list?.CanSend == true)
            {
                __builder.OpenComponent<DsButtonPrimary>(14);
                __builder.AddComponentParameter(15, "Label", "Send a survey");
                __builder.AddComponentParameter(16, "Size", "band");
                __builder.AddComponentParameter(17, "Title", "Send a survey to clients or staff");
                __builder.AddComponentParameter(18, "OnClick", EventCallback.Factory.Create(this, OpenSendAsync));
                __builder.CloseComponent();
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(19, " ");
            __builder.OpenElement(20, "div");
            __builder.AddAttribute(21, "class", "tm-gridslot");
            __builder.OpenComponent<DsDataGrid<SurveySendRowDto>>(22);
            __builder.AddComponentParameter(23, "StateKey", "forms.surveys");
            __builder.AddComponentParameter(24, "Columns", (IReadOnlyList<GridColumn<SurveySendRowDto>>)_columns);
            __builder.AddComponentParameter(25, "Rows", (IReadOnlyList<SurveySendRowDto>)rows);
            __builder.AddComponentParameter(26, "RowKey", new Func<SurveySendRowDto, object>(r => r.Id));
            // `Open` only sets `_openId`; the re-render that follows the event callback swaps the
            // grid for the results view.
            __builder.AddComponentParameter(27, "OnRowClick", EventCallback.Factory.Create<SurveySendRowDto>(this, r => Open(r.Id)));
            __builder.AddComponentParameter(28, "SearchPlaceholder", "Search surveys: name, reference, who it went to");
            __builder.AddComponentParameter(29, "InitialSort", _initialSort);
            __builder.AddComponentParameter(30, "Loading", _loading);
            // Null while no failure is held, which leaves the grid to show rows or its empty
            // state.
            __builder.AddComponentParameter(31, "Failure", FailureContent);
            __builder.AddComponentParameter(32, "CountNoun", new GridCountNoun("survey", "surveys"));
            __builder.AddComponentParameter(33, "EmptyTitle", "No surveys sent");
            __builder.AddComponentParameter(34, "EmptyNote", "A survey you send shows here with its answers.");
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.CloseElement();
        }

        // Save label, busy label and `CanSend` are read again on every render, so they follow each
        // change to the drawer's fields.
        if (_sending)
        {
            __builder.OpenComponent<DsDrawer>(35);
            __builder.AddComponentParameter(36, "Open", true);
            __builder.AddComponentParameter(37, "OnClose", EventCallback.Factory.Create(this, CloseSend));
            __builder.AddComponentParameter(38, "Kicker", "New send");
            __builder.AddComponentParameter(39, "Title", "Send a survey");
            __builder.AddComponentParameter(40, "SaveLabel", SendLabel);
            __builder.AddComponentParameter(41, "BusyLabel", _channel == SurveyChannel.Link ? "Making the link…" : "Sending…");
            __builder.AddComponentParameter(42, "CanSave", CanSend);
            __builder.AddComponentParameter(43, "Busy", _busy);
            __builder.AddComponentParameter(44, "OnSave", EventCallback.Factory.Create(this, SendAsync));
            __builder.AddComponentParameter(45, "Failure", _sendFailure);
            __builder.AddComponentParameter(46, "Body", (RenderFragment)SendBody);
            __builder.CloseComponent();
        }
    }

    /// <summary>The send drawer's body: the setup's refusal, its loading state, or the choices that make up a send.</summary>
    private void SendBody(RenderTreeBuilder __builder)
    {
        // Order matters: a setup failure shows before anything else, then loading while no setup
        // is held, then the no-designs note, and only then the fields.
        __builder.OpenElement(47, "div");
        __builder.AddAttribute(48, "class", "svy-dbody");
        if (_setupFailure is { } failure)
        {
            __builder.OpenComponent<DsStateInlineError>(49);
            __builder.AddComponentParameter(50, "Title", "Who a survey can go to did not load");
            __builder.AddComponentParameter(51, "Message", failure);
            __builder.AddComponentParameter(52, "ChildContent", (RenderFragment)(retry =>
            {
                retry.OpenElement(53, "button");
                retry.AddAttribute(54, "class", "pctl");
                retry.AddAttribute(55, "type", "button");
                // Retrying goes through `OpenSendAsync`, which resets every choice as well as
                // fetching the setup again.
                retry.AddAttribute(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenSendAsync));
                retry.AddContent(57, "Try again");
                retry.CloseElement();
            }));
            __builder.CloseComponent();
        }
        else if (_setup is not { } setup)
        {
            __builder.OpenComponent<DsStateLoading>(58);
            __builder.AddComponentParameter(59, "Label", "Loading the surveys you can send");
            __builder.CloseComponent();
        }
        else if (setup.Designs.Count == 0)
        {
            __builder.AddMarkupContent(60, "<p class=\"svy-k\">No survey is published yet. A survey is a form design whose How it is started is Sent as a survey, under Designs.</p>");
        }
        else
        {
            // Reached only when the setup has at least one design, which is what lets `SendFields`
            // assume `Design` is set.
            SendFields(__builder, setup);
        }
        __builder.CloseElement();
    }

    private void SendFields(RenderTreeBuilder __builder, SurveySendSetupDto setup)
    {
        // Not null here: the caller checked that designs exist, and `Design` falls back to the
        // first one.
        var design = Design!;

        __builder.OpenElement(61, "div");
        __builder.AddAttribute(62, "class", "svy-f");
        __builder.AddMarkupContent(63, "<span class=\"svy-l\" id=\"svy-design-l\">Survey</span> ");
        __builder.OpenElement(64, "div");
        __builder.AddAttribute(65, "class", "svy-designs");
        __builder.AddAttribute(66, "role", "radiogroup");
        __builder.AddAttribute(67, "aria-labelledby", "svy-design-l");
        foreach (var pick in setup.Designs)
        {
            // Compared with `Design` rather than `_designId`, so the first design shows as picked
            // before any click.
            var on = pick.FormTypeId == design.FormTypeId;
            __builder.OpenElement(68, "button");
            __builder.AddAttribute(69, "type", "button");
            __builder.AddAttribute(70, "class", "svy-design");
            __builder.AddAttribute(71, "role", "radio");
            __builder.AddAttribute(72, "aria-checked", on ? "true" : "false");
            __builder.AddAttribute(73, "data-on", on ? "1" : "0");
            // Picking a different design clears team and person picks and resets the due date from
            // that design.
            __builder.AddAttribute(74, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PickDesign(pick)));
            __builder.AddMarkupContent(75, "<span class=\"svy-dot\" aria-hidden=\"true\"></span> ");
            __builder.OpenElement(76, "span");
            __builder.AddAttribute(77, "class", "svy-dt");
            __builder.OpenElement(78, "b");
            __builder.AddContent(79, pick.Title);
            __builder.CloseElement();
            __builder.OpenElement(80, "span");
            __builder.AddContent(81, SurveyListRules.DesignLine(pick));
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.CloseElement();

        __builder.OpenElement(82, "div");
        __builder.AddAttribute(83, "class", "svy-f");
        __builder.AddMarkupContent(84, "<span class=\"svy-l\" id=\"svy-how-l\">How it reaches them</span> ");
        __builder.OpenComponent<DsSegment>(85);
        __builder.AddComponentParameter(86, "Fill", true);
        __builder.AddComponentParameter(87, "Options", ChannelOptions);
        __builder.AddComponentParameter(88, "Value", _channel.ToString());
        // Changing the channel keeps team and person picks; `SendAsync` sends empty lists for a
        // link instead.
        __builder.AddComponentParameter(89, "ValueChanged", EventCallback.Factory.Create<string>(this, v => _channel = Enum.Parse<SurveyChannel>(v)));
        __builder.AddComponentParameter(90, "LabelledBy", "svy-how-l");
        __builder.CloseComponent();
        if (_channel == SurveyChannel.Link)
        {
            __builder.OpenElement(91, "span");
            __builder.AddAttribute(92, "class", "svy-k");
            __builder.AddContent(93, "One link for the whole send. You pass it on by email or text through Comms, and anyone who has it can answer, without a login. Answers by link are anonymous.");
            __builder.CloseElement();
            // The same `LinkRefusal` check in `CanSend` keeps save off while this warning shows.
            if (SurveyRules.LinkRefusal(design.Privacy) is { } refusal)
            {
                __builder.OpenElement(94, "span");
                __builder.AddAttribute(95, "class", "svy-k svy-bad");
                __builder.AddAttribute(96, "role", "alert");
                __builder.AddContent(97, refusal);
                __builder.CloseElement();
            }
        }
        __builder.CloseElement();

        // Only email sends choose recipients; a link goes to whoever holds it.
        if (_channel == SurveyChannel.Email)
        {
            __builder.OpenElement(98, "div");
            __builder.AddAttribute(99, "class", "svy-f");
            __builder.AddMarkupContent(100, "<span class=\"svy-l\" id=\"svy-to-l\">Send to</span> ");
            __builder.OpenComponent<DsSegment>(101);
            __builder.AddComponentParameter(102, "Fill", true);
            __builder.AddComponentParameter(103, "Options", ScopeOptions(setup.TeamScoped, design.To));
            __builder.AddComponentParameter(104, "Value", _scope);
            __builder.AddComponentParameter(105, "ValueChanged", EventCallback.Factory.Create<string>(this, v => _scope = v));
            __builder.AddComponentParameter(106, "LabelledBy", "svy-to-l");
            __builder.CloseComponent();
            // A caller who is not team-scoped picks whole teams as chips or names people by
            // search; a team-scoped caller picks "people" inside their own teams. "all", and any
            // other scope value, shows no picker.
            if (!setup.TeamScoped && _scope == "teams")
                TeamChips(__builder, setup);
            else if (!setup.TeamScoped && _scope == "people")
                PeopleSearch(__builder, setup, design);
            else if (setup.TeamScoped && _scope == "people")
                TeamMembers(__builder, setup, design);
            __builder.OpenElement(191, "span");
            __builder.AddAttribute(192, "class", "svy-k");
            __builder.AddAttribute(193, "role", "status");
            // The status line reports how many `Reach` counts now, together with the team names,
            // worded by `SurveyListRules.ReachLine`.
            __builder.AddContent(194, SurveyListRules.ReachLine(Reach.Count, design.To, setup.TeamScoped, _scope,
                setup.Teams.Select(t => t.Name).ToList()));
            __builder.CloseElement();
            __builder.CloseElement();
        }

        __builder.OpenElement(195, "div");
        __builder.AddAttribute(196, "class", "svy-f");
        __builder.OpenElement(197, "label");
        __builder.AddAttribute(198, "class", "svy-l");
        __builder.AddAttribute(199, "for", "svy-due");
        // The same date means the closing day for a link and the due day for email.
        __builder.AddContent(200, _channel == SurveyChannel.Link ? "Open until" : "Due");
        __builder.CloseElement();
        __builder.AddMarkupContent(201, " ");
        __builder.OpenComponent<DsDateField<DateTime?>>(202);
        __builder.AddAttribute(203, "id", "svy-due");
        __builder.AddAttribute(204, "class", "fm-in svy-date");
        __builder.AddComponentParameter(205, "Value", _due);
        __builder.AddComponentParameter(206, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, v => _due = v));
        __builder.CloseComponent();
        __builder.AddMarkupContent(207, " ");
        __builder.OpenElement(208, "span");
        __builder.AddAttribute(209, "class", "svy-k");
        // Email sends show reminder wording for the design's `ReminderDays`.
        __builder.AddContent(210, _channel == SurveyChannel.Link
            ? "The link stops taking answers after this day, or when you close it."
            : SurveyRules.RemindLine(design.ReminderDays));
        __builder.CloseElement();
        __builder.CloseElement();

        __builder.OpenElement(211, "div");
        __builder.AddAttribute(212, "class", "svy-f");
        __builder.AddMarkupContent(213, "<span class=\"svy-l\">Who knows who answered</span>");
        // A link always shows Anonymous, whatever privacy the design sets.
        if (_channel == SurveyChannel.Link)
        {
            __builder.OpenElement(214, "span");
            __builder.AddAttribute(215, "class", "svy-v");
            __builder.AddContent(216, SurveyRules.PrivacyWord(SurveyPrivacy.Anonymous));
            __builder.CloseElement();
            __builder.AddMarkupContent(217, " ");
            __builder.AddMarkupContent(218, "<span class=\"svy-k\">A link names nobody, so its answers are anonymous whatever the survey's design says.</span>");
        }
        else
        {
            __builder.OpenElement(219, "span");
            __builder.AddAttribute(220, "class", "svy-v");
            __builder.AddContent(221, SurveyRules.PrivacyWord(design.Privacy));
            __builder.CloseElement();
            __builder.AddMarkupContent(222, " ");
            __builder.OpenElement(223, "span");
            __builder.AddAttribute(224, "class", "svy-k");
            __builder.AddContent(225, SurveyRules.PrivacyNote(design.Privacy));
            __builder.AddContent(226, " The survey's design decides it.");
            __builder.CloseElement();
        }
        __builder.CloseElement();
    }

    /// <summary>The teams a send can go to, each a chip that is picked or not.</summary>
    private void TeamChips(RenderTreeBuilder __builder, SurveySendSetupDto setup)
    {
        __builder.OpenElement(107, "div");
        __builder.AddAttribute(108, "class", "ds-chips");
        __builder.AddAttribute(109, "data-cols", "3");
        __builder.AddAttribute(110, "role", "group");
        __builder.AddAttribute(111, "aria-label", "Teams");
        foreach (var team in setup.Teams)
        {
            // Clicking a chip adds the team if absent and removes it if present.
            var on = _teamIds.Contains(team.Id);
            __builder.OpenElement(112, "button");
            __builder.AddAttribute(113, "type", "button");
            __builder.AddAttribute(114, "class", "ds-chip");
            __builder.AddAttribute(115, "aria-pressed", on ? "true" : "false");
            __builder.AddAttribute(116, "data-on", on ? "1" : "0");
            __builder.AddAttribute(117, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Toggle(_teamIds, team.Id)));
            __builder.AddContent(118, team.Name);
            __builder.CloseElement();
        }
        __builder.CloseElement();
    }

    /// <summary>The search that names people one by one, with the ones already named shown as removable chips.</summary>
    private void PeopleSearch(RenderTreeBuilder __builder, SurveySendSetupDto setup, SurveyDesignDto design)
    {
        var searchLabel = design.To == SurveyAudience.Staff ? "Search staff" : "Search clients";
        __builder.OpenElement(119, "input");
        __builder.AddAttribute(120, "class", "fm-in");
        __builder.AddAttribute(121, "placeholder", searchLabel);
        __builder.AddAttribute(122, "aria-label", searchLabel);
        // Binding on `oninput` updates `_personQ` on every keystroke, so the matches below refresh
        // while typing.
        __builder.AddAttribute(123, "value", BindConverter.FormatValue(_personQ));
        __builder.AddAttribute(124, "oninput", EventCallback.Factory.CreateBinder(this, v => _personQ = v, _personQ));
        __builder.SetUpdatesAttributeName("value");
        __builder.CloseElement();

        // Empty until the trimmed query has two characters; people already named drop out of the
        // results.
        var found = Matches(setup, design.To);
        if (found.Count > 0)
        {
            __builder.OpenElement(125, "div");
            __builder.AddAttribute(126, "class", "svy-found");
            foreach (var person in found)
            {
                __builder.OpenElement(127, "button");
                __builder.AddAttribute(128, "type", "button");
                __builder.AddAttribute(129, "class", "svy-foundrow");
                __builder.AddAttribute(130, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                {
                    // Clearing the query after adding empties the match list, ready for the next
                    // name.
                    _personIds.Add(person.Id);
                    _personQ = string.Empty;
                }));
                __builder.AddContent(131, person.Name);
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }

        if (_personIds.Count > 0)
        {
            __builder.OpenElement(132, "div");
            __builder.AddAttribute(133, "class", "svy-chips");
            // Named chips follow the setup's order of people, not the order they were added in.
            foreach (var person in setup.People.Where(p => _personIds.Contains(p.Id)))
            {
                __builder.OpenElement(134, "span");
                __builder.AddAttribute(135, "class", "svy-named");
                __builder.AddContent(136, person.Name);
                __builder.OpenElement(137, "button");
                __builder.AddAttribute(138, "type", "button");
                __builder.AddAttribute(139, "title", "Remove");
                __builder.AddAttribute(140, "aria-label", "Remove " + person.Name);
                __builder.AddAttribute(141, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _personIds.Remove(person.Id)));
                __builder.AddMarkupContent(142, "✕");
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
    }

    /// <summary>The caller's teams with their members, each team ticked whole or member by member, narrowed by the filter.</summary>
    private void TeamMembers(RenderTreeBuilder __builder, SurveySendSetupDto setup, SurveyDesignDto design)
    {
        __builder.OpenElement(143, "input");
        __builder.AddAttribute(144, "class", "fm-in");
        __builder.AddAttribute(145, "placeholder", design.To == SurveyAudience.Staff ? "Search staff" : "Search clients");
        __builder.AddAttribute(146, "aria-label", "Filter the people in your teams");
        __builder.AddAttribute(147, "value", BindConverter.FormatValue(_personQ));
        __builder.AddAttribute(148, "oninput", EventCallback.Factory.CreateBinder(this, v => _personQ = v, _personQ));
        __builder.SetUpdatesAttributeName("value");
        __builder.CloseElement();
        __builder.AddMarkupContent(149, " ");

        __builder.OpenElement(150, "div");
        __builder.AddAttribute(151, "class", "svy-teams");
        foreach (var team in setup.Teams)
        {
            // Members are people of the design's audience kind who belong to this team; someone in
            // two teams appears under both, and since `_personIds` is shared, ticking them once
            // ticks both.
            var members = setup.People.Where(p => p.Kind == design.To && p.TeamIds.Contains(team.Id)).ToList();
            var ids = members.Select(m => m.Id).ToList();
            // Counts ticks over every member, not just those the filter shows, so the filter never
            // changes the team's tri-state.
            var ticked = ids.Count(_personIds.Contains);
            // Unlike `Matches`, any non-blank filter narrows the list here, even a single letter.
            var shown = members
                .Where(m => _personQ.Trim().Length == 0 || m.Name.Contains(_personQ.Trim(), StringComparison.OrdinalIgnoreCase))
                .ToList();

            __builder.OpenElement(152, "div");
            __builder.AddAttribute(153, "class", "svy-team");
            __builder.OpenElement(154, "button");
            __builder.AddAttribute(155, "type", "button");
            __builder.AddAttribute(156, "class", "svy-tick");
            __builder.AddAttribute(157, "role", "checkbox");
            // With 4 members and 2 ticked, ticked is neither 0 nor 4, so this gives "mixed", the
            // box shows "–" and the count shows `TeamCount(2, 4)`.
            __builder.AddAttribute(158, "aria-checked", ticked == 0 ? "false" : ticked == ids.Count ? "true" : "mixed");
            // A team with no members of this audience cannot be ticked.
            __builder.AddAttribute(159, "disabled", ids.Count == 0);
            // Acts on every member of the team, including those the filter hides.
            __builder.AddAttribute(160, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleAll(ids)));
            __builder.OpenElement(161, "span");
            __builder.AddAttribute(162, "class", "svy-box");
            __builder.AddAttribute(163, "data-on", ticked == 0 ? "0" : ticked == ids.Count ? "1" : "some");
            __builder.AddAttribute(164, "aria-hidden", "true");
            __builder.AddContent(165, ticked == 0 ? "" : ticked == ids.Count ? "✓" : "–");
            __builder.CloseElement();
            __builder.AddMarkupContent(166, " ");
            __builder.OpenElement(167, "b");
            __builder.AddContent(168, team.Name);
            __builder.CloseElement();
            __builder.AddMarkupContent(169, " ");
            __builder.OpenElement(170, "span");
            __builder.AddAttribute(171, "class", "svy-k");
            __builder.AddContent(172, SurveyListRules.TeamCount(ticked, ids.Count));
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(173, " ");

            __builder.OpenElement(174, "div");
            __builder.AddAttribute(175, "class", "svy-members");
            foreach (var member in shown)
            {
                var on = _personIds.Contains(member.Id);
                __builder.OpenElement(176, "button");
                __builder.AddAttribute(177, "type", "button");
                __builder.AddAttribute(178, "class", "svy-tick");
                __builder.AddAttribute(179, "role", "checkbox");
                __builder.AddAttribute(180, "aria-checked", on ? "true" : "false");
                __builder.AddAttribute(181, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Toggle(_personIds, member.Id)));
                __builder.OpenElement(182, "span");
                __builder.AddAttribute(183, "class", "svy-box");
                __builder.AddAttribute(184, "data-on", on ? "1" : "0");
                __builder.AddAttribute(185, "aria-hidden", "true");
                __builder.AddContent(186, on ? "✓" : "");
                __builder.CloseElement();
                __builder.AddMarkupContent(187, " ");
                __builder.OpenElement(188, "span");
                __builder.AddContent(189, member.Name);
                __builder.CloseElement();
                __builder.CloseElement();
            }
            if (shown.Count == 0)
                __builder.AddMarkupContent(190, "<span class=\"svy-k\">Nobody matches</span>");
            __builder.CloseElement();
            __builder.CloseElement();
        }
        __builder.CloseElement();
    }

    /// <summary>The state cell: a dot and the word, open or closed.</summary>
    private static RenderFragment StateCell(SurveySendRowDto r) => __builder =>
    {
        // Static and built from the row alone, so it is shared by every row's state cell.
        __builder.OpenElement(227, "span");
        __builder.AddAttribute(228, "class", "svy-state");
        __builder.AddAttribute(229, "data-open", r.Open ? "1" : "0");
        __builder.AddMarkupContent(230, "<i aria-hidden=\"true\"></i>");
        __builder.AddContent(231, r.Open ? "Open" : "Closed");
        __builder.CloseElement();
        __builder.AddContent(232, " ");
    };

    /// <summary>
    /// Loads the list through the kept hold under the same key the grid uses for its state, and
    /// updates the freshness tracker on each apply.
    /// </summary>
    private async Task LoadAsync()
    {
        // Cleared first so a retry does not keep showing the old error while it runs.
        _failure = null;
        try
        {
            await Kept.RunAsync(
                "forms.surveys",
                () => Api.GetSurveysAsync(),
                list =>
                {
                    _list = list;
                    _freshnessSource?.Loaded();
                },
                () => { _loading = null!; StateHasChanged(); });
        }
        catch (Exception ex) { _failure = ex.ToUserMessage(); }
        // Cleared on both paths, so the grid leaves its loading state for rows or for the error.
        _loading = null!;
    }

    /// <summary>
    /// The refusal, said where the list is: an error box inside the grid with a way to try again.
    /// </summary>
    private RenderFragment? FailureContent => _failure is { } failure
        ? __builder =>
        {
            __builder.OpenComponent<DsStateInlineError>(233);
            __builder.AddComponentParameter(234, "Title", "The surveys did not load");
            __builder.AddComponentParameter(235, "Message", failure);
            __builder.AddComponentParameter(236, "ChildContent", (RenderFragment)(retry =>
            {
                retry.OpenElement(237, "button");
                retry.AddAttribute(238, "class", "pctl");
                retry.AddAttribute(239, "type", "button");
                // Retrying calls `LoadAsync` again, which clears the failure before it fetches.
                retry.AddAttribute(240, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
                retry.AddContent(241, "Try again");
                retry.CloseElement();
            }));
            __builder.CloseComponent();
            __builder.AddMarkupContent(242, "\n");
        }
        : null;

    private void Open(int id) => _openId = id;

    private async Task CloseResults()
    {
        // The list is reloaded on the way back rather than shown from the copy already held.
        _openId = null;
        await LoadAsync();
    }

    private async Task OpenSendAsync()
    {
        // Setting this before the first await lets the drawer show while the setup is fetched.
        _sending = true;
        _setupFailure = null;
        _sendFailure = null;
        _scope = "all";
        // Every opening starts from email with scope "all" and nothing picked; `_designId` is
        // kept, so the last design is chosen again if the setup still has it.
        _channel = SurveyChannel.Email;
        _teamIds.Clear();
        _personIds.Clear();
        _personQ = string.Empty;
        try
        {
            _setup = await Api.GetSurveySetupAsync();
            // Applies the chosen or first design's defaults; a null `Design`, from an empty setup,
            // is ignored by `PickDesign`.
            PickDesign(Design);
        }
        catch (Exception ex) { _setupFailure = ex.ToUserMessage(); }
        // The state the drawer opened in, taken once the setup is in, so only what is changed after this counts as work.
        _sendOpenedAs = SendTyping();
    }

    /// <summary>
    /// Chooses the design and takes its send defaults: the due date is today plus the days the design gives.
    /// </summary>
    private void PickDesign(SurveyDesignDto? d)
    {
        if (d is null) return;
        // Picks are cleared only when the design actually changes, so clicking the design already
        // chosen keeps them.
        if (_designId != d.FormTypeId) { _teamIds.Clear(); _personIds.Clear(); }
        _designId = d.FormTypeId;
        // Example: a design with `DueDays` of 14 sets the due date to today plus 14 days,
        // replacing any date already chosen.
        _due = NzClock.Today.AddDays(d.DueDays);
        // For a team-scoped caller, a "teams" scope is turned back to "all" whenever a design is
        // picked.
        if (_setup?.TeamScoped == true && _scope == "teams") _scope = "all";
    }

    /// <summary>
    /// Only hides the drawer; its choices stay in the fields until the next `OpenSendAsync` resets
    /// them.
    /// </summary>
    private void CloseSend() => _sending = false;

    private string SendLabel => _channel == SurveyChannel.Link
        ? "Make the link"
        : Design is { } d ? SurveyListRules.SendLabel(Reach.Count, d.To) : "Send";

    /// <summary>The scope choices, narrowed to Teams only where there are, with the teams choice worded for who it is sent to.</summary>
    private static IReadOnlyList<DsSegment.Option> ScopeOptions(bool teamScoped, SurveyAudience to) =>
        SurveyListRules.Scopes(teamScoped, to)
            .Select(s => new DsSegment.Option(s.Value, s.Label))
            .ToList();

    private static void Toggle(HashSet<int> set, int id)
    {
        // `Remove` returns false when the id was absent, so one call both unticks and ticks: {3}
        // with 3 gives {}, {} with 3 gives {3}.
        if (!set.Remove(id)) set.Add(id);
    }

    private void ToggleAll(IReadOnlyList<int> ids)
    {
        // Removes all of them only when all are already ticked; a partly ticked team becomes fully
        // ticked. An empty list counts as all ticked and changes nothing.
        if (ids.All(_personIds.Contains)) _personIds.ExceptWith(ids);
        else _personIds.UnionWith(ids);
    }

    /// <summary>The people the search finds: too short to narrow a list to nobody, and already picked ones leave the results.</summary>
    private List<SurveyPersonDto> Matches(SurveySendSetupDto setup, SurveyAudience to)
    {
        var q = _personQ.Trim();
        // Fewer than two characters after trimming finds nobody, so a single letter does not list
        // everyone.
        if (q.Length < 2) return new List<SurveyPersonDto>();
        return setup.People
            .Where(p => p.Kind == to && !_personIds.Contains(p.Id) && p.Name.Contains(q, StringComparison.OrdinalIgnoreCase))
            .Take(8)
            .ToList();
    }

    private async Task SendAsync()
    {
        var d = Design;
        // Without a design or a due date, nothing is sent and the drawer stays as it is.
        if (d is null || _due is not { } due) return;
        _busy = true;
        _sendFailure = null;
        var linkSend = _channel == SurveyChannel.Link;
        // The status is disposed when the method returns, after it has been marked as succeeded or
        // failed.
        using var status = SaveStatus.Begin(linkSend ? $"Making the link for {d.Title}" : $"Sending {d.Title}");
        try
        {
            var result = await Api.SendSurveyAsync(new SendSurveyRequest
            {
                FormTypeId = d.FormTypeId,
                Channel = _channel,
                Scope = linkSend ? "all" : _scope,
                TeamIds = linkSend ? new() : _teamIds.ToList(),
                PersonIds = linkSend ? new() : _personIds.ToList(),
                DueOn = due.Date
            });
            // A refused send keeps the drawer open with every choice intact and shows the problem;
            // the status gets a fallback message when the problem is null.
            if (!result.Ok) { _sendFailure = result.Problem; await status.FailedAsync(result.Problem ?? "The survey was not sent."); return; }
            await status.SucceededAsync();
            // The drawer closes before the reload, then the new survey's results open if the reply
            // carries its id.
            _sending = false;
            await LoadAsync();
            if (result.Id is { } id) _openId = id;
        }
        catch (Exception ex) { _sendFailure = ex.ToUserMessage(); await status.FailedAsync(_sendFailure); }
        finally { _busy = false; }
    }

    [Inject] private EditorRegistry Editors { get; set; } = null!;
    [Inject] private SaveStatus SaveStatus { get; set; } = null!;
    /// <summary>The page's window lifetime, so a send drawer left with changes in it is asked about when the page closes.</summary>
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }
    private IDisposable? _tracked;
    /// <summary>The send drawer's fingerprint when it opened, so only what the drawer changed counts as work in it.</summary>
    private string _sendOpenedAs = "";
    /// <summary>
    /// Registrations use `??=` so a repeated call does not register twice, and they come before the
    /// load so its first apply reaches the freshness source.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        _openId = OpenId;
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        // Reports "Survey send" as open work only while the drawer is shown and its fingerprint
        // differs from the one taken on opening; with no lifetime, the default token is passed.
        _tracked ??= Editors.Track(() => _sending && SendTyping() != _sendOpenedAs ? "Survey send" : null, Lifetime?.Closed ?? default);
        await LoadAsync();
        // When the record started it, the drawer opens with its survey.
        if (StartSending && _list?.CanSend == true && !_sending)
            await OpenSendAsync();
    }

    /// <summary>
    /// Sets are ordered before fingerprinting, so the same picks made in any order match; the
    /// search text is left out, so typing a search alone is not work.
    /// </summary>
    private string SendTyping() =>
        FormFingerprint.Of(new
        {
            _designId,
            _scope,
            _channel,
            Teams = _teamIds.Order().ToList(),
            People = _personIds.Order().ToList(),
            _due
        });

    public void Dispose()
    {
        // Ends the freshness registration and the editor tracking that `OnInitializedAsync` set
        // up.
        _freshnessSource?.Dispose();
        _tracked?.Dispose();
    }

    private async Task RefreshForPillAsync()
    {
        await LoadAsync();
        // `InvokeAsync` runs the re-render on the component's dispatcher, as a call from the
        // tracker needs.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>The design the drawer sends: the one picked, else the first.</summary>
    private SurveyDesignDto? Design =>
        _setup?.Designs.FirstOrDefault(d => d.FormTypeId == _designId) ?? _setup?.Designs.FirstOrDefault();

    /// <summary>Who the drawer would reach right now with the chosen scope, teams and people.</summary>
    private IReadOnlyList<SurveyPersonDto> Reach => _setup is { } s && Design is { } d
        ? SurveyListRules.Reach(s, d.To, _scope, _teamIds, _personIds)
        : Array.Empty<SurveyPersonDto>();

    /// <summary>
    /// Both channels need a design and a due date; a link also needs the design's privacy to allow
    /// a link, and email needs `Reach.Count` above 0, so email with nobody reached keeps save off.
    /// </summary>
    private bool CanSend => Design is not null && _due is not null
        && (_channel == SurveyChannel.Link
            ? SurveyRules.LinkRefusal(Design.Privacy) is null
            : Reach.Count > 0);
}
