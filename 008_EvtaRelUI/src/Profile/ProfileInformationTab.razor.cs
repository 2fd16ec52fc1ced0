/*
 * Renders the profile's Information tab by building the Blazor render tree by hand from the Info
 * read model and the cascaded Ctx. BuildRenderTree lays the cards out in a fixed order. Each card
 * method opens a section, adds a DsCardHead whose Actions fragment holds pencils or Add buttons,
 * then renders rows or a placeholder line. The per-row markup comes from ContactPoint,
 * PlaceRowView and NetworkRowView, which return RenderFragments so the two-column helper can place
 * them. Clicks go back through Ctx callbacks, and the only local state is the set of network
 * contacts whose facts are expanded.
 */
namespace EvtaRel.UI.Profile;

using System;
using System.Collections.Generic;
using System.Linq;
using global::EvtaRel.UI.Components;
using Raldalio.Application.DTOs.MeetingPlaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

/// <summary>
/// The Information tab of the profile. It composes the identity card with its tiles,
/// fields and language and ethnicity chips, then the contact, meeting places, teams
/// and network cards from the prepared <see cref="ProfileInformation" />, collapsing
/// each empty list to "None recorded". A withheld contact trades those lines for one
/// plain line saying the details are not open, and a locked section shows its lock
/// card in place of its card. The client-only cards follow for a non-staff reader,
/// and a staff reader gets the consolidated property record.
/// </summary>
public class ProfileInformationTab : ComponentBase
{
    /// <summary>
    /// Holds the ids of network contacts whose full fact list is shown. NetworkRowView reads it,
    /// and the "+N" button adds to it. Being a HashSet, a repeated add changes nothing. Nothing
    /// here removes an id, so an opened contact stays expanded for the life of this component
    /// instance.
    /// </summary>
    private readonly HashSet<int> _factsOpen = new();

    /// <summary>The Information tab read model.</summary>
    [Parameter, EditorRequired]
    public ProfileInformation Info { get; set; } = null!;

    /// <summary>Whether the viewer is reading as staff, which brings in the property record and keeps the client-only cards out.</summary>
    [Parameter]
    public bool IsStaff { get; set; }

    /// <summary>The profile's person id, feeding the consolidated staff record and the client-only cards.</summary>
    [Parameter]
    public int UserId { get; set; }

    /// <summary>Bumped after a save in a child editor, so the consent cards refetch.</summary>
    [Parameter]
    public int ConsentsRevision { get; set; }

    /// <summary>The profile's band, handed to the alerts card.</summary>
    [Parameter]
    public ProfileBand? Band { get; set; }

    /// <summary>The page's permission seams, supplying the edit rights, the actions and the section-lock wiring.</summary>
    [CascadingParameter]
    public ProfileContext Ctx { get; set; } = null!;

    /// <summary>
    /// Languages and ethnicities share one row, so the whole row is
    /// skipped when both are blank. An editor still sees the row, so it can record one.
    /// </summary>
    private bool ShowChipRows =>
        Info.Languages.Count > 0 || Info.Ethnicities.Count > 0 || Ctx.CanEdit;

    /// <summary>
    /// Every frame carries a literal sequence number, and Blazor matches frames between renders by
    /// those numbers. Each block owns its own range: identity from 0, alerts 48, contact 55–133,
    /// places 134–158, teams 160–194, property 195–197, network 198–234, consent and holiday
    /// 235–241, review 242–263. When a condition flips, the diff can tell which branch was added or
    /// removed. Putting new frames on unused numbers keeps this working.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The identity card always renders first, whatever the staff status or locks.
        BuildIdentityCard(builder);

        // Alerts appear only for a non-staff reader whose context reads alerts, and only when a
        // band was supplied. The pattern binds the non-null Band to band, so the parameter is
        // never passed as null.
        if (!IsStaff && Ctx.ReadsAlerts && Band is { } band)
        {
            builder.OpenComponent<ProfileAlerts>(48);
            builder.AddComponentParameter(49, "Band", band);
            // Card is passed as true, matching the Card flag that the section lock cards below
            // also receive.
            builder.AddComponentParameter(50, "Card", true);
            builder.CloseComponent();
        }

        // UserId > 0 keeps the card out when no person id was supplied (the int default of 0). The
        // same guard gates the property, consent and holiday cover cards.
        if (!IsStaff && UserId > 0 && Ctx.KeepsNotToBeSent)
        {
            builder.OpenComponent<ProfileNotToBeSentCard>(51);
            builder.AddComponentParameter(52, "ClientId", UserId);
            builder.AddComponentParameter(53, "PersonFirst", Ctx.PersonFirst());
            // ConsentsRevision is passed on as Revision, so bumping it after a child editor's save
            // changes this parameter and reaches the card on the next render.
            builder.AddComponentParameter(54, "Revision", ConsentsRevision);
            builder.CloseComponent();
        }

        // The lock card replaces the contact card only when a locked section key is set and
        // Ctx.Requests() also returns a value. If either is null, the ordinary contact card
        // renders, withheld or not.
        if (Info.ContactLockedSection is { } contactKey && Ctx.Requests() is { } contactRequests)
        {
            BuildSectionLock(builder, 55, contactKey, "Contact", contactRequests);
        }
        else
        {
            BuildContactCard(builder);
        }

        // Places and teams have no lock branch here and always render, each falling back to its
        // own empty line.
        BuildPlacesCard(builder);
        BuildTeamsCard(builder);

        // A staff reader with a known person id gets the property record, placed between teams and
        // network. A non-staff reader skips it.
        if (IsStaff && UserId > 0)
        {
            builder.OpenComponent<ProfilePropertyCard>(195);
            builder.AddComponentParameter(196, "UserId", UserId);
            builder.AddComponentParameter(197, "FirstName", Ctx.PersonFirst());
            builder.CloseComponent();
        }

