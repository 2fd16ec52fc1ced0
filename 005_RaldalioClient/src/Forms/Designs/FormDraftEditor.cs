using Raldalio.Application.DTOs.Forms;
using Raldalio.Core.Forms;

namespace Raldalio.Client.Forms.Designs;

/// <summary>
/// The draft being edited. Mutates an immutable body on each change and keeps it.
/// </summary>
public sealed class FormDraftEditor
{
    private HashSet<string> _answered = [];
    private HashSet<string> _usedOutcomes = [];

    /// <summary>The design loaded.</summary>
    public FormDesignDto Design { get; private set; } = new();

    /// <summary>What the designer is drawing.</summary>
    public FormDefinitionBody Body { get; private set; } = new();

    /// <summary>What the type is called.</summary>
    public string Name { get; private set; } = "";

    /// <summary>Opens a design ready to edit.</summary>
    public FormDraftEditor(FormDesignDto design) => Load(design);

    /// <summary>Opens a design with the type as the list of types last saw it.</summary>
    public FormDraftEditor(FormDesignDto design, FormTypeSummaryDto type) : this(design with { Type = type }) { }

    /// <summary>Changes that have not been saved.</summary>
    public bool IsDirty { get; private set; }

    /// <summary>The key of the type.</summary>
    public string Key => Design.Type.Key;

    /// <summary>Whether the type is built into the product.</summary>
    public bool IsSystemForm => Design.Type.IsSystem;

    /// <summary>What is answered now.</summary>
    public FormDefinitionBody? Published => Design.Published;

    /// <summary>The version in use.</summary>
    public int? PublishedVersion => Design.Type.PublishedVersion;

    /// <summary>Whether there is a draft.</summary>
    public bool HasDraft => Design.Draft is not null;

    /// <summary>Whether there is a draft or an unsaved change.</summary>
    public bool HasChanges => HasDraft || IsDirty;

    /// <summary>The version the next publish will take.</summary>
    public int NextVersion => Design.Type.DraftVersion ?? (PublishedVersion ?? 0) + 1;

    /// <summary>Whether the draft can be thrown away.</summary>
    public bool CanDiscardDraft => HasDraft && Published is not null;

    /// <summary>Whether the body is held.</summary>
    public bool IsHeld => Body.IsHeld;

    /// <summary>Why it is held.</summary>
    public string? Hold => Design.Type.Hold;

    /// <summary>Whether fields of this type can fill staff record columns.</summary>
    public bool ShowsMaps => StaffRecordFields.Chooses(Key);

    /// <summary>The record columns a field can fill: those it fits.</summary>
    public List<StaffRecordField> MapChoices(FormFieldDef field) =>
        ShowsMaps && !field.IsSystem
            ? StaffRecordFields.Choices(Body, field)
            : [];

    /// <summary>What to save.</summary>
    public SaveFormDraftRequest Request => new(Body, IsSystemForm ? null : Name.Trim());

    /// <summary>Opens a design ready to edit.</summary>
    public void Load(FormDesignDto design)
    {
        Design = design;
        // An unsaved draft is preferred to the published body; a design with neither starts empty.
        Body = design.Draft ?? design.Published ?? new FormDefinitionBody();
        Name = design.Type.Name;
        _answered = [.. design.AnsweredFields];
        _usedOutcomes = [.. design.UsedOutcomes];
        // Loading replaces everything with the server's state, so changes before it count as saved
        // or discarded.
        IsDirty = false;
    }

    /// <summary>Whether a field already holds answers.</summary>
    public bool HasAnswers(string fieldKey) => _answered.Contains(fieldKey);

    /// <summary>Renames the type.</summary>
    public void Rename(string name)
    {
        // A built-in form's name is owned by the product, and renaming to the same name leaves the
        // draft clean.
        if (IsSystemForm || name == Name) return;
        Name = name;
        IsDirty = true;
    }

    /// <summary>
    /// Every edit passes through here, which is what marks the draft as changed.
    /// </summary>
    private void Set(FormDefinitionBody body)
    {
        Body = body;
        IsDirty = true;
    }

    /// <summary>What a field needs to be shown.</summary>
    public FormFieldBadges.Context BadgeContext(FormFieldDef f) =>
        new(Body, Published, NextVersion, HasAnswers(f.Key), ShowsMaps);

    // ── Fields ──────────────────────────────────────────────────────

    /// <summary>A system field, or one that holds answers, cannot be deleted.</summary>
    public bool CanDelete(FormFieldDef f) => !f.IsSystem && !HasAnswers(f.Key);

    /// <summary>Whether a field can be taken off. A system field cannot, and only an answered one needs it.</summary>
    public bool CanTakeOff(FormFieldDef f) => !f.IsSystem && HasAnswers(f.Key) && !f.Off;

