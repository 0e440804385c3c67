/*
 * Connects the editor to an online server whose base address and environment come from editor
 * settings, and runs its HTTP calls as tracked operations. The constructor starts Connect on the
 * thread pool. Connect downloads the version list, picks the environment and raises change
 * notifications, and IsConnected then holds once an environment of that name is in the list.
 * FetchContracts and IssueUserChannelRequest build addresses from the base URL and the environment
 * name, and turn network failures into failed Results. Each call goes through Run, which keeps its
 * description in the locked operations list while it runs; IsBusy and CurrentOperation read that
 * list.
 */
namespace RENNOTIX.Editor.Services.Online.Implementation
{
    using RENNOTIX.Editor.Services;
    using RENNOTIX.Editor.Services.Online;
    using RENNOTIX.Tools.Base;
    using RENNOTIX.Tools.G2Utility;
    using RENNOTIX.Tools.Trace;
    using RENNOTIX.ToolsBase.Model.PluginServices;

    using Newtonsoft.Json;

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Net.Http;
    using System.Text;
    using System.Threading.Tasks;

    /// <summary>
    /// The online service on the game's online server. At start it reads the server's version
    /// config (its environments) from the editor setting /Settings/Online/@Url, then fetches
    /// contracts and sends user-channel requests to the chosen environment, below the same address:
    /// &lt;Url&gt;versions.json, &lt;Url&gt;&lt;environment&gt;/contracts and
    /// &lt;Url&gt;&lt;environment&gt;/userchannel/&lt;service&gt;/&lt;function&gt; (a POST of the
    /// arguments as a JSON object).
    /// </summary>
    [PluginService(Description = "Online Service", Version = "1.0.0.0")]
    [PluginDependency(typeof(IEditorSettingsService))]
    public class OnlineService : IOnlineService
    {
        private const string TRACE_CHANNEL = "Online";

        private static class OnlineSettings
        {
            public const string NODE_PATH = "Online";
            public const string URL_ATTRIBUTE_NAME = "Url";
            public const string ENVIRONMENT_ATTRIBUTE_NAME = "Environment";
        }

        private static class Defaults
        {
            public const string URL = "http://127.0.0.1:15810/online/";
        }

        #region Error Handling

        private const string CONNECTING = "Connecting to the online server '{0}'";
        private const string CONNECTED = "Connected to the online server '{0}', environment '{1}' (server version {2})";
        private const string NOT_CONNECTED = "Not connected to the online server '{0}': {1}";
        private const string NO_ENVIRONMENT = "The online server '{0}' has no environment '{1}'";
        private const string FETCHING_CONTRACTS = "Fetching contracts from '{0}'";
        private const string COULD_NOT_FETCH = "Fetching contracts from '{0}' FAILED: {1}";
        private const string ISSUING_REQUEST = "Issuing user channel request {0}.{1}";
        private const string COULD_NOT_ISSUE = "User channel request to '{0}' FAILED: {1}";

        #endregion Error Handling

        /// <summary>
        /// Always ends in '/', so relative paths can be appended directly.
        /// </summary>
        private readonly string url;
        /// <summary>
        /// Callers' threads and thread-pool continuations both use this list, so every access locks
        /// it.
        /// </summary>
        private readonly List<string> operations = new List<string>();
        /// <summary>
        /// Null until Connect succeeds, and written from a background thread.
        /// </summary>
        private OnlineVersionConfig versionConfig;
        private string environmentName;

        public event PropertyChangedEventHandler PropertyChanged;

        [PluginStartup]
        public OnlineService(IServiceManager manager)
        {
            var settings = manager.GetServiceInstance<IEditorSettingsService>();
            url = settings.GetValueOrDefault(OnlineSettings.NODE_PATH, OnlineSettings.URL_ATTRIBUTE_NAME, Defaults.URL);
            if (!url.EndsWith("/"))
            {
                url += "/";
            }
            // May be null, in which case Connect takes the first environment of the version list.
            environmentName = settings.GetValueOrDefault(OnlineSettings.NODE_PATH, OnlineSettings.ENVIRONMENT_ATTRIBUTE_NAME, null);

            // The version config is read in the background, so the editor does not wait for the
            // server; IsBusy and IsConnected tell when it is there.
            Run(string.Format(CONNECTING, url), () => Task.Run(() => Connect()));
        }

        /// <summary>
        /// Without an Environment setting the version config's first environment is used.
        /// </summary>
        public string EnvironmentName
        {
            get { return environmentName; }
            set
            {
                // Both notifications are needed because IsConnected depends on the name; the new
                // name is not checked against the list here.
                environmentName = value;
                OnPropertyChanged("EnvironmentName");
                OnPropertyChanged("IsConnected");
            }
        }

        public bool IsConnected
        {
            // False while the version list is still loading, when loading failed, or when no
            // environment has the chosen name.
            get { return CurrentEnvironment != null; }
        }

        public bool IsBusy
        {
            // True as soon as the constructor returns, because Run lists the connect operation
            // before its first await.
            get { return Operations.Any(); }
        }

        public IEnumerable<string> Operations
        {
            get
            {
                lock (operations)
                {
                    // Returns a copy taken under the lock, so callers can enumerate it while
                    // operations start or finish on other threads.
                    return operations.ToList();
                }
            }
        }

        public string CurrentOperation
        {
            // The last entry is the most recently started operation that is still running.
            get { return Operations.LastOrDefault(); }
        }

