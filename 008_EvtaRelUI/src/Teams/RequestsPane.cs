using Raldalio.Application.DTOs.Roles;
using Raldalio.Application.DTOs.Teams;
using Raldalio.Client;
using Raldalio.Client.Export;
using Raldalio.Client.Teams;
using Raldalio.Core;
using Raldalio.Core.Enums;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Teams;

/// <summary>
/// The requests to add or remove someone from a team, and the calls to
/// cover a team while its leader is away.
/// </summary>
public class RequestsPane : ComponentBase, IDisposable
{
    [Parameter, EditorRequired] public TeamsModel Model { get; set; } = default!;
    [Parameter] public int Version { get; set; }

    /// <summary>The count of requests waiting on this viewer: membership
    /// requests, cover asks and access requests for them.</summary>
    [Parameter] public EventCallback<int> CountChanged { get; set; }

    /// <summary>The cover board, owned by the page.</summary>
    [Parameter] public LeaveCoverBoardDto? Covers { get; set; }
    [Parameter] public EventCallback<LeaveCoverBoardDto> CoversChanged { get; set; }

    /// <summary>Ends a cover early, through the page that owns the
    /// confirmation.</summary>
    [Parameter] public EventCallback<int> OnEndCover { get; set; }

    /// <summary>Asks waiting on the viewer.</summary>
    private IReadOnlyList<CoverAskRow> CoverAsks => Covers is null
        ? Array.Empty<CoverAskRow>()
        : LeaveCoverBoard.Waiting(Covers, NzClock.Today);

    /// <summary>The viewer's own cover calls.</summary>
    private IReadOnlyList<CoverMineRow> CoverMine => Covers is null
        ? Array.Empty<CoverMineRow>()
        : LeaveCoverBoard.Mine(Covers, NzClock.Today);

    /// <summary>What the ask moves, added to the note of each ask. Null when
    /// there is no cover board.</summary>
    private string? MovingLine => Covers is null
        ? null
        : LeaveCoverAsk.MovingLine(Covers.MovingKinds);

    /// <summary>Access requests the viewer decides; each one opens on the
    /// Positions tab's requests view.</summary>
    private List<AccessRequestRowDto> _access = [];

    /// <summary>
    /// The id goes into the query string so the Positions tab can open straight to this request.
    /// </summary>
    private static string AccessRoute(int id)
        => $"/admin?tab=positions&view=requests&request={id}";

    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
    private FreshnessSource? _freshnessSource;

