using Raldalio.Application.DTOs.PlatformAdmin;
using Raldalio.Client;
using Raldalio.Client.ValraNix;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.ValraNix;

/// <summary>
/// The slide-up drawer that switches a module on or off for a tenant, and says what that means first.
///
/// It reads the switch's effect from the server before the body is drawn, and asks why the switch is made.
/// A turn-off the server would refuse shows its reason in the drawer. A turn-off that turns up older
/// installs while it is being made asks again before it goes ahead.
/// </summary>
public class OrganisationSwitchDrawer : ComponentBase
{
    /// <summary>Which organisation the module belongs to.</summary>
    [Parameter, EditorRequired] public Guid TenantId { get; set; }

    /// <summary>The switch being asked about, or <see langword="null"/> when the drawer is closed.</summary>
    [Parameter] public SwitchTarget? Target { get; set; }

    /// <summary>Closes the drawer. The parent clears <see cref="Target"/> here.</summary>
    [Parameter, EditorRequired] public EventCallback OnClose { get; set; }

    /// <summary>Given the result, so the caller can refresh what it shows.</summary>
    [Parameter, EditorRequired] public EventCallback<ModuleSwitchResultDto> OnSwitched { get; set; }

    /// <summary>The organisation's name, for the sentences.</summary>
    [Parameter, EditorRequired] public string Organisation { get; set; } = string.Empty;

    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    private string TitleText => Target is null ? string.Empty
        : OrganisationSwitchRules.Title(Target.Name, Target.On, Organisation);
    private string? CommitText => Target is null ? null : OrganisationSwitchRules.Commit(Target.Name, Target.On);
    private string KeepText => Target is null ? "Cancel" : OrganisationSwitchRules.Keep(Target.Name, Target.On);

    private string _reason = string.Empty;

    /// <summary>
    /// What the drawer read about when it last read, so it reads again only when it is asked about another
    /// switch.
    /// </summary>
    private SwitchTarget? _readFor;

    /// <summary>
    /// Which of the drawer's reads is the current one. Every read carries the number it was asked under,
    /// and an answer that no longer matches is set down without being shown.
    /// </summary>
    private int _version;

    /// <summary>True while the effect is being read. A failure shows where the effect would be.</summary>
    private bool _reading;

    /// <summary>Why the effect could not be read, or <see langword="null"/>.</summary>
    private string? _previewFailure;

