/*
 * Draws the medicines board for one house straight into a render tree. It shows a loading state
 * until the board arrives. After that it draws a bar of rounds, a card for each resident holding
 * medicines, a needs-attention aside, and overlays for the print sheet and a resident's medication
 * chart. The chosen round, the print flag and the open chart live in private fields, and the
 * round, print and chart clicks each change one of them so the component re-renders with the new
 * choice. Round cells, schedule rows, as-needed rows and attention groups all come from
 * ResidentialCentreRules, so this pane only lays them out. Dose recording and other attention acts
 * go out through OnFlow, and closing the chart raises OnRefresh so the parent can reload the
 * board.
 */
using Raldalio.Application.DTOs.Medications;
using Raldalio.Application.DTOs.ResidentialHouses;
using Raldalio.Client.Residential;
using Raldalio.Core;
using Raldalio.Core.Houses;
using Raldalio.Core.Medications;
using EvtaRel.UI.Components;
using EvtaRel.UI.Residential;
using EvtaRel.UI.Profile;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Residential;

/// <summary>The Meds floor of a house's work surface: the round bar, the board of residents and
/// their medicines, the needs-attention list, the printable round sheet and a resident's chart
/// window. Acts are handed to the shell as flows carrying the round they were asked from.</summary>
public class HouseMedsPane : ComponentBase
{
    /// <summary>The house being worked.</summary>
    [Parameter, EditorRequired] public HouseDto House { get; set; } = null!;

    /// <summary>The people, times and stock. Null is 'the board has not loaded yet', which is not
    /// the same as an empty one.</summary>
    [Parameter] public PlaceBoardDto? Board { get; set; }

    /// <summary>Asks the shell to run a flow for a resident's medicine, with the round it was asked
    /// from when there is one.</summary>
    [Parameter] public EventCallback<(string Flow, int ClientId, int MedicationId, MedicationRound? Round)> OnFlow { get; set; }

    /// <summary>Reload the board from the server; raised when the chart window closes.</summary>
    [Parameter] public EventCallback OnRefresh { get; set; }

    /// <summary>
    /// Used only by the profile link on each resident's card.
    /// </summary>
    [Inject] private NavigationManager Nav { get; set; } = null!;

    /// <summary>Which round is on show. Until one is picked, the board's open round is shown.</summary>
    private MedicationRound? _round;

    /// <summary>The printable round sheet is on show.</summary>
    private bool _printing;

    /// <summary>The resident whose medication chart window is open.</summary>
    private BoardResidentDto? _chartFor;

    /// <summary>Which part of that record opens.</summary>
    private string _chartPane = "chart";

    /// <summary>
    /// Sequence numbers are fixed literals, reused on every pass through a loop, so Blazor's diff
    /// can match each frame to the same spot in the code. Any new frame needs its own literal that
    /// keeps the order ascending, not a counter worked out at run time.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A null board means nothing has loaded yet, and the early return keeps every later step,
        // which reads the board's residents and rounds, from running. An empty board is drawn
        // normally and falls into the no-medicines placeholder.
        if (Board is null)
        {
            builder.OpenComponent<DsStateLoading>(0);
            builder.AddComponentParameter(1, "Label", "Loading the round board");
            builder.CloseComponent();
            return;
        }

