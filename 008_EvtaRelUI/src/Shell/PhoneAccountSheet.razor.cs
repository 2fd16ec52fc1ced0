/*
 * Renders the account sheet inside a PhoneSheet, passing the account details as the sheet body and
 * a sign-out confirmation as its overlay. Settings, View as and Close go straight to the parent's
 * callbacks, while Sign out only sets the private _asking flag. That handler's receiver is this
 * component, so the component re-renders and hands the overlay fragment to PhoneSheet again, and
 * this time RenderConfirmation draws the dialog. Confirming invokes OnSignOut, and Cancel clears
 * the flag so the overlay renders nothing again.
 */
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
namespace EvtaRel.UI.Shell
{
    // The account sheet.
    //
    // It carries the three things a small screen asks of an account -
    //   - who you are and where you are working,
    //   - where the account lives (tenant),
    //   - the escape hatches: settings, switching to another record's scope, and sign out.
    public class PhoneAccountSheet : ComponentBase
    {
        /// <summary>
        /// Rendered as the visible name and also passed to DsAvatar with a size of 56.
        /// </summary>
        [Parameter] public string AccountName { get; set; } = default!;
        /// <summary>
        /// Optional: a null or empty value leaves out the whole subtitle span rather than rendering
        /// an empty one.
        /// </summary>
        [Parameter] public string? Position { get; set; }

        /// <summary>The tenant this account is bound to, shown under Organisation.</summary>
        [Parameter] public string? Tenant { get; set; }

        /// <summary>
        /// When false, the View as row is not rendered at all, so OnViewAs cannot fire from this
        /// sheet.
        /// </summary>
        [Parameter] public bool CanViewAs { get; set; }
        [Parameter] public EventCallback OnSettings { get; set; }
        [Parameter] public EventCallback OnViewAs { get; set; }

        /// <summary>Fires only once the user has confirmed; asking first removes the one-tap path to losing a session.</summary>
        [Parameter] public EventCallback OnSignOut { get; set; }

        [Parameter] public EventCallback OnClose { get; set; }

        /// <summary>Label of the View as row.</summary>
        [Parameter] public string ViewAsLabel { get; set; } = string.Empty;

        /// <summary>
        /// Set by the Sign out button and cleared by Cancel. RenderConfirmation draws the dialog
        /// only while it is true.
        /// </summary>
        private bool _asking;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PhoneSheet>(0);
            builder.AddComponentParameter(1, "Title", "Account");
            builder.AddComponentParameter(2, "OnClose", EventCallback.Factory.Create(this, OnClose));
            builder.AddAttribute(3, "ChildContent", (RenderFragment)RenderBody);
            // The overlay uses sequence 76 so its numbers continue after those RenderBody uses. It
            // is passed even when no dialog is showing, and RenderConfirmation then emits nothing.
            builder.AddAttribute(76, "Overlay", (RenderFragment)RenderConfirmation);
            builder.CloseComponent();
        }

        /// <summary>
        /// Emits, in order, the identity block, the Organisation group, a card of Settings and
        /// optional View as rows, and the Sign out button. Sequence numbers are fixed literals,
        /// even inside the conditional branches, so the renderer can match frames across renders
        /// when Position or CanViewAs change.
        /// </summary>
        private void RenderBody(RenderTreeBuilder body)
        {
            body.OpenElement(4, "div");
            body.AddAttribute(5, "class", "ph-acct");

            body.OpenElement(6, "div");
            body.AddAttribute(7, "class", "ph-acct-who");
            body.OpenComponent<DsAvatar>(8);
            body.AddComponentParameter(9, "Name", AccountName);
            body.AddComponentParameter(10, "Size", 56);
            body.CloseComponent();
            body.AddMarkupContent(11, "\r\n                ");
            body.OpenElement(12, "span");
            body.AddAttribute(13, "class", "ph-acct-names");
            body.OpenElement(14, "span");
            body.AddAttribute(15, "class", "ph-acct-name");
            body.AddContent(16, AccountName);
            body.CloseElement();
            if (!string.IsNullOrEmpty(Position))
            {
                body.OpenElement(17, "span");
                body.AddAttribute(18, "class", "ph-acct-sub");
                body.AddContent(19, Position);
                body.CloseElement();
            }
            body.CloseElement();
            body.CloseElement();
            body.AddMarkupContent(20, "\r\n\r\n            ");

            body.OpenElement(21, "section");
            body.AddAttribute(22, "class", "ph-group");
            body.AddAttribute(23, "aria-labelledby", "ph-acct-org");
            body.AddMarkupContent(24, "<h3 id=\"ph-acct-org\" class=\"ph-group-head\">Organisation</h3>\r\n                ");
            body.OpenElement(25, "div");
            body.AddAttribute(26, "class", "ph-card");
            body.OpenElement(27, "div");
            body.AddAttribute(28, "class", "ph-card-row ph-card-static");
            // Tenant may be null; AddContent then writes no text, leaving the card row empty.
            body.AddContent(29, Tenant);
            body.CloseElement();
            body.CloseElement();
            body.CloseElement();
            body.AddMarkupContent(30, "\r\n\r\n            ");

            body.OpenElement(31, "div");
            body.AddAttribute(32, "class", "ph-card");

            body.OpenElement(33, "button");
            body.AddAttribute(34, "type", "button");
            body.AddAttribute(35, "class", "ph-card-row");
            // The Settings and View as rows forward a click to the parent's callbacks unchanged;
            // the mouse arguments are not passed on.
            body.AddAttribute(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSettings));
            body.OpenElement(37, "span");
            body.AddAttribute(38, "class", "ph-row-glyph");
            body.OpenComponent<DsStrokeIcon>(39);
            body.AddComponentParameter(40, "Kind", "settings");
            body.AddComponentParameter(41, "Size", "20px");
            body.AddComponentParameter(42, "StrokeWidth", 1.5);
            body.CloseComponent();
            body.CloseElement();
            body.AddMarkupContent(43, "\r\n                    ");
            body.AddMarkupContent(44, "<span class=\"ph-row-label\">Settings</span>\r\n                    ");
            body.OpenElement(45, "span");
            body.AddAttribute(46, "class", "ph-row-chev");
            body.OpenComponent<DsStrokeIcon>(47);
            body.AddComponentParameter(48, "Kind", "chev-right");
            body.AddComponentParameter(49, "Size", "16px");
            body.CloseComponent();
            body.CloseElement();
            body.CloseElement();

