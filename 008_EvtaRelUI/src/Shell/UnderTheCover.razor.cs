using EvtaRel.UI.Session;
using EvtaRel.UI.Services.OfflineSignIn;

namespace EvtaRel.UI.Shell;

using Raldalio.Client.Offline;
using EvtaRel.UI.Services.OfflineSignIn;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

/// <summary>
/// Takes the body out of the reading order when a dialog — and nothing else — is
/// the thing to answer.
/// </summary>
/// <remarks>
/// <para>
/// <b>What problem this solves.</b> The shell's modal is a presentational <c>div</c>
/// whose <c>role="dialog" aria-modal="true"</c> nothing honours: no focus trap, no
/// inert body, no return of focus on close. A screen reader enters that short of a
/// dialog's label. One attribute removes the whole problem —
/// <c>https://www.w3.org/WAI/ARIA/apg/practices/modal-dialogs-and-menus/#_aria_modal</c>
/// requires "an environment that supports the inert attribute" and notes that inert
/// gives everything but undoable events the <c>aria-hidden="true"</c> effect — and the
/// platform's announcement fences are exactly such events.
/// </para>
/// <para>
/// <b>Why it wraps the body rather than renders over it.</b> <c>MainLayout</c>'s
/// markup is not ours to rewrite, and a wrapping component is the pattern the shell
/// already uses for <c>SessionLockModal</c> and <c>EvictionGuard</c>. An inert ancestor
/// inerts its whole subtree; it never rewrites its descendants.
/// </para>
/// <para>
/// <b>Why a helper and not an attribute on the body element.</b> Because whoever used
/// <c>TrackingIsland.razor.cs</c> as the pattern would then rewrite the body, which
/// several components already do. The lock monitor owns the session lock, the offline
/// flow owns the offline sign-in, and both raise the cover through this class.
/// </para>
/// </remarks>
public class UnderTheCover : ComponentBase, IDisposable
{
    [Inject] private OfflineSignInFlow Offline { get; set; } = null!;
    [Inject] private SessionLockMonitor Lock { get; set; } = null!;

    [Parameter, EditorRequired] public RenderFragment ChildContent { get; set; } = null!;

    /// <summary>The two things that can cover the page. Either by itself.</summary>
    private bool Covered =>
        Lock.IsCovered || Offline.Phase is OfflineSittingPhase.Offered or OfflineSittingPhase.Active;
        

    private bool _covered;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "lk-under");
        // Blazor leaves out a boolean attribute when it is false, so the inert attribute is
        // present only while covered.
        builder.AddAttribute(2, "inert", _covered);
        builder.AddContent(3, ChildContent);
        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        _covered = Covered;
        Lock.Changed += OnLockChanged;
        Offline.Changed += OnLockChanged;
    }

    // Both events arrive from the monitor's background tick, never from inside a
    // render, so StateHasChanged is not called directly.
    private void OnLockChanged()
    {
        // The check is done here and done again on the dispatcher, because the state can change
        // back before the queued render runs; nothing is rendered for a change that has already
        // reverted.
        if (Covered == _covered) return;

        _ = InvokeAsync(() =>
        {
            var now = Covered;
            if (now == _covered) return;

            _covered = now;
            StateHasChanged();
        });
    }

    public void Dispose()
    {
        Lock.Changed -= OnLockChanged;
        Offline.Changed -= OnLockChanged;
    }
}