    /// <summary>Whether a field's kind can change. A system field keeps its kind, and an answered field cannot change.</summary>
    public bool KindLocked(FormFieldDef f) => f.IsSystem || HasAnswers(f.Key);

    /// <summary>Moves a field up or down within its section.</summary>
    public void MoveField(int si, int fi, int by)
    {
        var fields = Body.Sections[si].Fields;
        // A move past either end is ignored, not clamped.
        if (fi + by < 0 || fi + by >= fields.Count) return;
        SetFields(si, Lists.Move(fields, fi, by));
    }

    /// <summary>Drops a field where it was dropped.</summary>
    public void MoveFieldTo(int si, int fi, int toSi, int toFi)
    {
        // Indexes out of range, as from a stale drag, make the drop do nothing.
        if (si < 0 || si >= Body.Sections.Count
            || toSi < 0 || toSi >= Body.Sections.Count) return;
        // A held body keeps every field in its own section; only reordering within a section goes
        // through.
        if (IsHeld && toSi != si) return;
        var fields = Body.Sections[si].Fields;
        if (fi < 0 || fi >= fields.Count) return;
        var field = fields[fi];

        if (toSi == si)
        {
            // Dropping at a later index in the same section counts the slot before removal, so the
            // index shifts down by one once the field is taken out. Example: moving index 1 to
            // drop slot 4 in a list of five lands it at index 3.
            var moved = toFi > fi ? toFi - 1 : toFi;
            if (moved == fi) return;
            SetFields(si, Lists.Insert(Lists.Remove(fields, fi), moved, field));
            return;
        }

        // The field leaves its section before it joins the target, and the second replace reads
        // from the already-updated list, so both changes survive.
        var sections = Lists.Replace(Body.Sections, si,
            Body.Sections[si] with { Fields = Lists.Remove(fields, fi) });
        sections = Lists.Replace(sections, toSi,
            sections[toSi] with { Fields = Lists.Insert(sections[toSi].Fields, toFi, field) });
        Set(Body with { Sections = sections });
    }

    /// <summary>Sets whether a field spans one cell or two.</summary>
    public void SetHalf(int si, int fi, bool half)
    {
        var f = Body.Sections[si].Fields[fi];
        // Only kinds that can sit in half a row take the setting; a repeat of the current setting
        // changes nothing.
        if (f.Half == half || !FormFieldTraits.Halfable(f.Kind)) return;
        SetFields(si, Lists.Replace(Body.Sections[si].Fields, fi, f with { Half = half }));
    }

    /// <summary>Deletes a field and its references. Holds no answers.</summary>
    public void Delete(int si, int fi)
    {
        var field = Body.Sections[si].Fields[fi];
        if (!CanDelete(field)) return;
        var key = field.Key;

        // The field is removed first, so the reference sweep below never visits the deleted field
        // itself.
        var body = Body with
        {
            Sections = Lists.Replace(Body.Sections, si,
                Body.Sections[si] with { Fields = Lists.Remove(Body.Sections[si].Fields, fi) }),
        };
        // Only conditions that point straight at the deleted key are cleared; a condition on
        // another field is left untouched, and link maps lose only the entries fed from this key.
        Set(body with
        {
            Sections = body.Sections.Select(s => s with
            {
                Fields = s.Fields.Select(f => f with
                {
                    When = f.When is { Field: var w } && w == key ? null : f.When,
                    LabelWhen = f.LabelWhen is { Field: var lw } && lw == key ? null : f.LabelWhen,
                }).ToList(),
            }).ToList(),
            Outcomes = body.Outcomes.Select(o => o with
            {
                When = o.When is { Field: var w } && w == key ? null : o.When,
            }).ToList(),
            Suggestions = body.Suggestions.Select(x => x with
            {
                When = x.When is { Field: var w } && w == key ? null : x.When,
            }).ToList(),
            Links = body.Links.Select(l => l with
            {
                When = l.When is { Field: var w } && w == key ? null : l.When,
                Map = l.Map.Where(m => m.From != key).ToList(),
            }).ToList(),
        });
    }

    /// <summary>What else a deletion of the field would change.</summary>
    public IReadOnlyList<string> DependsOn(string key, Func<string, string?> typeName)
    {
        var warnings = new List<string>();

        foreach (var f in Body.AllFields().Where(f => f.Key != key))
        {
            if (f.When?.Field == key)
                warnings.Add(FormDesignWords.RowLabel(f)
                    + " is shown only when this is answered. It will always be shown.");
            if (f.LabelWhen?.Field == key)
                warnings.Add(FormDesignWords.RowLabel(f)
                    + " changes its label on this answer. It will keep its own label.");
        }
        foreach (var o in Body.Outcomes.Where(o => o.When?.Field == key))
            warnings.Add("The outcome " + o.Label
                + " is reached only on an answer to this. It will be reached whatever is answered.");
        foreach (var x in Body.Suggestions.Where(x => x.When?.Field == key))
            warnings.Add("The suggested action " + x.What
                + " is suggested only on an answer to this. It will be suggested on every form.");
        foreach (var l in Body.Links)
        {
            var name = typeName(l.ToType) ?? "A linked form";
            if (l.When?.Field == key)
                warnings.Add(name + " is linked only on an answer to this. It will be linked on every form.");
            if (l.Map.Any(m => m.From == key))
                warnings.Add(name + " is filled in from this answer. That part will start empty.");
        }

        return warnings;
    }

