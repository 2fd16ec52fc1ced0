/*
 * Builds the health and disability tab as a hand-written Blazor render tree from a ProfileHealth
 * record and a cascaded ProfileContext. When a record exists, it emits four cards in order:
 * disabilities, medical conditions, mental health (or a lock card in its place), then allergies.
 * Otherwise it emits a single starter card of add buttons. Row fragments are built per entry and
 * poured into two columns by Split. Every control calls back into the shared context: Edit with a
 * scope string, Remove with the row object, SetPrimary, or the send and withdraw request
 * callbacks. Whether edit controls render depends on Ctx.CanEdit, or on an explicit gate that
 * replaces it.
 */
using EvtaRel.UI.Components;
using Raldalio.Client.Profile;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Profile;

/// <summary>
/// Health and disability tab: disabilities, medical conditions, mental
/// health and allergies, each split across two columns.
/// </summary>
/// <remarks>
/// When mental-health data is withheld from the viewer, a lock card lets them
/// request access or withdraw a request rather than the section disappearing.
/// </remarks>
public class ProfileHealthTab : ComponentBase
{
    /// <summary>The person's health record.</summary>
    [Parameter, EditorRequired] public ProfileHealth Health { get; set; } = default!;

    /// <summary>The screen's shared context.</summary>
    [CascadingParameter] public ProfileContext Ctx { get; set; } = default!;

