/*
 * Renders the invitee's side of one meeting as two cards built by hand in BuildRenderTree. The
 * first card lists the details. The second, "Your part", holds up to three line groups: Coming,
 * Your items and Afterwards. Each group's content comes from its own Render method, passed as a
 * RenderFragment. Mine, MyProposals and MayApologise are recomputed from the Meeting parameter on
 * every read. The fields _apologising, _busy, _note and _problem carry the apology form's state
 * between renders. ApologiesAsync is the only call that writes anything; afterwards it raises
 * OnChanged so the page can reload the meeting and pass it back in.
 */
using Raldalio.Application;
using Raldalio.Application.DTOs.Meetings;
using Raldalio.Client;
using Raldalio.Client.Meetings;
using Raldalio.Core.Enums;
using Raldalio.Core.Meetings;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Meetings;

/// <summary>
/// What a person you are <b>invited to</b> sees in "My meetings".
///
/// The host has a studio. This is the other side of the same paper. Nothing
/// here forgets a name or writes a decision; it only answers "can I say I am
/// not coming", and shows what is theirs to do.
/// </summary>
public class MeetingInviteePane : ComponentBase
{
    /// <summary>The meeting, read-only.</summary>
    [Parameter, EditorRequired] public MeetingDetailDto Meeting { get; set; } = null!;

    /// <summary>Anything here changed; the page asks the data for the meeting again.</summary>
    [Parameter] public EventCallback OnChanged { get; set; }

    /// <summary>Open one of the tabs above, so a tick takes you to the agenda.</summary>
    [Parameter] public EventCallback<string> OnTab { get; set; }

    /// <summary>The user-id on the person's sign-in, forwarded from the page. See <c>MeetingsPane.Me</c>.</summary>
    [Parameter] public int Me { get; set; }

    /// <summary>
    /// Used in every "is this mine" filter. Me is an int, so it is 0 when the page does not set it;
    /// Mine checks for 0 explicitly, so in that case it matches no agenda items.
    /// </summary>
    private int _me => Me;

    /// <summary>
    /// Not called directly; it is handed to MeetingsProperApi inside ApologiesAsync.
    /// </summary>
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    // ---- when they may bow out ---------------------------------------------

    /// <summary>
    /// Apologisable while the meeting is still Organising and we are before the
    /// start of it. Once it has started the apology would be read out, and the
    /// decisions taken "in the presence of" will not include the person they
    /// would have been "present"; once it is over there is no one to tell.
    /// </summary>
    private bool MayApologise =>
        Meeting.Status == MeetingStatus.Organising && DateTime.Now < Meeting.StartsAt;

    // ---- what is theirs ----------------------------------------------------

    /// <summary>Their agenda points, in order.</summary>
    private List<MeetingItemDto> Mine =>
        Meeting.Items.Where(i => i.OwnerUserId is { } u && u == _me && _me != 0)
            .OrderBy(i => i.Ordinal).ToList();

    /// <summary>
    /// Their proposed agenda points that have not been decided — still theirs
    /// to chase, since the decision of one that is on the agenda sits with the
    /// host.
    /// </summary>
    private List<MeetingProposalDto> MyProposals =>
        Meeting.Proposals.Where(p => p.UserId == _me && p.State != MeetingProposalState.Decided).ToList();

    // ---- apologies ---------------------------------------------------------

    private bool _apologising;
    /// <summary>
    /// True only while ApologiesAsync awaits the API. Both the "Take them back" link and the Send
    /// button read it to disable themselves.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Holds the apology input's text, updated on every keystroke. Cancel leaves it in place, so
    /// reopening the form shows the earlier text. It is cleared only after a successful send.
    /// </summary>
    private string? _note;
    /// <summary>
    /// Message from the last failed call, shown as an inline error at the top of "Your part"; null
    /// means no error is shown.
    /// </summary>
    private string? _problem;

