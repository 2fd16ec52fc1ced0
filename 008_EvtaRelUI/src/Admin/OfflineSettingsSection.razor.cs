/*
 * Renders the offline settings card from an OfflineSettingsDraft that the host passes in and
 * keeps. The card has a header, the draft's explanatory lines, the organisation's switches, and
 * the switches set by support. Each organisation row shows a toggle when the draft says its key is
 * changeable, and only a state word otherwise. A few keys get extra status lines under them,
 * depending on flags the draft reports. Toggling calls Draft.Set and then OnChanged. The component
 * holds no state of its own, so every render reads what it shows from the draft.
 */
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Offline;
using Raldalio.Core.Switches;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Configuration;

namespace EvtaRel.UI.Admin;

/// <summary>
/// Offline: what offline does, the organisation's offline switches, and the
/// switches support sets, shown for reference only.
///
/// A switch the organisation may not change is still shown, with its state word
/// and no control, so its state is readable here.
/// </summary>
public class OfflineSettingsSection : ComponentBase
{
    /// <summary>
    /// Read on every render for the rows, the saved state and the change marks. The host keeps this
    /// object, and edits go into it only through Set.
    /// </summary>
    [Parameter, EditorRequired] public OfflineSettingsDraft Draft { get; set; } = null!;

    /// <summary>Raised after the draft changes, so the host marks itself unsaved.</summary>
    [Parameter] public EventCallback OnChanged { get; set; }

