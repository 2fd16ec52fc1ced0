using EvtaRel.UI.Services;
using Raldalio.Application.DTOs.Agreements;
using Raldalio.Core.Agreements;
using Raldalio.Core.Enums;
using Raldalio.Client;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Profile.Agreements;

/// <summary>One need's service agreements: the list of them, the builder for a new one, or a single
/// agreement with its signatures, and the acts that move it from draft to final.</summary>
public partial class AgreementRecord : ComponentBase, IAsyncDisposable
{
    [Parameter][EditorRequired] public int ClientId { get; set; }

    /// <summary>What to open. The page follows it until it moves on by itself, and takes it again
    /// whenever a different one is handed in.</summary>
    [Parameter][EditorRequired] public AgreementOpen Open { get; set; } = null!;
    [Parameter] public string LineLabel { get; set; } = string.Empty;
    [Parameter] public EventCallback OnBack { get; set; }
    [CascadingParameter] public ProfileContext Ctx { get; set; } = null!;
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
    [CascadingParameter] public ExportHub? Hub { get; set; }

    [Inject] private IJSRuntime Js { get; set; } = null!;
    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private IRecordPopout Popout { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>Printable once there is an agreement to print — the draft or the finished one — and none
    /// of the states that show nothing of it: the builder has no agreement yet, a list no need chosen,
    /// a failure no agreement at all.</summary>
    private bool Printable => _view.Kind != AgreementOpenKind.List && Step != AgreementStep.None
        && _failure is null && _record is not null;

    /// <summary>Holds the export on the page the agreement is open on, let go again the moment it leaves.</summary>
    private void SyncExport()
    {
        if (Hub is null) { return; }
        if (!Printable) { Hub.Unregister(this); return; }
        Hub.Register(new ExportHub.Document(
            this,
            () => Final ? "Service agreement" : "Service agreement, draft copy",
            () =>
            {
                if (_record is { } r)
                {
                    AgreementExportLauncher.Open(Popout, Nav, ClientId, r.Id, r.ClientName);
                }

                // The export opens its own window, so there is nothing to hand back here.
                return Task.FromResult<string?>(null);
            },
            "The agreement open below, as a document to print or save",
            () => _root));
    }

    // The page's root, handed to the export and to the script that publishes the head's height.
    private ElementReference _root;
    // The head, whose height the script publishes as a CSS variable for the strip under it to pin by,
    // watched until the page is disposed.
    private ElementReference _head;
    private IJSObjectReference? _headWatch;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Runs on every render so the export follows Printable as it turns on and off.
        SyncExport();
        if (!firstRender) { return; }

        try
        {
            // The module is only needed to start the watch. It is disposed straight after, and the
            // watch object it returns is kept until the page is disposed.
            var module = await Js.InvokeAsync<IJSObjectReference>(
                "import", "./_content/EvtaRel.UI/stickyhead.js");

            try
            {
                _headWatch = await module.InvokeAsync<IJSObjectReference>(
                    "publishHeight", _root, _head, "--agr-head");
            }
            finally
            {
                await module.DisposeAsync();
            }
        }
        catch (JSDisconnectedException)
        {
            // The page is gone before it was measured.
        }
        catch (JSException)
        {
            // No measure — the strip keeps the place its styles give it.
        }
    }

    public async ValueTask DisposeAsync()
    {
        Hub?.Unregister(this);
        _freshnessSource?.Dispose();
        if (_headWatch is null) { return; }

        try
        {
            // The script's own dispose stops the watching before the reference to it is released.
            await _headWatch.InvokeVoidAsync("dispose");
            await _headWatch.DisposeAsync();
        }
        catch (JSDisconnectedException)
        {
            // The page is gone.
        }
        catch (JSException)
        {
            // Nothing to unwatch.
        }
    }

    private bool BackToList => _fromList && _view.Kind != AgreementOpenKind.List;

    /// <summary>Back out to the need list, where the page came from one, and otherwise to wherever the
    /// page was opened from. The state it had taken the page to is dropped with it, so arriving back
    /// later is the list, not a stale detail.</summary>
    private Task BackAsync()
    {
        // Without a list to return to, backing out leaves the page altogether through the opener's
        // callback.
        if (!BackToList) { return OnBack.InvokeAsync(); }

        // Clears every open confirmation and the record too, so the list never shows a stale
        // problem or dialog.
        _view = _view with { AgreementId = null, Kind = AgreementOpenKind.List };
        _agreementId = null;
        _record = null;
        _againFrom = null;
        _failure = null;
        _problem = null;
        _unlocking = false;
        _discarding = false;
        _fromList = false;
        return Task.CompletedTask;
    }

