/*
 * Builds an agreement's markup in one pass over the document, with one shared helper for clause
 * and section bodies. BuildRenderTree writes the title page from the document's provider, service,
 * type and title fields. It then takes the layout from AgreementDocumentReader, groups it through
 * Runs into one section per service, and ends with the signatures. Each laid-out part carries a
 * kind and an index, and the content is looked up in the document's matching list: clauses, other
 * sections, about entries or goal groups. Blocks turns a block list into a fragment and picks one
 * shape per block by its tone, while PartsOnly drops only the title page, the service headings and
 * the signatures.
 */
using Raldalio.Core.Agreements;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Profile.Agreements;

/// <summary>
/// Renders an <see cref="AgreementDocument"/> in its designed form: the title page, then the
/// contents, every part in its reading order, then the signatures.
/// </summary>
/// <remarks>
/// Text arrives as text. The renderer writes each string as is, so nothing in a
/// document can become markup, a service's wording included.
/// </remarks>
public class AgreementDocView : ComponentBase
{
    /// <summary>The redacted document to show.</summary>
    [Parameter, EditorRequired]
    public AgreementDocument Doc { get; set; } = null!;

    /// <summary>
    /// Shows the contents without the title page or the signatures, so a parent page can
    /// carry those in its own chrome.
    /// </summary>
    [Parameter]
    public bool PartsOnly { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Each constant sequence number marks one fixed place in the markup and repeats on every
        // loop pass, so the renderer's diff can match frames between renders; two places must
        // never share a number.
        __builder.OpenElement(0, "article");
        __builder.AddAttribute(1, "class", "agd");
        // With PartsOnly set, the whole title page is skipped, and the article starts straight at
        // the first run.
        if (!PartsOnly)
        {
            __builder.OpenElement(2, "section");
            __builder.AddAttribute(3, "class", "agd-title");
            __builder.AddAttribute(4, "aria-label", "Title page");
            __builder.OpenElement(5, "div");
            __builder.AddAttribute(6, "class", "agd-title-h");
            __builder.OpenElement(7, "span");
            __builder.AddAttribute(8, "class", "agd-prov");
            // Upper-casing is culture-invariant, so the provider line reads the same whatever the
            // user's culture is.
            __builder.AddContent(9, Doc.Provider.ToUpperInvariant());
            __builder.CloseElement();
            __builder.AddMarkupContent(10, "\r\n                ");
            __builder.OpenElement(11, "h1");
            __builder.AddContent(12, Doc.Service);
            __builder.CloseElement();
            // An empty agreement type leaves out the span entirely rather than rendering an empty
            // label.
            if (Doc.AgreementType.Length > 0)
            {
                __builder.OpenElement(13, "span");
                __builder.AddAttribute(14, "class", "agd-type");
                __builder.AddContent(15, Doc.AgreementType);
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(16, "\r\n            ");
            __builder.OpenElement(17, "dl");
            // Every title field becomes a dt/dd pair inside its own div, in the order the document
            // lists them.
            foreach (var field in Doc.Title)
            {
                __builder.OpenElement(18, "div");
                __builder.OpenElement(19, "dt");
                __builder.AddContent(20, field.Label);
                __builder.CloseElement();
                __builder.OpenElement(21, "dd");
                // A null class value makes the builder leave the attribute out, so only withheld
                // fields carry agd-meta.
                __builder.AddAttribute(22, "class", field.Withheld ? "agd-meta" : null);
                // An empty value is shown as "Not recorded", so the pair never renders blank; a
                // withheld field with an empty value gets both the muted class and this wording.
                __builder.AddContent(23, field.Value.Length > 0 ? field.Value : "Not recorded");
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
        }
        // Runs is rebuilt on every render from the current Doc, so a changed document lays out
        // afresh.
        foreach (var run in Runs())
        {
            __builder.OpenElement(24, "section");
            __builder.AddAttribute(25, "class", "agd-part");
            // Every section gets an accessible name, even the headless run, which is labelled
            // "Other sections" because its heading is null.
            __builder.AddAttribute(26, "aria-label", run.Heading ?? "Other sections");
            __builder.AddAttribute(27, "style", PageBreak(run.BreakBefore));
            // Under PartsOnly the h2 is dropped, but the service name still reaches the section
            // through its aria-label.
            if (run.Heading is { } heading && !PartsOnly)
            {
                __builder.OpenElement(28, "h2");
                __builder.AddContent(29, heading);
                __builder.CloseElement();
            }
            // The flag is reset for each run and, once a Domain part sets it, stays on for the
            // rest of that run. Later Other and Group parts then render indented with h4 titles,
            // while clauses ignore it.
            var inDomain = false;
            foreach (var part in run.Parts)
            {
                switch (part.Kind)
                {
                    case AgreementPartKind.Clause:
                    {
                        // The part carries only an index; the clause itself is fetched from
                        // Doc.Clauses, and the same pattern is used for Other and Group.
                        var clause = Doc.Clauses[part.Index];
                        __builder.OpenElement(30, "div");
                        __builder.AddAttribute(31, "class", "agd-clause");
                        __builder.OpenElement(32, "h3");
                        __builder.OpenElement(33, "span");
                        __builder.AddContent(34, clause.Number);
                        __builder.CloseElement();
                        __builder.AddContent(35, clause.Title);
                        __builder.CloseElement();
                        __builder.AddMarkupContent(36, "\r\n                            ");
                        __builder.OpenElement(37, "div");
                        __builder.AddAttribute(38, "class", "agd-blocks");
                        // The fragment from Blocks is rendered inside this div, so clause bodies
                        // and loose sections share one block renderer.
                        __builder.AddContent(39, Blocks(clause.Blocks));
                        __builder.CloseElement();
                        __builder.CloseElement();
                        break;
                    }
                    case AgreementPartKind.Domain:
                        // A domain part adds no content of its own beyond its heading; its effect
                        // is the flag it sets for the parts after it.
                        inDomain = true;
                        __builder.OpenElement(40, "h3");
                        __builder.AddAttribute(41, "class", "agd-domain");
                        __builder.AddContent(42, part.Heading);
                        __builder.CloseElement();
                        break;
                    case AgreementPartKind.Other:
                    {
                        var loose = Doc.Other[part.Index];
                        __builder.OpenElement(43, "div");
                        __builder.AddAttribute(44, "class", "agd-clause" + (inDomain ? " agd-in" : ""));
                        // Unlike clauses, a loose section carries its own page break, so it can
                        // start a new printed page in the middle of a run.
                        __builder.AddAttribute(45, "style", PageBreak(part.BreakBefore));
                        // A loose section with an empty title gets no heading, only its blocks.
                        if (loose.Title.Length > 0)
                        {
                            if (inDomain)
                            {
                                __builder.OpenElement(46, "h4");
                                __builder.AddAttribute(47, "class", "agd-sub");
                                __builder.AddContent(48, loose.Title);
                                __builder.CloseElement();
                            }
                            else
                            {
                                __builder.OpenElement(49, "h3");
                                __builder.AddContent(50, loose.Title);
                                __builder.CloseElement();
                            }
                        }
                        __builder.OpenElement(51, "div");
                        __builder.AddAttribute(52, "class", "agd-blocks");
                        __builder.AddContent(53, Blocks(loose.Blocks));
                        __builder.CloseElement();
                        __builder.CloseElement();
                        break;
                    }
                    case AgreementPartKind.About:
                        __builder.OpenElement(54, "div");
                        __builder.AddAttribute(55, "class", "agd-about");
                        __builder.AddMarkupContent(56, "<h3>About Me</h3>");
                        // Index and Count select a slice of Doc.About. For example, Index 2 and
                        // Count 3 show entries 2, 3 and 4, and a Count of 0 leaves only the fixed
                        // "About Me" heading.
                        foreach (var about in Doc.About.Skip(part.Index).Take(part.Count))
                        {
                            __builder.OpenElement(57, "div");
                            __builder.OpenElement(58, "h4");
                            __builder.AddContent(59, about.Heading);
                            __builder.CloseElement();
                            __builder.OpenElement(60, "p");
                            __builder.AddContent(61, about.Text);
                            __builder.CloseElement();
                            __builder.CloseElement();
                        }
                        __builder.CloseElement();
                        break;
                    case AgreementPartKind.Group:
                    {
                        var group = Doc.Groups[part.Index];
                        __builder.OpenElement(62, "div");
                        // Groups follow the same indent rule as loose sections: inside a domain,
                        // the title is an h4 with agd-sub instead of an h3.
                        __builder.AddAttribute(63, "class", "agd-group" + (inDomain ? " agd-in" : ""));
                        if (inDomain)
                        {
                            __builder.OpenElement(64, "h4");
                            __builder.AddAttribute(65, "class", "agd-sub");
                            __builder.AddContent(66, group.Title);
                            __builder.CloseElement();
                        }
                        else
                        {
                            __builder.OpenElement(67, "h3");
                            __builder.AddContent(68, group.Title);
                            __builder.CloseElement();
                        }
                        foreach (var goal in group.Goals)
                        {
                            __builder.OpenElement(69, "div");
                            __builder.AddAttribute(70, "class", "agd-goal");
                            __builder.OpenElement(71, "div");
                            __builder.AddAttribute(72, "class", "agd-goal-h");
                            __builder.OpenElement(73, "span");
                            __builder.AddAttribute(74, "class", "agd-n");
                            __builder.AddContent(75, goal.Number);
                            __builder.CloseElement();
                            __builder.AddMarkupContent(76, "\r\n                                        ");
                            __builder.OpenElement(77, "p");
                            __builder.AddContent(78, goal.Statement);
                            __builder.CloseElement();
                            __builder.CloseElement();
                            // Each of a goal's four panels appears only when it has content, and
                            // always in the same order: starting point, staff actions, safeguards,
                            // closing.
                            if (goal.Starting.Length > 0)
                            {
                                __builder.OpenElement(79, "div");
                                __builder.AddAttribute(80, "class", "agd-part-k");
                                __builder.AddMarkupContent(81, "<h4>Where we are starting</h4>");
                                __builder.OpenElement(82, "p");
                                __builder.AddContent(83, goal.Starting);
                                __builder.CloseElement();
                                __builder.CloseElement();
                            }
                            if (goal.Staff.Count > 0)
                            {
                                __builder.OpenElement(84, "div");
                                __builder.AddAttribute(85, "class", "agd-part-k");
                                __builder.AddMarkupContent(86, "<h4>What staff do</h4>");
                                __builder.OpenElement(87, "ul");
                                foreach (var item in goal.Staff)
                                {
                                    __builder.OpenElement(88, "li");
                                    __builder.AddContent(89, item);
                                    __builder.CloseElement();
                                }
                                __builder.CloseElement();
                                __builder.CloseElement();
                            }
                            if (goal.Safeguards.Count > 0)
                            {
                                __builder.OpenElement(90, "div");
                                __builder.AddAttribute(91, "class", "agd-safe");
                                __builder.AddMarkupContent(92, "<h4>Safeguards</h4>");
                                __builder.OpenElement(93, "ul");
                                foreach (var item in goal.Safeguards)
                                {
                                    __builder.OpenElement(94, "li");
                                    __builder.AddContent(95, item);
                                    __builder.CloseElement();
                                }
                                __builder.CloseElement();
                                __builder.CloseElement();
                            }
                            if (goal.Closing.Length > 0)
                            {
                                __builder.OpenElement(96, "div");
                                __builder.AddAttribute(97, "class", "agd-part-k");
                                __builder.OpenElement(98, "h4");
                                // The closing panel's heading is not fixed; it is asked of the
                                // reader for the group's Group value, so goals in one group share
                                // it.
                                __builder.AddContent(99, AgreementDocumentReader.ClosingHeading(group.Group));
                                __builder.CloseElement();
                                __builder.OpenElement(100, "p");
                                __builder.AddContent(101, goal.Closing);
                                __builder.CloseElement();
                                __builder.CloseElement();
                            }
                            __builder.CloseElement();
                        }
                        __builder.CloseElement();
                        break;
                    }
                }
            }
            __builder.CloseElement();
        }
        // The signature section needs both PartsOnly off and a non-empty SignIntro; without an
        // intro, no signature heading is written at all.
        if (!PartsOnly && Doc.SignIntro.Length > 0)
        {
            __builder.OpenElement(102, "section");
            __builder.AddAttribute(103, "class", "agd-sign");
            __builder.AddAttribute(104, "aria-label", "Signatures");
            __builder.AddMarkupContent(105, "<h2>Signatures</h2>\r\n            ");
            __builder.OpenElement(106, "p");
            __builder.AddContent(107, Doc.SignIntro);
            __builder.CloseElement();
            __builder.CloseElement();
        }
        __builder.CloseElement();
    }

    /// <summary>
    /// The runs the document reads in: a run opens on each service as it is met and holds
    /// the parts that follow until the next one. A document that opens without a service,
    /// or before its contents begin, still reads from the first part.
    /// </summary>
    private List<Run> Runs()
    {
        var runs = new List<Run>();
        // A service part only opens a run and carries its heading and page break; it is never
        // added to any run's parts.
        foreach (var part in AgreementDocumentReader.Layout(Doc))
        {
            if (part.Kind == AgreementPartKind.Service)
            {
                // Two services in a row leave the first with an empty parts list, which still
                // renders as a section with its heading.
                runs.Add(new Run(part.Heading, [], part.BreakBefore));
                continue;
            }
            // Parts before any service start a headless run whose list begins with that part. Its
            // BreakBefore stays false, so it never starts a new page.
            if (runs.Count == 0) runs.Add(new Run(null, [part]));
            else runs[^1].Parts.Add(part);
        }
        return runs;
    }

    /// <summary>One service's slice of the document and the <c>page-break-before</c> it carries, if any.</summary>
    private sealed record Run(string? Heading, List<AgreementPart> Parts, bool BreakBefore = false);

    /// <summary>
    /// A part's <c>page-break-before</c> style, or nothing.
    /// </summary>
    private static string? PageBreak(bool before) => before ? "break-before:page" : null;

    /// <summary>
    /// The returned fragment closes over blocks and writes into whichever builder renders it, which
    /// is why its sequence numbers are separate from BuildRenderTree's.
    /// </summary>
    private static RenderFragment Blocks(IReadOnlyList<AgreementBlock> blocks) => __builder =>
    {
        foreach (var block in blocks)
        {
            // The order of these checks decides the shape. A Pair-toned block with a null Pair
            // falls through, becoming a list if IsList is set and otherwise a plain paragraph of
            // its Text.
            if (block.Tone == AgreementBlockTone.Pair && block.Pair is { } pair)
            {
                __builder.OpenElement(108, "div");
                __builder.AddAttribute(109, "class", "agd-pair-w");
                // The optional description sits above the pair as a span; an empty Text leaves
                // only the pair itself.
                if (block.Text.Length > 0)
                {
                    __builder.OpenElement(110, "span");
                    __builder.AddAttribute(111, "class", "agd-pair-d");
                    __builder.AddContent(112, block.Text);
                    __builder.CloseElement();
                }
                __builder.OpenElement(113, "div");
                __builder.AddAttribute(114, "class", "agd-pair");
                // A null or empty Now omits that half. If both halves are empty, the agd-pair div
                // still renders with no children.
                if (pair.Now is { Length: > 0 } now)
                {
                    __builder.OpenElement(115, "div");
                    __builder.AddAttribute(116, "class", "agd-half");
                    __builder.AddAttribute(117, "data-k", "now");
                    __builder.OpenElement(118, "h5");
                    __builder.AddContent(119, "Where are we?");
                    __builder.CloseElement();
                    // Each string that Paragraphs yields from the half's text becomes its own
                    // paragraph.
                    foreach (var para in AgreementDocumentReader.Paragraphs(now))
                    {
                        __builder.OpenElement(120, "p");
                        __builder.AddContent(121, para);
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                }
                if (pair.Toward is { Length: > 0 } toward)
                {
                    __builder.OpenElement(122, "div");
                    __builder.AddAttribute(123, "class", "agd-half");
                    __builder.AddAttribute(124, "data-k", "toward");
                    __builder.OpenElement(125, "h5");
                    // A pair can rename its second half; a null TowardHeading falls back to the
                    // default question.
                    __builder.AddContent(126, pair.TowardHeading ?? "How can we get there?");
                    __builder.CloseElement();
                    foreach (var para in AgreementDocumentReader.Paragraphs(toward))
                    {
                        __builder.OpenElement(127, "p");
                        __builder.AddContent(128, para);
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.CloseElement();
            }
            else if (block.Tone == AgreementBlockTone.Safeguard)
            {
                __builder.OpenElement(129, "div");
                __builder.AddAttribute(130, "class", "agd-safe");
                __builder.AddMarkupContent(131, "<h4>Safeguards</h4>");
                __builder.OpenElement(132, "ul");
                foreach (var item in block.Items)
                {
                    __builder.OpenElement(133, "li");
                    __builder.AddContent(134, item);
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.CloseElement();
            }
            else if (block.IsList)
            {
                __builder.OpenElement(135, "ul");
                foreach (var item in block.Items)
                {
                    __builder.OpenElement(136, "li");
                    __builder.AddContent(137, item);
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            else if (block.Tone == AgreementBlockTone.Label)
            {
                __builder.OpenElement(138, "p");
                __builder.AddAttribute(139, "class", "agd-lbl");
                __builder.AddContent(140, block.Text);
                __builder.CloseElement();
            }
            else if (block.Tone == AgreementBlockTone.Muted)
            {
                __builder.OpenElement(141, "p");
                __builder.AddAttribute(142, "class", "agd-meta");
                __builder.AddContent(143, block.Text);
                __builder.CloseElement();
            }
            else
            {
                __builder.OpenElement(144, "p");
                __builder.AddContent(145, block.Text);
                __builder.CloseElement();
            }
        }
    };
}
