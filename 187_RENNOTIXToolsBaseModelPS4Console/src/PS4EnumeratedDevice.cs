using System.Net;

namespace RENNOTIX.ToolsBase.Model.PS4ConsoleAutomation
{
    /// <summary>
    /// A dev kit the PS4 Target Manager lists.
    /// </summary>
    public class PS4EnumeratedDevice
    {
        public IPAddress IpAddress { get; set; }

        public string DeviceName { get; set; }
    }
}
