/*
 * Checks sales through GalroTecClass against the fixture's terminals: approval and decline over
 * TCP, a serial approval, a serial sale cancelled on the second pty, and a device path that does
 * not exist. Expected texts come from Text, which looks up the library's own error resource by
 * response code.
 */
using GalroTec;
using Xunit;
using static TerminalFixture;

[Collection("Terminal")]
public class GarberoSaleTests
{
    private readonly TerminalFixture terminal;

    public GarberoSaleTests(TerminalFixture terminal) => this.terminal = terminal;

    [Fact]
    public void TcpSaleIsApproved()
    {
        // The terminal copies OrderId from the request into its reply, which is what
        // result.OrderId checks.
        var result = new GalroTecClass().DoTcpTransaction("127.0.0.1", terminal.TcpPort, "25000", orderId: "4711", posAppType: GalroTecClass.POSAPPTYPE.GARBERO);

        Assert.Equal("OK", result.Result);
        Assert.Equal("25000", result.SpentAmount);
        Assert.Equal("4711", result.OrderId);
        Assert.False(string.IsNullOrEmpty(result.RRN));
        Assert.Equal("00", result.ResponseCode);
        Assert.Equal(Text("00"), result.ErrorDescription);
    }

    [Fact]
    public void TcpSaleOverTheLimitIsDeclinedAndReturnTransactionGivesIt()
    {
        var pos = new GalroTecClass();
        var result = pos.DoTcpTransaction("127.0.0.1", terminal.TcpPort, "75000", posAppType: GalroTecClass.POSAPPTYPE.GARBERO);

        Assert.Equal("NOK", result.Result);
        Assert.Equal("51", result.ResponseCode);
        Assert.Equal(Text("51"), result.ErrorDescription);
        // The same instance is expected to hand back the sale it just made.
        var last = pos.ReturnTransaction();
        Assert.Equal(result.RRN, last.RRN);
        Assert.Equal("75000", last.SpentAmount);
        Assert.Equal("51", last.ResponseCode);
    }

    [Fact]
    public void SerialSaleIsApprovedThenThePortCloses()
    {
        var pos = new GalroTecClass();
        var result = pos.DoTransaction("25000", terminal.SerialPort);

        Assert.Equal("OK", result.Result);
        Assert.Equal("25000", result.SpentAmount);
        Assert.False(string.IsNullOrEmpty(result.RRN));
        Assert.Equal(Text("00"), result.ErrorDescription);
        Assert.Equal("OK", pos.ClosePort());
    }

    [Fact]
    public void SerialSaleCancelledAtTheTerminalHasTheTextOf05()
    {
        // This pty's terminal answers with ResponseCode 5 and no RRN after the card wait; the
        // library is expected to give Error and the two-digit code 05.
        var result = new GalroTecClass().DoTransaction("25000", terminal.CancellingSerialPort);

        Assert.Equal("Error", result.Result);
        Assert.Equal("05", result.ResponseCode);
        Assert.Equal(Text("05"), result.ErrorDescription);
    }

    [Fact]
    public void MissingSerialDeviceIsAnError()
    {
        var pos = new GalroTecClass();

        Assert.NotEqual("OK", pos.OpenPort("/dev/galrotec-missing"));
        // A missing device gives ERROR in capitals, unlike the Error of a cancelled sale.
        Assert.Equal("ERROR", pos.DoTransaction("25000", "/dev/galrotec-missing").Result);
    }
}
