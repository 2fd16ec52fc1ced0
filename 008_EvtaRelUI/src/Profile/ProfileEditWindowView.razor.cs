using EvtaRel.UI.Components;
using EvtaRel.UI.Profile.Edit;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Profile;

/// <summary>
/// The editor, detached into its own window of the browser.
///
/// <para>It renders the same editor as the drawer, through <see cref="ProfileEditDrawer"/>
/// with <c>InWindow</c> set: the same sections, the same fields, the same validation
/// and the same save. The save status sits below it.</para>
///
/// <para>The window closes itself once the edit is no longer open in it, and the
/// leave guard asks before it is closed over unsaved changes.</para>
/// </summary>
public class ProfileEditWindowView : ComponentBase, IDisposable
{
    /// <summary>The editor's artefact -- see <c>ProfileEditWindowRecord</c>.</summary>
    [Parameter, EditorRequired] public ProfileEditWindowRecord Record { get; set; } = null!;
    /// <summary>
    /// The browser window this editor lives in; the leave guard watches it and it is closed through
    /// it once the edit ends.
    /// </summary>
    [Parameter, EditorRequired] public IWindowHost Window { get; set; } = null!;

    /// <summary>
    /// This window's lifetime, cascaded from the host that opened it. On a host
    /// that does not cascade one this is simply null.
    /// </summary>
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }

    /// <summary>
    /// Asks before the window is closed over an open edit with unsaved changes.
    /// </summary>
    [Inject] private LeaveGuard Leave { get; set; } = null!;

    // The leave guard's watch: asks before the window goes while the edit is
    // open and dirty.
    IDisposable? _guard;

    // No token for a window the host cannot see close.
    CancellationTokenRegistration _closing;

    // Set once the window is on its way out, by the edit ending or by the host
    // closing it, so it is closed only once.
    bool _closed = false;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "dhost");
        builder.AddAttribute(2, "data-windowed", "1");
        builder.OpenComponent<ProfileEditDrawer>(3);
        builder.AddComponentParameter(4, "Editor", Record.Editor);
        builder.AddComponentParameter(5, "InWindow", true);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(6, "\r\n\r\n");
        builder.OpenComponent<DsSaveStatus>(7);
        builder.CloseComponent();
    }

    /// <summary>
    /// Subscribes before registering on the lifetime, so a close raised either way finds OnChanged
    /// attached and LetGo able to detach it.
    /// </summary>
    protected override void OnInitialized()
    {
        Record.Editor.Changed += OnChanged;
        // The dirty check is re-read on each ask, so an edit saved since opening lets the window
        // go without a prompt; answering the prompt asks the editor to close rather than dropping
        // it.
        _guard = Leave.Watch(Window, () => Record.Editor is ProfileEditor e && e.IsOpen && e.IsDirty, _ => Record.Editor.RequestClose());
        // See _closed.
        if (Lifetime is { } lt)
            _closing = lt.Closed.Register(LetGo);
    }

    // Once the edit is no longer open in this window -- saved, cancelled or
    // closed -- the window closes, once. InvokeAsync because Changed may be
    // raised from a save's own await, off the component's dispatcher.
    void OnChanged()
    {
        // Still open and still in this window means the edit goes on; anything else, including the
        // editor moving back out of the window, ends it here.
        if (_closed || Record.Editor is { IsOpen: true, InWindow: true }) return;

        _closed = true;
        // The discard keeps the close fire-and-forget: the handler returns at once and _closed
        // already blocks a second close.
        _ = InvokeAsync(Window.Close);
    }

    // The host closed the window: stop listening and take the editor out of it.
    void LetGo()
    {
        // Set before detaching so a Changed raised by LeaveWindow below cannot ask the host to
        // close a window it is already closing.
        _closed = true;
        Record.Editor.Changed -= OnChanged;
        Record.Editor.LeaveWindow();
    }

    public void Dispose()
    {
        Record.Editor.Changed -= OnChanged;
        // Disposing a default registration does nothing, so this holds on a host with no lifetime.
        _closing.Dispose();
        _guard?.Dispose();

        // Backstop, for the window going without LetGo() having run. The editor
        // leaves the window only if it is still in it.
        if (Record.Editor.InWindow)
            Record.Editor.LeaveWindow();
    }
}
