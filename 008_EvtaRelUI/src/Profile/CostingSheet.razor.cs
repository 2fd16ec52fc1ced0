/*
 * Renders a printable costing sheet as one HTML article, built from a draft and a result that the
 * page has already worked out, plus words and flags the page supplies. BuildRenderTree writes, in
 * order, the letterhead, a heading with the verdict badge, an optional warning about where the
 * figures come from, an about block, the result table, the expense and support tables, an optional
 * note and a closing footer. The totals are read from Result, while each line's own weekly and
 * period figures are worked out here from the draft line and Result.Weeks. Standing and the static
 * FooterMid sort the same three inputs into the same cases, so the warning on the sheet and the
 * strip at its foot agree. Element is captured when the article renders, so a caller can reach the
 * printed markup.
 */
using Raldalio.Client.Funding;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;
using Raldalio.Application.DTOs.Services;
using EvtaRel.UI.Comms;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Raldalio.Application.DTOs.Comms;

namespace EvtaRel.UI.Profile;

/// <summary>
/// What a costing looks like on paper.
///
/// It is read off the draft the funder is building, not off a saved row, so a
/// printout is never missing the latest changes.
/// </summary>
public class CostingSheet : ComponentBase
{
    /// <summary>What is being printed.</summary>
    [Parameter, EditorRequired]
    public CostingDraft Draft { get; set; } = null!;

    /// <summary>Worked out before the print, not while it happens. The page
    /// figures it and hands over just what prints.</summary>
    [Parameter, EditorRequired]
    public CostingResult Result { get; set; } = null!;

    /// <summary>Who made it and when, or null when there is no saved
    /// costing behind these figures.</summary>
    [Parameter]
    public FundingCostingDto? Saved { get; set; }

    /// <summary>True when anything has changed since <see cref="Saved"/>, so
    /// the paper can say it does not show the saved costing.</summary>
    [Parameter]
    public bool Changed { get; set; }

    /// <summary>
    /// Used three times: in the article's aria-label, before LineLabel under the heading, and, when
    /// blank, dropped from that line so only LineLabel shows.
    /// </summary>
    [Parameter] public string ClientName { get; set; } = string.Empty;

    /// <summary>The name a sheet is kept under in a file.</summary>
    public static string FooterLeft(string clientName, string costingName) =>
        string.IsNullOrWhiteSpace(clientName) ? $"Costing · {costingName}" : $"{clientName} · Costing · {costingName}";

    /// <summary>
    /// Printed under the costing name, after the client name and a middle dot when there is one.
    /// </summary>
    [Parameter] public string LineLabel { get; set; } = string.Empty;
    /// <summary>
    /// Printed as given beside "Service authorisation" in the about block.
    /// </summary>
    [Parameter] public string AuthorisationWords { get; set; } = string.Empty;

    /// <summary>What the figures are being read off: this costing as last
    /// saved, the saved costing, or the record as it stands today.</summary>
    private string Standing
    {
        get
        {
            // IsNow outranks everything else: a sheet read from today's record carries the record
            // warning whether or not a saved costing or a change is present.
            if (!Draft.IsNow)
            {
                // With a saved costing behind the draft, the warning depends only on Changed;
                // saved and unchanged gives null, and BuildRenderTree then draws no warning
                // paragraph.
                if (Saved is not null)
                    return Changed
                        ? "Changed since it was saved. These figures are not the saved costing."
                        : null!;
                // Reached when the draft is not read from the record and nothing has been saved.
                return "Not saved. These figures were printed before the costing was saved.";
            }
            return "Read from the record as it stands today. This is not a saved costing.";
        }
    }

