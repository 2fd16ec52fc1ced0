/*
 * Shows a settings drawer that reads the policy logo settings through the Logo delegate whenever
 * it opens, and lets the viewer switch two flags: whether the logo shows in the app and whether
 * new policies start numbered. OnParametersSetAsync notices the change from closed to open, clears
 * the word left by the last save and calls LoadAsync. The body then shows a loading state, an
 * error with a retry button, or both settings once the DTO is there. Each checkbox goes through
 * SaveAsync, which sends both flags together and writes them into the held DTO only when the
 * server accepts. While a save is running, _saving disables the checkboxes and SaveAsync ignores
 * any further save.
 */
using Raldalio.Client;
using Raldalio.Client.Governance;

using EvtaRel.UI.Components;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using Raldalio.Application.DTOs.Governance;

namespace EvtaRel.UI.Governance;

// The settings that hold for every policy: whether the logo shows above policies
// read in the app, and whether a new one starts numbered. The logo is the
// letterhead's own; an exported policy carries it either way.
public class GovPolicySettings : ComponentBase {

    /// <summary>
    /// Used only for saving; reading goes through the Logo delegate instead.
    /// </summary>
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    /// <summary>
    /// Index.Viewer.CanChange decides whether either checkbox can be used.
    /// </summary>
    [Parameter, EditorRequired] public GovIndex Index { get; set; } = null!;
    [Parameter] public bool Open { get; set; }
    [Parameter] public EventCallback OnClose { get; set; }

    // Read when the drawer opens, so it is what is there, which might have been
    // changed on the server by someone else since.
    [Parameter, EditorRequired] public Func<Task<GovPolicyLogoDto?>> Logo { get; set; } = null!;

    // Null while still being read or when it could not be, which is not the same
    // as there being no logo.
    private GovPolicyLogoDto? _logo;
    /// <summary>
    /// Set only when Logo returned null; while _logo is null it swaps the loading state for the
    /// error with a retry.
    /// </summary>
    private string? _failure;
    /// <summary>
    /// The word from the last save; a problem is shown in place of "Saved.", and both are cleared
    /// on each save and on each opening.
    /// </summary>
    private string? _problem;
    private bool _saving;
    private bool _saved;
    /// <summary>
    /// The Open value seen at the last parameter set, so that only the change from closed to open
    /// counts as an opening.
    /// </summary>
    private bool _wasOpen;

    protected override void BuildRenderTree(RenderTreeBuilder b) {
        b.OpenComponent<DsDrawer>(0);
        b.AddComponentParameter(1, "Open", Open);
        // Closing only asks the parent; Open is a parameter, so the drawer stays open until the
        // parent passes false.
        b.AddComponentParameter(2, "OnClose", EventCallback.Factory.Create(this, Close));
        b.AddComponentParameter(3, "Kicker", "Policies and documents");
        b.AddComponentParameter(4, "Title", "Policy settings");
        b.AddComponentParameter(5, "Subtitle", "These hold for every policy.");
        b.AddComponentParameter(6, "Wide", 1);
        b.AddComponentParameter(7, "Class", "gv-dw");
        b.AddAttribute(8, "Body", (RenderFragment)DrawerBody);
        b.CloseComponent();
    }

    private void DrawerBody(RenderTreeBuilder b) {
        b.OpenElement(9, "div"); b.AddAttribute(10, "class", "gv-dbody");
        b.OpenElement(11, "section");
        b.AddMarkupContent(12, "<div class=\"gv-sh\"><h3 class=\"gv-st\">Logo</h3></div>");
        // Three cases: no DTO with a failure gives the error, no DTO without one gives the loading
        // state (as on the first opening), and a DTO gives the settings.
        if (_logo is null) {
            if (_failure is { } failure) {
                b.OpenComponent<DsStateInlineError>(13);
                b.AddComponentParameter(14, "Title", "The logo did not load");
                b.AddComponentParameter(15, "Message", failure);
                b.AddAttribute(16, "ChildContent", (RenderFragment)(c => {
                    c.OpenElement(17, "button"); c.AddAttribute(18, "class", "pctl"); c.AddAttribute(19, "type", "button");
                    // Retrying runs LoadAsync again; the component renders anew once the callback
                    // completes.
                    c.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
                    c.AddContent(21, "Try again");
                    c.CloseElement();
                }));
                b.CloseComponent();
            }
            else {
                b.OpenComponent<DsStateLoading>(22);
                b.AddComponentParameter(23, "Label", "Reading the logo");
                b.CloseComponent();
            }
        }
        else LogoSetting(b, _logo);
        b.CloseElement();

        // The numbering flag lives in the same DTO, so this section appears only once it has been
        // read.
        if (_logo is { } logo) NumberingSection(b, logo);
        b.CloseElement();
    }

