/*
 * Builds the form pieces for adding a training course in the drawer: the fields of a new course
 * draft, a "Did you mean?" choice between a listed course and a new one, and a type-and-level
 * picker for one choice. Each method returns a RenderFragment whose event callbacks write straight
 * into the caller's draft or choice object, so edits land on that shared object as the user types
 * or picks. Which fields appear depends on the chosen TrainingType: a level select only for
 * TrainingCourse and a validity select only for ExamRequirement. Required markers and data-ask
 * highlights are worked out again from the object's state on every render.
 */
using Raldalio.Application.DTOs.Training;
using Raldalio.Core.Training;
using EvtaRel.UI.Components;

using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Training;

public partial class TrainingDrawer
{
    /// <summary>
    /// Renders the new-course block for draft d and mutates d in place from its inputs. The
    /// sequence numbers passed to each builder call let the renderer match elements between
    /// renders, so they must stay unique and fixed within this file.
    /// </summary>
    private RenderFragment NewCourseFields(NewCourseDraft d) => __builder =>
    {
        __builder.OpenElement(591, "div");
        __builder.AddAttribute(592, "class", "nc");
        __builder.AddMarkupContent(593, "<div class=\"nc-h\"><span>New course</span><span class=\"dhint\">Added to Training courses when you save</span></div>\r\n            ");

        __builder.OpenElement(594, "label");
        __builder.AddAttribute(595, "class", "dfield wide");
        // A null attribute value leaves data-ask off the element, so the highlight appears only
        // while d.Missing is exactly "name".
        __builder.AddAttribute(596, "data-ask", d.Missing == "name" ? "1" : null);
        __builder.OpenElement(597, "span");
        __builder.AddAttribute(598, "class", "dlabrow");
        __builder.AddMarkupContent(599, "<span class=\"dlab\">Name</span>");
        // The tag badge is rendered only when NameTag has a value; the pattern match also binds it
        // for use inside.
        if (d.NameTag is { } nameTag)
        {
            __builder.OpenElement(600, "span");
            __builder.AddAttribute(601, "class", "dtag");
            __builder.AddContent(602, nameTag);
            __builder.CloseElement();
        }
        // Whitespace counts as empty here, so a name of "   " still shows the Required marker.
        if (d.Name.Trim().Length == 0)
        {
            __builder.AddMarkupContent(603, "<span class=\"nc-req\">Required</span>");
        }
        __builder.CloseElement();
        __builder.AddMarkupContent(604, "\r\n                ");
        __builder.OpenElement(605, "input");
        __builder.AddAttribute(606, "value", d.Name);
        __builder.AddAttribute(607, "placeholder", d.NamePlaceholder);
        __builder.AddAttribute(608, "maxlength", "200");
        // Uses oninput rather than onchange, so d.Name follows every keystroke; a null event value
        // becomes an empty string so Name never turns null from this input.
        __builder.AddAttribute(609, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
            (ChangeEventArgs e) => d.Name = e.Value?.ToString() ?? string.Empty));
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(610, "\r\n            ");

        __builder.OpenElement(611, "label");
        __builder.AddAttribute(612, "class", "dfield wide");
        __builder.OpenElement(613, "span");
        __builder.AddAttribute(614, "class", "dlabrow");
        __builder.AddMarkupContent(615, "<span class=\"dlab\">Provider</span>");
        if (d.ProviderTag is { } providerTag)
        {
            __builder.OpenElement(616, "span");
            __builder.AddAttribute(617, "class", "dtag");
            __builder.AddContent(618, providerTag);
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.AddMarkupContent(619, "\r\n                ");
        __builder.OpenElement(620, "input");
        __builder.AddAttribute(621, "value", d.Provider);
        // Ties the input to a datalist with id tr-providers, which must exist elsewhere on the
        // page for suggestions to show.
        __builder.AddAttribute(622, "list", "tr-providers");
        __builder.AddAttribute(623, "maxlength", "100");
        __builder.AddAttribute(624, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
            (ChangeEventArgs e) => d.Provider = e.Value?.ToString() ?? string.Empty));
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(625, "\r\n            ");

