// Stand-in for the local bridge program and the card terminal behind it: a WebSocket server on
// the loopback address that answers the plug-in's requests from their own values. It opens no
// COM or TCP port and connects nowhere; the terminal holds one test card with a balance.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Bridge
{
    public class BridgeServer
    {
        private const string CardNumber = "4761739001010119";
        private readonly TcpListener _listener;
        private readonly object _terminal = new object();
        private decimal _balance;
        private int _stan;
        private int _batchCount;
        private decimal _batchTotal;
        private readonly TimeSpan _cardDelay;

        /// <param name="cardDelay">How long the customer takes to present the card for a purchase.</param>
        public BridgeServer(int port, decimal balance, TimeSpan cardDelay = default)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _balance = balance;
            _cardDelay = cardDelay;
        }

        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 5000;
            var balance = args.Length > 1 ? decimal.Parse(args[1], CultureInfo.InvariantCulture) : 1000.00m;
            new BridgeServer(port, balance).Start();
            Console.WriteLine($"Bridge stand-in listening on ws://localhost:{port}/messages, card balance {balance}");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    var client = await _listener.AcceptTcpClientAsync();
                    _ = Task.Run(() => Serve(client));
                }
            });
        }

        private async Task Serve(TcpClient client)
        {
            try
            {
                var stream = client.GetStream();
                var key = ReadUpgradeRequest(stream);
                var accept = Convert.ToBase64String(SHA1.Create().ComputeHash(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
                var response = Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n");
                stream.Write(response, 0, response.Length);
                var socket = WebSocketProtocol.CreateFromStream(stream, true, null, TimeSpan.FromSeconds(30));
                var buffer = new byte[4096];
                var message = new MemoryStream();
                while (socket.State == WebSocketState.Open)
                {
                    var result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    if (result.MessageType == WebSocketMessageType.Close)
                        break;
                    message.Write(buffer, 0, result.Count);
                    if (!result.EndOfMessage)
                        continue;
                    var text = Encoding.UTF8.GetString(message.ToArray());
                    message.SetLength(0);
                    Console.WriteLine("REQUEST  " + text);
                    foreach (var reply in Answer(text))
                    {
                        Console.WriteLine("REPLY    " + reply);
                        await socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(reply)), WebSocketMessageType.Text, true, CancellationToken.None);
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is WebSocketException)
            {
                Console.WriteLine("Connection closed: " + ex.Message);
            }
            finally
            {
                client.Close();
            }
        }

        private static string ReadUpgradeRequest(Stream stream)
        {
            var head = new StringBuilder();
            while (!head.ToString().EndsWith("\r\n\r\n"))
            {
                var b = stream.ReadByte();
                if (b < 0)
                    throw new IOException("Connection closed during the handshake");
                head.Append((char)b);
            }
            return head.ToString().Split(new[] { "\r\n" }, StringSplitOptions.None)
                .First(line => line.StartsWith("Sec-WebSocket-Key:", StringComparison.OrdinalIgnoreCase))
                .Substring("Sec-WebSocket-Key:".Length).Trim();
        }

        private IEnumerable<string> Answer(string text)
        {
            JObject request;
            try
            {
                request = JObject.Parse(text);
            }
            catch (JsonReaderException ex)
            {
                return new[] { Reply(new { Status = "OnError", Message = ex.Message }) };
            }
            var operation = $"{request["Event"]}/{request["Operation"]}";
            lock (_terminal)
            {
                switch (operation)
                {
                    case "CONNECTION/CONNECT":
                        return new[] { Connect(request) };
                    case "TRANSACTION/PURCHASE":
                        return new[] { WriteSuccess(request), Purchase(request) };
                    case "TRANSACTION/RECONCILIATION":
                        return new[] { WriteSuccess(request), Reconcile() };
                    default:
                        return new[] { Reply(new { Event = (string)request["Event"], Operation = (string)request["Operation"], Status = "OnError", Message = "Unsupported request " + operation }) };
                }
            }
        }

        private static string Connect(JObject request)
        {
            var mode = (string)request["ConnectionMode"];
            var target = mode == "TCP" ? $"{request["IpAddress"]}:{request["Port"]}" : (string)request["ComName"];
            return Reply(new { IsConnected = "True", ConnectionMode = mode, Status = "CONNECTED", Message = $"Terminal connected via {mode} {target}", Event = "CONNECTION" });
        }

        private static string WriteSuccess(JObject request) =>
            Reply(new { Event = "TRANSACTION", Operation = (string)request["Operation"], Status = "WRITE_SUCCESS" });

        private string Purchase(JObject request)
        {
            Thread.Sleep(_cardDelay);
            var amount = decimal.Parse((string)request["Amount"], CultureInfo.CurrentCulture);
            var ecrNumber = (string)request["ECRNumber"];
            if (amount > _balance)
                return Reply(new { Event = "TRANSACTION", Operation = "PURCHASE", Status = "DECLINED", ECRNumber = ecrNumber, Message = "Insufficient funds" });

            _balance -= amount;
            _batchCount++;
            _batchTotal += amount;
            _stan++;
            var approvalCode = _stan.ToString("D6");
            var scheme = SchemeOf(CardNumber);
            var masked = CardNumber.Substring(0, 6) + new string('*', CardNumber.Length - 10) + CardNumber.Substring(CardNumber.Length - 4);
            string Receipt(string copy) => ReceiptHtml(copy, amount.ToString(CultureInfo.CurrentCulture), ecrNumber, masked, scheme, approvalCode, (string)request["AppId"]);
            var jsonResult = new
            {
                CardScheme = scheme,
                PrimaryAccountNumber = masked,
                CardAcceptorName = "TEST MERCHANT|RIYADH|" + scheme,
                HtmlReceiptForCustomer = Receipt("CUSTOMER COPY"),
                HtmlReceiptForRetailer = Receipt("MERCHANT COPY"),
            };
            return Reply(new { Event = "TRANSACTION", Operation = "PURCHASE", Status = "APPROVED", ECRReferenceNumber = ecrNumber, JsonResult = JsonConvert.SerializeObject(jsonResult) });
        }

        private string Reconcile()
        {
            var reply = Reply(new { Event = "TRANSACTION", Operation = "RECONCILIATION", Status = "APPROVED", PurchaseCount = _batchCount, PurchaseTotal = _batchTotal.ToString(CultureInfo.CurrentCulture) });
            _batchCount = 0;
            _batchTotal = 0;
            return reply;
        }

        private static string SchemeOf(string cardNumber)
        {
            switch (cardNumber[0])
            {
                case '3': return "AMEX";
                case '4': return "VISA";
                case '5': return "MASTERCARD";
                default: return "MADA";
            }
        }

        /// <summary>
        /// The slip layout that the plug-in's PrintCheque reads once the HTML is flattened:
        /// 4 centred header lines, a label and value pair on lines 4-7, 7 single lines,
        /// 12 label and value pairs, then 7 centred footer lines: 46 lines in all.
        /// </summary>
        private static string ReceiptHtml(string copy, string amount, string ecrNumber, string masked, string scheme, string approvalCode, string appId)
        {
            var now = DateTime.Now;
            var lines = new[]
            {
                "TEST MERCHANT", "RIYADH", "PURCHASE", copy,
                "DATE", now.ToString("dd/MM/yyyy"), "TIME", now.ToString("HH:mm:ss"),
                scheme, masked, "CONTACTLESS", "", "NO CARDHOLDER VERIFICATION", "", "",
                "AMOUNT", amount, "ECR NO", ecrNumber, "APPROVAL CODE", approvalCode, "STAN", approvalCode,
                "RRN", now.ToString("yyMMdd") + approvalCode, "RESPONSE CODE", "000", "RESULT", "APPROVED",
                "CARD", masked, "SCHEME", scheme, "APP ID", appId, "TERMINAL ID", "00000001", "MERCHANT ID", "000000000000001",
                "APPROVED", "THANK YOU", "", "PLEASE RETAIN", "THIS RECEIPT", "", copy,
            };
            return "<html><head><style>p { margin: 0 }</style></head><body>" + string.Concat(lines.Select(line => "<p>" + line + "</p>")) + "</body></html>";
        }

        private static string Reply(object reply) => JsonConvert.SerializeObject(reply);
    }
}
