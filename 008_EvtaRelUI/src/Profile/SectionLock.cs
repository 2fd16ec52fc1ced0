#pragma warning disable CS1591

using EvtaRel.UI.Components;

// =============================================================================
//  SectionLock. The denied face of a section someone may not read.
//
//  It wears the section's own shape down to a ghost and lays a veil over it,
//  because a refusal that hides everything behind it makes a record feel gone.
//  The shape is published, not literal.
//
//  On a card that goes by reason there is an "Open with a reason" link where
//  the request panel would sit. On the whole-record shape, Requests.Pending
//  says who is being asked.
// =============================================================================

namespace EvtaRel.UI.Profile;

using System.Text.Json;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Raldalio.Core;

public class SectionLock : ComponentBase, IDisposable
{
    [Parameter, EditorRequired] public string Label { get; set; } = string.Empty;
    [Parameter] public string PersonFirst { get; set; } = string.Empty;

    /// <summary>
    /// Which of this record's sections the lock belongs to, kind, id. Carried to the server with
    /// the request. Not used to ask for anything, the recipient is chosen from Requests.
    /// </summary>
    [Parameter] public string SectionKey { get; set; } = string.Empty;

    /// <summary>
    /// More than one. The whole record's records get asked for together as one subject. Empty
    /// falls back to the single <see cref="SectionKey"/>, so nothing that asks for only one
    /// record has to change.
    /// </summary>
    [Parameter] public IReadOnlyList<string>? SectionKeys { get; set; }

    /// <summary>
    /// An empty or null SectionKeys falls back to a one-item list holding SectionKey, even when
    /// SectionKey is itself empty. So Keys is never empty, and every rule and every Draft gets at
    /// least one key.
    /// </summary>
    private IReadOnlyList<string> Keys =>
        SectionKeys is { Count: > 0 } ks ? ks : new[] { SectionKey };

    /// <summary>What you are shown without it, the published shape of the section, never live data.</summary>
    [Parameter] public IReadOnlyList<string> Sources { get; set; } = Array.Empty<string>();

    /// <summary>Everything the button on this subject needs, who it can be asked of, and the reasons already on file.</summary>
    [Parameter, EditorRequired] public SectionRequests Requests { get; set; } = default!;

    /// <summary>Card shape, not the whole-record one.</summary>
    [Parameter] public bool Card { get; set; }

    /// <summary>Draw the card head with the structural .db-h. The Bank / tax-ID card on the personal Dashboard.</summary>
    [Parameter] public bool Dashboard { get; set; }

    /// <summary>The role already refused. When set this only says so, and never asks again.</summary>
    [Parameter] public string? ViewingAs { get; set; }

    /// <summary>The profile around the lock, which may offer opening the record with a reason.</summary>
    [CascadingParameter] public ProfileContext? Ctx { get; set; }

