/*
 * Two Blazor components and one record for the design drawers, built with hand-written render
 * trees. FdDateLimit turns a stored date expression into a select, plus a day-count input when the
 * days mode is chosen. Every change it makes is turned back into one expression and raised through
 * ValueChanged. FdDrawer wraps a DsDrawer and passes it the host's ChildContent as the body.
 * FdFoot decides how the foot is built: with NoSaveKey set, FdDrawer builds the foot markup
 * itself; otherwise it hands the FdFoot fields to DsDrawer as parameters.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Forms.Designs.Drawers;

/// <summary>The foot's facts, carried as one value.  Every surface that answers the same
/// three questions — what blocks saving, what is saving, and what is failing — keeps them
/// in one place.
/// </summary>
public sealed record FdFoot(string Rule, string SaveLabel, bool CanSave = true,
   string DeleteLabel = null)
{
   /// <summary>
   /// Busy disables Cancel and Save in the host-saved foot and changes the Save label to
   /// "Working…"; in both branches it is also passed on to DsDrawer.
   /// </summary>
   public bool Busy { get; init; }
   public string Failure { get; init; }
   /// <summary>
   /// Picks which of FdDrawer's two render branches runs.
   /// </summary>
   public bool NoSaveKey { get; init; }
}

/// <summary>The sentence's three answers, one picker.  Its one event carries the value
/// straight away, because a date that arrives in two calls is a date two paths can race. A
/// number of days is written as a DesignDate expression — “today-7” / “today+7”.
/// </summary>
public class FdDateLimit : ComponentBase
{
   /// <summary>
   /// The select's value for the days mode; Parse returns it and Pick reads it, so it never leaves
   /// this component as a stored value.
   /// </summary>
   private const string DaysMode = "days";

   [Parameter, EditorRequired] public string Label { get; set; } = "";
   [Parameter, EditorRequired] public string Direction { get; set; } = "before";
   [Parameter, EditorRequired] public IReadOnlyList<(string key, string label)> Dates { get; set; } = Array.Empty<(string, string)>();
   /// <summary>The limit as a DesignDate expression; empty when it is off.</summary>
   [Parameter] public string Value { get; set; }
   /// <summary>Fires as soon as the choice is made; the value arrives with it.</summary>
   [Parameter] public EventCallback<string> ValueChanged { get; set; }

   protected override void BuildRenderTree(RenderTreeBuilder __builder)
   {
      // The current day count is captured here so that picking the days option from the select
      // starts from the previous count instead of resetting it.
      var (mode, days) = Parse(Value);
      __builder.OpenElement(0, "span");
      __builder.AddAttribute(1, "class", "fd-f");
      __builder.OpenElement(2, "span");
      __builder.AddAttribute(3, "class", "fd-fh");
      __builder.AddContent(4, Label);
      __builder.CloseElement();

      __builder.OpenElement(5, "select");
      __builder.AddAttribute(6, "class", "fd-in");
      __builder.AddAttribute(7, "aria-label", Label);
      // Raises the chosen option with the captured days. Moving from "Any date" to the days mode
      // gives days = 1, so the value raised is "today-1" or "today+1".
      __builder.AddAttribute(8, "onchange",
         EventCallback.Factory.Create<ChangeEventArgs>(this, e => Pick(e.Value?.ToString(), days)));

      __builder.OpenElement(9, "option");
      __builder.AddAttribute(10, "value");
      // Blazor leaves out an attribute whose value is null, so only the matching option carries
      // "selected".
      __builder.AddAttribute(11, "selected", mode == "" ? "selected" : null);
      __builder.AddContent(12, "Any date");
      __builder.CloseElement();

      __builder.OpenElement(13, "option");
      __builder.AddAttribute(14, "value", "today");
      __builder.AddAttribute(15, "selected", mode == "today" ? "selected" : null);
      __builder.AddContent(16, "Today");
      __builder.CloseElement();

      __builder.OpenElement(17, "option");
      __builder.AddAttribute(18, "value", DaysMode);
      __builder.AddAttribute(19, "selected", mode == DaysMode ? "selected" : null);
      __builder.AddContent(20, "A number of days " + Direction + " today");
      __builder.CloseElement();

      // Every option in the loop reuses sequence numbers 21 to 24, which is how Blazor expects
      // repeated frames from one loop to be numbered.
      foreach (var d in Dates)
      {
         __builder.OpenElement(21, "option");
         __builder.AddAttribute(22, "value", d.key);
         __builder.AddAttribute(23, "selected", mode == d.key ? "selected" : null);
         __builder.AddContent(24, d.label);
         __builder.CloseElement();
      }
      __builder.CloseElement();

      // The number input exists only in the days mode; other modes carry no count.
      if (mode == DaysMode)
      {
         __builder.OpenElement(25, "span");
         __builder.AddAttribute(26, "class", "fd-nrow");
         __builder.OpenElement(27, "input");
         __builder.AddAttribute(28, "class", "fd-in fd-in-num");
         __builder.AddAttribute(29, "type", "number");
         __builder.AddAttribute(30, "min", "1");
         __builder.AddAttribute(31, "aria-label", Label + ": days " + Direction + " today");
         // Parse keeps only the magnitude, so the box always shows a positive number, and
         // Direction supplies the sign.
         __builder.AddAttribute(32, "value", (object)days);
         // Empty, non-numeric, zero or negative entries keep the previous count. Typing "0" when
         // days is 3 raises "today-3" again when Direction is "before".
         __builder.AddAttribute(33, "onchange",
            EventCallback.Factory.Create<ChangeEventArgs>(this,
               e => Pick(DaysMode, int.TryParse(e.Value?.ToString(), out var n) && n > 0 ? n : days)));
         __builder.CloseElement();
         __builder.OpenElement(34, "span");
         __builder.AddAttribute(35, "class", "fd-k");
         __builder.AddContent(36, "days " + Direction + " today");
         __builder.CloseElement();
         __builder.CloseElement();
      }
      __builder.CloseElement();
   }

   /// <summary>
   /// Reads an expression back into a select mode and a day count. Null or empty gives ("", 1) and
   /// "today" gives ("today", 1). For "today-7", Substring(6) skips "today" and the sign, so "7"
   /// parses and the result is ("days", 7). Any other text is returned as its own mode with 1, so
   /// it matches a Dates key.
   /// </summary>
   private static (string mode, int days) Parse(string v)
   {
      if (string.IsNullOrEmpty(v))
         return ("", 1);
      if (v == "today")
         return ("today", 1);
      // “today-7” / “today+7” — DesignDate's own day arithmetic, read back.
      if (v.StartsWith("today", StringComparison.Ordinal)
         && int.TryParse(v.Substring(6), out var n))
         return (DaysMode, n);
      return (v, 1);   // a saved date key
   }

   /// <summary>
   /// Maps a mode back to the stored form. "" raises null (off), and any date key passes through
   /// unchanged. In the days mode, Direction "before" builds "today-{days}", and any other
   /// Direction builds "today+{days}".
   /// </summary>
   private Task Pick(string mode, int days)
      => ValueChanged.InvokeAsync(mode switch
      {
         ""       => null,
         "today"  => "today",
         DaysMode => Direction == "before" ? $"today-{days}" : $"today+{days}",
         _        => mode
      });
}

/// <summary>The drawer's surface, carried once: glass head (Dirty pins it); the foot's
/// surfaces; the tour. ChildContent is the work's own body. Fill stretches that body for
/// hosts that render their own rows. A host that sets NoSaveKey carries its own foot and
/// answers OnSave / OnClose itself.
/// </summary>
public class FdDrawer : ComponentBase
{
   [Parameter, EditorRequired] public string Eyebrow { get; set; } = "";
   [Parameter, EditorRequired] public string Title { get; set; } = "";
   [Parameter] public bool Dirty { get; set; }
   [Parameter] public string Tour { get; set; }
   /// <summary>The foot's facts as one value — kept together so no surface re-derives the
   /// rule; read and rewritten as one piece.
   /// </summary>
   [Parameter, EditorRequired] public FdFoot Foot { get; set; } = new("", null);
   /// <summary>
   /// Wired to the Save button in either branch. OnDelete only reaches DsDrawer in the second
   /// branch.
   /// </summary>
   [Parameter] public EventCallback OnSave { get; set; }
   [Parameter] public EventCallback OnDelete { get; set; }
   [Parameter, EditorRequired] public EventCallback OnClose { get; set; }
   [Parameter] public RenderFragment ChildContent { get; set; }
   [Parameter] public bool Fill { get; set; }

   protected override void BuildRenderTree(RenderTreeBuilder __builder)
   {
      // The two branches use separate sequence ranges (0–41 and 42–64), so the diff treats them as
      // different frames when NoSaveKey changes.
      if (Foot.NoSaveKey)
      {
         // Host-saved: ChildContent is the panel's own body, the foot is carried too.
         __builder.OpenComponent<DsDrawer>(0);
         __builder.AddComponentParameter(1, "Open", true);
         __builder.AddComponentParameter(2, "OnClose", EventCallback.Factory.Create(this, OnClose));
         __builder.AddComponentParameter(3, "Kicker", Eyebrow);
         __builder.AddComponentParameter(4, "Title", Title);
         __builder.AddComponentParameter(5, "Wide", 1);
         __builder.AddComponentParameter(6, "Class", "fd-drawer");
         __builder.AddComponentParameter(7, "Tour", Tour);
         __builder.AddComponentParameter(8, "Dirty", Dirty);
         __builder.AddComponentParameter(9, "DirtyLine", "What you changed in this panel is not in the draft yet.");
         __builder.AddComponentParameter(10, "Busy", Foot.Busy);
         // Both branches wrap ChildContent in the same fd-dbody div, and data-fill appears only
         // when Fill is true.
         __builder.AddAttribute(11, "Body", (RenderFragment)(body =>
         {
            body.OpenElement(12, "div");
            body.AddAttribute(13, "class", "fd-dbody");
            body.AddAttribute(14, "data-fill", Fill ? "1" : null);
            body.AddContent(15, ChildContent);
            body.CloseElement();
         }));
         __builder.AddAttribute(16, "Foot", (RenderFragment)(foot =>
         {
            foot.OpenElement(17, "div");
            foot.AddAttribute(18, "class", "dfoot");
            // The alert block renders only for a non-empty Failure; null and "" both skip it.
            if (Foot.Failure is { Length: > 0 } failure)
            {
               foot.OpenElement(19, "div");
               foot.AddAttribute(20, "class", "derr");
               foot.AddAttribute(21, "role", "alert");
               foot.AddMarkupContent(22, "<span aria-hidden=\"true\">▲</span>");
               foot.OpenElement(23, "span");
               foot.AddContent(24, failure);
               foot.CloseElement();
               foot.CloseElement();
            }
            foot.OpenElement(25, "span");
            foot.AddAttribute(26, "class", "fd-frule");
            foot.AddContent(27, Foot.Rule);
            foot.CloseElement();
            foot.OpenElement(28, "div");
            foot.AddAttribute(29, "class", "dfoot-row");
            foot.OpenElement(30, "button");
            foot.AddAttribute(31, "type", "button");
            foot.AddAttribute(32, "class", "dcancel");
            // While Busy, Cancel is disabled too, so the drawer cannot be closed from the foot in
            // the middle of an operation.
            foot.AddAttribute(33, "disabled", Foot.Busy);
            foot.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClose));
            // With no SaveLabel there is nothing to cancel, so the one button reads "Close". The
            // default Foot, new("", null), ends up here.
            foot.AddContent(35, Foot.SaveLabel == null ? "Close" : "Cancel");
            foot.CloseElement();
            // The Save button exists only when SaveLabel is set.
            if (Foot.SaveLabel is { } save)
            {
               foot.OpenElement(36, "button");
               foot.AddAttribute(37, "type", "button");
               foot.AddAttribute(38, "class", "dsave");
               // Disabled when CanSave is false or while Busy, so a second click cannot start a
               // second save.
               foot.AddAttribute(39, "disabled", !Foot.CanSave || Foot.Busy);
               foot.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSave));
               foot.AddContent(41, Foot.Busy ? "Working…" : save);
               foot.CloseElement();
            }
            foot.CloseElement();
            foot.CloseElement();
         }));
         __builder.CloseComponent();
         return;
      }

      // Default branch: DsDrawer receives the foot facts as plain parameters and builds its own
      // foot from them.
      __builder.OpenComponent<DsDrawer>(42);
      __builder.AddComponentParameter(43, "Open", true);
      __builder.AddComponentParameter(44, "OnClose", EventCallback.Factory.Create(this, OnClose));
      __builder.AddComponentParameter(45, "Kicker", Eyebrow);
      __builder.AddComponentParameter(46, "Title", Title);
      __builder.AddComponentParameter(47, "Wide", 1);
      __builder.AddComponentParameter(48, "Class", "fd-drawer");
      __builder.AddComponentParameter(49, "Tour", Tour);
      __builder.AddComponentParameter(50, "Dirty", Dirty);
      __builder.AddComponentParameter(51, "DirtyLine", "What you changed in this panel is not in the draft yet.");
      __builder.AddComponentParameter(52, "SaveLabel", Foot.SaveLabel);
      __builder.AddComponentParameter(53, "CanSave", Foot.CanSave);
      __builder.AddComponentParameter(54, "Busy", Foot.Busy);
      __builder.AddComponentParameter(55, "Failure", Foot.Failure);
      __builder.AddComponentParameter(56, "Rule", Foot.Rule);
      // Only this branch passes DeleteLabel and OnDelete; the host-saved foot above renders no
      // delete button.
      __builder.AddComponentParameter(57, "DeleteLabel", Foot.DeleteLabel);
      __builder.AddComponentParameter(58, "OnDelete", EventCallback.Factory.Create(this, OnDelete));
      __builder.AddComponentParameter(59, "OnSave", EventCallback.Factory.Create(this, OnSave));
      __builder.AddAttribute(60, "Body", (RenderFragment)(body =>
      {
         body.OpenElement(61, "div");
         body.AddAttribute(62, "class", "fd-dbody");
         body.AddAttribute(63, "data-fill", Fill ? "1" : null);
         body.AddContent(64, ChildContent);
         body.CloseElement();
      }));
      __builder.CloseComponent();
   }
}
