/*
 * Draws three cells of the To do list grid: the Added cell (the age with its tone, a line under
 * it, and urgent and new counts), the Record cell (the record text or a list of permission keys),
 * and the Why cell (the reason, a note when the row opens on another host, and at most one row
 * action). Each method decides its branch and works out its counts and flags when it is called,
 * then returns a RenderFragment that only writes markup from those captured values. The key list
 * reads the shared _allKeys set to choose between every key and the first three, and ToggleKeys
 * flips that set for one row. The action buttons hand off to ClearAsync, AskFollowUp and
 * AskDismiss, which live in the other parts of the class.
 */
using Raldalio.Application.DTOs.Manager;
using Raldalio.Application.DTOs.Users;
using Raldalio.Core.Manager;
using EvtaRel.UI.Components;
using EvtaRel.UI.Shell;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Manager;

// The Added, Record and Why cells: what Added says beside the age, the record with its
// permission keys, and the row's own actions.
public partial class ToDoListCentre
{
    /// <summary>
    /// Time waiting comes first, then the line under it and the new marker.
    /// </summary>
    private RenderFragment Added(ToDoListRow r)
    {
        // A line counts its members: how many are urgent and how many are new since the last visit.
        if (ToDoListQueues.IsLine(r))
        {
            // Both counts are taken once, before the fragment is built, so the fragment itself
            // only writes what was counted here.
            int fresh = ToDoListQueues.NewSince(r, _since);
            int urgent = r.Members.Count(m => m.Urgent);
            // Only the "Credentials expiring" line takes the urgent tone on its age, and only
            // while at least one member is urgent. Any other line, such as one aged 9 days, falls
            // through to the seven-day warn rule in the next attribute.
            bool soonestUrgent = r.Queue == "Credentials expiring" && urgent > 0;
            return b =>
            {
            b.OpenElement(0, "span"); b.AddAttribute(1, "class", "tdl-added");
            b.OpenElement(2, "span");
            b.AddAttribute(3, "class", "gm-age");
            // Blazor leaves out an attribute whose value is null. A line younger than seven days
            // that is not the urgent credentials case therefore carries no data-tone at all.
            b.AddAttribute(4, "data-tone", soonestUrgent ? "urgent" : r.AgeDays >= 7 ? "warn" : null);
            b.AddContent(5, r.AgeLabel);
            b.CloseElement();
            b.OpenElement(6, "span"); b.AddAttribute(7, "class", "tdl-added-line");
            // The age word comes first. The urgent and new counts below are nested inside the same
            // tdl-added-line span, after it.
            b.AddContent(8, ToDoListQueues.AgeWord(r));
            if (urgent > 0)
            {
                b.OpenElement(9, "span");
                b.AddAttribute(10, "class", "gm-age");
                b.AddAttribute(11, "data-tone", "urgent");
                // With 2 urgent members this reads "2 urgent". It takes the urgent tone whatever
                // the line's age.
                b.AddContent(12, $"{urgent} urgent");
                b.CloseElement();
            }
            if (fresh > 0)
            {
                b.OpenElement(13, "span"); b.AddAttribute(14, "class", "tdl-new");
                // The new count reads, for example, "3 new". It is left out entirely when no
                // member is new since the last visit.
                b.AddContent(15, $"{fresh} new");
                b.CloseElement();
            }
            b.CloseElement(); // tdl-added-line
            b.CloseElement();
            };
        }
        // Something sent and now with a reviewer: the sent line replaces the age.
        if (ToDoListRows.Quiet(r))
        {
            // A quiet row drops the age span and the new marker. It shows the sent line and the
            // fixed "With a reviewer" text instead.
            return b =>
            {
                b.OpenElement(0, "span"); b.AddAttribute(1, "class", "tdl-added");
                b.OpenElement(2, "span"); b.AddAttribute(3, "class", "tdl-sent");
                b.AddContent(4, ToDoListRows.SentLine(r));
                b.CloseElement();
                b.OpenElement(5, "span"); b.AddAttribute(6, "class", "tdl-added-line");
                b.AddContent(7, "With a reviewer");
                b.CloseElement();
                b.CloseElement();
            };
        }
        // A null line together with a false isNew means nothing is drawn under the age.
        string? line = ToDoListRows.AddedLine(r);
        // With no last visit recorded (_since is null), no single row is ever marked new.
        bool isNew = _since is { } since && ToDoListRows.IsNew(r, since);
        return b =>
        {
            b.OpenElement(0, "span"); b.AddAttribute(1, "class", "tdl-added");
            b.OpenElement(2, "span");
            b.AddAttribute(3, "class", "gm-age");
            // Urgent wins over age. A row 10 days old that is urgent reads urgent, a non-urgent
            // 10-day row reads warn, and a 3-day non-urgent row gets no tone.
            b.AddAttribute(4, "data-tone", r.Urgent ? "urgent" : r.AgeDays >= 7 ? "warn" : null);
            b.AddContent(5, r.AgeLabel);
            b.CloseElement();
            // The under-line span is written only when it has something to hold. When only isNew
            // is true, line is null and the span holds just the New marker.
            if (line is not null || isNew)
            {
                b.OpenElement(6, "span"); b.AddAttribute(7, "class", "tdl-added-line");
                b.AddContent(8, line);
                if (isNew)
                {
                    // The markup is a fixed literal, so no row data passes through
                    // AddMarkupContent here.
                    b.AddMarkupContent(9, "<span class=\"tdl-new\">New</span>");
                }
                b.CloseElement();
            }
            b.CloseElement();
        };
    }

