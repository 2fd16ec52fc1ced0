/*
 * Builds, in code, the step that makes a client's agreement draft from options read through the
 * API, or replaces an existing draft instead. LoadAsync fetches the options and seeds the form
 * (hours, setup fee, template and ticked goals), then stores a fingerprint of that starting state.
 * Until the options are usable, the render tree shows an error, a loading line or a refusal. After
 * that it shows the assessment and template pickers, hour and fee inputs, goal checkboxes and a
 * summary rail whose button calls GenerateAsync. A tracker registered in OnInitialized compares
 * the live fingerprint with the starting one. It reports nothing once a generate succeeds, and it
 * is released on Dispose.
 */
using Raldalio.Application.DTOs.Agreements;
using Raldalio.Client;
using Raldalio.Core.Agreements;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Globalization;

namespace EvtaRel.UI.Profile.Agreements;

/// <summary>
/// All markup is added in BuildRenderTree. IDisposable lets the editor registration be released
/// when the component goes away.
/// </summary>
public class AgreementGenerateStep : ComponentBase, IDisposable
{
    /// <summary>
    /// Both ids go into every options request and into the generate request. ClientId also forms
    /// the path of the assessment link.
    /// </summary>
    [Parameter, EditorRequired] public int ClientId { get; set; }
    [Parameter, EditorRequired] public int LineId { get; set; }

    /// <summary>The saved agreement, once Generate creates it.</summary>
    [Parameter] public EventCallback<AgreementRecordDto> OnGenerated { get; set; }

    /// <summary>The draft agreement to replace: Generate then replaces it rather than making a new one. Null when there is none yet.</summary>
    [Parameter] public int? AgainOf { get; set; }

    /// <summary>
    /// Null until the first load succeeds. While it is null and no failure is set, only the loading
    /// line shows. It is replaced whole when another assessment is picked.
    /// </summary>
    private AgreementGenerateOptionsDto? _options;
    /// <summary>
    /// The template that the outline, checkboxes and generate request follow. It is null only when
    /// the options offer no templates, and that keeps the generate button disabled.
    /// </summary>
    private AgreementTemplateChoiceDto? _template;
    /// <summary>
    /// Ids of the ticked goals and support needs. It can hold ids outside the chosen template's
    /// groups, for example after a template switch. Picked, Outline and GenerateAsync filter
    /// through InTemplate and Needs, so such ids are neither counted nor sent.
    /// </summary>
    private readonly HashSet<int> _ticked = [];
    /// <summary>
    /// Weekly hours bound to the number inputs. They are seeded from the options on load, and
    /// CanGenerate rejects negative values.
    /// </summary>
    private double _support;
    private double _coordination;
    /// <summary>
    /// Set when loading the options throws. It replaces the whole step with an inline error and a
    /// retry button.
    /// </summary>
    private string? _failure;
    /// <summary>
    /// Set when a pick or a generate throws, or when the server returns a problem. It shows above
    /// the generate button while the rest of the form stays usable.
    /// </summary>
    private string? _problem;
    /// <summary>
    /// True while an assessment pick or a generate request is running. It disables the assessment
    /// buttons and the generate button, and both handlers return early while it is set.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Whether the setup fee goes into the agreement. It only has an effect when the options mark
    /// this as the client's first agreement.
    /// </summary>
    private bool _withFee;
    /// <summary>
    /// The fee amount for this agreement only. It keeps its edited value when the tick is cleared,
    /// so ticking again brings the same amount back.
    /// </summary>
    private decimal _fee;
    /// <summary>
    /// The registration returned by EditorRegistry.Track. Dispose releases it.
    /// </summary>
    private IDisposable? _tracked;
    /// <summary>
    /// The fingerprint of the form just after a successful load. It is null until then, and that
    /// keeps the tracker silent.
    /// </summary>
    private string? _openedAs;
    /// <summary>
    /// Set once a generate returns a saved record. From then on the tracker reports nothing.
    /// </summary>
    private bool _generated;

