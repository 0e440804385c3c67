/*
 * Looks up process names by id through a cache, and returns the current process id, the machine
 * name and a fixed platform tag.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace RENNOTIX.Tools.Base
{
    public static class ProcessUtilities
    {
        public static string GetProcessName(int pid)
        {
            lock(processNames)
            {
                if (processNames.ContainsKey(pid))
                    return processNames[pid];
            }

            // -1 stands for the current process and is never stored in the cache.
            if(pid == -1)
                return Process.GetCurrentProcess().ProcessName;

            string name = null;
            try
            {
                name = Process.GetProcessById(pid).ProcessName;
            }
            catch(ArgumentException)
            {
                // GetProcessById throws ArgumentException for an id with no running process; this
                // placeholder is cached too, so that id keeps the name on later calls.
                name = "<exited>";
            }

            lock(processNames)
                processNames[pid] = name;

            return name;
        }

        public static int GetCurrentProcessID()
        {
            return Process.GetCurrentProcess().Id;
        }

        public static string GetPlatformName()
        {
            return "pc";               
        }

        public static string GetHostName()
        {
            return System.Environment.MachineName;
        }

        private static Dictionary<int, string> processNames = new Dictionary<int, string>(); 
    }
}