    // The Record column: the record and its sub line, or its permission keys where it has them.
    private RenderFragment RecordCell(ToDoListRow r)
    {
        // A null key list means the record is shown as text. A non-null but empty list still goes
        // to KeyList, which then draws an empty tdl-keys span with no toggle.
        IReadOnlyList<ToDoListPermissionKey>? keys = r.Keys;
        if (keys is null)
        {
            return b =>
            {
                b.AddMarkupContent(0, "\n        ");
                b.OpenElement(1, "span"); b.AddAttribute(2, "class", "dsg-v");
                // The title repeats the record text, so the full value is available as a tooltip
                // on hover.
                b.AddAttribute(3, "title", r.Record);
                b.AddContent(4, r.Record);
                b.CloseElement();
                // The sub line is skipped when RecordSub is null or empty, so no empty dsg-k span
                // appears.
                if (!string.IsNullOrEmpty(r.RecordSub))
                {
                    b.OpenElement(5, "span"); b.AddAttribute(6, "class", "dsg-k");
                    b.AddAttribute(7, "title", r.RecordSub);
                    b.AddContent(8, r.RecordSub);
                    b.CloseElement();
                }
            };
        }
        return KeyList(r, keys);
    }

    /// <summary>
    /// Takes a non-null key list. It draws one link-like span per shown key, then a more/fewer
    /// toggle when the list is longer than three.
    /// </summary>
    private RenderFragment KeyList(ToDoListRow r, IReadOnlyList<ToDoListPermissionKey> keys)
    {
        // Each key opens its own place; past three they fold behind a toggle.
        return b =>
        {
            b.OpenElement(0, "span"); b.AddAttribute(1, "class", "tdl-keys");
            // _allKeys holds the keys of rows whose full list is open. With 5 keys and the row
            // collapsed, 3 keys show followed by "and 2 more"; once expanded, all 5 show followed
            // by "Show fewer".
            IEnumerable<ToDoListPermissionKey> shown = _allKeys.Contains(r.Key)
                ? keys : keys.Take(3);
            foreach (var key in shown)
            {
                b.OpenElement(2, "span");
                b.AddAttribute(3, "class", "dsg-press tdl-key");
                b.AddAttribute(4, "role", "link");
                b.AddAttribute(5, "tabindex", "0");
                // Each lambda captures its own foreach variable, so every key navigates to its own
                // permission route. forceLoad: false keeps the navigation inside the running app.
                b.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(
                    this, () => Nav.NavigateTo(ToDoListRows.PermissionRoute(key.Key), forceLoad: false)));
                // Stopped so the row's own open does not follow the key.
                b.AddEventStopPropagationAttribute(7, "onclick", true);
                // Prevent-default goes with the stop-propagation above, so the click does nothing
                // beyond the key's own navigation.
                b.AddEventPreventDefaultAttribute(8, "onclick", true);
                b.AddContent(9, key.Name);
                b.CloseElement();
            }
            // The toggle appears only past three keys. A row with exactly three keys shows them
            // all and has no toggle.
            if (keys.Count > 3)
            {
                b.OpenElement(10, "span");
                b.AddAttribute(11, "class", "dsg-press tdl-key tdl-key-more");
                b.AddAttribute(12, "role", "button");
                b.AddAttribute(13, "tabindex", "0");
                // aria-expanded uses the same _allKeys test as the shown list, so the announced
                // state matches what is drawn.
                b.AddAttribute(15, "aria-expanded", _allKeys.Contains(r.Key) ? "true" : "false");
                b.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleKeys(r)));
                b.AddEventStopPropagationAttribute(17, "onclick", true);
                b.AddEventPreventDefaultAttribute(18, "onclick", true);
                // The remaining count is keys.Count minus 3. Eight keys collapsed read "and 5
                // more".
                b.AddContent(19, _allKeys.Contains(r.Key) ? "Show fewer" : $"and {keys.Count - 3} more");
                b.CloseElement();
            }
            b.CloseElement();
        };
    }

    /// <summary>
    /// The action buttons are tested in a fixed order: Clear first, then Followed up, then Dismiss.
    /// A row that qualifies for more than one shows only the first.
    /// </summary>
    private RenderFragment WhyCell(ToDoListRow r) => b =>
    {
        b.OpenElement(0, "span"); b.AddAttribute(1, "class", "tdl-why");
        b.OpenElement(2, "span"); b.AddAttribute(3, "class", "gm-why");
        b.AddContent(4, r.Why);
        b.CloseElement();
        // Elsewhere is true for a row that is not a line, a survey or an exit and whose route this
        // host's Places does not open. OpenAsync refuses such a row with the same test.
        if (Elsewhere(r))
        {
            // Says in words where a row this host cannot open is opened instead.
            b.OpenElement(5, "span");
            b.AddAttribute(6, "class", "dsg-k tdl-elsewhere");
            b.OpenComponent<DsStrokeIcon>(7);
            b.AddComponentParameter(8, nameof(DsStrokeIcon.Kind), "popout");
            b.AddComponentParameter(9, nameof(DsStrokeIcon.Size), "13");
            b.CloseComponent();
            b.AddContent(10, " ");
            b.AddContent(11, "Open this on the PC");
            b.CloseElement();
        }
        // Clear takes precedence over the follow-up and dismiss actions.
        if (ToDoListRows.Clears(r))
        {
            // Labelled, not a bare tick: the aria-label says what it clears.
            b.OpenElement(20, "span");
            b.AddAttribute(21, "class", "dsg-press tdl-clear");
            b.AddAttribute(22, "role", "button");
            b.AddAttribute(23, "tabindex", "0");
            b.AddAttribute(24, "title", ToDoListClears.Title(r));
            b.AddAttribute(25, "aria-label", ToDoListClears.Name(r));
            // ClearAsync returns without doing anything unless the row has a PaymentInformationId
            // or a FormRecordId.
            b.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ClearAsync(r)));
            b.AddEventStopPropagationAttribute(27, "onclick", true);
            // The click must not also open the row underneath.
            b.AddEventPreventDefaultAttribute(28, "onclick", true);
            b.OpenComponent<DsStrokeIcon>(29);
            b.AddComponentParameter(30, nameof(DsStrokeIcon.Kind), "tick");
            b.AddComponentParameter(31, nameof(DsStrokeIcon.Size), "13");
            b.CloseComponent();
            b.AddContent(32, "Clear");
            b.CloseElement();
        }
        else if (UrgentToDoListRows.FollowsUp(r))
        {
            // This only opens the follow-up sheet. The row leaves the list later, when the sheet
            // reports back through FollowedUp.
            b.OpenElement(33, "span");
            b.AddAttribute(34, "class", "dsg-press tdl-clear");
            b.AddAttribute(35, "role", "button");
            b.AddAttribute(36, "tabindex", "0");
            // Unlike Clear, this button has no title. Its accessible name comes from the
            // aria-label alone.
            b.AddAttribute(37, "aria-label", UrgentToDoListRows.FollowUpName(r));
            b.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                () => AskFollowUp(r)));
            b.AddEventStopPropagationAttribute(39, "onclick", true);
            b.AddEventPreventDefaultAttribute(40, "onclick", true);
            b.AddContent(41, "Followed up");
            b.CloseElement();
        }
        else if (ToDoListRows.Dismisses(r))
        {
            // AskDismiss opens the confirm dialog with an empty reason. It does nothing while an
            // earlier dismissal is still in flight.
            b.OpenElement(42, "span");
            b.AddAttribute(43, "class", "dsg-press tdl-clear");
            b.AddAttribute(44, "role", "button");
            b.AddAttribute(45, "tabindex", "0");
            b.AddAttribute(46, "aria-label", ToDoListRows.DismissName(r));
            b.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AskDismiss(r)));
            b.AddEventStopPropagationAttribute(48, "onclick", true);
            b.AddEventPreventDefaultAttribute(49, "onclick", true);
            b.AddContent(50, "Dismiss");
            b.CloseElement();
        }
        b.CloseElement();
    };

    /// <summary>
    /// Remove returns false when the key is absent, so one call both tests and collapses the list,
    /// and an absent key is added to expand it. Because the callback is created with this component
    /// as its receiver, the page re-renders after the click.
    /// </summary>
    private void ToggleKeys(ToDoListRow r)
    {
        if (!_allKeys.Remove(r.Key))
        {
            _allKeys.Add(r.Key);
        }
    }
}
