/*
 * Describes one selectable print field: its key, label and default selection.
 */
namespace Raldalio.Core.Agreements;

public sealed record AgreementPrintField(string Key, string Label, bool Default = true);
