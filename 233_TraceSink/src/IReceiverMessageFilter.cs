/*
 * Rewrites trace message bodies per session so that 64-bit resource ids, written as sixteen hex
 * digits between bars, become resource paths. ResourceIdFilter keeps one ResourceIdFilterSession
 * per session id, created on that session's first message and dropped by SessionEnded. A session
 * consumes two control commands that load or clear named id-to-path maps and swallows those
 * messages. It rewrites other bodies by looking ids up in its loaded maps first and then asking a
 * resolver service over a local named pipe. The pipe factory and channel are static, so every
 * session shares them.
 */
using System.Collections.Generic;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.ResourceServerServices;
using RENNOTIX.Tools.Trace;
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text.RegularExpressions;

namespace TraceSink
{
    /// <summary>
    /// Contract for a filter that may rewrite a message per session; ResourceIdFilterSession
    /// returns null for the control commands it consumes instead of a message.
    /// </summary>
    abstract class IReceiverMessageFilter
    {
        public abstract TraceMessage FilterMessage(TraceMessage message, int sessionId);

        public abstract void SessionEnded(int sessionid);
    }

    internal sealed class ResourceIdFilter : IReceiverMessageFilter
    {
        /// <summary>
        /// Entries live until SessionEnded removes them, so a later message reusing that id starts
        /// over with no maps loaded.
        /// </summary>
        private readonly Dictionary<int, ResourceIdFilterSession> sessions = new Dictionary<int, ResourceIdFilterSession>();

        private ResourceIdFilterSession GetSession(int sessionId)
        {
            ResourceIdFilterSession session;
            if (!sessions.TryGetValue(sessionId, out session))
            {
                session = new ResourceIdFilterSession();
                sessions.Add(sessionId, session);
            }
            return session;
        }

        public override void SessionEnded(int sessionId)
        {
            sessions.Remove(sessionId);
        }

        public override TraceMessage FilterMessage(TraceMessage message, int sessionId)
        {
            return GetSession(sessionId).FilterMessage(message);
        }
    }

    class ResourceIdFilterSession
    {
        private const string ADD_RESOURCE_IDMAP_COMMAND = "resourceidmap";
        private const string CLEAR_RESOURCE_IDMAP_COMMAND = "clearresourceidmap";
        private readonly Dictionary<string, Dictionary<string, string>> resourceIdMaps = new Dictionary<string, Dictionary<string, string>>();
        private readonly Regex resourceIdRegex = new Regex("\\|(?<HEX64>[A-Fa-f0-9]{16})\\|");
        private static ChannelFactory<IRuntimeResourceIDsResolver> factory;
        private static IRuntimeResourceIDsResolver resolver;

        /// <summary>
        /// Commands are compared exactly and case-sensitively. Other messages are copied with only
        /// the body changed when it holds at least one id, and are otherwise returned as the same
        /// instance.
        /// </summary>
        public TraceMessage FilterMessage(TraceMessage message)
        {
            if (message.Command == ADD_RESOURCE_IDMAP_COMMAND)
            {
                AddResourceIdMap(message.Body);
                return null;
            }

            if (message.Command == CLEAR_RESOURCE_IDMAP_COMMAND)
            {
                RemoveResourceIdMap(message.Body);
                return null;
            }

            var matches = resourceIdRegex.Matches(message.Body);
            if (!EnumerableUtil.IsEmpty(matches))
            {
                string filteredBody = resourceIdRegex.Replace(message.Body, ReplaceRID64WithResourceID);
                // A new message is built because only the body changes; every other field is
                // carried over.
                return new TraceMessage(message.TimeStamp, message.ID, message.BoardID, message.Command, message.ProcessID, message.ProcessName, message.PlatformName, message.HostName, message.FileName, message.Line, message.Level, message.Channel, filteredBody);
            }

            return message;
        }

