/*
 * Immutable positional record holding one row's display text and deletion flag.
 */
namespace EvtaRel.UI.Profile;

public sealed record AdminPercentRow(
    int Id,
    string Percentage,
    string Range,
    string State,
    string Look,
    bool CanDelete,
    string From);
