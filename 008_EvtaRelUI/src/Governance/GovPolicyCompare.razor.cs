using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Governance;
using Raldalio.Client;
using Raldalio.Client.Governance;
using Raldalio.Core.Governance;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Governance;

/// <summary>
/// Two versions of one policy, compared over their words. The comparison itself is
/// <see cref="PolicyDiff"/>; the changed pieces are listed beside the text.
/// </summary>
public class GovPolicyCompare : ComponentBase
{
    /// <summary>
    /// The version pending revision, kept under a key of its own so it never collides
    /// with a version's id.
    /// </summary>
    private const string DraftKey = "draft";

    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    [Parameter, EditorRequired]
    public GovIndex Index { get; set; } = null!;

    [Parameter, EditorRequired]
    public GovDocumentDto Document { get; set; } = null!;

    /// <summary>
    /// The version pending revision, where there is one, and the offer of comparing it to
    /// what was approved before. Absent when there is not, and the draft is not among the
    /// choices.
    /// </summary>
    [Parameter]
    public GovPolicyDraftDto? Draft { get; set; }

    /// <summary>The earlier version.</summary>
    private string _from = "";

    /// <summary>The version being changed.</summary>
    private string _to = "";

    /// <summary>All of the text, or only the changes.</summary>
    private string _show = "changes";

    /// <summary>
    /// Whether either side has numbers on it at all. False shows no clause numbers,
    /// so a plain document reads as itself.
    /// </summary>
    private bool _eitherNumbered = true;

    private List<PolicyDiffBlock>? _diff;
    private string? _problem;

    /// <summary>What the comparison says happened to the numbering between two versions.</summary>
    private string? _renumbered;

    /// <summary>
    /// The text of each version, keyed by version, so picking a version again does not
    /// load it again.
    /// </summary>
    private readonly Dictionary<string, (List<PolicyBlock> Blocks, bool Numbered)> _texts = new(StringComparer.Ordinal);