    /// <summary>The window the detail is open inside, so a panel opened from inside a window opens above it, not under it.</summary>
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }

    /// <summary>
    /// A card whose subject goes by reason swaps its Request-access panel for an "Open with a
    /// reason" link. Everywhere else is the whole-record shape the tab uses.
    /// </summary>
    private bool ByReason => Card && SectionLockRules.OnReason(Keys, Requests);

    /// <summary>
    /// Opens this section as an access request, with why. Returns the failure to show, or null
    /// when it went out. Without it nothing is sent.
    /// </summary>
    [Parameter] public Func<RequestAccessButton.Draft, Task<string?>>? OnSend { get; set; }

    /// <summary>Takes a request back while it still stands. Drawn under it.</summary>
    [Parameter] public Func<Task<string?>>? OnWithdraw { get; set; }

    private int _to;
    private bool _asking;
    private bool _busy;
    private string? _failure;
    private string _why = string.Empty;

    [Inject] private EditorRegistry Editors { get; set; } = null!;
    private IDisposable? _tracked;

    /// <summary>
    /// The registry is asked, through this callback, whether there is unsent work. It only gets a
    /// label when the form is on screen and the reason has non-blank text. The closed token of the
    /// surrounding window is passed along, or default when there is no window. The registration is
    /// released in Dispose.
    /// </summary>
    protected override void OnInitialized() =>
        _tracked = Editors.Track(
            () => FormShown && _why.Trim().Length > 0 ? "Request access" : null,
            Lifetime?.Closed ?? default);

    /// <summary>Whether the reason form is actually what is drawn, _asking is true even while the record is refused or a request already stands, which it never is shown under.</summary>
    private bool FormShown =>
        ViewingAs is not { Length: > 0 } && Shown == SectionLockPhase.Ask && (!Card || _asking);

    /// <summary>
    /// Releases the Track registration made in OnInitialized. Without it, the registry would keep
    /// asking a component that is gone.
    /// </summary>
    public void Dispose() => _tracked?.Dispose();

    /// <summary>
    /// A panel that was asking, somewhere, must not keep asking once the same subject turns up
    /// somewhere else already decided, that would let its Send overwrite an answer it never saw.
    /// Asking again afterwards is fine, <see cref="Ask"/> sets this back.
    /// </summary>
    private SectionLockPhase Shown =>
        _asking && SectionLockRules.Phase(Keys, Requests) == SectionLockPhase.Declined
            ? SectionLockPhase.Ask
            : SectionLockRules.Phase(Keys, Requests);

    /// <summary>
    /// Send is allowed once there is someone to send it to and a reason.
    /// </summary>
    private bool CanSend => _why.Trim().Length > 0
        && (Requests.EveryDecider
            ? Requests.Deciders.Count > 0
            : Requests.Deciders.Any(d => d.UserId == _to));

    /// <summary>
    /// Runs on every parameter update, so a new Requests snapshot can change both the chosen
    /// recipient and whether the form stays open.
    /// </summary>
    protected override void OnParametersSet()
    {
        // A chosen recipient the next turn of the record no longer holds must not stick around
        // being sent to, an account that left the company's page.
        if (!Requests.Deciders.Any(d => d.UserId == _to))
            _to = 0;
        // Once a request stands or is approved, the form closes. After a later refusal, the viewer
        // sees Declined and must press "Ask again" before editing again.
        if (SectionLockRules.Phase(Keys, Requests) is SectionLockPhase.Waiting or SectionLockPhase.Approved)
            _asking = false;
    }

    /// <summary>
    /// Sequence numbers 0 to 98 belong to the card shape and 100 upward to the tab shape. Because
    /// the ranges are separate, the renderer's diff never matches elements of one shape against the
    /// other. The RenderFragments further down start again at 0, because each fragment is its own
    /// sequence space.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        // The card shape returns at the end of this block, so the tab markup after it is drawn
        // only when Card is false.
        if (Card)
        {
            b.OpenElement(0, "section");
            b.AddAttribute(1, "class", Dashboard ? "db-card slock slock-db" : "pcard slock");
            b.AddAttribute(2, "aria-label", RecordAccessRules.LockLabel(Label));
                b.OpenComponent<DsCardHead>(3);
                    b.AddComponentParameter(4, "Title", Label);
                    b.AddComponentParameter(5, "Size", Dashboard ? "body" : "card");
                    b.AddComponentParameter(6, "Rule", Dashboard);
                    b.AddComponentParameter(7, "Class", Dashboard ? "db-h" : null);
                    b.AddComponentParameter(8, "Lead", (RenderFragment)(lead =>
                    {
                        lead.OpenElement(9, "span"); lead.AddAttribute(10, "class", "slock-glyph"); lead.AddAttribute(11, "aria-hidden", "true");
                            lead.OpenComponent<DsStrokeIcon>(12);
                                lead.AddComponentParameter(13, "Kind", "lock"); lead.AddComponentParameter(14, "Size", "14px");
                            lead.CloseComponent();
                        lead.CloseElement();
                    }));
                    b.AddComponentParameter(15, "ChildContent", (RenderFragment)(head =>
                    {
                        foreach (var source in Sources)
                        {
                            head.OpenElement(16, "span"); head.AddAttribute(17, "class", "db-src");
                                head.AddContent(18, source);
                            head.CloseElement();
                        }
                    }));
                b.CloseComponent();
                b.AddMarkupContent(19, "\n");
                b.OpenElement(20, "div"); b.AddAttribute(21, "class", Dashboard ? "db-body slock-body" : "slock-body");
                    b.OpenElement(22, "div"); b.AddAttribute(23, "class", "slock-ghost");
                        b.AddAttribute(24, "data-tall", Dashboard ? "1" : null); b.AddAttribute(25, "aria-hidden", "true");
                        b.AddMarkupContent(26, "<span></span><span></span>");
                    b.CloseElement();
                    b.AddMarkupContent(27, "\n");
                    b.OpenElement(28, "div"); b.AddAttribute(29, "class", "slock-veil");
                    // A by-reason card shows no request panel. The only action is the context's
                    // AskReason link, which appears only when the viewer has not been refused and
                    // the surrounding profile supplies one. Without a ProfileContext, the card
                    // shows only the words.
                    if (ByReason)
                    {
                        b.OpenElement(30, "div"); b.AddAttribute(31, "class", "slock-line");
                            b.OpenElement(32, "span"); b.AddAttribute(33, "class", "slock-words");
                                b.OpenElement(34, "span"); b.AddAttribute(35, "class", "slock-title");
                                    b.AddContent(36, "Give a reason to see this card");
                                b.CloseElement();
                                b.AddMarkupContent(37, "\n");
                                b.OpenElement(38, "span"); b.AddAttribute(39, "class", "slock-sub");
                                    b.AddContent(40, RecordAccessRules.OverlaySubline(PersonFirst));
                                b.CloseElement();
                            b.CloseElement();
                            if (ViewingAs is not { Length: > 0 } && Ctx?.AskReason is { } askReason)
                            {
                                b.OpenElement(41, "button"); b.AddAttribute(42, "type", "button"); b.AddAttribute(43, "class", "slock-ask");
                                    b.AddAttribute(44, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => askReason()));
                                    b.AddContent(45, "Open with a reason");
                                b.CloseElement();
                            }
                        b.CloseElement();
                        // A refused role still gets its line here. The reason link above is hidden
                        // in that case, so this line is the only thing the viewer can act on or
                        // read.
                        if (ViewingAs is { Length: > 0 } refusedAs)
                        {
                            b.OpenElement(46, "span"); b.AddAttribute(47, "class", "slock-sub");
                                b.AddContent(48, RecordAccessRules.RefusedLine(refusedAs));
                            b.CloseElement();
                        }
                    }
                    else
                    {
                        b.OpenElement(49, "div"); b.AddAttribute(50, "class", "slock-line");
                            b.OpenElement(51, "span"); b.AddAttribute(52, "class", "slock-words");
                                b.OpenElement(53, "span"); b.AddAttribute(54, "class", "slock-title");
                                    b.AddContent(55, SectionLockRules.CardTitle(Shown, PersonFirst, Requests));
                                b.CloseElement();
                                if (SectionLockRules.CardSubline(Shown, Keys, Requests) is { } subline)
                                {
                                    b.OpenElement(56, "span"); b.AddAttribute(57, "class", "slock-sub");
                                        b.AddContent(58, subline);
                                    b.CloseElement();
                                }
                            b.CloseElement();
                            // When ViewingAs is set, no button is drawn. Nothing can be sent,
                            // asked again or withdrawn for a refused role.
                            if (ViewingAs is not { Length: > 0 })
                            {
                                // The "Request access" button disappears once _asking is true,
                                // because the form below takes its place.
                                if (Shown == SectionLockPhase.Ask && !_asking)
                                {
                                    b.OpenElement(59, "button"); b.AddAttribute(60, "type", "button"); b.AddAttribute(61, "class", "slock-ask");
                                        b.AddAttribute(62, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Ask));
                                        b.AddContent(63, "Request access");
                                    b.CloseElement();
                                }
                                else if (Shown == SectionLockPhase.Declined)
                                {
                                    b.OpenElement(64, "button"); b.AddAttribute(65, "type", "button"); b.AddAttribute(66, "class", "slock-ask");
                                        b.AddAttribute(67, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Ask));
                                        b.AddContent(68, "Ask again");
                                    b.CloseElement();
                                }
                                else if (Shown is SectionLockPhase.Waiting or SectionLockPhase.Approved)
                                {
                                    b.OpenElement(69, "button"); b.AddAttribute(70, "type", "button"); b.AddAttribute(71, "class", "ra-quiet");
                                        b.AddAttribute(72, "disabled", _busy);
                                        b.AddAttribute(73, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, WithdrawAsync));
                                        b.AddContent(74, "Withdraw request");
                                    b.CloseElement();
                                }
                            }
                        b.CloseElement();
                        if (ViewingAs is { Length: > 0 } refused)
                        {
                            b.OpenElement(75, "span"); b.AddAttribute(76, "class", "slock-sub");
                                b.AddContent(77, SectionLockRules.RefusedLine(refused));
                            b.CloseElement();
                        }
                        else if (Shown == SectionLockPhase.Ask && _asking)
                        {
                            b.OpenElement(78, "div"); b.AddAttribute(79, "class", "slock-form");
                                b.AddContent(80, WhyFields);
                                b.AddMarkupContent(81, "\n");
                                b.AddContent(82, Failure);
                                b.AddMarkupContent(83, "\n");
                                b.OpenElement(84, "span"); b.AddAttribute(85, "class", "ra-foot");
                                    b.OpenElement(86, "button"); b.AddAttribute(87, "type", "button"); b.AddAttribute(88, "class", "ra-quiet");
                                        b.AddAttribute(89, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                                        b.AddContent(90, "Cancel");
                                    b.CloseElement();
                                    b.AddMarkupContent(91, "\n");
                                    b.OpenElement(92, "button"); b.AddAttribute(93, "type", "button"); b.AddAttribute(94, "class", "ra-send");
                                        b.AddAttribute(95, "disabled", !CanSend || _busy);
                                        b.AddAttribute(96, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SendAsync));
                                        b.AddContent(97, "Send request");
                                    b.CloseElement();
                                b.CloseElement();
                            b.CloseElement();
                        }
                        else
                        {
                            // Outside the form, the failure is still drawn, so a failed withdraw
                            // shows its message on the card.
                            b.AddContent(98, Failure);
                        }
                    }
                    b.CloseElement();
                b.CloseElement();
            b.CloseElement();
            return;
        }

        b.OpenElement(100, "section"); b.AddAttribute(101, "class", "rlock");
        b.AddAttribute(102, "aria-label", RecordAccessRules.LockLabel(Label));
            b.AddMarkupContent(103,
                "<div class=\"rlock-ghost\" aria-hidden=\"true\"><span class=\"rlock-bar\" data-w=\"150\"></span>\n"
                + "<div class=\"rlock-row\"><span data-h=\"74\"></span><span data-h=\"74\"></span><span data-h=\"74\"></span></div>\n"
                + "<span class=\"rlock-bar\" data-w=\"120\"></span>\n"
                + "<div class=\"rlock-row\"><span data-h=\"52\"></span><span data-h=\"52\"></span><span data-h=\"52\"></span></div></div>\n");
            b.OpenElement(104, "div"); b.AddAttribute(105, "class", "rlock-veil");
                b.OpenElement(106, "div"); b.AddAttribute(107, "class", "rlock-box");
                    b.OpenElement(108, "div"); b.AddAttribute(109, "class", "rlock-head");
                        b.OpenElement(110, "span"); b.AddAttribute(111, "class", "rlock-icon");
                            b.OpenComponent<DsStrokeIcon>(112);
                                b.AddComponentParameter(113, "Kind", "lock"); b.AddComponentParameter(114, "Size", "16px");
                            b.CloseComponent();
                        b.CloseElement();
                        b.AddMarkupContent(115, "\n");
                        b.OpenElement(116, "span"); b.AddAttribute(117, "class", "rlock-titles");
                            b.OpenElement(118, "span"); b.AddAttribute(119, "class", "rlock-title");
                                b.AddContent(120, SectionLockRules.TabTitle(Shown, PersonFirst, Label, Requests));
                            b.CloseElement();
                            b.AddMarkupContent(121, "\n");
                            b.OpenElement(122, "span"); b.AddAttribute(123, "class", "rlock-sub");
                                b.AddContent(124, SectionLockRules.TabSubline(Shown, Keys, PersonFirst, Requests));
                            b.CloseElement();
                        b.CloseElement();
                    b.CloseElement();

                    // On the tab shape, there is no separate "Request access" step. In the Ask
                    // phase, the reason fields and "Send request" show straight away.
                    if (ViewingAs is { Length: > 0 } refusedTab)
                    {
                        b.OpenElement(125, "p"); b.AddAttribute(126, "class", "rsn-refused rlock-refused");
                            b.AddContent(127, SectionLockRules.RefusedLine(refusedTab));
                        b.CloseElement();
                    }
                    else if (Requests.Pending is { } pending && Shown == SectionLockPhase.Waiting)
                    {
                        b.OpenElement(128, "span"); b.AddAttribute(129, "class", "slock-pend");
                            b.AddContent(130, SectionLockRules.TabPendingLine(pending));
                        b.CloseElement();
                    }
                    else if (Shown == SectionLockPhase.Ask)
                    {
                        b.AddContent(131, WhyFields);
                    }
                    // Drawn in every phase, so a failure from either send or withdraw shows under
                    // whatever the box holds.
                    b.AddContent(132, Failure);

                    if (ViewingAs is not { Length: > 0 })
                    {
                        b.OpenElement(133, "div"); b.AddAttribute(134, "class", "rlock-foot");
                            b.AddMarkupContent(135, "<span class=\"rsn-note\"></span>");
                            if (Shown == SectionLockPhase.Ask)
                            {
                                b.OpenElement(136, "button"); b.AddAttribute(137, "type", "button"); b.AddAttribute(138, "class", "rsn-go");
                                    b.AddAttribute(139, "disabled", !CanSend || _busy);
                                    b.AddAttribute(140, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SendAsync));
                                    b.AddContent(141, "Send request");
                                b.CloseElement();
                            }
                            else if (Shown == SectionLockPhase.Declined)
                            {
                                b.OpenElement(142, "button"); b.AddAttribute(143, "type", "button"); b.AddAttribute(144, "class", "rsn-go");
                                    b.AddAttribute(145, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Ask));
                                    b.AddContent(146, "Ask again");
                                b.CloseElement();
                            }
                            else
                            {
                                b.OpenElement(147, "button"); b.AddAttribute(148, "type", "button"); b.AddAttribute(149, "class", "ra-quiet");
                                    b.AddAttribute(150, "disabled", _busy);
                                    b.AddAttribute(151, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, WithdrawAsync));
                                    b.AddContent(152, "Withdraw request");
                                b.CloseElement();
                            }
                        b.CloseElement();
                    }
                b.CloseElement();
            b.CloseElement();
        b.CloseElement();
    }

    /// <summary>The reason, how long an approval lasts, and who it goes to, the same on the card and the tab.</summary>
    private RenderFragment WhyFields => b =>
    {
        b.OpenElement(0, "label"); b.AddAttribute(1, "class", "ra-grp");
            b.AddMarkupContent(2, "<span class=\"ra-lab\">Why you need it</span>\n                ");
            b.OpenElement(3, "textarea"); b.AddAttribute(4, "class", "ra-why"); b.AddAttribute(5, "rows", "3");
                b.AddAttribute(6, "value", _why);
                b.AddAttribute(7, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
                    e => _why = e.Value?.ToString() ?? string.Empty));
            b.CloseElement();
        b.CloseElement();
        b.AddMarkupContent(8, "\n");
        b.OpenComponent<DsGrammar>(9);
            b.AddComponentParameter(10, "Value", _why); b.AddComponentParameter(11, "Label", "Why you need it");
        b.CloseComponent();
        b.AddMarkupContent(12, "\n");
        b.OpenElement(13, "div"); b.AddAttribute(14, "class", "ra-row");
            b.OpenElement(15, "div"); b.AddAttribute(16, "class", "ra-grp");
                b.AddMarkupContent(17, "<span class=\"ra-lab\">For</span>\n                ");
                b.OpenElement(18, "span"); b.AddAttribute(19, "class", "ra-line ra-for");
                    b.AddContent(20, AccessRequestRules.OnceApproved(Requests.Length));
                b.CloseElement();
            b.CloseElement();
            b.AddMarkupContent(21, "\n");
            b.AddContent(22, SendTo);
        b.CloseElement();
    };

    /// <summary>Who the request goes to, or, with one decider, the one it already went to.</summary>
    private RenderFragment SendTo => b =>
    {
        if (Requests.Deciders.Count == 0)
        {
            b.OpenElement(0, "div"); b.AddAttribute(1, "class", "ra-grp ra-to");
                b.AddMarkupContent(2, "<span class=\"ra-lab\">Send to</span>\n                ");
                b.OpenElement(3, "span"); b.AddAttribute(4, "class", "ra-line");
                    // Requests.NoDeciders can override the default wording. With no deciders,
                    // CanSend is always false whichever mode is set.
                    b.AddContent(5, Requests.NoDeciders ?? "Nobody in your organisation decides access requests yet. Ask an administrator.");
                b.CloseElement();
            b.CloseElement();
            return;
        }

        // In this mode, the request is not tied to one person, so no select is drawn and _to plays
        // no part in CanSend.
        if (Requests.EveryDecider)
        {
            b.AddMarkupContent(0, "<div class=\"ra-grp ra-to\"><span class=\"ra-lab\">Send to</span>\n                <span class=\"ra-line\">Every decider. The first answer stands.</span></div>");
            return;
        }

        b.OpenElement(0, "label"); b.AddAttribute(1, "class", "ra-grp ra-to");
            b.AddMarkupContent(2, "<span class=\"ra-lab\">Send to</span>\n                ");
            // _to is bound as the numeric UserId. The placeholder option uses "0" so the same
            // value means "nobody picked".
            b.OpenElement(3, "select"); b.AddAttribute(4, "value", _to);
                b.AddAttribute(5, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                    e => _to = int.TryParse(e.Value?.ToString(), out var id) ? id : 0));
                b.OpenElement(6, "option"); b.AddAttribute(7, "value", "0"); b.AddAttribute(8, "disabled");
                    b.AddAttribute(9, "selected", _to == 0); b.AddContent(10, "Pick who decides");
                b.CloseElement();
                foreach (var d in Requests.Deciders)
                {
                    b.OpenElement(11, "option");
                        b.AddAttribute(12, "value", d.UserId); b.AddAttribute(13, "selected", _to == d.UserId);
                        b.AddContent(14, d.Name); b.AddMarkupContent(15, " · "); b.AddContent(16, d.Position);
                    b.CloseElement();
                }
            b.CloseElement();
        b.CloseElement();
    };

    /// <summary>The failure the last send or withdraw came back with, if any.</summary>
    private RenderFragment Failure => b =>
    {
        if (_failure is { } f)
        {
            b.OpenElement(0, "span"); b.AddAttribute(1, "class", "ra-fail"); b.AddAttribute(2, "role", "alert");
                b.AddContent(3, f);
            b.CloseElement();
        }
    };

    /// <summary>
    /// Ask also clears any earlier failure, so an old send or withdraw message does not sit over a
    /// fresh form.
    /// </summary>
    private void Ask()                              { _asking = true; _failure = null; }
    /// <summary>
    /// Cancel throws the reason away. Reopening starts empty, and the editor registry stops
    /// reporting unsent work.
    /// </summary>
    private void Cancel()                           { _asking = false; _why = string.Empty; _failure = null; }

    private async Task SendAsync()
    {
        // This guard repeats the button's disabled state. _busy stops a second click from sending
        // twice while the first send is still awaited.
        if (!CanSend || OnSend is null || _busy) return;
        _busy = true; _failure = null;
        try
        {
            // The reason is trimmed before sending, the same way CanSend tests it. A null result
            // means it went out. Any string is the message to show, and the typed reason is kept
            // so it can be sent again.
            _failure = await OnSend(new(false, Keys, _why.Trim(), _to));
            // On success, the form is reset here. OnParametersSet also closes it once the new
            // phase arrives as Waiting.
            if (_failure is null) { _why = string.Empty; _asking = false; }
        }
        finally { _busy = false; }
    }

    private async Task WithdrawAsync()
    {
        // Without OnWithdraw, the button does nothing. The _busy check shares one flag with
        // SendAsync, so sending and withdrawing never overlap.
        if (OnWithdraw is null || _busy) return;
        _busy = true; _failure = null;
        // Withdrawing leaves _why and _asking as they were. The phase shown next comes from the
        // updated Requests.
        try { _failure = await OnWithdraw(); }
        finally { _busy = false; }
    }
}
