using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client.Appointments;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.CompilerServices;
using Microsoft.AspNetCore.Components.Rendering;
using Raldalio.Core.Roster;
using EvtaRel.UI.Components;

namespace EvtaRel.UI.Appointments.Supervision;

// Another design of parts of the page, moved aside from SupervisionPage.5.razor.cs: a contact
// line, a cadence chip and the manager's two buttons in the header (built: HeadActs; Contact, ContactKind, the page's Client and Cadence are
// declared nowhere; built: HeaderMeta of .10), and the two finish sheets as tables of accounts
// (built: GroupFinishBody, and WhatCameOf of .11).
public partial class SupervisionPage
{
    void OtherHeader(RenderTreeBuilder __builder)
    {
        __builder.AddAttribute(8, "TitleExtra", (RenderFragment)(__builder2 =>
        {
            // a group appointment is not held with anyone, so nothing here names one
            if (_page is { Client: not null } hc && !_page.Group)
            {
                __builder2.OpenComponent<Contact>(9);
                // Keyed on the appointment id, so moving to another appointment builds a fresh
                // contact line instead of reusing the old one's state.
                __builder2.SetKey(_page.Id.Value.Value);
                __builder2.AddComponentParameter(10, "Id", _page.Id.Value.Value);
                __builder2.AddComponentParameter(11, "Kind", ContactKind.Client);
                __builder2.AddComponentParameter(12, "ClassName", "app__contact-line");
                __builder2.CloseComponent();
            }
        }));
        __builder.AddAttribute(18, "MetaContent", (RenderFragment)(__builder2 =>
        {
            // The chip shows only when there is a cadence and CadenceChip gives it a tone; a null
            // tone hides the whole meta block.
            if (_page?.Cadence is { } sc && SupervisionView.CadenceChip(sc.Chip) is { } cc)
            {
                __builder2.OpenElement(19, "div");
                __builder2.AddAttribute(20, "class", "app__centre-meta");
                __builder2.AddAttribute(21, "data-block", "end");
                __builder2.OpenElement(22, "span");
                __builder2.AddAttribute(23, "class", "chip");
                __builder2.AddAttribute(24, "data-tone", cc);
                __builder2.AddAttribute(25, "data-tour", "supervision-cadence");
                // When the chip is "now", the asked-for interval is taken from Days rather than
                // DueInDays. Without an overdue cadence the title is only the initial and the
                // group.
                __builder2.AddAttribute(26, "title", SupervisionView.ClientInitial(sc.Client) + " · " + sc.Group + (sc.Overdue ? " · set " + SupervisionView.Days(sc.Days) + " ago, asked for every " + SupervisionView.Days(sc.Chip == "now" ? sc.Days : sc.DueInDays) : ""));
                __builder2.AddContent(27, SupervisionView.CadenceWords(sc.Chip));
                __builder2.AddMarkupContent(28, " <span class=\"chip-dot\"></span>");
                __builder2.CloseElement();
                __builder2.CloseElement();
            }
        }));
    }

