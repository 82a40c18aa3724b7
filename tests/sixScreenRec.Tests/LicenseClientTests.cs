/*
 * LicenseClient.EnsureLicense: against the stand-in licence server (which refuses every key) the
 * lease comes back with ok false; a blank key returns null without a request; an unreachable
 * server throws. All set VERTIREC_LICENSE_URL, so they share this class (run one after another).
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using sixScreenRec.App.Licensing;

namespace sixScreenRec.Tests;

public sealed class LicenseClientTests
{
    [Fact]
    public async Task StandInServerRefusesTheKey()
    {
        var port = PointUrlAtFreePort();
        var start = new ProcessStartInfo("python3") { ArgumentList = { Path.Combine(RepoPaths.Stubs, "license_server.py"), port.ToString() } };
        using var server = Process.Start(start)!;
        try
        {
            // Wait (up to 5 s) until the server accepts connections.
            for (var i = 0; ; i++)
            {
                try { using var probe = new TcpClient("127.0.0.1", port); break; }
                catch (SocketException) when (i < 50) { await Task.Delay(100); }
            }

            var lease = await LicenseClient.EnsureLicense(() => Task.FromResult("TEST-KEY"), Hwid.Get);

            Assert.NotNull(lease);
            Assert.False(lease.ok);
        }
        finally
        {
            server.Kill();
        }
    }

    [Fact]
    public async Task BlankKeyReturnsNullWithoutCallingTheServer()
    {
        // Nothing listens on the port, so a request would throw (see the next test).
        PointUrlAtFreePort();

        Assert.Null(await LicenseClient.EnsureLicense(() => Task.FromResult(""), Hwid.Get));
    }

    [Fact]
    public async Task UnreachableServerThrows()
    {
        PointUrlAtFreePort();

        await Assert.ThrowsAsync<HttpRequestException>(
            () => LicenseClient.EnsureLicense(() => Task.FromResult("TEST-KEY"), Hwid.Get));
    }

    private static int PointUrlAtFreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        Environment.SetEnvironmentVariable("VERTIREC_LICENSE_URL", $"http://127.0.0.1:{port}/api/license/activate");
        return port;
    }
}