    /// <summary>
    /// Passed to ThisComputerLine, which builds the optional note under the mode switch.
    /// </summary>
    [Inject] private IConfiguration Config { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DsCardHead>(0);
        builder.AddComponentParameter(1, "Title", "Offline");
        builder.AddComponentParameter(2, "Class", "stg-sec-head");
        builder.AddComponentParameter(3, "About", (RenderFragment)(about =>
        {
            about.OpenElement(4, "p");
            about.AddContent(5, "For when Raldalio stops answering, such as during a server restart or an internet drop.");
            about.CloseElement();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(6, "\r\n\r\n");

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "stg-g");
        builder.AddContent(9, "What it does");
        builder.CloseElement();
        // One read-only row per line of Draft.Does. Nothing appears under the heading if the list
        // is empty.
        foreach (var line in Draft.Does)
        {
            // Rows in this loop and the ones below reuse the same sequence numbers each time
            // round. Blazor's diff matches elements by code position, so these numbers stay fixed
            // rather than counting items.
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "stg-row");
            builder.AddAttribute(12, "data-fixed", "1");
            builder.OpenElement(13, "span");
            builder.AddAttribute(14, "class", "stg-fixed");
            builder.AddContent(15, line);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.AddMarkupContent(16, "<div class=\"stg-g\">This organisation</div>");
        // When the saved settings report the switches not ready, a status note appears. The rows
        // below still render, and Draft.Changeable alone decides whether each has a control.
        if (!Draft.Saved.SwitchesReady)
        {
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "stg-row");
            builder.AddAttribute(19, "data-fixed", "1");
            builder.AddAttribute(20, "role", "status");
            builder.OpenElement(21, "span");
            builder.AddAttribute(22, "class", "stg-fixed");
            builder.AddContent(23, "This server is not set up for the offline switches yet, so they cannot be changed here.");
            builder.CloseElement();
            builder.CloseElement();
        }

        foreach (OfflineSwitchDto row in Draft.Rows)
        {
            // Copied into a local on each pass, so each switch's callback captures its own key and
            // not the last row's.
            var key = row.Key;
            var name = OfflineSettingsDraft.NameOf(key);
            // Dots become hyphens to form the element id, so a key a.b gives stg-cap-off-a-b. The
            // id ties the caption to the switch or state word through aria-describedby.
            var captionId = "stg-cap-off-" + key.Replace('.', '-');
            // The draft's current value, unsaved edits included, drives both the switch position
            // and the fixed state word.
            var on = Draft.On(key);

            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "stg-row");
            // data-changed and the Unsaved chip both follow Draft.Changed for the key, so the
            // row's style and its chip agree.
            builder.AddAttribute(26, "data-changed", Draft.Changed(key) ? "1" : "0");
            builder.OpenElement(27, "span");
            builder.AddAttribute(28, "class", "stg-nmw");
            builder.OpenElement(29, "span");
            builder.AddAttribute(30, "class", "stg-name");
            builder.OpenElement(31, "span");
            builder.AddAttribute(32, "class", "stg-nm");
            builder.AddContent(33, name);
            builder.CloseElement();
            if (Draft.Changed(key))
            {
                builder.OpenComponent<DsChip>(34);
                builder.AddComponentParameter(35, "Label", "Unsaved");
                builder.AddComponentParameter(36, "Tone", "info");
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.AddMarkupContent(37, "\r\n            ");
            builder.OpenElement(38, "span");
            builder.AddAttribute(39, "class", "stg-cap");
            builder.AddAttribute(40, "id", captionId);
            builder.AddContent(41, OfflineSettingsDraft.CaptionOf(row));
            builder.CloseElement();
            builder.CloseElement();

            // Draft.Changeable picks between a live switch and a read-only state word. A switch
            // the organisation may not change still shows its state.
            if (Draft.Changeable(key))
            {
                builder.OpenComponent<DsSwitch>(42);
                builder.AddComponentParameter(43, "Class", "stg-ctl");
                builder.AddComponentParameter(44, "On", on);
                // The callback targets this component, so Blazor re-renders it once Set completes,
                // showing the new chip and notes.
                builder.AddComponentParameter(45, "OnChanged", EventCallback.Factory.Create<bool>(this, v => Set(key, v)));
                builder.AddComponentParameter(46, "AriaLabel", name);
                builder.AddComponentParameter(47, "DescribedBy", captionId);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(48, "span");
                builder.AddAttribute(49, "class", "stg-fixed");
                builder.AddAttribute(50, "aria-describedby", captionId);
                builder.AddContent(51, OfflineSettingsDraft.StateWord(on));
                builder.CloseElement();
            }
            builder.CloseElement();

            // Each branch compares the key with a different switch's key, so at most one branch
            // applies to a row. The mode row can still carry two notes.
            if (key == OfflineSwitches.Mode.Key)
            {
                // A null result means there is no line to show for this computer, and the row is
                // skipped.
                var thisComputer = OfflineSettingsDraft.ThisComputerLine(Config);
                if (thisComputer is not null)
                {
                    builder.OpenElement(52, "div");
                    builder.AddAttribute(53, "class", "stg-row");
                    builder.AddAttribute(54, "data-fixed", "1");
                    builder.AddAttribute(55, "role", "status");
                    builder.OpenElement(56, "span");
                    builder.AddAttribute(57, "class", "stg-fixed");
                    builder.AddContent(58, thisComputer);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                // Follows Draft.NotesNotKept as the draft currently stands, so the note appears or
                // goes as switches are toggled, before anything is saved.
                if (Draft.NotesNotKept)
                {
                    builder.OpenElement(59, "div");
                    builder.AddAttribute(60, "class", "stg-row");
                    builder.AddAttribute(61, "data-fixed", "1");
                    builder.AddAttribute(62, "role", "status");
                    builder.OpenElement(63, "span");
                    builder.AddAttribute(64, "class", "stg-fixed");
                    builder.AddContent(65, "Notes cannot be saved for sending later until Notes sent once is on.");
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            else if (key == OfflineSwitches.Enabled.Key && Draft.TurnsSignInOff)
            {
                builder.OpenElement(66, "div");
                builder.AddAttribute(67, "class", "stg-row");
                builder.AddAttribute(68, "data-fixed", "1");
                builder.AddAttribute(69, "data-tone", "warn");
                builder.AddAttribute(70, "role", "status");
                builder.OpenElement(71, "span");
                builder.AddAttribute(72, "class", "stg-fixed");
                builder.AddContent(73, "Turning offline sign-in off tells every registered computer at its next check, and its offline copy is removed. Approvals are kept, so turning it back on needs no new approvals.");
                builder.CloseElement();
                builder.CloseElement();
            }
            else if (key == OfflineCopySwitches.Copy.Key && Draft.CopyWithoutSignIn)
            {
                builder.OpenElement(74, "div");
                builder.AddAttribute(75, "class", "stg-row");
                builder.AddAttribute(76, "data-fixed", "1");
                builder.AddAttribute(77, "role", "status");
                builder.OpenElement(78, "span");
                builder.AddAttribute(79, "class", "stg-fixed");
                builder.AddContent(80, "The offline copy does nothing until offline sign-in is on.");
                builder.CloseElement();
                builder.CloseElement();
            }
            else if (key == OfflineCopySwitches.Phone.Key && Draft.PhoneCopyWithoutSignIn)
            {
                builder.OpenElement(81, "div");
                builder.AddAttribute(82, "class", "stg-row");
                builder.AddAttribute(83, "data-fixed", "1");
                builder.AddAttribute(84, "role", "status");
                builder.OpenElement(85, "span");
                builder.AddAttribute(86, "class", "stg-fixed");
                builder.AddContent(87, "The phone copy does nothing until offline sign-in is on.");
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        builder.OpenElement(88, "div");
        builder.AddAttribute(89, "class", "stg-row");
        builder.AddAttribute(90, "data-fixed", "1");
        builder.OpenElement(91, "span");
        builder.AddAttribute(92, "class", "stg-fixed");
        builder.AddContent(93, "Which positions have offline mode, offline sign-in and phone offline is set in What works offline.");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(94, "\r\n\r\n");

        builder.OpenElement(95, "div");
        builder.AddAttribute(96, "class", "stg-g");
        builder.AddContent(97, "Set by Raldalio support");
        builder.CloseElement();
        builder.AddMarkupContent(98, "\r\n");
        builder.OpenElement(99, "div");
        builder.AddAttribute(100, "class", "stg-row");
        builder.AddAttribute(101, "data-fixed", "1");
        builder.OpenElement(102, "span");
        builder.AddAttribute(103, "class", "stg-fixed");
        builder.AddContent(104, "Shown for reference only. Raldalio support changes these.");
        builder.CloseElement();
        builder.CloseElement();

        // Support-set switches get no control here. Each shows its name, the caption the server
        // supplies in Says, and its state word.
        foreach (OfflineSwitchDto other in Draft.Others)
        {
            // Uses the same id scheme as the organisation rows, tying the caption to the state
            // word.
            var captionId = "stg-cap-off-" + other.Key.Replace('.', '-');
            builder.OpenElement(105, "div");
            builder.AddAttribute(106, "class", "stg-row");
            builder.AddAttribute(107, "data-fixed", "1");
            builder.OpenElement(108, "span");
            builder.AddAttribute(109, "class", "stg-nmw");
            builder.OpenElement(110, "span");
            builder.AddAttribute(111, "class", "stg-name");
            builder.OpenElement(112, "span");
            builder.AddAttribute(113, "class", "stg-nm");
            builder.AddContent(114, OfflineSettingsDraft.NameOf(other.Key));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(115, "\r\n            ");
            builder.OpenElement(116, "span");
            builder.AddAttribute(117, "class", "stg-cap");
            builder.AddAttribute(118, "id", captionId);
            builder.AddContent(119, other.Says);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(120, "\r\n        ");
            builder.OpenElement(121, "span");
            builder.AddAttribute(122, "class", "stg-fixed");
            builder.AddAttribute(123, "aria-describedby", captionId);
            builder.AddContent(124, OfflineSettingsDraft.StateWord(other.On));
            builder.CloseElement();
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Updates the draft before raising OnChanged, so the host sees the new value when it marks
    /// itself unsaved.
    /// </summary>
    private async Task Set(string key, bool on)
    {
        Draft.Set(key, on);
        await OnChanged.InvokeAsync();
    }
}