    /// <summary>Takes a field off, or puts it back.</summary>
    public void SetOff(int si, int fi, bool off)
    {
        var f = Body.Sections[si].Fields[fi];
        // System fields are never taken off or put back here.
        if (f.IsSystem || f.Off == off) return;
        SetFields(si, Lists.Replace(Body.Sections[si].Fields, fi, f with { Off = off }));
    }

    /// <summary>Adds a copy of a field, under the next free key.</summary>
    public void Duplicate(int si, int fi)
    {
        var field = Body.Sections[si].Fields[fi];
        var label = FormDesignWords.RowLabel(field) + " (copy)";
        // A copy starts as a plain field: not system, not detail, not mapped, not off, not stored
        // and with no skips, so it cannot claim what only the original should own.
        var copy = field with
        {
            Key = FormDesignKeys.Unique(label, AllKeys(), "field"),
            Label = field.Label.Length > 0 ? label : field.Label,
            IsSystem = false,
            Detail = false,
            Maps = null,
            Off = false,
            StoreId = null,
            Skips = null,
            // Only one field fills a region, so a copy of the fill starts as a full length.
            Size = field.Size == FormTextSize.Fill ? FormTextSize.Full : field.Size,
        };
        SetFields(si, Lists.Insert(Body.Sections[si].Fields, fi + 1, copy));
    }

    /// <summary>Adds a field, or saves one over its place.</summary>
    /// <param name="after">
    /// The key of a field the new one is put after, where there is one. Ignored while editing.
    /// </param>
    public void SaveField(int si, int? fi, FormFieldDef field, string? after = null)
    {
        // A new field always gets a fresh key from its label and no store id, whatever the caller
        // passed.
        if (fi is null)
        {
            field = field with
            {
                Key = FormDesignKeys.Unique(FormDesignWords.RowLabel(field), AllKeys(), "field"),
                StoreId = null,
            };
        }
        else if (Body.Sections[si].Fields[fi.Value] is { IsSystem: true } existing)
        {
            // A system field keeps its key, its kind and its mapping, and is never taken off.
            field = field with
            {
                Key = existing.Key,
                Kind = existing.Kind,
                IsSystem = true,
                Off = false,
                Maps = existing.Maps,
            };
        }
        // A mapping is dropped where the record column does not take the field's kind.
        if (!field.IsSystem &&
            (field.Maps is null
             || StaffRecordFields.Of(field.Maps) is not { } map
             || !map.Kinds.Contains(field.Kind)))
            field = field with { Maps = null };

        var fields = Body.Sections[si].Fields;
        // A new field goes right after the field named by after when it is found in this section,
        // and at the end otherwise, including when that key sits in another section.
        var replaced = fi is not null
            ? Lists.Replace(fields, fi.Value, field)
            : after is not null
                && fields.FindIndex(f => f.Key == after) is var a && a >= 0
            ? Lists.Insert(fields, a + 1, field)
            : [.. fields, field];
        var body = Body with
        {
            Sections = Lists.Replace(Body.Sections, si, Body.Sections[si] with { Fields = replaced }),
        };

        // A fill takes the region. Off the answer form the region is drawn full length
        // anyway, so the off one keeps the size it had.
        if (field.Size == FormTextSize.Fill && !field.Off) body = OnlyOneFill(body, field.Key);

        Set(body);
    }

    /// <summary>The field that already fills the region, if another does.</summary>
    public FormFieldDef? OtherFill(string key) => Body.AllFields().FirstOrDefault(f =>
        f.Key != key && f.Kind == FormFieldKind.Text && f.Size == FormTextSize.Fill && !f.Off);

    /// <summary>There is only one region, so only one field takes it.</summary>
    private static FormDefinitionBody OnlyOneFill(FormDefinitionBody body, string key) => body with
    {
        Sections = body.Sections.Select(s => s with
        {
            Fields = s.Fields.Select(f => f.Key == key || f.Size != FormTextSize.Fill
                ? f
                : f with { Size = FormTextSize.Full }).ToList(),
        }).ToList(),
    };

    /// <summary>The detail fields that are not off, other than the one given.</summary>
    public List<FormFieldDef> OtherDetailFields(string key) =>
        Body.AllFields().Where(f => f.Detail && !f.Off && f.Key != key).ToList();

