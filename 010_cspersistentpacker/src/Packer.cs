/*
 * Loads resource packer components named by an "assembly,type" string, caches one instance per
 * name, and exposes packing as the remote function "PackResource". Each call gets a fresh buffer
 * context that gathers the packer's messages and errors. The call returns a dictionary with
 * success, output and errorMessage. When built non-reentrant, a single lock makes pack calls run
 * one at a time, and exceptions become a failed result carrying the crash text.
 */
using RENNOTIX.Tools.Connection;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Threading;
namespace cspersistentpacker
{
    class Packer
    {
        /// <summary>
        /// Null in reentrant mode. Otherwise PackResource holds it around packing, so concurrent
        /// remote calls are serialized.
        /// </summary>
        private object nonReentrantLock;
        /// <summary>
        /// Keyed by the full component string; guarded by locking the dictionary itself in
        /// GetPacker, and each instance is shared by all later calls.
        /// </summary>
        private Dictionary<string, IResourcePacker> packers = new Dictionary<string, IResourcePacker>();

        public Packer(bool reentrant)
        {
            if (!reentrant)
            {
                nonReentrantLock = new object();
            }
            // The AnyThread policy lets calls arrive on several threads at once, which is why the
            // cache is locked and the optional pack lock exists.
            Singleton<RemoteCallManager>.Instance.RegisterFunction("PackResource", new GenericDelegates.Func<Dictionary<string, object>, string, ResourceID, ResourceID, Dictionary<string, string>>(PackResource), "", RemoteCallManager.CallThreadPolicy.AnyThread);
        }

        public Dictionary<string, object> PackResource(string packerComponent, ResourceID source, ResourceID target, Dictionary<string, string> options)
        {
            IResourcePacker packer = GetPacker(packerComponent);
            Dictionary<string, object> ret = new Dictionary<string, object>();
            if (packer == null)
            {
                Console.WriteLine("Unable to create packer component : " + packerComponent);
                ret["success"] = false;
                ret["output"] = "";
                ret["errorMessage"] = "Unable to create packer component : " + packerComponent;
                return ret;
            }
            BufferResourcePackerContext ctx = new BufferResourcePackerContext();
            try
            {
                if (nonReentrantLock != null)
                    Monitor.Enter(nonReentrantLock);
                // The registrar for target is disposed right after the pack call, before the
                // buffers are read.
                using (new ResourceDatabase.PerThreadAncestorRegistrar(target))
                    ret["success"] = packer.PackResource(ctx, source, target, options);
                // Each reported line ends in '\n', so messages "a" then "b" give "a\nb\n".
                ret["output"] = ctx.builder.ToString();
                ret["errorMessage"] = ctx.errorBuilder.ToString();
            }
            catch (Exception ex)
            {
                ret["success"] = false;
                ret["output"] = "";
                // Any partial output collected before the exception is dropped.
                ret["errorMessage"] = string.Format("\nCRASH:\n{0}", ex.ToString());
            }
            finally
            {
                // Same null test as the Enter, so Exit runs only in non-reentrant mode.
                if (nonReentrantLock != null)
                    Monitor.Exit(nonReentrantLock);
            }
            return ret;
        }

        public IResourcePacker GetPacker(string packerComponent)
        {
            lock (packers)
            {
                IResourcePacker packer;
                if (!packers.TryGetValue(packerComponent, out packer))
                {
                    // parts[0] is the assembly file path passed to GetAssemblyName, and parts[1]
                    // is the full type name.
                    var parts = packerComponent.Split(',');
                    var dll_name = parts[0];
                    var type_name = parts[1];
                    var assembly = Assembly.Load(AssemblyName.GetAssemblyName(dll_name));
                    var type = assembly.GetType(type_name);
                    // Nothing is cached here, so a later call with the same string tries the load
                    // again.
                    if (type == null)
                        return null;
                    // A type that does not implement IResourcePacker yields null, and that null is
                    // cached and returned on later calls.
                    packer = Activator.CreateInstance(type) as IResourcePacker;
                    packers.Add(packerComponent, packer);
                }
                return packer;
            }
        }

        /// <summary>
        /// Warnings go to the output buffer and errors to the error buffer; the origin argument is
        /// ignored.
        /// </summary>
        private class BufferResourcePackerContext : IResourcePackerContext
        {
            public readonly StringBuilder builder = new StringBuilder();
            public readonly StringBuilder errorBuilder = new StringBuilder();
            /// <summary>
            /// One lock covers both builders so a packer may report from several threads.
            /// </summary>
            private readonly object lockObject = new object();

            public void ReportMessage(string sMessage)
            {
                lock (lockObject)
                {
                    builder.Append(sMessage);
                    builder.Append('\n');
                }
            }

            public void ReportError(string sMessage)
            {
                lock (lockObject)
                {
                    errorBuilder.Append(sMessage);
                    errorBuilder.Append('\n');
                }
            }

            public void ReportMessage(string message, IErrorMessageOrigin origin)
            {
                ReportMessage(message);
            }

            public void ReportWarning(string message)
            {
                ReportMessage(message);
            }

            public void ReportWarning(string message, IErrorMessageOrigin origin)
            {
                ReportMessage(message);
            }

            public void ReportError(string message, IErrorMessageOrigin origin)
            {
                ReportError(message);
            }
        }
    }
}