        __builder.OpenElement(626, "div");
        __builder.AddAttribute(627, "class", "dfield wide");
        __builder.OpenElement(628, "span");
        __builder.AddAttribute(629, "class", "dlabrow");
        __builder.AddMarkupContent(630, "<span class=\"dlab\">Type</span>");
        if (d.TypeTag is { } typeTag)
        {
            __builder.OpenElement(631, "span");
            __builder.AddAttribute(632, "class", "dtag");
            __builder.AddContent(633, typeTag);
            __builder.CloseElement();
        }
        // Type has no default; the Required marker stays until a segment is picked.
        if (d.Type is null)
        {
            __builder.AddMarkupContent(634, "<span class=\"nc-req\">Required</span>");
        }
        __builder.CloseElement();
        __builder.AddMarkupContent(635, "\r\n                ");
        __builder.OpenComponent<DsSegment>(636);
        __builder.AddComponentParameter(637, "Options", TypeOptions);
        // The segment works in strings: the enum is sent as its member name and parsed back with
        // Enum.Parse, so every value in TypeOptions must be a TrainingType member name or the
        // parse throws.
        __builder.AddComponentParameter(638, "Value", d.Type?.ToString());
        __builder.AddComponentParameter(639, "ValueChanged", EventCallback.Factory.Create<string>(this,
            (string v) => d.Type = Enum.Parse<TrainingType>(v)));
        __builder.AddComponentParameter(640, "AriaLabel", "Type of the new course");
        __builder.AddComponentParameter(641, "Fill", true);
        __builder.CloseComponent();
        __builder.CloseElement();

        // Switching Type away from TrainingCourse hides this field but leaves any d.Level already
        // chosen on the draft.
        if (d.Type == TrainingType.TrainingCourse)
        {
            __builder.OpenElement(642, "label");
            __builder.AddAttribute(643, "class", "dfield wide");
            __builder.AddAttribute(644, "data-ask", d.Missing == "level" ? "1" : null);
            __builder.OpenElement(645, "span");
            __builder.AddAttribute(646, "class", "dlabrow");
            __builder.AddMarkupContent(647, "<span class=\"dlab\">Counts as level</span>");
            if (d.LevelTag is { } levelTag)
            {
                __builder.OpenElement(648, "span");
                __builder.AddAttribute(649, "class", "dtag");
                __builder.AddContent(650, levelTag);
                __builder.CloseElement();
            }
            if (d.Level is null)
            {
                __builder.AddMarkupContent(651, "<span class=\"nc-req\">Required</span>");
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(652, "\r\n                    ");
            __builder.OpenElement(653, "select");
            // A null level maps to "", which selects the placeholder option below.
            __builder.AddAttribute(654, "value", d.Level?.ToString() ?? "");
            __builder.AddAttribute(655, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                (ChangeEventArgs e) => d.Level = int.TryParse(e.Value?.ToString(), out var v) ? v : (int?)null));
            __builder.OpenElement(656, "option");
            // An empty value attribute gives this option the value "" that the change handler
            // reads as no level.
            __builder.AddAttribute(657, "value");
            __builder.AddContent(658, "Choose the level");
            __builder.CloseElement();
            // Option values are the level numbers themselves and the labels come from LevelWord,
            // so the parse in the change handler gets back the same number that was listed.
            foreach (var level in TrainingWords.Levels)
            {
                __builder.OpenElement(659, "option");
                __builder.AddAttribute(660, "value", level);
                __builder.AddContent(661, TrainingWords.LevelWord(level));
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
        }

        // Only exam requirements carry a validity period; this select has no placeholder, so some
        // period is always shown.
        if (d.Type == TrainingType.ExamRequirement)
        {
            __builder.OpenElement(662, "label");
            __builder.AddAttribute(663, "class", "dfield wide");
            __builder.AddMarkupContent(664, "<span class=\"dlab\">Valid for</span>\r\n                    ");
            __builder.OpenElement(665, "select");
            __builder.AddAttribute(666, "value", d.ValidMonths);
            __builder.AddAttribute(667, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                (ChangeEventArgs e) => d.ValidMonths = int.TryParse(e.Value?.ToString(), out var v) ? v : 24));
            // Each option is a month count from TrainingRules.ValidForMonths, labelled in years by
            // TrainingWords.Years.
            foreach (var months in TrainingRules.ValidForMonths)
            {
                __builder.OpenElement(668, "option");
                __builder.AddAttribute(669, "value", months);
                __builder.AddContent(670, TrainingWords.Years(months));
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
        }

        __builder.CloseElement();
    };

    /// <summary>
    /// Renders a two-way "Did you mean?" choice between the matched course mean and adding title as
    /// a new course. The selection lives with the caller: answer says which button is pressed and
    /// pick is called with "course" or "new" to change it.
    /// </summary>
    private RenderFragment MeanChoice(TrainingCourseDto mean, string title, string answer, Action<string> pick) => __builder =>
    {
        __builder.OpenElement(671, "div");
        __builder.AddAttribute(672, "class", "nc-mean");
        __builder.AddAttribute(673, "role", "group");
        __builder.AddAttribute(674, "aria-label", "Did you mean?");
        __builder.AddMarkupContent(675, "<span class=\"dlab\">Did you mean?</span>\r\n            ");

        __builder.OpenElement(676, "button");
        __builder.AddAttribute(677, "type", "button");
        __builder.AddAttribute(678, "class", "nc-opt");
        // data-on and aria-pressed carry the same state, one for styling and one for assistive
        // technology; any answer other than "course" or "new" leaves both buttons unpressed.
        __builder.AddAttribute(679, "data-on", answer == "course" ? "1" : "0");
        __builder.AddAttribute(680, "aria-pressed", answer == "course" ? "true" : "false");
        __builder.AddAttribute(681, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => pick("course")));
        __builder.OpenElement(682, "b");
        __builder.AddContent(683, mean.Name);
        __builder.CloseElement();
        __builder.OpenElement(684, "span");
        // With no provider the line reads "On the course list"; with provider X it reads "X · on
        // the course list".
        __builder.AddContent(685, string.IsNullOrWhiteSpace(mean.Provider) ? "On the course list" : mean.Provider + " · on the course list");
        __builder.CloseElement();
        __builder.CloseElement();