    /// <summary>
    /// A send value of true sends apologies and false takes them back. The pane never edits Meeting
    /// itself; the new state only appears once the page supplies a reloaded Meeting after
    /// OnChanged.
    /// </summary>
    private async Task ApologiesAsync(bool send)
    {
        // Setting these before the first await means the re-render during the call shows the
        // controls as busy and hides any old error.
        _busy = true; _problem = null;
        try
        {
            // The note is trimmed, and a blank or whitespace-only note is sent as null. For
            // example, "  On leave  " is sent as "On leave", and "   " is sent as no note.
            await MeetingsProperApi.SetMeetingApologiesAsync(
                Api, Meeting.Id, send, string.IsNullOrWhiteSpace(_note) ? null : _note!.Trim());
            // The form is closed and the note cleared only on success. A failure keeps both, so
            // the user can retry without retyping.
            _apologising = false; _note = null;
            // Raised after the state reset, so the parent's refetch renders against a closed form.
            // Until the new Meeting arrives, RenderComing still shows whatever the old MyApologies
            // said.
            await OnChanged.InvokeAsync();
        }
        catch (Exception ex) { _problem = ex.ToUserMessage(); }
        finally { _busy = false; }
    }

    // ---- the page ----------------------------------------------------------

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals tied to their place in the code, not a running
        // counter. Blazor's diff matches frames by them, so conditional rows keep their own
        // numbers and do not shift the rest.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ds-page mt-over");

