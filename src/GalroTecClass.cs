/*
 * Runs card-payment sales against a POS terminal over a serial port or a TCP link, using three
 * wire formats. The first is STX/ETX-framed JSON with an XOR check byte, used for the 101/111 and
 * 201/211 exchange. The second is bare JSON 88/89/90 messages. The third is hex TLV records
 * enclosed in "@@@" markers. Each sale method opens its link, writes the request, reads the
 * terminal's replies in a fixed order and reduces the answer to a ResponseJson whose Result holds
 * values such as "OK", "NOK" or "ERROR". Instance fields carry state between calls: amount and
 * ResJson hold the last sale for ReturnTransaction, client and stream keep a TCP link open between
 * DoTcpTransaction2Step and its verify or reverse call, and the serial DataRecived handler fills
 * ResJson and signals waitHandle while EcrDoTransaction waits. Overlapping sales on one instance
 * would share all of these fields, and every step is written to a weekly-rotating log through
 * SaveLog.
 */
using Newtonsoft.Json;
using RJCP.IO.Ports;
using GalroTec.GARBERO_PCOPS;
using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;




namespace GalroTec
{

    public class GalroTecClass
    {
        /// <summary>
        /// Created up front so IsOpen can be checked before any port has been opened; OpenPort
        /// replaces this instance with a new one on each call.
        /// </summary>
        SerialPortStream serialPort = new SerialPortStream();
        /// <summary>
        /// Last response code taken from a cancel frame. The serial path pads it to two characters
        /// and the TCP path stores it as the terminal sent it.
        /// </summary>
        private string responseCode = string.Empty;
        /// <summary>
        /// Price of the current sale as the caller passed it. ReturnTransaction, tcpConvertToJson
        /// and ConvertToJson copy it into SpentAmount instead of any amount the terminal reports.
        /// </summary>
        private string amount;
        private int testflag = 0;
        private int flag88 = 0;
        private int flag89 = 0;
        private int flag90 = 0;
        /// <summary>
        /// Working result shared by the whole class. GetResponseObject, tcpConvertToJson and
        /// ConvertToJson write into this same instance and return it, so the object a sale returns
        /// is usually this field, and the next sale reuses or replaces it.
        /// </summary>
        private ResponseJson ResJson = new ResponseJson();
        /// <summary>
        /// Result object for the failure and unknown-outcome paths of DoTcpTransaction. It is not
        /// recreated per call, so its Result and ErrorDescription keep the last failure until
        /// overwritten.
        /// </summary>
        private ResponseJson tempResJson = new ResponseJson();
        /// <summary>
        /// Starts unsignaled. Only DataRecived sets it, and only in the EcrStart state, so in
        /// DoTransaction each WaitOne simply pauses for its timeout. A Set that arrives after
        /// EcrDoTransaction stopped waiting stays pending and makes the next wait return at once.
        /// </summary>
        AutoResetEvent waitHandle = new AutoResetEvent(false);
        /// <summary>
        /// Placeholder client that is not connected. DoTcpTransaction2Step replaces it with a
        /// connected one that verifyTransaction2Step or reverseTransaction2Step later closes.
        /// </summary>
        TcpClient client = new TcpClient();
        /// <summary>
        /// Lowercase hex text of serial bytes collected by DataRecived across several events, until
        /// both "@@@" markers have arrived; it is cleared after each decoded reply.
        /// </summary>
        private string strRecieve;
        private int stateFlag = 0;
        /// <summary>
        /// Decides which code reacts to incoming data: SendTcpMessage88 builds a message only in
        /// start, the TUS path sends 89 only after send_88, and DataRecived reads the port only in
        /// EcrStart.
        /// </summary>
        private State state = State.start;
        /// <summary>
        /// NetworkStream of the client field, shared by DoTcpTransaction2Step and
        /// verifyTransaction2Step.
        /// </summary>
        private NetworkStream stream;
        /// <summary>
        /// Chooses the protocol in DoTcpTransaction: TUS uses the 88/89/90 JSON messages, GARBERO
        /// uses the framed 101/201 exchange.
        /// </summary>
        public enum POSAPPTYPE
        {
            TUS = 0,
            GARBERO = 1
        }
        /// <summary>
        /// One TLV record: tag is four hex characters, len is the value length in bytes (written as
        /// two hex digits on the wire), and value is the decoded text. It is used both to build ECR
        /// requests and to decode ECR replies.
        /// </summary>
        private struct TlvField
        {
            public string tag;
            public int len;
            public string value;
        };
        /// <summary>
        /// Progress marker for the exchanges; the code assigns start, send_88, send_89, recive_90,
        /// EcrStart and EcrTcpStart.
        /// </summary>
        private enum State
        {
            start,
            send_88,
            ack_88,
            nak_88,
            send_89,
            ack_89,
            ack_89_2,
            nak_89,
            canceled,
            recive_90,
            end,
            EcrStart,
            EcrTcpStart
        };
        /// <summary>
        /// Builds message 201 with the local date as year plus zero-padded month and day, and the
        /// time as zero-padded hour, minute and second; for example, month 3 and day 7 become "03"
        /// and "07", and 2:05:09 becomes "020509". Without an order number, OrderId is the current
        /// tick count in decimal, which differs between calls.
        /// </summary>
        private GARBERO_Request CreateRequestMessage(string amount, string purchaseId, string orderNumber = "")
        {

            // Read once so the date and time fields describe the same instant; separate Now reads
            // could straddle a midnight rollover and mix two days.
            var now = DateTime.Now;
            var timeCode = now.Ticks.ToString();
            return new GARBERO_Request()
            {
                MessageId = 201,
                Step = 1,
                ServiceType = 1,
                PurchaseId = purchaseId,
                OrderId = string.IsNullOrEmpty(orderNumber) ? timeCode : orderNumber,
                Date = string.Format("{0}{1}{2}", now.Year.ToString(), now.Month.ToString().PadLeft(2, '0'), now.Day.ToString().PadLeft(2, '0')),
                Time = string.Format("{0}{1}{2}", now.Hour.ToString().PadLeft(2, '0'), now.Minute.ToString().PadLeft(2, '0'), now.Second.ToString().PadLeft(2, '0')),
                Amount = amount
            };


        }

        /// <summary>
        /// Frames a request as [0x02][JSON as ASCII][0x03][LRC], so the buffer is body length plus
        /// 3. Null properties are left out, so a 101 request that sets only MessageId stays short.
        /// For example, body "{}" (0x7B, 0x7D) gives 02 7B 7D 03 06, because 0x7B XOR 0x7D is 0x06.
        /// </summary>
        public byte[] CreateByteRequestMessage(GARBERO_Request garbeRo_Request)
        {


            string json = JsonConvert.SerializeObject(garbeRo_Request, new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            });

            // ASCII encoding turns any character above 0x7F into '?', so non-ASCII text in a
            // request reaches the terminal as question marks.
            var body = Encoding.ASCII.GetBytes(json);


            byte lrc = 0;
            var buf = new byte[body.Length + 3];
            buf[0] = 2;
            for (int i = 0; i < body.Length; i++)
            {
                buf[i + 1] = body[i];
                // The LRC is the XOR of every JSON byte; it never covers the STX or ETX framing
                // bytes.
                lrc ^= body[i];
            }

            // ETX and then the check byte fill the last two slots, which matches the +3 in the
            // allocation.
            buf[body.Length + 1] = 3;
            buf[body.Length + 2] = lrc;

            return buf;
        }

        /// <summary>
        /// Deserializes a response into the shared ResJson, overwrites each listed field and
        /// returns that same instance. An empty message raises ArgumentException, and the catch
        /// rewraps every failure as a plain Exception with a Persian prefix, so callers only see
        /// the Exception type. ResponseCode is padded to two characters, so a code whose text is
        /// "5" becomes "05".
        /// </summary>
        private ResponseJson GetResponseObject(string message)
        {
            try
            {
                if (string.IsNullOrEmpty(message))
                {
                    throw new ArgumentException("پیام خالی است.");
                }

                // The JSON text "null" deserializes to null, and the next line then throws; the
                // catch below turns that into the wrapped Exception.
                var msg = JsonConvert.DeserializeObject<GARBERO_Response>(message);

                ResJson.OrderId = msg.OrderId;
                ResJson.CardNo = msg.Pan;

                ResJson.Date = msg.Date;
                ResJson.MerchantNo = msg.MerchantId;
                ResJson.RRN = msg.Rrn;
                ResJson.Time = msg.Time;

                ResJson.ResponseCode = msg.ResponseCode.ToString().PadLeft(2, '0');
                ResJson.TermNo = msg.TerminalId;
                ResJson.SpentAmount = msg.Amount;
                ResJson.TraceNo = msg.Stan;
                ResJson.ProcessCode = msg.ProcessCode;


                ResJson.BankName = msg.BankName;
                ResJson.ShiftNo = msg.ShiftNo;
                ResJson.PurchaseId = msg.PurchaseId;


                return ResJson;
            }
            catch (Exception ex)
            {

                throw new Exception("خطا در پردازش پاسخ: " + ex.Message);
            }

        }

        /// <summary>
        /// Updates only ResponseCode on the shared ResJson, leaving the other fields from the
        /// previous reply, and lets any deserialization failure reach the caller.
        /// </summary>
        private ResponseJson GetResponseObjectError(string message)
        {
            try
            {

                var msg = JsonConvert.DeserializeObject<GARBERO_Response>(message);


                ResJson.ResponseCode = msg.ResponseCode.ToString().PadLeft(2, '0');

                return ResJson;
            }
            catch (Exception ex)
            {

                throw ex;
            }

        }

