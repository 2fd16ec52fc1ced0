/*
 * Builds the side column of the supervision page with a RenderTreeBuilder, and the detail card for
 * the picked row. SideColumn draws, in order: the staff strip (group supervisions only), the card
 * from PickCard when a row is picked, and a search box over a grouped list of rows with optional
 * claim ticks. Inside the same section, after the list, it adds a collapsible symbol key. PickCard
 * shows one row's summary lines, flag buttons that open an explanation, a claim checkbox, and
 * toggle buttons for record kinds. Both read the component fields _find, _sel, _why, _kind,
 * _keyOpen and _reclaim plus the Claim object, and their click and input handlers change those
 * fields for the next render.
 */
using System;
using System.Linq;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client.Appointments;
using Raldalio.Core.Roster;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Appointments.Supervision;

public partial class SupervisionPage : ComponentBase, IDisposable
{
    /// <summary>
    /// The side column: the staff strip for a group supervision, the picked person's card,
    /// and the searchable list of the staff member's clients with the symbol key beneath.
    /// </summary>
    private RenderFragment SideColumn(ApptSupervisionPageDto p) => builder =>
    {
        // Computed once per render. A null picked value means no card is drawn, and ticksShown
        // decides both the tick column and the room line on every row.
        var picked = Picked(p);
        var ticksShown = TicksShown(p);

        // This outer div is closed by the last CloseElement of the fragment; the section opened
        // below is closed just before it.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "sv-side");
        // The staff strip exists only for a group supervision. Its value is the current staff id
        // as a string, and choosing a segment passes that segment's id to PickStaffAsync.
        if (p.Group)
        {
            builder.OpenComponent<DsKindStrip>(2);
            builder.AddComponentParameter(3, "AriaLabel", "Staff in the supervision");
            builder.AddComponentParameter(4, "Value", p.Staff.Id.ToString());
            builder.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<string>(this, PickStaffAsync));
            // The segments are rebuilt from StaffTabs on each render, one per tab, carrying its
            // id, name and tone.
            builder.AddComponentParameter(6, "Segments",
                SupervisionView.StaffTabs(p).Select(t => new DsSegmentScope.Segment(t.Id, t.Name, Tone: t.Tone)).ToList());
            builder.CloseComponent();
            // WhoIsHere is emitted inside the group branch, so a one-to-one supervision shows
            // neither it nor the strip.
            builder.AddContent(7, WhoIsHere(p));
        }
        if (picked is not null)
        {
            // The card sits above the client list and only appears when Picked returned a row.
            builder.AddContent(8, PickCard(p, picked));
        }