    [Inject] private EditorRegistry Editors { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>
    /// The sequence numbers are constants so that Blazor's diffing can match frames between
    /// renders. Each call site keeps its own number, even inside loops, so new output needs new
    /// fixed numbers, not reordered or computed ones. The states are checked in this order: load
    /// failure, still loading, refusal, then the full form.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A load failure takes precedence over everything else, including options left over from
        // an earlier load.
        if (_failure is { } failure)
        {
            builder.OpenComponent<DsStateInlineError>(0);
            builder.AddComponentParameter(1, "Title", "Generate did not load");
            builder.AddComponentParameter(2, "Message", failure);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(4, "button");
                content.AddAttribute(5, "class", "ds-btn-control");
                content.AddAttribute(6, "type", "button");
                // Try again reruns the same load, which clears the failure first. If options were
                // never loaded, the loading line shows until the load finishes.
                content.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
                content.AddContent(8, "Try again");
                content.CloseElement();
            }));
            builder.CloseComponent();
            return;
        }
        if (_options is null)
        {
            builder.AddMarkupContent(9, "<p class=\"dhint\">Loading…</p>");
            return;
        }
        // A refusal from the server stops the form here. Only its message shows, and nothing can
        // be picked or generated.
        if (_options.Refusal is { } refusal)
        {
            builder.OpenElement(10, "section");
            builder.AddAttribute(11, "class", "agr-card agr-refused");
            builder.AddAttribute(12, "role", "status");
            builder.AddMarkupContent(13, "<h3>Generate is not possible</h3> ");
            builder.OpenElement(14, "p");
            builder.AddContent(15, refusal);
            builder.CloseElement();
            builder.CloseElement();
            return;
        }

        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "agr-grid");
        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "agr-main");

        builder.OpenElement(20, "section");
        builder.AddAttribute(21, "class", "agr-card");
        builder.OpenComponent<DsCardHead>(22);
        builder.AddComponentParameter(23, "Title", "Plan assessment");
        builder.AddComponentParameter(24, "Level", 3);
        builder.AddComponentParameter(25, "Size", "body");
        builder.AddComponentParameter(26, "Hint", "Approved and finalised assessments for this client, newest first");
        builder.CloseComponent();
        builder.AddMarkupContent(27, " ");
        builder.OpenElement(28, "div");
        builder.AddAttribute(29, "class", "agr-tpls");
        builder.AddAttribute(30, "role", "radiogroup");
        builder.AddAttribute(31, "aria-label", "Plan assessment");
        // Each assessment is a radio-styled button, and the one matching the options' AssessmentId
        // is shown as checked. Clicking another one reloads the options for that assessment.
        foreach (var a in _options.Assessments)
        {
            builder.OpenElement(32, "button");
            builder.AddAttribute(33, "type", "button");
            builder.AddAttribute(34, "role", "radio");
            builder.AddAttribute(35, "class", "agr-tpl");
            builder.AddAttribute(36, "aria-checked", a.AssessmentId == _options.AssessmentId ? "true" : "false");
            builder.AddAttribute(37, "disabled", _busy);
            // The lambda captures this iteration's assessment, so each button reloads for its own
            // choice.
            builder.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PickAssessmentAsync(a)));
            builder.OpenElement(39, "span");
            builder.AddAttribute(40, "class", "agr-tpl-n");
            builder.AddContent(41, a.Name);
            builder.CloseElement();
            builder.AddMarkupContent(42, " ");
            builder.OpenElement(43, "span");
            builder.AddAttribute(44, "class", "agr-tpl-m");
            builder.AddContent(45, a.Meta);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        // Only the selected assessment is checked for the not-live flag. If its id is missing from
        // the list, no notice shows.
        var notLive = _options.Assessments.FirstOrDefault(a => a.AssessmentId == _options.AssessmentId);
        if (notLive is not null && notLive.NotLive)
        {
            builder.OpenElement(46, "div");
            builder.AddAttribute(47, "class", "agr-held");
            builder.AddAttribute(48, "role", "status");
            builder.AddMarkupContent(49, "<b>Not live yet</b> ");
            builder.OpenElement(50, "span");
            builder.AddContent(51, "The ");
            // Takes the text before the first " · " in the assessment name. A name such as "Review
            // · approved" gives "Review", and a name without the separator is used whole.
            builder.AddContent(52, notLive.Name.Split(" · ")[0]);
            builder.AddContent(53, "'s changes are not on ");
            builder.AddContent(54, _options.ClientFirstName);
            builder.AddContent(55, "'s plan yet.");
            builder.CloseElement();
            builder.AddMarkupContent(56, " ");
            builder.OpenElement(57, "span");
            builder.AddAttribute(58, "class", "agr-acts");
            builder.OpenElement(59, "button");
            builder.AddAttribute(60, "type", "button");
            builder.AddAttribute(61, "class", "ds-btn-control");
            builder.AddAttribute(62, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenAssessment(notLive.AssessmentId)));
            builder.AddContent(63, "Open the assessment");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(64, " ");

        builder.OpenElement(65, "section");
        builder.AddAttribute(66, "class", "agr-card");
        builder.OpenComponent<DsCardHead>(67);
        builder.AddComponentParameter(68, "Title", "Template");
        builder.AddComponentParameter(69, "Level", 3);
        builder.AddComponentParameter(70, "Size", "body");
        builder.AddComponentParameter(71, "Hint", _options.TemplateHead);
        builder.CloseComponent();
        builder.AddMarkupContent(72, " ");
        builder.OpenElement(73, "div");
        builder.AddAttribute(74, "class", "agr-tpls");
        builder.AddAttribute(75, "role", "radiogroup");
        builder.AddAttribute(76, "aria-label", "Template");
        foreach (var t in _options.Templates)
        {
            builder.OpenElement(77, "button");
            builder.AddAttribute(78, "type", "button");
            builder.AddAttribute(79, "role", "radio");
            builder.AddAttribute(80, "class", "agr-tpl");
            // The match is by id, so a template kept across an assessment pick still shows as
            // checked even though its object comes from a fresh options load.
            builder.AddAttribute(81, "aria-checked", t.TemplateId == _template?.TemplateId ? "true" : "false");
            // Picking a template only swaps _template, and the ticks are kept. The objective
            // groups, counts and outline follow the new template on the next render.
            builder.AddAttribute(82, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PickTemplate(t)));
            builder.OpenElement(83, "span");
            builder.AddAttribute(84, "class", "agr-tpl-n");
            builder.AddContent(85, t.Name);
            builder.CloseElement();
            builder.AddMarkupContent(86, " ");
            builder.OpenElement(87, "span");
            builder.AddAttribute(88, "class", "agr-tpl-m");
            builder.AddContent(89, t.Meta);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(90, " ");

        builder.OpenElement(91, "section");
        builder.AddAttribute(92, "class", "agr-card agr-hours");
        builder.OpenElement(93, "label");
        builder.AddAttribute(94, "class", "agr-num");
        builder.AddMarkupContent(95, "<span class=\"agr-k\">Support hours a week</span> ");
        builder.OpenElement(96, "input");
        builder.AddAttribute(97, "type", "number");
        builder.AddAttribute(98, "min", "0");
        builder.AddAttribute(99, "step", "0.5");
        // Formatted and parsed with the invariant culture so that the dot decimal used by number
        // inputs, as in 7.5, round-trips whatever the user's culture is.
        builder.AddAttribute(100, "value", BindConverter.FormatValue(_support, CultureInfo.InvariantCulture));
        builder.AddAttribute(101, "onchange", EventCallback.Factory.CreateBinder(this, (double value) => _support = value, _support, CultureInfo.InvariantCulture));
        // Names value as the attribute that the onchange binder updates, so the renderer keeps the
        // input and the field in step, as with two-way binding.
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(102, " ");
        builder.OpenElement(103, "label");
        builder.AddAttribute(104, "class", "agr-num");
        builder.AddMarkupContent(105, "<span class=\"agr-k\">Coordination hours a week</span> ");
        builder.OpenElement(106, "input");
        builder.AddAttribute(107, "type", "number");
        builder.AddAttribute(108, "min", "0");
        builder.AddAttribute(109, "step", "0.5");
        builder.AddAttribute(110, "value", BindConverter.FormatValue(_coordination, CultureInfo.InvariantCulture));
        builder.AddAttribute(111, "onchange", EventCallback.Factory.CreateBinder(this, (double value) => _coordination = value, _coordination, CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(112, " ");

        builder.OpenElement(113, "section");
        builder.AddAttribute(114, "class", "agr-card");
        builder.AddAttribute(115, "aria-label", "Setup fee");
        builder.OpenComponent<DsCardHead>(116);
        builder.AddComponentParameter(117, "Title", "Setup fee");
        builder.AddComponentParameter(118, "Level", 3);
        builder.AddComponentParameter(119, "Size", "body");
        builder.CloseComponent();
        // The tick and the amount are offered only on a first agreement. Later agreements get a
        // fixed line built from the options' fee instead.
        if (_options.FirstAgreement)
        {
            builder.OpenElement(120, "label");
            builder.AddAttribute(121, "class", "agr-goal");
            builder.AddAttribute(122, "data-on", _withFee ? "1" : "0");
            builder.OpenElement(123, "input");
            builder.AddAttribute(124, "type", "checkbox");
            builder.AddAttribute(125, "checked", _withFee);
            // Any change value that is not a boolean true counts as unticked.
            builder.AddAttribute(126, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _withFee = e.Value is bool on && on));
            builder.CloseElement();
            builder.AddMarkupContent(127, " ");
            builder.OpenElement(128, "span");
            builder.OpenElement(129, "span");
            builder.AddAttribute(130, "class", "agr-goal-t");
            // When ticked, the label follows the amount typed here. When unticked, it shows the
            // fee from the options.
            builder.AddContent(131, ClientAgreementRules.SetupFeeTick(_withFee ? _fee : _options.SetupFee));
            builder.CloseElement();
            builder.AddMarkupContent(132, " ");
            builder.OpenElement(133, "span");
            builder.AddAttribute(134, "class", "agr-m");
            builder.AddContent(135, "Unticked, this agreement leaves the setup fee out. The amount changes this agreement only, not the line's funding or what the setup fee run charges. It shows where the template holds the setup fee clause.");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            // The amount input appears only while the fee is ticked. Its value stays in _fee while
            // it is hidden.
            if (_withFee)
            {
                builder.OpenElement(136, "div");
                builder.AddAttribute(137, "class", "agr-hours");
                builder.OpenElement(138, "label");
                builder.AddAttribute(139, "class", "agr-num");
                builder.AddMarkupContent(140, "<span class=\"agr-k\">Setup fee for this agreement ($)</span> ");
                builder.OpenElement(141, "input");
                builder.AddAttribute(142, "type", "number");
                builder.AddAttribute(143, "min", "0");
                builder.AddAttribute(144, "step", "0.01");
                builder.AddAttribute(145, "value", BindConverter.FormatValue(_fee, CultureInfo.InvariantCulture));
                // Decimal binder with steps of 0.01. The min attribute only guides the browser,
                // and CanGenerate does not check the fee.
                builder.AddAttribute(146, "onchange", EventCallback.Factory.CreateBinder(this, (decimal value) => _fee = value, _fee, CultureInfo.InvariantCulture));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        else
        {
            builder.OpenElement(147, "span");
            builder.AddAttribute(148, "class", "agr-m");
            builder.AddContent(149, ClientAgreementRules.SetupFeeNotFirst(_options.SetupFee));
            builder.CloseElement();
        }
        builder.CloseElement();

        // The objectives card shows when the chosen template has goal groups, or when it takes
        // support needs and at least one is present.
        if (Groups.Count > 0 || Needs.Any())
        {
            builder.OpenElement(150, "section");
            builder.AddAttribute(151, "class", "agr-card");
            builder.AddAttribute(152, "aria-label", "Objectives to include");
            builder.OpenComponent<DsCardHead>(153);
            builder.AddComponentParameter(154, "Title", "Objectives to include");
            builder.AddComponentParameter(155, "Level", 3);
            builder.AddComponentParameter(156, "Size", "body");
            // Counts only goals that the current template and its support needs can carry, so
            // ticks left over from another template don't raise it.
            builder.AddComponentParameter(157, "CountWords", $"{Picked} of {Total} ticked");
            builder.CloseComponent();
            foreach (var g in Groups)
            {
                // The goals in this group from the current options. A group with none still shows
                // its heading and a note that the assessment has none.
                var items = _options.Goals.Where(x => x.Group == g).ToList();
                builder.OpenElement(158, "div");
                builder.AddAttribute(159, "class", "agr-goals");
                builder.OpenElement(160, "div");
                builder.AddAttribute(161, "class", "agr-goals-h");
                builder.OpenElement(162, "span");
                builder.AddContent(163, ClientAgreementRules.GroupTitle(g));
                if (items.Count > 0)
                {
                    builder.OpenElement(164, "i");
                    // The ticked count for this group, rendered as for example "2 of 5".
                    builder.AddContent(165, items.Count(i => _ticked.Contains(i.GoalId)));
                    builder.AddContent(166, " of ");
                    builder.AddContent(167, items.Count);
                    builder.CloseElement();
                }
                builder.CloseElement();
                if (items.Count > 0)
                {
                    builder.OpenElement(168, "button");
                    builder.AddAttribute(169, "type", "button");
                    builder.AddAttribute(170, "class", "agr-link");
                    // Select all and None change only this group's goals and leave every other
                    // tick alone.
                    builder.AddAttribute(171, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetAll(items, true)));
                    builder.AddAttribute(172, "aria-label", "Select all " + ClientAgreementRules.GroupTitle(g).ToLowerInvariant());
                    builder.AddContent(173, "Select all");
                    builder.CloseElement();
                    builder.AddMarkupContent(174, " ");
                    builder.OpenElement(175, "button");
                    builder.AddAttribute(176, "type", "button");
                    builder.AddAttribute(177, "class", "agr-link");
                    builder.AddAttribute(178, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetAll(items, false)));
                    builder.AddAttribute(179, "aria-label", "Select no " + ClientAgreementRules.GroupTitle(g).ToLowerInvariant());
                    builder.AddContent(180, "None");
                    builder.CloseElement();
                }
                builder.CloseElement();
                if (items.Count == 0)
                    builder.AddMarkupContent(181, "<span class=\"agr-m\">None on the assessment.</span>");
                foreach (var item in items)
                {
                    builder.OpenElement(182, "label");
                    builder.AddAttribute(183, "class", "agr-goal");
                    builder.AddAttribute(184, "data-on", _ticked.Contains(item.GoalId) ? "1" : "0");
                    builder.OpenElement(185, "input");
                    builder.AddAttribute(186, "type", "checkbox");
                    builder.AddAttribute(187, "checked", _ticked.Contains(item.GoalId));
                    builder.AddAttribute(188, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => Toggle(item.GoalId)));
                    builder.CloseElement();
                    builder.AddMarkupContent(189, " ");
                    builder.OpenElement(190, "span");
                    builder.OpenElement(191, "span");
                    builder.AddAttribute(192, "class", "agr-goal-t");
                    builder.AddContent(193, item.Text);
                    builder.CloseElement();
                    builder.AddMarkupContent(194, " ");
                    builder.OpenElement(195, "span");
                    builder.AddAttribute(196, "class", "agr-m");
                    builder.AddContent(197, item.Meta);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            // Built once so that the count, the buttons and the checkboxes all use the same list.
            var needs = Needs.ToList();
            if (needs.Count > 0)
            {
                builder.OpenElement(198, "div");
                builder.AddAttribute(199, "class", "agr-goals");
                builder.OpenElement(200, "div");
                builder.AddAttribute(201, "class", "agr-goals-h");
                builder.OpenElement(202, "span");
                builder.AddContent(203, "Support needs ");
                builder.OpenElement(204, "i");
                builder.AddContent(205, needs.Count(i => _ticked.Contains(i.GoalId)));
                builder.AddContent(206, " of ");
                builder.AddContent(207, needs.Count);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(208, " ");
                builder.OpenElement(209, "button");
                builder.AddAttribute(210, "type", "button");
                builder.AddAttribute(211, "class", "agr-link");
                builder.AddAttribute(212, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetAll(needs, true)));
                builder.AddAttribute(213, "aria-label", "Select all support needs");
                builder.AddContent(214, "Select all");
                builder.CloseElement();
                builder.AddMarkupContent(215, " ");
                builder.OpenElement(216, "button");
                builder.AddAttribute(217, "type", "button");
                builder.AddAttribute(218, "class", "agr-link");
                builder.AddAttribute(219, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetAll(needs, false)));
                builder.AddAttribute(220, "aria-label", "Select no support needs");
                builder.AddContent(221, "None");
                builder.CloseElement();
                builder.CloseElement();
                foreach (var item in needs)
                {
                    builder.OpenElement(222, "label");
                    builder.AddAttribute(223, "class", "agr-goal");
                    builder.AddAttribute(224, "data-on", _ticked.Contains(item.GoalId) ? "1" : "0");
                    builder.OpenElement(225, "input");
                    builder.AddAttribute(226, "type", "checkbox");
                    builder.AddAttribute(227, "checked", _ticked.Contains(item.GoalId));
                    builder.AddAttribute(228, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => Toggle(item.GoalId)));
                    builder.CloseElement();
                    builder.AddMarkupContent(229, " ");
                    builder.OpenElement(230, "span");
                    builder.OpenElement(231, "span");
                    builder.AddAttribute(232, "class", "agr-goal-t");
                    builder.AddContent(233, item.Text);
                    builder.CloseElement();
                    builder.AddMarkupContent(234, " ");
                    builder.OpenElement(235, "span");
                    builder.AddAttribute(236, "class", "agr-m");
                    builder.AddContent(237, item.Meta);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.OpenElement(238, "section");
        builder.AddAttribute(239, "class", "agr-card");
        builder.AddMarkupContent(240, "<h3>Also in the agreement</h3>");
        // Also reads _options without a null check. The earlier branches return when the options
        // are missing, so it is enumerated only once they are present.
        foreach (var (k, v) in Also)
        {
            builder.OpenElement(241, "div");
            builder.AddAttribute(242, "class", "agr-row");
            builder.OpenElement(243, "span");
            builder.AddContent(244, k);
            builder.CloseElement();
            builder.OpenElement(245, "span");
            builder.AddAttribute(246, "class", "agr-m");
            builder.AddContent(247, v);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(248, " ");

        builder.OpenElement(249, "aside");
        builder.AddAttribute(250, "class", "agr-rail");
        builder.OpenElement(251, "section");
        builder.AddAttribute(252, "class", "agr-card");
        builder.AddMarkupContent(253, "<span class=\"agr-rail-t\">The agreement will hold</span> ");
        builder.OpenElement(254, "div");
        // The outline rows summarise what the draft will contain. They are worked out again on
        // each render from the current picks.
        foreach (var (k, v) in Outline)
        {
            builder.OpenElement(255, "div");
            builder.AddAttribute(256, "class", "agr-row");
            builder.OpenElement(257, "span");
            builder.AddContent(258, k);
            builder.CloseElement();
            builder.OpenElement(259, "span");
            builder.AddAttribute(260, "class", "agr-m");
            builder.AddContent(261, v);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        // The problem message sits just above the button whose request produced it.
        if (_problem is { } problem)
        {
            builder.OpenElement(262, "p");
            builder.AddAttribute(263, "class", "dnote");
            builder.AddAttribute(264, "data-tone", "bad");
            builder.AddAttribute(265, "role", "alert");
            builder.AddContent(266, problem);
            builder.CloseElement();
        }
        builder.OpenElement(267, "button");
        builder.AddAttribute(268, "type", "button");
        builder.AddAttribute(269, "class", "ds-btn-primary");
        // Carries "save" only when making a new draft. For a replacement the value given is null.
        builder.AddAttribute(270, "data-key", AgainOf is null ? "save" : null);
        // Disabled when CanGenerate fails or a request is running. GenerateAsync also checks _busy
        // itself, so a click that gets through while busy does nothing.
        builder.AddAttribute(271, "disabled", !CanGenerate || _busy);
        builder.AddAttribute(272, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GenerateAsync));
        builder.AddContent(273, AgainOf is null ? "Generate draft" : "Replace the draft");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Blazor runs this after OnInitialized, so the editor registration already exists when the
    /// first load starts. The tracker stays silent until LoadAsync stores the starting fingerprint.
    /// </summary>
    protected override Task OnInitializedAsync() => LoadAsync();

    /// <summary>
    /// Supplies the Closed value handed to the tracker. When no lifetime cascades, the default of
    /// that type is passed.
    /// </summary>
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }

    /// <summary>
    /// The tracker reports "Generate an agreement" only when all three hold: nothing has been
    /// generated, a load has set the starting fingerprint, and the current fingerprint differs from
    /// it. Otherwise it reports null. Undoing an edit restores the starting fingerprint and
    /// silences it again.
    /// </summary>
    protected override void OnInitialized()
        => _tracked = Editors.Track(() => !_generated && _openedAs != null && Typing() != _openedAs ? "Generate an agreement" : null, Lifetime?.Closed ?? default);

    /// <summary>
    /// Ends the registration. When _tracked is null nothing happens.
    /// </summary>
    public void Dispose() => _tracked?.Dispose();

    /// <summary>
    /// Covers the template id, both hour fields, the ticks, the fee flag and the fee amount. The
    /// picked assessment is not part of it, so an assessment change shows only through the ticks or
    /// template it resets. The ticks are sorted so that the same set always gives the same
    /// fingerprint, whatever order they were ticked in.
    /// </summary>
    private string Typing() => FormFingerprint.Of(new
    {
        TemplateId = _template?.TemplateId,
        Support = _support,
        Coordination = _coordination,
        Ticked = _ticked.Order().ToList(),
        WithFee = _withFee,
        Fee = _fee,
    });

    /// <summary>
    /// Used for the first load and for Try again. It does not touch _busy.
    /// </summary>
    private async Task LoadAsync()
    {
        _failure = null;
        try
        {
            // Passes no assessment id. The AssessmentId in the reply then marks which assessment
            // is selected.
            _options = await Api.GetAgreementGenerateOptionsAsync(ClientId, LineId, null, AgainOf);
            _support = _options.SupportHours;
            _coordination = _options.CoordinationHours;
            _fee = _options.SetupFee;
            // The fee starts ticked only on a first agreement whose fee is above zero. A zero fee
            // starts unticked even on a first agreement.
            _withFee = _options.FirstAgreement && _options.SetupFee > 0;
            // Prefers the template that the options name as the start. If that id is absent it
            // falls back to the first template offered, and to null when none are offered.
            _template = _options.Templates.FirstOrDefault(t => t.TemplateId == _options.StartTemplateId)
                        ?? _options.Templates.FirstOrDefault();
            Tick(_options);
            // Taken after every seed above, so the untouched form matches this fingerprint and the
            // tracker stays silent until the user changes something.
            _openedAs = Typing();
        }
        catch (Exception ex)
        {
            // Any exception becomes the user-facing message that replaces the whole step.
            _failure = ex.ToUserMessage();
        }
    }

    /// <summary>
    /// Seeds the ticks from a fresh options object and discards any earlier ticks.
    /// </summary>
    private void Tick(AgreementGenerateOptionsDto options)
    {
        _ticked.Clear();
        // With a StartTicked list, exactly the goals it names are ticked. Without one, each goal
        // is ticked whose group the rules tick by default. Ids in StartTicked that match no goal
        // are ignored.
        foreach (var g in (options.StartTicked is not null
                     ? options.Goals.Where(g => options.StartTicked.Contains(g.GoalId))
                     : options.Goals.Where(g => ClientAgreementRules.TickedByDefault(g.Group))))
            _ticked.Add(g.GoalId);
        // Support needs follow StartTicked only when it names at least one of them; otherwise
        // every need starts ticked. With StartTicked {4, 7} and needs 7 and 9, only 7 is ticked.
        // With StartTicked {4}, both 7 and 9 are ticked.
        foreach (var g in options.StartTicked is not null && options.SupportNeeds.Any(n => options.StartTicked.Contains(n.GoalId))
                     ? options.SupportNeeds.Where(n => options.StartTicked.Contains(n.GoalId))
                     : options.SupportNeeds)
            _ticked.Add(g.GoalId);
    }

    /// <summary>
    /// Navigates within the app to this client's selected assessment.
    /// </summary>
    private void OpenAssessment(int assessmentId) => Nav.NavigateTo($"/people/{ClientId}/assessment/{assessmentId}");

    /// <summary>Re-reads the options for the plan assessment picked. The template holds across a pick that still offers it, and the ticks start afresh.</summary>
    private async Task PickAssessmentAsync(AgreementAssessmentChoiceDto a)
    {
        // Ignores a click on the assessment already selected, a click before any options exist,
        // and a click while another request runs.
        if (_options is null || a.AssessmentId == _options.AssessmentId || _busy) return;
        _busy = true; _problem = null;
        try
        {
            // If this reload throws, the previous options, template and ticks stay in place, and
            // the message shows beside the generate button.
            var updated = await Api.GetAgreementGenerateOptionsAsync(ClientId, LineId, a.AssessmentId, AgainOf);
            // Kept only if the template is offered again, otherwise the first one offered.
            _template = updated.Templates.FirstOrDefault(t => t.TemplateId == _template?.TemplateId)
                        ?? updated.Templates.FirstOrDefault();
            _options = updated;
            // The ticks restart from the new options' defaults, so ticks made for the previous
            // assessment are lost.
            Tick(updated);
        }
        catch (Exception ex)
        {
            _problem = ex.ToUserMessage();
        }
        finally
        {
            // Runs on success and on failure alike, so the buttons are enabled again.
            _busy = false;
        }
    }

    /// <summary>The chosen template's goal groups. Empty before one is chosen.</summary>
    private IReadOnlyList<AgreementGoalGroup> Groups => _template?.Groups ?? [];

    /// <summary>
    /// Goals from the options whose group the chosen template includes. It is empty when the
    /// options or the template are missing.
    /// </summary>
    private IEnumerable<AgreementGoalChoiceDto> InTemplate
        => _options?.Goals.Where(g => Groups.Contains(g.Group)) ?? [];

    /// <summary>
    /// Support needs count only when the template takes them. Otherwise this is empty even if the
    /// options list some.
    /// </summary>
    private IEnumerable<AgreementGoalChoiceDto> Needs
        => _template?.HasSupportNeeds != true ? [] : _options?.SupportNeeds ?? [];

    /// <summary>
    /// Counts the ticked items that the agreement can carry, while Total counts all such items.
    /// Take a template on groups A and B, three A goals, one B goal, two goals in a group C the
    /// template lacks, and two needs it takes. Total is then 6, and ticks on the C goals don't
    /// count toward Picked.
    /// </summary>
    private int Picked => InTemplate.Concat(Needs).Count(g => _ticked.Contains(g.GoalId));

    /// <summary>Out of everything the plan holds, whatever the template takes.</summary>
    private int Total => InTemplate.Count() + Needs.Count();

    /// <summary>
    /// Requires a template and non-negative hours. A tick is required only when the rules say this
    /// template and need count call for one, and then at least one counted tick must be on.
    /// </summary>
    private bool CanGenerate
        => _template is not null
           && (ClientAgreementRules.NeedsATick(Groups.Count, _template.HasSupportNeeds, Needs.Count()) ? Picked > 0 : true)
           && _support >= 0 && _coordination >= 0;

    /// <summary>
    /// Leaves the ticks as they are.
    /// </summary>
    private void PickTemplate(AgreementTemplateChoiceDto t) => _template = t;

    private void Toggle(int id)
    {
        // Remove returns false when the id was not ticked, and only then is the id added, so each
        // call flips its state.
        if (!_ticked.Remove(id)) _ticked.Add(id);
    }

    /// <summary>
    /// Adds or removes each given id. Ids elsewhere in _ticked are untouched.
    /// </summary>
    private void SetAll(IEnumerable<AgreementGoalChoiceDto> items, bool on)
    {
        foreach (var g in items)
            if (on) _ticked.Add(g.GoalId); else _ticked.Remove(g.GoalId);
    }

    /// <summary>
    /// The fixed parts of the draft, shown under the objectives. It is enumerated only after the
    /// options have loaded.
    /// </summary>
    private IEnumerable<(string K, string V)> Also
    {
        get
        {
            yield return ("Title page", _options!.TitlePageLine);
            // With no template this falls back to "0 clauses".
            yield return ("Terms and conditions", Clauses(_template?.ClauseCount ?? 0) + " from the template");
            // About me appears only when the template has it, with the section count taken from
            // the options.
            if (_template?.HasAboutMe == true) yield return ("About me", Sections(_options.AboutCount));
        }
    }

    /// <summary>
    /// The rail summary of the draft. It is evaluated lazily each time the render enumerates it.
    /// </summary>
    private IEnumerable<(string K, string V)> Outline
    {
        get
        {
            // Shows the selected assessment's date when that assessment is in the list. Otherwise
            // the row is left out.
            var assessment = _options!.Assessments.FirstOrDefault(a => a.AssessmentId == _options.AssessmentId);
            if (assessment is not null) yield return ("Plan assessment", assessment.Date);
            // Formats with at most one decimal in the current culture: 8 gives "8 hrs a week" and
            // 7.5 gives "7.5 hrs a week".
            yield return ("Title page", $"{_support:0.#} hrs a week");
            yield return ("Terms and conditions", Clauses(_template?.ClauseCount ?? 0));
            if (_template?.HasAboutMe == true) yield return ("About me", Sections(_options.AboutCount));
            foreach (var g in Groups)
            {
                var items = InTemplate.Where(x => x.Group == g).ToList();
                var n = items.Count(x => _ticked.Contains(x.GoalId));
                // Each group gets one of three values: the ticked count, "Left out, none ticked"
                // when it has goals but none are ticked, or "None on the assessment" when it has
                // no goals.
                yield return (ClientAgreementRules.GroupTitle(g),
                    n > 0 ? n.ToString() : items.Any() ? "Left out, none ticked" : "None on the assessment");
            }
            // The Support needs row appears only when the template takes needs and some exist.
            // Unlike the goal groups, an empty list gives no row.
            if (Needs is { } needs && needs.Any())
            {
                var n = needs.Count(x => _ticked.Contains(x.GoalId));
                yield return ("Support needs", n > 0 ? n.ToString() : "Left out, none ticked");
            }
            // A constant row that does not depend on any option.
            yield return ("Signatures", "2 required");
        }
    }

    /// <summary>
    /// Singular only for exactly one: 0 gives "0 clauses" and 1 gives "1 clause".
    /// </summary>
    private static string Clauses(int n) => n == 1 ? "1 clause" : $"{n} clauses";
    private static string Sections(int n) => n == 1 ? "1 section" : $"{n} sections";

    /// <summary>
    /// Sends the current picks. When a saved record comes back, it is handed to the parent through
    /// OnGenerated.
    /// </summary>
    private async Task GenerateAsync()
    {
        // Repeats the template and busy checks that the button's disabled state already makes, so
        // a stray click does nothing.
        if (_template is null || _busy) return;
        _busy = true; _problem = null;
        try
        {
            // Only ticks the template can carry are sent. Ids left over from another template's
            // groups, or from needs this template doesn't take, are dropped.
            var ticked = InTemplate.Concat(Needs).Where(g => _ticked.Contains(g.GoalId)).Select(g => g.GoalId).ToList();
            // A null ReplaceAgreementId makes a new draft, and a set one replaces that draft. The
            // fee goes in, with this step's amount, only on a first agreement with the tick on.
            // Otherwise SetupFee is null and IncludeSetupFee is false.
            var result = await Api.GenerateAgreementAsync(ClientId, new GenerateAgreementRequest
            {
                LineId = LineId,
                TemplateId = _template.TemplateId,
                SupportHours = _support,
                CoordinationHours = _coordination,
                GoalIds = ticked,
                AssessmentId = _options?.AssessmentId,
                ReplaceAgreementId = AgainOf,
                IncludeSetupFee = _options.FirstAgreement && _withFee,
                SetupFee = _options.FirstAgreement && _withFee ? _fee : null,
            });
            // A problem returned by the server is shown, and the form stays as it was. The finally
            // block still clears _busy.
            if (result.Problem is { } problem)
            {
                _problem = problem;
                return;
            }
            // A reply with neither a problem nor a record changes nothing on screen.
            if (result.Record is { } record)
            {
                /// <summary>
                /// Set before the callback, so the tracker already reports nothing by the time the
                /// parent reacts to the record.
                /// </summary>
                _generated = true;
                await OnGenerated.InvokeAsync(record);
            }
        }
        catch (Exception ex)
        {
            // Exceptions show in the same place as problems returned by the server.
            _problem = ex.ToUserMessage();
        }
        finally
        {
            _busy = false;
        }
    }
}