        /// <summary>
        /// Each call builds a new port at 2400 baud, 8 data bits, no parity, one stop bit and no
        /// handshake, and attaches both event handlers to that instance. Reads block for up to 60 s
        /// and then throw TimeoutException; writes wait up to 5 s. The result is "OK" or the
        /// exception message and source joined with asterisks.
        /// </summary>
        public string OpenPort(string comName)
        {
            string ret = "NOK";

            try
            {
                // The field is replaced before Open, so after a failed open IsOpen reads false,
                // which lets DoTransaction detect the failure.
                serialPort = new SerialPortStream();
                serialPort.PortName = comName;
                serialPort.BaudRate = 2400;
                serialPort.Parity = Parity.None;
                serialPort.DataBits = 8;
                serialPort.StopBits = StopBits.One;
                serialPort.ReadTimeout = 60000;
                serialPort.WriteTimeout = 5000;
                serialPort.Handshake = Handshake.None;
                serialPort.ErrorReceived += new EventHandler<SerialErrorReceivedEventArgs>(ErrorRecived);
                // DataRecived ignores events unless state is EcrStart, so in the other serial sale
                // the bytes stay in the port for the direct Read calls.
                serialPort.DataReceived += new EventHandler<SerialDataReceivedEventArgs>(DataRecived);
                serialPort.Open();
                ret = ("OK");
            }
            catch (Exception ex)
            {
                ret = (ex.Message + "*" + ex.Source + "*");
            }
            SaveLog("OpenPort" + ret);
            return ret;
        }

        /// <summary>
        /// Returns "OK" or the exception message and logs it. The TCP sale methods also call it,
        /// which closes whatever serial port the field holds.
        /// </summary>
        public string ClosePort()
        {
            string ret = "NOK";

            try
            {
                serialPort.Close();
                ret = ("OK");
            }
            catch (Exception ex)
            {
                ret = (ex.Message);
            }
            SaveLog("ClosePort" + ret);
            return ret;
        }

        /// <summary>
        /// True when the first byte is 0x02, a frame start, instead of a single-byte ACK or NAK;
        /// the callers then parse the buffer as a complete reply.
        /// </summary>
        private bool CheckIfCancelled(byte[] receivedData)
        {
            return receivedData[0] == 0x02; //message 211 response
        }

        /// <summary>
        /// Serial sale in the framed protocol. It sends 101 and takes the 111 reply, sends 201 and
        /// waits for an ACK or a frame, then reads the result frame, ACKs an approval, reads the
        /// terminal's closing byte and maps the outcome. A frame that arrives where an ACK is
        /// expected is parsed and returned with Result "Error". Read timeouts end in the catches
        /// with "ERROR".
        /// </summary>
        public ResponseJson DoTransaction(string price, string comName, string purchaseId = null, string OrderId = "")
        {

            ResponseJson res = new ResponseJson();
            try
            {
                // The marker file is looked up in the working directory. When it exists, the whole
                // sale goes through the TLV path with an empty order number, and purchaseId and
                // OrderId are not used.
                if (File.Exists("EcrDoTransaction.txt"))
                {
                    return EcrDoTransaction(price, comName, "");
                }
                var Result = "OK";
                if (!this.serialPort.IsOpen)
                {
                    Result = OpenPort(comName);
                }
                res = new ResponseJson();
                if (Result != "OK")
                {
                    res.Result = "ERROR";
                    res.ErrorDescription = Result;
                    // A failed OpenPort leaves a port that is not open, so the error result
                    // returns here; a port that is already open continues with the "ERROR" fields
                    // set but overwritten later.
                    if (!this.serialPort.IsOpen) return res;
                }

                amount = price;

                // Keeps DataRecived from consuming the bytes that the direct Read calls below
                // expect.
                state = State.start;

                GARBERO_Request request = new GARBERO_Request()
                {
                    MessageId = 101
                };
                byte[] message = CreateByteRequestMessage(request);
                byte[] received = new byte[1024];
                string receivedJson = string.Empty;
                int answerLen = 0;
                // Attempt counter; each phase reads at most three times.
                byte i = 0;

                try
                {
                    this.serialPort.Write(message, 0, message.Length);
                    SaveLog("Sent Message 101: " + BitConverter.ToString(message));
                }
                catch (Exception ex)
                {
                    SaveLog("Error sending message 101: " + ex.Message);
                }

                while (i < 3)
                {
                    // Gives the terminal time to answer before each read attempt.
                    waitHandle.WaitOne(1000);
                    SaveLog("Read Message 111");
                    // Blocks up to the 60 s ReadTimeout when nothing is pending; a timeout throws
                    // TimeoutException, which the outer catch turns into "ERROR".
                    answerLen = serialPort.Read(received, 0, received.Length); // recieve 111

                    SaveLog("Read Message 111: " + BitConverter.ToString(received));

                    // The buffer starts as all zeros, so a 0 at index 0 means no byte arrived, and
                    // 0x15 is a NAK; any other first byte is taken as the answer.
                    if (received[0] != 0x15 && received[0] != 0) //stop on a valid answer
                        break;
                    i++;

                }

                if (received[0] == 0x15) //check if Data format error
                {
                    res.Result = "NOK";
                    res.ErrorDescription = "خطا در ساختار اطلاعات!";
                    return res;
                }

                // After three empty attempts the first byte is still the zero from allocation.
                if (received[0] == 0) //check if Final message
                {
                    res.Result = "NOK";
                    res.ErrorDescription = "خطا در ارتباط با ترمینال!";
                    return res;
                }

                Console.WriteLine("data pos to pc1111");

                SaveLog("Encoding Message 111");

                // Decodes only the bytes actually read; RemoveUnexpectedCharacters then drops the
                // framing around the JSON object.
                string answerText = Encoding.ASCII.GetString(received, 0, answerLen);

                receivedJson = RemoveUnexpectedCharacters(answerText);

                var answer111 = JsonConvert.DeserializeObject<GARBERO_Response>(receivedJson);

                // Taken from the 111 reply; the serial reads keep using the port's own
                // ReadTimeout.
                int timeout = answer111.TimeOut;

                request = CreateRequestMessage(amount, purchaseId, OrderId);   //create mesaage 201
                message = CreateByteRequestMessage(request);

                // A fresh zeroed buffer lets the 0 and 0x15 checks below tell the 201 reply apart
                // from leftover 111 bytes.
                received = new byte[1024];
                receivedJson = string.Empty;
                i = 0;
                answerLen = 0;

                try
                {
                    this.serialPort.Write(message, 0, message.Length);
                    SaveLog("Sent Message 201: " + BitConverter.ToString(message)); // send 201 for first time
                }
                catch (Exception ex)
                {
                    SaveLog("Error sending message: " + ex.Message);
                }

                while (i < 3)
                {
                    // Two-second pause before each of up to three reads for the 201
                    // acknowledgement.
                    waitHandle.WaitOne(2000);
                    answerLen = serialPort.Read(received, 0, received.Length); // recieve 211
                    SaveLog("Sent Message 211: " + BitConverter.ToString(received));

                    // Check if response is Cancelled, Pos to Pc
                    if (CheckIfCancelled(received))
                    {

                        var cancelText = Encoding.ASCII.GetString(received, 0, answerLen);

                        receivedJson = RemoveUnexpectedCharacters(cancelText);

                         var msg = JsonConvert.DeserializeObject<GARBERO_Response>(receivedJson);



                        // Padded to two characters so it matches the keys used for the resource
                        // lookup.
                        responseCode = msg.ResponseCode.ToString().PadLeft(2, '0');



                        res.ResponseCode = responseCode;
                        res.Result = "Error";
                        // ResourceManager.GetString returns null when the resource has no entry
                        // for the code, leaving ErrorDescription empty.
                        res.ErrorDescription = GARBERO_ErrorMessageResource.ResourceManager.GetString(res.ResponseCode);

                        return res;
                    }
                    else if (received[0] == 0x06)
                    {
                        // A single ACK means the terminal accepted 201; the result frame is read
                        // below.
                        break;  // Go to Step 2
                    }

                    i++;
                }

                // Reached after three attempts that brought neither a frame nor an ACK, or after
                // the ACK break.
                if (received[0] == 0x15) //check if Data format error
                {
                    res.Result = "NOK";
                    res.ErrorDescription = "خطا در ساختار اطلاعات!";
                    return res;
                }

                if (received[0] == 0) //check if Final message
                {
                    res.Result = "NOK";
                    res.ErrorDescription = "اطلاعاتی از پوز دریافت نشد!";
                    return res;
                }

                string resultText = "";

                try
                {
                    Console.WriteLine("data pos to pc1111");

                    // Step 2 reads the next chunk, which can be another ACK, a cancel frame or the
                    // result frame.
                    waitHandle.WaitOne(2000);

                    answerLen = serialPort.Read(received, 0, received.Length); // recieve 211
                    var replyText = Encoding.ASCII.GetString(received, 0, answerLen);

                    receivedJson = RemoveUnexpectedCharacters(replyText);

                    Console.WriteLine("data pos to pc");

                    if (CheckIfCancelled(received))
                    {

                        var msg = JsonConvert.DeserializeObject<GARBERO_Response>(receivedJson);

                        responseCode = msg.ResponseCode.ToString().PadLeft(2, '0');



                        res.ResponseCode = responseCode;
                        res.Result = "Error";
                        res.ErrorDescription = GARBERO_ErrorMessageResource.ResourceManager.GetString(res.ResponseCode);


                        return res;
                    }

                    // Without a '{' RemoveUnexpectedCharacters returns its input unchanged, so
                    // this is true only when nothing was read.
                    if (string.IsNullOrEmpty(receivedJson))
                    {
                        res.Result = "NOK";
                        res.ErrorDescription = "اطلاعاتی از پوز دریافت نشد!";
                        return res;
                    }

                    if (received[0] == 0x06)
                    {
                        // Echoes the ACK byte back to the terminal before reading the result
                        // frame.
                        serialPort.Write(received, 0, 1);
                    }

                    if (received[0] == 0x15) //check if Data format error
                    {
                        res.Result = "NOK";
                        res.ErrorDescription = "خطا در ساختار اطلاعات!";
                        return res;
                    }
                    if (answerLen == 0)
                    {
                        res.Result = "NOK";
                        res.ErrorDescription = "اطلاعاتی از پوز دریافت نشد!";
                        return res;
                    }
                    waitHandle.WaitOne(2000);
                    answerLen = serialPort.Read(received, 0, received.Length); // recieve 211
                    // Decoded as UTF-8 so multi-byte characters in text fields survive; the
                    // earlier ASCII decodes turn every byte above 0x7F into '?'.
                    resultText = System.Text.Encoding.UTF8.GetString(received, 0, answerLen);
                    receivedJson = RemoveUnexpectedCharacters(resultText);
                    if (string.IsNullOrEmpty(receivedJson))
                    {
                        res.Result = "NOK";
                        res.ErrorDescription = "اطلاعاتی از پوز دریافت نشد!";
                        return res;
                    }

                    // res now points at the shared ResJson field, so ReturnTransaction sees the
                    // same values afterwards.
                    res = GetResponseObject(receivedJson);

                    // Only an approval ("00") that has an RRN is acknowledged with ACK.
                    if (!string.IsNullOrEmpty(res.RRN) && !string.IsNullOrEmpty(res.ResponseCode) && res.ResponseCode == "00")
                    {


                        byte[] ack = { 0x06 };
                        serialPort.Write(ack, 0, 1);
                    }
                    // Any other non-empty code ends the sale as "NOK" with its resource text,
                    // without reading further.
                    if (!string.IsNullOrEmpty(res.ResponseCode) && res.ResponseCode != "00")
                    {
                        res.Result = "NOK";
                        res.ErrorDescription = GARBERO_ErrorMessageResource.ResourceManager.GetString(res.ResponseCode);
                        return res;


                    }

                    if (received[0] == 0x15) //check if Data format error
                    {
                        res.Result = "NOK";
                        res.ErrorDescription = "خطا در ساختار اطلاعات!";
                        return res;
                    }
                    if (answerLen == 0)
                    {
                        res.Result = "NOK";
                        res.ErrorDescription = "اطلاعاتی از پوز دریافت نشد!";
                        return res;
                    }
                    // Reads the terminal's closing reply; only an ACK leads to the port being
                    // closed and the final mapping.
                    waitHandle.WaitOne(2000);
                    answerLen = serialPort.Read(received, 0, received.Length); // recieve 211

                    if (received[0] == 0x06)
                    {
                        // The port is closed only on this path; the other returns leave it open,
                        // so the next DoTransaction skips OpenPort.
                        ClosePort();

                        SaveLog("DoTcpTransaction responseResJson.RRN= " + res.RRN + " ResJson.ResponseCode= " + res.ResponseCode);
                        if (!string.IsNullOrEmpty(res.RRN) && !string.IsNullOrEmpty(res.ResponseCode) && res.ResponseCode == "00")
                        {
                            res.Result = "OK";
                            res.ErrorDescription = GARBERO_ErrorMessageResource.ResourceManager.GetString(res.ResponseCode);
                            return res;
                        }
                        else if (!string.IsNullOrEmpty(res.ResponseCode) && res.ResponseCode != "00")
                        {
                            res.Result = "NOK";
                            res.ErrorDescription = GARBERO_ErrorMessageResource.ResourceManager.GetString(res.ResponseCode);
                            return res;
                        }
                        else
                        {
                            res.Result = "ERROR";
                            res.ErrorDescription = "*** خطای ناشناخته ***";
                            return res;
                        }

                    }
                    else if (res.RRN != "" && res.ResponseCode != "00")
                    {
                        res.Result = "NOK";
                        res.ErrorDescription = GARBERO_ErrorMessageResource.ResourceManager.GetString(res.ResponseCode);
                        return res;
                    }
                    else
                    {
                        res.Result = "ERROR";
                        res.ErrorDescription = "اطلاعاتی از پوز دریافت نشد!";
                    }
                }
                catch (TimeoutException ex2)
                {
                    res.Result = "ERROR";
                    res.ErrorDescription = string.Format("EX >>>> {0} --\n {1}", "*** اطلاعاتی از پوز دریافت نشد ***", ex2.Message);
                    return res;
                }
                catch (Exception ex3)
                {
                    res.Result = "ERROR";
                    res.ErrorDescription = string.Format("EX >>>> {0} --\n {1}", "*** خطای ناشناخته ***", ex3.Message);
                    return res;
                }
            }
            catch (TimeoutException ex4)
            {
                res.Result = "ERROR";
                res.ErrorDescription = string.Format("EX >>>> {0} --\n {1}", "*** اطلاعاتی از پوز دریافت نشد ***", ex4.Message);
                return res;
            }
            catch (Exception ex5)
            {
                res.Result = "ERROR";
                res.ErrorDescription = string.Format("EX >>>> {0} --\n {1}", "*** خطای ناشناخته ***", ex5.Message);
                return res;
            }
            return res;
        }

