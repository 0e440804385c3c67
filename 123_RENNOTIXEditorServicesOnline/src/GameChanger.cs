/*
 * A game changer with a required Id, Name and resource list, searchable by Id text, Name and extra
 * data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.G2Utility;
using Newtonsoft.Json;


namespace RENNOTIX.Editor.Services.Online
{
  [JsonObject(MemberSerialization.OptIn)]
  public class GameChanger : HasExtraData, IDoesMatch
  {

    /// <summary>
    /// Non-null defaults, so Name and Resource exist before JSON fills them.
    /// </summary>
    public GameChanger()
    {
      Name = String.Empty;
      Resource = new List<string>();
    }

    [JsonProperty(Required = Required.Always)]
    public Guid Id { get; set; }

    [JsonProperty(Required = Required.Always)]
    public string Name { get; set; }

    [JsonProperty(Required = Required.Always)]
    public List<string> Resource { get; set; }

    /// <summary>
    /// A null game changer yields no ids. Otherwise each resource string is converted with
    /// AsResourceID when the sequence is enumerated.
    /// </summary>
    public static IEnumerable<ResourceID> GetResourceIds(GameChanger gameChanger)
    {
      if (gameChanger == null)
        return Enumerable.Empty<ResourceID>();
      return gameChanger.Resource.Select(r => r.AsResourceID());
    }

    public bool DoesMatch(string filterExpression)
    {
      return filterExpression.IsContainedIn(Id.ToString(), StringComparison.OrdinalIgnoreCase)
             || filterExpression.IsContainedIn(Name, StringComparison.OrdinalIgnoreCase)
             || this.DoesExtraDataMatch(filterExpression);
    }

    /// <summary>
    /// Returns Name, which starts as an empty string.
    /// </summary>
    public override String ToString()
    {
      return Name;
    }
  }
}
