/*
 * Turns a form record into the short English text shown around a form thread: a status tag with a
 * tone, a bar with a headline, a second line and buttons, and lines for each action. Status and
 * Bar both read the record's state, permissions and timeline. Each tries its cases in a fixed
 * order and returns on the first match, so earlier cases hide later ones. Bar leans on
 * AddDecisions and ApproveWord for the current step's buttons, and on the date helpers for every
 * date it shows. No state is kept between calls, and the current time is passed in, so the output
 * depends only on the arguments.
 */
using Raldalio.Application.DTOs.Forms;
using Raldalio.Core.Forms;
using EvtaRel.UI.Forms.Phone;
using System.Globalization;

namespace EvtaRel.UI.Forms;

/// <summary>
/// The words on the form desk: the status tag, the bar's two lines and its buttons, and the lines
/// for each action. Pure, so it stays apart from the page.
/// </summary>
public static class FormThreadWords
{
    /// <summary>
    /// Day and LongDay format with the invariant culture, so month and weekday names stay in
    /// English whatever the machine's culture; the fifth of March reads "5 Mar" here.
    /// </summary>
    public static string Day(DateTime d) => d.ToString("d MMM", CultureInfo.InvariantCulture);
    static string LongDay(DateTime d) => d.ToString("ddd d MMM", CultureInfo.InvariantCulture);

    /// <summary>d MMM in New Zealand time.</summary>
    public static string Stamp(DateTime d) => Raldalio.Core.Time.NzStamp.ToStamp(d, "d MMM");
    /// <summary>
    /// Same invariant date as Day plus a 24-hour time, so a due time of half past two on the fifth
    /// of March shows as "5 Mar 14:30".
    /// </summary>
    public static string When(DateTime d) => d.ToString("d MMM HH:mm", CultureInfo.InvariantCulture);

    /// <summary>Empty, not today, at the bar's size: the wording says how late without needing the number.</summary>
    public static string Age(DateTime since, DateTime now)
    {
        // Whole days by date, so anything from earlier today reads today and anything from yesterday 1 day.
        var days = (int)Math.Floor((now.Date - since.Date).TotalDays);
        // Example: since 3 March 23:00 and now 5 March 08:00 gives 2 whole days, so "2 days". A
        // since date later than now gives a negative count, which also reads "today".
        return days <= 0 ? "today" : days == 1 ? "1 day" : $"{days} days";
    }