    private ModuleSwitchPreviewDto? _preview;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The drawer stays in the tree when closed; Open follows Target, so clearing Target in the
        // parent is what hides it.
        builder.OpenComponent<DsDrawer>(0);
        builder.AddComponentParameter(1, "Open", Target is not null);
        builder.AddComponentParameter(2, "OnClose", EventCallback.Factory.Create(this, CloseAsync));
        builder.AddComponentParameter(3, "Kicker", "Modules");
        builder.AddComponentParameter(4, "Title", TitleText);
        builder.AddComponentParameter(5, "Subtitle", Target?.Line);
        // Only a turn-off is drawn as dangerous; a closed drawer is not.
        builder.AddComponentParameter(6, "Danger", Target is { On: false });
        builder.AddComponentParameter(7, "SaveLabel", CommitText);
        builder.AddComponentParameter(8, "CancelLabel", KeepText);
        builder.AddComponentParameter(9, "BusyLabel", "Switching…");
        builder.AddComponentParameter(10, "Busy", _busy);
        // Save stays off until the effect has been read and the reason meets the rules, so a
        // failed or pending read never lets a switch go out.
        builder.AddComponentParameter(11, "CanSave", OrganisationSwitchRules.CanCommit(_preview, _reason));
        builder.AddComponentParameter(12, "Failure", _failure);
        // Typed text marks the drawer dirty, so closing it with a reason written can be caught by
        // the drawer.
        builder.AddComponentParameter(13, "Dirty", !string.IsNullOrWhiteSpace(_reason));
        builder.AddComponentParameter(14, "TrackAs", TitleText);
        builder.AddComponentParameter(15, "OnSave", EventCallback.Factory.Create(this, SwitchAsync));
        builder.AddAttribute(16, "ChildContent", (RenderFragment)BuildBody);
        builder.CloseComponent();
    }

    /// <summary>The drawer's body: loading, a failed read, or what the switch would do and why it is made.</summary>
    private void BuildBody(RenderTreeBuilder builder)
    {
        // Nothing is drawn in the body while the drawer is closed.
        if (Target is not { } target)
        {
            return;
        }

        // Reading comes before failure and preview, so a retry shows loading even though the last
        // failure is cleared only as it starts.
        if (_reading)
        {
            builder.OpenComponent<DsStateLoading>(17);
            builder.AddComponentParameter(18, "Lines", 5);
            builder.AddComponentParameter(19, "Label", "Reading what the switch would do");
            builder.CloseComponent();
            return;
        }

        if (_previewFailure is { } failure)
        {
            builder.OpenComponent<DsStateInlineError>(20);
            builder.AddComponentParameter(21, "Title", "What the switch would do could not be read");
            builder.AddComponentParameter(22, "Message", failure);
            builder.AddAttribute(23, "ChildContent", (RenderFragment)(retry =>
            {
                retry.OpenElement(24, "button");
                retry.AddAttribute(25, "class", "pctl");
                retry.AddAttribute(26, "type", "button");
                // Retry runs the same read, which takes a new version and so outdates any answer
                // still on its way.
                retry.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ReadAsync));
                retry.AddContent(28, "Try again");
                retry.CloseElement();
            }));
            builder.CloseComponent();
            return;
        }

        // With no preview and no failure there is nothing to show yet, such as before the first
        // read has begun.
        if (_preview is not { } preview)
        {
            return;
        }

        var what = OrganisationSwitchRules.WhatGroup(target.Name, target.On, Organisation);
        var open = OrganisationSwitchRules.OpenGroup(target.Name, target.On);
        var permissions = OrganisationSwitchRules.PermissionsLine(preview);

        builder.OpenElement(29, "p");
        builder.AddAttribute(30, "class", "dnote");
        builder.AddContent(31, OrganisationSwitchRules.Lead(target.Name, target.On, Organisation));
        builder.CloseElement();

        if (!string.IsNullOrEmpty(preview.Note))
        {
            builder.OpenElement(32, "p");
            builder.AddAttribute(33, "class", "dnote");
            builder.AddAttribute(34, "data-tone", "warn");
            builder.AddContent(35, preview.Note);
            builder.CloseElement();
        }

        builder.OpenElement(36, "div");
        builder.AddAttribute(37, "class", "dgroup");
        builder.OpenElement(38, "span");
        builder.AddContent(39, what.Item1);
        builder.CloseElement();
        builder.OpenElement(40, "span");
        builder.AddContent(41, what.Item2);
        builder.CloseElement();
        builder.CloseElement();

        // The list is left out entirely when it would be empty, rather than drawn as an empty ul.
        if (preview.Hides.Count > 0 || permissions is not null)
        {
            builder.OpenElement(42, "ul");
            builder.AddAttribute(43, "class", "dconf-rules");
            foreach (var hidden in preview.Hides)
            {
                builder.OpenElement(44, "li");
                builder.AddContent(45, hidden);
                builder.CloseElement();
            }
            if (permissions is not null)
            {
                builder.OpenElement(46, "li");
                builder.AddContent(47, permissions);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        if (!string.IsNullOrEmpty(preview.HidesNothingYet))
        {
            builder.OpenElement(48, "p");
            builder.AddAttribute(49, "class", "dnote");
            builder.AddContent(50, preview.HidesNothingYet);
            builder.CloseElement();
        }

        builder.OpenElement(51, "div");
        builder.AddAttribute(52, "class", "dgroup");
        builder.OpenElement(53, "span");
        builder.AddContent(54, open.Item1);
        builder.CloseElement();
        builder.OpenElement(55, "span");
        builder.AddContent(56, open.Item2);
        builder.CloseElement();
        builder.CloseElement();

        // Sequence 57 is skipped; sequence numbers only need to stay fixed and rising within this
        // method, so gaps are harmless.
        builder.OpenElement(58, "p");
        builder.AddAttribute(59, "class", "dnote");
        builder.AddContent(60, OrganisationSwitchRules.OpenNow(preview));
        builder.CloseElement();

        // A turn-on says what it sets up; a turn-off instead says what older installs it meets.
        if (target.On)
        {
            builder.OpenElement(61, "div");
            builder.AddAttribute(62, "class", "dgroup");
            builder.OpenElement(63, "span");
            builder.AddContent(64, OrganisationSwitchRules.SetsUpGroup.Item1);
            builder.CloseElement();
            builder.OpenElement(65, "span");
            builder.AddContent(66, OrganisationSwitchRules.SetsUpGroup.Item2);
            builder.CloseElement();
            builder.CloseElement();
            foreach (var line in OrganisationSwitchRules.SetsUp(preview))
            {
                builder.OpenElement(67, "p");
                builder.AddAttribute(68, "class", "dnote");
                builder.AddContent(69, line);
                builder.CloseElement();
            }
        }
        else
        {
            builder.OpenElement(70, "div");
            builder.AddAttribute(71, "class", "dgroup");
            builder.OpenElement(72, "span");
            builder.AddContent(73, OrganisationSwitchRules.OlderGroup.Item1);
            builder.CloseElement();
            builder.OpenElement(74, "span");
            builder.AddContent(75, OrganisationSwitchRules.OlderGroup.Item2);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(77, "p");
            builder.AddAttribute(78, "class", "dnote");
            // A null value drops the attribute, so the note takes the warning tone only when the
            // older installs call for it.
            builder.AddAttribute(79, "data-tone", OrganisationSwitchRules.OlderWarns(preview) ? "warn" : null);
            builder.AddContent(80, OrganisationSwitchRules.Older(preview));
            builder.CloseElement();

            if (!string.IsNullOrEmpty(preview.OlderInstalls.NotCounted))
            {
                builder.OpenElement(81, "p");
                builder.AddAttribute(82, "class", "dnote");
                builder.AddContent(83, preview.OlderInstalls.NotCounted);
                builder.CloseElement();
            }
        }

        if (!string.IsNullOrEmpty(preview.Refusal))
        {
            builder.OpenElement(84, "p");
            builder.AddAttribute(85, "class", "dnote");
            builder.AddAttribute(86, "data-tone", "bad");
            builder.AddAttribute(87, "role", "alert");
            builder.AddContent(88, preview.Refusal);
            builder.CloseElement();
        }

        builder.OpenElement(89, "label");
        builder.AddAttribute(90, "class", "dfield");
        builder.OpenElement(91, "span");
        builder.AddAttribute(92, "class", "dlab");
        builder.OpenElement(93, "span");
        builder.AddContent(94, "Why");
        builder.CloseElement();
        builder.OpenElement(95, "span");
        builder.AddContent(96, OrganisationSwitchRules.ReasonBeside(Organisation));
        builder.CloseElement();
        builder.CloseElement();

        // The 500 limit is enforced by the browser only; the reason is trimmed, not cut, before it
        // is sent.
        builder.OpenElement(98, "textarea");
        builder.AddAttribute(99, "rows", "3");
        builder.AddAttribute(100, "maxlength", 500);
        builder.AddAttribute(101, "aria-label", OrganisationSwitchRules.ReasonAria(target.Name, target.On));
        builder.AddAttribute(102, "disabled", _busy);
        builder.AddAttribute(103, "value", BindConverter.FormatValue(_reason));
        // Binding on input, not change, keeps CanSave and Dirty current with every keystroke.
        builder.AddAttribute(104, "oninput", EventCallback.Factory.CreateBinder(this, value => _reason = value ?? string.Empty, _reason));
        // Tells the renderer the browser edits value itself, so a re-render does not overwrite
        // what is being typed.
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Read again when a different switch is asked about, and nowhere else.
    ///
    /// The effect and any failure read last time, and what somebody had typed about it, belong to the
    /// switch that was asked about, so they are cleared before another one is read.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // Compares records by value, so a parent passing a new but equal target does not reread or
        // wipe the reason.
        if (Target == _readFor)
        {
            return;
        }

        _readFor = Target;
        _preview = null;
        _previewFailure = null;
        _failure = null;
        _reason = string.Empty;
        // An older-installs confirmation given for one switch must not carry over to the next one.
        _olderAnswered = false;
        // A switch still running for the old target would otherwise leave the new one looking
        // busy.
        _busy = false;
        if (Target is not null)
        {
            await ReadAsync();
        }
    }

    /// <summary>
    /// Reads what the switch would do, and keeps why when it could not be read.
    /// </summary>
    private async Task ReadAsync()
    {
        if (Target is not { } target)
        {
            return;
        }

        // Taking the number before the await lets any later read, including a retry, mark this one
        // as stale.
        var version = ++_version;
        _reading = true;
        _previewFailure = null;
        try
        {
            var preview = await Api.PreviewModuleSwitchAsync(TenantId, target.Key, target.On);
            // A stale answer is dropped whole, so it can neither replace the newer preview nor
            // clear its loading state.
            if (version != _version)
            {
                return;
            }
            _preview = preview;
        }
        catch (Exception ex)
        {
            if (version != _version)
            {
                return;
            }
            _previewFailure = ex.ToUserMessage();
        }
        finally
        {
            // Only the current read clears the loading flag; a stale one finishing early would
            // otherwise show an empty body while the newer read is still out.
            if (version == _version)
            {
                _reading = false;
            }
        }
    }

    private string? _failure;
    private bool _olderAnswered;
    private bool _busy;

    /// <summary>
    /// Asks the server to make the switch, and says what it did.
    ///
    /// A turn-off confirms older installs when there are any, or when the server has already asked about
    /// them once. A switch that went through, or found nothing to change, clears the reason and hands the
    /// result on; anything else that was not saved says why.
    /// </summary>
    private async Task SwitchAsync()
    {
        // Checks CanCommit again because the event can arrive after the reason or preview changed
        // since the last render.
        if (Target is not { } target || _preview is not { } preview || !OrganisationSwitchRules.CanCommit(preview, _reason))
        {
            return;
        }

        _busy = true;
        _failure = null;
        try
        {
            var result = await Api.SwitchOrganisationModuleAsync(TenantId, target.Key, new SwitchModuleRequest
            {
                On = target.On,
                Reason = _reason.Trim(),
                ConfirmOlder = !target.On && (preview.OlderInstalls.Count > 0 || _olderAnswered),
            });

            switch (result.Status)
            {
                case ModuleSwitchStatus.Switched:
                case ModuleSwitchStatus.NothingToChange:
                    // Cleared before the callback so the drawer is not dirty when the parent
                    // closes it.
                    _reason = string.Empty;
                    await OnSwitched.InvokeAsync(result);
                    return;

                case ModuleSwitchStatus.OlderVersionsOpen:
                    // Older installs turned up between reading the drawer and committing. Ask again,
                    // rather than report a failure somebody could do nothing about.
                    _olderAnswered = true;
                    // The preview is changed in place, so the older-installs text shows the
                    // server's new count on the next render.
                    if (result.OlderInstalls is { } fresh)
                    {
                        preview.OlderInstalls = fresh;
                    }
                    _failure = OrganisationSwitchRules.OlderAgain(result, target.Name);
                    return;

                default:
                    _failure = OrganisationSwitchRules.NotSaved(result);
                    return;
            }
        }
        catch (Exception ex)
        {
            _failure = ex.ToUserMessage();
        }
        finally
        {
            // Cleared on every path, including the early returns inside the switch.
            _busy = false;
        }
    }

    /// <summary>
    /// Clears what somebody had typed, then closes the drawer.
    /// </summary>
    private async Task CloseAsync()
    {
        _reason = string.Empty;
        await OnClose.InvokeAsync();
    }

    /// <summary>
    /// What this drawer is enabling or disabling.
    ///
    /// <see cref="Key"/> is what the server is asked for. <see cref="Name"/> is the switch's name, used in
    /// the drawer's sentences. <see cref="Line"/> is the drawer's second line. <see cref="On"/> says which
    /// way the switch goes.
    /// </summary>
    public sealed record SwitchTarget(string Key, string Name, string Line, bool On);
}