    void OtherGroupSheet(RenderTreeBuilder __builder, ApptSupervisionPageDto gp, GroupFinishSheet gf)
    {
            __builder.AddAttribute(298, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.OpenElement(299, "div");
                __builder2.AddAttribute(300, "class", "sv-card2");
                __builder2.OpenElement(301, "table");
                __builder2.AddAttribute(302, "class", "app__table2");
                __builder2.AddMarkupContent(303, "<thead><tr><th>Worker</th><th>Time</th><th>The account for the claim</th></tr></thead>");
                __builder2.OpenElement(304, "tbody");
                foreach (var s in gf.Staff)
                {
                    // The split is worked out per worker and read by the same index as that
                    // worker's rows.
                    var split = GroupSplit(s.Rows);
                    for (var i = 0; i < s.Rows.Count; i++)
                    {
                        // The for loop's i is one variable shared by every pass. The handlers
                        // below need their own copy, or each would write to the row at the final
                        // count.
                        var index = i;
                        var r = s.Rows[index];
                        __builder2.OpenElement(305, "tr");
                        __builder2.OpenElement(306, "td");
                        // The worker's name appears only on the first of their rows, so the rows
                        // read as one group.
                        __builder2.AddContent(307, index == 0 ? s.Full : null);
                        __builder2.CloseElement();
                        __builder2.OpenElement(308, "td");
                        __builder2.AddAttribute(309, "class", "app__right");
                        // Under an hour is shown in minutes, 45 gives "45 min". From 60 up it is
                        // whole hours by integer division, 120 gives "2h" and 90 gives "1h".
                        __builder2.AddContent(310, split[index] < 60 ? $"{split[index]} min" : $"{split[index] / 60}h");
                        __builder2.CloseElement();
                        __builder2.OpenElement(311, "td");
                        __builder2.OpenElement(312, "textarea");
                        // The id holds both the worker and the row, so every textarea on the sheet
                        // has its own id.
                        __builder2.AddAttribute(313, "id", "grpfin-" + s.Id + "-" + index);
                        __builder2.AddAttribute(314, "class", "app__textarea");
                        __builder2.AddAttribute(315, "data-live", true);
                        __builder2.AddAttribute(316, "rows", "2");
                        __builder2.AddAttribute(317, "maxlength", "500");
                        __builder2.AddAttribute(318, "aria-label", "The account for the claim");
                        __builder2.AddAttribute(319, "value", BindConverter.FormatValue(r.Item2));
                        // Writes the typed account back into the same row and keeps its first item
                        // as it was.
                        __builder2.AddAttribute(320, "onchange", EventCallback.Factory.CreateBinder(this, value => s.Rows[index] = (s.Rows[index].Item1, value), r.Item2));
                        __builder2.SetUpdatesAttributeName("value");
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                    }
                }
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.CloseElement();
                if (groupBlocked)
                {
                    __builder2.OpenElement(321, "div");
                    __builder2.AddAttribute(322, "class", "bn-nop");
                    __builder2.AddMarkupContent(323, "<span class=\"bn-nop-k\">Not yet a clean pass</span><span class=\"bn-nop-v\">A job its social worker does not do, or more hours on it than they could.</span>");
                    __builder2.CloseElement();
                }
            }));
    }

    void OtherFinishSheet(RenderTreeBuilder __builder, ApptSupervisionPageDto fp, FinishSheet fin)
    {
            __builder.AddAttribute(345, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.OpenElement(346, "div");
                __builder2.AddAttribute(347, "class", "sv-card2");
                __builder2.OpenElement(348, "table");
                __builder2.AddAttribute(349, "class", "app__table2");
                __builder2.AddMarkupContent(350, "<thead><tr><th>Time</th><th>The account for the claim</th></tr></thead>");
                __builder2.OpenElement(351, "tbody");
                for (var i = 0; i < fin.Rows.Count; i++)
                {
                    // A copy of i for each row's handlers, for the same reason as on the group
                    // sheet.
                    var index = i;
                    var r = fin.Rows[index];
                    __builder2.OpenElement(352, "tr");
                    __builder2.OpenElement(353, "td");
                    __builder2.AddAttribute(354, "class", "app__right");
                    // Rows past the end of the split get an empty time cell instead of an index
                    // past its end.
                    __builder2.AddContent(355, index < split.Count ? (split[index] < 60 ? $"{split[index]} min" : $"{split[index] / 60}h") : null);
                    __builder2.CloseElement();
                    __builder2.OpenElement(356, "td");
                    // its own textarea rather than a shared one, so a second quarter's prefill reaches the page
                    __builder2.OpenElement(357, "textarea");
                    __builder2.AddAttribute(358, "id", "finaccount-" + index);
                    __builder2.AddAttribute(359, "class", "app__textarea");
                    __builder2.AddAttribute(360, "data-live", true);
                    __builder2.AddAttribute(361, "rows", "2");
                    __builder2.AddAttribute(362, "maxlength", "500");
                    __builder2.AddAttribute(363, "aria-label", "The account for the claim");
                    __builder2.AddAttribute(364, "value", BindConverter.FormatValue(r.Item2));
                    // Keeps the row's first item and replaces only its account text.
                    __builder2.AddAttribute(365, "onchange", EventCallback.Factory.CreateBinder(this, value => fin.Rows[index] = (fin.Rows[index].Item1, value), r.Item2));
                    __builder2.SetUpdatesAttributeName("value");
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                }
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.CloseElement();
                // The start-time picker appears only at the DayWork stage.
                if (dayish)
                {
                    __builder2.OpenElement(366, "div");
                    __builder2.AddAttribute(367, "class", "sv-reason");
                    // Keyed on the slot list, so a different list builds a new field and select
                    // instead of reusing the old one.
                    __builder2.SetKey(slots);
                    __builder2.OpenComponent<DsField>(368);
                    __builder2.AddComponentParameter(369, "Id", "finslot");
                    __builder2.AddComponentParameter(370, "Label", "Starts at");
                    __builder2.AddComponentParameter(371, "Help", "every other quarter is somebody else's work");
                    __builder2.AddComponentParameter(372, "ClassName", "sv-field");
                    __builder2.AddAttribute(373, "ChildContent", (RenderFragment)(__builder3 =>
                    {
                        __builder3.OpenComponent<DsSelect>(374);
                        __builder3.AddComponentParameter(375, "Id", "finslot");
                        __builder3.AddComponentParameter(376, "Options", slots);
                        __builder3.AddComponentParameter(377, "ClassName", "app__input");
                        __builder3.AddComponentParameter(378, "Value", pageDraft.Slot);
                        // The picked slot goes straight into pageDraft.Slot.
                        __builder3.AddComponentParameter(379, "ValueChanged", RuntimeHelpers.CreateInferredEventCallback(this, __value => pageDraft.Slot = __value, pageDraft.Slot));
                        __builder3.CloseComponent();
                    }));
                    __builder2.CloseComponent();
                    __builder2.CloseElement();
                }
                if (blocked is not null)
                {
                    __builder2.OpenElement(380, "div");
                    __builder2.AddAttribute(381, "class", "bn-nop");
                    __builder2.OpenElement(382, "span");
                    __builder2.AddAttribute(383, "class", "bn-nop-k");
                    __builder2.AddContent(384, blocked.Head);
                    __builder2.CloseElement();
                    __builder2.OpenElement(385, "span");
                    __builder2.AddAttribute(386, "class", "bn-nop-v");
                    __builder2.AddContent(387, blocked.Line);
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                }
            }));
    }

    void OtherActions(RenderTreeBuilder __builder2)
    {
            // Managers of a single session get two buttons. Group sessions get only the finish
            // button below, and everyone else gets none.
            if (_page is { IsManager: true, Group: false })
            {
                __builder2.OpenElement(23, "button");
                __builder2.AddAttribute(24, "type", "button");
                __builder2.AddAttribute(25, "class", "app__btn");
                __builder2.AddAttribute(26, "data-tour", "ap-support");
                // Both buttons lock while a request is in flight or once the stage is Confirmed,
                // so a confirmed meeting cannot be kept going or finished again.
                __builder2.AddAttribute(27, "disabled", _busy || _page.Stage == SupervisionStage.Finished);
                // aria-disabled mirrors disabled so assistive tools report the same locked state.
                __builder2.AddAttribute(28, "aria-disabled", Off(_busy || _page.Stage == SupervisionStage.Finished));
                __builder2.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => KeepGoingAsync(false)));
                __builder2.AddContent(30, SupervisionView.KeepGoingLabel(_page));
                __builder2.CloseElement();
                __builder2.OpenElement(31, "button");
                __builder2.AddAttribute(32, "type", "button");
                __builder2.AddAttribute(33, "class", "app__btn app__btn--primary");
                __builder2.AddAttribute(34, "data-tour", "ap-support-finish");
                __builder2.AddAttribute(35, "disabled", _busy || _page.Stage == SupervisionStage.Finished);
                __builder2.AddAttribute(36, "aria-disabled", Off(_busy || _page.Stage == SupervisionStage.Finished));
                __builder2.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenFinish));
                __builder2.AddContent(38, "Finish the meeting");
                __builder2.CloseElement();
            }
            else if (_page is { IsManager: true, Group: true })
            {
                // finishing writes every worker's note, so it asks first
                __builder2.OpenElement(39, "button");
                __builder2.AddAttribute(40, "type", "button");
                __builder2.AddAttribute(41, "class", "app__btn app__btn--primary");
                __builder2.AddAttribute(42, "data-tour", "ap-support-finish");
                __builder2.AddAttribute(43, "disabled", _busy || _page.Stage == SupervisionStage.Finished);
                __builder2.AddAttribute(44, "aria-disabled", Off(_busy || _page.Stage == SupervisionStage.Finished));
                __builder2.AddAttribute(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenFinish));
                __builder2.AddContent(46, "Finish the group supervision");
                __builder2.CloseElement();
            }
    }
}
