/*
 * Renders the ask panel of the help sheet as a hand-built Blazor render tree, showing one of five
 * views: an offline notice, a not-set-up notice, a read-only earlier conversation, the list of
 * earlier questions, or the live question box with its answer log. Conversation data lives in the
 * shared Help.Ask state, which is scoped to the account and tenant when the component initialises.
 * The component itself keeps only the history loading flag, the history error and which answer was
 * last copied. Each handler changes that shared state and then signals it through Help.AskChanged.
 * Asks, ratings, history loads and the availability check go through the API client; a sitting
 * value captured before each await lets State.IsStill drop results that arrive after the state has
 * moved on.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Raldalio.Application.Help;
using Raldalio.Client;
using EvtaRel.UI.AppFeedback;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.OfflineSignIn;
using EvtaRel.UI.Updates;
using Raldalio.Core.Time;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Help;

// Ctrl+Enter asks. New conversation begins a fresh one.
/// <summary>
/// The Ask Raldalio side of the guides sheet: a textarea and an ordered answer record.
/// Offline it says the guides still read rather than offering a question
/// that cannot be answered. Failures show inline with the question the user asked
/// still in the box.
/// </summary>
public class HelpAsk : ComponentBase
{
    /// <summary>
    /// Read through Help.Ask on every use, so the draft, turns and views belong to the shared help
    /// state rather than to this component instance.
    /// </summary>
    private HelpAskState State => Help.Ask;
    // Whether the current follow-up chain is closed: ended by the server, or timed out by the
    // clock since the last activity.
    private bool Ended => State.Ended || State.TimedOut(DateTime.UtcNow);

    /// <summary>
    /// The branches are checked in priority order: offline, then unavailable, then an earlier
    /// conversation being read, then the history list, then the question box. Sequence numbers stay
    /// fixed per source position so the renderer can match elements between renders; when editing,
    /// add new constants rather than reusing old ones.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div"); __builder.AddAttribute(1, "class", "hlp-ask");
        if (Offline.InSitting)
        {
            __builder.AddMarkupContent(2, "<p class=\"hlp-none\">Ask Raldalio needs a connection. The guides still read while you are offline.</p>");
        }
        else if (State.Available is false)
        {
            // Available is a nullable bool, and only an explicit false shows this notice; null,
            // meaning not yet known or a failed check, falls through to the question box.
            __builder.OpenElement(3, "p"); __builder.AddAttribute(4, "class", "hlp-none");
            __builder.AddContent(5, "Ask Raldalio is not set up yet. The guides still read, and ");
            // The label matches the feedback entry point that this form factor offers.
            __builder.AddContent(6, Form.IsPhone ? "Send feedback" : "Report a problem");
            __builder.AddContent(7, " reaches the team.");
            __builder.CloseElement();
        }
        else if (State.Reading is { } reading)
        {
            __builder.OpenElement(8, "button"); __builder.AddAttribute(9, "class", "ds-btn-text hlp-back"); __builder.AddAttribute(10, "type", "button");
            // CloseReading clears only Reading, so ShowingEarlier still holds and the user lands
            // back on the history list they came from.
            __builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseReading));
            __builder.AddMarkupContent(12, "‹ Your questions");
            __builder.CloseElement();
            __builder.AddMarkupContent(13, "\r\n        ");
            __builder.OpenElement(14, "div"); __builder.AddAttribute(15, "class", "hlp-log");
            __builder.AddAttribute(16, "role", "log"); __builder.AddAttribute(17, "aria-label", "An earlier conversation");
            __builder.OpenElement(18, "p"); __builder.AddAttribute(19, "class", "hlp-when");
            // The start time is converted to New Zealand time before formatting as day, short
            // month and four-digit year.
            __builder.AddContent(20, NzStamp.ToStamp(NzClock.ToNz(reading.StartedAt), "d MMM yyyy"));
            __builder.AddContent(21, " on ");
            __builder.AddContent(22, reading.Screen ?? "a screen");
            __builder.AddMarkupContent(23, " · Question ");
            __builder.AddContent(24, reading.Id);
            __builder.CloseElement();
            // The turns are rendered with the read conversation's own id, so Copy and rating act
            // on that conversation and turn index rather than on the live one.
            for (var i = 0; i < reading.Turns.Count; i++) __builder.AddContent(25, Turn(reading.Id, i, reading.Turns[i]));
            __builder.AddMarkupContent(26, "<p class=\"hlp-ended\">This conversation has ended. Ask below to start a new one.</p>");
            __builder.CloseElement();
            __builder.AddMarkupContent(27, "\r\n        ");
            __builder.OpenElement(28, "div"); __builder.AddAttribute(29, "class", "hlp-actions");
            __builder.OpenElement(30, "button"); __builder.AddAttribute(31, "class", "ds-btn-primary"); __builder.AddAttribute(32, "type", "button");
            __builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StartFromReading));
            __builder.AddContent(34, "New question");
            __builder.CloseElement();
            __builder.CloseElement();
        }
        else if (State.ShowingEarlier)
        {
            __builder.OpenElement(35, "button"); __builder.AddAttribute(36, "class", "ds-btn-text hlp-back"); __builder.AddAttribute(37, "type", "button");
            __builder.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseEarlier));
            __builder.AddMarkupContent(39, "‹ Back to the conversation");
            __builder.CloseElement();
            __builder.AddMarkupContent(40, "\r\n        ");
            __builder.OpenElement(41, "div"); __builder.AddAttribute(42, "class", "hlp-list"); __builder.AddAttribute(43, "aria-label", "Your earlier questions");
            // Loading wins over an error, and an error wins over the empty message, so a failed
            // load never reads as an empty history.
            if (_loadingEarlier)
            {
                __builder.OpenComponent<DsStateLoading>(44);
                __builder.AddComponentParameter(45, "Label", "Loading your questions");
                __builder.CloseComponent();
            }
            else if (_earlierError is { } error)
            {
                __builder.OpenComponent<DsStateInlineError>(46);
                __builder.AddComponentParameter(47, "Message", error);
                __builder.CloseComponent();
            }
            else if (State.Earlier is not { Count: > 0 } earlier)
            {
                // A null Earlier and an empty list both end up here.
                __builder.AddMarkupContent(48, "<p class=\"hlp-none\">You have not asked Raldalio anything yet.</p>");
            }
            else
            {
                __builder.AddMarkupContent(49, "<div class=\"hlp-group\">Your questions</div>");
                foreach (var conversation in earlier)
                {
                    __builder.OpenElement(50, "button"); __builder.AddAttribute(51, "type", "button"); __builder.AddAttribute(52, "class", "hlp-row");
                    // Each foreach iteration has its own variable, so every row's lambda opens its
                    // own conversation.
                    __builder.AddAttribute(53, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Read(conversation)));
                    __builder.OpenElement(54, "span"); __builder.AddAttribute(55, "class", "hlp-row-text");
                    // Each listed conversation needs at least one turn, because the row title is
                    // always its first question.
                    __builder.OpenElement(56, "b"); __builder.AddContent(57, conversation.Turns[0].Question); __builder.CloseElement();
                    __builder.OpenElement(58, "i");
                    __builder.AddContent(59, NzStamp.ToStamp(NzClock.ToNz(conversation.StartedAt), "d MMM yyyy"));
                    __builder.AddMarkupContent(60, " · ");
                    __builder.AddContent(61, conversation.Screen ?? "a screen");
                    __builder.AddMarkupContent(62, " · ");
                    // For example, a conversation with three exchanges reads "3 questions".
                    __builder.AddContent(63, Count(conversation.Turns.Count));
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(64, "\r\n                        ");
                    __builder.AddMarkupContent(65, "<span class=\"hlp-row-go\" aria-hidden=\"true\">›</span>");
                    __builder.CloseElement();
                }
            }
            __builder.CloseElement();
        }
        else
        {
            // This note appears only in the live view, above the box.
            __builder.AddMarkupContent(66, "<p class=\"hlp-note\">\r\n            Raldalio answers from the guides for this screen. It knows the screen you are on and your position, never the records\r\n            on it, so leave names out. Every question also goes to the Raldalio team, so we can make the screen clearer.\r\n        </p>");
            __builder.OpenElement(67, "div"); __builder.AddAttribute(68, "class", "hlp-box");
            __builder.OpenElement(69, "label"); __builder.AddAttribute(70, "class", "ds-field-label"); __builder.AddAttribute(71, "for", _boxId);
            __builder.AddContent(72, "Ask about this screen");
            __builder.CloseElement();
            __builder.AddMarkupContent(73, "\r\n            ");
            __builder.OpenElement(74, "textarea");
            __builder.AddAttribute(75, "id", _boxId);
            __builder.AddAttribute(76, "class", "ds-input");
            // The 1000-character limit is enforced only by the browser.
            __builder.AddAttribute(77, "maxlength", 1000);
            __builder.AddAttribute(78, "rows", "3");
            __builder.AddAttribute(79, "placeholder", "For example: how do I copy a shift to next week?");
            __builder.AddAttribute(80, "value", State.Draft);
            // The draft is written back on every input, so it survives switching to the history
            // list and back because it lives in shared state.
            __builder.AddAttribute(81, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => State.Draft = e.Value?.ToString() ?? string.Empty));
            __builder.AddAttribute(82, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
            // The box is locked while Waiting holds a question that is still in flight.
            __builder.AddAttribute(83, "disabled", State.Waiting is not null);
            __builder.CloseElement();
            __builder.AddMarkupContent(84, "\r\n            ");
            __builder.OpenElement(85, "div"); __builder.AddAttribute(86, "class", "hlp-actions");
            __builder.OpenElement(87, "button"); __builder.AddAttribute(88, "class", "ds-btn-text"); __builder.AddAttribute(89, "type", "button");
            __builder.AddAttribute(90, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenEarlier));
            __builder.AddContent(91, "Your questions");
            __builder.CloseElement();
            // This button appears only when there is something to leave; once the chain has ended,
            // the next ask starts fresh anyway.
            if (State.Turns.Count > 0 && !Ended)
            {
                __builder.OpenElement(92, "button"); __builder.AddAttribute(93, "class", "ds-btn-text"); __builder.AddAttribute(94, "type", "button");
                __builder.AddAttribute(95, "title", "Start a new conversation");
                __builder.AddAttribute(96, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NewConversation));
                __builder.AddContent(97, "New conversation");
                __builder.CloseElement();
            }
            __builder.OpenElement(98, "button"); __builder.AddAttribute(99, "class", "ds-btn-primary hlp-ask-go"); __builder.AddAttribute(100, "type", "button");
            __builder.AddAttribute(101, "title", "Ask (Ctrl+Enter)");
            // Whitespace-only drafts keep Ask disabled, and AskAsync repeats the check for the
            // Ctrl+Enter path, which bypasses this button.
            __builder.AddAttribute(102, "disabled", State.Waiting is not null || string.IsNullOrWhiteSpace(State.Draft));
            __builder.AddAttribute(103, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AskAsync));
            __builder.AddContent(104, "Ask");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(105, "\r\n        ");
            __builder.OpenElement(106, "div"); __builder.AddAttribute(107, "class", "hlp-log");
            __builder.AddAttribute(108, "role", "log"); __builder.AddAttribute(109, "aria-live", "polite");
            __builder.AddAttribute(110, "aria-label", "Your questions and the answers");
            // The placeholder shows only before the first question is sent.
            if (State.Turns.Count == 0 && State.Waiting is null)
                __builder.AddMarkupContent(111, "<p class=\"hlp-empty\">This is where Raldalio writes its answer.</p>");
            for (var i = 0; i < State.Turns.Count; i++)
                __builder.AddContent(112, Turn(State.ConversationId.GetValueOrDefault(), i, State.Turns[i]));
            // The send link needs a server-issued conversation id and no pending question, and it
            // appears only off phone.
            if (State.Turns.Count > 0 && State.ConversationId is int conversation && State.Waiting is null && !Form.IsPhone)
            {
                __builder.OpenElement(113, "button"); __builder.AddAttribute(114, "class", "hlp-link hlp-send-us"); __builder.AddAttribute(115, "type", "button");
                __builder.AddAttribute(116, "title", "Send this conversation to the Raldalio team, with a picture of the screen");
                __builder.AddAttribute(117, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SendToUs(conversation)));
                __builder.AddMarkupContent(118, "Send this to us ›");
                __builder.CloseElement();
            }
            // The pending question is shown as its own bubble with thinking dots until the reply
            // or an error replaces it.
            if (State.Waiting is { } waiting)
            {
                __builder.OpenElement(119, "div"); __builder.AddAttribute(120, "class", "hlp-msg hlp-me");
                __builder.AddMarkupContent(121, "<span class=\"hlp-who\">You</span>");
                __builder.OpenElement(122, "p"); __builder.AddContent(123, waiting); __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(124, "\r\n                ");
                __builder.AddMarkupContent(125, "<div class=\"hlp-msg hlp-it\"><span class=\"hlp-who\">Raldalio</span>\r\n                    <span class=\"hlp-dots\" role=\"status\"><span aria-hidden=\"true\"></span><span aria-hidden=\"true\"></span><span aria-hidden=\"true\"></span><span class=\"ds-sr\">Thinking</span></span></div>");
            }
            if (State.Error is { } askError)
            {
                __builder.OpenComponent<DsStateInlineError>(126);
                __builder.AddComponentParameter(127, "Message", askError);
                __builder.CloseComponent();
            }
            if (Ended)
            {
                __builder.OpenElement(128, "p"); __builder.AddAttribute(129, "class", "hlp-ended");
                // State.Ended means the server closed the chain; otherwise Ended holds only
                // because the chain timed out.
                __builder.AddContent(130, State.Ended ? "That was the last question for this conversation." : "This conversation has timed out.");
                __builder.AddContent(131, " Your next question starts a new one.");
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        __builder.CloseElement();
    }

    /// <summary>
    /// Scopes the shared ask state to the account and tenant pair before anything reads it, then
    /// checks availability only while the answer is unknown and the app is online. A failed check
    /// leaves Available null, so the question box still shows.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        State.For($"{Auth.UserAccountId}|{Auth.TenantName}");
        if (State.Available is null && !Offline.InSitting)
        {
            try { State.Available = await Api.HelpAskAvailableAsync(); }
            catch (Exception e) when (e is not OperationCanceledException) { /* an ask that fails still says why */ }
        }
    }

    /// <summary>
    /// The singular form is used only for exactly one; 0 gives "0 questions".
    /// </summary>
    private static string Count(int n) => n is 1 ? "1 question" : $"{n} questions";

    // One exchange: your question, the guide's answer with its guide links and what happens next.
    // Copy puts the answer on the clipboard.
    private RenderFragment Turn(int conversationId, int index, HelpTurnDto t) => __builder =>
    {
        // One exchange's fragment is built with its own sequence numbers starting at 0, separate
        // from the outer tree.
        __builder.OpenElement(0, "div"); __builder.AddAttribute(1, "class", "hlp-msg hlp-me");
        __builder.AddMarkupContent(2, "<span class=\"hlp-who\">You</span>");
        __builder.OpenElement(3, "p"); __builder.AddContent(4, t.Question);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(5, "\r\n        ");
        __builder.OpenElement(6, "div"); __builder.AddAttribute(7, "class", "hlp-msg hlp-it");
        __builder.AddMarkupContent(8, "<span class=\"hlp-who\">Raldalio</span>");
        // Blocks splits the answer into kinds: 'o' renders as a numbered list, 'u' as a bullet
        // list, and any other kind as a paragraph.
        foreach (var block in HelpAnswerText.Blocks(t.Answer))
        {
            if (block.Kind is 'o')
            {
                __builder.OpenElement(9, "ol");
                foreach (var line in block.Lines) { __builder.OpenElement(10, "li"); __builder.AddContent(11, line); __builder.CloseElement(); }
                __builder.CloseElement();
            }
            else if (block.Kind is 'u')
            {
                __builder.OpenElement(12, "ul");
                foreach (var line in block.Lines) { __builder.OpenElement(13, "li"); __builder.AddContent(14, line); __builder.CloseElement(); }
                __builder.CloseElement();
            }
            else
            {
                // Paragraph blocks render only their first line.
                __builder.OpenElement(15, "p"); __builder.AddContent(16, block.Lines[0]); __builder.CloseElement();
            }
        }
        foreach (var id in t.Guides)
        {
            // Guide ids that HelpGuides cannot find are skipped silently.
            var guide = HelpGuides.Find(id);
            if (guide is null) continue;
            __builder.OpenElement(17, "button"); __builder.AddAttribute(18, "class", "hlp-link"); __builder.AddAttribute(19, "type", "button");
            __builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Help.OpenGuideFromAnswer(guide.Id)));
            __builder.AddContent(21, "Guide: ");
            __builder.AddContent(22, guide.Title);
            __builder.AddMarkupContent(23, " ›");
            __builder.CloseElement();
        }
        __builder.OpenElement(24, "button"); __builder.AddAttribute(25, "class", "hlp-link"); __builder.AddAttribute(26, "type", "button");
        __builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CopyAsync(conversationId, index, t.Answer)));
        __builder.AddAttribute(28, "aria-live", "polite");
        // The label reads Copied only for the exact conversation and turn pair held in _copied.
        __builder.AddContent(29, _copied == ValueTuple.Create(conversationId, index) ? "Copied" : "Copy");
        __builder.CloseElement();
        // The footer walks through the rating steps. An unanswered turn shows that it was sent to
        // the team. With Helped null it asks Yes or No. After No, with no reason yet, it lists
        // reasons. Picking one sets HelpedWhy and shows the final thanks.
        if (t.Answered is false)
        {
            __builder.OpenElement(30, "span"); __builder.AddAttribute(31, "class", "hlp-sent");
            __builder.AddMarkupContent(32, "Sent to the team · Question ");
            __builder.AddContent(33, conversationId);
            __builder.CloseElement();
        }
        else if (t.Helped is null)
        {
            __builder.OpenElement(34, "span"); __builder.AddAttribute(35, "class", "hlp-rate");
            __builder.AddMarkupContent(36, "<span>Did this answer it?</span>\r\n                    ");
            __builder.OpenElement(37, "button"); __builder.AddAttribute(38, "class", "ds-btn-text"); __builder.AddAttribute(39, "type", "button");
            __builder.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RateAsync(conversationId, index, t, true)));
            __builder.AddContent(41, "Yes");
            __builder.CloseElement();
            __builder.AddMarkupContent(42, "\r\n                    ");
            __builder.OpenElement(43, "button"); __builder.AddAttribute(44, "class", "ds-btn-text"); __builder.AddAttribute(45, "type", "button");
            __builder.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RateAsync(conversationId, index, t, false)));
            __builder.AddContent(47, "No");
            __builder.CloseElement();
            __builder.CloseElement();
        }
        else if (t.Helped is false && t.HelpedWhy is null)
        {
            __builder.OpenElement(48, "span"); __builder.AddAttribute(49, "class", "hlp-rate");
            __builder.AddMarkupContent(50, "<span>Thank you. What was wrong with it?</span>");
            // The reason buttons come from HelpAskLimits.NotHelpedWhy, and the chosen text is
            // passed to RateAsync as the reason.
            foreach (var why in Raldalio.Application.Help.HelpAskLimits.NotHelpedWhy)
            {
                __builder.OpenElement(51, "button");
                __builder.AddAttribute(52, "class", "ds-btn-text"); __builder.AddAttribute(53, "type", "button");
                __builder.AddAttribute(54, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RateAsync(conversationId, index, t, false, why)));
                __builder.AddContent(55, why);
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        else
        {
            __builder.OpenElement(56, "span"); __builder.AddAttribute(57, "class", "hlp-rate");
            __builder.AddContent(58, t.Helped == true ? "Thank you." : "Thank you. The team will see that it did not.");
            __builder.CloseElement();
        }
        __builder.CloseElement();
    };

    /// <summary>
    /// Writes through the browser clipboard API; if that throws, nothing is marked as copied. After
    /// 2000 ms the mark is cleared only if it still names this pair. So if the user copies turn 0
    /// and then turn 1 within two seconds, the first timer leaves turn 1's mark alone.
    /// </summary>
    private async Task CopyAsync(int conversationId, int index, string answer)
    {
        try { await Js.InvokeVoidAsync("navigator.clipboard.writeText", answer); }
        catch (Exception e) when (e is not OperationCanceledException) { return; }
        _copied = (conversationId, index);
        StateHasChanged();
        await Task.Delay(2000);
        if (_copied == (conversationId, index)) _copied = null;
        StateHasChanged();
    }

    private async Task OnKeyDown(KeyboardEventArgs e)
    {
        // Plain Enter still inserts a newline, and only Ctrl+Enter asks.
        if (e.Key == "Enter" && e.CtrlKey) await AskAsync();
    }

    /// <summary>
    /// Trims the draft and refuses empty text or a second ask while one is pending. It clears the
    /// draft and sets Waiting before the await, then either records the answer or puts the question
    /// back with the error.
    /// </summary>
    private async Task AskAsync()
    {
        var question = State.Draft.Trim();
        if (question.Length is 0 || State.Waiting is not null) return;
        // A question after the conversation has ended or timed out begins a fresh conversation.
        if (Ended) State.NewConversation();
        // Setting Waiting before the await disables both the box and the Ask button, which stops a
        // duplicate ask from a double click.
        State.Waiting = question;
        State.Error = null;
        // The draft is cleared optimistically; the failure path restores the question.
        State.Draft = string.Empty;
        Help.AskChanged();
        // Captured before the request so that a reply for a sitting that has since changed can be
        // recognised and dropped.
        var sitting = State.Sitting;
        try
        {
            // The request carries the conversation id, so a follow-up joins the chain, and it is
            // null for a fresh one. Desktop also sends the reached centres, while phone sends
            // null.
            var answer = await Api.AskHelpAsync(new AskHelpRequest
            {
                ConversationId = State.ConversationId,
                Question = question,
                Screen = Help.Screen,
                Tab = Help.Tab,
                Product = Form.IsPhone ? "Phone" : "Desktop",
                Reach = Form.IsPhone ? null : Help.ReachedCentres,
                OwnRecord = Help.OnOwnRecord,
                AppVersion = Updates.CurrentVersion,
            });
            // If the sitting changed during the call, the reply is discarded, and AskChanged is
            // skipped as well.
            if (!State.IsStill(sitting)) return;
            State.Answered(answer);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            if (!State.IsStill(sitting)) return;
            State.Waiting = null;
            // The user's question goes back into the box next to the error message, so they can
            // retry without retyping.
            State.Draft = question;
            State.Error = e.Message;
        }
        // Runs after both success and failure, but not after the early returns for a stale
        // sitting.
        Help.AskChanged();
    }

    // The way to send a whole conversation rather than one exchange.
    private void SendToUs(int conversation)
    {
        // Opens the feedback flow prefilled with the conversation id, its number of exchanges and
        // its first question.
        Help.WantFeedback(FeedbackOpening.FromConversation(conversation, State.Turns.Count, State.Turns[0].Question));
    }

    private async Task RateAsync(int conversationId, int index, HelpTurnDto turn, bool helped, string? why = null)
    {
        // The rating is applied to the turn object in place before the call, so the footer moves
        // on at once even if the request later fails.
        turn.Helped = helped;
        turn.HelpedWhy = why;
        Help.AskChanged();
        // Turn is the zero-based position of the exchange in the conversation.
        try { await Api.RateHelpAnswerAsync(conversationId, new RateHelpRequest { Turn = index, Helped = helped, Why = why }); }
        catch (Exception e) when (e is not OperationCanceledException) { /* the rating is a kindness */ }
    }

    private void NewConversation()
    {
        // Starts a fresh chain in the shared state, and the box view re-renders with no turns.
        State.NewConversation();
        Help.AskChanged();
    }

    // The questions the account asked earlier. A conversation can have more than one exchange;
    // the list shows the first question with a count of the exchanges.
    private async Task OpenEarlier()
    {
        // The list view shows at once. History is fetched only while Earlier is null, and later
        // openings reuse the stored list as it is.
        State.ShowingEarlier = true;
        Help.AskChanged();
        if (State.Earlier is not null) return;
        _loadingEarlier = true;
        _earlierError = null;
        var sitting = State.Sitting;
        try
        {
            var conversations = await Api.GetMyHelpConversationsAsync();
            // The result is stored only if the sitting is unchanged; an error message is kept
            // either way.
            if (State.IsStill(sitting)) State.Earlier = conversations;
        }
        catch (Exception e) when (e is not OperationCanceledException) { _earlierError = e.Message; }
        // Loading is cleared in every case, so the spinner cannot stick after a failure.
        _loadingEarlier = false;
        Help.AskChanged();
    }

    private void CloseEarlier()
    {
        State.ShowingEarlier = false;
        Help.AskChanged();
    }

    // An earlier conversation from the list. The one on the screen is already there above.
    private void Read(HelpConversationDto conversation)
    {
        // Picking the live, unended conversation just returns to it; an ended one opens read-only
        // like any other.
        if (conversation.Id == State.ConversationId && !Ended) { CloseEarlier(); return; }
        State.Reading = conversation;
        Help.AskChanged();
    }

    private void CloseReading()
    {
        // Goes back to the history list; the history stays loaded.
        State.Reading = null;
        Help.AskChanged();
    }

    private void StartFromReading()
    {
        // Both views are cleared and a new conversation is begun, so the user lands on an empty
        // question box.
        State.Reading = null;
        State.ShowingEarlier = false;
        State.NewConversation();
        Help.AskChanged();
    }

    /// <summary>
    /// Injected services; the component holds no state of its own for them.
    /// </summary>
    [Inject] private IJSRuntime Js { get; set; } = null!;
    [Inject] private OfflineSignInFlow Offline { get; set; } = null!;
    [Inject] private IUpdateService Updates { get; set; } = null!;
    [Inject] private FormFactor Form { get; set; } = null!;
    [Inject] private AuthFlow Auth { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    [Inject] private HelpState Help { get; set; } = null!;

    private bool _loadingEarlier;
    private string? _earlierError;
    /// <summary>
    /// Set by CopyAsync to the pair most recently copied, and null when no Copied label should
    /// show.
    /// </summary>
    private (int ConversationId, int Turn)? _copied;
    /// <summary>
    /// The "hlp-q-" prefix plus a 32-digit hex Guid is cut to 14 characters, leaving eight hex
    /// digits. This gives each instance its own id to link the label and the textarea.
    /// </summary>
    private readonly string _boxId = $"hlp-q-{Guid.NewGuid():N}"[..14];
}
