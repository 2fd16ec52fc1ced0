/*
 * Checks that the replay headers the writer produces are read back, that one malformed header
 * makes the reader refuse everything, and that the writer rejects bad input.
 */
using Raldalio.Application.Replay;

namespace Raldalio.Tests.Application;

public class ReplayHeadersTests
{
    /// <summary>
    /// The lookup returns the first header with exactly that name. An absent name yields the
    /// default tuple, whose Value is null, just like a request without that header.
    /// </summary>
    private static (ReplayHeaders.Read Headers, string? Error) Read(params (string Name, string Value)[] headers) =>
        ReplayHeaders.ReadFrom(name => headers.FirstOrDefault(h => h.Name == name).Value);

    [Fact]
    public void What_the_writer_writes_the_reader_reads_back()
    {
        var item = Guid.NewGuid();
        var phone = Guid.NewGuid();
        var written = new DateTime(2026, 10, 4, 3, 5, 0, DateTimeKind.Utc);
        // The device saw the change 10 minutes before it wrote it, and both times are UTC.
        var seen = written.AddMinutes(-10);

        var (headers, error) = Read(
            (ReplayHeaders.IdempotencyKey, "  key-1  "),
            (ReplayHeaders.Replay, ReplayHeaderWriter.Replay(item, "0.43.5", 2)),
            (ReplayHeaders.DeviceTime, ReplayHeaderWriter.DeviceTime(written, seen)),
            (ReplayHeaders.KeptOn, ReplayHeaderWriter.KeptOn(phone)));

        Assert.Null(error);
        // The idempotency key comes back trimmed of its surrounding spaces, and the item id comes
        // back in the "D" Guid format.
        Assert.Equal("key-1", headers.RequestKey);
        Assert.Equal(item.ToString("D"), headers.Replay!.ItemId);
        Assert.Equal(2, headers.Replay.SchemaVersion);
        Assert.Equal(written, headers.DeviceTimeUtc);
        Assert.Equal(seen, headers.DeviceSeenUtc);
        Assert.Equal(phone, headers.KeptOn);
    }

    [Theory]
    [InlineData("Idempotency-Key", "has space")]
    [InlineData("Idempotency-Key", "0123456789012345678901234567890123456")]
    [InlineData("X-Raldalio-Replay", "{\"itemId\":\"a\",\"writerVersion\":\"0.43.5\",\"schemaVersion\":0}")]
    [InlineData("X-Raldalio-Replay", "not json")]
    [InlineData("X-Raldalio-Device-Time", "2026-10-04T03:05:00")]
    [InlineData("X-Raldalio-Device-Time", "2026-10-04T03:05:00Z; later=2026-10-04T03:00:00Z")]
    [InlineData("X-Raldalio-Kept-On", "00000000-0000-0000-0000-000000000000")]
    public void A_malformed_header_is_refused_and_nothing_is_read(string name, string value)
    {
        var (headers, error) = Read((name, value));

        Assert.NotNull(error);
        Assert.Contains(name, error);
        // On any error the reader returns the shared None value, so no header from that request is
        // used.
        Assert.Same(ReplayHeaders.Read.None, headers);
    }

    [Fact]
    public void No_headers_is_a_fresh_change_not_an_error()
    {
        var (headers, error) = Read();

        // Missing headers are not an error. They read as a change that is not a replay.
        Assert.Null(error);
        Assert.Null(headers.RequestKey);
        Assert.Null(headers.Replay);
    }

    [Fact]
    public void The_writer_refuses_a_local_time_and_an_empty_phone()
    {
        // Only a UTC time is accepted, an empty Guid is refused, and a schema version of 0 is out
        // of range.
        Assert.Throws<ArgumentException>(() => ReplayHeaderWriter.DeviceTime(new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Local)));
        Assert.Throws<ArgumentException>(() => ReplayHeaderWriter.KeptOn(Guid.Empty));
        Assert.Throws<ArgumentOutOfRangeException>(() => ReplayHeaderWriter.Replay("item", "0.43.5", 0));
    }
}
