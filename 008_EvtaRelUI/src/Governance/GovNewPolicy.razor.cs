using Raldalio.Application.DTOs.Governance;
using Raldalio.Client;
using Raldalio.Core.Governance;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Governance;

/// <summary>
/// Starts a policy. The four ways are the dialog: pick how, fill in what that way needs, and Start
/// proceeds the way that was picked.
/// </summary>
public class GovNewPolicy : ComponentBase, IDisposable
{
    // The one way that makes nothing here: the file picker does the rest.
    private const string WayImport = "import";
    /// <summary>
    /// Start with the writing way. The dialog returns to it each time it is opened again.
    /// </summary>
    private string _way = "write";
    private string _title = "";
    private string _area = GovernanceRules.DocumentAreas[0];
    private string? _problem;
    private bool _busy;
    /// <summary>
    /// This is Open as of the last parameter set. Without it, the reset below would run on every
    /// re-render while open and wipe what was typed.
    /// </summary>
    private bool _wasOpen;
    private IDisposable? _tracked;

    // The four ways. Writing is the default because it is the one that needs nothing else.
    private static readonly (string Key, string Word, string Help)[] Ways =
    [
        ("write", "Write it myself", "An empty draft, written a piece at a time."),
        ("paste", "Paste its text", "From Word, a web page or a chat assistant. Headings, lists and bold are kept."),
        ("claude", "Have Claude draft it", "Say what it is for, and Claude writes all of it for you to read first."),
        ("import", "Import Word or PDF files", "One file or many. Each is checked against its file."),
    ];

    [Parameter] public bool Open { get; set; }
    [Parameter] public EventCallback OnClose { get; set; }

    // What the chosen way needs that this dialog cannot give alone: the import needs the file picker,
    // and a started policy then has to be opened to be worked on.
    [Parameter] public EventCallback OnImport { get; set; }
    [Parameter] public EventCallback<(int Id, string Way)> OnStarted { get; set; }

    [Inject] private EditorRegistry Editors { get; set; } = default!;

