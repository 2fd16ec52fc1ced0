using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EvtaRel.UI.Profile.Edit;
using EvtaRel.UI.Services;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services.Connectivity;
using EvtaRel.UI.Services.Diagnostics;
using EvtaRel.UI.Services.Drafts;
using EvtaRel.UI.Services.Editors;
using EvtaRel.UI.Services.SaveStatus;
using EvtaRel.UI.Shell;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Profile;

/// <summary>
/// The profile form drawer: a record's editor, shown beside the shell or in its own window.
/// </summary>
public partial class ProfileEditDrawer : ComponentBase, IDisposable
{
    [Parameter, EditorRequired] public ProfileEditor Editor { get; set; } = null!;

    /// <summary>Whether this drawer is the one rendered in its own window rather than
    /// beside the shell.</summary>
    [Parameter] public bool InWindow { get; set; }

    /// <summary>Whether this drawer may send itself to its own window when it
    /// finds itself in the shell.</summary>
    [Parameter] public bool AllowsPopOut { get; set; }

    /// <summary>One drawer renders in the shell and one in its own window, on the same
    /// editor. The drawer whose place the editor names is the one that is shown.</summary>
    private bool Mine => Editor.InWindow == InWindow;

    /// <summary>
    /// Both drawers exist at once on the same editor, so an open editor is shown by only the drawer
    /// whose place matches its own.
    /// </summary>
    private bool Shown => Editor.IsOpen && Mine;

    /// <summary>Offer the pop-out only outside a window, where this host allows it, the
    /// editor can move and a pop-out service can open one.</summary>
    private bool OffersPopOut
        => !InWindow && AllowsPopOut && Editor.CanPopOut && Popout is { CanPopOut: true };

    private IRecordPopout? Popout => Services.GetService<IRecordPopout>();

    /// <summary>Numbers each pop-out window.</summary>
    private static int s_popped;

    private void PopOut()
    {
        // The editor has to agree to move before any window opens; if it refuses, nothing opens
        // and the record stays in the shell.
        if (Popout is not { CanPopOut: true } popout || !Editor.MoveToWindow()) return;
        // The counter is static and shared by every drawer, so each pop-out gets its own number
        // even when two drawers pop out at once.
        popout.Open(new RecordHandle("profile-form", Interlocked.Increment(ref s_popped),
            ProfileEditWindowRecord.TitleOf(Editor),
            new ProfileEditWindowRecord(Editor, PageHere())));
    }

    private string? PageHere()
    {
        if (Services.GetService<NavigationManager>() is not { } navigation) return null;
        // ToBaseRelativePath throws when the current address is not under the base address; the
        // window then opens without a page to return to.
        try { return navigation.ToBaseRelativePath(navigation.Uri); }
        catch (Exception ex) when (ex is InvalidOperationException or ArgumentException) { return null; }
    }

    [Inject] private IServiceProvider Services { get; set; } = null!;
    [Inject] private AuthFlow Auth { get; set; } = null!;
    [Inject] private IJSRuntime Js { get; set; } = null!;
    [Inject] private EditorRegistry Editors { get; set; } = null!;
    [Inject] private IDraftInventory Drafts { get; set; } = null!;
    [Inject] private HeldWorkLedger HeldWork { get; set; } = null!;
    [Inject] private ConnectionScreens Screens { get; set; } = null!;
    [Inject] private SaveStatusState SaveStatus { get; set; } = null!;
    [Inject] private IMailDrafter Mail { get; set; } = null!;

