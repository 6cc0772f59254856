// Stand-in for the bank's card terminal, a device this machine lacks. It serves one sale at a
// time, on TCP (127.0.0.1) or on a serial device, in the GARBERO (framed JSON), TUS (plain JSON)
// or ECR (TLV) protocol, which it tells apart by the first byte it reads, and answers each the way
// GalroTec reads it. A sale above the limit is declined with 51; --cancel cancels every sale.
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

namespace PosTerminal
{
    public class Terminal
    {
        const byte STX = 0x02, ETX = 0x03, ACK = 0x06;
        /// <summary>
        /// Every reply carries these same fixed terminal, merchant and masked card numbers,
        /// whatever card is used.
        /// </summary>
        const string TerminalId = "12345678", MerchantId = "000000123456", Pan = "603799******1234";

        public long Limit = 1000000;
        public bool Cancel;
        public Action<string> Report = Console.WriteLine;
        private long rrn = 100000000000, stan = 0;

        public static void Main(string[] args)
        {
            var terminal = new Terminal();
            string tcp = null, serial = null;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--tcp": tcp = args[++i]; break;
                    case "--serial": serial = args[++i]; break;
                    case "--limit": terminal.Limit = long.Parse(args[++i]); break;
                    case "--cancel": terminal.Cancel = true; break;
                }
            }
            if (tcp != null)
            {
                var listener = new TcpListener(IPAddress.Loopback, int.Parse(tcp));
                listener.Start();
                Console.WriteLine("PosTerminal on 127.0.0.1:" + tcp);
                terminal.ServeTcp(listener);
            }
            else if (serial != null)
            {
                var port = new SerialPort(serial, 2400, Parity.None, 8, StopBits.One);
                port.Open();
                Console.WriteLine("PosTerminal on " + serial);
                terminal.ServeSerial(port);
            }
            else
            {
                Console.Error.WriteLine("usage: PosTerminal --tcp PORT | --serial PATH [--limit N] [--cancel]");
            }
        }

        /// <summary>One connection a sale, one sale at a time, for as long as it runs.</summary>
        public void ServeTcp(TcpListener listener)
        {
            while (true)
            {
                using (var client = listener.AcceptTcpClient())
                {
                    try
                    {
                        while (!Serve(client.GetStream())) { }
                    }
                    catch (IOException) { }
                }
            }
        }

        /// <summary>Serves an open port until its far end goes away.</summary>
        public void ServeSerial(SerialPort port)
        {
            try
            {
                while (true) Serve(port.BaseStream);
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
                Console.Error.WriteLine("PosTerminal: " + e.Message);
            }
        }

        /// <summary>Answers one message; true when the sale it belongs to is over.</summary>
        public bool Serve(Stream s)
        {
            switch (Next(s))
            {
                case STX: return Garbero(s);
                case (byte)'{': return Tus(s);
                case (byte)'@': return Ecr(s);
                default: return false;
            }
        }

        private bool Garbero(Stream s)
        {
            string json = ReadUntil(s, ETX, "");
            Next(s); // LRC
            var request = JsonNode.Parse(json.TrimEnd((char)ETX));
            if ((int)request["MessageId"] == 101)
            {
                s.Write(Frame(new JsonObject { ["MessageId"] = 111, ["TimeOut"] = 60, ["AppName"] = "PosTerminal" }));
                return false;
            }

            string amount = (string)request["Amount"];
            var result = new JsonObject { ["MessageId"] = 211 };
            foreach (string name in new[] { "OrderId", "Amount", "Date", "Time", "PurchaseId" })
                result[name] = request[name]?.DeepClone();
            s.WriteByte(ACK);
            // A fixed four-second pause takes the place of the customer presenting a card; nothing
            // is read from a card.
            Thread.Sleep(4000); // the customer's card
            if (Cancel)
            {
                result["ResponseCode"] = 5;
                s.Write(Frame(result));
                Report($"GARBERO amount={amount} code=05 rrn=");
                return true;
            }
            s.WriteByte(ACK);
            Next(s); // the echoed ACK
            string code = Code(amount);
            result["ResponseCode"] = int.Parse(code);
            result["Rrn"] = (++rrn).ToString();
            result["Stan"] = (++stan).ToString("D6");
            result["TerminalId"] = TerminalId;
            result["MerchantId"] = MerchantId;
            result["Pan"] = Pan;
            s.Write(Frame(result));
            Report($"GARBERO amount={amount} code={code} rrn={rrn}");
            if (code == "00")
            {
                Next(s); // the library's ACK
                s.WriteByte(ACK);
            }
            return true;
        }

        private bool Tus(Stream s)
        {
            var request = JsonNode.Parse(ReadUntil(s, (byte)'}', "{"));
            s.WriteByte(ACK);
            if ((string)request["Message ID"] != "89")
                return false;

            Next(s); // the echoed ACK
            string amount = (string)request["Spent Amount"], code = Code(amount), now = DateTime.Now.ToString("yyyyMMddHHmmss");
            var reply = new JsonObject
            {
                ["STX"] = "02",
                ["Message ID"] = "90",
                ["Response Code"] = code,
                ["RRN"] = (++rrn).ToString(),
                ["Spent Amount"] = amount,
                ["ProcessCode"] = (string)request["ProcessCode"],
                ["Term No"] = TerminalId,
                ["Merchant No"] = MerchantId,
                ["Trace No"] = (++stan).ToString("D6"),
                ["Card No"] = Pan,
                ["Date"] = now.Substring(0, 8),
                ["Time"] = now.Substring(8),
                ["ETX"] = "03"
            };
            s.Write(Encoding.ASCII.GetBytes(reply.ToJsonString()));

            // "{6}" confirms the sale; the connection closing without it reverses it.
            string end;
            try
            {
                end = Next(s) == '{' ? ReadUntil(s, (byte)'}', "{") : "";
            }
            catch (IOException)
            {
                end = "";
            }
            if (end == "{6}")
                s.WriteByte(ACK);
            Report($"TUS amount={amount} code={code} rrn={rrn} " + (end == "{6}" ? "confirmed" : "reversed"));
            return true;
        }

        private bool Ecr(Stream s)
        {
            Next(s);
            Next(s); // the rest of the opening "@@@"
            string amount = null;
            while (true)
            {
                byte tag = Next(s), tagEnd = Next(s);
                if (tag == '@' && tagEnd == '@')
                {
                    Next(s);
                    break;
                }
                var value = new byte[Next(s)];
                for (int i = 0; i < value.Length; i++)
                    value[i] = Next(s);
                if (tag == 0x02 && tagEnd == 0xCF)
                    amount = Encoding.ASCII.GetString(value);
            }

            string code = Code(amount);
            var reply = new MemoryStream();
            reply.Write(Encoding.ASCII.GetBytes("@@@"));
            Record(reply, 0x01, (++rrn).ToString());
            Record(reply, 0x02, amount);
            Record(reply, 0x03, TerminalId);
            Record(reply, 0x05, (++stan).ToString("D6"));
            Record(reply, 0x07, code);
            Record(reply, 0x08, Pan);
            Record(reply, 0x0D, DateTime.Now.ToString("HHmmss"));
            reply.Write(Encoding.ASCII.GetBytes("@@@"));
            s.Write(reply.ToArray());
            Report($"ECR amount={amount} code={code} rrn={rrn}");
            return true;
        }

        /// <summary>
        /// Approval rests only on the amount against Limit: above it gives 51, otherwise 00. A real
        /// terminal gets its answer from the card issuer's host.
        /// </summary>
        private string Code(string amount) => long.Parse(amount) > Limit ? "51" : "00";

        private static void Record(MemoryStream reply, byte tag, string value)
        {
            reply.WriteByte(tag);
            reply.WriteByte(0xCF);
            reply.WriteByte((byte)value.Length);
            reply.Write(Encoding.ASCII.GetBytes(value));
        }

        private static byte[] Frame(JsonObject message)
        {
            byte[] json = Encoding.ASCII.GetBytes(message.ToJsonString());
            byte lrc = json.Aggregate((byte)0, (x, b) => (byte)(x ^ b));
            return new[] { STX }.Concat(json).Concat(new[] { ETX, lrc }).ToArray();
        }

        private static byte Next(Stream s)
        {
            int b = s.ReadByte();
            if (b < 0) throw new EndOfStreamException();
            return (byte)b;
        }

        private static string ReadUntil(Stream s, byte last, string start)
        {
            var text = new StringBuilder(start);
            byte b;
            do text.Append((char)(b = Next(s))); while (b != last);
            return text.ToString();
        }
    }
}
