/*
 * Starts external packer executables as child processes, connects each back over a loopback TCP
 * socket, and forwards pack requests to them as asynchronous remote calls. PersistentPackerManager
 * holds the configured packers by name and hands them out. Each packer's settings come from an XML
 * node through Read before any connection is made. A packer connects lazily through
 * EnsureConnection when a pack request arrives, or eagerly through StartAllPackers, and Disconnect
 * shuts the child down. The connection and process state of each packer is guarded by locking on
 * the packer object.
 */
using RENNOTIX.Tools.Base;
using static RENNOTIX.Tools.Base.Win32;
using RENNOTIX.Tools.Connection;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Trace;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml;

namespace RENNOTIX.Tools.Build
{
    public class PersistentPacker
    {
        public bool IsReentrant { 
            get { return isReentrant; }
        }

        /// <summary>
        /// Throws NullReferenceException when no process is held; callers below catch that to
        /// detect the case.
        /// </summary>
        public int Pid { get { return packerProcess.Id; } }
        public bool IsConnected { get { return connection != null && connection.Connected; } }

        public string Name { get { return name; } }

        public int NonReentrantID { get { return nonReentrantid; } }
        /// <summary>
        /// Called by PersistentPackerManager.AddPacker; reentrant packers keep the initial -1.
        /// </summary>
        internal void SetNonReentrantID(int id) { nonReentrantid = id; }

        public void Connect()
        {
            lock (this)
            {
                G2Debug.Assert(!IsConnected);

                // References to a dropped connection and its process are cleared so a new packer
                // is spawned in their place.
                if (connection != null)
                {

                    packerProcess = null;
                    connection = null;
                }

                Socket acceptSocket =
                    new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                // Port 0 lets the OS choose a free loopback port, and the socket listens before
                // the spawn so the child can connect back as soon as it starts.
                acceptSocket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
                acceptSocket.Listen(1);

                // The chosen port goes on the command line, e.g. port 50123 gives "-ao CON_PORT
                // 50123", followed by the project path and "Reentrant" or "NonReentrant".
                int thisPort = ((IPEndPoint)acceptSocket.LocalEndPoint).Port;

                StringBuilder args = new StringBuilder();
                args.Append("-ao CON_PORT " + thisPort.ToString());
                // The packer works on this process's project.
                args.Append(" -ao ProjectPath \"" + ProjectPath.Path + "\"");
                args.Append(" ");
                args.Append(isReentrant ? "Reentrant" : "NonReentrant");

                string packerFullPath = Path.Combine(BuildPath.Path, exeFile);

                packerProcess = new ProcessSpawner(packerFullPath)
                    .CommandLine(args.ToString())
                    .NoWindow()
                    .Spawn();

                G2Debug.Assert(packerProcess != null,
                    "failed to start persistent packers, have you built the configuration you're running? check if persistentpacker.exe and cspersistentpacker.exe exist in the binaries folder.");

                ServerConnection listenConnection = new ServerConnection(acceptSocket);

                // Blocks until the spawned packer connects to the listening socket.
                connection = listenConnection.Accept();

                try
                {
                    Singleton<RemoteCallManager>.Instance.RegisterIncomingRemoteSite(
                        connection, "PersistenPacker_" + name);
                }
                catch (RemoteCallException rce)
                {
                    // On registration failure the process and connection are dropped so
                    // IsConnected is false and a later EnsureConnection retries; the
                    // ApplicationException thrown here is what PackResourceAsync reports through
                    // onCompletion.
                    packerProcess = null;
                    DisposableUtil.DisposeAndNull(ref connection);
                    throw new ApplicationException(
                        string.Format("Failed to connect to persistent-packer {0} : {1}", name ?? "anon", rce.Message), rce);
                }
            }
        }

        public void Disconnect()
        {
            lock (this)
            {
                // The connection is closed before waiting; the process is then polled every 100 ms
                // for up to 5 seconds and killed only if it is still running.
                DisposableUtil.DisposeAndNull(ref connection);

                if (packerProcess != null)
                {
                    DateTime waitStart = DateTime.Now;

                    while (!packerProcess.HasExited && (DateTime.Now - waitStart) < TimeSpan.FromSeconds(5))
                        System.Threading.Thread.Sleep(100);

                    if (!packerProcess.HasExited)
                    {
                        TraceSink.TraceWarning("ResourceServer", "Timeout during persistent packer disconnect, killing process");
                        try
                        {
                            packerProcess.Kill();
                        }
                        catch (System.ComponentModel.Win32Exception e)
                        {
                            // A failed kill is only logged, and the process reference is still
                            // cleared below.
                            TraceSink.TraceWarning("ResourceServer", "Process kill failed unexpectedly: " + e.Message);
                        }
                    }

                    packerProcess = null;
                }
            }
        }

        public void EnsureConnection()
        {
            lock (this)
            {
                // Connect takes the same lock again; C# monitors are reentrant, so the nested lock
                // does not deadlock.
                if (!IsConnected)
                    Connect();
            }
        }