        /// <summary>
        /// Keeps the first brace group and drops the text around it. For example,
        /// "\x02{"a":1}\x03X" becomes "{"a":1}". The capture stops at the first '}', which suits
        /// flat JSON objects. Input with no '{' has no match and comes back unchanged, so a lone
        /// ACK byte stays a one-character string.
        /// </summary>
        private string RemoveUnexpectedCharacters(string input)
        {
            return Regex.Replace(input, "[^{]*({[^}]*})[^{]*", "$1");
        }


        /// <summary>
        /// Copies the last ResJson values into a new object, with SpentAmount taken from the
        /// requested price; Result and ErrorDescription are not copied.
        /// </summary>
        public ResponseJson ReturnTransaction()
        {

            ResponseJson return_ResJson = new ResponseJson()
            {
                ProcessCode = ResJson.ProcessCode,
                TermNo = ResJson.TermNo,
                MerchantNo = ResJson.MerchantNo,
                SpentAmount = amount,
                RRN = ResJson.RRN,
                TraceNo = ResJson.TraceNo,
                ResponseCode = ResJson.ResponseCode,
                CardNo = ResJson.CardNo,
                CardName = ResJson.CardName,
                Date = ResJson.Date,
                Time = ResJson.Time
            };

            return return_ResJson;
        }

        /// <summary>
        /// Prints each byte in decimal without separators, so {2, 123} prints "2123".
        /// </summary>
        private void WriteByteLog(byte[] bytes)
        {
            foreach (byte thisByte in bytes)
            {
                System.Console.Write(thisByte.ToString());
            }
            Console.WriteLine(" ");
        }