    /// <summary>What goes in the middle of the strip along the foot of the sheet.</summary>
    public static string? FooterMid(CostingDraft draft, bool saved, bool changed)
    {
        // Sorts the cases the same way Standing does, but takes a plain saved flag instead of the
        // Saved object: not from the record and saved and unchanged gives null, changed gives
        // "CHANGED, NOT SAVED", never saved gives "NOT SAVED".
        if (!draft.IsNow) return saved ? (changed ? "CHANGED, NOT SAVED" : null) : "NOT SAVED";
        // Any draft read from the record gets this text, whatever saved and changed say.
        return "FROM THE RECORD";
    }

    /// <summary>
    /// Printed beside "Costing for" in the about block.
    /// </summary>
    [Parameter] public string ModeWords { get; set; } = string.Empty;
    /// <summary>
    /// Heads the last column of the result, expense and support tables, the column holding
    /// whole-period figures.
    /// </summary>
    [Parameter] public string PeriodWord { get; set; } = string.Empty;
    /// <summary>
    /// Headline and Explain fill the verdict box above the result table, bold first and plain
    /// after.
    /// </summary>
    [Parameter] public string Headline { get; set; } = string.Empty;
    [Parameter] public string Explain { get; set; } = string.Empty;
    /// <summary>
    /// Each note becomes its own paragraph under the result table; an empty list adds nothing.
    /// </summary>
    [Parameter] public IReadOnlyList<string> Notes { get; set; } = Array.Empty<string>();
    /// <summary>
    /// Chooses the top of the result table: true starts from what is left on the authorisation,
    /// false starts from the annual package and takes administration off it.
    /// </summary>
    [Parameter] public bool FromLeft { get; set; }
    /// <summary>
    /// Supplies the block at the top and the footer text at the end; null leaves out both.
    /// </summary>
    [Parameter] public CommsPrintLetterheadDto? Letterhead { get; set; }
    /// <summary>
    /// Set by the element capture when the article renders, so it holds its default value until the
    /// first render has happened.
    /// </summary>
    public ElementReference Element { get; private set; }

    /// <summary>
    /// Each builder call carries a fixed sequence number tied to its place in this method, which is
    /// how Blazor matches frames between renders; rows drawn inside a loop reuse the same numbers
    /// on every pass, and renumbering or reordering calls changes how updates are matched.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "article");
        builder.AddAttribute(1, "class", "pexp-sheet cstx-sheet");
        builder.AddAttribute(2, "aria-label", "Costing " + Draft.Name + " for " + ClientName);
        // The capture runs after rendering, which is why Element has a private setter and is not a
        // parameter.
        builder.AddElementReferenceCapture(3, value => Element = value);

        var letterhead = Letterhead;
        // The block is only drawn when there is something to show: a logo source from
        // CommsLetterheadBlock.Source or a non-empty organisation name. A letterhead with neither
        // adds nothing here, though its footer can still print at the end.
        if (letterhead is not null)
        {
            var head = letterhead.Head;
            var logo = CommsLetterheadBlock.Source(letterhead);
            if (logo is not null || !string.IsNullOrEmpty(head.OrganisationName))
            {
                builder.OpenComponent<CommsLetterheadBlock>(4);
                builder.AddComponentParameter(5, "Head", head);
                builder.AddComponentParameter(6, "LogoSrc", logo);
                builder.CloseComponent();
            }
        }

