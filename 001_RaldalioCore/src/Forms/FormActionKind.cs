using System.Collections.Generic;

namespace Raldalio.Core.Forms;

/// <summary>A general tool's part: input key, label, which FormFieldKinds it fits,
/// whether it is a hard requirement (Required) or a "both sides present" pair.</summary>
public sealed record FormActionPart(string Key, string Label,
    IReadOnlyList<FormFieldKind> Fits, bool Required = true);

/// <summary>A general action the standalone Doplnění tool can do in any form: which
/// identified tokens it consumes (Parts), the readiness checklist shown after a
/// scan, the action group + a line we write to the template, and whether it counts
/// even with no known form (AnyForm).</summary>
public sealed record FormActionKind(string Key, string Group, string Title,
    string Line, IReadOnlyList<FormActionPart> Parts,
    IReadOnlyList<string> Checks, bool AnyForm = true);