    /// <summary>The fields before a point, in form order, that a rule could be based on.</summary>
    /// <param name="key">The field whose condition is being edited, if any.</param>
    /// <param name="after">The field a new condition is wanted after.</param>
    public List<FormFieldDef> EarlierRuleFields(string? key, string? after = null)
    {
        var all = Body.AllFields().ToList();
        // When editing, rules can use only fields before this one; when adding after a field,
        // fields up to and including it; otherwise every field. A key not found falls back to
        // every field.
        var at = key is not null
            ? all.FindIndex(f => f.Key == key)
            : after is not null && all.FindIndex(f => f.Key == after) is var a && a >= 0
            ? a + 1
            : all.Count;
        if (at < 0) at = all.Count;

        return all.Take(at).Where(FormFieldTraits.CanDriveRule).ToList();
    }

    /// <summary>The fields a rule could be based on: every answered field, wherever it sits.</summary>
    public List<FormFieldDef> RuleFields() =>
        Body.AllFields().Where(FormFieldTraits.CanDriveRule).ToList();

    private IEnumerable<string> AllKeys() => Body.AllFields().Select(f => f.Key);

    private void SetFields(int si, List<FormFieldDef> fields) =>
        Set(Body with { Sections = Lists.Replace(Body.Sections, si, Body.Sections[si] with { Fields = fields }) });

    // ── Sections ────────────────────────────────────────────────────

    /// <summary>Moves a section up or down. Its fields move with it.</summary>
    public void MoveSection(int si, int by)
    {
        if (si + by < 0 || si + by >= Body.Sections.Count) return;
        Set(Body with { Sections = Lists.Move(Body.Sections, si, by) });
    }

    /// <summary>Adds a section, or saves one over its place. The fields it holds stay as they are.</summary>
    public void SaveSection(int? si, FormSectionDef section)
    {
        // Saving over a section keeps its current fields and key handling to the caller; a new
        // section starts empty with a fresh key and no store id.
        if (si is not null)
            Set(Body with
            {
                Sections = Lists.Replace(Body.Sections, si.Value,
                    section with { Fields = Body.Sections[si.Value].Fields }),
            });
        else
            Set(Body with
            {
                Sections = [.. Body.Sections,
                    section with
                    {
                        Key = FormDesignKeys.Unique(section.Title,
                            Body.Sections.Select(s => s.Key), "section"),
                        Fields = [],
                        StoreId = null,
                    }],
            });
    }

    /// <summary>Why a section must stay, or <c>null</c> when it can go.</summary>
    public string? WhySectionStays(int si)
    {
        var s = Body.Sections[si];
        if (s.Fields.Any(f => HasAnswers(f.Key)))
            return "Its fields hold answers, so it cannot be deleted. Take its fields off new forms instead.";
        if (s.Fields.Any(f => f.IsSystem))
            return "It holds system fields, so it cannot be deleted.";
        return null;
    }

    /// <summary>Deletes a section that holds nothing answered.</summary>
    public void DeleteSection(int si)
    {
        // Sections with answered or system fields are never removed, even when called directly.
        if (WhySectionStays(si) is not null) return;
        var key = Body.Sections[si].Key;

        var gone = Body.Sections[si].Fields.Select(f => f.Key).ToHashSet();

        var body = Body with { Sections = Lists.Remove(Body.Sections, si) };
        // Skips that named the deleted section are pruned, and a skip left with no sections
        // becomes null rather than an empty list. Conditions and link maps on its fields are
        // cleared as a single field delete clears them.
        Set(body with
        {
            Sections = body.Sections.Select(s => s with
            {
                Fields = s.Fields.Select(f => f with
                {
                    When = f.When is { Field: var w } && gone.Contains(w) ? null : f.When,
                    LabelWhen = f.LabelWhen is { Field: var lw } && gone.Contains(lw) ? null : f.LabelWhen,
                }).Select(f => f.Skips is not null && f.Skips.Sections.Contains(key)
                    ? f with
                    {
                        Skips = f.Skips.Sections.Count == 1
                            ? null
                            : f.Skips with { Sections = f.Skips.Sections.Where(k => k != key).ToList() },
                    }
                    : f).ToList(),
            }).ToList(),
            Outcomes = body.Outcomes.Select(o => o with
            {
                When = o.When is { Field: var w } && gone.Contains(w) ? null : o.When,
            }).ToList(),
            Suggestions = body.Suggestions.Select(x => x with
            {
                When = x.When is { Field: var w } && gone.Contains(w) ? null : x.When,
            }).ToList(),
            Links = body.Links.Select(l => l with
            {
                When = l.When is { Field: var w } && gone.Contains(w) ? null : l.When,
                Map = l.Map.Where(m => !gone.Contains(m.From)).ToList(),
            }).ToList(),
        });
    }