        // The details card.
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "ds-card");
        builder.OpenComponent<DsPaneHead>(4);
        builder.AddComponentParameter(5, "Title", "Details");
        // The subtitle joins the meeting's type word and the host's name with " · hosted by ".
        builder.AddComponentParameter(6, "Line", MeetingProperRules.TypeWord(Meeting.Type) + " · hosted by " + Meeting.HostName);
        builder.CloseComponent();
        // A whitespace-only text node between elements; it affects spacing only.
        builder.AddMarkupContent(7, "\r\n        ");
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "mt-over-scroll");
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "mt-over-body");
        builder.OpenElement(12, "dl");
        builder.AddAttribute(13, "class", "mt-kv");

        builder.AddMarkupContent(14, "<dt>When</dt>");
        builder.OpenElement(15, "dd");
        builder.AddContent(16, MeetingsCentreRules.When(Meeting.StartsAt, Meeting.EndsAt));
        builder.CloseElement();

        // The Repeats row appears only when RepeatWords is not null.
        if (Meeting.RepeatWords is { } repeats)
        {
            builder.AddMarkupContent(17, "<dt>Repeats</dt>");
            builder.OpenElement(18, "dd");
            builder.AddContent(19, repeats);
            builder.CloseElement();
        }

        builder.AddMarkupContent(20, "<dt>Where</dt>");
        builder.OpenElement(21, "dd");
        // A null Place is shown as "Not said".
        builder.AddContent(22, Meeting.Place ?? "Not said");
        var address = Meeting.PlaceAddress;
        // The address is appended only when it exists and differs from the place text. "Hall" with
        // "1 Road" gives "Hall · 1 Road", while "Hall" with "Hall" stays "Hall". An empty string
        // is still emitted, so the frame at 23 is always present.
        builder.AddContent(23, address != null && address != Meeting.Place ? " · " + address : "");
        builder.CloseElement();
        builder.AddMarkupContent(24, "\r\n                    ");

        builder.AddMarkupContent(25, "<dt>Host</dt>");
        builder.OpenElement(26, "dd");
        builder.AddContent(27, Meeting.HostName);
        // With two runners named A and B, the text reads " · co-hosts: A, B". With no runners
        // nothing is added.
        builder.AddContent(28, Meeting.Runners.Count > 0
            ? " · co-hosts: " + string.Join(", ", Meeting.Runners.Select(r => r.Name))
            : "");
        builder.CloseElement();

        if (Meeting.MinutesOn)
        {
            builder.AddMarkupContent(29, "<dt>Minutes</dt>");
            builder.OpenElement(30, "dd");
            builder.AddContent(31, "Taken by ");
            builder.AddContent(32, Meeting.MinuteTakerName);
            // The sent date uses the "ddd d MMM" pattern (abbreviated weekday, day, abbreviated
            // month) in the current culture, and only once MinutesSentAt has a value.
            builder.AddContent(33, Meeting.MinutesSentAt is { } sent ? $" · sent {sent:ddd d MMM}" : "");
            builder.CloseElement();
        }

        if (Meeting.ProposalsOn)
        {
            builder.AddMarkupContent(34, "<dt>Proposals</dt>");
            builder.OpenElement(35, "dd");
            builder.AddContent(36, MeetingsCentreRules.ProposalsCloseWords(Meeting));
            // A " · closed" suffix is added when MayPropose is false, after the helper's wording
            // about when proposals close.
            builder.AddContent(37, Meeting.MayPropose ? "" : " · closed");
            builder.CloseElement();
        }

        // These four closes match, in reverse, the dl, body, scroll and card elements opened
        // above.
        builder.CloseElement(); // dl
        builder.CloseElement(); // body
        builder.CloseElement(); // scroll
        builder.CloseElement(); // card
        builder.AddMarkupContent(38, "\r\n    ");

        // Their part.
        builder.OpenElement(39, "div");
        builder.AddAttribute(40, "class", "ds-card");
        builder.OpenComponent<DsPaneHead>(41);
        builder.AddComponentParameter(42, "Title", "Your part");
        // Today's date is passed in rather than read by the helper. MayApologise, by contrast,
        // compares against DateTime.Now, which includes the time of day.
        builder.AddComponentParameter(43, "Line", MeetingsCentreRules.Until(Meeting, DateTime.Today));
        builder.CloseComponent();
        builder.AddMarkupContent(44, "\r\n        ");
        builder.OpenElement(45, "div");
        builder.AddAttribute(46, "class", "sr-list");

        // Placed first in the list, so an error from either sending or taking back apologies
        // appears above the Coming line.
        if (_problem is { } problem)
        {
            builder.OpenComponent<DsStateInlineError>(47);
            builder.AddComponentParameter(48, "Title", "That did not work");
            builder.AddComponentParameter(49, "Message", problem);
            builder.CloseComponent();
        }

        // The Coming group is always shown; RenderComing picks which of its three states to draw.
        builder.OpenComponent<DsLineGroup>(50);
        builder.AddComponentParameter(51, "Label", "Coming");
        builder.AddAttribute(52, "ChildContent", (RenderFragment)RenderComing);
        builder.CloseComponent();

        // Both lists are rebuilt here and again inside RenderItems. The group is skipped entirely
        // when the person owns no agenda points and has no undecided proposals.
        if (Mine.Count > 0 || MyProposals.Count > 0)
        {
            builder.OpenComponent<DsLineGroup>(53);
            builder.AddComponentParameter(54, "Label", "Your items");
            builder.AddAttribute(55, "ChildContent", (RenderFragment)RenderItems);
            builder.CloseComponent();
        }

        // Shown when minute-taking is on, or when minutes were already sent even if it has since
        // been turned off.
        if (Meeting.MinutesOn || Meeting.MinutesSentAt.HasValue)
        {
            builder.OpenComponent<DsLineGroup>(56);
            builder.AddComponentParameter(57, "Label", "Afterwards");
            builder.AddAttribute(58, "ChildContent", (RenderFragment)RenderAfterwards);
            builder.CloseComponent();
        }

        builder.CloseElement(); // list
        builder.CloseElement(); // card
        builder.CloseElement(); // page
    }

    /// <summary>Coming or not: the apology already sent, the form to send one, or the invitation.</summary>
    private void RenderComing(RenderTreeBuilder builder)
    {
        // The states are checked in priority order: an apology on record wins, then the open form,
        // then the plain invitation. Each branch returns, so only one is drawn.
        if (Meeting.MyApologies is { } apology)
        {
            builder.OpenComponent<DsLine>(0);
            builder.AddComponentParameter(1, "Name", "You sent apologies");
            // Shows the note the person wrote, or, without one, the day the apology was sent.
            builder.AddComponentParameter(2, "Meta", apology.Note ?? $"On {apology.At:ddd d MMM}");
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(acts =>
            {
                acts.OpenElement(4, "span");
                acts.AddAttribute(5, "class", "sr-acts");
                RenderChip(acts, 6, "Not coming", "muted");
                // Once MayApologise turns false, the apology can no longer be withdrawn; only the
                // "Not coming" chip remains.
                if (MayApologise)
                {
                    acts.OpenElement(7, "button");
                    acts.AddAttribute(8, "type", "button");
                    acts.AddAttribute(9, "class", "ds-lnk");
                    acts.AddAttribute(10, "disabled", _busy);
                    // Passes false to ApologiesAsync, which asks the API to withdraw the apology.
                    acts.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ApologiesAsync(false)));
                    acts.AddContent(12, "Take them back");
                    acts.CloseElement();
                }
                acts.CloseElement();
            }));
            builder.CloseComponent();
            return;
        }

        // Set by the "Send apologies" link on the invitation line and cleared by Cancel or by a
        // successful send.
        if (_apologising)
        {
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "mt-apology");
            builder.OpenElement(22, "label");
            builder.AddAttribute(23, "class", "dfield");
            builder.AddMarkupContent(24, "<span class=\"dlab\"><span>A line for the host</span><span>Optional</span></span>\r\n                            ");
            builder.OpenElement(25, "input");
            // The 400-character limit is a browser attribute only; ApologiesAsync does not check
            // the note's length.
            builder.AddAttribute(26, "maxlength", "400");
            builder.AddAttribute(27, "autocomplete", "off");
            builder.AddAttribute(28, "placeholder", "e.g. On leave that week");
            builder.AddAttribute(29, "value", _note);
            // Each input event updates _note and, through the EventCallback, triggers a re-render.
            // The value attribute then writes the same text back.
            builder.AddAttribute(30, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => { _note = e.Value?.ToString(); }));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(31, "\r\n                        ");
            builder.OpenElement(32, "span");
            builder.AddAttribute(33, "class", "mt-apology-acts");
            builder.OpenComponent<DsButtonControl>(34);
            builder.AddComponentParameter(35, "Label", "Cancel");
            // Cancel only hides the form; _note and _problem are left as they are.
            builder.AddComponentParameter(36, "OnClick", EventCallback.Factory.Create(this, () => { _apologising = false; }));
            builder.CloseComponent();
            builder.AddMarkupContent(37, "\r\n                            ");
            builder.OpenComponent<DsButtonPrimary>(38);
            builder.AddComponentParameter(39, "Label", "Send apologies");
            builder.AddComponentParameter(40, "Busy", _busy);
            builder.AddComponentParameter(41, "Disabled", _busy);
            // Button is disabled by _busy, so a second click cannot start another call while one
            // is in flight.
            builder.AddComponentParameter(42, "OnClick", EventCallback.Factory.Create(this, () => ApologiesAsync(true)));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            return;
        }

        builder.OpenComponent<DsLine>(50);
        builder.AddComponentParameter(51, "Name", "You are invited");
        // The hint depends on MayApologise. Past the start time, or once the status leaves
        // Organising, the wording changes to explain why no action is offered.
        builder.AddComponentParameter(52, "Meta", MayApologise
            ? "If you cannot come, send your apologies; they are read out at the start."
            : "The meeting has started, or its day has passed.");
        builder.AddAttribute(53, "ChildContent", (RenderFragment)(acts =>
        {
            // Returning early renders an empty actions area, so the line shows only its name and
            // meta.
            if (!MayApologise) return;
            acts.OpenElement(54, "span");
            acts.AddAttribute(55, "class", "sr-acts");
            acts.OpenElement(56, "button");
            acts.AddAttribute(57, "type", "button");
            acts.AddAttribute(58, "class", "ds-lnk");
            acts.AddAttribute(59, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _apologising = true; }));
            acts.AddContent(60, "Send apologies");
            acts.CloseElement();
            acts.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>Their agenda points, then their undecided proposals.</summary>
    private void RenderItems(RenderTreeBuilder builder)
    {
        // Each owned agenda point gets a "good" chip, and opening the line switches the page to
        // the "programme" tab through OnTab.
        foreach (var item in Mine)
        {
            builder.OpenComponent<DsLine>(0);
            builder.AddComponentParameter(1, "Name", item.Title);
            builder.AddComponentParameter(2, "Meta", MeetingsCentreRules.AgendaLine(item));
            builder.AddComponentParameter(3, "OnOpen", EventCallback.Factory.Create(this, () => OnTab.InvokeAsync("programme")));
            builder.AddComponentParameter(4, "OpenTitle", "Open the agenda");
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(word => RenderChip(word, 6, "On the agenda", "good")));
            builder.CloseComponent();
        }

        foreach (var proposal in MyProposals)
        {
            builder.OpenComponent<DsLine>(10);
            builder.AddComponentParameter(11, "Name", proposal.Title);
            // Shows the host's decision note when there is one, otherwise the reason the person
            // gave when proposing.
            builder.AddComponentParameter(12, "Meta", proposal.DecisionNote ?? proposal.Why);
            builder.AddComponentParameter(13, "OnOpen", EventCallback.Factory.Create(this, () => OnTab.InvokeAsync("programme")));
            builder.AddComponentParameter(14, "OpenTitle", "Open the agenda");
            // Both the chip text and its tone are derived from the proposal's state by the shared
            // rules helpers.
            builder.AddAttribute(15, "ChildContent", (RenderFragment)(word => RenderChip(word, 16,
                MeetingsCentreRules.ProposalWord(proposal.State), MeetingsCentreRules.ProposalTone(proposal.State))));
            builder.CloseComponent();
        }
    }

    /// <summary>The minutes, and the actions that name them.</summary>
    private void RenderAfterwards(RenderTreeBuilder builder)
    {
        // Without a sent date, a fixed "Not yet" line is shown with no open action, because there
        // is nothing to read yet.
        if (Meeting.MinutesSentAt is { } sent)
        {
            builder.OpenComponent<DsLine>(0);
            builder.AddComponentParameter(1, "Name", "The minutes");
            builder.AddComponentParameter(2, "Meta", $"Sent {sent:ddd d MMM} by {Meeting.MinutesSentByName}");
            builder.AddComponentParameter(3, "OnOpen", EventCallback.Factory.Create(this, () => OnTab.InvokeAsync("minutes")));
            builder.AddComponentParameter(4, "OpenTitle", "Read the minutes");
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(word => RenderChip(word, 6, "Sent", "good")));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<DsLine>(10);
            builder.AddComponentParameter(11, "Name", "The minutes");
            builder.AddComponentParameter(12, "Meta", "Sent to everyone invited once the meeting has ended");
            builder.AddAttribute(13, "ChildContent", (RenderFragment)(word => RenderChip(word, 14, "Not yet", "muted")));
            builder.CloseComponent();
        }

        // An action is listed when any of its people has this user's id. Its chip text and tone
        // are worked out against today's date.
        foreach (var action in Meeting.Actions.Where(a => a.People.Any(p => p.UserId == _me)))
        {
            builder.OpenComponent<DsLine>(20);
            builder.AddComponentParameter(21, "Name", action.Ref + " · " + action.What);
            builder.AddComponentParameter(22, "Meta", action.ItemWords);
            builder.AddAttribute(23, "ChildContent", (RenderFragment)(word => RenderChip(word, 24,
                MeetingsCentreRules.ActionDue(action, DateTime.Today), MeetingsCentreRules.ActionTone(action, DateTime.Today))));
            builder.CloseComponent();
        }
    }

    /// <summary>A single chip inside a <c>sr-word</c> span.</summary>
    private static void RenderChip(RenderTreeBuilder builder, int sequence, string label, string tone)
    {
        // The region gives the chip its own sequence-number space. That lets callers pass
        // different outer numbers (6, 14, 16, 24) while the inner 0–4 never clash with the
        // caller's own numbers.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "sr-word");
        builder.OpenComponent<DsChip>(2);
        builder.AddComponentParameter(3, "Label", label);
        builder.AddComponentParameter(4, "Tone", tone);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseRegion();
    }
}
