using Newtonsoft.Json;

namespace RENNOTIX.Tools.Repository.Core
{
    /// <summary>
    /// The header of a repository file ("Info"): its name and description.
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class RepositoryInfo
    {
        [JsonProperty(Required = Required.Always)]
        public string Name { get; set; }

        [JsonProperty(Required = Required.Default)]
        public string Description { get; set; }
    }
}