    // ── Steps, when a form is filled in part by part ────────────────

    /// <summary>Whether any level gives the step-part of its timing to someone.</summary>
    public bool WhoByLevel(FormStepDef st) =>
        Body.Levels is { } lv && lv.Timings.Values.Any(t => t.Actors.ContainsKey(st.Key));

    /// <summary>Whether any level gives the step a due time.</summary>
    public bool TargetByLevel(FormStepDef st) =>
        Body.Levels is { } lv && lv.Timings.Values.Any(t => t.DueHours.ContainsKey(st.Key));

    /// <summary>The levels that pass this step by, leaving nothing to do at it.</summary>
    public List<string> SkippedAt(FormStepDef st)
    {
        if (Body.Levels is not { } lv) return [];
        return LevelField()?.ScaleLevels
            .Where(l => lv.Timings.TryGetValue(l.Key, out var t) && t.Skips.Contains(st.Key))
            .Select(l => l.Name)
            .ToList()
            ?? [];
    }

    /// <summary>The levels that have nothing to do at this step but to close the form.</summary>
    public List<string> ClosesAt(FormStepDef st)
    {
        // A step not found in the list has nothing after it, so no level can close there.
        var later = Body.Steps.FindIndex(s => s.Key == st.Key) is var at && at < 0
            ? []
            : Body.Steps.Skip(at + 1).ToList();
        // The last step has no later steps to skip, so closing at it is never reported; a form
        // without levels reports nothing either.
        if (later.Count == 0 || Body.Levels is not { } lv) return [];

        return LevelField()?.ScaleLevels
            .Where(l => lv.Timings.TryGetValue(l.Key, out var t)
                && !t.Skips.Contains(st.Key)
                && later.All(s => t.Skips.Contains(s.Key)))
            .Select(l => l.Name)
            .ToList()
            ?? [];
    }

    /// <summary>Lead text for quoting levels by name.</summary>
    public string WhenLevels(IReadOnlyList<string> names) =>
        "When " + (LevelField()?.Label ?? "the level") + " is "
        + (names.Count <= 1 ? string.Concat(names) : string.Join(", ", names.Take(names.Count - 1)) + " or " + names[^1]);

    /// <summary>The step before this one, where this step can send the form back and suggest an outcome.</summary>
    public FormStepDef? ActionsGoTo(FormStepDef st) =>
        st.Decisions.Contains(FormDecision.SendBackAndSuggestOutcome)
        && Body.Steps.FindIndex(s => s.Key == st.Key) is var at && at > 0
            ? Body.Steps[at - 1]
            : null;

    /// <summary>
    /// Adds a step, or saves one over its place, together with the sections filled in at it.
    /// </summary>
    public void SaveStep(int? i, FormStepDef step, IReadOnlyCollection<string> fills)
    {
        List<FormStepDef> steps;
        if (i is { } at)
        {
            // A built-in step is never overwritten; the save is ignored rather than reported.
            if (Body.Steps[at].System) return;
            // The stored key is kept, so sections, levels and required fields that name this step
            // still point at it.
            steps = Lists.Replace(Body.Steps, at, step with { Key = Body.Steps[at].Key, System = false });
        }
        else
        {
            step = step with
            {
                Key = FormDesignKeys.Unique(step.Name, Body.Steps.Select(s => s.Key), "step"),
                System = false,
            };

            // A new step goes before the first built-in step.
            var close = Body.Steps.FindIndex(s => s.System);
            steps = Lists.Insert(Body.Steps, close < 0 ? Body.Steps.Count : close, step);
        }

        var key = step.Key;
        // Sections chosen in the fills take this step; a section that pointed at this step but was
        // left out loses it, and sections tied to other steps are left alone.
        var sections = Body.Sections
            .Select(s => fills.Contains(s.Key)
                ? s with { Step = key }
                : s.Step == key ? s with { Step = null } : s)
            .ToList();

        Set(Body with { Steps = steps, Sections = sections });
    }

    /// <summary>Why a step must stay, or <c>null</c>.</summary>
    public string? WhyStepStays(int i)
    {
        var s = Body.Steps[i];
        if (s.System) return "Built into the product.";
        if (Body.Sections.Any(se => se.Step == s.Key))
            return "Sections are filled at this step. Give them to another step first.";
        if (Body.AllFields().Any(f => f.Required == s.Key))
            return "Fields are required at this step. Change when they are required first.";
        if (Body.Outcomes.Any(o => o.Step == s.Key))
            return "An outcome is reached at this step. Change the outcome first.";
        return null;
    }