        /// <summary>
        /// Either onCompletion fires synchronously with a failure, or onStarted receives the
        /// packer's pid and onCompletion fires later from the remote-call completion handler.
        /// </summary>
        public void PackResourceAsync(string packerComponent,
                                ResourceID source, ResourceID target, Dictionary<string, string> options,
                                Action<int> onStarted,
                                Action<bool, string, string> onCompletion)
        {
            try
            {
                EnsureConnection();
            }
            catch (ApplicationException ae)
            {
                // This error occurs if the packer could not be (re)connected.
                onCompletion(false, ae.Message, ae.Message);
                return;
            }

            try
            {
                // A NullReferenceException here, such as Pid reading a missing process or a null
                // onStarted, disconnects the packer and reports failure instead of issuing the
                // call.
                onStarted(this.Pid);
            }
            catch (NullReferenceException nre)
            {
                Disconnect();
                onCompletion(false, nre.Message, nre.Message);
                return;
            }

            // Arguments are sent positionally as component, source, target, options.
            Singleton<RemoteCallManager>.Instance.BeginCall(connection, "PackResource",
                    new RemoteCallManager.RemoteCallCompleteHandler
                    (
                        delegate (object result_, bool failed)
                        {
                            // Without a result the completion reports success false, empty output
                            // and "no result received".
                            bool success = false;
                            string output = "";
                            string errorMessage = "no result received";

                            if (result_ != null)
                            {
                                // A non-null result is read as a dictionary with success, output
                                // and errorMessage entries.
                                Dictionary<string, object> result = result_ as Dictionary<string, object>;
                                success = (bool)result["success"];
                                output = (string)result["output"];
                                errorMessage = (string)result["errorMessage"];
                            }

                            onCompletion(success, output, errorMessage);
                        }
                    ),
                    new object[] { packerComponent, source, target, options });
        }

        public void Read(XmlNode node)
        {
            name = XmlUtil.GetRequiredAttribute(node, "name");

            // Only the exact lowercase string "true" makes a packer reentrant; "True" or any other
            // value gives non-reentrant.
            isReentrant = (XmlUtil.GetRequiredAttribute(node, "isReentrant") == "true");
            // The Exe child is optional in the XML; when it is absent, exeFile is an empty string.
            exeFile = XmlUtil.ReadNode(node, "Exe");
        }

        ~PersistentPacker()
        {
            // Kills a child that is still running and disposes the connection when Disconnect was
            // never called.
            if (packerProcess != null && !packerProcess.HasExited)
                packerProcess.Kill();
            DisposableUtil.DisposeAndNull(ref connection);
        }

        private int nonReentrantid = -1;

        private string name;
        private bool isReentrant;
        private string exeFile;

        private Connection.Connection connection;
        private Process packerProcess;
    }

    public class PersistentPackerManager
    {
        public static PersistentPackerManager Instance {
            get { return InternalInstance.Instance; }
        }

        public void AddPacker(PersistentPacker packer)
        {
            if (packer.IsReentrant == false)
            {
                // Non-reentrant packers get consecutive IDs in registration order: the first gets
                // 0, the second 1, and NonReentrantPackerCount ends at their total.
                packer.SetNonReentrantID(nonReentrantPackerCount++);
            }
            // Dictionary.Add throws ArgumentException on a duplicate packer name.
            packers.Add(packer.Name, packer);
        }

        public PersistentPacker GetPacker(string packerName)
        {
            PersistentPacker packer;
            if (!packers.TryGetValue(packerName, out packer))
            {
                // When the name is absent, packer keeps the null that TryGetValue assigned, after
                // the debug failure is raised.
                G2Debug.Fail(string.Format("Persistent packer: {0} not found. Check the PersistentPacker name in the build-rules file.", packerName));
            }
            return packer;
        }

        public PersistentPacker GetPackerFromPid(int pid)
        {
            foreach (var packer in packers.Values)
            {
                // Reading Pid on a packer with no process throws, so such packers are skipped.
                try
                {
                    // Returns null when no packer with a live process has that process id.
                    if(packer.Pid == pid)
                    {
                        return packer;
                    }
                }
                catch (NullReferenceException)
                {
                }
            }
            return null;
        }

        public void StartAllPackers()
        {
            foreach(KeyValuePair<string, PersistentPacker> packer in packers)
            {
                // Packers connect one after another; an exception from one stops the loop and
                // leaves later packers unconnected.
                packer.Value.EnsureConnection();
            }
        }

        public void StopAllPackers()
        {
            foreach(KeyValuePair<string, PersistentPacker> packer in packers)
            {
                // Each Disconnect can wait up to 5 seconds, so stopping three slow packers may
                // take about 15 seconds.
                packer.Value.Disconnect();
            }
        }

        private class InternalInstance
        {
            /// <summary>
            /// The explicit static constructor stops the field initializer from running early, so
            /// the manager is created on first access to Instance, and CLR type initialization runs
            /// it only once.
            /// </summary>
            static InternalInstance() { }
            internal static readonly PersistentPackerManager Instance = new PersistentPackerManager();
        }

        public int NonReentrantPackerCount { get { return nonReentrantPackerCount; } }

        private Dictionary<string, PersistentPacker> packers =
            new Dictionary<string, PersistentPacker>();

        private int nonReentrantPackerCount = 0;
    }
}
