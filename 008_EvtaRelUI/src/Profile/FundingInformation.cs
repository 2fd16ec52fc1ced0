/*
 * Immutable record carrying funding display values: scope, status with tone, three arc sizes,
 * remaining and budget text, and read-only lists.
 */
using System.Collections.Generic;
using Raldalio.Client.Profile;

namespace EvtaRel.UI.Profile;

public sealed record FundingInformation(string Scope, string Status, string StatusTone,
    double SpentArc, double PendingArc, double ProjectedArc, string Remaining, string Budget,
    IReadOnlyList<FundingFact> Legend, IReadOnlyList<FundingBlock> Blocks,
    IReadOnlyList<PurposeShare> Purposes, string SpentByLine);