        /// <summary>
        /// TCP sale on a new connection per call, with posAppType choosing the protocol. TUS sends
        /// 88 then 89, answers NAK and ACK bytes, parses the 90 reply that starts with '{' and maps
        /// it through TusSaleResult. GARBERO runs the framed 101/201 exchange with read timeouts.
        /// Exceptions are turned into tempResJson; for a timeout the terminal is pinged to tell an
        /// unreachable host apart from a silent one. The finally block always closes the client.
        /// </summary>
        public ResponseJson DoTcpTransaction(string posIpAddress, int posPort, string price, string purchaseId = null, string orderId = "", POSAPPTYPE posAppType = POSAPPTYPE.TUS)
        {
            TcpClient Client = null;
            try
            {
                stateFlag = 1;
                amount = price;
                // A fresh result, so no values from an earlier sale survive into this one.
                ResJson = new ResponseJson();
                // The constructor connects synchronously; a refused or unreachable host raises
                // SocketException, which the matching catch handles.
                Client = new TcpClient(posIpAddress, posPort);
                state = State.start;
                amount = price;

                if (posAppType == POSAPPTYPE.TUS)
                {
                    // state was set to start just above, so this returns the 88 JSON and moves
                    // state to send_88, which the check after the read depends on.
                    string message88 = SendTcpMessage88();
                    byte[] SendByts = Encoding.ASCII.GetBytes(message88);
                    SaveLog("TcpSend88" + message88);

                    var stream = Client.GetStream();
                    stream.Write(SendByts, 0, SendByts.Length);

                    SendByts = new byte[1024];
                    string responseData = string.Empty;
                    // No ReceiveTimeout is set on the TUS path, so this read waits until data
                    // arrives or the peer closes. A close returns 0 and leaves index 0 at its zero
                    // value.
                    int dataLen = stream.Read(SendByts, 0, SendByts.Length);
                    responseData = System.Text.Encoding.ASCII.GetString(SendByts, 0, dataLen);
                    // 89 goes out only after the terminal ACKs 88; otherwise the first reply byte
                    // falls through to the checks below.
                    if (SendByts[0] == 0x06 && state == State.send_88)
                    {
                        stateFlag = 13;
                        state = State.send_89;

                        string message89 = tcpSendMessage89(amount);
                        SendByts = Encoding.ASCII.GetBytes(message89);

                        stream.Write(SendByts, 0, SendByts.Length);

                        SendByts = new byte[1024];
                        responseData = string.Empty;
                        dataLen = stream.Read(SendByts, 0, SendByts.Length);
                    }

                        // A NAK is answered with the text "{6}", and the next reply is then read.
                        if (SendByts[0] == 0x15)
                        {
                            SendByts = System.Text.Encoding.ASCII.GetBytes("{6}");
                            stream.Write(SendByts, 0, SendByts.Length);

                            SendByts = new byte[1024];
                            responseData = string.Empty;
                            dataLen = stream.Read(SendByts, 0, SendByts.Length);
                        }

                        // Each ACK from the terminal is echoed back and another reply is read,
                        // until a byte other than ACK arrives.
                        while (SendByts[0] == 0x06)
                        {
                            SendByts = new byte[1];
                            SendByts[0] = 0x06;

                            stream.Write(SendByts, 0, SendByts.Length);

                            SendByts = new byte[1024];
                            responseData = string.Empty;
                            dataLen = stream.Read(SendByts, 0, SendByts.Length);
                        }

                        // 0x7B is '{', so a reply that starts with a brace is parsed as the 90
                        // JSON.
                        if (SendByts[0] == 0x7B)
                        {
                            state = State.recive_90;
                            responseData = System.Text.Encoding.ASCII.GetString(SendByts, 0, dataLen);
                            ResJson = tcpConvertToJson(responseData);
                        }
                        // After a parsed reply, "{6}" is sent and one more reply is read; its
                        // content does not affect the result.
                        if (ResJson.ResponseCode != "")
                        {
                            SendByts = System.Text.Encoding.ASCII.GetBytes("{6}");
                            stream.Write(SendByts, 0, SendByts.Length);

                            SendByts = new byte[1024];
                            responseData = string.Empty;
                            dataLen = stream.Read(SendByts, 0, SendByts.Length);
                        }
                        return TusSaleResult();
                }
                else
                {
                    GARBERO_Request request = new GARBERO_Request()
                    {
                        MessageId = 101
                    };

                    byte[] SendByts = CreateByteRequestMessage(request);

                    // Applies to every read of the 101 handshake; when a read takes longer,
                    // NetworkStream throws an IOException, which reaches the general catch.
                    Client.ReceiveTimeout = 15000;
                    var stream = Client.GetStream();
                    byte[] received = new byte[1024];

                    string responseData = string.Empty;
                    int dataLen = 0;
                    // The same 101 frame is written again on each of up to three attempts, until
                    // the first reply byte is neither NAK nor 0.
                    for (var index = 0; index < 3; index++)
                    {

                        stream.Write(SendByts, 0, SendByts.Length);
                        dataLen = stream.Read(received, 0, received.Length);
                        if (received[0] != 0x15 && received[0] != 0)
                            break;
                    }
                    if (received[0] == 0x15)
                    {
                        ResJson.Result = "NOK";
                        ResJson.ErrorDescription = "خطا در ساختار اطلاعات!";
                        return ResJson;
                    }

                    // Drops the STX at index 0 and the ETX and check byte at the end. A 20-byte
                    // frame yields the 17 JSON bytes at indexes 1 to 17. A reply shorter than 3
                    // bytes gives a negative length and throws.
                    responseData = System.Text.Encoding.ASCII.GetString(received, 1, dataLen - 3);

                    var answer111 = JsonConvert.DeserializeObject<GARBERO_Response>(responseData);

                     // The terminal's TimeOut is in seconds, so 60 becomes 60000 ms. A TimeOut of
                     // 0 sets a ReceiveTimeout of 0, which means reads wait indefinitely.
                     Client.ReceiveTimeout = answer111.TimeOut * 1000;
                    stream = Client.GetStream();

                    request = CreateRequestMessage(amount, purchaseId, orderId);   //create mesaage 201
                    SendByts = CreateByteRequestMessage(request);
                    received = new byte[1024];
                    responseData = string.Empty;
                    dataLen = 0;
                    for (var index = 0; index < 3; index++)
                    {

                        stream.Write(SendByts, 0, SendByts.Length);
                        dataLen = stream.Read(received, 0, received.Length);
                        if (received[0] != 0x15 && received[0] != 0)
                            break;
                    }
                    if (received[0] == 0x15)
                    {
                        ResJson.Result = "NOK";
                        ResJson.ErrorDescription = "خطا در ساختار اطلاعات!";
                        return ResJson;
                    }



                    // A zero-length read means the terminal closed the connection.
                    if (dataLen == 0)
                    {
                        ResJson.Result = "NOK";
                        ResJson.ErrorDescription = "اطلاعاتی از پوز دریافت نشد!";
                        return ResJson;
                    }

                    dataLen = 0;
                    // Reads the next message after the 201 acknowledgement; the checks below
                    // expect a NAK, an ACK or the result frame.
                    dataLen = stream.Read(received, 0, received.Length);
                    if (received[0] == 0x15)
                    {
                        ResJson.Result = "NOK";
                        ResJson.ErrorDescription = "خطا در ساختار اطلاعات!";
                        return ResJson;
                    }


                    if (dataLen == 0)
                    {
                        ResJson.Result = "NOK";
                        ResJson.ErrorDescription = "اطلاعاتی از پوز دریافت نشد!";
                        return ResJson;
                    }

                    
                    

                    if (received[0] == 0x06)
                    {
                        if (CheckIfCancelled(received))
                        {
                             responseData = System.Text.Encoding.UTF8.GetString(received, 1, dataLen - 3);

                            ResJson = GetResponseObject(responseData);

                             var msg = JsonConvert.DeserializeObject<GARBERO_Response>(responseData);



                            responseCode = msg.ResponseCode.ToString();



                            ResJson.ResponseCode = responseCode;
                            ResJson.Result = "Error";
                            ResJson.ErrorDescription = GARBERO_ErrorMessageResource.ResourceManager.GetString(ResJson.ResponseCode);


                            return ResJson;

                        }

                        // Echoes the ACK and reads the next message, which can be a second ACK or
                        // the result frame.
                        stream.Write(received, 0, 1);
                        dataLen = 0;
                        dataLen = stream.Read(received, 0, received.Length);

                        if (received[0] == 0x15)
                        {
                            ResJson.Result = "NOK";
                            ResJson.ErrorDescription = "خطا در ساختار اطلاعات!";
                            return ResJson;
                        }

                        if (dataLen == 0)
                        {
                            ResJson.Result = "NOK";
                            ResJson.ErrorDescription = "اطلاعاتی از پوز دریافت نشد!";
                            return ResJson;
                        }
                        if (received[0] == 0x06)
                        {
                            if (CheckIfCancelled(received))
                            {
                                 responseData = System.Text.Encoding.UTF8.GetString(received, 1, dataLen - 3);

                                ResJson = GetResponseObject(responseData);

                                 var msg = JsonConvert.DeserializeObject<GARBERO_Response>(responseData);



                                responseCode = msg.ResponseCode.ToString();



                                ResJson.ResponseCode = responseCode;
                                ResJson.Result = "Error";
                                ResJson.ErrorDescription = GARBERO_ErrorMessageResource.ResourceManager.GetString(ResJson.ResponseCode);

                                return ResJson;


                            }

                            // After a second ACK the echo is repeated once more, so the read after
                            // it is expected to hold the result frame.
                            stream.Write(received, 0, 1);
                            dataLen = 0;
                            dataLen = stream.Read(received, 0, received.Length);
                        }

                    }

                    
                     // The result frame is unwrapped as UTF-8 with the same STX and trailer
                     // trimming as the 111 reply.
                     responseData = System.Text.Encoding.UTF8.GetString(received, 1, dataLen - 3);


                    // An empty payload makes GetResponseObject throw, which ends in the general
                    // catch with "ERROR".
                    ResJson = GetResponseObject(responseData);


                    // Only an approval with an RRN is acknowledged.
                    if (ResJson.RRN != "" && ResJson.ResponseCode == "00")
                    {
                        byte[] ack = { 0x06 };
                        stream.Write(ack, 0, 1);
                    }
                    if (ResJson.RRN != "" && ResJson.ResponseCode != "00")
                    {
                        ResJson.Result = "NOK";
                        // posAppType is GARBERO in this branch, so the resource text is the one
                        // used.
                        ResJson.ErrorDescription = (posAppType == POSAPPTYPE.TUS ? PosErrorDescription(ResJson.ResponseCode) : GARBERO_ErrorMessageResource.ResourceManager.GetString(ResJson.ResponseCode));
                        return ResJson;
                    }

                   

                    if (received[0] == 0x15)
                    {
                        ResJson.Result = "NOK";
                        ResJson.ErrorDescription = "خطا در ساختار اطلاعات!";
                        return ResJson;
                    }
                    if (dataLen == 0)
                    {
                        ResJson.Result = "NOK";
                        ResJson.ErrorDescription = "اطلاعاتی از پوز دریافت نشد!";
                        return ResJson;
                    }
                    dataLen = 0;
                    // The terminal's closing reply; an ACK leads to the final mapping, and
                    // ClosePort here closes the serial field, not the TCP client.
                    dataLen = stream.Read(received, 0, received.Length);
                    if (received[0] == 0x06)
                    {
                        ClosePort();

                        SaveLog("DoTcpTransaction responseResJson.RRN= " + ResJson.RRN + " ResJson.ResponseCode= " + ResJson.ResponseCode);
                        if (ResJson.RRN != "" && ResJson.ResponseCode == "00")
                        {
                            ResJson.Result = "OK";
                            ResJson.ErrorDescription = GARBERO_ErrorMessageResource.ResourceManager.GetString(ResJson.ResponseCode);
                            return ResJson;
                        }
                        else if (ResJson.RRN != "" && ResJson.ResponseCode != "00")
                        {
                            ResJson.Result = "NOK";
                            ResJson.ErrorDescription = (posAppType == POSAPPTYPE.TUS ? PosErrorDescription(ResJson.ResponseCode) : GARBERO_ErrorMessageResource.ResourceManager.GetString(ResJson.ResponseCode));
                            return ResJson;
                        }
                        else
                        {
                            // Neither an approval nor a decline with an RRN; tempResJson is
                            // returned so the caller gets no RRN or response code.
                            tempResJson.Result = "ERROR";
                            tempResJson.ErrorDescription = "*** خطای ناشناخته ***";
                            return tempResJson;
                        }
                    }
                    else if (ResJson.RRN != "" && ResJson.ResponseCode != "00")
                    {
                        ResJson.Result = "NOK";
                        ResJson.ErrorDescription = (posAppType == POSAPPTYPE.TUS ? PosErrorDescription(ResJson.ResponseCode) : GARBERO_ErrorMessageResource.ResourceManager.GetString(ResJson.ResponseCode));
                        return ResJson;
                    }
                    else
                    {
                        tempResJson.Result = "ERROR";
                        tempResJson.ErrorDescription = "اطلاعاتی از پوز دریافت نشد!";
                    }
                }
            }
            catch (TimeoutException ex2)
            {
                // A timed-out read is followed by a single one-second ping to tell a host that is
                // down apart from one that did not answer.
                if (!PingPos(posIpAddress))
                {
                    tempResJson.Result = "NOK";
                    tempResJson.ErrorDescription = "ارتباط با ترمینال برقرار نمی باشد.";
                }
                else
                {
                    tempResJson.Result = "ERROR";
                    tempResJson.ErrorDescription = string.Format("EX >>>> {0} --\n {1}", "*** اطلاعاتی از پوز دریافت نشد ***", ex2.Message);
                }
            }
            catch (SocketException ex3)
            {
                tempResJson.Result = "ERROR";
                tempResJson.ErrorDescription = string.Format("EX >>>> {0} --\n {1}", "*** ارتباط با ترمینال برقرار نمی باشد ***", ex3.Message);
            }
            catch (Exception ex4)
            {
                tempResJson.Result = "ERROR";
                tempResJson.ErrorDescription = string.Format("EX >>>> {0} --\n {1}", "*** اطلاعاتی از پوز دریافت نشد!***", ex4.Message);
            }
            finally
            {
                // Client is still null when the constructor threw, hence the null-conditional
                // call.
                Client?.Close();
            }
            // Every failure result leaves with an empty RRN and ResponseCode, so values from an
            // earlier call cannot look like a new approval.
            if (tempResJson.Result == "ERROR" || tempResJson.Result == "NOK")
            {
                tempResJson.RRN = "";
                tempResJson.ResponseCode = "";
            }
            return tempResJson;
        }