    public void Dispose()
    {
        // Disposing the freshness registration and the editor tracking detaches this pane from
        // both services once the component is removed.
        _freshnessSource?.Dispose();
        _tracked?.Dispose();
    }

    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tm-admin");
        builder.AddContent(2, new RenderFragment(RenderWaiting));
        builder.AddMarkupContent(3, " ");
        builder.AddContent(4, new RenderFragment(RenderMine));
        builder.CloseElement();
    }

    private void RenderWaiting(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tm-ac");
        builder.AddAttribute(2, "data-fill", "1");

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "tm-ah");
        builder.AddMarkupContent(5, "<span class=\"tm-at\">Waiting on you</span>");
        if (_pending is not null)
        {
            builder.OpenComponent<DsChip>(6);
            builder.AddComponentParameter(7, "Kind", "count");
            // This chip adds up every listed membership row, plus cover asks and access requests.
            builder.AddComponentParameter(8, "Label",
                (_pending.Count + CoverAsks.Count + _access.Count).ToString());
            builder.CloseComponent();
        }
        builder.AddMarkupContent(9, "<span class=\"tm-gap\"></span> ");
        builder.OpenElement(10, "span");
        builder.AddAttribute(11, "class", "tm-ahint");
        // The hint mentions access requests only when at least one is in hand, because most
        // viewers decide none.
        builder.AddContent(12, _access.Count > 0
            ? "Cover asks to you, access requests you decide, and membership requests for teams you lead"
            : "Cover asks to you, and membership requests for teams you lead");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(13, " ");

        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "tm-ascroll");
        // A load failure is checked before the null list, because a failed load also leaves
        // _pending null and would otherwise show the loading skeleton forever.
        if (_failure is not null)
        {
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "tm-fail");
            builder.OpenComponent<DsStateInlineError>(18);
            builder.AddComponentParameter(19, "Title", "The requests did not load");
            builder.AddComponentParameter(20, "Message", _failure);
            builder.AddComponentParameter(21, "ChildContent", new RenderFragment(RenderRetry));
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (_pending is null)
        {
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "tm-req");
            builder.OpenComponent<DsStateLoading>(24);
            builder.AddComponentParameter(25, "Lines", 3);
            builder.AddComponentParameter(26, "Label", "Loading the requests");
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (_pending.Count == 0 && CoverAsks.Count == 0 && _access.Count == 0)
        {
            builder.AddMarkupContent(27,
                "<div class=\"tm-none\"><span class=\"tm-v\">Nothing is waiting on you</span> " +
                "<span class=\"tm-k\">If someone asks you to cover their team while they are away, the ask appears here. " +
                "So does a request to add or remove someone in a team you lead.</span></div>");
        }
        else
        {
            foreach (CoverAskRow ask in CoverAsks)
            {
                builder.AddContent(28, CoverAskCard(ask));
            }

            foreach (AccessRequestRowDto request in _access)
            {
                builder.AddContent(29, AccessCard(request));
            }

            foreach (MembershipRequestListDto request in _pending)
            {
                builder.AddContent(30, MembershipCard(request));
            }
        }

        if (_coverFailure is not null)
        {
            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "tm-fail");
            builder.OpenElement(33, "span");
            builder.AddAttribute(34, "class", "dbad");
            builder.AddContent(35, _coverFailure);
            builder.CloseElement();
            builder.CloseElement();
        }

        if (_decisionFailure is not null)
        {
            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "tm-fail");
            builder.OpenElement(38, "span");
            builder.AddAttribute(39, "class", "dbad");
            builder.AddContent(40, _decisionFailure);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderRetry(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "class", "pctl");
        builder.AddAttribute(2, "type", "button");
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
        builder.AddContent(4, "Try again");
        builder.CloseElement();
    }

    private RenderFragment CoverAskCard(CoverAskRow ask) => builder =>
    {
        bool busy = _coverBusy.Contains(ask.Id);
        // Only one cover ask can be in its decline form at a time. Starting a decline on another
        // ask moves the form there and clears the reason.
        bool declining = _declining == ask.Id;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tm-req");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "tm-reqline");
        builder.OpenComponent<DsChip>(4);
        builder.AddComponentParameter(5, "Label", "Cover");
        builder.CloseComponent();
        builder.AddMarkupContent(6, " ");
        builder.OpenElement(7, "span");
        builder.AddAttribute(8, "class", "tm-reqname");
        builder.AddContent(9, ask.Asker);
        builder.CloseElement();
        builder.AddMarkupContent(10, " <span class=\"tm-k\">asks you to cover</span> ");
        builder.OpenElement(11, "span");
        builder.AddAttribute(12, "class", "tm-reqname");
        builder.AddContent(13, ask.Team);
        builder.CloseElement();
        builder.AddMarkupContent(14, " <span class=\"tm-gap\"></span>");
        if (!declining)
        {
            builder.OpenElement(15, "span");
            builder.AddAttribute(16, "class", "tm-reqacts");
            builder.OpenElement(17, "button");
            builder.AddAttribute(18, "type", "button");
            builder.AddAttribute(19, "class", "tm-btn");
            builder.AddAttribute(20, "data-t", "accent");
            builder.AddAttribute(21, "disabled", busy);
            builder.AddAttribute(22, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => AcceptCoverAsync(ask)));
            builder.AddContent(23, busy ? "Accepting…" : "Accept");
            builder.CloseElement();
            builder.AddMarkupContent(24, " ");
            builder.OpenElement(25, "button");
            builder.AddAttribute(26, "type", "button");
            builder.AddAttribute(27, "class", "tm-btn");
            builder.AddAttribute(28, "disabled", busy);
            builder.AddAttribute(29, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => StartDecline(ask)));
            builder.AddContent(30, "Decline");
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(31, " ");

        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "tm-reqmeta");
        builder.OpenElement(34, "span");
        builder.AddAttribute(35, "class", "tm-k");
        builder.AddContent(36, ask.Meta);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(37, " ");

        builder.OpenElement(38, "div");
        builder.AddAttribute(39, "class", "tm-reqnote");
        builder.AddContent(40, ask.Note);
        string? moving = MovingLine;
        // The moving line is appended to every ask's note with a leading space, and nothing is
        // added when there is no cover board.
        builder.AddContent(41, moving is not null ? " " + moving : "");
        builder.CloseElement();

        if (declining)
        {
            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "tm-decline");
            builder.OpenElement(44, "span");
            builder.AddAttribute(45, "class", "tm-decline-l");
            builder.AddMarkupContent(46, "<span>Reason</span>");
            builder.OpenElement(47, "span");
            builder.AddAttribute(48, "class", "tm-k");
            builder.AddContent(49, "Optional · ");
            builder.AddContent(50, ask.AskerFirst);
            builder.AddContent(51, " reads it as you write it");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(52, " ");

            builder.OpenElement(53, "textarea");
            builder.AddAttribute(54, "aria-label", "Reason for declining");
            // The textarea caps the reason at 500 characters in the browser.
            builder.AddAttribute(55, "maxlength", "500");
            builder.AddAttribute(56, "value", BindConverter.FormatValue(_declineReason));
            builder.AddAttribute(57, "oninput", EventCallback.Factory.CreateBinder(
                this, value => _declineReason = value ?? string.Empty, _declineReason));
            // This tells the renderer that oninput updates the value attribute, so the textarea is
            // not reset to a stale value while the user types.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.AddMarkupContent(58, " ");

            builder.OpenComponent<DsGrammar>(59);
            builder.AddComponentParameter(60, "Value", _declineReason);
            builder.AddComponentParameter(61, "Label", "Reason for declining");
            builder.CloseComponent();
            builder.AddMarkupContent(62, " ");

            builder.OpenElement(63, "span");
            builder.AddAttribute(64, "class", "tm-deny-acts");
            builder.OpenElement(65, "button");
            builder.AddAttribute(66, "type", "button");
            builder.AddAttribute(67, "class", "tm-btn");
            builder.AddAttribute(68, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelDecline));
            builder.AddContent(69, "Cancel");
            builder.CloseElement();
            builder.AddMarkupContent(70, " ");
            builder.OpenElement(71, "button");
            builder.AddAttribute(72, "type", "button");
            builder.AddAttribute(73, "class", "tm-btn");
            builder.AddAttribute(74, "data-t", "danger");
            builder.AddAttribute(75, "disabled", busy);
            builder.AddAttribute(76, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => DeclineCoverAsync(ask)));
            builder.AddContent(77, busy ? "Declining…" : "Decline");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    };

    private RenderFragment AccessCard(AccessRequestRowDto request) => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tm-req");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "tm-reqline");
        builder.OpenComponent<DsChip>(4);
        builder.AddComponentParameter(5, "Label", "Access");
        builder.CloseComponent();
        builder.AddMarkupContent(6, " ");
        builder.OpenElement(7, "span");
        builder.AddAttribute(8, "class", "tm-reqname");
        builder.AddContent(9, request.AskerName);
        builder.CloseElement();
        builder.AddMarkupContent(10, " <span class=\"tm-k\">asks for</span> ");
        builder.OpenElement(11, "span");
        builder.AddAttribute(12, "class", "tm-reqname");
        builder.AddContent(13, request.SubjectName);
        builder.AddContent(14, "'s ");
        // The whole-profile wording is special-cased to drop its article. Any other What text is
        // lower-cased to read inside the sentence, e.g. "Contact details" becomes "contact
        // details".
        builder.AddContent(15, request.What == "The whole profile"
            ? "whole profile"
            : request.What.ToLowerInvariant());
        builder.CloseElement();
        builder.AddMarkupContent(16, " <span class=\"tm-gap\"></span> ");
        builder.OpenElement(17, "span");
        builder.AddAttribute(18, "class", "tm-reqacts");
        builder.OpenElement(19, "button");
        builder.AddAttribute(20, "type", "button");
        builder.AddAttribute(21, "class", "tm-btn");
        builder.AddAttribute(22, "data-t", "accent");
        builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(
            this, () => Navigation.NavigateTo(AccessRoute(request.Id))));
        builder.AddContent(24, "Open");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(25, " ");

        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", "tm-reqmeta");
        builder.OpenElement(28, "span");
        builder.AddAttribute(29, "class", "tm-k");
        builder.AddContent(30, request.SubjectKind);
        builder.AddContent(31, " · ");
        builder.AddContent(32, AccessRequestRules.Label(request.Days));
        builder.AddContent(33, " · sent ");
        builder.AddContent(34, NzStamp.ToStamp(NzClock.ToNz(request.SentAt), "d MMM yyyy"));
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    };

    private RenderFragment MembershipCard(MembershipRequestListDto request) => builder =>
    {
        bool busy = _busy.Contains(request.Id);
        bool pending = request.Status == RequestStatus.Pending;
        bool denying = _denying == request.Id;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tm-req");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "tm-reqline");
        builder.OpenComponent<DsChip>(4);
        builder.AddComponentParameter(5, "Label", ActionWord(request.Action));
        builder.CloseComponent();
        builder.AddMarkupContent(6, " ");
        builder.OpenElement(7, "span");
        builder.AddAttribute(8, "class", "tm-reqname");
        builder.AddContent(9, request.TargetUserName);
        builder.CloseElement();
        builder.AddMarkupContent(10, " ");
        builder.OpenElement(11, "span");
        builder.AddAttribute(12, "class", "tm-k");
        builder.AddContent(13, request.Action == RequestAction.Add ? "to" : "from");
        builder.CloseElement();
        builder.AddMarkupContent(14, " ");
        builder.OpenElement(15, "span");
        builder.AddAttribute(16, "class", "tm-reqname");
        builder.AddContent(17, request.TeamName);
        builder.CloseElement();
        builder.AddMarkupContent(18, " <span class=\"tm-gap\"></span>");
        // Action buttons show only for a Pending request that is not in its decline form. A
        // decided request shows its status chip instead, and a request in its decline form shows
        // neither.
        if (pending && !denying)
        {
            builder.OpenElement(19, "span");
            builder.AddAttribute(20, "class", "tm-reqacts");
            builder.OpenElement(21, "button");
            builder.AddAttribute(22, "type", "button");
            builder.AddAttribute(23, "class", "tm-btn");
            builder.AddAttribute(24, "data-t", "accent");
            // While the kept load is refreshing, Approve and Decline are disabled as well as while
            // this request is busy, so a decision cannot start against a list that is being
            // replaced.
            builder.AddAttribute(25, "disabled", busy || Kept.Updating);
            builder.AddAttribute(26, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => ApproveAsync(request)));
            builder.AddContent(27, busy ? "Approving…" : "Approve");
            builder.CloseElement();
            builder.AddMarkupContent(28, " ");
            builder.OpenElement(29, "button");
            builder.AddAttribute(30, "type", "button");
            builder.AddAttribute(31, "class", "tm-btn");
            builder.AddAttribute(32, "disabled", busy || Kept.Updating);
            builder.AddAttribute(33, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => StartDeny(request)));
            builder.AddContent(34, "Decline");
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (!pending)
        {
            builder.OpenComponent<DsChip>(35);
            builder.AddComponentParameter(36, "Label", request.Status.ToString());
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.AddMarkupContent(37, " ");

        builder.OpenElement(38, "div");
        builder.AddAttribute(39, "class", "tm-reqmeta");
        builder.OpenElement(40, "span");
        builder.AddAttribute(41, "class", "tm-k");
        builder.AddContent(42, "Requested by ");
        builder.AddContent(43, request.RequestedByName);
        builder.AddContent(44, " · ");
        builder.AddContent(45, NzStamp.ToStamp(NzClock.ToNz(request.RequestedAt), "d MMM yyyy"));
        builder.CloseElement();
        builder.CloseElement();

        if (request.HasWarning)
        {
            builder.OpenElement(46, "div");
            builder.AddAttribute(47, "class", "tm-reqwarn");
            builder.OpenComponent<DsChip>(48);
            builder.AddComponentParameter(49, "Label", "Check");
            builder.AddComponentParameter(50, "Tone", "warn");
            builder.CloseComponent();
            builder.OpenElement(51, "span");
            builder.AddContent(52, request.WarningMessage);
            builder.CloseElement();
            builder.CloseElement();
        }

        if (denying)
        {
            builder.OpenElement(53, "div");
            builder.AddAttribute(54, "class", "tm-deny");
            builder.OpenElement(55, "input");
            builder.AddAttribute(56, "type", "text");
            builder.AddAttribute(57, "placeholder",
                "Say why — the person who asked reads this exactly as you write it");
            builder.AddAttribute(58, "aria-label", "Reason for declining");
            builder.AddAttribute(59, "value", BindConverter.FormatValue(_denyReason));
            builder.AddAttribute(60, "oninput", EventCallback.Factory.CreateBinder(
                this, value => _denyReason = value ?? string.Empty, _denyReason));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.AddMarkupContent(61, " ");

            builder.OpenElement(62, "div");
            builder.AddAttribute(63, "class", "tm-deny-acts");
            if (_denyNote is not null)
            {
                builder.OpenElement(64, "span");
                builder.AddAttribute(65, "class", "dbad");
                builder.AddContent(66, _denyNote);
                builder.CloseElement();
            }
            builder.OpenElement(67, "button");
            builder.AddAttribute(68, "type", "button");
            builder.AddAttribute(69, "class", "tm-btn");
            builder.AddAttribute(70, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelDeny));
            builder.AddContent(71, "Keep it");
            builder.CloseElement();
            builder.AddMarkupContent(72, " ");
            builder.OpenElement(73, "button");
            builder.AddAttribute(74, "type", "button");
            builder.AddAttribute(75, "class", "tm-btn");
            builder.AddAttribute(76, "data-t", "danger");
            builder.AddAttribute(77, "disabled", busy || Kept.Updating);
            builder.AddAttribute(78, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => ConfirmDenyAsync(request)));
            builder.AddContent(79, busy ? "Declining…" : "Decline request");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    };

    private void RenderMine(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tm-ac");
        builder.AddMarkupContent(2,
            "<div class=\"tm-ah\"><span class=\"tm-at\">Your requests</span> " +
            "<span class=\"tm-gap\"></span> " +
            "<span class=\"tm-ahint\">Sent by you, or for you</span></div>");
        // While the load is in flight this pane shows a skeleton. After a failure it shows
        // nothing, because the waiting pane already carries the error and the retry button.
        if (_mine is null)
        {
            if (_failure is null)
            {
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "tm-req");
                builder.OpenComponent<DsStateLoading>(5);
                builder.AddComponentParameter(6, "Lines", 2);
                builder.AddComponentParameter(7, "Label", "Loading your requests");
                builder.CloseComponent();
                builder.CloseElement();
            }
        }
        else if (_mine.Count == 0 && CoverMine.Count == 0)
        {
            builder.AddMarkupContent(8, "<div class=\"tm-empty\">You have not sent any requests.</div>");
        }
        else
        {
            foreach (CoverMineRow row in CoverMine)
            {
                builder.AddContent(9, CoverMineCard(row));
            }

            foreach (MembershipRequestListDto request in _mine)
            {
                builder.AddContent(10, MineCard(request));
            }
        }
        builder.CloseElement();
    }

    private RenderFragment CoverMineCard(CoverMineRow row) => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tm-arow-mine");

        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "class", "tm-stack");
        builder.OpenElement(4, "span");
        builder.AddAttribute(5, "class", "tm-v");
        builder.AddContent(6, row.Title);
        builder.CloseElement();
        builder.AddMarkupContent(7, " ");
        builder.OpenElement(8, "span");
        builder.AddAttribute(9, "class", "tm-k");
        builder.AddContent(10, row.Meta);
        builder.CloseElement();
        // Said is shown only when it has text, with SaidBy in front of it.
        if (row.Said is { Length: > 0 } said)
        {
            builder.OpenElement(11, "span");
            builder.AddAttribute(12, "class", "tm-said");
            builder.AddContent(13, row.SaidBy);
            builder.AddContent(14, ": ");
            builder.AddContent(15, said);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(16, " ");

        builder.OpenElement(17, "span");
        builder.AddAttribute(18, "class", "tm-k");
        builder.AddContent(19, row.With);
        builder.CloseElement();
        builder.AddMarkupContent(20, " ");

        builder.OpenComponent<DsChip>(21);
        builder.AddComponentParameter(22, "Label", row.Status);
        builder.AddComponentParameter(23, "Tone", ChipTone(row.Tone));
        builder.AddComponentParameter(24, "style", "justify-self:start");
        builder.CloseComponent();
        builder.AddMarkupContent(25, " ");

        builder.OpenElement(26, "span");
        builder.AddAttribute(27, "style", "justify-self:end");
        // End early is offered only when the row says the cover can end. The confirmation belongs
        // to the page, through OnEndCover.
        if (row.CanEnd)
        {
            builder.OpenElement(28, "button");
            builder.AddAttribute(29, "type", "button");
            builder.AddAttribute(30, "class", "tm-btn");
            builder.AddAttribute(31, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => EndCoverAsync(row.Id)));
            builder.AddContent(32, "End early");
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
    };

    private RenderFragment MineCard(MembershipRequestListDto request) => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tm-arow-mine");

        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "class", "tm-stack");
        builder.OpenElement(4, "span");
        builder.AddAttribute(5, "class", "tm-v");
        builder.AddContent(6, ActionWord(request.Action));
        builder.AddContent(7, " ");
        builder.AddContent(8, request.TargetUserName);
        builder.AddContent(9, " ");
        builder.AddContent(10, request.Action == RequestAction.Add ? "to" : "from");
        builder.AddContent(11, " ");
        builder.AddContent(12, request.TeamName);
        builder.CloseElement();
        builder.AddMarkupContent(13, " ");
        builder.OpenElement(14, "span");
        builder.AddAttribute(15, "class", "tm-k");
        builder.AddContent(16, "Sent ");
        builder.AddContent(17, NzStamp.ToStamp(NzClock.ToNz(request.RequestedAt), "d MMM yyyy"));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(18, " ");

        builder.OpenElement(19, "span");
        builder.AddAttribute(20, "class", "tm-k");
        builder.AddContent(21, "With ");
        // An empty or missing routed name falls back to the team's leader.
        builder.AddContent(22, request.RoutedToName is { Length: > 0 } routed ? routed : "the team's leader");
        builder.CloseElement();
        builder.AddMarkupContent(23, " ");

        builder.OpenComponent<DsChip>(24);
        builder.AddComponentParameter(25, "Label", request.Status.ToString());
        builder.AddComponentParameter(26, "style", "justify-self:start");
        builder.CloseComponent();
        builder.AddMarkupContent(27, " <span></span>");

        builder.CloseElement();
    };

    /// <summary>
    /// Board tones are mapped onto the chip's tones: accent shows as info, and any tone not listed
    /// shows as neutral.
    /// </summary>
    private static string ChipTone(string tone) => tone switch
    {
        "warn" => "warn",
        "accent" => "info",
        "info" => "info",
        "muted" => "muted",
        _ => "neutral"
    };

    /// <summary>
    /// The tracker keeps the window open only while a decline has unsaved text. A cover decline
    /// counts when its reason is not blank. A membership decline counts when its reason or its note
    /// is not blank. Otherwise the callback returns null and nothing is held.
    /// </summary>
    protected override void OnInitialized()
    {
        // Holds the window open while a reason for declining is being written.
        _tracked = Editors.Track(() =>
            _declining is not null &&
            !string.IsNullOrWhiteSpace(_declineReason)
                ? "Decline a cover"
                : _denying is not null &&
                  (!string.IsNullOrWhiteSpace(_denyReason) ||
                   !string.IsNullOrWhiteSpace(_denyNote))
                    ? "Decline a request to join"
                    : null, Lifetime?.Closed ?? default);
    }

    private async Task RefreshForPillAsync()
    {
        await LoadAsync();
        // The freshness tracker may call this outside the component's dispatcher, so the re-render
        // is marshalled through InvokeAsync.
        await InvokeAsync(StateHasChanged);
    }

    protected override async Task OnParametersSetAsync()
    {
        // ??= registers with the freshness tracker once, on the first parameter set, even though
        // this method runs on every parameter change.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        // A reload happens only when the page bumps Version. _loadedVersion starts at -1, so the
        // first parameter set always loads, and later renders with the same Version do nothing.
        if (_loadedVersion == Version)
        {
            return;
        }

        _loadedVersion = Version;
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        _failure = null;
        // Three queues, one page showing them, and the load is one thing,
        // so the three reads live in one bracket against one key.
        try
        {
            // The three reads run one after another inside a single kept load under the key
            // "teams.requests". The callback runs only when every read succeeds, and the access
            // read never throws because AccessWaitingAsync turns its own failure into an empty
            // list.
            await Kept.RunAsync("teams.requests", async () => new RequestsRead(
                   await Api.GetPendingApprovalsAsync(),
                   await Api.GetMyRequestsAsync(),
                   await AccessWaitingAsync()),
                   read =>
                   {
                       // Only a successful load earns the fresh stamp.
                       _freshnessSource?.Loaded();
                       // Both membership lists are sorted newest first by RequestedAt here, so the
                       // cards and the export keep that order whatever order the API returns.
                       _pending = read.Pending
                           .OrderByDescending(r => r.RequestedAt).ToList();
                       _mine = read.Mine
                           .OrderByDescending(r => r.RequestedAt).ToList();
                       _access = read.Access;
                       // The count is reported from inside the success callback so the page sees
                       // the new total as soon as fresh data lands, not only after the next
                       // render.
                       return ReportCountAsync();
                   }, StateHasChanged);
        }
        catch (Exception ex)
        {
            // The Access cards already in hand stay where they were.
            _pending = null;
            _mine = null;
            _failure = ex.ToUserMessage();
        }
    }

    /// <summary>Access asks waiting on the viewer, newest first. Swallows its
    /// own failure to empty rather than taking the whole load down over a
    /// supporting queue.</summary>
    private async Task<List<AccessRequestRowDto>> AccessWaitingAsync()
    {
        try
        {
            return (await Api.GetAccessRequestQueueAsync()).Waiting
                .OrderByDescending(r => r.SentAt).ToList();
        }
        catch (Exception)
        {
            return [];
        }
    }

    /// <summary>
    /// Any action other than Add reads as Remove, here and in the export.
    /// </summary>
    private static string ActionWord(RequestAction action) => action == RequestAction.Add
        ? "Add"
        : "Remove";

    /// <summary>Tells the page how many requests are waiting on the viewer —
    /// pending membership requests, cover asks and Access requests — only when
    /// the number changes.</summary>
    private async Task ReportCountAsync()
    {
        // Only membership rows still marked Pending count toward the waiting total; decided rows
        // that are still listed do not. Cover asks and access requests count one each, so 2
        // pending, 1 approved, 1 ask and 3 access requests report 6.
        int waiting = (_pending ?? [])
            .Count(r => r.Status == RequestStatus.Pending) + CoverAsks.Count +
            _access.Count;

        // _lastCount starts at -1, so the first report always goes out, even when the total is 0.
        // After that the callback fires only when the number moves.
        if (waiting == _lastCount)
        {
            return;
        }

        _lastCount = waiting;
        await CountChanged.InvokeAsync(waiting);
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // CoverAsks is derived from the Covers parameter, which the page can replace without this
        // pane reloading. Reporting after each render keeps the count right when only the cover
        // board changed. It is skipped until the first membership load has finished.
        if (_pending is not null)
        {
            await ReportCountAsync();
        }
    }

    private async Task AcceptCoverAsync(CoverAskRow ask)
    {
        // HashSet.Add returns false when the id is already in flight, so a second click on Accept
        // or Decline for the same ask is ignored until the first call finishes.
        if (!_coverBusy.Add(ask.Id))
        {
            return;
        }

        _coverFailure = null;
        try
        {
            LeaveCoverBoardDto board = await Api.AcceptLeaveCoverAsync(ask.Id);
            await CoversChanged.InvokeAsync(board);
        }
        catch (Exception ex)
        {
            _coverFailure = ex.ToUserMessage();
        }
        finally
        {
            // Removing the id in finally frees the ask's buttons again whether the call succeeded
            // or threw.
            _coverBusy.Remove(ask.Id);
        }
    }

    private string _declineReason = string.Empty;
    private string? _coverFailure;
    private readonly HashSet<int> _coverBusy = [];

    private void StartDecline(CoverAskRow ask)
    {
        _declining = ask.Id;
        _declineReason = string.Empty;
        _coverFailure = null;
    }

    private void CancelDecline()
    {
        _declining = null;
        _declineReason = string.Empty;
    }

    private async Task DeclineCoverAsync(CoverAskRow ask)
    {
        if (!_coverBusy.Add(ask.Id))
        {
            return;
        }

        _coverFailure = null;
        try
        {
            // A reason that is empty or only whitespace is sent as null, because a cover decline
            // reason is optional. Otherwise the trimmed text is sent.
            LeaveCoverBoardDto board = await Api.DeclineLeaveCoverAsync(
                ask.Id, _declineReason.Trim().Length > 0
                    ? _declineReason.Trim() : null);
            // The decline form is closed and its reason cleared only after the server accepts the
            // decline. On failure the typed reason stays so the user can try again.
            CancelDecline();
            // The server returns the whole updated cover board, and the page owns it. Passing it
            // up refreshes both CoverAsks and CoverMine without a reload here.
            await CoversChanged.InvokeAsync(board);
        }
        catch (Exception ex)
        {
            _coverFailure = ex.ToUserMessage();
        }
        finally
        {
            _coverBusy.Remove(ask.Id);
        }
    }

    /// <summary>Ends a cover early through the page hosting the
    /// confirmation.</summary>
    private async Task EndCoverAsync(int id)
        => await OnEndCover.InvokeAsync(id);

    public CsvExport BuildExport()
    {
        List<IReadOnlyList<string>> rows = [];

        // Membership rows are written first, then cover rows, each under its queue name. Access
        // requests are never exported.
        foreach (MembershipRequestListDto r in _pending ?? [])
        {
            rows.Add([
                "Waiting on you",
                $"{ActionWord(r.Action)} {r.TargetUserName} {(r.Action == RequestAction.Add ? "to" : "from")} {r.TeamName}",
                r.Status.ToString(),
                r.RequestedByName ?? string.Empty,
                NzClock.ToNz(r.RequestedAt).ToString("d MMM yyyy"),
                r.RoutedToName is { Length: > 0 } to ? to : "The team's leader",
                r.HasWarning ? r.WarningMessage ?? string.Empty : string.Empty
            ]);
        }

        foreach (MembershipRequestListDto r in _mine ?? [])
        {
            rows.Add([
                "Your requests",
                $"{ActionWord(r.Action)} {r.TargetUserName} {(r.Action == RequestAction.Add ? "to" : "from")} {r.TeamName}",
                r.Status.ToString(),
                r.RequestedByName ?? string.Empty,
                NzClock.ToNz(r.RequestedAt).ToString("d MMM yyyy"),
                r.RoutedToName is { Length: > 0 } routed ? routed : "The team's leader",
                r.HasWarning ? r.WarningMessage ?? string.Empty : string.Empty
            ]);
        }

        foreach (CoverAskRow ask in CoverAsks)
        {
            rows.Add([
                "Waiting on you",
                $"Cover {ask.Team} for {ask.Asker}",
                "Asked",
                ask.Asker,
                ask.Meta,
                "You",
                string.Empty
            ]);
        }

        foreach (CoverMineRow mine in CoverMine)
        {
            rows.Add([
                "Your requests",
                mine.Title,
                mine.Status,
                string.Empty,
                mine.Meta,
                mine.With,
                mine.Said ?? string.Empty
            ]);
        }

        // The subject's waiting figure counts Pending membership rows and cover asks, but not
        // access requests. It can be lower than the number sent to CountChanged.
        int waitingOnYou = (_pending ?? [])
                .Count(r => r.Status == RequestStatus.Pending) + CoverAsks.Count;

        // For example, 5 rows with 2 still pending gives "5 requests · grouped by queue · 2 still
        // waiting on you".
        string subject = $"{rows.Count} requests · grouped by queue · {waitingOnYou} still waiting on you";

        return new CsvExport(
            "Team requests",
            subject,
            ["Queue", "Request", "Status", "Requested by", "Requested", "With", "Note"],
            rows);
    }

    /// <summary>
    /// Membership request ids are Guids and cover ask ids are ints, so each kind tracks its
    /// in-flight calls in its own set.
    /// </summary>
    private readonly HashSet<Guid> _busy = [];
    private string _denyReason = string.Empty;
    private int _loadedVersion = -1;

    private async Task ApproveAsync(MembershipRequestListDto request)
    {
        if (!_busy.Add(request.Id))
        {
            return;
        }

        _decisionFailure = null;
        try
        {
            await Api.ApproveMembershipRequestAsync(request.Id, null);
            // Approving reloads all three queues from the server instead of editing _pending
            // locally, so status, count and export follow what the server now holds.
            await LoadAsync();
        }
        catch (Exception ex)
        {
            // A decision failure shows under the lists and leaves the loaded requests in place; a
            // load failure uses _failure instead.
            _decisionFailure = ex.ToUserMessage();
        }
        finally
        {
            _busy.Remove(request.Id);
        }
    }

    private void StartDeny(MembershipRequestListDto request)
    {
        _denying = request.Id;
        _denyReason = string.Empty;
        _denyNote = null;
    }

    private void CancelDeny()
    {
        _denying = null;
        _denyReason = string.Empty;
        _denyNote = null;
    }

    private async Task ConfirmDenyAsync(MembershipRequestListDto request)
    {
        // A membership decline needs a reason, unlike a cover decline. Whitespace alone counts as
        // empty and shows the note without calling the server.
        string reason = _denyReason.Trim();
        if (reason.Length == 0)
        {
            _denyNote = "A reason is required.";
            return;
        }

        // The reason check comes before the busy guard, so an empty reason never marks the request
        // busy.
        if (!_busy.Add(request.Id))
        {
            return;
        }

        _decisionFailure = null;
        try
        {
            await Api.DenyMembershipRequestAsync(request.Id, reason);
            // The form is cleared before reloading, so the reloaded card renders without the
            // decline form.
            CancelDeny();
            await LoadAsync();
        }
        catch (Exception ex)
        {
            _decisionFailure = ex.ToUserMessage();
        }
        finally
        {
            _busy.Remove(request.Id);
        }
    }

    [Inject] private EditorRegistry Editors { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;

    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    [Inject] private IServiceProvider Provider { get; set; } = default!;
    /// <summary>
    /// KeptLoad is created on first use from the injected provider, so it exists only once a load
    /// or render needs it.
    /// </summary>
    private KeptLoad Kept => _kept ??= KeptLoad.For(Provider);
    private KeptLoad? _kept;

    private List<MembershipRequestListDto>? _pending;
    private List<MembershipRequestListDto>? _mine;
    private string? _failure;
    private string? _decisionFailure;
    private IDisposable? _tracked;
    /// <summary>
    /// Starting at -1 makes sure the first report always fires, since no real count is negative.
    /// </summary>
    private int _lastCount = -1;
    private int? _declining;
    private Guid? _denying;
    private string? _denyNote;

    /// <summary>
    /// This record carries the three reads together so the success callback assigns them in one
    /// step.
    /// </summary>
    private sealed record RequestsRead(
        List<MembershipRequestListDto> Pending,
        List<MembershipRequestListDto> Mine,
        List<AccessRequestRowDto> Access);
}
