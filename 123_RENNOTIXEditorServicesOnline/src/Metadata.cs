/*
 * Describes a contract: id, creator, title, description, scene path and code name hint. All but
 * IsPublished and CreationTimestamp are required in JSON. DoesMatch checks each text field and the
 * Id as a case-insensitive substring, then extra data.
 */
using System;
using Newtonsoft.Json;

namespace RENNOTIX.Editor.Services.Online
{
  public class Metadata : HasExtraData, IDoesMatch
  {
    public Metadata()
    {
      Id = Guid.Empty;
      Guid id = Guid.Empty;
      CreatorUserId = id.ToString();

      // Strings start empty rather than null, so a new instance already holds every required value
      // and each IsContainedIn call gets a string.
      Title = Description = ScenePath = CodeName_Hint = string.Empty;
    }

    [JsonProperty(Required = Required.Always)]
    public Guid Id { get; set; }

    public bool IsPublished { get; set; }

    public DateTime CreationTimestamp { get; set; }

    [JsonProperty(Required = Required.Always)]
    public string CreatorUserId { get; set; }

    [JsonProperty(Required = Required.Always)]
    public string Title { get; set; }

    [JsonProperty(Required = Required.Always)]
    public string Description { get; set; }

    [JsonProperty(Required = Required.Always)]
    public string CodeName_Hint { get; set; }

    [JsonProperty(Required = Required.Always)]
    public string ScenePath { get; set; }

    public bool DoesMatch(string filterExpression)
    {
      return filterExpression.IsContainedIn(CreatorUserId, StringComparison.OrdinalIgnoreCase)
             ||
             filterExpression.IsContainedIn(Id.ToString())
             ||
             filterExpression.IsContainedIn(Title, StringComparison.OrdinalIgnoreCase)
             ||
             filterExpression.IsContainedIn(Description, StringComparison.OrdinalIgnoreCase)
             ||
             filterExpression.IsContainedIn(ScenePath, StringComparison.OrdinalIgnoreCase)
             ||
             filterExpression.IsContainedIn(CodeName_Hint, StringComparison.OrdinalIgnoreCase)
             ||
             this.DoesExtraDataMatch(filterExpression);
    }
  }
}
