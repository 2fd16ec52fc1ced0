/*
 * Holds a ChainState with two strings, Word and Short, as one value-compared record.
 */
namespace Raldalio.Core.Plan;

public sealed record ChainCell(ChainState State, string Word, string Short);
