/*
 * Renders the Fields tab of a form designer: one block per section with its header buttons, its
 * questions as a flat draggable list or a foldable tree, and add buttons for questions and
 * sections. When some question follows an earlier answer, a bar above the sections offers the
 * List/Tree toggle, a path follower that marks the questions that path does not reach, a count
 * line, and the list of Shown when checks. The view, the pending removal, the followed path, the
 * folded groups and the drag state live in this component's fields and are read again on each
 * render. Section and field moves made here go through Change, which runs the editor action and
 * then calls Ctx.Changed.
 */
using Raldalio.Client.Forms.Designs;
using Raldalio.Core.Forms;
using EvtaRel.UI.Components;
using EvtaRel.UI.Forms.Designs.Controls;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Forms.Designs.Tabs;

/// <summary>Fields: the question list and its sections.</summary>
public class FeFieldsTab : ComponentBase
{
    /// <summary>
    /// Supplies the editor (Ed) and the Open, GoTo and Changed hooks that the buttons and rows
    /// call.
    /// </summary>
    [Parameter, EditorRequired] public FeContext Ctx { get; set; } = default!;

    /// <summary>
    /// These values are compared with _view, and Views repeats the same literals, so the two must
    /// match or the toggle never selects Tree.
    /// </summary>
    const string List = "list";
    const string Tree = "tree";

    /// <summary>How the question list is drawn: the List and Tree toggle.</summary>
    static readonly IReadOnlyList<(string Value, string Label)> Views =
    [
        ("list", "List"),
        ("tree", "Tree"),
    ];
    /// <summary>
    /// Starts on List. Tree is drawn only while the form branches, so this value can stay "tree"
    /// while the list is shown.
    /// </summary>
    string _view = "list";

    /// <summary>The question whose removal is being confirmed.</summary>
    string? _confirm;

    /// <summary>The question a path is followed from, and the answer followed.</summary>
    string? _pathQ, _pathA;

    /// <summary>Folded branches in the Tree view, by group id. Kept across
    /// re-renders.</summary>
    readonly HashSet<string> _folded = [];

    /// <summary>The question being dragged and the row over it.</summary>
    (int Sec, int Index)? _drag, _over;

    /// <summary>
    /// This is read through Ctx on each access rather than being stored.
    /// </summary>
    FormDraftEditor Ed => Ctx.Ed;

    /// <summary>
    /// The answers a path can follow, with Off first.
    /// </summary>
    static IReadOnlyList<(string Value, string Label)> PathOptions(FormFieldDef q)
        => new[] { ("", "Off") }.Concat(FormFieldTraits.RuleValues(q)).ToArray();

    /// <summary>
    /// Computes the branching data once per render, then draws the bar, the checks, each section
    /// and the add-section row. Sequence numbers are fixed per source position and repeat inside
    /// loops, so repeated rows are matched by their SetKey keys.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Every tree feature hangs on this. When it is false, numbers is null and candidates and
        // checks are empty, so rows get no Number, Skip or Check.
        var branched = FormFieldTree.HasFollowUps(Ed.Body);
        var numbers = branched ? FormFieldTree.Numbers(Ed.Body) : null;

        // The questions a path is followed from: each one an earlier answer
        // decides.
        var candidates = branched ? FormFieldTree.Branching(Ed.Body) : [];

        // The question the path follows; the first one unless another is picked.
        var path = candidates.FirstOrDefault(f => f.Key == _pathQ)
                   ?? candidates.FirstOrDefault();
        // A question's keys are marked as skipped only when an answer is picked. For example, with
        // path q2 and answer "No", NotReached returns the keys that answer leads past. With no
        // answer the set is empty and no row is marked.
        var skipped = path is not null && !string.IsNullOrEmpty(_pathA)
            ? FormFieldTree.NotReached(Ed.Body, path.Key, _pathA)
            : [];

        // The checks on the Shown when rules, the first one per question.
        var checks = branched ? FormFieldTree.Checks(Ed.Body) : [];
        // Only one check per question reaches its row. GroupBy keeps the source order, so if q3
        // has a problem and then a note, the row gets the problem. The list below still shows
        // both.
        var checkOf = checks.GroupBy(c => c.FieldKey).ToDictionary(g => g.Key, g => g.First());

