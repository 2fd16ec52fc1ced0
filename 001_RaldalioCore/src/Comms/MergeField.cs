/*
 * An immutable record that pairs a merge field's key with a label and a group.
 */
namespace Raldalio.Core.Comms;

public sealed record MergeField
(
	string Key,
	string Label,
	string Group
);
