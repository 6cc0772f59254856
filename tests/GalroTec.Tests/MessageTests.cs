/*
 * Checks the GARBERO frame that CreateByteRequestMessage builds, and two texts of the library's
 * error resource, with no terminal.
 */
using System.Linq;
using System.Text;
using GalroTec;
using GalroTec.GARBERO_PCOPS;
using Xunit;

public class MessageTests
{
    [Fact]
    public void CreateByteRequestMessageFramesJsonWithoutNullsAndItsLrc()
    {
        var frame = new GalroTecClass().CreateByteRequestMessage(new GARBERO_Request { MessageId = 201, Amount = "15000" });

        byte[] json = Encoding.ASCII.GetBytes("{\"MessageId\":201,\"Amount\":\"15000\"}");
        Assert.Equal(0x02, frame[0]);
        Assert.Equal(json, frame.Skip(1).Take(json.Length).ToArray());
        Assert.Equal(0x03, frame[json.Length + 1]);
        // The LRC is the XOR of the JSON bytes alone, not of STX or ETX, as Terminal.Frame
        // computes it; the expected JSON shows that null members are left out.
        Assert.Equal(json.Aggregate((byte)0, (lrc, b) => (byte)(lrc ^ b)), frame[json.Length + 2]);
        Assert.Equal(json.Length + 3, frame.Length);
    }

    [Fact]
    public void ErrorTextsAreFoundForApprovalAndDecline()
    {
        Assert.Equal("تراکنش با موفقیت انجام شد", GARBERO_ErrorMessageResource.ResourceManager.GetString("00"));
        Assert.Equal("موجودي ناکافي", GARBERO_ErrorMessageResource.ResourceManager.GetString("51"));
    }
}
