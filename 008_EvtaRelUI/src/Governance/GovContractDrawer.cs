/*
 * Renders a side drawer for one funder contract and switches it between reading, adding, editing
 * and renewing according to the Frame parameter, which the parent owns and this component only
 * asks to change through FrameChanged. OnParametersSet looks the contract up in Index on every
 * pass, but it resets drafts, compose panels and messages only when the frame itself changes. It
 * then fingerprints the fresh draft so HoldsTyping can tell the editor registry whether unsaved
 * work exists. In read mode the rate change and the signed-contract upload are inline compose
 * panels that share _why and _file, while the full form edits a Draft. All writes go through
 * WriteAsync, which serialises them with _busy, turns failures into _problem and success into
 * _saved, then raises OnChanged; attachments are uploaded first through UploadAsync, and only
 * their returned ids travel in the save requests.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Governance;
using Raldalio.Client;
using Raldalio.Client.Governance;
using Raldalio.Core.Governance;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Governance;

/// <summary>
/// A funder contract on one page: its details, its rates, its signed contract and its history, and the form that
/// adds, changes or renews it.
/// </summary>
public class GovContractDrawer : ComponentBase, IDisposable
{
    // A renewal, in this register's own route space.
    public const string RenewMode = "renew";

    /// <summary>
    /// Upload limit of 20 MiB, 20 × 1024 × 1024 = 20,971,520 bytes. UploadAsync refuses larger
    /// files by their reported size before reading them, and also passes this cap to
    /// OpenReadStream, whose own default allows only 500 KB.
    /// </summary>
    private const long MaximumBytes = 20L * 1024 * 1024;

    /// <summary>
    /// Supplies the contract list, the form choices, the history, today's date and the viewer's
    /// permissions. The drawer keeps no copy of a contract beyond _k, which OnParametersSet
    /// re-reads from here on each pass.
    /// </summary>
    [Parameter, EditorRequired] public GovIndex Index { get; set; } = default!;
    /// <summary>
    /// Owned by the parent: null closes the drawer, and Mode picks "read", "edit", "new" or
    /// RenewMode. The drawer never assigns it; it raises FrameChanged and waits for the parent to
    /// pass the new frame back.
    /// </summary>
    [Parameter] public GovFrame? Frame { get; set; }
    [Parameter] public EventCallback<GovFrame?> FrameChanged { get; set; }
    /// <summary>
    /// Raised after each successful write so the parent can reload Index; the drawer's own lists
    /// come only from Index.
    /// </summary>
    [Parameter] public EventCallback OnChanged { get; set; }
    /// <summary>
    /// OnInitialized registers a callback with this registry that names the drawer only while
    /// HoldsTyping is true.
    /// </summary>
    [Inject] private Services.Editors.EditorRegistry Editors { get; set; } = default!;
    /// <summary>
    /// Opens fetched file bytes for the user; only OpenFileAsync uses it.
    /// </summary>
    [Inject] private Services.IFileOpener Files { get; set; } = default!;
    [Inject] private Raldalio.Client.IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>
    /// When present, its Closed value goes to the editor registry with the tracking callback;
    /// without a lifetime the default value is passed instead.
    /// </summary>
    [CascadingParameter] public Services.WindowLifetime? Lifetime { get; set; }

    /// <summary>
    /// The contract being read or edited, re-read from Index on every parameter pass. It is null in
    /// "new" and renew modes, and in read mode when the id is no longer in Index.
    /// </summary>
    private GovContractDto? _k;
    /// <summary>
    /// The last frame OnParametersSet acted on; comparing against it keeps a re-render with the
    /// same frame from wiping the draft or an open compose panel.
    /// </summary>
    private GovFrame? _shown;
    /// <summary>
    /// True while WriteAsync runs; it blocks a second write and disables every save button.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// True while UploadAsync reads and sends a file; save buttons stay disabled so a request is
    /// never built before the file id exists.
    /// </summary>
    private bool _uploading;
    /// <summary>
    /// _rating and _docking open the inline rate-change and signed-contract panels. StartRate and
    /// StartDoc each set one and clear the other, so at most one is open.
    /// </summary>
    private bool _rating;
    private bool _docking;
    /// <summary>
    /// Error shown in whichever panel or form is open. Every write clears it first, and SaveAsync
    /// reads it afterwards to decide whether to navigate.
    /// </summary>
    private string? _problem;
    /// <summary>
    /// Status line at the foot of the read view. It is set after a successful write or a failed
    /// file open, and it is kept across a mode change on the same record.
    /// </summary>
    private string? _saved;
    /// <summary>
    /// Day the new rate starts in the rate panel. StartRate clamps it into the contract's dates,
    /// and a blank or malformed date makes it null.
    /// </summary>
    private DateTime? _from;
    /// <summary>
    /// File attached in whichever of the rate panel, the signed-contract panel or the form is open.
    /// Because the slot is shared, every entry point and each successful write clears it.
    /// </summary>
    private GovFileDto? _file;
    /// <summary>
    /// Registration returned by the editor registry, released in Dispose.
    /// </summary>
    private IDisposable? _tracked;

    /// <summary>
    /// The drawer is open whenever Frame is non-null, and the three fragments below fill its head,
    /// body and foot. The subtitle appears only when a loaded contract is being read.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DsDrawer>(0);
        builder.AddComponentParameter(1, "Open", Frame != null);
        // Closing asks the parent for a null frame rather than hiding the drawer locally.
        builder.AddComponentParameter(2, "OnClose", EventCallback.Factory.Create(this, Close));
        builder.AddComponentParameter(3, "Kicker", Eyebrow);
        builder.AddComponentParameter(4, "Title", Title);
        builder.AddComponentParameter(5, "Subtitle", Frame is { Mode: "read" } && _k != null
            ? $"{_k.Number} · {GovIndex.Day(_k.Start)} to {GovIndex.Day(_k.End)} · {MonthsWord(_k)}"
            : null);
        builder.AddComponentParameter(6, "Wide", 1);
        builder.AddComponentParameter(7, "Class", "gv-dw");
        builder.AddComponentParameter(8, "HeadExtra", (RenderFragment)HeadExtra);
        builder.AddComponentParameter(9, "Body", (RenderFragment)Body);
        builder.AddComponentParameter(10, "Foot", (RenderFragment)Foot);
        builder.CloseComponent();
    }

    private void HeadExtra(RenderTreeBuilder b)
    {
        // The state chip shows only in read mode with a loaded contract; its tone turns warn when
        // State reports the contract as ending.
        if (Frame is { Mode: "read" } && _k != null)
        {
            b.OpenComponent<DsChip>(20);
            b.AddComponentParameter(21, "Label", State(_k).Word);
            b.AddComponentParameter(22, "Tone", State(_k).Ending ? "warn" : "neutral");
            b.CloseComponent();
        }
        // The record id renders in every mode. In "new" and renew modes _k is null, so it receives
        // a null id.
        b.OpenComponent<DsRecordId>(23);
        b.AddComponentParameter(24, "Kind", "Contract");
        b.AddComponentParameter(25, "Id", _k?.Id);
        b.CloseComponent();
    }

    private void Body(RenderTreeBuilder b)
    {
        // Nothing renders in the body while the drawer is closed.
        if (Frame is not { } frame) return;
        if (frame.Mode == "read" && _k != null)
        {
            RenderRead(b, _k);
        }
        else if (frame.Mode == "read")
        {
            // Read mode for an id not found in Index shows a notice instead of contract details.
            b.AddMarkupContent(30, "<div class=\"gv-dbody\"><p class=\"gv-k gv-none\">That contract is no longer on the register.</p></div>");
        }
        else
        {
            // Every other mode is a form: "new", "edit" or RenewMode.
            RenderForm(b, frame);
        }
    }

    /// <summary>
    /// Builds the read view. An ending warning comes first when State flags one, followed by
    /// details, rates with the inline rate-change panel, signed-contract versions with the inline
    /// upload panel, and history. Sequence numbers are fixed per call site so the renderer can
    /// match elements between renders.
    /// </summary>
    private void RenderRead(RenderTreeBuilder b, GovContractDto k)
    {
        b.OpenElement(100, "div");
        b.AddAttribute(101, "class", "gv-dbody");
        // The warning names the first uncovered day, End plus one, and the service types that lose
        // their rate from then. has/have follows the type count, so one type reads "… has no
        // rate".
        if (State(k).Ending)
        {
            b.OpenElement(102, "div");
            b.AddAttribute(103, "class", "gv-hold");
            b.AddAttribute(104, "data-tone", "warn");
            b.OpenElement(105, "span");
            b.AddAttribute(106, "class", "gv-holdt");
            b.OpenElement(107, "b");
            b.AddContent(108, "Ends " + GovIndex.Day(k.End) + ", in " + DaysWord(State(k).DaysToEnd) + ", and no contract follows it");
            b.CloseElement();
            b.OpenElement(109, "span");
            b.AddAttribute(110, "class", "gv-k");
            b.AddContent(111, "From " + GovIndex.Day(k.End.AddDays(1)) + ", " + TypesAnd(k) + " " + (k.ServiceTypes.Count == 1 ? "has" : "have")
                + " no rate, and an invoice cannot bill those days.");
            b.CloseElement();
            b.CloseElement();
            // Renew, like every other change control here, renders only for viewers allowed to
            // change contracts; everyone else sees a read-only view.
            if (CanChange)
            {
                b.OpenElement(112, "button");
                b.AddAttribute(113, "type", "button");
                b.AddAttribute(114, "class", "gv-btn");
                b.AddAttribute(115, "data-t", "accent");
                b.AddAttribute(116, "onclick", EventCallback.Factory.Create(this, () => Renew(k)));
                b.AddContent(117, "Renew");
                b.CloseElement();
            }
            b.CloseElement();
        }

        // Details
        b.OpenElement(120, "section");
        b.OpenElement(121, "div");
        b.AddAttribute(122, "class", "gv-sh");
        b.AddMarkupContent(123, "<h3 class=\"gv-st\">Details</h3>");
        if (CanChange)
        {
            b.OpenElement(124, "button");
            b.AddAttribute(125, "type", "button");
            b.AddAttribute(126, "class", "gv-ib");
            b.AddAttribute(127, "title", "Edit the contract");
            b.AddAttribute(128, "aria-label", "Edit the contract");
            b.AddAttribute(129, "onclick", EventCallback.Factory.Create(this, StartEdit));
            b.OpenComponent<DsStrokeIcon>(130);
            b.AddComponentParameter(131, "Kind", "pencil");
            b.AddComponentParameter(132, "Size", "14px");
            b.CloseComponent();
            b.CloseElement();
        }
        b.CloseElement();
        b.OpenElement(133, "dl");
        b.AddAttribute(134, "class", "gv-fl");
        b.AddContent(135, Field("Funder", k.Funder));
        b.AddContent(136, Field("Contract number", k.Number));
        b.AddContent(137, Field("Starts", GovIndex.Day(k.Start)));
        // Ends is toned warn by the same ending state that shows the warning above.
        b.AddContent(138, Field("Ends", GovIndex.Day(k.End), State(k).Ending ? "warn" : null));
        // Each service type shows as its code and name, joined by commas.
        b.AddContent(139, Field("Service types", string.Join(", ", k.ServiceTypes.Select(t => t.Code + " · " + t.Name)), wide: true));
        // Left blank, and so shown as "Not recorded", when the contract has no rates at all.
        // Otherwise it shows the in-force rate or, failing that, the last one listed.
        var rate = RateNow(k);
        b.AddContent(140, Field("Rate in force", rate == null ? "" : ContractRules.RateWord(rate.Rate, k.Per) + " since " + GovIndex.Day(rate.From), wide: true));
        b.CloseElement();
        b.CloseElement();

        // Rates
        b.OpenElement(150, "section");
        b.OpenElement(151, "div");
        b.AddAttribute(152, "class", "gv-sh");
        b.OpenElement(153, "h3");
        b.AddAttribute(154, "class", "gv-st");
        b.AddContent(155, "Rates ");
        b.OpenElement(156, "span");
        b.AddAttribute(157, "class", "gv-k");
        // The count covers every rate row, including those no longer in force.
        b.AddContent(158, k.Rates.Count);
        b.CloseElement();
        b.CloseElement();
        // The link hides while the panel is open, because clicking it again would call StartRate
        // and reset the values mid-edit.
        if (CanChange && !_rating)
        {
            b.OpenElement(159, "button");
            b.AddAttribute(160, "type", "button");
            b.AddAttribute(161, "class", "gv-slink");
            b.AddAttribute(162, "onclick", EventCallback.Factory.Create(this, () => StartRate(k)));
            b.AddContent(163, "Change the rate");
            b.CloseElement();
        }
        b.CloseElement();
        if (_rating)
        {
            // Computed once per render from the chosen From day; it is null until a day is given.
            var note = RateNote(k);
            b.OpenElement(164, "div");
            b.AddAttribute(165, "class", "gv-comp");
            b.AddAttribute(166, "role", "group");
            b.AddAttribute(167, "aria-label", "Change the rate");
            b.OpenElement(168, "div");
            b.AddAttribute(169, "class", "gv-g2");
            b.OpenElement(170, "label");
            b.AddAttribute(171, "class", "dfield");
            b.OpenElement(172, "span");
            b.AddAttribute(173, "class", "dlab");
            b.OpenElement(174, "span");
            b.AddContent(175, "New rate, " + ContractRules.PerWord(k.Per));
            b.CloseElement();
            b.CloseElement();
            // The input is kept as raw text in _rate and parsed only on save, so a half-typed
            // number never throws.
            b.OpenElement(176, "input");
            b.AddAttribute(177, "type", "number");
            b.AddAttribute(178, "inputmode", "decimal");
            b.AddAttribute(179, "step", "0.01");
            b.AddAttribute(180, "min", "0");
            b.AddAttribute(181, "class", "gv-num");
            b.AddAttribute(182, "value", _rate);
            b.AddAttribute(183, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _rate = Str(e)));
            b.CloseElement();
            b.CloseElement();
            b.OpenElement(184, "label");
            b.AddAttribute(185, "class", "dfield");
            b.AddMarkupContent(186, "<span class=\"dlab\"><span>From</span></span>");
            // Min and Max are the contract's own start and end, the same bounds StartRate clamps
            // today into.
            b.OpenComponent<DsDateField<string>>(187);
            b.AddComponentParameter(188, "Min", Iso(k.Start));
            b.AddComponentParameter(189, "Max", Iso(k.End));
            b.AddComponentParameter(190, "Value", Iso(_from));
            b.AddComponentParameter(191, "OnChange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _from = Date(e)));
            b.CloseComponent();
            b.CloseElement();
            b.CloseElement();
            b.OpenElement(192, "label");
            b.AddAttribute(193, "class", "dfield");
            b.AddMarkupContent(194, "<span class=\"dlab\"><span>Why it changes</span></span>");
            // The textarea binds the way @bind would. CreateBinder writes _why on each keystroke,
            // and SetUpdatesAttributeName tells the renderer the event updates value.
            b.OpenElement(195, "textarea");
            b.AddAttribute(196, "class", "gv-ta");
            b.AddAttribute(197, "maxlength", 4000);
            b.AddAttribute(198, "placeholder", "A variation from the funder, dated 18 Sep 2026");
            b.AddAttribute(199, "value", BindConverter.FormatValue(_why));
            b.AddAttribute(200, "oninput", EventCallback.Factory.CreateBinder(this, value => _why = value, _why));
            b.SetUpdatesAttributeName("value");
            b.CloseElement();
            b.CloseElement();
            b.OpenComponent<DsGrammar>(201);
            b.AddComponentParameter(202, "Value", _why);
            b.AddComponentParameter(203, "Label", "Why it changes");
            b.CloseComponent();
            // The variation file uses the shared _file slot, which StartRate cleared.
            b.AddContent(204, FilePick("The variation, if there is one", _file, x => _file = x));
            // The note from ContractRules.RateNote is warn-toned when its Sessions flag is set.
            if (note is { } n)
            {
                b.OpenElement(205, "div");
                b.AddAttribute(206, "class", "gv-hold");
                b.AddAttribute(207, "data-tone", n.Sessions ? "warn" : null);
                b.OpenElement(208, "span");
                b.AddAttribute(209, "class", "gv-holdt");
                b.OpenElement(210, "b");
                b.AddContent(211, n.Lead);
                b.CloseElement();
                b.OpenElement(212, "span");
                b.AddAttribute(213, "class", "gv-k");
                b.AddContent(214, n.Tail);
                b.CloseElement();
                b.CloseElement();
                b.CloseElement();
            }
            if (_problem != null)
            {
                b.OpenElement(215, "span");
                b.AddAttribute(216, "class", "dbad");
                b.AddAttribute(217, "role", "alert");
                b.AddContent(218, _problem);
                b.CloseElement();
            }
            b.OpenElement(219, "span");
            b.AddAttribute(220, "class", "gv-comp-foot");
            b.AddMarkupContent(221, "<span class=\"gv-k\">Kept in the history with your name and today's date</span>\n<span class=\"gv-gap\"></span>\n");
            b.OpenElement(222, "button");
            b.AddAttribute(223, "type", "button");
            b.AddAttribute(224, "class", "gv-btn");
            b.AddAttribute(225, "onclick", EventCallback.Factory.Create(this, CancelCompose));
            b.AddContent(226, "Cancel");
            b.CloseElement();
            b.OpenElement(227, "button");
            b.AddAttribute(228, "type", "button");
            b.AddAttribute(229, "class", "gv-btn");
            b.AddAttribute(230, "data-t", "fill");
            // Disabled while a write or an upload is in flight.
            b.AddAttribute(231, "disabled", _busy || _uploading);
            // The click passes the contract captured at render time, so the request carries that
            // contract's id.
            b.AddAttribute(232, "onclick", EventCallback.Factory.Create(this, () => SaveRateAsync(k)));
            b.AddContent(233, "Save the rate");
            b.CloseElement();
            b.CloseElement();
            b.CloseElement();
        }
        // Rows appear in Index's order. A row linked to a file offers to open it, and the row
        // marked InForce gets a chip.
        b.OpenElement(234, "div");
        b.AddAttribute(235, "class", "gv-rows");
        foreach (var r in k.Rates)
        {
            b.OpenElement(236, "div");
            b.AddAttribute(237, "class", "gv-row");
            b.AddAttribute(238, "data-static", "1");
            b.OpenElement(239, "span");
            b.AddAttribute(240, "class", "gv-rowt");
            b.OpenElement(241, "span");
            b.AddAttribute(242, "class", "gv-v");
            b.AddAttribute(243, "data-mono", "1");
            b.AddContent(244, ContractRules.RateWord(r.Rate, k.Per));
            b.CloseElement();
            b.OpenElement(245, "span");
            b.AddAttribute(246, "class", "gv-k");
            b.AddContent(247, RateSub(r));
            b.CloseElement();
            if (r.File is { } f)
            {
                b.OpenElement(248, "button");
                b.AddAttribute(249, "type", "button");
                b.AddAttribute(250, "class", "gv-slink");
                // Each closure captures its own row's file id.
                b.AddAttribute(251, "onclick", EventCallback.Factory.Create(this, () => OpenFileAsync(f.Id)));
                b.AddContent(252, f.FileName);
                b.CloseElement();
            }
            b.CloseElement();
            if (r.InForce)
            {
                b.OpenComponent<DsChip>(253);
                b.AddComponentParameter(254, "Label", "In force");
                b.AddComponentParameter(255, "Tone", "good");
                b.CloseComponent();
            }
            b.CloseElement();
        }
        b.CloseElement();
        b.CloseElement();

        // Signed contract
        b.OpenElement(260, "section");
        b.OpenElement(261, "div");
        b.AddAttribute(262, "class", "gv-sh");
        b.AddMarkupContent(263, "<h3 class=\"gv-st\">Signed contract</h3>");
        // The link reads "Upload a new version" once any document exists, and it hides while the
        // upload panel is open.
        if (CanChange && !_docking)
        {
            b.OpenElement(264, "button");
            b.AddAttribute(265, "type", "button");
            b.AddAttribute(266, "class", "gv-slink");
            b.AddAttribute(267, "onclick", EventCallback.Factory.Create(this, StartDoc));
            b.AddContent(268, k.Documents.Count > 0 ? "Upload a new version" : "Upload the signed contract");
            b.CloseElement();
        }
        b.CloseElement();
        if (_docking)
        {
            b.OpenElement(269, "div");
            b.AddAttribute(270, "class", "gv-comp");
            b.AddAttribute(271, "role", "group");
            b.AddAttribute(272, "aria-label", "Upload the signed contract");
            // Same shared _file slot as the rate panel; StartDoc cleared it.
            b.AddContent(273, FilePick("File", _file, x => _file = x));
            b.OpenElement(274, "label");
            b.AddAttribute(275, "class", "dfield");
            b.AddMarkupContent(276, "<span class=\"dlab\"><span>What it is</span></span>");
            b.OpenElement(277, "textarea");
            b.AddAttribute(278, "class", "gv-ta");
            b.AddAttribute(279, "maxlength", 4000);
            b.AddAttribute(280, "placeholder", "The contract as re-signed after the variation");
            b.AddAttribute(281, "value", BindConverter.FormatValue(_why));
            b.AddAttribute(282, "oninput", EventCallback.Factory.CreateBinder(this, value => _why = value, _why));
            b.SetUpdatesAttributeName("value");
            b.CloseElement();
            b.CloseElement();
            b.OpenComponent<DsGrammar>(283);
            b.AddComponentParameter(284, "Value", _why);
            b.AddComponentParameter(285, "Label", "What it is");
            b.CloseComponent();
            if (_problem != null)
            {
                b.OpenElement(286, "span");
                b.AddAttribute(287, "class", "dbad");
                b.AddAttribute(288, "role", "alert");
                b.AddContent(289, _problem);
                b.CloseElement();
            }
            b.OpenElement(290, "span");
            b.AddAttribute(291, "class", "gv-comp-foot");
            b.OpenElement(292, "span");
            b.AddAttribute(293, "class", "gv-k");
            // With n versions saved, the footer says vn is kept and the button offers n + 1. Two
            // saved versions, for example, give "v2 is kept beside it" and "Save version v3".
            b.AddContent(294, k.Documents.Count > 0 ? "v" + k.Documents.Count + " is kept beside it" : "Saved today with your name");
            b.CloseElement();
            b.AddMarkupContent(295, "\n<span class=\"gv-gap\"></span>\n");
            b.OpenElement(296, "button");
            b.AddAttribute(297, "type", "button");
            b.AddAttribute(298, "class", "gv-btn");
            b.AddAttribute(299, "onclick", EventCallback.Factory.Create(this, CancelCompose));
            b.AddContent(300, "Cancel");
            b.CloseElement();
            b.OpenElement(301, "button");
            b.AddAttribute(302, "type", "button");
            b.AddAttribute(303, "class", "gv-btn");
            b.AddAttribute(304, "data-t", "fill");
            b.AddAttribute(305, "disabled", _busy || _uploading);
            b.AddAttribute(306, "onclick", EventCallback.Factory.Create(this, () => SaveDocAsync(k)));
            b.AddContent(307, "Save version v" + (k.Documents.Count + 1));
            b.CloseElement();
            b.CloseElement();
            b.CloseElement();
        }
        if (k.Documents.Count > 0)
        {
            b.OpenElement(308, "div");
            b.AddAttribute(309, "class", "gv-rows");
            // The first document is labelled current and the rest superseded, so this relies on
            // Documents arriving newest first. A version with no file shows a placeholder, and its
            // button is disabled.
            foreach (var (doc, i) in k.Documents.Select((d, i) => (d, i)))
            {
                b.OpenElement(310, "button");
                b.AddAttribute(311, "type", "button");
                b.AddAttribute(312, "class", "gv-row");
                b.AddAttribute(313, "disabled", doc.File == null);
                b.AddAttribute(314, "onclick", EventCallback.Factory.Create(this, () => OpenDocAsync(doc)));
                b.OpenElement(315, "span");
                b.AddAttribute(316, "class", "gv-rowt");
                b.OpenElement(317, "span");
                b.AddAttribute(318, "class", "gv-v");
                b.AddContent(319, doc.File?.FileName ?? "The file is not available");
                b.CloseElement();
                b.OpenElement(320, "span");
                b.AddAttribute(321, "class", "gv-k");
                // The saved time is converted from UTC with NzClock before formatting. An empty
                // saver reads as "the old system", and the description is appended only when
                // non-empty.
                b.AddContent(322, "v" + doc.Number + " · " + (i == 0 ? "current" : "superseded") + " · saved "
                    + GovIndex.Day(Raldalio.Core.Time.NzClock.FromUtc(doc.At))
                    + " by " + (doc.By is { Length: > 0 } by ? by : "the old system")
                    + (doc.WhatItIs is { Length: > 0 } w ? " · " + w : ""));
                b.CloseElement();
                b.CloseElement();
                b.AddMarkupContent(323, "<span class=\"gv-go\">Open</span>");
                b.CloseElement();
            }
            b.CloseElement();
        }
        else if (!_docking)
        {
            // The empty notice is hidden while the upload panel is open.
            b.AddMarkupContent(324, "<p class=\"gv-k gv-none\">No signed contract saved yet.</p>");
        }
        b.CloseElement();

        // History
        b.OpenElement(330, "section");
        b.OpenElement(331, "div");
        b.AddAttribute(332, "class", "gv-sh");
        b.OpenElement(333, "h3");
        b.AddAttribute(334, "class", "gv-st");
        b.AddContent(335, "History ");
        b.OpenElement(336, "span");
        b.AddAttribute(337, "class", "gv-k");
        // History is recomputed from Index on each call, newest first; the count is left blank
        // when there are none.
        b.AddContent(338, History(k).Count > 0 ? History(k).Count.ToString(CultureInfo.InvariantCulture) : "");
        b.CloseElement();
        b.CloseElement();
        b.CloseElement();
        if (History(k) is { Count: > 0 } ev)
        {
            b.OpenElement(339, "ol");
            b.AddAttribute(340, "class", "gv-evs");
            foreach (var h in ev)
            {
                b.OpenElement(341, "li");
                b.AddAttribute(342, "class", "gv-ev");
                b.OpenElement(343, "span");
                b.AddAttribute(344, "class", "gv-evk");
                // Each event's UTC time is converted with NzClock before its day is shown.
                b.AddContent(345, GovIndex.Day(Raldalio.Core.Time.NzClock.FromUtc(h.At)));
                b.CloseElement();
                b.OpenElement(346, "span");
                b.AddAttribute(347, "class", "gv-evb");
                b.OpenElement(348, "span");
                b.AddAttribute(349, "class", "gv-evt");
                b.AddContent(350, h.Event);
                // Detail follows the event after a full stop, only when present.
                b.AddContent(351, h.Detail is { Length: > 0 } d ? ". " + d : "");
                b.CloseElement();
                b.OpenElement(352, "span");
                b.AddAttribute(353, "class", "gv-k");
                b.AddContent(354, h.By is { Length: > 0 } bb ? bb : "The old system");
                b.CloseElement();
                b.CloseElement();
                b.CloseElement();
            }
            b.CloseElement();
            b.AddMarkupContent(355, "<p class=\"gv-k\">Every rate change, renewal and document, as it happened. Nothing here can be edited or removed.</p>");
        }
        else
        {
            b.AddMarkupContent(356, "<p class=\"gv-k gv-none\">None recorded</p>");
        }
        b.CloseElement();
        // The saved or file-error status appears only at the foot of the read view.
        if (_saved is { } saved)
        {
            b.OpenElement(357, "p");
            b.AddAttribute(358, "class", "gv-saved");
            b.AddAttribute(359, "role", "status");
            b.AddContent(360, saved);
            b.CloseElement();
        }
        b.CloseElement();
    }

    /// <summary>
    /// Builds the form used by "new", "edit" and renew. Every input writes straight into the Draft
    /// _d, so values survive re-renders and HoldsTyping can compare the draft's fingerprint with
    /// the one taken when it opened.
    /// </summary>
    private void RenderForm(RenderTreeBuilder b, GovFrame frame)
    {
        b.OpenElement(400, "div");
        b.AddAttribute(401, "class", "dbody gv-form");

        b.OpenElement(402, "label");
        b.AddAttribute(403, "class", "dfield");
        b.AddMarkupContent(404, "<span class=\"dlab\"><span>Name</span></span>");
        b.OpenElement(405, "input");
        b.AddAttribute(406, "type", "text");
        b.AddAttribute(407, "maxlength", 300);
        b.AddAttribute(408, "value", _d.Name);
        b.AddAttribute(409, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _d.Name = Str(e)));
        b.CloseElement();
        b.CloseElement();

        b.OpenElement(410, "label");
        b.AddAttribute(411, "class", "dfield");
        b.AddMarkupContent(412, "<span class=\"dlab\"><span>Funder</span></span>");
        b.OpenElement(413, "select");
        // Value 0 is the "Pick the funder" option, and Int also maps an unparsable value to 0.
        b.AddAttribute(414, "value", _d.FunderId);
        b.AddAttribute(415, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _d.FunderId = Int(e)));
        b.OpenElement(416, "option");
        b.AddAttribute(417, "value", "0");
        b.AddContent(418, "Pick the funder");
        b.CloseElement();
        foreach (var f in Index.Centre.ContractChoices.Funders)
        {
            b.OpenElement(419, "option");
            b.AddAttribute(420, "value", f.Id);
            b.AddContent(421, f.Name);
            b.CloseElement();
        }
        b.CloseElement();
        b.CloseElement();

        b.OpenElement(422, "label");
        b.AddAttribute(423, "class", "dfield");
        b.AddMarkupContent(424, "<span class=\"dlab\"><span>Contract number</span></span>");
        b.OpenElement(425, "input");
        b.AddAttribute(426, "type", "text");
        b.AddAttribute(427, "maxlength", 60);
        b.AddAttribute(428, "value", _d.Number);
        b.AddAttribute(429, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _d.Number = Str(e)));
        b.CloseElement();
        b.CloseElement();

        // One select per entry in _d.Types. Each way of building a Draft gives at least one entry
        // and nothing removes entries, so at least one select always shows.
        for (var i = 0; i < _d.Types.Count; i++)
        {
            // A per-iteration copy of i. A for loop's variable is shared by all its closures, so
            // without this copy every handler would run with i equal to the count and write past
            // the end of the list.
            var at = i;
            b.OpenElement(430, "label");
            b.AddAttribute(431, "class", "dfield");
            b.OpenElement(432, "span");
            b.AddAttribute(433, "class", "dlab");
            b.OpenElement(434, "span");
            b.AddContent(435, at == 0 ? "Service type" : "Another service type");
            b.CloseElement();
            b.CloseElement();
            b.OpenElement(436, "select");
            b.AddAttribute(437, "value", _d.Types[at]);
            b.AddAttribute(438, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _d.Types[at] = Int(e)));
            b.OpenElement(439, "option");
            b.AddAttribute(440, "value", "0");
            b.AddContent(441, "Pick a service type");
            b.CloseElement();
            foreach (var t in Index.Centre.ContractChoices.ServiceTypes)
            {
                b.OpenElement(442, "option");
                b.AddAttribute(443, "value", t.Id);
                b.AddContent(444, t.Code + " · " + t.Name);
                b.CloseElement();
            }
            b.CloseElement();
            b.CloseElement();
        }
        b.OpenElement(445, "button");
        b.AddAttribute(446, "type", "button");
        b.AddAttribute(447, "class", "gv-slink gv-more");
        // Appends a 0, which renders as a new select showing "Pick a service type"; SaveAsync
        // later drops zeros and duplicates.
        b.AddAttribute(448, "onclick", EventCallback.Factory.Create(this, () => _d.Types.Add(0)));
        b.AddContent(449, "Add another service type");
        b.CloseElement();

        b.OpenElement(450, "div");
        b.AddAttribute(451, "class", "gv-g2");
        b.OpenElement(452, "label");
        b.AddAttribute(453, "class", "dfield");
        b.AddMarkupContent(454, "<span class=\"dlab\"><span>Starts</span></span>");
        b.OpenComponent<DsDateField<string>>(455);
        // Dates travel as yyyy-MM-dd strings. Date turns anything else into null, which SaveAsync
        // rejects.
        b.AddComponentParameter(456, "Value", Iso(_d.Start));
        b.AddComponentParameter(457, "OnChange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _d.Start = Date(e)));
        b.CloseComponent();
        b.CloseElement();
        b.OpenElement(458, "label");
        b.AddAttribute(459, "class", "dfield");
        b.AddMarkupContent(460, "<span class=\"dlab\"><span>Ends</span></span>");
        b.OpenComponent<DsDateField<string>>(461);
        b.AddComponentParameter(462, "Value", Iso(_d.End));
        b.AddComponentParameter(463, "OnChange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _d.End = Date(e)));
        b.CloseComponent();
        b.CloseElement();
        b.CloseElement();

        // Rate, unit and signed contract are asked for only when adding or renewing. In edit mode
        // SaveAsync sends no rate, and rates change through the Rates section instead.
        if (frame.Mode != "edit")
        {
            b.OpenElement(464, "div");
            b.AddAttribute(465, "class", "gv-g2");
            b.OpenElement(466, "label");
            b.AddAttribute(467, "class", "dfield");
            b.AddMarkupContent(468, "<span class=\"dlab\"><span>Rate</span></span>");
            b.OpenElement(469, "input");
            b.AddAttribute(470, "type", "number");
            b.AddAttribute(471, "inputmode", "decimal");
            b.AddAttribute(472, "step", "0.01");
            b.AddAttribute(473, "min", "0");
            b.AddAttribute(474, "class", "gv-num");
            b.AddAttribute(475, "value", _d.Rate);
            b.AddAttribute(476, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _d.Rate = Str(e)));
            b.CloseElement();
            b.CloseElement();
            b.OpenElement(477, "label");
            b.AddAttribute(478, "class", "dfield");
            b.AddMarkupContent(479, "<span class=\"dlab\"><span>Per</span></span>");
            b.OpenElement(480, "select");
            // Per round-trips as its integer value, with the options in ContractRules.PerOrder's
            // order.
            b.AddAttribute(481, "value", (int)_d.Per);
            b.AddAttribute(482, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _d.Per = (ContractPer)Int(e)));
            foreach (var p in ContractRules.PerOrder)
            {
                b.OpenElement(483, "option");
                b.AddAttribute(484, "value", (int)p);
                b.AddContent(485, ContractRules.PerWord(p));
                b.CloseElement();
            }
            b.CloseElement();
            b.CloseElement();
            b.CloseElement();
            b.AddContent(486, FilePick("Signed contract", _file, x => _file = x));
        }
        if (_problem != null)
        {
            b.OpenElement(487, "span");
            b.AddAttribute(488, "class", "dbad");
            b.AddAttribute(489, "role", "alert");
            b.AddContent(490, _problem);
            b.CloseElement();
        }
        b.CloseElement();
    }

    /// <summary>
    /// The foot renders only in form modes; read mode uses the section controls instead. Cancel and
    /// save both route through the frame, and save is disabled while writing or uploading.
    /// </summary>
    private void Foot(RenderTreeBuilder b)
    {
        if (Frame is { Mode: not "read" } f)
        {
            b.OpenElement(500, "div");
            b.AddAttribute(501, "class", "gv-dfoot");
            b.OpenElement(502, "span");
            b.AddAttribute(503, "class", "gv-k gv-foot-rule");
            b.AddContent(504, FootRule(f));
            b.CloseElement();
            b.OpenElement(505, "button");
            b.AddAttribute(506, "type", "button");
            b.AddAttribute(507, "class", "gv-btn");
            b.AddAttribute(508, "onclick", EventCallback.Factory.Create(this, CancelEdit));
            b.AddContent(509, "Cancel");
            b.CloseElement();
            b.OpenElement(510, "button");
            b.AddAttribute(511, "type", "button");
            b.AddAttribute(512, "class", "gv-btn");
            b.AddAttribute(513, "data-t", "fill");
            b.AddAttribute(514, "disabled", _busy || _uploading);
            b.AddAttribute(515, "onclick", EventCallback.Factory.Create(this, () => SaveAsync(f)));
            // The same button adds a contract in "new" and renew modes and saves changes in edit
            // mode.
            b.AddContent(516, f.Mode == "edit" ? "Save changes" : "Add contract");
            b.CloseElement();
            b.CloseElement();
        }
    }

    /// <summary>
    /// Registers a callback the editor registry can call at any time. It returns null while nothing
    /// has been typed; otherwise it returns a name built from the trimmed draft name, falling back
    /// to the loaded contract's name when that is blank.
    /// </summary>
    protected override void OnInitialized() => _tracked = Editors.Track(
        () =>
        {
            if (!HoldsTyping) return null;
            var typed = _d.Name.Trim();
            return Services.Editors.EditorRegistry.Name("Funder contract", typed.Length > 0 ? typed : _k?.Name);
        },
        Lifetime?.Closed ?? default);

    /// <summary>Tracked only once something has been TYPED or chosen.</summary>
    private bool HoldsTyping
        => Frame is { } frame
           && (frame.Mode is "new" or "edit" or RenewMode
               ? _file != null || Fingerprint(_d) != _openedAs
               : _rating && (_file != null || _why.Length > 0 || RateFingerprint() != _rateOpenedAs)
                 || _docking && (_file != null || _why.Length > 0));

    /// <summary>
    /// Snapshot of every form field as one string, joined with the unit separator U+001F so
    /// neighbouring values cannot run together. Name "ab" with number "c", for example, still
    /// differs from name "a" with number "bc". HoldsTyping compares it with _openedAs.
    /// </summary>
    private static string Fingerprint(Draft d) => string.Join(
        "\u001F", d.Name, d.Number, d.Rate, d.FunderId.ToString(CultureInfo.InvariantCulture), string.Join(",", d.Types),
        Iso(d.Start), Iso(d.End), d.Per.ToString());
    /// <summary>
    /// Same idea for the rate panel: the rate text and the From day, compared with _rateOpenedAs.
    /// </summary>
    private string RateFingerprint() => _rate + "\u001F" + Iso(_from);
    /// <summary>
    /// Releases the editor-registry registration when the component is disposed.
    /// </summary>
    public void Dispose() => _tracked?.Dispose();

    /// <summary>
    /// Every change control checks this viewer permission from Index.
    /// </summary>
    private bool CanChange => Index.Viewer.CanChangeContracts;
    /// <summary>
    /// In renew mode Frame.Id is the contract being renewed, not a new one. The value is null in
    /// other modes or when that id is gone from Index.
    /// </summary>
    private GovContractDto? Renews => Frame is { Mode: RenewMode } f ? Contract(f.Id) : null;

    /// <summary>
    /// Heading above the title. In renew mode it names the old contract's number, which comes out
    /// blank if that contract cannot be found.
    /// </summary>
    private string Eyebrow => Frame?.Mode switch
    {
        "new" => "New funder contract",
        RenewMode => "Renewing " + Renews?.Number,
        _ => _k == null ? "Funder contract" : "Funder contract · " + _k.Funder,
    };

    private string Title => Frame?.Mode switch
    {
        "new" => "Add a contract",
        RenewMode => "The contract that follows " + Renews?.Number,
        _ => _k?.Name ?? "Funder contract",
    };

    /// <summary>
    /// Linear search of Index's contracts by id; null when absent.
    /// </summary>
    private GovContractDto? Contract(int id) => Index.Centre.Contracts.FirstOrDefault(c => c.Id == id);

    /// <summary>
    /// Runs on every parameter pass. _k is refreshed each time so reloaded data shows at once, but
    /// the rest resets only when the frame changes: compose panels close, the file slot and error
    /// clear, and a new Draft is built. The draft comes from the contract, from the contract being
    /// renewed, or blank. The status message survives a switch between modes of the same record,
    /// such as edit to read after "Changes saved.".
    /// </summary>
    protected override void OnParametersSet()
    {
        if (Frame == null) { _shown = null; return; }
        // Only read and edit look up _k; new and renew work from the draft and Renews.
        var reading = Frame.Mode is "read" or "edit";
        _k = reading ? Contract(Frame.Id) : null;
        // A frame equal to the one last handled keeps the draft, any open panel and the messages.
        if (Frame == _shown) return;
        var sameRecord = _shown != null && _shown.Id == Frame.Id;
        _shown = Frame;
        _problem = null;
        if (!sameRecord) _saved = null;
        (_rating, _docking, _file) = (false, false, null);
        // Falling back to Blank covers edit or renew on an id missing from Index.
        _d = Frame.Mode switch
        {
            "edit" when _k != null => Draft.Of(_k),
            RenewMode when Renews != null => Draft.Following(Renews),
            _ => Draft.Blank(Index),
        };
        // Baseline for HoldsTyping: the drawer counts as holding typing only once a field differs
        // from this.
        _openedAs = Fingerprint(_d);
    }

    /// <summary>
    /// Each navigation below only asks the parent to change Frame; the drawer updates when the new
    /// frame comes back.
    /// </summary>
    private Task Close() => FrameChanged.InvokeAsync(null);
    /// <summary>
    /// Edit keeps the frame's id and changes only its mode.
    /// </summary>
    private Task StartEdit() => Frame is { } f ? FrameChanged.InvokeAsync(f with { Mode = "edit" }) : Task.CompletedTask;
    /// <summary>
    /// A renew frame carries the old contract's id, which SaveAsync sends as RenewsId.
    /// </summary>
    private Task Renew(GovContractDto k) => FrameChanged.InvokeAsync(new GovFrame("contract", k.Id, RenewMode));
    /// <summary>
    /// Cancel leaves a new contract by closing the drawer, a renewal by returning to the contract
    /// being renewed, and an edit by returning to read the same contract.
    /// </summary>
    private Task CancelEdit() => Frame is { } f
        ? f.Mode switch
        {
            "new" => Close(),
            RenewMode => FrameChanged.InvokeAsync(new GovFrame("contract", f.Id, "read")),
            _ => FrameChanged.InvokeAsync(f with { Mode = "read" }),
        }
        : Task.CompletedTask;

    /// <summary>
    /// Word, Ending and DaysToEnd all come from GovernanceCentreRules, evaluated against Index and
    /// recomputed on every call.
    /// </summary>
    private ContractRules.State State(GovContractDto k) => GovernanceCentreRules.ContractState(Index, k);

    /// <summary>The rate in force, falling back to the latest set if the dates already moved past it.</summary>
    private static GovContractRateDto? RateNow(GovContractDto k) => k.Rates.FirstOrDefault(r => r.InForce) ?? k.Rates.LastOrDefault();
    /// <summary>
    /// Service type codes, joined into a list phrase by ContractRules.AndList.
    /// </summary>
    private static string TypesAnd(GovContractDto k) => ContractRules.AndList(k.ServiceTypes.Select(t => t.Code).ToList());

    /// <summary>
    /// Singular only for exactly one month; every other count, including 0, is plural.
    /// </summary>
    private static string MonthsWord(GovContractDto k) =>
        ContractRules.Months(k.Start, k.End) is var m && m != 1 ? m.ToString(CultureInfo.InvariantCulture) + " months" : "1 month";

    /// <summary>
    /// Same singular rule for days.
    /// </summary>
    private static string DaysWord(int days) => days == 1 ? "1 day" : days.ToString(CultureInfo.InvariantCulture) + " days";
    /// <summary>
    /// An empty or null recorder reads as "The old system".
    /// </summary>
    private static string Who(string by) => by is { Length: > 0 } w ? w : "The old system";
    /// <summary>
    /// Subtitle for a rate row: its start day, then who set it and when, then the reason. Migrated
    /// rates say they were carried over and never show a reason.
    /// </summary>
    private static string RateSub(GovContractRateDto r)
    {
        var set = GovIndex.Day(Raldalio.Core.Time.NzClock.FromUtc(r.At));
        var set2 = r.Source == ContractRateSource.Migrated ? "Carried over from the old system, " + set : Who(r.By) + ", set " + set;
        return "From " + GovIndex.Day(r.From) + " · " + set2 + (r.Why is { Length: > 0 } w && r.Source != ContractRateSource.Migrated ? " · " + w : "");
    }

    /// <summary>
    /// History of this contract only, from the contract register, newest first.
    /// </summary>
    private List<GovHistoryDto> History(GovContractDto k) => Index.Centre.History
        .Where(h => h.Register == GovRegister.Contract && h.RecordId == k.Id)
        .OrderByDescending(h => h.At).ToList();

    /// <summary>
    /// Preview for the rate panel. It passes the chosen day, the contract end, the service types,
    /// the invoiced range and the rate in effect on that day to ContractRules.RateNote. That rate
    /// is the one with the latest From not after the chosen day, ties going to the higher Id. Rates
    /// from the 1st and the 20th of a month with a chosen 10th give the 1st's rate; a day before
    /// every rate passes null.
    /// </summary>
    private (string Lead, string Tail, bool Sessions)? RateNote(GovContractDto k)
    {
        if (_from is not { } from) return null;
        return ContractRules.RateNote(from, k.End, TypesAnd(k), k.InvoicedFrom, k.InvoicedTo,
            k.Rates.Where(r => r.From <= from).OrderByDescending(r => r.From).ThenByDescending(r => r.Id).FirstOrDefault()?.Rate, k.Per);
    }

    /// <summary>
    /// Rule shown in the form foot for each form mode; edit mode's rule explains that the rate is
    /// not on this form.
    /// </summary>
    private string FootRule(GovFrame f) => f.Mode switch
    {
        RenewMode => "Starts the day after " + Renews?.Number + " ends, so the two never cover a service type on the same day.",
        "new" => "Two contracts never cover one service type on the same day.",
        _ => "The rate changes under Rates, from a day, so every rate keeps its dates.",
    };

    /// <summary>
    /// Opens the rate panel prefilled with the current rate as invariant text with two decimals,
    /// and with today clamped into the contract's dates. Before Start the day becomes Start, and
    /// after End it becomes End. The fingerprint is taken last, so only later edits count as
    /// typing.
    /// </summary>
    private void StartRate(GovContractDto k)
    {
        (_rating, _docking) = (true, false);
        // Any earlier error or saved message is cleared so it does not sit beside the fresh panel.
        _problem = _saved = null;
        _rate = RateNow(k)?.Rate.ToString("0.00", CultureInfo.InvariantCulture) ?? "";
        _from = Index.Today < k.Start ? k.Start : Index.Today > k.End ? k.End : Index.Today;
        _why = "";
        _file = null;
        _rateOpenedAs = RateFingerprint();
    }

    /// <summary>
    /// Opens the upload panel with a clean file slot and description, closing the rate panel.
    /// </summary>
    private void StartDoc() { (_rating, _docking) = (false, true); _problem = _saved = null; _why = ""; _file = null; }
    /// <summary>
    /// Closes whichever panel is open. _why and _file stay as they are until the next Start resets
    /// them.
    /// </summary>
    private void CancelCompose() { _rating = _docking = false; _problem = null; }

    /// <summary>
    /// Checks input locally before calling the API: the rate must parse as an invariant number such
    /// as "12.50", and a From day must be set. On success WriteAsync closes the panel; on failure
    /// the panel stays open with the problem shown.
    /// </summary>
    private async Task SaveRateAsync(GovContractDto k)
    {
        if (!decimal.TryParse(_rate, NumberStyles.Number, CultureInfo.InvariantCulture, out var rate)) { _problem = "Give the new rate, as a number."; return; }
        if (_from is not { } from) { _problem = "Give the day the new rate starts."; return; }
        await WriteAsync(() => Api.ChangeGovContractRateAsync(new GovContractRateRequest { ContractId = k.Id, From = from, Rate = rate, Why = _why, FileId = _file?.Id }),
            "Rate saved.", () => _rating = false);
    }

    private async Task SaveDocAsync(GovContractDto k)
    {
        // A document version needs an uploaded file; the description is optional.
        if (_file is not { } file) { _problem = "Attach the signed contract."; return; }
        await WriteAsync(() => Api.AddGovContractDocumentAsync(new GovContractDocumentRequest { ContractId = k.Id, FileId = file.Id, WhatItIs = _why }),
            "Signed contract saved.", () => _docking = false);
    }

    /// <summary>
    /// Saves the form in all three form modes. Edit sends Id, renew sends the old contract as
    /// RenewsId, and new sends neither. Edit skips the rate check and sends Rate as null.
    /// </summary>
    private async Task SaveAsync(GovFrame f)
    {
        decimal? rate = null;
        if (f.Mode != "edit")
        {
            if (!decimal.TryParse(_d.Rate, NumberStyles.Number, CultureInfo.InvariantCulture, out var given)) { _problem = "Give the rate, as a number."; return; }
            rate = given;
        }
        if (_d.Start is not { } s || _d.End is not { } e) { _problem = "Give the contract's start and end."; return; }
        // Unpicked type selects (0) and repeats are dropped, so types [3, 0, 3, 5] send [3, 5].
        var request = new SaveGovContractRequest
        {
            Id = f.Mode == "edit" ? f.Id : null,
            RenewsId = f.Mode == RenewMode ? f.Id : null,
            Name = _d.Name,
            FunderId = _d.FunderId,
            Number = _d.Number,
            Start = s,
            End = e,
            ServiceTypeIds = _d.Types.Where(t => t > 0).Distinct().ToList(),
            Per = _d.Per,
            Rate = rate,
            FileId = _file?.Id,
        };
        // The saved record's id is captured inside the write so the drawer can open it afterwards;
        // a missing id counts as 0.
        var id = 0;
        await WriteAsync(async () => { var r = await Api.SaveGovContractAsync(request); id = r.Id ?? 0; return r; },
            f.Mode == "edit" ? "Changes saved." : "Contract added.", () => { });
        // Navigates to read the saved contract only when no problem was recorded and an id came
        // back; after an error the form stays open.
        if (_problem == null && id > 0) await FrameChanged.InvokeAsync(new GovFrame("contract", id, "read"));
    }

    /// <summary>
    /// Shared path for every write. A call made while another runs returns at once, without a
    /// message. A result that is not Ok shows the server's Problem and leaves the panel open.
    /// Success runs the panel-closing action, clears the shared file slot, sets the done message as
    /// status and tells the parent through OnChanged. Exceptions become a user message in _problem,
    /// and _busy is reset in every case.
    /// </summary>
    private async Task WriteAsync(Func<Task<GovWriteResultDto>> write, string done, Action closed)
    {
        if (_busy) return;
        _busy = true;
        _problem = null;
        try
        {
            var result = await write();
            if (!result.Ok) { _problem = result.Problem; return; }
            closed();
            _file = null;
            _saved = done;
            await OnChanged.InvokeAsync();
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

    // ---- files ----------------------------------------------------------------------------------------------

    private Task OpenDocAsync(GovContractDocumentDto d) => d.File is { } f ? OpenFileAsync(f.Id) : Task.CompletedTask;

    /// <summary>
    /// Fetches a governance file by id and hands its name, content type and Base64-decoded bytes to
    /// the file opener. Failures go to _saved, the read view's status line, because a panel may not
    /// be open to show _problem.
    /// </summary>
    private async Task OpenFileAsync(int id)
    {
        try
        {
            var content = await Api.GetGovernanceFileAsync(id);
            if (content != null) await Files.OpenAsync(content.FileName, content.ContentType, Convert.FromBase64String(content.Base64));
            else _saved = "That file could not be read.";
        }
        catch (Exception ex) { _saved = "That file could not be opened: " + ex.ToUserMessage(); }
    }

    /// <summary>
    /// Uploads one chosen file and passes the stored file to done. Files over MaximumBytes are
    /// refused by size before any read, so a 25 MB scan never reaches the buffer. Otherwise the
    /// whole file is buffered in memory and sent in one call. A result without a file shows its
    /// Problem, or a message naming the file, and _uploading is cleared in every case.
    /// </summary>
    private async Task UploadAsync(InputFileChangeEventArgs e, Action<GovFileDto> done)
    {
        _uploading = true;
        _problem = null;
        try
        {
            var file = e.File;
            if (file.Size > MaximumBytes)
            {
                _problem = file.Name + " is larger than 20 MB.";
                return;
            }
            // The browser stream is copied fully into memory because the upload call takes a byte
            // array.
            using var buffer = new MemoryStream();
            await using (var stream = file.OpenReadStream(MaximumBytes))
                await stream.CopyToAsync(buffer);
            var upload = await Api.UploadGovernanceFileAsync(false, file.Name, file.ContentType, buffer.ToArray());
            if (upload.File is { } saved) done(saved);
            else _problem = upload.Problem ?? file.Name + " was not added.";
        }
        catch (Exception ex)
        {
            _problem = "The file was not added: " + ex.ToUserMessage();
        }
        finally
        {
            _uploading = false;
        }
    }

    /// <summary>
    /// Renders a file slot for any panel: the attached file's name with a Remove link, or an
    /// InputFile that uploads on change. The file shown is the value at render time, and set writes
    /// back to the shared _file.
    /// </summary>
    private RenderFragment FilePick(string label, GovFileDto? file, Action<GovFileDto?> set) => b =>
    {
        b.OpenElement(600, "div");
        b.AddAttribute(601, "class", "dfield");
        b.OpenElement(602, "span");
        b.AddAttribute(603, "class", "dlab");
        b.OpenElement(604, "span");
        b.AddContent(605, label);
        b.CloseElement();
        b.CloseElement();
        b.OpenElement(606, "span");
        b.AddAttribute(607, "class", "gv-file");
        if (file != null)
        {
            b.OpenElement(608, "span");
            b.AddAttribute(609, "class", "gv-chip");
            b.AddContent(610, file.FileName);
            b.CloseElement();
            b.OpenElement(611, "button");
            b.AddAttribute(612, "type", "button");
            b.AddAttribute(613, "class", "gv-slink");
            b.AddAttribute(614, "onclick", EventCallback.Factory.Create(this, () => set(null)));
            b.AddContent(615, "Remove");
            b.CloseElement();
        }
        else
        {
            b.OpenElement(616, "label");
            b.AddAttribute(617, "class", "gv-btn gv-choose");
            // While an upload runs, the label says so and the input is disabled, so a second file
            // cannot start before the first finishes.
            b.AddContent(618, _uploading ? "Adding the file…" : "Attach a file");
            b.OpenComponent<InputFile>(619);
            // The lambda hands the uploaded file to set, so UploadAsync need not know which slot
            // it fills.
            b.AddComponentParameter(620, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, e => UploadAsync(e, x => set(x))));
            b.AddComponentParameter(621, "aria-label", "Attach " + label.ToLowerInvariant());
            b.AddComponentParameter(622, "disabled", _uploading);
            b.CloseComponent();
            b.CloseElement();
        }
        b.CloseElement();
        b.CloseElement();
    };

    // ---- small pieces ---------------------------------------------------------------------------------------

    private static RenderFragment Field(string label, string value, string? tone = null, bool wide = false) => b =>
    {
        // Field row for the details list. A null, empty or whitespace value shows "Not recorded"
        // and is marked data-none.
        b.OpenElement(700, "div");
        b.AddAttribute(701, "class", "gv-fr");
        b.AddAttribute(702, "data-wide", wide ? "1" : null);
        b.OpenElement(703, "dt");
        b.AddAttribute(704, "class", "gv-k");
        b.AddContent(705, label);
        b.CloseElement();
        b.OpenElement(706, "dd");
        b.AddAttribute(707, "class", "gv-v");
        b.AddAttribute(708, "data-tone", tone);
        b.AddAttribute(709, "data-none", string.IsNullOrWhiteSpace(value) ? "1" : null);
        b.AddContent(710, string.IsNullOrWhiteSpace(value) ? "Not recorded" : value);
        b.CloseElement();
        b.CloseElement();
    };

    /// <summary>
    /// Null event values become empty strings.
    /// </summary>
    private static string Str(ChangeEventArgs e) => e.Value?.ToString() ?? string.Empty;
    /// <summary>
    /// Anything unparsable becomes 0, the same value as each select's "Pick" option.
    /// </summary>
    private static int Int(ChangeEventArgs e) => int.TryParse(Str(e), out var i) ? i : 0;
    /// <summary>
    /// Accepts only yyyy-MM-dd, the format date inputs post. Anything else, including an empty
    /// value, gives null.
    /// </summary>
    private static DateTime? Date(ChangeEventArgs e) => DateTime.TryParseExact(Str(e), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : null;
    /// <summary>
    /// Inverse of Date: null stays null, so a blank date field stays blank.
    /// </summary>
    private static string? Iso(DateTime? d) => d?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

    // ---- form -----------------------------------------------------------------------------------------------

    private Draft _d = new();
    /// <summary>
    /// Raw rate text in the rate panel, parsed only on save.
    /// </summary>
    private string _rate = "";
    /// <summary>
    /// Text shared by the rate panel's reason and the upload panel's description; each Start clears
    /// it.
    /// </summary>
    private string _why = "";
    /// <summary>
    /// Fingerprints taken when the form and the rate panel opened, the baselines HoldsTyping
    /// compares against.
    /// </summary>
    private string _openedAs = "";
    private string _rateOpenedAs = "";

    /// <summary>
    /// Mutable form state. Rate is kept as text and the dates as nullable, so incomplete input
    /// never fails to bind, and SaveAsync does the parsing. Types starts with one unpicked entry,
    /// so the form always shows one service-type select.
    /// </summary>
    private sealed class Draft
    {
        public string Name = "";
        public string Number = "";
        public string Rate = "";
        public int FunderId;
        public List<int> Types = new() { 0 };
        public DateTime? Start;
        public DateTime? End;
        public ContractPer Per = ContractPer.Hour;

        /// <summary>
        /// A blank draft preselects the funder when there is exactly one to choose from; otherwise
        /// it holds 0, the "Pick the funder" option.
        /// </summary>
        public static Draft Blank(GovIndex g) => new() { FunderId = g.Centre.ContractChoices.Funders.Count == 1 ? g.Centre.ContractChoices.Funders[0].Id : 0 };

        /// <summary>
        /// An edit draft copies the contract's fields but leaves Rate empty, since the edit form
        /// has no rate field. A contract with no service types still gets one unpicked select.
        /// </summary>
        public static Draft Of(GovContractDto k) => new()
        {
            Name = k.Name,
            Number = k.Number,
            FunderId = k.FunderId,
            Types = k.ServiceTypes.Select(t => t.Id).DefaultIfEmpty(0).ToList(),
            Start = k.Start,
            End = k.End,
            Per = k.Per,
        };

        /// <summary>A renewal opens on the contract it follows: same name, funder, service types and unit; the
        /// number does not carry over. It starts the day after the old contract ends and runs as many months; the
        /// rate starts at the old contract's rate in force.</summary>
        public static Draft Following(GovContractDto old) => new()
        {
            Name = old.Name,
            FunderId = old.FunderId,
            Types = old.ServiceTypes.Select(t => t.Id).DefaultIfEmpty(0).ToList(),
            Per = old.Per,
            Start = old.End.AddDays(1),
            End = old.End.AddDays(1).AddMonths(ContractRules.Months(old.Start, old.End)).AddDays(-1),
            Rate = RateNow(old)?.Rate.ToString("0.00", CultureInfo.InvariantCulture) ?? "",
        };
    }
}
