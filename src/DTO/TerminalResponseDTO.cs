/*
 * Wraps a terminal callback whose JsonResult is itself a JSON string, which Pay parses a second
 * time.
 */
namespace LormeDor.Plugins.CalleLio.DTO
{
    public class TerminalResponseDTO
    {
        public string JsonResult { get; set; }
    }
}