        var board = Board;
        // A round the user clicked wins over the board's open round. Nothing here clears _round
        // when the board reloads, so after a refresh the same round stays on show.
        var round = _round ?? board.OpenRound;
        // All over an empty Residents list is true. A house with nobody on the board therefore
        // shows the placeholder and disables the export, the same as residents who hold no
        // medicine lines.
        var noMedicines = board.Residents.All(r => r.Lines.Count == 0);

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "rs-meds");

        // The round bar, with the print and export buttons at its end.
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "rs-kbar");
        builder.AddAttribute(6, "role", "tablist");
        builder.AddAttribute(7, "aria-label", "Round");
        // Each loop pass gets its own cell variable, so each button's click lambda sets the round
        // of the cell it was drawn for, not the last cell in the bar.
        foreach (var cell in ResidentialCentreRules.RoundBar(board))
        {
            // This one comparison drives both aria-selected and data-on. While _round is still
            // null it marks the cell of the board's open round.
            var on = cell.Round == round;
            builder.OpenElement(8, "button");
            builder.AddAttribute(9, "type", "button");
            builder.AddAttribute(10, "class", "rs-kc");
            builder.AddAttribute(11, "role", "tab");
            builder.AddAttribute(12, "aria-selected", on ? "true" : "false");
            // A null value makes Blazor leave the attribute out, so data-on is only present on the
            // selected cell rather than rendered as an empty string on the rest.
            builder.AddAttribute(13, "data-on", on ? "1" : null);
            // Created with this as receiver, so after _round is set the component re-renders and
            // the cards, the export and the print sheet all use the new round.
            builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _round = cell.Round));
            builder.OpenElement(15, "b");
            builder.AddContent(16, cell.Label);
            if (cell.Now)
            {
                builder.AddMarkupContent(17, "<span class=\"rs-now\">NOW</span>");
            }
            builder.CloseElement();
            builder.AddMarkupContent(18, " ");
            builder.OpenElement(19, "span");
            builder.AddContent(20, cell.Window);
            builder.CloseElement();
            builder.AddMarkupContent(21, " ");
            builder.OpenElement(22, "span");
            builder.AddAttribute(23, "data-tone", cell.Tone);
            builder.AddContent(24, cell.State);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(25, "button");
        builder.AddAttribute(26, "type", "button");
        builder.AddAttribute(27, "class", "rs-kc rs-kprint");
        // Only sets the flag. The print sheet is drawn after the main block further down, and it
        // clears the flag again through its OnClose callback.
        builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _printing = true));
        builder.AddMarkupContent(29, "<span>Print round chart</span>");
        builder.CloseElement();
        builder.AddMarkupContent(30, " ");

        // The bar is built again here to find the shown round's label for the file name. If no
        // cell matches, the label is null and the name just has an empty gap, two spaces, before
        // the date.
        var roundLabel = ResidentialCentreRules.RoundBar(board).FirstOrDefault(c => c.Round == round)?.Label;
        builder.OpenComponent<DsExcelButton>(31);
        builder.AddComponentParameter(32, "Label", "Medicines this round");
        builder.AddComponentParameter(33, "FileName", $"Medicines {roundLabel} {board.Now:yyyy-MM-dd}");
        // The delegate captures round as it stands at this render, so a click exports the round on
        // show. The workbook is only built when the button calls Build, not on every render.
        builder.AddComponentParameter(34, "Build", new Func<Task<byte[]>>(() => MedsExcelAsync(round)));
        // Exporting is turned off in exactly the case where the placeholder replaces the cards.
        builder.AddComponentParameter(35, "Disabled", noMedicines);
        builder.AddComponentParameter(36, "Title", "Export this round's medicines to Excel, one row per resident and medicine");
        builder.CloseComponent();
        builder.CloseElement();

        // The placeholder replaces both the cards and the attention list. It still carries the
        // hidden-residents note, so an empty-looking board is not read as a house where nobody has
        // medicines.
        if (noMedicines)
        {
            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "rs-placeholder");
            builder.OpenComponent<DsStrokeIcon>(39);
            builder.AddComponentParameter(40, "Kind", "pulse");
            builder.AddComponentParameter(41, "Size", "18px");
            builder.CloseComponent();
            builder.AddMarkupContent(42, " ");
            builder.AddMarkupContent(43, "<b>No residents have medicines</b>");
            if (board.Hidden > 0)
            {
                builder.OpenElement(44, "span");
                builder.AddContent(45, HiddenWord);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(46, "div");
            builder.AddAttribute(47, "class", "rs-meds-body");

            // One card for each resident who holds a medicine.
            builder.OpenElement(48, "div");
            builder.AddAttribute(49, "class", "rs-meds-list");
            // Residents without any lines get no card. A resident whose only lines are as-needed
            // still gets one, with the nothing-due note under the header.
            foreach (var res in board.Residents.Where(r => r.Lines.Count > 0))
            {
                // Due rows depend on the chosen round, while as-needed rows do not, so the same
                // as-needed rows show under every round.
                var due = ResidentialCentreRules.DueRows(board, res, round);
                var asNeeded = ResidentialCentreRules.AsNeeded(board, res);

                builder.OpenElement(50, "section");
                builder.AddAttribute(51, "class", "rs-mcard");
                builder.AddAttribute(52, "aria-label", res.Name);

                builder.OpenElement(53, "div");
                builder.AddAttribute(54, "class", "rs-mcard-h");
                builder.OpenElement(55, "span");
                builder.AddAttribute(56, "class", "rs-av");
                builder.AddAttribute(57, "aria-hidden", "true");
                builder.AddContent(58, ResidentialCentreRules.Initials(res.Name));
                builder.CloseElement();
                builder.AddMarkupContent(59, " ");
                builder.OpenElement(60, "span");
                builder.AddAttribute(61, "class", "rs-two");
                builder.OpenElement(62, "button");
                builder.AddAttribute(63, "type", "button");
                builder.AddAttribute(64, "class", "rs-link rs-left rs-person");
                builder.AddAttribute(65, "title", "Open " + res.Name + "'s profile");
                // NavigateTo with forceLoad false and replace false moves within the app and adds
                // a history entry, so Back returns to this page.
                builder.AddAttribute(66, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Nav.NavigateTo(HouseFlows.ProfileRoute(res.ClientId), false, false)));
                builder.AddContent(67, res.Name);
                builder.CloseElement();
                builder.OpenElement(68, "span");
                builder.AddAttribute(69, "class", "rs-two-s");
                // The reason is lowercased after a comma. A resident with no room who is away for
                // 'Hospital' reads 'No room · Away, hospital'. Away with no reason adds just ' ·
                // Away', and a resident who is not away adds nothing after the room word.
                var where = res.Room is { } room ? PropertyRules.RoomWord(room) : "No room";
                var away = res.Away
                    ? " · Away" + (res.AwayReason is { } why ? ", " + why.ToLowerInvariant() : "")
                    : "";
                builder.AddContent(70, where + away);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(71, " ");
                builder.OpenElement(72, "span");
                builder.AddAttribute(73, "class", "rs-mallergy");
                builder.AddAttribute(74, "data-tone", res.AllergyTone);
                builder.AddContent(75, res.Allergy);
                builder.CloseElement();
                builder.AddMarkupContent(76, " ");
                builder.OpenElement(77, "button");
                builder.AddAttribute(78, "type", "button");
                builder.AddAttribute(79, "class", "rs-link rs-mchart");
                // Opens the chart window on the chart pane. A review from the attention list opens
                // the same window on the medicines pane instead.
                builder.AddAttribute(80, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenChart(res, "chart")));
                builder.AddMarkupContent(81, "Chart ›");
                builder.CloseElement();
                builder.CloseElement();

                foreach (var d in due)
                {
                    builder.OpenElement(82, "div");
                    builder.AddAttribute(83, "class", "rs-mrow");
                    builder.OpenElement(84, "span");
                    builder.AddAttribute(85, "class", "rs-two");
                    builder.OpenElement(86, "span");
                    builder.AddAttribute(87, "class", "rs-two-t");
                    builder.AddContent(88, d.Line.Name);
                    builder.AddContent(89, " ");
                    builder.OpenElement(90, "i");
                    builder.AddContent(91, d.Line.Dosage);
                    builder.CloseElement();
                    // Only a chip with its tooltip is added for a critical line; nothing else in
                    // this pane treats the row differently.
                    if (d.Line.Critical)
                    {
                        builder.OpenComponent<DsChip>(92);
                        builder.AddComponentParameter(93, "Label", "Critical");
                        builder.AddComponentParameter(94, "Tone", "warn");
                        builder.AddComponentParameter(95, "Title", "A critical medicine: if a dose is refused, withheld or not available, the house team leader is told at once.");
                        builder.CloseComponent();
                    }
                    builder.CloseElement();
                    builder.OpenElement(96, "span");
                    builder.AddAttribute(97, "class", "rs-two-s");
                    builder.AddAttribute(98, "data-tone", d.SubTone);
                    builder.AddContent(99, d.Sub);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(100, " ");
                    builder.OpenElement(101, "span");
                    builder.AddAttribute(102, "class", "rs-mstate");
                    builder.AddAttribute(103, "data-tone", d.Tone);
                    builder.AddContent(104, d.State);
                    builder.CloseElement();
                    // CanRecord comes from the rules for each row, so a row can show its state
                    // with no act button beside it.
                    if (d.CanRecord)
                    {
                        builder.OpenElement(105, "button");
                        builder.AddAttribute(106, "type", "button");
                        builder.AddAttribute(107, "class", "rs-mrec");
                        builder.AddAttribute(108, "aria-label", $"{d.Action}: {d.Line.Name} for {res.Name}");
                        // Passes the round on show so the shell knows which round the dose was
                        // asked from. The lambda captures d, res and round for this row and card
                        // only.
                        builder.AddAttribute(109, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Record(res, d.Line, round)));
                        builder.AddContent(110, d.Action);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }

                // The card stays even when nothing is due, because the resident still holds lines,
                // perhaps only as-needed ones.
                if (due.Count == 0)
                {
                    builder.AddMarkupContent(111, "<div class=\"rs-mnone rs-k\">Nothing due this round.</div>");
                }

                foreach (var prn in asNeeded)
                {
                    builder.OpenElement(112, "div");
                    builder.AddAttribute(113, "class", "rs-mrow rs-mprn");
                    builder.OpenElement(114, "span");
                    builder.AddAttribute(115, "class", "rs-two");
                    builder.OpenElement(116, "span");
                    builder.AddAttribute(117, "class", "rs-two-t");
                    builder.AddMarkupContent(118, "As needed · ");
                    builder.AddContent(119, prn.Line.Name);
                    builder.AddContent(120, " ");
                    builder.OpenElement(121, "i");
                    builder.AddContent(122, prn.Line.Dosage);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.OpenElement(123, "span");
                    builder.AddAttribute(124, "class", "rs-two-s");
                    builder.AddContent(125, prn.Sub);
                    builder.CloseElement();
                    builder.CloseElement();
                    // Marks an as-needed line that has not been checked. The Record button below
                    // depends on CanRecord alone, not on this check.
                    if (!prn.Line.Checked)
                    {
                        builder.AddMarkupContent(126, "<span class=\"rs-mstate\" data-tone=\"warn\">Not checked</span>");
                    }
                    if (prn.CanRecord)
                    {
                        builder.OpenElement(127, "button");
                        builder.AddAttribute(128, "type", "button");
                        builder.AddAttribute(129, "class", "rs-mrec rs-mrec-quiet");
                        // An as-needed dose belongs to no round, so null goes out as the round.
                        builder.AddAttribute(130, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Record(res, prn.Line, null)));
                        builder.AddContent(131, "Record");
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }

                builder.CloseElement();
            }

            // When there are cards, the hidden note ends the card list. The placeholder branch
            // shows the same note when there are none.
            if (board.Hidden > 0)
            {
                builder.OpenElement(132, "span");
                builder.AddAttribute(133, "class", "rs-k");
                builder.AddContent(134, HiddenWord);
                builder.CloseElement();
            }
            builder.CloseElement();

            // The needs-attention list beside the cards.
            var attention = ResidentialCentreRules.MedsAttention(board);
            // The property pattern is false for both a null and an empty list, so no aside is
            // drawn in either case.
            if (attention is { Count: > 0 })
            {
                builder.OpenElement(135, "aside");
                builder.AddAttribute(136, "class", "rs-card rs-matt");
                builder.AddAttribute(137, "aria-label", "Needs attention");
                builder.OpenComponent<DsCardHead>(138);
                builder.AddComponentParameter(139, "Title", "Needs attention");
                builder.CloseComponent();
                foreach (var grp in attention)
                {
                    builder.OpenElement(140, "div");
                    builder.AddAttribute(141, "class", "rs-matt-g");
                    builder.OpenElement(142, "span");
                    builder.AddAttribute(143, "class", "rs-k");
                    builder.OpenElement(144, "b");
                    builder.AddContent(145, grp.Name);
                    builder.AddMarkupContent(146, " · ");
                    // The heading reads the group name, a dot, then the number of items in the
                    // group.
                    builder.AddContent(147, grp.Items.Count);
                    builder.CloseElement();
                    builder.CloseElement();
                    foreach (var it in grp.Items)
                    {
                        builder.OpenElement(148, "button");
                        builder.AddAttribute(149, "type", "button");
                        builder.AddAttribute(150, "class", "rs-matt-i");
                        // grp and it are fresh on each loop pass, so each button opens its own
                        // item.
                        builder.AddAttribute(151, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenAttention(grp, it)));
                        builder.OpenElement(152, "b");
                        builder.AddContent(153, it.Resident.Name);
                        builder.AddMarkupContent(154, " · ");
                        builder.AddContent(155, it.Line.Name);
                        builder.CloseElement();
                        builder.OpenElement(156, "span");
                        builder.AddContent(157, it.Sub);
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();

        // Drawn outside and after the main block, with the same board and round as the screen, so
        // the sheet matches what is on show.
        if (_printing)
        {
            builder.OpenComponent<RoundChartPrint>(158);
            builder.AddComponentParameter(159, "House", House);
            builder.AddComponentParameter(160, "Board", board);
            builder.AddComponentParameter(161, "Round", round);
            builder.AddComponentParameter(162, "OnClose", EventCallback.Factory.Create(this, () => _printing = false));
            builder.CloseComponent();
        }

        // The pattern both tests and takes the open resident, so the window exists only while
        // _chartFor is set.
        if (_chartFor is { } open)
        {
            builder.OpenElement(163, "div");
            builder.AddAttribute(164, "class", "rs-chartwin");
            // Keys are handled on the overlay, and propagation is stopped, so Escape and other
            // keys pressed inside the window do not reach handlers further up the page.
            builder.AddAttribute(165, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnChartKey));
            builder.AddEventStopPropagationAttribute(166, "onkeydown", true);
            builder.OpenElement(167, "div");
            builder.AddAttribute(168, "class", "rs-chartwin-box");
            builder.AddAttribute(169, "role", "dialog");
            builder.AddAttribute(170, "aria-modal", "true");
            builder.AddAttribute(171, "aria-label", open.Name + " · Medications");
            // tabindex -1 lets the dialog box take focus from script without joining the tab
            // order; nothing in this component moves focus to it.
            builder.AddAttribute(172, "tabindex", "-1");
            builder.OpenElement(173, "div");
            builder.AddAttribute(174, "class", "rs-chartwin-h");
            builder.OpenElement(175, "b");
            builder.AddContent(176, open.Name);
            builder.AddMarkupContent(177, " · Medications");
            builder.CloseElement();
            builder.AddMarkupContent(178, " ");
            builder.OpenElement(179, "button");
            builder.AddAttribute(180, "type", "button");
            builder.AddAttribute(181, "class", "rs-ibtn");
            builder.AddAttribute(182, "title", "Close (Esc)");
            builder.AddAttribute(183, "aria-label", "Close");
            builder.AddAttribute(184, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseChartAsync));
            builder.AddMarkupContent(185, "✕");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(186, " ");
            builder.OpenElement(187, "div");
            builder.AddAttribute(188, "class", "rs-chartwin-b");
            builder.OpenComponent<ProfileMedicationsTab>(189);
            // The chart tab loads by client id and opens on the pane that OpenChart chose.
            builder.AddComponentParameter(190, "ClientId", open.ClientId);
            builder.AddComponentParameter(191, "Pane", _chartPane);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }

    /// <summary>The board's rows as a spreadsheet: who, the room, the medicine, what its round holds
    /// and its supply and review dates, one row for each medicine one resident holds.</summary>
    private Task<byte[]> MedsExcelAsync(MedicationRound round)
    {
        // Board! holds because the export button is only drawn once the board is non-null. The
        // board read here is the one current when Build runs, not a copy from render time.
        var b = Board!;
        var rows = new List<MedRow>();
        // For each resident with lines, due rows come first and then as-needed rows, matching the
        // order on the card. The as-needed rows get 'As needed' in the round column.
        foreach (var r in b.Residents.Where(x => x.Lines.Count > 0))
        {
            rows.AddRange(ResidentialCentreRules.DueRows(b, r, round).Select(d => new MedRow(r, d.Line, d.State, d.Sub)));
            rows.AddRange(ResidentialCentreRules.AsNeeded(b, r).Select(p => new MedRow(r, p.Line, "As needed", p.Sub)));
        }

        // Each column pairs a heading with a cell function. The Away cell reads as Away ?
        // (AwayReason ?? "Yes") : "No", because ?? binds tighter than the conditional, so a reason
        // stands in for Yes. Room is left blank rather than 'No room' as on the card. Supplies
        // left widens the short to int?, with null when absent, and dates are written as day,
        // short month, year in NzCulture.Nz.
        var columns = new[]
        {
            XlsxSheet.Column<MedRow>("Resident",     m => m.Resident.Name),
            XlsxSheet.Column<MedRow>("Room",         m => m.Resident.Room is { } said ? PropertyRules.RoomWord(said) : null),
            XlsxSheet.Column<MedRow>("Away",         m => m.Resident.Away ? m.Resident.AwayReason ?? "Yes" : "No"),
            XlsxSheet.Column<MedRow>("Allergies",    m => m.Resident.Allergy),
            XlsxSheet.Column<MedRow>("Medicine",     m => m.Line.Name),
            XlsxSheet.Column<MedRow>("Dosage",       m => m.Line.Dosage),
            XlsxSheet.Column<MedRow>("Route",        m => XlsxSheet.Words(m.Line.Route)),
            XlsxSheet.Column<MedRow>("This round",   m => m.Round),
            XlsxSheet.Column<MedRow>("Detail",       m => m.Detail),
            XlsxSheet.Column<MedRow>("Given for",    m => m.Line.PrnIndication),
            XlsxSheet.Column<MedRow>("Checked",      m => m.Line.Checked ? "Yes" : "No"),
            XlsxSheet.Column<MedRow>("Checked by",   m => m.Line.CheckedBy),
            XlsxSheet.Column<MedRow>("Entered by",   m => m.Line.EnteredBy),
            XlsxSheet.Column<MedRow>("Pack",         m => m.Line.Pack),
            XlsxSheet.Column<MedRow>("Prescriber",   m => m.Line.Prescriber),
            XlsxSheet.Column<MedRow>("Next supply",  m => m.Line.NextSupplyOn is DateTime d ? d.ToString("d MMM yyyy", NzCulture.Nz) : null),
            XlsxSheet.Column<MedRow>("Supplies left", m => m.Line.SuppliesRemaining is short s ? (int?)s : null),
            XlsxSheet.Column<MedRow>("Review",       m => m.Line.ReviewOn is DateTime d ? d.ToString("d MMM yyyy", NzCulture.Nz) : null),
            XlsxSheet.Column<MedRow>("Notes",        m => m.Line.Notes)
        };

        // Unlike the file name, a missing label falls back to the round's enum name, so the sheet
        // title never has a gap.
        var roundName = ResidentialCentreRules.RoundBar(b).FirstOrDefault(c => c.Round == round)?.Label ?? round.ToString();
        // The sheet is built synchronously and wrapped in a finished task to fit Build's
        // signature. HiddenWord goes along as well, and it is empty when nobody is hidden.
        return Task.FromResult(XlsxSheet.Build(House.Name + " · medicines · " + roundName, HiddenWord, "Medicines", columns, rows));
    }

    /// <summary>One row of the spreadsheet: a resident, one of their medicines, and where it stands
    /// in the round.</summary>
    private sealed record MedRow(BoardResidentDto Resident, BoardLineDto Line, string Round, string Detail);

    /// <summary>
    /// Both fields are set in one tuple assignment, so the resident and the pane stay in step.
    /// Calling it while a window is open swaps the resident and pane in place.
    /// </summary>
    private void OpenChart(BoardResidentDto r, string pane) => (_chartFor, _chartPane) = (r, pane);

    /// <summary>Closes the chart window and reloads the board.</summary>
    private async Task CloseChartAsync()
    {
        // The field is cleared before the refresh is awaited, so when the async handler yields,
        // the window is already gone and closing does not wait on the reload.
        _chartFor = null;
        await OnRefresh.InvokeAsync();
    }

    /// <summary>Esc closes the chart window.</summary>
    private async Task OnChartKey(KeyboardEventArgs e)
    {
        // Key must equal "Escape" exactly. Other keys do nothing here, but the overlay still stops
        // them from spreading.
        if (e.Key == "Escape") { await CloseChartAsync(); }
    }

    /// <summary>A needs-attention row: a review opens the resident's chart window on its medicines;
    /// everything else is a flow the shell already knows.</summary>
    private Task OpenAttention(ResidentialCentreRules.AttentionGroup g, ResidentialCentreRules.AttentionItem it)
    {
        // Only "med.review" is handled here, by opening the chart window. Every other group's flow
        // is passed to the shell.
        if (g.Flow == "med.review")
        {
            OpenChart(it.Resident, "medicines");
            return Task.CompletedTask;
        }
        // The attention list is not tied to a round, so these flows carry no round.
        return OnFlow.InvokeAsync((g.Flow, it.Resident.ClientId, it.Line.Id, null));
    }

    /// <summary>How many residents are left off the board because their medicines are not open to
    /// this user; empty when none are.</summary>
    private string HiddenWord => Board is { } b && b.Hidden > 0
        ? ResidentialCentreRules.Plural(b.Hidden, "resident here is", "residents here are") + " not shown: their medicines are not open to you."
        : "";

    /// <summary>Asks the shell to record a dose for a resident's medicine, with the round it was
    /// asked from, or none for an as-needed medicine.</summary>
    private Task Record(BoardResidentDto r, BoardLineDto l, MedicationRound? round) =>
        OnFlow.InvokeAsync(("med.dose", r.ClientId, l.Id, round));
}
