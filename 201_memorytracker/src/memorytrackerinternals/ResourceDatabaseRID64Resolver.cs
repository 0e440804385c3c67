/*
 * Resolves 64-bit runtime resource ids to text by calling a named-pipe service on the local
 * machine. The channel factory, the channel and the cannotConnect flag are static, so all
 * instances share one connection, which is created lazily on first use. After any
 * CommunicationException, every later call returns false at once and does not try again.
 */
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.ResourceServerServices;

using System;
using System.ServiceModel;

namespace memorytrackerinternals
{
    /// <summary>
    /// Proxy to the Resource Database GUI's RID64 -> string resolving service.
    /// </summary>
    sealed class ResourceDatabaseRID64Resolver : IRID64Resolver
    {
        public bool TryResolveRID64(ulong rid64, out string result)
        {
            // The all-ones id is answered locally as invalid and counts as resolved.
            if (rid64 == ulong.MaxValue)
            {
                result = "|INVALID|";
                return true;
            }

            if (cannotConnect)
            {
                result = "";
                return false;
            }

            RuntimeResourceID.FromULong(rid64);

            try
            {
                if (factory == null)
                {
                    EndpointAddress address = new EndpointAddress(new Uri("net.pipe://localhost/RuntimeResourceIDsResolver"));
                    NetNamedPipeBinding binding = new NetNamedPipeBinding();
                    // Opening the channel waits up to 1 second, and each call waits up to 10
                    // seconds.
                    int timeOutInMs = 1000;
                    binding.OpenTimeout = TimeSpan.FromMilliseconds(timeOutInMs);
                    binding.SendTimeout = TimeSpan.FromMilliseconds(10 * timeOutInMs);
                    factory = new ChannelFactory<IRuntimeResourceIDsResolver>(binding, address);
                }

                if (resolver == null)
                {
                    resolver = factory.CreateChannel();
                }

                string ret = resolver.ResolveRuntimeResourceID(rid64);

                if (!string.IsNullOrEmpty(ret))
                {
                    result = ret;
                    return true;
                }
                else
                {
                    // A null or empty reply counts as unresolved.
                    result = "rid unknown to the resolver";
                    return false;
                }
            }
            catch (CommunicationException e)
            {
                result = "no resolver available/reachable, exception: " + e;
                cannotConnect = true; // stop trying if there is no other end to the connection
                return false;
            }
            catch (TimeoutException e)
            {
                // A timeout leaves cannotConnect unset, so the next call tries again.
                result = "resolver seems too slow, exception: " + e;
                return false;
            }
            finally
            {
                // A faulted channel is aborted and dropped, so the next call creates a new one
                // from the factory that was kept.
                if (resolver != null)
                    if (((ICommunicationObject)resolver).State == CommunicationState.Faulted)
                    {
                        ((ICommunicationObject)resolver).Abort();
                        resolver = null;
                    }
            }
        }

        static bool cannotConnect = false;

        static ChannelFactory<IRuntimeResourceIDsResolver> factory;
        static IRuntimeResourceIDsResolver resolver;
    }
}
