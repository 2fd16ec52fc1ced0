/*
 * Runs a modal signing dialog as a three-stage machine: Read, then Sign, then Back. A
 * false-to-true change of Open resets the ceremony in OnParametersSet. ToSign then raises a flag
 * that OnAfterRenderAsync uses, once the canvas exists, to import signpad.js and wire it to that
 * canvas. The script reports ink through the JSInvokable Inked, which together with the name and
 * relationship decides whether Done is enabled. FinishAsync reads the PNG from the pad and passes
 * a SignAgreementRequest to OnSign. A null reply moves the dialog to Back, and any other reply is
 * shown as a problem. Stop and hand-back both raise OnClose. DisposeAsync releases the editor
 * tracking, the script objects and the .NET reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Agreements;
using Raldalio.Client;
using Raldalio.Core.Agreements;
using Raldalio.Core.Enums;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Profile.Agreements
{
    /// <summary>
    /// The whole signing ceremony: read it at a chosen text size, sign on the
    /// pad, then a hand-back screen. Side says who is signing, so only the
    /// wording of each step differs between the callers.
    /// </summary>
    public class AgreementSign : ComponentBase, IAsyncDisposable
    {
        /// <summary>
        /// Read shows the document, Sign shows the form and pad, and Back shows the thank-you
        /// screen. Back is reached only through a successful FinishAsync.
        /// </summary>
        private enum Stage { Read, Sign, Back }

        /// <summary>
        /// The index into this array is the _scale value written to data-scale, from 0 to 2. _scale
        /// starts at 1, which is "Large text".
        /// </summary>
        private static readonly string[] SizeNames = { "Normal text", "Large text", "Largest text" };

        /// <summary>First name of the staff member the device goes back to.</summary>
        [Parameter] public string StaffFirst { get; set; } = "staff";

        /// <summary>
        /// False renders nothing. Each change from false to true starts a fresh ceremony in
        /// OnParametersSet.
        /// </summary>
        [Parameter] public bool Open { get; set; }
        [Parameter, EditorRequired] public AgreementRecordDto Record { get; set; } = null!;
        [Parameter] public SaSigneeSide Side { get; set; }

        /// <summary>The named staff signer, present only on the provider step.</summary>
        [Parameter] public AgreementStaffSignerDto? Signer { get; set; }

        /// <summary>
        /// True when the signer is on their own device, false when someone
        /// else handed it to them. The wording of stop and hand-back depends on it.
        /// </summary>
        [Parameter] public bool Own { get; set; }

        /// <summary>Signs and reports a refusal as a sentence the client can read back.</summary>
        [Parameter] public Func<SignAgreementRequest, Task<string?>>? OnSign { get; set; }

        /// <summary>Hand back, or an operator backing out of their step.</summary>
        [Parameter] public EventCallback OnClose { get; set; }

        /// <summary>
        /// _stage and _scale are not persisted anywhere; they live only as long as this component
        /// instance.
        /// </summary>
        private Stage _stage = Stage.Read;
        private int _scale = 1;
        /// <summary>
        /// The chosen relationship, with null meaning none. Provider never sets it, so its request
        /// carries an empty string.
        /// </summary>
        private string? _rel;
        private string _name = string.Empty;
        private bool _inked;
        /// <summary>
        /// True while FinishAsync is running. It disables Done and makes repeat clicks return
        /// early.
        /// </summary>
        private bool _busy;
        private string? _problem;
        /// <summary>
        /// Holds Open from the previous parameter set, so a reset happens only on the edge from
        /// closed to open.
        /// </summary>
        private bool _wasOpen;
        /// <summary>
        /// Set by ToSign and consumed by the next OnAfterRenderAsync that finds the dialog still on
        /// the Sign stage.
        /// </summary>
        private bool _wirePad;

        private ElementReference _root;
        private ElementReference _canvas;
        /// <summary>
        /// _module is imported once and reused. _pad is replaced each time the pad is wired. _self
        /// is created once, so the script can call Inked.
        /// </summary>
        private IJSObjectReference? _module;
        private IJSObjectReference? _pad;
        private DotNetObjectReference<AgreementSign>? _self;
        private IDisposable? _tracked;

        [CascadingParameter] public WindowLifetime? Lifetime { get; set; }
        [Inject] private EditorRegistry Editors { get; set; } = null!;
        [Inject] private IJSRuntime Js { get; set; } = null!;

        /// <summary>
        /// The registry sees "Agreement signature" only while the dialog is open, on Sign and
        /// holding ink, and null at every other time. The second argument is the cascading window's
        /// Closed value, or its default when no WindowLifetime cascades.
        /// </summary>
        protected override void OnInitialized() => _tracked = Editors.Track(() =>
            Open && _stage == Stage.Sign && _inked ? "Agreement signature" : null,
            Lifetime?.Closed ?? default);

        /// <summary>
        /// Staff draws choices from ExtraRelationships and every other side from
        /// PersonRelationships. Provider never renders the list.
        /// </summary>
        private IReadOnlyList<string> Relationships => Side == SaSigneeSide.Staff
            ? Record.ExtraRelationships
            : Record.PersonRelationships;

        private string StepLabel => _stage == Stage.Sign
            ? "Step 2 of 2 · Sign"
            : _stage == Stage.Read ? "Step 1 of 2 · Read" : "Signed";

        private string Heading => Side switch
        {
            SaSigneeSide.Provider => "Sign for " + Record.Provider,
            SaSigneeSide.Staff => "Also signing " + Record.ClientFirstName + "'s agreement",
            _ => "Sign for " + Record.ClientFirstName,
        };

        /// <summary>
        /// Ink must be present and the name must be non-blank after trimming. A relationship must
        /// also be chosen unless the side is Provider. For example, a Client with name "   " cannot
        /// finish.
        /// </summary>
        private bool CanFinish => _inked && _name.Trim().Length > 0
            && (Side == SaSigneeSide.Provider || _rel is not null);

        /// <summary>
        /// Returns the first space-separated word, so "  A  B" gives "A". An empty or all-space
        /// name gives "you".
        /// </summary>
        private static string First(string name) =>
            name.Split(' ', System.StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() ?? "you";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // While closed nothing renders, so the canvas leaves the page. _pad keeps the old
            // wiring until the next ToSign rewires it or disposal.
            if (!Open) return;

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "ags");
            builder.AddAttribute(2, "role", "dialog");
            builder.AddAttribute(3, "aria-modal", "true");
            builder.AddAttribute(4, "aria-label", "Sign the service agreement");
            // Written on every render, so a size button click changes the dialog's data-scale at
            // once.
            builder.AddAttribute(5, "data-scale", _scale);
            builder.AddAttribute(6, "tabindex", "-1");
            // Stops keydown from propagating beyond the dialog, so keys typed inside it do not
            // reach outer handlers.
            builder.AddEventStopPropagationAttribute(7, "onkeydown", true);
            builder.AddElementReferenceCapture(8, element => _root = element);

            builder.OpenElement(9, "header");
            builder.AddAttribute(10, "class", "ags-head");
            builder.OpenElement(11, "span");
            builder.AddAttribute(12, "class", "ags-head-t");
            builder.OpenElement(13, "span");
            builder.AddAttribute(14, "class", "ags-step");
            builder.AddContent(15, StepLabel);
            builder.CloseElement();
            builder.OpenElement(16, "span");
            builder.AddAttribute(17, "class", "ags-title");
            builder.AddContent(18, Heading);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(19, "span");
            builder.AddAttribute(20, "class", "ags-sizes");
            builder.AddAttribute(21, "role", "group");
            builder.AddAttribute(22, "aria-label", "Text size");
            for (var i = 0; i < SizeNames.Length; i++)
            {
                // Copies the loop variable so each click handler captures its own size. Capturing
                // i directly would give every button the final value, 3.
                var size = i;
                builder.OpenElement(23, "button");
                builder.AddAttribute(24, "type", "button");
                builder.AddAttribute(25, "data-z", size);
                builder.AddAttribute(26, "aria-pressed", _scale == size ? "true" : "false");
                builder.AddAttribute(27, "title", SizeNames[size]);
                builder.AddAttribute(28, "aria-label", SizeNames[size]);
                builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _scale = size));
                builder.AddContent(30, "A");
                builder.CloseElement();
            }
            builder.CloseElement();

            // The Back screen hides Stop, because its own button raises the same close.
            if (_stage != Stage.Back)
            {
                builder.OpenElement(31, "button");
                builder.AddAttribute(32, "type", "button");
                builder.AddAttribute(33, "class", "ags-stop");
                builder.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StopAsync));
                // Own only changes the wording here. Both wordings call StopAsync.
                builder.AddContent(35, Own ? "Stop" : "Stop, hand back");
                builder.CloseElement();
            }
            builder.CloseElement();

            if (_stage == Stage.Read)
            {
                builder.OpenElement(36, "div");
                builder.AddAttribute(37, "class", "ags-scroll");
                builder.OpenElement(38, "div");
                builder.AddAttribute(39, "class", "ags-doc");
                builder.OpenComponent<AgreementDocView>(40);
                builder.AddComponentParameter(41, "Doc", Record.Document);
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(42, "footer");
                builder.AddAttribute(43, "class", "ags-foot");
                builder.OpenElement(44, "button");
                builder.AddAttribute(45, "type", "button");
                builder.AddAttribute(46, "class", "ags-go");
                // ToSign clears ink and asks for the pad to be wired after this render.
                builder.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToSign));
                builder.AddContent(48, "I have read it. Sign now");
                builder.CloseElement();
                builder.CloseElement();
            }
            else if (_stage == Stage.Sign)
            {
                builder.OpenElement(49, "div");
                builder.AddAttribute(50, "class", "ags-scroll");
                builder.OpenElement(51, "div");
                builder.AddAttribute(52, "class", "ags-form");

                // Provider has no relationship picker, which is why CanFinish does not require
                // _rel for it.
                if (Side != SaSigneeSide.Provider)
                {
                    builder.OpenElement(53, "fieldset");
                    builder.AddAttribute(54, "class", "ags-rels");
                    builder.OpenElement(55, "legend");
                    builder.AddContent(56, Side == SaSigneeSide.Staff
                        ? "How are you connected to " + Record.ClientFirstName + "?"
                        : "Who is signing?");
                    builder.CloseElement();
                    builder.OpenElement(57, "div");
                    builder.AddAttribute(58, "role", "radiogroup");
                    foreach (var rel in Relationships)
                    {
                        builder.OpenElement(59, "button");
                        builder.AddAttribute(60, "type", "button");
                        builder.AddAttribute(61, "role", "radio");
                        builder.AddAttribute(62, "aria-checked", _rel == rel ? "true" : "false");
                        // foreach gives each iteration a fresh rel, so each button picks its own
                        // entry.
                        builder.AddAttribute(63, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PickRel(rel)));
                        builder.AddContent(64, rel);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.OpenElement(65, "label");
                builder.AddAttribute(66, "class", "ags-name");
                builder.OpenElement(67, "span");
                builder.AddContent(68, Side == SaSigneeSide.Provider ? "Signing for " + Record.Provider : "Your full name");
                builder.CloseElement();
                builder.OpenElement(69, "input");
                // Provider's name is fixed to Signer.Name, set when the dialog opened, and cannot
                // be edited here.
                builder.AddAttribute(70, "readonly", Side == SaSigneeSide.Provider);
                builder.AddAttribute(71, "autocomplete", "off");
                builder.AddAttribute(72, "value", BindConverter.FormatValue(_name));
                // Updates _name on every keystroke, storing null as empty, so CanFinish and the
                // Done button follow the text as it is typed.
                builder.AddAttribute(73, "oninput", EventCallback.Factory.CreateBinder(this, value => _name = value ?? string.Empty, _name));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(74, "div");
                builder.AddAttribute(75, "class", "ags-pad");
                builder.OpenElement(76, "span");
                builder.AddAttribute(77, "class", "ags-pad-h");
                builder.AddMarkupContent(78, "<span>Signature</span>");
                builder.OpenElement(79, "button");
                builder.AddAttribute(80, "type", "button");
                builder.AddAttribute(81, "class", "ags-clear");
                builder.AddAttribute(82, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearAsync));
                builder.AddContent(83, "Clear");
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(84, "canvas");
                builder.AddAttribute(85, "aria-label", "Signature pad. Sign with a finger, pen or mouse.");
                // OnAfterRenderAsync passes this captured canvas to the script's wire call, so it
                // must be rendered before wiring.
                builder.AddElementReferenceCapture(86, element => _canvas = element);
                builder.CloseElement();
                builder.OpenElement(87, "span");
                builder.AddAttribute(88, "class", "ags-hint");
                // _inked comes from the script through Inked, or is cleared locally by Clear, Read
                // again and ToSign.
                builder.AddContent(89, _inked ? "Press Clear to start again." : "Sign in the white box with a finger, pen or mouse.");
                builder.CloseElement();
                builder.CloseElement();

                // Holds either the sentence OnSign returned or the user message from an exception
                // in FinishAsync. It is cleared at each new attempt and on reopening.
                if (_problem is { } problem)
                {
                    builder.OpenElement(90, "p");
                    builder.AddAttribute(91, "class", "ags-problem");
                    builder.AddAttribute(92, "role", "alert");
                    builder.AddContent(93, problem);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(94, "footer");
                builder.AddAttribute(95, "class", "ags-foot");
                builder.OpenElement(96, "button");
                builder.AddAttribute(97, "type", "button");
                builder.AddAttribute(98, "class", "ags-back");
                // Going back drops the ink state. Returning to Sign goes through ToSign again and
                // wires a fresh pad.
                builder.AddAttribute(99, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToRead));
                builder.AddContent(100, "Read it again");
                builder.CloseElement();
                builder.OpenElement(101, "button");
                builder.AddAttribute(102, "type", "button");
                builder.AddAttribute(103, "class", "ags-go");
                // Stays disabled until CanFinish holds, and while a submission is still running.
                builder.AddAttribute(104, "disabled", !CanFinish || _busy);
                builder.AddAttribute(105, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, FinishAsync));
                builder.AddContent(106, "Done");
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(107, "div");
                builder.AddAttribute(108, "class", "ags-thanks");
                builder.OpenElement(109, "span");
                builder.AddAttribute(110, "class", "ags-thanks-t");
                builder.AddContent(111, "Thank you, ");
                // Uses the first word of the submitted name, or "you" if none.
                builder.AddContent(112, First(_name));
                builder.AddContent(113, ".");
                builder.CloseElement();
                builder.OpenElement(114, "span");
                builder.AddContent(115, Side == SaSigneeSide.Provider
                    ? "The provider signature is saved."
                    : Own ? "Your signature is saved." : "Your signature is saved. Please give the device back to " + StaffFirst + ".");
                builder.CloseElement();
                builder.OpenElement(116, "button");
                builder.AddAttribute(117, "type", "button");
                builder.AddAttribute(118, "class", "ags-go");
                builder.AddAttribute(119, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandBackAsync));
                builder.AddContent(120, Own ? "Close" : "Hand back to " + StaffFirst);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        protected override void OnParametersSet()
        {
            // Reopening is a fresh ceremony, not a continuation of the last.
            if (Open && !_wasOpen)
            {
                _stage = Stage.Read;
                _problem = null;
                _inked = false;
                // Client starts with the first person relationship, or null when there is none.
                // Staff and Provider start with no choice.
                _rel = Side == SaSigneeSide.Client ? Record.PersonRelationships.FirstOrDefault() : null;
                // Client is prefilled with the client's full name and Provider with the staff
                // signer's name, or empty when there is no signer. Staff starts blank.
                _name = Side switch
                {
                    SaSigneeSide.Client => Record.ClientName,
                    SaSigneeSide.Provider => Signer?.Name ?? string.Empty,
                    _ => string.Empty,
                };
            }
            // Recorded on every call, so closing and then reopening triggers the reset again.
            _wasOpen = Open;
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // The flag is cleared before the first await, so a render that lands during the awaits
            // finds it false and cannot wire the pad twice.
            if (!_wirePad || _stage != Stage.Sign) return;
            _wirePad = false;
            // The import runs only once per component. Later wirings reuse the same module.
            _module ??= await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/signpad.js");
            _self ??= DotNetObjectReference.Create(this);
            // A pad left from an earlier Sign visit is disposed before the new canvas is wired.
            if (_pad is not null) await _pad.InvokeVoidAsync("dispose");
            // The script receives the canvas and the .NET reference it uses to call Inked.
            _pad = await _module.InvokeAsync<IJSObjectReference>("wire", _canvas, _self);
        }

        /// <summary>
        /// Called from signpad.js when the pad gains or loses ink. InvokeAsync runs StateHasChanged
        /// on the renderer's context, so Done and the hint update.
        /// </summary>
        [JSInvokable]
        public Task Inked(bool inked)
        {
            _inked = inked;
            return InvokeAsync(StateHasChanged);
        }

        private void PickRel(string rel)
        {
            // Must be read before _rel changes, so leaving the self choice can be detected.
            var wasSelf = _rel is not null && ClientAgreementRules.IsSelf(_rel, Record.ClientFirstName);
            // If the new choice is self, the client's full name is filled in. If only the old
            // choice was self, the name is cleared. Between two non-self choices, a typed name is
            // kept.
            _rel = rel;
            // Self is a button the signer taps, not a fact to type in, so do the typing for them.
            if (ClientAgreementRules.IsSelf(rel, Record.ClientFirstName)) _name = Record.ClientName;
            else if (wasSelf) _name = string.Empty;
        }

        private void ToSign()
        {
            // The new pad starts blank, so ink is cleared. _wirePad makes OnAfterRenderAsync wire
            // the canvas this render produces.
            _stage = Stage.Sign;
            _inked = false;
            _wirePad = true;
        }

        private void ToRead()
        {
            _stage = Stage.Read;
            _inked = false;
        }

        private async Task ClearAsync()
        {
            // _inked is cleared locally rather than waiting for the script to report it. Without a
            // wired pad, only the local flag changes.
            if (_pad is not null) await _pad.InvokeVoidAsync("clear");
            _inked = false;
        }

        private async Task FinishAsync()
        {
            // Returns without any message when the pad is not wired, no OnSign handler is set, or
            // a submission is running.
            if (_pad is null || OnSign is null || _busy) return;
            _busy = true;
            _problem = null;
            // Any exception from the script or from OnSign becomes _problem through ToUserMessage,
            // and finally always re-enables Done.
            try
            {
                var png = await _pad.InvokeAsync<string>("png");
                // OnSign returns null on success, or a sentence to show. SignerUserId is sent only
                // on the Provider side, and a missing relationship is sent as an empty string.
                _problem = await OnSign(new SignAgreementRequest
                {
                    Side = Side,
                    Name = _name.Trim(),
                    Relationship = _rel ?? string.Empty,
                    SignerUserId = Side == SaSigneeSide.Provider ? Signer?.UserId : null,
                    ImagePng = png,
                });
                // Only a null reply moves on. Otherwise the dialog stays on Sign with its ink and
                // name intact, so the signer can try again.
                if (_problem is null) _stage = Stage.Back;
            }
            catch (System.Exception e) { _problem = e.ToUserMessage(); }
            finally { _busy = false; }
        }

        /// <summary>
        /// Stop and hand-back both raise OnClose, so the parent decides what closing means and sets
        /// Open to false.
        /// </summary>
        private Task StopAsync() => OnClose.InvokeAsync();

        private Task HandBackAsync() => OnClose.InvokeAsync();

        public async ValueTask DisposeAsync()
        {
            // Tracking is released first, before any script call that could throw.
            _tracked?.Dispose();
            // Script cleanup that fails because the circuit is gone, or because of a script error,
            // is ignored, so disposal still reaches _self.
            try
            {
                if (_pad is not null) await _pad.InvokeVoidAsync("dispose");
                if (_module is not null) await _module.DisposeAsync();
            }
            catch (JSDisconnectedException) { }
            catch (JSException) { }
            _self?.Dispose();
        }
    }
}