        /// <summary>
        /// Runs the TUS 88/89/90 exchange like DoTcpTransaction, but keeps the connection in the
        /// client and stream fields, sends no closing "{6}" and has no catch, so network errors
        /// reach the caller. The caller must follow with verifyTransaction2Step to confirm or
        /// reverseTransaction2Step to drop the sale; either call closes the link.
        /// </summary>
        public ResponseJson DoTcpTransaction2Step(string posIpAddress, int posPort, string price)
        {
            stateFlag = 1;
            amount = price;
            ResJson = new ResponseJson();
            state = State.start;
            amount = price;

            // state was reset to start above, which SendTcpMessage88 needs to return the 88 JSON
            // instead of "NOK".
            string message88 = SendTcpMessage88();
            byte[] SendByts = Encoding.ASCII.GetBytes(message88);
            SaveLog("TcpSend88" + message88);

            // A TcpClient cannot reconnect once closed, so each sale connects a new one and keeps it
            // for verifyTransaction2Step or reverseTransaction2Step.
            client = new TcpClient(posIpAddress, posPort);
            stream = client.GetStream();
            stream.Write(SendByts, 0, SendByts.Length);

            SendByts = new byte[1024];
            string responseData = string.Empty;
            int dataLen = stream.Read(SendByts, 0, SendByts.Length);
            responseData = System.Text.Encoding.ASCII.GetString(SendByts, 0, dataLen);
            if (SendByts[0] == 0x06 && state == State.send_88)
            {
                stateFlag = 13;
                state = State.send_89;

                string message89 = tcpSendMessage89(amount);
                SendByts = Encoding.ASCII.GetBytes(message89);

                stream = client.GetStream();
                stream.Write(SendByts, 0, SendByts.Length);

                SendByts = new byte[1024];
                responseData = string.Empty;
                dataLen = stream.Read(SendByts, 0, SendByts.Length);
            }

            if (SendByts[0] == 0x15)
            {
                SendByts = System.Text.Encoding.ASCII.GetBytes("{6}");
                stream = client.GetStream();
                stream.Write(SendByts, 0, SendByts.Length);

                SendByts = new byte[1024];
                responseData = string.Empty;
                dataLen = stream.Read(SendByts, 0, SendByts.Length);
            }

            // Echoes each ACK until the terminal sends something else, normally the '{' of the 90
            // reply.
            while (SendByts[0] == 0x06)
            {
                SendByts = new byte[1];
                SendByts[0] = 0x06;

                stream = client.GetStream();
                stream.Write(SendByts, 0, SendByts.Length);

                SendByts = new byte[1024];
                responseData = string.Empty;
                dataLen = stream.Read(SendByts, 0, SendByts.Length);
            }
            if (SendByts[0] == 0x7B)
            {
                state = State.recive_90;
                responseData = System.Text.Encoding.ASCII.GetString(SendByts, 0, dataLen);
                ResJson = tcpConvertToJson(responseData);
            }
            return TusSaleResult();
        }

        // Ends a TUS sale on its 90 reply: "OK" when approved with an RRN, "NOK" with the text of
        // another code, else "ERROR".
        private ResponseJson TusSaleResult()
        {
            SaveLog("DoTcpTransaction responseResJson.RRN= " + ResJson.RRN + " ResJson.ResponseCode= " + ResJson.ResponseCode);
            if (ResJson.RRN != "" && ResJson.ResponseCode == "00")
            {
                ResJson.Result = "OK";
                return ResJson;
            }
            else if (ResJson.RRN != "" && ResJson.ResponseCode != "00")
            {
                ResJson.Result = "NOK";
                ResJson.ErrorDescription = PosErrorDescription(ResJson.ResponseCode);
                return ResJson;
            }
            else
            {
                ResJson.Result = "ERROR";
                ResJson.ErrorDescription = "خطای ناشناخته";
                return ResJson;
            }
        }

        /// <summary>
        /// Confirms a sale left open by DoTcpTransaction2Step. It sends "{6}", reads one reply,
        /// closes the link and returns the byte count, which is 0 when the terminal closed first.
        /// When called without an earlier DoTcpTransaction2Step, the placeholder client is not
        /// connected and GetStream throws InvalidOperationException.
        /// </summary>
        public int verifyTransaction2Step()
        {
            SaveLog("verify Transaction");

            byte[] SendByts = System.Text.Encoding.ASCII.GetBytes("{6}");
            stream = client.GetStream();
            stream.Write(SendByts, 0, SendByts.Length);

            SendByts = new byte[1024];
            int dataLen = stream.Read(SendByts, 0, SendByts.Length);

            client.Close();

            return dataLen;
        }

        /// <summary>
        /// Ends a two-step sale by closing the link without sending anything to the terminal, and
        /// always returns 1.
        /// </summary>
        public int reverseTransaction2Step()
        {
            SaveLog("reverse Transaction");

            client.Close();

            return 1;
        }

        /// <summary>
        /// Serial sale in the TLV format. The request is written and DataRecived assembles the
        /// reply into ResJson while this method waits up to 62 s on waitHandle. The port is closed
        /// afterwards, and the RRN and response code decide Result the same way as in
        /// TusSaleResult.
        /// </summary>
        public ResponseJson EcrDoTransaction(string price, string comName, string OrderNo)
        {
            var Result = "OK";
            if (!this.serialPort.IsOpen)
            {
                Result = OpenPort(comName);
            }
            if (Result == "OK")
            {
                // Replaced before the write, so a reply that never arrives leaves an empty result
                // instead of an earlier sale's values.
                ResJson = new ResponseJson();
                amount = price;
                // Set before the write so DataRecived starts collecting the terminal's bytes as
                // soon as they arrive.
                state = State.EcrStart;

                try
                {
                    // The request is "@@@", an 01CF record with the order number, an 02CF record
                    // with the amount, and "@@@", all converted from hex to bytes.
                    byte[] request = sendAmount(amount, OrderNo);
                    this.serialPort.Write(request, 0, request.Length);
                    // Waits up to 62 seconds for DataRecived to store the terminal's reply in
                    // ResJson and signal this event.
                    waitHandle.WaitOne(62000);
                }
                catch (Exception ex)
                {
                    SaveLog(ex.Message);
                }
            }
            else
            {
                // The field is not recreated on this path, so values from an earlier sale remain
                // alongside the "ERROR" result.
                ResJson.Result = "ERROR";
                ResJson.ErrorDescription = Result;
                SaveLog(Result);
                return ResJson;
            }

            // The port is closed after every attempt, including a timeout, so the next sale opens
            // a new port with fresh handlers.
            ClosePort();

            SaveLog("EcrDoTransaction responseResJson.RRN= " + ResJson.RRN + " ResJson.ResponseCode= " + ResJson.ResponseCode);
            if (ResJson.RRN != "" && ResJson.ResponseCode == "00")
            {
                ResJson.Result = "OK";
                return ResJson;
            }
            else if (ResJson.RRN != "" && ResJson.ResponseCode != "00")
            {
                ResJson.Result = "NOK";
                ResJson.ErrorDescription = PosErrorDescription(ResJson.ResponseCode);
                return ResJson;
            }
            else
            {
                ResJson.Result = "ERROR";
                ResJson.ErrorDescription = "خطای ناشناخته";
                return ResJson;
            }
        }

