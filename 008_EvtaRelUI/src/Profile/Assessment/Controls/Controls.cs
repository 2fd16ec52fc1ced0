/*
 * Two hand-built Blazor components that gather choices and pass them back to the parent through
 * callbacks. AsmtAdjust shows an ask pane until a proposal exists and a proposal pane after that.
 * In the ask pane the person picks a voice and writes an instruction, and SuggestAsync sends these
 * with Text to Api.AdjustPlanTextAsync. The reply goes through PlanGrammar.HouseStyle before it is
 * stored in _proposal. UseAsync passes the proposal to OnUse and then calls OnClose.
 * AsmtChipPicker keeps only its search query: it draws Options as chips or cards and reports each
 * press through OnToggle, so it shows a change of selection only once the parent passes a new
 * Selected.
 */
using Raldalio.Application.DTOs.Plan;
using Raldalio.Client;
using Raldalio.Client.Profile;
using Raldalio.Core;
using EvtaRel.UI.Profile.Assessment.Domain;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace EvtaRel.UI.Profile.Assessment.Controls
{
    /// <summary>One side of a strip: its word, its title, the action it runs, and a flag marking a zeroing action.</summary>
    public sealed record AsmtStripSide(string Word, string Title, Action? Go = null, bool Zero = false);

    /// <summary>
    /// A panel for changing a field's text. The person chooses the voice and/or writes what they want changed; the service (<see cref="IRaldalioApiClient.AdjustPlanTextAsync"/>) returns a proposal, and nothing reaches the field until they use it.
    /// </summary>
    public class AsmtAdjust : ComponentBase
    {
        /// <summary>
        /// "adj-" plus 32 hex digits, cut to the first 12 characters, gives "adj-" and 8 hex
        /// digits. It prefixes the element ids that labels and aria attributes point to, so two
        /// panels on one page do not share ids.
        /// </summary>
        private readonly string _id = $"adj-{Guid.NewGuid():N}"[..12];

        // The three ready-made change requests offered as buttons.
        private static readonly string[] Shortcuts = { "Shorter", "Split into sentences", "Put it in a sensible order" };

        /// <summary>
        /// Null, "first", "third" or "switch". Only ToggleVoice sets it, and it is sent to the
        /// service as Voice.
        /// </summary>
        private string? _voice;
        /// <summary>
        /// Set in full by a shortcut button or by each keystroke in the textarea. It is trimmed
        /// before sending, and text that is only whitespace is sent as null.
        /// </summary>
        private string? _instruction;
        /// <summary>
        /// Null shows the ask pane and any other value shows the proposal pane. Change, Use it,
        /// Close and Discard all set it back to null.
        /// </summary>
        private string? _proposal;
        /// <summary>
        /// The message from the last failed request. The next SuggestAsync clears it first, and it
        /// is drawn only in the ask pane.
        /// </summary>
        private string? _failure;
        /// <summary>
        /// True while a request is in flight. Through CanAsk it disables the Suggest button so a
        /// second request cannot start, and it switches the button's label.
        /// </summary>
        private bool _busy;
        /// <summary>
        /// Makes the Copy button read "Copied". A new proposal or the Change button sets it back to
        /// false.
        /// </summary>
        private bool _copiedProposal;

        /// <summary>
        /// Filled in by the framework's injection before the first render. The null! only silences
        /// the nullable warning until then.
        /// </summary>
        [Inject] private IJSRuntime Js { get; set; } = null!;
        [Inject] private IRaldalioApiClient Api { get; set; } = null!;

        /// <summary>The words to start from. Nothing can be asked for while it is empty.</summary>
        [Parameter] public string? Text { get; set; }

        /// <summary>The label of the field being adjusted, sent with the request.</summary>
        [Parameter, EditorRequired] public string FieldLabel { get; set; } = string.Empty;

        /// <summary>The client's first name, sent with the request.</summary>
        [Parameter] public string? ClientFirstName { get; set; }

        /// <summary>Receives the accepted words. Nothing is saved by this component, so the field still has to be saved afterwards like any other edit.</summary>
        [Parameter] public EventCallback<string> OnUse { get; set; }

        /// <summary>Asked to close from the panel, with or without taking the proposal.</summary>
        [Parameter] public EventCallback OnClose { get; set; }

        // Until something is written there is nothing to adjust, and a voice or an instruction must be given.
        private bool CanAsk => !_busy && !string.IsNullOrWhiteSpace(Text) && (_voice is not null || !string.IsNullOrWhiteSpace(_instruction));

        // What the person has asked for, in their own terms, shown above the proposal.
        private string AskedLine => string.Join(" · ", new[] { _voice switch { "first" => "First person", "third" => "Third person", "switch" => "Switch voice", _ => (string?)null }, string.IsNullOrWhiteSpace(_instruction) ? null : _instruction.Trim() }.Where(s => s is not null));

        // Buttons the rest of the app styles (.btn / .cta); the little Close button is this panel's own chrome (.asmt-lk).
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // A local helper that writes into the same builder. Its sequence numbers 22–29 repeat
            // on each of the three calls, the same way a loop body repeats its numbers.
            void VoiceButton(string voice, string label, string? title)
            {
                __builder.OpenElement(22, "button");
                __builder.AddAttribute(23, "type", "button");
                __builder.AddAttribute(24, "class", "btn");
                // data-on is for styling and aria-pressed is for assistive technology. Both come
                // from the same comparison, so they always agree.
                __builder.AddAttribute(25, "data-on", _voice == voice ? "1" : "0");
                __builder.AddAttribute(26, "aria-pressed", _voice == voice);
                __builder.AddAttribute(27, "title", title);
                // The lambda captures its own voice argument, so each button toggles only its own
                // value.
                __builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleVoice(voice)));
                __builder.AddContent(29, label);
                __builder.CloseElement();
            }

            // Two panes: the ask, then the proposal.
            __builder.OpenElement(0, "aside");
            // The aria-label names the field, for example "Adjust Goals" when FieldLabel is
            // "Goals".
            __builder.AddAttribute(1, "class", "abpan asmt-adj");
            __builder.AddAttribute(2, "aria-label", "Adjust " + FieldLabel);

            __builder.OpenElement(3, "div");
            __builder.AddAttribute(4, "class", "abph");
            __builder.AddMarkupContent(5, "<span class=\"lbl\">Adjust</span><span class=\"asmt-flex\"></span>");
            __builder.OpenElement(6, "button");
            __builder.AddAttribute(7, "type", "button");
            __builder.AddAttribute(8, "class", "asmt-lk");
            // Close, not a bare OnClose, so the proposal is cleared as well.
            __builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            __builder.AddContent(10, "Close");
            __builder.CloseElement();
            __builder.CloseElement();

            // A proposal that came back as an empty string is not null, so it still selects the
            // proposal pane and shows 0 words.
            if (_proposal is null)
            {
                __builder.OpenElement(11, "div");
                __builder.AddAttribute(12, "class", "abpb");
                __builder.AddAttribute(13, "data-mode", "ask");

                __builder.OpenElement(14, "span");
                __builder.AddAttribute(15, "class", "lbl");
                // Paired with the aria-labelledby on the button group below, so the group is
                // announced as "Voice".
                __builder.AddAttribute(16, "id", _id + "-voice");
                __builder.AddContent(17, "Voice");
                __builder.CloseElement();

                __builder.OpenElement(18, "div");
                __builder.AddAttribute(19, "class", "abci");
                __builder.AddAttribute(20, "role", "group");
                __builder.AddAttribute(21, "aria-labelledby", _id + "-voice");
                VoiceButton("first", "First person", null);
                VoiceButton("third", "Third person", null);
                // Only this button has a tooltip. Without a title, a null title attribute is left
                // out.
                VoiceButton("switch", "Switch voice", "Whichever voice it is in now, the other one");
                __builder.CloseElement();

                __builder.OpenElement(30, "label");
                __builder.AddAttribute(31, "class", "lbl");
                __builder.AddAttribute(32, "for", _id + "-instr");
                __builder.AddContent(33, "Describe a change ");
                __builder.AddMarkupContent(34, "<span class=\"req\">optional</span>");
                __builder.CloseElement();

                __builder.OpenElement(35, "div");
                __builder.AddAttribute(36, "class", "abci");
                foreach (var shortcut in Shortcuts)
                {
                    __builder.OpenElement(37, "button");
                    __builder.AddAttribute(38, "type", "button");
                    __builder.AddAttribute(39, "class", "btn");
                    // A shortcut shows as on only while the instruction equals its text exactly.
                    // Any edit in the textarea turns it off.
                    __builder.AddAttribute(40, "data-on", _instruction == shortcut ? "1" : "0");
                    // Replaces the whole instruction instead of appending to it. Pressing the same
                    // shortcut again does not clear it, unlike a voice button.
                    __builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _instruction = shortcut));
                    __builder.AddContent(42, shortcut);
                    __builder.CloseElement();
                }
                __builder.CloseElement();

                // The room line depends only on the instruction's length.
                var roomLine = RaldalioAskRules.RoomLine(_instruction?.Length ?? 0);

                __builder.OpenElement(43, "textarea");
                __builder.AddAttribute(44, "id", _id + "-instr");
                __builder.AddAttribute(45, "class", "abin");
                // The browser stops typing at 4000 characters. That length is also the largest one
                // RoomLine is given from here.
                __builder.AddAttribute(46, "maxlength", 4000);
                // A null value leaves the attribute out, so the textarea never points at an id
                // that was not rendered.
                __builder.AddAttribute(47, "aria-describedby", roomLine is null ? null : _id + "-room");
                __builder.AddAttribute(48, "placeholder", "Or say it in your own words — shorter, warmer, split it up, add what staff should do.");
                __builder.AddAttribute(49, "value", BindConverter.FormatValue(_instruction));
                // The binder runs on every input event, so CanAsk, the shortcut highlight and the
                // room line all update while the person types. The next line tells the renderer
                // that this event updates the value attribute.
                __builder.AddAttribute(50, "oninput", EventCallback.Factory.CreateBinder(this, __value => _instruction = __value, _instruction));
                __builder.SetUpdatesAttributeName("value");
                __builder.CloseElement();

                if (roomLine is not null)
                {
                    __builder.OpenElement(51, "span");
                    __builder.AddAttribute(52, "class", "mut");
                    __builder.AddAttribute(53, "id", _id + "-room");
                    __builder.AddContent(54, roomLine);
                    __builder.CloseElement();
                }

                // Shown only while no proposal exists. Because failures leave _proposal null, the
                // message always lands in the pane where the request was made.
                if (_failure is { Length: > 0 })
                {
                    __builder.OpenElement(55, "span");
                    __builder.AddAttribute(56, "class", "asmt-fail");
                    __builder.AddAttribute(57, "role", "alert");
                    __builder.AddContent(58, _failure);
                    __builder.CloseElement();
                }
                __builder.CloseElement();

                __builder.OpenElement(59, "div");
                __builder.AddAttribute(60, "class", "abpf");
                __builder.OpenElement(61, "button");
                __builder.AddAttribute(62, "type", "button");
                __builder.AddAttribute(63, "class", "cta");
                // A false disabled attribute is left out, so the button is enabled exactly when
                // CanAsk holds. For example, Text "abc", no voice and an instruction of only
                // spaces keeps it disabled.
                __builder.AddAttribute(64, "disabled", !CanAsk);
                // The event callback re-renders at the first await and again when the task ends.
                // That is how "Suggesting…" appears and then gives way to the proposal or the
                // failure.
                __builder.AddAttribute(65, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SuggestAsync));
                __builder.OpenComponent<AsmtGlyph>(66);
                __builder.AddComponentParameter(67, "Kind", "spark");
                __builder.AddComponentParameter(68, "Size", "12px");
                __builder.AddComponentParameter(69, "Stroke", 1.6);
                __builder.CloseComponent();
                __builder.AddContent(70, _busy ? "Suggesting…" : "Suggest a version");
                __builder.CloseElement();
                // Explains the disabled button when the field is empty, which is the one CanAsk
                // condition the person cannot meet inside this panel.
                if (string.IsNullOrWhiteSpace(Text))
                {
                    __builder.AddMarkupContent(71, "<span class=\"mut\">There is nothing in the field to adjust yet.</span>");
                }
                __builder.CloseElement();
            }
            else
            {
                __builder.OpenElement(72, "div");
                __builder.AddAttribute(73, "class", "abpb");
                __builder.AddAttribute(74, "data-mode", "prop");

                __builder.OpenElement(75, "div");
                __builder.AddAttribute(76, "class", "abhd");
                __builder.OpenElement(77, "span");
                __builder.AddAttribute(78, "class", "lbl abpi");
                // For example, voice "third" and instruction " Shorter " read "Third person ·
                // Shorter". Either part is dropped when it is absent.
                __builder.AddContent(79, AskedLine);
                __builder.CloseElement();
                __builder.AddMarkupContent(80, "<span class=\"asmt-flex\"></span>");
                __builder.OpenElement(81, "button");
                __builder.AddAttribute(82, "type", "button");
                __builder.AddAttribute(83, "class", "asmt-lk");
                // Returns to the ask pane and keeps the voice and instruction, so the request can
                // be edited and sent again.
                __builder.AddAttribute(84, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _proposal = null; _copiedProposal = false; }));
                __builder.AddContent(85, "Change");
                __builder.CloseElement();
                __builder.CloseElement();

                __builder.OpenElement(86, "div");
                __builder.AddAttribute(87, "class", "abprop");
                // Screen readers announce the new proposal without moving focus.
                __builder.AddAttribute(88, "aria-live", "polite");
                __builder.OpenElement(89, "div");
                __builder.AddAttribute(90, "class", "abhd");
                __builder.AddMarkupContent(91, "<span class=\"lbl\">Proposed</span>");
                __builder.OpenElement(92, "span");
                __builder.AddAttribute(93, "class", "abn");
                // For example, "Eats well.  Sleeps late" counts as 4, because runs of whitespace
                // split only once.
                __builder.AddContent(94, Words(_proposal));
                __builder.AddContent(95, " words");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.OpenElement(96, "p");
                __builder.AddContent(97, _proposal);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();

                __builder.OpenElement(98, "div");
                __builder.AddAttribute(99, "class", "abpf");
                __builder.OpenElement(100, "button");
                __builder.AddAttribute(101, "type", "button");
                __builder.AddAttribute(102, "class", "cta");
                // The proposal is handed to the parent and the panel asks to close.
                __builder.AddAttribute(103, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, UseAsync));
                __builder.OpenComponent<AsmtGlyph>(104);
                __builder.AddComponentParameter(105, "Kind", "tick");
                __builder.AddComponentParameter(106, "Size", "12px");
                __builder.AddComponentParameter(107, "Stroke", 2.2);
                __builder.CloseComponent();
                __builder.AddContent(108, "Use it");
                __builder.CloseElement();
                __builder.OpenElement(109, "button");
                __builder.AddAttribute(110, "type", "button");
                __builder.AddAttribute(111, "class", "btn");
                // The text only goes to the clipboard and does not change the field.
                __builder.AddAttribute(112, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CopyAsync));
                __builder.AddContent(113, _copiedProposal ? "Copied" : "Copy");
                __builder.CloseElement();
                __builder.AddMarkupContent(114, "<span class=\"asmt-flex\"></span>");
                __builder.OpenElement(115, "button");
                __builder.AddAttribute(116, "type", "button");
                __builder.AddAttribute(117, "class", "asmt-lk");
                // Discard uses the same Close as the header, so it drops the proposal without
                // calling OnUse.
                __builder.AddAttribute(118, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
                __builder.AddContent(119, "Discard");
                __builder.CloseElement();
                __builder.CloseElement();
            }

            __builder.CloseElement();
        }

        /// <summary>
        /// Pressing the voice that is already chosen clears it, and pressing another replaces it.
        /// For example, "first" then "first" gives null, and "first" then "third" gives "third".
        /// </summary>
        private void ToggleVoice(string voice) => _voice = _voice == voice ? null : voice;

        private async Task SuggestAsync()
        {
            // Both fields are set before the await, so the render at the await already shows the
            // busy label and no stale failure.
            _busy = true;
            _failure = null;
            try
            {
                // A null Text is sent as an empty string. CanAsk normally blocks that case,
                // because the button is disabled while Text is blank.
                var result = await Api.AdjustPlanTextAsync(new PlanTextAdjustRequest
                {
                    Text = Text ?? string.Empty,
                    FieldLabel = FieldLabel,
                    Voice = _voice,
                    Instruction = string.IsNullOrWhiteSpace(_instruction) ? null : _instruction.Trim(),
                    ClientFirstName = ClientFirstName
                });
                // The stored proposal is the HouseStyle output, not the raw result.Text. Both the
                // display and OnUse see that same string.
                _proposal = PlanGrammar.HouseStyle(result.Text);
                // The new proposal has not been copied yet, so the Copy label resets.
                _copiedProposal = false;
            }
            catch (ApiException f)
            {
                // A refusal carries its own reason; any other failure shows the client's plain message.
                _failure = f.IsRefusal ? f.Message : f.UserMessage;
            }
            catch (Exception c)
            {
                // Any exception other than ApiException ends up here, and its own message is added
                // after a fixed lead-in. The ApiException catch must stay above this one to
                // receive its own cases.
                _failure = "Raldalio could not adjust the text. " + c.Message;
            }
            finally
            {
                // Runs after success and after either catch, so the Suggest button is always
                // enabled again.
                _busy = false;
            }
        }

        private async Task CopyAsync()
        {
            try
            {
                // Calls the browser clipboard API through JS interop. The button exists only in
                // the proposal pane, so the fallback to an empty string does not come into play
                // there.
                await Js.InvokeVoidAsync("navigator.clipboard.writeText", _proposal ?? string.Empty);
                _copiedProposal = true;
            }
            catch (JSException)
            {
                // A JSException from a refused clipboard write leaves the label at "Copy" and is
                // not shown to the person.
                _copiedProposal = false;
            }
        }

        private async Task UseAsync()
        {
            // Captures the proposal before it is cleared below. If it is already null, OnUse is
            // skipped and only the close happens.
            if (_proposal is { } proposal)
            {
                // Awaited so the parent has the words before the panel clears its proposal and
                // asks to close.
                await OnUse.InvokeAsync(proposal);
            }
            // If the parent keeps the panel open after OnClose, it returns to the ask pane with
            // the voice and instruction unchanged.
            _proposal = null;
            await OnClose.InvokeAsync();
        }

        /// <summary>
        /// Clears only the proposal. The voice, instruction and failure stay as they are while the
        /// component remains mounted.
        /// </summary>
        private Task Close()
        {
            _proposal = null;
            return OnClose.InvokeAsync();
        }

        // The proposal's word count; zero for an empty proposal.
        private static int Words(string? text) => string.IsNullOrWhiteSpace(text) ? 0 : text.Split(default(char[]), StringSplitOptions.RemoveEmptyEntries).Length;
    }

    /// <summary>
    /// A set of options a person presses their way through, shown either as plain chips that wrap or as cards with a note, an icon and a tick.
    /// </summary>
    /// <remarks>
    /// Multi-select toggles; <see cref="Single"/> turns the options into radios. Options keep their own order, and the search box, shown only when <see cref="Search"/> is true, narrows the visible ones while keeping those already on. Selection is the caller's: this holds only the query.
    /// </remarks>
    public class AsmtChipPicker : ComponentBase
    {
        /// <summary>
        /// The only state this picker holds. It keeps its value when Search turns off and applies
        /// again if Search turns back on.
        /// </summary>
        private string _filter = string.Empty;

        /// <summary>The options, in display order. Identity is the string itself, which is how <see cref="Selected"/> is matched.</summary>
        [Parameter, EditorRequired] public IReadOnlyList<string> Options { get; set; } = Array.Empty<string>();

        /// <summary>What is on — any subset of <see cref="Options"/>.</summary>
        [Parameter] public IReadOnlyCollection<string>? Selected { get; set; }

        /// <summary>Receives the option whose state should change; the caller applies it.</summary>
        [Parameter] public EventCallback<string> OnToggle { get; set; }

        /// <summary>"chips" (wrapping chips) or "cards" (a note and a tick per option).</summary>
        [Parameter] public string Presentation { get; set; } = "chips";

        /// <summary>A radio group rather than a set; the caller holds <see cref="Selected"/> to one option.</summary>
        [Parameter] public bool Single { get; set; }

        /// <summary>A one-line note per option, shown on cards.</summary>
        [Parameter] public IReadOnlyDictionary<string, string>? Notes { get; set; }

        /// <summary>How an option reads where it differs from the stored value; absent, the option reads as stored.</summary>
        [Parameter] public IReadOnlyDictionary<string, string>? Labels { get; set; }

        /// <summary>Options that cannot be pressed.</summary>
        [Parameter] public IReadOnlyCollection<string>? Disabled { get; set; }

        /// <summary>Icon kind per option, drawn above the name on card presentation. Options without one show none.</summary>
        [Parameter] public IReadOnlyDictionary<string, string>? IconKinds { get; set; }

        /// <summary>Shows the filter box above the set.</summary>
        [Parameter] public bool Search { get; set; }

        /// <summary>
        /// Also used as the search box's aria-label, so it should read as a name for the box.
        /// </summary>
        [Parameter] public string SearchPlaceholder { get; set; } = "Search the list";

        /// <summary>The name for assistive technology.</summary>
        [Parameter, EditorRequired] public string Label { get; set; } = string.Empty;

        /// <summary>
        /// A blank or whitespace query shows every option. Otherwise an option stays if its
        /// displayed label contains the query, ignoring case, or if it is on. For example, Options
        /// ["Walking", "Swimming"] with "Swimming" selected and the query "walk" shows both.
        /// </summary>
        private IEnumerable<string> Visible => string.IsNullOrWhiteSpace(_filter)
            ? Options
            : Options.Where(o => Display(o).Contains(_filter, StringComparison.OrdinalIgnoreCase) || IsOn(o));

        /// <summary>
        /// Matching and display both use the label, so the query is checked against the words the
        /// person sees, not the stored value.
        /// </summary>
        private string Display(string option) => Labels is not null && Labels.TryGetValue(option, out var label) ? label : option;

        /// <summary>
        /// A null Selected means nothing is on.
        /// </summary>
        private bool IsOn(string option) => Selected is not null && Selected.Contains(option);

        /// <summary>
        /// Only forwards the option. The picker changes nothing itself, so what is on changes on
        /// screen only after the parent re-renders it with a new Selected.
        /// </summary>
        private Task Toggle(string option) => OnToggle.InvokeAsync(option);

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "asmt-cp");
            // Any Presentation other than "cards" draws chips, but data-p still carries the raw
            // value.
            __builder.AddAttribute(2, "data-p", Presentation);

            if (Search)
            {
                __builder.OpenElement(3, "input");
                __builder.AddAttribute(4, "class", "asmt-cp-search");
                __builder.AddAttribute(5, "type", "text");
                __builder.AddAttribute(6, "placeholder", SearchPlaceholder);
                __builder.AddAttribute(7, "aria-label", SearchPlaceholder);
                __builder.AddAttribute(8, "value", _filter);
                // Each keystroke stores the query, and the event re-renders the component so
                // Visible is worked out again.
                __builder.AddAttribute(9, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => _filter = e.Value?.ToString() ?? string.Empty));
                __builder.CloseElement();
            }

            __builder.OpenElement(10, "div");
            __builder.AddAttribute(11, "class", Presentation == "cards" ? "asmt-cp-cards" : "asmt-cp-chips");
            // Single turns the container into a radiogroup, which pairs with the radio role each
            // option gets below.
            __builder.AddAttribute(12, "role", Single ? "radiogroup" : "group");
            __builder.AddAttribute(13, "aria-label", Label);

            foreach (var option in Visible)
            {
                var on = IsOn(option);
                // A null Disabled means every option can be pressed.
                var disabled = Disabled is not null && Disabled.Contains(option);
                if (Presentation == "cards")
                {
                    var note = Notes is not null && Notes.TryGetValue(option, out var n) ? n : null;
                    var iconKind = IconKinds is not null && IconKinds.TryGetValue(option, out var ik) ? ik : null;

                    __builder.OpenElement(14, "button");
                    __builder.AddAttribute(15, "type", "button");
                    __builder.AddAttribute(16, "class", "asmt-cp-card");
                    __builder.AddAttribute(17, "data-on", on ? "1" : "0");
                    __builder.AddAttribute(18, "data-one", Single ? "1" : "0");
                    // Lets styling tell cards with an icon apart from cards without one.
                    __builder.AddAttribute(19, "data-icon", iconKind is null ? "0" : "1");
                    // In Single mode a card is a radio with aria-checked. Otherwise it is a toggle
                    // with aria-pressed. Null values leave the unused attributes out.
                    __builder.AddAttribute(20, "role", Single ? "radio" : null);
                    __builder.AddAttribute(21, "aria-checked", Single ? (on ? "true" : "false") : null);
                    __builder.AddAttribute(22, "aria-pressed", Single ? null : (on ? "true" : "false"));
                    // A false value leaves disabled out. When it is true the browser blocks the
                    // click, so OnToggle never hears about a disabled option.
                    __builder.AddAttribute(23, "disabled", disabled);
                    __builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Toggle(option)));

                    if (iconKind is not null)
                    {
                        __builder.OpenElement(25, "i");
                        __builder.AddAttribute(26, "class", "asmt-cp-icon");
                        __builder.AddAttribute(27, "aria-hidden", "true");
                        __builder.OpenComponent<DomainGlyph>(28);
                        __builder.AddComponentParameter(29, "Kind", iconKind);
                        __builder.AddComponentParameter(30, "Size", "19px");
                        __builder.AddComponentParameter(31, "Stroke", "1.5");
                        __builder.CloseComponent();
                        __builder.CloseElement();
                    }

                    __builder.OpenElement(32, "b");
                    __builder.AddContent(33, Display(option));
                    __builder.CloseElement();

                    // A missing note or an empty note both leave the span out.
                    if (note is { Length: > 0 })
                    {
                        __builder.OpenElement(34, "span");
                        __builder.AddContent(35, note);
                        __builder.CloseElement();
                    }

                    // The mark slot is always drawn and holds a tick only when the option is on,
                    // so cards keep the same layout either way.
                    __builder.OpenElement(36, "i");
                    __builder.AddAttribute(37, "class", "asmt-cp-mark");
                    __builder.AddAttribute(38, "aria-hidden", "true");
                    if (on)
                    {
                        __builder.OpenComponent<DomainGlyph>(39);
                        __builder.AddComponentParameter(40, "Kind", "tick");
                        __builder.AddComponentParameter(41, "Size", "11px");
                        __builder.AddComponentParameter(42, "Stroke", "2.4");
                        __builder.CloseComponent();
                    }
                    __builder.CloseElement();

                    __builder.CloseElement();
                }
                else
                {
                    __builder.OpenElement(43, "button");
                    __builder.AddAttribute(44, "type", "button");
                    __builder.AddAttribute(45, "class", "asmt-cp-chip");
                    // Chips write "true"/"false" into data-on while cards write "1"/"0", so styles
                    // for each presentation must match its own values.
                    __builder.AddAttribute(46, "data-on", on ? "true" : "false");
                    // Marks the chip for styling alongside the real disabled attribute that blocks
                    // the click.
                    __builder.AddAttribute(47, "data-disabled", disabled ? "true" : "false");
                    __builder.AddAttribute(48, "role", Single ? "radio" : null);
                    __builder.AddAttribute(49, "aria-checked", Single ? (on ? "true" : "false") : null);
                    __builder.AddAttribute(50, "aria-pressed", Single ? null : (on ? "true" : "false"));
                    __builder.AddAttribute(51, "disabled", disabled);
                    __builder.AddAttribute(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Toggle(option)));
                    // Chips show only the label. Notes and icons are used only in the cards
                    // branch.
                    __builder.AddContent(53, Display(option));
                    __builder.CloseElement();
                }
            }

            __builder.CloseElement();
            __builder.CloseElement();
        }
    }
}
