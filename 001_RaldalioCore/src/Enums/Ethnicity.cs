namespace Raldalio.Core.Enums;

/// <summary>
/// Level 1 ethnic group for a person. A person may have several; the first one is
/// displayed, and statistical reporting weights a multi-response person by their
/// number of answers.
/// </summary>
public enum Ethnicity
{
    /// <summary>
    /// 0 is the default for an unset value.
    /// </summary>
    Unspecified = 0,
    Maori = 1,
    NZEuropean = 2,
    Pacific = 3,
    Asian = 4,
    Other = 5,
}
