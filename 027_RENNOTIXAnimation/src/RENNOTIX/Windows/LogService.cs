/*
 * Exported so composition can supply it. Both logging methods have empty bodies, so messages and
 * exceptions are discarded.
 */
using System;
using System.ComponentModel.Composition;
using RENNOTIX.Animation.Model;
using RENNOTIX.ComponentModel.Composition;
using RENNOTIX.Tools.G2Utility;
using Newtonsoft.Json.Linq;
using RENNOTIX.Tools.Resource;

namespace RENNOTIX.Windows
{
    [Export]
    public class LogService
    {
        public void LogMessage(string message)
        {
        }

        public void LogException(string message, Exception innerException, bool showDialog = false)
        {
        }
    }
}