        builder.OpenElement(7, "header");
        builder.AddAttribute(8, "class", "hd");
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "hdt");
        builder.AddMarkupContent(11, "<span class=\"org\">Funding costing</span>\r\n            ");
        builder.OpenElement(12, "span");
        builder.AddAttribute(13, "class", "bdg");
        // The badge word comes from Verdict, so any verdict other than Tight or Over reads
        // "Within".
        builder.AddContent(14, Verdict);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(15, "\r\n        ");
        builder.OpenElement(16, "h1");
        builder.AddContent(17, Draft.Name);
        builder.CloseElement();
        builder.AddMarkupContent(18, "\r\n        ");
        builder.OpenElement(19, "p");
        builder.AddAttribute(20, "class", "forw");
        // Example: client "Client A" with line label "Plan" prints "Client A · Plan"; a blank or
        // whitespace client name prints just "Plan".
        builder.AddContent(21, string.IsNullOrWhiteSpace(ClientName) ? LineLabel : ClientName + " · " + LineLabel);
        builder.CloseElement();
        builder.CloseElement();

        // Standing is read once into a local so its branches run a single time per render.
        var standing = Standing;
        if (standing is not null)
        {
            builder.OpenElement(22, "p");
            builder.AddAttribute(23, "class", "cstx-warn");
            builder.AddContent(24, standing);
            builder.CloseElement();
        }

        builder.OpenElement(25, "section");
        builder.AddAttribute(26, "class", "cstx-sec");
        builder.AddMarkupContent(27, "<h2>About this costing</h2>\r\n        ");
        builder.OpenElement(28, "div");
        builder.AddAttribute(29, "class", "kv");
        builder.AddMarkupContent(30, "<b>Costing for</b>");
        builder.OpenElement(31, "span");
        builder.AddContent(32, ModeWords);
        builder.CloseElement();
        builder.AddMarkupContent(33, "\r\n            ");
        builder.AddMarkupContent(34, "<b>Service authorisation</b>");
        builder.OpenElement(35, "span");
        builder.AddContent(36, AuthorisationWords);
        builder.CloseElement();

        // Everything about who made and changed the costing is only shown when a saved costing is
        // passed in; the Printed row further down shows either way.
        var saved = Saved;
        if (saved is not null)
        {
            builder.AddMarkupContent(37, "<b>Made by</b>");
            builder.OpenElement(38, "span");
            // Only the creator can carry the client mark; the last-changed line below always
            // passes false, so it never says "(client)".
            builder.AddContent(39, Person(saved.CreatedByName, saved.MadeByClient));
            builder.AddContent(40, " on ");
            // Stored times are turned to local time before being handed to FundingText.Day, so the
            // printed day follows the machine rendering the sheet.
            builder.AddContent(41, FundingText.Day(saved.CreatedAt.ToLocalTime()));
            builder.CloseElement();
            builder.AddMarkupContent(42, "\r\n                ");
            builder.AddMarkupContent(43, "<b>Last changed</b>");
            builder.OpenElement(44, "span");
            builder.AddContent(45, "by ");
            builder.AddContent(46, Person(saved.ModifiedByName, false));
            builder.AddContent(47, " on ");
            builder.AddContent(48, FundingText.Day(saved.ModifiedAt.ToLocalTime()));
            builder.CloseElement();

            // The copied row only appears once CopiedAt has a value; with no name recorded, the
            // row shows just the day.
            if (saved.CopiedAt is DateTime copiedAt)
            {
                builder.AddMarkupContent(49, "<b>Copied to planned purchases</b>");
                builder.OpenElement(50, "span");
                builder.AddContent(51, FundingText.Day(copiedAt.ToLocalTime()));
                var copiedBy = saved.CopiedByName;
                builder.AddContent(52, copiedBy is not null ? " by " + copiedBy : "");
                builder.CloseElement();
            }
        }

        builder.AddMarkupContent(53, "<b>Printed</b>");
        builder.OpenElement(54, "span");
        // DateTime.Today is the local date at render time, so a sheet rendered again on a later
        // day shows the later date.
        builder.AddContent(55, FundingText.Day(DateTime.Today));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(56, "\r\n\r\n    ");

        builder.OpenElement(57, "section");
        builder.AddAttribute(58, "class", "cstx-sec");
        builder.AddMarkupContent(59, "<h2>Result</h2>\r\n        ");
        builder.OpenElement(60, "div");
        builder.AddAttribute(61, "class", "cstx-verdict");
        // The tone word goes into a data attribute rather than text, leaving its look to the
        // stylesheet.
        builder.AddAttribute(62, "data-s", Tone);
        builder.OpenElement(63, "b");
        builder.AddContent(64, Headline);
        builder.CloseElement();
        builder.AddMarkupContent(65, "\r\n            ");
        builder.OpenElement(66, "span");
        builder.AddContent(67, Explain);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(68, "\r\n        ");
        builder.OpenElement(69, "table");
        builder.AddAttribute(70, "class", "cstx-tbl");
        builder.OpenElement(71, "thead");
        builder.OpenElement(72, "tr");
        builder.AddMarkupContent(73, "<th scope=\"col\"><span class=\"cstx-sr\">Figure</span></th>");
        builder.AddMarkupContent(74, "<th scope=\"col\" class=\"r\">Weekly</th>");
        builder.OpenElement(75, "th");
        builder.AddAttribute(76, "scope", "col");
        builder.AddAttribute(77, "class", "r");
        builder.AddContent(78, PeriodWord);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(79, "\r\n            ");
        builder.OpenElement(80, "tbody");

        // When working from what is left, administration has already come off, so its row shows
        // words instead of figures and the table starts straight from Result.Available.
        if (FromLeft)
        {
            builder.OpenElement(81, "tr");
            builder.AddMarkupContent(82, "<th scope=\"row\">Left on the service authorisation</th>");
            builder.OpenElement(83, "td");
            builder.AddAttribute(84, "class", "r");
            // PerWeek divides the period figure back down by Result.Weeks and returns an empty
            // cell when Weeks is zero or less.
            builder.AddContent(85, PerWeek(Result.Available));
            builder.CloseElement();
            builder.OpenElement(86, "td");
            builder.AddAttribute(87, "class", "r");
            builder.AddContent(88, FundingText.Cents(Result.Available));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(89, "\r\n                    ");
            builder.AddMarkupContent(90, "<tr><th scope=\"row\">Administration</th><td class=\"r\"></td><td class=\"r\">Set aside at the start of the period</td></tr>");
        }
        else
        {
            // Package minus administration equals the subtotal row: the annual allocation comes
            // from the draft, while administration and the amount available come from Result.
            builder.OpenElement(91, "tr");
            builder.AddMarkupContent(92, "<th scope=\"row\">Annual package</th>");
            builder.OpenElement(93, "td");
            builder.AddAttribute(94, "class", "r");
            builder.AddContent(95, PerWeek(Draft.AnnualAllocation));
            builder.CloseElement();
            builder.OpenElement(96, "td");
            builder.AddAttribute(97, "class", "r");
            builder.AddContent(98, FundingText.Cents(Draft.AnnualAllocation));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(99, "\r\n                    ");
            builder.OpenElement(100, "tr");
            builder.OpenElement(101, "th");
            builder.AddAttribute(102, "scope", "row");
            builder.AddContent(103, "Administration ");
            // Format "0.##" keeps up to two decimals and drops trailing zeros: 7.5 prints "7.5%"
            // and 10 prints "10%".
            builder.AddContent(104, $"{Draft.AdminPercentage:0.##}%");
            builder.CloseElement();
            builder.OpenElement(105, "td");
            builder.AddAttribute(106, "class", "r");
            // The minus sign is placed before the figure as markup, so the figure itself prints as
            // a plain amount being taken off.
            builder.AddMarkupContent(107, "−");
            builder.AddContent(108, PerWeek(Result.Administration));
            builder.CloseElement();
            builder.OpenElement(109, "td");
            builder.AddAttribute(110, "class", "r");
            builder.AddMarkupContent(111, "−");
            builder.AddContent(112, FundingText.Cents(Result.Administration));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(113, "\r\n                    ");
            builder.OpenElement(114, "tr");
            builder.AddAttribute(115, "class", "t");
            builder.AddMarkupContent(116, "<th scope=\"row\">For expenses and support</th>");
            builder.OpenElement(117, "td");
            builder.AddAttribute(118, "class", "r");
            builder.AddContent(119, PerWeek(Result.Available));
            builder.CloseElement();
            builder.OpenElement(120, "td");
            builder.AddAttribute(121, "class", "r");
            builder.AddContent(122, FundingText.Cents(Result.Available));
            builder.CloseElement();
            builder.CloseElement();
        }

        // The rows from here on appear in both layouts and take their figures from Result.
        builder.OpenElement(123, "tr");
        builder.AddMarkupContent(124, "<th scope=\"row\">Expenses</th>");
        builder.OpenElement(125, "td");
        builder.AddAttribute(126, "class", "r");
        builder.AddMarkupContent(127, "−");
        builder.AddContent(128, PerWeek(Result.Expenses));
        builder.CloseElement();
        builder.OpenElement(129, "td");
        builder.AddAttribute(130, "class", "r");
        builder.AddMarkupContent(131, "−");
        builder.AddContent(132, FundingText.Cents(Result.Expenses));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(133, "\r\n                ");
        builder.OpenElement(134, "tr");
        builder.OpenElement(135, "th");
        builder.AddAttribute(136, "scope", "row");
        builder.AddContent(137, "Support, ");
        builder.AddContent(138, SupportWords);
        builder.CloseElement();
        builder.OpenElement(139, "td");
        builder.AddAttribute(140, "class", "r");
        builder.AddMarkupContent(141, "−");
        // Unlike the other rows, the weekly support figure comes straight from
        // Result.SupportWeekly instead of being divided down by PerWeek.
        builder.AddContent(142, FundingText.Cents(Result.SupportWeekly));
        builder.CloseElement();
        builder.OpenElement(143, "td");
        builder.AddAttribute(144, "class", "r");
        builder.AddMarkupContent(145, "−");
        builder.AddContent(146, FundingText.Cents(Result.Support));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(147, "\r\n                ");
        builder.OpenElement(148, "tr");
        builder.OpenElement(149, "th");
        builder.AddAttribute(150, "scope", "row");
        builder.AddContent(151, "Buffer ");
        // Zero prints "(none)"; otherwise format "0" shows a whole number, so 12.4 prints "12%".
        builder.AddContent(152, Draft.BufferPercentage == 0m ? "(none)" : $"{Draft.BufferPercentage:0}%");
        builder.CloseElement();
        builder.OpenElement(153, "td");
        builder.AddAttribute(154, "class", "r");
        builder.AddMarkupContent(155, "−");
        builder.AddContent(156, PerWeek(Result.Buffer));
        builder.CloseElement();
        builder.OpenElement(157, "td");
        builder.AddAttribute(158, "class", "r");
        builder.AddMarkupContent(159, "−");
        builder.AddContent(160, FundingText.Cents(Result.Buffer));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(161, "\r\n                ");
        // The closing row is marked with the same class as the subtotal row in the package layout.
        builder.OpenElement(162, "tr");
        builder.AddAttribute(163, "class", "t");
        builder.AddMarkupContent(164, "<th scope=\"row\">To spare</th>");
        builder.OpenElement(165, "td");
        builder.AddAttribute(166, "class", "r");
        builder.AddContent(167, PerWeek(Result.Spare));
        builder.CloseElement();
        builder.OpenElement(168, "td");
        builder.AddAttribute(169, "class", "r");
        builder.AddContent(170, FundingText.Cents(Result.Spare));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Notes are drawn in list order inside the result section, after its table.
        foreach (var note in Notes)
        {
            builder.OpenElement(171, "p");
            builder.AddAttribute(172, "class", "cstx-note");
            builder.AddContent(173, note);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(174, "\r\n\r\n    ");

        builder.OpenElement(175, "section");
        builder.AddAttribute(176, "class", "cstx-sec");
        builder.AddMarkupContent(177, "<h2>Expenses</h2>");
        // Any is the LINQ check, so an empty expense list gives the "No expenses." line instead of
        // an empty table.
        if (Draft.Expenses.Any())
        {
            builder.OpenElement(178, "table");
            builder.AddAttribute(179, "class", "cstx-tbl");
            builder.OpenElement(180, "thead");
            builder.OpenElement(181, "tr");
            builder.AddMarkupContent(182, "<th scope=\"col\">Item</th>");
            builder.AddMarkupContent(183, "<th scope=\"col\">Category</th>");
            builder.AddMarkupContent(184, "<th scope=\"col\" class=\"r\">Amount</th>");
            builder.AddMarkupContent(185, "<th scope=\"col\">How often</th>");
            builder.AddMarkupContent(186, "<th scope=\"col\" class=\"r\">Weekly</th>");
            builder.OpenElement(187, "th");
            builder.AddAttribute(188, "scope", "col");
            builder.AddAttribute(189, "class", "r");
            builder.AddContent(190, PeriodWord);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(191, "\r\n                ");
            builder.OpenElement(192, "tbody");
            foreach (var line in Draft.Expenses)
            {
                // The weekly figure comes from CostingRules, which works on CostingLine, so each
                // draft line is turned into one first.
                var weekly = CostingRules.Weekly(ToLine(line));
                // A one-off purchase is not spread over weeks: its weekly cell reads "Once" and
                // its period cell shows the amount as entered.
                var once = line.Frequency == PurchaseFrequency.Once;
                builder.OpenElement(193, "tr");
                builder.OpenElement(194, "td");
                builder.AddContent(195, line.Name);
                builder.CloseElement();
                builder.AddMarkupContent(196, "\r\n                            ");
                builder.OpenElement(197, "td");
                builder.AddContent(198, PurchaseText.Category(line.Category));
                builder.CloseElement();
                builder.AddMarkupContent(199, "\r\n                            ");
                builder.OpenElement(200, "td");
                builder.AddAttribute(201, "class", "r");
                builder.AddContent(202, FundingText.Cents(line.Amount));
                builder.CloseElement();
                builder.AddMarkupContent(203, "\r\n                            ");
                builder.OpenElement(204, "td");
                builder.AddContent(205, PurchaseText.Frequency(line.Frequency));
                builder.CloseElement();
                builder.AddMarkupContent(206, "\r\n                            ");
                builder.OpenElement(207, "td");
                builder.AddAttribute(208, "class", "r");
                builder.AddContent(209, once ? "Once" : FundingText.Cents(weekly));
                builder.CloseElement();
                builder.AddMarkupContent(210, "\r\n                            ");
                builder.OpenElement(211, "td");
                builder.AddAttribute(212, "class", "r");
                // For repeating lines the period figure is weekly times weeks: 25 a week over 52
                // weeks prints as 1,300 worth of cents formatting from FundingText.Cents.
                builder.AddContent(213, FundingText.Cents(once ? line.Amount : weekly * Result.Weeks));
                builder.CloseElement();
                builder.CloseElement();
            }
            // The totals row uses Result's figures rather than adding up the rows above, so it
            // matches the rows only as far as Result was worked out from this same draft.
            builder.OpenElement(214, "tr");
            builder.AddAttribute(215, "class", "t");
            builder.AddMarkupContent(216, "<td colspan=\"4\">Expenses</td>");
            builder.OpenElement(217, "td");
            builder.AddAttribute(218, "class", "r");
            builder.AddContent(219, FundingText.Cents(Result.ExpensesWeekly));
            builder.CloseElement();
            builder.OpenElement(220, "td");
            builder.AddAttribute(221, "class", "r");
            builder.AddContent(222, FundingText.Cents(Result.Expenses));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.AddMarkupContent(223, "<p class=\"cstx-none\">No expenses.</p>");
        }
        builder.CloseElement();
        builder.AddMarkupContent(224, "\r\n\r\n    ");

        builder.OpenElement(225, "section");
        builder.AddAttribute(226, "class", "cstx-sec");
        builder.AddMarkupContent(227, "<h2>Support</h2>");
        // As with expenses, an empty support list prints "No support." instead of a table.
        if (Draft.Support.Any())
        {
            builder.OpenElement(228, "table");
            builder.AddAttribute(229, "class", "cstx-tbl");
            builder.OpenElement(230, "thead");
            builder.OpenElement(231, "tr");
            builder.AddMarkupContent(232, "<th scope=\"col\">Who</th>");
            builder.AddMarkupContent(233, "<th scope=\"col\">Kind</th>");
            builder.AddMarkupContent(234, "<th scope=\"col\" class=\"r\">A week</th>");
            builder.AddMarkupContent(235, "<th scope=\"col\" class=\"r\">Rate</th>");
            builder.AddMarkupContent(236, "<th scope=\"col\" class=\"r\">Weekly</th>");
            builder.OpenElement(237, "th");
            builder.AddAttribute(238, "scope", "col");
            builder.AddAttribute(239, "class", "r");
            builder.AddContent(240, PeriodWord);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(241, "\r\n                ");
            builder.OpenElement(242, "tbody");
            foreach (var line in Draft.Support)
            {
                // Hours times rate: 10 hours at 35 an hour gives 350 a week, and over 52 weeks the
                // period column shows 18,200. For sleepover kinds Hours holds nights and Rate is
                // per night.
                var weekly = line.Hours * line.Rate;
                // The sleepover test decides both the unit after the count and the wording after
                // the rate.
                var sleepover = CostingRules.IsSleepover(line.Kind);
                builder.OpenElement(243, "tr");
                builder.OpenElement(244, "td");
                builder.AddContent(245, line.Name);
                builder.CloseElement();
                builder.AddMarkupContent(246, "\r\n                            ");
                builder.OpenElement(247, "td");
                builder.AddContent(248, KindWord(line.Kind));
                builder.CloseElement();
                builder.AddMarkupContent(249, "\r\n                            ");
                builder.OpenElement(250, "td");
                builder.AddAttribute(251, "class", "r");
                // Format "0.##" drops trailing zeros, so 7.50 prints "7.5 hours".
                builder.AddContent(252, $"{line.Hours:0.##} {(sleepover ? "nights" : "hours")}");
                builder.CloseElement();
                builder.AddMarkupContent(253, "\r\n                            ");
                builder.OpenElement(254, "td");
                builder.AddAttribute(255, "class", "r");
                builder.AddContent(256, FundingText.Cents(line.Rate));
                builder.AddContent(257, " ");
                builder.AddContent(258, sleepover ? "a night" : "an hour");
                builder.CloseElement();
                builder.AddMarkupContent(259, "\r\n                            ");
                builder.OpenElement(260, "td");
                builder.AddAttribute(261, "class", "r");
                builder.AddContent(262, FundingText.Cents(weekly));
                builder.CloseElement();
                builder.AddMarkupContent(263, "\r\n                            ");
                builder.OpenElement(264, "td");
                builder.AddAttribute(265, "class", "r");
                builder.AddContent(266, FundingText.Cents(weekly * Result.Weeks));
                builder.CloseElement();
                builder.CloseElement();
            }
            // The totals row spans two columns for the label and two for the hours summary so its
            // figures line up under Weekly and the period column.
            builder.OpenElement(267, "tr");
            builder.AddAttribute(268, "class", "t");
            builder.AddMarkupContent(269, "<td colspan=\"2\">Support</td>");
            builder.OpenElement(270, "td");
            builder.AddAttribute(271, "class", "r");
            builder.AddAttribute(272, "colspan", "2");
            builder.AddContent(273, SupportWords);
            builder.CloseElement();
            builder.OpenElement(274, "td");
            builder.AddAttribute(275, "class", "r");
            builder.AddContent(276, FundingText.Cents(Result.SupportWeekly));
            builder.CloseElement();
            builder.OpenElement(277, "td");
            builder.AddAttribute(278, "class", "r");
            builder.AddContent(279, FundingText.Cents(Result.Support));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.AddMarkupContent(280, "<p class=\"cstx-none\">No support.</p>");
        }
        builder.CloseElement();

        // The note section is left out when the draft's note is null, empty or only whitespace.
        if (!string.IsNullOrWhiteSpace(Draft.Note))
        {
            builder.OpenElement(281, "section");
            builder.AddAttribute(282, "class", "cstx-sec");
            builder.AddMarkupContent(283, "<h2>Note</h2>\r\n            ");
            builder.OpenElement(284, "p");
            builder.AddAttribute(285, "class", "cstx-text");
            builder.AddContent(286, Draft.Note);
            builder.CloseElement();
            builder.CloseElement();
        }

        // Printed on every sheet, whatever the verdict or layout.
        builder.AddMarkupContent(287, "<p class=\"cstx-small\">A costing is a working sheet. It commits none of the funding: nothing comes off what is left to spend until a claim is made.</p>");

        // The null-conditional read means a missing letterhead and an empty footer both leave the
        // footer out.
        var footer = Letterhead?.Head.Footer;
        if (!string.IsNullOrEmpty(footer))
        {
            builder.OpenElement(288, "p");
            builder.AddAttribute(289, "class", "cstx-foot");
            builder.AddContent(290, footer);
            builder.CloseElement();
        }
        // Closes the article opened at the top; every section above is opened and closed within
        // its own branch so this always matches.
        builder.CloseElement();
    }

    /// <summary>
    /// Unlisted verdicts fall to "ok", matching the "Within" badge from Verdict below.
    /// </summary>
    private string Tone => Result.Verdict switch
    {
        CostingVerdict.Tight => "warn",
        CostingVerdict.Over => "bad",
        _ => "ok",
    };

    private string Verdict => Result.Verdict switch
    {
        CostingVerdict.Tight => "Tight",
        CostingVerdict.Over => "Over",
        _ => "Within",
    };

    /// <summary>
    /// Builds the hours summary used in the result table and the support totals row.
    /// </summary>
    private string SupportWords
    {
        get
        {
            // Nights are only mentioned when there are some: 20 hours and 2 sleepovers gives "20
            // hours and 2 nights a week", exactly 1 gives "1 night", and none gives "20 hours a
            // week".
            var nights = Result.SleepoversAWeek > 0
                ? $" and {Result.SleepoversAWeek:0.##} {(Result.SleepoversAWeek == 1 ? "night" : "nights")}"
                : "";
            return $"{Result.HoursAWeek:0.##} hours{nights} a week";
        }
    }

    /// <summary>
    /// Example: 5,200 over 52 weeks hands 100 to FundingText.Cents; the guard stops a division by
    /// zero when Weeks is zero and also blanks negative week counts.
    /// </summary>
    private string PerWeek(decimal total) => Result.Weeks <= 0 ? "" : FundingText.Cents(total / Result.Weeks);

    /// <summary>
    /// A null or empty name prints "someone not recorded"; the client mark is only added after a
    /// real name.
    /// </summary>
    private static string Person(string? name, bool client) =>
        string.IsNullOrEmpty(name) ? "someone not recorded" : $"{name}{(client ? " (client)" : "")}";

    /// <summary>
    /// Three kinds have their own wording; every other kind, including any added later to the enum,
    /// reads "Contractor".
    /// </summary>
    private static string KindWord(CostingLineKind kind) => kind switch
    {
        CostingLineKind.Staff => "Our support",
        CostingLineKind.Sleepover => "Our sleepovers",
        CostingLineKind.ContractorSleepover => "Contractor sleepovers",
        _ => "Contractor",
    };

    // The rules work on CostingLine, so a draft line is turned into one
    // before its weekly figure is asked for.
    private static CostingLine ToLine(CostingDraftLine l) =>
        new(l.Kind, l.Name, l.Category, l.Amount, l.Frequency, l.Hours, l.Rate);
}
