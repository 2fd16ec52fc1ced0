/*
 * Loads The Items A Record Can Hand Out, Or With Back Set The Items It Can Take Back, And Shows
 * Them As A Single-Choice Card List. OnInitializedAsync Fills _items Or _failure Once, And The
 * Render Shows An Error, A Loading State, An Empty Note Or The Cards According To Which Is Set.
 * The Pick Is Two-Way Bound Through Picked And PickedChanged, With PickAsync Turning A Card Toggle
 * Into The Next Value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using EvtaRel.UI.Components;
using Raldalio.Application.DTOs.Forms;
using Raldalio.Client;
using Raldalio.Core.Forms;

namespace EvtaRel.UI.Forms;

/// <summary>The Pick Of A Hand-Out Or A Return, As A Single-Choice Card List.
/// A Hand-Out Offers What Is In Store, A Return Offers What Is Held.</summary>
public class FormIssuePart : ComponentBase
{
    /// <summary>
    /// Null Until Loading Ends, And Stays Null If Loading Failed, Which Is Why The Render Checks
    /// _failure First.
    /// </summary>
    private List<FormIssuableDto> _items;
    /// <summary>
    /// Message Shown When Loading Threw.
    /// </summary>
    private string _failure;

    [Inject] private IRaldalioApiClient Api { get; set; }

    [Parameter, EditorRequired] public int RecordId { get; set; }
    [Parameter] public int? Picked { get; set; }
    [Parameter] public EventCallback<int?> PickedChanged { get; set; }
    [Parameter] public bool Back { get; set; }
    [Parameter] public string Kind { get; set; } = "item";

    private string Head => Back ? FormIssueWords.BackHeading(Kind) : FormIssueWords.Heading(Kind);

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "fm-lv");
        __builder.AddAttribute(2, "data-both", "1");
        __builder.OpenElement(3, "span");
        __builder.AddAttribute(4, "class", "fm-lv-head");
        __builder.AddContent(5, Head);
        __builder.CloseElement();
        if (_failure != null)
        {
            __builder.OpenComponent<DsStateInlineError>(6);
            __builder.AddComponentParameter(7, "Title", Back ? FormIssueWords.BackNotLoaded(Kind) : FormIssueWords.NotLoaded(Kind));
            __builder.AddComponentParameter(8, "Message", _failure);
            __builder.CloseComponent();
        }
        else if (_items == null)
        {
            __builder.OpenComponent<DsStateLoading>(9);
            __builder.AddComponentParameter(10, "Label", "Reading Property");
            __builder.CloseComponent();
        }
        else if (_items.Count == 0)
        {
            __builder.OpenElement(11, "span");
            __builder.AddAttribute(12, "class", "fm-k");
            __builder.AddContent(13, Back ? FormIssueWords.NoneHeld(Kind) : FormIssueWords.NoneInStore(Kind));
            __builder.CloseElement();
        }
        else
        {
            // Card Keys Are Item Ids As Strings, So Options, Selected And Notes All Meet On The
            // Same Key, And PickAsync Parses It Back To A Number.
            IReadOnlyList<FormOptionDef> options = _items.Select(i => new FormOptionDef(i.Id.ToString(), i.Ident)).ToList();
            IReadOnlyCollection<string> selected = Picked is int picked ? new[] { picked.ToString() } : Array.Empty<string>();
            IReadOnlyDictionary<string, string> notes = _items.ToDictionary(i => i.Id.ToString(), i => FormIssueWords.Note(i));

            __builder.OpenComponent<FormChips>(14);
            __builder.AddComponentParameter(15, "Options", options);
            __builder.AddComponentParameter(16, "Selected", selected);
            __builder.AddComponentParameter(17, "Notes", notes);
            __builder.AddComponentParameter(18, "Single", true);
            __builder.AddComponentParameter(19, "Cards", true);
            __builder.AddComponentParameter(20, "Label", Head);
            __builder.AddComponentParameter(21, "OnToggle", EventCallback.Factory.Create<string>(this, PickAsync));
            __builder.CloseComponent();
        }
        __builder.CloseElement();
    }

    /// <summary>
    /// Runs Once Per Instance, So The List Reflects The RecordId And Back Given At First Render.
    /// Any Exception Is Turned Into A Message For The Error State.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        try
        {
            _items = Back
                ? await Api.GetFormReturnableAsync(RecordId)
                : await Api.GetFormIssuableAsync(RecordId);
        }
        catch (Exception ex)
        {
            _failure = ex.ToUserMessage();
        }
    }

    private Task PickAsync(string key)
    {
        // Toggling The Card Already Picked Clears The Pick. With Picked 7, Toggling 7 Sends Null
        // And Toggling 9 Sends 9; A Key That Is Not A Number Also Sends Null.
        int? next = int.TryParse(key, out int id) && id != Picked ? id : null;
        return PickedChanged.InvokeAsync(next);
    }
}
