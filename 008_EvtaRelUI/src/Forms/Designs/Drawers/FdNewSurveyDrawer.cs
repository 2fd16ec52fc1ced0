/*
 * A Blazor component that builds its own render tree: a drawer holding a name box and two
 * segmented choices, with a footer that carries the save button. Each keystroke or choice writes
 * straight into the private fields. The event callbacks are tied to this component, so each change
 * re-renders it and recomputes the name clash and the footer. Saving runs CreateAsync. On failure
 * the message lands in _failure for the footer to show, and on success the new key goes to
 * OnCreated.
 */
using Raldalio.Application.DTOs.Forms;
using Raldalio.Client;
using Raldalio.Core.Forms;
using EvtaRel.UI.Forms.Designs.Controls;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Forms.Designs.Drawers;

/// <summary>
/// Creates a new survey as a draft. It asks for a name, who the survey is sent to and who
/// knows who answered. On success it hands the new survey's key to the caller.
/// </summary>
public class FdNewSurveyDrawer : ComponentBase
{
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>Every existing type, for the uniqueness check. The server checks again.</summary>
    [Parameter, EditorRequired]
    public IReadOnlyList<FormTypeSummaryDto> Types { get; set; } = Array.Empty<FormTypeSummaryDto>();

    /// <summary>
    /// Passed straight through to the drawer, so closing is left entirely to the caller.
    /// </summary>
    [Parameter, EditorRequired] public EventCallback OnClose { get; set; }

    /// <summary>The key of the survey that was made, for the caller to open it in the editor.</summary>
    [Parameter, EditorRequired] public EventCallback<string> OnCreated { get; set; }

    /// <summary>
    /// Who the survey is sent to. The values are the enum's own names, because <see cref="FdSeg"/>
    /// deals in strings and the choice is parsed back into a <see cref="SurveyAudience"/>.
    /// </summary>
    private static readonly IReadOnlyList<(string Value, string Label)> ToOptions =
    [
        ((nameof(SurveyAudience.Clients)), "Clients"),
        ((nameof(SurveyAudience.Staff)), "Staff")
    ];

    /// <summary>Every privacy choice, labelled with its word from <see cref="SurveyRules"/>.</summary>
    private static readonly IReadOnlyList<(string Value, string Label)> PrivacyOptions =
        [.. Enum.GetValues<SurveyPrivacy>().Select(p => (p.ToString(), SurveyRules.PrivacyWord(p)))];

    /// <summary>
    /// Both choices start at their enum's zero value and are matched to the options by name.
    /// </summary>
    private SurveyAudience _to;
    private SurveyPrivacy _privacy;
    /// <summary>
    /// Keeps the raw text with its spaces; it is trimmed only when checked or sent.
    /// </summary>
    private string _name = "";

    /// <summary>
    /// Both flags are copied into the footer on every render, so they show while a request runs.
    /// </summary>
    private bool _busy;
    private string? _failure;