    /// <summary>
    /// Sequence numbers are literal constants tied to each source position, because the Blazor diff
    /// matches frames by them. Inside a loop, the same number is reused on every iteration. If a
    /// number is renumbered or shared between different positions, the diff can mismatch elements
    /// and reuse the wrong DOM nodes.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // The populated branch ends with an early return, so the four cards and the starter card
        // are never emitted together for one render.
        if (Health.HasHealthRecord)
        {
            // Disabilities
            __builder.OpenElement(0, "section");
            __builder.AddAttribute(1, "class", "pcard");
            __builder.OpenComponent<DsCardHead>(2);
            __builder.AddComponentParameter(3, "Title", "Disabilities");
            // Count is given the real number only when there are entries and null otherwise. Three
            // disabilities pass 3; an empty list passes null rather than 0.
            __builder.AddComponentParameter(4, "Count", Health.Disabilities.Count > 0 ? Health.Disabilities.Count : (int?)null);
            // The Actions fragment just hosts AddButton. AddButton checks Ctx.CanEdit itself when
            // the fragment renders, so viewers without edit rights get an empty actions slot.
            __builder.AddComponentParameter(5, "Actions", (RenderFragment)(actions =>
                actions.AddContent(6, AddButton("addDisability", "Add a disability"))));
            __builder.CloseComponent();

            __builder.OpenElement(7, "div");
            __builder.AddAttribute(8, "class", "pstrip");
            __builder.OpenElement(9, "span");
            __builder.AddMarkupContent(10, "<span class=\"pstrip-k\">Primary disability type</span>");
            // There are three outcomes. A primary disability with a recorded type shows the type
            // text. A primary without a type shows "Not recorded". No primary at all shows "Not
            // set". The two placeholders carry data-recorded="0" so they can be told apart from
            // real values.
            if (Health.HasPrimaryDisability && Health.HasPrimaryDisabilityType)
            {
                __builder.OpenElement(11, "span");
                __builder.AddAttribute(12, "class", "pstrip-v");
                __builder.AddContent(13, Health.PrimaryDisabilityType);
                __builder.CloseElement();
            }
            else if (Health.HasPrimaryDisability)
            {
                __builder.AddMarkupContent(14, "<span class=\"pstrip-v\" data-recorded=\"0\">Not recorded</span>");
            }
            else
            {
                __builder.AddMarkupContent(15, "<span class=\"pstrip-v\" data-recorded=\"0\">Not set</span>");
            }
            __builder.CloseElement();
            __builder.CloseElement();

            if (Health.Disabilities.Count > 0)
            {
                // Split puts the extra row on the left. For example, five disabilities give three
                // in the first column and two in the second.
                var (left, right) = Split(Health.Disabilities);
                __builder.OpenElement(16, "div");
                __builder.AddAttribute(17, "class", "bc2");
                __builder.OpenElement(18, "div");
                __builder.AddAttribute(19, "class", "stack");
                foreach (var row in left)
                {
                    // Each row is added as its own RenderFragment, so the same sequence number is
                    // safe on every pass; each fragment builds its own subtree.
                    __builder.AddContent(20, DisabilityRowView(row));
                }
                __builder.CloseElement();
                __builder.OpenElement(21, "div");
                __builder.AddAttribute(22, "class", "stack");
                foreach (var row in right)
                {
                    __builder.AddContent(23, DisabilityRowView(row));
                }
                __builder.CloseElement();
                __builder.CloseElement();
            }
            else
            {
                __builder.AddMarkupContent(24, "<span class=\"pempty pempty-c\">None recorded</span>");
            }
            __builder.CloseElement();

            // Medical conditions
            __builder.OpenElement(25, "section");
            __builder.AddAttribute(26, "class", "pcard");
            __builder.OpenComponent<DsCardHead>(27);
            __builder.AddComponentParameter(28, "Title", "Medical conditions");
            __builder.AddComponentParameter(29, "Count", Health.Conditions.Count > 0 ? Health.Conditions.Count : (int?)null);
            __builder.AddComponentParameter(30, "Actions", (RenderFragment)(actions =>
                actions.AddContent(31, AddButton("addCondition", "Add a medical condition"))));
            __builder.CloseComponent();
            // No gate is passed here, so each condition's Remove button falls back to Ctx.CanEdit.
            __builder.AddContent(32, EntryRows(Health.Conditions));
            __builder.CloseElement();

            // Mental health
            var requests = Health.MentalHealthLocked ? Ctx.Requests() : null;
            // requests is only fetched when the section is locked, and the lock card replaces the
            // section only if that call returns a non-null value. If the section is neither
            // locked-with-requests nor accessible, no mental-health card is emitted at all.
            if (requests is not null)
            {
                __builder.OpenComponent<SectionLock>(33);
                __builder.AddComponentParameter(34, "Card", true);
                __builder.AddComponentParameter(35, "SectionKey", "mental");
                __builder.AddComponentParameter(36, "Label", "Mental health");
                __builder.AddComponentParameter(37, "Requests", requests);
                __builder.AddComponentParameter(38, "PersonFirst", Ctx.PersonFirst());
                __builder.AddComponentParameter(39, "ViewingAs", Ctx.ViewingAs());
                // The context's own methods are passed as callbacks, so sending or withdrawing an
                // access request is handled by the context, not by this tab.
                __builder.AddComponentParameter(40, "OnSend", Ctx.SendRequest);
                __builder.AddComponentParameter(41, "OnWithdraw", Ctx.WithdrawRequest);
                __builder.CloseComponent();
            }
            else if (Health.MentalHealthAccess)
            {
                __builder.OpenElement(42, "section");
                __builder.AddAttribute(43, "class", "pcard");
                __builder.OpenComponent<DsCardHead>(44);
                __builder.AddComponentParameter(45, "Title", "Mental health");
                __builder.AddComponentParameter(46, "Count", Health.MentalHealthEntries.Count > 0 ? Health.MentalHealthEntries.Count : (int?)null);
                __builder.AddComponentParameter(47, "Actions", (RenderFragment)(actions =>
                    actions.AddContent(48, AddButton("addMental", "Add a mental health entry", Ctx.CanChangeMentalHealth))));
                __builder.CloseComponent();
                // The same gate reaches every row's Remove button through EntryRows and EntryRow,
                // so adding and removing mental-health entries follow one permission.
                __builder.AddContent(49, EntryRows(Health.MentalHealthEntries, Ctx.CanChangeMentalHealth));
                __builder.CloseElement();
            }

            // Allergies
            __builder.OpenElement(50, "section");
            __builder.AddAttribute(51, "class", "pcard");
            __builder.OpenComponent<DsCardHead>(52);
            __builder.AddComponentParameter(53, "Title", "Allergies");
            // Allergies are counted only when they are listed. A "none known" or unrecorded state
            // passes null, even though the list is then empty.
            __builder.AddComponentParameter(54, "Count", Health.AllergiesListed ? Health.Allergies.Count : (int?)null);
            __builder.AddComponentParameter(55, "Actions", (RenderFragment)(actions =>
            {
                // The "None known" shortcut appears only while allergies are still unrecorded and
                // the viewer can edit. It uses the same "allergyNone" scope as the pencil on the
                // none-known row.
                if (Health.AllergiesUnrecorded && Ctx.CanEdit)
                {
                    actions.OpenElement(56, "button");
                    actions.AddAttribute(57, "class", "padd");
                    actions.AddAttribute(58, "type", "button");
                    actions.AddAttribute(59, "aria-label", "Record that no allergies are known");
                    actions.AddAttribute(60, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Ctx.Edit("allergyNone")));
                    actions.AddContent(61, "None known");
                    actions.CloseElement();
                }
                // The ordinary Add button still follows, so an editor with unrecorded allergies
                // sees both actions side by side.
                actions.AddContent(62, AddButton("addAllergy", "Add an allergy"));
            }));
            __builder.CloseComponent();

