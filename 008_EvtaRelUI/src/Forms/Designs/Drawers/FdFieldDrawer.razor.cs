/*
 * Renders the drawer that adds or edits one field of a form section, building its markup by hand
 * with a RenderTreeBuilder and showing only the boxes that suit the field's kind. The field being
 * edited is held in _f, which OnInitialized picks once. Every edit builds a new record from it
 * with "with" and passes it to Set, which also marks the drawer dirty, so the field stored in the
 * section is left alone until Save. Save checks Missing first: while something is missing it only
 * records the attempt so the footer can show the reason. Otherwise it trims and keys the field,
 * hands it to Ed.SaveField, tells Ctx the design changed and closes the drawer.
 */
using EvtaRel.UI.Components;
using EvtaRel.UI.Forms.Designs.Controls;
using Raldalio.Application.DTOs.Forms;
using Raldalio.Client.Admin;
using Raldalio.Client.Forms.Designs;
using Raldalio.Core.Enums;
using Raldalio.Core.Forms;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Forms.Designs.Drawers;

/// <summary>
/// The drawer that adds or edits one field of a form section.
/// </summary>
public class FdFieldDrawer : ComponentBase
{
   /// <summary>Never skips the sections a hazard answer decides. A sentinel
   /// rather than a null, so the radios it sits among always have a value.</summary>
   const string Never = "never";

   /// <summary>The heights a long text box can take.</summary>
   static readonly IReadOnlyList<(string Value, string Word)> Heights =
   [
      (FormTextSize.Short.ToString(), "Short · 3 lines"),
      (FormTextSize.Medium.ToString(), "Medium · 6 lines"),
      (FormTextSize.Fill.ToString(), "Fills the panel"),
   ];

   /// <summary>Which answer is a hazard.</summary>
   static readonly IReadOnlyList<(string Value, string Word)> HazardOns =
   [
      ("yes", "Yes"), ("no", "No"), (Never, "Never a hazard"),
   ];

   /// <summary>Which answer skips the ticked sections, or never.</summary>
   static readonly IReadOnlyList<(string Value, string Word)> SkipOns =
   [
      (Never, "Never"), ("yes", "On Yes"), ("no", "On No"),
   ];

   /// <summary>The bands of staff a People picker can be held to. CEO and Client
   /// are left out.</summary>
   static readonly IReadOnlyList<AuthorityOption> StaffBands =
       [.. AuthorityOption.All
           .Where(a => a.Level is not AuthorityLevel.CEO and not AuthorityLevel.Client)];

   /// <summary>
   /// Supplies the editor behind Ed and the drawer's links out: Open(null) closes the drawer, GoTab
   /// switches tabs and Changed is called after a save.
   /// </summary>
   [Parameter, EditorRequired] public FeContext Ctx { get; set; } = null!;

   /// <summary>Where the section sits in <c>Sections</c>.</summary>
   [Parameter, EditorRequired] public int SectionIndex { get; set; }

   /// <summary>The index within the section's Fields to edit. Null to add.</summary>
   [Parameter] public int? Index { get; set; }

   /// <summary>The key of the question an added one sits after. A new field
   /// follows it when that question can drive a rule.</summary>
   [Parameter] public string? After { get; set; }

   /// <summary>
   /// Shortcut for Ctx.Ed. Every read of the draft body, the published version and the filed
   /// answers goes through it.
   /// </summary>
   FormDraftEditor Ed => Ctx.Ed;
   /// <summary>
   /// A null Index means the drawer adds a field rather than editing one, which decides the button
   /// text, the key passed to EarlierRuleFields and how Save stores the field.
   /// </summary>
   bool IsNew => Index is null;
   /// <summary>
   /// Looked up afresh on each read, so it is the stored field and not _f. When Index is set, it
   /// must be a valid position in that section's Fields, or the indexer throws.
   /// </summary>
   FormFieldDef? Original => Index is { } i ? Ed.Body.Sections[SectionIndex].Fields[i] : null;
   /// <summary>
   /// A new field is never kind-locked, because Original is null for it. For an existing field,
   /// Ed.KindLocked decides.
   /// </summary>
   bool KindLocked => Original is { } o && Ed.KindLocked(o);

   /// <summary>What is being edited. Set once; every later change goes through
   /// "with".</summary>
   FormFieldDef _f = new();

   /// <summary>
   /// Set turns this on with every edit, and it is passed to the drawer as Dirty. Nothing here
   /// turns it off, because a save also closes the drawer.
   /// </summary>
   bool _dirty;

   /// <summary>
   /// Runs once per drawer instance, so the starting field is chosen once. A later change to Index
   /// or After does not pick a new one.
   /// </summary>
   protected override void OnInitialized()
   {
      // The first case that fits wins. An existing field is used as it stands. A held editor
      // starts a Hazard question with "yes" as the hazard. An added field placed after a question
      // that can drive a rule starts as a YesNo shown on a condition about that question. Anything
      // else starts as plain Text.
      _f = Original ?? (Ed.IsHeld
      ? new FormFieldDef { Kind = FormFieldKind.Hazard, HazardOn = "yes" }
      : After is { } a && Ed.Body.Field(a) is { } prev && FormFieldTraits.CanDriveRule(prev)
                  ? new FormFieldDef { Kind = FormFieldKind.YesNo, When = new FormCondition { Field = a } }
                  : new FormFieldDef { Kind = FormFieldKind.Text });
   }

   /// <summary>
   /// The drawer shell gets the header, footer, dirty flag and both callbacks. The body goes in as
   /// ChildContent, so BuildBody runs again on each render and always reads the current _f.
   /// </summary>
   protected override void BuildRenderTree(RenderTreeBuilder builder)
   {
      builder.OpenComponent<FdDrawer>(0);
      builder.AddComponentParameter(1, "Eyebrow", Eyebrow);
      builder.AddComponentParameter(2, "Title", Title);
      builder.AddComponentParameter(3, "Foot", Foot);
      builder.AddComponentParameter(4, "Dirty", _dirty);
      // Save is wrapped in an EventCallback, so the component renders again after it. That matters
      // when Save only sets _tried and the footer's Failure has to appear.
      builder.AddComponentParameter(5, "OnSave", EventCallback.Factory.Create(this, Save));
      // Closing does not save. It only clears the open drawer through Ctx, which leaves the stored
      // field untouched.
      builder.AddComponentParameter(6, "OnClose", EventCallback.Factory.Create(this, () => Ctx.Open(null)));
      builder.AddComponentParameter(7, "Tour", "forms-field-drawer");
      // BuildBody is cast to RenderFragment and added as an attribute, so the drawer renders it
      // wherever it places its child content.
      builder.AddAttribute(8, "ChildContent", (RenderFragment)BuildBody);
      builder.CloseComponent();
   }

