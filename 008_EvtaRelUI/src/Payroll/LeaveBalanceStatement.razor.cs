/*
 * Shows one staff member's leave balances as cards, a newest-first ledger for one balance type,
 * and, when adjusting is allowed, a form that posts a hand adjustment after a confirmation dialog.
 * Ledger rows are fetched through the API client one type at a time and cached by type. Picking
 * another type in the segment control clears the form and loads that type only if it is not cached
 * yet. A refresh from the freshness pill empties the whole cache and reloads. A successful
 * adjustment drops that type's entry, hands the returned reading to OnAdjusted, then reads the
 * ledger again.
 */
#pragma warning disable 1591

namespace EvtaRel.UI.Payroll {

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Raldalio.Application.DTOs.Payroll;
    using Raldalio.Client;
    using Raldalio.Core;
    using Raldalio.Core.Payroll;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;
    using EvtaRel.UI.Components;
    using EvtaRel.UI.Services;
    using EvtaRel.UI.Services.Editors;
    using EvtaRel.UI.Services.SaveStatus;

    /// <summary>
    /// Where you read one person's leave balances, read the chain of rows that built any of
    /// them, and enter an adjustment to one of them by hand.
    /// </summary>
    public class LeaveBalanceStatement : ComponentBase, IDisposable {

        /// <summary>The person to work through.</summary>
        [Parameter, EditorRequired] public LeaveBalanceStaffDto Person { get; set; } = null!;

        /// <summary>When it is. The booked-to day and the watermark a tick would move to are measured from it.</summary>
        [Parameter] public DateTime Today { get; set; }

        /// <summary>Whether the reader may adjust. False leaves the reading of the balances with no form under it.</summary>
        [Parameter] public bool CanAdjust { get; set; }

        /// <summary>The balance to open on.</summary>
        [Parameter] public LeaveBalanceType FirstType { get; set; }

        /// <summary>Raised with the refreshed reading after an adjustment is accepted.</summary>
        [Parameter] public EventCallback<LeaveBalanceStaffDto> OnAdjusted { get; set; }

