using Newtonsoft.Json;

namespace RENNOTIX.Animation.Model
{
    /// <summary>
    /// The review entry of one configured review tag in an animation's metadata.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class AnimationReviewStatusEntry
    {
        [JsonProperty(PropertyName = "Tag")]
        private string _tag;

        [JsonConstructor]
        public AnimationReviewStatusEntry(string tag)
        {
            _tag = tag;
        }

        public string Tag
        {
            get { return _tag; }
        }
    }
}
