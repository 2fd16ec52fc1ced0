/*
 * Edits one form link in a drawer: it loads the link at Index or starts a blank one, applies each
 * edit as a new record through Set, and on save passes it to the editor without incomplete
 * field-map rows, then notifies the context and closes the drawer.
 */
using System;
using System.Linq;
using EvtaRel.UI.Components;
using EvtaRel.UI.Forms.Designs.Controls;
using Raldalio.Client.Forms.Designs;
using Raldalio.Core.Forms;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Forms.Designs.Drawers;

/// <summary>Design → links: the other form an answer raises, what it suggests, whether it is required, which answers travel across.</summary>
public partial class FdLinkDrawer
{
    [Parameter, EditorRequired] public FeContext Ctx { get; set; } = default!;
    /// <summary>Null to link another form.</summary>
    [Parameter] public int? Index { get; set; }

    FormDraftEditor Ed => Ctx.Ed;

    string Eyebrow => Ed.Published is null ? Ed.Name + " · draft" : $"{Ed.Name} · v{Ed.NextVersion} draft";

    FormDefinitionBody? Target => Ctx.Types.FirstOrDefault(t => t.Key == _l.ToType)?.Body;

    string TargetName => Ed.Design.OtherTypes.FirstOrDefault(t => t.Key == _l.ToType)?.Name ?? "A form no longer in use";

    /// <summary>
    /// A null Index starts an empty link.
    /// </summary>
    protected override void OnInitialized() => _l = Index is { } i ? Ed.Body.Links[i] : new FormLinkDef();

    FormLinkDef _l = new();
    bool _dirty;

    /// <summary>
    /// The third argument is true only once a target form key is set.
    /// </summary>
    FdFoot Foot => new("Both records show the link. A reader who cannot open the other form does not see it.",
        Index is null ? "Add link" : "Save link", _l.ToType.Length > 0, Index is null ? null : "Remove link");

    void Set(FormLinkDef l) { _l = l; _dirty = true; }

    void SetRow(int at, FormFieldMap m)
    {
        // Only row at is replaced, in a new list.
        Set(_l with { Map = _l.Map.Select((x, j) => j == at ? m : x).ToList() });
    }

    void Save()
    {
        // Rows missing From or Into are dropped.
        Ed.SaveLink(Index, _l with { Map = _l.Map.Where(m => m.From.Length > 0 && m.Into.Length > 0).ToList() });
        Ctx.Changed();
        Ctx.Open(null);
    }

    /// <summary>
    /// With a null Index nothing is deleted, but the drawer still notifies and closes.
    /// </summary>
    void Delete() { if (Index is { } i) Ed.DeleteLink(i); Ctx.Changed(); Ctx.Open(null); }
}
