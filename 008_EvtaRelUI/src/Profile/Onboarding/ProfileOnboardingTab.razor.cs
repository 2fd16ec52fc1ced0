/*
 * Renders a profile's onboarding tab. If loading failed it shows an error card, and while the
 * record is null it shows a loading placeholder. Otherwise it shows a status strip, a section
 * switcher, an optional lock note and the body of the chosen section. One drawer and one confirm
 * dialog always follow that branch and are driven only by the _form and _ask fields, so opening an
 * editor or a question means setting one of those fields and letting the component re-render. The
 * Head, Field, RowActs and Ticks helpers return fragments for section bodies, and their buttons
 * feed the same _form and _ask state through Open and AskRemove.
 */
using System.Text.Json;
using Raldalio.Application.DTOs;
using Raldalio.Application.DTOs.Residential;
using Raldalio.Client;
using Raldalio.Client.Residential;
using Raldalio.Core;
using Raldalio.Core.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;

namespace EvtaRel.UI.Profile.Onboarding;

public partial class ProfileOnboardingTab : ComponentBase, IDisposable
{
    /// <summary>
    /// Builds the whole tab on each render from the component's fields alone, so every handler only
    /// changes a field and the next render shows the result. The order of checks matters: _failure
    /// is tested before _record, and the drawer and dialog sit outside both branches.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // The root div also encloses the drawer and confirm dialog, which close at the very end,
        // so they stay in the tree in the error and loading states too.
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "onb");
        // A failure wins even if a record is also held: when _failure is set, only the error card
        // shows and the strip and sections are skipped.
        if (_failure != null)
        {
            __builder.OpenElement(2, "section");
            __builder.AddAttribute(3, "class", "pcard");
            __builder.OpenComponent<DsStateInlineError>(4);
            __builder.AddComponentParameter(5, "Title", "Could not load the onboarding record");
            __builder.AddComponentParameter(6, "Message", _failure);
            __builder.CloseComponent();
            __builder.CloseElement();
        }
        else
        {
            // With no failure and no record, the load is taken as still pending, so a placeholder
            // stands in for the strip and every section.
            if (_record == null)
            {
                __builder.OpenComponent<DsStateLoading>(7);
                __builder.AddComponentParameter(8, "Label", "Loading the onboarding record");
                __builder.CloseComponent();
            }
            else
            {
                // The short local r is what the strip, segments, lock note and section calls below
                // all read from.
                var r = _record;

                __builder.OpenElement(9, "div");
                __builder.AddAttribute(10, "class", "pstrip onb-strip");
                __builder.OpenElement(11, "span");
                // Static key text is added as fixed markup, and only the value span beside it
                // changes between renders.
                __builder.AddMarkupContent(12, "<span class=\"pstrip-k\">Record</span>");
                __builder.OpenElement(13, "span");
                __builder.AddAttribute(14, "class", "pstrip-v");
                __builder.AddContent(15, OnboardingRules.PublishWord(r.PublishStatus));
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(16, "\r\n            ");
                __builder.OpenElement(17, "span");
                __builder.AddMarkupContent(18, "<span class=\"pstrip-k\">Entry decision</span>");
                __builder.OpenElement(19, "span");
                __builder.AddAttribute(20, "class", "pstrip-v");
                // Blazor leaves out an attribute whose value is null, so data-recorded="0" appears
                // only when the entry decision is NotDone. Any other status renders no
                // data-recorded attribute at all.
                __builder.AddAttribute(21, "data-recorded", r.EntryDecisionStatus == OnboardingEntryDecisionStatus.NotDone ? "0" : null);
                __builder.AddContent(22, OnboardingRules.DecisionWord(r.EntryDecisionStatus));
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(23, "\r\n            ");
                __builder.OpenElement(24, "span");
                __builder.AddMarkupContent(25, "<span class=\"pstrip-k\">Documents</span>");
                __builder.OpenElement(26, "span");
                __builder.AddAttribute(27, "class", "pstrip-v");
                // DocumentsLine builds this summary text from the whole record, not from a single
                // field.
                __builder.AddContent(28, DocumentsLine(r));
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(29, "\r\n            ");
                __builder.OpenElement(30, "span");
                __builder.AddMarkupContent(31, "<span class=\"pstrip-k\">Proposed move-in</span>");
                __builder.OpenElement(32, "span");
                __builder.AddAttribute(33, "class", "pstrip-v");
                // Same marker rule as the entry decision: data-recorded="0" is present only while
                // no proposed date is held.
                __builder.AddAttribute(34, "data-recorded", r.ProposedMoveInDate is null ? "0" : null);
                // When Day yields null the strip shows "Not set" in place of a date.
                __builder.AddContent(35, Day(r.ProposedMoveInDate) ?? "Not set");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(36, "\r\n            ");
                __builder.OpenElement(37, "span");
                __builder.AddMarkupContent(38, "<span class=\"pstrip-k\">Moved in</span>");
                __builder.OpenElement(39, "span");
                __builder.AddAttribute(40, "class", "pstrip-v");
                __builder.AddAttribute(41, "data-recorded", r.ActualMoveInDate is null ? "0" : null);
                // Here the fallback reads "Not yet" instead of "Not set", because this value is an
                // actual move-in date.
                __builder.AddContent(42, Day(r.ActualMoveInDate) ?? "Not yet");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(43, "\r\n            ");
                __builder.OpenElement(44, "span");
                __builder.AddMarkupContent(45, "<span class=\"pstrip-k\">Record owner</span>");
                __builder.OpenElement(46, "span");
                __builder.AddAttribute(47, "class", "pstrip-v");
                __builder.AddAttribute(48, "data-recorded", r.RecordOwnerName is null ? "0" : null);
                // The owner name is shown as given; only a null name falls back to "Not set".
                __builder.AddContent(49, r.RecordOwnerName ?? "Not set");
                __builder.CloseElement();
                __builder.CloseElement();
                // The property pattern unwraps the nullable date into pub, so the Published item
                // exists only when a date is held and needs no data-recorded marker.
                if (r.PublishedDate is { } pub)
                {
                    __builder.OpenElement(50, "span");
                    __builder.AddMarkupContent(51, "<span class=\"pstrip-k\">Published</span>");
                    __builder.OpenElement(52, "span");
                    __builder.AddAttribute(53, "class", "pstrip-v");
                    __builder.AddContent(54, Day(pub));
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                __builder.CloseElement();

                // The section switcher is bound both ways. ValueChanged writes the chosen key into
                // _section, and because the callback is created with this component as receiver,
                // the component re-renders, so the switch further down shows the new section.
                __builder.OpenComponent<DsKindStrip>(55);
                __builder.AddComponentParameter(56, "AriaLabel", "Onboarding sections");
                __builder.AddComponentParameter(57, "Value", _section);
                __builder.AddComponentParameter(58, "ValueChanged", EventCallback.Factory.Create<string>(this, k => _section = k));
                __builder.AddComponentParameter(59, "Segments", Segments(r));
                __builder.AddAttribute(60, "ChildContent", (RenderFragment)(__builder2 =>
                {
                    // The ChildContent slot of the switcher shows the _done message as a status
                    // line when one is set, and shows nothing otherwise.
                    var done = _done;
                    if (done != null)
                    {
                        __builder2.OpenElement(61, "span");
                        __builder2.AddAttribute(62, "class", "onb-done");
                        __builder2.AddAttribute(63, "role", "status");
                        __builder2.AddContent(64, done);
                        __builder2.CloseElement();
                    }
                }));
                __builder.CloseComponent();

                // The page-level problem line shows only while no form is open. With a form open,
                // the same _problem goes to the drawer's Failure parameter instead, so one message
                // never appears in two places.
                if (_problem != null && _form == null)
                {
                    __builder.OpenElement(65, "p");
                    __builder.AddAttribute(66, "class", "derr onb-problem");
                    __builder.AddAttribute(67, "role", "alert");
                    __builder.AddContent(68, _problem);
                    __builder.CloseElement();
                }

                // LockNote depends on both the record and the current section, so the note can
                // differ from one section to the next; null means no note is drawn.
                var note = LockNote(r, _section);
                if (note != null)
                {
                    __builder.OpenElement(69, "p");
                    __builder.AddAttribute(70, "class", "onb-lock");
                    __builder.AddAttribute(71, "role", "note");
                    __builder.OpenComponent<DsStrokeIcon>(72);
                    __builder.AddComponentParameter(73, "Kind", "lock");
                    __builder.AddComponentParameter(74, "Size", "13px");
                    __builder.CloseComponent();
                    __builder.OpenElement(75, "span");
                    __builder.AddContent(76, note);
                    __builder.CloseElement();
                    __builder.CloseElement();
                }

                // Any _section value not listed here, including null or an empty string, falls to
                // the default branch and shows the publish section.
                switch (_section)
                {
                    case "documents":
                        __builder.AddContent(77, DocumentsSection(r));
                        break;
                    case "consent":
                        __builder.AddContent(78, ConsentSection(r));
                        break;
                    case "person":
                        __builder.AddContent(79, PersonSection(r));
                        break;
                    case "health":
                        __builder.AddContent(80, HealthSection(r));
                        break;
                    // The safety key shows two fragments in a row: the risks block first, then the
                    // safety block.
                    case "safety":
                        __builder.AddContent(85, RisksSection(r));
                        __builder.AddContent(81, SafetySection(r));
                        break;
                    case "life":
                        __builder.AddContent(82, LifeSection(r));
                        break;
                    case "reviews":
                        __builder.AddContent(83, ReviewsSection(r));
                        break;
                    default:
                        __builder.AddContent(84, PublishSection(r));
                        break;
                }
            }
        }

        // The drawer is always in the tree and is open only while _form is non-null. Kicker, title
        // and save label fall back to defaults when no form is held.
        __builder.OpenComponent<DsDrawer>(85);
        __builder.AddComponentParameter(86, "Open", _form != null);
        __builder.AddComponentParameter(87, "OnClose", EventCallback.Factory.Create(this, CloseForm));
        __builder.AddComponentParameter(88, "Kicker", _form?.Kicker);
        __builder.AddComponentParameter(89, "Title", _form?.Title ?? "Onboarding");
        __builder.AddComponentParameter(90, "TrackAs", "Onboarding record");
        __builder.AddComponentParameter(91, "SaveLabel", _form?.SaveLabel ?? "Save");
        __builder.AddComponentParameter(92, "Busy", _saving);
        __builder.AddComponentParameter(93, "BusyLabel", "Saving…");
        __builder.AddComponentParameter(94, "Failure", _problem);
        // Dirty carries the value of FormHoldsTyping at this render. DirtyWhen passes a delegate,
        // so the drawer can read the value again later instead of relying on the one taken here.
        __builder.AddComponentParameter(95, "Dirty", FormHoldsTyping);
        __builder.AddComponentParameter(96, "DirtyWhen", new Func<bool>(() => FormHoldsTyping));
        __builder.AddComponentParameter(97, "OnSave", EventCallback.Factory.Create(this, SaveFormAsync));
        __builder.AddAttribute(98, "ChildContent", (RenderFragment)(__builder2 =>
        {
            // Handlers below capture the local f, not the field, so each handler writes into the
            // form instance it was rendered from even if _form is replaced before it runs.
            var f = _form;
            if (f is not null)
            {
                // A field is hidden only when Shows is set and returns false. If Shows is null,
                // the ?. gives null, null != false is true, and every field shows.
                foreach (var fld in f.Fields.Where(x => f.Shows?.Invoke(f, x) != false))
                {
                    // The foreach variable is fresh on each pass, so each handler keeps its own
                    // key k rather than the last field's key.
                    var k = fld.Key;
                    switch (fld.Kind)
                    {
                        case OnboardingFieldKind.Tick:
                            __builder2.OpenElement(99, "button");
                            __builder2.AddAttribute(100, "type", "button");
                            __builder2.AddAttribute(101, "class", "dtoggle");
                            __builder2.AddAttribute(102, "role", "switch");
                            // The switch state is read through f.Tick(k), and the same call drives
                            // both aria-checked and the flip on click.
                            __builder2.AddAttribute(103, "aria-checked", f.Tick(k) ? "true" : "false");
                            // A click stores the opposite flag under the field's key and clears
                            // _problem, so a stale save error disappears as soon as the user
                            // changes something.
                            __builder2.AddAttribute(104, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { f.Values[k] = OnboardingForm.Flag(!f.Tick(k)); _problem = null; }));
                            __builder2.AddMarkupContent(105, "<b aria-hidden=\"true\">✓</b>\r\n                                    ");
                            __builder2.OpenElement(106, "span");
                            __builder2.AddAttribute(107, "class", "dtoggle-say");
                            __builder2.OpenElement(108, "span");
                            __builder2.AddAttribute(109, "class", "dtoggle-t");
                            __builder2.AddContent(110, fld.Label);
                            __builder2.CloseElement();
                            if (fld.Hint != null)
                            {
                                __builder2.OpenElement(111, "span");
                                __builder2.AddAttribute(112, "class", "dtoggle-d");
                                __builder2.AddContent(113, fld.Hint);
                                __builder2.CloseElement();
                            }
                            __builder2.CloseElement();
                            __builder2.CloseElement();
                            break;
                        case OnboardingFieldKind.Area:
                            __builder2.OpenElement(114, "label");
                            __builder2.AddAttribute(115, "class", "dfield");
                            __builder2.OpenElement(116, "span");
                            __builder2.AddAttribute(117, "class", "dlab");
                            __builder2.AddContent(118, fld.Label);
                            __builder2.CloseElement();
                            __builder2.AddMarkupContent(119, "\r\n                                    ");
                            __builder2.OpenElement(120, "textarea");
                            __builder2.AddAttribute(121, "rows", "3");
                            // GetValueOrDefault yields null for a key not yet in Values, and a
                            // null value renders an empty textarea.
                            __builder2.AddAttribute(122, "value", f.Values.GetValueOrDefault(k));
                            // oninput fires on every keystroke, so Values tracks the typing as it
                            // happens and does not wait for the field to lose focus.
                            __builder2.AddAttribute(123, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Set(f, k, e.Value)));
                            __builder2.CloseElement();
                            __builder2.AddMarkupContent(124, "\r\n                                    ");
                            // The grammar helper gets the same stored text and the field label, so
                            // it always looks at what the textarea currently holds.
                            __builder2.OpenComponent<DsGrammar>(125);
                            __builder2.AddComponentParameter(126, "Value", f.Values.GetValueOrDefault(k));
                            __builder2.AddComponentParameter(127, "Label", fld.Label);
                            __builder2.CloseComponent();
                            if (fld.Hint != null)
                            {
                                __builder2.OpenElement(128, "span");
                                __builder2.AddAttribute(129, "class", "dhint");
                                __builder2.AddContent(130, fld.Hint);
                                __builder2.CloseElement();
                            }
                            __builder2.CloseElement();
                            break;
                        case OnboardingFieldKind.Date:
                            __builder2.OpenElement(131, "label");
                            __builder2.AddAttribute(132, "class", "dfield");
                            __builder2.OpenElement(133, "span");
                            __builder2.AddAttribute(134, "class", "dlab");
                            __builder2.AddContent(135, fld.Label);
                            __builder2.CloseElement();
                            __builder2.AddMarkupContent(136, "\r\n                                    ");
                            // The date component is typed with string because dates, like every
                            // other kind here, are kept in Values as text.
                            __builder2.OpenComponent<DsDateField<string>>(137);
                            __builder2.AddComponentParameter(138, "Value", f.Values.GetValueOrDefault(k));
                            // Unlike text fields, the date value is written on change, not on
                            // every input.
                            __builder2.AddComponentParameter(139, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Set(f, k, e.Value)));
                            __builder2.CloseComponent();
                            if (fld.Hint != null)
                            {
                                __builder2.OpenElement(140, "span");
                                __builder2.AddAttribute(141, "class", "dhint");
                                __builder2.AddContent(142, fld.Hint);
                                __builder2.CloseElement();
                            }
                            __builder2.CloseElement();
                            break;
                        case OnboardingFieldKind.Choice:
                            __builder2.OpenElement(143, "label");
                            __builder2.AddAttribute(144, "class", "dfield");
                            __builder2.OpenElement(145, "span");
                            __builder2.AddAttribute(146, "class", "dlab");
                            __builder2.AddContent(147, fld.Label);
                            __builder2.CloseElement();
                            __builder2.AddMarkupContent(148, "\r\n                                    ");
                            __builder2.OpenElement(149, "select");
                            // The select gets "" when nothing is stored yet, which matches the
                            // empty placeholder option below.
                            __builder2.AddAttribute(150, "value", f.Values.GetValueOrDefault(k) ?? "");
                            __builder2.AddAttribute(151, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Set(f, k, e.Value)));
                            // The "Choose" placeholder exists only while no value is stored. Once
                            // a choice is made it drops out of the list, so the user cannot return
                            // the field to empty from here.
                            if (f.Values.GetValueOrDefault(k) is null)
                            {
                                __builder2.OpenElement(152, "option");
                                // This adds value as an attribute with no text, so the placeholder
                                // carries an empty value that matches the "" given to the select.
                                __builder2.AddAttribute(153, "value");
                                __builder2.AddContent(154, "Choose");
                                __builder2.CloseElement();
                            }
                            // Each option is a (value, text) pair: the value is what Set stores,
                            // and the text is what the user sees. A null Options list yields a
                            // select with no choices.
                            foreach (var (v, t) in fld.Options ?? Array.Empty<(string, string)>())
                            {
                                __builder2.OpenElement(155, "option");
                                __builder2.AddAttribute(156, "value", v);
                                __builder2.AddContent(157, t);
                                __builder2.CloseElement();
                            }
                            __builder2.CloseElement();
                            if (fld.Hint != null)
                            {
                                __builder2.OpenElement(158, "span");
                                __builder2.AddAttribute(159, "class", "dhint");
                                __builder2.AddContent(160, fld.Hint);
                                __builder2.CloseElement();
                            }
                            __builder2.CloseElement();
                            break;
                        // Any kind not named above renders as a single-line input, capped at 500
                        // characters by maxlength in the browser.
                        default:
                            __builder2.OpenElement(161, "label");
                            __builder2.AddAttribute(162, "class", "dfield");
                            __builder2.OpenElement(163, "span");
                            __builder2.AddAttribute(164, "class", "dlab");
                            __builder2.AddContent(165, fld.Label);
                            __builder2.CloseElement();
                            __builder2.AddMarkupContent(166, "\r\n                                    ");
                            __builder2.OpenElement(167, "input");
                            __builder2.AddAttribute(168, "value", f.Values.GetValueOrDefault(k));
                            __builder2.AddAttribute(169, "maxlength", "500");
                            __builder2.AddAttribute(170, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Set(f, k, e.Value)));
                            __builder2.CloseElement();
                            if (fld.Hint != null)
                            {
                                __builder2.OpenElement(171, "span");
                                __builder2.AddAttribute(172, "class", "dhint");
                                __builder2.AddContent(173, fld.Hint);
                                __builder2.CloseElement();
                            }
                            __builder2.CloseElement();
                            break;
                    }
                }
            }
        }));
        __builder.CloseComponent();
        __builder.AddMarkupContent(174, "\r\n\r\n    ");
        // The confirm dialog is open only while _ask is set, and empty or default texts cover the
        // closed state. Cancel just clears _ask, which closes the dialog; confirm hands over to
        // ConfirmAskAsync.
        __builder.OpenComponent<DsConfirm>(175);
        __builder.AddComponentParameter(176, "Open", _ask != null);
        __builder.AddComponentParameter(177, "Title", _ask?.Title ?? "");
        __builder.AddComponentParameter(178, "Body", _ask?.Body ?? "");
        __builder.AddComponentParameter(179, "ConfirmLabel", _ask?.Go ?? "Continue");
        __builder.AddComponentParameter(180, "Danger", _ask?.Danger ?? false);
        __builder.AddComponentParameter(181, "OnConfirm", EventCallback.Factory.Create(this, ConfirmAskAsync));
        __builder.AddComponentParameter(182, "OnCancel", EventCallback.Factory.Create(this, () => { _ask = null; }));
        __builder.CloseComponent();
        __builder.CloseElement();
    }

    /// <summary>
    /// Builds a card header whose Add and Edit buttons appear only when their form factory is
    /// given. The factories run on click, not at render, so each opened form is built from the data
    /// held at that moment. For example, passing add with no addLabel for title "Risks" yields an
    /// Add button labelled "Add to Risks".
    /// </summary>
    RenderFragment Head(string title, int? count = null, Func<OnboardingForm>? edit = null, Func<OnboardingForm>? add = null, string? addLabel = null, RenderFragment? extra = null) => __builder =>
    {
        __builder.OpenComponent<DsCardHead>(183);
        __builder.AddComponentParameter(184, "Title", title);
        // Count is passed only when it is above zero: a count of 3 shows 3, while 0, null or a
        // negative count pass null.
        __builder.AddComponentParameter(185, "Count", count is > 0 ? count : null);
        __builder.AddComponentParameter(186, "ChildContent", extra);
        __builder.AddAttribute(187, "Actions", (RenderFragment)(__builder2 =>
        {
            if (add != null)
            {
                __builder2.OpenElement(188, "button");
                __builder2.AddAttribute(189, "class", "padd");
                __builder2.AddAttribute(190, "type", "button");
                __builder2.AddAttribute(191, "aria-label", addLabel ?? $"Add to {title}");
                // The Add button goes through Open with a freshly made form, the same path the
                // Edit button and row edits use.
                __builder2.AddAttribute(192, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Open(add())));
                __builder2.OpenComponent<DsStrokeIcon>(193);
                __builder2.AddComponentParameter(194, "Kind", "plus");
                __builder2.AddComponentParameter(195, "Size", "14px");
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(196, "<span>Add</span>");
                __builder2.CloseElement();
            }
            if (edit != null)
            {
                __builder2.OpenElement(197, "button");
                __builder2.AddAttribute(198, "class", "pctl pctl-sq");
                __builder2.AddAttribute(199, "type", "button");
                __builder2.AddAttribute(200, "title", $"Edit {title}");
                __builder2.AddAttribute(201, "aria-label", $"Edit {title}");
                __builder2.AddAttribute(202, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Open(edit())));
                __builder2.OpenComponent<DsStrokeIcon>(203);
                __builder2.AddComponentParameter(204, "Kind", "pencil");
                __builder2.AddComponentParameter(205, "Size", "13px");
                __builder2.CloseComponent();
                __builder2.CloseElement();
            }
        }));
        __builder.CloseComponent();
    };

    /// <summary>
    /// Renders one read-only label and value pair. A null, empty or whitespace-only value shows
    /// "Not recorded" with data-recorded="0", so "  " counts as unrecorded. Any other value shows
    /// as given with data-recorded="1".
    /// </summary>
    RenderFragment Field(string label, string? value, string? hint = null) => __builder =>
    {
        __builder.OpenElement(206, "div");
        __builder.AddAttribute(207, "class", "pfield");
        __builder.OpenElement(208, "span");
        __builder.AddAttribute(209, "class", "pfield-lab");
        __builder.OpenElement(210, "span");
        __builder.AddContent(211, label);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(212, "\r\n            ");
        __builder.OpenElement(213, "span");
        __builder.AddAttribute(214, "class", "pfield-val onb-text");
        __builder.AddAttribute(215, "data-recorded", string.IsNullOrWhiteSpace(value) ? "0" : "1");
        __builder.AddContent(216, string.IsNullOrWhiteSpace(value) ? "Not recorded" : value);
        __builder.CloseElement();
        // The length pattern leaves out both null and "" hints, so an empty hint adds no empty
        // span.
        if (hint is { Length: > 0 })
        {
            __builder.OpenElement(217, "span");
            __builder.AddAttribute(218, "class", "pfield-hint");
            __builder.AddContent(219, hint);
            __builder.CloseElement();
        }
        __builder.CloseElement();
    };

    /// <summary>
    /// Renders per-row edit and optional remove buttons. Nothing at all is drawn when can is false.
    /// Both buttons are disabled while Kept.Updating is true.
    /// </summary>
    RenderFragment RowActs(bool can, string name, Func<OnboardingForm> edit, Func<Task>? remove = null) => __builder =>
    {
        if (!can) return;
        __builder.OpenElement(220, "span");
        __builder.AddAttribute(221, "class", "prow-acts");
        __builder.OpenElement(222, "button");
        __builder.AddAttribute(223, "class", "pctl pctl-sq");
        __builder.AddAttribute(224, "type", "button");
        __builder.AddAttribute(225, "title", "Edit");
        __builder.AddAttribute(226, "aria-label", $"Edit {name}");
        __builder.AddAttribute(227, "disabled", Kept.Updating);
        __builder.AddAttribute(228, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Open(edit())));
        __builder.OpenComponent<DsStrokeIcon>(229);
        __builder.AddComponentParameter(230, "Kind", "pencil");
        __builder.AddComponentParameter(231, "Size", "13px");
        __builder.CloseComponent();
        __builder.CloseElement();
        if (remove != null)
        {
            __builder.OpenElement(232, "button");
            __builder.AddAttribute(233, "class", "pctl pctl-sq pctl-danger");
            __builder.AddAttribute(234, "type", "button");
            __builder.AddAttribute(235, "title", "Remove");
            __builder.AddAttribute(236, "aria-label", $"Remove {name}");
            __builder.AddAttribute(237, "disabled", Kept.Updating);
            // Remove does not call the delegate directly; it passes the row name and the delegate
            // to AskRemove.
            __builder.AddAttribute(238, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AskRemove(name, remove)));
            __builder.OpenComponent<DsStrokeIcon>(239);
            __builder.AddComponentParameter(240, "Kind", "trash");
            __builder.AddComponentParameter(241, "Size", "13px");
            __builder.CloseComponent();
            __builder.CloseElement();
        }
        __builder.CloseElement();
    };

    /// <summary>
    /// Tick list: ✓ when done, empty when not, every line in the DOM with its
    /// state said to a screen reader.
    /// </summary>
    RenderFragment Ticks(IEnumerable<(string Label, bool Done)> ticks) => __builder =>
    {
        // Every tick renders as a list item whether done or not, with data-done set to "1" or "0"
        // for styling.
        __builder.OpenElement(242, "ul");
        __builder.AddAttribute(243, "class", "onb-ticks");
        foreach (var (label, done) in ticks)
        {
            __builder.OpenElement(244, "li");
            __builder.AddAttribute(245, "data-done", done ? "1" : "0");
            __builder.OpenElement(246, "span");
            __builder.AddAttribute(247, "class", "onb-tick");
            __builder.AddAttribute(248, "aria-hidden", "true");
            // The visible mark is hidden from assistive technology, and the hidden onb-sr span
            // below supplies the spoken state in its place.
            __builder.AddContent(249, done ? "✓" : "");
            __builder.CloseElement();
            __builder.OpenElement(250, "span");
            __builder.AddContent(251, label);
            __builder.CloseElement();
            __builder.OpenElement(252, "span");
            __builder.AddAttribute(253, "class", "onb-sr");
            // The spoken suffix follows the label, so a done item named "ID checked" reads as "ID
            // checked, done".
            __builder.AddContent(254, done ? ", done" : ", not done");
            __builder.CloseElement();
            __builder.CloseElement();
        }
        __builder.CloseElement();
    };
}