   /// <summary>The drawer's content: the boxes for the field's kind.</summary>
   void BuildBody(RenderTreeBuilder b)
   {
      // Only one of the two notes shows. A SystemPart gets its own note even if it is also marked
      // IsSystem.
      if (_f.Kind == FormFieldKind.SystemPart)
         b.AddMarkupContent(9, "<div class=\"fd-fixedline\">System part. It is drawn by the product. You can change its label and order.</div>");
      else if (_f.IsSystem)
         b.AddMarkupContent(10, "<div class=\"fd-fixedline\">System field. You can change its label, help text and order.</div>");

      // Quiz and Paragraph fields get no label box. Missing exempts them too, and Ack as well,
      // whose label box is titled Heading.
      if (_f.Kind is not (FormFieldKind.Quiz or FormFieldKind.Paragraph))
      {
         b.OpenElement(11, "div");
         b.AddAttribute(12, "class", "fd-f");
         b.OpenElement(13, "label");
         b.AddAttribute(14, "class", "fd-fl");
         b.AddAttribute(15, "for", "fd-fld-label");
         b.AddContent(16, _f.Kind == FormFieldKind.Ack ? "Heading" : "Label");
         b.CloseElement();
         b.OpenElement(18, "input");
         b.AddAttribute(19, "id", "fd-fld-label");
         b.AddAttribute(20, "class", "fd-in");
         b.AddAttribute(21, "value", _f.Label);
         // Updates on every keystroke and keeps the label untrimmed while editing. Save trims it.
         b.AddAttribute(22, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Set(_f with { Label = Text(e) })));
         b.CloseElement();
         b.CloseElement();
      }