    private readonly Dictionary<int, string> _ink = new();
    private int _signerId;
    // The confirmations open for unlocking the agreement to change it and for discarding the draft.
    private bool _unlocking;
    private bool _discarding;
    // The finalise confirmation and its tick box.
    private bool _finalising;
    private bool _finTick;

    private AgreementOpen _view = new(0, null, AgreementOpenKind.Generate);
    private AgreementRecordDto? _record;
    private int? _agreementId;
    private string? _failure;
    private string? _problem;
    // What the hazard assessment opened from this page reported once it was done.
    private string? _hazardCleared;
    private bool _busy;
    private SaSigneeSide? _signing;
    // Whether the person signs for themselves rather than being signed in person by staff.
    private bool _signsOwn;
    // Whether the page is open on the person's own account, asked each time the agreement loads.
    private bool _isOwn;
    private AgreementOpen? _boundTo;
    // Whether the page came from the list, and the step an agreement being started again was at.
    private bool _fromList;
    private AgreementStep? _againFrom;
    private FreshnessSource? _freshnessSource;

    protected override async Task OnParametersSetAsync()
    {
        // Registered once for the page's life and disposed with it. A freshness signal reloads
        // only while a record is shown, so the list and the builder are never fetched behind the
        // user's back.
        _freshnessSource ??= Freshness?.Register(async () =>
        {
            if (_record is not null)
            {
                await LoadAsync();
                await InvokeAsync(StateHasChanged);
            }
        });

        // The same AgreementOpen instance handed in again is not taken again, so moves the page
        // made by itself (opening from the list, generating, backing out) survive re-renders of
        // the parent. Only a different instance resets the view.
        if (ReferenceEquals(_boundTo, Open)) { return; }

        _boundTo = Open;
        _view = Open;
        _fromList = false;

        _agreementId = Open.AgreementId;
        _record = null;
        _againFrom = null;

        if (_view.Kind == AgreementOpenKind.Record) { await LoadAsync(); }
    }

    private async Task LoadAsync()
    {
        if (_agreementId is not { } agreementId) { return; }

        _failure = null;

        try
        {
            // Whether the page is open on the person's own account; where that cannot be asked, it is not.
            try
            {
                var permissions = await Api.GetCurrentUserPermissionsAsync();
                _isOwn = permissions.UserId == ClientId;
            }
            catch (Exception)
            {
                _isOwn = false;
            }

            Show(await Api.GetAgreementRecordAsync(agreementId));
            _freshnessSource?.Loaded();
        }
        catch (Exception ex) { _failure = ex.ToUserMessage(); }
    }

    /// <summary>Shows a fetched record and gets each signature's ink — a signature carries no image until
    /// it is asked for by name, so a record lists its marks without them.</summary>
    private void Show(AgreementRecordDto record)
    {
        _record = record;
        _agreementId = record.Id;

        // The chosen staff signer stays while it is still one of the agreement's; otherwise the first.
        if (record.StaffSigners.Count > 0 && record.StaffSigners.All(s => s.UserId != _signerId))
        {
            _signerId = record.StaffSigners[0].UserId;
        }

        // Not awaited, so the record shows at once. Ink already held in _ink is not fetched again,
        // so reloads only ask for signatures that are new.
        _ = LoadInkAsync(record);
    }

    /// <summary>Gets each signature's ink, one at a time, showing each as soon as it lands rather than
    /// all at once after the last.</summary>
    private async Task LoadInkAsync(AgreementRecordDto record)
    {
        // The filter runs as each item is reached, so a signature whose ink landed during an
        // earlier pass is skipped rather than fetched twice.
        foreach (var signature in record.Signatures.Where(s => s.HasInk && !_ink.ContainsKey(s.Id)))
        {
            try
            {
                _ink[signature.Id] = await Api.GetAgreementSignatureAsync(record.Id, signature.Id);
            }
            catch (Exception)
            {
                // A failed fetch leaves the id out of _ink, so the next load of the record asks
                // for it again.
                continue;  // A signature without its ink is still a signature.
            }

            // Each landed ink is drawn as it arrives. This runs outside the render that started
            // it, hence the dispatch through InvokeAsync.
            await InvokeAsync(StateHasChanged);
        }
    }

    // -- Handing between agreements

    /// <summary>Opens one agreement from the list. Where the page was opened from is remembered, so
    /// backing out of the one it shows comes back to it.</summary>
    private async Task OpenFromList(int agreementId)
    {
        // The OR keeps _fromList once set, so moving between agreements after coming from the list
        // still backs out to the list rather than to the page's opener.
        _fromList |= _view.Kind == AgreementOpenKind.List;
        _view = _view with { AgreementId = agreementId, Kind = AgreementOpenKind.Record };
        _agreementId = agreementId;
        await LoadAsync();
    }

