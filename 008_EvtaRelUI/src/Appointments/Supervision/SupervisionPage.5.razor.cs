using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client.Appointments;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.CompilerServices;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Raldalio.Core.Roster;
using System.Linq;
using EvtaRel.UI.Components;
using EvtaRel.UI.Shell;

namespace EvtaRel.UI.Appointments.Supervision;

public partial class SupervisionPage : ComponentBase, IDisposable
{
    /// <summary>
    /// Renders the page in a fixed order: header, viewer note, status band, leave reminders,
    /// keep-going confirm, problem line, body, then the group and single end sheets. The sequence
    /// numbers are fixed per call site so Blazor can diff each render against the last; a new
    /// element needs its own unused numbers.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        (string, string)? band = _page is null ? null : SupervisionView.Status(_page.Stage);

        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "sv");

        __builder.OpenComponent<DsCentreHeader>(2);
        __builder.AddComponentParameter(3, "Icon", "review");
        __builder.AddComponentParameter(4, "Title", _page is { } hp ? SupervisionView.Title(hp) : "Supervision");
        __builder.AddComponentParameter(5, "TitleTour", "supervision-head");
        __builder.AddComponentParameter(6, "State", band?.Item1);
        // Only the tones "ok" and "warn" are carried over; any other status tone, or none, shows
        // as neutral.
        __builder.AddComponentParameter(7, "StateTone", band?.Item2 == "ok" ? "good" : band?.Item2 == "warn" ? "warn" : "neutral");
        __builder.AddAttribute(18, "MetaContent", HeaderMeta);
        __builder.AddAttribute(22, "Actions", (RenderFragment)(__builder2 =>
        {
            // what the manager does from the head: how it is held, keep going, the claim and its finish
            __builder2.AddContent(0, HeadActs);
            // the record's own id, and a read-only chip for a viewer
            __builder2.AddContent(47, HeaderActions);
        }));
        __builder.CloseComponent();

        // reviewing a supervision names itself instead of reading as no signal at all
        if (_page is { IsViewer: true } page && page.Stage != SupervisionStage.Finished)
        {
            __builder.OpenElement(142, "div");
            __builder.AddAttribute(143, "class", "sv-band");
            __builder.AddAttribute(144, "role", "note");
            __builder.AddAttribute(145, "data-tone", "info");
            __builder.OpenElement(146, "span");
            __builder.OpenElement(147, "span");
            __builder.AddAttribute(148, "class", "sv-k");
            __builder.AddContent(149, SupervisionView.ViewerWords(page));
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }

        // BandOf may return null, in which case no status band is drawn.
        if (_page is { } supBand && SupervisionView.BandOf(supBand) is { } band2)
        {
            __builder.OpenElement(150, "div");
            __builder.AddAttribute(151, "class", "sv-band");
            __builder.AddAttribute(152, "data-tour", "supervision-band");
            __builder.AddAttribute(153, "role", "status");
            // Only staff get the info tone; for managers and viewers the attribute is left empty.
            __builder.AddAttribute(154, "data-tone", supBand.IsStaff ? "info" : "");
            __builder.OpenElement(155, "span");
            __builder.OpenElement(156, "b");
            __builder.AddAttribute(157, "class", "sv-v");
            __builder.AddContent(158, band2.Head);
            __builder.CloseElement();
            __builder.OpenElement(159, "span");
            __builder.AddAttribute(160, "class", "sv-k");
            __builder.AddContent(161, band2.Line);
            __builder.CloseElement();
            __builder.CloseElement();
            foreach (var a in band2.Acts)
            {
                __builder.OpenElement(162, "button");
                __builder.AddAttribute(163, "type", "button");
                __builder.AddAttribute(164, "class", "sv-btn");
                __builder.AddAttribute(165, "data-t", a.Primary ? "fill" : "");
                __builder.AddAttribute(166, "aria-disabled", Off(_busy));
                // Each button passes its own act's word; the foreach variable is fresh per pass,
                // so every button keeps its own word.
                __builder.AddAttribute(167, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => BandAsync(a.Act)));
                __builder.AddContent(168, a.Label);
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }

        // the dismissal of a "back from leave" reminder is in memory only
        if (_page is { } leaveReminderPage)
        {
            // Reminders are worked out against the local clock on each render, and the keys
            // already in _leaveSeen are passed in with them.
            foreach (var r in SupervisionView.LeaveReminders(leaveReminderPage, DateTime.Now, _leaveSeen))
            {
                __builder.OpenElement(169, "div");
                __builder.AddAttribute(170, "class", "sv-band");
                __builder.AddAttribute(171, "role", "alert");
                __builder.AddAttribute(172, "data-tone", "warn");
                __builder.OpenElement(173, "span");
                __builder.OpenElement(174, "b");
                __builder.AddAttribute(175, "class", "sv-v");
                __builder.AddContent(176, r.Head);
                __builder.CloseElement();
                __builder.OpenElement(177, "span");
                __builder.AddAttribute(178, "class", "sv-k");
                __builder.AddContent(179, r.Line);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(180, " ");
                __builder.OpenElement(181, "button");
                __builder.AddAttribute(182, "type", "button");
                __builder.AddAttribute(183, "class", "sv-btn");
                // Dismissing adds the reminder's key to _leaveSeen, and the next render is given
                // that set.
                __builder.AddAttribute(184, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _leaveSeen.Add(r.Key); }));
                __builder.AddContent(185, "Got it");
                __builder.CloseElement();
                __builder.CloseElement();
            }
        }

        // The dialog is open whenever a warning is pending. It goes away only when the confirm or
        // cancel handler clears _keepGoingWarning.
        if (_keepGoingWarning is { } warning && _page is { } keepPage)
        {
            __builder.OpenComponent<DsConfirm>(186);
            __builder.AddComponentParameter(187, "Open", true);
            __builder.AddComponentParameter(188, "Title", "Keep going anyway?");
            __builder.AddComponentParameter(189, "Body", warning);
            // The confirm label is the same text as the header's keep-going button, so both name
            // the same step.
            __builder.AddComponentParameter(190, "ConfirmLabel", SupervisionView.KeepGoingLabel(keepPage));
            __builder.AddComponentParameter(191, "CancelLabel", "Not now");
            __builder.AddComponentParameter(192, "OnConfirm", EventCallback.Factory.Create(this, () => KeepGoingAsync(true)));
            __builder.AddComponentParameter(193, "OnCancel", EventCallback.Factory.Create(this, () => { _keepGoingWarning = null; }));
            __builder.CloseComponent();
        }

        if (_problem is { } problem)
        {
            __builder.OpenElement(194, "div");
            __builder.AddAttribute(195, "class", "sv-problem");
            __builder.AddAttribute(196, "role", "alert");
            __builder.AddContent(197, problem);
            __builder.AddContent(198, " ");
            __builder.OpenElement(199, "button");
            __builder.AddAttribute(200, "type", "button");
            __builder.AddAttribute(201, "class", "sv-add");
            // Dismiss only clears the message; nothing is retried.
            __builder.AddAttribute(202, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _problem = null; }));
            __builder.AddContent(203, "Dismiss");
            __builder.CloseElement();
            __builder.CloseElement();
        }

        // Managers and viewers get the full two-column body. A page flagged as staff as well still
        // lands here, because this branch is checked first.
        if (_page is { } pg && (pg.IsManager || pg.IsViewer))
        {
            __builder.OpenElement(204, "div");
            __builder.AddAttribute(205, "class", "sv-body");
            // "1" tells the layout a records panel takes the first column; it is drawn only when a
            // records kind is chosen.
            __builder.AddAttribute(206, "data-ref", _kind is null ? "0" : "1");
            if (_kind is { } refKind)
            {
                __builder.AddContent(207, RecordsPanel(pg, refKind));
            }
            __builder.AddContent(208, NotesColumn(pg));
            __builder.AddMarkupContent(209, " ");
            __builder.AddContent(210, SideColumn(pg));
            __builder.CloseElement();
        }
        // the staff member, reading what has passed to them: one column, with their own actions beside it
        else if (_page is { IsStaff: true } rs)
        {
            __builder.OpenElement(211, "div");
            __builder.AddAttribute(212, "class", "sv-body");
            __builder.AddAttribute(213, "data-one", "1");
            // The side column is drawn only when there are actions for this person, and data-side
            // tells the layout whether to leave room for it.
            __builder.AddAttribute(214, "data-side", rs.YourActions.Count > 0 ? "1" : "0");
            __builder.OpenElement(215, "section");
            __builder.AddAttribute(216, "class", "sv-col");
            __builder.AddAttribute(217, "aria-labelledby", "sv-shared");
            __builder.OpenElement(218, "div");
            __builder.AddAttribute(219, "class", "sv-nhd");
            __builder.AddMarkupContent(220, "<b class=\"sv-h2\" id=\"sv-shared\">Notes shared with you</b>");
            __builder.OpenElement(221, "span");
            __builder.AddAttribute(222, "class", "sv-k");
            __builder.AddContent(223, "From ");
            __builder.AddContent(224, rs.Manager.Name);
            __builder.AddMarkupContent(225, " · ");
            __builder.AddContent(226, SupervisionView.Day(rs.Start));
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(227, " ");
            __builder.OpenElement(228, "div");
            __builder.AddAttribute(229, "class", "sv-colb");
            foreach (var n in rs.Notes)
            {
                __builder.OpenElement(230, "article");
                __builder.AddAttribute(231, "class", "sv-note");
                __builder.OpenElement(232, "div");
                __builder.AddAttribute(233, "class", "sv-nh");
                __builder.OpenElement(234, "span");
                __builder.AddAttribute(235, "class", "sv-nw");
                __builder.AddContent(236, n.AboutName);
                __builder.CloseElement();
                __builder.OpenElement(237, "span");
                __builder.AddAttribute(238, "class", "sv-k");
                // A draft note is prefixed with "Draft · " before its time, and gets the line
                // below as well.
                __builder.AddContent(239, SupervisionView.IsDraft(n) ? "Draft · " : "");
                __builder.AddContent(240, SupervisionView.Clock(n.WrittenAt));
                __builder.CloseElement();
                __builder.CloseElement();
                if (SupervisionView.IsDraft(n))
                {
                    __builder.OpenElement(241, "span");
                    __builder.AddAttribute(242, "class", "sv-k");
                    __builder.AddContent(243, SupervisionView.StaffDraftWords(rs.Manager.First));
                    __builder.CloseElement();
                }
                if (n.Title is { } nt)
                {
                    __builder.OpenElement(244, "h3");
                    __builder.AddAttribute(245, "class", "sv-nt");
                    __builder.AddContent(246, nt);
                    __builder.CloseElement();
                }
                __builder.OpenElement(247, "p");
                __builder.AddAttribute(248, "class", "sv-p");
                __builder.AddContent(249, n.Body);
                __builder.CloseElement();
                if (SupervisionView.ShowsActionUnder(n, rs))
                {
                    __builder.OpenElement(250, "span");
                    __builder.AddAttribute(251, "class", "sv-k");
                    __builder.AddContent(252, "An action: ");
                    __builder.AddContent(253, n.ActionWhat);
                    __builder.AddMarkupContent(254, " · ");
                    __builder.AddContent(255, n.ActionByName);
                    __builder.AddContent(256, " ");
                    // With no due date the suffix is empty, and only the trailing space remains
                    // after the name.
                    __builder.AddContent(257, n.ActionDue is { } due ? "· by " + SupervisionView.Day(due) : "");
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            // An empty note list shows a placeholder card instead of an empty column.
            if (rs.Notes.Count == 0)
            {
                __builder.OpenElement(258, "div");
                __builder.AddAttribute(259, "class", "sv-card");
                __builder.OpenElement(260, "p");
                __builder.AddAttribute(261, "class", "sv-p");
                __builder.AddAttribute(262, "data-none", "1");
                __builder.AddContent(263, SupervisionView.StaffNotesNone(rs));
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
            if (rs.YourActions.Count > 0)
            {
                // what was agreed for them, in the side column
                __builder.OpenElement(264, "div");
                __builder.AddAttribute(265, "class", "sv-side");
                __builder.OpenElement(266, "section");
                __builder.AddAttribute(267, "class", "sv-card");
                __builder.AddAttribute(268, "aria-labelledby", "sv-yours");
                __builder.OpenElement(269, "span");
                __builder.AddAttribute(270, "class", "sv-sh");
                __builder.AddMarkupContent(271, "<b class=\"sv-h2\" id=\"sv-yours\">Actions for you</b>");
                __builder.OpenElement(272, "span");
                __builder.AddAttribute(273, "class", "sv-k");
                __builder.AddContent(274, "Agreed with ");
                __builder.AddContent(275, rs.Manager.Name);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(276, " ");
                __builder.OpenElement(277, "div");
                foreach (var an in rs.YourActions)
                {
                    __builder.OpenElement(278, "div");
                    __builder.AddAttribute(279, "class", "sv-ag");
                    // Both Completed and Verified count as done for the styling.
                    __builder.AddAttribute(280, "data-done", an.State is SupervisionActionState.Done ? "1" : "0");
                    __builder.OpenElement(281, "span");
                    __builder.AddAttribute(282, "class", "sv-agt");
                    __builder.OpenElement(283, "span");
                    __builder.AddAttribute(284, "class", "sv-v");
                    __builder.AddContent(285, an.What);
                    __builder.CloseElement();
                    __builder.OpenElement(286, "span");
                    __builder.AddAttribute(287, "class", "sv-k");
                    __builder.AddContent(288, SupervisionView.YourActionSub(an, rs.Manager.First));
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }

        // the group supervision's end sheet: one time for all of them, and every worker's account on one page
        if (_page is { IsManager: true, Group: true } gp && _groupFinish is { } gf)
        {
            // Collects the first names of workers who have no time sections, so nothing can be
            // claimed for them.
            var lackAccounts = gf.Staff.Where(s => s.Rows.Count == 0).Select(s => s.First).ToList();
            // Only workers with rows are checked against the split; workers with no rows are
            // caught by lackAccounts instead.
            var groupBlocked = gf.Staff.Any(s => s.Rows.Count > 0 && !GroupSplitFits(s));
            __builder.OpenComponent<DsConfirm>(289);
            __builder.AddComponentParameter(290, "Open", true);
            __builder.AddComponentParameter(291, "Title", "Finish the group supervision");
            __builder.AddComponentParameter(292, "Body", SupervisionView.GroupFinishWords(gp));
            __builder.AddComponentParameter(293, "ConfirmLabel", "Finish supervision");
            __builder.AddComponentParameter(294, "CancelLabel", "Not yet");
            // Finishing needs at least one worker, an account row for every worker, and every
            // worker's split fitting.
            __builder.AddComponentParameter(295, "ConfirmDisabled", gf.Staff.Count == 0 || lackAccounts.Count > 0 || groupBlocked);
            __builder.AddComponentParameter(296, "OnConfirm", EventCallback.Factory.Create(this, ConfirmGroupFinishAsync));
            __builder.AddComponentParameter(297, "OnCancel", EventCallback.Factory.Create(this, () => { _groupFinish = null; }));
            __builder.AddAttribute(298, "ChildContent", GroupFinishBody(gp, gf));
            __builder.CloseComponent();
        }

        // the end sheet: the manager sees the quarters earned and gives an account for each
        if (_page is { IsManager: true } fp && _finish is { } fin)
        {
            // Minutes per row for this finish. When it cannot cover every row, it has fewer
            // entries than fin.Rows.
            var split = FinishSplit(fp, fin);
            // Slots get quarter counts, so 45 minutes becomes 3 quarters.
            var slots = SupervisionRules.Slots(fp.Start, split.Select(m => m / 15).ToList());
            var dayish = fp.Stage == SupervisionStage.Finished;
            // The blocking reason is looked up only when the split falls short of the rows; a full
            // split leaves it null.
            var blocked = split.Count == fin.Rows.Count ? null : SupervisionView.FinishBlocked(fin.Rows, Caps(fp), fp.Quarters);
            __builder.OpenComponent<DsConfirm>(336);
            __builder.AddComponentParameter(337, "Open", true);
            __builder.AddComponentParameter(338, "Title", SupervisionView.FinishTitle(fp, dayish));
            // The quarter total is passed only when every row has a share. For example, shares of
            // 30 and 15 minutes give 3; otherwise null is passed.
            __builder.AddComponentParameter(339, "Body", SupervisionView.FinishWords(fp, fin.Rows.Select(x => x.Item2).ToList(), dayish, split.Count == fin.Rows.Count ? split.Sum() / 15 : (int?)null));
            __builder.AddComponentParameter(340, "ConfirmLabel", dayish ? "Save the claim" : "Finish supervision");
            __builder.AddComponentParameter(341, "CancelLabel", dayish ? "Cancel" : "Not yet");
            // Confirm needs at least one row, unless the claim is optional or there is no room,
            // and a time share for every row.
            __builder.AddComponentParameter(342, "ConfirmDisabled", (fin.Rows.Count == 0 && !fp.ClaimOptional && !fp.NoRoom) || split.Count != fin.Rows.Count);
            __builder.AddComponentParameter(343, "OnConfirm", EventCallback.Factory.Create(this, ConfirmFinishAsync));
            __builder.AddComponentParameter(344, "OnCancel", EventCallback.Factory.Create(this, CloseFinish));
            __builder.AddAttribute(345, "ChildContent", WhatCameOf(fp));
            __builder.CloseComponent();
        }

        __builder.CloseElement();
    }

    /// <summary>
    /// Maps a status tone word to a chip tone. "error" joins "bad", "mute" joins "muted", and any
    /// unknown word or null gives "neutral".
    /// </summary>
    static string ChipTone(string? tone) => tone switch
    {
        "ok" => "good",
        "warn" => "warn",
        "bad" or "error" => "bad",
        "info" => "info",
        "mute" or "muted" => "muted",
        _ => "neutral",
    };
}
