/*
 * Runs ECR sales through GalroTecClass against the shared terminal over TCP and a serial pty, and
 * once against a one-off listener that sends a fixed reply. The fixture's limit of 50000 decides
 * the code: 27000 and 28000 get 00, and 77000 gets 51. These tests are in the Terminal collection,
 * so they share one fixture and do not run alongside the other sale tests.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using GalroTec;
using Xunit;

[Collection("Terminal")]
public class EcrSaleTests
{
    private readonly TerminalFixture terminal;

    public EcrSaleTests(TerminalFixture terminal) => this.terminal = terminal;

    [Fact]
    public void TcpSaleIsApproved()
    {
        var result = new GalroTecClass().DoTcpEcrTransaction("127.0.0.1", terminal.TcpPort, "27000", "4711");

        Assert.Equal("OK", result.Result);
        Assert.False(string.IsNullOrEmpty(result.RRN));
        Assert.Equal("27000", result.SpentAmount);
        Assert.Equal("00", result.ResponseCode);
    }

    [Fact]
    public void TcpSaleOverTheLimitIsDeclined()
    {
        // 77000 exceeds the limit, so the terminal answers 51, and the library is expected to give
        // NOK with its text for 51.
        var result = new GalroTecClass().DoTcpEcrTransaction("127.0.0.1", terminal.TcpPort, "77000", "4711");

        Assert.Equal("NOK", result.Result);
        Assert.Equal("51", result.ResponseCode);
        Assert.Equal("موجودي ناکافي", result.ErrorDescription);
    }

    [Fact]
    public async Task TcpSaleSkipsARecordWithATagItDoesNotKnow()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var terminalSide = Task.Run(() =>
        {
            using (var client = listener.AcceptTcpClient())
            {
                var stream = client.GetStream();
                // This only checks that a request arrived before the fixed reply goes out.
                Assert.True(stream.Read(new byte[1024], 0, 1024) > 0);
                // "@@@", RRN 01CF "123", a tag 20CF the library does not know, code 07CF "00", "@@@"
                var reply = Convert.FromHexString("404040" + "01CF03313233" + "20CF027879" + "07CF023030" + "404040");
                stream.Write(reply, 0, reply.Length);
            }
        });
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        // Running the sale on its own task means a library that hangs fails the WhenAny check
        // after 10 seconds instead of blocking the run.
        var sale = Task.Run(() => new GalroTecClass().DoTcpEcrTransaction("127.0.0.1", port, "27000", "4711"));

        Assert.Same(sale, await Task.WhenAny(sale, Task.Delay(10000)));
        Assert.Equal("OK", (await sale).Result);
        Assert.Equal("123", (await sale).RRN);
        await terminalSide;
        listener.Stop();
    }

    [Fact]
    public void SerialSaleIsApprovedWithoutWaitingOutTheTimeout()
    {
        var clock = Stopwatch.StartNew();
        var result = new GalroTecClass().EcrDoTransaction("27000", terminal.SerialPort, "4711");

        Assert.Equal("OK", result.Result);
        Assert.False(string.IsNullOrEmpty(result.RRN));
        Assert.Equal("27000", result.SpentAmount);
        Assert.Equal("00", result.ResponseCode);
        // The terminal's ECR path replies at once, so this bound catches a library that waits out
        // a read timeout.
        Assert.True(clock.Elapsed.TotalSeconds < 20);
    }

    [Fact]
    public void DoTransactionTakesTheEcrPathWhileItsMarkerFileExists()
    {
        File.WriteAllText("EcrDoTransaction.txt", "");
        try
        {
            Assert.Equal("OK", new GalroTecClass().DoTransaction("28000", terminal.SerialPort).Result);
            Assert.StartsWith("ECR", terminal.Report("28000"));
        }
        finally
        {
            // Deleting the marker in finally keeps later DoTransaction calls off the ECR path.
            File.Delete("EcrDoTransaction.txt");
        }
    }
}