            if (CanViewAs)
            {
                body.OpenElement(50, "button");
                body.AddAttribute(51, "type", "button");
                body.AddAttribute(52, "class", "ph-card-row");
                body.AddAttribute(53, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnViewAs));
                body.OpenElement(54, "span");
                body.AddAttribute(55, "class", "ph-row-glyph");
                body.OpenComponent<DsStrokeIcon>(56);
                body.AddComponentParameter(57, "Kind", "admin");
                body.AddComponentParameter(58, "Size", "20px");
                body.AddComponentParameter(59, "StrokeWidth", 1.5);
                body.CloseComponent();
                body.CloseElement();
                body.AddMarkupContent(60, "\r\n                        ");
                body.OpenElement(61, "span");
                body.AddAttribute(62, "class", "ph-row-label");
                body.AddContent(63, ViewAsLabel);
                body.CloseElement();
                body.AddMarkupContent(64, "\r\n                        ");
                body.OpenElement(65, "span");
                body.AddAttribute(66, "class", "ph-row-chev");
                body.OpenComponent<DsStrokeIcon>(67);
                body.AddComponentParameter(68, "Kind", "chev-right");
                body.AddComponentParameter(69, "Size", "16px");
                body.CloseComponent();
                body.CloseElement();
                body.CloseElement();
            }
            body.CloseElement();
            body.AddMarkupContent(70, "\r\n\r\n            ");

            body.OpenElement(71, "button");
            body.AddAttribute(72, "type", "button");
            body.AddAttribute(73, "class", "ph-signout");
            // This does not sign out. It only raises _asking, and because the handler's receiver
            // is this component, the re-render that follows brings up the confirmation overlay.
            body.AddAttribute(74, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _asking = true; }));
            body.AddContent(75, "Sign out");
            body.CloseElement();

            body.CloseElement();
        }

        private void RenderConfirmation(RenderTreeBuilder overlay)
        {
            // With no pending question the overlay fragment is empty, so PhoneSheet renders
            // nothing in that slot.
            if (!_asking)
            {
                return;
            }
            overlay.OpenElement(77, "div");
            overlay.AddAttribute(78, "class", "ph-ask-scrim");
            overlay.OpenElement(79, "div");
            overlay.AddAttribute(80, "class", "ph-ask");
            overlay.AddAttribute(81, "role", "alertdialog");
            overlay.AddAttribute(82, "aria-modal", "true");
            overlay.AddAttribute(83, "aria-labelledby", "ph-ask-title");
            overlay.AddAttribute(84, "aria-describedby", "ph-ask-body");
            overlay.AddMarkupContent(85, "<h3 id=\"ph-ask-title\" class=\"ph-ask-title\">Sign out?</h3>\r\n                    ");
            overlay.AddMarkupContent(86, "<p id=\"ph-ask-body\" class=\"ph-ask-body\">You will need your username and password to sign in again.</p>\r\n                    ");
            overlay.OpenElement(87, "div");
            overlay.AddAttribute(88, "class", "ph-ask-acts");
            overlay.OpenElement(89, "button");
            overlay.AddAttribute(90, "type", "button");
            overlay.AddAttribute(91, "class", "ph-ask-go");
            // The only path to OnSignOut in this component; _asking is not changed when
            // confirming.
            overlay.AddAttribute(92, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSignOut));
            overlay.AddContent(93, "Sign out");
            overlay.CloseElement();
            overlay.AddMarkupContent(94, "\r\n                        ");
            overlay.OpenElement(95, "button");
            overlay.AddAttribute(96, "type", "button");
            overlay.AddAttribute(97, "class", "ph-ask-cancel");
            // Cancel clears the flag, and the re-render that follows removes the dialog while
            // keeping the sheet open.
            overlay.AddAttribute(98, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _asking = false; }));
            overlay.AddContent(99, "Cancel");
            overlay.CloseElement();
            overlay.CloseElement();
            overlay.CloseElement();
            overlay.CloseElement();
        }
    }
}
