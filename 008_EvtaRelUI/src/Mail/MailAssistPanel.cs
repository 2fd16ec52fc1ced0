/*
 * A Blazor component that lets a person ask the assistant through IRaldalioApiClient to draft a
 * new mail or rework an existing one, then hands the chosen wording back through OnUse. Its state
 * moves between two views: an asking form while _proposal is null, and a review view once an
 * answer is held. _base holds a returned version picked as the new starting point for Adjust,
 * _proposal holds the version on screen, and _earlier holds the one it replaced on Try again.
 * Every successful answer passes through PlanGrammar.HouseStyle before it is stored. _busy
 * disables the controls while a request runs.
 */
namespace EvtaRel.UI.Mail;

using System.Collections.Generic;
using System.Threading.Tasks;
using EvtaRel.UI.Components;
using Raldalio.Application.DTOs.Mail;
using Raldalio.Client;
using Raldalio.Client.Comms;
using Raldalio.Client.Profile;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Raldalio.Core;

/// <summary>Write or adjust the message with the house's own Raldalio. The person judges, then decides: use, or not, for as long as they have to.</summary>
public class MailAssistPanel : ComponentBase
{
    /// <summary>The mail being changed, wherever the question is asked; empty to write from nothing.</summary>
    [Parameter]
    public string? Body { get; set; }

    /// <summary>Where the view opens, so the panel can draft before there is a box to show answers in.</summary>
    [Parameter]
    public MailAssistMode Mode { get; set; } = MailAssistMode.Draft;

    /// <summary>The person chose to use the latest version, as an addition the sender made; nothing is sent by this.</summary>
    [Parameter]
    public EventCallback<string> OnUse { get; set; }

    /// <summary>Nothing was chosen; the person goes back to what they were writing.</summary>
    [Parameter]
    public EventCallback OnClose { get; set; }

    /// <summary>
    /// Used only by AskAsync, which makes the single remote call in this component.
    /// </summary>
    [Inject]
    private IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>
    /// The panel's own mode, copied from Mode once in OnParametersSet; later values of Mode from
    /// the parent are ignored, so a re-render never undoes the person's switch.
    /// </summary>
    private MailAssistMode _mode;

    /// <summary>What each kind of writing asks for is kept apart, so changing the person's mind does not wipe what they typed first.</summary>
    private string _brief = "";

    /// <summary>
    /// The Adjust instruction, cleared by ChangeThisVersion so the next change starts from an empty
    /// box.
    /// </summary>
    private string _change = "";

    /// <summary>
    /// Reads and writes go to _brief in Draft and to _change in Adjust. For example, typing
    /// "shorter" in Adjust, switching to Draft and back shows "shorter" again.
    /// </summary>
    private string Asked { get => _mode == MailAssistMode.Draft ? _brief : _change; set { if (_mode == MailAssistMode.Draft) _brief = value; else _change = value; } }

    /// <summary>
    /// Set on the first OnParametersSet so the mode is seeded only once.
    /// </summary>
    private bool _started;
    /// <summary>
    /// A returned version chosen as the text to adjust; while it is null, WorkingBody falls back to
    /// the Body parameter.
    /// </summary>
    private MailAssistResultDto? _base;
    /// <summary>
    /// The version under review; while it is not null, BuildRenderTree shows the review view
    /// instead of the form.
    /// </summary>
    private MailAssistResultDto? _proposal;
    /// <summary>
    /// Holds one step of history only: the version shown before the last successful Try again.
    /// </summary>
    private MailAssistResultDto? _earlier;
    private string? _problem;
    private bool _busy;
    /// <summary>
    /// A per-instance id so the textarea's aria-describedby points at this panel's own hint, even
    /// when several panels are on one page; "N" gives 32 hex digits and the first 8 are kept.
    /// </summary>
    private readonly string _roomId = "mw-ai-room-" + System.Guid.NewGuid().ToString("N")[..8];

    /// <summary>The mail as it currently stands, which the next change starts from.</summary>
    private string WorkingBody
    {
        get
        {
            // Draft mode ignores _base even when it is set. A null Body gives "", which CanAsk and
            // the footer treat as no message.
            return _mode == MailAssistMode.Adjust && _base != null
                ? _base.Body
                : Body ?? "";
        }
    }

