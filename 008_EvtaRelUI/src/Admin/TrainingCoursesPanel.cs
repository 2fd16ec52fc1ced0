/*
 * Shows the organisation's training courses in a grid and lets users who hold the config
 * permission add, edit and remove them in a drawer. OnInitializedAsync registers a refresh
 * callback with the cascaded freshness tracker, builds the grid columns and calls LoadAsync, which
 * fetches the courses and positions into _data and _rows. Clicking a row or Add course calls
 * OpenWith, which copies a course (or defaults) into the form fields and fingerprints them.
 * SaveAsync and RemoveAsync call the API, keep the drawer open with a message on refusal, and on
 * success close it and reload. The editor registry polls the fingerprint to learn whether the open
 * drawer holds unsaved changes.
 */
#pragma warning disable 1591
namespace EvtaRel.UI.Admin
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using Raldalio.Client;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;

  /// <summary>
  /// Disposable so the freshness registration and editor tracking taken out at initialisation are
  /// released when the panel leaves the page.
  /// </summary>
  public class TrainingCoursesPanel : ComponentBase, IDisposable
  {
    /// <summary>
    /// Created lazily by the Kept property on first use, whether that is the first render or the
    /// first load.
    /// </summary>
    private EvtaRel.UI.Services.KeptLoad _kept;
    /// <summary>
    /// Null when no freshness tracker cascades down. Set once, in OnInitializedAsync, and told
    /// after each successful load.
    /// </summary>
    private EvtaRel.UI.Services.FreshnessSource _freshnessSource;
    private System.IDisposable _tracked;
    /// <summary>
    /// Form fingerprint taken at the end of OpenWith. The editor registry compares it with the live
    /// fingerprint to tell edited from untouched.
    /// </summary>
    private string _openedAs = "";
    /// <summary>
    /// The rows handed to the grid. A successful load sets it to the loaded course list; a failed
    /// load sets it to an empty list.
    /// </summary>
    private global::System.Collections.Generic.List<global::Raldalio.Application.DTOs.Training.TrainingCourseDto> _rows = new global::System.Collections.Generic.List<global::Raldalio.Application.DTOs.Training.TrainingCourseDto>();
    /// <summary>
    /// Shared by every instance: the grid starts sorted on the name column, and the false is passed
    /// as GridSort's second argument.
    /// </summary>
    private static readonly global::EvtaRel.UI.Components.GridSort _sort = new global::EvtaRel.UI.Components.GridSort("name", false);
    private static readonly global::EvtaRel.UI.Components.GridCountNoun _noun = new global::EvtaRel.UI.Components.GridCountNoun("course", "courses");
    /// <summary>
    /// Last successful load, holding courses, positions and providers. A failed reload does not
    /// clear it, so the chips and drawer lists keep showing it.
    /// </summary>
    private global::Raldalio.Application.DTOs.Training.TrainingCoursesDto? _data;
    private string? _loadFailure;
    private global::System.Collections.Generic.List<global::EvtaRel.UI.Components.GridColumn<global::Raldalio.Application.DTOs.Training.TrainingCourseDto>> _columns = new global::System.Collections.Generic.List<global::EvtaRel.UI.Components.GridColumn<global::Raldalio.Application.DTOs.Training.TrainingCourseDto>>();
    private global::EvtaRel.UI.Components.GridLoading _loading = new global::EvtaRel.UI.Components.GridLoading("Loading the training courses");
    /// <summary>
    /// Returns null when nothing has loaded yet or when no loaded position has this id.
    /// RequiredLine relies on that null to drop unknown ids.
    /// </summary>
    private string PositionName(int id)
    {
        // Reads the field once into a local so the null check and the lookup use the same
        // instance.
        var data = _data;
        return data is null ? null : global::System.Linq.Enumerable.FirstOrDefault<global::Raldalio.Application.DTOs.Training.TrainingPositionDto>((global::System.Collections.Generic.IEnumerable<global::Raldalio.Application.DTOs.Training.TrainingPositionDto>)data.Positions, p => p.Id == id)?.Name;
    }
    [Parameter] public EventCallback OnBack { get; set; }
    /// <summary>
    /// Permission check supplied by the parent. The default answers false for every code, so
    /// without it the panel is read-only.
    /// </summary>
    [Parameter, EditorRequired] public Func<string, bool> Holds { get; set; } = _ => false;
    /// <summary>
    /// Raised with the number of loaded courses after each successful load.
    /// </summary>
    [Parameter] public EventCallback<int> CountChanged { get; set; }
    private bool _open;
    /// <summary>
    /// The course being edited, or null when the drawer is adding a new one. It picks the add or
    /// edit call in SaveAsync and the drawer title.
    /// </summary>
    private global::Raldalio.Application.DTOs.Training.TrainingCourseDto? _current;
    private string _name = string.Empty;
    private string _provider = string.Empty;
    private global::Raldalio.Application.DTOs.Training.TrainingType? _type;
    private int _level;
    /// <summary>
    /// Default validity of 24 months. OpenWith and the Valid for select both fall back to this same
    /// value.
    /// </summary>
    private int _validMonths = 24;
    /// <summary>
    /// Ids of the positions ticked under Required for. It is readonly and mutated in place:
    /// OpenWith clears and refills it, and the toggles add or remove single ids.
    /// </summary>
    private readonly global::System.Collections.Generic.HashSet<int> _required = new();
    private bool _withClient;
    private string? _failure;
    private bool _saving;
    /// <summary>
    /// Lazy: KeptLoad.For is called only on first access, then reused for the component's lifetime.
    /// </summary>
    private EvtaRel.UI.Services.KeptLoad Kept => _kept ??= EvtaRel.UI.Services.KeptLoad.For(Provider);
    [Inject] private global::EvtaRel.UI.Services.Editors.EditorRegistry Editors { get; set; } = default!;
    [Inject] private global::Microsoft.AspNetCore.Components.NavigationManager Nav { get; set; } = default!;
    [Inject] private global::Raldalio.Client.IRaldalioApiClient Api { get; set; } = default!;
    [Inject] private global::System.IServiceProvider Provider { get; set; } = default!;
    [CascadingParameter] public global::EvtaRel.UI.Services.FreshnessTracker? Freshness { get; set; }

    /// <summary>
    /// Sequence numbers are fixed per source position so the renderer can match elements between
    /// renders. Items inside a loop reuse the same numbers on every pass.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
      b.OpenElement(0, "div");
      b.AddAttribute(1, "class", "adm-rec-head");
      b.OpenElement(2, "button");
      b.AddAttribute(3, "type", "button");
      b.AddAttribute(4, "class", "adm-back-sq");
      b.AddAttribute(5, "title", "Back to the list of reference lists (Alt+←)");
      b.AddAttribute(6, "aria-label", "Back to the list of reference lists");
      b.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBack));
      b.AddMarkupContent(8, "‹");
      b.CloseElement();
      b.AddMarkupContent(9, "\n    ");
      b.AddMarkupContent(10, "<span class=\"tm-v\">Training courses</span>\n    ");
      b.OpenComponent<global::EvtaRel.UI.Components.DsChip>(11);
      b.AddComponentParameter(12, "Label", "Your organisation's");
      b.AddComponentParameter(13, "Tone", "info");
      b.CloseComponent();
      // The count chip appears only after the first successful load, worded "1 course" for one and
      // "N courses" otherwise.
      if (_data is not null)
      {
        var count = _data.Courses.Count;
        b.OpenComponent<global::EvtaRel.UI.Components.DsChip>(14);
        b.AddComponentParameter(15, "Label", count == 1 ? "1 course" : $"{count} courses");
        b.CloseComponent();
      }
      b.AddMarkupContent(16, "<span class=\"tm-gap\"></span>");
      // Users without the config permission get no add button. The drawer still opens for them on
      // a row click, with every field disabled.
      if (CanWrite)
      {
        b.OpenElement(17, "button");
        b.AddAttribute(18, "type", "button");
        b.AddAttribute(19, "class", "tm-btn");
        b.AddAttribute(20, "data-t", "accent");
        b.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenNew));
        b.AddContent(22, "+ Add course");
        b.CloseElement();
      }
      b.CloseElement();
      b.AddMarkupContent(23, "\n\n");

      b.OpenElement(24, "div");
      b.AddAttribute(25, "class", "adm-rec-body");
      b.AddMarkupContent(26, "<div class=\"adm-sec\"><span class=\"tm-k\">Courses staff can be recorded against, and which positions must hold them. People › Training records them.</span></div>\n    ");
      b.OpenElement(27, "div");
      b.AddAttribute(28, "class", "adm-sec trk-grid");
      b.OpenComponent<global::EvtaRel.UI.Components.DsDataGrid<global::Raldalio.Application.DTOs.Training.TrainingCourseDto>>(29);
      b.AddComponentParameter(30, "StateKey", "admin.training-courses");
      b.AddComponentParameter(31, "Columns", (global::System.Collections.Generic.IReadOnlyList<global::EvtaRel.UI.Components.GridColumn<global::Raldalio.Application.DTOs.Training.TrainingCourseDto>>)_columns);
      b.AddComponentParameter(32, "Rows", (global::System.Collections.Generic.IReadOnlyList<global::Raldalio.Application.DTOs.Training.TrainingCourseDto>)_rows);
      b.AddComponentParameter(33, "Title", "Training courses");
      b.AddComponentParameter(34, "SearchPlaceholder", "Search courses and providers");
      b.AddComponentParameter(35, "InitialSort", _sort);
      b.AddComponentParameter(36, "InitialGroup", "provider");
      // Rows are keyed by the course id as a string so the grid can track a row across reloads.
      b.AddComponentParameter(37, "RowKey", (Func<global::Raldalio.Application.DTOs.Training.TrainingCourseDto, object>)(r => r.Id.ToString()));
      // A row click opens the drawer for that course. The count buttons stop their click
      // propagating so they do not also trigger this.
      b.AddComponentParameter(38, "OnRowClick", EventCallback.Factory.Create<global::Raldalio.Application.DTOs.Training.TrainingCourseDto>(this, Open));
      b.AddComponentParameter(39, "Loading", _loading);
      b.AddComponentParameter(40, "Updating", Kept.Updating);
      b.AddComponentParameter(41, "CountNoun", _noun);
      b.AddComponentParameter(42, "EmptyTitle", "No training courses yet");
      // The empty-state hint points at the add button, so it is blank for users who cannot see
      // that button.
      b.AddComponentParameter(43, "EmptyNote", CanWrite ? "Add course puts the first one in." : string.Empty);
      b.AddComponentParameter(44, "Failure", FailureContent);
      b.CloseComponent();
      b.CloseElement();
      b.CloseElement();
      b.AddMarkupContent(45, "\n\n");

      b.OpenComponent<global::EvtaRel.UI.Components.DsDrawer>(46);
      b.AddComponentParameter(47, "Open", _open);
      b.AddComponentParameter(48, "OnClose", EventCallback.Factory.Create(this, Close));
      b.AddComponentParameter(49, "Kicker", "Reference data");
      b.AddComponentParameter(50, "Title", DrawerTitle);
      // A null label is passed for read-only users, while the close button still reads Cancel.
      b.AddComponentParameter(51, "SaveLabel", CanWrite ? "Save" : null);
      b.AddComponentParameter(52, "CloseLabel", "Cancel");
      b.AddComponentParameter(53, "CanSave", CanSave);
      b.AddComponentParameter(54, "Busy", _saving);
      b.AddComponentParameter(55, "BusyLabel", "Saving…");
      b.AddComponentParameter(56, "OnSave", EventCallback.Factory.Create(this, SaveAsync));
      b.AddComponentParameter(57, "Failure", _failure);
      // The drawer head shows the record id; for a new course _current is null, so the id passed
      // is null.
      b.AddAttribute(58, "HeadExtra", (RenderFragment)(h =>
      {
        h.OpenComponent<global::EvtaRel.UI.Components.DsRecordId>(59);
        h.AddComponentParameter(60, "Kind", "Training course");
        h.AddComponentParameter(61, "Id", (object?)_current?.Id);
        h.CloseComponent();
      }));
      b.AddAttribute(62, "ChildContent", (RenderFragment)DrawerBody);
      // The footer's sequence numbers start at 158 because DrawerBody uses 63 to 157.
      b.AddAttribute(158, "FootLeft", (RenderFragment)(f =>
      {
        // Remove is offered only to writers, and only for an existing course with no training
        // records; new courses have no _current, so they never match.
        if (CanWrite && _current is { RecordCount: 0 })
        {
          f.OpenElement(159, "button");
          f.AddAttribute(160, "type", "button");
          f.AddAttribute(161, "class", "dlink danger tr-del");
          f.AddAttribute(162, "disabled", _saving);
          f.AddAttribute(163, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RemoveAsync));
          f.AddContent(164, "Remove course");
          f.CloseElement();
        }
        f.AddMarkupContent(165, "<span style=\"flex:1\"></span>");
      }));
      b.CloseComponent();
    }

    /// <summary>
    /// Renders the form inside the drawer. Every input writes straight into its backing field on
    /// each change, and every input is disabled for users without write permission.
    /// </summary>
    private void DrawerBody(RenderTreeBuilder d)
    {
      d.OpenElement(63, "label");
      d.AddAttribute(64, "class", "dfield");
      d.AddMarkupContent(65, "<span class=\"dlab\">Name</span>\n                    ");
      d.OpenElement(66, "input");
      d.AddAttribute(67, "value", _name);
      d.AddAttribute(68, "disabled", !CanWrite);
      d.AddAttribute(69, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _name = e.Value?.ToString() ?? string.Empty));
      d.CloseElement();
      d.CloseElement();
      d.AddMarkupContent(70, "\n                ");

      d.OpenElement(71, "label");
      d.AddAttribute(72, "class", "dfield");
      d.AddMarkupContent(73, "<span class=\"dlab\">Provider</span>\n                    ");
      d.OpenElement(74, "input");
      // The datalist below suggests the providers from the last load, while still allowing any
      // typed name.
      d.AddAttribute(75, "list", "trk-providers");
      d.AddAttribute(76, "value", _provider);
      d.AddAttribute(77, "disabled", !CanWrite);
      d.AddAttribute(78, "placeholder", "Choose or type a provider");
      d.AddAttribute(79, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _provider = e.Value?.ToString() ?? string.Empty));
      d.CloseElement();
      d.AddMarkupContent(80, "\n                    ");
      d.OpenElement(81, "datalist");
      d.AddAttribute(82, "id", "trk-providers");
      foreach (var provider in _data?.Providers ?? [])
      {
        d.OpenElement(83, "option");
        d.AddAttribute(84, "value", provider);
        d.CloseElement();
      }
      d.CloseElement();
      d.CloseElement();
      d.AddMarkupContent(85, "\n                ");

      d.OpenElement(86, "div");
      d.AddAttribute(87, "class", "dfield");
      d.AddMarkupContent(88, "<span class=\"dlab\">Type</span>\n                    ");
      d.OpenElement(89, "div");
      d.AddAttribute(90, "class", "trk-kinds");
      d.AddAttribute(91, "role", "group");
      d.AddAttribute(92, "aria-label", "Type");
      // The type is a row of toggle buttons; a click sets _type and cannot clear it back to null.
      foreach (var type in EvtaRel.UI.Training.TrainingWords.Types)
      {
        d.OpenElement(93, "button");
        d.AddAttribute(94, "type", "button");
        d.AddAttribute(95, "aria-pressed", (_type == type).ToString().ToLowerInvariant());
        d.AddAttribute(96, "disabled", !CanWrite);
        d.AddAttribute(97, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _type = type; }));
        d.AddContent(98, EvtaRel.UI.Training.TrainingWords.TypeName(type));
        d.CloseElement();
      }
      d.CloseElement();
      // A course that has no type yet, whether new or stored without one, shows this warning until
      // a type is picked.
      if (_type is null)
      {
        d.AddMarkupContent(99, "<span class=\"trk-notype\" role=\"status\">No type set. Certificates for this course are refused until it has one.</span>");
      }
      d.CloseElement();

      // The validity select shows only for certificates, and SaveAsync sends ValidMonths only in
      // that case.
      if (_type == global::Raldalio.Application.DTOs.Training.TrainingType.Certificate)
      {
        d.OpenElement(100, "label");
        d.AddAttribute(101, "class", "dfield half");
        d.AddMarkupContent(102, "<span class=\"dlab\">Valid for</span>\n                        ");
        d.OpenElement(103, "select");
        d.AddAttribute(104, "value", _validMonths);
        d.AddAttribute(105, "disabled", !CanWrite);
        // A value that does not parse falls back to 24 months instead of throwing.
        d.AddAttribute(106, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => { _validMonths = int.TryParse(e.Value?.ToString(), out var months) ? months : 24; }));
        foreach (var months in global::Raldalio.Core.Training.TrainingRules.ValidForMonths)
        {
          d.OpenElement(107, "option");
          d.AddAttribute(108, "value", months);
          d.AddContent(109, EvtaRel.UI.Training.TrainingWords.Years(months));
          d.CloseElement();
        }
        d.CloseElement();
        d.CloseElement();
      }

      // The level select shows only for qualifications, and SaveAsync sends Level only in that
      // case.
      if (_type == global::Raldalio.Application.DTOs.Training.TrainingType.Qualification)
      {
        d.OpenElement(110, "label");
        d.AddAttribute(111, "class", "dfield half");
        d.AddMarkupContent(112, "<span class=\"dlab\">Counts as level</span>\n                        ");
        d.OpenElement(113, "select");
        d.AddAttribute(114, "value", _level);
        d.AddAttribute(115, "disabled", !CanWrite);
        // A value that does not parse falls back to level 0.
        d.AddAttribute(116, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => { _level = int.TryParse(e.Value?.ToString(), out var level) ? level : 0; }));
        foreach (var level in EvtaRel.UI.Training.TrainingWords.Levels)
        {
          d.OpenElement(117, "option");
          d.AddAttribute(118, "value", level);
          d.AddContent(119, EvtaRel.UI.Training.TrainingWords.LevelWord(level));
          d.CloseElement();
        }
        // A level not in the offered list, such as 0 for a new course, gets a disabled option of
        // its own, so the select still has an option matching _level.
        if (!EvtaRel.UI.Training.TrainingWords.Levels.Contains(_level))
        {
          d.OpenElement(120, "option");
          d.AddAttribute(121, "value", _level);
          d.AddAttribute(122, "disabled");
          d.AddContent(123, "Level ");
          d.AddContent(124, _level);
          d.CloseElement();
        }
        d.CloseElement();
        d.CloseElement();
      }

      // Shown only for the Course and Both types. SaveAsync also clears the flag for other types,
      // so a tick left over from an earlier type is not sent.
      if (WithClientOffered)
      {
        d.OpenElement(125, "div");
        d.AddAttribute(126, "class", "dfield");
        d.OpenElement(127, "button");
        d.AddAttribute(128, "type", "button");
        d.AddAttribute(129, "class", "trk-pos");
        d.AddAttribute(130, "role", "checkbox");
        d.AddAttribute(131, "aria-checked", _withClient.ToString().ToLowerInvariant());
        d.AddAttribute(132, "aria-labelledby", "trk-with-l");
        d.AddAttribute(133, "aria-describedby", "trk-with-d");
        d.AddAttribute(134, "disabled", !CanWrite);
        d.AddAttribute(135, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _withClient = !_withClient; }));
        d.AddMarkupContent(136, "<b aria-hidden=\"true\">✓</b>\n                            ");
        d.AddMarkupContent(137, "<span class=\"trk-with\"><span id=\"trk-with-l\">Done with a client</span>\n                                <span id=\"trk-with-d\">Each record names the client it was done with</span></span>");
        d.CloseElement();
        d.CloseElement();
      }

      d.OpenElement(138, "div");
      d.AddAttribute(139, "class", "dfield");
      d.AddMarkupContent(140, "<span class=\"dlab\">Required for</span>");
      // Each position becomes a checkbox-style button showing its name and how many people it
      // covers.
      foreach (var pos in _data?.Positions ?? [])
      {
        var required = _required.Contains(pos.Id);
        d.OpenElement(141, "button");
        d.AddAttribute(142, "type", "button");
        d.AddAttribute(143, "class", "trk-pos");
        d.AddAttribute(144, "role", "checkbox");
        d.AddAttribute(145, "aria-checked", required.ToString().ToLowerInvariant());
        d.AddAttribute(146, "disabled", !CanWrite);
        d.AddAttribute(147, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
        {
          // Toggle: Remove returns false when the id was not in the set, and only then is it
          // added.
          if (!_required.Remove(pos.Id)) _required.Add(pos.Id);
        }));
        d.AddMarkupContent(148, "<b aria-hidden=\"true\">✓</b>");
        d.OpenElement(149, "span");
        d.AddContent(150, pos.Name);
        d.CloseElement();
        d.OpenElement(151, "span");
        d.AddContent(152, EvtaRel.UI.Training.TrainingWords.People(pos.Holders));
        d.CloseElement();
        d.CloseElement();
      }
      d.CloseElement();

      // Warns that a course already recorded against people is in use, and that renaming it
      // changes the name those records show.
      if (_current is { RecordCount: > 0 } current)
      {
        d.OpenElement(153, "span");
        d.AddAttribute(154, "class", "dhint tr-wide");
        d.AddContent(155, global::Raldalio.Core.Training.TrainingRules.InUse(current.RecordCount));
        d.AddContent(156, " ");
        // Wording for exactly one record differs from the wording for several.
        d.AddContent(157, current.RecordCount == 1 ? "Renaming it renames the record too." : "Renaming it renames them all.");
        d.CloseElement();
      }
    }

    public void Dispose()
    {
      // Both are null-conditional because either may never have been set, for example if no
      // freshness tracker cascaded.
      _freshnessSource?.Dispose();
      _tracked?.Dispose();
    }

    [CascadingParameter] public global::EvtaRel.UI.Services.WindowLifetime? Lifetime { get; set; }

    protected override void OnInitialized()
    {
      // Registers a check the editor registry can call at any time. It returns null while the
      // drawer is closed or unchanged since opening, and otherwise a label naming the course, or
      // none for a new one. The window lifetime's Closed value is passed along, or its default
      // when no lifetime cascades.
      _tracked = Editors.Track(() => !_open || Typing() == _openedAs ? null : global::EvtaRel.UI.Services.Editors.EditorRegistry.Name("Training course", _current?.Name), Lifetime?.Closed ?? default);
    }
    /// <summary>
    /// Fingerprint of every editable field. Required is sorted first so that ticking and unticking
    /// a position gives back the same fingerprint whatever order the set enumerates in.
    /// </summary>
    private string Typing() => EvtaRel.UI.Services.Editors.FormFingerprint.Of(new { _name, _provider, _type, _level, _validMonths, Required = _required.OrderBy(i => i).ToList(), _withClient });

    private async Task RefreshForPillAsync()
    {
      // Called by the freshness tracker, possibly off the render context. InvokeAsync marshals the
      // load and the re-render back onto it.
      await InvokeAsync(async () =>
      {
        await LoadAsync();
        StateHasChanged();
      });
    }
    /// <summary>
    /// Every editing control and the add and remove buttons hang off this single permission code.
    /// </summary>
    private bool CanWrite => Holds("TENANT_ADMIN_MANAGE_SYSTEM_CONFIG");
      /// <summary>
      /// The with-client option is offered only for the Course and Both types.
      /// </summary>
      private bool WithClientOffered => _type is global::Raldalio.Application.DTOs.Training.TrainingType.Course or global::Raldalio.Application.DTOs.Training.TrainingType.Both;
    /// <summary>
    /// Both name and provider must contain something other than whitespace. A provider of "  "
    /// fails, while "In house" passes.
    /// </summary>
    private bool CanSave => _name.Trim().Length > 0 && _provider.Trim().Length > 0;
    private string DrawerTitle => _current is null ? "Add course" : "Course";
    /// <summary>
    /// Null while the last load succeeded, so the grid shows no failure. Otherwise it is an inline
    /// error carrying the load's message.
    /// </summary>
    private RenderFragment? FailureContent => _loadFailure is null ? null : b =>
    {
        b.OpenComponent<EvtaRel.UI.Components.DsStateInlineError>(0);
      b.AddComponentParameter(1, "Title", "The training courses did not load");
      b.AddComponentParameter(2, "Message", _loadFailure);
      b.CloseComponent();
    };

    protected override async Task OnInitializedAsync()
    {
      // The ??= keeps a second initialisation from registering the refresh callback twice.
      _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
      // Columns are built per instance because several of them call instance methods
      // (RequiredLine, CountCell) that read _data.
      _columns = new()
      {
        new global::EvtaRel.UI.Components.GridColumn<global::Raldalio.Application.DTOs.Training.TrainingCourseDto>
        {
          Key = "name", Label = "Course", Width = "minmax(220px,2fr)",
          Value = c => c.Name, Sub = c => EvtaRel.UI.Training.TrainingWords.CourseLine(c), Noun = "course",
        },
        new global::EvtaRel.UI.Components.GridColumn<global::Raldalio.Application.DTOs.Training.TrainingCourseDto>
        {
          Key = "provider", FilterSection = "Who", Label = "Provider", Width = "minmax(0,140px)", Tone = "muted",
          Value = c => c.Provider, Filter = true, Groupable = true, Noun = "provider", AllLabel = "Any provider",
        },
        new global::EvtaRel.UI.Components.GridColumn<global::Raldalio.Application.DTOs.Training.TrainingCourseDto>
        {
          // Shows position names rather than ids, so it shows None until _data has loaded.
          Key = "required", Label = "Required for", Width = "minmax(160px,1.4fr)", Tone = "muted", Value = RequiredLine,
          Noun = "position",
        },
        new global::EvtaRel.UI.Components.GridColumn<global::Raldalio.Application.DTOs.Training.TrainingCourseDto>
        {
          // Shows "None" for zero, but sorts on the raw count, so 0 sorts below 1 and not among
          // the text. Values are formatted with group separators, so 1234 shows as 1,234 in
          // English cultures.
          Key = "done", Label = "Completed", Width = "100px", Align = "end", Mono = true, Noun = "completed count",
          Value = c => c.Completed == 0 ? "None" : c.Completed.ToString("N0"),
          SortValue = c => c.Completed, SortLabels = ("fewest first", "most first"), Render = c => CountCell(c, global::Raldalio.Application.DTOs.Training.TrainingStage.Complete),
        },
        new global::EvtaRel.UI.Components.GridColumn<global::Raldalio.Application.DTOs.Training.TrainingCourseDto>
        {
          Key = "prog", Label = "In progress", Width = "100px", Align = "end", Mono = true, Noun = "in-progress count",
          Value = c => c.InProgress == 0 ? "None" : c.InProgress.ToString("N0"),
          SortValue = c => c.InProgress, SortLabels = ("fewest first", "most first"), Render = c => CountCell(c, global::Raldalio.Application.DTOs.Training.TrainingStage.InProgress),
        },
        global::EvtaRel.UI.Components.GridColumn<global::Raldalio.Application.DTOs.Training.TrainingCourseDto>.RecordId(c => c.Id),
      };
      await LoadAsync();
    }

    /// <summary>
    /// Returns a fragment built fresh each time it renders, so the CanOpenPeople check reads
    /// whatever _data holds at that render.
    /// </summary>
    private RenderFragment CountCell(global::Raldalio.Application.DTOs.Training.TrainingCourseDto c,
      global::Raldalio.Application.DTOs.Training.TrainingStage stage) => b =>
    {
      var count = stage == global::Raldalio.Application.DTOs.Training.TrainingStage.Complete ? c.Completed : c.InProgress;
      if (count == 0)
      {
        b.AddMarkupContent(0, "<span class=\"trk-none\">None</span>");
      }
      else if (_data?.CanOpenPeople == true)
      {
        // Only when the loaded data allows opening people does the count become a link to the
        // people list filtered by course and stage.
        b.OpenElement(0, "button");
        b.AddAttribute(1, "type", "button");
        b.AddAttribute(2, "class", "trk-count");
        b.AddAttribute(3, "title", EvtaRel.UI.Training.TrainingWords.CountTitle(count, stage));
        b.AddAttribute(4, "aria-label", EvtaRel.UI.Training.TrainingWords.CountTitle(count, stage) + ": " + c.Name);
        b.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenPeople(c, stage)));
        // Stops the click reaching the row, which would otherwise also open the course drawer.
        b.AddEventStopPropagationAttribute(6, "onclick", true);
        b.AddContent(7, count.ToString("N0"));
        b.CloseElement();
      }
      else
      {
        b.OpenElement(0, "span");
        b.AddAttribute(1, "class", "trk-num");
        b.AddContent(2, count.ToString("N0"));
        b.CloseElement();
      }
    };

    private void OpenPeople(global::Raldalio.Application.DTOs.Training.TrainingCourseDto c,
      global::Raldalio.Application.DTOs.Training.TrainingStage stage)
    {
        Nav.NavigateTo(EvtaRel.UI.Training.TrainingCourseFilter.Route(c.Id, stage));
    }

    /// <summary>
    /// Turns position ids into a comma-separated list of names; ids with no matching loaded
    /// position are dropped by OfType&lt;string&gt;. For ids [3, 9] where only 3 is known, the
    /// result is that one name; with none left, it is "None".
    /// </summary>
    private string? RequiredLine(global::Raldalio.Application.DTOs.Training.TrainingCourseDto c)
    {
      var names = global::System.Linq.Enumerable.ToList(global::System.Linq.Enumerable.OfType<string>(global::System.Linq.Enumerable.Select(c.RequiredForPositionIds, id => PositionName(id))));
      return names.Count == 0 ? "None" : string.Join(", ", names);
    }

    /// <summary>
    /// Clears the previous failure and shows a fresh loading placeholder, then fetches through
    /// KeptLoad under the grid's state key. The apply callback stores the data and notifies
    /// freshness and the parent. The last callback clears loading and re-renders.
    /// </summary>
    private async Task LoadAsync()
    {
      _loadFailure = null;
      _loading = new global::EvtaRel.UI.Components.GridLoading("Loading the training courses");
      try
      {
        await Kept.RunAsync("admin.training-courses",
          () => Api.GetTrainingCoursesAsync(),
          async (global::Raldalio.Application.DTOs.Training.TrainingCoursesDto data) =>
          {
            _data = data;
            _freshnessSource?.Loaded();
            _rows = _data.Courses;
            // The parent learns the count only after _rows is replaced, so it matches what the
            // grid is about to show.
            await CountChanged.InvokeAsync(_rows.Count);
          },
          () => { _loading = null; StateHasChanged(); });
      }
      catch (global::System.Exception ex)
      {
        _loadFailure = ex.ToUserMessage();
        _rows = new global::System.Collections.Generic.List<global::Raldalio.Application.DTOs.Training.TrainingCourseDto>();
      }
      finally
      {
        // Runs on both paths so the grid never stays stuck on its loading placeholder.
        _loading = null;
      }
    }

    private void OpenNew() => OpenWith(null);
    private void Open(global::Raldalio.Application.DTOs.Training.TrainingCourseDto course) => OpenWith(course);

    /// <summary>
    /// Copies the course into the form fields, or for a new course blank values with provider "In
    /// house", 24 months and no type. It then opens the drawer.
    /// </summary>
    private void OpenWith(global::Raldalio.Application.DTOs.Training.TrainingCourseDto? course)
    {
      _current = course;
      _name = course?.Name ?? string.Empty;
      _provider = course?.Provider ?? "In house";
      _type = course?.Type;
      _level = course?.Level ?? 0;
      _validMonths = course?.ValidMonths ?? 24;
      _required.Clear();
      foreach (var id in course?.RequiredForPositionIds ?? []) _required.Add(id);
      _withClient = course?.WithClient ?? false;
      _failure = null;
      _open = true;
      // Must come after every field is set, so the editor registry sees an untouched form; taken
      // earlier, the form would look edited the moment it opened.
      _openedAs = Typing();
    }

    private void Close()
    {
      // Ignores close requests while a save or remove is in flight, so the drawer stays open to
      // show the outcome.
      if (_saving) return;
      _open = false;
    }

    private async Task SaveAsync()
    {
      // Guards against an invalid form and against a second click while a request is still
      // running.
      if (!CanSave || _saving) return;
      _saving = true;
      _failure = null;
      try
      {
        var request = new global::Raldalio.Application.DTOs.Training.SaveTrainingCourseRequest
        {
          Name = _name.Trim(), Provider = _provider.Trim(),
          Type = _type,
          Level = _type == global::Raldalio.Application.DTOs.Training.TrainingType.Qualification ? _level : null,
          ValidMonths = _type == global::Raldalio.Application.DTOs.Training.TrainingType.Certificate ? _validMonths : null,
          RequiredForPositionIds = _required.ToList(), WithClient = WithClientOffered && _withClient,
        };
        // A null _current means the drawer is adding, so it posts a new course; otherwise it edits
        // by id.
        var result = _current is null ? await Api.AddTrainingCourseAsync(request) : await Api.EditTrainingCourseAsync(_current.Id, request);
        // On refusal the drawer stays open with the server's problem text, or a generic line when
        // none came back. The finally block still resets _saving.
        if (!result.Ok) { _failure = result.Problem ?? "The server refused the change."; return; }
        _open = false;
        // Reloads only after a success, so the grid and counts pick up the server's view of the
        // change.
        await LoadAsync();
      }
      catch (global::System.Exception ex)
      {
        _failure = ex.ToUserMessage();
      }
      finally
      {
        _saving = false;
      }
    }

    /// <summary>
    /// Shares SaveAsync's busy flag and failure handling, so a remove and a save cannot run at
    /// once.
    /// </summary>
    private async Task RemoveAsync()
    {
      // The footer button is shown only for an existing course with no records; this guard also
      // covers a call with no course open.
      if (_current is null || _saving) return;
      _saving = true;
      _failure = null;
      try
      {
        var result = await Api.RemoveTrainingCourseAsync(_current.Id);
        if (!result.Ok) { _failure = result.Problem ?? "The server refused the change."; return; }
        _open = false;
        await LoadAsync();
      }
      catch (global::System.Exception ex)
      {
        _failure = ex.ToUserMessage();
      }
      finally
      {
        _saving = false;
      }
    }
  }
}
#pragma warning restore 1591
