/*
 * Draws the drawer that adds a visitor office or sets up an existing one, built by hand in
 * BuildRenderTree rather than from markup. Every input writes straight into one VisitorOfficeForm,
 * made from Office when the component starts. Saving checks that form, then sends it through
 * VisitorLogApi as an update or a create, and reports the result to the parent through OnChanged.
 * For an office that already exists, a further section lists its kiosk computers. From there a
 * kiosk code can be asked for and taken back, and a kiosk can be removed through a confirm dialog.
 * While it lives, the component is registered with the EditorRegistry, so unsaved changes can be
 * reported until it is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Roles;
using Raldalio.Application.DTOs.Visitors;
using Raldalio.Client;
using Raldalio.Client.Visitors;
using Raldalio.Core.Entities.Tenant.Visitors;
using Raldalio.Core.Enums;
using Raldalio.Core.Visitors;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Visitors
{
    /// <summary>
    /// A visitor office, made or set up: its name, whether it is
    /// open, who under it can be visited, the kiosk password and
    /// the end-of-day reminder.
    ///
    /// Where somebody is visited is this list, not the org
    /// chart. An office is its own group of people, not a
    /// division nor a department, and ticks one band or more, a
    /// position or several, or both, so a visitor is offered
    /// somebody if they are common to either.
    /// </summary>
    public class VisitorOfficeDrawer : ComponentBase, IDisposable
    {
        /// <summary>
        /// Null means a new office is being added. When set, the title, subtitle, save label and
        /// whole kiosk section are taken from it, and saving updates it by Id instead of creating
        /// one.
        /// </summary>
        [Parameter] public VisitorOfficeDto? Office { get; set; }
        /// <summary>
        /// Raised when the drawer asks to close. The component never closes itself, even after a
        /// successful save.
        /// </summary>
        [Parameter] public EventCallback OnClose { get; set; }
        /// <summary>
        /// Carries a message for the parent to show and whether it came from a save. Saved is true
        /// after a save and false after a kiosk is removed.
        /// </summary>
        [Parameter] public EventCallback<(string Message, bool Saved)> OnChanged { get; set; }
        /// <summary>
        /// Optional. Only its Closed value is used, handed to the editor tracking; without a
        /// lifetime, the default of that type is passed.
        /// </summary>
        [CascadingParameter] public WindowLifetime? Lifetime { get; set; }

        [Inject] private EditorRegistry Editors { get; set; } = default!;

        /// <summary>
        /// Who exists in this tenant, so the positions can be
        /// ticked out of a list of names and not typed out of a
        /// memory.
        /// </summary>
        [Parameter] public List<RoleNameDto> Roles { get; set; } = new();
        /// <summary>
        /// Never called directly here. It is handed to the static VisitorLogApi helpers for each
        /// server call.
        /// </summary>
        [Inject] private IRaldalioApiClient Api { get; set; } = default!;

        /// <summary>
        /// Only OnInitialized assigns this. A different Office passed in later does not refill the
        /// fields, so the form keeps what was typed.
        /// </summary>
        private VisitorOfficeForm _form = new();
        /// <summary>
        /// The kiosk waiting for the user to confirm its removal. While it is set, the confirm
        /// dialog is open.
        /// </summary>
        private VisitorKioskDto? _removing;
        /// <summary>
        /// The last kiosk code the server made for this office. While it is set, the code is shown
        /// in place of the Add a kiosk button.
        /// </summary>
        private VisitorKioskCodeDto? _code;

        /// <summary>
        /// One message per area, so a failed remove or a failed code does not overwrite the message
        /// from a failed save, and the other way round.
        /// </summary>
        private string? _problem;
        private string? _removeProblem;
        private string? _codeProblem;
        /// <summary>
        /// Set while a save is under way. It stops a second save from starting and makes the
        /// tracked label read as unchanged during the save.
        /// </summary>
        private bool _saving;
        /// <summary>
        /// Becomes true at the first press of save and never goes back. Until then no problem is
        /// marked on any field or in the footer, so a fresh form is not shown as wrong.
        /// </summary>
        private bool _tried;
        /// <summary>
        /// Set while a kiosk code is being asked for. It is the only thing stopping a second
        /// request, because the button is only marked aria-disabled, not truly disabled.
        /// </summary>
        private bool _coding;

        /// <summary>
        /// The standard fire safety words, shown as the field's
        /// placeholder.
        ///
        /// The kiosk shows its own copy of these when the field
        /// is empty, so an office left to the standard still
        /// has them on its signing-in screen. Do not change one
        /// without changing the other, or offices that were never
        /// touched end up with different words from the ones
        /// shown here.
        /// </summary>
        private const string StandardFire =
            "Empty, the kiosk says: If we need to leave the building, please follow a staff member to the nearest fire exit and wait at the safe zone. Stay there until the fire warden gives the all clear.";

        /// <summary>
        /// The standard health and safety words, shown as the
        /// field's placeholder. See <see cref="StandardFire"/>
        /// for why these must not drift from the kiosk's own.
        /// </summary>
        private const string StandardHealth =
            "Empty, the kiosk says: We keep this a safe place for everyone, as the Health and Safety at Work Act 2015 asks. If you notice a hazard, please tell the person you are seeing.";

        /// <summary>
        /// The handle from Editors.Track, kept so Dispose can end the registration.
        /// </summary>
        private IDisposable? _tracked;

        protected override void OnInitialized()
        {
            _form = VisitorOfficeForm.From(Office);
            // The function returns a label only while the form differs from where it started and
            // no save is running, and null otherwise. It is read again whenever the registry asks,
            // so it follows the form live.
            _tracked = Editors.Track(
                () => _form.Changed && !_saving ? "Set up a visitor office" : null,
                Lifetime?.Closed ?? default);
        }

        /// <summary>
        /// Ends the tracking. If it were left running, the registry would keep asking a form that
        /// is gone.
        /// </summary>
        public void Dispose() => _tracked?.Dispose();

        /// <summary>
        /// Renders two sibling components, the drawer and the remove dialog. The sequence numbers
        /// are fixed per call site, not counters, so the diff can match frames from one render to
        /// the next. Any new number must not repeat one already used in the same fragment.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DsDrawer>(0);
            builder.AddComponentParameter(1, "Open", true);
            builder.AddComponentParameter(2, "OnClose", EventCallback.Factory.Create(this, CloseAsync));
            builder.AddComponentParameter(3, "Kicker", "Visitor office");
            builder.AddComponentParameter(4, "Title", Office is null ? "Add an office" : Office.Name);
            // The host count line and the on-site line are joined with a space. For example, with
            // OnSiteCount 3 the subtitle ends in "3 people are on site now."; with 0 the on-site
            // part is empty.
            builder.AddComponentParameter(5, "Subtitle", Office is { } office
                ? VisitorOfficeForm.HostCountLine(office.HostCount) + " " + OnSiteLine(office.OnSiteCount)
                : null);
            builder.AddComponentParameter(6, "SaveLabel", Office is null ? "Add the office" : "Save");
            builder.AddComponentParameter(7, "Busy", _saving);
            builder.AddComponentParameter(8, "BusyLabel", "Saving…");
            builder.AddComponentParameter(9, "OnSave", EventCallback.Factory.Create(this, SaveAsync));
            // The footer failure is a live form problem after a save attempt, or otherwise the
            // message from a failed save.
            builder.AddComponentParameter(10, "Failure", FootProblem);
            // A warning shows only when there is no failure, so the footer never shows both at
            // once.
            builder.AddComponentParameter(11, "Notice", FootWarning);
            // The body is a method group used as a RenderFragment. It runs with the drawer's own
            // builder, which is why the Build methods below restart their sequence numbers in
            // their own ranges.
            builder.AddAttribute(12, "ChildContent", (RenderFragment)BuildBody);
            builder.CloseComponent();

            builder.OpenComponent<DsConfirm>(13);
            builder.AddComponentParameter(14, "Open", _removing is not null);
            builder.AddComponentParameter(15, "Title", "Remove " + _removing?.DeviceName + "?");
            builder.AddComponentParameter(16, "ConfirmLabel", "Remove");
            builder.AddComponentParameter(17, "Danger", true);
            // RemoveBody switches from the plain explanation to the failure text after a failed
            // remove, so the dialog stays open and says why.
            builder.AddComponentParameter(18, "Body", RemoveBody);
            builder.AddComponentParameter(19, "OnConfirm", EventCallback.Factory.Create(this, RemoveAsync));
            // Cancelling only clears _removing, which closes the dialog. A failure message left
            // from before is cleared the next time Remove is pressed.
            builder.AddComponentParameter(20, "OnCancel", EventCallback.Factory.Create(this, () => { _removing = null; }));
            builder.CloseComponent();
        }

        /// <summary>
        /// The sections appear in this order. The kiosk section needs an office that is already
        /// saved, so an office being added never shows it.
        /// </summary>
        private void BuildBody(RenderTreeBuilder builder)
        {
            BuildNameAndOpen(builder);
            BuildWho(builder);
            BuildKiosk(builder);
            BuildWords(builder);
            if (Office is { } office) BuildKiosks(builder, office);
        }

        /// <summary>
        /// An input event with no value gives an empty string, so the form's text fields are never
        /// set to null from here.
        /// </summary>
        private static string Text(ChangeEventArgs e) => e.Value?.ToString() ?? string.Empty;

        private void BuildNameAndOpen(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "label");
            builder.AddAttribute(1, "class", "dfield");
            // Shows compares the exact text, so this string has to match the one
            // VisitorOfficeForm.Problems returns word for word. Otherwise the field is never
            // marked.
            builder.AddAttribute(2, "data-bad", Shows("Give the office a name.") ? "1" : null);
            builder.AddMarkupContent(3, "<span class=\"dlab\"><span>Name</span></span>");
            builder.OpenElement(4, "input");
            builder.AddAttribute(5, "maxlength", "200");
            builder.AddAttribute(6, "autocomplete", "off");
            builder.AddAttribute(7, "value", _form.Name);
            // oninput updates the form on every keystroke, so the change tracking and the live
            // problems follow the typing without a blur.
            builder.AddAttribute(8, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _form.Name = Text(e)));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenComponent<DsInputCheckbox>(9);
            builder.AddComponentParameter(10, "Label", "Open for visitors");
            builder.AddComponentParameter(11, "Checked", _form.IsActive);
            builder.AddComponentParameter(12, "CheckedChanged", EventCallback.Factory.Create<bool>(this, v => _form.IsActive = v));
            builder.CloseComponent();
            if (!_form.IsActive)
            {
                // Shown only while the box is unticked, so the effect of closing is read before
                // saving.
                builder.AddMarkupContent(13, "<span class=\"dhint\">Closed: its kiosks show the sign-in screen and nobody can sign in here.</span>");
            }
        }

        private void BuildWho(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(20, "<div class=\"dgroup\"><span>Who can be visited here</span><span>Anyone in a band or a position ticked</span></div>");

            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "dfield");
            builder.AddAttribute(23, "role", "group");
            builder.AddAttribute(24, "aria-labelledby", "vi-of-bands");
            builder.AddMarkupContent(25, "<span class=\"dlab\" id=\"vi-of-bands\"><span>Authority bands</span></span>");
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "dchips");
            // Each band is stored in the form as its int value. The value local is made inside the
            // loop, so each chip's click toggles its own band.
            foreach (var band in VisitorOfficeForm.OfferedBands)
            {
                var value = (int)band;
                var on = _form.Bands.Contains(value);
                builder.OpenElement(28, "button");
                builder.AddAttribute(29, "type", "button");
                builder.AddAttribute(30, "class", "dchip");
                builder.AddAttribute(31, "role", "checkbox");
                builder.AddAttribute(32, "aria-checked", on ? "true" : "false");
                builder.AddAttribute(33, "data-on", on ? "1" : "0");
                builder.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Toggle(_form.Bands, value)));
                builder.AddContent(35, band.GetDisplayName());
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "dfield");
            builder.AddAttribute(38, "role", "group");
            builder.AddAttribute(39, "aria-labelledby", "vi-of-roles");
            builder.OpenElement(40, "span");
            builder.AddAttribute(41, "class", "dlab");
            builder.AddAttribute(42, "id", "vi-of-roles");
            builder.AddMarkupContent(43, "<span>Positions</span>");
            builder.OpenElement(44, "span");
            builder.AddContent(45, PositionsNote);
            builder.CloseElement();
            builder.CloseElement();
            // Read once into a local, because the property builds a new list each time it is read.
            var roles = OfferedRoles;
            if (roles.Count == 0)
            {
                // With no roles loaded there are no position chips at all, and bands stay the only
                // way to choose who can be visited.
                builder.AddMarkupContent(46, "<span class=\"dhint\">No positions could be read. Bands still work.</span>");
            }
            else
            {
                builder.OpenElement(47, "div");
                builder.AddAttribute(48, "class", "dchips");
                foreach (var role in roles)
                {
                    var id = role.Id;
                    var on = _form.RoleIds.Contains(id);
                    builder.OpenElement(49, "button");
                    builder.AddAttribute(50, "type", "button");
                    builder.AddAttribute(51, "class", "dchip");
                    builder.AddAttribute(52, "role", "checkbox");
                    builder.AddAttribute(53, "aria-checked", on ? "true" : "false");
                    builder.AddAttribute(54, "data-on", on ? "1" : "0");
                    builder.AddAttribute(55, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Toggle(_form.RoleIds, id)));
                    builder.AddContent(56, role.RoleName);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            if (Office is not null)
            {
                // Shown only for a saved office, because the subtitle's host count comes from
                // Office and not from the ticks being changed.
                builder.AddMarkupContent(57, "<span class=\"dhint\">The count above is as it was last saved. Save to count again.</span>");
            }
            builder.CloseElement();
        }

        private void BuildKiosk(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(60, "<div class=\"dgroup\"><span>The kiosk</span><span>Set here, never shown</span></div>");

            builder.OpenElement(61, "label");
            builder.AddAttribute(62, "class", "dfield");
            // Marked only when the form reports the PasswordShort problem after a save attempt.
            builder.AddAttribute(63, "data-bad", Shows(VisitorOfficeForm.PasswordShort) ? "1" : null);
            builder.OpenElement(64, "span");
            builder.AddAttribute(65, "class", "dlab");
            builder.OpenElement(66, "span");
            // The label and hint change once the form says a password already exists, since the
            // field then sets a new one.
            builder.AddContent(67, _form.HasPassword ? "New kiosk password" : "Kiosk password");
            builder.CloseElement();
            builder.OpenElement(68, "span");
            builder.AddContent(69, "At least 6 characters");
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(70, "input");
            builder.AddAttribute(71, "type", "password");
            builder.AddAttribute(72, "autocomplete", "new-password");
            builder.AddAttribute(73, "maxlength", "100");
            builder.AddAttribute(74, "value", _form.Password);
            builder.AddAttribute(75, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _form.Password = Text(e)));
            builder.CloseElement();
            builder.OpenElement(76, "span");
            builder.AddAttribute(77, "class", "dhint");
            builder.AddContent(78, _form.HasPassword
                ? "A password is set. Type a new one to change it."
                : "Staff type it to leave the kiosk. Leave it empty to set it later.");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(79, "label");
            builder.AddAttribute(80, "class", "dfield half");
            // Marked when the reminder problem text is in the form's problems. The text must match
            // the form's string exactly.
            builder.AddAttribute(81, "data-bad", Shows("Give the reminder time as hours and minutes, such as 17:30.") ? "1" : null);
            builder.AddMarkupContent(82, "<span class=\"dlab\"><span>End-of-day reminder</span><span>Optional</span></span>");
            builder.OpenElement(83, "input");
            builder.AddAttribute(84, "type", "time");
            builder.AddAttribute(85, "value", _form.ReminderAt);
            // A time input commits its value on change, so onchange is used here and not oninput.
            builder.AddAttribute(86, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _form.ReminderAt = Text(e)));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(87, "<span class=\"dhint\">At this time each day, whoever is still signed in is told to their host, and everyone still signed in to reception. Empty for no reminder.</span>");

            // The picker hands back an id and name pair, which PickReception stores as they are. A
            // null id is passed straight through.
            builder.OpenComponent<VisitorStaffPick>(88);
            builder.AddComponentParameter(89, "Label", "Reception");
            builder.AddComponentParameter(90, "Id", _form.ReceptionUserId);
            builder.AddComponentParameter(91, "Name", _form.ReceptionName);
            builder.AddComponentParameter(92, "Picked", EventCallback.Factory.Create<(int?, string)>(this, PickReception));
            builder.AddComponentParameter(93, "Hint", "Offered first on the kiosk as Reception, for a visitor who does not know who to pick, and told at the end of the day about everyone still signed in here.");
            builder.CloseComponent();
        }

        private void BuildWords(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(100, "<div class=\"dgroup\"><span>What the kiosk says</span><span>Empty for the standard words</span></div>");

            builder.OpenElement(101, "label");
            builder.AddAttribute(102, "class", "dfield");
            builder.AddAttribute(103, "data-bad", Shows(VisitorOfficeForm.WelcomeLong) ? "1" : null);
            builder.AddMarkupContent(104, "<span class=\"dlab\"><span>Welcome line</span><span>Under the office's name. Optional</span></span>");
            builder.OpenElement(105, "input");
            builder.AddAttribute(106, "maxlength", "200");
            builder.AddAttribute(107, "autocomplete", "off");
            builder.AddAttribute(108, "value", _form.WelcomeLine);
            builder.AddAttribute(109, "placeholder", "Please sign in, and we will let them know you are here");
            builder.AddAttribute(110, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _form.WelcomeLine = Text(e)));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(111, "label");
            builder.AddAttribute(112, "class", "dfield");
            builder.AddMarkupContent(113, "<span class=\"dlab\"><span>Ask for a mobile number</span><span>Shown on the roll call</span></span>");
            builder.OpenElement(114, "select");
            // The select value and each option value are the enum's int, so the browser matches
            // the option that is showing by that number.
            builder.AddAttribute(115, "value", (object)(int)_form.AskMobile);
            builder.AddAttribute(116, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, PickMobileAsk));
            foreach (var (ask, text) in VisitorOfficeForm.MobileChoices)
            {
                builder.OpenElement(117, "option");
                builder.AddAttribute(118, "value", (object)(int)ask);
                builder.AddContent(119, text);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(120, "label");
            builder.AddAttribute(121, "class", "dfield");
            // Both safety fields test the same SafetyLong text, so when that problem is present
            // both fields are marked.
            builder.AddAttribute(122, "data-bad", Shows(VisitorOfficeForm.SafetyLong) ? "1" : null);
            builder.AddMarkupContent(123, "<span class=\"dlab\"><span>Fire safety</span><span>Optional</span></span>");
            builder.OpenElement(124, "textarea");
            builder.AddAttribute(125, "maxlength", "1000");
            builder.AddAttribute(126, "rows", "3");
            // When the field is empty, the standard words show as its placeholder, matching what
            // the kiosk shows in that case.
            builder.AddAttribute(127, "placeholder", StandardFire);
            builder.AddAttribute(128, "value", _form.FireSafety);
            builder.AddAttribute(129, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _form.FireSafety = Text(e)));
            builder.CloseElement();
            // DsGrammar is given the current text on each render, so it follows the typing.
            builder.OpenComponent<DsGrammar>(130);
            builder.AddComponentParameter(131, "Value", _form.FireSafety);
            builder.AddComponentParameter(132, "Label", "The fire safety words");
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(133, "label");
            builder.AddAttribute(134, "class", "dfield");
            builder.AddAttribute(135, "data-bad", Shows(VisitorOfficeForm.SafetyLong) ? "1" : null);
            builder.AddMarkupContent(136, "<span class=\"dlab\"><span>Health and safety</span><span>Optional</span></span>");
            builder.OpenElement(137, "textarea");
            builder.AddAttribute(138, "maxlength", "1000");
            builder.AddAttribute(139, "rows", "3");
            builder.AddAttribute(140, "placeholder", StandardHealth);
            builder.AddAttribute(141, "value", _form.HealthSafety);
            builder.AddAttribute(142, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _form.HealthSafety = Text(e)));
            builder.CloseElement();
            builder.OpenComponent<DsGrammar>(143);
            builder.AddComponentParameter(144, "Value", _form.HealthSafety);
            builder.AddComponentParameter(145, "Label", "The health and safety words");
            builder.CloseComponent();
            builder.CloseElement();

            builder.AddMarkupContent(146, "<span class=\"dhint\">A visitor reads these and ticks that they have, as the last step of signing in.</span>");
        }

        private void BuildKiosks(RenderTreeBuilder builder, VisitorOfficeDto office)
        {
            builder.AddMarkupContent(160, "<div class=\"dgroup\"><span>Kiosk computers</span><span>Kept signed in as this office's kiosk</span></div>");
            // Counts the kiosks as they were last loaded with Office. A kiosk paired since then
            // shows only once the parent passes in a new Office.
            if (office.Kiosks.Count == 0)
            {
                builder.AddMarkupContent(161, "<span class=\"dhint\">None yet. Press Add a kiosk and type the code it shows on the new computer, in the Visitor Log.</span>");
            }
            else
            {
                builder.OpenElement(162, "ul");
                builder.AddAttribute(163, "class", "vi-kiosks");
                builder.AddAttribute(164, "aria-label", "Kiosk computers");
                // Sorted by device name ignoring case, in ordinal order, on every render. The list
                // in Office itself is not changed.
                foreach (var kiosk in office.Kiosks.OrderBy(k => k.DeviceName, StringComparer.OrdinalIgnoreCase))
                {
                    // The status line is worked out against the current UTC time on each render.
                    // The flag picks the good or warn tone.
                    var (line, good) = VisitorOfficeForm.KioskLine(kiosk, DateTime.UtcNow);
                    builder.OpenElement(165, "li");
                    builder.AddAttribute(166, "class", "vi-kiosk");
                    builder.OpenElement(167, "span");
                    builder.AddAttribute(168, "class", "vi-two");
                    builder.OpenElement(169, "span");
                    builder.AddAttribute(170, "class", "vi-top");
                    builder.AddContent(171, kiosk.DeviceName);
                    builder.CloseElement();
                    builder.OpenElement(172, "span");
                    builder.AddAttribute(173, "class", "vi-sub");
                    builder.AddAttribute(174, "data-tone", good ? "good" : "warn");
                    builder.AddContent(175, line);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.OpenElement(176, "button");
                    builder.AddAttribute(177, "type", "button");
                    builder.AddAttribute(178, "class", "ddelete");
                    builder.AddAttribute(179, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                    {
                        // Pressing Remove clears any earlier failure, so the dialog opens with the
                        // plain explanation and not an old error.
                        _removing = kiosk;
                        _removeProblem = null;
                    }));
                    builder.AddContent(180, "Remove");
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            if (_code is { } code)
            {
                builder.OpenElement(181, "div");
                builder.AddAttribute(182, "class", "vi-code");
                builder.AddAttribute(183, "role", "status");
                builder.OpenElement(184, "span");
                builder.AddAttribute(185, "class", "vi-code-n");
                // Joins the characters with spaces so a screen reader spells the code out. For
                // example, a code 482913 is read as "Code 4 8 2 9 1 3".
                builder.AddAttribute(186, "aria-label", "Code " + string.Join<char>(" ", code.Code));
                builder.AddContent(187, VisitorKioskRules.ShowCode(code.Code));
                builder.CloseElement();
                builder.OpenElement(188, "span");
                builder.AddAttribute(189, "class", "vi-code-t");
                builder.AddContent(190, VisitorOfficeForm.CodeLine(code.ExpiresAt));
                builder.CloseElement();
                builder.OpenElement(191, "button");
                builder.AddAttribute(192, "type", "button");
                builder.AddAttribute(193, "class", "dcancel");
                builder.AddAttribute(194, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelCodeAsync));
                builder.AddContent(195, "Take it back");
                builder.CloseElement();
                builder.CloseElement();
            }
            else if (office.IsActive)
            {
                builder.OpenElement(196, "div");
                builder.AddAttribute(197, "class", "dfield");
                builder.OpenElement(198, "button");
                builder.AddAttribute(199, "type", "button");
                builder.AddAttribute(200, "class", "dcancel");
                // Only marked aria-disabled, so clicks still arrive. AddKioskAsync ignores them
                // while _coding is set.
                builder.AddAttribute(201, "aria-disabled", _coding ? "true" : null);
                builder.AddAttribute(202, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddKioskAsync));
                builder.AddContent(203, _coding ? "Making a code…" : "Add a kiosk");
                builder.CloseElement();
                builder.CloseElement();
            }

            // The code problem shows under the code area whether or not a code or the button is
            // showing.
            if (_codeProblem is { } problem)
            {
                builder.OpenElement(204, "span");
                builder.AddAttribute(205, "class", "dhint");
                builder.AddAttribute(206, "role", "alert");
                builder.AddContent(207, problem);
                builder.CloseElement();
            }
        }

        // A live problem with what has been typed wins over the
        // message from a failed save, because it is about what
        // somebody has typed since.

        private string? FootProblem
        {
            get
            {
                // Problems are only gathered after a save attempt. Several are joined with single
                // spaces into one footer line.
                var problems = _tried ? _form.Problems() : null;
                return problems is { Count: > 0 } ? string.Join(" ", problems) : _problem;
            }
        }

        private string? FootWarning
        {
            get
            {
                // Warnings are only gathered when there is no failure to show, so a failure always
                // hides them.
                var warnings = FootProblem is null ? _form.Warnings() : null;
                return warnings is { Count: > 0 } ? string.Join(" ", warnings) : null;
            }
        }

        /// <summary>
        /// Every position in the tenant bar the cross-tenant ones,
        /// which are kept only while already ticked, so one set
        /// before can still be seen and taken off rather than
        /// left on.
        /// </summary>
        private IReadOnlyList<RoleNameDto> OfferedRoles
        {
            get
            {
                // Keeps the order the roles came in, filtering out cross-tenant positions unless
                // the form already ticks them.
                var list = new List<RoleNameDto>();
                list.AddRange(Roles.Where(r =>
                    r.AuthorityLevel != AuthorityLevel.CrossTenant || _form.RoleIds.Contains(r.Id)));
                return list;
            }
        }

        /// <summary>How many positions are ticked, for the heading of the list.</summary>
        private string PositionsNote => _form.RoleIds.Count is 0
            ? "None ticked"
            : _form.RoleIds.Count == 1 ? "1 ticked" : $"{_form.RoleIds.Count} ticked";

        /// <summary>
        /// No one on site gives an empty string, so the subtitle shows only the host count.
        /// </summary>
        private static string OnSiteLine(int count) => count switch
        {
            0 => "",
            1 => "1 person is on site now.",
            _ => $"{count} people are on site now.",
        };

        /// <summary>
        /// Runs the form's checks again on each call. It is called once per checked field on every
        /// render after the first save attempt.
        /// </summary>
        private bool Shows(string problem) => _tried && _form.Problems().Contains(problem);

        /// <summary>
        /// Ticks or unticks a value in a single call. For example, with {2, 5}, toggling 5 removes
        /// it and leaves {2}, and toggling 7 adds it to make {2, 7}.
        /// </summary>
        private static void Toggle(HashSet<int> set, int id)
        {
            if (!set.Remove(id)) set.Add(id);
        }

        private void PickReception((int? Id, string Name) picked)
        {
            _form.ReceptionUserId = picked.Id;
            _form.ReceptionName = picked.Name;
        }

        private void PickMobileAsk(ChangeEventArgs e)
        {
            // A value that does not parse, or whose number is not a defined VisitorMobileAsk, is
            // ignored, and the choice made before stays.
            if (int.TryParse(e.Value?.ToString(), out var raw)
                && Enum.IsDefined(typeof(VisitorMobileAsk), raw))
            {
                _form.AskMobile = (VisitorMobileAsk)raw;
            }
        }

        /// <summary>
        /// Ask for a code, to be typed into a new computer in
        /// the Visitor Log. The office has to be saved already,
        /// because a code binds a computer to an office that
        /// exists, and a brand new one has none until it is
        /// saved.
        /// </summary>
        private async Task AddKioskAsync()
        {
            // Does nothing while a request is already running, or for an office not yet saved,
            // which has no Id to bind a code to.
            if (_coding || Office is not { } office) return;
            _coding = true;
            // The old message is cleared first, so a retry that works does not leave the earlier
            // failure showing.
            _codeProblem = null;
            try
            {
                // Because this runs from an EventCallback, the component renders again when the
                // task ends. So the code, or the problem, appears without a call to
                // StateHasChanged.
                _code = await VisitorLogApi.CreateVisitorKioskCodeAsync(Api, office.Id);
            }
            catch (Exception ex)
            {
                // On failure, any code made earlier stays on screen, since _code is only replaced
                // when a new one comes back.
                _codeProblem = "No code was made. " + ex.ToClause();
            }
            finally { _coding = false; }
        }

        private async Task CancelCodeAsync()
        {
            // Only reachable from the code area, which renders only when Office is set.
            if (Office is not { } office) return;
            _codeProblem = null;
            try
            {
                await VisitorLogApi.CancelVisitorKioskCodeAsync(Api, office.Id);
                // Cleared only once the server has accepted the cancel. On failure, the code stays
                // on screen next to the message.
                _code = null;
            }
            catch (Exception ex)
            {
                // The code runs out by itself, so a cancel that
                // did not land is small, and says so rather than
                // claiming it worked.
                _codeProblem = "The code was not taken back. It still runs out by itself. " + ex.ToClause();
            }
        }

        private string RemoveBody => _removeProblem
            ?? "It stops being this office's kiosk straight away and goes back to asking for a code. Nothing in the visitor log is lost.";

        private async Task RemoveAsync()
        {
            // Does nothing unless a kiosk is waiting for confirmation.
            if (_removing is not { } kiosk) return;
            _removeProblem = null;
            try
            {
                await VisitorLogApi.RemoveVisitorKioskAsync(Api, kiosk.Id);
                // The dialog closes only after the server removes the kiosk. A failure leaves it
                // open, showing the reason through RemoveBody.
                _removing = null;
                // Reported with Saved false. The kiosk list here is not changed, so it is left to
                // the parent to bring in fresh data.
                await OnChanged.InvokeAsync((kiosk.DeviceName + " is no longer a kiosk.", false));
            }
            catch (Exception ex)
            {
                // Names the device in the message, so the open dialog says which kiosk stayed.
                _removeProblem = kiosk.DeviceName + " was not removed. " + ex.ToClause();
            }
        }

        private async Task SaveAsync()
        {
            // A press during a running save is dropped. _tried is set before the checks so that
            // any problems are shown at once.
            if (_saving) return;
            _tried = true;
            // An old failure is cleared first, so the footer shows either the live problems or
            // nothing.
            _problem = null;
            // With any problem in the form, nothing is sent to the server.
            if (_form.Problems().Count > 0) return;

            // While this is set, the tracked label reads as unchanged and the drawer shows its
            // busy state.
            _saving = true;
            try
            {
                // A saved office is updated by its Id, and a new one is created. Both paths send
                // the same request built from the form.
                var saved = Office is { } existing
                    ? await VisitorLogApi.UpdateVisitorOfficeAsync(Api, existing.Id, _form.ToRequest())
                    : await VisitorLogApi.CreateVisitorOfficeAsync(Api, _form.ToRequest());

                // The message uses the name and host count the server sent back, not the values
                // typed.
                await OnChanged.InvokeAsync((
                    saved.Name + " is saved. " + VisitorOfficeForm.HostCountLine(saved.HostCount),
                    true));
            }
            catch (Exception ex)
            {
                // When the call failed in a way that may still have reached the server, the user
                // is told to check the list before saving again, because a second save could add
                // the office twice.
                _problem = ex.MayHaveLanded()
                    ? "The answer did not come back, so it may have been saved. " +
                      "Close this and look at the list before saving again."
                    : "The office was not saved. " + ex.ToClause();
            }
            finally { _saving = false; }
        }

        /// <summary>
        /// Only passes the close request up. Whether to close with unsaved changes is left to
        /// whoever handles OnClose.
        /// </summary>
        private Task CloseAsync() => OnClose.InvokeAsync();
    }
}
