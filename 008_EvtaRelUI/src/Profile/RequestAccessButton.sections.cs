/*
 * Draws the access button and, while it is open, a dialog in one of three states chosen in a fixed
 * order: access already granted (OpenApproval), a request already waiting (Pending), or the form
 * for a new request. All the state it reads lives in the other half of the class: _open, _busy,
 * _whole, _picked, _why, _to and _failure. That state changes only through the event callbacks
 * wired here, and each callback brings a fresh render through ComponentBase. The form's Send
 * button is enabled from CanSend, the same test SendAsync repeats before calling OnSend. Each
 * state shows _failure as an alert just above its footer buttons.
 */
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Raldalio.Core;
using Raldalio.Core.Time;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Profile;

public partial class RequestAccessButton
{
    /// <summary>
    /// Each builder call takes a fixed sequence number tied to its place in this method, not to the
    /// item being drawn, so the renderer can match elements between renders. The loops below reuse
    /// the same numbers for every section and every decider.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // Nothing at all is drawn when there are no sections to ask for and no open approval, and
        // a pending request alone does not bring the button back. For example, with Sections
        // empty, Pending set and OpenApproval null, the render is empty.
        if (Sections.Count > 0 || OpenApproval != null)
        {
            __builder.OpenElement(0, "span");
            __builder.AddAttribute(1, "class", "ra");

            __builder.OpenElement(2, "button");
            __builder.AddAttribute(3, "type", "button");
            __builder.AddAttribute(4, "class", "prof-act ra-btn");
            // Mirrors _open, so assistive technology can tell whether the dialog below is showing.
            __builder.AddAttribute(5, "aria-expanded", _open ? "true" : "false");
            __builder.AddAttribute(6, "aria-haspopup", "dialog");
            __builder.AddAttribute(7, "title", ButtonTitle);
            // Toggle flips _open and clears any earlier failure, so reopening never starts with an
            // old alert.
            __builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Toggle));
            __builder.OpenComponent<DsStrokeIcon>(9);
            __builder.AddComponentParameter(10, "Kind", "lock");
            __builder.AddComponentParameter(11, "Size", "12px");
            __builder.CloseComponent();
            __builder.OpenElement(12, "span");
            // ButtonLabel uses the same priority as the dialog below: an open approval wins over a
            // pending request, and a pending request wins over a new one.
            __builder.AddContent(13, ButtonLabel);
            __builder.CloseElement();
            __builder.CloseElement();

            if (_open)
            {
                // Clicking this calls Close, which clears _failure but keeps _why, _whole and
                // _picked, so reopening shows the half-written request. The Editors tracker only
                // reports "Request access" while _open is true, so closing also stops the unsent
                // reason from being tracked.
                __builder.OpenElement(14, "div");
                __builder.AddAttribute(15, "class", "ds-tsm-scrim");
                __builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
                __builder.CloseElement();
                __builder.AddMarkupContent(17, "\r\n            ");

                __builder.OpenElement(18, "div");
                __builder.AddAttribute(19, "class", "ra-pop");
                __builder.AddAttribute(20, "role", "dialog");
                // In the granted and waiting states the dialog takes the button's label, "Access
                // open" or "Access requested". Only the new-request form names the person.
                __builder.AddAttribute(21, "aria-label", OpenApproval != null || Pending != null ? ButtonLabel : $"Request access to {PersonName}'s record");

                // This is checked before Pending, so when the page passes both, only the granted
                // view shows and no withdraw is offered.
                if (OpenApproval is { } given)
                {
                    __builder.OpenElement(22, "span");
                    __builder.AddAttribute(23, "class", "ra-pend");
                    __builder.OpenElement(24, "b");
                    // A null Until means the access has no end date, so the heading says it lasts
                    // until given back. Otherwise NzStamp formats the date as day and short month.
                    __builder.AddContent(25, given.Until is { } u ? "Open to you until " + NzStamp.ToStamp(u, "d MMM") : "Open to you until you give it back");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(26, "\r\n                        ");
                    __builder.OpenElement(27, "span");
                    // AccessOpenLine capitalises the first letter of What and adds the approver
                    // only when ApprovedBy is not empty. For example, What "pay records", an empty
                    // ApprovedBy and Days 0 give "Pay records with no end date."
                    __builder.AddContent(28, AccessOpenLine(given));
                    __builder.CloseElement();
                    __builder.CloseElement();

                    // GiveBackAsync clears _failure before each attempt and leaves it set only
                    // when OnGiveBack reports a reason. On a null result it closes the dialog
                    // instead.
                    if (_failure is { } wrong)
                    {
                        __builder.OpenElement(29, "span");
                        __builder.AddAttribute(30, "class", "ra-fail");
                        __builder.AddAttribute(31, "role", "alert");
                        __builder.AddContent(32, wrong);
                        __builder.CloseElement();
                    }

                    __builder.OpenElement(33, "span");
                    __builder.AddAttribute(34, "class", "ra-foot");
                    __builder.OpenElement(35, "button");
                    __builder.AddAttribute(36, "type", "button");
                    __builder.AddAttribute(37, "class", "ra-quiet");
                    // Disabled while _busy, so a second click cannot start another call while one
                    // is running. GiveBackAsync checks _busy as well.
                    __builder.AddAttribute(38, "disabled", _busy);
                    __builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GiveBackAsync));
                    __builder.AddContent(40, "Give it back");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(41, "\r\n                        ");
                    __builder.OpenElement(42, "button");
                    __builder.AddAttribute(43, "type", "button");
                    __builder.AddAttribute(44, "class", "ra-quiet");
                    __builder.AddAttribute(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
                    __builder.AddContent(46, "Close");
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                else if (Pending is { } pending)
                {
                    __builder.OpenElement(47, "span");
                    __builder.AddAttribute(48, "class", "ra-pend");
                    __builder.OpenElement(49, "b");
                    __builder.AddContent(50, "Requested from ");
                    __builder.AddContent(51, pending.ToName);
                    __builder.AddContent(52, " on ");
                    __builder.AddContent(53, NzStamp.ToStamp(pending.SentOn, "d MMM"));
                    __builder.CloseElement();
                    __builder.AddMarkupContent(54, "\r\n                        ");
                    __builder.OpenElement(55, "span");
                    __builder.AddContent(56, "For ");
                    __builder.AddContent(57, pending.What);
                    __builder.AddContent(58, ", ");
                    // LengthWords turns 0 into "no end date" and hands any other count to
                    // AccessRequestRules.Label. So Days 0 reads "For X, no end date once
                    // approved."
                    __builder.AddContent(59, LengthWords(pending.Days));
                    __builder.AddContent(60, " once approved.");
                    __builder.CloseElement();
                    __builder.CloseElement();

                    // After a withdraw attempt this holds what OnWithdraw reported. A null result
                    // closes the dialog rather than showing anything here.
                    if (_failure is { } bad)
                    {
                        __builder.OpenElement(61, "span");
                        __builder.AddAttribute(62, "class", "ra-fail");
                        __builder.AddAttribute(63, "role", "alert");
                        __builder.AddContent(64, bad);
                        __builder.CloseElement();
                    }

                    __builder.OpenElement(65, "span");
                    __builder.AddAttribute(66, "class", "ra-foot");
                    __builder.OpenElement(67, "button");
                    __builder.AddAttribute(68, "type", "button");
                    __builder.AddAttribute(69, "class", "ra-quiet");
                    // Disabled while _busy, matching the guard at the top of WithdrawAsync.
                    __builder.AddAttribute(70, "disabled", _busy);
                    __builder.AddAttribute(71, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, WithdrawAsync));
                    __builder.AddContent(72, "Withdraw request");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(73, "\r\n                        ");
                    __builder.OpenElement(74, "button");
                    __builder.AddAttribute(75, "type", "button");
                    __builder.AddAttribute(76, "class", "ra-quiet");
                    __builder.AddAttribute(77, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
                    __builder.AddContent(78, "Close");
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                else
                {
                    __builder.OpenElement(79, "b");
                    __builder.AddAttribute(80, "class", "ra-head");
                    __builder.AddContent(81, "Request access to ");
                    __builder.AddContent(82, PersonName);
                    __builder.AddContent(83, "'s record");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(84, "\r\n                    ");

                    __builder.OpenElement(85, "div");
                    __builder.AddAttribute(86, "class", "ra-grp");
                    __builder.AddMarkupContent(87, "<span class=\"ra-lab\">What you need</span>\r\n                        ");
                    __builder.OpenComponent<DsSegment>(88);
                    // Switching to "Chosen tabs" keeps _picked as it was. Switching back to the
                    // whole profile ignores _picked without clearing it, because Chosen reads
                    // _picked only while _whole is false.
                    __builder.AddComponentParameter(89, "On", _whole);
                    __builder.AddComponentParameter(90, "OnChanged", EventCallback.Factory.Create<bool>(this, v => _whole = v));
                    __builder.AddComponentParameter(91, "OnLabel", "Whole profile");
                    __builder.AddComponentParameter(92, "OffLabel", "Chosen tabs");
                    __builder.AddComponentParameter(93, "AriaLabel", "What you need");
                    __builder.CloseComponent();
                    if (_whole)
                    {
                        __builder.OpenElement(94, "span");
                        __builder.AddAttribute(95, "class", "ra-line");
                        __builder.AddContent(96, "Everything on ");
                        __builder.AddContent(97, PersonFirst);
                        __builder.AddContent(98, "'s record you cannot open today: ");
                        // Lists every section label the page passed, joined with commas. This is
                        // exactly the set Chosen returns while _whole is true.
                        __builder.AddContent(99, string.Join(", ", Sections.Select(s => s.Label)));
                        __builder.AddContent(100, ".");
                        __builder.CloseElement();
                    }
                    else
                    {
                        __builder.OpenElement(101, "div");
                        __builder.AddAttribute(102, "class", "ra-tabs");
                        foreach (var section in Sections)
                        {
                            // Each checkbox's handler captures its own key and calls TogglePick,
                            // which removes the key if it is present and adds it otherwise. The
                            // checked state is read from _picked on every render.
                            var key = section.Key;
                            __builder.OpenElement(103, "label");
                            __builder.AddAttribute(104, "class", "ra-tab");
                            __builder.OpenElement(105, "input");
                            __builder.AddAttribute(106, "type", "checkbox");
                            __builder.AddAttribute(107, "checked", _picked.Contains(key));
                            __builder.AddAttribute(108, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => TogglePick(key)));
                            __builder.CloseElement();
                            __builder.AddContent(109, section.Label);
                            __builder.CloseElement();
                        }
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                    __builder.AddMarkupContent(110, "\r\n                    ");

                    __builder.OpenElement(111, "label");
                    __builder.AddAttribute(112, "class", "ra-grp");
                    __builder.AddMarkupContent(113, "<span class=\"ra-lab\">Why you need it</span>\r\n                        ");
                    __builder.OpenElement(114, "textarea");
                    __builder.AddAttribute(115, "class", "ra-why");
                    __builder.AddAttribute(116, "rows", "3");
                    // _why updates on every input event, so CanSend and the Send button follow the
                    // text as it is typed. Whitespace-only text counts as empty because CanSend
                    // trims before checking the length.
                    __builder.AddAttribute(117, "value", _why);
                    __builder.AddAttribute(118, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => _why = e.Value?.ToString() ?? string.Empty));
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(119, "\r\n                    ");

                    __builder.OpenComponent<DsGrammar>(120);
                    __builder.AddComponentParameter(121, "Value", _why);
                    __builder.AddComponentParameter(122, "Label", "Why you need it");
                    __builder.CloseComponent();
                    __builder.AddMarkupContent(123, "\r\n                    ");

                    __builder.OpenElement(124, "div");
                    __builder.AddAttribute(125, "class", "ra-row");
                    __builder.OpenElement(126, "div");
                    __builder.AddAttribute(127, "class", "ra-grp");
                    __builder.AddMarkupContent(128, "<span class=\"ra-lab\">For</span>\r\n                            ");
                    __builder.OpenElement(129, "span");
                    __builder.AddAttribute(130, "class", "ra-line ra-for");
                    // Length only feeds this line. It is not part of the Draft that SendAsync
                    // hands to OnSend.
                    __builder.AddContent(131, AccessRequestRules.OnceApproved(Length));
                    __builder.CloseElement();
                    __builder.CloseElement();

                    // An empty Deciders list wins over EveryDecider, and CanSend is false in both
                    // modes then. So no request can be sent while this message shows.
                    if (Deciders.Count == 0)
                    {
                        __builder.OpenElement(132, "div");
                        __builder.AddAttribute(133, "class", "ra-grp ra-to");
                        __builder.AddMarkupContent(134, "<span class=\"ra-lab\">Send to</span>\r\n                                ");
                        __builder.OpenElement(135, "span");
                        __builder.AddAttribute(136, "class", "ra-line");
                        __builder.AddContent(137, NoDeciders ?? "Nobody in your organisation decides access requests yet. Ask an administrator.");
                        __builder.CloseElement();
                        __builder.CloseElement();
                    }
                    else if (EveryDecider)
                    {
                        // With EveryDecider set, CanSend ignores _to, yet the Draft still carries
                        // it as DeciderId. OnParametersSet keeps that value either 0 or the id of
                        // a decider still in the list.
                        __builder.AddMarkupContent(138, "<div class=\"ra-grp ra-to\"><span class=\"ra-lab\">Send to</span>\r\n                                <span class=\"ra-line\">Every decider. The first answer stands.</span></div>");
                    }
                    else
                    {
                        __builder.OpenElement(139, "label");
                        __builder.AddAttribute(140, "class", "ra-grp ra-to");
                        __builder.AddMarkupContent(141, "<span class=\"ra-lab\">Send to</span>\r\n                                ");
                        __builder.OpenElement(142, "select");
                        __builder.AddAttribute(143, "value", _to);
                        // A value that does not parse as an int becomes 0, the placeholder, so
                        // CanSend fails until a listed decider is picked. For example, choosing an
                        // option whose value is "42" sets _to to 42, and CanSend then needs a
                        // decider with UserId 42.
                        __builder.AddAttribute(144, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => _to = int.TryParse(e.Value?.ToString(), out var n) ? n : 0));
                        __builder.OpenElement(145, "option");
                        __builder.AddAttribute(146, "value", "0");
                        // The placeholder cannot be chosen by hand, but it shows as selected
                        // whenever _to is 0. That happens on first open, or after OnParametersSet
                        // drops a decider the page no longer lists.
                        __builder.AddAttribute(147, "disabled");
                        __builder.AddAttribute(148, "selected", _to == 0);
                        __builder.AddContent(149, "Pick who decides");
                        __builder.CloseElement();
                        foreach (var d in Deciders)
                        {
                            __builder.OpenElement(150, "option");
                            __builder.AddAttribute(151, "value", d.UserId);
                            __builder.AddAttribute(152, "selected", _to == d.UserId);
                            __builder.AddContent(153, d.Name);
                            // Name and position share one option, split by a middle dot written as
                            // raw markup.
                            __builder.AddMarkupContent(154, " · ");
                            __builder.AddContent(155, d.Position);
                            __builder.CloseElement();
                        }
                        __builder.CloseElement();
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();

                    // After a send attempt this holds what OnSend reported. SendAsync clears it
                    // before each call.
                    if (_failure is { } failed)
                    {
                        __builder.OpenElement(156, "span");
                        __builder.AddAttribute(157, "class", "ra-fail");
                        __builder.AddAttribute(158, "role", "alert");
                        __builder.AddContent(159, failed);
                        __builder.CloseElement();
                    }

                    __builder.OpenElement(160, "span");
                    __builder.AddAttribute(161, "class", "ra-foot");
                    __builder.OpenElement(162, "button");
                    __builder.AddAttribute(163, "type", "button");
                    __builder.AddAttribute(164, "class", "ra-quiet");
                    __builder.AddAttribute(165, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
                    __builder.AddContent(166, "Cancel");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(167, "\r\n                        ");
                    __builder.OpenElement(168, "button");
                    __builder.AddAttribute(169, "type", "button");
                    __builder.AddAttribute(170, "class", "ra-send");
                    // Disabled when CanSend fails or a call is in flight, and SendAsync repeats
                    // both checks. On success only _why is cleared: the dialog stays open with the
                    // same tabs picked, and it shows the waiting view once the page sets Pending.
                    __builder.AddAttribute(171, "disabled", !CanSend || _busy);
                    __builder.AddAttribute(172, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SendAsync));
                    __builder.AddContent(173, "Send request");
                    __builder.CloseElement();
                    __builder.CloseElement();
                }

                __builder.CloseElement();
            }

            __builder.CloseElement();
        }
    }
}
