// Stands in for WiX DTF's Session (Microsoft.Deployment.WindowsInstaller is not served): the
// installer session a custom action gets. Windows Installer is a host that is not here, so the
// session holds its properties itself and writes its log lines to the console and to Messages.
using System;
using System.Collections.Generic;

namespace Microsoft.Deployment.WindowsInstaller
{
    public class Session
    {
        private readonly Dictionary<string, string> properties = new Dictionary<string, string>();

        /// <summary>
        /// Messages written with Log, in order.
        /// </summary>
        public List<string> Messages { get; } = new List<string>();

        /// <summary>
        /// An unset property reads as the empty string, as in Windows Installer.
        /// </summary>
        public string this[string property]
        {
            get
            {
                string value;
                return properties.TryGetValue(property, out value) ? value : string.Empty;
            }
            set { properties[property] = value ?? string.Empty; }
        }

        public void Log(string msg)
        {
            Messages.Add(msg);
            Console.WriteLine(msg);
        }

        public void Log(string format, params object[] args)
        {
            Log(string.Format(format, args));
        }
    }
}