            // There are three exclusive allergy states, checked in order: listed entries in two
            // columns, a single "None known" row, or a "Not recorded" note.
            if (Health.AllergiesListed)
            {
                var (left, right) = Split(Health.Allergies);
                __builder.OpenElement(63, "div");
                __builder.AddAttribute(64, "class", "bc2");
                __builder.OpenElement(65, "div");
                __builder.AddAttribute(66, "class", "stack");
                foreach (var row in left)
                {
                    __builder.AddContent(67, AllergyRowView(row));
                }
                __builder.CloseElement();
                __builder.OpenElement(68, "div");
                __builder.AddAttribute(69, "class", "stack");
                foreach (var row in right)
                {
                    __builder.AddContent(70, AllergyRowView(row));
                }
                __builder.CloseElement();
                __builder.CloseElement();
            }
            else if (Health.AllergiesNone)
            {
                __builder.OpenElement(71, "div");
                __builder.AddAttribute(72, "class", "prow");
                __builder.AddMarkupContent(73, "<span class=\"prow-text\"><span class=\"prow-name\">None known</span></span>");
                __builder.OpenElement(74, "span");
                __builder.AddAttribute(75, "class", "prow-acts");
                // The pencil is given the "allergyNone" scope, the same value the "None known"
                // buttons pass to Ctx.Edit.
                __builder.OpenComponent<ProfilePencil>(76);
                __builder.AddComponentParameter(77, "Scope", "allergyNone");
                __builder.AddComponentParameter(78, "Title", "Edit allergies");
                __builder.AddComponentParameter(79, "Square", true);
                __builder.CloseComponent();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            else
            {
                __builder.AddMarkupContent(80, "<span class=\"pempty pempty-c\">Not recorded</span>");
            }
            __builder.CloseElement();
            // This return stops the populated branch from also rendering the starter card below.
            return;
        }

        // Nothing recorded yet: one card with a starter button per section.
        __builder.OpenElement(81, "section");
        __builder.AddAttribute(82, "class", "pcard");
        __builder.OpenComponent<DsCardHead>(83);
        __builder.AddComponentParameter(84, "Title", "Health & disability");
        __builder.CloseComponent();
        __builder.AddMarkupContent(85, "<p class=\"phealth-lede\">Nothing recorded yet. Disabilities, conditions and allergies are added here.</p>");
        // Without edit rights, only the heading and the explanatory paragraph render, with no
        // buttons.
        if (Ctx.CanEdit)
        {
            __builder.OpenElement(86, "div");
            __builder.AddAttribute(87, "class", "phealth-adds");

            __builder.OpenElement(88, "button");
            __builder.AddAttribute(89, "class", "pctl pctl-add");
            __builder.AddAttribute(90, "type", "button");
            __builder.AddAttribute(91, "aria-label", "Add a disability");
            // Each starter button passes Ctx.Edit the same scope string as the matching Add button
            // in the populated cards ("addDisability", "addCondition", "addMental", "addAllergy").
            __builder.AddAttribute(92, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Ctx.Edit("addDisability")));
            __builder.OpenComponent<DsStrokeIcon>(93);
            __builder.AddComponentParameter(94, "Kind", "plus");
            __builder.AddComponentParameter(95, "Size", "14px");
            __builder.CloseComponent();
            __builder.AddMarkupContent(96, "<span>Add disability</span>");
            __builder.CloseElement();

