/*
 * Defines the JSON messages sent to the terminal service for connection handling. Each class
 * carries Event "CONNECTION", and every class except DefaultRequest also fixes its Operation, so a
 * new instance already names its action. Callers fill only the variable parts, such as address and
 * port or ComName. Json.NET writes public fields and properties alike under their JsonProperty
 * names.
 */
using Newtonsoft.Json;
namespace LormeDor.Plugins.CalleLio.ConnectionsRequest
{
    public class ConnectTCPRequest
    {
        [JsonProperty("IpAddress")]
        public string IpAddress { get; set; }

        /// <summary>
        /// Port is the only non-string value here, so it serializes as a JSON number (8080, not
        /// "8080"), while the COM and terminal settings go out as strings such as "38400".
        /// </summary>
        [JsonProperty("Port")]
        public uint Port { get; set; }

        [JsonProperty("Event")]
        public string Event = "CONNECTION";

        [JsonProperty("Operation")]
        public string Operation = "CONNECT";

        [JsonProperty("ConnectionMode")]
        public string ConnectionMode = "TCP";
    }

    public class ConnectCOMRequest
    {
        [JsonProperty("ComName")]
        public string ComName { get; set; }

        [JsonProperty("Event")]
        public string Event = "CONNECTION";

        [JsonProperty("Operation")]
        public string Operation = "CONNECT";

        [JsonProperty("ConnectionMode")]
        public string ConnectionMode = "COM";

        [JsonProperty("BraudRate")]
        public string BraudRate = "38400";

        [JsonProperty("DataBits")]
        public string DataBits = "8";

        [JsonProperty("Parity")]
        public string Parity = "none";
    }

    public class DefaultRequest
    {
        [JsonProperty("Event")]
        public string Event = "CONNECTION";

        /// <summary>
        /// Operation has no default, so if it is left unset it is written as "Operation": null,
        /// because Json.NET includes nulls by default.
        /// </summary>
        [JsonProperty("Operation")]
        public string Operation { get; set; }
    }


    public class SetTerminalSettingsRequest
    {
        [JsonProperty("Event")]
        public string Event = "CONNECTION";

        [JsonProperty("Operation")]
        public string Operation = "SET_TERMINAL_SETTINGS";

        [JsonProperty("Menu")]
        public string Menu = "1";

        [JsonProperty("PrintSettings")]
        public string PrintSettings = "0";

        [JsonProperty("BraudRate")]
        public string BraudRate = "38400";
    }

    public class DisonnectTCPRequest
    {
        [JsonProperty("Event")]
        public string Event = "CONNECTION";

        [JsonProperty("Operation")]
        public string Operation = "DISCONNECT";
    }
}
