/*
 * Holds type information identifiers for two interfaces of the sequence2 module, one for character
 * collision and one for sequence entities.
 */
namespace RENNOTIX.Tools.G2Utility.TypeIDs
{
    public static class RuntimeSequence2
    {
        // sequence2
        // ICharacterCollision
        public static readonly ResourceID ICharacterCollisionID = new ResourceID("[modules:/runtime.sequence2.moduleinfo?ICharacterCollision.class].pc_typeinfo");
        // ISequenceEntity
        public static readonly ResourceID ISequenceEntityID = new ResourceID("[modules:/runtime.sequence2.moduleinfo?ISequenceEntity.class].pc_typeinfo");
    }
}
