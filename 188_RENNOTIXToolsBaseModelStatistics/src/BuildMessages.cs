/*
 * Collects error messages under one build label, grouped by target platform and then by scene
 * resource. AddMessage creates the nested dictionary and list on first use. The indexer returns
 * the stored list itself rather than a copy, or null when either the platform or the scene has no
 * messages.
 */
namespace RENNOTIX.ToolsBase.Model.StatisticsDB
{
    using System.Collections.Generic;

    using RENNOTIX.Base.Model.Errors;
    using RENNOTIX.Tools.G2Utility;

    public sealed class BuildMessages
    {
        public BuildMessages(string buildLabel)
        {
            this.buildLabel = buildLabel;
        }

        public string BuildLabel
        {
            get { return buildLabel; }
        }

        public IEnumerable<ErrorMessage> this[TargetPlatformID platform, ResourceID sceneResourceID]
        {
            get
            {
                Dictionary<ResourceID, List<ErrorMessage>> sceneMap;
                List<ErrorMessage> messages;
                if (platforms.TryGetValue(platform, out sceneMap)
                    && sceneMap.TryGetValue(sceneResourceID, out messages))
                {
                    return messages;
                }
                return null;
            }
        }

        public void AddMessage(TargetPlatformID platform, ResourceID sceneResourceID, ErrorMessage message)
        {
            // GetValueOrAddNew is applied at both levels, so the first message for a platform and
            // scene creates both containers.
            platforms.GetValueOrAddNew(platform).GetValueOrAddNew(sceneResourceID)
                .Add(message);
        }

        private readonly string buildLabel;

        private readonly Dictionary<TargetPlatformID, Dictionary<ResourceID, List<ErrorMessage>>> platforms
            = new Dictionary<TargetPlatformID, Dictionary<ResourceID, List<ErrorMessage>>>();
    }
}