    private void LogoSetting(RenderTreeBuilder b, GovPolicyLogoDto logo) {
        b.OpenElement(24, "div"); b.AddAttribute(25, "class", "gvp-set");
        // Where Source gives nothing, "No logo yet" is shown, but the checkbox stays so the flag
        // can still be set.
        if (GovPolicyExport.Source(logo) is { } src) {
            b.OpenElement(26, "img"); b.AddAttribute(27, "class", "gvp-logo");
            b.AddAttribute(28, "src", src);
            // Falls back to a generic text when the organisation has no name.
            b.AddAttribute(29, "alt", logo.OrganisationName ?? "The organisation's logo");
            b.CloseElement();
        }
        else b.AddMarkupContent(30, "<span class=\"gv-v\" data-none=\"1\">No logo yet</span>");

        b.OpenComponent<DsInputCheckbox>(31);
        b.AddComponentParameter(32, "Label", "Show the logo above policies in the app");
        b.AddComponentParameter(33, "Checked", logo.InApp);
        b.AddComponentParameter(34, "CheckedChanged", EventCallback.Factory.Create<bool>(this, SetInAppAsync));
        // Disabled while any save runs, so the two checkboxes cannot send overlapping saves.
        b.AddComponentParameter(35, "Disabled", _saving || !Index.Viewer.CanChange);
        b.CloseComponent();
        b.AddMarkupContent(36, "\r\n                            ");
        b.OpenElement(37, "span"); b.AddAttribute(38, "class", "gv-k");
        // Follows the held flag, which changes only after a successful save.
        b.AddContent(39, logo.InApp ? "At the top of every policy read here." : "Policies read here show none.");
        b.AddMarkupContent(40, " An exported policy always carries it.\r\n                                It is the letterhead's logo, changed in Communications › Letters › Letterhead.");
        b.CloseElement();

        // A problem wins over "Saved."; SaveAsync never leaves both set.
        if (_problem is { } problem) {
            b.OpenElement(41, "span"); b.AddAttribute(42, "class", "gv-v");
            b.AddAttribute(43, "data-tone", "error"); b.AddAttribute(44, "role", "alert");
            b.AddContent(45, problem);
            b.CloseElement();
        }
        else if (_saved) b.AddMarkupContent(46, "<span class=\"gv-k\" role=\"status\">Saved.</span>");
        b.CloseElement();
    }

    private void NumberingSection(RenderTreeBuilder b, GovPolicyLogoDto logo) {
        b.OpenElement(47, "section");
        b.AddMarkupContent(48, "<div class=\"gv-sh\"><h3 class=\"gv-st\">Numbering</h3></div>\r\n                        ");
        b.OpenElement(49, "div"); b.AddAttribute(50, "class", "gvp-set");
        b.OpenComponent<DsInputCheckbox>(51);
        b.AddComponentParameter(52, "Label", "Number the headings and clauses of a new policy");
        b.AddComponentParameter(53, "Checked", logo.NumberedDefault);
        b.AddComponentParameter(54, "CheckedChanged", EventCallback.Factory.Create<bool>(this, SetNumberedAsync));
        b.AddComponentParameter(55, "Disabled", _saving || !Index.Viewer.CanChange);
        b.CloseComponent();
        b.AddMarkupContent(56, "\r\n                            ");
        b.OpenElement(57, "span"); b.AddAttribute(58, "class", "gv-k");
        b.AddContent(59, logo.NumberedDefault
            ? "A policy written here starts with headings 1, 2, 3 and the clauses under them 1.1, 1.2."
            : "A policy written here starts plain, with no numbers.");
        b.AddContent(60, " An imported policy starts as its file has it. Each policy can be changed where it is written, and existing policies stay as they are.");
        b.CloseElement();
        b.CloseElement();
        b.CloseElement();
    }

    protected override async Task OnParametersSetAsync() {

        // Only on opening, and reset, so a stale word from the last time is gone.
        var opening = Open && !_wasOpen; _wasOpen = Open;
        // For example, Open going false to true reloads, true to true does nothing even when other
        // parameters change, and true to false only records the close so the next opening reloads.
        if (!opening) return;
        _problem = null; _saved = false;
        await LoadAsync();
    }

    private async Task LoadAsync() {
        _failure = null;
        // Logo is called afresh each time; a null result counts as a failure, not as "no logo".
        _logo = await Logo();
        if (_logo is null) _failure = "Raldalio could not be reached, or it is older than this app.";
    }

    private Task Close() => OnClose.InvokeAsync();

    /// <summary>
    /// Both flags are always sent together; the one not being changed comes from the held DTO, so
    /// with InApp true and NumberedDefault false, unticking the logo sends false and false.
    /// </summary>
    private Task SetInAppAsync(bool inApp) => _logo is null
        ? Task.CompletedTask
        : SaveAsync(inApp, _logo.NumberedDefault);

    private Task SetNumberedAsync(bool numbered) => _logo is null
        ? Task.CompletedTask
        : SaveAsync(_logo.InApp, numbered);

    private async Task SaveAsync(bool inApp, bool numbered) {

        // Kept in a local so the write-back after the await goes into the DTO that was read when
        // the save began.
        var logo = _logo;
        if (logo is null || _saving) return;
        _saving = true; _problem = null; _saved = false;
        try {
            // Any exception here becomes a _problem message, and the finally clears _saving either
            // way.
            var result = await Api.SaveGovPolicyLogoAsync(new() { InApp = inApp, NumberedDefault = numbered });
            // Only on success does the held DTO change; after a refusal the checkbox renders its
            // old value again.
            if (result.Ok) {
                logo.InApp = inApp;
                logo.NumberedDefault = numbered;
                _saved = true;
            }
            else _problem = result.Problem;
        }
        catch (Exception ex) { _problem = "The setting was not saved: " + ex.ToUserMessage(); }
        finally { _saving = false; }
    }
}