    /// <summary>
    /// -1 never matches a document id, so the first parameters set always picks the two versions
    /// and compares them.
    /// </summary>
    private int _shownFor = -1;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var options = Options();

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "gvm-body");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "gvm-main");

        builder.OpenElement(4, "section");
        builder.AddAttribute(5, "class", "gvm-card");
        builder.AddAttribute(6, "aria-label", "The comparison");

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "gvp-approve-row");
        BuildPicker(builder, 10, "From", _from, true, options);
        BuildPicker(builder, 30, "To", _to, false, options);
        builder.CloseElement();

        builder.OpenComponent<DsKindStrip>(50);
        builder.AddComponentParameter(51, "AriaLabel", "Show");
        builder.AddComponentParameter(52, "Segments", (IReadOnlyList<DsSegmentScope.Segment>)new List<DsSegmentScope.Segment>
        {
            // Singular label only for exactly one change. Before any diff, the count is null and
            // reads "Changes".
            new("changes", Changes.GetValueOrDefault() == 1 ? "Change" : "Changes", Changes, null, null, null, null),
            new("whole", "The whole policy", null, null, null, null, null),
        });
        builder.AddComponentParameter(53, "Value", _show);
        builder.AddComponentParameter(54, "ValueChanged", EventCallback.Factory.Create<string>(this, v => _show = v));
        builder.CloseComponent();

        if (_problem is { } problem)
        {
            builder.OpenElement(60, "span");
            builder.AddAttribute(61, "class", "dbad");
            builder.AddAttribute(62, "role", "alert");
            builder.AddContent(63, problem);
            builder.CloseElement();
        }
        else if (_diff is null)
        {
            builder.OpenComponent<DsStateLoading>(64);
            builder.AddComponentParameter(65, "Label", "Reading both versions");
            builder.CloseComponent();
        }
        else if (_from == _to)
        {
            builder.AddMarkupContent(66, "<span class=\"gv-k\">Pick two different versions.</span>");
        }
        else
        {
            if (_renumbered is { } renumbered)
            {
                builder.OpenElement(67, "span");
                builder.AddAttribute(68, "class", "gv-v");
                builder.AddContent(69, renumbered);
                builder.CloseElement();
            }

            builder.OpenComponent<GovPolicyText>(70);
            builder.AddComponentParameter(71, "Diff", (IReadOnlyList<PolicyDiffBlock>)_diff);
            builder.AddComponentParameter(72, "Numbered", _eitherNumbered);
            builder.AddComponentParameter(73, "ChangesOnly", _show == "changes");
            builder.AddComponentParameter(74, "Label", Label(_from) + " compared with " + Label(_to));
            builder.CloseComponent();
        }

        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(80, "aside");
        builder.AddAttribute(81, "class", "gvm-aside");
        if (_diff is { } diff && _from != _to)
        {
            // Only the changed blocks are listed beside the text; unchanged ones stay in the text
            // alone.
            var changed = diff.Where(d => d.Change != PolicyChange.Same).ToList();

            builder.OpenElement(82, "div");
            builder.AddAttribute(83, "class", "gvm-card");

            builder.OpenElement(84, "span");
            builder.AddAttribute(85, "class", "gvm-sh");
            builder.AddContent(86, "Changes ");
            builder.OpenElement(87, "span");
            builder.AddAttribute(88, "class", "gv-k");
            // The numbering change counts as one change of its own, matching the count in the Show
            // strip.
            builder.AddContent(89, changed.Count + (_renumbered is null ? 0 : 1));
            builder.CloseElement();
            builder.CloseElement();

            // "The same" is said only when the words and the numbering both match.
            if (changed.Count == 0 && _renumbered is null)
            {
                builder.AddMarkupContent(90, "<span class=\"gv-v\" data-none=\"1\">The two are the same</span>");
            }

            if (_renumbered is { } numbering)
            {
                builder.OpenElement(91, "div");
                builder.AddAttribute(92, "class", "gvm-fact");
                builder.AddMarkupContent(93, "<span class=\"gv-v\">Numbering</span>");
                builder.OpenElement(94, "span");
                builder.AddAttribute(95, "class", "gv-k");
                builder.AddContent(96, numbering);
                builder.CloseElement();
                builder.CloseElement();
            }

            foreach (var block in changed)
            {
                builder.OpenElement(97, "div");
                builder.AddAttribute(98, "class", "gvm-fact");
                builder.OpenElement(99, "span");
                builder.AddAttribute(100, "class", "gv-v");
                builder.AddContent(101, ChangeLine(block));
                builder.CloseElement();
                builder.OpenElement(102, "span");
                builder.AddAttribute(103, "class", "gv-k");
                builder.AddContent(104, Short(Reads(block)));
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();

            builder.AddMarkupContent(105, "<div class=\"gvm-card\"><span class=\"gvm-sh\">Key</span>\r\n                <span class=\"gv-k\"><ins class=\"gvp-ins\">Underlined</ins> is written in. <del class=\"gvp-del\">Struck through</del> is taken out. Each changed piece says New, Changed or Taken out.</span></div>");
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>One labelled choice of version, for either side of the comparison.</summary>
    private void BuildPicker(RenderTreeBuilder builder, int seq, string caption, string value, bool from, List<(string Key, string Name)> options)
    {
        builder.OpenElement(seq, "label");
        builder.AddAttribute(seq + 1, "class", "gvm-ef");
        builder.OpenElement(seq + 2, "span");
        builder.AddContent(seq + 3, caption);
        builder.CloseElement();

        builder.OpenElement(seq + 4, "select");
        builder.AddAttribute(seq + 5, "class", "gvm-inp");
        builder.AddAttribute(seq + 6, "value", value);
        // An empty or missing value is ignored by PickAsync, so the sides stay as they were.
        builder.AddAttribute(seq + 7, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => PickAsync(e.Value?.ToString(), from)));
        foreach (var (key, name) in options)
        {
            // Every option shares the same sequence numbers; Blazor tells them apart by their
            // order within the loop.
            builder.OpenElement(seq + 8, "option");
            builder.AddAttribute(seq + 9, "value", key);
            builder.AddContent(seq + 10, name);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// The draft against the version it was based on, where there is a draft. Otherwise, the
    /// latest version against the one before it. Where there are fewer than two, they are the
    /// same one, and the compare says so.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // The caller re-renders this whenever it re-renders itself. Doing this on every render
        // would reset the two versions and reload both of them from the server, so it waits
        // to be pointed at a different document.
        if (_shownFor == Document.Id)
        {
            return;
        }

        _shownFor = Document.Id;
        // HasText only: a version without text cannot be compared.
        var texts = Document.Versions.Where(v => v.HasText).ToList();

        if (Draft is { IsImport: false } d)
        {
            // Against the version the draft was based on: that is the change a person is signing off.
            _to = DraftKey;
            // The draft is put in the cache under its own key up front, since TextAsync would
            // otherwise parse "draft" as a version id and fail. A draft that says nothing of
            // numbering counts as numbered.
            _texts[DraftKey] = (d.Blocks, d.Numbered ?? true);
            // With no base version recorded, the draft is set against the first version with text;
            // with none at all, both sides are the draft and the compare shows "Pick two different
            // versions."
            _from = (d.BaseVersionId is { } b ? Key(b) : texts.Count > 0 ? Key(texts[0].Id) : DraftKey);
        }
        else
        {
            _to = texts.Count > 0 ? Key(texts[0].Id) : "";
            // With one version only, both sides are the same one; with none, both are empty and
            // CompareAsync reports there are not two versions.
            _from = texts.Count > 1 ? Key(texts[1].Id) : _to;
        }
        await CompareAsync();
    }

    private List<(string Key, string Name)> Options()
    {
        var opts = new List<(string, string)>();
        if (Draft is { IsImport: false } d)
        {
            // A draft marked as an import is not offered, and OnParametersSetAsync does not
            // compare it either.
            opts.Add((DraftKey, "The draft of " + GovernanceRules.VersionName(d.Number).ToLowerInvariant()));
        }

        var inForce = Index.InForce(Document);
        foreach (var v in Document.Versions.Where(v => v.HasText))
        {
            // "live" marks the version in force today; a version whose in-force date is still to
            // come says from when instead.
            var live = inForce?.Id == v.Id ? ", live" : (v.InForceFrom is { } f && f.Date > Index.Today)
                ? ", live from " + GovIndex.Day(f) : "";
            opts.Add((Key(v.Id), GovernanceRules.VersionName(v.Number) + live + " · " + GovIndex.Day(v.ApprovedOn)));
        }
        return opts;
    }

    /// <summary>The number of changes, for the heading above the comparison, once there is one.</summary>
    private int? Changes => _diff is null ? null
        : PolicyDiff.Count(_diff) + (_renumbered is null ? 0 : 1);

    private static string Key(int versionId) => versionId.ToString(System.Globalization.CultureInfo.InvariantCulture);

    private string Label(string key)
    {
        if (key == DraftKey)
        {
            return "the draft";
        }
        return int.TryParse(key, System.Globalization.CultureInfo.InvariantCulture, out var id)
            && Document.Versions.FirstOrDefault(v => v.Id == id) is { } v
                ? GovernanceRules.VersionName(v.Number).ToLowerInvariant() : "a version";
    }

    private async Task PickAsync(string? key, bool from)
    {
        // An empty choice leaves the current pair and comparison as they are.
        if (string.IsNullOrEmpty(key))
        {
            return;
        }
        // Picking the same version on both sides still compares, and the body then asks for two
        // different versions.
        if (from) _from = key; else _to = key;
        await CompareAsync();
    }

    /// <summary>Both versions, then what the difference is between them.</summary>
    private async Task CompareAsync()
    {
        _problem = null;
        // Clearing the diff first shows the loading state while either text is fetched, and a
        // failed fetch leaves no stale comparison behind.
        _diff = null;
        _renumbered = null;
        if (_from.Length == 0 || _to.Length == 0)
        {
            _problem = "There are not two versions kept as text to compare.";
            return;
        }

        try
        {
            // Read one after the other, not together, since both go through the same cache and
            // client.
            var before = await TextAsync(_from);
            var after = await TextAsync(_to);
            _diff = PolicyDiff.Compare(before.Blocks, after.Blocks, before.Numbered, after.Numbered);
            // Either side numbered is enough to show clause numbers, so numbers still show where
            // one side lost them.
            _eitherNumbered = before.Numbered || after.Numbered;

            // When one is numbered and the other is not, that is said here as a change of its own.
            if (before.Numbered != after.Numbered)
            {
                // Worded from the earlier side's point of view: with _from as version 2,
                // unnumbered, and _to numbered, it reads "Numbers added: version 2 had none."
                _renumbered = after.Numbered
                    ? "Numbers added: " + Label(_from) + " had none."
                    : "Numbers taken off: " + Label(_from) + " was numbered.";
            }
        }
        catch (Exception ex)
        {
            _problem = "The versions did not open: " + ex.ToUserMessage();
        }
    }

    private async Task<(List<PolicyBlock> Blocks, bool Numbered)> TextAsync(string key)
    {
        if (_texts.TryGetValue(key, out var cached))
        {
            return cached;
        }
        // Only version keys reach here, since the draft key is always cached first. A missing
        // version becomes an exception, which CompareAsync turns into the message shown.
        var loaded = await Api.GetGovPolicyTextAsync(Document.Id, int.Parse(key, System.Globalization.CultureInfo.InvariantCulture))
            ?? throw new InvalidOperationException("That version was not found.");
        // Only a successful load is cached, so a failed version is asked for again on the next
        // pick.
        return _texts[key] = (loaded.Blocks, loaded.Numbered);
    }

    /// <summary>What a changed rule reads as, on its own, above its words.</summary>
    private static string ChangeLine(PolicyDiffBlock d)
    {
        // A removed rule has no current number, so it is shown under the number it had.
        var number = d.Change == PolicyChange.Removed ? d.OldNumber : d.Number;
        string kind;
        switch (d.Change)
        {
            case PolicyChange.Added: kind = "New"; break;
            case PolicyChange.Removed: kind = "Taken out"; break;
            default:
                var old = d.OldNumber;
                // "was" appears only when the number itself moved: old 4.2, now 4.3 reads "4.3
                // Changed, was 4.2".
                kind = string.IsNullOrEmpty(old) || old == d.Number ? "Changed" : "Changed, was " + old;
                break;
        }
        // Unnumbered rules get the kind alone, with no leading space.
        return (string.IsNullOrEmpty(number) ? "" : number + " ") + kind;
    }

    /// <summary>The rule's words as they now read, or as they read before for a removed rule.</summary>
    private static string Reads(PolicyDiffBlock d) =>
        string.Join(" ", d.Runs.Where(r => d.Change == PolicyChange.Removed || r.Change != PolicyChange.Removed).Select(r => r.Text));

    /// <summary>
    /// Cut to 87 characters plus the ellipsis, so the text never passes 88 characters: a
    /// 120-character rule shows its first 87.
    /// </summary>
    private static string Short(string s) => s.Length <= 90 ? s : s[..87] + "…";
}