            __builder.OpenElement(97, "button");
            __builder.AddAttribute(98, "class", "pctl pctl-add");
            __builder.AddAttribute(99, "type", "button");
            __builder.AddAttribute(100, "aria-label", "Add a medical condition");
            __builder.AddAttribute(101, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Ctx.Edit("addCondition")));
            __builder.OpenComponent<DsStrokeIcon>(102);
            __builder.AddComponentParameter(103, "Kind", "plus");
            __builder.AddComponentParameter(104, "Size", "14px");
            __builder.CloseComponent();
            __builder.AddMarkupContent(105, "<span>Add condition</span>");
            __builder.CloseElement();

            // Here the mental-health button needs MentalHealthAccess, CanChangeMentalHealth and,
            // through the enclosing block, Ctx.CanEdit. In the populated card, only
            // CanChangeMentalHealth decides.
            if (Health.MentalHealthAccess && Ctx.CanChangeMentalHealth)
            {
                __builder.OpenElement(106, "button");
                __builder.AddAttribute(107, "class", "pctl pctl-add");
                __builder.AddAttribute(108, "type", "button");
                __builder.AddAttribute(109, "aria-label", "Add a mental health entry");
                __builder.AddAttribute(110, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Ctx.Edit("addMental")));
                __builder.OpenComponent<DsStrokeIcon>(111);
                __builder.AddComponentParameter(112, "Kind", "plus");
                __builder.AddComponentParameter(113, "Size", "14px");
                __builder.CloseComponent();
                __builder.AddMarkupContent(114, "<span>Add mental health</span>");
                __builder.CloseElement();
            }

            __builder.OpenElement(115, "button");
            __builder.AddAttribute(116, "class", "pctl pctl-add");
            __builder.AddAttribute(117, "type", "button");
            __builder.AddAttribute(118, "aria-label", "Add an allergy");
            __builder.AddAttribute(119, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Ctx.Edit("addAllergy")));
            __builder.OpenComponent<DsStrokeIcon>(120);
            __builder.AddComponentParameter(121, "Kind", "plus");
            __builder.AddComponentParameter(122, "Size", "14px");
            __builder.CloseComponent();
            __builder.AddMarkupContent(123, "<span>Add allergy</span>");
            __builder.CloseElement();

            // The no-allergies button carries no icon, unlike the add buttons before it. It uses
            // the same "allergyNone" scope as the shortcut in the allergies card.
            __builder.OpenElement(124, "button");
            __builder.AddAttribute(125, "class", "pctl pctl-add");
            __builder.AddAttribute(126, "type", "button");
            __builder.AddAttribute(127, "aria-label", "Record that no allergies are known");
            __builder.AddAttribute(128, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Ctx.Edit("allergyNone")));
            __builder.AddMarkupContent(129, "<span>No known allergies</span>");
            __builder.CloseElement();

            __builder.CloseElement();
        }
        __builder.CloseElement();
    }

    /// <summary>Split rows across the two columns of a card.</summary>
    private static (IReadOnlyList<T> Left, IReadOnlyList<T> Right) Split<T>(IReadOnlyList<T> rows)
    {
        // Integer division with +1 rounds up, so the left column never has fewer rows than the
        // right. Five rows give 3 and 2, one row gives 1 and 0, and zero rows give two empty
        // lists. ToList fixes each half at call time.
        var half = (rows.Count + 1) / 2;
        return (rows.Take(half).ToList(), rows.Skip(half).ToList());
    }

    /// <summary>An Add button, shown only where editing is allowed.</summary>
    private RenderFragment AddButton(string scope, string label, bool? gate = null) => __builder =>
    {
        // An explicit gate replaces CanEdit outright rather than being combined with it. The check
        // runs when the fragment renders, not when AddButton is called, so it reflects the
        // context's state at render.
        if (!(gate ?? Ctx.CanEdit))
        {
            return;
        }

        __builder.OpenElement(0, "button");
        __builder.AddAttribute(1, "class", "padd");
        __builder.AddAttribute(2, "type", "button");
        __builder.AddAttribute(3, "aria-label", label);
        // The lambda captures scope, so each button passes its own scope string to Ctx.Edit on
        // click.
        __builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Ctx.Edit(scope)));
        __builder.OpenComponent<DsStrokeIcon>(5);
        __builder.AddComponentParameter(6, "Kind", "plus");
        __builder.AddComponentParameter(7, "Size", "14px");
        __builder.CloseComponent();
        __builder.AddMarkupContent(8, "<span>Add</span>");
        __builder.CloseElement();
    };

    /// <summary>A Remove button for one entry, shown only where editing is allowed.</summary>
    private RenderFragment RemoveButton(object row, string name, bool? gate = null) => __builder =>
    {
        // The gating rule is the same as AddButton's: a non-null gate wins; otherwise Ctx.CanEdit
        // decides at render time.
        if (!(gate ?? Ctx.CanEdit))
        {
            return;
        }

        __builder.OpenElement(0, "button");
        __builder.AddAttribute(1, "class", "pctl pctl-sq pctl-danger");
        __builder.AddAttribute(2, "type", "button");
        __builder.AddAttribute(3, "title", "Remove this entry");
        __builder.AddAttribute(4, "aria-label", $"Remove {name}");
        // The row is captured as an object and handed back unchanged, so the same button serves
        // disability, allergy and entry rows.
        __builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Ctx.Remove(row)));
        __builder.OpenComponent<DsStrokeIcon>(6);
        __builder.AddComponentParameter(7, "Kind", "trash");
        __builder.AddComponentParameter(8, "Size", "13px");
        __builder.CloseComponent();
        __builder.CloseElement();
    };

    /// <summary>One disability: the disability itself, then its type.</summary>
    private RenderFragment DisabilityRowView(DisabilityRow row) => __builder =>
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "prow prow-top");
        // A null attribute value makes Blazor omit the attribute, so only primary rows get a
        // data-edge attribute.
        __builder.AddAttribute(2, "data-edge", row.IsPrimary ? "brand" : null);
        __builder.OpenElement(3, "span");
        __builder.AddAttribute(4, "class", "prow-text");

        // Name and flags share one line so the badges sit to the right
        // of the name instead of wrapping to a line of their own.
        __builder.OpenElement(5, "span");
        __builder.AddAttribute(6, "class", "prow-name-row");
        __builder.OpenElement(7, "span");
        __builder.AddAttribute(8, "class", "prow-name");
        __builder.AddContent(9, row.Name);
        __builder.CloseElement();
        if (row.IsPrimary)
        {
            __builder.AddMarkupContent(10, "<span class=\"pbadge\" data-tone=\"brand\">Primary</span>");
        }
        // The type badge follows the Primary badge inside the same name row, so a primary row with
        // a type shows both badges after the name.
        if (row.HasTypeLabel)
        {
            __builder.OpenElement(11, "span");
            __builder.AddAttribute(12, "class", "pbadge");
            __builder.AddAttribute(13, "data-tone", "cat");
            __builder.AddContent(14, row.TypeLabel);
            __builder.CloseElement();
        }
        __builder.CloseElement();
        if (row.HasPlainEnglish)
        {
            __builder.OpenElement(15, "span");
            __builder.AddAttribute(16, "class", "prow-gloss");
            __builder.AddContent(17, row.PlainEnglish);
            __builder.CloseElement();
        }
        __builder.CloseElement();

        __builder.OpenElement(18, "span");
        __builder.AddAttribute(19, "class", "prow-acts");
        // The star button needs both edit rights and row.CanSetPrimary. It is not affected by any
        // gate argument.
        if (Ctx.CanEdit && row.CanSetPrimary)
        {
            __builder.OpenElement(20, "button");
            __builder.AddAttribute(21, "class", "pctl pctl-sq pstar");
            __builder.AddAttribute(22, "type", "button");
            __builder.AddAttribute(23, "title", "Set as primary disability");
            __builder.AddAttribute(24, "aria-label", $"Set {row.Name} as the primary disability");
            __builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Ctx.SetPrimary(row)));
            __builder.OpenComponent<DsStrokeIcon>(26);
            __builder.AddComponentParameter(27, "Kind", "star");
            __builder.AddComponentParameter(28, "Size", "13px");
            __builder.CloseComponent();
            __builder.CloseElement();
        }
        // No gate is passed, so removing a disability depends on Ctx.CanEdit alone.
        __builder.AddContent(29, RemoveButton(row, row.Name));
        __builder.CloseElement();
        __builder.CloseElement();
    };

    /// <summary>One allergy: the allergen and its severity.</summary>
    private RenderFragment AllergyRowView(AllergyRow row) => __builder =>
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "prow prow-top");
        // Only life-threatening allergies get an edge marker, with the value "error". Other rows
        // render no data-edge attribute.
        __builder.AddAttribute(2, "data-edge", row.IsLifeThreatening ? "error" : null);
        __builder.OpenElement(3, "span");
        __builder.AddAttribute(4, "class", "prow-text");
        __builder.OpenElement(5, "span");
        __builder.AddAttribute(6, "class", "prow-name-row");
        __builder.OpenElement(7, "span");
        __builder.AddAttribute(8, "class", "prow-name");
        __builder.AddContent(9, row.Allergen);
        __builder.CloseElement();
        if (row.HasSeverity)
        {
            // The life-threatening badge adds a glyph marked aria-hidden, so assistive technology
            // reads only the severity label. Other severities get a plain "cat"-toned badge.
            // Without a severity, no badge appears.
            if (row.IsLifeThreatening)
            {
                __builder.OpenElement(10, "span");
                __builder.AddAttribute(11, "class", "pbadge");
                __builder.AddAttribute(12, "data-tone", "error");
                __builder.AddMarkupContent(13, "<span aria-hidden=\"true\">&#9650;</span>");
                __builder.AddContent(14, row.SeverityLabel);
                __builder.CloseElement();
            }
            else
            {
                __builder.OpenElement(15, "span");
                __builder.AddAttribute(16, "class", "pbadge");
                __builder.AddAttribute(17, "data-tone", "cat");
                __builder.AddContent(18, row.SeverityLabel);
                __builder.CloseElement();
            }
        }
        __builder.CloseElement();
        if (row.HasDetail)
        {
            __builder.OpenElement(19, "span");
            __builder.AddAttribute(20, "class", "prow-gloss");
            __builder.AddContent(21, row.Detail);
            __builder.CloseElement();
        }
        __builder.CloseElement();

        __builder.OpenElement(22, "span");
        __builder.AddAttribute(23, "class", "prow-acts");
        __builder.OpenComponent<ProfilePencil>(24);
        // The row supplies its own edit scope, so each pencil targets its own allergy rather than
        // one shared scope string.
        __builder.AddComponentParameter(25, "Scope", row.EditScope);
        __builder.AddComponentParameter(26, "Title", "Edit allergy");
        __builder.AddComponentParameter(27, "Square", true);
        __builder.CloseComponent();
        __builder.AddContent(28, RemoveButton(row, row.Allergen));
        __builder.CloseElement();
        __builder.CloseElement();
    };

    /// <summary>
    /// Condition or mental-health rows, split across two columns, or a
    /// "None recorded" note when there are none.
    /// </summary>
    private RenderFragment EntryRows(IReadOnlyList<HealthEntryRow> rows, bool? gate = null) => __builder =>
    {
        // An empty list renders the "None recorded" note and returns before Split, so no empty
        // column wrappers are emitted.
        if (rows.Count == 0)
        {
            __builder.AddMarkupContent(0, "<span class=\"pempty pempty-c\">None recorded</span>");
            return;
        }

        var (left, right) = Split(rows);
        __builder.OpenElement(1, "div");
        __builder.AddAttribute(2, "class", "bc2");
        __builder.OpenElement(3, "div");
        __builder.AddAttribute(4, "class", "stack");
        foreach (var row in left)
        {
            // The gate is passed through unchanged, so a null gate lets each row fall back to
            // Ctx.CanEdit.
            __builder.AddContent(5, EntryRow(row, gate));
        }
        __builder.CloseElement();
        __builder.OpenElement(6, "div");
        __builder.AddAttribute(7, "class", "stack");
        foreach (var row in right)
        {
            __builder.AddContent(8, EntryRow(row, gate));
        }
        __builder.CloseElement();
        __builder.CloseElement();
    };

    /// <summary>One condition or mental-health entry row.</summary>
    private RenderFragment EntryRow(HealthEntryRow row, bool? gate) => __builder =>
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "prow prow-top");
        __builder.OpenElement(2, "span");
        __builder.AddAttribute(3, "class", "prow-text");
        __builder.OpenElement(4, "span");
        __builder.AddAttribute(5, "class", "prow-val");
        // Entry names use the prow-val class, whereas disability and allergy names use prow-name
        // inside a name row, so entries have no badges.
        __builder.AddContent(6, row.Name);
        __builder.CloseElement();
        if (row.HasPlainEnglish)
        {
            __builder.OpenElement(7, "span");
            __builder.AddAttribute(8, "class", "prow-gloss");
            __builder.AddContent(9, row.PlainEnglish);
            __builder.CloseElement();
        }
        __builder.CloseElement();

        __builder.OpenElement(10, "span");
        __builder.AddAttribute(11, "class", "prow-acts");
        // The gate passed to EntryRows arrives here and decides whether this row's Remove button
        // renders.
        __builder.AddContent(12, RemoveButton(row, row.Name, gate));
        __builder.CloseElement();
        __builder.CloseElement();
    };
}
