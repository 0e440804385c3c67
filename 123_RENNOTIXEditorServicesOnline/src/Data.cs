/*
 * Holds a contract's objectives, bricks and game changers as read from JSON, and answers text
 * filters over them. Only JsonProperty members are serialized, and Bricks and GameChangers must be
 * present. The GameChangers setter sorts each item into a Guid reference or an inline GameChanger
 * and keeps the raw list for writing back. GameChangerIds, SortKey and DoesMatch read from the two
 * sorted lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RENNOTIX.Editor.Services.Online
{
  [JsonObject(MemberSerialization.OptIn)]
  public class Data : HasExtraData, IDoesMatch
  {
    /// <summary>
    /// Raw items as received, so the getter writes strings and objects back in their original mixed
    /// form.
    /// </summary>
    private readonly List<object> _gameChangers = new List<object>();

    public Data()
    {
      Bricks = new List<string>();
    }

    [JsonProperty]
    public List<Objective> Objectives { get; set; }

    [JsonProperty(Required = Required.Always)]
    public List<string> Bricks { get; set; }

    [JsonProperty(Required = Required.Always)]
    public IEnumerable<object> GameChangers
    {
      get { return _gameChangers.ToArray(); }
      set
      {
        // Each assignment appends to all three lists without clearing them. Items that are neither
        // a Guid string nor a JSON object stay only in the raw list.
        foreach (object gc in value)
        {
          _gameChangers.Add(gc);

          string gcantecedent = gc as string;
          Guid gcid;
          if (gcantecedent != null && Guid.TryParse(gcantecedent, out gcid))
          {
            referencedGameChangers.Add(gcid);
            continue;
          }

          var jtoken = gc as JObject;
          if (jtoken != null)
          {
            var gcinline = jtoken.ToObject<GameChanger>();
            if (gcinline != null)
              InlinedGameChangers.Add(gcinline);
          }
        }
      }
    }

    private readonly List<Guid> referencedGameChangers = new List<Guid>();
    public List<Guid> ReferencedGameChangers
    {
      get { return referencedGameChangers; }
    }

    private readonly List<GameChanger> inlinedGameChangers = new List<GameChanger>();
    public List<GameChanger> InlinedGameChangers
    {
      get { return inlinedGameChangers; }
    }

    public IEnumerable<Guid> GameChangerIds
    {
      get
      {
        // Referenced ids come first, then inline ids: a referenced Guid A plus an inline changer
        // with Id B gives A, B.
        return Enumerable.Concat(
          ReferencedGameChangers.Select(g => g),
          InlinedGameChangers.Select(gc => gc.Id));
      }
    }

    /// <summary>
    /// Guid.Empty when there are no game changers of either kind.
    /// </summary>
    public Guid SortKey { get { return GameChangerIds.FirstOrDefault(); } }

    public bool DoesMatch(string filterExpression)
    {
      return
        // Objectives
        (Objectives != null && Objectives.Any(o => o.SafeDoesMatch(filterExpression)))
        ||
        // Game changers
        (InlinedGameChangers != null && InlinedGameChangers.Any(g => g.SafeDoesMatch(filterExpression)))
        ||
        // Game changers for referenced game changers
        (ReferencedGameChangers != null && ReferencedGameChangers.Any(g => filterExpression.IsContainedIn(g.ToString(), StringComparison.OrdinalIgnoreCase)))
        ||
        // Check extra data. Not 100% sure if this should be included but it doesn't hurt.
        this.DoesExtraDataMatch(filterExpression);
    }
  }
}
