/*
 * Builds, with a hand-written render tree, the block of controls under one supervision note. The
 * top grid holds up to four selects: where the note is saved, its type, who can read it on the
 * person's notes, and who can read it here. Below that is an "Also goes to" row: an assessment
 * link for client notes, a staff review link for staff notes, and an action link for every note.
 * Most controls send their change through ChangeNoteAsync with a lambda that edits the note. The
 * action parts go through ToggleAction, SaveActionAsync and ActionPartAsync instead, with unsaved
 * wording kept in the page fields _actionDraft, _actionWhat, _actionBy and _actionDue, which hold
 * one note's draft at a time.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using Raldalio.Core.Roster;
using EvtaRel.UI.Components;
using EvtaRel.UI.Shell;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;

namespace EvtaRel.UI.Appointments.Supervision;

public partial class SupervisionPage : IDisposable
{
    /// <summary>
    /// Returns a fragment rather than markup, so p and n are read each time the fragment renders,
    /// and every handler captures this same note n.
    /// </summary>
    private RenderFragment NoteFields(ApptSupervisionPageDto p, ApptSupervisionNoteDto n) => b =>
    {
        var whose = SupervisionView.First(n.AboutName);
        // General notes get an empty list, so the note type select below has no options to show
        // for them.
        var types = n.About == SupervisionAbout.Staff ? p.StaffCategories
            : n.About == SupervisionAbout.Client ? p.ClientCategories
            : new List<ApptSupervisionOptionDto>();
        // Staff notes label the save and tier choices with the staff member's name; client notes
        // use the name taken from AboutName.
        var whoseTypes = n.About == SupervisionAbout.Staff ? p.Staff.First : whose;
        // True when the note is kept in supervision only; that hides the note type and tier
        // selects, which apply only when the note is also saved to the person's notes.
        var saveAs = n.SaveAs == SupervisionSaveAs.SupervisionOnly;

        // Each sequence number is a fixed literal for its call site. Options written inside loops
        // reuse one number per option, since the renderer diffs by sequence.
        b.OpenElement(684, "div"); b.AddAttribute(685, "class", "sv-nfld");
        b.AddAttribute(686, "role", "group");
        b.AddAttribute(687, "aria-label",
            "Where it is saved, its type, who can read it and where else it goes");

        b.OpenElement(688, "div"); b.AddAttribute(689, "class", "sv-fgrid");
        // A General note has no person whose notes it could go to, so the save choice is left out.
        if (n.About != SupervisionAbout.General)
        {
            b.OpenElement(690, "label"); b.AddAttribute(691, "class", "sv-fld");
            b.AddMarkupContent(692, "<span class=\"sv-lb\">Save to</span>\r\n                        ");
            b.OpenElement(693, "select"); b.AddAttribute(694, "class", "sv-inp");
            b.AddAttribute(695, "value", Str(saveAs));
            b.AddAttribute(696, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                (ChangeEventArgs e) => ChangeNoteAsync(n, r => r.SupervisionOnly = e.Value as string == Str(true))));
            foreach (var (key, label) in SupervisionView.SaveToOptions(whoseTypes + "'s"))
            { b.OpenElement(697, "option"); b.AddAttribute(698, "value", Str(key)); b.AddContent(699, label); b.CloseElement(); }
            b.CloseElement(); b.CloseElement();
        }
        if (n.About != SupervisionAbout.General && !saveAs && types.Count > 0)
        {
            b.OpenElement(700, "label"); b.AddAttribute(701, "class", "sv-fld");
            b.AddMarkupContent(702, "<span class=\"sv-lb\">Note type</span>\r\n                        ");
            b.OpenElement(703, "select"); b.AddAttribute(704, "class", "sv-inp");
            // When the note has no category, the select shows DefaultCategory of the list, or
            // nothing when that is null too. The shown default is written to the note only once
            // the user changes the select.
            b.AddAttribute(705, "value", (n.NoteCategoryId
                ?? SupervisionView.DefaultCategory(types))?.ToString() ?? "");
            b.AddAttribute(706, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                (ChangeEventArgs e) => ChangeNoteAsync(n, r =>
                    r.NoteCategoryId = int.TryParse(e.Value as string, out var c) ? c : null)));
            foreach (var t in types)
            { b.OpenElement(707, "option"); b.AddAttribute(708, "value", t.Id); b.AddContent(709, t.Name); b.CloseElement(); }
            b.CloseElement(); b.CloseElement();
        }
        // The Tiers.Count check also guards the p.Tiers[0] fallback on the next lines from an
        // empty list.
        if (n.About != SupervisionAbout.General && !saveAs && p.Tiers.Count > 0)
        {
            b.OpenElement(710, "label"); b.AddAttribute(711, "class", "sv-fld");
            b.OpenElement(712, "span"); b.AddAttribute(713, "class", "sv-lb");
            b.AddContent(714, "Who can read it on "); b.AddContent(715, whoseTypes);
            b.AddContent(716, "'s notes"); b.CloseElement();
            b.AddMarkupContent(717, "\r\n                        ");
            b.OpenElement(718, "select"); b.AddAttribute(719, "class", "sv-inp");
            // A note with no tier shows the first tier listed, though nothing is stored until a
            // change.
            b.AddAttribute(720, "value", (n.NoteTierId ?? p.Tiers[0].Id).ToString());
            b.AddAttribute(721, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                (ChangeEventArgs e) => ChangeNoteAsync(n, r =>
                    r.NoteTierId = int.TryParse(e.Value as string, out var t) ? t : null)));
            foreach (var t in p.Tiers)
            { b.OpenElement(722, "option"); b.AddAttribute(723, "value", t.Id); b.AddContent(724, t.Name); b.CloseElement(); }
            b.CloseElement(); b.CloseElement();
        }
        b.OpenElement(725, "label"); b.AddAttribute(726, "class", "sv-fld");
        b.AddMarkupContent(727, "<span class=\"sv-lb\">Who can read it here</span>\r\n                    ");
        b.OpenElement(728, "select"); b.AddAttribute(729, "class", "sv-inp");
        b.AddAttribute(730, "value", (int)n.ReadBy);
        b.AddAttribute(731, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
            (ChangeEventArgs e) => ChangeNoteAsync(n, r => r.ReadBy = (SupervisionReadBy)int.Parse((string)e.Value!))));
        foreach (var (value, label) in SupervisionView.ReadOptions(n, p.Staff.First))
        { b.OpenElement(732, "option"); b.AddAttribute(733, "value", (int)value); b.AddContent(734, label); b.CloseElement(); }
        b.CloseElement(); b.CloseElement();
        b.CloseElement();

        b.AddMarkupContent(735, "\r\n            ");
        b.AddMarkupContent(736, "<span class=\"sv-lb\">Also goes to</span>\r\n            ");
        b.OpenElement(737, "div"); b.AddAttribute(738, "class", "sv-tiles");
        // Client and staff notes each get one extra link tile; a General note gets neither, and
        // all three get the action tile further down.
        if (n.About == SupervisionAbout.Client)
        {
            b.OpenElement(739, "div"); b.AddAttribute(740, "class", "sv-lnk");
            b.OpenElement(741, "label"); b.AddAttribute(742, "class", "sv-tick");
            b.OpenElement(743, "input"); b.AddAttribute(744, "type", "checkbox");
            b.AddAttribute(745, "checked", n.ToAssessment);
            b.AddAttribute(746, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                (ChangeEventArgs e) => ChangeNoteAsync(n, r =>
                {
                    // A checkbox change carries a bool, so only a true tick counts. Unticking also
                    // drops the chosen goal, so no goal stays behind on a link that is off.
                    r.ToAssessment = e.Value is true;
                    if (!r.ToAssessment) r.GoalId = null;
                })));
            b.CloseElement();
            b.OpenElement(747, "span"); b.AddAttribute(748, "class", "sv-v");
            b.AddContent(749, whose); b.AddContent(750, "'s next MyPlan assessment");
            b.CloseElement();
            b.CloseElement();
            b.AddMarkupContent(751, "\r\n                        ");
            b.OpenElement(752, "span"); b.AddAttribute(753, "class", "sv-k sv-lnkw");
            b.AddContent(754, SupervisionView.AssessmentWords(whose));
            b.CloseElement();
            // The goal select appears only while the assessment box is ticked.
            if (n.ToAssessment)
            {
                b.OpenElement(755, "span"); b.AddAttribute(756, "class", "sv-lnko");
                b.OpenElement(757, "select"); b.AddAttribute(758, "class", "sv-inp");
                b.AddAttribute(759, "value", n.GoalId?.ToString() ?? "");
                b.AddAttribute(760, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                    (ChangeEventArgs e) => ChangeNoteAsync(n, r =>
                        r.GoalId = int.TryParse(e.Value as string, out var g) ? g : null)));
                b.AddAttribute(761, "aria-label", "Which goal");
                // This first option stands for no particular goal. Its value does not parse as an
                // int, so choosing it sets GoalId to null.
                b.OpenElement(762, "option"); b.AddAttribute(763, "value"); b.AddContent(764, "The assessment as a whole");
                b.CloseElement();
                foreach (var g in n.GoalOptions)
                { b.OpenElement(765, "option"); b.AddAttribute(766, "value", g.Id); b.AddContent(767, g.Name); b.CloseElement(); }
                b.CloseElement();
                b.CloseElement();
            }
            b.CloseElement();
        }
        else if (n.About == SupervisionAbout.Staff)
        {
            b.OpenElement(768, "div"); b.AddAttribute(769, "class", "sv-lnk");
            b.OpenElement(770, "label"); b.AddAttribute(771, "class", "sv-tick");
            b.OpenElement(772, "input"); b.AddAttribute(773, "type", "checkbox");
            b.AddAttribute(774, "checked", n.ToReview);
            b.AddAttribute(775, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                (ChangeEventArgs e) => ChangeNoteAsync(n, r =>
                {
                    // Unticking clears the competency, so ticking again later starts from the
                    // first competency listed once more.
                    r.ToReview = e.Value is true;
                    // A first tick takes the first competency listed.
                    if (r.ToReview) r.Competency ??= p.Competencies.FirstOrDefault();
                    else r.Competency = null;
                })));
            b.CloseElement();
            b.OpenElement(776, "span"); b.AddAttribute(777, "class", "sv-v");
            b.AddContent(778, p.Staff.First); b.AddContent(779, "'s staff review");
            b.CloseElement();
            b.CloseElement();
            b.AddMarkupContent(780, "\r\n                        ");
            b.OpenElement(781, "span"); b.AddAttribute(782, "class", "sv-k sv-lnkw");
            b.AddContent(783, "A note to the staff review is an HR record: only those who can read ");
            b.AddContent(784, p.Staff.First);
            b.AddContent(785, "'s reviews read it there.");
            b.CloseElement();
            if (n.ToReview)
            {
                b.OpenElement(786, "span"); b.AddAttribute(787, "class", "sv-lnko");
                b.OpenElement(788, "select"); b.AddAttribute(789, "class", "sv-inp");
                // A null competency shows as an empty value.
                b.AddAttribute(790, "value", n.Competency ?? "");
                b.AddAttribute(791, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                    (ChangeEventArgs e) => ChangeNoteAsync(n, r => r.Competency = e.Value as string)));
                b.AddAttribute(792, "aria-label", "Which competency");
                foreach (var c in p.Competencies)
                { b.OpenElement(793, "option"); b.AddAttribute(794, "value", c); b.AddContent(795, c); b.CloseElement(); }
                b.CloseElement();
                b.CloseElement();
            }
            b.CloseElement();
        }
        // The box shows as ticked when the note already has saved action wording, or when this
        // note holds the page draft even before anything is saved. ownDraft keeps another note's
        // draft fields from showing here.
        var inAction = n.ActionWhat != null || _actionDraft == n.Id;
        var ownDraft = _actionDraft == n.Id;
        b.OpenElement(796, "div"); b.AddAttribute(797, "class", "sv-lnk");
        b.OpenElement(798, "label"); b.AddAttribute(799, "class", "sv-tick");
        b.OpenElement(800, "input"); b.AddAttribute(801, "type", "checkbox");
        b.AddAttribute(802, "checked", inAction);
        b.AddAttribute(803, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
            (ChangeEventArgs e) => ToggleAction(n, e.Value is true)));
        b.CloseElement();
        b.AddMarkupContent(804, "<span class=\"sv-v\">An action</span>");
        b.CloseElement();
        b.AddMarkupContent(805, "\r\n                    ");
        b.OpenElement(806, "span"); b.AddAttribute(807, "class", "sv-k sv-lnkw");
        b.AddContent(808, SupervisionView.ActionWords(p.Staff.First));
        b.CloseElement();
        if (inAction)
        {
            b.OpenElement(809, "div"); b.AddAttribute(810, "class", "sv-act");
            // Typing only keeps the page-local draft; the change saves it.
            b.OpenElement(811, "textarea"); b.AddAttribute(812, "class", "sv-inp");
            b.AddAttribute(813, "rows", "2");
            // This note's page-local draft wins over the saved wording, so text typed but not yet
            // saved survives a re-render.
            b.AddAttribute(814, "value", (ownDraft ? _actionWhat : null) ?? n.ActionWhat);
            b.AddAttribute(815, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
                (ChangeEventArgs e) => { if (_actionDraft != n.Id) (_actionDraft, _actionBy, _actionDue) = (n.Id, null, null); _actionWhat = e.Value as string; }));
            b.AddAttribute(816, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                () => SaveActionAsync(n)));
            b.AddAttribute(817, "maxlength", "500"); b.AddAttribute(818, "placeholder", "What is to be done");
            b.AddAttribute(819, "aria-label", "What is to be done");
            b.AddAttribute(820, "spellcheck", "true"); b.AddAttribute(821, "lang", "en-NZ");
            b.CloseElement();
            b.AddMarkupContent(822, "\r\n                            ");
            b.OpenComponent<EvtaRel.UI.Components.DsGrammar>(823);
            // Gets the same draft-first text as the textarea, so it follows unsaved typing.
            b.AddComponentParameter(824, nameof(EvtaRel.UI.Components.DsGrammar.Value), (ownDraft ? _actionWhat : null) ?? n.ActionWhat);
            b.AddComponentParameter(825, nameof(EvtaRel.UI.Components.DsGrammar.Label), "What is to be done");
            b.CloseComponent();
            b.AddMarkupContent(826, "\r\n                            ");
            b.OpenElement(827, "div"); b.AddAttribute(828, "class", "sv-actr");
            b.OpenElement(829, "label"); b.AddAttribute(830, "class", "sv-fld");
            b.AddMarkupContent(831, "<span class=\"sv-lb\">Who does it</span>\r\n                                    ");
            b.OpenElement(832, "select"); b.AddAttribute(833, "class", "sv-inp");
            // Uses the same draft-first fallback as the wording: this note's drafted person,
            // otherwise the saved ActionBy.
            b.AddAttribute(834, "value", (ownDraft ? _actionBy : null) ?? n.ActionBy);
            b.AddAttribute(835, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                (ChangeEventArgs e) => ActionPartAsync(n, by: int.TryParse(e.Value as string, out var w) ? w : null)));
            foreach (var o in p.ActionPeople)
            { b.OpenElement(836, "option"); b.AddAttribute(837, "value", o.Id); b.AddContent(838, o.Name); b.CloseElement(); }
            b.CloseElement(); b.CloseElement();
            b.AddMarkupContent(839, "\r\n                                ");
            b.OpenElement(840, "label"); b.AddAttribute(841, "class", "sv-fld");
            b.AddMarkupContent(842, "<span class=\"sv-lb\">By when</span>\r\n                                    ");
            b.OpenComponent<EvtaRel.UI.Components.DsDateField<string>>(843);
            b.AddComponentParameter(844, nameof(EvtaRel.UI.Components.DsDateField<string>.Class), "sv-inp");
            // The drafted or saved due date is shown as year-month-day text, or null when neither
            // exists.
            b.AddComponentParameter(845, nameof(EvtaRel.UI.Components.DsDateField<string>.Value), ((ownDraft ? _actionDue : null) ?? n.ActionDue)?.ToString("yyyy-MM-dd"));
            b.AddComponentParameter(846, nameof(EvtaRel.UI.Components.DsDateField<string>.OnChange), EventCallback.Factory.Create<ChangeEventArgs>(this,
                (ChangeEventArgs e) => ActionPartAsync(n, due: DateTime.TryParse(e.Value as string, out var d) ? d : null)));
            b.CloseComponent();
            b.CloseElement();
            b.CloseElement();
            b.CloseElement();
        }
        // Closes, in order, the action tile, then the "Also goes to" tile row, then the whole
        // field group.
        b.CloseElement();
        b.CloseElement();

        b.CloseElement();
    };
}