    /// <summary>
    /// Returns the first space-separated word. A name made only of spaces splits to nothing, so the
    /// string comes back unchanged. A one-word fallback such as "Somebody" returns itself.
    /// </summary>
    static string First(string name) =>
        name.Split(' ', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() ?? name;

    /// <summary>
    /// Takes the last matching row in list order, which is the latest only while the timeline is
    /// kept in time order. Returns null when no row has that kind.
    /// </summary>
    static FormTimelineRowDto? Last(FormRecordDto r, string kind) =>
        r.Timeline.LastOrDefault(t => t.Kind == kind);

    /// <summary>Open actions from a send-back round that nobody has been given yet and nobody has done.</summary>
    public static bool ToGiveOut(FormRecordDto r) =>
        r.Row.State == FormRecordState.Open && r.Actions.Any(a => a.Round.HasValue && a.AssigneeId == null && a.DoneAt == null);

    public static ThreadStatus Status(FormRecordDto r, DateTime now)
    {
        var f = r.Row;
        // Arms are tried top to bottom. An Open form gets its own arm only when there are actions
        // to give out and a round sender is known; every other Open form falls to the default arm.
        // The second value is a tone string ("warn", "good", "bad" or empty) for the page to
        // style.
        return f.State switch
        {
            FormRecordState.Draft => r.SentLink is { } draft ? new ThreadStatus("With " + draft.Name + " to fill in", "warn")
                : new ThreadStatus("Draft", ""),
            FormRecordState.Open when ToGiveOut(r) && r.RoundBy is { } roundBy => new ThreadStatus("Sent back by " + roundBy, "warn"),
            FormRecordState.WaitingOnActions => new ThreadStatus("Waiting on actions", "warn"),
            FormRecordState.Closed when f.Result == FormResult.Approved && r.LeaveFirstLastDay is not null => new ThreadStatus(f.Status + " · ended early", "good"),
            FormRecordState.Closed => new ThreadStatus(f.Status, f.Result == FormResult.Approved ? "good" : "bad"),
            FormRecordState.Withdrawn => new ThreadStatus("Withdrawn", ""),
            _ => r.AskedName is { } asked ? new ThreadStatus("Asked: " + asked + " · " + Age(r.AskedAt ?? now, now), "warn")
                : f.Status == "Sent back" ? new ThreadStatus("Sent back to " + f.AuthorName, "warn")
                : f.Status == "Cancellation requested" ? new ThreadStatus("Cancellation requested", "bad")
                : f.Status == "End early requested" ? new ThreadStatus("End early requested", "warn")
                : new ThreadStatus("Waiting on " + (f.WaitingOn ?? "the next step"), f.Overdue ? "bad" : "warn"),
        };
    }

    /// <summary>
    /// One line that says where this form stands and what a click does to it.
    /// </summary>
    public static ThreadBar Bar(FormRecordDto r, DateTime now, IReadOnlyDictionary<string, FormValue>? typed = null)
    {
        var f = r.Row;
        var buttons = new List<ThreadButton>();
        string? due = null;
        // due stays null without a due date. Several branches below use it as their second line,
        // so those lines are then empty.
        if (f.DueAt is { } atDue)
            due = (f.Overdue ? "Overdue since " : "Due ") + When(atDue);

        // A draft sent out as a link returns here before any other case, so only the link buttons
        // show, even to someone who could write.
        if (f.State == FormRecordState.Draft && r.SentLink is { } link)
        {
            if (link.CanRevoke) buttons.Add(new ThreadButton(ThreadAct.CancelLink, "Cancel the link", "d"));
            if (link.CanSendAgain) buttons.Add(new ThreadButton(ThreadAct.SendLinkAgain, "Send it again"));
            var kv = "Sent to " + link.Name + " · " + link.State;
            // The expiry day shows only while the link can still be revoked and has an expiry
            // date.
            var la = link is { CanRevoke: true, ExpiresAt: { } exp } ? "The link works until " + Day(exp) + ". It comes here when they send it back."
                : "It comes here when they send it back.";
            return new ThreadBar(kv, la, buttons);
        }

        if (r.CanGiveOut && r.WriteStep is not null)
        {
            // Uses the same test as ToGiveOut: round actions with no assignee that are not done.
            // Three gives "3 actions" and one gives "1 action".
            var mine = r.Actions.Count(a => a.Round is not null && a.AssigneeId is null && a.DoneAt is null);
            if (r.Decisions.Contains(FormDecision.Ask)) buttons.Add(new ThreadButton(ThreadAct.Ask, "Reply"));
            // Name the thing being given, not the panel doing it: the button reads where you are going.
            buttons.Add(new ThreadButton(ThreadAct.GiveOut, "Give out actions", "p"));
            return new ThreadBar($"{r.RoundBy ?? "Sign-off"} sent it back with {mine} {(mine == 1 ? "action" : "actions")}. Give each one to a person.",
                r.RoundNote is { Length: > 0 } msg ? "“" + msg + "”" : due, buttons);
        }
        if (r.CanWrite && r.WriteStep is null && f.State == FormRecordState.Draft)
        {
            if (r.CanDiscard) buttons.Add(new ThreadButton(ThreadAct.Discard, "Discard draft", "d"));
            buttons.Add(new ThreadButton(ThreadAct.Save, "Save"));
            // The primary button is Take it again only when a quiz allows a retake, otherwise
            // Send. Discard comes first, and only when allowed.
            buttons.Add(r.Quiz is { MayTakeAgain: true } ? new ThreadButton(ThreadAct.TakeQuizAgain, "Take it again", "p")
                : new ThreadButton(ThreadAct.Send, "Send", "p"));
            // The type name is lowered, so "Leave request" reads "Your leave request, not sent
            // yet".
            return new ThreadBar($"Your {f.TypeName.ToLowerInvariant()}, not sent yet", "Nothing is sent until you press Send.", buttons);
        }
        // Drafts have already returned above, so this case is a writer holding a form that was
        // sent back to them.
        if (r.CanWrite && r.WriteStep is null)
        {
            var back = Last(r, "Sent back");
            if (r.CanWithdraw) buttons.Add(new ThreadButton(ThreadAct.Withdraw, "Withdraw"));
            buttons.Add(new ThreadButton(ThreadAct.Save, "Save"));
            buttons.Add(new ThreadButton(ThreadAct.ReplyAndSend, "Reply and send on", "p"));
            // The headline comes from the latest Sent back row: with its note, without one, or a
            // plain line when no such row exists.
            var head = back is null ? "Sent back to you"
                : back.Note is { Length: > 0 } note ? "Sent back to you by " + back.Who + ": “" + note + "”"
                : "Sent back to you by " + back.Who;
            return new ThreadBar(head,
                "Make the change, then press Reply and send on. Saving keeps your changes but does not send it. It stays with you until you send it on, then it goes back to " + (r.SentBackFrom ?? "the step that sent it back") + ".", buttons);
        }

        if (r.CanReply)
        {
            buttons.Add(new ThreadButton(ThreadAct.HandBack, "Hand back without replying"));
            buttons.Add(new ThreadButton(ThreadAct.Reply, "Reply", "p"));
            var who = r.AskedByName ?? "Somebody";
            // With no asker named, "Somebody" is used, and First of it stays "Somebody".
            return new ThreadBar(r.AskedNote is { Length: > 0 } q ? who + " asked you: “" + q + "”" : who + " asked you about this form",
                "Only your reply is needed. The decision stays with " + First(who) + ".", buttons);
        }

        if (r.WriteStep is { } step)
        {
            // The step name falls back to "This step" when the body has no step for the current
            // key.
            var stepName = r.Body.Step(step)?.Name ?? "This step";
            if (r.CanRaiseLinked) buttons.Add(new ThreadButton(ThreadAct.RaiseLinked, "Raise a linked form"));
            // Decision buttons are added after Raise a linked form, so that button, when present,
            // comes first.
            AddDecisions(r, buttons, typed);
            if (r.Round > 0)
            {
                // In a send-back round, the latest row other than "Sent on" decides the text. If
                // it is "Actions done", the bar asks for sign-off and lists any still-open actions
                // that are not required, or shows the due line when none are open.
                var sent = r.Timeline.LastOrDefault(t => t.Kind != "Sent on");
                if (sent?.Kind == "Actions done")
                {
                    var open = r.Actions.Where(a => a.DoneAt is null).ToList();
                    return new ThreadBar("Every required action is done. Check them and send it on for sign-off.", open.Count == 0 ? due
                        : "Still open, not needed to close: " + string.Join(" · ", open.Select(a => a.What + " · " + (a.AssigneeName ?? "nobody named"))), buttons);
                }
            }
            // An unanswered question from this user replaces the turn line. The date falls back to
            // now when AskedAt is missing.
            if (r.AskedName is { } askedName)
                return new ThreadBar("Waiting on " + askedName + "'s reply", "You asked on " + Stamp(r.AskedAt ?? now) + ". You can still decide without it.", buttons);
            // "Sent on" and "Action added" rows are skipped, so the turn line reflects the last
            // real move. Unknown kinds fall to the plain or shared wording.
            var latest = r.Timeline.LastOrDefault(t => t.Kind is not ("Sent on" or "Action added"));
            var turn = latest?.Kind switch
            {
                "Resubmitted" => latest.Who + " replied to your send-back",
                "Replied" => latest.Who + " replied to your question",
                "Handed back" => latest.Who + " handed it back without replying",
                "Handed on" => latest.Who + " handed it to you",
                _ => r.SharedWith is null ? stepName + " is yours" : stepName + " is with you and " + Others(r.SharedOthers),
            };
            return new ThreadBar("Your turn: " + turn,
                string.Join(" · ", new[] { due, "you act at " + stepName, SharedLine(r) }.Where(x => x is not null)), buttons);
        }

        if (r.CanDecideCancellation)
        {
            var asked = Last(r, "Cancellation requested");
            buttons.Add(new ThreadButton(ThreadAct.KeepAfterCancellation, "Decline"));
            buttons.Add(new ThreadButton(ThreadAct.ApproveCancellation, "Approve cancellation", "p"));
            // The headline names the latest requester and adds their quoted note when it is not
            // empty. With no request row it reads "Cancellation requested".
            return new ThreadBar(asked is not null ? asked.Who + " asked to cancel it" + (asked.Note is { Length: > 0 } why ? ": “" + why + "”" : "") : "Cancellation requested",
                "It is closed until you decide. Approving marks it Cancelled; declining leaves it as it closed.", buttons);
        }

        // EndEarlyBack holds the requested first day back. Someone who can decide gets Decline and
        // Approve; anyone else sees a waiting line.
        if (r.EndEarlyBack is { } wanted)
        {
            var asked = Last(r, "End early requested");
            if (r.CanDecideEndEarly)
            {
                buttons.Add(new ThreadButton(ThreadAct.DeclineEndEarly, "Decline"));
                buttons.Add(new ThreadButton(ThreadAct.ApproveEndEarly, "Approve and shorten", "p"));
                return new ThreadBar((asked?.Who ?? "Someone") + " asked to end this leave early" + (asked?.Note is { Length: > 0 } why ? ": “" + why + "”" : ""),
                    "First day back " + LongDay(wanted) + ". Approving shortens the leave. Declining leaves it as approved.", buttons);
            }
            var decider = f.WaitingOn ?? "the next step";
            if (r.CanWithdrawEndEarly) buttons.Add(new ThreadButton(ThreadAct.WithdrawEndEarly, "Withdraw the request"));
            // mineAsked holds when the viewer is the author and the latest request row was the
            // author's own, or when there is no such row. theirs holds when someone who is not the
            // author can withdraw, so the line reads "You asked".
            var mineAsked = r.Row.IsMine && (asked is null || asked.Who == r.Row.AuthorName);
            var theirs = !r.Row.IsMine && r.CanWithdrawEndEarly;
            return new ThreadBar("Waiting on " + decider,
                mineAsked ? $"You asked to come back on {LongDay(wanted)}. Your leave stands as approved until {decider} decides."
                    : $"{(theirs ? "You" : asked?.Who ?? "Someone")} asked for the leave to end, with {LongDay(wanted)} the first day back. It stands as approved until {decider} decides.",
                buttons);
        }

        if (f.State == FormRecordState.WaitingOnActions)
        {
            var required = r.Actions.Where(a => a.DoneAt is null && a.MustBeDone).ToList();
            var own = r.Actions.FirstOrDefault(a => a.DoneAt is null && a.IsMine);
            // The viewer's first open action in list order takes over the bar with Mark done,
            // ahead of the overall counts.
            if (own is not null)
            {
                buttons.Add(new ThreadButton(ThreadAct.MarkDone, "Mark done", "p"));
                return new ThreadBar(own.RaisedBy + " gave you an action: " + own.What, ActionDue(own, now), buttons);
            }

            // Only required actions count, and days are compared by date alone, so an action due
            // today is not yet overdue.
            var overdue = required.Where(a => a.DueDate is { } d && d.Date < now.Date).ToList();
            return new ThreadBar(
                r.Round > 0 ? $"Round {r.Round} · {required.Count} required {(required.Count == 1 ? "action" : "actions")} left, then it goes back to the review"
                : $"Approved · {required.Count} {(required.Count == 1 ? "action" : "actions")} left before it closes",
                overdue.Count switch { 0 => null, 1 => "One is overdue: " + overdue[0].What + ", " + (overdue[0].AssigneeName ?? "nobody named") + ", due " + Day(overdue[0].DueDate!.Value), _ => overdue.Count + " are overdue" },
                buttons);
        }

        // The is-pattern binds the or, so this reads CanRaiseLinked and a state of Open or Closed.
        // These buttons are shared by every case below.
        if (r.CanRaiseLinked && f.State is FormRecordState.Open or FormRecordState.Closed) buttons.Add(new ThreadButton(ThreadAct.RaiseLinked, "Raise a linked form"));
        if (r.CanAskEndEarly) buttons.Add(new ThreadButton(ThreadAct.EndLeaveEarly, "End leave early"));
        if (r.CanRequestCancellation) buttons.Add(new ThreadButton(ThreadAct.RequestCancellation, "Request cancellation"));
        if (r.CanWithdraw) buttons.Add(new ThreadButton(ThreadAct.Withdraw, "Withdraw"));
        switch (f.State)
        {
            case FormRecordState.Closed:
                // The closing row is the latest Approved, Acknowledged, Declined or Cancelled
                // entry. Its name is left out when the row is missing or the name is empty.
                var end = r.Timeline.LastOrDefault(t => t.Kind is "Approved" or "Acknowledged" or "Declined" or "Cancelled");
                var by = end is null || end.Who.Length == 0 ? "" : " by " + end.Who;
                // "every action done" is added only when there is at least one action and all of
                // them are done. No actions adds nothing.
                var leftover = r.Actions.Count > 0 && r.Actions.All(a => a.DoneAt is not null) ? " · every action done" : "";
                // The shortened-leave line needs an approved result with both the planned and the
                // new last day present, otherwise it stays null.
                var ask = f.Result is FormResult.Approved && r.LeaveFirstLastDay is { } planned && r.LeaveLastDay is { } snapped
                    ? "Ended early: it now ends on " + LongDay(snapped) + ", not " + LongDay(planned) + "."
                    : null;
                return new ThreadBar(f.Status + by + " on " + Stamp(f.ClosedAt ?? now) + leftover, ask, buttons);
            case FormRecordState.Withdrawn:
                return new ThreadBar("Withdrawn by " + f.AuthorName + " on " + Stamp(f.ClosedAt ?? now), null, buttons);
            case FormRecordState.Open when r.SentBackFrom is { } from:
                // What was sent back, by whom, since when, so a form sent back reads as itself rather
                // than as one waiting on a step.
                var back = Last(r, "Sent back");
                // Both the date and the sender are left out when there is no Sent back row, and
                // the sender alone when its name is empty.
                var since = back is null ? "" : " since " + Day(back.At);
                var sender = back is null || back.Who.Length == 0 ? "" : ", sent back by " + back.Who;
                return new ThreadBar("With " + f.AuthorName + since + sender,
                    "Nothing happens until " + First(f.AuthorName) + " presses Reply and send on. Then it goes back to " + from + ".", buttons);
        }

        // Fallback for every other state. An open question takes the second line, otherwise the
        // due line.
        return new ThreadBar("Waiting on " + (f.WaitingOn ?? "the next step"),
            r.AskedName is { } asker ? "Asked " + asker + " a question" : due, buttons);
    }

    /// <summary>
    /// One reads "1 other" and two read "2 others".
    /// </summary>
    static string Others(int count) => count == 1 ? "1 other" : $"{count} others";

    /// <summary>
    /// Null when the step is not shared, so Bar's join drops it.
    /// </summary>
    public static string? SharedLine(FormRecordDto r) =>
        r.SharedWith is null ? null : "it went to " + r.SharedWith + ", and leaves everyone's list once one of you does it";

    static void AddDecisions(FormRecordDto r, List<ThreadButton> buttons, IReadOnlyDictionary<string, FormValue>? typed = null)
    {
        // Decisions keep the order they have in r.Decisions. Approve and Acknowledge are held back
        // so the primary buttons land last, after Save.
        foreach (var decision in r.Decisions.Where(d => d is not (FormDecision.Approve or FormDecision.Acknowledge)))
        {
            buttons.Add(decision switch
            {
                FormDecision.SendBack => new ThreadButton(ThreadAct.SendBack, "Send back"),
                FormDecision.Ask => new ThreadButton(ThreadAct.Ask, "Ask someone"),
                FormDecision.HandOn => new ThreadButton(ThreadAct.HandOn, "Hand on"),
                FormDecision.SendBackWithActions => new ThreadButton(ThreadAct.SendBackWithActions, "Send back with actions"),
                FormDecision.MoreActions => new ThreadButton(ThreadAct.MoreActions, "More actions"),
                _ => new ThreadButton(ThreadAct.Decline, "Decline", "d"),
            });
        }
        buttons.Add(new ThreadButton(ThreadAct.Save, "Save"));
        if (r.Decisions.Contains(FormDecision.Approve))
            buttons.Add(new ThreadButton(ThreadAct.Approve, ApproveWord(r, typed), "p"));
        if (r.Decisions.Contains(FormDecision.Acknowledge))
            buttons.Add(new ThreadButton(ThreadAct.Acknowledge, "Acknowledge", "p"));
    }

    /// <summary>The approve button's word: the step's own, else whether approving sends it on or closes it.</summary>
    public static string ApproveWord(FormRecordDto r, IReadOnlyDictionary<string, FormValue>? typed = null)
    {
        // When this check reports true, "Apply" wins over every other rule below.
        if (PfChangeRules.Deciding(r))
            return "Apply";
        // A non-empty word set on the current step beats the computed one.
        if (r.WriteStep is { } current && r.Body.Step(current)?.ApproveWord is { Length: > 0 } word)
            return word;
        // "Approve" is used when the form has no levels, when no step is current, or when the
        // current step is the body's last step.
        if (r.Body.Levels is null || r.WriteStep is not { } at || r.Body.Steps.LastOrDefault()?.Key == at)
            return "Approve";
        // The level comes from the typed values when they are passed, else from the stored
        // answers. A next step for that level makes the button "Send on"; none makes it "Close".
        var level = FormRules.LevelOf(r.Body, typed ?? r.Answers);
        return FormRules.NextStep(r.Body, at, level) is not null ? "Send on" : "Close";
    }

    /// <summary>The level chosen and where it came from: the worst consequence row, or raised at review.</summary>
    public static string? LevelFrom(FormRecordDto r)
    {
        var consequence = FormConsequences.FieldOf(r.Body);
        // Returns null unless the body has a consequence field, a levels setting and the scale
        // field it names.
        if (consequence is null || r.Body.Levels is not { } levels || r.Body.Field(levels.Field) is not { } scale)
            return null;
        // Also null when the consequence has no answer or no worst row comes back for it.
        if (!r.Answers.TryGetValue(consequence.Key, out var value) || FormConsequences.WorstRow(scale, value) is not { } worst)
            return null;
        // The chosen level is the first key of the level field's answer. A missing answer gives
        // null.
        var level = r.Answers.TryGetValue(levels.Field, out var chosen) ? chosen.Keys.FirstOrDefault() : null;
        if (level is null)
            return null;
        // The scale's display name is used when found, otherwise the raw key.
        var name = scale.ScaleLevels.FirstOrDefault(l => l.Key == level)?.Name ?? level;
        // A level equal to the worst row's level reads as set by that row. Any other level reads
        // as raised at review.
        return level == FormConsequences.LevelOf(worst)
            ? name + " from " + FormConsequences.SetBy(worst)
            : name + ", raised at review";
    }

    public static string ActionDue(FormActionDto a, DateTime now) =>
        a.DueDate is not { } due ? "No due date"
        : due.Date < now.Date ? "Overdue · due " + Day(due)
        : "Due " + Day(due);

    public static string ActionMeta(FormActionDto a) =>
        string.Join(" · ", new[]
        {
            a.Round is { } round ? $"Round {round}" : null,
            a.AssigneeName ?? (a.Round.HasValue ? "No one yet" : "Nobody named"),
            a.DueDate is { } due ? "due " + Day(due) : null,
            a.MustBeDone ? "must be done before it closes" : a.Round.HasValue ? "not needed to close" : null,
        }.Where(x => x is not null));

    public static (string, string) ActionState(FormActionDto a, DateTime now)
    {
        // Done wins over overdue, so a late action that is finished reads "Done". The second value
        // is the tone: "done", "late" or empty.
        if (a.DoneAt is { } done)
            return ("Done " + Stamp(done), "done");
        if (a.DueDate is { } due && due.Date < now.Date)
            return ("Overdue · " + Age(due, now), "late");
        return ("Open", "");
    }
}
