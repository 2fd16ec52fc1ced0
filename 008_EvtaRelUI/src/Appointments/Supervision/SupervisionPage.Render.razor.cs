/*
 * Draws the supervision page from the loaded page model and from fields on the component: a centre
 * header with role-dependent buttons, then stacked status, reminder and error bands, then either
 * the manager and viewer body or the staff member's single-column reading. Two end-sheet dialogs,
 * one for a group supervision and one for a single one, open whenever their sheet field holds a
 * value. Their textareas write each account straight back into that sheet's rows. Event handlers
 * here only change fields or call the async actions, so whatever changes on screen comes from the
 * next pass through BuildRenderTree. Until a page model is loaded, only the header, the error band
 * and what the header's own fragments supply are drawn.
 */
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
    /// Rebuilds the whole tree on every render. The outer div opened first is closed only at the
    /// very end, so every band, dialog and body section sits inside it. The band tuple is the
    /// stage's (label, tone) pair, or null while no page is loaded.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        (string, string)? band = _page is null ? null : SupervisionView.Status(_page.Stage);

        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "sv");

        // The header always renders, even with no page. Its title falls back to "Supervision"
        // until a page exists.
        __builder.OpenComponent<DsCentreHeader>(2);
        __builder.AddComponentParameter(3, "Icon", "review");
        __builder.AddComponentParameter(4, "Title", _page is { } hp ? SupervisionView.Title(hp) : "Supervision");
        __builder.AddComponentParameter(5, "TitleTour", "supervision-head");
        // With no page the band is null, so State is null and the header shows no state label.
        __builder.AddComponentParameter(6, "State", band?.Item1);
        // Only the tones "ok" and "warn" reach the header, as good and warn. Any other tone, or no
        // page at all, becomes neutral; for example a band tone of "info" shows as neutral here.
        __builder.AddComponentParameter(7, "StateTone", band?.Item2 == "ok" ? "good" : band?.Item2 == "warn" ? "warn" : "neutral");
        __builder.AddAttribute(8, "TitleExtra", (RenderFragment)(__builder2 =>
        {
            // a group appointment is not held with anyone, so nothing here names one
            if (_page is { Client: not null } hc && !_page.Group)
            {
                __builder2.OpenComponent<Contact>(9);
                // Keying on the page id makes Blazor build a fresh Contact when another
                // supervision is loaded, instead of patching the previous component with the new
                // client id.
                __builder2.SetKey(_page.Id);
                __builder2.AddComponentParameter(10, "Id", hc.Client.Id);
                __builder2.AddComponentParameter(11, "Kind", ContactKind.Client);
                __builder2.AddComponentParameter(12, "ClassName", "app__contact-line");
                __builder2.CloseComponent();
            }
        }));
        __builder.AddAttribute(18, "MetaContent", (RenderFragment)(__builder2 =>
        {
            // the supervision's summary, or its load problem while it is not open
            __builder2.AddContent(29, HeaderMeta);
            // The chip needs both cadence data on the page and a tone from CadenceChip for its
            // chip word. A null tone hides the chip, but HeaderMeta above is still drawn.
            if (_page?.Cadence is { } sc && SupervisionView.CadenceChip(sc.Chip) is { } cc)
            {
                __builder2.OpenElement(19, "div");
                __builder2.AddAttribute(20, "class", "app__centre-meta");
                __builder2.AddAttribute(21, "data-block", "end");
                __builder2.OpenElement(22, "span");
                __builder2.AddAttribute(23, "class", "chip");
                __builder2.AddAttribute(24, "data-tone", cc);
                __builder2.AddAttribute(25, "data-tour", "supervision-cadence");
                // The tooltip reads "initial · group". When overdue, it adds "set X ago, asked for
                // every Y". If the chip is "now", both X and Y come from sc.Days; otherwise Y is
                // sc.DueInDays. For example, with Days 40, DueInDays 28 and a chip other than
                // "now", the text gives 40 for X and 28 for Y.
                __builder2.AddAttribute(26, "title", SupervisionView.ClientInitial(sc.Client) + " · " + sc.Group + (sc.Overdue ? " · set " + SupervisionView.Days(sc.Days) + " ago, asked for every " + SupervisionView.Days(sc.Chip == "now" ? sc.Days : sc.DueInDays) : ""));
                __builder2.AddContent(27, SupervisionView.CadenceWords(sc.Chip));
                // The dot is fixed markup placed after the chip's words, inside the same span.
                __builder2.AddMarkupContent(28, " <span class=\"chip-dot\"></span>");
                __builder2.CloseElement();
                __builder2.CloseElement();
            }
        }));
        __builder.AddAttribute(22, "Actions", (RenderFragment)(__builder2 =>
        {
            // A manager on a single supervision gets two buttons, and a manager on a group gets
            // only the finish button. Anyone else gets neither, but HeadActs, BackButton and
            // HeaderActions below still render for them.
            if (_page is { IsManager: true, Group: false })
            {
                __builder2.OpenElement(23, "button");
                __builder2.AddAttribute(24, "type", "button");
                __builder2.AddAttribute(25, "class", "app__btn");
                __builder2.AddAttribute(26, "data-tour", "ap-support");
                // Both buttons lock while a request is in flight or once the meeting is finished,
                // so it cannot be kept going or finished again; only a claim being changed is saved again.
                __builder2.AddAttribute(27, "disabled", _busy || _page.Stage == SupervisionStage.Finished);
                // aria-disabled uses the same expression as disabled, so assistive tech and the
                // button agree.
                __builder2.AddAttribute(28, "aria-disabled", Off(_busy || _page.Stage == SupervisionStage.Finished));
                // The header button passes false. The "Keep going anyway?" dialog further down
                // repeats the call with true.
                __builder2.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => KeepGoingAsync(false)));
                __builder2.AddContent(30, SupervisionView.KeepGoingLabel(_page));
                __builder2.CloseElement();
                __builder2.OpenElement(31, "button");
                __builder2.AddAttribute(32, "type", "button");
                __builder2.AddAttribute(33, "class", "app__btn app__btn--primary");
                __builder2.AddAttribute(34, "data-tour", "ap-support-finish");
                // && binds tighter than ||, so this reads _busy || (Finished && !_reclaim). On a
                // finished meeting the button stays usable only while _reclaim is set, while a
                // busy request always locks it. For example, with Finished, _reclaim true and
                // _busy false, it is enabled.
                __builder2.AddAttribute(35, "disabled", _busy || _page.Stage == SupervisionStage.Finished && !_reclaim);
                __builder2.AddAttribute(36, "aria-disabled", Off(_busy || _page.Stage == SupervisionStage.Finished && !_reclaim));
                // OpenFinish is the same handler the group button uses; which sheet appears
                // depends on which sheet field ends up holding a value.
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
                // Unlike the single-supervision button, there is no _reclaim exception here, so a
                // finished group supervision cannot be reopened from this button.
                __builder2.AddAttribute(43, "disabled", _busy || _page.Stage == SupervisionStage.Finished);
                __builder2.AddAttribute(44, "aria-disabled", Off(_busy || _page.Stage == SupervisionStage.Finished));
                __builder2.AddAttribute(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenFinish));
                __builder2.AddContent(46, "Finish the group supervision");
                __builder2.CloseElement();
            }
            // what else the manager does from the head: how it is held, the claim, More
            __builder2.AddContent(0, HeadActs);
            // BackButton sits outside every role check, so it renders for any role and even before
            // a page is loaded.
            __builder2.AddContent(1, BackButton);
            // the record's own id, and a read-only chip for a viewer
            __builder2.AddContent(47, HeaderActions);
        }));
        __builder.CloseComponent();

        // reviewing a supervision names itself instead of reading as no signal at all
        if (_page is { IsViewer: true } page && page.Stage != SupervisionStage.Finished)
        {
            // Uses the note role and an info tone, and shows only until the stage is Finished; a
            // finished supervision gets no viewer band.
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

        // BandOf may return null, and then no band is drawn. The tone is "info" for a staff member
        // and empty for everyone else.
        if (_page is { } supBand && SupervisionView.BandOf(supBand) is { } band2)
        {
            __builder.OpenElement(150, "div");
            __builder.AddAttribute(151, "class", "sv-band");
            __builder.AddAttribute(152, "data-tour", "supervision-band");
            __builder.AddAttribute(153, "role", "status");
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
            // A foreach variable is fresh on each pass, so every button's lambda sends its own act
            // to BandAsync rather than the last one's.
            foreach (var a in band2.Acts)
            {
                __builder.OpenElement(162, "button");
                __builder.AddAttribute(163, "type", "button");
                __builder.AddAttribute(164, "class", "sv-btn");
                __builder.AddAttribute(165, "data-t", a.Primary ? "fill" : "");
                // Only aria-disabled reflects _busy on these band buttons.
                __builder.AddAttribute(166, "aria-disabled", Off(_busy));
                __builder.AddAttribute(167, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => BandAsync(a.Act)));
                __builder.AddContent(168, a.Label);
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }

        // the dismissal of a "back from leave" reminder is in memory only
        if (_page is { } leaveReminderPage)
        {
            // On every render, LeaveReminders gets the current local time and the set of dismissed
            // keys, so whether a reminder shows can change between renders without any click.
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
                // "Got it" adds the reminder's key to _leaveSeen, and the next render hands that
                // set back to LeaveReminders.
                __builder.AddAttribute(184, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _leaveSeen.Add(r.Key); }));
                __builder.AddContent(185, "Got it");
                __builder.CloseElement();
                __builder.CloseElement();
            }
        }

        // Open only while a warning text is set and a page exists. Clearing the text closes the
        // dialog on the next render, and nothing else is undone.
        if (_keepGoingWarning is { } warning && _page is { } keepPage)
        {
            __builder.OpenComponent<DsConfirm>(186);
            __builder.AddComponentParameter(187, "Open", true);
            __builder.AddComponentParameter(188, "Title", "Keep going anyway?");
            __builder.AddComponentParameter(189, "Body", warning);
            // The confirm label comes from the same KeepGoingLabel call as the header button, so
            // both read alike.
            __builder.AddComponentParameter(190, "ConfirmLabel", SupervisionView.KeepGoingLabel(keepPage));
            __builder.AddComponentParameter(191, "CancelLabel", "Not now");
            __builder.AddComponentParameter(192, "OnConfirm", EventCallback.Factory.Create(this, () => KeepGoingAsync(true)));
            __builder.AddComponentParameter(193, "OnCancel", EventCallback.Factory.Create(this, () => { _keepGoingWarning = null; }));
            __builder.CloseComponent();
        }

        // The error band does not depend on a page, so a load problem can show before anything has
        // loaded. Dismissing it only clears _problem.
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
            __builder.AddAttribute(202, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _problem = null; }));
            __builder.AddContent(203, "Dismiss");
            __builder.CloseElement();
            __builder.CloseElement();
        }

        // Managers and viewers share this layout. Because it is checked before the staff branch, a
        // page flagged both manager and staff takes this layout, not the staff one.
        if (_page is { } pg && (pg.IsManager || pg.IsViewer))
        {
            __builder.OpenElement(204, "div");
            __builder.AddAttribute(205, "class", "sv-body");
            // data-ref is "1" only when _kind holds a value, and only then is RecordsPanel drawn
            // ahead of the notes and side columns.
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
            // data-one marks the single-column layout. data-side is "1" only when there are
            // actions, matching whether the side column below is rendered.
            __builder.OpenElement(211, "div");
            __builder.AddAttribute(212, "class", "sv-body");
            __builder.AddAttribute(213, "data-one", "1");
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
            // Each note shows the name it is about, a draft marker and its time, then an optional
            // title, the body and an optional action line.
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
                // A draft note gets "Draft · " before its time, and the line below adds
                // StaffDraftWords, built from the manager's first name.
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
                // The heading is drawn only when the note has a title, so untitled notes start
                // straight with the body.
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
                // ShowsActionUnder decides per note and page. The due part reads "· by <day>" only
                // when ActionDue is set; otherwise it is empty.
                if (SupervisionView.ShowsActionUnder(n, rs))
                {
                    __builder.OpenElement(250, "span");
                    __builder.AddAttribute(251, "class", "sv-k");
                    __builder.AddContent(252, "An action: ");
                    __builder.AddContent(253, n.ActionWhat);
                    __builder.AddMarkupContent(254, " · ");
                    __builder.AddContent(255, n.ActionByName);
                    __builder.AddContent(256, " ");
                    __builder.AddContent(257, n.ActionDue is { } due ? "· by " + SupervisionView.Day(due) : "");
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            // With no notes, a single card shows StaffNotesNone for the page, and data-none marks
            // it as the empty state.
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
            // The side column exists only when there are actions, the same test that set data-side
            // above.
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
                    // data-done is "1" only for the Done state; every other state reads "0".
                    __builder.AddAttribute(280, "data-done", an.State is SupervisionActionState.Done ? "1" : "0");
                    __builder.OpenElement(281, "span");
                    __builder.AddAttribute(282, "class", "sv-agt");
                    __builder.OpenElement(283, "span");
                    __builder.AddAttribute(284, "class", "sv-v");
                    __builder.AddContent(285, an.What);
                    __builder.CloseElement();
                    __builder.OpenElement(286, "span");
                    __builder.AddAttribute(287, "class", "sv-k");
                    // The sub-line comes from YourActionSub, given the action and the manager's
                    // first name.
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
            // Collects the first names of workers with no account rows. Any such worker keeps the
            // group finish disabled.
            var lackAccounts = gf.Staff.Where(s => s.Rows.Count == 0).Select(s => s.First).ToList();
            // Blocks only on workers who do have rows but whose split GroupSplitFits rejects.
            // Workers with no rows are caught by lackAccounts instead.
            var groupBlocked = gf.Staff.Any(s => s.Rows.Count > 0 && !GroupSplitFits(s));
            __builder.OpenComponent<DsConfirm>(289);
            __builder.AddComponentParameter(290, "Open", true);
            __builder.AddComponentParameter(291, "Title", "Finish the group supervision");
            __builder.AddComponentParameter(292, "Body", SupervisionView.GroupFinishWords(gp));
            __builder.AddComponentParameter(293, "ConfirmLabel", "Finish supervision");
            __builder.AddComponentParameter(294, "CancelLabel", "Not yet");
            // Confirm stays off with no workers, with any worker lacking rows, or with any split
            // that does not fit. For example, three workers where one has zero rows stay disabled
            // even if the other two fit.
            __builder.AddComponentParameter(295, "ConfirmDisabled", gf.Staff.Count == 0 || lackAccounts.Count > 0 || groupBlocked);
            __builder.AddComponentParameter(296, "OnConfirm", EventCallback.Factory.Create(this, ConfirmGroupFinishAsync));
            __builder.AddComponentParameter(297, "OnCancel", EventCallback.Factory.Create(this, () => { _groupFinish = null; }));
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
                    // GroupSplit gives minutes per account row, read below by the row index.
                    var split = GroupSplit(s);
                    for (var i = 0; i < s.Rows.Count; i++)
                    {
                        // The for variable is shared across iterations, so it is copied. Without
                        // the copy every handler would see the final count and write past the last
                        // row.
                        var index = i;
                        var r = s.Rows[index];
                        __builder2.OpenElement(305, "tr");
                        __builder2.OpenElement(306, "td");
                        // The worker's name appears only on their first row, so a worker's rows
                        // read as one block.
                        __builder2.AddContent(307, index == 0 ? s.Name : null);
                        __builder2.CloseElement();
                        __builder2.OpenElement(308, "td");
                        __builder2.AddAttribute(309, "class", "app__right");
                        // Under an hour the time shows in minutes; otherwise it shows whole hours
                        // by integer division. For example, 45 gives "45 min", 90 gives "1h" and
                        // 120 gives "2h".
                        __builder2.AddContent(310, split[index] < 60 ? $"{split[index]} min" : $"{split[index] / 60}h");
                        __builder2.CloseElement();
                        __builder2.OpenElement(311, "td");
                        __builder2.OpenElement(312, "textarea");
                        // The id joins the staff id and the row index, so every textarea in the
                        // sheet is distinct.
                        __builder2.AddAttribute(313, "id", "grpfin-" + s.StaffId + "-" + index);
                        __builder2.AddAttribute(314, "class", "app__textarea");
                        __builder2.AddAttribute(315, "data-live", true);
                        __builder2.AddAttribute(316, "rows", "2");
                        __builder2.AddAttribute(317, "maxlength", "500");
                        __builder2.AddAttribute(318, "aria-label", "The account for the claim");
                        __builder2.AddAttribute(319, "value", BindConverter.FormatValue(r.Item2));
                        // Each row is a tuple, so the row is replaced whole: Item1 is kept and the
                        // typed text becomes Item2. Edits live only in the sheet, and Cancel,
                        // which drops _groupFinish, discards them.
                        __builder2.AddAttribute(320, "onchange", EventCallback.Factory.CreateBinder(this, value => s.Rows[index] = (s.Rows[index].Item1, value), r.Item2));
                        // Tells the renderer that this onchange updates the value attribute, so it
                        // keeps the attribute in step with what was typed.
                        __builder2.SetUpdatesAttributeName("value");
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                    }
                }
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.CloseElement();
                // Unlike the single sheet, the group notice is fixed text and does not explain
                // which worker fails.
                if (groupBlocked)
                {
                    __builder2.OpenElement(321, "div");
                    __builder2.AddAttribute(322, "class", "bn-nop");
                    __builder2.AddMarkupContent(323, "<span class=\"bn-nop-k\">Not yet a clean pass</span><span class=\"bn-nop-v\">A job its social worker does not do, or more hours on it than they could.</span>");
                    __builder2.CloseElement();
                }
            }));
            __builder.CloseComponent();
        }

        // the end sheet: the manager sees the quarters earned and gives an account for each
        if (_page is { IsManager: true } fp && _finish is { } fin)
        {
            // FinishSplit gives minutes per account row. Its length matching the row count is the
            // sign that the time splits cleanly, and the checks below all test that.
            var split = FinishSplit(fp, fin);
            // Minutes become quarters by integer division before Slots sees them. For example,
            // [30, 45] becomes [2, 3].
            var slots = SupervisionRules.Slots(fp.Start, split.Select(m => m / 15).ToList());
            // True once the meeting is finished. The sheet then re-saves a claim, and its title,
            // words, labels and start-time picker switch with it.
            var dayish = fp.Stage == SupervisionStage.Finished;
            // Null when the split covers every row. Otherwise FinishBlocked explains the failure
            // from the rows, Caps for the page and its earned quarters.
            var blocked = split.Count == fin.Rows.Count ? null : SupervisionView.FinishBlocked(fin.Rows, Caps(fp), fp.Quarters);
            __builder.OpenComponent<DsConfirm>(336);
            __builder.AddComponentParameter(337, "Open", true);
            __builder.AddComponentParameter(338, "Title", SupervisionView.FinishTitle(fp, dayish));
            // The total in quarters is passed only when the split matches. For example, [60, 30]
            // gives 90 / 15 = 6; a mismatch passes null.
            __builder.AddComponentParameter(339, "Body", SupervisionView.FinishWords(fp, fin.Rows.Select(x => x.Item2).ToList(), dayish, split.Count == fin.Rows.Count ? split.Sum() / 15 : (int?)null));
            __builder.AddComponentParameter(340, "ConfirmLabel", dayish ? "Save the claim" : "Finish supervision");
            __builder.AddComponentParameter(341, "CancelLabel", dayish ? "Cancel" : "Not yet");
            // Disabled when the split does not cover every row, or when there are no rows unless
            // the claim is optional or NoRoom is set.
            __builder.AddComponentParameter(342, "ConfirmDisabled", (fin.Rows.Count == 0 && !fp.ClaimOptional && !fp.NoRoom) || split.Count != fin.Rows.Count);
            __builder.AddComponentParameter(343, "OnConfirm", EventCallback.Factory.Create(this, ConfirmFinishAsync));
            // Cancel goes through CloseFinish rather than clearing _finish inline as the group
            // sheet does.
            __builder.AddComponentParameter(344, "OnCancel", EventCallback.Factory.Create(this, CloseFinish));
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
                    var index = i;
                    var r = fin.Rows[index];
                    __builder2.OpenElement(352, "tr");
                    __builder2.OpenElement(353, "td");
                    __builder2.AddAttribute(354, "class", "app__right");
                    // A time shows only for rows the split covers, with the same minutes-or-hours
                    // format. For example, with 3 rows and 2 split entries, the third row's time
                    // cell is empty.
                    __builder2.AddContent(355, index < split.Count ? (split[index] < 60 ? $"{split[index]} min" : $"{split[index] / 60}h") : null);
                    __builder2.CloseElement();
                    __builder2.OpenElement(356, "td");
                    // its own textarea rather than a shared one, so a second quarter's prefill reaches the page
                    __builder2.OpenElement(357, "textarea");
                    // The id uses the row index alone, which is enough because only one
                    // single-supervision sheet is open at a time.
                    __builder2.AddAttribute(358, "id", "finaccount-" + index);
                    __builder2.AddAttribute(359, "class", "app__textarea");
                    __builder2.AddAttribute(360, "data-live", true);
                    __builder2.AddAttribute(361, "rows", "2");
                    __builder2.AddAttribute(362, "maxlength", "500");
                    __builder2.AddAttribute(363, "aria-label", "The account for the claim");
                    __builder2.AddAttribute(364, "value", BindConverter.FormatValue(r.Item2));
                    // As in the group sheet, the row tuple is rebuilt with the new text as Item2,
                    // and the copied index keeps each textarea on its own row.
                    __builder2.AddAttribute(365, "onchange", EventCallback.Factory.CreateBinder(this, value => fin.Rows[index] = (fin.Rows[index].Item1, value), r.Item2));
                    __builder2.SetUpdatesAttributeName("value");
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                }
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.CloseElement();
                // who it was about, ticked here, and the split of the time between them
                __builder2.AddContent(388, WhatCameOf(fp));
                // The start-time picker appears only when a finished supervision's claim is saved again.
                if (dayish)
                {
                    __builder2.OpenElement(366, "div");
                    __builder2.AddAttribute(367, "class", "sv-reason");
                    // Keying on the slots object makes Blazor discard and rebuild the field and
                    // its select when a different slots object arrives, rather than patching the
                    // old one against new options.
                    __builder2.SetKey(slots);
                    __builder2.OpenComponent<DsFormField>(368);
                    __builder2.AddComponentParameter(369, "For", "finslot");
                    __builder2.AddComponentParameter(370, "Label", "Starts at");
                    __builder2.AddComponentParameter(371, "Hint", "every other quarter is somebody else's work");
                    __builder2.AddComponentParameter(372, "ClassName", "sv-field");
                    __builder2.AddAttribute(373, "ChildContent", (RenderFragment)(__builder3 =>
                    {
                        __builder3.OpenComponent<DsSelect>(374);
                        __builder3.AddComponentParameter(375, "Id", "finslot");
                        __builder3.AddComponentParameter(376, "Options", slots);
                        __builder3.AddComponentParameter(377, "ClassName", "app__input");
                        __builder3.AddComponentParameter(378, "Value", pageDraft.Slot);
                        // The select is bound both ways to pageDraft.Slot: it shows the draft's
                        // slot and writes the chosen one back into it.
                        __builder3.AddComponentParameter(379, "ValueChanged", RuntimeHelpers.CreateInferredEventCallback(this, __value => pageDraft.Slot = __value, pageDraft.Slot));
                        __builder3.CloseComponent();
                    }));
                    __builder2.CloseComponent();
                    __builder2.CloseElement();
                }
                // Shown only when the split failed, with the reason FinishBlocked gave. The same
                // condition keeps Confirm disabled.
                if (blocked is not null)
                {
                    __builder2.OpenElement(380, "div");
                    __builder2.AddAttribute(381, "class", "bn-nop");
                    __builder2.OpenElement(382, "span");
                    __builder2.AddAttribute(383, "class", "bn-nop-k");
                    __builder2.AddContent(384, "Not yet a clean pass");
                    __builder2.CloseElement();
                    __builder2.OpenElement(385, "span");
                    __builder2.AddAttribute(386, "class", "bn-nop-v");
                    __builder2.AddContent(387, blocked);
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                }
            }));
            __builder.CloseComponent();
        }

        // Closes the outer div opened at the start, after both end sheets.
        __builder.CloseElement();
    }

    /// <summary>
    /// Maps tone words to chip tones: ok to good, bad or error to bad, mute or muted to muted,
    /// while info and warn pass through. Null or any other word gives neutral; for example, "error"
    /// yields "bad".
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
