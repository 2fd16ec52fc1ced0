/*
 * Builds the whole profile screen as a Blazor render tree. It shows one of three states: a loading
 * placeholder, a refusal or load-failure notice, or the loaded profile. The loaded profile has an
 * identity band, an optional access-basis strip, a tab strip and the body of the chosen tab. Every
 * branch reads fields kept elsewhere in the partial class, such as _loading, _model, _tab, _basis
 * and the overlay flags. Clicks go back to handler methods on this component through
 * EventCallback, and those handlers change the fields that the next render reads. Drawers, dialogs
 * and alerts are emitted after the main content, inside the same outer div, and some are captured
 * into fields so other methods can reach them.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Core.Enums;
using Raldalio.Core.Time;
using EvtaRel.UI.Appointments;
using EvtaRel.UI.Components;
using EvtaRel.UI.Forms;
using EvtaRel.UI.Funding;
using EvtaRel.UI.Profile.Agreements;
using EvtaRel.UI.Profile.Edit;
using EvtaRel.UI.Profile.Offboarding;
using EvtaRel.UI.Profile.Onboarding;
using EvtaRel.UI.Training;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Profile;

public partial class UserProfile : ComponentBase, IDisposable
{
    /// <summary>
    /// Each integer passed to the builder is a sequence number that Blazor uses to match frames
    /// between renders. Each one must stay fixed for its position in this method, so adding a frame
    /// means giving it a new number rather than renumbering the others. Inside the loop over
    /// communication needs, the same numbers repeat on each pass, which Blazor accepts for loop
    /// bodies.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "centre dhost prof");
        // data-loading mirrors _loading as "1" or "0", so styles and automated checks can tell
        // whether the placeholder is showing without looking inside the element.
        __builder.AddAttribute(2, "data-loading", _loading ? "1" : "0");
        // _loading is tested first, so the placeholder wins even if _model still holds a profile
        // from an earlier load. The null-model branch is reached only once loading has finished
        // and no model is set.
        if (_loading)
        {
            __builder.OpenComponent<DsStateLoading>(3);
            __builder.AddComponentParameter(4, "Label", "Loading the profile");
            __builder.CloseComponent();
        }
        else if (_model == null)
        {
            // Without a model there is no display name, so this fallback band has only the back
            // button and the fixed heading "Profile". This lets the user leave a profile that
            // failed to open.
            __builder.OpenElement(5, "div");
            __builder.AddAttribute(6, "class", "prof-band");
            __builder.OpenElement(7, "button");
            __builder.AddAttribute(8, "class", "prof-back");
            __builder.AddAttribute(9, "type", "button");
            // The tooltip adds the Alt+← shortcut hint to BackLabel, while the aria-label keeps
            // just BackLabel, so screen readers don't announce the key combination.
            __builder.AddAttribute(10, "title", BackLabel + " (Alt+←)");
            __builder.AddAttribute(11, "aria-label", BackLabel);
            // The callback is created with this component as receiver, so Blazor re-renders the
            // profile after Back has run, as it does for every handler made through
            // EventCallback.Factory.
            __builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Back));
            __builder.OpenComponent<DsStrokeIcon>(13);
            __builder.AddComponentParameter(14, "Kind", "back");
            __builder.AddComponentParameter(15, "Size", "15px");
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(16, "\r\n            ");
            __builder.AddMarkupContent(17, "<span class=\"prof-name\">Profile</span>");
            __builder.CloseElement();
            __builder.AddMarkupContent(18, "\r\n        ");
            __builder.OpenElement(19, "div");
            __builder.AddAttribute(20, "class", "prof-body");
            // _refused separates a permission refusal, which gets a fixed plain sentence, from any
            // other failure, which shows the inline error with the text held in _failure.
            if (_refused)
            {
                __builder.AddMarkupContent(21, "<p class=\"prof-refused\" role=\"status\">You cannot open this person\'s record.</p>");
            }
            else
            {
                __builder.OpenComponent<DsStateInlineError>(22);
                __builder.AddComponentParameter(23, "Title", "Could not load this profile");
                __builder.AddComponentParameter(24, "Message", _failure);
                __builder.CloseComponent();
            }
            __builder.CloseElement();
        }
        else
        {
            // b holds the model's band once for this render. Lambdas created below that use b keep
            // this render's band, even if _model is replaced before they run.
            var b = _model.Band;
            // Three nested cascading values wrap the loaded profile. The display name is cascaded
            // under the name "GridExportScope", the person's Id as int? under "ExportSubjectId",
            // and _ctx by type with no name. Descendants receive each one by name and type or by
            // type alone.
            __builder.OpenComponent<CascadingValue<string>>(25);
            __builder.AddComponentParameter(26, "Name", "GridExportScope");
            __builder.AddComponentParameter(27, "Value", b.DisplayName);
            __builder.AddComponentParameter(28, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.OpenComponent<CascadingValue<int?>>(29);
                __builder2.AddComponentParameter(30, "Name", "ExportSubjectId");
                // The cast to int? matches the CascadingValue<int?> type argument. A receiver must
                // declare int? for the "ExportSubjectId" value to reach it.
                __builder2.AddComponentParameter(31, "Value", (int?)Id);
                __builder2.AddComponentParameter(32, "ChildContent", (RenderFragment)(__builder3 =>
                {
                    __builder3.OpenComponent<CascadingValue<ProfileContext>>(33);
                    __builder3.AddComponentParameter(34, "Value", _ctx);
                    // IsFixed true tells Blazor the value never changes, so it does not track
                    // subscribers. Descendants read _ctx once, and assigning a different
                    // ProfileContext to _ctx later would not reach components that already
                    // received it.
                    __builder3.AddComponentParameter(35, "IsFixed", true);
                    __builder3.AddComponentParameter(36, "ChildContent", (RenderFragment)(__builder4 =>
                    {
                        __builder4.OpenElement(37, "div");
                        __builder4.AddAttribute(38, "class", "prof-band");
                        __builder4.AddAttribute(39, "data-tour", "profile-band");
                        // The back button is left out when viewers see their own profile (_own)
                        // and when HeldClient is set. It shows only when both are false.
                        if (!_own && !HeldClient)
                        {
                            __builder4.OpenElement(40, "button");
                            __builder4.AddAttribute(41, "class", "prof-back");
                            __builder4.AddAttribute(42, "type", "button");
                            __builder4.AddAttribute(43, "title", BackLabel + " (Alt+←)");
                            __builder4.AddAttribute(44, "aria-label", BackLabel);
                            __builder4.AddAttribute(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Back));
                            __builder4.OpenComponent<DsStrokeIcon>(46);
                            __builder4.AddComponentParameter(47, "Kind", "back");
                            __builder4.AddComponentParameter(48, "Size", "15px");
                            __builder4.CloseComponent();
                            __builder4.CloseElement();
                        }
                        __builder4.OpenComponent<ProfileAvatar>(49);
                        __builder4.AddComponentParameter(50, "UserId", Id);
                        __builder4.AddComponentParameter(51, "Name", b.DisplayName);
                        __builder4.AddComponentParameter(52, "Size", 34);
                        // The avatar can be changed only when the viewer has edit access and the
                        // profile is not Restricted, so a restricted view never offers the change
                        // even to an editor.
                        __builder4.AddComponentParameter(53, "CanChange", _model.Access.CanEdit && !Restricted);
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(54, "\r\n\r\n                ");
                        __builder4.OpenElement(55, "div");
                        __builder4.AddAttribute(56, "class", "prof-id");
                        __builder4.OpenElement(57, "div");
                        __builder4.AddAttribute(58, "class", "prof-name-row");
                        __builder4.OpenElement(59, "span");
                        __builder4.AddAttribute(60, "class", "prof-name");
                        __builder4.AddContent(61, b.DisplayName);
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(62, "\r\n                        ");
                        __builder4.OpenElement(63, "span");
                        __builder4.AddAttribute(64, "class", "hbadge");
                        __builder4.AddAttribute(65, "data-kind", "status");
                        // data-s carries the band's StatusTone for styling, while the visible text
                        // comes from StatusLabel, so tone and wording can differ.
                        __builder4.AddAttribute(66, "data-s", b.StatusTone);
                        __builder4.AddContent(67, b.StatusLabel);
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(68, "\r\n                        ");
                        __builder4.OpenElement(69, "span");
                        __builder4.AddAttribute(70, "class", "hbadge prof-shed-980");
                        __builder4.AddContent(71, b.TypeBadge);
                        __builder4.CloseElement();
                        // The team badge is skipped for null or empty TeamBadge, so people without
                        // a team get no blank pill.
                        if (!string.IsNullOrEmpty(b.TeamBadge))
                        {
                            __builder4.OpenElement(72, "span");
                            __builder4.AddAttribute(73, "class", "hbadge prof-shed-980");
                            __builder4.AddContent(74, b.TeamBadge);
                            __builder4.CloseElement();
                        }
                        if (b.IsTestUser)
                        {
                            __builder4.AddMarkupContent(75, "<span class=\"hbadge\" data-kind=\"test\">Test record</span>");
                        }
                        __builder4.OpenComponent<DsRecordId>(76);
                        // Client is tested before staff, so a record flagged as both is labelled
                        // "Client". Only a record with neither flag gets "Person".
                        __builder4.AddComponentParameter(77, "Kind", _model.IsClient ? "Client" : _model.IsStaff ? "Staff member" : "Person");
                        __builder4.AddComponentParameter(78, "Id", Id);
                        __builder4.AddComponentParameter(79, "Label", b.DisplayName);
                        __builder4.CloseComponent();
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(80, "\r\n                    ");
                        __builder4.OpenElement(81, "span");
                        // When _action is set, its text replaces the meta line and the class
                        // changes from prof-shed-820 to prof-said. Otherwise the text is
                        // RestrictedMeta for restricted views and b.MetaLine for the rest. For
                        // example, _action null with Restricted true gives RestrictedMeta with
                        // class "prof-meta prof-shed-820".
                        __builder4.AddAttribute(82, "class", "prof-meta " + (_action == null ? "prof-shed-820" : "prof-said"));
                        __builder4.AddContent(83, _action ?? (Restricted ? RestrictedMeta : b.MetaLine));
                        __builder4.CloseElement();
                        // The contact line appears only when there is at least one phone or email
                        // value, so an empty span never takes up room in the band.
                        if (b.HasCall || b.HasEmail)
                        {
                            __builder4.OpenElement(84, "span");
                            __builder4.AddAttribute(85, "class", "prof-reach prof-shed-820");
                            // The "Via" prefix appears only when contact is rerouted and a via
                            // name exists. The relationship is added in brackets only when
                            // present. For example, ViaName "Sam" with ViaRelationship "brother"
                            // renders "Via Sam (brother):", and with no relationship it renders
                            // "Via Sam:".
                            if (b.IsRerouted && !string.IsNullOrEmpty(b.ViaName))
                            {
                                __builder4.OpenElement(86, "span");
                                __builder4.AddAttribute(87, "class", "prof-reach-via");
                                __builder4.AddContent(88, "Via ");
                                __builder4.AddContent(89, b.ViaName);
                                __builder4.AddContent(90, !string.IsNullOrEmpty(b.ViaRelationship) ? " (" + b.ViaRelationship + ")" : "");
                                __builder4.AddContent(91, ":");
                                __builder4.CloseElement();
                            }
                            if (b.HasCall)
                            {
                                __builder4.OpenElement(92, "span");
                                __builder4.AddContent(93, b.CallValue);
                                __builder4.CloseElement();
                            }
                            // The middle dot appears only when both phone and email are shown, so
                            // a single value has no stray separator. aria-hidden keeps screen
                            // readers from reading the dot.
                            if (b.HasCall && b.HasEmail)
                            {
                                __builder4.AddMarkupContent(94, "<span aria-hidden=\"true\">·</span>");
                            }
                            if (b.HasEmail)
                            {
                                __builder4.OpenElement(95, "span");
                                __builder4.AddContent(96, b.EmailValue);
                                __builder4.CloseElement();
                            }
                            __builder4.CloseElement();
                        }
                        // Each communication need becomes its own span in one wrapper div. The
                        // wrapper is rendered only when HasCommNeeds is true, not by checking that
                        // CommNeeds has items.
                        if (b.HasCommNeeds)
                        {
                            __builder4.OpenElement(97, "div");
                            __builder4.AddAttribute(98, "class", "prof-needs");
                            foreach (var need in b.CommNeeds)
                            {
                                __builder4.OpenElement(99, "span");
                                __builder4.AddAttribute(100, "class", "prof-need");
                                __builder4.AddContent(101, need);
                                __builder4.CloseElement();
                            }
                            __builder4.CloseElement();
                        }
                        __builder4.CloseElement();
                        __builder4.AddMarkupContent(102, "\r\n\r\n                ");
                        __builder4.OpenElement(103, "div");
                        __builder4.AddAttribute(104, "class", "prof-acts");
                        // The quick contact buttons show when there is no primary action, and
                        // always in a restricted view. So a restricted profile with a primary
                        // action still shows call, email and maps.
                        if (!HasPrimary || Restricted)
                        {
                            if (b.HasCall)
                            {
                                __builder4.OpenElement(105, "button");
                                __builder4.AddAttribute(106, "class", "prof-act");
                                __builder4.AddAttribute(107, "data-drop", "880");
                                __builder4.AddAttribute(108, "type", "button");
                                __builder4.AddAttribute(109, "title", b.CallValue);
                                __builder4.AddAttribute(110, "aria-label", b.CallLabel);
                                // The handler captures b, so a click dials the CallValue from the
                                // band used for this render. The title attribute shows the same
                                // number, and the aria-label uses CallLabel.
                                __builder4.AddAttribute(111, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CallAsync(b.CallValue)));
                                __builder4.OpenComponent<DsStrokeIcon>(112);
                                __builder4.AddComponentParameter(113, "Kind", "call");
                                __builder4.AddComponentParameter(114, "Size", "14px");
                                __builder4.CloseComponent();
                                __builder4.OpenElement(115, "span");
                                __builder4.AddAttribute(116, "class", "prof-act-l");
                                __builder4.AddContent(117, b.CallLabel);
                                __builder4.CloseElement();
                                __builder4.CloseElement();
                            }
                            if (b.HasEmail)
                            {
                                __builder4.OpenElement(118, "button");
                                __builder4.AddAttribute(119, "class", "prof-act");
                                __builder4.AddAttribute(120, "data-drop", "980");
                                __builder4.AddAttribute(121, "type", "button");
                                __builder4.AddAttribute(122, "title", b.EmailValue);
                                __builder4.AddAttribute(123, "aria-label", b.EmailLabel);
                                // As with calling, the email handler sends the EmailValue from the
                                // band of this render. The tooltip shows the address itself, and
                                // the aria-label carries EmailLabel.
                                __builder4.AddAttribute(124, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EmailAsync(b.EmailValue)));
                                __builder4.OpenComponent<DsStrokeIcon>(125);
                                __builder4.AddComponentParameter(126, "Kind", "email");
                                __builder4.AddComponentParameter(127, "Size", "14px");
                                __builder4.CloseComponent();
                                __builder4.OpenElement(128, "span");
                                __builder4.AddAttribute(129, "class", "prof-act-l");
                                __builder4.AddContent(130, b.EmailLabel);
                                __builder4.CloseElement();
                                __builder4.CloseElement();
                            }
                            // The maps button depends on _model.HasMaps, not on the band. Its
                            // handler reads _model when clicked, not from the captured band. If
                            // _model is replaced before the click, the address comes from the
                            // newer model.
                            if (_model.HasMaps)
                            {
                                __builder4.OpenElement(131, "button");
                                __builder4.AddAttribute(132, "class", "prof-act");
                                __builder4.AddAttribute(133, "data-drop", "1100");
                                __builder4.AddAttribute(134, "type", "button");
                                __builder4.AddAttribute(135, "title", _model.Information.MapsValue);
                                __builder4.AddAttribute(136, "aria-label", "Open address in maps");
                                __builder4.AddAttribute(137, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenMapsAsync(_model.Information.MapsValue)));
                                __builder4.OpenComponent<DsStrokeIcon>(138);
                                __builder4.AddComponentParameter(139, "Kind", "pin");
                                __builder4.AddComponentParameter(140, "Size", "14px");
                                __builder4.CloseComponent();
                                __builder4.AddMarkupContent(141, "<span class=\"prof-act-l\">Maps</span>");
                                __builder4.CloseElement();
                            }
                        }
                        // The export menu is offered only outside restricted views. The ProfilePdf
                        // value is passed straight through to the menu.
                        if (!Restricted)
                        {
                            __builder4.OpenComponent<DsExportMenu>(142);
                            __builder4.AddComponentParameter(143, "Pdf", ProfilePdf);
                            __builder4.CloseComponent();
                        }
                        // The request-access button is rendered for every loaded profile,
                        // restricted or not, so a viewer can always ask for more sections or see a
                        // pending request.
                        __builder4.OpenComponent<RequestAccessButton>(144);
                        __builder4.AddComponentParameter(145, "Sections", RequestableSections);
                        __builder4.AddComponentParameter(146, "Deciders", AccessDeciders);
                        __builder4.AddComponentParameter(147, "Length", AccessLength);
                        // Comparing with == true turns a null RecordAccess into false for
                        // EveryDecider. NoDeciders is passed on as it is, so the button can
                        // receive null.
                        __builder4.AddComponentParameter(148, "EveryDecider", _model?.RecordAccess?.EveryDecider == true);
                        __builder4.AddComponentParameter(149, "NoDeciders", _model?.RecordAccess?.NoDeciders);
                        __builder4.AddComponentParameter(150, "Pending", PendingAccessRequest);
                        __builder4.AddComponentParameter(151, "PersonName", b.DisplayName);
                        __builder4.AddComponentParameter(152, "PersonFirst", PersonFirst);
                        // OnSend, OnWithdraw and OnGiveBack are plain Func delegates, not
                        // EventCallbacks. The button awaits them and gets back a string, and this
                        // component is not re-rendered just because one of them ran.
                        __builder4.AddComponentParameter(153, "OnSend", new Func<RequestAccessButton.Draft, Task<string>>(SendAccessRequestAsync));
                        __builder4.AddComponentParameter(154, "OnWithdraw", new Func<Task<string>>(WithdrawAccessRequestAsync));
                        __builder4.AddComponentParameter(155, "OpenApproval", OpenAccessApproval);
                        __builder4.AddComponentParameter(156, "OnGiveBack", new Func<Task<string>>(GiveBackAccessAsync));
                        // The captured instance goes into _requestAccess. Blazor sets it only
                        // after this render is applied, which is why the notes tab's request
                        // handler reaches it with a null-conditional call.
                        __builder4.AddComponentReferenceCapture(157, value => _requestAccess = (RequestAccessButton)value);
                        __builder4.CloseComponent();
                        // The lifecycle action needs a non-restricted view and
                        // ShowLifecycleAction. LifecycleIsWayBack picks a normal control button;
                        // any other case gets the red danger button.
                        if (!Restricted && _model.ShowLifecycleAction)
                        {
                            if (b.LifecycleIsWayBack)
                            {
                                __builder4.OpenComponent<DsButtonControl>(158);
                                __builder4.AddComponentParameter(159, "Size", "band");
                                __builder4.AddComponentParameter(160, "Label", b.LifecycleActionLabel);
                                // The tooltip depends on LifecycleScope. The exact value "rehire"
                                // gives the rehire wording, and any other scope gives the
                                // withdraw-termination wording. For example, a scope of "Rehire"
                                // in a different case would get the withdraw text.
                                __builder4.AddComponentParameter(161, "Title", b.LifecycleScope == "rehire"
                                    ? "Rehire " + b.DisplayName + " as a new engagement on this record"
                                    : "Withdraw the termination request for " + b.DisplayName);
                                __builder4.AddComponentParameter(162, "OnClick", EventCallback.Factory.Create(this, Lifecycle));
                                __builder4.CloseComponent();
                            }
                            else
                            {
                                __builder4.OpenElement(163, "button");
                                __builder4.AddAttribute(164, "class", "prof-danger");
                                __builder4.AddAttribute(165, "type", "button");
                                __builder4.AddAttribute(166, "aria-label", b.LifecycleActionLabel);
                                // Only client records get an explanatory tooltip. For others the
                                // value is null, and Blazor leaves out an attribute whose value is
                                // null, so no empty title is written.
                                __builder4.AddAttribute(167, "title", _model.IsClient ? "Every service line has ended or is ending. Ends them as a client." : null);
                                __builder4.AddAttribute(168, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Lifecycle));
                                __builder4.AddContent(169, b.LifecycleActionLabel);
                                __builder4.CloseElement();
                            }
                        }
                        // _secondaryLabel is read through Length, so it must be non-null whenever
                        // a model is loaded. An empty string hides the button.
                        if (_secondaryLabel.Length > 0)
                        {
                            __builder4.OpenComponent<DsButtonOutlinePrimary>(170);
                            __builder4.AddComponentParameter(171, "Size", "band");
                            __builder4.AddComponentParameter(172, "Label", _secondaryLabel);
                            // The title is chosen by comparing the label with JournalLabel. Any
                            // other non-empty label gets the funding-movement wording that uses
                            // the person's display name.
                            __builder4.AddComponentParameter(173, "Title", _secondaryLabel == JournalLabel
                                ? "Write a journal entry on one of their goals."
                                : "Move money on " + b.DisplayName + "'s funding");
                            __builder4.AddComponentParameter(174, "OnClick", EventCallback.Factory.Create(this, Secondary));
                            __builder4.AddComponentParameter(175, "data-band", _secondaryLabel);
                            __builder4.CloseComponent();
                        }
                        // The primary button takes its label and title from _primaryLabel and
                        // PrimaryTitle. data-band repeats the label so each band button can be
                        // told apart by its text.
                        if (HasPrimary)
                        {
                            __builder4.OpenComponent<DsButtonPrimary>(176);
                            __builder4.AddComponentParameter(177, "Size", "band");
                            __builder4.AddComponentParameter(178, "Label", _primaryLabel);
                            __builder4.AddComponentParameter(179, "Title", PrimaryTitle);
                            __builder4.AddComponentParameter(180, "OnClick", EventCallback.Factory.Create(this, Primary));
                            __builder4.AddComponentParameter(181, "data-tour", "profile-band-primary");
                            __builder4.AddComponentParameter(182, "data-band", _primaryLabel);
                            __builder4.CloseComponent();
                        }
                        __builder4.CloseElement();
                        __builder4.CloseElement();

                        // _basis is copied to a local, so the null check and the BasisLine call
                        // below use the same value during this render.
                        var basis = _basis;
                        // The basis strip shows only when a basis exists and
                        // RecordAccessRules.OpenedByReason accepts the current AccessState.
                        if (basis != null && RecordAccessRules.OpenedByReason(AccessState))
                        {
                            __builder4.OpenElement(183, "div");
                            __builder4.AddAttribute(184, "class", "prof-basis");
                            // data-t is the enum name in lower case. For example,
                            // RecordAccessState.Ending becomes "ending", so styles can match
                            // states by name.
                            __builder4.AddAttribute(185, "data-t", AccessState.ToString().ToLowerInvariant());
                            __builder4.OpenElement(186, "span");
                            __builder4.AddAttribute(187, "class", "prof-basis-l");
                            __builder4.OpenComponent<DsStrokeIcon>(188);
                            __builder4.AddComponentParameter(189, "Kind", "clock");
                            __builder4.AddComponentParameter(190, "Size", "13px");
                            __builder4.CloseComponent();
                            // BasisLine gets NzClock.Now at render time, so the text only moves
                            // forward when the component renders again.
                            __builder4.AddContent(191, RecordAccessRules.BasisLine(AccessState, basis, NzClock.Now));
                            __builder4.CloseElement();
                            // The "5 minutes left" badge is fixed text tied to the Ending state,
                            // not worked out from the basis times.
                            if (AccessState == RecordAccessState.Ending)
                            {
                                __builder4.OpenElement(192, "span");
                                __builder4.AddAttribute(193, "class", "hbadge prof-basis-warn");
                                __builder4.AddContent(194, "5 minutes left");
                                __builder4.CloseElement();
                            }
                            // Both Ending and Lapsed offer "Give another reason". A click calls
                            // AskReason with ReasonPrompt.Open, and the ReasonOverlay further down
                            // shows that prompt.
                            if (AccessState is RecordAccessState.Ending or RecordAccessState.Lapsed)
                            {
                                __builder4.OpenElement(195, "button");
                                __builder4.AddAttribute(196, "class", "ds-btn-text prof-basis-renew");
                                __builder4.AddAttribute(197, "type", "button");
                                __builder4.AddAttribute(198, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AskReason(ReasonPrompt.Open)));
                                __builder4.AddContent(199, "Give another reason");
                                __builder4.CloseElement();
                            }
                            __builder4.CloseElement();
                        }
                        // The horizontal tab strip is left out when StripOnRail or HeldClient is
                        // set. Its ValueChanged callback goes to SetTab, which sets the tab this
                        // body shows.
                        if (!StripOnRail && !HeldClient)
                        {
                            __builder4.OpenElement(200, "div");
                            __builder4.AddAttribute(201, "class", "centre-strip");
                            __builder4.OpenComponent<DsTabBar>(202);
                            __builder4.AddComponentParameter(203, "Label", b.DisplayName + " sections");
                            __builder4.AddComponentParameter(204, "Tabs", StripTabs);
                            __builder4.AddComponentParameter(205, "Value", _tab);
                            __builder4.AddComponentParameter(206, "ValueChanged", EventCallback.Factory.Create<string>(this, SetTab));
                            __builder4.AddComponentParameter(207, "Tour", "profile-tabs");
                            __builder4.CloseComponent();
                            __builder4.CloseElement();
                        }
                        __builder4.OpenElement(208, "div");
                        __builder4.AddAttribute(209, "class", "prof-body");
                        __builder4.OpenElement(210, "div");
                        __builder4.AddAttribute(211, "class", "prof-col");
                        // The is-pattern with or binds before &&, so this reads as: not
                        // restricted, the tab not locked, and _tab one of the listed keys. For
                        // example, "notes" unlocked in a normal view gives "1", while "plan" gives
                        // null and the attribute is left out.
                        var fills = !Restricted && !_model.IsTabLocked(_tab)
                            && _tab is "services" or "journals" or "funding" or "history" or "dashboard" or "documents"
                                or "notes" or "forms" or "taxis" or "roster" or "supervisions";
                        __builder4.AddAttribute(212, "data-fill", fills ? "1" : null);
                        // A restricted view always shows read-only alerts for the information tab
                        // and the lock panel, whatever _tab is. Its OnOpen goes to
                        // ConfirmReasonAsync, while a reason-locked section below uses
                        // GiveReasonAsync.
                        if (Restricted)
                        {
                            __builder4.OpenComponent<ProfileAlerts>(213);
                            __builder4.AddComponentParameter(214, "Band", b);
                            __builder4.AddComponentParameter(215, "Compact", false);
                            __builder4.AddComponentParameter(216, "Tab", "information");
                            __builder4.AddComponentParameter(217, "ReadOnly", true);
                            __builder4.CloseComponent();
                            __builder4.AddMarkupContent(218, "\r\n                        ");
                            __builder4.OpenComponent<RestrictedLockPanel>(219);
                            __builder4.AddComponentParameter(220, "PersonFirst", PersonFirst);
                            __builder4.AddComponentParameter(221, "TabLabel", TabLabel(_tab));
                            __builder4.AddComponentParameter(222, "SupervisorName", _model.User.SupervisorName);
                            __builder4.AddComponentParameter(223, "SupervisorPhone", _supervisorPhone);
                            __builder4.AddComponentParameter(224, "ViewingAs", ViewingAs);
                            __builder4.AddComponentParameter(225, "Window", ReasonWindow.From(_model.RecordAccess));
                            __builder4.AddComponentParameter(226, "OnOpen", EventCallback.Factory.Create<AccessBasis>(this, ConfirmReasonAsync));
                            __builder4.CloseComponent();
                        }
                        else
                        {
                            // LockedSectionOf maps the tab to the key of the section that locks
                            // it, or to null. A reason lock is checked before request-based locks,
                            // so a section locked both ways shows the reason panel.
                            var locking = _model.LockedSectionOf(_tab);
                            if (locking != null && _model.Access.ReasonLocked.Contains(locking))
                            {
                                __builder4.OpenComponent<ProfileAlerts>(227);
                                __builder4.AddComponentParameter(228, "Band", b);
                                __builder4.AddComponentParameter(229, "Compact", true);
                                __builder4.AddComponentParameter(230, "Tab", _tab);
                                __builder4.CloseComponent();
                                __builder4.AddMarkupContent(231, "\r\n                        ");
                                __builder4.OpenComponent<RestrictedLockPanel>(232);
                                __builder4.AddComponentParameter(233, "PersonFirst", PersonFirst);
                                __builder4.AddComponentParameter(234, "TabLabel", TabLabel(_tab));
                                // OwnPeopleOf receives the locking section key, so the panel can
                                // vary by which section is locked. The restricted panel above has
                                // no such parameter.
                                __builder4.AddComponentParameter(235, "OwnPeople", OwnPeopleOf(locking));
                                __builder4.AddComponentParameter(236, "SupervisorName", _model.User.SupervisorName);
                                __builder4.AddComponentParameter(237, "SupervisorPhone", _supervisorPhone);
                                __builder4.AddComponentParameter(238, "ViewingAs", ViewingAs);
                                __builder4.AddComponentParameter(239, "Window", ReasonWindow.From(_model.RecordAccess));
                                __builder4.AddComponentParameter(240, "OnOpen", EventCallback.Factory.Create<AccessBasis>(this, GiveReasonAsync));
                                __builder4.CloseComponent();
                            }
                            else if (locking != null && LockRequests is { } requests)
                            {
                                __builder4.OpenComponent<ProfileAlerts>(241);
                                __builder4.AddComponentParameter(242, "Band", b);
                                __builder4.AddComponentParameter(243, "Compact", true);
                                __builder4.AddComponentParameter(244, "Tab", _tab);
                                __builder4.CloseComponent();
                                __builder4.AddMarkupContent(245, "\r\n                        ");
                                __builder4.OpenComponent<SectionLock>(246);
                                __builder4.AddComponentParameter(247, "SectionKey", locking);
                                __builder4.AddComponentParameter(248, "Label", TabLabel(_tab));
                                __builder4.AddComponentParameter(249, "PersonFirst", PersonFirst);
                                __builder4.AddComponentParameter(250, "Requests", requests);
                                __builder4.AddComponentParameter(251, "ViewingAs", ViewingAs);
                                // SectionLock gets the same send and withdraw delegates as the
                                // band's request button, so a request from either place goes
                                // through the same methods.
                                __builder4.AddComponentParameter(252, "OnSend", new Func<RequestAccessButton.Draft, Task<string>>(SendAccessRequestAsync));
                                __builder4.AddComponentParameter(253, "OnWithdraw", new Func<Task<string>>(WithdrawAccessRequestAsync));
                                __builder4.CloseComponent();
                            }
                            else
                            {
                                // Outside locks, every tab body sits below compact alerts for the
                                // current tab, so alerts show whichever branch follows.
                                __builder4.OpenComponent<ProfileAlerts>(254);
                                __builder4.AddComponentParameter(255, "Band", b);
                                __builder4.AddComponentParameter(256, "Compact", true);
                                __builder4.AddComponentParameter(257, "Tab", _tab);
                                __builder4.CloseComponent();
                                // The dashboard renders only when _model.Dashboard is non-null. If
                                // it is null, the "dashboard" key falls to the error card further
                                // down instead of an empty tab.
                                if (_tab == "dashboard" && _model.Dashboard is { } dashboard)
                                {
                                    __builder4.OpenComponent<ProfileDashboardTab>(258);
                                    __builder4.AddComponentParameter(259, "Data", dashboard);
                                    __builder4.AddComponentParameter(260, "User", _model.User);
                                    __builder4.AddComponentParameter(261, "Access", _model.Access);
                                    __builder4.AddComponentParameter(262, "Tabs", _model.Tabs);
                                    __builder4.AddComponentParameter(263, "Services", _model.Services);
                                    __builder4.AddComponentParameter(264, "OnRequest", _model.OnRequestSections);
                                    __builder4.AddComponentParameter(265, "Absent", _model.HeldBackSections);
                                    __builder4.AddComponentParameter(266, "ForTheClient", _own);
                                    __builder4.AddComponentParameter(267, "Plan", _model.Plan);
                                    // A draft is handed over only when the plan exists and has
                                    // HasNoAssessment true. Otherwise Draft is null.
                                    __builder4.AddComponentParameter(268, "Draft", _model.Plan is { HasNoAssessment: true } draftPlan ? draftPlan.Draft : null);
                                    __builder4.AddComponentParameter(269, "OnTab", EventCallback.Factory.Create<string>(this, SetTab));
                                    __builder4.AddComponentParameter(270, "OnPlan", EventCallback.Factory.Create<int?>(this, OpenPlan));
                                    __builder4.AddComponentParameter(271, "OnAddNote", EventCallback.Factory.Create(this, AddNoteFromDashboard));
                                    __builder4.AddComponentParameter(272, "OnAddClaim", EventCallback.Factory.Create<int>(this, AddClaimFromDashboardAsync));
                                    __builder4.AddComponentParameter(273, "OnOpenTeams", EventCallback.Factory.Create(this, OpenTeams));
                                    __builder4.AddComponentParameter(274, "OnAgreement", EventCallback.Factory.Create<AgreementOpen>(this, StartAgreement));
                                    // The braces make this an action that discards any result from
                                    // AskForSection, so it fits the EventCallback<string> shape.
                                    __builder4.AddComponentParameter(275, "OnAsk", EventCallback.Factory.Create<string>(this, section => { AskForSection(section); }));
                                    __builder4.AddComponentParameter(276, "OpenFeed", FeedQuery);
                                    __builder4.AddComponentParameter(277, "SelectedEntry", EntryQuery);
                                    __builder4.CloseComponent();
                                }
                                else if (_tab == "plan" && _model.Plan is { } plan)
                                {
                                    __builder4.OpenComponent<EvtaRel.UI.Profile.Plan.ProfilePlanTab>(278);
                                    __builder4.AddComponentParameter(279, "Plan", plan);
                                    // IsOwn compares the viewer's user id with the profile Id, so
                                    // it is true only when people view their own plan.
                                    __builder4.AddComponentParameter(280, "IsOwn", _model.Access.ViewerUserId == Id);
                                    __builder4.AddComponentParameter(281, "CanChange", _model.Access.WritesAssessments && !Restricted);
                                    __builder4.AddComponentParameter(282, "CanStart", _model.Access.StartsAssessments && !Restricted);
                                    __builder4.AddComponentParameter(283, "ReadsRoutines", _model.Access.ReadsRoutineRecord);
                                    __builder4.AddComponentParameter(284, "ScopeDomainId", _planDomain);
                                    __builder4.AddComponentParameter(285, "OnNote", EventCallback.Factory.Create<string>(this, NoteAction));
                                    __builder4.AddComponentParameter(286, "OnAgreement", EventCallback.Factory.Create<AgreementOpen>(this, StartAgreement));
                                    __builder4.AddComponentParameter(287, "ShowAgreement", !_model.IsTabLocked("services"));
                                    // OnShown is a plain Action that only stores the shown review
                                    // id in _planReviewId. Because it is not an EventCallback, it
                                    // causes no re-render of this component.
                                    __builder4.AddComponentParameter(288, "OnShown", new Action<int>(id => _planReviewId = id));
                                    __builder4.AddComponentParameter(289, "OnChanged", EventCallback.Factory.Create(this, ReloadPlanAsync));
                                    __builder4.CloseComponent();
                                }
                                else if (_tab is "dashboard" or "plan")
                                {
                                    __builder4.OpenElement(290, "section");
                                    __builder4.AddAttribute(291, "class", "pcard");
                                    __builder4.OpenComponent<DsCardHead>(292);
                                    __builder4.AddComponentParameter(293, "Title", TabLabel(_tab));
                                    __builder4.AddComponentParameter(294, "Level", 0);
                                    __builder4.CloseComponent();
                                    __builder4.AddMarkupContent(295, "\r\n                            ");
                                    __builder4.OpenComponent<DsStateInlineError>(296);
                                    __builder4.AddComponentParameter(297, "Title", "Could not load the " + TabLabel(_tab).ToLowerInvariant());
                                    __builder4.AddComponentParameter(298, "Message", _model.PlanFailure ?? "This person has no plan record.");
                                    __builder4.CloseComponent();
                                    __builder4.CloseElement();
                                }
                                else if (_tab == "information")
                                {
                                    __builder4.OpenComponent<ProfileInformationTab>(299);
                                    __builder4.AddComponentParameter(300, "Info", _model.Information);
                                    __builder4.AddComponentParameter(301, "IsStaff", _model.IsStaff);
                                    __builder4.AddComponentParameter(302, "Band", b);
                                    __builder4.AddComponentParameter(303, "UserId", Id);
                                    __builder4.AddComponentParameter(304, "ConsentsRevision", _consentsRevision);
                                    __builder4.CloseComponent();
                                }
                                else if (_tab == "roster" && _model.Access.RosterAccess)
                                {
                                    __builder4.OpenComponent<ProfileRoster>(305);
                                    __builder4.AddComponentParameter(306, "PersonId", Id);
                                    __builder4.AddComponentParameter(307, "IsClient", _model.IsClient);
                                    __builder4.AddComponentParameter(308, "InitialDate", RosterDate);
                                    __builder4.AddComponentParameter(309, "InitialGap", GapQuery);
                                    __builder4.AddComponentParameter(310, "OnBooks", EventCallback.Factory.Create<bool>(this, RosterBooks));
                                    __builder4.AddComponentReferenceCapture(311, value => _roster = (ProfileRoster)value);
                                    __builder4.CloseComponent();
                                }
                                else if (_tab == "health" && _model.Access.HealthAccess && _model.Health is { } health)
                                {
                                    __builder4.OpenComponent<ProfileHealthTab>(312);
                                    __builder4.AddComponentParameter(313, "Health", health);
                                    __builder4.CloseComponent();
                                }
                                else if (_tab == "medications" && _model.Access.MedicationsAccess)
                                {
                                    __builder4.OpenComponent<ProfileMedicationsTab>(314);
                                    __builder4.AddComponentParameter(315, "ClientId", Id);
                                    __builder4.AddComponentParameter(316, "Pane", PaneQuery);
                                    __builder4.CloseComponent();
                                }
                                else if (_tab == "hr" && _model.HumanResources is { } hr)
                                {
                                    __builder4.OpenComponent<ProfileHumanResourcesTab>(317);
                                    __builder4.AddComponentParameter(318, "Hr", hr);
                                    __builder4.AddComponentParameter(319, "UserId", _model.User.Id);
                                    // The payroll form flag needs BankAccess and also that the
                                    // "bank" section is not locked, so a locked bank section hides
                                    // it even from viewers with bank access.
                                    __builder4.AddComponentParameter(320, "ReadsPayrollForm", _model.Access.BankAccess && !_model.Access.IsLocked("bank"));
                                    __builder4.CloseComponent();
                                }
                                else if (_tab == "training")
                                {
                                    __builder4.OpenComponent<ProfileTrainingTab>(321);
                                    __builder4.AddComponentParameter(322, "UserId", _model.User.Id);
                                    __builder4.AddComponentParameter(323, "FullName", _model.Band.DisplayName);
                                    __builder4.CloseComponent();
                                }
                                else if (_tab == "leave" && _model.Access.ShowsLeaveTab(_model.User.UserType, Id))
                                {
                                    __builder4.OpenComponent<ProfileLeaveBalancesCard>(324);
                                    __builder4.AddComponentParameter(325, "UserId", Id);
                                    __builder4.AddComponentParameter(326, "Own", _model.Access.ShowsOwnLeaveBalances(_model.User.UserType, Id));
                                    __builder4.CloseComponent();
                                }
                                else if (_tab == "payroll" && _model.Payroll is { } payroll)
                                {
                                    __builder4.OpenComponent<ProfilePayrollTab>(327);
                                    __builder4.AddComponentParameter(328, "Payroll", payroll);
                                    __builder4.AddComponentParameter(329, "UserId", _model.User.Id);
                                    __builder4.CloseComponent();
                                }
                                else if (_tab == "forms")
                                {
                                    __builder4.OpenComponent<ProfileFormsTab>(330);
                                    __builder4.AddComponentParameter(331, "PersonId", Id);
                                    __builder4.AddComponentParameter(332, "PersonFirst", PersonFirst);
                                    __builder4.AddComponentParameter(333, "IsStaff", _model.IsStaff);
                                    __builder4.CloseComponent();
                                }
                                else if (_tab == "journals" && _model.IsStaff && _model.Access.JournalsAccess)
                                {
                                    __builder4.OpenComponent<ProfileJournalsTab>(334);
                                    __builder4.AddComponentParameter(335, "AuthorId", Id);
                                    __builder4.AddComponentParameter(336, "PersonFirst", PersonFirst);
                                    __builder4.AddComponentParameter(337, "CanReview", _model.Access.ReviewsJournals);
                                    __builder4.CloseComponent();
                                }
                                else if (_tab == "supervisions" && _model.IsStaff && _model.Access.SupervisionsAccess)
                                {
                                    __builder4.OpenComponent<ProfileSupervisionsTab>(338);
                                    __builder4.AddComponentParameter(339, "PersonId", Id);
                                    __builder4.AddComponentParameter(340, "PersonFirst", PersonFirst);
                                    __builder4.CloseComponent();
                                }
                                else if (_tab == "history")
                                {
                                    __builder4.OpenComponent<ProfileHistoryTab>(341);
                                    __builder4.AddComponentParameter(342, "UserId", Id);
                                    __builder4.CloseComponent();
                                }
                                else if (_tab == "notes")
                                {
                                    // The pending request is read once. PendingSince is the
                                    // request's SentOn converted with NzClock.ToNz, but only when
                                    // that request includes the notes section. Otherwise it is
                                    // null.
                                    var pending = _model.RecordAccess?.Pending;
                                    __builder4.OpenComponent<ProfileNotesTab>(343);
                                    __builder4.AddComponentParameter(344, "UserId", Id);
                                    __builder4.AddComponentParameter(345, "IsClient", _model.IsClient);
                                    __builder4.AddComponentParameter(346, "PersonName", b.DisplayName);
                                    __builder4.AddComponentParameter(347, "PersonFirst", PersonFirst);
                                    __builder4.AddComponentParameter(348, "Revision", _notesRevision);
                                    __builder4.AddComponentParameter(349, "LeaderName", _model.User.SupervisorName);
                                    // CanRequest is true when any requestable section has the key
                                    // NotesSectionKey. It uses Any, so duplicate keys make no
                                    // difference.
                                    __builder4.AddComponentParameter(350, "CanRequest", RequestableSections.Any(r => r.Key == NotesSectionKey));
                                    __builder4.AddComponentParameter(351, "PendingSince", pending != null && pending.SectionKeys.Contains(NotesSectionKey)
                                        ? NzClock.ToNz(pending.SentOn)
                                        : (DateTime?)null);
                                    __builder4.AddComponentParameter(352, "Approval", NotesApproval);
                                    // The null-conditional call covers renders before
                                    // _requestAccess has been captured. A click then does nothing
                                    // rather than throwing.
                                    __builder4.AddComponentParameter(353, "OnRequest", EventCallback.Factory.Create(this, () => { _requestAccess?.OpenFor(NotesSectionKey); }));
                                    __builder4.AddComponentParameter(354, "ReadsJournals", ReadsClientJournal);
                                    __builder4.AddComponentParameter(355, "Feed", _notesFeed);
                                    __builder4.AddComponentParameter(356, "FeedChanged", EventCallback.Factory.Create<string>(this, PickNotesFeed));
                                    __builder4.AddComponentParameter(357, "OnJournalRefused", EventCallback.Factory.Create(this, JournalRefused));
                                    __builder4.AddComponentParameter(358, "ViewerUserId", _model.Access.ViewerUserId);
                                    __builder4.AddComponentParameter(359, "WritesJournals", _model.Access.WritesJournals);
                                    __builder4.CloseComponent();
                                }
                                else if (_tab == "documents" && _model.Access.DocumentsAccess)
                                {
                                    __builder4.OpenComponent<ProfileDocumentsTab>(360);
                                    __builder4.AddComponentParameter(361, "UserId", Id);
                                    __builder4.AddComponentParameter(362, "IsStaff", _model.IsStaff);
                                    __builder4.AddComponentParameter(363, "Revision", _documentsRevision);
                                    __builder4.AddComponentParameter(364, "CanAdd", _model.Access.CanAddDocuments);
                                    __builder4.AddComponentParameter(365, "CanRemove", _model.Access.CanRemoveDocuments);
                                    __builder4.CloseComponent();
                                }
                                else if (_tab == "services" && _model.Services is { } services)
                                {
                                    __builder4.OpenComponent<ProfileServicesTab>(366);
                                    __builder4.AddComponentParameter(367, "Services", services);
                                    __builder4.AddComponentParameter(368, "ClientName", _model.Band.DisplayName);
                                    __builder4.AddComponentParameter(369, "ClientNhi", _model.User.ServiceClientDetails?.NHINumber);
                                    // A line chosen in this session (_linePick) takes priority
                                    // over the line taken from the query, so a later pick is not
                                    // overridden by the address.
                                    __builder4.AddComponentParameter(370, "InitialLineId", _linePick ?? LineQuery);
                                    __builder4.AddComponentParameter(371, "InitialAgreement", _agreementPick);
                                    // Only UserStatus.Terminated counts as terminated here. Other
                                    // ended states pass false.
                                    __builder4.AddComponentParameter(372, "ClientIsTerminated", _model.User.Status == UserStatus.Terminated);
                                    __builder4.CloseComponent();
                                }
                                else if (_tab == "offboarding")
                                {
                                    __builder4.OpenComponent<ProfileOffboardingTab>(373);
                                    __builder4.AddComponentParameter(374, "UserId", Id);
                                    __builder4.AddComponentParameter(375, "PersonFirst", PersonFirst);
                                    __builder4.AddComponentParameter(376, "PersonName", b.DisplayName);
                                    __builder4.CloseComponent();
                                }
                                else if (_tab == "onboarding" && _model.Access.OnboardingAccess)
                                {
                                    __builder4.OpenComponent<ProfileOnboardingTab>(377);
                                    __builder4.AddComponentParameter(378, "ClientId", Id);
                                    __builder4.AddComponentParameter(379, "CanManage", _model.Access.CanManageOnboarding && !Restricted);
                                    __builder4.CloseComponent();
                                }
                                else if (_tab == "logins" && _model.Access.LoginsAccess)
                                {
                                    __builder4.OpenComponent<ProfileLoginsTab>(380);
                                    __builder4.AddComponentParameter(381, "ClientId", Id);
                                    __builder4.AddComponentParameter(382, "PersonFirst", PersonFirst);
                                    __builder4.CloseComponent();
                                }
                                else if (_tab == "taxis" && _model.Access.TaxisAccess)
                                {
                                    __builder4.OpenComponent<ProfileTaxisTab>(383);
                                    __builder4.AddComponentParameter(384, "ClientId", Id);
                                    __builder4.AddComponentParameter(385, "PersonFirst", PersonFirst);
                                    __builder4.AddComponentParameter(386, "Revision", _taxisRevision);
                                    __builder4.AddComponentParameter(387, "CanChangeBookings", _model.Access.CanChangeTaxiBookings);
                                    __builder4.AddComponentParameter(388, "CanChangeAccounts", _model.Access.CanChangeTaxiAccounts);
                                    __builder4.AddComponentParameter(389, "BookingsOnly", _model.Access.TaxisBookingsOnly);
                                    __builder4.CloseComponent();
                                }
                                else if (_tab == "funding" && _model.Services is { } fundingServices)
                                {
                                    __builder4.OpenComponent<ProfileFundingTab>(390);
                                    __builder4.AddComponentParameter(391, "Services", fundingServices);
                                    __builder4.AddComponentParameter(392, "SavedPaymentId", _savedPaymentId);
                                    __builder4.AddComponentParameter(393, "SavedToken", _savedToken);
                                    __builder4.AddComponentParameter(394, "OpenScope", OpenQuery);
                                    __builder4.CloseComponent();
                                }
                                else
                                {
                                    __builder4.OpenElement(395, "section");
                                    __builder4.AddAttribute(396, "class", "pcard");
                                    __builder4.OpenComponent<DsCardHead>(397);
                                    __builder4.AddComponentParameter(398, "Title", TabLabel(_tab));
                                    __builder4.AddComponentParameter(399, "Level", 0);
                                    __builder4.CloseComponent();
                                    __builder4.AddMarkupContent(400, "\r\n                            ");
                                    __builder4.AddMarkupContent(401, "<p class=\"probe-p\">This tab is not available yet.</p>");
                                    __builder4.CloseElement();
                                }
                            }
                        }
                        __builder4.CloseElement();
                        __builder4.CloseElement();
                    }));
                    __builder3.CloseComponent();
                }));
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
        }

        // The edit drawer, the hazard and training drawers and the record export sit outside the
        // state branches. They are emitted in the loading and failure states too, so their
        // captured references are kept across state changes.
        __builder.OpenComponent<ProfileEditDrawer>(402);
        __builder.AddComponentParameter(403, "Editor", _editor);
        __builder.AddComponentParameter(404, "AllowsPopOut", true);
        __builder.CloseComponent();
        __builder.AddMarkupContent(405, "\r\n\r\n    ");
        __builder.OpenComponent<HazardDrawer>(406);
        __builder.AddComponentReferenceCapture(407, value => _hazardDrawer = (HazardDrawer)value);
        __builder.CloseComponent();
        __builder.AddMarkupContent(408, "\r\n\r\n    ");
        __builder.OpenComponent<TrainingDrawerHost>(409);
        __builder.AddComponentReferenceCapture(410, value => _trainingDrawer = (TrainingDrawerHost)value);
        __builder.CloseComponent();
        __builder.AddMarkupContent(411, "\r\n\r\n    ");
        __builder.OpenComponent<RecordExport>(412);
        __builder.AddComponentParameter(413, "SubjectId", (int?)Id);
        // _model may be null here, so the export gets an empty person name and IsStaff false until
        // a profile has loaded. ReaderId is null until then.
        __builder.AddComponentParameter(414, "Person", _model?.Band.DisplayName ?? string.Empty);
        __builder.AddComponentParameter(415, "IdLine", ExportIdLine);
        __builder.AddComponentParameter(416, "IsStaff", _model?.IsStaff ?? false);
        __builder.AddComponentParameter(417, "ReaderId", _model?.Access.ViewerUserId);
        __builder.AddComponentReferenceCapture(418, value => _recordExport = (RecordExport)value);
        __builder.CloseComponent();

        // _adjustSubject is copied once, and the adjustment drawer is rendered only while it is
        // non-null. Setting it to null closes the drawer on the next render.
        var adjustSubject = _adjustSubject;
        if (adjustSubject != null)
        {
            // A reverse target takes priority, then a claim whose correction is Move, and then the
            // default. For example, a fix with both Reverse and a Move claim is labelled "Reverse
            // an adjustment".
            var adjustLabel = _adjustFix?.Reverse != null
                ? "Reverse an adjustment"
                : _adjustFix?.Claim is { Correction: ClaimCorrection.Move } ? "Move a claim" : "Adjust funding";
            __builder.OpenElement(419, "div");
            __builder.AddAttribute(420, "class", "dwrap");
            __builder.AddAttribute(421, "data-open", "1");
            __builder.OpenElement(422, "div");
            __builder.AddAttribute(423, "class", "dscrim");
            // Clicking the scrim behind the drawer calls the same CloseAdjust as the panel's
            // cancel, so both ways of leaving end in the same state.
            __builder.AddAttribute(424, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAdjust));
            __builder.CloseElement();
            __builder.AddMarkupContent(425, "\r\n            ");
            __builder.OpenElement(426, "div");
            __builder.AddAttribute(427, "class", "drw");
            __builder.AddAttribute(428, "data-wide", "1");
            __builder.AddAttribute(429, "role", "dialog");
            __builder.AddAttribute(430, "aria-modal", "true");
            __builder.AddAttribute(431, "aria-label", adjustLabel);
            __builder.OpenComponent<FundingAdjustPanel>(432);
            __builder.AddComponentParameter(433, "Chrome", "drawer");
            __builder.AddComponentParameter(434, "Subject", adjustSubject);
            __builder.AddComponentParameter(435, "Claim", _adjustFix?.Claim);
            __builder.AddComponentParameter(436, "ReverseOf", _adjustFix?.Reverse);
            __builder.AddComponentParameter(437, "InitialMovement", _adjustFix?.Movement);
            __builder.AddComponentParameter(438, "OnCancel", EventCallback.Factory.Create(this, CloseAdjust));
            // OnPosted passes a string back to OnAdjustmentPostedAsync. Because it is an
            // EventCallback, this component re-renders once that handler finishes.
            __builder.AddComponentParameter(439, "OnPosted", EventCallback.Factory.Create<string>(this, OnAdjustmentPostedAsync));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.CloseElement();
        }
        // The reason overlay needs a loaded model. Its Lapsed value is the current basis only for
        // the Save prompt, and null for other prompts.
        if (_model != null)
        {
            __builder.OpenComponent<ReasonOverlay>(440);
            __builder.AddComponentParameter(441, "Open", _reasonOpen);
            __builder.AddComponentParameter(442, "Prompt", _reasonPrompt);
            __builder.AddComponentParameter(443, "PersonFirst", PersonFirst);
            __builder.AddComponentParameter(444, "ViewingAs", ViewingAs);
            __builder.AddComponentParameter(445, "Lapsed", _reasonPrompt == ReasonPrompt.Save ? _basis : null);
            __builder.AddComponentParameter(446, "Window", ReasonWindow.From(_model?.RecordAccess));
            __builder.AddComponentParameter(447, "OnConfirm", EventCallback.Factory.Create<AccessBasis>(this, ConfirmReasonAsync));
            __builder.AddComponentParameter(448, "OnCancel", EventCallback.Factory.Create(this, CancelReason));
            __builder.CloseComponent();
        }
        __builder.OpenComponent<DsConfirm>(449);
        // The make-primary confirmation is open exactly while _primaryPending is non-null. The
        // title and body come from _primaryTitle and _primaryBody.
        __builder.AddComponentParameter(450, "Open", _primaryPending != null);
        __builder.AddComponentParameter(451, "Title", _primaryTitle);
        __builder.AddComponentParameter(452, "Body", _primaryBody);
        __builder.AddComponentParameter(453, "ConfirmLabel", "Make primary");
        __builder.AddComponentParameter(454, "OnConfirm", EventCallback.Factory.Create(this, ConfirmPrimaryAsync));
        __builder.AddComponentParameter(455, "OnCancel", EventCallback.Factory.Create(this, CancelPrimary));
        __builder.CloseComponent();
        __builder.AddMarkupContent(456, "\r\n\r\n    ");
        __builder.OpenComponent<DsAlert>(457);
        // The refusal alert opens when _refusal is non-null. The empty-string fallback gives Body
        // a value even while the alert is closed.
        __builder.AddComponentParameter(458, "Open", _refusal != null);
        __builder.AddComponentParameter(459, "Title", _refusalTitle);
        __builder.AddComponentParameter(460, "Body", _refusal ?? string.Empty);
        __builder.AddComponentParameter(461, "OnClose", EventCallback.Factory.Create(this, CloseRefusal));
        __builder.CloseComponent();
        __builder.AddMarkupContent(462, "\r\n\r\n    ");
        __builder.OpenComponent<DsConfirm>(463);
        // _lastLine chooses between two dialogs that share a title. Runnable true opens the
        // confirm, which offers "Exit service…". Runnable false opens a plain alert. Null opens
        // neither. Both close through CloseLastLine.
        __builder.AddComponentParameter(464, "Open", _lastLine is { Runnable: true });
        __builder.AddComponentParameter(465, "Title", "Exit approved");
        __builder.AddComponentParameter(466, "Body", _lastLine?.Body ?? string.Empty);
        __builder.AddComponentParameter(467, "CancelLabel", _lastLine?.CloseLabel ?? "Not now");
        __builder.AddComponentParameter(468, "ConfirmLabel", "Exit service…");
        __builder.AddComponentParameter(469, "Danger", true);
        __builder.AddComponentParameter(470, "OnConfirm", EventCallback.Factory.Create(this, ExitServiceFromPromptAsync));
        __builder.AddComponentParameter(471, "OnCancel", EventCallback.Factory.Create(this, CloseLastLine));
        __builder.CloseComponent();
        __builder.AddMarkupContent(472, "\r\n    ");
        __builder.OpenComponent<DsAlert>(473);
        __builder.AddComponentParameter(474, "Open", _lastLine is { Runnable: false });
        __builder.AddComponentParameter(475, "Title", "Exit approved");
        __builder.AddComponentParameter(476, "Body", _lastLine?.Body ?? string.Empty);
        __builder.AddComponentParameter(477, "CloseLabel", _lastLine?.CloseLabel ?? "Close");
        __builder.AddComponentParameter(478, "OnClose", EventCallback.Factory.Create(this, CloseLastLine));
        __builder.CloseComponent();
        // This closes the outer div opened at the top of the method, so every drawer, overlay and
        // dialog above is rendered inside it.
        __builder.CloseElement();
    }
}
