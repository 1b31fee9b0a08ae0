/*
 * Holds three string fields of a terminal reply; JsonResult stays as unparsed text.
 */
namespace LormeDor.Plugins.CalleLio.DTO
{
    class AvailablePortsDTO
    {
        public string EventName { get; set; }

        public string JsonResult { get; set; }

        public string Event { get; set; }
    }
}