        builder.OpenElement(9, "section");
        builder.AddAttribute(10, "class", "sv-pnl sv-ppl");
        builder.AddAttribute(11, "data-tour", "supervision-clients");
        builder.AddAttribute(12, "aria-label", p.Staff.First + "'s clients");

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "sv-pnlh");
        builder.OpenElement(15, "span");
        builder.AddAttribute(16, "class", "sv-sh");
        // The bold heading holds the first name plus "'s clients"; the "last 2 weeks" label is a
        // sibling span inside the same sv-sh span.
        builder.OpenElement(17, "b");
        builder.AddAttribute(18, "class", "sv-h2");
        builder.AddContent(19, p.Staff.First);
        builder.AddContent(20, "'s clients");
        builder.CloseElement();
        builder.OpenElement(21, "span");
        builder.AddAttribute(22, "class", "sv-k");
        builder.AddContent(23, "last 2 weeks");
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(24, "input");
        builder.AddAttribute(25, "class", "sv-inp");
        builder.AddAttribute(26, "type", "search");
        // The box shows _find, and each input event stores the new text there, with a null value
        // becoming an empty string. The no-match message further down quotes this same text,
        // trimmed.
        builder.AddAttribute(27, "value", _find);
        builder.AddAttribute(28, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) =>
        {
            _find = e.Value as string ?? string.Empty;
        }));
        builder.AddAttribute(29, "placeholder", "Search all of " + p.Staff.First + "'s clients");
        builder.AddAttribute(30, "aria-label", "Search all of " + p.Staff.First + "'s clients");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(31, "div");
        builder.AddAttribute(32, "class", "sv-list");
        // Each group is a label, a flag saying whether to print that label, and the rows to draw.
        // Groups.Count is read again after the loop to decide on the empty message.
        var groups = Groups(p);
        foreach (var (label, head, visible) in groups)
        {
            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "sv-grp");
            builder.AddAttribute(35, "role", "group");
            builder.AddAttribute(36, "aria-label", label);
            // With head false the group still carries role group and its label as aria-label, so
            // screen readers keep the grouping even without the visible heading.
            if (head)
            {
                builder.OpenElement(37, "span");
                builder.AddAttribute(38, "class", "sv-k sv-gl");
                builder.AddContent(39, label);
                builder.CloseElement();
            }
            foreach (var x in visible)
            {
                // A row counts as open when its id equals _sel; this drives data-on on the row and
                // aria-pressed on its button.
                var open = x.Id == _sel;
                var ticked = Claim.Has(x.Id);
                // Client rows use ShiftsLine. The staff member's own row instead names the last
                // supervision day, or says "first supervision" when PreviousDate is null.
                var shifts = !x.IsStaff
                    ? SupervisionView.ShiftsLine(x)
                    : "The staff member" + (p.PreviousDate is { } d ? " · last supervision " + SupervisionView.Day(d) : " · first supervision");
                // The note appears only for a ticked row once the stage is Finished and _reclaim
                // is off. For example, such a client reads "Claimed " followed by Quarters of the
                // quarters Claim holds for that id.
                var claimedNote = ticked && p.Stage == SupervisionStage.Finished && !_reclaim
                    ? "Claimed " + SupervisionView.Quarters(Claim.QuartersOf(x.Id)) : null;
                // RoomLine is only asked for when ticks are shown, so room text never appears in
                // the list otherwise.
                var room = ticksShown ? RoomLine(x) : null;

                builder.OpenElement(40, "div");
                builder.AddAttribute(41, "class", "sv-cr");
                builder.AddAttribute(42, "data-on", open ? "1" : "0");
                // The sv-crt span is emitted for every row while ticks are shown, so a staff row
                // gets an empty span and no checkbox.
                if (ticksShown)
                {
                    builder.OpenElement(43, "span");
                    builder.AddAttribute(44, "class", "sv-crt");
                    if (!x.IsStaff)
                    {
                        builder.OpenComponent<DsInputCheckbox>(45);
                        builder.AddComponentParameter(46, "Checked", ticked);
                        // TickOff decides whether the box is locked. The spoken label comes from
                        // TickWords, using the name, the tick state, whether the claim is full,
                        // and the supervision's quarters.
                        builder.AddComponentParameter(47, "Disabled", TickOff(x.Id));
                        builder.AddComponentParameter(48, "AriaLabel", SupervisionView.TickWords(x.Name, ticked, Claim.Full, p.Quarters));
                        // The lambda captures the foreach variable x, which is a fresh variable
                        // per iteration, so each checkbox passes its own row to TickAsync.
                        builder.AddComponentParameter(49, "CheckedChanged", EventCallback.Factory.Create<bool>(this, (bool v) => TickAsync(x, v)));
                        builder.CloseComponent();
                    }
                    builder.CloseElement();
                }

                // The whole row is one button. Its label joins name, shift text, claimed note and
                // room, then either the flag labels after a colon or ": nothing flagged". For
                // example: "Name, shifts, Claimed …: FlagA, FlagB".
                builder.OpenElement(50, "button");
                builder.AddAttribute(51, "type", "button");
                builder.AddAttribute(52, "class", "sv-cc");
                builder.AddAttribute(53, "aria-pressed", Str(open));
                builder.AddAttribute(54, "aria-label", x.Name + ", " + shifts + (claimedNote == null ? "" : ", " + claimedNote)
                                                     + (room == null ? "" : ", " + room)
                                                     + (x.Flags.Count > 0 ? ": " + string.Join(", ", x.Flags.Select(f => f.Label)) : ": nothing flagged"));
                // Clicking a row hands its id to Pick.
                builder.AddAttribute(55, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Pick(x.Id)));

                builder.OpenElement(56, "span");
                builder.AddAttribute(57, "class", "sv-cl");
                builder.OpenElement(58, "span");
                builder.AddAttribute(59, "class", "sv-nm");
                builder.AddContent(60, x.Name);
                builder.CloseElement();
                if (x.Flags.Count > 0)
                {
                    builder.OpenElement(61, "span");
                    builder.AddAttribute(62, "class", "sv-syms");
                    // The symbols are hidden from assistive technology because the button's
                    // aria-label already lists every flag label. Each symbol shows its count, with
                    // icon, tone and title taken from the flag.
                    builder.AddAttribute(63, "aria-hidden", "true");
                    foreach (var f in x.Flags)
                    {
                        builder.OpenElement(64, "span");
                        builder.AddAttribute(65, "class", "sv-sym");
                        builder.AddAttribute(66, "data-i", f.Icon);
                        builder.AddAttribute(67, "data-tone", f.Tone);
                        builder.AddAttribute(68, "title", f.Label);
                        builder.AddContent(69, f.Count);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.OpenElement(70, "span");
                builder.AddAttribute(71, "class", "sv-cl");
                builder.OpenElement(72, "span");
                builder.AddAttribute(73, "class", "sv-k");
                builder.AddContent(74, shifts);
                builder.CloseElement();
                // claimedNote is null unless the conditions above held, so this span appears only
                // for claimed rows of a finished supervision.
                if (claimedNote is { } qc)
                {
                    builder.OpenElement(75, "span");
                    builder.AddAttribute(76, "class", "sv-qc");
                    builder.AddContent(77, qc);
                    builder.CloseElement();
                }
                builder.CloseElement();

                if (room is not null)
                {
                    builder.OpenElement(78, "span");
                    builder.AddAttribute(79, "class", "sv-cl");
                    builder.OpenElement(80, "span");
                    builder.AddAttribute(81, "class", "sv-k");
                    // Rooms with CapQuarters below 1 get the warn tone, and any other value passes
                    // null.
                    builder.AddAttribute(82, "data-tone", x.CapQuarters < 1 ? "warn" : null);
                    builder.AddContent(83, room);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                // Closes the row button; the next CloseElement closes the sv-cr row div, and the
                // one after the inner loop closes the group div.
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        // No groups at all gives a single paragraph quoting the trimmed search text between curly
        // quotes, still inside the sv-list div.
        if (groups.Count == 0)
        {
            builder.OpenElement(84, "div");
            builder.AddAttribute(85, "class", "sv-rc");
            builder.OpenElement(86, "p");
            builder.AddAttribute(87, "class", "sv-p");
            builder.AddAttribute(88, "data-none", "1");
            builder.AddContent(89, "No client of ");
            builder.AddContent(90, p.Staff.First);
            builder.AddContent(91, "'s matches \u201C");
            builder.AddContent(92, _find.Trim());
            builder.AddContent(93, "\u201D.");
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        // SymbolKey yields icon and tone pairs; with none, the key and its toggle button are left
        // out entirely.
        var symbols = SymbolKey(p);
        if (symbols.Count > 0)
        {
            builder.OpenElement(94, "div");
            builder.AddAttribute(95, "class", "sv-symkey");
            builder.OpenElement(96, "button");
            builder.AddAttribute(97, "type", "button");
            builder.AddAttribute(98, "class", "sv-add");
            builder.AddAttribute(99, "aria-expanded", Str(_keyOpen));
            // The button flips _keyOpen, and aria-expanded mirrors that field, so the list below
            // appears on the render after the click.
            builder.AddAttribute(100, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            {
                _keyOpen = !_keyOpen;
            }));
            builder.AddContent(101, "What the symbols mean");
            builder.CloseElement();
            if (_keyOpen)
            {
                builder.OpenElement(102, "div");
                builder.AddAttribute(103, "class", "sv-kis");
                // Each entry repeats the list's sv-sym markup for that icon and tone, followed by
                // the words from SymbolWords.
                foreach (var (icon, tone) in symbols)
                {
                    builder.OpenElement(104, "span");
                    builder.AddAttribute(105, "class", "sv-ki");
                    builder.OpenElement(106, "span");
                    builder.AddAttribute(107, "class", "sv-sym");
                    builder.AddAttribute(108, "data-i", icon);
                    builder.AddAttribute(109, "data-tone", tone);
                    builder.AddAttribute(110, "aria-hidden", "true");
                    builder.CloseElement();
                    builder.AddContent(111, SupervisionView.SymbolWords(icon));
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        // Closes the clients section, which holds the symbol key too; the following line closes
        // the outer sv-side div.
        builder.CloseElement();
        builder.CloseElement();
    };

    /// <summary>
    /// The picked person's card: who they are, their flags with an explanation on demand,
    /// the claim tick for a client, and the toggle buttons over their records.
    /// </summary>
    private RenderFragment PickCard(ApptSupervisionPageDto p, ApptSupervisionRowDto r) => builder =>
    {
        // Picks the flag of this row whose Key equals _why. It is null when _why is null or names
        // no flag of this row, so a stale _why from another row shows nothing here.
        var why = r.Flags.FirstOrDefault(e => e.Key == _why);
        // Staff rows are never treated as ticked, whatever Claim holds for their id.
        var tick = !r.IsStaff && Claim.Has(r.Id);

        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "sv-card sv-pick");
        builder.AddAttribute(2, "aria-label", "Selected: " + r.Name);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "sv-pkh");
        builder.OpenElement(5, "span");
        builder.OpenElement(6, "b");
        builder.AddAttribute(7, "class", "sv-h2");
        builder.AddContent(8, r.Name);
        builder.CloseElement();
        builder.OpenElement(9, "span");
        builder.AddAttribute(10, "class", "sv-k");
        // Staff get their position, falling back to "Staff member", plus the manager's name and
        // "not claimed". Clients get their funding line, or a fallback when it is null.
        builder.AddContent(11, r.IsStaff
            ? (p.Staff.Position ?? "Staff member") + " · supervised by " + p.Manager.Name + " · not claimed"
            : (r.Line ?? "No funding line on record"));
        builder.CloseElement();
        builder.OpenElement(12, "span");
        builder.AddAttribute(13, "class", "sv-k");
        // Staff see the last supervision day, or "First supervision with" the manager's first name
        // when there is no previous date. Clients get ShiftsLong for this staff member.
        builder.AddContent(14, r.IsStaff
            ? (p.PreviousDate is { } d ? "Last supervision " + SupervisionView.Day(d) : "First supervision with " + p.Manager.First)
            : SupervisionView.ShiftsLong(r, p.Staff.First));
        builder.CloseElement();
        // Unlike the list rows, the card asks RoomLine whether or not ticks are shown, and draws
        // the line whenever it returns text.
        if (RoomLine(r) is { } room)
        {
            builder.OpenElement(15, "span");
            builder.AddAttribute(16, "class", "sv-k");
            builder.AddAttribute(17, "data-tone", r.CapQuarters < 1 ? "warn" : null);
            builder.AddContent(18, room + " in this claim period");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        if (r.Flags.Count > 0)
        {
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "sv-flags");
            foreach (var flag in r.Flags)
            {
                builder.OpenElement(21, "button");
                builder.AddAttribute(22, "type", "button");
                builder.AddAttribute(23, "class", "sv-flag");
                builder.AddAttribute(24, "data-i", flag.Icon);
                builder.AddAttribute(25, "data-tone", flag.Tone);
                builder.AddAttribute(26, "aria-expanded", Str(flag.Key == _why));
                // Clicking the flag that is already open sets _why to null and closes it; clicking
                // any other flag switches the explanation to that flag.
                builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                {
                    _why = flag.Key == _why ? null : flag.Key;
                }));
                builder.AddContent(28, flag.Label);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(29, "span");
            builder.AddAttribute(30, "class", "sv-k");
            builder.AddContent(31, "Nothing flagged for ");
            builder.AddContent(32, r.First);
            builder.AddContent(33, ".");
            builder.CloseElement();
        }

        // The explanation box uses role status and takes the flag's tone; it repeats the label and
        // shows the flag's Why text.
        if (why is not null)
        {
            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "sv-why");
            builder.AddAttribute(36, "role", "status");
            builder.AddAttribute(37, "data-tone", why.Tone);
            builder.OpenElement(38, "span");
            builder.OpenElement(39, "b");
            builder.AddAttribute(40, "class", "sv-v");
            builder.AddContent(41, why.Label);
            builder.CloseElement();
            builder.OpenElement(42, "span");
            builder.AddAttribute(43, "class", "sv-p");
            builder.AddAttribute(44, "data-sm", "1");
            builder.AddContent(45, why.Why);
            builder.CloseElement();
            // Only flags with a View get a button. It passes that view and the flag's OpenKey to
            // OpenKindAsync, with ShowWords supplying the caption.
            if (why.View is { } view)
            {
                builder.OpenElement(46, "button");
                builder.AddAttribute(47, "type", "button");
                builder.AddAttribute(48, "class", "sv-add");
                builder.AddAttribute(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenKindAsync(view, why.OpenKey)));
                builder.AddContent(50, ShowWords(view, p));
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.OpenElement(51, "button");
            builder.AddAttribute(52, "type", "button");
            builder.AddAttribute(53, "class", "sv-ib sv-sm");
            builder.AddAttribute(54, "aria-label", "Close the explanation");
            // The close button clears _why, so no flag of any row stays expanded.
            builder.AddAttribute(55, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            {
                _why = null;
            }));
            builder.AddContent(56, "✕");
            builder.CloseElement();
            builder.CloseElement();
        }

        // The claim checkbox is for clients only, and only when TicksShown allows ticks. It uses
        // the same TickOff and TickAsync as the list checkbox, so both stay consistent.
        if (!r.IsStaff && TicksShown(p))
        {
            builder.OpenElement(57, "div");
            builder.AddAttribute(58, "class", "sv-ccf");
            builder.OpenComponent<DsInputCheckbox>(59);
            builder.AddComponentParameter(60, "Label", "Claim against " + r.First);
            builder.AddComponentParameter(61, "Checked", tick);
            builder.AddComponentParameter(62, "Disabled", TickOff(r.Id));
            builder.AddComponentParameter(63, "CheckedChanged", EventCallback.Factory.Create<bool>(this, (bool v) => TickAsync(r, v)));
            builder.CloseComponent();
            builder.OpenElement(64, "span");
            builder.AddAttribute(65, "class", "sv-sp");
            builder.CloseElement();
            builder.OpenElement(66, "span");
            builder.AddAttribute(67, "class", "sv-k");
            // TickNote explains the current tick state for this client id next to the box.
            builder.AddContent(68, TickNote(p, r.Id, tick));
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(69, "div");
        builder.AddAttribute(70, "class", "sv-rtabs");
        builder.AddAttribute(71, "data-tour", "supervision-records");
        builder.AddAttribute(72, "role", "group");
        builder.AddAttribute(73, "aria-label", r.First + "'s records");
        // Kinds(r.IsStaff) gives key and name pairs for the record tabs. The tab whose key equals
        // _kind reports aria-pressed, and a click passes its key to ToggleKindAsync.
        foreach (var (kindKey, kn) in SupervisionView.Kinds(r.IsStaff))
        {
            var n = SupervisionView.KindCount(r, kindKey);
            builder.OpenElement(74, "button");
            builder.AddAttribute(75, "type", "button");
            builder.AddAttribute(76, "aria-pressed", Str(_kind == kindKey));
            builder.AddAttribute(77, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleKindAsync(kindKey)));
            builder.AddContent(78, kn);
            // KindCount may be null, in which case no count badge is drawn. The journals badge
            // turns to warn when JournalsWaiting is above zero.
            if (n is { } c)
            {
                builder.OpenElement(79, "span");
                builder.AddAttribute(80, "class", "sv-n");
                builder.AddAttribute(81, "data-t", kindKey == "journals" && r.JournalsWaiting > 0 ? "warn" : "");
                builder.AddContent(82, c);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();

        // Closes the sv-card section opened at the top of the card.
        builder.CloseElement();
    };
}