    /// <summary>Deletes a step that nothing uses, and takes it out of the levels.</summary>
    public void DeleteStep(int i)
    {
        if (WhyStepStays(i) is not null) return;
        var key = Body.Steps[i].Key;

        // A body without levels keeps a null Levels; otherwise the step is taken out of every
        // level's due times, actors and skips.
        var levels = Body.Levels is not { } lv ? null : lv with
        {
            Timings = lv.Timings.ToDictionary(
                t => t.Key,
                t => t.Value with
                {
                    DueHours = t.Value.DueHours.Where(d => d.Key != key).ToDictionary(d => d.Key, d => d.Value),
                    Actors = t.Value.Actors.Where(a => a.Key != key).ToDictionary(a => a.Key, a => a.Value),
                    Skips = t.Value.Skips.Where(s => s != key).ToList(),
                }),
        };

        Set(Body with { Steps = Lists.Remove(Body.Steps, i), Levels = levels });
    }

    // ── Outcomes ────────────────────────────────────────────────────

    /// <summary>Whether any form has closed on it.</summary>
    public bool IsUsed(FormOutcomeDef o) => _usedOutcomes.Contains(o.Key);

    /// <summary>Why an outcome must stay, or <c>null</c>.</summary>
    public string? WhyOutcomeStays(FormOutcomeDef o)
    {
        if (o.IsSystem) return "Built into the product.";
        if (IsUsed(o)) return "Forms have closed on it, so it cannot be removed and what it counts as cannot change.";
        return null;
    }

    /// <summary>Adds an outcome, or saves one over its place.</summary>
    public void SaveOutcome(int? i, FormOutcomeDef o)
    {
        if (i is { } at)
        {
            var existing = Body.Outcomes[at];
            if (existing.IsSystem) return;
            // Once forms have closed on an outcome, what it counts as is frozen: the incoming
            // result is ignored and the existing one kept, while the label and the rest may still
            // change.
            var result = IsUsed(existing) ? existing.Result : o.Result;
            Set(Body with { Outcomes = Lists.Replace(Body.Outcomes, at, o with { Key = existing.Key, Result = result, IsSystem = false }) });
        }
        else
        {
            o = o with { Key = FormDesignKeys.Unique(o.Label, Body.Outcomes.Select(x => x.Key), "outcome"), IsSystem = false };

            // A new outcome goes before the first built-in one.
            var before = Body.Outcomes.FindIndex(x => x.IsSystem);
            Set(Body with { Outcomes = Lists.Insert(Body.Outcomes, before < 0 ? Body.Outcomes.Count : before, o) });
        }
    }

    /// <summary>Deletes an outcome that no form has closed on.</summary>
    public void DeleteOutcome(int i)
    {
        // Built-in outcomes and ones forms have closed on are never deleted.
        if (WhyOutcomeStays(Body.Outcomes[i]) is not null) return;
        Set(Body with { Outcomes = Lists.Remove(Body.Outcomes, i) });
    }

    // ── Suggested actions ───────────────────────────────────────────

    /// <summary>Adds an action, or saves one over its place.</summary>
    public void SaveSuggestion(int? i, FormSuggestionDef s)
    {
        if (i is { } at)
            Set(Body with { Suggestions = Lists.Replace(Body.Suggestions, at, s with { Key = Body.Suggestions[at].Key }) });
        else
            Set(Body with
            {
                Suggestions = [.. Body.Suggestions,
                    s with { Key = FormDesignKeys.Unique(s.What, Body.Suggestions.Select(x => x.Key), "action") }],
            });
    }

    /// <summary>Deletes an action.</summary>
    public void DeleteSuggestion(int i) =>
        Set(Body with { Suggestions = Lists.Remove(Body.Suggestions, i) });

    // ── Linked forms ────────────────────────────────────────────────

    /// <summary>Adds a link, or saves one over its place.</summary>
    public void SaveLink(int? i, FormLinkDef link)
    {
        // Links take no key of their own, so a saved link replaces the old one as given.
        var added = i is { } at
            ? Lists.Replace(Body.Links, at, link)
            : [.. Body.Links, link];
        Set(Body with { Links = added });
    }

    /// <summary>Deletes a link.</summary>
    public void DeleteLink(int i) =>
        Set(Body with { Links = Lists.Remove(Body.Links, i) });

    // ── Levels ──────────────────────────────────────────────────────

    /// <summary>The chooser the levels are drawn from.</summary>
    public FormFieldDef? LevelField()
    {
        if (Body.Levels is not { } lv) return null;
        return Body.Field(lv.Field);
    }

    /// <summary>What a level emails staff about, moves on by, prints ticked and counts under.</summary>
    public FormLevelTiming Timing(string levelKey) =>
        Body.Levels?.Timings.TryGetValue(levelKey, out var t) is true
            ? t
            : new FormLevelTiming();

