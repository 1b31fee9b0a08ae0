/*
 * Holds the WebSocket link to the terminal service at the configured address. Construction
 * connects synchronously, starts a background receive loop, then sends a COM or TCP connect
 * request, which StartWS picks from the settings. The receive loop stores each text reply in
 * CurrentMessage, and approved-transaction replies also in ApprovedCallBackMessage. Callers read
 * these after SendWSRequest has emptied CurrentMessage and sent a request. The socket is a static
 * field, so every instance and SendString share whichever socket was created last.
 */
using LormeDor.Plugins.CalleLio.ConnectionsRequest;
using Newtonsoft.Json;
using Resto.Front.Api;
using System;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace LormeDor.Plugins.CalleLio.Service
{
    public class WebSocketClient
    {
        private static ClientWebSocket _webSocket;
        private readonly string _url = Properties.AppSettings.Default.Address;
        /// <summary>
        /// Holds the last text message received. SendWSRequest empties it before sending, so a
        /// non-empty value afterwards arrived after that send.
        /// </summary>
        public string CurrentMessage;
        /// <summary>
        /// Only replaced when a message contains both APPROVED and ECRReferenceNumber. Nothing here
        /// clears it, so it keeps the latest approval until the next one arrives.
        /// </summary>
        public string ApprovedCallBackMessage;

        private WebSocketClient()
        {
            _webSocket = new ClientWebSocket();
            // Blocks until connected; a failure surfaces as an exception from Wait, which StartWS
            // catches.
            _webSocket.ConnectAsync(new Uri(_url), CancellationToken.None).Wait();
            // The receive loop runs on a pool thread for as long as the socket stays open.
            Task.Run(() => { HandleMessages(); });
        }

        public WebSocketClient(ConnectTCPRequest connectToTcpMessage) : this()
        {
            _webSocket
                .SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(connectToTcpMessage))),
                WebSocketMessageType.Text, true, CancellationToken.None)
                .Wait();
            PluginContext.Log.Info("WebSocketClient instance constructed. Started in TCP mode.");
        }

        public WebSocketClient(ConnectCOMRequest connectToComMessage) : this()
        {
            _webSocket
                .SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(connectToComMessage))),
                WebSocketMessageType.Text, true, CancellationToken.None)
                .Wait();
            PluginContext.Log.Info("WebSocketClient instance constructed. Started in COM mode.");
        }

        public static void StartWS(out WebSocketClient webSocketClient)
        {
            // Stays null if connecting or sending the connect request throws, and the plugin is
            // then shut down.
            webSocketClient = null;
            try
            {
                if (Properties.AppSettings.Default.WorkViaTCP)
                    webSocketClient = new WebSocketClient(new ConnectTCPRequest()
                    {
                        IpAddress = Properties.AppSettings.Default.IpAddress,
                        Port = Properties.AppSettings.Default.Port
                    });
                else
                    webSocketClient = new WebSocketClient(new ConnectCOMRequest() { ComName = Properties.AppSettings.Default.COM });
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"Error when trying to start websocket. Check the websocket settings in the config and restart iikoFront:\n{ex}");
                PluginContext.Operations.AddErrorMessage("Error when trying to start websocket. Check the websocket settings in the config.", RENVOTROPlugin.NotificationSender, TimeSpan.FromSeconds(10));
                PluginContext.Shutdown();
            }

        }

        public void HandleMessages()
        {
            try
            {
                using (var messageStream = new MemoryStream())
                {
                    // The loop ends once the socket leaves the Open state, after which no more
                    // messages are stored.
                    while (_webSocket.State == WebSocketState.Open)
                    {
                        WebSocketReceiveResult result;
                        do
                        {
                            // A message longer than 1024 bytes arrives in several frames, and each
                            // frame is appended to messageStream until EndOfMessage.
                            ArraySegment<byte> segment = WebSocket.CreateClientBuffer(1024, 16);
                            result = _webSocket.ReceiveAsync(segment, CancellationToken.None).Result;

                            messageStream.Write(segment.Array, segment.Offset, result.Count);
                        
                        } while (!result.EndOfMessage);

                        if (result.MessageType == WebSocketMessageType.Text)
                        {
                            // Only text messages are decoded, and only they clear the stream. The
                            // whole accumulated message is decoded at once, so multi-byte UTF-8
                            // characters split across frames stay intact.
                            string currentText = Encoding.UTF8.GetString(messageStream.ToArray());
                            if(currentText.Contains("APPROVED") && currentText.Contains("ECRReferenceNumber"))
                            {
                                ApprovedCallBackMessage = currentText;
                            }
                            PluginContext.Log.Info("MESSAGE FROM RENVOTRO ::: \n" + currentText);
                            CurrentMessage = currentText;
                            ClearBuffer(messageStream);
                        }
                    }
                }
            }
            catch (InvalidOperationException)
            {
                // ReceiveAsync throws this when a second receive is already pending; since the
                // catch is outside the loop, receiving then stops.
                PluginContext.Log.Info("[WS] Tried to receive message while already reading one.");
            }
        }

        /// <summary>
        /// Sends the connect request for the configured mode again on the existing socket; it does
        /// not create or reopen the socket itself.
        /// </summary>
        public void Reconnect()
        {
            ConnectCOMRequest comMode;
            // Reconnects in the configured mode, as StartWS connects.
            if (!Properties.AppSettings.Default.WorkViaTCP)
            {
                comMode = new ConnectCOMRequest()
                {
                    ComName = Properties.AppSettings.Default.COM
                };
                _webSocket
                    .SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(comMode))),
                    WebSocketMessageType.Text, true, CancellationToken.None)
                    .Wait();
            }
            else
            {
                ConnectTCPRequest tcpMode = new ConnectTCPRequest()
                {
                    IpAddress = Properties.AppSettings.Default.IpAddress,
                    Port = Properties.AppSettings.Default.Port
                };
                _webSocket
                    .SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(tcpMode))),
                    WebSocketMessageType.Text, true, CancellationToken.None)
                    .Wait();
            }
        }

        /// <summary>
        /// Returns the send task without waiting, so the caller must await it. It uses the static
        /// socket rather than an instance.
        /// </summary>
        public static Task SendString(string data)
        {
            var encoded = Encoding.UTF8.GetBytes(data);
            var buffer = new ArraySegment<byte>(encoded, 0, encoded.Length);
            return _webSocket.SendAsync(buffer, WebSocketMessageType.Text, true, CancellationToken.None);
        }

        public void ClearBuffer(MemoryStream source)
        {
            // Zeroes the underlying buffer and resets position and length. The next message is
            // then written from offset 0, and no bytes from the previous one are left behind.
            byte[] buffer = source.GetBuffer();
            Array.Clear(buffer, 0, buffer.Length);
            source.Position = 0;
            source.SetLength(0);
        }

        public void SendWSRequest(string message)
        {
            CurrentMessage = string.Empty;
            try
            {
                PluginContext.Log.Info("Sending message: " + message);
                // Send errors are logged and swallowed, so the caller gets no signal of failure
                // beyond the log entry.
                _webSocket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(message)), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"{ex}");
                return;
            }
        }
    }
}
