/*
 * Enumerations naming document content kinds and container or object kinds, each including an
 * Unknown member.
 */
namespace RENNOTIX.Apps.Sweet.SweetDLL.Ralbetro
{
    public enum DocumentContentType
    {
        AudioObjects,
        Events,
        Unknown
    }

    public enum ContainerType
    {
        Unknown,
        RandomContainer,
        SequenceContainer,
        SwitchContainer,
        VirtualFolder,

        WorkUnit,
        Event,
        Sound,

        ActorMixer
    }
}
