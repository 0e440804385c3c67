using System;

namespace RENNOTIX.ToolsBase.Model.PS4ConsoleAutomation
{
    /// <summary>
    /// A process running on a PS4 kit, as "plist" lists it. Equal when all fields are.
    /// </summary>
    public class PS4ProcessProperties : IEquatable<PS4ProcessProperties>
    {
        public int PID { get; set; }

        public int PPID { get; set; }

        public string Name { get; set; }

        public string Path { get; set; }

        public bool Equals(PS4ProcessProperties other)
        {
            return other != null && PID == other.PID && PPID == other.PPID && Name == other.Name && Path == other.Path;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as PS4ProcessProperties);
        }

        public override int GetHashCode()
        {
            return PID ^ (PPID << 16);
        }
    }
}
