/*
 * Shared online-service declarations: the service name constant, the enum for a contract's origin,
 * and the plugin interface. The interface exposes connection and busy state with change
 * notification. It returns contract fetches and user channel requests as asynchronous Results.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using RENNOTIX.Tools.Base;
using RENNOTIX.ToolsBase.Model.PluginServices;

namespace RENNOTIX.Editor.Services.Online
{
  public static class Constants
  {
    public const string ONLINE_SERVICE_NAME = "IOnlineService";
  }

  public enum ContractSource
  {
    UNKNOWN,
    ONLINE,
    ASSEMBLY,
    GENERATED
  }

  public interface IOnlineService : IPlugin, INotifyPropertyChanged
  {
    string EnvironmentName { get; set; }

    bool IsConnected { get; }

    bool IsBusy { get; }

    IEnumerable<string> Operations { get; }

    string CurrentOperation { get; }

    Task<Result<IEnumerable<LegacyContract>, IEnumerable<ContractIssue>>> FetchContracts();

    Task<Result<string>> IssueUserChannelRequest(string serviceName, string functionName);

    Task<Result<string>> IssueUserChannelRequest(string serviceName, string functionName, Dictionary<string, object> arguments);
  }
}
