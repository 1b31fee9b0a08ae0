/*
 * Holds a connection status reply; every field, IsConnected included, is a string, so callers
 * compare text, not booleans.
 */
namespace LormeDor.Plugins.CalleLio.DTO
{
    public class ConnectInfoDTO
    {
        public string IsConnected { get; set; }

        public string ConnectionMode { get; set; }

        public string Status { get; set; }

        public string Message { get; set; }

        public string Event { get; set; }
    }
}