      // A LabelWhen can only be edited here, never added or removed. Its heading names the answer
      // it watches and the value that switches the label.
      if (_f.LabelWhen is { } lw)
      {
         b.OpenElement(23, "div");
         b.AddAttribute(24, "class", "fd-f");
         b.OpenElement(25, "label");
         b.AddAttribute(26, "class", "fd-fl");
         b.AddAttribute(27, "for", "fd-fld-lw");
         b.AddContent(28, "Label when ");
         b.AddContent(29, SourceLabel(lw.Field));
         b.AddContent(30, " is ");
         b.AddContent(31, FormDesignWords.ValueWord(Ed.Body.Field(lw.Field), lw.Is));
         b.CloseElement();
         b.OpenElement(33, "input");
         b.AddAttribute(34, "id", "fd-fld-lw");
         b.AddAttribute(35, "class", "fd-in");
         b.AddAttribute(36, "value", lw.Label);
         // Builds a new LabelWhen from the captured one, keeping its field and value and replacing
         // only the label.
         b.AddAttribute(37, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Set(_f with { LabelWhen = lw with { Label = Text(e) } })));
         b.CloseElement();
         b.CloseElement();
      }

      // Quiz and SystemPart fields have no help text box.
      if (_f.Kind is not (FormFieldKind.Quiz or FormFieldKind.SystemPart))
      {
         b.OpenElement(38, "div");
         b.AddAttribute(39, "class", "fd-f");
         b.AddMarkupContent(40, "<label class=\"fd-fl\" for=\"fd-fld-help\">Help text</label>");
         b.OpenElement(41, "input");
         b.AddAttribute(42, "id", "fd-fld-help");
         b.AddAttribute(43, "class", "fd-in");
         b.AddAttribute(44, "placeholder", "One line under the label");
         b.AddAttribute(45, "value", _f.Help);
         // SetHelp stores null for an empty box but does not trim, so a box holding only spaces is
         // kept as it is.
         b.AddAttribute(46, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, SetHelp));
         b.CloseElement();
         b.CloseElement();
      }

      b.OpenElement(47, "div");
      b.AddAttribute(48, "class", "fd-f");
      b.AddMarkupContent(49, "<label class=\"fd-fl\" for=\"fd-fld-kind\">Kind</label>");
      b.OpenElement(50, "select");
      b.AddAttribute(51, "id", "fd-fld-kind");
      b.AddAttribute(52, "class", "fd-in");
      // The select is disabled when filed answers lock the kind or when the current kind cannot be
      // changed at all.
      b.AddAttribute(53, "disabled", KindLocked || FormFieldTraits.KindFixed(_f.Kind));
      // Each option's value is kind.ToString(), so Enum.Parse turns the chosen value back into the
      // same kind.
      b.AddAttribute(54, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetKind(Enum.Parse<FormFieldKind>(Text(e)))));
      // KindOptions always includes the current kind, so the select can show it as selected even
      // when this form does not offer it.
      foreach (var kind in KindOptions)
      {
         b.OpenElement(55, "option");
         b.AddAttribute(56, "value", kind.ToString());
         // A null value leaves the selected attribute out, so only the option matching the current
         // kind carries it.
         b.AddAttribute(57, "selected", kind == _f.Kind ? "selected" : null);
         b.AddContent(58, FormDesignWords.Kind(kind));
         b.CloseElement();
      }
      b.CloseElement();
      // This note appears only when filed answers lock the kind. A system field already has its
      // own note above.
      if (KindLocked && !_f.IsSystem)
         b.AddMarkupContent(59, "<span class=\"fd-fh\">Filed forms hold answers of this kind, so it cannot change.</span>");
      b.CloseElement();

      // Only long text fields get the height choice and the client plans option.
      if (_f.Kind == FormFieldKind.LongText)
      {
         b.OpenElement(60, "div");
         b.AddAttribute(61, "class", "fd-f");
         b.AddMarkupContent(62, "<span class=\"fd-fl\">Height</span>");
         b.OpenComponent<FdSeg>(63);
         b.AddComponentParameter(64, "Full", true);
         b.AddComponentParameter(65, "Label", "Height");
         b.AddComponentParameter(66, "Options", Heights);
         // A field with no size yet is shown as Medium, the same default SetKind gives a new long
         // text field.
         b.AddComponentParameter(67, "Value", (_f.Size ?? FormTextSize.Medium).ToString());
         // The values come from Heights, which are FormTextSize names, so parsing them back always
         // succeeds.
         b.AddComponentParameter(68, "ValueChanged", EventCallback.Factory.Create<string>(this, v => Set(_f with { Size = Enum.Parse<FormTextSize>(v) })));
         b.CloseComponent();
         b.OpenElement(70, "span");
         b.AddAttribute(71, "class", "fd-fh");
         // The note warns when another field already fills the panel, using different wording
         // depending on whether this field is set to Fill.
         b.AddContent(72, FillNote);
         b.CloseElement();
         b.CloseElement();

         b.OpenElement(73, "label");
         b.AddAttribute(74, "class", "fd-f fm-ack");
         b.OpenElement(75, "input");
         b.AddAttribute(76, "type", "checkbox");
         // Bound to the stored flag. SetOfferClientPlans reads the change only as true or not
         // true.
         b.AddAttribute(77, "checked", _f.OfferClientPlans);
         b.AddAttribute(78, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, SetOfferClientPlans));
         b.CloseElement();
         b.AddMarkupContent(80, "<span>Offer the client's plans. Their MyPlan and risks show under the box; a pick adds its name, and the text stays editable.</span>");
         b.CloseElement();
      }

      // The character limit is offered for every kind that FormFieldTraits.IsText accepts, not
      // only for Text.
      if (FormFieldTraits.IsText(_f.Kind))
      {
         b.OpenElement(81, "div");
         b.AddAttribute(82, "class", "fd-f");
         b.AddMarkupContent(83, "<label class=\"fd-fl\" for=\"fd-fld-max\">Character limit</label>");
         b.OpenElement(84, "div");
         b.AddAttribute(85, "class", "fd-two");
         b.OpenElement(86, "input");
         b.AddAttribute(87, "id", "fd-fld-max");
         b.AddAttribute(88, "class", "fd-in");
         b.AddAttribute(89, "inputmode", "numeric");
         b.AddAttribute(90, "placeholder", "No limit");
         // Cast to object so that no limit gives a null value, which leaves the box empty and
         // shows the "No limit" placeholder.
         b.AddAttribute(91, "value", (object?)_f.MaxLength);
         // Uses onchange, so the limit is parsed once the box is committed rather than on each
         // keystroke.
         b.AddAttribute(92, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, SetMaxLength));
         b.CloseElement();
         b.AddMarkupContent(93, "<span></span>");
         b.CloseElement();
         b.AddMarkupContent(95, "<span class=\"fd-fh\">The count shows as they type. A longer answer cannot be submitted.</span>");
         b.CloseElement();
      }

      // The digit mask applies only to plain Text fields. SetKind clears it for any other kind.
      if (_f.Kind == FormFieldKind.Text)
      {
         b.OpenElement(96, "div");
         b.AddAttribute(97, "class", "fd-f");
         b.AddMarkupContent(98, "<label class=\"fd-fl\" for=\"fd-fld-fmt\">Format</label>");
         b.OpenElement(99, "div");
         b.AddAttribute(100, "class", "fd-two");
         b.OpenElement(101, "input");
         b.AddAttribute(102, "id", "fd-fld-fmt");
         b.AddAttribute(103, "class", "fd-in");
         b.AddAttribute(104, "placeholder", "None, e.g. 000-000-000");
         b.AddAttribute(105, "value", _f.Format);
         b.AddAttribute(106, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, SetFormat));
         b.CloseElement();
         b.AddMarkupContent(107, "<span></span>");
         b.CloseElement();
         b.AddMarkupContent(109, "<span class=\"fd-fh\">A 0 for each digit and any other character as it is. They type digits only; the rest is put in for them.</span>");
         b.CloseElement();
      }

      // Only Number fields carry a unit. SetKind clears it for any other kind.
      if (_f.Kind == FormFieldKind.Number)
      {
         b.OpenElement(110, "div");
         b.AddAttribute(111, "class", "fd-f");
         b.AddMarkupContent(112, "<label class=\"fd-fl\" for=\"fd-fld-unit\">Unit</label>");
         b.OpenElement(113, "div");
         b.AddAttribute(114, "class", "fd-two");
         b.OpenElement(115, "input");
         b.AddAttribute(116, "id", "fd-fld-unit");
         b.AddAttribute(117, "class", "fd-in");
         b.AddAttribute(118, "placeholder", "None, e.g. hours");
         b.AddAttribute(119, "value", _f.Unit);
         b.AddAttribute(120, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, SetUnit));
         b.CloseElement();
         b.AddMarkupContent(121, "<span></span>");
         b.CloseElement();
         b.CloseElement();
      }

      // Person pickers can be limited to staff bands. The CEO and Client levels are never offered,
      // because StaffBands leaves them out.
      if (_f.Kind == FormFieldKind.Person)
      {
         b.OpenElement(122, "div");
         b.AddAttribute(123, "class", "fd-f");
         b.AddAttribute(124, "role", "group");
         b.AddAttribute(125, "aria-labelledby", "fd-fld-levels");
         b.AddMarkupContent(126, "<span class=\"fd-fl\" id=\"fd-fld-levels\">Who can be picked</span>");
         // One checkbox per band. Each callback captures its own band's level, so ticking one box
         // changes only that level.
         foreach (var band in StaffBands)
         {
            var level = band.Level;
            b.OpenComponent<DsInputCheckbox>(127);
            b.AddComponentParameter(128, "Label", band.Label);
            b.AddComponentParameter(129, "Checked", _f.AuthorityLevels.Contains(level));
            b.AddComponentParameter(130, "CheckedChanged", EventCallback.Factory.Create<bool>(this, v => SetLevel(level, v)));
            b.CloseComponent();
         }
         b.OpenElement(131, "span");
         b.AddAttribute(132, "class", "fd-fh");
         // The hint changes with the count: with no level ticked, the picker offers the people the
         // person filling the form can already see.
         b.AddContent(133, _f.AuthorityLevels.Count == 0
            ? "None ticked offers the people the person filling it in can already see. Tick a level to offer everyone in positions at that level."
            : "Everyone in a position at the ticked levels is offered, by name, position and team, whoever fills it in.");
         b.CloseElement();
         b.CloseElement();
      }

      // FdFieldLimits receives the whole field and the draft body, and any change it makes comes
      // back through Set like the drawer's own edits.
      b.OpenComponent<FdFieldLimits>(134);
      b.AddComponentParameter(135, "Field", _f);
      b.AddComponentParameter(136, "FieldChanged", EventCallback.Factory.Create<FormFieldDef>(this, Set));
      b.AddComponentParameter(137, "Body", Ed.Body);
      b.CloseComponent();

      // On a form that shows staff record mappings, a system field only shows where it fills,
      // read-only. Other fields that take an answer can choose a target.
      if (Ed.ShowsMaps && _f.IsSystem)
      {
         b.OpenElement(138, "div");
         b.AddAttribute(139, "class", "fd-f");
         b.AddMarkupContent(140, "<span class=\"fd-fl\">Fills on the staff record</span>");
         b.OpenElement(141, "span");
         b.AddAttribute(142, "class", "fd-fixedline");
         // An empty or null Maps counts as no mapping, so the text says the staff record has no
         // field for it.
         b.AddContent(143, _f.Maps is { Length: > 0 } maps ? $"Staff record · {maps}" : "The staff record has no field for this yet");
         b.CloseElement();
         b.CloseElement();
      }
      else if (Ed.ShowsMaps && FormFieldTraits.Answers(_f))
      {
         // The select is disabled only when there are no choices and nothing is mapped yet, so a
         // field that is already mapped can still be cleared.
         var choices = Ed.MapChoices(_f);
         var none = choices.Count == 0 && _f.Maps == null;
         b.OpenElement(144, "div");
         b.AddAttribute(145, "class", "fd-f");
         b.AddMarkupContent(146, "<label class=\"fd-fl\" for=\"fd-fld-maps\">Fills on the staff record</label>");
         b.OpenElement(147, "select");
         b.AddAttribute(148, "id", "fd-fld-maps");
         b.AddAttribute(149, "class", "fd-in");
         b.AddAttribute(150, "aria-describedby", "fd-fld-maps-h");
         b.AddAttribute(151, "disabled", none);
         b.AddAttribute(152, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, SetMaps));
         b.OpenElement(153, "option");
         // The empty value reaches SetMaps as an empty string, which is stored as null.
         b.AddAttribute(154, "value");
         b.AddAttribute(155, "selected", _f.Maps == null ? "selected" : null);
         b.AddContent(156, "Nothing on the staff record");
         b.CloseElement();
         // Choices are grouped by Part into option groups, in the order each part first appears in
         // the list.
         foreach (var part in choices.GroupBy(c => c.Part))
         {
            b.OpenElement(157, "optgroup");
            b.AddAttribute(158, "label", part.Key);
            foreach (var record in part)
            {
               b.OpenElement(159, "option");
               b.AddAttribute(160, "value", record.Maps);
               b.AddAttribute(161, "selected", _f.Maps == record.Maps ? "selected" : null);
               b.AddContent(162, record.Maps);
               b.CloseElement();
            }
            b.CloseElement();
         }
         b.CloseElement();
         b.OpenElement(164, "span");
         b.AddAttribute(165, "class", "fd-fh");
         b.AddAttribute(166, "id", "fd-fld-maps-h");
         b.AddContent(167, none
            ? "No staff record field takes this kind of answer, or another field already fills each one that does."
            : "When the staff record is made from the form, the answer is written there.");
         b.CloseElement();
         b.CloseElement();
      }

      // OwnOnly is passed as true only for a survey whose field does not use a shared options
      // list.
      if (FormFieldTraits.HasOptions(_f.Kind))
      {
         b.OpenComponent<FdFieldOptions>(168);
         b.AddComponentParameter(169, "Field", _f);
         b.AddComponentParameter(170, "FieldChanged", EventCallback.Factory.Create<FormFieldDef>(this, Set));
         b.AddComponentParameter(171, "FiledOptions", FiledOptions);
         b.AddComponentParameter(172, "OwnOnly", SurveyRules.IsSurvey(Ed.Body) && _f.OptionsList == null);
         b.CloseComponent();
      }

      // The columns from the published version are passed along, so the columns editor knows which
      // columns filed answers may already use.
      if (_f.Kind == FormFieldKind.Table)
      {
         b.OpenComponent<FdFieldColumns>(173);
         b.AddComponentParameter(174, "Field", _f);
         b.AddComponentParameter(175, "FieldChanged", EventCallback.Factory.Create<FormFieldDef>(this, Set));
         b.AddComponentParameter(176, "Published", PublishedColumns);
         b.CloseComponent();
      }

      // Scale levels are shown read-only here, leaving out any level marked Off.
      if (_f.Kind == FormFieldKind.Scale)
      {
         b.OpenElement(177, "div");
         b.AddAttribute(178, "class", "fd-f");
         b.AddMarkupContent(179, "<span class=\"fd-fl\">Levels</span>");
         foreach (var level in _f.ScaleLevels.Where(l => !l.Off))
         {
            b.OpenElement(180, "div");
            b.AddAttribute(181, "class", "fd-lvl");
            b.OpenElement(182, "span");
            b.AddAttribute(183, "class", "fd-lvln");
            b.AddContent(184, level.Name);
            b.AddContent(185, level.Serious ? " · counts as serious" : "");
            b.CloseElement();
            b.OpenElement(186, "span");
            b.AddAttribute(187, "class", "fd-k");
            b.AddContent(188, level.Note);
            b.CloseElement();
            b.CloseElement();
         }
         // The link appears only when this field is the one the body's Levels setting points to.
         if (Ed.Body.Levels?.Field == _f.Key)
         {
            b.OpenElement(189, "button");
            b.AddAttribute(190, "type", "button");
            b.AddAttribute(191, "class", "fd-lnk");
            // Editing levels happens on another tab, so this switches tabs through Ctx and leaves
            // the drawer's own state as it is.
            b.AddAttribute(192, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Ctx.GoTab("levels")));
            b.AddContent(193, "Change the levels, minimums and times");
            b.CloseElement();
         }
         b.CloseElement();
      }

      if (_f.Kind == FormFieldKind.Quiz)
      {
         b.OpenComponent<FdQuizQuestion>(194);
         b.AddComponentParameter(195, "Field", _f);
         b.AddComponentParameter(196, "FieldChanged", EventCallback.Factory.Create<FormFieldDef>(this, Set));
         b.CloseComponent();
      }

      // The standard uses onchange, so it is trimmed and stored once the box is committed. An
      // empty box is stored as null.
      if (_f.Kind == FormFieldKind.Rating)
      {
         b.OpenElement(197, "div");
         b.AddAttribute(198, "class", "fd-f");
         b.AddMarkupContent(199, "<label class=\"fd-fl\" for=\"fd-fld-std\">Standard</label>");
         b.OpenElement(200, "textarea");
         b.AddAttribute(201, "id", "fd-fld-std");
         b.AddAttribute(202, "class", "fd-ta");
         b.AddAttribute(203, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, SetStandard));
         b.AddContent(204, _f.Standard);
         b.CloseElement();
         // The grammar check receives the current stored text, so it reflects the last committed
         // change.
         b.OpenComponent<DsGrammar>(206);
         b.AddComponentParameter(207, "Value", _f.Standard);
         b.AddComponentParameter(208, "Label", "Standard");
         b.CloseComponent();
         b.AddMarkupContent(210, "<span class=\"fd-fh\">What is expected, shown under the competency.</span>");
         b.CloseElement();

         // The box shows only if the field has evidence now or had it when the drawer opened.
         // Clearing it stores an empty string rather than null, so the box stays visible.
         if (_f.Evidence != null || Original?.Evidence != null)
         {
            b.OpenElement(211, "div");
            b.AddAttribute(212, "class", "fd-f");
            b.AddMarkupContent(213, "<label class=\"fd-fl\" for=\"fd-fld-ev\">Evidence to consider</label>");
            b.OpenElement(214, "textarea");
            b.AddAttribute(215, "id", "fd-fld-ev");
            b.AddAttribute(216, "class", "fd-ta");
            b.AddAttribute(217, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Set(_f with { Evidence = Text(e).Trim() })));
            b.AddContent(218, _f.Evidence);
            b.CloseElement();
            b.OpenComponent<DsGrammar>(220);
            b.AddComponentParameter(221, "Value", _f.Evidence);
            b.AddComponentParameter(222, "Label", "Evidence to consider");
            b.CloseComponent();
            b.CloseElement();
         }

         b.OpenElement(223, "div");
         b.AddAttribute(224, "class", "fd-f");
         b.AddMarkupContent(225, "<span class=\"fd-fl\">Marked on</span>");
         b.OpenElement(226, "span");
         b.AddAttribute(227, "class", "fd-fixedline");
         // Shows the marks of the field's scale, or "No scale" when the field has none or its
         // scale is not in the body.
         b.AddContent(228, ScaleWords);
         b.CloseElement();
         b.CloseElement();

         // Critical is stored as a flag on the field.
         b.OpenComponent<DsInputCheckbox>(230);
         b.AddComponentParameter(231, "Label", "Critical practice. A mark of 1 or 2 reads Critical action required.");
         b.AddComponentParameter(232, "Checked", _f.Critical);
         b.AddComponentParameter(233, "CheckedChanged", EventCallback.Factory.Create<bool>(this, v => Set(_f with { Critical = v })));
         b.CloseComponent();
         // Provisional is only shown here. Nothing in this drawer sets or clears it.
         if (_f.Provisional)
            b.AddMarkupContent(234, "<span class=\"fd-fh\">Drafted wording, waiting on the owner's own.</span>");
      }

      // A Score field takes no input. It only lists the scale its value is worked out on.
      if (_f.Kind == FormFieldKind.Score)
      {
         b.OpenElement(235, "div");
         b.AddAttribute(236, "class", "fd-f");
         b.AddMarkupContent(237, "<span class=\"fd-fl\">What it shows</span>");
         b.OpenElement(238, "span");
         b.AddAttribute(239, "class", "fd-fixedline");
         b.AddContent(240, "Worked out from the ratings as they are marked: ");
         b.AddContent(241, ScaleWords);
         b.AddContent(242, ". Nothing is typed here.");
         b.CloseElement();
         b.CloseElement();
      }

      // Shown only when the system part has non-empty text to display.
      if (_f.Kind == FormFieldKind.SystemPart && _f.Text is { Length: > 0 } shows)
      {
         b.OpenElement(243, "div");
         b.AddAttribute(244, "class", "fd-f");
         b.AddMarkupContent(245, "<span class=\"fd-fl\">What it shows</span>");
         b.OpenElement(246, "span");
         b.AddAttribute(247, "class", "fd-fixedline");
         b.AddContent(248, shows);
         b.CloseElement();
         b.CloseElement();
      }

      // A Hazard field sets which answer counts as a hazard and which answer skips sections.
      if (_f.Kind == FormFieldKind.Hazard)
      {
         b.OpenElement(249, "div");
         b.AddAttribute(250, "class", "fd-f");
         b.AddMarkupContent(251, "<span class=\"fd-fl\">Which answer is a hazard</span>");
         b.OpenComponent<FdSeg>(252);
         b.AddComponentParameter(253, "Full", true);
         b.AddComponentParameter(254, "Label", "Which answer is a hazard");
         b.AddComponentParameter(255, "Options", HazardOns);
         // A null HazardOn is shown as the Never sentinel, because the segmented control needs a
         // value.
         b.AddComponentParameter(256, "Value", _f.HazardOn ?? Never);
         // Choosing Never stores null. Either "yes" or "no" is stored as it is.
         b.AddComponentParameter(257, "ValueChanged", EventCallback.Factory.Create<string>(this, v => Set(_f with { HazardOn = v == Never ? null : v })));
         b.CloseComponent();
         b.CloseElement();

         // The note on the extra hazard questions appears only while some answer counts as a
         // hazard.
         if (_f.HazardOn != null)
            b.AddMarkupContent(258, "<div class=\"fd-f\"><span class=\"fd-fl\">On a hazard, it also asks</span>\r\n                <span class=\"fd-fixedline\">Risk: Low, Medium or High · Details · What staff do about it</span></div>");

         b.OpenElement(259, "div");
         b.AddAttribute(260, "class", "fd-f");
         b.AddMarkupContent(261, "<span class=\"fd-fl\">Skip sections</span>");
         b.OpenComponent<FdSeg>(262);
         b.AddComponentParameter(263, "Full", true);
         b.AddComponentParameter(264, "Label", "Skip sections");
         b.AddComponentParameter(265, "Options", SkipOns);
         // A field with no Skips is shown as Never. SetSkipOn drops Skips entirely when Never is
         // chosen, and otherwise keeps any sections already ticked.
         b.AddComponentParameter(266, "Value", _f.Skips?.On ?? Never);
         b.AddComponentParameter(267, "ValueChanged", EventCallback.Factory.Create<string>(this, SetSkipOn));
         b.CloseComponent();
         // The section checkboxes appear only once an answer that skips has been chosen. They list
         // every section in the body.
         if (_f.Skips is { } skips)
         {
            foreach (var section in Ed.Body.Sections)
            {
               var key = section.Key;
               b.OpenComponent<DsInputCheckbox>(268);
               b.AddComponentParameter(269, "Label", section.Title);
               b.AddComponentParameter(270, "Checked", skips.Sections.Contains(key));
               // Each checkbox captures its own section key. ToggleSkip adds or removes that one
               // key.
               b.AddComponentParameter(271, "CheckedChanged", EventCallback.Factory.Create<bool>(this, on => ToggleSkip(key, on)));
               b.CloseComponent();
            }
            b.OpenElement(272, "span");
            b.AddAttribute(273, "class", "fd-fh");
            b.AddContent(274, "On ");
            // Names the answer that skips, for example On Yes, followed by the reminder that this
            // question is still asked.
            b.AddContent(275, FormDesignWords.HazardOn(skips.On));
            b.AddContent(276, ", the ticked sections are not asked. This question is still asked.");
            b.CloseElement();
         }
         b.CloseElement();
      }

      // A Paragraph field holds text only. It has no label, no help and no answer.
      if (_f.Kind == FormFieldKind.Paragraph)
      {
         b.OpenElement(277, "div");
         b.AddAttribute(278, "class", "fd-f");
         b.AddMarkupContent(279, "<label class=\"fd-fl\" for=\"fd-fld-par\">Text</label>");
         b.OpenElement(280, "textarea");
         b.AddAttribute(281, "id", "fd-fld-par");
         b.AddAttribute(282, "class", "fd-ta");
         // The stored paragraphs are joined with a blank line between each, so they can be edited
         // in one box.
         b.AddAttribute(283, "value", ParagraphText);
         // Splits the box back into paragraphs on blank lines when it is committed.
         b.AddAttribute(284, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Set(_f with { Paragraphs = Paragraphs(Text(e)) })));
         b.CloseElement();
         b.OpenComponent<DsGrammar>(286);
         b.AddComponentParameter(287, "Value", ParagraphText);
         b.AddComponentParameter(288, "Label", "Text shown on the form");
         b.CloseComponent();
         b.AddMarkupContent(290, "<span class=\"fd-fh\">Shown on the form as it is. Leave a blank line between paragraphs. A paragraph that is only a web address starting https:// becomes a link that opens it, in the app and on the forms sent by link.</span>");
         b.CloseElement();
      }

      // An Ack field holds the sentence that is ticked and, optionally, a policy.
      if (_f.Kind == FormFieldKind.Ack)
      {
         b.OpenElement(291, "div");
         b.AddAttribute(292, "class", "fd-f");
         b.AddMarkupContent(293, "<label class=\"fd-fl\" for=\"fd-fld-ack\">The sentence they tick</label>");
         b.OpenElement(294, "input");
         b.AddAttribute(295, "id", "fd-fld-ack");
         b.AddAttribute(296, "class", "fd-in");
         b.AddAttribute(297, "placeholder", "I have read and understood this");
         b.AddAttribute(298, "value", _f.Text);
         // Stored untrimmed on each keystroke. The placeholder only shows while Text is empty.
         b.AddAttribute(299, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Set(_f with { Text = Text(e) })));
         b.CloseElement();
         b.CloseElement();

         b.OpenElement(300, "div");
         b.AddAttribute(301, "class", "fd-f");
         b.AddMarkupContent(302, "<label class=\"fd-fl\" for=\"fd-fld-policy\">Policy</label>");
         b.OpenElement(303, "select");
         b.AddAttribute(304, "id", "fd-fld-policy");
         b.AddAttribute(305, "class", "fd-in");
         b.AddAttribute(306, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, SetPolicy));
         b.OpenElement(307, "option");
         b.AddAttribute(308, "value");
         b.AddAttribute(309, "selected", _f.PolicyId is null ? "selected" : null);
         b.AddContent(310, "None");
         b.CloseElement();
         // One option per policy in the editor's design, with the policy Id as its value.
         foreach (var policy in Ctx.Ed.Design.Policies)
         {
            b.OpenElement(311, "option");
            // SetPolicy parses this value as an int. The "None" option's empty value fails to
            // parse and gives null.
            b.AddAttribute(312, "value", policy.Id);
            b.AddAttribute(313, "selected", _f.PolicyId == policy.Id ? "selected" : null);
            b.AddContent(314, policy.Title);
            b.CloseElement();
         }
         b.CloseElement();
         b.OpenElement(316, "span");
         b.AddAttribute(317, "class", "fd-fh");
         // If no policy is chosen but the field carries a shipped policy title, the hint names
         // that title and asks for a policy to be picked.
         b.AddContent(318, _f.PolicyId is null && _f.PolicyTitle is { } shipped
            ? $"The shipped design asks for {shipped}. Choose your own policy for it."
            : "Whoever fills the form can open the policy from it, and their tick records the version they read.");
         b.CloseElement();
         b.CloseElement();
      }

      // Only answering kinds, or an Ack, that also allow rules can be made required.
      if ((FormFieldTraits.Answers(_f) || _f.Kind == FormFieldKind.Ack) && FormFieldTraits.HasRules(_f.Kind))
      {
         b.OpenElement(319, "div");
         b.AddAttribute(320, "class", "fd-f");
         b.AddMarkupContent(321, "<label class=\"fd-fl\" for=\"fd-fld-req\">Required</label>");
         b.OpenElement(322, "select");
         b.AddAttribute(323, "id", "fd-fld-req");
         b.AddAttribute(324, "class", "fd-in");
         b.AddAttribute(325, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, SetRequired));
         b.OpenElement(326, "option");
         // An empty value means not required, and SetRequired stores it as null. "submit" or a
         // step key marks when the answer becomes required.
         b.AddAttribute(327, "value");
         b.AddAttribute(328, "selected", _f.Required == null ? "selected" : null);
         b.AddContent(329, "Not required");
         b.CloseElement();
         b.OpenElement(331, "option");
         b.AddAttribute(332, "value", "submit");
         b.AddAttribute(333, "selected", _f.Required == "submit" ? "selected" : null);
         b.AddContent(334, "On submit");
         b.CloseElement();
         // Only steps not marked System can be chosen as the point an answer becomes required.
         foreach (var step in Ed.Body.Steps.Where(s => !s.System))
         {
            b.OpenElement(335, "option");
            b.AddAttribute(336, "value", step.Key);
            b.AddAttribute(337, "selected", _f.Required == step.Key ? "selected" : null);
            b.AddContent(338, "At ");
            b.AddContent(339, step.Name);
            b.CloseElement();
         }
         b.CloseElement();
         b.CloseElement();
      }

      // Candidate fields come from EarlierRuleFields. A new field passes no key of its own, while
      // an existing one passes its key, and After is passed along as well.
      if (FormFieldTraits.HasRules(_f.Kind))
      {
         b.OpenComponent<FdRule>(340);
         b.AddComponentParameter(341, "Label", "Shown");
         b.AddComponentParameter(342, "Value", _f.When);
         b.AddComponentParameter(343, "ValueChanged", EventCallback.Factory.Create<FormCondition>(this, w => Set(_f with { When = w })));
         // The list comes from Ed.EarlierRuleFields, which receives null as the key while the
         // field is new.
         b.AddComponentParameter(344, "Fields", Ed.EarlierRuleFields(IsNew ? null : _f.Key, After));
         b.CloseComponent();
      }

      // The sensitive option is offered only for kinds that can be sensitive, only when the field
      // is not mapped to the staff record, and never on a survey.
      if (FormRules.CanBeSensitive(_f.Kind) && _f.Maps == null && !SurveyRules.IsSurvey(Ed.Body))
      {
         b.OpenElement(345, "div");
         b.AddAttribute(346, "class", "fd-f");
         b.OpenComponent<DsInputCheckbox>(347);
         b.AddComponentParameter(348, "Label", "Sensitive: keep the answer encrypted");
         b.AddComponentParameter(349, "Checked", _f.Sensitive);
         // Ticking Sensitive also clears Detail. With v true, Detail becomes false. With v false,
         // Detail keeps its old value.
         b.AddComponentParameter(350, "CheckedChanged", EventCallback.Factory.Create<bool>(this, v => Set(_f with { Sensitive = v, Detail = !v && _f.Detail })));
         b.CloseComponent();
         b.AddMarkupContent(352, "<span class=\"fd-fh\">Stored encrypted and shown only on the form itself, never in the list's Detail column or an export. Answers given before it was ticked stay as they were.</span>");
         b.CloseElement();
      }

      // The Detail column option is left off for fields that FormRules.IsSecret reports, as well
      // as for fields that give no answer or allow no rules.
      if (FormFieldTraits.Answers(_f) && FormFieldTraits.HasRules(_f.Kind) && !FormRules.IsSecret(_f))
      {
         b.OpenElement(353, "div");
         b.AddAttribute(354, "class", "fd-f");
         // If this field is not in the Detail column and at least two other fields already are, an
         // explanation replaces the checkbox. A field already in the column still gets the
         // checkbox, so it can be taken out.
         if (!_f.Detail && Ed.OtherDetailFields(_f.Key) is { Count: >= 2 } others)
         {
            b.AddMarkupContent(355, "<span class=\"fd-fl\">List's Detail column</span>");
            b.OpenElement(356, "span");
            b.AddAttribute(357, "class", "fd-fh");
            b.AddContent(358, "The list's Detail column already shows ");
            // Names the other fields by their row labels, for example "Site and Shift".
            b.AddContent(359, string.Join(" and ", others.Select(o => FormDesignWords.RowLabel(o))));
            b.AddContent(360, ". Take one of them out to show this instead.");
            b.CloseElement();
         }
         else
         {
            b.OpenComponent<DsInputCheckbox>(361);
            b.AddComponentParameter(362, "Label", "Show in the list's Detail column");
            b.AddComponentParameter(363, "Checked", _f.Detail);
            b.AddComponentParameter(364, "CheckedChanged", EventCallback.Factory.Create<bool>(this, v => Set(_f with { Detail = v })));
            b.CloseComponent();
         }
         b.CloseElement();
      }
   }

   /// <summary>
   /// Once the form has a published version, the header names the number the next version will
   /// have. Otherwise it just reads draft.
   /// </summary>
   string Eyebrow => Ed.Published is { } p
      ? $"{Ed.Name} · v{Ed.NextVersion} draft"
      : $"{Ed.Name} · draft";

   /// <summary>
   /// An existing field is titled by its own row label. An added field placed after another is
   /// titled as a follow-up to it. Anything else is titled New field.
   /// </summary>
   string Title => Original is { } o
      ? FormDesignWords.RowLabel(o)
      : After is { } a && Ed.Body.Field(a) is { } prev
                 ? $"Follow-up to {FormDesignWords.RowLabel(prev)}"
                 : "New field";

   /// <summary>The kinds offered on this form, with the field's own kind kept
   /// even when it is not among them.</summary>
   IEnumerable<FormFieldKind> KindOptions
   {
      get
      {
         // FormFieldTraits.OfferedOn lists the kinds this body offers. The current kind is added
         // at the end if it is not among them.
         var offered = FormFieldTraits.OfferedOn(Ed.Body);
         return offered.Contains(_f.Kind) ? offered : offered.Append(_f.Kind);
      }
   }

   /// <summary>Which answer of this question skips sections, or never.</summary>
   void SetSkipOn(string v) => Set(_f with
   {
      Skips = v == Never ? null : (_f.Skips ?? new FormSkipDef()) with { On = v }
   });

   /// <summary>Tick one, or take it back off.</summary>
   void ToggleSkip(string key, bool on)
   {
      // Does nothing if no skip answer is chosen, which also matches the checkboxes being hidden
      // then.
      if (_f.Skips is not { } s) return;
      // Distinct means ticking a section that is already ticked does not list it twice. Unticking
      // removes every copy of the key.
      Set(_f with
      {
         Skips = s with
         {
            Sections = on
                      ? [.. s.Sections.Append(key).Distinct()]
                      : [.. s.Sections.Where(k => k != key)],
         },
      });
   }

   /// <summary>The choices that filed answers may hold, from the version the
   /// form last went out as. Empty while nobody has answered.</summary>
   IReadOnlySet<string> FiledOptions =>
      Original is { } o && Ed.HasAnswers(o.Key)
         && Ed.Published?.Field(o.Key) is { } p
         ? p.Options.Select(x => x.Key).ToHashSet()
         : new HashSet<string>();

   /// <summary>The columns this table has in the version the form last went
   /// out as.</summary>
   IReadOnlySet<string> PublishedColumns =>
      Original is { } o && Ed.Published?.Field(o.Key) is { } p
         ? p.Sub.Select(c => c.Key).ToHashSet()
         : new HashSet<string>();

   /// <summary>The note under Height. Only one field on a form can fill the
   /// panel.</summary>
   string FillNote => Ed.OtherFill(Original?.Key) is { } other
      ? _f.Size == FormTextSize.Fill
         ? $"{FormDesignWords.RowLabel(other)} fills the panel now. Saving sets that one back to Medium."
         : $"{FormDesignWords.RowLabel(other)} fills the panel now. Choosing it here sets that one back to Medium."
      : _f.Size == FormTextSize.Fill
         ? "It takes the height left in the panel and scrolls inside itself. Only one field on a form can."
         : "One long text field on a form can take the height left in the panel.";

   /// <summary>
   /// The footer text depends on whether filed forms answer this field. The button reads "Add
   /// field" or "Save field", and the failure text appears only once Save has been tried.
   /// </summary>
   FdFoot Foot
   {
      get
      {
         // True only for an existing field that Ed reports as having answers. A new field is never
         // keyed.
         var keyed = Original is { } o && Ed.HasAnswers(o.Key);
         return new(
            keyed
               ? "Filed forms hold an answer to this field. They keep the version they were filed on."
               : "Nobody has answered this field yet.",
            IsNew ? "Add field" : "Save field",
            true)
         {
            Failure = _tried ? Missing : null
         };
      }
   }

   // ---------- actions ----------


   /// <summary>Set once Save has been tried, so what is missing shows only then.</summary>
   bool _tried;

   /// <summary>
   /// The checks run in order and the first one that fails gives the message. For example, a choice
   /// field with a blank label and no choices reports the missing label first. Kinds that use a
   /// shared OptionsList skip the choices check. A quiz needs its question, at least two non-blank
   /// answers, and a correct key that matches a non-blank answer. A Shown rule that is not Always
   /// and has no ticked values also blocks saving.
   /// </summary>
   string? Missing =>
      _f.Label.Trim().Length == 0 && _f.Kind is not (FormFieldKind.Quiz or FormFieldKind.Paragraph or FormFieldKind.Ack)
         ? "Every question needs a label."
         : FormFieldTraits.HasOptions(_f.Kind) && _f.OptionsList == null && !_f.Options.Any(o => o.Label.Trim().Length > 0)
         ? "It needs at least one choice."
         : _f.Kind == FormFieldKind.Table && !_f.Sub.Any(c => c.Label.Trim().Length > 0)
         ? "It needs at least one column."
         : _f.Kind == FormFieldKind.Hazard && _f.Skips?.Sections is { Count: 0 }
         ? "Tick the sections it skips, or choose Never."
         : _f.Kind == FormFieldKind.Quiz && string.IsNullOrWhiteSpace(_f.Quiz?.Question)
         ? "It needs its question."
         : _f.Kind == FormFieldKind.Quiz && _f.Options.Count(o => o.Label.Trim().Length > 0) < 2
         ? "It needs two answers or more."
         : _f.Kind == FormFieldKind.Quiz && !_f.Options.Any(o => o.Label.Trim().Length > 0 && _f.Quiz!.Correct.Contains(o.Key))
         ? "Tick the right answer."
         : _f.When is { Any: false, Values.Count: 0 }
         ? "Under Shown, tick the answers that show it, or choose Always."
         : null;

   /// <summary>
   /// This is the only place _f changes after the drawer opens. Each callback that calls it comes
   /// through an EventCallback, so the drawer renders again afterwards.
   /// </summary>
   void Set(FormFieldDef f) { _f = f; _dirty = true; }

   /// <summary>
   /// Empty help text is stored as null. Nothing is trimmed here.
   /// </summary>
   void SetHelp(ChangeEventArgs e) => Set(_f with { Help = Text(e) is { Length: > 0 } t ? t : null });

   /// <summary>
   /// Only a boolean true from the checkbox turns the option on. Any other value turns it off.
   /// </summary>
   void SetOfferClientPlans(ChangeEventArgs e) => Set(_f with { OfferClientPlans = e.Value is true });

   /// <summary>A limit that is not a whole number above zero means none.</summary>
   void SetMaxLength(ChangeEventArgs e) =>
      Set(_f with { MaxLength = int.TryParse(Text(e), out var n) && n > 0 ? n : null });

   /// <summary>
   /// Trimmed, and blank is stored as null. For example, a box holding "  000-000  " is stored as
   /// "000-000".
   /// </summary>
   void SetFormat(ChangeEventArgs e) => Set(_f with { Format = Text(e).Trim() is { Length: > 0 } t ? t : null });

   /// <summary>
   /// The unit is trimmed, and blank is stored as null.
   /// </summary>
   void SetUnit(ChangeEventArgs e) => Set(_f with { Unit = Text(e).Trim() is { Length: > 0 } t ? t : null });

   /// <summary>
   /// Not trimmed, because the values come from the option list. The empty "Nothing" option gives
   /// null.
   /// </summary>
   void SetMaps(ChangeEventArgs e) => Set(_f with { Maps = Text(e) is { Length: > 0 } t ? t : null });

   /// <summary>
   /// The standard is trimmed, and blank is stored as null.
   /// </summary>
   void SetStandard(ChangeEventArgs e) => Set(_f with { Standard = Text(e).Trim() is { Length: > 0 } t ? t : null });

   /// <summary>
   /// Parses the raw value. Anything that is not a whole number, such as the empty value of None,
   /// gives null.
   /// </summary>
   void SetPolicy(ChangeEventArgs e) =>
      Set(_f with { PolicyId = int.TryParse(e.Value?.ToString(), out var id) ? id : null });

   /// <summary>
   /// Stores "submit" or a step key as it is. The empty "Not required" option gives null.
   /// </summary>
   void SetRequired(ChangeEventArgs e) => Set(_f with { Required = Text(e) is { Length: > 0 } t ? t : null });


   /// <summary>
   /// Rebuilds the list from StaffBands, so levels stay in band order and any level outside the
   /// bands is dropped. For example, with X ticked, ticking Y gives every band that is Y or already
   /// ticked, so [X, Y] in band order.
   /// </summary>
   void SetLevel(AuthorityLevel level, bool on) => Set(_f with
   {
      AuthorityLevels = [.. StaffBands
           .Select(b => b.Level)
           .Where(l => l == level ? on : _f.AuthorityLevels.Contains(l))],
   });

   /// <summary>Resets the kind-specific details and rebuilds the subfields.</summary>
   void SetKind(FormFieldKind k) => Set(_f with
   {
      Kind = k,
      Half = _f.Half && FormFieldTraits.Halfable(k),
      Size = k == FormFieldKind.LongText ? _f.Size ?? FormTextSize.Medium : null,
      MaxLength = FormFieldTraits.IsText(k) ? _f.MaxLength : null,
      Format = k == FormFieldKind.Text ? _f.Format : null,
      Unit = k == FormFieldKind.Number ? _f.Unit : null,
      Limits = null,
      Options = FormFieldTraits.HasOptions(k) ? _f.Options
               : k == FormFieldKind.Quiz ? [new FormOptionDef("a1", ""), new FormOptionDef("a2", "")]
               : [],
      OptionsList = FormFieldTraits.HasOptions(k) ? _f.OptionsList : null,
      Default = FormFieldTraits.HasOptions(k) ? _f.Default : null,
      Sub = k == FormFieldKind.Table
               ? (_f.Sub.Count > 0 ? _f.Sub : [new FormFieldDef { Kind = FormFieldKind.Text }])
               : [],
      Quiz = k == FormFieldKind.Quiz ? _f.Quiz ?? new FormQuizQuestionDef() : null,
      // A text block and a tick have no answer to show in the list.
      Detail = _f.Detail && k is not (FormFieldKind.Paragraph or FormFieldKind.Ack),
      HazardOn = k == FormFieldKind.Hazard ? _f.HazardOn ?? "yes" : null,
      Skips = k == FormFieldKind.Hazard ? _f.Skips : null,
      AuthorityLevels = k == FormFieldKind.Person ? _f.AuthorityLevels : [],
   });

   /// <summary>
   /// The footer's save button calls this through the drawer's OnSave.
   /// </summary>
   void Save()
   {
      // While something is missing, nothing is saved and the drawer stays open. _tried makes the
      // footer show the reason on the next render.
      if (Missing is not null) { _tried = true; return; }
      // The label is trimmed. Quiz answers keep only the non-blank ones. Other options and the
      // columns are keyed by FormDesignKeys, and a column is dropped only when its label is blank
      // and it has no key yet.
      var saved = _f with
      {
         Label = _f.Label.Trim(),
         // A blank quiz answer, or a new column left blank, is dropped.
         Options = _f.Kind == FormFieldKind.Quiz ? QuizAnswers : FormDesignKeys.KeyOptions(_f.Options),
         Sub = FormDesignKeys.KeyColumns(_f.Sub.Where(c => c.Label.Trim().Length > 0 || c.Key.Length > 0)),
      };

      // A correct answer to an answer that was deleted above would say a
      // question is right when nothing given can be.
      if (saved.Quiz is { } quiz)
         saved = saved with { Quiz = quiz with { Correct = [.. quiz.Correct.Where(k => saved.Option(k) is not null)] } };

      // Hands the finished field to Ed.SaveField with the section, the Index (null when adding)
      // and After.
      Ed.SaveField(SectionIndex, Index, saved, After);
      // Reports the change through Ctx before closing, so the change is passed on before the
      // drawer goes.
      Ctx.Changed();
      Ctx.Open(null);
   }

   /// <summary>The quiz answers kept, wording trimmed. A blank one is dropped
   /// rather than saved as an answer nobody can give.</summary>
   List<FormOptionDef> QuizAnswers => [.. _f.Options
      .Where(o => o.Label.Trim().Length > 0)
      .Select(o => o with { Label = o.Label.Trim() })];

   /// <summary>The marks of the scale the field is marked on.</summary>
   string ScaleWords => _f.Scale is { } n && Ed.Body.Scales.TryGetValue(n, out var marks)
      ? string.Join(" · ", marks.Select(m => m.Score is { } s ? $"{m.Word} {s}" : m.Word))
      : "No scale";


   /// <summary>The label of the answer a condition looks at.</summary>
   string SourceLabel(string key) => Ed.Body.Field(key) is { } f
      ? FormDesignWords.RowLabel(f)
      : "an earlier answer";

   /// <summary>
   /// A null event value gives an empty string, so the setters can test Length without checking for
   /// null.
   /// </summary>
   static string Text(ChangeEventArgs e) => e.Value?.ToString() ?? string.Empty;

   /// <summary>The paragraphs as one text area: a blank line between one
   /// paragraph and the next, which is how authors already type it.</summary>
   string ParagraphText => string.Join("\n\n", _f.Paragraphs);

   /// <summary>
   /// Normalises CRLF, splits on blank lines and trims each piece, dropping any that end up empty.
   /// For example, "A\n\n\nB" splits into "A" and "\nB", and after trimming gives "A" and "B".
   /// </summary>
   static List<string> Paragraphs(string text) =>
       [.. text.Replace("\r\n", "\n").Split("\n\n", StringSplitOptions.RemoveEmptyEntries)
               .Select(p => p.Trim())
               .Where(p => p.Length > 0)];
}
