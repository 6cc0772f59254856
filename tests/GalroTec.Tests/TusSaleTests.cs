/*
 * Runs TCP sales with no posAppType against the fixture's terminal, one sale against a port nobody
 * listens on, and two two-step sales on one instance.
 */
using System.Net;
using System.Net.Sockets;
using GalroTec;
using Xunit;

[Collection("Terminal")]
public class TusSaleTests
{
    private readonly TerminalFixture terminal;

    public TusSaleTests(TerminalFixture terminal) => this.terminal = terminal;

    [Fact]
    public void TcpSaleIsApproved()
    {
        var result = new GalroTecClass().DoTcpTransaction("127.0.0.1", terminal.TcpPort, "26000");

        Assert.Equal("OK", result.Result);
        Assert.Equal("26000", result.SpentAmount);
        Assert.False(string.IsNullOrEmpty(result.RRN));
        Assert.Equal("00", result.ResponseCode);
    }

    [Fact]
    public void TcpSaleOverTheLimitIsDeclined()
    {
        var result = new GalroTecClass().DoTcpTransaction("127.0.0.1", terminal.TcpPort, "76000");

        Assert.Equal("NOK", result.Result);
        Assert.Equal("51", result.ResponseCode);
        Assert.Equal("موجودي ناکافي", result.ErrorDescription);
    }

    [Fact]
    public void NoTerminalListeningIsAnError()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        // Stopping the listener leaves a port that was just free and now has no listener, so the
        // connect fails.
        listener.Stop();

        Assert.Equal("ERROR", new GalroTecClass().DoTcpTransaction("127.0.0.1", port, "26000").Result);
    }

    [Fact]
    public void TwoStepSalesOnOneInstanceAreConfirmedThenReversed()
    {
        var pos = new GalroTecClass();

        Assert.Equal("OK", pos.DoTcpTransaction2Step("127.0.0.1", terminal.TcpPort, "31000").Result);
        pos.verifyTransaction2Step();
        // The terminal logs confirmed only when "{6}" follows its reply, and reversed when the
        // connection ends without it; the distinct amounts let Report find each sale's line.
        Assert.EndsWith("confirmed", terminal.Report("31000"));

        Assert.Equal("OK", pos.DoTcpTransaction2Step("127.0.0.1", terminal.TcpPort, "32000").Result);
        pos.reverseTransaction2Step();
        Assert.EndsWith("reversed", terminal.Report("32000"));
    }
}
