/*
 * Shows a policy as a modal printable sheet and lets the user print it or, where the export
 * service allows, save it as a PDF. Open stores a Sheet, resets the save state and stamps the
 * export time, and BuildRenderTree draws the toolbar and the sheet from that stored record. After
 * that render, OnAfterRenderAsync moves focus onto the dialog once. Print and save both go through
 * a lazily imported script module, which receives the sheet element and the footer text. Saving
 * runs the module's prepare, the service's PDF save and the module's finish, and records its
 * progress in _act for the toolbar to show; Close clears the sheet so nothing renders, and
 * DisposeAsync finishes and releases the module.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Governance;
using Raldalio.Core.Governance;
using Raldalio.Client.Governance;
using EvtaRel.UI.Profile;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Governance;

/// <summary>
/// The printable policy sheet, raised as a modal over the screen. Renders its
/// own <see cref="GovPolicyText"/> against a <see cref="Sheet"/> handed to
/// <see cref="Open"/>, and prints or saves it through the export module.
/// </summary>
public class GovPolicyExport : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// What the sheet shows. The title, version and date also name a saved PDF.
    /// </summary>
    public sealed record Sheet(string Title, string Version, string Approval,
        IReadOnlyList<(string Key, string Value)> Facts,
        IReadOnlyList<PolicyBlock> Blocks, bool Numbered, DateTime? On,
        GovPolicyLogoDto? Logo = null,
        // The policy's subject on its own, printed above the clauses.
        // Null when the policy has no subject.
        string? Summary = null);

    [Inject] private IDocumentExport Export { get; set; } = default!;
    [Inject] private AuthFlow Auth { get; set; } = default!;
    [Inject] private IJSRuntime Js { get; set; } = default!;

    /// <summary>
    /// The sheet being shown; null while closed, and BuildRenderTree renders nothing then.
    /// </summary>
    private Sheet? _p;
    /// <summary>
    /// Progress of the current PDF save, reset to Idle by each Open.
    /// </summary>
    private Act _act;
    private string? _saved;
    /// <summary>
    /// Export time text, fixed when Open runs and reused on every render until the next Open.
    /// </summary>
    private string _stamp = string.Empty;
    private ElementReference _root, _sheet;
    private IJSObjectReference? _module;
    /// <summary>
    /// Set by Open and cleared by the first later render, so focus moves once per opening, not on
    /// every re-render.
    /// </summary>
    private bool _focus;

    private enum Act
    { Idle, Working, Done, Failed }

    // The picture formats the sheet will draw, not "image/*".
    private static readonly HashSet<string> Pictures =
        new(StringComparer.OrdinalIgnoreCase)
        { "image/png", "image/jpeg", "image/svg+xml", "image/gif", "image/webp" };

    // Assembled from the logo as a data URI; null unless it holds a picture
    // in one of the admitted formats.
    public static string? Source(GovPolicyLogoDto? logo)
        => logo is { Base64.Length: > 0, ContentType: not null } l
            && Pictures.Contains(l.ContentType)
                ? $"data:{l.ContentType};base64,{l.Base64}"
                : null;

    // The logo's organisation name, else the tenant's, else the product's.
    private string Organisation(Sheet p)
        => p.Logo?.OrganisationName is { Length: > 0 } n ? n
         : Auth.TenantName is { Length: > 0 } t ? t : "Raldalio";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // No sheet means the component stays empty; it only appears once Open has been given a
        // sheet.
        if (_p is not { } p)
            return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "rexp");
        builder.AddAttribute(2, "role", "dialog");
        builder.AddAttribute(3, "aria-modal", "true");
        builder.AddAttribute(4, "aria-label", "Export: " + p.Title);
        // tabindex -1 lets the dialog take focus from script without joining the tab order, so the
        // Escape key handler below receives keys.
        builder.AddAttribute(5, "tabindex", "-1");
        builder.AddAttribute(6, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
        // Keys pressed inside the dialog stop here, so page-level handlers underneath do not also
        // react while the modal is up.
        builder.AddEventStopPropagationAttribute(7, "onkeydown", true);
        builder.AddElementReferenceCapture(8, r => _root = r);

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "pexp-desk");

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "pexp-bar");
        builder.OpenElement(13, "b");
        builder.AddContent(14, p.Title);
        builder.CloseElement();
        builder.AddMarkupContent(15, "\n");
        builder.OpenElement(16, "i");
        builder.AddContent(17, p.Version);
        builder.CloseElement();
        builder.AddMarkupContent(18, "\n<span class=\"pexp-sp\"></span>");
        // Idle adds nothing here; each other state shows its own message, and the failed one
        // offers a retry that runs SaveAsync again.
        switch (_act)
        {
            case Act.Working:
                builder.AddMarkupContent(19, "<span class=\"pexp-act\" data-s=\"working\" role=\"status\">Making the PDF…</span>");
                break;
            case Act.Done:
                builder.OpenElement(20, "span");
                builder.AddAttribute(21, "class", "pexp-act");
                builder.AddAttribute(22, "data-s", "done");
                builder.AddAttribute(23, "role", "status");
                builder.AddContent(24, "Saved as ");
                // Only the file name is shown, not its folder; _saved is set by the same save step
                // that sets Done.
                builder.AddContent(25, Path.GetFileName(_saved));
                builder.OpenElement(26, "button");
                builder.AddAttribute(27, "type", "button");
                builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenSaved));
                builder.AddContent(29, "Open it");
                builder.CloseElement();
                builder.CloseElement();
                break;
            case Act.Failed:
                builder.OpenElement(30, "span");
                builder.AddAttribute(31, "class", "pexp-act");
                builder.AddAttribute(32, "data-s", "failed");
                builder.AddAttribute(33, "role", "alert");
                builder.AddContent(34, "The PDF could not be made.");
                builder.OpenElement(35, "button");
                builder.AddAttribute(36, "type", "button");
                builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
                builder.AddContent(38, "Try again");
                builder.CloseElement();
                builder.CloseElement();
                break;
        }
        builder.OpenElement(39, "button");
        builder.AddAttribute(40, "type", "button");
        builder.AddAttribute(41, "class", "pexp-bt");
        builder.AddAttribute(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
        builder.AddContent(43, "Close");
        builder.CloseElement();
        builder.AddMarkupContent(44, "\n");
        builder.OpenElement(45, "button");
        builder.AddAttribute(46, "type", "button");
        builder.AddAttribute(47, "class", "pexp-bt");
        builder.AddAttribute(48, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PrintAsync));
        builder.AddContent(49, "Print");
        builder.CloseElement();
        // The save button appears only when the export service reports it can save PDFs; Print is
        // always offered.
        if (Export.CanSavePdf)
        {
            builder.OpenElement(50, "button");
            builder.AddAttribute(51, "type", "button");
            builder.AddAttribute(52, "class", "pexp-bt");
            builder.AddAttribute(53, "data-p", "1");
            // Blazor drops the disabled attribute when false, so the button is greyed out only
            // while a save runs, backing up the guard in SaveAsync.
            builder.AddAttribute(54, "disabled", _act == Act.Working);
            builder.AddAttribute(55, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
            builder.AddContent(56, "Save as PDF");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(57, "\n\n");

        builder.OpenElement(58, "article");
        builder.AddAttribute(59, "class", "pexp-sheet rexp-sheet");
        builder.AddAttribute(60, "aria-label", p.Title);
        // _sheet is the article alone, without the toolbar, and it is the element handed to the
        // script for print and save.
        builder.AddElementReferenceCapture(61, r => _sheet = r);

        builder.OpenElement(62, "div");
        builder.AddAttribute(63, "class", "hd");
        builder.OpenElement(64, "div");
        builder.AddAttribute(65, "class", "hdt");
        // When the logo yields no usable data URI, the organisation name is printed as text in its
        // place.
        if (Source(p.Logo) is { } src)
        {
            builder.OpenElement(66, "img");
            builder.AddAttribute(67, "class", "gvp-xlogo");
            builder.AddAttribute(68, "src", src);
            builder.AddAttribute(69, "alt", Organisation(p));
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(70, "span");
            builder.AddAttribute(71, "class", "org");
            builder.AddContent(72, Organisation(p));
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(73, "\n");
        builder.OpenElement(74, "h1");
        builder.AddContent(75, p.Title);
        builder.CloseElement();
        builder.AddMarkupContent(76, "\n");
        builder.OpenElement(77, "p");
        builder.AddAttribute(78, "class", "forw");
        builder.AddContent(79, p.Version);
        builder.AddMarkupContent(80, " · ");
        builder.AddContent(81, p.Approval);
        builder.CloseElement();
        // The facts strip is left out when there are no facts, rather than drawing an empty row.
        if (p.Facts.Count > 0)
        {
            builder.OpenElement(82, "div");
            builder.AddAttribute(83, "class", "strip");
            // Reusing the same sequence numbers on each pass is how Blazor expects loop content to
            // be written for its diffing.
            foreach (var (key, value) in p.Facts)
            {
                builder.OpenElement(84, "span");
                builder.OpenElement(85, "b");
                builder.AddContent(86, key);
                builder.CloseElement();
                builder.AddContent(87, " ");
                builder.AddContent(88, value);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(89, "\n");

        // The clauses are drawn by GovPolicyText in paper mode, labelled with the policy title.
        builder.OpenComponent<GovPolicyText>(90);
        builder.AddComponentParameter(91, "Blocks", p.Blocks);
        builder.AddComponentParameter(92, "Numbered", p.Numbered);
        builder.AddComponentParameter(93, "Summary", p.Summary);
        builder.AddComponentParameter(94, "Paper", true);
        builder.AddComponentParameter(95, "Label", p.Title);
        builder.CloseComponent();
        builder.AddMarkupContent(96, "\n");

        builder.OpenElement(97, "div");
        builder.AddAttribute(98, "class", "ft");
        builder.OpenElement(99, "span");
        builder.AddContent(100, FooterLeft);
        builder.CloseElement();
        builder.OpenElement(101, "span");
        builder.AddContent(102, "Exported ");
        builder.AddContent(103, _stamp);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    public void Open(Sheet sheet)
    {
        _p = sheet;
        _act = Act.Idle;
        _saved = null;
        // The stamp is formatted with GovIndex.Nz as the culture, so the month name and AM/PM
        // marker come from that culture, not from the machine's.
        _stamp = DateTime.Now.ToString("d MMM yyyy, h:mm tt", GovIndex.Nz);
        _focus = true;
        StateHasChanged();
    }

    public void Close()
    {
        _p = null;
        StateHasChanged();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // This runs after every render; it does work only on the first render after Open and only
        // while a sheet is shown.
        if (!_focus || _p is null)
            return;
        // Cleared before the await, so a render that lands while focusing does not trigger a
        // second attempt.
        _focus = false;
        // FocusAsync throws JSException in environments without a document
        // (MAUI host, prerender); the sheet is still readable.
        try
        { await _root.FocusAsync(); }
        catch (JSException) { }
        catch (InvalidOperationException) { }
    }

    private void OnKeyDown(KeyboardEventArgs e)
    {
        if (e.Key == "Escape")
            Close();
    }

    /// <summary>
    /// Footer text passed to the script module; both fall back when no sheet is open, the mid text
    /// to null.
    /// </summary>
    private string FooterLeft => _p?.Title ?? string.Empty;
    private string? FooterMid => _p?.Version;

    /// <summary>
    /// The module is imported on first use and cached, so print, save and dispose share one
    /// instance.
    /// </summary>
    private async Task<IJSObjectReference> ModuleAsync()
        => _module ??= await Js.InvokeAsync<IJSObjectReference>(
            "import", "./_content/EvtaRel.UI/plan-export.js");

    private async Task PrintAsync()
    {
        // Printing leaves _act untouched, so the toolbar status from an earlier save stays as it
        // was.
        var m = await ModuleAsync();
        await m.InvokeVoidAsync("print", _sheet, FooterLeft, FooterMid);
    }

    private async Task SaveAsync()
    {
        // Returns early while a save is already running or when no sheet is open, so a second
        // click cannot start an overlapping save.
        if (_act == Act.Working || _p is not { } p)
            return;
        _act = Act.Working;
        // Rendering before the first await shows the working message and disables the button while
        // the script loads and the PDF is made.
        StateHasChanged();
        var m = await ModuleAsync();
        try
        {
            await m.InvokeVoidAsync("prepare", _sheet, FooterLeft, FooterMid);
            // The file name is built from "Policy", the title and version joined by ", ", and the
            // sheet's date or today when it has none; a policy titled Travel at version 3 gives
            // "Travel, 3" as the middle part.
            _saved = await Export.SavePdfAsync(
                RecordExportRules.FileName("Policy", p.Title + ", " + p.Version, p.On ?? DateTime.Today), false);
            // No StateHasChanged follows; the event callback that ran this handler re-renders the
            // component once the task completes, showing Done or Failed.
            _act = Act.Done;
        }
        catch (Exception)
        { _act = Act.Failed; }
        finally
        {
            // finish runs whether the save worked or not, and a script error here is swallowed so
            // it cannot overturn the Done or Failed state already set.
            try
            { await m.InvokeVoidAsync("finish"); }
            catch (JSException) { }
        }
    }

    /// <summary>
    /// Does nothing until a save has succeeded and recorded a path.
    /// </summary>
    private void OpenSaved()
    { if (_saved is { } p) Export.Open(p); }

    public async ValueTask DisposeAsync()
    {
        // If nothing was ever imported, there is no module to finish or release.
        if (_module is null)
            return;
        try
        {
            // finish is called before the module is released; both calls are skipped silently if
            // the circuit has already disconnected or the script throws.
            await _module.InvokeVoidAsync("finish");
            await _module.DisposeAsync();
        }
        catch (JSDisconnectedException) { }
        catch (JSException) { }
    }
}
