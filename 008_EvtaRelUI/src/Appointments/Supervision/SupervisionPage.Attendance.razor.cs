/*
 * Loads one supervision for the chosen staff member, saves a note's action, and draws two cards:
 * who is in the room and how the time is split between the clients discussed. LoadAsync gets the
 * page from Api, and on success takes it, restores the draft and shares focus; on failure it
 * records a problem message. WhatCameOf reads the shared _finish state, turns its minute split
 * into time slots from p.Start, and draws one of three things: a warning when the split cannot
 * cover every row, a fixed list with an unclaimed row when every client is at their cap, or an
 * adjustable slider.
 */
using Raldalio.Core.Roster;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client.Appointments;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Appointments.Supervision;

public partial class SupervisionPage : ComponentBase, IDisposable
{
    enum JournalAct
    {
        Approve,
        Return,
        Save,
        SaveApprove,
    }

    /// <summary>
    /// The page is fetched again for this key and this member of staff. A fetch that fails leaves
    /// a problem message, not an exception.
    /// </summary>
    async Task LoadAsync()
    {
        // Any exception, including one from Take or RestoreDraft, becomes the load problem; _page
        // is not cleared then, so a page already shown stays.
        try
        {
            var answer = await Api.GetSupervisionAsync(Key, _staff);
            if (answer.Page is { } page)
            {
                // RestoreDraft and ShareFocusAsync run only after the new page is taken and the
                // old problem is cleared.
                Take(page);
                _loadProblem = null;
                RestoreDraft();
                await ShareFocusAsync();
            }
            else
            {
                _page = null;
                // Falls back to a fixed message when the answer carries neither a page nor a
                // problem.
                _loadProblem = answer.Problem ?? "That supervision did not open.";
            }

            // Called whether or not a page came back, but skipped when an exception jumps to the
            // catch.
            _freshnessSource?.Loaded();
        }
        catch (Exception x) { _loadProblem = x.Message; }
    }

    async Task SaveActionAsync(ApptSupervisionNoteDto n)
    {
        // A value typed in wins over the one saved on the note. Both are trimmed, so "  call GP "
        // is stored as "call GP". A blank result saves nothing.
        var what = (_actionWhat ?? n.ActionWhat)?.Trim();
        if (string.IsNullOrWhiteSpace(what)) return;
        // Each field falls back to the note on its own, so a typed due date can go with the saved
        // person.
        var by = _actionBy ?? n.ActionBy;
        var due = _actionDue ?? n.ActionDue;
        await ChangeNoteAsync(n, r =>
        {
            r.ActionWhat = what;
            r.ActionBy = by;
            r.ActionDue = due;
        });
        // The drafts are cleared only when ChangeNoteAsync left no problem, so a failed save keeps
        // what was typed.
        if (_problem is null)
        {
            _actionDraft = null;
            _actionWhat = null;
        }
    }

    // Who sits in the supervision - the lead, who else was there. A manager can change the lead
    // from here, where the supervision allows it.
    RenderFragment WhoIsHere(ApptSupervisionPageDto p) => __builder =>
    {
        // Lead changes need both a manager and a supervision that allows them; every button below
        // also checks this.
        var canEdit = p.IsManager && SupervisionView.LeadCanChange(p);
        __builder.OpenElement(960, "section"); __builder.AddAttribute(961, "class", "sv-card"); __builder.AddAttribute(962, "aria-labelledby", "sv-here");
        __builder.OpenElement(963, "span"); __builder.AddAttribute(964, "class", "sv-sh"); __builder.AddMarkupContent(965, "<b class=\"sv-h2\" id=\"sv-here\">Who is here</b>");
        __builder.OpenElement(966, "span"); __builder.AddAttribute(967, "class", "sv-k"); __builder.AddContent(968, p.StaffSeats.Count(s => s.TappedAt is not null) + " of " + p.StaffSeats.Count + " staff tapped I'm here"); __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(969, "\r\n            ");

        __builder.OpenElement(970, "div");
        foreach (var s in p.StaffSeats)
        {
            // data-done turns to "1" once the seat has a TappedAt time.
            __builder.OpenElement(971, "div"); __builder.AddAttribute(972, "class", "sv-ag"); __builder.AddAttribute(973, "data-done", s.TappedAt is null ? "0" : "1");
            __builder.OpenElement(974, "span"); __builder.AddAttribute(975, "class", "sv-agt");
            __builder.OpenElement(976, "span"); __builder.AddAttribute(977, "class", "sv-v"); __builder.AddContent(978, s.Name); __builder.CloseElement();
            __builder.OpenElement(979, "span"); __builder.AddAttribute(980, "class", "sv-k"); __builder.AddContent(981, SupervisionView.SeatLine(s, p)); __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement(); // row
        }
        foreach (var s in p.SupervisorSeats)
        {
            __builder.OpenElement(982, "div"); __builder.AddAttribute(983, "class", "sv-ag");
            __builder.OpenElement(984, "span"); __builder.AddAttribute(985, "class", "sv-agt");
            __builder.OpenElement(986, "span"); __builder.AddAttribute(987, "class", "sv-v"); __builder.AddContent(988, s.Name); __builder.CloseElement();
            __builder.OpenElement(989, "span"); __builder.AddAttribute(990, "class", "sv-k"); __builder.AddContent(991, SupervisionView.SupervisorLine(s)); __builder.CloseElement();
            __builder.CloseElement();
            // Only a lead who may edit sees "Make lead", and only on the other supervisors' rows.
            if (canEdit && p.IsLead && !s.Lead)
            {
                // aria-disabled marks the button as busy without removing the click handler, so
                // the click still reaches LeadAsync.
                __builder.OpenElement(992, "button"); __builder.AddAttribute(993, "type", "button"); __builder.AddAttribute(994, "class", "sv-btn sv-mini"); __builder.AddAttribute(995, "aria-disabled", Off(_busy)); __builder.AddAttribute(996, "aria-label", "Make " + s.Name + " the lead"); __builder.AddAttribute(997, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => LeadAsync(s.Id))); __builder.AddContent(998, "Make lead"); __builder.CloseElement();
            }
            __builder.CloseElement(); // row
        }
        __builder.CloseElement();

