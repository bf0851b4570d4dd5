/*
 * Checks package framing: one type byte, then the body length in three big-endian bytes, then the
 * body. Decoding must give back the same type and body.
 */
using Pomelo.DotNetClient;
using Xunit;

public class ProtocolTests
{
    [Fact]
    public void PackageRoundTripsWithThreeByteBigEndianLength()
    {
        byte[] body = new byte[300];
        body[0] = 7;
        body[299] = 9;
        byte[] buf = PackageProtocol.encode(PackageType.PKG_DATA, body);

        // 300 is 0x00012C, so the type byte 4 is followed by the length bytes 00 01 2C.
        Assert.Equal(new byte[] { 4, 0x00, 0x01, 0x2C }, buf[0..4]);
        Package p = PackageProtocol.decode(buf);
        Assert.Equal(PackageType.PKG_DATA, p.type);
        Assert.Equal(body, p.body);
    }

    [Fact]
    public void HeaderOnlyPackageHasNoBody()
    {
        byte[] buf = PackageProtocol.encode(PackageType.PKG_HEARTBEAT);
        Assert.Equal(new byte[] { 3, 0, 0, 0 }, buf);
        Assert.Empty(PackageProtocol.decode(buf).body);
    }
}