        /// <summary>
        /// TLV sale over TCP. One write is followed by a single read with a 60 s timeout, so the
        /// whole reply, with both "@@@" markers, must arrive in that one read. A failed read or
        /// decode leaves the exception message in ErrorDescription before the usual RRN and code
        /// mapping.
        /// </summary>
        public ResponseJson DoTcpEcrTransaction(string posIpAddress, int posPort, string price, string OrderNo)
        {
            stateFlag = 1;
            amount = price;
            ResJson = new ResponseJson();
            // Created outside the try, so a connection failure leaves this method as a
            // SocketException.
            TcpClient Client = new TcpClient(posIpAddress, posPort);
            state = State.EcrTcpStart;
            amount = price;
            // sendAmount takes the Length of OrderNo, so a null order number throws here, before
            // the try.
            byte[] request = sendAmount(amount, OrderNo);

            try
            {

                var stream = Client.GetStream();

                stream.Write(request, 0, request.Length);

                byte[] received = new byte[1024];
                string responseData = string.Empty;
                stream.ReadTimeout = 60000; //1 min wait read
                int dataLen = stream.Read(received, 0, received.Length);

                responseData = System.Text.Encoding.ASCII.GetString(received, 0, dataLen);
                // Converts all 1024 buffer bytes, including the zero padding after dataLen; the
                // padding falls after the closing marker and EcrReplyToJson cuts it off.
                string rec = ByteArrayToString(received);
                // A reply without its markers throws, which lands in the catch below.
                ResJson = EcrReplyToJson(rec);
            }
            catch (Exception e)
            {
                ResJson.ErrorDescription = e.Message;
                SaveLog("DoTcpEcrTransaction = " + e.Message);
            }

            // Closes the serial port and the TCP client opened above.
            ClosePort();
            Client.Close();

            SaveLog("DoTcpEcrTransaction responseResJson.RRN= " + ResJson.RRN + " ResJson.ResponseCode= " + ResJson.ResponseCode);
            if (ResJson.RRN != "" && ResJson.ResponseCode == "00")
            {
                ResJson.Result = "OK";
                return ResJson;
            }
            else if (ResJson.RRN != "" && ResJson.ResponseCode != "00")
            {
                ResJson.Result = "NOK";
                ResJson.ErrorDescription = PosErrorDescription(ResJson.ResponseCode);
                return ResJson;
            }
            else
            {
                ResJson.Result = "ERROR";
                ResJson.ErrorDescription = "خطای ناشناخته";
                return ResJson;
            }
        }


        /// <summary>
        /// Only logs the serial error type; the sale in progress continues.
        /// </summary>
        private void ErrorRecived(object sender, SerialErrorReceivedEventArgs e)
        {
            SaveLog("SerialPort recived Error = " + e.EventType.ToString());
        }

        private void DataRecived(object sender, SerialDataReceivedEventArgs e)
        {
            // Only the serial ECR sale reads here; it gathers the reply as hex until the closing
            // "@@@" ("404040") and decodes it as DoTcpEcrTransaction does.
            if (state != State.EcrStart)
                return;
            // Sized from the bytes pending at the time of the event; Take(len) then keeps only
            // what Read actually returned.
            byte[] buffer = new byte[serialPort.BytesToRead];
            int len = serialPort.Read(buffer, 0, buffer.Length);
            strRecieve += ByteArrayToString(buffer.Take(len).ToArray());
            // The opening marker may arrive in an earlier event than the closing one, so the
            // accumulated text is searched each time.
            int start = strRecieve.IndexOf("404040");
            // Waits for a second marker that starts after the first one (start + 6), so a single
            // marker is not taken as a full reply.
            if (start < 0 || strRecieve.IndexOf("404040", start + 6) < 0)
                return;
            // Decoding starts after the first marker, so any bytes before it are ignored.
            ResJson = EcrReplyToJson(strRecieve);
            // Cleared before the signal so the next sale starts collecting from empty text.
            strRecieve = "";
            waitHandle.Set();
        }

        private ResponseJson EcrReplyToJson(string rec)
        {
            // The hex text uses lowercase digits, and "404040" is "@@@" in hex, the marker
            // that TlvToString puts at both ends; if the marker is missing, IndexOf returns -1
            // and Substring throws.
            string data = rec.Substring(rec.IndexOf("404040") + 6);
            // Upper-casing makes the tags match CheckTag's list, which is written in uppercase
            // hex.
            string receiveString = data.Substring(0, data.IndexOf("404040")).ToUpper();
            TlvField[] decodeResponse = StrConvertToTLV(receiveString);
            return TlvToJson(decodeResponse);
        }

        /// <summary>
        /// Serial form of message 88: writes the JSON text straight to the port and moves state to
        /// send_88; flag88 counts the calls.
        /// </summary>
        private void SendMessage88()
        {
            flag88++;
            var message88 = new FrameEnvelope()
            {
                ETX = "03",
                MessageLen = "0072",
                MessageId = "88",
                STX = "02",
                LRC = "u"
            };

            SaveLog("send 88" + JsonConvert.SerializeObject(message88));



            //Serialize
            serialPort.Write(JsonConvert.SerializeObject(message88));

            state = State.send_88;
        }

        /// <summary>
        /// Serial form of message 89 with the given amount; the other fields are fixed text, and
        /// flag89 counts the calls.
        /// </summary>
        private void SendMessage89(string amount)
        {
            flag89++;
            var message89 = new BillPaymentRequest()
            {
                STX = "02",
                MessageLen = "0403",
                MessageID = "89",
                RequestType = "01",
                ProcessCode = "000000",
                CodePage = "01",
                PrintType = "02",
                ServiceCode = "01",
                SpentAmount = amount,
                DiscountAmount = "",
                InvoiceCount = "",
                InvoiceNo = "",
                BillID = "",
                PaymentID = "",
                Tel = "",
                NationalID = "",
                Name = "",
                AccNO = "",
                ChargeID = "1141",
                Other = "",
                PrintDescription = "F1=Irancell,F2 = 10000",
                ETX = "03",
                LRC = "&"
            };

            serialPort.Write(JsonConvert.SerializeObject(message89));

            SaveLog("send 89" + JsonConvert.SerializeObject(message89));
        }

        /// <summary>
        /// Builds a new ResponseJson from decoded records; the local variable hides the ResJson
        /// field, which stays unchanged. Empty slots of the 20-entry array have len 0 and are
        /// skipped, and tags without a case are ignored. ProcessCode is always "000000".
        /// </summary>
        private ResponseJson TlvToJson(TlvField[] answerTlv)
        {
            ResponseJson ResJson = new ResponseJson();
            foreach (var tlv in answerTlv)
            {
                if (tlv.len > 0)
                {
                    switch (tlv.tag)
                    {
                        case "0FCF":
                            break;
                        case "01CF":
                            ResJson.RRN = tlv.value;
                            break;
                        case "02CF":
                            ResJson.SpentAmount = tlv.value;
                            break;
                        case "03CF":
                            ResJson.TermNo = tlv.value;
                            break;
                        case "05CF":
                            ResJson.TraceNo = tlv.value;
                            break;
                        case "07CF":
                            // The value's ASCII bytes are written as hex without padding, so the
                            // value "00" gives "3030" and maps to "00", and a single byte 0x10
                            // gives "10". A status that no branch lists is stored as its hex text.
                            var status = StringToHexString(tlv.value);
                            if (status == "10")
                            {
                                ResJson.ResponseCode = "00";
                            }
                            else if (status == "43F")
                            {
                                ResJson.ResponseCode = "51";
                            }
                            else if (status == "465")
                            {
                                ResJson.ResponseCode = "55";
                            }
                            else if (status == "03")
                            {
                                ResJson.ResponseCode = "92";
                            }
                            else if (status == "04")
                            {
                                ResJson.ResponseCode = "54";
                            }
                            else if (status == "3030")
                            {
                                ResJson.ResponseCode = "00";
                            }
                            else if (status == "3534")
                            {
                                ResJson.ResponseCode = "54";
                            }
                            else if (status == "3531")
                            {
                                ResJson.ResponseCode = "51";
                            }
                            else if (status == "3535")
                            {
                                ResJson.ResponseCode = "55";
                            }
                            else if (status == "3834")
                            {
                                ResJson.ResponseCode = "84";
                            }
                            else if (status == "3931")
                            {
                                ResJson.ResponseCode = "91";
                            }
                            else if (status == "3633")
                            {
                                ResJson.ResponseCode = "63";
                            }
                            else if (status == "3132")
                            {
                                ResJson.ResponseCode = "12";
                            }
                            else if (status == "3035")
                            {
                                ResJson.ResponseCode = "05";
                            }
                            else if (status == "3036")
                            {
                                ResJson.ResponseCode = "06";
                            }
                            else
                            {
                                ResJson.ResponseCode = status;
                            }
                            break;
                        case "08CF":
                            ResJson.CardNo = tlv.value;
                            break;
                        case "0DCF":
                            ResJson.Time = tlv.value;
                            break;
                    }
                }
            }
            ResJson.ProcessCode = "000000";
            return ResJson;
        }

        /// <summary>
        /// Parses concatenated records of a four-character tag, a two-hex-digit length and 2×len
        /// hex characters of value. For example, "01CF023132" gives tag 01CF, len 2 and value "12".
        /// The array holds 20 records; a 21st known record throws IndexOutOfRangeException, and the
        /// catch keeps the first 20.
        /// </summary>
        private TlvField[] StrConvertToTLV(string ans)
        {
            int len = 0;
            TlvField[] tLVs = new TlvField[20];
            try
            {
                while (ans.Length > 0)
                {
                    string tmp = ans.Substring(0, 4);
                    // A record with a tag that is not known is skipped by its length; input that
                    // runs out mid-record throws and keeps the records read so far.
                    if (CheckTag(tmp))
                    {
                        tLVs[len].tag = tmp;
                        ans = ans.Substring(4);
                        tmp = ans.Substring(0, 2);
                        ans = ans.Substring(2);
                        // A length of "00" stores the record with a null value; TlvToJson skips it
                        // because len is 0.
                        if (tmp == "00")
                        {
                            tLVs[len].len = 0;
                            tLVs[len].value = null;
                            len++;
                        }
                        else
                        {
                            tLVs[len].len = int.Parse(tmp, System.Globalization.NumberStyles.HexNumber);
                            tLVs[len].value = HexStringToString(ans.Substring(0, tLVs[len].len * 2));
                            ans = ans.Substring(tLVs[len].len * 2);
                            len++;
                        }
                    }
                    else
                    {
                        // Skips an unknown record: 4 tag characters, 2 length characters and two
                        // hex characters per value byte.
                        ans = ans.Substring(6 + int.Parse(ans.Substring(4, 2), System.Globalization.NumberStyles.HexNumber) * 2);
                    }
                }
            }
            catch (Exception e)
            {
                SaveLog(e.Message);
            }
            return tLVs;
        }