    /// <summary>
    /// Example: in Adjust with Body null and no _base, WorkingBody is "", so this is false and the
    /// footer explains why. An instruction of only spaces is also refused in either mode.
    /// </summary>
    private bool CanAsk => !_busy && !string.IsNullOrWhiteSpace(Asked) && (_mode == MailAssistMode.Draft || !string.IsNullOrWhiteSpace(WorkingBody));

    /// <summary>
    /// Values are the enum names, so ValueChanged can turn them back with Enum.Parse; the list is
    /// static and shared by every panel.
    /// </summary>
    private static readonly IReadOnlyList<DsSegment.Option> ModeOptions = new[]
    {
        new DsSegment.Option(MailAssistMode.Draft.ToString(), "Draft"),
        new DsSegment.Option(MailAssistMode.Adjust.ToString(), "Adjust"),
    };

    /// <summary>
    /// Runs on every parent render; the guard below keeps it to a single use.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (_started)
            return;

        _started = true;
        _mode = Mode;
    }

    private void Show(MailAssistMode mode)
    {
        // Picking the mode already shown does nothing, so clicking it again does not discard the
        // version on screen.
        if (_mode == mode)
            return;

        // Switching to Adjust while a version is on screen makes that version the starting point.
        // Otherwise the change would apply to the box's text and quietly lose what Raldalio wrote.
        if (mode == MailAssistMode.Adjust && _proposal is { } proposal)
            _base = proposal;

        _mode = mode;
        // Answers belong to the mode they were asked in, so both are dropped and the form comes
        // back.
        _proposal = _earlier = null;
        _problem = null;
    }

    /// <summary>
    /// Makes the shown version the base, empties the Adjust instruction and returns to the form in
    /// Adjust mode. Does nothing when no version is shown.
    /// </summary>
    private void ChangeThisVersion()
    {
        if (_proposal is not { } version)
            return;

        _base = version;
        _change = "";
        _mode = MailAssistMode.Adjust;
        _proposal = _earlier = null;
        _problem = null;
    }

    /// <summary>
    /// Restores the version from before Try again. _earlier is cleared, so the version being left
    /// is not kept and only one step back is possible.
    /// </summary>
    private void BackToEarlier()
    {
        if (_earlier is null)
            return;

        _proposal = _earlier;
        _earlier = null;
        _problem = null;
    }

    /// <summary>
    /// On a failure, or when Raldalio reports a problem, the shown version and the previous one
    /// stay as they were. Only a successful answer moves them.
    /// </summary>
    private async Task AskAsync(bool again)
    {
        // Checked again here because Try again only disables on _busy, and this also stops a
        // second request while one runs.
        if (!CanAsk)
            return;

        // On Try again, the version on screen is sent as Previous and later becomes _earlier; a
        // first ask sends no Previous.
        var shown = again ? _proposal : null;

        // Set before the await so the render during the wait shows the busy text and disabled
        // controls.
        _busy = true;
        _problem = null;
        try
        {
            var result = await Api.AssistMailAsync(new MailAssistRequest
            {
                Mode = _mode,
                Body = WorkingBody,
                Instruction = Asked.Trim(),
                Previous = shown?.Body,
            });

            // A reported problem is shown and both versions stay untouched; the finally still
            // clears _busy.
            if (result.Problem is { } problem)
            {
                _problem = problem;
                return;
            }

            // The wording the person must follow is enforced on what Raldalio says, not only asked for.
            result.Body = PlanGrammar.HouseStyle(result.Body);

            // After a first ask this is null, so no Previous version button appears; after Try
            // again it is the version just replaced.
            _earlier = shown;
            _proposal = result;
        }
        catch (System.Exception ex)
        {
            // Any exception from the call ends here with a fixed sentence followed by
            // ex.ToUserMessage().
            _problem = "Raldalio could not help just now, so nothing was changed. " + ex.ToUserMessage();
        }
        finally
        {
            // Runs on every path, including the early return for a reported problem.
            _busy = false;
        }
    }

    /// <summary>
    /// Does nothing when no version is shown.
    /// </summary>
    private async Task UseAsync()
    {
        if (_proposal is not { } proposal)
            return;

        // Kept before the fields are cleared, since _proposal is set to null next.
        var body = proposal.Body;

        // Back to the writing, and the view below it, once the wording is taken.
        _proposal = _earlier = _base = null;
        // The state is already cleared, so a panel kept open by the parent comes back to the form
        // with Body as the working text.
        await OnUse.InvokeAsync(body);
    }

    /// <summary>The same wording both places show, so the version being judged reads like the letter it would become.</summary>
    private RenderFragment Version(string body, bool live) => builder =>
    {
        // Used by both the base preview and the review view; sequence numbers 137 to 145 differ
        // from every number used in BuildRenderTree.
        builder.OpenElement(137, "div");
        builder.AddAttribute(138, "class", "clt-ai-prop");
        // A null value leaves the attribute out, so only the review view's version is announced;
        // the base preview passes false.
        builder.AddAttribute(139, "aria-live", live ? "polite" : null);

        builder.OpenElement(140, "div");
        builder.AddAttribute(141, "class", "ml-msg-b");
        builder.OpenComponent<MailBodyText>(142);
        builder.AddComponentParameter(143, "Body", body);
        builder.AddComponentParameter(144, "LinkClass", "ml-out");
        builder.AddComponentParameter(145, "HiddenClass", "ds-sr");
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
    };

    /// <summary>
    /// The header is always drawn; below it comes the form when _proposal is null and the review
    /// view otherwise.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "section");
        __builder.AddAttribute(1, "class", "clt-ai mw-ai");
        __builder.AddAttribute(2, "aria-label", "Raldalio writes the message");

        // Header: title, mode switch and close.
        __builder.OpenElement(3, "div");
        __builder.AddAttribute(4, "class", "clt-ai-h");
        __builder.AddMarkupContent(5,
            "<span class=\"clt-ai-t\"><svg width=\"14\" height=\"14\" viewBox=\"0 0 16 16\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.6\" stroke-linejoin=\"round\" aria-hidden=\"true\">"
            + "<path d=\"M8 1.8l1.5 4.2 4.2 1.5-4.2 1.5L8 13.2 6.5 9 2.3 7.5 6.5 6z\"></path></svg>\n    Raldalio\n</span>\n");
        __builder.OpenComponent<DsSegment>(6);
        __builder.AddComponentParameter(7, "Options", ModeOptions);
        __builder.AddComponentParameter(8, "Value", _mode.ToString());
        // The chosen option's name is parsed back to MailAssistMode and passed to Show, which also
        // clears any version on screen.
        __builder.AddComponentParameter(9, "ValueChanged",
            EventCallback.Factory.Create<string>(this, v => Show(System.Enum.Parse<MailAssistMode>(v))));
        // Locked while busy so the mode cannot change under a running request.
        __builder.AddComponentParameter(10, "Disabled", _busy);
        __builder.AddComponentParameter(11, "AriaLabel", "What Raldalio does");
        __builder.CloseComponent();
        __builder.AddMarkupContent(12, "\n<span class=\"clt-ai-flex\"></span>\n");
        __builder.OpenElement(13, "button");
        __builder.AddAttribute(14, "type", "button");
        __builder.AddAttribute(15, "class", "cml-btn");
        __builder.AddAttribute(16, "data-s", "sm");
        // Only raises OnClose; none of the panel's own state is cleared.
        __builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClose.InvokeAsync()));
        __builder.AddContent(18, "Close");
        __builder.CloseElement();
        __builder.CloseElement();

        if (_proposal == null)
        {
            // The banner and preview appear only when adjusting a returned version rather than the
            // box's text.
            if (_mode == MailAssistMode.Adjust && _base is { } base_)
            {
                __builder.OpenElement(19, "div");
                __builder.AddAttribute(20, "class", "clt-ai-f");
                __builder.OpenElement(21, "span");
                __builder.AddAttribute(22, "class", "cml-k");
                __builder.AddContent(23, "Changing the version Raldalio wrote.");
                __builder.CloseElement();
                __builder.AddMarkupContent(24, "\n<span class=\"clt-ai-flex\"></span>\n");
                __builder.OpenElement(25, "button");
                __builder.AddAttribute(26, "type", "button");
                __builder.AddAttribute(27, "class", "cml-btn");
                __builder.AddAttribute(28, "data-s", "sm");
                __builder.AddAttribute(29, "disabled", _busy);
                // With _base cleared, WorkingBody falls back to the Body parameter, and the
                // instruction typed so far is kept.
                __builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _base = null; }));
                __builder.AddContent(31, "Change my message instead");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddContent(32, Version(base_.Body, false));
            }

            __builder.OpenElement(33, "label");
            __builder.AddAttribute(34, "class", "cml-field");
            __builder.OpenElement(35, "span");
            __builder.AddAttribute(36, "class", "cml-lab");
            __builder.AddContent(37, _mode == MailAssistMode.Draft ? "What is the message for?" : "What should change?");
            __builder.CloseElement();
            __builder.AddMarkupContent(38, "\n");
            __builder.OpenElement(39, "textarea");
            __builder.AddAttribute(40, "class", "cml-area clt-ai-in");
            __builder.AddAttribute(41, "maxlength", 4000);
            __builder.AddAttribute(42, "disabled", _busy);
            __builder.AddAttribute(43, "spellcheck", "true");
            // The attribute is set only when RoomLine returns a hint, so it never names an id that
            // is not rendered below.
            __builder.AddAttribute(44, "aria-describedby", RaldalioAskRules.RoomLine(Asked.Length) == null ? null : _roomId);
            __builder.AddAttribute(45, "placeholder", _mode == MailAssistMode.Draft
                ? "A few words will do: what it is about, the dates, times and names, and what the reader should do."
                : "For example: shorter, warmer, more formal, as a list, add that the office is closed on the 25th.");
            __builder.AddAttribute(46, "value", Asked);
            // Updated on every keystroke so CanAsk, the room hint and the chip states are worked
            // out again on each render.
            __builder.AddAttribute(47, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => { Asked = e.Value?.ToString() ?? string.Empty; }));
            __builder.CloseElement();
            __builder.CloseElement();

            if (RaldalioAskRules.RoomLine(Asked.Length) is { } roomLine)
            {
                __builder.OpenElement(48, "span");
                __builder.AddAttribute(49, "class", "cml-k");
                __builder.AddAttribute(50, "id", _roomId);
                __builder.AddContent(51, roomLine);
                __builder.CloseElement();
            }

            if (_mode == MailAssistMode.Adjust)
            {
                __builder.OpenElement(52, "div");
                __builder.AddAttribute(53, "class", "ds-chips");
                __builder.AddAttribute(54, "role", "group");
                __builder.AddAttribute(55, "aria-label", "Quick changes");
                // Each chip adds or removes its label in the instruction via ToggleShortcut;
                // aria-pressed follows HasShortcut on the current text.
                foreach (var shortcut in MailWriting.AdjustShortcuts)
                {
                    var label = shortcut;
                    __builder.OpenElement(56, "button");
                    __builder.AddAttribute(57, "type", "button");
                    __builder.AddAttribute(58, "class", "ds-chip");
                    __builder.AddAttribute(59, "aria-pressed", CommsLetterRules.HasShortcut(Asked, label) ? "true" : "false");
                    __builder.AddAttribute(60, "disabled", _busy);
                    __builder.AddAttribute(61, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { Asked = CommsLetterRules.ToggleShortcut(Asked, label); }));
                    __builder.AddContent(62, label);
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }

            __builder.OpenElement(63, "div");
            __builder.AddAttribute(64, "class", "clt-ai-f");
            // The first match wins: busy text, then a problem, then the empty-message hint in
            // Adjust, then the standing note.
            if (_busy)
            {
                __builder.OpenElement(65, "span");
                __builder.AddAttribute(66, "class", "cml-k");
                __builder.AddAttribute(67, "role", "status");
                __builder.AddContent(68, MailWriting.AssistBusy(_mode));
                __builder.CloseElement();
            }
            else if (_problem is { } problem)
            {
                __builder.OpenElement(69, "span");
                __builder.AddAttribute(70, "class", "cml-problem");
                __builder.AddAttribute(71, "role", "alert");
                __builder.AddContent(72, problem);
                __builder.CloseElement();
            }
            else if (_mode == MailAssistMode.Adjust && string.IsNullOrWhiteSpace(WorkingBody))
            {
                __builder.OpenElement(73, "span");
                __builder.AddAttribute(74, "class", "cml-k");
                __builder.AddContent(75, "There is no message to adjust yet. Draft it, or write it first.");
                __builder.CloseElement();
            }
            else
            {
                __builder.OpenElement(76, "span");
                __builder.AddAttribute(77, "class", "cml-k");
                __builder.AddContent(78, "Only what is in the box and what you ask here are sent to Raldalio, never the thread.");
                __builder.CloseElement();
            }
            __builder.AddMarkupContent(79, "<span class=\"clt-ai-flex\"></span>\n");
            __builder.OpenElement(80, "button");
            __builder.AddAttribute(81, "type", "button");
            __builder.AddAttribute(82, "class", "cml-btn");
            __builder.AddAttribute(83, "data-t", "accent");
            __builder.AddAttribute(84, "disabled", !CanAsk);
            // The same CanAsk rule is checked again inside AskAsync.
            __builder.AddAttribute(85, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AskAsync(false)));
            __builder.AddContent(86, MailWriting.AssistAskButton(_mode, _busy));
            __builder.CloseElement();
            __builder.CloseElement();
        }
        else
        {
            // The note below is shown only when it has text.
            __builder.AddContent(87, Version(_proposal.Body, live: true));
            if (_proposal.Note is { Length: > 0 } note)
            {
                __builder.OpenElement(88, "p");
                __builder.AddAttribute(89, "class", "clt-ai-note");
                __builder.AddContent(90, note);
                __builder.CloseElement();
            }

            __builder.OpenElement(91, "div");
            __builder.AddAttribute(92, "class", "clt-ai-f");
            // Here a problem comes from a failed Try again; the shown version and _earlier are
            // still those from before it.
            if (_problem is { } ask)
            {
                __builder.OpenElement(93, "span");
                __builder.AddAttribute(94, "class", "cml-problem");
                __builder.AddAttribute(95, "role", "alert");
                __builder.AddContent(96, ask);
                __builder.CloseElement();
            }
            else
            {
                __builder.OpenElement(97, "span");
                __builder.AddAttribute(98, "class", "cml-k");
                __builder.AddContent(99, "Use it puts this in the box, to change as you like before you send.");
                __builder.CloseElement();
            }
            __builder.AddMarkupContent(100, "<span class=\"clt-ai-flex\"></span>\n");

            __builder.OpenElement(101, "button");
            __builder.AddAttribute(102, "type", "button");
            __builder.AddAttribute(103, "class", "cml-btn");
            __builder.AddAttribute(104, "disabled", _busy);
            // Goes back to the form with the same mode, instruction and base; only the answers are
            // dropped.
            __builder.AddAttribute(105, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _proposal = _earlier = null; _problem = null; }));
            __builder.AddContent(106, "Change what I asked");
            __builder.CloseElement();

            // Shown only after a successful Try again.
            if (_earlier is not null)
            {
                __builder.OpenElement(107, "button");
                __builder.AddAttribute(108, "type", "button");
                __builder.AddAttribute(109, "class", "cml-btn");
                __builder.AddAttribute(110, "disabled", _busy);
                __builder.AddAttribute(111, "title", "The version before Try again");
                __builder.AddAttribute(112, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, BackToEarlier));
                __builder.AddContent(113, "Previous version");
                __builder.CloseElement();
            }

            __builder.OpenElement(114, "button");
            __builder.AddAttribute(115, "type", "button");
            __builder.AddAttribute(116, "class", "cml-btn");
            __builder.AddAttribute(117, "disabled", _busy);
            __builder.AddAttribute(118, "title", "Say what to change in this version");
            __builder.AddAttribute(119, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ChangeThisVersion));
            __builder.AddContent(120, "Change this version");
            __builder.CloseElement();
            __builder.AddMarkupContent(121, "\n");

            __builder.OpenElement(122, "button");
            __builder.AddAttribute(123, "type", "button");
            __builder.AddAttribute(124, "class", "cml-btn");
            __builder.AddAttribute(125, "disabled", _busy);
            __builder.AddAttribute(126, "title", "The same message in other words");
            // Asks again with the same instruction and working text, sending this version as
            // Previous.
            __builder.AddAttribute(127, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AskAsync(true)));
            __builder.AddContent(128, _busy ? "Writing…" : "Try again");
            __builder.CloseElement();
            __builder.AddMarkupContent(129, "\n");

            __builder.OpenElement(130, "button");
            __builder.AddAttribute(131, "type", "button");
            __builder.AddAttribute(132, "class", "cml-btn");
            __builder.AddAttribute(133, "data-t", "accent");
            __builder.AddAttribute(134, "disabled", _busy);
            // Passes this version to the parent through UseAsync and resets the panel's answers.
            __builder.AddAttribute(135, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, UseAsync));
            __builder.AddContent(136, "Use it");
            __builder.CloseElement();
            __builder.CloseElement();
        }

        // Closes the section opened at the top.
        __builder.CloseElement();
    }
}
