using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Raldalio.Core.Governance;

namespace EvtaRel.UI.Governance;

/// <summary>
/// The policy text itself, set the way a policy reads: the number, then the words.
///
/// Pass <see cref="Diff"/> and the same surface shows the CHANGES between two versions:
/// taken out is struck through, new is underlined, changed carries its former number.
/// There is one rendering of a policy and not two.
/// </summary>
public class GovPolicyText : ComponentBase
{
    /// The text plus its block kinds. Empty means "nothing written yet".
    [Parameter] public IReadOnlyList<PolicyBlock> Blocks { get; set; } = System.Array.Empty<PolicyBlock>();

    /// The change between the version being read and the one it replaced. When present
    /// it IS what is drawn and Blocks is not consulted. Leave it out and the text prints
    /// as it stands.
    [Parameter] public IReadOnlyList<PolicyDiffBlock>? Diff { get; set; }

    /// Between two versions of one policy show only what moved: each run of blocks that
    /// did not move is folded into a note saying how many there were.
    [Parameter] public bool ChangesOnly { get; set; }

    /// The sample reads off paper (data-paper). Off is plain print.
    [Parameter] public bool Paper { get; set; }

    /// The plain-language summary, as PolicySummary splits it into lines, shown
    /// "In short" above the text.
    [Parameter] public string? Summary { get; set; }

    /// What changed in this version of the policy, one plain line, shown above the text.
    [Parameter] public string? WhatChanged { get; set; }

    /// Whether clause numbers are shown; off marks the text data-numbered="0".
    [Parameter] public bool Numbered { get; set; } = true;

    // The aria-label that names this surface for the reader automation.
    [Parameter] public string Label { get; set; } = "The policy";

    /// Shown when there are no blocks.
    [Parameter] public string Empty { get; set; } = "Nothing written yet.";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // When Diff is set it is the only thing drawn: Blocks, Summary, WhatChanged and Empty are
        // not read. An empty Diff gives an empty gvp-text div, not the Empty message.
        var diff = Diff;
        if (diff != null)
        {
            // The sequence numbers passed to the builder are fixed per source position so Blazor
            // can match frames between renders. Give any new call its own unused literal and never
            // compute one.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "gvp-text");
            // A null attribute value leaves the attribute out, so data-paper appears only when
            // Paper is on and data-numbered only when Numbered is off.
            builder.AddAttribute(2, "data-paper", Paper ? "1" : null);
            builder.AddAttribute(3, "data-numbered", Numbered ? null : "0");
            builder.AddAttribute(4, "role", "document");
            builder.AddAttribute(5, "aria-label", Label);
            // Counts the unchanged blocks in the current run. It is reset after each note so every
            // run gets its own count.
            var same = 0;
            for (var i = 0; i < diff.Count; i++)
            {
                var d = diff[i];
                // With ChangesOnly off, unchanged blocks fall through to DiffBlock and print
                // plainly, with no mark.
                if (d.Change == PolicyChange.Same && ChangesOnly)
                {
                    same++;
                    // A run ends at the last block or just before a block that moved. For
                    // Unchanged, Unchanged, Added, Unchanged this writes "2 unchanged pieces", the
                    // Added block, then "1 unchanged piece".
                    var runEnds = i == diff.Count - 1 || diff[i + 1].Change != PolicyChange.Same;
                    if (runEnds)
                    {
                        builder.OpenElement(6, "p");
                        builder.AddAttribute(7, "class", "gvp-same");
                        builder.AddContent(8, same);
                        builder.AddContent(9, " unchanged ");
                        // The singular applies only at a count of exactly 1. A run always holds at
                        // least one block, so zero never reaches here.
                        builder.AddContent(10, same == 1 ? "piece" : "pieces");
                        builder.CloseElement();
                        same = 0;
                    }
                }
                else
                {
                    // DiffBlock returns a fragment. It is added as content so its own sequence
                    // numbers stay separate from this builder's.
                    builder.AddContent(11, DiffBlock(d));
                }
            }
            builder.CloseElement();
            return;
        }

        // This check comes before the summary and the what-changed line, so with no blocks neither
        // of those is shown, only the Empty message.
        if (Blocks.Count == 0)
        {
            builder.OpenElement(12, "p");
            builder.AddAttribute(13, "class", "gvp-empty");
            builder.AddContent(14, Empty);
            builder.CloseElement();
            return;
        }