    /// <summary>Saves a level's timing.</summary>
    public void SetTiming(string levelKey, FormLevelTiming timing)
    {
        if (Body.Levels is not { } lv) return;
        // A copy is made so the previous body's timings are not changed under it.
        var timings = new Dictionary<string, FormLevelTiming>(lv.Timings) { [levelKey] = timing };
        Set(Body with { Levels = lv with { Timings = timings } });
    }

    /// <summary>Changes the chooser the levels are drawn from.</summary>
    public void SetScale(Func<FormFieldDef, FormFieldDef> change)
    {
        // Without levels or with a chooser key not found, nothing changes.
        if (LevelField() is not { } scale) return;
        var next = change(scale);
        Set(Body with
        {
            Sections = Body.Sections.Select(s => s with
            {
                Fields = s.Fields.Select(f => f.Key == scale.Key ? next : f).ToList(),
            }).ToList(),
        });
    }

    /// <summary>
    /// Whether forms may already have been answered with a level: the chooser holds answers
    /// and the published version has the level.
    /// </summary>
    public bool LevelIsFiled(string levelKey) =>
        LevelField() is { } level
        && HasAnswers(level.Key)
        && Published?.Field(level.Key) is { } scale
        && scale.ScaleLevels.Any(l => l.Key == levelKey);

    /// <summary>Adds a level, under the next free key.</summary>
    public void AddLevel(string name)
    {
        if (LevelField() is not { } level) return;
        var key = FormDesignKeys.Unique(name, level.ScaleLevels.Select(l => l.Key), "level");
        SetScale(f => f with { ScaleLevels = [.. f.ScaleLevels, new FormLevelDef { Key = key, Name = name }] });
    }

    /// <summary>
    /// Takes a level off the scale, with its minimums and its timing, unless forms may
    /// have been answered with it.
    /// </summary>
    public void RemoveLevel(string levelKey)
    {
        // The check must run before the scale changes, since LevelIsFiled reads the current
        // chooser and published version.
        if (LevelIsFiled(levelKey) || Body.Levels is not { } lv) return;

        // Minimums for the removed level go with it; a chooser without minimums stays without
        // them.
        SetScale(f => f with
        {
            ScaleLevels = [.. f.ScaleLevels.Where(l => l.Key != levelKey)],
            Minimums = f.Minimums is { } m
                ? m with { Pairs = [.. m.Pairs.Where(p => p.Level != levelKey)] }
                : null,
        });
        // Body is read again after SetScale, so the timings are removed from the body that already
        // lacks the level.
        Set(Body with { Levels = lv with { Timings = lv.Timings.Where(t => t.Key != levelKey).ToDictionary(t => t.Key, t => t.Value) } });
    }

    // ── Settings · Sending · Survey ─────────────────────────────────

    /// <summary>Saves the settings, adding the sending or survey part the start needs.</summary>
    public void SetSettings(FormSettingsDef settings)
    {
        // A built-in form's key and how it begins are owned by the product.
        if (IsSystemForm)
            settings = settings with
            {
                Start = Body.Settings.Start,
                Prefix = Body.Settings.Prefix,
            };

        // Bulk starts need a sending part and after-completed starts a survey part; one already
        // there is kept, and parts for other starts are left as they were, not removed.
        var sending = settings.Start == FormStart.Bulk
            ? Body.Sending ?? new FormSendingDef()
            : Body.Sending;
        var survey = settings.Start == FormStart.AfterCompleted
            ? Body.Survey ?? new FormSurveyDef()
            : Body.Survey;

        Set(Body with { Settings = settings, Sending = sending, Survey = survey });
    }

    /// <summary>Saves the survey rules, cleaned first.</summary>
    public void SetSurvey(FormSurveyDef survey) =>
        Set(Body with { Survey = SurveyRules.Clean(survey) });

    /// <summary>Saves the sending settings.</summary>
    public void SetSending(FormSendingDef sending) => Set(Body with { Sending = sending });

    /// <summary>Saves the quiz rules.</summary>
    public void SetQuiz(FormQuizDef quiz) => Set(Body with { Quiz = quiz });

    /// <summary>Saves the message a form sends its person, at its place.</summary>
    public void SaveTemplate(int i, FormMessageTemplateDef t)
    {
        var existing = Body.Templates[i];
        // Key and approval flags stay as stored, so editing a message cannot approve it or let it
        // skip review.
        Set(Body with
        {
            Templates = Lists.Replace(Body.Templates, i, t with
            {
                Key = existing.Key, Approved = existing.Approved, SendWithoutReview = existing.SendWithoutReview,
            }),
        });
    }

    // ── Weeks ───────────────────────────────────────────────────────

    public bool HasWeeks => Body.Weeks is not null;
    /// <summary>
    /// With no weeks part this reads as empty, but the week-changing methods assume Body.Weeks is
    /// present.
    /// </summary>
    public IReadOnlyList<FormWeekDef> Weeks => Body.Weeks?.List ?? [];