        // Taking the lead passes 0 to LeadAsync rather than a seat's Id.
        if (canEdit && p.CanTakeLead)
        {
            __builder.OpenElement(999, "button");
            __builder.AddAttribute(1000, "type", "button"); __builder.AddAttribute(1001, "class", "sv-btn"); __builder.AddAttribute(1002, "aria-disabled", Off(_busy));
            __builder.AddAttribute(1003, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => LeadAsync(0)));
            __builder.AddContent(1004, "Take the lead");
            __builder.CloseElement();
        }
        __builder.CloseElement(); // section
    };

    /// <summary>
    /// How the supervision's time is split between the clients it was about, in quarter-hours of
    /// at least 15 minutes each, and the choice of who it was about.
    /// </summary>
    RenderFragment WhatCameOf(ApptSupervisionPageDto p) => __builder =>
    {
        // Without finish state the whole card draws nothing.
        if (_finish is not { } fin) return;
        // split holds minutes per client row. Slots needs quarter-hours, so [30, 15] becomes [2,
        // 1], laid out one after another from p.Start.
        var split = FinishSplit(p, fin);
        var slots = SupervisionRules.Slots(p.Start, split.Select(m => m / 15).ToList());
        // The blocked reason is worked out only when the split has fewer or more entries than
        // there are rows.
        var blocked = split.Count == fin.Rows.Count ? null : SupervisionView.FinishBlocked(fin.Rows, Caps(p), p.Quarters);
        __builder.OpenElement(346, "div"); __builder.AddAttribute(347, "class", "sv-fin");
        // A split that does not match the rows is shown as an alert, and no list or slider is
        // drawn.
        if (split.Count != fin.Rows.Count)
        {
            __builder.OpenElement(348, "span"); __builder.AddAttribute(349, "class", "sv-k"); __builder.AddAttribute(350, "data-tone", "warn"); __builder.AddAttribute(351, "role", "alert");
            __builder.AddContent(352, blocked);
            __builder.CloseElement();
        }
        else if (fin.Rows.Count > 0 && AllAtCaps(p, fin))
        {
            // Every client is at their cap: the time left over is a row of its own, not claimed.
            var unclaimed = p.Quarters - split.Sum() / 15;
            __builder.OpenElement(353, "ul"); __builder.AddAttribute(354, "class", "sv-finfix"); __builder.AddAttribute(355, "aria-label", "Split of the supervision's time");
            // slots and split are indexed in step with fin.Rows; this branch is reached only when
            // their counts match.
            for (var i = 0; i < fin.Rows.Count; i++)
            {
                __builder.OpenElement(356, "li");
                __builder.OpenElement(357, "span"); __builder.AddContent(358, fin.Rows[i].Name); __builder.CloseElement();
                __builder.OpenElement(359, "span"); __builder.AddAttribute(360, "class", "sv-k"); __builder.AddContent(361, SupervisionView.Span(slots[i].Start, slots[i].End)); __builder.CloseElement();
                __builder.OpenElement(362, "b"); __builder.AddContent(363, SupervisionView.Minutes(split[i])); __builder.CloseElement();
                __builder.CloseElement();
            }
            // With 4 quarters and a split of [15, 15], the unclaimed row shows 4 − 2 = 2 quarters,
            // that is 30 minutes.
            __builder.OpenElement(364, "li"); __builder.AddAttribute(365, "data-none", "1");
            __builder.AddMarkupContent(366, "<span>Not claimed</span>");
            __builder.AddMarkupContent(367, "<span class=\"sv-k\">paid, no client has hours left for it</span>");
            __builder.OpenElement(368, "b"); __builder.AddContent(369, SupervisionView.Minutes(unclaimed * 15)); __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
        else if (fin.Rows.Count > 0)
        {
            __builder.OpenComponent<DsTimeSplit>(370);
            // Each part pairs a client's name with the clock span of its slot.
            __builder.AddComponentParameter(371, "Parts", fin.Rows.Select((x, i) => new DsTimeSplit.Part(x.Name, SupervisionView.Span(slots[i].Start, slots[i].End))).ToList());
            __builder.AddComponentParameter(372, "Slices", split);
            // Every move of the slider goes through FinishSlid with the new list of minutes.
            __builder.AddComponentParameter(373, "SlicesChanged", EventCallback.Factory.Create<IReadOnlyList<int>>(this, v => FinishSlid(p, fin, v)));
            // With a single client there is nothing to divide against, so the dial stands down.
            __builder.AddComponentParameter(374, "Dial", fin.Rows.Count > 1);
            __builder.AddComponentParameter(375, "Step", 15); // one quarter-hour
            // No client can be slid below one quarter-hour.
            __builder.AddComponentParameter(376, "Least", 15);
            __builder.AddComponentParameter(377, "Label", "Split of the supervision's time");
            __builder.AddComponentParameter(378, "Amount", (Func<int, string>)SupervisionView.Minutes);
            __builder.CloseComponent();
            // "Share it evenly" shows only when there is more than one client and the split
            // differs from EvenSplit.
            if (fin.Rows.Count > 1 && !split.SequenceEqual(EvenSplit(p, fin.Rows)))
            {
                __builder.OpenElement(379, "button"); __builder.AddAttribute(380, "type", "button"); __builder.AddAttribute(381, "class", "sv-add");
                // The button feeds the even split through the same FinishSlid path that the slider
                // uses.
                __builder.AddAttribute(382, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => FinishSlid(p, fin, EvenSplit(p, fin.Rows))));
                __builder.AddContent(383, "Share it evenly");
                __builder.CloseElement();
            }
        }

        if (fin.Offer.Count > 0)
        {
            __builder.OpenElement(384, "div"); __builder.AddAttribute(385, "class", "sv-finadd"); __builder.AddAttribute(386, "role", "group"); __builder.AddAttribute(387, "aria-labelledby", "sv-finadd");
            __builder.AddMarkupContent(388, "<span class=\"sv-lb\" id=\"sv-finadd\">Who did you talk about?</span>\r\n                        ");
            __builder.OpenElement(389, "div"); __builder.AddAttribute(390, "class", "sv-finlist");
            foreach (var o in fin.Offer)
            {
                // held means the client already has a row; spent means they have no row and CapOf
                // is below 1.
                var held = fin.Rows.Any(x => x.Id == o.Id);
                var spent = !held && CapOf(o.Id) is < 1;
                __builder.OpenComponent<DsInputCheckbox>(391);
                __builder.AddComponentParameter(392, "Label", spent ? o.Name + " · no hours left" : o.Name);
                __builder.AddComponentParameter(393, "Checked", held);
                // A greyed checkbox says why it cannot be ticked, where a disabled one would say nothing.
                __builder.AddComponentParameter(394, "Disabled", !held && fin.Rows.Count >= p.Quarters || spent);
                __builder.AddComponentParameter(395, "CheckedChanged", EventCallback.Factory.Create<bool>(this, v => FinishTick(p, o, v)));
                __builder.CloseComponent();
            }
            __builder.CloseElement();
            // Announced once, not per choice.
            if (fin.Rows.Count >= p.Quarters)
            {
                __builder.OpenElement(396, "span"); __builder.AddAttribute(397, "class", "sv-k");
                // With 1 quarter this reads "holds 1 client"; with 3 it reads "holds 3 clients".
                __builder.AddContent(398, SupervisionView.Quarters(p.Quarters) + " holds " + (p.Quarters == 1 ? "1 client" : p.Quarters + " clients") + ", at least 15 min each. Untick one to tick another.");
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        __builder.CloseElement();
    };
}