    /// <summary>Registers the editor's unsaved typing with the registry while this drawer
    /// is the one showing it, until its window closes.</summary>
    protected override void OnInitialized()
    {
        // The callback is read again each time, so typing is named only while this drawer is the
        // editor's place. It returns null otherwise, which keeps both drawers from registering the
        // same editor.
        _tracked = Editors.Track(() =>
        {
            var editor = Editor;
            return editor is { HoldsTypingOnlyWhileOpen: true } && Mine
                ? EditorRegistry.Name(editor.Title, editor.Subtitle)
                : null;
        }, Lifetime?.Closed ?? default);
        // Dispose removes the handler whether or not it was added; removing a handler that was
        // never added does nothing.
        if (Screens.On) Drafts.Changed += OnDraftsChanged;
    }

    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }

    /// <summary>Refreshes the editor's draft state when the stored drafts change.</summary>
    private void OnDraftsChanged() => InvokeAsync(() =>
    {
        Editor.NoteDraftState();
        StateHasChanged();
    });

    /// <summary>Takes hold of the editor and follows its events, moving them over when a
    /// different editor is handed in.</summary>
    protected override void OnParametersSet()
    {
        // Called on every parameter set because the editor's place can change between renders, and
        // only the drawer showing it should hand it the save status and held work.
        TakeHold();
        // Resubscribe only when a different editor arrives, so handlers are never added twice to
        // the same one.
        if (ReferenceEquals(_subscribed, Editor)) return;
        if (_subscribed is not null) _subscribed.Changed -= OnChanged;
        if (_subscribed is not null) _subscribed.Saved -= OnTrailSaved;
        _subscribed = Editor;
        Editor.Changed += OnChanged;
        Editor.Saved += OnTrailSaved;
    }

    private void TakeHold()
    {
        if (!Mine) return;
        Editor.SaveStatus = SaveStatus;
        Editor.HeldScreens = Screens.On;
        // With connection screens off there is no held-work ledger to record into.
        Editor.HeldWork = Screens.On ? HeldWork : null;
    }

    /// <summary>
    /// Editor events can come from outside the render thread; TakeHold runs again because a move
    /// may have made this drawer the shown one.
    /// </summary>
    private void OnChanged() => InvokeAsync(() => { TakeHold(); StateHasChanged(); });

    private void OnTrailSaved()
    {
        // Both drawers hear the save; only the one showing the record writes it to the trail.
        if (Mine) EditorTrail.Saved(Js, EditorTrail.Flow("profile", Editor.SavedScope));
    }

    private ElementReference _panel;
    private DrawerFocus? _focus;
    private IDisposable? _tracked;
    private ProfileEditor? _subscribed;

    public void Dispose()
    {
        if (_subscribed is not null) _subscribed.Saved -= OnTrailSaved;
        if (_subscribed is not null) _subscribed.Changed -= OnChanged;
        Drafts.Changed -= OnDraftsChanged;
        _tracked?.Dispose();
        // Dispose is synchronous, so the focus helper's async disposal is started and left to
        // finish.
        _focus?.DisposeAsync().AsTask();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Made after the first render, when the panel reference is set, and synced on every render
        // so focus follows Shown.
        _focus ??= new DrawerFocus(Js);
        await _focus.SyncAsync(Shown, _panel);
    }

    private async Task OnKeyDown(KeyboardEventArgs e)
    {
        if (e.Key == "Escape") Editor.RequestClose();
        else if (e.CtrlKey || e.MetaKey)
        {
            // Ctrl+S or Cmd+S saves only when the editor allows a save; otherwise the key does
            // nothing here.
            if (e.Key is "s" or "S" && Editor.CanSave) await Editor.SaveAsync();
        }
    }

    private RenderFragment SaveFace(string label) => Editor.IsSaving
        ? DsSaveButtonFace.Busy(Editor.IsSavedTick)
        : builder => builder.AddContent(0, label);

    /// <summary>
    /// Used for data-bad attributes, which expect "1" or "0".
    /// </summary>
    private static string Bad(EditField f) => f.Bad ? "1" : "0";

    /// <summary>Reads a picked file, checks it and attaches it. A credential drop reads
    /// every file chosen instead.</summary>
    private async Task OnFilePicked(InputFileChangeEventArgs e, FilesField? target = null)
    {
        _fileNote = null;
        if (Editor.TakesCredentialDrop) { await OnCredentialFilesPicked(e); return; }
        var picked = e.File;
        // The size is checked before reading. OpenReadStream also throws past the same limit, so
        // both checks use MaxFileBytes, which is 52,428,800 bytes.
        if (picked.Size > MaxFileBytes)
        {
            _fileNote = $"{picked.Name} is larger than the 50 MB the store accepts.";
            return;
        }
        try
        {
            await using var stream = picked.OpenReadStream(MaxFileBytes);
            await using var buffer = new MemoryStream();
            await stream.CopyToAsync(buffer);
            var bytes = buffer.ToArray();
            if (await Editor.CheckClaimFileAsync(picked.Name, bytes) is { } refusal)
            {
                // While the file is blocked, the form shows only its prefill blocks, so no refusal
                // note is set.
                if (!Editor.IsFileBlocked) _fileNote = refusal;
                return;
            }
            Editor.AttachFile(picked.Name, picked.ContentType, bytes, target: target);
        }
        catch (Exception ex)
        {
            _fileNote = $"{picked.Name} could not be read. {ex.Message}";
        }
    }

    /// <summary>The most files a credential drop reads at a time.</summary>
    private const int MaxCredentialFiles = 10;

    private async Task OnCredentialFilesPicked(InputFileChangeEventArgs e)
    {
        // Too many files are refused outright rather than reading the first ten; GetMultipleFiles
        // would throw past its limit anyway.
        if (e.FileCount > MaxCredentialFiles)
        {
            _fileNote = $"That is {e.FileCount} files. Attach up to {MaxCredentialFiles} at a time.";
            return;
        }
        var picked = new List<(string Name, string? ContentType, byte[] Bytes)>();
        var problems = new List<string>();
        foreach (var file in e.GetMultipleFiles(MaxCredentialFiles))
        {
            if (file.Size > MaxFileBytes) { problems.Add($"{file.Name} is larger than the 50 MB the store accepts."); continue; }
            try
            {
                await using var stream = file.OpenReadStream(MaxFileBytes);
                await using var buffer = new MemoryStream();
                await stream.CopyToAsync(buffer);
                picked.Add((file.Name, file.ContentType, buffer.ToArray()));
            }
            catch (Exception ex) { problems.Add($"{file.Name} could not be read. {ex.Message}"); }
        }
        // The files that were read are still attached even when others failed, so a note and an
        // attachment can both result.
        if (problems.Count > 0) _fileNote = string.Join(" ", problems);
        if (picked.Count > 0) await Editor.AttachCredentialFilesAsync(picked);
    }

    private async Task OpenFileAsync(Guid id) => _fileNote = await Editor.OpenStoredFileAsync(id);

    private async Task OpenPrefillFileAsync(Func<Task<string?>> open) => _fileNote = await open();

    private async Task RunMailAsync(MailAction mail)
    {
        // The render sits between starting and awaiting the task, so the button shows its busy
        // label while the mail is being prepared.
        var running = mail.RunAsync(Mail);
        StateHasChanged();
        await running;
    }

    /// <summary>Reads a file dropped on a prefill block into the form.</summary>
    private async Task OnPrefillFilePicked(InputFileChangeEventArgs e)
    {
        var picked = e.File;
        // An oversized file dropped on a prefill block is passed over without a note.
        if (picked.Size > MaxFileBytes) return;
        try
        {
            await using var stream = picked.OpenReadStream(MaxFileBytes);
            await using var buffer = new MemoryStream();
            await stream.CopyToAsync(buffer);
            await Editor.ReadPrefillFileAsync(picked.Name, buffer.ToArray());
        }
        catch (Exception ex)
        {
            _fileNote = $"{picked.Name} could not be read. {ex.Message}";
        }
    }

    /// <summary>The largest file the store accepts: 50 MB.</summary>
    private const long MaxFileBytes = 50L * 1024 * 1024;

    /// <summary>Why the last picked or opened file did not go through.</summary>
    private string? _fileNote;
}