        /// <summary>The app's freshness tracker, which the pill shows and which refreshes the pane when it is pressed. Optional: without it the pane is read once.</summary>
        [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

        /// <summary>The window this pane lives in, whose <see cref="WindowLifetime.Closed"/> ends the tracking of what is being typed.</summary>
        [CascadingParameter] public WindowLifetime? Lifetime { get; set; }

        /// <summary>
        /// Editors tracks unsaved typing for the window, SaveStatus wraps each adjustment in a
        /// visible save status, and Api both reads ledgers and posts adjustments.
        /// </summary>
        [Inject] private EditorRegistry Editors { get; set; } = null!;
        [Inject] private SaveStatusState SaveStatus { get; set; } = null!;
        [Inject] private IRaldalioApiClient Api { get; set; } = null!;

        /// <summary>
        /// Rows per balance type, keyed by the type they were requested for. A key is present only
        /// after a successful read; a missing key means not read yet or failed. The freshness
        /// refresh clears every entry, while a retry or an adjustment removes only one.
        /// </summary>
        private readonly Dictionary<LeaveBalanceType, List<LeaveLedgerRowDto>> _ledgers = new();

        /// <summary>
        /// Built once from CardOrder. Each option's value is the enum's name, so the segment's
        /// ValueChanged can turn it back into a type with Enum.Parse; the label is the display
        /// name.
        /// </summary>
        private static readonly IReadOnlyList<DsSegment.Option> BalanceOptions
            = LeaveBalanceView.CardOrder
                .Select(t => new DsSegment.Option(t.ToString(), LeaveBalanceView.NameOf(t))).ToList();

        /// <summary>The balance on screen, and the one the next adjustment changes.</summary>
        private LeaveBalanceType _type = LeaveBalanceType.AL4W;

        /// <summary>The words the ledger on screen could not be read with, or null.</summary>
        private string? _ledgerFailure;
        /// <summary>
        /// True only while LoadLedgerAsync awaits the server, which happens only for a type that is
        /// not cached; Ledger shows the reading message while it is set.
        /// </summary>
        private bool _ledgerLoading;

        // The adjustment form. The two figures start empty rather than zero.
        private string _earned = "";
        /// <summary>
        /// Boxes hold raw text rather than numbers, so half-typed input such as "-" stays as typed;
        /// each render parses it again through TryReadFigure.
        /// </summary>
        private string _accrued = "";
        private string _why = "";
        /// <summary>
        /// The watermark tick, sent as MoveWatermark; it is reset on a type switch and after a
        /// successful adjustment.
        /// </summary>
        private bool _move;
        /// <summary>
        /// Set for the whole adjustment call; it disables the button and makes a second confirm
        /// return early.
        /// </summary>
        private bool _busy;
        /// <summary>
        /// Drives the confirmation's Open. Only AskAsync sets it; cancel and the start of
        /// AdjustAsync clear it.
        /// </summary>
        private bool _confirming;
        /// <summary>The server's answer to the last adjustment attempted, or null when none has failed.</summary>
        private string? _failure;
        /// <summary>
        /// Stays null when no tracker cascades; Loaded() is reported on it after each successful
        /// ledger read.
        /// </summary>
        private FreshnessSource? _freshnessSource;
        /// <summary>
        /// Registration handle from Editors.Track, released in Dispose.
        /// </summary>
        private IDisposable? _tracked;

        /// <summary>The balance the panel is working on.</summary>
        private LeaveBalanceCardDto Current => Person.Cards.First(c => c.Type == _type);

        /// <summary>The person's start date and the average week an adjustment's allowance is worked from.</summary>
        private string HeadLine {
            get {
                // A missing start date gets fallback wording here, and the same null also brings
                // up the warning paragraph in BuildRenderTree.
                string started = Person.EmploymentStartDate is { } d
                    ? "Started " + LeaveBalanceWords.Day(d) : "No start date recorded";
                // The tail says where the average comes from: salaried, or the hours of the last
                // four weeks.
                string worked = LeaveBalanceWords.Figure(Person.AverageHours) + " hours in an average week"
                    + (Person.IsSalary ? ", salaried" : ", from the hours worked in the last four weeks");
                // Joined with a middle dot, for example "Started <day> · 30 hours in an average
                // week, salaried".
                return started + " · " + worked;
            }
        }

        // Ticking this moves the day the next pay run counts from.
        private static string MoveHint(LeaveBalanceCardDto card)
            => "Worked out to " + LeaveBalanceWords.Day(card.Watermark)
               + " now. Tick only when this adjustment already allows for the leave taken and accrued"
               + " since then: the next pay run counts from the new day.";

        /// <summary>
        /// Recomputed from the text on every render. Each flag drives its box's data-bad, the
        /// shared "Type a number" line and Ready.
        /// </summary>
        private bool EarnedBad => !LeaveBalanceWords.TryReadFigure(_earned, out _);
        private bool AccruedBad => !LeaveBalanceWords.TryReadFigure(_accrued, out _);

        // Both boxes, held as the one pair the validation and the confirmation read.
        private (double Accrued, double Earned) Figures() {
            // The parse results are ignored here, so a box that fails to parse still yields
            // whatever the out value holds. Ready therefore checks the Bad flags before using the
            // pair. Accrued is read first to match the tuple's order, and callers deconstruct in
            // that order.
            LeaveBalanceWords.TryReadFigure(_accrued, out double a);
            LeaveBalanceWords.TryReadFigure(_earned, out double e);
            return (a, e);
        }

        /// <summary>
        /// Gates the adjust button, AskAsync and AdjustAsync. Both boxes must parse, and
        /// AdjustmentProblem must find nothing wrong with the pair and the reason.
        /// </summary>
        private bool Ready {
            get {
                // Short-circuits so AdjustmentProblem never sees figures from a failed parse.
                if (EarnedBad || AccruedBad) return false;
                var (a, e) = Figures();
                return LeaveBalanceView.AdjustmentProblem(a, e, _why) is null;
            }
        }

        /// <summary>What the confirmation says the adjustment will do; empty when both figures are zero.</summary>
        private string ConfirmBody {
            // Evaluated on every render, not only while the dialog is open. Accrued 0 with earned
            // 0 gives an empty body; accrued 0 with earned -1.5 is worded by ConfirmBody using the
            // current card, the tick and Today.
            get {
                var (accrued, earned) = Figures();
                return accrued == 0 && earned == 0 ? string.Empty
                    : LeaveBalanceWords.ConfirmBody(Person.Name, Current, accrued, earned, _move, Today);
            }
        }

        /// <summary>True while the staffer has begun typing an adjustment.</summary>
        private bool HoldsTyping => _earned.Trim().Length > 0 || _accrued.Trim().Length > 0 || _why.Trim().Length > 0;

        /// <summary>
        /// The order is the header, the start-date warning if needed, the cards, the history
        /// section, the form when allowed, then the dialog after the region div. Sequence numbers
        /// are literal constants per call site so Blazor's diff can match frames. A new element
        /// needs its own number rather than one already used in this method.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder) {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "lbs");
            builder.AddAttribute(2, "role", "region");
            builder.AddAttribute(3, "aria-label", "Leave balances for " + Person.Name);

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "lbs-who");
            builder.OpenElement(6, "span");
            builder.AddAttribute(7, "class", "lbs-who-s");
            builder.AddContent(8, HeadLine);
            builder.CloseElement();
            builder.OpenComponent<DsRecordId>(9);
            builder.AddComponentParameter(10, "Kind", "Staff member");
            builder.AddComponentParameter(11, "Id", (object)Person.UserId);
            builder.CloseComponent();
            builder.CloseElement();

