using Raldalio.Client.Offline;
using Raldalio.Client.Offline.Copy;
using Raldalio.Core.Offline.Sealing;

namespace Raldalio.Client.Offline.Copy;

/// <summary>What its users ask of RevocationState and the other implementations.</summary>
public interface ICopyRefreshStop
{
    bool Covers(OfflineEnrolmentRecord enrolment);
}
