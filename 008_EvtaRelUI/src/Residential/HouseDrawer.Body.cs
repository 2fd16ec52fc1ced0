/*
 * Renders the body of the house drawer from the partial class's state. It shows the current record
 * (facts, checklist, sections of lines, receipts for a money entry, actions and a profile link)
 * when one is set. Otherwise it shows the form for the current spec, field by field. If neither is
 * set it shows a notice that the item is gone. Any problem text and any server question, with its
 * reason box, follow the body. Inputs write back through Set, Toggle, Pick, SearchAsync and
 * AddFilesAsync. Every button goes through Button, which disables it while _busy is set.
 */
using System.Globalization;
using Raldalio.Application.DTOs.ResidentialHouses;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using static Raldalio.Client.Residential.HouseFlows;

namespace EvtaRel.UI.Residential;

/// <summary>
/// The drawer's body: the record on top of the stack with its facts, lines and actions, or the
/// form a flow asks, with the server's refusal or question under it.
/// </summary>
public partial class HouseDrawer
{
    /// <summary>
    /// A record takes precedence over a form spec; the gone notice shows only when both are null.
    /// </summary>
    private void RenderBody(RenderTreeBuilder b)
    {
        if (_record is { } rec) b.AddContent(0, RecordBody(rec));
        else if (_spec is { } spec) b.AddContent(1, FormBody(spec));
        else
        {
            b.OpenElement(2, "p");
            b.AddAttribute(3, "class", "rs-k");
            b.AddContent(4, "This is no longer here. It may have been changed or removed.");
            b.CloseElement();
        }
        // Shown under whichever body was rendered, so a refusal stays next to the form or record
        // it concerns.
        if (_problem is { } problem)
        {
            b.OpenElement(5, "div");
            b.AddAttribute(6, "class", "avd-problem");
            b.AddAttribute(7, "role", "alert");
            b.AddContent(8, problem);
            b.CloseElement();
        }
        if (_ask is { } ask)
        {
            // The server's question: saving again needs a written reason.
            b.OpenElement(9, "label");
            b.AddAttribute(10, "class", "dfield");
            b.OpenElement(11, "span");
            b.AddAttribute(12, "class", "rs-k");
            b.AddAttribute(13, "data-w", "1");
            b.AddContent(14, ask);
            b.CloseElement();
            b.OpenElement(15, "textarea");
            b.AddAttribute(16, "class", "dinput");
            // Holds _ackReason and writes each keystroke back through SetAckReason, so the reason
            // is current whenever saving is tried again.
            b.AddAttribute(17, "value", _ackReason);
            b.AddAttribute(18, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, SetAckReason));
            b.CloseElement();
            b.CloseElement();
        }
    }

    private RenderFragment RecordBody(Record rec) => b =>
    {
        // The facts list is rendered only when there is at least one label and value pair.
        if (rec.Facts.Count > 0)
        {
            b.OpenElement(0, "dl");
            b.AddAttribute(1, "class", "rs-facts");
            foreach (var (label, value) in rec.Facts)
            {
                b.OpenElement(2, "dt");
                b.AddContent(3, label);
                b.CloseElement();
                b.OpenElement(4, "dd");
                b.AddContent(5, value);
                b.CloseElement();
            }
            b.CloseElement();
        }
        // Each box is disabled unless the viewer can tick and nothing is busy.
        if (rec.Checklist is { Count: > 0 } checklist)
        {
            b.OpenElement(6, "ul");
            b.AddAttribute(7, "class", "rs-list");
            foreach (var item in checklist)
            {
                b.OpenElement(8, "li");
                b.OpenElement(9, "label");
                b.OpenElement(10, "input");
                b.AddAttribute(11, "type", "checkbox");
                b.AddAttribute(12, "checked", item.Done);
                b.AddAttribute(13, "disabled", !CanTick || _busy);
                // A checkbox change carries a bool, so "e.Value is true" is the new ticked state
                // handed to TickAsync.
                b.AddAttribute(14, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => TickAsync(item, e.Value is true)));
                b.CloseElement();
                b.AddContent(15, " " + item.Item);
                b.CloseElement();
                b.CloseElement();
            }
            b.CloseElement();
        }
        // A null Sections is treated as none. A section with a Count shows it after its title, as
        // "Open · 3".
        foreach (var section in rec.Sections ?? [])
        {
            b.OpenElement(16, "h4");
            b.AddAttribute(17, "class", "rs-sh");
            b.AddContent(18, section.Title);
            if (section.Count is { } count) b.AddContent(19, " · " + count);
            b.CloseElement();
            // The empty text is shown only when the section has no lines and supplies one; the
            // list element is still rendered.
            if (section.Lines.Count == 0 && section.Empty is { } empty)
            {
                b.OpenElement(20, "p");
                b.AddAttribute(21, "class", "rs-k");
                b.AddContent(22, empty);
                b.CloseElement();
            }
            b.OpenElement(23, "ul");
            b.AddAttribute(24, "class", "rs-list");
            foreach (var line in section.Lines)
            {
                b.OpenElement(25, "li");
                // A null Tone drops the attribute, so an untoned line gets no data-tone.
                b.AddAttribute(26, "data-tone", line.Tone);
                b.OpenElement(27, "b");
                b.AddContent(28, line.Title);
                b.CloseElement();
                if (line.Sub is { } sub)
                {
                    b.OpenElement(29, "span");
                    b.AddAttribute(30, "class", "rs-k");
                    b.AddContent(31, " " + sub);
                    b.CloseElement();
                }
                if (line.Flag is { } flag)
                {
                    b.OpenComponent<DsChip>(32);
                    b.AddComponentParameter(33, nameof(DsChip.Label), flag);
                    b.CloseComponent();
                }
                // The line's own Open-file button appears only when the line has no actions, so
                // actions replace it rather than sit beside it.
                if (line.FileId is { } fileId && line.Acts.Count == 0)
                    Button(b, 34, "Open", () => OpenFileAsync(fileId));
                foreach (var act in line.Acts)
                    Button(b, 35, act.Label, () => { PushAbout(act); return Task.CompletedTask; }, act.Danger);
                b.CloseElement();
            }
            b.CloseElement();
        }
        // A money entry shows its receipts, each opened or removed from here.
        if (_stack.LastOrDefault() == "record:entry" && Ctx.Entry is { Receipts.Count: > 0 } entry)
        {
            b.OpenElement(36, "h4");
            b.AddAttribute(37, "class", "rs-sh");
            b.AddContent(38, "Receipts");
            b.CloseElement();
            b.OpenElement(39, "ul");
            b.AddAttribute(40, "class", "rs-list");
            foreach (var r in entry.Receipts)
            {
                b.OpenElement(41, "li");
                b.OpenElement(42, "b");
                b.AddContent(43, r.FileName);
                b.CloseElement();
                b.AddContent(44, " " + ReceiptLine(r));
                // A removed receipt is still listed, with no buttons. Remove is offered only to a
                // viewer who can decide on the fund, and is styled as dangerous.
                if (!r.Removed)
                {
                    Button(b, 45, "Open", () => OpenReceiptAsync(r));
                    if (Ctx.House.Viewer.CanDecideFund)
                        Button(b, 46, "Remove", () => { RemoveReceipt(r); return Task.CompletedTask; }, true);
                }
                b.CloseElement();
            }
            b.CloseElement();
        }
        // The action bar is rendered when there is at least one action or a linked profile.
        if (rec.Acts.Count > 0 || rec.ProfileId is not null)
        {
            b.OpenElement(47, "div");
            b.AddAttribute(48, "class", "rs-acts");
            foreach (var act in rec.Acts)
                Button(b, 49, act.Label, () => { Push(act.Flow); return Task.CompletedTask; }, act.Danger);
            if (rec.ProfileId is { } profile)
                Button(b, 50, rec.ProfileLabel, () => { Nav.NavigateTo("/people/" + profile.ToString(CultureInfo.InvariantCulture)); return Task.CompletedTask; });
            b.CloseElement();
        }
    };

    /// <summary>
    /// Only the fields Shown returns are rendered, each in its own keyed block that is half-width
    /// when the field says so.
    /// </summary>
    private RenderFragment FormBody(Spec spec) => b =>
    {
        foreach (var f in Shown(spec))
        {
            b.OpenElement(0, "div");
            b.SetKey(f); // a missed dose shows two "notes" fields: the reason and the notes
            b.AddAttribute(1, "class", f.Half ? "dfield dhalf" : "dfield");
            // Info and Warn fields are read-only text, with no input or label. A Warn with no tone
            // of its own is toned "warn"; an Info with no tone gets none. Any rows follow as
            // "label: value" lines.
            if (f.Kind is Kind.Info or Kind.Warn)
            {
                b.OpenElement(2, "p");
                b.AddAttribute(3, "class", "rs-k");
                b.AddAttribute(4, "data-tone", f.Tone ?? (f.Kind == Kind.Warn ? "warn" : null));
                b.AddContent(5, f.Label);
                b.CloseElement();
                if (f.Rows is { } rows)
                    foreach (var (label, value) in rows)
                    {
                        b.OpenElement(6, "div");
                        b.AddAttribute(7, "class", "rs-k");
                        b.AddContent(8, label + ": " + value);
                        b.CloseElement();
                    }
            }
            else
            {
                b.OpenElement(9, "label");
                b.AddAttribute(10, "class", "dlabel");
                // The "for" value matches the id Input gives the control, "hd-" plus the field
                // key, so clicking the label focuses it.
                b.AddAttribute(11, "for", "hd-" + f.Key);
                b.AddContent(12, f.Label);
                if (f.Required) b.AddMarkupContent(13, " <span class=\"rs-k\">Required</span>");
                b.CloseElement();
                b.AddContent(14, Input(f));
            }
            // The hint is shown for input fields only; Info and Warn never render their Note.
            if (f.Note is { } note && f.Kind is not (Kind.Info or Kind.Warn))
            {
                b.OpenElement(15, "span");
                b.AddAttribute(16, "class", "dhint");
                b.AddContent(17, note);
                b.CloseElement();
            }
            b.CloseElement();
        }
    };

    /// <summary>
    /// All controls share the id "hd-" plus the field key. Text-like kinds write their raw string
    /// through Set on every input event.
    /// </summary>
    private RenderFragment Input(Field f) => b =>
    {
        var id = "hd-" + f.Key;
        switch (f.Kind)
        {
            case Kind.Area or Kind.Reason:
                b.OpenElement(0, "textarea");
                b.AddAttribute(1, "id", id);
                b.AddAttribute(2, "class", "dinput");
                b.AddAttribute(3, "placeholder", f.Placeholder);
                b.AddAttribute(4, "value", Val(f));
                b.AddAttribute(5, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Set(f, e.Value?.ToString())));
                b.CloseElement();
                break;
            case Kind.Pick:
                b.OpenElement(6, "select");
                b.AddAttribute(7, "id", id);
                b.AddAttribute(8, "class", "dinput");
                b.AddAttribute(9, "value", Val(f) ?? "");
                // Picking the "Choose…" option sends an empty string, which is stored as null so
                // the field reads as unset.
                b.AddAttribute(10, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Set(f, e.Value?.ToString() is { Length: > 0 } v ? v : null)));
                b.OpenElement(11, "option");
                b.AddAttribute(12, "value", "");
                b.AddContent(13, "Choose…");
                b.CloseElement();
                foreach (var o in f.Options ?? Array.Empty<Option>())
                {
                    b.OpenElement(14, "option");
                    b.AddAttribute(15, "value", o.Value);
                    b.AddContent(16, o.Label);
                    b.CloseElement();
                }
                b.CloseElement();
                break;
            case Kind.Seg:
                b.OpenComponent<DsSegment>(17);
                // The segment control receives its options from SegOptions and writes the chosen
                // value straight through Set.
                b.AddComponentParameter(18, "Options", SegOptions(f));
                b.AddComponentParameter(19, "Value", Val(f));
                b.AddComponentParameter(20, "ValueChanged", EventCallback.Factory.Create<string>(this, v => Set(f, v)));
                b.CloseComponent();
                break;
            // A check with options is ticked option by option, as the runner reads it ("a,b").
            case Kind.Check or Kind.Toggle when f.Options is not { Count: > 0 }:
                // Stores "1" when ticked and null when cleared; the box shows ticked only when the
                // stored value is exactly "1".
                b.OpenElement(21, "input");
                b.AddAttribute(22, "id", id);
                b.AddAttribute(23, "type", "checkbox");
                b.AddAttribute(24, "checked", Val(f) == "1");
                b.AddAttribute(25, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Set(f, e.Value is true ? "1" : null)));
                b.CloseElement();
                break;
            // A Check with options reaches this case because the guard on the case above fails for
            // it. Each option box is ticked or cleared through Toggle, and Checked reads whether
            // that option's value is held.
            case Kind.Checks or Kind.Check:
                foreach (var o in f.Options ?? Array.Empty<Option>())
                {
                    b.OpenElement(26, "label");
                    b.AddAttribute(27, "class", "avd-inl");
                    b.OpenElement(28, "input");
                    b.AddAttribute(29, "type", "checkbox");
                    b.AddAttribute(30, "checked", Checked(f, o.Value));
                    b.AddAttribute(31, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Toggle(f, o.Value, e.Value is true)));
                    b.CloseElement();
                    b.AddContent(32, " " + o.Label);
                    b.CloseElement();
                }
                break;
            case Kind.Person:
                // Once a person is picked, their name and a Change button replace the search box;
                // Change goes back to searching.
                if (_picked.GetValueOrDefault(f.Key) is { } picked)
                {
                    b.OpenElement(33, "span");
                    b.AddContent(34, picked.Name);
                    b.CloseElement();
                    Button(b, 35, "Change", () => { Unpick(f); return Task.CompletedTask; });
                    break;
                }
                b.OpenElement(36, "input");
                b.AddAttribute(37, "id", id);
                b.AddAttribute(38, "type", "search");
                b.AddAttribute(39, "class", "dinput");
                b.AddAttribute(40, "placeholder", f.Placeholder ?? "Search by name");
                b.AddAttribute(41, "value", _queries.GetValueOrDefault(f.Key));
                b.AddAttribute(42, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SearchAsync(f, e.Value?.ToString())));
                b.CloseElement();
                // "Nobody matches." shows only after a search has run for this field, so an
                // untouched field shows no message.
                var found = _results.GetValueOrDefault(f.Key) ?? [];
                if (found.Count == 0 && _searched.Contains(f.Key))
                    b.AddMarkupContent(43, "<span class=\"rs-k\">Nobody matches.</span>");
                b.OpenElement(44, "ul");
                b.AddAttribute(45, "class", "rs-list");
                foreach (var c in found)
                {
                    b.OpenElement(46, "li");
                    Button(b, 47, c.Name, () => { Pick(f, c); return Task.CompletedTask; });
                    if (c.Line is { } line)
                    {
                        b.OpenElement(48, "span");
                        b.AddAttribute(49, "class", "rs-k");
                        b.AddContent(50, " " + line);
                        b.CloseElement();
                    }
                    b.CloseElement();
                }
                b.CloseElement();
                break;
            case Kind.File:
                // Lets several files be chosen at once. The accept filter is passed only when the
                // field sets one.
                b.OpenComponent<InputFile>(51);
                b.AddComponentParameter(52, "id", id);
                b.AddComponentParameter(53, "multiple", true);
                if (f.Accept is { } accept) b.AddComponentParameter(54, "accept", accept);
                b.AddComponentParameter(55, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, e => AddFilesAsync(f, e)));
                b.CloseComponent();
                // Each chosen file is listed with its size from Size and its own Remove button.
                foreach (var file in _files.GetValueOrDefault(f.Key) ?? [])
                {
                    b.OpenElement(56, "div");
                    b.AddAttribute(57, "class", "rs-k");
                    b.AddContent(58, file.Name + " · " + Size(file.Bytes.Length) + " ");
                    Button(b, 59, "Remove", () => { DropFile(f, file); return Task.CompletedTask; });
                    b.CloseElement();
                }
                break;
            default:
                // Any other kind is a plain input whose type comes from InputType.
                b.OpenElement(60, "input");
                b.AddAttribute(61, "id", id);
                b.AddAttribute(62, "type", InputType(f.Kind));
                b.AddAttribute(63, "class", "dinput");
                b.AddAttribute(64, "placeholder", f.Placeholder);
                b.AddAttribute(65, "value", Val(f));
                b.AddAttribute(66, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Set(f, e.Value?.ToString())));
                b.CloseElement();
                break;
        }
    };

    /// <summary>
    /// Opening a region gives each call its own sequence space, so the fixed numbers 0 to 5 inside
    /// do not clash when Button is called repeatedly in a loop. Every button is disabled while
    /// _busy is set.
    /// </summary>
    private void Button(RenderTreeBuilder b, int seq, string label, Func<Task> act, bool danger = false)
    {
        b.OpenRegion(seq);
        b.OpenElement(0, "button");
        b.AddAttribute(1, "type", "button");
        b.AddAttribute(2, "class", danger ? "dlink dlink-danger" : "dlink");
        b.AddAttribute(3, "disabled", _busy);
        b.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, act));
        b.AddContent(5, label);
        b.CloseElement();
        b.CloseRegion();
    }
}