        // If the follow-ups are removed while Tree is selected, the list comes back without _view
        // being reset.
        var showTree = branched && _view == Tree;

        // Counts the questions that are not Off in every section. CountLine uses this figure both
        // for the whole form and as the base that skipped questions are taken from.
        var total = Ed.Body.AllFields().Count(f => !f.Off);

        // The bar and the checks exist only for a branching form.
        if (branched)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "fd-tree-bar");
            __builder.AddMarkupContent(2, "<span class=\"fd-k\">Show the questions as</span>\r\n        ");

            __builder.OpenComponent<FdSeg>(3);
            __builder.AddComponentParameter(4, "Small", true);
            __builder.AddComponentParameter(5, "Options", Views);
            __builder.AddComponentParameter(6, "Value", _view);
            // The callback is created against this component, so setting _view is followed by a
            // re-render that redraws the sections in the chosen view.
            __builder.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<string>(this, v => _view = v));
            __builder.AddComponentParameter(8, "Label", "Show the questions as");
            __builder.CloseComponent();

            // Null only when no question branches, and then no path controls are drawn.
            if (path is not null)
            {
                __builder.AddMarkupContent(9, "<span class=\"fd-k\">Follow a path</span>");
                // With a single candidate there is nothing to choose between, so its label is
                // shown as plain text instead of a select.
                if (candidates.Count > 1)
                {
                    // Changing the question clears the answer, which belongs to it.
                    __builder.OpenElement(10, "select");
                    __builder.AddAttribute(11, "class", "fd-in fd-tree-q");
                    __builder.AddAttribute(12, "aria-label", "Follow a path: the question");
                    __builder.AddAttribute(13, "value", path.Key);
                    __builder.AddAttribute(14, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
                    {
                        // A missing value leaves _pathQ null, and path then falls back to the
                        // first candidate.
                        _pathQ = e.Value?.ToString();
                        _pathA = null;
                    }));
                    foreach (var q in candidates)
                    {
                        __builder.OpenElement(15, "option");
                        __builder.AddAttribute(16, "value", q.Key);
                        __builder.AddContent(17, FormDesignWords.RowLabel(q));
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                    __builder.AddMarkupContent(18, "\r\n                ");
                    __builder.AddMarkupContent(19, "<span class=\"fd-k\">is</span>");
                }
                else
                {
                    __builder.OpenElement(20, "span");
                    __builder.AddAttribute(21, "class", "fd-k");
                    __builder.AddMarkupContent(22, "· ");
                    __builder.AddContent(23, FormDesignWords.RowLabel(path));
                    __builder.AddContent(24, " is");
                    __builder.CloseElement();
                }
                __builder.OpenComponent<FdSeg>(25);
                __builder.AddComponentParameter(26, "Small", true);
                // The first option is Off, with an empty value, followed by the answers the
                // question's rules can use.
                __builder.AddComponentParameter(27, "Options", PathOptions(path));
                __builder.AddComponentParameter(28, "Value", _pathA ?? "");
                // Off comes back as "" and is stored as null. CountLine and skipped both read null
                // as meaning no path is followed.
                __builder.AddComponentParameter(29, "ValueChanged", EventCallback.Factory.Create<string>(this, v => _pathA = v.Length == 0 ? null : v));
                __builder.AddComponentParameter(30, "Label", "Follow a path: the answer");
                __builder.CloseComponent();
            }

            __builder.OpenElement(31, "span");
            __builder.AddAttribute(32, "class", "fd-tree-count");
            // Shows either the branching summary or the path's reach, depending on whether an
            // answer is picked.
            __builder.AddContent(33, CountLine(total, skipped.Count));
            __builder.CloseElement();
            __builder.CloseElement();

            if (checks.Count > 0)
            {
                // Splits the checks into problems and notes. For example, 2 problems and 1 note
                // give "Shown when: 2 problems, 1 note", and data-bad is "1".
                var bad = checks.Count(c => c.Problem);
                var note = checks.Count - bad;

                // The dot tells a problem from a note.
                __builder.OpenElement(34, "div");
                __builder.AddAttribute(35, "class", "fd-checks");
                __builder.AddAttribute(36, "role", "status");
                __builder.AddAttribute(37, "data-bad", bad > 0 ? "1" : "0");

                __builder.OpenElement(38, "span");
                __builder.AddAttribute(39, "class", "fd-checks-h");
                __builder.AddContent(40, "Shown when: ");
                // Zero counts become null and are dropped before joining. Since checks is not
                // empty, at least one part remains.
                __builder.AddContent(41, string.Join(", ", new[]
                {
                    bad > 0 ? Plural(bad, "problem") : null,
                    note > 0 ? Plural(note, "note") : null,
                }.Where(x => x is not null)));
                __builder.CloseElement();
                __builder.AddMarkupContent(42, "\r\n            ");

                __builder.OpenElement(43, "ul");
                __builder.AddAttribute(44, "class", "fd-checks-l");
                // Lists every check, including several on the same question, unlike checkOf.
                foreach (var c in checks)
                {
                    // Captured per row for its Show me button.
                    var key = c.FieldKey;
                    __builder.OpenElement(45, "li");
                    __builder.AddAttribute(46, "data-t", c.Problem ? "bad" : "note");
                    __builder.AddMarkupContent(47, "<span class=\"fd-checks-dot\" aria-hidden=\"true\"></span>\r\n                        ");
                    __builder.OpenElement(48, "span");
                    __builder.AddAttribute(49, "class", "fd-checks-t");
                    __builder.OpenElement(50, "b");
                    __builder.AddContent(51, c.Number);
                    __builder.AddContent(52, ".");
                    __builder.CloseElement();
                    __builder.AddContent(53, " ");
                    __builder.AddContent(54, c.Line);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(55, "\r\n                        ");
                    __builder.OpenElement(56, "button");
                    __builder.AddAttribute(57, "type", "button");
                    __builder.AddAttribute(58, "class", "fd-btn");
                    // GoToAsync does nothing when Ctx.GoTo is null.
                    __builder.AddAttribute(59, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoToAsync(key)));

                    __builder.AddContent(60, "Show me");
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.CloseElement();
            }
        }

        // The sections, each with its own question list.
        foreach (var (sec, si) in Ed.Body.Sections.Select((s, i) => (s, i)))
        {
            // si comes from the deconstruction in each foreach iteration, so each section's button
            // lambdas keep their own index.
            __builder.OpenElement(61, "section");
            __builder.AddAttribute(62, "class", "fd-sec");
            __builder.AddAttribute(63, "aria-label", sec.Title);

            __builder.OpenElement(64, "div");
            __builder.AddAttribute(65, "class", "fd-sech");
            __builder.OpenElement(66, "span");
            __builder.AddAttribute(67, "class", "fd-sech-t");
            __builder.OpenElement(68, "span");
            __builder.AddAttribute(69, "class", "fd-sect");
            __builder.AddContent(70, sec.Title);
            __builder.CloseElement();
            __builder.AddMarkupContent(71, "\r\n                ");
            __builder.OpenElement(72, "span");
            __builder.AddAttribute(73, "class", "fd-k");
            __builder.AddContent(74, SectionMeta(sec));
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(75, "\r\n            ");
            __builder.OpenElement(76, "button");
            __builder.AddAttribute(77, "type", "button");
            __builder.AddAttribute(78, "class", "fd-ico");
            __builder.AddAttribute(79, "title", "Move section up");
            __builder.AddAttribute(80, "aria-label", "Move " + sec.Title + " up");
            // The first section cannot move up.
            __builder.AddAttribute(81, "disabled", si == 0);
            // MoveSection runs before Ctx.Changed is called, and the next render rebuilds these
            // buttons with the new indexes.
            __builder.AddAttribute(82, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Change(() => Ed.MoveSection(si, -1))));
            __builder.OpenComponent<DsStrokeIcon>(83);
            __builder.AddComponentParameter(84, "Kind", "chev-up");
            __builder.AddComponentParameter(85, "Size", "14px");
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(86, "\r\n            ");
            __builder.OpenElement(87, "button");
            __builder.AddAttribute(88, "type", "button");
            __builder.AddAttribute(89, "class", "fd-ico");
            __builder.AddAttribute(90, "title", "Move section down");
            __builder.AddAttribute(91, "aria-label", "Move " + sec.Title + " down");
            // The last section cannot move down. With one section, both move buttons are disabled.
            __builder.AddAttribute(92, "disabled", si == Ed.Body.Sections.Count - 1);
            __builder.AddAttribute(93, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Change(() => Ed.MoveSection(si, 1))));
            __builder.OpenComponent<DsStrokeIcon>(94);
            __builder.AddComponentParameter(95, "Kind", "chev-down");
            __builder.AddComponentParameter(96, "Size", "14px");
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(97, "\r\n            ");
            __builder.OpenElement(98, "button");
            __builder.AddAttribute(99, "type", "button");
            __builder.AddAttribute(100, "class", "fd-ico");
            __builder.AddAttribute(101, "title", "Edit section");
            __builder.AddAttribute(102, "aria-label", "Edit " + sec.Title);
            // Opens the section editor on this index. The add-section row passes null instead.
            __builder.AddAttribute(103, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Ctx.Open(new FeOpenSection(si))));
            __builder.OpenComponent<DsStrokeIcon>(104);
            __builder.AddComponentParameter(105, "Kind", "pencil");
            __builder.AddComponentParameter(106, "Size", "14px");
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(107, "\r\n        ");

            __builder.OpenElement(108, "div");
            __builder.AddAttribute(109, "class", "fd-lay");
            // A null attribute value is left out of the markup, so data-tree is present only in
            // the Tree view.
            __builder.AddAttribute(110, "data-tree", showTree ? "1" : null);

            // Shown in both views. The section's add button still follows it.
            if (sec.Fields.Count == 0)
                __builder.AddMarkupContent(111, "<span class=\"fd-k\">No fields yet</span>");

            if (showTree)
            {
                // The tree replaces the rows rather than being added to them.
                var roots = FormFieldTree.Build(Ed.Body, si);
                // Builds this section's tree from the whole body. Roots are drawn un-nested, and
                // each is given the section's field count for its FeRowAt.
                foreach (var node in roots)
                    __builder.AddContent(112, Node(node, si, sec.Fields.Count, false, skipped, checkOf));
            }
            else
            {
                // The flat list is the only view whose rows can be dragged.
                for (var i = 0; i < sec.Fields.Count; i++)
                {
                    // A copy is needed because a for loop variable is shared across iterations.
                    // Lambdas capturing i would all see the final value.
                    var at = i;
                    var field = sec.Fields[at];

                    // Dropping onto a section's end goes through its add row.
                    __builder.OpenElement(113, "div");
                    __builder.AddAttribute(114, "class", "fd-drag");
                    __builder.AddAttribute(115, "draggable", "true");
                    // Marks the row that is being dragged so it can be styled as the source.
                    __builder.AddAttribute(116, "data-drag", _drag is { } dg && dg.Sec == si && dg.Index == at ? "1" : "0");
                    // Highlights a target only when the drop is allowed, the pointer is over this
                    // row, and the move is not a no-op. For example, while dragging index 2,
                    // hovering index 3 shows nothing, because Same treats just-after as in place.
                    __builder.AddAttribute(117, "data-over", CanDrop(si) && _over is { } ov && ov.Sec == si && ov.Index == at && !Same(si, at) ? "1" : "0");
                    // Records the source position. _over is set separately, by dragenter.
                    __builder.AddAttribute(118, "ondragstart", EventCallback.Factory.Create(this, () => _drag = (si, at)));
                    __builder.AddAttribute(119, "ondragend", EventCallback.Factory.Create(this, EndDrag));
                    __builder.AddAttribute(120, "ondragenter", EventCallback.Factory.Create(this, () => _over = (si, at)));
                    // The browser allows a drop only where dragover's default is prevented.
                    // Without this, ondrop would never fire on the row.
                    __builder.AddEventPreventDefaultAttribute(121, "ondragover", true);
                    __builder.AddAttribute(122, "ondrop", EventCallback.Factory.Create(this, () => Drop(si, at)));
                    // Prevents the browser's own handling of the dropped data.
                    __builder.AddEventPreventDefaultAttribute(123, "ondrop", true);
                    // Keying by field key keeps each FeFieldRow instance with its question when
                    // rows move.
                    __builder.SetKey(field.Key);
                    __builder.OpenComponent<FeFieldRow>(124);
                    __builder.AddComponentParameter(125, "Ctx", Ctx);
                    __builder.AddComponentParameter(126, "At", new FeRowAt(si, at, sec.Fields.Count));
                    // A single _confirm key means at most one row shows its removal confirmation
                    // at a time.
                    __builder.AddComponentParameter(127, "Confirming", _confirm == field.Key);
                    __builder.AddComponentParameter(128, "ConfirmingChanged", EventCallback.Factory.Create<bool>(this, c => _confirm = c ? field.Key : null));
                    // numbers is null for a form without follow-ups, so Number is null.
                    __builder.AddComponentParameter(129, "Number", numbers?.GetValueOrDefault(field.Key));
                    __builder.AddComponentParameter(130, "Skip", skipped.Contains(field.Key));
                    __builder.AddComponentParameter(131, "Check", checkOf.GetValueOrDefault(field.Key));
                    __builder.CloseComponent();
                    __builder.CloseElement();
                }
            }

            __builder.OpenElement(132, "button");
            __builder.AddAttribute(133, "type", "button");
            __builder.AddAttribute(134, "class", "fd-add");
            __builder.AddAttribute(135, "data-tour", "forms-add-field");
            // The add button doubles as the drop target for the section's end, at index
            // Fields.Count. For example, with 4 fields the end is index 4.
            __builder.AddAttribute(136, "data-over", CanDrop(si) && _over is { } over && over.Sec == si && over.Index == sec.Fields.Count ? "1" : "0");
            __builder.AddAttribute(137, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Ctx.Open(new FeOpenField(si, null, null))));
            __builder.AddAttribute(138, "ondragenter", EventCallback.Factory.Create(this, () => _over = (si, sec.Fields.Count)));
            __builder.AddEventPreventDefaultAttribute(139, "ondragover", true);
            // Dropping here moves the question to the end of this section.
            __builder.AddAttribute(140, "ondrop", EventCallback.Factory.Create(this, () => Drop(si, sec.Fields.Count)));
            __builder.AddEventPreventDefaultAttribute(141, "ondrop", true);
            __builder.OpenComponent<DsStrokeIcon>(142);
            __builder.AddComponentParameter(143, "Kind", "plus");
            __builder.AddComponentParameter(144, "Size", "13px");
            __builder.CloseComponent();
            __builder.AddContent(145, " ");
            // A held form calls them questions, and any other form calls them fields.
            __builder.AddContent(146, Ed.IsHeld ? "Add a question" : "Add a field");
            __builder.CloseElement();
            __builder.CloseElement();

            __builder.CloseElement();
        }

        // The add-section row comes after every section and opens the section editor with no
        // index.
        __builder.OpenElement(147, "div");
        __builder.AddAttribute(148, "class", "fd-addrow");
        __builder.OpenElement(149, "button");
        __builder.AddAttribute(150, "type", "button");
        __builder.AddAttribute(151, "class", "fd-add");
        __builder.AddAttribute(152, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Ctx.Open(new FeOpenSection(null))));
        __builder.OpenComponent<DsStrokeIcon>(153);
        __builder.AddComponentParameter(154, "Kind", "plus");
        __builder.AddComponentParameter(155, "Size", "13px");
        __builder.CloseComponent();
        __builder.AddContent(156, " Add a section");
        __builder.CloseElement();
        __builder.CloseElement();
    }

    /// <summary>The count line: every question and how many follow an earlier
    /// answer, or, on a path, how many of them the path asks.</summary>
    string CountLine(int total, int skipped)
    {
        // Without a path, the line reads, for example, "5 questions · 2 follow an earlier answer".
        // The second figure counts questions that are not Off and have a When rule.
        if (_pathA is null)
            return $"{Plural(total, "question")} · {Ed.Body.AllFields().Count(f => !f.Off && f.When is not null)} follow an earlier answer";

        // For example, 8 questions with 3 not reached give "5 of 8 questions asked on this path".
        var reached = total - skipped;
        // For a survey, an estimate of about half a minute a question.
        var line = $"{reached} of {Plural(total, "question")} asked on this path";
        // Integer division rounds up: 5 questions give (5+1)/2 = 3 minutes. Zero reached questions
        // give 0, which Math.Max raises to 1 minute.
        return SurveyRules.IsSurvey(Ed.Body)
            ? $"{line} · about {Plural(Math.Max(1, (reached + 1) / 2), "minute")}"
            : line;
    }

    /// <summary>
    /// Adds "s" for any count other than one, so 0 gives "0 questions".
    /// </summary>
    static string Plural(int n, string one) => $"{n} {(n == 1 ? one : one + "s")}";


    /// <summary>Show a question at its place.</summary>
    Task GoToAsync(string key)
        => Ctx.GoTo?.Invoke(key) ?? Task.CompletedTask;

    /// <summary>The questions shown in a group and its own groups.</summary>
    static int CountIn(FormTreeGroup g)
        => g.Items.Sum(i => 1 + i.Groups.Sum(CountIn));

    /// <summary>
    /// Draws one tree row and, below it, each of its groups, calling itself for the group's items
    /// with nested set to true. node.Index keeps FeRowAt pointing at the question's real position
    /// in the section.
    /// </summary>
    RenderFragment Node(FormTreeNode node, int si, int count, bool nested,
        IReadOnlySet<string> skipped, IReadOnlyDictionary<string, FormConditionCheck> checkOf)
        => __builder2 =>
        {
            __builder2.AddMarkupContent(157, "\r\n        ");
            __builder2.OpenElement(158, "div");
            __builder2.AddAttribute(159, "class", "fd-drag");
            // Keyed by field key, like the list rows, so row instances follow their questions.
            __builder2.SetKey(node.Field.Key);
            __builder2.OpenComponent<FeFieldRow>(160);
            __builder2.AddComponentParameter(161, "Ctx", Ctx);
            __builder2.AddComponentParameter(162, "At", new FeRowAt(si, node.Index, count));
            __builder2.AddComponentParameter(163, "Confirming", _confirm == node.Field.Key);
            __builder2.AddComponentParameter(164, "ConfirmingChanged", EventCallback.Factory.Create<bool>(this, c => _confirm = c ? node.Field.Key : null));
            __builder2.AddComponentParameter(165, "Number", node.Number);
            __builder2.AddComponentParameter(166, "Nested", nested);
            __builder2.AddComponentParameter(167, "Skip", skipped.Contains(node.Field.Key));
            __builder2.AddComponentParameter(168, "Check", checkOf.GetValueOrDefault(node.Field.Key));
            // Rows in the tree are not dragged.
            __builder2.AddComponentParameter(169, "Draggable", false);
            // Apart from Nested and Draggable, the row gets the same parameters as in the list
            // view.
            __builder2.CloseComponent();
            __builder2.CloseElement();

            // Each group hangs under the question its rule is about, and can be
            // folded.
            foreach (var g in node.Groups)
            {
                // The id is copied for the toggle lambda. Fold state is looked up in _folded, so
                // it survives re-renders.
                var id = g.Id;
                // Groups start open and stay open unless their id is in _folded.
                var open = !_folded.Contains(id);

                __builder2.OpenElement(170, "div");
                __builder2.AddAttribute(171, "class", "fd-tree-br");
                // Marks groups whose questions are asked whatever the answer.
                __builder2.AddAttribute(172, "data-always", g.Always ? "1" : null);
                // Group keys and field keys are siblings here. The "g:" prefix keeps a group id
                // equal to a field key from colliding.
                __builder2.SetKey("g:" + id);
                __builder2.OpenElement(173, "button");
                __builder2.AddAttribute(174, "type", "button");
                __builder2.AddAttribute(175, "class", "fd-tree-brh");
                __builder2.AddAttribute(176, "aria-expanded", open ? "true" : "false");
                __builder2.AddAttribute(177, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                {
                    // A toggle: Remove returns false when the group was open, and then Add folds
                    // it.
                    if (!_folded.Remove(id)) _folded.Add(id);
                }));
                __builder2.OpenElement(178, "span");
                __builder2.AddAttribute(179, "class", "fd-tree-chev");
                __builder2.AddAttribute(180, "data-open", open ? "1" : "0");
                __builder2.OpenComponent<DsStrokeIcon>(181);
                __builder2.AddComponentParameter(182, "Kind", "chev-down");
                __builder2.AddComponentParameter(183, "Size", "14px");
                __builder2.CloseComponent();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(184, "\r\n                    ");
                __builder2.OpenElement(185, "span");
                // Conditional groups read "If" plus their heading, while Always groups show the
                // heading alone.
                __builder2.AddContent(186, g.Always ? g.Heading : "If " + g.Heading);
                __builder2.CloseElement();
                __builder2.AddMarkupContent(187, "\r\n                    ");
                __builder2.OpenElement(188, "span");
                __builder2.AddAttribute(189, "class", "fd-k");
                __builder2.AddMarkupContent(190, "· ");
                // CountIn counts each item plus everything in its groups, recursively. For
                // example, a group of 2 items, one of which has a sub-group of 3, counts 5.
                __builder2.AddContent(191, Plural(CountIn(g), "question"));
                __builder2.CloseElement();
                __builder2.CloseElement();

                // A folded group's children are not rendered at all, not merely hidden.
                if (open)
                {
                    __builder2.OpenElement(192, "div");
                    __builder2.AddAttribute(193, "class", "fd-tree-brb");
                    if (g.Always)
                        __builder2.AddMarkupContent(194, "<span class=\"fd-tree-note\">Every answer is ticked for these, so they are always asked once it is answered. Their Shown when could come off.</span>");

                    foreach (var child in g.Items)
                        __builder2.AddContent(195, Node(child, si, count, true, skipped, checkOf));
                    __builder2.CloseElement();
                }

                __builder2.CloseElement();
            }
        };

    /// <summary>The line under a section's title: its period, who fills it and
    /// whether only chosen positions read it.</summary>
    string SectionMeta(FormSectionDef s)
    {
        // A held form shows only its Sub line, or nothing.
        if (Ed.IsHeld) return s.Sub ?? "";

        // The week label is prefixed only when the form has weeks.
        var per = Ed.HasWeeks ? Ed.WeekLabel(s.Week) + " · " : "";
        // A declared step names where the section is filled. Without one, the text depends on
        // whether the form has weeks.
        var declared = s.Step is { } t
            ? "Filled at " + FormDesignWords.StepName(Ed.Body, t)
            : Ed.HasWeeks ? "Answered when it is started" : "Filled by the author";
        // Appended only when the restriction lists at least one position.
        return per + declared + (s.RestrictedToPositionIds is { Count: > 0 } ? " · read by chosen positions" : "");
    }

    /// <summary>A section can be dropped onto. A held form's fields move only
    /// within their own section.</summary>
    bool CanDrop(int si) => _drag is { } d && (!Ed.IsHeld || d.Sec == si);

    /// <summary>Dropping in place, or just after what is dragged, changes
    /// nothing, so neither is shown.</summary>
    bool Same(int si, int at) => _drag is { Sec: var s, Index: var i } && s == si && (i == at || i + 1 == at);

    /// <summary>
    /// Performs the move if a drag is active and this section accepts it.
    /// </summary>
    void Drop(int si, int at)
    {
        // This is checked again here because a drop event can reach a target that CanDrop rejects,
        // such as another section of a held form.
        if (_drag is { } d && CanDrop(si))
            Change(() => Ed.MoveFieldTo(d.Sec, d.Index, si, at));
        // Runs whether or not the move happened, so a rejected drop still clears the highlight.
        EndDrag();
    }

    /// <summary>
    /// Also wired to dragend, so a drag released outside any target clears its state too.
    /// </summary>
    void EndDrag()
    {
        _drag = null;
        _over = null;
    }

    /// <summary>
    /// Wraps the editor moves made in this tab.
    /// </summary>
    void Change(Action edit)
    {
        // The edit runs first so that Ctx.Changed sees the new state.
        edit();
        Ctx.Changed();
    }
}