        /// <summary>
        /// Converts hex text to bytes and decodes them as ASCII, so each byte above 0x7F becomes
        /// '?'.
        /// </summary>
        private string HexStringToString(string v)
        {

            byte[] bytes = FromHex(v);
            return System.Text.Encoding.ASCII.GetString(bytes);
        }

        /// <summary>
        /// Exact, case-sensitive match against 18 tags, so a lowercase tag goes to the skip branch
        /// of StrConvertToTLV.
        /// </summary>
        private bool CheckTag(string tmp)
        {
            string[] tags ={
                "01CF",
                "02CF",
                "03CF",
                "04CF",
                "05CF",
                "06CF",
                "07CF",
                "08CF",
                "09CF",
                "10CF",
                "11CF",
                "0ACF",
                "0BCF",
                "0CCF",
                "0DCF",
                "0ECF",
                "0FCF",
                "12CF"
            };
            return tags.Contains(tmp);
        }

        /// <summary>
        /// Decodes text written as decimal byte values, each followed by '+'. Collection starts at
        /// 123 ('{') and stops after 125 ('}'); values from 1 to 10 are added as digits rather than
        /// characters, and zeros are dropped. For example, "2+123+125+3+" gives "{}". Input without
        /// a trailing '+' makes IndexOf return -1, and Substring then throws.
        /// </summary>
        private ResponseJson ConvertToJson(string message)
        {
            if (message.Contains("+34+34+34+"))
            {
                // Because each value becomes a character by cast, three 34s in a row become three
                // quote marks; the middle one is replaced with 44, which gives a quote, a comma
                // and a quote between two adjacent strings.
                message = message.Replace("+34+34+34+", "+34+44+34+");
            }

            int byteValue = 0;
            string response = "";
            bool flg = false;
            while (message.Length > 0)
            {
                byteValue = Convert.ToInt16(message.Substring(0, message.IndexOf('+')));
                if (byteValue == 123)
                {
                    flg = true;
                }
                if (byteValue > 0 & flg)
                {
                    if (byteValue > 10)
                    {
                        response += (char)byteValue;
                    }
                    else
                    {
                        response += byteValue.ToString();
                    }

                }
                message = message.Substring(message.IndexOf('+') + 1);
                if (byteValue == 125)
                {
                    break;
                }
            }

            // Fills the shared ResJson from the parsed JSON, with SpentAmount taken from the
            // requested amount.
            var msg = JsonConvert.DeserializeObject<PaymentResponse>(response);

            ResJson.CardNo = msg.CardNo;
            ResJson.Date = msg.Date;
            ResJson.MerchantNo = msg.MerchantNo;
            ResJson.RRN = msg.RRN;
            ResJson.Time = msg.Time;
            ResJson.ResponseCode = msg.ResponseCode;
            ResJson.TermNo = msg.TermNo;
            ResJson.SpentAmount = amount;
            ResJson.ProcessCode = msg.ProcessCode;
            ResJson.TraceNo = msg.TraceNo;
            ResJson.ResponseCode = msg.ResponseCode;

            return ResJson;
        }

        /// <summary>
        /// Same decimal-to-text decoding as ConvertToJson over the whole list, without the brace
        /// gating; for example, "72+105+" gives "Hi".
        /// </summary>
        private string ConvertToText(string message)
        {
            int byteValue = 0;
            string response = "";
            while (message.Length > 0)
            {
                try
                {
                    byteValue = Convert.ToInt16(message.Substring(0, message.IndexOf('+')));
                    if (byteValue > 0)
                    {
                        if (byteValue > 10)
                        {
                            response += (char)byteValue;
                        }
                        else
                        {
                            response += byteValue.ToString();
                        }
                    }
                    message = message.Substring(message.IndexOf('+') + 1);
                }
                catch (Exception e)
                {
                    SaveLog(" execption" + e.Message);
                }
            }

            return response;
        }

        /// <summary>
        /// Maps a two-character code to its Persian text. Several codes share a text, and null or
        /// unlisted codes fall to the default.
        /// </summary>
        private string PosErrorDescription(string responseCode)
        {
            string ErrorDescription = "";
            switch (responseCode)
            {
                case "01":
                    ErrorDescription = "لغوشده توسط صادرکننده";
                    break;
                case "02":
                    ErrorDescription = "تسويه يا اصلاحيه انجام شده";
                    break;
                case "03":
                    ErrorDescription = "پذيرنده نامعتبر";
                    break;
                case "04":
                    ErrorDescription = "کارت مسدود شده است";
                    break;
                case "05":
                    ErrorDescription = "تراکنش لغو شده";
                    break;
                case "06":
                    ErrorDescription = "خطايي رخ داده";
                    break;
                case "12":
                    ErrorDescription = "تراکنش نامعتبر";
                    break;
                case "13":
                    ErrorDescription = "مبلغ نامعتبر";
                    break;
                case "14":
                    ErrorDescription = "کارت نامعتبر";
                    break;
                case "15":
                    ErrorDescription = "صادرکننده نامعتبر";
                    break;
                case "19":
                    ErrorDescription = "تراکنش تکرار شود";
                    break;
                case "23":
                    ErrorDescription = "تراکنش نامعتبر پذيرنده";
                    break;
                case "25":
                    ErrorDescription = "تراکتش اصلي يافت نشد";       
                    break;
                case "30":
                    ErrorDescription = "تراکنش نامعتبر";         
                    break;
                case "31":
                    ErrorDescription = "پذيرنده نامعتبر";
                    break;
                case "33":
                    ErrorDescription = "کارت منقضي شده";
                    break;
                case "34":
                    ErrorDescription = "تراکنش اصلي ناموفق";
                    break;
                case "36":
                    ErrorDescription = "کارت محدود شده";
                    break;
                case "38":
                    ErrorDescription = "دفعات رمز نامعتبر بيش از حد مجاز";       
                    break;
                case "39":
                    ErrorDescription = "کارت بدون حساب اعتباري";       
                    break;
                case "40":
                    ErrorDescription = "سرويس نامعتبر";       
                    break;
                case "41":
                    ErrorDescription = "کارت مفقودي";       
                    break;
                case "42":
                    ErrorDescription = "حسابي به کارت متصل نيست";       
                    break;
                case "43":
                    ErrorDescription = "کارت سرقتي";       
                    break;
                case "44":
                    ErrorDescription = "حساب سرمايه گذاري به کارت متصل نيست";
                    break;
                case "51":
                    ErrorDescription = "موجودي ناکافي";       
                    break;
                case "52":
                    ErrorDescription = "حسابي به کارت متصل نيست";       
                    break;
                case "53":
                    ErrorDescription = "حساب ذخيره به کارت متصل نيست";       
                    break;
                case "54":
                    ErrorDescription = "کارت منقضي شده";
                    break;
                case "55":
                    ErrorDescription = "رمز نامعتبر"; 
                    break;
                case "56":
                    ErrorDescription = "کارت نامعتبر";       
                    break;
                case "57":
                    ErrorDescription = "عمليات غيرمجاز پذيرنده";       
                    break;
                case "58":
                    ErrorDescription = "عمليات غيرمجاز دارنده کارت";       
                    break;
                case "59":
                    ErrorDescription = "کارت مظنون به تقلب";       
                    break;
                case "61":
                    ErrorDescription = "سقف مبلغ رعايت نشده";       
                    break;
                case "62":
                    ErrorDescription = "کارت محدود شده";       
                    break;
                case "63":
                    ErrorDescription = "مواردامنيتي نقض شده";       
                    break;
                case "64":
                    ErrorDescription = "ميلغ تراکنش اصلي نامعتبر";       
                    break;
                case "65":
                    ErrorDescription = "تعداد تراکنشها بيشتر ازحد مجاز";       
                    break;
                case "75":
                    ErrorDescription = "تعداد رمز نامعتبربيشتر ازحد مجاز";
                    break;
                case "77":
                    ErrorDescription = "تاريخ تراکنش  مالي نامعتبر";       
                    break;
                case "78":
                    ErrorDescription = "کارت غيرفعال";       
                    break;
                case "79":
                    ErrorDescription = "مشکل در حساب کارت";       
                    break;
                case "80":
                    ErrorDescription = "تراکنش ناموفق";       
                    break;
                case "83":
                    ErrorDescription = "سرويس دهنده يا شاپرک غيرفعال";       
                    break;
                case "84":
                    ErrorDescription = "پاسخی از بانک صادر کننده دریافت نشد";       
                    break;
                case "86":
                    ErrorDescription = "بانک صادرکننده غيرفعال";       
                    break;
                case "87":
                    ErrorDescription = "خطاي دروني مرکز";       
                    break;
                case "88":
                    ErrorDescription = "خطاي دروني مرکز";       
                    break;
                case "89":
                    ErrorDescription = "خطاي دروني مرکز";       
                    break;
                case "90":
                    ErrorDescription = "سيستم درحال تسويه پايان روز";       
                    break;
                case "91":
                    ErrorDescription = "صادرکننده کارت يا شاپرک غيرفعال";
                    break;
                case "92":
                    ErrorDescription = "قطع ارتباط با صادرکننده";      
                    break;
                case "93":
                    ErrorDescription = "تراکنش ناموفق";       
                    break;
                case "94":
                    ErrorDescription = "ارسال تکراري";       
                    break;
                case "96":
                    ErrorDescription = "اشکال درعملکرد سيستم";       
                    break;
                case "97":
                    ErrorDescription = "تغيير کليد غيرفعال. بعدا تلاش کنيد";       
                    break;
                case "99":
                    ErrorDescription = "خطاي ناشناخته";       
                    break;
                default:
                    ErrorDescription = "خطای ناشناخته";
                    break;
            }
            return ErrorDescription;
        }

