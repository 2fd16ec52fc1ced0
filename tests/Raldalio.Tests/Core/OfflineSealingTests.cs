/*
 * Checks several offline sealing and sign-in rules. They cover which key role a hash purpose uses,
 * the NHI check digit, how a session stands given its last activity and end, and that a freshly
 * sealed key ring holds nothing pending.
 */
using Raldalio.Core;
using Raldalio.Core.Entities.Master;
using Raldalio.Core.Enums;
using Raldalio.Core.Offline.Sealing;
using Raldalio.Core.Validation;

namespace Raldalio.Tests.Core;

public class OfflineSealingTests
{
    [Fact]
    public void Only_never_list_labels_hash_under_the_never_list_key()
    {
        // Only the never-list base hashes under the NeverList role; a person file hashes under
        // Naming.
        Assert.Equal(HashKeyRole.NeverList, HashPurpose.NeverListBase("nhi").Role);
        Assert.Equal(HashKeyRole.Naming, HashPurpose.PersonFile.Role);
    }

    /// <summary>
    /// Lower case is accepted, while a changed final digit, a changed letter or a missing character
    /// fails.
    /// </summary>
    [Theory]
    [InlineData("ZZZ0016", true)]
    [InlineData("zzz0024", true)]
    [InlineData("ZZZ0017", false)]
    [InlineData("ZZI0016", false)]
    [InlineData("ZZZ001", false)]
    public void NhiFormat_checks_the_check_digit(string nhi, bool valid)
    {
        Assert.Equal(valid, NhiFormat.IsValid(nhi));
    }

    /// <summary>
    /// Last activity is at 08:00 UTC. With no end, one hour later is Valid and nine hours later is
    /// TimedOut. A session ended at two hours reads Ended, unless its type is TimedOut.
    /// </summary>
    [Theory]
    [InlineData(null, SessionType.Normal, 1, SessionStanding.Valid)]
    [InlineData(null, SessionType.Normal, 9, SessionStanding.TimedOut)]
    [InlineData(2, SessionType.Normal, 3, SessionStanding.Ended)]
    [InlineData(2, SessionType.TimedOut, 3, SessionStanding.TimedOut)]
    public void A_session_stands_by_its_last_activity(int? endedHoursAfter, SessionType type, int hoursLater, SessionStanding expected)
    {
        var last = new DateTime(2026, 3, 2, 8, 0, 0, DateTimeKind.Utc);
        var session = new UserSession { LastActivityTime = last, SessionType = type, EndTime = endedHoursAfter is { } h ? last.AddHours(h) : null };
        Assert.Equal(expected, SessionStandingRules.Of(session, last.AddHours(hoursLater)));
    }

    [Fact]
    public void A_sealed_key_ring_reads_back_as_written()
    {
        // A new 2048-bit RSA key supplies the public key the ring is sealed to.
        using var rsa = System.Security.Cryptography.RSA.Create(2048);
        using var ring = new KeyRing();
        var file = ring.Seal(new SealScope(Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid()).At("keys.ring"), RsaPublicKey.FromRsa(rsa), "1.0.0");
        // A new ring has nothing pending, so counting the sealed file gives zero.
        Assert.Equal(0, KeyRing.CountPending(file).Value);
    }
}