        /// <summary>
        /// Replaces one whole match, bars included, so a resolved id loses its bars:
        /// "|0123456789ABCDEF|" becomes the bare path. Loaded maps are searched first, keyed by the
        /// hex text exactly as written, so the casing of the ids must match what the map supplied.
        /// </summary>
        private string ReplaceRID64WithResourceID(Match match)
        {
            const string INVALID_RESOURCE_PATH = "|INVALID|";
            string originalText = match.Value;
            string hex64 = match.Groups["HEX64"].Value;
            ulong rid64 = ulong.Parse(hex64, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);
            // An id of sixteen F digits is shown as |INVALID| with no lookup.
            if (rid64 == ulong.MaxValue)
            {
                return INVALID_RESOURCE_PATH;
            }

            string resourcePath = null;
            foreach (Dictionary<string, string> resourceIdMap in resourceIdMaps.Values)
            {
                if (resourceIdMap.TryGetValue(hex64, out resourcePath))
                {
                    return resourcePath;
                }
            }

            try
            {
                // Built lazily on the first id no map knows. The 10 ms open timeout keeps an
                // absent resolver from stalling the message path for long.
                if (factory == null)
                {
                    var address = new Uri( "net.pipe://localhost/RuntimeResourceIDsResolver" );
                    var endpointAddress = new EndpointAddress( address );
                    var netNamedPipeBinding = new NetNamedPipeBinding();
                    netNamedPipeBinding.OpenTimeout = TimeSpan.FromMilliseconds(10);
                    netNamedPipeBinding.SendTimeout = TimeSpan.FromMilliseconds(1000);
                    factory = new ChannelFactory<IRuntimeResourceIDsResolver>( netNamedPipeBinding, endpointAddress );
                }
                if (resolver == null)
                {
                    resolver = factory.CreateChannel();
                }
                resourcePath = resolver.ResolveRuntimeResourceID( rid64 );
                if ( string.IsNullOrEmpty( resourcePath ) )
                {
                    return originalText + "(unresolved)";
                }
            }
            catch (CommunicationException)
            {
                // A failed channel is aborted and cleared so the next lookup creates a fresh one.
                // The id text stays as it was written.
                if (resolver != null)
                {
                    ((IChannel)resolver).Abort();
                    resolver = null;
                }
                return originalText;
            }
            catch (InvalidOperationException)
            {
                // Mono's WCF has no named-pipe client channel, so there the resolver can never be
                // reached: the text is kept as when the resolver is not running.
                return originalText;
            }
            catch (TimeoutException)
            {
                // A reply slower than the one-second send timeout gets the same reset, and the
                // text is tagged "(timedout)".
                if (resolver != null)
                {
                    ((IChannel)resolver).Abort();
                    resolver = null;
                }
                return originalText + "(timedout)";
            }

            return resourcePath;
        }

        /// <summary>
        /// The body is split on both '=' and newline with empty pieces dropped: the first token
        /// names the map, and the rest alternate between id and path. For "m1\nA=p1\nB=p2", map m1
        /// gains A→p1 and B→p2. A trailing unpaired token is ignored, and an id already present
        /// keeps its first path.
        /// </summary>
        private void AddResourceIdMap(string data)
        {
            char[] split = new[] { '=', '\n' };
            string[] lines = data.Split(split, StringSplitOptions.RemoveEmptyEntries);
            if (lines.Length == 0)
            {
                return;
            }

            string mapId = lines[0];
            Dictionary<string, string> resourceIdMap = GetResourceIdMap(mapId);

            for (int i = 1; i + 1 < lines.Length; i+=2)
            {
                string resourceId = lines[i];
                if (!resourceIdMap.ContainsKey(resourceId))
                {
                    resourceIdMap.Add(resourceId, lines[i+1]);
                }
            }
        }

        /// <summary>
        /// Adds an empty map when the id is new, so repeated adds under one map id merge into the
        /// same map.
        /// </summary>
        private Dictionary<string, string> GetResourceIdMap(string idMapId)
        {
            Dictionary<string, string> idMap;
            if (resourceIdMaps.TryGetValue(idMapId, out idMap))
            {
                return idMap;
            }

            idMap = new Dictionary<string, string>();
            resourceIdMaps.Add(idMapId, idMap);

            return idMap;
        }

        private void RemoveResourceIdMap(string idMapId)
        {
            // The body is trimmed first, so a map id followed by a newline still matches.
            resourceIdMaps.Remove( idMapId.Trim() );
        }
    }
}