        // Users who may not add courses see only the existing-course button, so pick can only
        // receive "course" from them.
        if (Viewer.CanAddCourse)
        {
            __builder.OpenElement(686, "button");
            __builder.AddAttribute(687, "type", "button");
            __builder.AddAttribute(688, "class", "nc-opt");
            __builder.AddAttribute(689, "data-on", answer == "new" ? "1" : "0");
            __builder.AddAttribute(690, "aria-pressed", answer == "new" ? "true" : "false");
            __builder.AddAttribute(691, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => pick("new")));
            __builder.AddMarkupContent(692, "<b>New course</b>");
            __builder.OpenElement(693, "span");
            __builder.AddMarkupContent(694, "Add “");
            // The title is shown trimmed; a null title renders nothing between the quotes.
            __builder.AddContent(695, title?.Trim());
            __builder.AddMarkupContent(696, "” as it is printed");
            __builder.CloseElement();
            __builder.CloseElement();
        }

        __builder.CloseElement();
    };

    /// <summary>
    /// Renders the type and level picker for a single TypeChoice, mutating choice in place. Unlike
    /// the new-course fields it has no validity select and no tag badges.
    /// </summary>
    private RenderFragment TypeChoiceFields(TypeChoice choice) => __builder =>
    {
        __builder.OpenElement(697, "div");
        __builder.AddAttribute(698, "class", "dfield");
        __builder.OpenElement(699, "span");
        __builder.AddAttribute(700, "class", "dlabrow");
        __builder.AddMarkupContent(701, "<span class=\"dlab\">Type</span>");
        if (choice.Type is null)
        {
            __builder.AddMarkupContent(702, "<span class=\"nc-req\">Required</span>");
        }
        __builder.CloseElement();
        __builder.AddMarkupContent(703, "\r\n            ");
        __builder.OpenComponent<DsSegment>(704);
        __builder.AddComponentParameter(705, "Options", TypeOptions);
        __builder.AddComponentParameter(706, "Value", choice.Type?.ToString());
        __builder.AddComponentParameter(707, "ValueChanged", EventCallback.Factory.Create<string>(this,
            (string v) => choice.Type = Enum.Parse<TrainingType>(v)));
        __builder.AddComponentParameter(708, "AriaLabel", "Type of this course");
        __builder.AddComponentParameter(709, "Fill", true);
        __builder.CloseComponent();
        __builder.CloseElement();

        // As in the new-course fields, the level is asked only for TrainingCourse and stays on
        // choice when Type changes.
        if (choice.Type == TrainingType.TrainingCourse)
        {
            __builder.OpenElement(710, "label");
            __builder.AddAttribute(711, "class", "dfield");
            // Here the highlight depends on Level being null itself, not on a Missing field, so it
            // shows until a level is chosen.
            __builder.AddAttribute(712, "data-ask", choice.Level is null ? "1" : null);
            __builder.OpenElement(713, "span");
            __builder.AddAttribute(714, "class", "dlabrow");
            __builder.AddMarkupContent(715, "<span class=\"dlab\">Counts as level</span>");
            if (choice.Level is null)
            {
                __builder.AddMarkupContent(716, "<span class=\"nc-req\">Required</span>");
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(717, "\r\n                ");
            __builder.OpenElement(718, "select");
            __builder.AddAttribute(719, "value", choice.Level?.ToString() ?? "");
            // The placeholder option sends "", which fails TryParse and clears Level to null; any
            // listed level number is stored as picked.
            __builder.AddAttribute(720, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                (ChangeEventArgs e) => choice.Level = int.TryParse(e.Value?.ToString(), out var v) ? v : (int?)null));
            __builder.OpenElement(721, "option");
            __builder.AddAttribute(722, "value");
            __builder.AddContent(723, "Choose the level");
            __builder.CloseElement();
            foreach (var level in TrainingWords.Levels)
            {
                __builder.OpenElement(724, "option");
                __builder.AddAttribute(725, "value", level);
                __builder.AddContent(726, TrainingWords.LevelWord(level));
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
        }
    };
}