    /// <summary>Builds a new agreement from the list, so backing out of it comes back to the list.</summary>
    private void GenerateFromList()
    {
        _fromList = true;
        _view = _view with { AgreementId = null, Kind = AgreementOpenKind.Generate };
        _agreementId = null;
        _record = null;
    }

    /// <summary>Shows the agreement the builder produced.</summary>
    private void Generated(AgreementRecordDto record)
    {
        _againFrom = null;
        _view = _view with { AgreementId = record.Id, Kind = AgreementOpenKind.Record };
        Show(record);
    }

    /// <summary>Where the agreement stands: nothing while it is being started again, a draft while
    /// one is known but not yet fetched, and otherwise the record's own step.</summary>
    private AgreementStep Step
    {
        get
        {
            // While starting again, the step reads None even though the record is still held,
            // which also turns Printable off for the builder.
            if (_againFrom is not null) { return AgreementStep.None; }
            if (_record is { } record) { return record.Step; }
            // A known id with no record yet, fetched or failed, reads as Draft, so the strip has a
            // step to show before the fetch returns.
            return _agreementId is not null ? AgreementStep.Draft : AgreementStep.None;
        }
    }

    private void StartAgain(AgreementRecordDto r)
    {
        // The unlock confirmation and any problem belong to the agreement being replaced, so they
        // go with it.
        _unlocking = false;
        _problem = null;
        _againFrom = r.Step;
    }

    private string NowWordOnStrip
    {
        get
        {
            if (_againFrom is not null) { return "Again"; }
            return _record is { IsSuperseded: true } ? "Superseded" : "Now";
        }
    }

    private bool Signable => _record?.Step is AgreementStep.Published or AgreementStep.Signing;

    private bool SignsInPerson => Signable && _record is { CanChange: true, SignHeld: null };

    private bool Final => _record?.Step is AgreementStep.Finalised or AgreementStep.Closed;

    /// <summary>The signature slots: a migrated agreement shows the signatures it came with, any other
    /// the person's and the provider's, both required, and whoever else signs as optional.</summary>
    private static IEnumerable<Slot> Slots(AgreementRecordDto r)
    {
        // A migrated agreement shows exactly the signatures it came with, with no required or
        // optional marks and no empty slots. A side it lacks is shown as Other.
        if (r.IsMigrated)
        {
            foreach (var signature in r.Signatures)
            {
                var title = signature.Side switch
                {
                    SaSigneeSide.Person => "For " + r.ClientFirstName,
                    SaSigneeSide.Provider => "For " + r.Provider,
                    _ => "Also signing",
                };

                yield return new Slot(signature.Side ?? SaSigneeSide.Other, title, string.Empty, signature);
            }
        }
        else
        {
            // The two required slots always show, empty when unsigned. Only the first signature
            // for each side fills them.
            yield return new Slot(SaSigneeSide.Person, "For " + r.ClientFirstName, "Required",
                r.Signatures.FirstOrDefault(s => s.Side == SaSigneeSide.Person));
            yield return new Slot(SaSigneeSide.Provider, "For " + r.Provider, "Required",
                r.Signatures.FirstOrDefault(s => s.Side == SaSigneeSide.Provider));

            // Signatures with no side also land here, as optional extra signers.
            foreach (var signature in r.Signatures.Where(s => s.Side is not (SaSigneeSide.Person or SaSigneeSide.Provider)))
            {
                yield return new Slot(SaSigneeSide.Other, "Also signing", "Optional", signature);
            }
        }
    }

    /// <summary>The one act the agreement's step calls for next, or none while signing is held.</summary>
    private PrimaryAct? Primary(AgreementRecordDto r)
    {
        var person = r.Signatures.Any(s => s.Side == SaSigneeSide.Person);
        var provider = r.Signatures.Any(s => s.Side == SaSigneeSide.Provider);

        // Signing held stops both signing steps from offering any primary act. A held publish
        // still shows Publish, but switched off.
        if (r.SignHeld is not null && r.Step is AgreementStep.Published or AgreementStep.Signing) { return null; }

        switch (r.Step)
        {
            case AgreementStep.Draft:
                return new PrimaryAct("Publish", PublishAsync, r.PublishHeld is not null);
            case AgreementStep.Published:
                return new PrimaryAct("Start signing", () =>
                {
                    StartSign(SaSigneeSide.Person);
                    return Task.CompletedTask;
                }, false);
            case AgreementStep.Signing:
                // Finalise is offered only once both required sides have signed. Otherwise the act
                // signs whichever side is missing, the person first.
                if (person && provider)
                {
                    return new PrimaryAct("Finalise", () =>
                    {
                        _finalising = true;
                        _finTick = false;
                        return Task.CompletedTask;
                    }, false);
                }

                // If only the provider has signed, person is false and this asks for the person's
                // signature; if only the person has, the provider's.
                return new PrimaryAct(person ? "Sign for " + r.Provider : "Sign for " + r.ClientFirstName, () =>
                {
                    StartSign(person ? SaSigneeSide.Provider : SaSigneeSide.Person);
                    return Task.CompletedTask;
                }, false);
            default:
                return null;
        }
    }