            // Shown only when the start date is null, matching the fallback wording in HeadLine.
            if (Person.EmploymentStartDate is null) {
                builder.OpenElement(12, "p");
                builder.AddAttribute(13, "class", "dnote");
                builder.AddAttribute(14, "data-tone", "warn");
                builder.AddContent(15, "No employment start date is recorded, so annual and sick leave have no rollover date.");
                builder.CloseElement();
            }

            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "lbs-cards");
            // Cards appear in the order Person.Cards lists them, which may differ from the
            // segment's CardOrder.
            foreach (var card in Person.Cards) {
                AddCard(builder, card);
            }
            builder.CloseElement();

            builder.OpenElement(18, "section");
            builder.AddAttribute(19, "class", "lbs-part");
            builder.AddAttribute(20, "aria-label", "History");
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "lbs-part-h");
            // Static markup added as a raw string; no data goes into it.
            builder.AddMarkupContent(23, "<h3 class=\"lbs-part-t\">History</h3>"
                + "<span class=\"lbs-part-s\">Newest first, from the balance now back to the balance the ledger opened with</span>"
                + "<span class=\"lbs-gap\"></span>");
            builder.OpenComponent<DsSegment>(24);
            builder.AddComponentParameter(25, "Options", BalanceOptions);
            builder.AddComponentParameter(26, "Value", _type.ToString());
            // The segment reports the enum name back, and it is parsed into a type; PickAsync
            // ignores a pick of the type already on screen.
            builder.AddComponentParameter(27, "ValueChanged",
                EventCallback.Factory.Create<string>(this, (string v) => PickAsync(Enum.Parse<LeaveBalanceType>(v))));
            builder.AddComponentParameter(28, "AriaLabel", "Which balance");
            builder.AddComponentParameter(29, "Small", true);
            builder.CloseComponent();
            builder.CloseElement();
            // The fragment reads _type and the cache when it renders, so it follows whatever type
            // is current at that moment.
            builder.AddContent(30, Ledger);
            builder.CloseElement();

            // Without CanAdjust the form is left out. The dialog below is still rendered, but it
            // stays closed because only the form's button opens it.
            if (CanAdjust) {
                AddAdjustForm(builder);
            }
            builder.CloseElement();

            // Confirming runs AdjustAsync. The title lower-cases the balance name, for example
            // "Adjust <name>'s <balance>?".
            builder.OpenComponent<DsConfirm>(31);
            builder.AddComponentParameter(32, "Open", _confirming);
            builder.AddComponentParameter(33, "Title",
                $"Adjust {Person.Name}'s {LeaveBalanceView.NameOf(_type).ToLowerInvariant()}?");
            builder.AddComponentParameter(34, "Body", ConfirmBody);
            builder.AddComponentParameter(35, "ConfirmLabel", "Adjust the balance");
            builder.AddComponentParameter(36, "OnConfirm", EventCallback.Factory.Create(this, new Func<Task>(AdjustAsync)));
            // Cancel only closes the dialog; the typed figures, the reason and the tick are kept.
            builder.AddComponentParameter(37, "OnCancel", EventCallback.Factory.Create(this, () => { _confirming = false; }));
            builder.CloseComponent();
        }

        // One balance's card: what is available, and the figures it is made of.
        private void AddCard(RenderTreeBuilder builder, LeaveBalanceCardDto card) {
            // The third item of the tuple Windows returns for the card's watermark and Today is
            // used as the booked-to day in the "Booked to" label.
            DateTime bookedTo = LeaveBalanceView.Windows(card.Watermark, Today).Item3;
            // Only the AL4W card shows hours tags; every other card gets null tags and no hours
            // prefix.
            bool showsHours = card.Type == LeaveBalanceType.AL4W;
            // InHours gives a whole tag or null, while InHoursThen gives a prefix ending in " · "
            // (or nothing) that goes before another note.
            string? InHours(double value) => showsHours ? LeaveBalanceWords.Hours(value, Person.AverageHours) : null;
            string InHoursThen(double value) => showsHours ? LeaveBalanceWords.Hours(value, Person.AverageHours) + " · " : "";
            string name = LeaveBalanceView.NameOf(card.Type);

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "dsvc");
            builder.AddAttribute(2, "role", "group");
            builder.AddAttribute(3, "aria-label", name);

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "dsvc-h");
            builder.OpenElement(6, "span");
            builder.AddAttribute(7, "class", "dsvc-t");
            builder.AddContent(8, name + " ");
            builder.OpenElement(9, "span");
            builder.AddContent(10, "· in " + LeaveBalanceView.Units(card.Type));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(11, "<span style=\"flex:1\"></span>");
            builder.OpenElement(12, "span");
            builder.AddAttribute(13, "class", "dsvc-n");
            // The headline uses Amount, which takes the type so units can differ, while the
            // figures below mostly use Figure.
            builder.AddContent(14, LeaveBalanceWords.Amount(card.Type, card.Available) + " available");
            builder.CloseElement();
            builder.CloseElement();

            foreach (string note in LeaveBalanceWords.CardNotes(card)) {
                builder.OpenElement(15, "span");
                builder.AddAttribute(16, "class", "dsvc-note");
                builder.AddContent(17, note);
                builder.CloseElement();
            }
            // Public holiday cards get one fixed note about when days are added, after any notes
            // CardNotes gives.
            if (card.Type == LeaveBalanceType.PublicHoliday) {
                builder.OpenElement(18, "span");
                builder.AddAttribute(19, "class", "dsvc-note");
                builder.AddContent(20, "A day for each public holiday worked is added when the pay run's Leave step for that fortnight is processed, once the shift is approved and Worked on Payroll › Public holidays (a house shift or a sleepover is Worked unless changed there).");
                builder.CloseElement();
            }

            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "dsvc-g");
            AddFigure(builder, "Available", LeaveBalanceWords.Amount(card.Type, card.Available), InHours(card.Available));
            AddFigure(builder, "Entitled", LeaveBalanceWords.Figure(card.Entitled), InHours(card.Entitled));
            // Accrued always shows for AL4W; other types show it only when it is not zero.
            if (showsHours || card.Accrued != 0) {
                AddFigure(builder, "Accrued", LeaveBalanceWords.Figure(card.Accrued), InHours(card.Accrued));
            }
            AddFigure(builder, "Total", LeaveBalanceWords.Figure(card.Total), InHours(card.Total));
            // The label carries the watermark day, and the tag says these have not been taken off
            // by a pay run yet.
            AddFigure(builder, "Taken since " + LeaveBalanceWords.Day(card.Watermark), LeaveBalanceWords.Figure(card.Taken),
                InHoursThen(card.Taken) + "not taken off by a pay run yet");
            // This line appears only when the card has a TakenCountsFrom day; ThisLeaveYearSince
            // words the rest of its tag.
            if (card.TakenCountsFrom.HasValue) {
                AddFigure(builder, "Taken this leave year", LeaveBalanceWords.Figure(card.TakenThisLeaveYear),
                    InHoursThen(card.TakenThisLeaveYear) + LeaveBalanceWords.ThisLeaveYearSince(card, Person));
            }
            AddFigure(builder, "Booked to " + LeaveBalanceWords.Day(bookedTo), LeaveBalanceWords.Figure(card.Future), InHours(card.Future));
            // Public holiday cards have no rollover line.
            if (card.Type != LeaveBalanceType.PublicHoliday) {
                AddFigure(builder, "Rollover", LeaveBalanceWords.Rollover(card), null);
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        // One labelled figure on a card, with a muted tag after it when there is one.
        private static void AddFigure(RenderTreeBuilder builder, string label, string value, string? tag) {
            // A static helper called several times per card. Its sequence numbers restart at 0 for
            // each call.
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", "dsvc-f");
            builder.OpenElement(2, "span");
            builder.AddAttribute(3, "class", "dsvc-l");
            builder.AddContent(4, label);
            builder.CloseElement();
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", "dval");
            builder.AddContent(7, value);
            builder.CloseElement();
            // A null tag leaves out the muted span completely rather than rendering an empty one.
            if (tag is not null) {
                builder.OpenElement(8, "span");
                builder.AddAttribute(9, "class", "dtag");
                builder.AddAttribute(10, "data-t", "mute");
                builder.AddContent(11, tag);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        // The adjustment form for the balance on screen.
        private void AddAdjustForm(RenderTreeBuilder builder) {
            // Current uses First, so Person.Cards must contain a card for every type that can be
            // selected, including FirstType; otherwise First throws.
            LeaveBalanceCardDto card = Current;
            // A non-null value disables the tick and replaces the move hint with its own words.
            string? watermarkStays = LeaveBalanceWords.WatermarkStays(card, Today);
            string balance = LeaveBalanceView.NameOf(_type).ToLowerInvariant();

            builder.OpenElement(0, "section");
            builder.AddAttribute(1, "class", "lbs-part");
            builder.AddAttribute(2, "aria-label", "Adjust " + balance);

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "lbs-part-h");
            builder.OpenElement(5, "h3");
            builder.AddAttribute(6, "class", "lbs-part-t");
            builder.AddContent(7, "Adjust " + balance);
            builder.CloseElement();
            builder.OpenElement(8, "span");
            builder.AddAttribute(9, "class", "lbs-part-s");
            builder.AddContent(10, "In " + LeaveBalanceView.Units(_type) + "; a minus takes leave off");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "lbs-form");

            // The Entitled box edits _earned and the Accrued box edits _accrued. Each shows the
            // card's current Entitled or Accrued figure as its "Now" hint.
            AddFigureBox(builder, "Entitled", _earned, v => _earned = v ?? "", EarnedBad, card.Entitled);
            AddFigureBox(builder, "Accrued", _accrued, v => _accrued = v ?? "", AccruedBad, card.Accrued);
            // One shared message appears when either box fails to parse.
            if (EarnedBad || AccruedBad) {
                builder.AddMarkupContent(13, "<span class=\"dbad lbs-wide\">Type a number, such as 1.5 or -0.25.</span>");
            }

            builder.OpenElement(14, "label");
            builder.AddAttribute(15, "class", "dfield lbs-wide");
            builder.AddMarkupContent(16, "<span class=\"dlab\"><span>Why</span><span>Required · kept on the ledger</span></span>");
            builder.OpenElement(17, "textarea");
            builder.AddAttribute(18, "maxlength", 1000);
            builder.AddAttribute(19, "spellcheck", "true");
            builder.AddAttribute(20, "placeholder", "What the adjustment is for, as payroll will want to read it later");
            // A hand-written binding. The value is formatted in, oninput writes every keystroke to
            // _why (null becomes ""), and SetUpdatesAttributeName tells Blazor the browser updates
            // "value" itself.
            builder.AddAttribute(21, "value", BindConverter.FormatValue(_why));
            builder.AddAttribute(22, "oninput", EventCallback.Factory.CreateBinder(this, v => _why = v ?? "", _why));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "lbs-wide");
            // The grammar check is given the reason text as typed, on every render.
            builder.OpenComponent<DsGrammar>(25);
            builder.AddComponentParameter(26, "Value", _why);
            builder.AddComponentParameter(27, "Label", "Why");
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "dfield lbs-wide");
            builder.OpenElement(30, "button");
            builder.AddAttribute(31, "type", "button");
            builder.AddAttribute(32, "class", "dtoggle");
            builder.AddAttribute(33, "role", "checkbox");
            builder.AddAttribute(34, "aria-checked", _move ? "true" : "false");
            // Disabled whenever WatermarkStays returns words, leaving _move as it was.
            builder.AddAttribute(35, "disabled", watermarkStays != null);
            builder.AddAttribute(36, "aria-describedby", "lb-move-d");
            // Flips the tick; aria-checked above reflects it for assistive technology.
            builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _move = !_move; }));
            builder.AddMarkupContent(38, "<b aria-hidden=\"true\">✓</b>");
            builder.OpenElement(39, "span");
            builder.AddAttribute(40, "class", "dtoggle-say");
            builder.OpenElement(41, "span");
            builder.AddAttribute(42, "class", "dtoggle-t");
            // The day named is WatermarkMonday(Today), the day a tick would move the watermark to.
            builder.AddContent(43, "Also mark it worked out to " + LeaveBalanceWords.Day(LeaveBalanceWords.WatermarkMonday(Today)));
            builder.CloseElement();
            builder.OpenElement(44, "span");
            builder.AddAttribute(45, "class", "dtoggle-d");
            builder.AddAttribute(46, "id", "lb-move-d");
            builder.AddContent(47, watermarkStays ?? MoveHint(card));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Shows the server's answer from the last failed adjustment; AskAsync and PickAsync
            // clear it.
            if (_failure is { } failure) {
                builder.OpenElement(48, "div");
                builder.AddAttribute(49, "class", "derr lbs-wide");
                builder.AddAttribute(50, "role", "alert");
                builder.AddMarkupContent(51, "<span aria-hidden=\"true\">▲</span>");
                builder.OpenElement(52, "span");
                builder.AddContent(53, failure);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(54, "div");
            builder.AddAttribute(55, "class", "lbs-wide lbs-acts");
            builder.OpenElement(56, "button");
            builder.AddAttribute(57, "type", "button");
            builder.AddAttribute(58, "class", "dsave");
            builder.AddAttribute(59, "data-key", "primary");
            // Disabled while a call is in flight or while Ready is false.
            builder.AddAttribute(60, "disabled", _busy || !Ready);
            builder.AddAttribute(61, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(AskAsync)));
            // The label switches to "Working…" for the length of the call.
            builder.AddContent(62, _busy ? "Working…" : "Adjust " + balance);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        // One of the two figure boxes, with the balance's figure now under it.
        private void AddFigureBox(RenderTreeBuilder builder, string label, string value, Action<string?> set, bool bad, double now) {
            builder.OpenElement(0, "label");
            builder.AddAttribute(1, "class", "dfield half");
            // A null value makes Blazor leave data-bad off, so a box that parses carries no marker
            // at all.
            builder.AddAttribute(2, "data-bad", bad ? "1" : null);
            builder.OpenElement(3, "span");
            builder.AddAttribute(4, "class", "dlab");
            builder.OpenElement(5, "span");
            builder.AddContent(6, label);
            builder.CloseElement();
            builder.OpenElement(7, "span");
            builder.AddContent(8, LeaveBalanceView.Units(_type));
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(9, "input");
            builder.AddAttribute(10, "inputmode", "decimal");
            builder.AddAttribute(11, "autocomplete", "off");
            // Caps typed length at 12 characters; parsing still happens through TryReadFigure.
            builder.AddAttribute(12, "maxlength", "12");
            builder.AddAttribute(13, "placeholder", "0");
            builder.AddAttribute(14, "value", BindConverter.FormatValue(value));
            // The binder passes the new text to the setter given by AddAdjustForm, which maps null
            // to "".
            builder.AddAttribute(15, "oninput", EventCallback.Factory.CreateBinder(this, set, value));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.OpenElement(16, "span");
            builder.AddAttribute(17, "class", "dhint");
            // The card's present figure, so the reader can see what they are adjusting from.
            builder.AddContent(18, "Now " + LeaveBalanceWords.Figure(now));
            builder.CloseElement();
            builder.CloseElement();
        }

        protected override void OnInitialized() {
            // Set before OnInitializedAsync runs, so the first ledger read is for the opening
            // type.
            _type = FirstType;
            // While anything is typed, the registry is told "Adjust a leave balance"; otherwise it
            // gets null. With no Lifetime cascading, the default value of Closed's type is passed.
            _tracked = Editors.Track(() => HoldsTyping ? "Adjust a leave balance" : null, Lifetime?.Closed ?? default);
        }

        protected override async Task OnInitializedAsync() {
            // Registers at most once and only when a tracker cascades; the tracker calls
            // RefreshForPillAsync.
            _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
            // Reads the ledger for FirstType; the first render shows the reading message until it
            // returns.
            await LoadLedgerAsync();
        }

        public void Dispose() {
            // Null-conditional calls cover a pane with no tracker and an initialisation that never
            // ran.
            _freshnessSource?.Dispose();
            _tracked?.Dispose();
        }

        private async Task RefreshForPillAsync() {
            // Every balance, not the one on screen: a reader can come back to any of them.
            _ledgers.Clear();
            await LoadLedgerAsync();
            // The refresh comes from the tracker rather than a component event, so it does not
            // render on its own; InvokeAsync puts the render on the component's dispatcher.
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Reads the chain of rows behind the balance on screen, once.
        /// </summary>
        private async Task LoadLedgerAsync() {
            // A cached type returns at once, without clearing an old failure or showing the
            // loading state.
            if (_ledgers.ContainsKey(_type)) return;
            // The type is captured so rows are filed under the type that was requested, even if
            // _type changes during the await.
            var type = _type;
            // The failure is cleared before the read, so a retry or a switch does not show the old
            // message while loading.
            _ledgerFailure = null;
            _ledgerLoading = true;
            try {
                var rows = await Api.GetLeaveBalanceHistoryAsync(Person.UserId, type);
                _ledgers[type] = rows;
                // Freshness is marked only on success; a failure leaves the tracker's last time as
                // it was.
                _freshnessSource?.Loaded();
            } catch (Exception ex) {
                // ApiException shows the server's message; any other exception gets a generic
                // line. No rows are stored, so Ledger shows the failure with a retry button.
                _ledgerFailure = ex is ApiException api ? api.Message : "The server did not answer.";
            } finally {
                // Clears the loading flag whether the read succeeded or threw.
                _ledgerLoading = false;
            }
        }

        private async Task PickAsync(LeaveBalanceType type) {
            // Picking the type already on screen keeps the typed figures and the tick.
            if (type == _type) return;
            _type = type;
            // Typed numbers for the last balance are not carried across to the next.
            _earned = _accrued = "";
            _move = false;
            _failure = null;
            await LoadLedgerAsync();
        }

        /// <summary>
        /// The ledger table. Rows come newest-first and the last one is the opening balance, so its
        /// opening figures are what the ledger was brought in with.
        /// </summary>
        private RenderFragment Ledger => builder => {
            // Null when this type has not loaded; an empty list means the server returned no rows.
            var rows = _ledgers.GetValueOrDefault(_type);
            string name = LeaveBalanceView.NameOf(_type);
            // The one failure field is shown only when this type has no cached rows. A failure
            // left from another type is cleared by LoadLedgerAsync before any new read.
            if (_ledgerFailure is { } failure && rows is null) {
                builder.OpenElement(0, "span");
                builder.AddAttribute(1, "class", "dbad");
                builder.AddContent(2, name + "'s ledger did not load. " + failure + " ");
                builder.OpenElement(3, "button");
                builder.AddAttribute(4, "type", "button");
                builder.AddAttribute(5, "class", "ilink");
                builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(RetryLedgerAsync)));
                builder.AddContent(7, "Try again");
                builder.CloseElement();
                builder.CloseElement();
                return;
            }
            // Also covers the first render, before any read has finished.
            if (rows is null || _ledgerLoading) {
                builder.OpenElement(8, "span");
                builder.AddAttribute(9, "class", "dhint");
                builder.AddAttribute(10, "role", "status");
                builder.AddContent(11, "Reading " + name.ToLowerInvariant() + "'s ledger…");
                builder.CloseElement();
                return;
            }
            // BalanceId tells apart a balance that does not exist yet from one whose ledger is
            // still empty.
            if (rows.Count == 0) {
                builder.OpenElement(12, "p");
                builder.AddAttribute(13, "class", "dnote");
                builder.AddContent(14, Current.BalanceId is null
                    ? "Nothing yet: there is no " + name.ToLowerInvariant() + " balance to have a ledger."
                    : "Nothing on " + name.ToLowerInvariant() + "'s ledger yet.");
                builder.CloseElement();
                return;
            }

            // Rows are newest first, so the last one is the oldest and its opening figures are
            // what the ledger began with.
            var opening = rows[^1];
            var newest = rows[0];
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "lbs-stmt");
            builder.AddAttribute(17, "role", "table");
            builder.AddAttribute(18, "aria-label", name + " history, newest first");
            builder.AddMarkupContent(19, "<div class=\"lbs-row lbs-cols\" role=\"row\">"
                + "<span role=\"columnheader\">When</span>"
                + "<span role=\"columnheader\">What</span>"
                + "<span role=\"columnheader\" class=\"lbs-amt\">Entitled</span>"
                + "<span role=\"columnheader\" class=\"lbs-amt\">Accrued</span>"
                + "<span role=\"columnheader\" class=\"lbs-amt\">Balance after</span></div>");

            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "lbs-row");
            builder.AddAttribute(22, "role", "row");
            builder.AddAttribute(23, "data-k", "now");
            // Row count in NZ formatting with singular or plural, for example "1 row" or "1,204
            // rows".
            AddCell(builder, "lbs-lt", "Balance now",
                rows.Count.ToString("N0", NzCulture.Nz) + " " + (rows.Count == 1 ? "row" : "rows") + " since the opening balance");
            // The balance-now row takes the newest row's closing figures, before leave since the
            // watermark is taken off.
            AddWhatCell(builder, "Before leave taken or booked since " + LeaveBalanceWords.Day(Current.Watermark) + ", which the next pay run takes off.");
            AddCell(builder, "lbs-lt lbs-amt", LeaveBalanceWords.Figure(newest.EarnedClosingBalance), null);
            AddCell(builder, "lbs-lt lbs-amt", LeaveBalanceWords.Figure(newest.AccruedClosingBalance), null);
            // Balance after is earned plus accrued, for example 10 + 2.5 gives Amount(type, 12.5);
            // the rows below use Figure instead.
            AddCell(builder, "lbs-lt lbs-amt", LeaveBalanceWords.Amount(_type, newest.EarnedClosingBalance + newest.AccruedClosingBalance), null);
            builder.CloseElement();

            foreach (var r in rows) {
                builder.OpenElement(24, "div");
                builder.AddAttribute(25, "class", "lbs-row");
                builder.AddAttribute(26, "role", "row");
                // Hand rows are marked with data-k="hand"; other rows carry no data-k.
                builder.AddAttribute(27, "data-k", r.ByHand ? "hand" : null);
                // Hand rows read "By hand", plus the day worked out to when there is one. Pay run
                // rows name the stretch from LastUpdated to UpdatedTo.
                AddCell(builder, "lbs-lt", LeaveBalanceWords.Day(r.DateAdjusted), Covers(r));
                // An empty or null description shows "No description".
                AddWhatCell(builder, r.Description is { Length: > 0 } d ? d : "No description");
                // Each amount cell shows the signed change, with the closing figure it led to
                // underneath.
                AddCell(builder, "lbs-lt lbs-amt", Change(r.EarnedAdjustment), "to " + LeaveBalanceWords.Figure(r.EarnedClosingBalance));
                AddCell(builder, "lbs-lt lbs-amt", Change(r.AccruedAdjustment), "to " + LeaveBalanceWords.Figure(r.AccruedClosingBalance));
                AddCell(builder, "lbs-lt lbs-amt", LeaveBalanceWords.Figure(r.EarnedClosingBalance + r.AccruedClosingBalance), null);
                builder.CloseElement();
            }

            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "lbs-row");
            builder.AddAttribute(30, "role", "row");
            builder.AddAttribute(31, "data-k", "open");
            // The opening row uses the oldest row's opening figures and its date.
            AddCell(builder, "lbs-lt", "Opening balance", LeaveBalanceWords.Day(opening.DateAdjusted));
            AddWhatCell(builder, "What the balance held when its ledger began: the balance brought in, before the oldest row above.");
            AddCell(builder, "lbs-lt lbs-amt", LeaveBalanceWords.Figure(opening.EarnedOpeningBalance), null);
            AddCell(builder, "lbs-lt lbs-amt", LeaveBalanceWords.Figure(opening.AccruedOpeningBalance), null);
            AddCell(builder, "lbs-lt lbs-amt", LeaveBalanceWords.Amount(_type, opening.EarnedOpeningBalance + opening.AccruedOpeningBalance), null);
            builder.CloseElement();

            builder.CloseElement();
        };

        // A ledger cell: a bold figure or heading, with a smaller line under it when there is one.
        private static void AddCell(RenderTreeBuilder builder, string cssClass, string bold, string? under) {
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "role", "cell");
            builder.AddAttribute(2, "class", cssClass);
            builder.OpenElement(3, "b");
            builder.AddContent(4, bold);
            builder.CloseElement();
            // A null second line leaves out the span, so the cell holds only the bold text.
            if (under is not null) {
                builder.OpenElement(5, "span");
                builder.AddContent(6, under);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        private static void AddWhatCell(RenderTreeBuilder builder, string text) {
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "role", "cell");
            builder.AddAttribute(2, "class", "lbs-what");
            builder.AddContent(3, text);
            builder.CloseElement();
        }

        /// <summary>
        /// Removing the entry first stops LoadLedgerAsync from returning early on the cache.
        /// </summary>
        private Task RetryLedgerAsync() { _ledgers.Remove(_type); return LoadLedgerAsync(); }

        // Names the stretch a row covers, not only when it landed.
        private static string Covers(LeaveLedgerRowDto r) => r.ByHand
            ? "By hand" + (r.UpdatedTo is { } t ? ", worked out to " + LeaveBalanceWords.Day(t) : "")
            : "Pay run, " + LeaveBalanceWords.Day(r.LastUpdated) + " to " + LeaveBalanceWords.Day(r.UpdatedTo!.Value);

        /// <summary>
        /// Zero shows "0". Other values show a sign and the absolute figure, with a typographic
        /// minus for negatives: -0.25 becomes "−" followed by Figure(0.25).
        /// </summary>
        private static string Change(double value) => value == 0 ? "0"
            : (value > 0 ? "+" : "−") + LeaveBalanceWords.Figure(Math.Abs(value));

        // Opens the confirmation rather than adjusting straight away.
        private Task AskAsync() {
            // Checked again because the button's disabled state comes from the last render.
            if (!Ready) return Task.CompletedTask;
            // Clears the previous failure so the dialog does not open above a stale error.
            _failure = null;
            _confirming = true;
            return Task.CompletedTask;
        }

        private async Task AdjustAsync() {
            // Closes the dialog first, so it closes even if the checks below stop the call.
            _confirming = false;
            // Busy blocks a second confirmation while the first call is still in flight.
            if (!Ready || _busy) return;
            // Figures and type are read before any await, so edits made during the call do not
            // change what is sent.
            var (accrued, earned) = Figures();
            var type = _type;
            _busy = true;
            // The save status is disposed after the try/finally, once success or failure has been
            // reported on it.
            using (var status = SaveStatus.Begin("Adjust " + LeaveBalanceView.NameOf(type).ToLowerInvariant())) {
                try {
                    // The reason is sent trimmed; the figures go through as parsed.
                    var request = new LeaveBalanceAdjustRequest {
                        AccruedAdjustment = accrued, EarnedAdjustment = earned,
                        Description = _why.Trim(), MoveWatermark = _move,
                    };
                    var reading = await Api.AdjustLeaveBalanceAsync(Person.UserId, type, request);
                    await status.SucceededAsync();
                    // The form is reset only after success; on failure the typed values stay so
                    // the reader can try again.
                    _earned = _accrued = _why = "";
                    _move = false;
                    _ledgers.Remove(type); // its ledger has a new row; the next reading is re-read
                    // The parent gets the new reading before the ledger is read again.
                    await OnAdjusted.InvokeAsync(reading);
                    // Reads the ledger for the balance on screen, which is the one just dropped
                    // unless the reader switched during the call.
                    await LoadLedgerAsync();
                } catch (Exception ex) {
                    // An ApiException shows the server's message; anything else says nothing was
                    // adjusted. The same words go to the save status.
                    _failure = ex is ApiException api ? api.Message : "The server did not answer. Nothing was adjusted.";
                    await status.FailedAsync(_failure);
                } finally {
                    // Re-enables the button whether the call succeeded or failed.
                    _busy = false;
                }
            }
        }
    }
}
