/*
 * Renders the organisation's email and text settings and routes each edit into a draft owned by
 * the parent. Field edits (from name, from address, reply choice, text key and secret, text
 * removal) go through Changed, which updates the draft first and then raises OnChanged. Domain
 * add, check and remove go through StepAsync, which lets one step run at a time via _busy and
 * holds its outcome in _problem. It raises OnChanged once a step has run. Rendering reads both the
 * draft's working values and its Saved snapshot to choose which rows, chips and buttons appear. A
 * half-typed domain is reported to the editor registry through a callback registered in
 * OnInitialized and released in Dispose.
 */
using Raldalio.Application.DTOs.Comms;
using Raldalio.Client;
using Raldalio.Core.Comms;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Admin;

/// <summary>Email and texts: the sender, domain verification and the text account.</summary>
public class CommsSetupSection : ComponentBase, IDisposable
{
    [Inject] private EditorRegistry Editors { get; set; } = default!;
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;
    /// <summary>
    /// Optional. When no lifetime is cascaded, OnInitialized passes CancellationToken.None instead
    /// of a window-closed token.
    /// </summary>
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }

    /// <summary>The draft, which belongs to the parent, along with whether anything has changed.</summary>
    [Parameter, EditorRequired] public CommsSetupDraft Draft { get; set; } = default!;

    /// <summary>Raised after a domain step, so the parent can tell whether the draft has changed.</summary>
    [Parameter] public EventCallback OnChanged { get; set; }

    /// <summary>The step in hand; null when none is, so clicking a second step cannot overlap the first.</summary>
    private string? _busy;

    /// <summary>A step's outcome, kept by the section instead of thrown past it.</summary>
    private string? _problem;

    /// <summary>The domain just brought to Checked, for the line to say "now" once.</summary>
    private string? _checked;

    /// <summary>The domain being added, kept here rather than in the draft: it does not outlive the page.</summary>
    private string _domain = "";

    /// <summary>
    /// Handle returned by Editors.Track. It is held only so that Dispose can release it.
    /// </summary>
    private IDisposable? _tracked;

    protected override void OnInitialized()
    {
        // The callback reads _domain whenever it is invoked, so it reflects the box's current
        // text. For example, "  " trims to empty and gives null, while "a.nz" gives the label.
        // Only the domain box is reported here, because the other fields live in the parent's
        // draft.
        _tracked = Editors.Track(
            () => _domain.Trim().Length > 0 ? "Email and texts (domain to add)" : null,
            Lifetime?.Closed ?? CancellationToken.None);
    }

    /// <summary>
    /// The null-conditional covers a Dispose that runs before OnInitialized has set the handle.
    /// </summary>
    public void Dispose() => _tracked?.Dispose();

    /// <summary>
    /// The mutation runs synchronously before the parent is told. The parent's handler therefore
    /// always sees the draft already updated. Domain steps do not use this; StepAsync raises
    /// OnChanged itself.
    /// </summary>
    private async Task Changed(Action change)
    {
        change();
        await OnChanged.InvokeAsync();
    }

    private Task PickReplies(ChangeEventArgs e)
    {
        // A missing value, a non-number, or a number not defined in CommsReplies is ignored
        // without touching the draft or raising OnChanged. Option values are written as
        // (int)(byte)choice when rendering, so a real pick parses back to the same member.
        if (!int.TryParse(e.Value?.ToString(), out var v) || !Enum.IsDefined((CommsReplies)(byte)v))
            return Task.CompletedTask;
        return Changed(() => Draft.SetReplies((CommsReplies)(byte)v));
    }

    private async Task OnDomainKey(KeyboardEventArgs e)
    {
        // Only Enter adds; every other key is ignored. This path skips the button's disabled
        // check, so the busy guard in StepAsync is what stops overlapping adds. The text is passed
        // to the draft as typed.
        if (e.Key == "Enter")
            await AddAsync();
    }

    /// <summary>
    /// "+" is the busy key for adding, and rendering compares against it to label the add button
    /// "Adding…".
    /// </summary>
    private Task AddAsync() => StepAsync("+", async () =>
    {
        var problem = await Draft.AddDomainAsync(Api, _domain);
        // The box is cleared only on success, so after a problem the typed domain stays there to
        // be corrected.
        if (problem is null)
            _domain = "";
        return problem;
    });

    private Task CheckAsync(string domain) => StepAsync(domain, async () =>
    {
        // Cleared before the check starts, so a failed check, or a check on another domain, stops
        // any earlier "now" from showing.
        _checked = null;
        var problem = await Draft.CheckDomainAsync(Api, domain);
        // Only a successful check marks the domain. Rendering passes true to CheckedLine just for
        // the row whose name equals _checked.
        if (problem is null)
            _checked = domain;
        return problem;
    });

    /// <summary>
    /// The busy key is the domain itself, the same key CheckAsync uses. The draft's returned
    /// message (null on success) goes straight to StepAsync.
    /// </summary>
    private Task RemoveAsync(string domain) => StepAsync(domain, () => Draft.RemoveDomainAsync(Api, domain));

    private async Task StepAsync(string busy, Func<Task<string?>> step)
    {
        // A second click while any step is running is dropped, and OnChanged is not raised for it.
        if (_busy is not null)
            return;
        // Busy is set and the previous problem cleared before the first await. The render Blazor
        // does while the step is pending therefore disables every step button and hides the old
        // message.
        _busy = busy;
        _problem = null;
        try
        {
            // A step returns null on success or a message to show, which becomes the new _problem.
            _problem = await step();
        }
        catch (Exception ex)
        {
            // Exceptions become a message here instead of leaving the section, so one failing call
            // leaves the rest of the page working.
            _problem = ex.ToUserMessage();
        }
        finally
        {
            // Clearing in finally re-enables the buttons whether the step succeeded, returned a
            // problem or threw.
            _busy = null;
        }
        // Raised after busy is cleared and for failed steps as well, so the parent can re-read the
        // draft in every outcome.
        await OnChanged.InvokeAsync();
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Section heading with the fixed explanatory text.
        __builder.OpenComponent<EvtaRel.UI.Components.DsCardHead>(0);
        __builder.AddComponentParameter(1, "Title", "Email and texts");
        __builder.AddComponentParameter(2, "Class", "stg-sec-head");
        __builder.AddAttribute(3, "About", (RenderFragment)((__builder2) => {
            __builder2.AddMarkupContent(4, "<p>Who your organisation\u0027s emails and texts come from. Emails go from your own address, on a domain your organisation has verified, and texts on your own text account. Nothing is shared with any other organisation.</p>");
        }));
        __builder.CloseComponent();
        // Demo organisations get a fixed warning row above the settings.
        if (Draft.Saved.Demo)
        {
            __builder.AddMarkupContent(5, "<div class=\"stg-row\" data-fixed=\"1\" data-tone=\"warn\"><span class=\"stg-fixed\">A demo organisation: nothing it sends leaves the server. Each email and text is written to the server log.</span></div>");
        }
        __builder.AddMarkupContent(6, "<div class=\"stg-g\">Emails come from</div>\r\n");
        __builder.OpenElement(7, "div");
        __builder.AddAttribute(8, "class", "stg-row");
        // Both sender rows share SenderChanged, so editing either the name or the address marks
        // both as changed.
        __builder.AddAttribute(9, "data-changed", Draft.SenderChanged ? "1" : "0");
        __builder.AddMarkupContent(10, "<span class=\"stg-nmw\"><span class=\"stg-name\"><span class=\"stg-nm\">From name</span></span>\r\n        <span class=\"stg-cap\" id=\"stg-cap-fromname\">What people see as the sender. Your organisation\'s name until you set one.</span></span>\r\n    ");
        __builder.OpenElement(11, "input");
        __builder.AddAttribute(12, "class", "stg-search cms-in");
        __builder.AddAttribute(13, "aria-label", "From name");
        __builder.AddAttribute(14, "aria-describedby", "stg-cap-fromname");
        // The saved organisation name shows as the placeholder while From name is empty, matching
        // the caption's wording.
        __builder.AddAttribute(15, "placeholder", Draft.Saved.OrganisationName);
        __builder.AddAttribute(16, "value", Draft.FromName);
        __builder.AddAttribute(17, "maxlength", 200);
        // Each keystroke goes through Changed, so the parent is notified on every input event, not
        // only on blur.
        __builder.AddAttribute(18, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => Changed(() => Draft.SetFromName(e.Value?.ToString() ?? string.Empty))));
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(19, "\r\n");
        __builder.OpenElement(20, "div");
        __builder.AddAttribute(21, "class", "stg-row");
        __builder.AddAttribute(22, "data-changed", Draft.SenderChanged ? "1" : "0");
        __builder.OpenElement(23, "span");
        __builder.AddAttribute(24, "class", "stg-nmw");
        __builder.OpenElement(25, "span");
        __builder.AddAttribute(26, "class", "stg-name");
        __builder.AddMarkupContent(27, "<span class=\"stg-nm\">From address</span>");
        // The verification chip appears only for a non-blank address that has not been edited. Its
        // Verified state therefore always describes the saved address, never a draft one.
        if (!string.IsNullOrWhiteSpace(Draft.FromAddress) && !Draft.SenderChanged)
        {
            __builder.OpenComponent<EvtaRel.UI.Components.DsChip>(28);
            __builder.AddComponentParameter(29, "Label", Draft.Saved.FromVerified ? "Verified" : "Not verified yet");
            __builder.AddComponentParameter(30, "Tone", "info");
            __builder.CloseComponent();
        }
        __builder.CloseElement();
        __builder.AddMarkupContent(31, "\r\n        ");
        __builder.OpenElement(32, "span");
        __builder.AddAttribute(33, "class", "stg-cap");
        __builder.AddAttribute(34, "id", "stg-cap-fromaddress");
        __builder.AddContent(35, Draft.FromCaption);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(36, "\r\n    ");
        __builder.OpenElement(37, "input");
        __builder.AddAttribute(38, "class", "stg-search cms-in");
        __builder.AddAttribute(39, "type", "email");
        __builder.AddAttribute(40, "aria-label", "From address");
        __builder.AddAttribute(41, "aria-describedby", "stg-cap-fromaddress");
        __builder.AddAttribute(42, "placeholder", "office@yourdomain.co.nz");
        __builder.AddAttribute(43, "value", Draft.FromAddress);
        __builder.AddAttribute(44, "maxlength", 254);
        __builder.AddAttribute(45, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => Changed(() => Draft.SetFromAddress(e.Value?.ToString() ?? string.Empty))));
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(46, "\r\n");
        __builder.OpenElement(47, "div");
        __builder.AddAttribute(48, "class", "stg-row");
        __builder.AddAttribute(49, "data-fixed", "1");
        __builder.OpenElement(50, "span");
        __builder.AddAttribute(51, "class", "stg-cap");
        __builder.AddContent(52, "Shown as: ");
        // Preview of the combined sender line as the draft currently stands.
        __builder.AddContent(53, Draft.FromLine);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(54, "\r\n");
        __builder.OpenElement(55, "div");
        __builder.AddAttribute(56, "class", "stg-row");
        __builder.AddAttribute(57, "data-changed", Draft.RepliesChanged ? "1" : "0");
        __builder.OpenElement(58, "span");
        __builder.AddAttribute(59, "class", "stg-nmw");
        __builder.AddMarkupContent(60, "<span class=\"stg-name\"><span class=\"stg-nm\">Replies go to</span></span>\r\n        ");
        __builder.OpenElement(61, "span");
        __builder.AddAttribute(62, "class", "stg-cap");
        __builder.AddAttribute(63, "id", "stg-cap-replies");
        __builder.AddContent(64, Draft.RepliesCaption);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(65, "\r\n    ");
        __builder.OpenElement(66, "select");
        __builder.AddAttribute(67, "class", "stg-sel");
        __builder.AddAttribute(68, "aria-label", "Replies go to");
        __builder.AddAttribute(69, "aria-describedby", "stg-cap-replies");
        // The select's value and each option's value use the same (int)(byte) conversion, so the
        // current choice matches exactly one option.
        __builder.AddAttribute(70, "value", (int)(byte)Draft.Replies);
        __builder.AddAttribute(71, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, PickReplies));
        // One option per value defined in CommsReplies, labelled by CommsSenderRules.RepliesWord.
        foreach (var choice in Enum.GetValues<CommsReplies>())
        {
            __builder.OpenElement(72, "option");
            __builder.AddAttribute(73, "value", (int)(byte)choice);
            __builder.AddAttribute(74, "selected", choice == Draft.Replies);
            __builder.AddContent(75, CommsSenderRules.RepliesWord(choice));
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(76, "\r\n\r\n");
        __builder.OpenElement(77, "div");
        __builder.AddAttribute(78, "class", "stg-g");
        __builder.AddContent(79, "Domains");
        __builder.OpenElement(80, "span");
        __builder.AddAttribute(81, "class", "stg-gn");
        // The count and the list below both read Draft.Saved.Domains, not a working copy.
        __builder.AddContent(82, Draft.Saved.Domains.Count);
        __builder.CloseElement();
        __builder.CloseElement();
        // When domains cannot be managed, the server's note (or a fixed fallback) is shown, and
        // the add row further down is left out.
        if (!Draft.Saved.CanManageDomains)
        {
            __builder.OpenElement(83, "div");
            __builder.AddAttribute(84, "class", "stg-row");
            __builder.AddAttribute(85, "data-fixed", "1");
            __builder.OpenElement(86, "span");
            __builder.AddAttribute(87, "class", "stg-fixed");
            __builder.AddContent(88, Draft.Saved.DomainsNote ?? "Email is not set up on this server, so no domain can be added.");
            __builder.CloseElement();
            __builder.CloseElement();
        }
        else if (Draft.Saved.DomainsNote is { } note)
        {
            __builder.OpenElement(89, "div");
            __builder.AddAttribute(90, "class", "stg-row");
            __builder.AddAttribute(91, "data-fixed", "1");
            __builder.OpenElement(92, "span");
            __builder.AddAttribute(93, "class", "stg-cap");
            __builder.AddContent(94, note);
            __builder.CloseElement();
            __builder.CloseElement();
        }
        foreach (var d in Draft.Saved.Domains)
        {
            __builder.OpenElement(95, "div");
            __builder.AddAttribute(96, "class", "stg-row cms-dom");
            // A null attribute value is omitted by Blazor, so verified domains carry no data-tone
            // and every other status gets "warn".
            __builder.AddAttribute(97, "data-tone", d.Status == CommsDomainStatus.Verified ? null : "warn");
            __builder.OpenElement(98, "span");
            __builder.AddAttribute(99, "class", "stg-nmw");
            __builder.OpenElement(100, "span");
            __builder.AddAttribute(101, "class", "stg-name");
            __builder.OpenElement(102, "span");
            __builder.AddAttribute(103, "class", "stg-nm");
            __builder.AddContent(104, d.Domain);
            __builder.CloseElement();
            __builder.OpenComponent<EvtaRel.UI.Components.DsChip>(105);
            __builder.AddComponentParameter(106, "Label", CommsSetupDraft.DomainLine(d));
            __builder.AddComponentParameter(107, "Tone", "info");
            __builder.CloseComponent();
            __builder.CloseElement();
            // Setup instructions and the last-checked line appear only for domains not yet
            // verified.
            if (d.Status != CommsDomainStatus.Verified)
            {
                __builder.OpenElement(108, "span");
                __builder.AddAttribute(109, "class", "stg-cap");
                __builder.AddContent(110, "Your IT adds these three records where ");
                __builder.AddContent(111, d.Domain);
                __builder.AddContent(112, "\'s DNS is kept, then press Check now. The email provider can take up to a day to see them.");
                __builder.CloseElement();
                __builder.AddMarkupContent(113, "\r\n                ");
                __builder.OpenElement(114, "span");
                __builder.AddAttribute(115, "class", "stg-cap");
                __builder.AddAttribute(116, "role", "status");
                // The second argument is true only for the domain that the most recent successful
                // CheckAsync marked.
                __builder.AddContent(117, CommsSetupDraft.CheckedLine(d, _checked == d.Domain));
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(118, "\r\n        ");
            __builder.OpenElement(119, "span");
            __builder.AddAttribute(120, "class", "stg-seg-gap");
            if (d.Status != CommsDomainStatus.Verified)
            {
                __builder.OpenElement(121, "button");
                __builder.AddAttribute(122, "type", "button");
                __builder.AddAttribute(123, "class", "ds-btn-control");
                // Disabled while any step is running, on every domain, which matches the
                // single-step guard in StepAsync.
                __builder.AddAttribute(124, "disabled", _busy is not null);
                // The lambda captures this iteration's d, so each button checks its own domain.
                __builder.AddAttribute(125, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CheckAsync(d.Domain)));
                // The label reads "Checking…" whenever _busy equals this domain, which includes a
                // remove running on it.
                __builder.AddContent(126, _busy == d.Domain ? "Checking…" : "Check now");
                __builder.CloseElement();
            }
            __builder.OpenElement(127, "button");
            __builder.AddAttribute(128, "type", "button");
            __builder.AddAttribute(129, "class", "ds-btn-control");
            __builder.AddAttribute(130, "disabled", _busy is not null);
            __builder.AddAttribute(131, "aria-label", "Remove " + d.Domain);
            __builder.AddAttribute(132, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveAsync(d.Domain)));
            __builder.AddContent(133, "Remove");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            // The DNS table appears only for unverified domains that have at least one record,
            // with one row per record.
            if (d.Status != CommsDomainStatus.Verified && d.Records.Count > 0)
            {
                __builder.OpenElement(134, "div");
                __builder.AddAttribute(135, "class", "cms-dns");
                __builder.AddAttribute(136, "role", "table");
                __builder.AddAttribute(137, "aria-label", "DNS records for " + d.Domain);
                __builder.AddMarkupContent(138, "<div class=\"cms-dns-r cms-dns-h\" role=\"row\"><span role=\"columnheader\">Type</span><span role=\"columnheader\">Name</span><span role=\"columnheader\">Value</span></div>");
                foreach (var record in d.Records)
                {
                    __builder.OpenElement(139, "div");
                    __builder.AddAttribute(140, "class", "cms-dns-r");
                    __builder.AddAttribute(141, "role", "row");
                    __builder.OpenElement(142, "span");
                    __builder.AddAttribute(143, "role", "cell");
                    __builder.AddContent(144, record.Type);
                    __builder.CloseElement();
                    __builder.OpenElement(145, "span");
                    __builder.AddAttribute(146, "role", "cell");
                    __builder.AddAttribute(147, "class", "cms-dns-v");
                    __builder.AddContent(148, record.Name);
                    __builder.CloseElement();
                    __builder.OpenElement(149, "span");
                    __builder.AddAttribute(150, "role", "cell");
                    __builder.AddAttribute(151, "class", "cms-dns-v");
                    __builder.AddContent(152, record.Value);
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
        }
        // The add row exists only when the server allows managing domains.
        if (Draft.Saved.CanManageDomains)
        {
            __builder.OpenElement(153, "div");
            __builder.AddAttribute(154, "class", "stg-row");
            __builder.OpenElement(155, "input");
            __builder.AddAttribute(156, "class", "stg-search cms-in");
            __builder.AddAttribute(157, "aria-label", "Domain to add");
            __builder.AddAttribute(158, "placeholder", "yourdomain.co.nz");
            __builder.AddAttribute(159, "value", _domain);
            // Typing here updates only local state and does not raise OnChanged, because the
            // domain box is not part of the draft. The editor registry learns of it through the
            // Track callback instead.
            __builder.AddAttribute(160, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => { _domain = e.Value?.ToString() ?? string.Empty; }));
            __builder.AddAttribute(161, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnDomainKey));
            __builder.CloseElement();
            __builder.AddMarkupContent(162, "\r\n        ");
            __builder.OpenElement(163, "button");
            __builder.AddAttribute(164, "type", "button");
            __builder.AddAttribute(165, "class", "ds-btn-control");
            // Disabled while a step runs or while the box is empty or whitespace, for example "
            // ".
            __builder.AddAttribute(166, "disabled", _busy is not null || string.IsNullOrWhiteSpace(_domain));
            __builder.AddAttribute(167, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddAsync));
            // The add button's label switches to "Adding…" only while the add step, keyed "+", is
            // running.
            __builder.AddContent(168, _busy == "+" ? "Adding…" : "Add domain");
            __builder.CloseElement();
            __builder.CloseElement();
        }
        // Only the latest step's problem is shown, since StepAsync clears it when a new step
        // begins. The role of alert asks assistive technology to announce it.
        if (_problem is { } problem)
        {
            __builder.OpenElement(169, "span");
            __builder.AddAttribute(170, "class", "dbad");
            __builder.AddAttribute(171, "role", "alert");
            __builder.AddContent(172, problem);
            __builder.CloseElement();
        }
        __builder.AddMarkupContent(173, "<div class=\"stg-g\">Texts are sent on</div>\r\n");
        __builder.OpenElement(174, "div");
        __builder.AddAttribute(175, "class", "stg-row");
        __builder.AddAttribute(176, "data-changed", Draft.TextChanged ? "1" : "0");
        __builder.OpenElement(177, "span");
        __builder.AddAttribute(178, "class", "stg-nmw");
        __builder.OpenElement(179, "span");
        __builder.AddAttribute(180, "class", "stg-name");
        __builder.AddMarkupContent(181, "<span class=\"stg-nm\">Text account</span>");
        // The Saved chip appears only when an account is stored and neither field has been edited
        // or cleared in the draft.
        if (Draft.Saved.TextAccountSaved && !Draft.TextChanged)
        {
            __builder.OpenComponent<EvtaRel.UI.Components.DsChip>(182);
            __builder.AddComponentParameter(183, "Label", "Saved");
            __builder.AddComponentParameter(184, "Tone", "info");
            __builder.CloseComponent();
        }
        __builder.CloseElement();
        __builder.AddMarkupContent(185, "\r\n        ");
        __builder.OpenElement(186, "span");
        __builder.AddAttribute(187, "class", "stg-cap");
        __builder.AddAttribute(188, "id", "stg-cap-textacct");
        __builder.AddContent(189, Draft.TextCaption);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(190, "\r\n    ");
        __builder.OpenElement(191, "span");
        __builder.AddAttribute(192, "class", "stg-seg-gap");
        __builder.OpenElement(193, "input");
        __builder.AddAttribute(194, "class", "stg-search cms-in");
        // The key and secret are password inputs with autocomplete off. Their values come from the
        // draft, so an unsaved entry survives re-rendering.
        __builder.AddAttribute(195, "type", "password");
        __builder.AddAttribute(196, "autocomplete", "off");
        __builder.AddAttribute(197, "aria-label", "Text account key");
        __builder.AddAttribute(198, "aria-describedby", "stg-cap-textacct");
        __builder.AddAttribute(199, "placeholder", "Key");
        __builder.AddAttribute(200, "value", Draft.TextKey);
        __builder.AddAttribute(201, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => Changed(() => Draft.SetTextKey(e.Value?.ToString() ?? string.Empty))));
        __builder.CloseElement();
        __builder.AddMarkupContent(202, "\r\n        ");
        __builder.OpenElement(203, "input");
        __builder.AddAttribute(204, "class", "stg-search cms-in");
        __builder.AddAttribute(205, "type", "password");
        __builder.AddAttribute(206, "autocomplete", "off");
        __builder.AddAttribute(207, "aria-label", "Text account secret");
        __builder.AddAttribute(208, "placeholder", "Secret");
        __builder.AddAttribute(209, "value", Draft.TextSecret);
        __builder.AddAttribute(210, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => Changed(() => Draft.SetTextSecret(e.Value?.ToString() ?? string.Empty))));
        __builder.CloseElement();
        // Remove shows only when an account is stored. It changes the draft through Changed and
        // makes no API call here. It is disabled once the draft is already clearing, so a repeat
        // click does nothing.
        if (Draft.Saved.TextAccountSaved)
        {
            __builder.OpenElement(211, "button");
            __builder.AddAttribute(212, "type", "button");
            __builder.AddAttribute(213, "class", "ds-btn-control");
            __builder.AddAttribute(214, "disabled", Draft.TextClearing);
            __builder.AddAttribute(215, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Changed(Draft.ClearText)));
            __builder.AddContent(216, "Remove");
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.CloseElement();
        // When texts are not enabled on the server, its note (or a fixed fallback) is shown below
        // the account row.
        if (!Draft.Saved.TextServerOn)
        {
            __builder.OpenElement(217, "div");
            __builder.AddAttribute(218, "class", "stg-row");
            __builder.AddAttribute(219, "data-fixed", "1");
            __builder.OpenElement(220, "span");
            __builder.AddAttribute(221, "class", "stg-cap");
            __builder.AddContent(222, Draft.Saved.TextServerNote ?? "Texts are not set up on this server.");
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }
}
