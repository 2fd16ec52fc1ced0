using Raldalio.Application.DTOs.Training;
using Raldalio.Core.Training;

namespace EvtaRel.UI.Training;

/// <summary>Read from a certificate. This file decides which of what was read is carried forward.</summary>
public sealed class NewCourseDraft
{
    /// <summary>The editable fields; the Read* values keep what was read, so the tags can tell whether a field was left as it was.</summary>
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Provider is compared to ReadProvider by the tag, so an empty value never earns the "read"
    /// tag even though both start empty.
    /// </summary>
    public string Provider { get; set; } = string.Empty;
    /// <summary>
    /// Null means no type has been chosen yet, and Missing then asks for the type before anything
    /// else.
    /// </summary>
    public TrainingType? Type { get; set; }
    /// <summary>
    /// Only kept for the None type; ToRequest drops it for every other type.
    /// </summary>
    public int? Level { get; set; }
    /// <summary>
    /// Sent only for the V40P41 type; every other type saves with no validity months.
    /// </summary>
    public int ValidMonths { get; set; } = 24;

    /// <summary>
    /// The Read values are set once at creation and never change, so a tag disappears as soon as
    /// its field is edited away from what was read.
    /// </summary>
    public string ReadName { get; init; } = string.Empty;
    public string? ReadProvider { get; init; } = string.Empty;
    public TrainingType? ReadType { get; init; }
    public int? ReadLevel { get; init; }
    /// <summary>A short code that stood where a name was to be.</summary>
    public string? Code { get; init; }

    /// <summary>The first field still missing before the course can be saved, or null when none is.</summary>
    public string Missing => Name.Trim().Length == 0
        ? "name"
        : Type is null
            ? "type"
            : Type == TrainingType.None && !TrainingRules.IsLevel(Level)
                ? "level"
                : null!;

    /// <summary>Whether the name the reader proposed stays as it was read.</summary>
    public string? NameTag => Code is null && Name.Length > 0 && Name == ReadName ? "Read from the certificate" : null;

    /// <summary>Whether the institution the reader proposed stays as it was read.</summary>
    public string? ProviderTag => Provider.Length > 0 && Provider == ReadProvider ? "Read from the certificate" : null;

    /// <summary>Whether the type the reader proposed stays as it was read.</summary>
    public string? TypeTag => Type is { } type && type == ReadType ? "Suggested from the certificate" : null;

    /// <summary>Whether the level the reader proposed stays as it was read.</summary>
    public string? LevelTag => Level is { } level && level == ReadLevel ? "Read from the certificate" : null;

    /// <summary>What the reader actually saw where a name was to be, for when nothing else is.</summary>
    public string? NamePlaceholder => Code is not null ? $"Only a code was read: {Code}" : null;

    /// <summary>Fills a draft from what was read off a certificate; a title that is only a code goes to Code, not to Name.</summary>
    public static NewCourseDraft From(TrainingCertificateReadDto? read)
    {
        // A title flagged as a code or shaped like one goes to Code and leaves Name empty, so a
        // code is never proposed as the course name.
        var code = read?.TitleIsCode == true || TrainingRules.IsCode(read?.TitleAsPrinted) ? read?.TitleAsPrinted?.Trim() : null;
        var name = code is null ? read?.TitleAsPrinted?.Trim() ?? string.Empty : string.Empty;

        // The issuer is used only when no provider was read; both missing give an empty provider.
        var provider = (read?.Provider ?? read?.Issuer)?.Trim() ?? string.Empty;
        var type = read?.SuggestedType;
        // A level is carried only for the None type and only when TrainingRules accepts it,
        // mirroring the check in Missing.
        var level = type == TrainingType.None && TrainingRules.IsLevel(read?.Level) ? read!.Level : null;
        return new NewCourseDraft { Name = name, ReadName = name, Provider = provider, ReadProvider = provider, Type = type, ReadType = type, Level = level, ReadLevel = level, Code = code };
    }

    /// <summary>
    /// Names are trimmed here and Level and ValidMonths are nulled for types that do not use them,
    /// whatever the fields still hold.
    /// </summary>
    public SaveTrainingCourseRequest ToRequest() => new()
    {
        Name = Name.Trim(),
        Provider = Provider.Trim(),
        Type = Type,
        Level = Type == TrainingType.None ? Level : null,
        ValidMonths = Type == TrainingType.V40P41 ? ValidMonths : null,
    };
}