        // The network card is swapped for a lock card on the same ContactLockedSection key as the
        // contact card, labelled with the network title, so the two cards lock and unlock
        // together.
        if (Info.ContactLockedSection is { } networkKey && Ctx.Requests() is { } networkRequests)
        {
            BuildSectionLock(builder, 198, networkKey, Info.NetworkTitle, networkRequests);
        }
        else
        {
            BuildNetworkCard(builder);
        }

        // The consent and holiday cover cards follow the network card for non-staff readers only,
        // and only the consent card receives the revision.
        if (!IsStaff && UserId > 0)
        {
            builder.OpenComponent<ProfileConsentCard>(235);
            builder.AddComponentParameter(236, "ClientId", UserId);
            builder.AddComponentParameter(237, "PersonFirst", Ctx.PersonFirst());
            builder.AddComponentParameter(238, "Revision", ConsentsRevision);
            builder.CloseComponent();
        }

        if (!IsStaff && UserId > 0)
        {
            builder.OpenComponent<ProfileHolidayCoverCard>(239);
            builder.AddComponentParameter(240, "ClientId", UserId);
            builder.AddComponentParameter(241, "PersonFirst", Ctx.PersonFirst());
            builder.CloseComponent();
        }

        // A review lock takes precedence: with both the key and the requests present, the lock
        // card shows even when ShowReview is false. Otherwise the review card needs ShowReview,
        // and with neither, nothing renders after the client cards.
        if (Info.ReviewLockedSection is { } reviewKey && Ctx.Requests() is { } reviewRequests)
        {
            BuildSectionLock(builder, 242, reviewKey, Info.ReviewCardTitle, reviewRequests);
        }
        else if (Info.ShowReview)
        {
            BuildReviewCard(builder);
        }
    }

    /// <summary>A card's count, or none when the list is empty so the head shows no number.</summary>
    private static int? CountOrNull(int count) => count > 0 ? count : null;

    /// <summary>
    /// Halve a list into near-equal columns without reordering it, so a list that no
    /// longer fits one column spills into two while its sequence stays intact.
    /// </summary>
    private static (IReadOnlyList<T> First, IReadOnlyList<T> Second) Split<T>(IReadOnlyList<T> rows)
    {
        // Rounding up gives the first column the odd row. Five rows give half = 3, so rows 1–3 go
        // first and rows 4–5 second. One row gives 1 and 0, and zero rows give two empty lists.
        // ToList copies each half into a new list.
        var half = (rows.Count + 1) / 2;
        return (rows.Take(half).ToList(), rows.Skip(half).ToList());
    }

    /// <summary>The identity card: its tiles, its fields and the language and ethnicity chips.</summary>
    private void BuildIdentityCard(RenderTreeBuilder builder)
    {
        // Opens the card section, which is closed only at the end of the method, so the tiles,
        // fields and chip rows all nest inside it.
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "pcard");
        builder.AddAttribute(2, "data-tour", "profile-identity");
        builder.OpenComponent<DsCardHead>(3);
        builder.AddComponentParameter(4, "Title", Info.IdentityCardTitle);
        // IdentityFieldCount is cast straight to int? rather than going through CountOrNull, so a
        // zero count is passed as 0, not null, unlike the other card heads.
        builder.AddComponentParameter(5, "Count", (int?)Info.IdentityFieldCount);
        // Actions is a RenderFragment built with its own builder, so the pencil's numbers start at
        // 7 in that fragment's own sequence space without clashing with the outer frames.
        builder.AddAttribute(6, "Actions", (RenderFragment)(actions => BuildPencil(actions, 7, "identity", "Edit identity")));
        builder.CloseComponent();

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "tg4");
        // Every tile and every field reuses one sequence number inside its loop, so Blazor matches
        // these siblings by their position in the list.
        foreach (var tile in Info.Tiles)
        {
            builder.OpenComponent<ProfileTileView>(13);
            builder.AddComponentParameter(14, "Tile", tile);
            builder.CloseComponent();
        }
        builder.CloseElement();

        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "ff");
        foreach (var field in Info.IdentityFields)
        {
            builder.OpenComponent<ProfileFieldView>(18);
            builder.AddComponentParameter(19, "Field", field);
            builder.CloseComponent();
        }
        builder.CloseElement();

        if (ShowChipRows)
        {
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "chipf");
            // Each chip row is decided on its own. With no languages and no edit right, only the
            // ethnicity row shows. An editor sees both rows even when they are empty, each with
            // its pencil and a None recorded value.
            if (Info.Languages.Count > 0 || Ctx.CanEdit)
            {
                BuildChipField(builder, 22, "Languages", "languages", "Edit languages", Info.Languages);
            }
            if (Info.Ethnicities.Count > 0 || Ctx.CanEdit)
            {
                // Ethnicity starts at 35 because the languages row takes 22 through 34
                // (BuildChipField uses seq to seq+12).
                BuildChipField(builder, 35, "Ethnicity", "ethnicity", "Edit ethnicity", Info.Ethnicities);
            }
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>One labelled chip row with its pencil, or "None recorded" when it holds no chip.</summary>
    private static void BuildChipField(RenderTreeBuilder builder, int seq, string label, string scope, string title, IReadOnlyCollection<ProfileChip> chips)
    {
        // Uses sequence numbers seq through seq+12. Callers space their calls at least 13 apart so
        // two rows in one parent never share a number.
        builder.OpenElement(seq, "div");
        builder.AddAttribute(seq + 1, "class", "pfield");
        builder.OpenElement(seq + 2, "span");
        builder.AddAttribute(seq + 3, "class", "pfield-lab");
        builder.AddMarkupContent(seq + 4, "<span>" + label + "</span>");
        // The pencil sits inside the same pfield-lab span as the label text, so it renders beside
        // the label.
        BuildPencil(builder, seq + 5, scope, title);
        builder.CloseElement();
        // An empty collection gets a single None recorded value marked data-recorded="0" in place
        // of the chip span.
        if (chips.Count > 0)
        {
            builder.OpenElement(seq + 8, "span");
            builder.AddAttribute(seq + 9, "class", "pchips");
            foreach (var chip in chips)
            {
                builder.OpenComponent<ProfileChipView>(seq + 10);
                builder.AddComponentParameter(seq + 11, "Chip", chip);
                builder.CloseComponent();
            }
            builder.CloseElement();
        }
        else
        {
            builder.AddMarkupContent(seq + 12, "<span class=\"pfield-val\" data-recorded=\"0\">None recorded</span>");
        }
        builder.CloseElement();
    }

    /// <summary>A pencil opening the editor for one scope.</summary>
    private static void BuildPencil(RenderTreeBuilder builder, int seq, string scope, string title)
    {
        // Takes seq, seq+1 and seq+2, which is why callers leave three numbers free from the one
        // they pass.
        builder.OpenComponent<ProfilePencil>(seq);
        builder.AddComponentParameter(seq + 1, "Scope", scope);
        builder.AddComponentParameter(seq + 2, "Title", title);
        builder.CloseComponent();
    }

    /// <summary>An Add button in a card head, opening the add flow for one kind.</summary>
    private void BuildAddButton(RenderTreeBuilder builder, int seq, string ariaLabel, string kind)
    {
        // Uses seq through seq+8. The click calls Ctx.Add with the kind captured in the closure:
        // "place" from the places card and "contact" from the network card.
        builder.OpenElement(seq, "button");
        builder.AddAttribute(seq + 1, "class", "padd");
        builder.AddAttribute(seq + 2, "type", "button");
        builder.AddAttribute(seq + 3, "aria-label", ariaLabel);
        builder.AddAttribute(seq + 4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Ctx.Add(kind)));
        builder.OpenComponent<DsStrokeIcon>(seq + 5);
        builder.AddComponentParameter(seq + 6, "Kind", "plus");
        builder.AddComponentParameter(seq + 7, "Size", "14px");
        builder.CloseComponent();
        builder.AddMarkupContent(seq + 8, "<span>Add</span>");
        builder.CloseElement();
    }

    /// <summary>The lock card standing in for a section the viewer may not read.</summary>
    private void BuildSectionLock(RenderTreeBuilder builder, int seq, string sectionKey, string label, SectionRequests requests)
    {
        // Uses seq through seq+8. The send and withdraw callbacks are Ctx's own, so the lock card
        // reports requests back through the page context, not through this tab.
        builder.OpenComponent<SectionLock>(seq);
        builder.AddComponentParameter(seq + 1, "Card", true);
        builder.AddComponentParameter(seq + 2, "SectionKey", sectionKey);
        builder.AddComponentParameter(seq + 3, "Label", label);
        builder.AddComponentParameter(seq + 4, "Requests", requests);
        builder.AddComponentParameter(seq + 5, "PersonFirst", Ctx.PersonFirst());
        builder.AddComponentParameter(seq + 6, "ViewingAs", Ctx.ViewingAs());
        builder.AddComponentParameter(seq + 7, "OnSend", Ctx.SendRequest);
        builder.AddComponentParameter(seq + 8, "OnWithdraw", Ctx.WithdrawRequest);
        builder.CloseComponent();
    }

    /// <summary>The contact card: emails, phone numbers and the contact preferences.</summary>
    private void BuildContactCard(RenderTreeBuilder builder)
    {
        // Sequence block 64–133. The two contact groups take 72–87 and 89–104, and the preferences
        // group starts at 106.
        builder.OpenElement(64, "section");
        builder.AddAttribute(65, "class", "pcard");
        builder.OpenComponent<DsCardHead>(66);
        builder.AddComponentParameter(67, "Title", "Contact");
        // ContactCount comes from Info, not from adding up the group lengths rendered below.
        builder.AddComponentParameter(68, "Count", CountOrNull(Info.ContactCount));
        builder.CloseComponent();

        builder.OpenElement(70, "div");
        builder.AddAttribute(71, "class", "ct3");

        // Emails and phones go through the same group builder; only the scope and the titles
        // differ.
        BuildContactGroup(builder, 72, "Email addresses", "email", "Edit email addresses", Info.Emails);
        BuildContactGroup(builder, 89, "Phone numbers", "phone", "Edit phone numbers", Info.Phones);

        builder.OpenElement(106, "div");
        builder.AddAttribute(107, "class", "pgroup");
        builder.AddAttribute(108, "data-loose", "1");
        builder.OpenComponent<DsCardHead>(109);
        builder.AddComponentParameter(110, "Title", "Preferences");
        builder.AddComponentParameter(111, "Size", "section");
        builder.AddComponentParameter(112, "Level", 3);
        // The preferences pencil renders only when Info.HasPreferences is true. The email and
        // phone pencils depend on the withheld flag instead.
        builder.AddAttribute(113, "Actions", (RenderFragment)(actions =>
        {
            if (Info.HasPreferences)
            {
                BuildPencil(actions, 114, "prefs", "Edit contact preferences");
            }
        }));
        builder.CloseComponent();

        // The preferred communication line and the mail merges line are independent, so either,
        // both or neither may appear.
        if (Info.HasPreferredCommunication)
        {
            builder.OpenElement(117, "div");
            builder.AddAttribute(118, "class", "pfield");
            builder.OpenElement(119, "span");
            builder.AddAttribute(120, "class", "pfield-lab");
            builder.OpenElement(121, "span");
            builder.AddContent(122, Info.PreferencesFieldLabel);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(124, "span");
            builder.AddAttribute(125, "class", "pfield-val");
            builder.AddContent(126, Info.PreferredCommunication);
            builder.CloseElement();
            builder.CloseElement();
        }

        // MailMerges shows whenever it is non-null, even as an empty string, since the pattern
        // tests only for null.
        if (Info.MailMerges is { } mailMerges)
        {
            builder.OpenElement(127, "div");
            builder.AddAttribute(128, "class", "pfield");
            builder.AddMarkupContent(129, "<span class=\"pfield-lab\"><span>Mail merges</span></span>");
            builder.OpenElement(130, "span");
            builder.AddAttribute(131, "class", "pfield-val");
            builder.AddContent(132, mailMerges);
            builder.CloseElement();
            builder.CloseElement();
        }

        // The placeholder depends only on HasPreferences, not on whether either line above
        // rendered.
        if (!Info.HasPreferences)
        {
            builder.AddMarkupContent(133, "<span class=\"pempty\">None recorded</span>");
        }
        // Three closes finish, in order, the preferences group, the ct3 grid and the card section.
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>One group of email addresses or phone numbers, its pencil hidden while the contact is withheld.</summary>
    private void BuildContactGroup(RenderTreeBuilder builder, int seq, string title, string scope, string pencilTitle, IReadOnlyCollection<ContactPointRow> rows)
    {
        // Takes seq through seq+15. The Actions fragment reuses seq+8 to seq+10 in its own
        // sequence space.
        builder.OpenElement(seq, "div");
        builder.AddAttribute(seq + 1, "class", "pgroup");
        builder.OpenComponent<DsCardHead>(seq + 2);
        builder.AddComponentParameter(seq + 3, "Title", title);
        builder.AddComponentParameter(seq + 4, "Size", "section");
        builder.AddComponentParameter(seq + 5, "Level", 3);
        builder.AddComponentParameter(seq + 6, "Count", CountOrNull(rows.Count));
        builder.AddAttribute(seq + 7, "Actions", (RenderFragment)(actions =>
        {
            // While the contact is withheld, the group's pencil is left out.
            if (!Info.ContactWithheld)
            {
                BuildPencil(actions, seq + 8, scope, pencilTitle);
            }
        }));
        builder.CloseComponent();

        // Each row is a fragment from ContactPoint, added at one shared number. Rows render even
        // while the contact is withheld, and the not-open line then follows them.
        foreach (var row in rows)
        {
            builder.AddContent(seq + 11, ContactPoint(row));
        }

        // The withheld line wins over the empty case: a withheld, empty group shows
        // ContactNotOpenLine and never None recorded.
        if (Info.ContactWithheld)
        {
            builder.OpenElement(seq + 12, "span");
            builder.AddAttribute(seq + 13, "class", "pempty");
            builder.AddContent(seq + 14, Info.ContactNotOpenLine);
            builder.CloseElement();
        }
        else if (rows.Count == 0)
        {
            builder.AddMarkupContent(seq + 15, "<span class=\"pempty\">None recorded</span>");
        }
        builder.CloseElement();
    }

    /// <summary>The meeting places card, its addresses split into two columns.</summary>
    private void BuildPlacesCard(RenderTreeBuilder builder)
    {
        // Sequence block 134–158. Teams begins at 160.
        builder.OpenElement(134, "section");
        builder.AddAttribute(135, "class", "pcard");
        builder.OpenComponent<DsCardHead>(136);
        builder.AddComponentParameter(137, "Title", "Meeting places & addresses");
        builder.AddComponentParameter(138, "Count", CountOrNull(Info.Places.Count));
        builder.AddAttribute(139, "Actions", (RenderFragment)(actions =>
        {
            // The Add button depends on CanChangePlaces, the same place-level right that gates
            // each row's star and pencil.
            if (Ctx.CanChangePlaces)
            {
                BuildAddButton(actions, 140, "Add meeting place", "place");
            }
        }));
        builder.CloseComponent();

        if (Info.Places.Count > 0)
        {
            // The two columns start at 149 and reach 157, leaving 158 for the empty line in the
            // other branch.
            BuildTwoColumns(builder, 149, Info.Places, PlaceRowView);
        }
        else
        {
            builder.AddMarkupContent(158, "<span class=\"pempty pempty-c\">None recorded</span>");
        }
        builder.CloseElement();
    }

    /// <summary>A list laid out as two stacked columns.</summary>
    private static void BuildTwoColumns<T>(RenderTreeBuilder builder, int seq, IReadOnlyList<T> rows, Func<T, RenderFragment> view)
    {
        // Splitting first gives the first column the extra row of an odd count. Each row's
        // fragment comes from view, so one layout serves both places and network contacts.
        var (first, second) = Split(rows);
        builder.OpenElement(seq, "div");
        builder.AddAttribute(seq + 1, "class", "bc2w");
        builder.OpenElement(seq + 2, "div");
        builder.AddAttribute(seq + 3, "class", "stack");
        foreach (var row in first)
        {
            // Adding a RenderFragment as content gives each row its own sequence space, so the row
            // builders can use their fixed numbers from 264 up without clashing here.
            builder.AddContent(seq + 4, view(row));
        }
        builder.CloseElement();
        builder.OpenElement(seq + 6, "div");
        builder.AddAttribute(seq + 7, "class", "stack");
        foreach (var row in second)
        {
            builder.AddContent(seq + 8, view(row));
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>The teams card, one row per team membership.</summary>
    private void BuildTeamsCard(RenderTreeBuilder builder)
    {
        // Sequence block 160–194, all before the property card's 195.
        builder.OpenElement(160, "section");
        builder.AddAttribute(161, "class", "pcard");
        builder.OpenComponent<DsCardHead>(162);
        builder.AddComponentParameter(163, "Title", "Teams");
        builder.AddComponentParameter(164, "Count", CountOrNull(Info.Teams.Count));
        builder.AddAttribute(165, "Actions", (RenderFragment)(actions =>
        {
            // The teams pencil is built inline rather than through BuildPencil because it also
            // passes Teams=true. It is always rendered, with no edit-right check here.
            actions.OpenComponent<ProfilePencil>(166);
            actions.AddComponentParameter(167, "Scope", "teams");
            actions.AddComponentParameter(168, "Teams", true);
            actions.AddComponentParameter(169, "Title", "Edit team");
            actions.CloseComponent();
        }));
        builder.CloseComponent();

        if (Info.Teams.Count > 0)
        {
            builder.OpenElement(170, "div");
            builder.AddAttribute(171, "class", "bc2");
            foreach (var team in Info.Teams)
            {
                builder.OpenElement(172, "div");
                builder.AddAttribute(173, "class", "prow ds-copy-host");
                // A null attribute value leaves data-edge off the element, so only a primary team
                // carries the brand edge.
                builder.AddAttribute(174, "data-edge", team.IsPrimary ? "brand" : null);
                builder.OpenElement(175, "span");
                builder.AddAttribute(176, "class", "prow-glyph");
                builder.OpenComponent<DsStrokeIcon>(177);
                builder.AddComponentParameter(178, "Kind", "people");
                builder.AddComponentParameter(179, "Size", "14px");
                builder.CloseComponent();
                builder.CloseElement();
                builder.OpenElement(181, "span");
                builder.AddAttribute(182, "class", "prow-text");
                builder.OpenElement(183, "span");
                builder.AddAttribute(184, "class", "prow-meta");
                builder.AddContent(185, team.Meta);
                builder.CloseElement();
                builder.OpenElement(187, "span");
                builder.AddAttribute(188, "class", "prow-val");
                builder.AddContent(189, team.Name);
                builder.CloseElement();
                builder.CloseElement();
                // The copy glyph copies the team name, the same text shown in prow-val.
                builder.OpenComponent<DsCopyGlyph>(191);
                builder.AddComponentParameter(192, "Value", team.Name);
                builder.AddComponentParameter(193, "Title", "Copy team");
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        else
        {
            builder.AddMarkupContent(194, "<span class=\"pempty pempty-c\">No team memberships</span>");
        }
        builder.CloseElement();
    }

    /// <summary>The network card, the person's contacts split into two columns.</summary>
    private void BuildNetworkCard(RenderTreeBuilder builder)
    {
        // Sequence block 207–234 for the card. The lock alternative in BuildRenderTree uses
        // 198–206.
        builder.OpenElement(207, "section");
        builder.AddAttribute(208, "class", "pcard");
        builder.OpenComponent<DsCardHead>(209);
        builder.AddComponentParameter(210, "Title", Info.NetworkTitle);
        builder.AddComponentParameter(211, "Count", CountOrNull(Info.Network.Count));
        builder.AddAttribute(212, "Actions", (RenderFragment)(actions =>
        {
            // Adding a contact needs the general edit right and a contact that is not withheld.
            if (Ctx.CanEdit && !Info.ContactWithheld)
            {
                BuildAddButton(actions, 213, "Add contact", "contact");
            }
        }));
        builder.CloseComponent();

        // Rows, when present, show whether or not the contact is withheld. The not-open line is
        // used only for an empty, withheld list, and None recorded only for an empty, open one.
        if (Info.Network.Count > 0)
        {
            BuildTwoColumns(builder, 222, Info.Network, NetworkRowView);
        }
        else if (Info.ContactWithheld)
        {
            builder.OpenElement(231, "span");
            builder.AddAttribute(232, "class", "pempty pempty-c");
            builder.AddContent(233, Info.ContactNotOpenLine);
            builder.CloseElement();
        }
        else
        {
            builder.AddMarkupContent(234, "<span class=\"pempty pempty-c\">None recorded</span>");
        }
        builder.CloseElement();
    }

    /// <summary>The review card with its small tiles and, where due, a pointer to human resources.</summary>
    private void BuildReviewCard(RenderTreeBuilder builder)
    {
        // Sequence block 251–263. This card is reached only when no review lock applies and
        // ShowReview is true.
        builder.OpenElement(251, "section");
        builder.AddAttribute(252, "class", "pcard");
        builder.OpenComponent<DsCardHead>(253);
        builder.AddComponentParameter(254, "Title", Info.ReviewCardTitle);
        builder.AddComponentParameter(255, "Count", CountOrNull(Info.ReviewTiles.Count));
        // The hint is passed only for staff; for anyone else it is null.
        builder.AddComponentParameter(256, "Hint", IsStaff ? "Visible to managers without human resources access" : null);
        builder.CloseComponent();

        builder.OpenElement(258, "div");
        builder.AddAttribute(259, "class", "afg");
        foreach (var tile in Info.ReviewTiles)
        {
            // Review tiles reuse ProfileTileView with Small set, while the identity tiles pass no
            // Small parameter.
            builder.OpenComponent<ProfileTileView>(260);
            builder.AddComponentParameter(261, "Tile", tile);
            builder.AddComponentParameter(262, "Small", true);
            builder.CloseComponent();
        }
        builder.CloseElement();

        // The human resources footnote depends only on ShowHrCrossReference, not on how many tiles
        // there are.
        if (Info.ShowHrCrossReference)
        {
            builder.AddMarkupContent(263, "<p class=\"pcard-foot\">Vetting, licence and certification expiry are in Human resources.</p>");
        }
        builder.CloseElement();
    }

    /// <summary>
    /// One email or phone number, its type eyebrow, its value and the copy and call
    /// glyphs, done once so the two sections share every seam. An editor sees a
    /// set-primary star ahead of those on a row that may become primary.
    /// </summary>
    private RenderFragment ContactPoint(ContactPointRow row)
    {
        // The returned fragment captures row and is built when Blazor adds it as content. Its
        // sequence numbers 264–316 are local to that fragment.
        return builder =>
        {
            builder.OpenElement(264, "div");
            builder.AddAttribute(265, "class", "prow ds-copy-host");
            // A null value drops the attribute, so data-edge appears only on a row with an accent
            // edge, and data-reflected only on a reflected row.
            builder.AddAttribute(266, "data-edge", row.HasAccentEdge ? "brand" : null);
            builder.AddAttribute(267, "data-reflected", row.IsReflected ? "1" : null);

            builder.OpenElement(268, "span");
            builder.AddAttribute(269, "class", "prow-text");
            builder.OpenElement(270, "span");
            builder.AddAttribute(271, "class", "prow-meta");
            builder.OpenElement(272, "span");
            builder.AddContent(273, row.TypeLabel);
            builder.CloseElement();
            // The badge and the outline badge are tested separately and both use the pbadge class,
            // so one row may show two badges.
            if (row.HasBadge)
            {
                builder.OpenElement(274, "span");
                builder.AddAttribute(275, "class", "pbadge");
                builder.AddContent(276, row.BadgeLabel);
                builder.CloseElement();
            }
            if (row.HasOutlineBadge)
            {
                builder.OpenElement(277, "span");
                builder.AddAttribute(278, "class", "pbadge");
                builder.AddContent(279, row.OutlineBadge);
                builder.CloseElement();
            }
            // The extra meta is skipped when null or empty; otherwise it follows a middle-dot
            // separator.
            if (!string.IsNullOrEmpty(row.MetaExtra))
            {
                builder.OpenElement(280, "span");
                builder.AddAttribute(281, "class", "prow-extra");
                builder.AddMarkupContent(282, "· ");
                builder.AddContent(283, row.MetaExtra);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.OpenElement(285, "span");
            // Concatenating null adds nothing, so an email gets "prow-val " and a phone gets
            // "prow-val prow-num".
            builder.AddAttribute(286, "class", "prow-val " + (row.IsEmail ? null : "prow-num"));
            builder.AddContent(287, row.Value);
            builder.CloseElement();
            if (row.HasHint)
            {
                builder.OpenElement(288, "span");
                builder.AddAttribute(289, "class", "pfield-hint");
                builder.AddContent(290, row.Hint);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(292, "span");
            builder.AddAttribute(293, "class", "prow-acts");
            // The star needs both the general edit right and the row's own permission. A click
            // passes the whole row to Ctx.SetPrimary.
            if (Ctx.CanEdit && row.CanSetPrimary)
            {
                builder.OpenElement(294, "button");
                builder.AddAttribute(295, "class", "pctl pctl-sq pstar");
                builder.AddAttribute(296, "type", "button");
                builder.AddAttribute(297, "title", "Set as primary");
                builder.AddAttribute(298, "aria-label", "Set as primary");
                builder.AddAttribute(299, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Ctx.SetPrimary(row)));
                builder.OpenComponent<DsStrokeIcon>(300);
                builder.AddComponentParameter(301, "Kind", "star");
                builder.AddComponentParameter(302, "Size", "13px");
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.OpenComponent<DsCopyGlyph>(303);
            builder.AddComponentParameter(304, "Value", row.Value);
            builder.AddComponentParameter(305, "Title", row.IsEmail ? "Copy email" : "Copy number");
            builder.CloseComponent();
            builder.OpenElement(307, "button");
            builder.AddAttribute(308, "class", "pctl");
            builder.AddAttribute(309, "type", "button");
            builder.AddAttribute(310, "title", row.Value);
            // The single action button switches on IsEmail. An email row calls Ctx.Email and a
            // phone row calls Ctx.Call, each with the displayed value, and the icon and label
            // follow the same flag.
            builder.AddAttribute(311, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => row.IsEmail ? Ctx.Email(row.Value) : Ctx.Call(row.Value)));
            builder.OpenComponent<DsStrokeIcon>(312);
            builder.AddComponentParameter(313, "Kind", row.IsEmail ? "email" : "call");
            builder.AddComponentParameter(314, "Size", "14px");
            builder.CloseComponent();
            builder.OpenElement(315, "span");
            builder.AddContent(316, row.IsEmail ? "Email" : "Call");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        };
    }

    /// <summary>
    /// One address row, with its type and its Primary and Shared venue badges, its
    /// address and access codes, and the copy, open-in-maps and edit controls, done
    /// once so the two columns share it. A primary address carries an edged accent,
    /// and locked access codes show their lock state or an ask.
    /// </summary>
    private RenderFragment PlaceRowView(PlaceRow place)
    {
        // Sequence numbers 317–391 are local to each place row's fragment.
        return builder =>
        {
            builder.OpenElement(317, "div");
            builder.AddAttribute(318, "class", "prow ds-copy-host");
            builder.AddAttribute(319, "data-edge", place.IsPrimary ? "brand" : null);
            builder.OpenElement(320, "span");
            builder.AddAttribute(321, "class", "prow-glyph");
            builder.OpenComponent<DsStrokeIcon>(322);
            builder.AddComponentParameter(323, "Kind", "pin");
            builder.AddComponentParameter(324, "Size", "14px");
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(326, "span");
            builder.AddAttribute(327, "class", "prow-text");
            builder.OpenElement(328, "span");
            builder.AddAttribute(329, "class", "prow-meta");
            builder.OpenElement(330, "span");
            builder.AddContent(331, place.TypeLabel);
            builder.CloseElement();
            // The Primary and Shared venue badges are independent, so a shared primary place shows
            // both.
            if (place.IsPrimary)
            {
                builder.AddMarkupContent(332, "<span class=\"pbadge\">Primary</span>");
            }
            if (place.IsShared)
            {
                builder.AddMarkupContent(333, "<span class=\"pbadge\">Shared venue</span>");
            }
            if (!string.IsNullOrEmpty(place.MetaExtra))
            {
                builder.OpenElement(334, "span");
                builder.AddAttribute(335, "class", "prow-extra");
                builder.AddMarkupContent(336, "· ");
                builder.AddContent(337, place.MetaExtra);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.OpenElement(339, "span");
            builder.AddAttribute(340, "class", "prow-val");
            builder.AddContent(341, place.Address);
            builder.CloseElement();
            // Known codes win: any listed codes render as AccessCodeChip components carrying the
            // place id, and the locked block is considered only when the list is empty. With no
            // codes and no lock, nothing renders for codes.
            if (place.Codes.Count > 0)
            {
                builder.OpenElement(342, "span");
                builder.AddAttribute(343, "class", "acc-codes");
                foreach (var code in place.Codes)
                {
                    builder.OpenComponent<AccessCodeChip>(344);
                    builder.AddComponentParameter(345, "PlaceId", place.Id);
                    builder.AddComponentParameter(346, "Code", code);
                    builder.CloseComponent();
                }
                builder.CloseElement();
            }
            else if (place.CodesLocked)
            {
                // The codes lock uses this fixed section key. The single lockRequests value from
                // Ctx.Requests() is passed to every SectionLockRules call below, so all four read
                // the same requests.
                const string codesKey = "accesscodes";
                var lockRequests = Ctx.Requests();
                builder.OpenElement(347, "span");
                builder.AddAttribute(348, "class", "acc-locked");
                builder.AddAttribute(349, "aria-label", "Access codes, locked");
                builder.AddMarkupContent(350, "<span class=\"acc-locked-l\">Access codes</span>");
                builder.OpenElement(351, "span");
                builder.AddAttribute(352, "class", "acc-locked-v");
                builder.OpenComponent<DsStrokeIcon>(353);
                builder.AddComponentParameter(354, "Kind", "lock");
                builder.AddComponentParameter(355, "Size", "12px");
                builder.CloseComponent();
                builder.AddContent(356, SectionLockRules.TileWord(codesKey, lockRequests));
                builder.CloseElement();
                // The ask button needs TileAsks to be true and Ctx.AskFor to be non-null. If
                // either fails, TileLine is shown when it returns a value; otherwise nothing
                // follows the lock word.
                if (SectionLockRules.TileAsks(codesKey, lockRequests, Ctx.ViewingAs()) && Ctx.AskFor is { } askFor)
                {
                    builder.OpenElement(357, "button");
                    builder.AddAttribute(358, "type", "button");
                    builder.AddAttribute(359, "class", "acc-ask");
                    builder.AddAttribute(360, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => askFor(codesKey)));
                    builder.AddContent(361, SectionLockRules.TileAskLabel(codesKey, lockRequests));
                    builder.CloseElement();
                }
                else if (SectionLockRules.TileLine(codesKey, lockRequests) is { } line)
                {
                    builder.OpenElement(362, "span");
                    builder.AddAttribute(363, "class", "acc-locked-n");
                    builder.AddContent(364, line);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(366, "span");
            builder.AddAttribute(367, "class", "prow-acts");
            // The star and the pencil each need CanChangePlaces plus the place's own flag
            // (CanSetPrimary or CanEdit). Copy and Maps are always present.
            if (Ctx.CanChangePlaces && place.CanSetPrimary)
            {
                builder.OpenElement(368, "button");
                builder.AddAttribute(369, "class", "pctl pctl-sq pstar");
                builder.AddAttribute(370, "type", "button");
                builder.AddAttribute(371, "title", "Set as primary");
                builder.AddAttribute(372, "aria-label", "Set as primary");
                builder.AddAttribute(373, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Ctx.SetPrimary(place)));
                builder.OpenComponent<DsStrokeIcon>(374);
                builder.AddComponentParameter(375, "Kind", "star");
                builder.AddComponentParameter(376, "Size", "13px");
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.OpenComponent<DsCopyGlyph>(377);
            builder.AddComponentParameter(378, "Value", place.Address);
            builder.AddComponentParameter(379, "Title", "Copy address");
            builder.CloseComponent();
            builder.OpenElement(381, "button");
            builder.AddAttribute(382, "class", "pctl");
            builder.AddAttribute(383, "type", "button");
            builder.AddAttribute(384, "title", "Open in maps");
            builder.AddAttribute(385, "aria-label", "Open address in maps");
            // Maps hands the address text itself to Ctx.OpenMaps.
            builder.AddAttribute(386, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Ctx.OpenMaps(place.Address)));
            builder.AddContent(387, "Maps");
            builder.CloseElement();
            if (Ctx.CanChangePlaces && place.CanEdit)
            {
                builder.OpenComponent<ProfilePencil>(388);
                builder.AddComponentParameter(389, "Scope", place.EditScope);
                builder.AddComponentParameter(390, "Title", "Edit this address");
                builder.AddComponentParameter(391, "Square", true);
                builder.CloseComponent();
            }
            builder.CloseElement();

            builder.CloseElement();
        };
    }

    /// <summary>
    /// One contact row, the relationship eyebrow with its badges, the name, its first
    /// detail fact, and the copy, call, email and edit controls. A contact with several
    /// facts gives over an overflow count, <see cref="_factsOpen" /> holding the contacts
    /// the user has opened, and a whole-contact copy. A contact without a phone or
    /// email has no such button.
    /// </summary>
    private RenderFragment NetworkRowView(NetworkRow contact)
    {
        // Sequence numbers 392–475 are local to each contact row's fragment.
        return builder =>
        {
            builder.OpenElement(392, "div");
            builder.AddAttribute(393, "class", "prow prow-top prow-wrap ds-copy-host");
            // Either an emergency or a primary contact gets the brand edge; the badges below show
            // which of the two applies.
            builder.AddAttribute(394, "data-edge", contact.IsEmergency || contact.IsPrimary ? "brand" : null);
            builder.OpenElement(395, "span");
            builder.AddAttribute(396, "class", "prow-glyph");
            builder.OpenComponent<DsStrokeIcon>(397);
            builder.AddComponentParameter(398, "Kind", "person");
            builder.AddComponentParameter(399, "Size", "14px");
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(401, "span");
            builder.AddAttribute(402, "class", "prow-text");
            builder.OpenElement(403, "span");
            builder.AddAttribute(404, "class", "prow-meta");
            builder.OpenElement(405, "span");
            builder.AddContent(406, contact.Relationship);
            builder.CloseElement();
            if (contact.IsPrimary)
            {
                builder.AddMarkupContent(407, "<span class=\"pbadge\">Primary</span>");
            }
            if (contact.IsEmergency)
            {
                builder.AddMarkupContent(408, "<span class=\"pbadge\">Emergency</span>");
            }
            if (contact.HasEpa)
            {
                builder.AddMarkupContent(409, "<span class=\"pbadge\">EPA in place</span>");
            }
            if (!string.IsNullOrEmpty(contact.MetaExtra))
            {
                builder.OpenElement(410, "span");
                builder.AddAttribute(411, "class", "prow-extra");
                builder.AddMarkupContent(412, "· ");
                builder.AddContent(413, contact.MetaExtra);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.OpenElement(415, "span");
            builder.AddAttribute(416, "class", "prow-val");
            builder.AddContent(417, contact.Name);
            builder.CloseElement();
            if (contact.Facts.Count > 0)
            {
                // Read at build time. The "+N" callback is created with this component as its
                // receiver, so Blazor re-renders the component after the id is added, and the full
                // list then appears.
                var expanded = _factsOpen.Contains(contact.Id);
                builder.OpenElement(418, "span");
                builder.AddAttribute(419, "class", "facts");
                // A collapsed row shows only the first fact; an expanded row shows all of them in
                // their stored order.
                IEnumerable<ContactFact> shown = expanded ? contact.Facts : contact.Facts.Take(1);
                foreach (var fact in shown)
                {
                    builder.OpenElement(420, "span");
                    builder.AddAttribute(421, "class", "fact ds-copy-host");
                    builder.AddAttribute(422, "title", "Copy " + fact.Label);
                    builder.OpenElement(423, "span");
                    builder.AddAttribute(424, "class", "fact-k");
                    builder.AddContent(425, fact.Label);
                    builder.CloseElement();
                    builder.OpenElement(427, "span");
                    // Only a fact labelled exactly "Email" skips the prow-num class; every other
                    // label is styled as a number.
                    builder.AddAttribute(428, "class", "fact-v " + (fact.Label == "Email" ? null : "prow-num"));
                    builder.AddContent(429, fact.Value);
                    builder.CloseElement();
                    builder.OpenComponent<DsCopyGlyph>(431);
                    builder.AddComponentParameter(432, "Value", fact.Value);
                    builder.AddComponentParameter(433, "Title", "Copy " + fact.Label);
                    builder.AddComponentParameter(434, "Size", "11px");
                    builder.CloseComponent();
                    builder.CloseElement();
                }
                // The button shows only while collapsed and with more than one fact. For example,
                // 3 facts show the first fact and "+2", with the aria label "Show 2 more".
                if (!expanded && contact.Facts.Count > 1)
                {
                    builder.OpenElement(435, "button");
                    builder.AddAttribute(436, "class", "more");
                    builder.AddAttribute(437, "type", "button");
                    builder.AddAttribute(438, "aria-label", $"Show {contact.Facts.Count - 1} more");
                    builder.AddAttribute(439, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _factsOpen.Add(contact.Id)));
                    builder.AddContent(440, "+");
                    builder.AddContent(441, contact.Facts.Count - 1);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(443, "span");
            builder.AddAttribute(444, "class", "prow-acts");
            // The whole-contact copy is gated by the row's HasMultipleFacts flag rather than by
            // Facts.Count, and it sends CopyPayload through Ctx.Copy.
            if (contact.HasMultipleFacts)
            {
                builder.OpenElement(445, "button");
                builder.AddAttribute(446, "class", "pctl pctl-sq pctl-glyph");
                builder.AddAttribute(447, "type", "button");
                builder.AddAttribute(448, "title", "Copy whole contact");
                builder.AddAttribute(449, "aria-label", "Copy all details for " + contact.Name);
                builder.AddAttribute(450, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Ctx.Copy(contact.CopyPayload)));
                builder.AddMarkupContent(451, "⧉");
                builder.CloseElement();
            }
            // HasPhone gates the Call button, and Phone is null-forgiven on the strength of that
            // flag. HasEmailFact does the same for Email below.
            if (contact.HasPhone)
            {
                builder.OpenElement(452, "button");
                builder.AddAttribute(453, "class", "pctl");
                builder.AddAttribute(454, "type", "button");
                builder.AddAttribute(455, "title", contact.Phone);
                builder.AddAttribute(456, "aria-label", "Call " + contact.Name);
                builder.AddAttribute(457, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Ctx.Call(contact.Phone!)));
                builder.OpenComponent<DsStrokeIcon>(458);
                builder.AddComponentParameter(459, "Kind", "call");
                builder.AddComponentParameter(460, "Size", "14px");
                builder.CloseComponent();
                builder.AddMarkupContent(461, "<span>Call</span>");
                builder.CloseElement();
            }
            if (contact.HasEmailFact)
            {
                builder.OpenElement(462, "button");
                builder.AddAttribute(463, "class", "pctl");
                builder.AddAttribute(464, "type", "button");
                builder.AddAttribute(465, "title", contact.Email);
                builder.AddAttribute(466, "aria-label", "Email " + contact.Name);
                builder.AddAttribute(467, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Ctx.Email(contact.Email!)));
                builder.OpenComponent<DsStrokeIcon>(468);
                builder.AddComponentParameter(469, "Kind", "email");
                builder.AddComponentParameter(470, "Size", "14px");
                builder.CloseComponent();
                builder.AddMarkupContent(471, "<span>Email</span>");
                builder.CloseElement();
            }
            // Every contact row gets an edit pencil with its own scope; no edit-right check is
            // made here.
            builder.OpenComponent<ProfilePencil>(472);
            builder.AddComponentParameter(473, "Scope", contact.EditScope);
            builder.AddComponentParameter(474, "Title", "Edit this contact");
            builder.AddComponentParameter(475, "Square", true);
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        };
    }
}
