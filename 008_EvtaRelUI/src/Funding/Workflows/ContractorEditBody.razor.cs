/*
 * Renders the editable body of a contractor edit from the state held in the `Flow` parameter,
 * choosing one of two field sets by `Flow.Scope`. The identity scope shows the name fields (with a
 * company-name field and relabelled contact names when `Flow.IsCompany`), the IRD number, a reason
 * and a standing warning. Every other scope shows mobile, email and address fields, plus a warning
 * only when `Flow.SharedLine` is set. Each input reads its value from `Flow` and sends every
 * keystroke back through `OnInput` to the matching `Flow` setter, so `Flow` is the single owner of
 * the edited values and of their error texts.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Funding.Workflows;

/// <summary>
/// The loaded portion of the contractor edit. For the identity scope it shows the name,
/// IRD number and reason fields; otherwise it shows the contact and address fields.
/// </summary>
public class ContractorEditBody : ComponentBase
{
    /// <summary>
    /// The only input to rendering. It is null until the parent supplies it, so rendering without
    /// it throws at the first `Flow.Scope` read.
    /// </summary>
    [Parameter, EditorRequired] public ContractorEditWorkflow Flow { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The identity branch ends with an early return, so exactly one of the two field sets is
        // emitted per render. Its sequence numbers (0–70) do not overlap the other branch's
        // (71–151); Blazor diffs by these constant numbers, so reusing one across branches would
        // mismatch elements.
        if (Flow.Scope == ContractorScope.Identity)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "wf-sc");

            // The company-name field appears only for companies and carries the Required marker
            // there.
            if (Flow.IsCompany)
            {
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "wf-f");
                // The trailing "\r\n" plus spaces here and in the other markup strings are
                // whitespace text between elements, kept so inline spacing matches a hand-written
                // layout.
                builder.AddMarkupContent(4, "<span>Company name <span class=\"wf-req\">Required</span></span>\r\n                ");
                builder.OpenElement(5, "input");
                builder.AddAttribute(6, "type", "text");
                builder.AddAttribute(7, "value", Flow.CompanyName);
                builder.AddAttribute(8, "oninput", OnInput(Flow.SetCompanyName));
                builder.AddAttribute(9, "aria-label", "Company name");
                builder.CloseElement();
                builder.CloseElement();
            }

            // One string serves as both the visible label and the aria-label, so the two cannot
            // drift apart. For example, IsCompany true gives "Contact first name" in both places.
            var firstNameLabel = Flow.IsCompany ? "Contact first name" : "First name";
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "wf-f");
            builder.OpenElement(12, "span");
            builder.AddContent(13, firstNameLabel);
            builder.CloseElement();
            builder.AddMarkupContent(14, "\r\n            ");
            builder.OpenElement(15, "input");
            builder.AddAttribute(16, "type", "text");
            builder.AddAttribute(17, "value", Flow.FirstName);
            // This limit only stops typing in the browser; nothing in this code checks the length
            // before calling the setter.
            builder.AddAttribute(18, "maxlength", 30);
            builder.AddAttribute(19, "oninput", OnInput(Flow.SetFirstName));
            builder.AddAttribute(20, "aria-label", firstNameLabel);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(21, "\r\n        ");

            var lastNameLabel = Flow.IsCompany ? "Contact last name" : "Last name";
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "wf-f");
            builder.OpenElement(24, "span");
            builder.AddContent(25, lastNameLabel);
            // For a person the last name is marked Required. For a company the marker sits on the
            // company name instead, and the contact last name shows none.
            if (!Flow.IsCompany)
            {
                builder.AddMarkupContent(26, "<span class=\"wf-req\">Required</span>");
            }
            builder.CloseElement();
            builder.AddMarkupContent(27, "\r\n            ");
            builder.OpenElement(28, "input");
            builder.AddAttribute(29, "type", "text");
            builder.AddAttribute(30, "value", Flow.LastName);
            builder.AddAttribute(31, "maxlength", 30);
            builder.AddAttribute(32, "oninput", OnInput(Flow.SetLastName));
            builder.AddAttribute(33, "aria-label", lastNameLabel);
            builder.CloseElement();
            builder.CloseElement();

            // The error appears only when non-null. `role="alert"` makes assistive technology
            // announce it as soon as it appears.
            if (Flow.IdentityError is { } identityError)
            {
                builder.OpenElement(34, "span");
                builder.AddAttribute(35, "class", "wf-hint");
                builder.AddAttribute(36, "role", "alert");
                builder.AddContent(37, identityError);
                builder.CloseElement();
            }

            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "wf-f");
            // Flags the field as invalid through a data attribute: "1" when `IrdError` is
            // non-null, otherwise "0".
            builder.AddAttribute(40, "data-bad", Flow.IrdError != null ? "1" : "0");
            builder.AddMarkupContent(41, "<span>IRD number</span>\r\n            ");
            builder.OpenElement(42, "input");
            builder.AddAttribute(43, "type", "text");
            builder.AddAttribute(44, "data-mono", "1");
            builder.AddAttribute(45, "value", Flow.IrdNumber);
            builder.AddAttribute(46, "oninput", OnInput(Flow.SetIrdNumber));
            builder.AddAttribute(47, "aria-label", "IRD number");
            builder.AddAttribute(48, "style", "width:160px");
            builder.CloseElement();
            builder.AddMarkupContent(49, "\r\n            ");
            builder.OpenElement(50, "span");
            builder.AddAttribute(51, "class", "wf-hint");
            // The same hint slot shows either the IRD error or the default guidance. When
            // `IrdError` is null, the fixed explanatory text is shown.
            builder.AddContent(52, Flow.IrdError ?? "Checked with IR's check digit as you type. A number another contractor holds is refused on save.");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(53, "\r\n        ");

            builder.OpenElement(54, "div");
            builder.AddAttribute(55, "class", "wf-f");
            builder.AddMarkupContent(56, "<span>Why</span>\r\n            ");
            builder.OpenElement(57, "input");
            builder.AddAttribute(58, "type", "text");
            builder.AddAttribute(59, "value", Flow.Reason);
            builder.AddAttribute(60, "oninput", OnInput(Flow.SetReason));
            // The accessible name spells out what the short visible "Why" label refers to.
            builder.AddAttribute(61, "aria-label", "Why the name or IRD number is corrected");
            builder.CloseElement();
            builder.AddMarkupContent(62, "\r\n            ");
            builder.AddMarkupContent(63, "<span class=\"wf-hint\">Optional. It goes on the History line.</span>");
            builder.CloseElement();
            builder.AddMarkupContent(64, "\r\n        ");

            // In the identity scope this warning is always rendered, unlike the contact scope,
            // where it depends on `SharedLine`.
            builder.OpenElement(65, "div");
            builder.AddAttribute(66, "class", "wf-warn");
            builder.AddMarkupContent(67, "<span class=\"wf-tag\">Check</span>");
            builder.OpenElement(68, "span");
            // When `SharedLine` is non-null it is prefixed with a separating space. For example,
            // "Shared with 2 others." becomes "Shared with 2 others. Every claim already
            // entered…". When it is null, only the fixed sentence remains.
            builder.AddContent(69, Flow.SharedLine is { } sharedPrefix ? sharedPrefix + " " : string.Empty);
            builder.AddContent(70, "Every claim already entered, paid ones included, reads the new name.");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            return;
        }

        // Contact and address branch, rendered for every scope other than Identity.
        builder.OpenElement(71, "div");
        builder.AddAttribute(72, "class", "wf-sc");

        builder.OpenElement(73, "div");
        builder.AddAttribute(74, "class", "wf-f");
        builder.AddMarkupContent(75, "<span>Mobile</span>\r\n            ");
        builder.OpenElement(76, "input");
        // `type="tel"` brings up a phone keypad on mobile browsers. The value is still passed to
        // `SetMobile` as plain text.
        builder.AddAttribute(77, "type", "tel");
        builder.AddAttribute(78, "data-mono", "1");
        builder.AddAttribute(79, "value", Flow.Mobile);
        builder.AddAttribute(80, "oninput", OnInput(Flow.SetMobile));
        builder.AddAttribute(81, "aria-label", "Mobile");
        builder.AddAttribute(82, "style", "width:180px");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(83, "\r\n        ");

        builder.OpenElement(84, "div");
        builder.AddAttribute(85, "class", "wf-f");
        builder.AddAttribute(86, "data-bad", Flow.EmailError != null ? "1" : "0");
        builder.AddMarkupContent(87, "<span>Email</span>\r\n            ");
        builder.OpenElement(88, "input");
        builder.AddAttribute(89, "type", "email");
        builder.AddAttribute(90, "value", Flow.Email);
        builder.AddAttribute(91, "oninput", OnInput(Flow.SetEmail));
        builder.AddAttribute(92, "aria-label", "Email");
        builder.CloseElement();
        // The email error is rendered inside the same field container, under the input, and only
        // when present.
        if (Flow.EmailError is { } emailError)
        {
            builder.OpenElement(93, "span");
            builder.AddAttribute(94, "class", "wf-hint");
            builder.AddContent(95, emailError);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(96, "\r\n        ");

        builder.OpenElement(97, "div");
        builder.AddAttribute(98, "class", "wf-f");
        // `AddressError` is attached to the Street field. Both its data-bad flag and its message
        // appear there, not on the other address lines.
        builder.AddAttribute(99, "data-bad", Flow.AddressError != null ? "1" : "0");
        builder.AddMarkupContent(100, "<span>Street</span>\r\n            ");
        builder.OpenElement(101, "input");
        builder.AddAttribute(102, "type", "text");
        builder.AddAttribute(103, "value", Flow.Line1);
        builder.AddAttribute(104, "oninput", OnInput(Flow.SetLine1));
        builder.AddAttribute(105, "aria-label", "Street");
        builder.CloseElement();
        if (Flow.AddressError is { } addressError)
        {
            builder.OpenElement(106, "span");
            builder.AddAttribute(107, "class", "wf-hint");
            builder.AddContent(108, addressError);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(109, "\r\n        ");

        builder.OpenElement(110, "div");
        builder.AddAttribute(111, "class", "wf-f");
        builder.AddMarkupContent(112, "<span>Second line</span>\r\n            ");
        builder.OpenElement(113, "input");
        builder.AddAttribute(114, "type", "text");
        builder.AddAttribute(115, "value", Flow.Line2);
        builder.AddAttribute(116, "oninput", OnInput(Flow.SetLine2));
        builder.AddAttribute(117, "aria-label", "Second address line");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(118, "\r\n        ");

        builder.OpenElement(119, "div");
        builder.AddAttribute(120, "class", "wf-f");
        builder.AddMarkupContent(121, "<span>Suburb</span>\r\n            ");
        builder.OpenElement(122, "input");
        builder.AddAttribute(123, "type", "text");
        builder.AddAttribute(124, "value", Flow.Suburb);
        builder.AddAttribute(125, "oninput", OnInput(Flow.SetSuburb));
        builder.AddAttribute(126, "aria-label", "Suburb");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(127, "\r\n        ");

        builder.OpenElement(128, "div");
        builder.AddAttribute(129, "class", "wf-f");
        builder.AddMarkupContent(130, "<span>City</span>\r\n            ");
        builder.OpenElement(131, "input");
        builder.AddAttribute(132, "type", "text");
        builder.AddAttribute(133, "value", Flow.City);
        builder.AddAttribute(134, "oninput", OnInput(Flow.SetCity));
        builder.AddAttribute(135, "aria-label", "City");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(136, "\r\n        ");

        builder.OpenElement(137, "div");
        builder.AddAttribute(138, "class", "wf-f");
        builder.AddMarkupContent(139, "<span>Postal code</span>\r\n            ");
        builder.OpenElement(140, "input");
        builder.AddAttribute(141, "type", "text");
        builder.AddAttribute(142, "data-mono", "1");
        builder.AddAttribute(143, "value", Flow.Postcode);
        builder.AddAttribute(144, "oninput", OnInput(Flow.SetPostcode));
        builder.AddAttribute(145, "aria-label", "Postal code");
        builder.AddAttribute(146, "style", "width:100px");
        builder.CloseElement();
        builder.CloseElement();

        // Unlike the identity branch, this warning block is omitted entirely when `SharedLine` is
        // null.
        if (Flow.SharedLine is { } sharedLine)
        {
            builder.OpenElement(147, "div");
            builder.AddAttribute(148, "class", "wf-warn");
            builder.AddMarkupContent(149, "<span class=\"wf-tag\">Check</span>");
            builder.OpenElement(150, "span");
            builder.AddContent(151, sharedLine);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Adapts a string setter into an input event handler bound to this component. Because `this`
    /// is the receiver, Blazor re-renders this component after each call, so the fields immediately
    /// show the values and errors `Flow` now holds. A null event value becomes an empty string, so
    /// setters never receive null.
    /// </summary>
    private EventCallback<ChangeEventArgs> OnInput(Action<string> set) =>
        EventCallback.Factory.Create<ChangeEventArgs>(this, e => set(e.Value?.ToString() ?? string.Empty));
}