        // One entry per block, in the same order. The loop below reads numbers[i] for Blocks[i],
        // so the two must be the same length.
        var numbers = PolicyText.Numbers(Blocks, Numbered);
        // PolicySummary.Lines may give null. Both null and an empty list skip the "In short"
        // section.
        var lines = PolicySummary.Lines(Summary);
        if (lines != null && lines.Count > 0)
        {
            builder.OpenElement(15, "section");
            builder.AddAttribute(16, "class", "gvp-short");
            builder.AddAttribute(17, "data-paper", Paper ? "1" : null);
            builder.AddAttribute(18, "aria-label", "In short");
            // Markup content is inserted unencoded, so only fixed strings go through
            // AddMarkupContent. Policy text and summary lines go through AddContent, which encodes
            // them.
            builder.AddMarkupContent(19, "<span class=\"gvp-short-h\">In short</span>\n");
            builder.OpenElement(20, "ul");
            foreach (var line in lines)
            {
                builder.OpenElement(21, "li");
                builder.AddContent(22, line);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(23, "\n");
            builder.AddMarkupContent(24, "<span class=\"gvp-short-k\">A summary. The policy below is the rule.</span>");
            builder.CloseElement();
        }

        var whatChanged = WhatChanged;
        // Both null and an empty string skip the line.
        if (!string.IsNullOrEmpty(whatChanged))
        {
            builder.OpenElement(25, "p");
            builder.AddAttribute(26, "class", "gvp-changed-line");
            builder.AddAttribute(27, "data-paper", Paper ? "1" : null);
            builder.AddMarkupContent(28, "<b>What changed in this version:</b> ");
            builder.AddContent(29, whatChanged);
            builder.CloseElement();
        }

        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "gvp-text");
        builder.AddAttribute(32, "data-paper", Paper ? "1" : null);
        builder.AddAttribute(33, "data-numbered", Numbered ? null : "0");
        builder.AddAttribute(34, "role", "document");
        builder.AddAttribute(35, "aria-label", Label);
        for (var i = 0; i < Blocks.Count; i++)
        {
            var block = Blocks[i];
            var n = numbers[i];
            // Headings become h3, bullets a p with a dot, and any other kind a p whose data-k
            // comes from Kind.
            if (block.Kind == PolicyBlockKind.Heading)
            {
                builder.OpenElement(36, "h3");
                builder.AddAttribute(37, "class", "gvp-b");
                builder.AddAttribute(38, "data-k", "heading");
                builder.OpenElement(39, "span");
                builder.AddAttribute(40, "class", "gvp-n");
                builder.AddContent(41, n);
                builder.CloseElement();
                builder.OpenElement(42, "span");
                builder.AddContent(43, Marked(block.Text));
                builder.CloseElement();
                builder.CloseElement();
            }
            else if (block.Kind == PolicyBlockKind.Bullet)
            {
                builder.OpenElement(44, "p");
                builder.AddAttribute(45, "class", "gvp-b");
                builder.AddAttribute(46, "data-k", "bullet");
                // A bullet still gets an empty number span so its text lines up in the same column
                // as numbered blocks. Its number from numbers[i] is not shown.
                builder.AddMarkupContent(47, "<span class=\"gvp-n\"></span>");
                builder.AddMarkupContent(48, "<span class=\"gvp-dot\" aria-hidden=\"true\">•</span>");
                builder.OpenElement(49, "span");
                builder.AddContent(50, Marked(block.Text));
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(51, "p");
                builder.AddAttribute(52, "class", "gvp-b");
                builder.AddAttribute(53, "data-k", Kind(block.Kind));
                builder.OpenElement(54, "span");
                builder.AddAttribute(55, "class", "gvp-n");
                builder.AddContent(56, n);
                builder.CloseElement();
                builder.OpenElement(57, "span");
                builder.AddContent(58, Marked(block.Text));
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        builder.CloseElement();
    }

    /// The data-k name of a block kind.
    private static string Kind(PolicyBlockKind k) => k switch
    {
        PolicyBlockKind.Heading => "heading",
        PolicyBlockKind.Clause => "clause",
        PolicyBlockKind.Bullet => "bullet",
        _ => "paragraph",
    };

    /// Text with its bold and italic runs set as such (PolicyText.Spans has the grammar).
    public static RenderFragment Marked(string text) => __builder =>
    {
        // If a span is both bold and italic, it is set bold only, because the bold check comes
        // first.
        foreach (var s in PolicyText.Spans(text))
        {
            if (s.Bold)
            {
                __builder.OpenElement(59, "b");
                __builder.AddContent(60, s.Text);
                __builder.CloseElement();
            }
            else if (s.Italic)
            {
                __builder.OpenElement(61, "i");
                __builder.AddContent(62, s.Text);
                __builder.CloseElement();
            }
            else
            {
                __builder.AddContent(63, s.Text);
            }
        }
    };

    /// What a note ought to say about a change at this point: what is new reads "New"
    /// (or "New heading"); what was taken out reads "Taken out" and names the number it
    /// held; a changed block reads "Changed" and names its former number when that
    /// differs from the current one.
    private static string ChangeWord(PolicyDiffBlock d) => d.Change switch
    {
        PolicyChange.Added => d.Kind == PolicyBlockKind.Heading ? "New heading" : "New",
        PolicyChange.Removed when !string.IsNullOrEmpty(d.OldNumber) => $"Taken out (was {d.OldNumber})",
        PolicyChange.Removed => "Taken out",
        _ when !string.IsNullOrEmpty(d.OldNumber) && d.OldNumber != d.Number => $"Changed (was {d.OldNumber})",
        _ => "Changed",
    };

    /// The mark a block carries, as data: the stylesheet decides what they look like, this
    /// decides which they are, and an automated reader (and the tests) can ask without
    /// going through the paint.
    private static string? ChangeKey(PolicyChange c) => c switch
    {
        PolicyChange.Added => "added",
        PolicyChange.Removed => "removed",
        PolicyChange.Changed => "changed",
        _ => null,
    };

    /// The words inside one block: the ones in both versions, plain; what is new
    /// underlined; what went struck through. A space is put back between every pair of
    /// pieces rather than carried on the ends of the marks, which would underline or
    /// strike the gap.
    private static RenderFragment Runs(IReadOnlyList<PolicyWordRun> runs) => __builder =>
    {
        for (var i = 0; i < runs.Count; i++)
        {
            var r = runs[i];
            if (i > 0)
            {
                // The space goes between pieces, never inside ins or del, so the gap itself is
                // never underlined or struck. For three runs, two spaces are written.
                __builder.AddContent(64, " ");
            }
            // Any change other than Added or Removed prints plainly, Changed included. Word runs
            // mark only additions and removals.
            if (r.Change == PolicyChange.Added)
            {
                __builder.OpenElement(65, "ins");
                __builder.AddAttribute(66, "class", "gvp-ins");
                __builder.AddContent(67, r.Text);
                __builder.CloseElement();
            }
            else if (r.Change == PolicyChange.Removed)
            {
                __builder.OpenElement(68, "del");
                __builder.AddAttribute(69, "class", "gvp-del");
                __builder.AddContent(70, r.Text);
                __builder.CloseElement();
            }
            else
            {
                __builder.AddContent(71, r.Text);
            }
        }
    };

    /// One block of a changes view: sentences, the bullets of a list and the headings,
    /// with what moved shown by its marks. A block that did not move gets no mark.
    private RenderFragment DiffBlock(PolicyDiffBlock d) => __builder =>
    {
        // A removed block has no current number, so it shows the one it held. A missing old number
        // becomes an empty span rather than null.
        var n = d.Change == PolicyChange.Removed ? d.OldNumber ?? "" : d.Number;   // the number it held, when it went
        // Null for an unchanged block. That leaves out data-change and the change note, so the
        // block reads like plain text.
        var key = ChangeKey(d.Change);
        if (d.Kind == PolicyBlockKind.Bullet)
        {
            __builder.OpenElement(72, "p");
            __builder.AddAttribute(73, "class", "gvp-b");
            __builder.AddAttribute(74, "data-k", "bullet");
            // The data-change value is what tests and assistive tools read. The look comes from
            // the stylesheet keyed on it.
            __builder.AddAttribute(75, "data-change", key);
            __builder.AddMarkupContent(76, "<span class=\"gvp-n\"></span>");
            __builder.AddMarkupContent(77, "<span class=\"gvp-dot\" aria-hidden=\"true\">•</span>\n");
            __builder.OpenElement(78, "span");
            // ChangeWord is asked only when there is a mark, so its fallback "Changed" is never
            // shown for an unchanged block.
            if (key != null)
            {
                __builder.OpenElement(79, "span");
                __builder.AddAttribute(80, "class", "gvp-chg");
                // The note sits inside the text span, ahead of the words, so it wraps with them
                // rather than with the number.
                __builder.AddContent(81, ChangeWord(d));
                __builder.CloseElement();
            }
            __builder.AddContent(82, Runs(d.Runs));
            __builder.CloseElement();
            __builder.CloseElement();
        }
        else if (d.Kind == PolicyBlockKind.Heading)
        {
            __builder.OpenElement(83, "h3");
            __builder.AddAttribute(84, "class", "gvp-b");
            __builder.AddAttribute(85, "data-k", "heading");
            __builder.AddAttribute(86, "data-change", key);
            __builder.OpenElement(87, "span");
            __builder.AddAttribute(88, "class", "gvp-n");
            __builder.AddContent(89, n);
            __builder.CloseElement();
            __builder.AddMarkupContent(90, "\n");
            __builder.OpenElement(91, "span");
            if (key != null)
            {
                __builder.OpenElement(92, "span");
                __builder.AddAttribute(93, "class", "gvp-chg");
                __builder.AddContent(94, ChangeWord(d));
                __builder.CloseElement();
            }
            __builder.AddContent(95, Runs(d.Runs));
            __builder.CloseElement();
            __builder.CloseElement();
        }
        else
        {
            __builder.OpenElement(96, "p");
            __builder.AddAttribute(97, "class", "gvp-b");
            __builder.AddAttribute(98, "data-k", Kind(d.Kind));
            __builder.AddAttribute(99, "data-change", key);
            __builder.OpenElement(100, "span");
            __builder.AddAttribute(101, "class", "gvp-n");
            __builder.AddContent(102, n);
            __builder.CloseElement();
            __builder.AddMarkupContent(103, "\n");
            __builder.OpenElement(104, "span");
            if (key != null)
            {
                __builder.OpenElement(105, "span");
                __builder.AddAttribute(106, "class", "gvp-chg");
                __builder.AddContent(107, ChangeWord(d));
                __builder.CloseElement();
            }
            __builder.AddContent(108, Runs(d.Runs));
            __builder.CloseElement();
            __builder.CloseElement();
        }
    };
}