    /// <summary>Which week a section belongs to, for the choice a form is filled in by.</summary>
    public string WeekLabel(string? key) =>
        key is null
            ? "Every week"
            : Weeks.ToList().FindIndex(w => w.Key == key) is var i and >= 0
                ? $"Week {i + 1} · {Weeks[i].Name}"
                : "A week no longer on the form";

    /// <summary>How many days apart the weeks are filled in.</summary>
    public void SetEveryDays(int days) =>
        SetWeeks(Body.Weeks! with { EveryDays = Math.Clamp(days, 1, 60) });

    public void AddWeek(string name)
    {
        var taken = Weeks.Select(w => w.Key).ToHashSet();
        // Keys follow the form w plus a number, starting at count plus one and stepping past any
        // taken; after w2 is removed from w1..w3, the next key tried is w3, taken, so w4.
        var n = Weeks.Count + 1;
        while (taken.Contains($"w{n}"))
            n++;

        SetWeeks(Body.Weeks! with
        {
            List = [.. Weeks, new FormWeekDef { Key = $"w{n}", Name = name.Trim() }],
        });
    }

    public void RenameWeek(int i, string name) =>
        SetWeeks(Body.Weeks! with { List = Lists.Replace(Weeks.ToList(), i, Weeks[i] with { Name = name }) });

    public void MoveWeek(int i, int by)
    {
        if (i + by < 0 || i + by >= Weeks.Count) return;
        SetWeeks(Body.Weeks! with { List = Lists.Move(Weeks.ToList(), i, by) });
    }

    /// <summary>Why a week must stay. Only a week with nothing in it can go.</summary>
    public string? WhyWeekStays(int i)
    {
        var filling = Body.Sections.Count(s => s.Week == Weeks[i].Key);
        if (filling > 0)
            return $"{filling} {(filling == 1 ? "section belongs" : "sections belong")} to it. Move or delete them first.";
        // A form filled by the week keeps at least one week, checked after the sections so that
        // reason comes first.
        if (Weeks.Count == 1)
            return "A form filled by the week needs at least one week.";
        return null;
    }

    public void RemoveWeek(int i)
    {
        // A week with sections, or the only week, is never removed.
        if (WhyWeekStays(i) is not null) return;
        SetWeeks(Body.Weeks! with { List = Lists.Remove(Weeks.ToList(), i) });
    }

    private void SetWeeks(FormWeeksDef weeks) => Set(Body with { Weeks = weeks });

    // ── People on the form ──────────────────────────────────────────

    public IReadOnlyList<FormNamedDef> Named => Body.Named;

    /// <summary>Adds a person to the form, under the next free key.</summary>
    public void AddNamed(string label)
    {
        var key = FormDesignKeys.Unique(label, Body.Named.Select(n => n.Key), "person");
        Set(Body with { Named = [.. Body.Named, new FormNamedDef { Key = key, Label = label.Trim() }] });
    }

    public void SaveNamed(int i, FormNamedDef named) =>
        Set(Body with { Named = Lists.Replace(Body.Named, i, named with { Key = Body.Named[i].Key }) });

    /// <summary>Why a person must stay: a step is done by them.</summary>
    public string? WhyNamedStays(int i)
    {
        var key = Body.Named[i].Key;
        // Only the first step done by this person is named in the reason.
        var step = Body.Steps.FirstOrDefault(s => s.Who.Kind == FormWhoKind.Named && s.Who.Role == key);
        return step is not null ? step.Name + " is done by them. Change who does it first." : null;
    }

    public void RemoveNamed(int i)
    {
        // A person who does a step is never removed.
        if (WhyNamedStays(i) is not null) return;
        Set(Body with { Named = Lists.Remove(Body.Named, i) });
    }

    /// <summary>
    /// Who a step can be done by, for a form about a person: the person the record is
    /// about, then whoever started it, then anyone named on the form. Other forms have
    /// nobody to choose, so the list is empty.
    /// </summary>
    public IReadOnlyList<(FormWho Who, string Label)> RecordPeople =>
        Body.Settings.Start is not (FormStart.AfterNew or FormStart.AfterChanged)
            ? []
            :
            [
                (new() { Kind = FormWhoKind.RecordPerson }, Body.Settings.Start == FormStart.AfterNew ? "The new starter" : "The staff member"),
                (new() { Kind = FormWhoKind.Author }, Body.Settings.Start == FormStart.AfterNew ? "Whoever started it" : "The author"),
                .. Body.Named.Select(n => (new FormWho { Kind = FormWhoKind.Named, Role = n.Key }, n.Label)),
            ];

    /// <summary>Whether the product supplies the definition, so a form starts from it again.</summary>
    public bool CanRestoreShipped =>
        IsSystemForm && Body.Settings.Start == FormStart.AfterNew;
}
