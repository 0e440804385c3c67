using System;
using System.Net;
using Newtonsoft.Json;

namespace CrashReport.CrashService
{
    /// <summary>
    /// Client of the crash service's REST query API.
    /// </summary>
    public class CrashRestService
    {
        private readonly string baseUrl;

        public CrashRestService(string baseUrl)
        {
            this.baseUrl = baseUrl.TrimEnd('/');
        }

        /// <summary>
        /// The aggregate of the crashes with this code and subcode in the project, or null when
        /// there are none.
        /// </summary>
        public CrashAggregate GetCrash(string project, ulong code, ulong subcode, bool withDetails)
        {
            var url = string.Format("{0}/crashes/{1}/{2}/{3}?withDetails={4}", baseUrl, Uri.EscapeDataString(project), code, subcode, withDetails);
            using (var client = new WebClient())
            {
                return JsonConvert.DeserializeObject<CrashAggregate>(client.DownloadString(url));
            }
        }
    }
}
