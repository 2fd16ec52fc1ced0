using Raldalio.Core.Forms;

namespace EvtaRel.UI.Forms.Phone;

/// <summary>
/// One slice of a form page, for the phone: a desktop <c>FormSectionDef</c>,
/// the mode it is shown in, and its fields.
/// </summary>
public sealed record PfPart(FormSectionDef Section, PfMode Mode,
    IReadOnlyList<FormFieldDef> Fields);
