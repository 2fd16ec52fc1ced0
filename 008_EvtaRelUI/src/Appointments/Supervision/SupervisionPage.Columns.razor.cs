using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client.Appointments;
using Raldalio.Core.Roster;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Appointments.Supervision;

public partial class SupervisionPage
{
    // a client's name, as the list of what a note is about shows it
    string ClientLabel(int clientId) => _page?.People.FirstOrDefault(r => r.Id == clientId)?.Name ?? "A client";

    // another staff member of a group supervision than the one the page is open on
    bool IsOtherSeat(ApptSupervisionSeatDto s) => _page is { Group: true } p && s.Id != p.Staff.Id;

    /// <summary>The notes written in the supervision, each as its card, and the box a new one is written in.</summary>
    RenderFragment NotesColumn(ApptSupervisionPageDto p) => b =>
    {
        b.OpenElement(0, "section"); b.AddAttribute(1, "class", "sv-col"); b.AddAttribute(2, "aria-labelledby", "sv-notes");
        b.AddMarkupContent(3, "<div class=\"sv-nhd\"><b class=\"sv-h2\" id=\"sv-notes\">Notes</b></div>");
        b.OpenElement(4, "div"); b.AddAttribute(5, "class", "sv-colb");
        foreach (var n in p.Notes)
        {
            b.AddContent(6, NoteCard(p, n));
        }
        b.CloseElement();
        if (p.CanCompose)
        {
            b.OpenElement(7, "div"); b.AddAttribute(8, "class", "sv-card");
            b.OpenElement(9, "select"); b.AddAttribute(10, "class", "sv-inp"); b.AddAttribute(11, "aria-label", "What the note is about");
            b.AddAttribute(12, "value", AboutValue(p));
            b.AddAttribute(13, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => OnAbout(e.Value as string)));
            foreach (var (value, label, _) in Abouts(p))
            { b.OpenElement(14, "option"); b.AddAttribute(15, "value", value); b.AddContent(16, label); b.CloseElement(); }
            b.CloseElement();
            b.OpenElement(17, "input"); b.AddAttribute(18, "class", "sv-inp"); b.AddAttribute(19, "placeholder", "Title (optional)");
            b.AddAttribute(20, "value", _title);
            b.AddAttribute(21, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => OnTitle(e.Value as string)));
            b.CloseElement();
            b.OpenElement(22, "textarea"); b.AddAttribute(23, "class", "sv-inp"); b.AddAttribute(24, "rows", "4");
            b.AddAttribute(25, "placeholder", ComposerHint(p)); b.AddAttribute(26, "aria-label", ComposerHint(p));
            b.AddAttribute(27, "value", _body);
            b.AddAttribute(28, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => OnBody(e.Value as string)));
            b.CloseElement();
            b.OpenElement(29, "button"); b.AddAttribute(30, "type", "button"); b.AddAttribute(31, "class", "sv-btn"); b.AddAttribute(32, "data-t", "fill");
            b.AddAttribute(33, "aria-disabled", Off(_busy || string.IsNullOrWhiteSpace(_body)));
            b.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveNoteAsync));
            b.AddContent(35, "Save the note");
            b.CloseElement();
            b.CloseElement();
        }
        b.CloseElement();
    };

    /// <summary>The group's sign-off: each staff member's time split between their clients, and the supervisors who did not come.</summary>
    RenderFragment GroupFinishBody(ApptSupervisionPageDto gp, GroupFinishSheet gf) => b =>
    {
        b.OpenElement(0, "div"); b.AddAttribute(1, "class", "sv-fin");
        foreach (var s in gf.Staff)
        {
            var split = GroupSplit(s);
            b.OpenElement(2, "span"); b.AddAttribute(3, "class", "sv-lb"); b.AddContent(4, s.Name); b.CloseElement();
            if (s.Rows.Count > 0 && split.Count == s.Rows.Count)
            {
                var slots = SupervisionRules.Slots(s.From, split.Select(m => m / 15).ToList());
                b.OpenComponent<DsTimeSplit>(5);
                b.AddComponentParameter(6, "Parts", s.Rows.Select((x, i) => new DsTimeSplit.Part(x.Name, SupervisionView.Span(slots[i].Start, slots[i].End))).ToList());
                b.AddComponentParameter(7, "Slices", split);
                b.AddComponentParameter(8, "SlicesChanged", EventCallback.Factory.Create<IReadOnlyList<int>>(this, v => GroupSplitChanged(s.StaffId, v)));
                b.AddComponentParameter(9, "Dial", s.Rows.Count > 1);
                b.AddComponentParameter(10, "Step", 15);
                b.AddComponentParameter(11, "Least", 15);
                b.AddComponentParameter(12, "Label", "Split of " + s.First + "'s time");
                b.AddComponentParameter(13, "Amount", (Func<int, string>)SupervisionView.Minutes);
                b.CloseComponent();
            }
            else if (s.Rows.Count > 0)
            {
                b.OpenElement(14, "span"); b.AddAttribute(15, "class", "sv-k"); b.AddAttribute(16, "data-tone", "warn"); b.AddAttribute(17, "role", "alert");
                b.AddContent(18, SupervisionView.GroupFinishBlocked(s.First, s.Quarters, s.Rows.Count));
                b.CloseElement();
            }
            else
            {
                b.OpenElement(19, "span"); b.AddAttribute(20, "class", "sv-k");
                b.AddContent(21, "No client is ticked for " + s.First + " yet: tick them on " + s.First + "'s tab first.");
                b.CloseElement();
            }
        }
        foreach (var s in gp.StaffSeats.Where(x => x.Quarters == 0))
        {
            b.OpenElement(22, "span"); b.AddAttribute(23, "class", "sv-k"); b.AddContent(24, s.First + ": " + SupervisionView.SeatLine(s, gp)); b.CloseElement();
        }
        b.AddMarkupContent(25, "<span class=\"sv-lb\">The supervisors</span>");
        b.OpenElement(26, "span"); b.AddAttribute(27, "class", "sv-k"); b.AddContent(28, SharedLine(gp, gf)); b.CloseElement();
        foreach (var s in gp.SupervisorSeats.Where(x => !x.Lead))
        {
            b.OpenComponent<DsInputCheckbox>(29);
            b.AddComponentParameter(30, "Label", s.First + " did not come");
            b.AddComponentParameter(31, "Checked", gf.Away.Contains(s.Id));
            b.AddComponentParameter(32, "CheckedChanged", EventCallback.Factory.Create<bool>(this, v => GroupAway(s.Id, v)));
            b.CloseComponent();
        }
        b.CloseElement();
    };
}
