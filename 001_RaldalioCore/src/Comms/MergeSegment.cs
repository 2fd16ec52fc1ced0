/*
 * One run of a letter; text runs are split at newlines, while any other run, such as an image,
 * stays whole within its line.
 */
namespace Raldalio.Core.Comms;

public sealed record MergeSegment
(
	MergeSegmentKind Kind ,
	string           Text ,
	string?          Label = null,
	int?             ImageId = null
);
