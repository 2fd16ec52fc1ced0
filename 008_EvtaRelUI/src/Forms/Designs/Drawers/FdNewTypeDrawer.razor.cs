using Raldalio.Application.DTOs.Forms;
using Raldalio.Client;
using Raldalio.Core.Forms;
using Raldalio.Client.Forms.Designs;
using EvtaRel.UI.Components;
using EvtaRel.UI.Forms.Designs.Controls;
using EvtaRel.UI.Help;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Forms.Designs.Drawers
{
    /// <summary>
    /// Drawer for creating a form type as an unpublished draft, starting empty, from a starting
    /// design or as a copy; in practice mode it makes a practice form instead and hides the start
    /// and client choices.
    /// </summary>
    public class FdNewTypeDrawer : ComponentBase
    {
        [Parameter][EditorRequired] public EventCallback OnClose { get; set; }
        [Parameter][EditorRequired] public EventCallback<string> OnCreated { get; set; }

        [Inject] private HelpState Help { get; set; }
        [Inject] private IRaldalioApiClient Api { get; set; }

        /// <summary>The key of a form type to open the drawer as a copy of.</summary>
        [Parameter] public string CopyOf { get; set; }

        private const string Empty = "empty";

        private const string Design = "design";

        private const string Copy = "copy";

        private string _name = "";
        private FormClientRule _client = FormClientRule.Optional;
        private string _start = Empty;
        private string _design;
        private string _copyOf;

        [Parameter][EditorRequired] public IReadOnlyList<FormTypeSummaryDto> Types { get; set; } = [];

        /// <summary>
        /// The create button is enabled only with a non-blank trimmed name that no other type uses
        /// and a start that has what it needs.
        /// </summary>
        private FdFoot Foot => new(_practice
            ? "It starts as a draft only you and other form designers can see."
            : "It starts as a draft only you and other form designers can see. Nobody can file it until it is published.",
            "Create the draft",
            _name.Trim().Length > 0 && !Taken && Chosen,
            null)
        { Busy = _busy, Failure = _failure };

        /// <summary>
        /// Options list the client rules in reverse declaration order; their values are the enum
        /// names, which the ValueChanged handler parses back.
        /// </summary>
        private static readonly IReadOnlyList<(string Value, string Label)> ClientOptions = [.. Enum.GetValues<FormClientRule>().Reverse().Select(c => (c.ToString(), FormDesignWords.Client(c)))];

        private bool _busy;
        private string _failure;
        private bool _practice;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FdDrawer>(0);
            builder.AddComponentParameter(1, "Eyebrow", "Form designs");
            builder.AddComponentParameter(2, "Title", _practice ? "New practice form" : "New form type");
            builder.AddComponentParameter(3, "Foot", Foot);
            // Dirty compares name, start, design and copy only; a change of the client rule alone
            // does not count.
            builder.AddComponentParameter(4, "Dirty", Now != _opened);
            builder.AddComponentParameter(5, "OnSave", EventCallback.Factory.Create(this, CreateAsync));
            builder.AddComponentParameter(6, "OnClose", EventCallback.Factory.Create(this, OnClose));
            builder.AddComponentParameter(7, "Tour", "forms-new-drawer");
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(content =>
            {
                if (_practice)
                {
                    content.AddMarkupContent(9, "<div class=\"fd-fixedline\">A practice form for the walk-through. It starts empty, nobody can file it even once it is published, and you delete it at the end.</div>");
                }

                content.OpenElement(10, "div");
                content.AddAttribute(11, "class", "fd-f");
                content.AddMarkupContent(12, "<label class=\"fd-fl\" for=\"fd-nt-name\">Name</label>\r\n        ");
                content.OpenElement(13, "input");
                content.AddAttribute(14, "id", "fd-nt-name");
                content.AddAttribute(15, "class", "fd-in");
                content.AddAttribute(16, "placeholder", "Near miss");
                content.AddAttribute(17, "maxlength", "120");
                content.AddAttribute(18, "value", _name);
                // A null input value is stored as an empty string, so _name is never null and Trim
                // stays safe.
                content.AddAttribute(19, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _name = e.Value?.ToString() ?? string.Empty));
                content.CloseElement();
                if (Taken)
                {
                    content.OpenElement(20, "span");
                    content.AddAttribute(21, "class", "fd-bad");
                    content.AddContent(22, "There is already a form called ");
                    content.AddContent(23, _name.Trim());
                    content.AddContent(24, ".");
                    content.CloseElement();
                }
                content.CloseElement();

                if (!_practice)
                {
                    content.OpenElement(25, "div");
                    content.AddAttribute(26, "class", "fd-f");
                    content.AddMarkupContent(27, "<span class=\"fd-fl\">Start from</span>\r\n        ");
                    content.OpenComponent<FdSeg>(28);
                    content.AddComponentParameter(29, "Full", true);
                    content.AddComponentParameter(30, "Label", "Start from");
                    content.AddComponentParameter(31, "Options", StartOptions);
                    content.AddComponentParameter(32, "Value", _start);
                    content.AddComponentParameter(33, "ValueChanged", EventCallback.Factory.Create<string>(this, PickStart));
                    content.CloseComponent();
                    if (_start == Empty)
                    {
                        content.AddMarkupContent(34, "<span class=\"fd-fh\">One section, and the outcomes Closed, Withdrawn and Cancelled.</span>");
                    }
                    else if (_start == Design)
                    {
                        content.AddMarkupContent(35, "<span class=\"fd-fh\">A design to change as you like. Each comes with its steps and outcomes set up, and a question or two to show where yours go.</span>\r\n            ");
                        content.OpenElement(36, "div");
                        content.AddAttribute(37, "class", "fd-starts");
                        content.AddAttribute(38, "role", "radiogroup");
                        content.AddAttribute(39, "aria-label", "Starting designs");
                        foreach (var design in FormStarts.All)
                        {
                            content.OpenComponent<DsSelectOptionCard>(40);
                            content.AddComponentParameter(41, "Title", design.Name);
                            content.AddComponentParameter(42, "Subtitle", design.What);
                            content.AddComponentParameter(43, "Selected", design.Key == _design);
                            content.AddComponentParameter(44, "OnClick", EventCallback.Factory.Create(this, () => PickDesign(design.Key)));
                            content.CloseComponent();
                        }
                        content.CloseElement();
                    }
                    else
                    {
                        content.OpenElement(45, "select");
                        content.AddAttribute(46, "class", "fd-in");
                        content.AddAttribute(47, "aria-label", "The form to copy");
                        content.AddAttribute(48, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => PickCopy(e.Value?.ToString())));
                        content.OpenElement(49, "option");
                        content.AddAttribute(50, "value");
                        // The placeholder option is selected while nothing is chosen; its empty
                        // value clears the choice in PickCopy.
                        content.AddAttribute(51, "selected", _copyOf is null ? "selected" : null);
                        content.AddContent(52, "Choose a form");
                        content.CloseElement();
                        foreach (var type in Copyable)
                        {
                            content.OpenElement(53, "option");
                            content.AddAttribute(54, "value", type.Key);
                            content.AddAttribute(55, "selected", type.Key == _copyOf ? "selected" : null);
                            content.AddContent(56, type.Name);
                            content.CloseElement();
                        }
                        content.CloseElement();
                        content.AddMarkupContent(57, "\r\n            ");
                        content.AddMarkupContent(58, "<span class=\"fd-fh\">System parts do not copy. The copy is your own form.</span>");
                    }
                    content.CloseElement();
                    content.AddMarkupContent(59, "\r\n    ");
                    content.OpenElement(60, "div");
                    content.AddAttribute(61, "class", "fd-f");
                    content.AddMarkupContent(62, "<span class=\"fd-fl\">About a client</span>\r\n        ");
                    content.OpenComponent<FdSeg>(63);
                    content.AddComponentParameter(64, "Full", true);
                    content.AddComponentParameter(65, "Label", "About a client");
                    content.AddComponentParameter(66, "Options", ClientOptions);
                    content.AddComponentParameter(67, "Value", _client.ToString());
                    content.AddComponentParameter(68, "ValueChanged", EventCallback.Factory.Create<string>(this, v => _client = Enum.Parse<FormClientRule>(v)));
                    content.CloseComponent();
                    content.AddMarkupContent(69, "\r\n        ");
                    content.OpenElement(70, "span");
                    content.AddAttribute(71, "class", "fd-fh");
                    content.AddContent(72, _client == FormClientRule.Never ? "No client field, and nothing shows on a client's profile." : "The form asks which client it is about.");
                    content.CloseElement();
                    content.CloseElement();
                }

                // The summary shows only for a key that FormStarts.All knows; it renders outside
                // the practice check, though in practice mode the start stays empty.
                if (_start == Design && FormStarts.All.FirstOrDefault(n => n.Key == _design) is { } starting)
                {
                    content.OpenElement(73, "div");
                    content.AddAttribute(74, "class", "fd-fixedline fd-chg");
                    content.AddMarkupContent(75, "<span class=\"fd-chgh\">The draft starts with</span>");
                    foreach (var item in starting.StartsWith)
                    {
                        content.OpenElement(76, "span");
                        content.AddAttribute(77, "class", "fd-chgi");
                        content.AddContent(78, item);
                        content.CloseElement();
                    }
                    content.CloseElement();
                }
            }));
            builder.CloseComponent();
        }

        protected override void OnInitialized()
        {
            if (Help.Practising && CopyOf is null)
            {
                _practice = true;
                // The first name from "Practice form", "Practice form 2" up to "Practice form 99"
                // that no existing type uses, compared ignoring case. If all 99 are taken, First
                // throws.
                _name = Enumerable.Range(1, 99).Select(n => n == 1 ? "Practice form" : $"Practice form {n}")
                    .First(n => !Types.Any(t => string.Equals(t.Name, n, StringComparison.OrdinalIgnoreCase)));
                // The prefilled name counts as the opening state, so the drawer is not dirty until
                // the designer changes something.
                _opened = Now;
                return;
            }
            // A CopyOf key that matches no type is ignored, and the drawer opens as an empty
            // start.
            if (CopyOf is { } from && Types.FirstOrDefault(t => t.Key == from) is { } copying)
            {
                _start = Copy;
                // PickCopy runs before the name is set so the client rule is taken from the copied
                // form's settings.
                PickCopy(copying.Key);
                _name = copying.Name + " (copy)";
                // The copy's prefilled start, form and name become the baseline for the dirty
                // check.
                _opened = Now;
            }
        }

        /// <summary>Everything that is in the drawer; compared with what it opened with to tell whether anything changed.</summary>
        private (string Name, string Start, string Design, string Copy) Now => (_name, _start, _design, _copyOf);
        /// <summary>
        /// Baseline for a fresh drawer: empty name, empty start, nothing chosen. OnInitialized
        /// replaces it when it prefills anything.
        /// </summary>
        private (string Name, string Start, string Design, string Copy) _opened = (string.Empty, Empty, null, null);

        /// <summary>
        /// The copy option appears only when at least one type can be copied, so an empty Copyable
        /// list leaves two choices.
        /// </summary>
        private IReadOnlyList<(string Value, string Label)> StartOptions =>
            [(Empty, "An empty form"), (Design, "A starting design"), .. (Copyable.Count > 0 ? new[] { (Copy, "A copy of another form") } : Array.Empty<(string, string)>())];

        /// <summary>The form types whose design can be copied.</summary>
        private IReadOnlyList<FormTypeSummaryDto> Copyable => Types.Where(t => FormCopy.CanCopy(t.Body)).ToList();

        /// <summary>
        /// True whenever the trimmed name matches an existing type ignoring case; "near miss " and
        /// "Near Miss" collide.
        /// </summary>
        private bool Taken => Types.Any(t => string.Equals(t.Name, _name.Trim(), StringComparison.OrdinalIgnoreCase));

        /// <summary>Whether the chosen start has what it needs: a design, a form to copy, or nothing for an empty start.</summary>
        private bool Chosen => _start switch { Design => _design is not null, Copy => _copyOf is not null, _ => true };

        /// <summary>
        /// Clears the choice that belongs to any other start, so only the current start's design or
        /// copy reaches the API.
        /// </summary>
        private void PickStart(string value)
        {
            _start = value;
            if (_start != Design) _design = null;
            if (_start != Copy) _copyOf = null;
            // An empty start resets the client rule to Optional; a design or copy keeps it until
            // one is picked, which sets it from that source.
            if (_start == Empty) _client = FormClientRule.Optional;
        }

        /// <summary>Takes who the form is about from the chosen design.</summary>
        private void PickDesign(string key)
        {
            _design = key;
            // A design whose settings give no client rule leaves the current rule as it is.
            if (FormStarts.Of(key, "", "")?.Settings.Client is { } client) _client = client;
        }

        private void PickCopy(string key)
        {
            // An empty key from the placeholder option means nothing chosen, which keeps Chosen
            // false.
            _copyOf = string.IsNullOrEmpty(key) ? null : key;
            // The copy takes the client rule of the form it copies.
            if (Types.FirstOrDefault(t => t.Key == _copyOf) is { } from) _client = from.Body.Settings.Client;
        }

        private async Task CreateAsync()
        {
            // Busy and the cleared failure are passed to the footer through Foot on the next
            // render.
            _busy = true;
            _failure = null;
            try
            {
                // The copy key is sent only for a copy start, and the design key only for a design
                // start outside practice mode.
                var saved = await Api.CreateFormTypeAsync(_name.Trim(), null, _start == Copy ? _copyOf : null, _client, _start == Design && !_practice ? _design : null, _practice);
                // OnCreated receives the new type's key; when the result reports no problems, a
                // fixed message is shown instead.
                if (saved.Ok && saved.Design is { } created) await OnCreated.InvokeAsync(created.Type.Key);
                else _failure = string.Join(" ", saved.Problems.DefaultIfEmpty("The form type was not created."));
            }
            catch (Exception ex) { _failure = ex is ApiException api ? api.Message : "The server did not answer. Check the connection and try again."; }
            finally { _busy = false; }
        }
    }
}