    private void StartSign(SaSigneeSide side)
    {
        // Staff sign in person only on a signable step of a changeable agreement with signing not
        // held. Any other call does nothing.
        if (!SignsInPerson) { return; }

        _problem = null;
        _signsOwn = false;
        _signing = side;
    }

    private void StartOwnSign()
    {
        // Self-signing is offered only where the record allows the person to sign and staff are
        // not already able to sign in person, so the two routes never open together.
        if (_record is not { CanSignPerson: true } || SignsInPerson) { return; }

        _problem = null;
        _signsOwn = true;
        _signing = SaSigneeSide.Person;
    }

    /// <summary>Signs the open agreement, returning the problem to show, or null once it is signed.</summary>
    private async Task<string?> SignAsync(SignAgreementRequest request)
    {
        if (_agreementId is not { } agreementId) { return "The agreement is not open."; }

        // The person signing for themselves goes through its own endpoint; staff in-person signing
        // uses the general one.
        var result = _signsOwn
            ? await Api.SignAgreementForPersonAsync(agreementId, request)
            : await Api.SignAgreementAsync(agreementId, request);

        if (result.Problem is { } problem) { return problem; }
        if (result.Record is { } record) { Show(record); }
        return null;
    }

    private void SignClosed()
    {
        _signing = null;
        _signsOwn = false;
    }

    private Task PublishAsync() => ActAsync(id => Api.PublishAgreementAsync(id));

    private Task UnlockAsync()
    {
        // The confirmation closes before the write runs, whatever it returns.
        _unlocking = false;
        return ActAsync(id => Api.UnlockAgreementAsync(id));
    }

    private async Task DiscardAsync()
    {
        // Discard keeps its own busy guard rather than ActAsync, because on success it leaves the
        // agreement instead of showing a returned record.
        if (_agreementId is not { } agreementId || _busy) { return; }

        _busy = true;
        _problem = null;
        try
        {
            var problem = (await Api.DiscardAgreementDraftAsync(agreementId)).Problem;
            if (problem is not null)
            {
                _problem = problem;
                return;
            }

            _discarding = false;
        }
        catch (Exception ex)
        {
            _problem = ex.ToUserMessage();
            return;
        }
        finally
        {
            _busy = false;
        }

        // Reached only on success: the draft no longer exists, so the page backs out and drops its
        // state.
        await BackAsync();
    }

    private Task RebuildAsync(AgreementGoalGroup group) =>
        ActAsync(id => Api.RebuildAgreementGroupAsync(id, (int)group));

    private Task RemoveAsync(AgreementSignatureDto sig) =>
        ActAsync(id => Api.RemoveAgreementSignatureAsync(id, sig.Id));

    private Task FinaliseAsync() => ActAsync(async id =>
    {
        var result = await Api.FinaliseAgreementAsync(id);
        // The confirmation closes only when finalising succeeded, so a refused finalise stays open
        // with the problem shown.
        if (result.Problem is null) { _finalising = false; }
        return result;
    });

    /// <summary>Runs one write against the open agreement, one at a time, showing what it returns.</summary>
    private async Task ActAsync(Func<int, Task<AgreementWriteResultDto>> act)
    {
        // A second write while one is running is ignored, not queued, so two acts never race on
        // the same agreement.
        if (_agreementId is not { } agreementId || _busy) { return; }

        _busy = true;
        _problem = null;
        try
        {
            var result = await act(agreementId);
            // A reported problem leaves the current record shown unchanged; only a returned record
            // replaces it.
            if (result.Problem is { } problem)
            {
                _problem = problem;
                return;
            }

            if (result.Record is { } record) { Show(record); }
        }
        catch (Exception ex)
        {
            _problem = ex.ToUserMessage();
        }
        finally
        {
            _busy = false;
        }
    }

    /// <summary>Opens the hazard assessment over the page and reloads the agreement once it is done.</summary>
    private void Hazard(HazardMode mode)
    {
        Ctx.OpenHazard?.Invoke(new HazardOpen(ClientId, mode, async () =>
        {
            _hazardCleared = mode == HazardMode.Confirm
                ? "Hazard assessment confirmed still accurate today."
                : "Hazard assessment done today.";
            await LoadAsync();
            await InvokeAsync(StateHasChanged);
        }));
    }

    private sealed record Slot(SaSigneeSide Side, string Title, string Need, AgreementSignatureDto? Signature);

    private sealed record PrimaryAct(string Label, Func<Task> Act, bool Off);
}