    // The managed window the dialog sits in, if any.
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }

    /// <summary>
    /// The tracked name exists only while the dialog is open and the title has non-blank text. In
    /// every other case the function gives null. The registration lasts until the window's Closed
    /// token fires. With no window it lasts until Dispose.
    /// </summary>
    protected override void OnInitialized() => _tracked = Editors.Track(
        () => Open && _title.Trim().Length > 0 ? EditorRegistry.Name("New policy", _title.Trim()) : null,
        Lifetime?.Closed ?? default);

    /// <summary>
    /// Ends the tracking registered in OnInitialized.
    /// </summary>
    public void Dispose() => _tracked?.Dispose();

    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DsDialog>(0);
        builder.AddComponentParameter(1, "Open", Open);
        builder.AddComponentParameter(2, "Title", "New policy");
        builder.AddComponentParameter(3, "Sub", "Pick how it starts. Nothing is live until it is approved.");
        builder.AddComponentParameter(4, "Fit", true);
        builder.AddComponentParameter(5, "FocusId", "gvn-title");
        builder.AddComponentParameter(6, "OnClose", EventCallback.Factory.Create(this, CloseAsync));
        builder.AddAttribute(7, "ChildContent", (RenderFragment)RenderContent);
        // Sequence numbers must stay fixed at each call site for diffing to work. Footer takes 55,
        // after the content's 8–54 and before the footer's own 56–67.
        builder.AddAttribute(55, "Footer", (RenderFragment)RenderFooter);
        builder.CloseComponent();
    }

    private void RenderContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "gvp-starts");
        builder.AddAttribute(10, "role", "radiogroup");
        builder.AddAttribute(11, "aria-label", "How the policy starts");
        foreach (var (key, word, help) in Ways)
        {
            builder.OpenElement(12, "button");
            builder.AddAttribute(13, "type", "button");
            builder.AddAttribute(14, "class", "gvp-start");
            builder.AddAttribute(15, "role", "radio");
            builder.AddAttribute(16, "aria-checked", _way == key ? "true" : "false");
            // Each iteration's key is captured separately, so each button sets its own way.
            builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _way = key; }));
            builder.OpenElement(18, "b");
            builder.AddContent(19, word);
            builder.CloseElement();
            builder.OpenElement(20, "span");
            builder.AddAttribute(21, "class", "gv-k");
            builder.AddContent(22, help);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        // Import asks for no title or area here. Each file supplies its own title.
        if (_way != WayImport)
        {
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "gv-g2");

            builder.OpenElement(25, "label");
            builder.AddAttribute(26, "class", "gvm-ef");
            builder.AddMarkupContent(27, "<span>Title</span>");
            builder.OpenElement(28, "input");
            builder.AddAttribute(29, "class", "gvm-inp");
            builder.AddAttribute(30, "id", "gvn-title");
            builder.AddAttribute(31, "type", "text");
            builder.AddAttribute(32, "maxlength", 300);
            builder.AddAttribute(33, "placeholder", "Such as Gifts and conflicts of interest");
            builder.AddAttribute(34, "value", _title);
            builder.AddAttribute(35, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
                (ChangeEventArgs e) => { _title = e.Value?.ToString() ?? string.Empty; }));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(37, "label");
            builder.AddAttribute(38, "class", "gvm-ef");
            builder.AddMarkupContent(39, "<span>Area</span>");
            builder.OpenElement(40, "select");
            builder.AddAttribute(41, "class", "gvm-inp");
            // The value is formatted and read back through the binder. SetUpdatesAttributeName
            // lets the renderer know the browser already holds the new value after a change.
            builder.AddAttribute(42, "value", BindConverter.FormatValue(_area));
            builder.AddAttribute(43, "onchange", EventCallback.Factory.CreateBinder(this, value => { _area = value!; }, _area));
            builder.SetUpdatesAttributeName("value");
            foreach (var area in GovernanceRules.DocumentAreas)
            {
                builder.OpenElement(44, "option");
                builder.AddAttribute(45, "value", area);
                builder.AddContent(46, area);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.AddMarkupContent(48, "<span class=\"gv-k\">It starts as owned by the organisation, approved by Management and read by Governance only. Its owner, who reads it and its review date are set in Edit details, any time before it is approved.</span>");
        }
        else
        {
            builder.AddMarkupContent(49, "<span class=\"gv-k\">Each file becomes a policy with the file's own title. Its words are copied exactly, and checked against the file before it is approved.</span>");
        }

        // Shown below whichever way is chosen. It is cleared when a new Start begins or the dialog
        // is reopened.
        if (_problem is { } problem)
        {
            builder.OpenElement(50, "span");
            builder.AddAttribute(51, "class", "gv-v");
            builder.AddAttribute(52, "data-tone", "error");
            builder.AddAttribute(53, "role", "alert");
            builder.AddContent(54, problem);
            builder.CloseElement();
        }
    }

    private void RenderFooter(RenderTreeBuilder builder)
    {
        builder.OpenElement(56, "button");
        builder.AddAttribute(57, "type", "button");
        builder.AddAttribute(58, "class", "pctl");
        builder.AddAttribute(59, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
        builder.AddContent(60, "Cancel");
        builder.CloseElement();

        builder.OpenElement(62, "button");
        builder.AddAttribute(63, "type", "button");
        builder.AddAttribute(64, "class", "pctl ds-dialog-go");
        // Start is blocked while busy. Outside import, it is also blocked when the title is empty
        // or whitespace only, since the title is trimmed before saving. Import needs no title.
        builder.AddAttribute(65, "disabled", _busy || (_way != WayImport && _title.Trim().Length == 0));
        builder.AddAttribute(66, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoAsync));
        // The label names what Start will do for the chosen way. "Starting…" appears only while a
        // save is in progress.
        builder.AddContent(67, _way == WayImport ? "Choose the files" : _busy ? "Starting…" : "Start the policy");
        builder.CloseElement();
    }

    protected override void OnParametersSet()
    {
        // Opened again, start from nothing rather than the last thing typed. If it was the import
        // that was open, go back to the default way rather than holding on to it.
        if (Open && !_wasOpen)
        {
            // Resets on the closed-to-open change only. Typing between renders is kept.
            _way = "write";
            _title = "";
            _area = GovernanceRules.DocumentAreas[0];
            _problem = null;
        }
        _wasOpen = Open;
    }

    /// <summary>
    /// Closing is ignored while a save is in progress. The dialog therefore cannot go away before
    /// the result or problem is known.
    /// </summary>
    private Task CloseAsync() => _busy ? Task.CompletedTask : OnClose.InvokeAsync();

    /// <summary>Creates the policy, then has the chosen way do what needs doing first.</summary>
    private async Task GoAsync()
    {
        // Guards against a second click that arrives before the disabled state is rendered.
        if (_busy) return;

        // Import needs the file picker, which the caller holds. It is a way to start a policy,
        // so it sits with the other three.
        if (_way == WayImport) { await OnImport.InvokeAsync(); return; }

        // Set before the first await, so any re-render during the save shows the busy state.
        _busy = true;
        _problem = null;
        try
        {
            // It starts owned by the organisation, approved by Management and read by Governance
            // only: nothing is live until it is approved. Its owner, readers and review date are
            // set in Edit details.
            var save = await Api.SaveGovDocumentAsync(new()
            {
                Title = _title.Trim(), Kind = GovDocumentKind.Policy,
                Area = _area, OwnerBody = "Organisation",
                AuthorIds = [], ApprovedBy = GovernanceRules.Approvers[1],
                Readers = PolicyReaders.Governance,
                Audience = PolicyAudienceRules.ToLadder(PolicyReaders.Governance),
            });
            // A reply without an Id counts as a failure, even if it says Ok. Without an Id there
            // is nothing to start a draft on or to open.
            if (!save.Ok || save.Id is not { } documentId)
            { _problem = save.Problem ?? "The policy was not made."; return; }

            // The chosen way then does what it needs, on the policy that was just made. If its draft
            // fails to start, that is said here; the policy is already made, so it is opened anyway.
            var start = await Api.StartGovPolicyDraftAsync(new GovPolicyDocumentRequest { DocumentId = documentId });
            // A failed draft start is reported, but it does not stop the opening below.
            if (!start.Ok) _problem = start.Problem;

            // The caller gets the new Id and the chosen way, so it can open the policy and carry
            // on in that way.
            await OnStarted.InvokeAsync((documentId, _way));
        }
        catch (Exception ex) { _problem = ex.ToUserMessage(); }
        finally { _busy = false; }
    }
}
