/*
 * Keeps reports, reads them all back, and forgets one by its reference.
 */
using System.Collections.Generic;

namespace EvtaRel.UI.Services.Diagnostics;

public interface IHeldReportStore
{
    IReadOnlyList<KeptReport> ReadAll();
    bool Keep(KeptReport report);
    void Forget(string reference);
}
