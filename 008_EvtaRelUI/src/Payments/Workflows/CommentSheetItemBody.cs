/*
 * Renders the form for one comment-sheet item from the state held in Flow, and sends every edit
 * back through one of Flow's Set methods. A new item gets editable fields for event type,
 * resident, house and dates, while an existing one shows those details as fixed text taken from
 * Flow.Existing. Both cases then share the description box, an optional grammar check and a
 * problem hint, and an existing item also gets a Processed checkbox. The house picker appears only
 * while no resident is chosen, so the resident choice decides which fields the user sees.
 */
using System.Linq;
using Raldalio.Application.DTOs.Residential;
using Raldalio.Client.Residential;
using Raldalio.Core;
using Raldalio.Core.Enums;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Payments.Workflows;

/// <summary>The body of one comment-sheet item.</summary>
public class CommentSheetItemBody : ComponentBase
{
    /// <summary>
    /// Every part of the render reads this object, so it must be supplied before the first render;
    /// the null! default only silences the nullable warning.
    /// </summary>
    [Parameter, EditorRequired] public DssItemWorkflow Flow { get; set; } = null!;

    /// <summary>
    /// Option value for a resident, joining client and house ids; for example client 12 at house 4
    /// gives "12:4". Both ids are needed because the selected test compares both, so one client
    /// listed at two houses yields two distinct options. The key always contains a colon, so the
    /// empty value of the "No one in particular" option can never match one.
    /// </summary>
    private static string Key(DssResidentDto r) => $"{r.ClientId}:{r.HouseId}";

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "wf-sc");
        // New items are edited field by field; saved items show their event details as fixed text,
        // and only the description and Processed flag below remain editable unless Flow.ReadOnly
        // is set.
        if (Flow.IsNew)
        {
            __builder.OpenElement(2, "label");
            __builder.AddAttribute(3, "class", "wf-f");
            __builder.AddMarkupContent(4, "<span>Type of event</span>\r\n            ");
            __builder.OpenElement(5, "select");
            // Option values are the enum's integer values written by the loop below, so int.Parse
            // gets a number and the cast turns it back into the chosen DssEventType member.
            __builder.AddAttribute(6, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => Flow.SetEventType((DssEventType)int.Parse(e.Value!.ToString()!))));
            foreach (var type in Enum.GetValues<DssEventType>())
            {
                __builder.OpenElement(7, "option");
                __builder.AddAttribute(8, "value", (int)type);
                // Blazor leaves out a boolean attribute whose value is false, so only the option
                // matching Flow.EventType carries selected.
                __builder.AddAttribute(9, "selected", type == Flow.EventType);
                __builder.AddContent(10, DssLeaveText.EventType(type));
                __builder.CloseElement();
            }

            __builder.CloseElement();
            __builder.CloseElement();
            __builder.OpenElement(11, "label");
            __builder.AddAttribute(12, "class", "wf-f");
            __builder.AddMarkupContent(13, "<span>Resident</span>\r\n            ");
            __builder.OpenElement(14, "select");
            // Looks the chosen key up in Flow.Residents; the first option's empty value matches no
            // key, so choosing it passes null to SetResident and clears the resident.
            __builder.AddAttribute(15, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => Flow.SetResident(Flow.Residents.FirstOrDefault(r => Key(r) == e.Value?.ToString()))));
            __builder.OpenElement(16, "option");
            __builder.AddAttribute(17, "value");
            // The blank option counts as chosen whenever no client id is set, which includes the
            // cases where the resident list failed or is empty.
            __builder.AddAttribute(18, "selected", !Flow.ClientId.HasValue);
            __builder.AddContent(19, "No one in particular");
            __builder.CloseElement();
            foreach (var resident in Flow.Residents)
            {
                __builder.OpenElement(20, "option");
                __builder.AddAttribute(21, "value", Key(resident));
                __builder.AddAttribute(22, "selected", resident.ClientId == Flow.ClientId && resident.HouseId == Flow.HouseId);
                __builder.AddContent(23, resident.Name);
                __builder.AddContent(24, ", ");
                __builder.AddContent(25, resident.HouseName);
                __builder.CloseElement();
            }

            __builder.CloseElement();
            // A failed lookup is checked before an empty list, so the two hints never show
            // together.
            if (Flow.ResidentsFailed)
            {
                __builder.AddMarkupContent(26, "<span class=\"wf-hint\">The residents could not be listed, so the item is not tied to one.</span>");
            }
            else if (Flow.Residents.Count == 0)
            {
                __builder.AddMarkupContent(27, "<span class=\"wf-hint\">No one stayed at the area's houses this month.</span>");
            }

            __builder.CloseElement();
            // The house picker shows only while Flow.ClientId is empty, that is, while no resident
            // is chosen.
            if (!Flow.ClientId.HasValue)
            {
                __builder.OpenElement(28, "label");
                __builder.AddAttribute(29, "class", "wf-f");
                __builder.AddMarkupContent(30, "<span>House <span class=\"wf-req\">required</span></span>\r\n                ");
                __builder.OpenElement(31, "select");
                // The placeholder has value "0", and any value that is not a positive integer
                // becomes null. For example, "0" gives null and clears the house, while "17" gives
                // 17.
                __builder.AddAttribute(32, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => Flow.SetHouse(int.TryParse(e.Value?.ToString(), out var house) && house > 0 ? house : null)));
                __builder.OpenElement(33, "option");
                __builder.AddAttribute(34, "value", "0");
                __builder.AddAttribute(35, "selected", !Flow.HouseId.HasValue);
                __builder.AddContent(36, "Choose the house");
                __builder.CloseElement();
                foreach (var house in Flow.Houses)
                {
                    __builder.OpenElement(37, "option");
                    __builder.AddAttribute(38, "value", house.SiteId);
                    __builder.AddAttribute(39, "selected", house.SiteId == Flow.HouseId);
                    __builder.AddContent(40, house.SiteName);
                    __builder.CloseElement();
                }

                __builder.CloseElement();
                __builder.CloseElement();
            }

            __builder.OpenElement(41, "div");
            __builder.AddAttribute(42, "class", "wf-two");
            __builder.OpenElement(43, "label");
            __builder.AddAttribute(44, "class", "wf-f");
            __builder.AddMarkupContent(45, "<span>Date <span class=\"wf-req\">required</span></span>\r\n                ");
            __builder.OpenComponent<DsDateField<string>>(46);
            __builder.AddComponentParameter(47, "Required", true);
            __builder.AddComponentParameter(48, "Value", Flow.StartDate);
            // A null value becomes an empty string, so SetStartDate always receives text.
            __builder.AddComponentParameter(49, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => Flow.SetStartDate(e.Value?.ToString() ?? string.Empty)));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(50, "\r\n            ");
            __builder.OpenElement(51, "label");
            __builder.AddAttribute(52, "class", "wf-f");
            __builder.AddMarkupContent(53, "<span>End date</span>\r\n                ");
            // Unlike the start date, this field is given no Required parameter, so the end date
            // may be left empty.
            __builder.OpenComponent<DsDateField<string>>(54);
            __builder.AddComponentParameter(55, "Value", Flow.EndDate);
            __builder.AddComponentParameter(56, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => Flow.SetEndDate(e.Value?.ToString() ?? string.Empty)));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.CloseElement();
        }
        else
        {
            var existing = Flow.Existing;
            // When Flow.Existing is null no details are shown, but the description and Processed
            // parts below still render.
            if (existing != null)
            {
                __builder.OpenElement(57, "div");
                __builder.AddAttribute(58, "class", "wf-f");
                __builder.AddMarkupContent(59, "<span>Type</span>\r\n            ");
                __builder.OpenElement(60, "span");
                __builder.AddContent(61, DssLeaveText.EventType(existing.EventType));
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(62, "\r\n        ");
                __builder.OpenElement(63, "div");
                __builder.AddAttribute(64, "class", "wf-f");
                __builder.AddMarkupContent(65, "<span>Resident</span>\r\n            ");
                __builder.OpenElement(66, "span");
                __builder.AddContent(67, existing.ClientName ?? "None");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(68, "\r\n        ");
                __builder.OpenElement(69, "div");
                __builder.AddAttribute(70, "class", "wf-f");
                __builder.AddMarkupContent(71, "<span>House</span>\r\n            ");
                __builder.OpenElement(72, "span");
                // The name is trimmed before display, and a missing site name shows as empty
                // rather than as "None" like the resident does.
                __builder.AddContent(73, existing.SiteName?.Trim() ?? "");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(74, "\r\n        ");
                __builder.OpenElement(75, "div");
                __builder.AddAttribute(76, "class", "wf-f");
                __builder.AddMarkupContent(77, "<span>Date</span>\r\n            ");
                __builder.OpenElement(78, "span");
                // Dates use the d MMM yyyy pattern in NzCulture.Nz. The end date, when present, is
                // appended after " to "; otherwise nothing is added.
                __builder.AddContent(79, existing.EventDate.ToString("d MMM yyyy", NzCulture.Nz));
                __builder.AddContent(80, existing.EndDate is DateTime end ? " to " + end.ToString("d MMM yyyy", NzCulture.Nz) : "");
                __builder.CloseElement();
                __builder.CloseElement();
            }
        }

        __builder.OpenElement(81, "label");
        __builder.AddAttribute(82, "class", "wf-f");
        // Marks the field as bad only when Flow reports a problem and some text has been entered.
        // A null value makes Blazor drop the attribute, so an untouched empty box is not flagged.
        __builder.AddAttribute(83, "data-bad", Flow.Problem == null || Flow.Description.Length == 0 ? null : "1");
        __builder.OpenElement(84, "span");
        __builder.AddContent(85, "What happened ");
        if (Flow.IsNew)
        {
            __builder.AddMarkupContent(86, "<span class=\"wf-req\">required</span>");
        }

        __builder.CloseElement();
        __builder.AddMarkupContent(87, "\r\n        ");
        __builder.OpenElement(88, "textarea");
        __builder.AddAttribute(89, "rows", "6");
        __builder.AddAttribute(90, "maxlength", "1000");
        __builder.AddAttribute(91, "disabled", Flow.ReadOnly);
        // oninput fires on each keystroke, so Flow.Description, the grammar check and the problem
        // hint follow the text as it is typed, not only when the box loses focus.
        __builder.AddAttribute(92, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => Flow.SetDescription(e.Value?.ToString() ?? string.Empty)));
        __builder.AddContent(93, Flow.Description);
        __builder.CloseElement();
        // The grammar check is offered only while the text can be changed.
        if (!Flow.ReadOnly)
        {
            __builder.OpenComponent<DsGrammar>(94);
            __builder.AddComponentParameter(95, "Value", Flow.Description);
            __builder.AddComponentParameter(96, "Label", "What happened");
            __builder.CloseComponent();
        }

        __builder.CloseElement();
        var problem = Flow.Problem;
        // The hint is hidden for a read-only item, and for a new item until something has been
        // typed, so a blank new form opens without an error.
        if (problem != null && !Flow.ReadOnly)
        {
            if (Flow.Description.Length > 0 || !Flow.IsNew)
            {
                __builder.OpenElement(97, "span");
                __builder.AddAttribute(98, "class", "wf-hint");
                __builder.AddAttribute(99, "role", "alert");
                __builder.AddContent(100, problem);
                __builder.CloseElement();
            }
        }

        if (!Flow.IsNew)
        {
            __builder.OpenElement(101, "label");
            __builder.AddAttribute(102, "class", "wf-f");
            __builder.AddMarkupContent(103, "<span>Processed</span>\r\n            ");
            __builder.OpenElement(104, "input");
            __builder.AddAttribute(105, "type", "checkbox");
            __builder.AddAttribute(106, "checked", Flow.Processed);
            __builder.AddAttribute(107, "disabled", Flow.ReadOnly);
            // A null event value is treated as unchecked; any other value is cast to bool.
            __builder.AddAttribute(108, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => Flow.SetProcessed((bool)(e.Value ?? (object)false))));
            __builder.CloseElement();
            __builder.CloseElement();
        }

        __builder.CloseElement();
    }
}
