/*
 * Holds ResourceID values for streaming root, stream group, default stream group and streaming
 * volume classes, first as entitytype, then as pc_typeinfo. The pc_typeinfo block also adds the
 * streaming volume client and streaming volume entity classes, which have no entitytype entry.
 */
namespace RENNOTIX.Tools.G2Utility.TypeIDs
{
    public static class RuntimeStreaming
    {
        /// <summary>
        /// Each class in this first block reappears below with the pc_typeinfo suffix.
        /// </summary>
        public static readonly ResourceID StreamingRootEntityType = new ResourceID("[modules:/runtime.streaming.moduleinfo?ZStreamingRoot.class].entitytype");
        public static readonly ResourceID StreamGroupEntityType = new ResourceID("[modules:/runtime.streaming.moduleinfo?ZStreamGroup.class].entitytype");
        public static readonly ResourceID DefaultStreamGroupEntityType = new ResourceID("[modules:/runtime.streaming.moduleinfo?ZDefaultStreamGroup.class].entitytype");
        public static readonly ResourceID StreamingVolumeEntityType = new ResourceID("[modules:/runtime.streaming.moduleinfo?ZStreamingVolume.class].entitytype");

        // ZStreamingRoot
        public static readonly ResourceID StreamingRootID = new ResourceID("[modules:/runtime.streaming.moduleinfo?ZStreamingRoot.class].pc_typeinfo");
        /// <summary>
        /// The volume client appears only here; later entries keep ZStreamingVolume apart from a
        /// distinct ZStreamingVolumeEntity class, both in pc_typeinfo form.
        /// </summary>
        public static readonly ResourceID StreamingVolumeClientID = new ResourceID("[modules:/runtime.streaming.moduleinfo?ZStreamingVolumeClient.class].pc_typeinfo");
        public static readonly ResourceID StreamGroupID = new ResourceID("[modules:/runtime.streaming.moduleinfo?ZStreamGroup.class].pc_typeinfo");
        // ZDefaultStreamGroup
        public static readonly ResourceID DefaultStreamGroupID = new ResourceID("[modules:/runtime.streaming.moduleinfo?ZDefaultStreamGroup.class].pc_typeinfo");
        // ZStreamingVolume
        public static readonly ResourceID StreamingVolumeID = new ResourceID("[modules:/runtime.streaming.moduleinfo?ZStreamingVolume.class].pc_typeinfo");
        // ZStreamingVolumeEntity
        public static readonly ResourceID StreamingVolumeEntityID = new ResourceID("[modules:/runtime.streaming.moduleinfo?ZStreamingVolumeEntity.class].pc_typeinfo");
    }
}