        /// <summary>
        /// Returns the 88 JSON and moves state to send_88 only from the start state; in any other
        /// state it returns "NOK". Both callers reset state to start first.
        /// </summary>
        private string SendTcpMessage88()
        {
            if (state == State.start)
            {
                var message88 = new FrameEnvelope()
                {
                    ETX = "03",
                    MessageLen = "0072",
                    MessageId = "88",
                    STX = "02",
                    LRC = "u"
                };

                state = State.send_88;

                return JsonConvert.SerializeObject(message88);

            }
            return "NOK";
        }

        /// <summary>
        /// TCP form of message 89; the amount is the only value that changes between calls.
        /// </summary>
        private string tcpSendMessage89(string amount)
        {
            var message89 = new BillPaymentRequest()
            {
                STX = "02",
                MessageLen = "0403",
                MessageID = "89",
                RequestType = "01",
                ProcessCode = "000000",
                CodePage = "01",
                PrintType = "02",
                ServiceCode = "01",
                SpentAmount = amount,
                DiscountAmount = "",
                InvoiceCount = "",
                InvoiceNo = "",
                BillID = "",
                PaymentID = "",
                Tel = "",
                NationalID = "",
                Name = "",
                AccNO = "",
                ChargeID = "1141",
                Other = "",
                PrintDescription = "F1=Irancell,F2 = 10000",
                ETX = "03",
                LRC = "&"
            };

            return JsonConvert.SerializeObject(message89);
        }

        /// <summary>
        /// Fills the shared ResJson from a 90 reply, with SpentAmount taken from the requested
        /// amount. Malformed JSON throws from Json.NET, and the text "null" gives a null msg, which
        /// throws on the next line.
        /// </summary>
        private ResponseJson tcpConvertToJson(string message)
        {
            PaymentResponse msg = JsonConvert.DeserializeObject<PaymentResponse>(message);

            ResJson.CardNo = msg.CardNo;
            ResJson.Date = msg.Date;
            ResJson.MerchantNo = msg.MerchantNo;
            ResJson.RRN = msg.RRN;
            ResJson.Time = msg.Time;
            ResJson.ResponseCode = msg.ResponseCode;
            ResJson.TermNo = msg.TermNo;
            ResJson.SpentAmount = amount;
            ResJson.ProcessCode = msg.ProcessCode;
            ResJson.TraceNo = msg.TraceNo;
            ResJson.ResponseCode = msg.ResponseCode;

            return ResJson;

        }


        /// <summary>
        /// Builds the ECR request from two records, order number (01CF) and amount (02CF). For
        /// example, an empty order and the amount "1000" give "404040" + "02CF0431303030" +
        /// "404040": the empty order has len 0 and is left out. The length counts characters, which
        /// equals the byte count only for ASCII text.
        /// </summary>
        private byte[] sendAmount(string amount, string OrderNo)
        {
            TlvField[] tlv = new TlvField[2];

            tlv[0].tag = "01CF";
            tlv[0].value = OrderNo;
            tlv[0].len = tlv[0].value.Length;

            tlv[1].tag = "02CF";
            tlv[1].value = amount;
            tlv[1].len = tlv[1].value.Length;

            string v = TlvToString(tlv);
            SaveLog("Ecr req= " + v);


            return FromHex(v);
        }
        /// <summary>
        /// Removes dashes, so BitConverter.ToString output is accepted; for example, "40-40-40"
        /// gives {0x40, 0x40, 0x40}. An odd length drops the last character. A pair that is not hex
        /// logs the error, and the remaining bytes stay zero.
        /// </summary>
        private byte[] FromHex(string hex)
        {
            hex = hex.Replace("-", "");
            byte[] raw = new byte[hex.Length / 2];
            try
            {
                for (int i = 0; i < raw.Length; i++)
                {
                    raw[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
                }
            }
            catch (Exception e)
            {
                SaveLog("FromHex = " + e.Message);
            }

            return raw;
        }
        /// <summary>
        /// Each ASCII byte becomes uppercase hex without padding, so "1" gives "31" but a byte
        /// below 0x10 gives one character, such as 0x0A giving "A". Non-ASCII characters encode as
        /// '?' and give "3F".
        /// </summary>
        private string StringToHexString(string str1)
        {
            byte[] ba = Encoding.ASCII.GetBytes(str1);
            string hexString = "";
            try
            {
                foreach (Byte b in ba)
                {
                    hexString += b.ToString("X");
                }
            }
            catch (Exception e)
            {
                SaveLog("StringToHexString = " + e.Message);
            }

            return hexString;
        }

        /// <summary>
        /// Writes "@@@" in hex, then each record as tag, the length as two uppercase hex digits (12
        /// gives "0C") and the value in hex, then "@@@" again. Records with len 0 are left out.
        /// </summary>
        private string TlvToString(TlvField[] tLVs)
        {
            string hex = "";
            try
            {
                hex += (StringToHexString("@@@"));
                for (int i = 0; i < tLVs.Length; i++)
                {
                    if (tLVs[i].len > 0)
                    {
                        hex += (tLVs[i].tag);
                        hex += (tLVs[i].len.ToString("X").PadLeft(2, '0'));
                        hex += (StringToHexString(tLVs[i].value));
                    }
                }
                hex += (StringToHexString("@@@"));
            }
            catch (Exception e)
            {
                SaveLog("TlvToString = " + e.Message);
            }

            return hex;
        }
        // convert byte[] to hex string
        private string ByteArrayToString(byte[] ba)
        {
            // Two lowercase digits per byte, so {0x40, 0x0A} gives "400a"; StringToHexString
            // instead writes uppercase digits without padding.
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            try
            {
                foreach (byte b in ba)
                {
                    hex.AppendFormat("{0:x2}", b);
                }
            }
            catch (Exception e)
            {
                SaveLog("ByteArrayToString = " + e.Message);
            }

            return hex.ToString();
        }

        /// <summary>
        /// Numbers the days from Saturday as 1 through Friday as 7; any other text gives "10".
        /// DayOfWeek.ToString returns the English enum names whatever the culture, so the cases
        /// always match for those values.
        /// </summary>
        private string DayNumberOfWeek(string dayName)
        {
            string today = "10";
            switch (dayName)
            {
                case "Saturday":
                    today = "1";
                    break;
                case "Sunday":
                    today = "2";
                    break;
                case "Monday":
                    today = "3";
                    break;
                case "Tuesday":
                    today = "4";
                    break;
                case "Wednesday":
                    today = "5";
                    break;
                case "Thursday":
                    today = "6";
                    break;
                case "Friday":
                    today = "7";
                    break;
                default:
                    break;
            }
            return today;
        }

        /// <summary>
        /// Opens the file with exclusive sharing; an IOException counts as locked.
        /// FileNotFoundException derives from IOException, so a missing file also returns true,
        /// while other exceptions reach the caller.
        /// </summary>
        protected virtual bool IsFileLocked(string str)
        {
            try
            {

                using (FileStream stream = File.Open(str, FileMode.Open))
                {
                    stream.Close();
                }
            }
            catch (IOException)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Does nothing while the marker file exists. Otherwise it logs to log1.txt through
        /// log7.txt, one file per weekday, whose first line holds the date written as year, month
        /// and day. When that line differs from today, for example the same weekday one week later,
        /// the file is recreated, so each file holds one day and the set cycles weekly.
        /// </summary>
        private void SaveLog(string str) // write log file
        {
            if (File.Exists("NoLogForTorlaTia.txt"))
                return;

            String toDay = DateTime.Now.Year.ToString() + DateTime.Now.Month.ToString().PadLeft(2, '0') + DateTime.Now.Day.ToString().PadLeft(2, '0');
            String toDayFile = "log" + DayNumberOfWeek(DateTime.Now.DayOfWeek.ToString()) + ".txt";
            String fileDate = "";
            if (!File.Exists(toDayFile))
            {
                using (StreamWriter SW = File.CreateText(toDayFile))
                {
                    SW.WriteLine(toDay);
                    String log = DateTime.Now.TimeOfDay + " : " + str;
                    SW.WriteLine(log);
                    SW.Close();
                }
            }
            else
            {
                using (StreamReader SR = new StreamReader(toDayFile))
                {
                    fileDate = SR.ReadLine();
                    SR.Close();
                }
                // A failed append is ignored, while a failed create in the other branches reaches
                // the caller of SaveLog.
                if (fileDate == toDay)
                {
                    try
                    {
                        using (StreamWriter SW = File.AppendText(toDayFile))
                        {
                            String log = DateTime.Now.TimeOfDay + " : " + str;
                            SW.WriteLine(log);
                            SW.Close();
                        }
                    }
                    catch (Exception)
                    {


                    }
                }
                else
                {
                    using (StreamWriter SW = File.CreateText(toDayFile))
                    {
                        SW.WriteLine(toDay);
                        String log = DateTime.Now.TimeOfDay + " : " + str;
                        SW.WriteLine(log);
                        SW.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Expects date text whose last two characters are the day. For a day past the 7th, it
        /// deletes files named by the first six characters plus "00" to "30", looked up in the
        /// working directory without an extension.
        /// </summary>
        private void RemoveLastFile(string today)
        {
            int day = int.Parse(today.Substring(6));
            if (day > 7)
            {
                string toDayMonth = today.Substring(0, 6);
                for (int i = 0; i < 31; i++)
                {
                    string tmp = toDayMonth + i.ToString().PadLeft(2, '0');
                    if (File.Exists(tmp))
                    {
                        File.Delete(tmp);
                    }
                }
            }
        }

        /// <summary>
        /// Sends one ICMP echo with a one-second timeout; any exception, such as an unknown host
        /// name, counts as unreachable.
        /// </summary>
        private bool PingPos(string posIpAddress)
        {
            using (var ping = new Ping())
            {
                try
                {
                    var reply = ping.Send(posIpAddress, 1000);
                    return reply.Status == IPStatus.Success;
                }
                catch
                {
                    return false;
                }
            }
        }
    }
}
