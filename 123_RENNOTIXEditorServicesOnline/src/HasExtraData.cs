/*
 * Base for the contract types. JsonExtensionData keeps JSON properties without a matching member
 * in ExtraData.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RENNOTIX.Editor.Services.Online
{
  public class HasExtraData : IHasExtraData
  {
    [JsonExtensionData]
    public Dictionary<string, JToken> ExtraData { get; set;  }
  }
}