        private Environment CurrentEnvironment
        {
            get
            {
                // Reads the field once, so a write from Connect cannot change it between the null
                // test and the lookup. Names compare case-sensitively.
                var config = versionConfig;
                return config == null || config.Versions == null ? null : config.Versions.FirstOrDefault(environment => environment.Name == environmentName);
            }
        }

        public Task<Result<IEnumerable<LegacyContract>, IEnumerable<ContractIssue>>> FetchContracts()
        {
            // Built from environmentName as it is at call time; IsConnected is not checked first.
            string contractsUrl = url + environmentName + "/contracts";
            return Run(string.Format(FETCHING_CONTRACTS, contractsUrl), async () =>
            {
                try
                {
                    string json;
                    using (var client = new HttpClient())
                    {
                        // A new HttpClient is made for each call and disposed when the download
                        // ends.
                        json = await client.GetStringAsync(contractsUrl);
                    }
                    var contracts = LegacyContract.DeserializeMany(json);
                    // Contracts are marked as online only after they deserialize; a failed Result
                    // is returned unchanged.
                    if (contracts.HasSucceeded)
                    {
                        foreach (LegacyContract contract in contracts.Payload)
                        {
                            contract.EditData.Source = ContractSource.ONLINE;
                        }
                    }
                    return contracts;
                }
                catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
                {
                    // Only network errors and cancellation, which HttpClient also uses for
                    // timeouts, become a single ContractIssue; other exceptions fault the returned
                    // task.
                    return (Result<IEnumerable<LegacyContract>, IEnumerable<ContractIssue>>)Result.Failure(EnumerableUtil.SingleValue(new ContractIssue(COULD_NOT_FETCH, contractsUrl, e.Message)));
                }
            });
        }

        public Task<Result<string>> IssueUserChannelRequest(string serviceName, string functionName)
        {
            // Sends an empty argument object, which serializes as {}.
            return IssueUserChannelRequest(serviceName, functionName, new Dictionary<string, object>());
        }

        public Task<Result<string>> IssueUserChannelRequest(string serviceName, string functionName, Dictionary<string, object> arguments)
        {
            // Service and function names are escaped, so "a/b" is sent as "a%2Fb" and stays one
            // path segment.
            string requestUrl = url + environmentName + "/userchannel/" + Uri.EscapeDataString(serviceName) + "/" + Uri.EscapeDataString(functionName);
            return Run(string.Format(ISSUING_REQUEST, serviceName, functionName), async () =>
            {
                try
                {
                    using (var client = new HttpClient())
                    using (var content = new StringContent(JsonConvert.SerializeObject(arguments), Encoding.UTF8, "application/json"))
                    using (HttpResponseMessage response = await client.PostAsync(requestUrl, content))
                    {
                        // A non-success status throws HttpRequestException and so becomes a failed
                        // Result carrying that message.
                        response.EnsureSuccessStatusCode();
                        return Result.Success(await response.Content.ReadAsStringAsync());
                    }
                }
                catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
                {
                    return (Result<string>)Result.Failure(COULD_NOT_ISSUE, requestUrl, e.Message);
                }
            });
        }

        private void Connect()
        {
            var config = OnlineVersionConfig.Retrieve(url + "versions.json");
            // A failed download and a missing or empty environment list both leave versionConfig
            // null, so IsConnected stays false.
            if (config.HasFailed || config.Payload == null || config.Payload.Versions == null || !config.Payload.Versions.Any())
            {
                TraceSink.TraceWarning(TRACE_CHANNEL, NOT_CONNECTED, url, config.HasFailed ? config.Information.ToString() : "no environments");
                return;
            }

            versionConfig = config.Payload;
            if (environmentName == null)
            {
                // Only a missing setting is replaced. A configured name that is not in the list is
                // kept, and the code below only warns about it.
                environmentName = versionConfig.Versions[0].Name;
            }
            var environment = CurrentEnvironment;
            if (environment == null)
            {
                TraceSink.TraceWarning(TRACE_CHANNEL, NO_ENVIRONMENT, url, environmentName);
            }
            else
            {
                TraceSink.TraceInfo(TRACE_CHANNEL, CONNECTED, url, environment.Name, environment.SERVER_VER);
            }
            // Raised on the thread-pool thread running Connect.
            OnPropertyChanged("EnvironmentName");
            OnPropertyChanged("IsConnected");
        }

        /// <summary>
        /// Lists the operation while it runs; the last one started is the current one.
        /// </summary>
        private async Task<T> Run<T>(string operation, Func<Task<T>> work)
        {
            lock (operations)
            {
                // Added before the work starts, so listeners see the operation before any of its
                // effects. Equal descriptions stay as separate entries, and Remove later drops
                // one, so the count stays right.
                operations.Add(operation);
            }
            OnOperationsChanged();
            try
            {
                return await work();
            }
            finally
            {
                // The finally block removes the entry even when the work fails, so a faulted
                // request cannot leave IsBusy true.
                lock (operations)
                {
                    operations.Remove(operation);
                }
                OnOperationsChanged();
            }
        }

        private Task Run(string operation, Func<Task> work)
        {
            // Wraps a plain Task as Task<bool> so both overloads share the same bookkeeping.
            return Run(operation, async () =>
            {
                await work();
                return true;
            });
        }

        private void OnOperationsChanged()
        {
            OnPropertyChanged("Operations");
            OnPropertyChanged("CurrentOperation");
            OnPropertyChanged("IsBusy");
        }

        private void OnPropertyChanged(string propertyName)
        {
            // Copies the handler so an unsubscribe on another thread between the null test and the
            // call cannot leave it null.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
