/*
 * Exposes the leftover JSON properties that the match helpers search.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace RENNOTIX.Editor.Services.Online
{
  public interface IHasExtraData
  {
    Dictionary<string, JToken> ExtraData { get;  }
  }
}
