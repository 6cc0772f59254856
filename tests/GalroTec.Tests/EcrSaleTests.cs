using System.Diagnostics;
using System.IO;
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
        var result = new GalroTecClass().DoTcpEcrTransaction("127.0.0.1", terminal.TcpPort, "77000", "4711");

        Assert.Equal("NOK", result.Result);
        Assert.Equal("51", result.ResponseCode);
        Assert.Equal("موجودي ناکافي", result.ErrorDescription);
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
            File.Delete("EcrDoTransaction.txt");
        }
    }
}