    /// <summary>
    /// The check trims and ignores case, so " Support " clashes with an existing "support".
    /// </summary>
    private bool Taken => Types.Any(t => string.Equals(t.Name, _name.Trim(), StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// This is rebuilt on each render, so CanSave follows the current text; a name of only spaces
    /// trims to zero length and cannot be saved.
    /// </summary>
    private FdFoot Foot => new(
        "It starts as a draft only you and other form designers can see. Nobody can send it until it is published.",
        "Create the draft",
        CanSave: _name.Trim().Length > 0 && !Taken)
    { Busy = _busy, Failure = _failure };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FdDrawer>(0);
        builder.AddComponentParameter(1, "Eyebrow", "Form designs");
        builder.AddComponentParameter(2, "Title", "New survey");
        builder.AddComponentParameter(3, "Foot", Foot);
        // This uses the untrimmed length, so a name of only spaces still counts as unsaved work.
        builder.AddComponentParameter(4, "Dirty", _name.Length > 0);
        // Creating the callback with this as receiver makes the drawer re-render after
        // CreateAsync, so the busy state and any failure appear.
        builder.AddComponentParameter(5, "OnSave", EventCallback.Factory.Create(this, CreateAsync));
        builder.AddComponentParameter(6, "OnClose", EventCallback.Factory.Create(this, OnClose));
        builder.AddComponentParameter(7, "ChildContent", (RenderFragment)BuildBody);
        builder.CloseComponent();
    }

    private void BuildBody(RenderTreeBuilder body)
    {
        body.OpenElement(0, "div");
        body.AddAttribute(1, "class", "fd-f");
        body.AddMarkupContent(2, "<label class=\"fd-fl\" for=\"fd-ns-name\">Name</label>");

        body.OpenElement(3, "input");
        body.AddAttribute(4, "id", "fd-ns-name");
        body.AddAttribute(5, "class", "fd-in");
        body.AddAttribute(6, "placeholder", "How is your support going?");
        body.AddAttribute(7, "maxlength", "120");
        body.AddAttribute(8, "value", _name);
        // Fires on every keystroke rather than on blur, so the clash warning and the save button
        // react as the user types.
        body.AddAttribute(9, "oninput",
            EventCallback.Factory.Create<ChangeEventArgs>(this, e => _name = e.Value?.ToString() ?? string.Empty));
        body.CloseElement();

        if (Taken)
        {
            body.OpenElement(10, "span");
            body.AddAttribute(11, "class", "fd-bad");
            body.AddContent(12, "There is already a form called ");
            body.AddContent(13, _name.Trim());
            body.AddContent(14, ".");
            body.CloseElement();
        }

        body.CloseElement();

        // 20 and 21 become region keys, so each call numbers its own frames from zero without
        // colliding.
        BuildChoice(body, 20, "Sent to", ToOptions, _to.ToString(),
            v => _to = Enum.Parse<SurveyAudience>(v),
            "Whoever sends it picks everyone, some teams, or named people.");

        // The hint is worked out from the current privacy choice, so it changes when the choice
        // does.
        BuildChoice(body, 21, "Who knows who answered", PrivacyOptions, _privacy.ToString(),
            v => _privacy = Enum.Parse<SurveyPrivacy>(v),
            SurveyRules.PrivacyNote(_privacy));
    }

    private void BuildChoice(
        RenderTreeBuilder body,
        int region,
        string label,
        IReadOnlyList<(string Value, string Label)> options,
        string value,
        Action<string> changed,
        string hint)
    {
        // The region gives this call its own sequence numbers, which is what lets the two calls
        // reuse 0 to 13.
        body.OpenRegion(region);

        body.OpenElement(0, "div");
        body.AddAttribute(1, "class", "fd-f");

        body.OpenElement(2, "span");
        body.AddAttribute(3, "class", "fd-fl");
        body.AddContent(4, label);
        body.CloseElement();

        body.OpenComponent<FdSeg>(5);
        body.AddComponentParameter(6, "Full", true);
        body.AddComponentParameter(7, "Label", label);
        body.AddComponentParameter(8, "Options", options);
        body.AddComponentParameter(9, "Value", value);
        body.AddComponentParameter(10, "ValueChanged", EventCallback.Factory.Create(this, changed));
        body.CloseComponent();

        body.OpenElement(11, "span");
        body.AddAttribute(12, "class", "fd-fh");
        body.AddContent(13, hint);
        body.CloseElement();

        body.CloseElement();

        body.CloseRegion();
    }

    private async Task CreateAsync()
    {
        // Clearing the old failure first stops a stale message from staying up during the new
        // attempt.
        _busy = true;
        _failure = null;

        try
        {
            var result = await Api.CreateFormTypeAsync(_name.Trim(), new NewSurveyRequest(_to, _privacy));

            // A result that reports Ok but has no design is treated as a failure too.
            if (!result.Ok || result.Design is not { } design)
            {
                // The server's problems are joined into one sentence; if there are none, the fixed
                // fallback is used instead.
                _failure = string.Join(" ", result.Problems.DefaultIfEmpty("The survey was not created."));
                return;
            }

            await OnCreated.InvokeAsync(design.Type.Key);
        }
        catch (Exception ex)
        {
            // Only an ApiException's own message is shown; any other exception gets the connection
            // message.
            _failure = ex is ApiException api ? api.Message : "The server did not answer. Check the connection and try again.";
        }
        finally
        {
            // This also runs after the early return, so the busy flag is cleared on every path.
            _busy = false;
        }
    }
}
