/*
 * Builds the grid's column list: for each column, the value shown, how it filters, whether it
 * sorts or groups, and how its cell is drawn. BuildColumns always starts from an empty list. It
 * drops the About column for a client and appends the pin column only while pins are available. It
 * runs in OnInitializedAsync with the default flags, runs again once ReadPermissionsAsync has set
 * _isClient and the other flags, and runs again whenever Pins.Changed fires. Until the permission
 * read returns, a client therefore still sees the About column.
 */
using Raldalio.Application.DTOs.Manager;
using EvtaRel.UI.Components;
using EvtaRel.UI.Shell;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Manager;

// Grid column construction: what the table can filter, sort and group, built again once the
// page's permissions are in and whenever the pins change.
public partial class ToDoListCentre
{
    /// <summary>
    /// Replaces _columns wholesale. The Record, Why and Added cells draw through RecordCell,
    /// WhyCell and Added, and the pin cell draws through TogglePinAsync.
    /// </summary>
    private void BuildColumns()
    {
        // A fresh list is assigned rather than the old one being cleared, so the list handed to
        // the grid on an earlier render is never changed in place. In the What column,
        // Array.IndexOf returns -1 for a kind missing from KindOrder, so such rows sort ahead of
        // every listed kind in the ascending order.
        _columns = new List<GridColumn<ToDoListRow>>();
        // What, about whom, the record, its form type, who from, why and since when; the pin last.
        _columns.Add(new GridColumn<ToDoListRow>
        {
            Key = "what",
            FilterSection = "What",
            Label = "What",
            Width = "minmax(150px,0.8fr)",
            Value = r => r.What,
            FilterKind = GridFilterKind.List,
            Groupable = true,
            Noun = "kind",
            // Order of work, not alphabet (ToDoListRows.KindOrder).
            SortValue = r => Array.IndexOf(ToDoListRows.KindOrder, r.What),
            SortLabels = ("by kind", "by kind, reversed"),
            // A line names how many are waiting under it.
            Render = r => ToDoListQueues.IsLine(r) ? (RenderFragment)(b =>
            {
                // A line shows its name and, beneath it, a waiting count built from how many
                // members it holds.
                b.OpenElement(0, "span"); b.AddAttribute(1, "class", "dsg-v");
                b.AddAttribute(2, "title", r.What);
                b.AddContent(3, r.What);
                b.CloseElement();
                b.OpenElement(4, "span"); b.AddAttribute(5, "class", "dsg-k");
                b.AddContent(6, ToDoListRows.WaitingWord(r.Members.Count));
                b.CloseElement();
            }) : b =>
            {
                // An ordinary row shows only its kind. data-quiet is "1" for a quiet row and is
                // left out otherwise.
                b.OpenElement(0, "span"); b.AddAttribute(1, "class", "dsg-v");
                b.AddAttribute(2, "data-quiet", ToDoListRows.Quiet(r) ? "1" : null);
                b.AddAttribute(3, "title", r.What);
                b.AddContent(4, r.What);
                b.CloseElement();
            }
        });
        // The About column names the client. It is the one column removed for a client's own list.
        _columns.Add(new GridColumn<ToDoListRow>
        {
            Key = "client",
            FilterSection = "Who",
            Label = "About",
            Rank = 1,
            Width = "minmax(170px,1fr)",
            Value = r => r.Client,
            Sub = ToDoListRows.AboutSub,
            FilterKind = GridFilterKind.Picker,
            Noun = "person",
        });
        // Value and Sub still give the grid the record text, while RecordCell may draw permission
        // keys in place of that text.
        _columns.Add(new GridColumn<ToDoListRow>
        {
            Key = "record",
            FilterSection = "What",
            Label = "Record",
            Rank = 5,
            Width = "minmax(180px,1.1fr)",
            Value = r => r.Record,
            Sub = r => r.RecordSub,
            FilterKind = GridFilterKind.List,
            Groupable = true,
            Noun = "record",
            Render = RecordCell,
        });
        // The form type as a filter only, and left out of the export.
        _columns.Add(new GridColumn<ToDoListRow>
        {
            Key = "formtype",
            FilterSection = "What",
            Label = "Form type",
            FilterOnly = true,
            Export = false,
            FilterKind = GridFilterKind.List,
            Groupable = true,
            Noun = "form type",
            AllLabel = "Any form type",
            Value = r => r.FormType ?? "",
        });
        // The sender is filtered with a picker and can be grouped on.
        _columns.Add(new GridColumn<ToDoListRow>
        {
            Key = "who",
            FilterSection = "Who",
            Label = "From",
            Rank = 3,
            Width = "minmax(130px,0.8fr)",
            Value = r => r.Who,
            FilterKind = GridFilterKind.Picker,
            Groupable = true,
            Noun = "sender",
        });
        // The reason, neither sorted nor grouped.
        _columns.Add(new GridColumn<ToDoListRow>
        {
            Key = "why",
            Label = "Why it is waiting on you",
            Rank = 2,
            Width = "minmax(240px,1.8fr)",
            Value = r => r.Why,
            Tone = "muted",
            Sortable = false,
            Groupable = false,
            Noun = "reason",
            Render = WhyCell,
        });
        // The age, so a row can be ordered by the wait rather than the alphabet.
        _columns.Add(new GridColumn<ToDoListRow>
        {
            Key = "age",
            Label = "Added",
            Rank = 4,
            Width = "210px",
            Value = r => r.AgeLabel,
            Noun = "date added",
            Groupable = false,
            SortValue = r => r.Since,
            SortLabels = ("longest waiting first", "newest first"),
            Render = r => Added(r),
        });
        // A client's list is all about them, so it names nobody.
        if (_isClient)
        {
            // The removal matches on the column key, so it works whatever position the About
            // column holds.
            _columns.RemoveAll(c => c.Key == "client");
        }
        // Availability is checked each time the columns are built. A change arrives through
        // Pins.Changed and OnPinsChanged, which build them again.
        if (Pins.Available)
        {
            // The pin column has an empty label and is kept out of copying. Its Value still gives
            // "Pinned" or an empty string, so the column carries plain text for the grid.
            _columns.Add(new GridColumn<ToDoListRow>
            {
                Key = "pin",
                Label = "",
                Width = "34px",
                Sortable = false,
                Groupable = false,
                Copy = false,
                Value = r => Pins.IsPinned(r.Key) ? "Pinned" : "",
                Render = r => b =>
                {
                    b.OpenComponent<DsPinCell>(0);
                    b.AddComponentParameter(1, "Pinned", Pins.IsPinned(r.Key));
                    // The pin control is shown only for a work row that is not a line and whose
                    // key the pins offer. Otherwise it is rendered but not shown.
                    b.AddComponentParameter(2, "Shown", Pins.Offers(r.Key) && ToDoListRows.IsWork(r) && !ToDoListQueues.IsLine(r));
                    b.AddComponentParameter(3, "Name", r.Client);
                    // A toggle here goes through TogglePinAsync, which puts any save failure in
                    // the "That did not save" banner.
                    b.AddComponentParameter(4, "OnToggle", EventCallback.Factory.Create(this, () => TogglePinAsync(r)));
                    b.CloseComponent();
                },
            });
        }
    }
}
