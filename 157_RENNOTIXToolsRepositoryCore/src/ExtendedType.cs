/*
 * Enumerates type tags, from an invalid marker to vectors and integer arrays.
 */
namespace RENNOTIX.Tools.Repository.Core {
public enum ExtendedType {
    INVALID_TYPE,
    NOT_EXENDED,
    Record,
    Texture,
    Resource,
    EnumType,
    Vector2,
    Vector3,
    Vector2Array,
    IntArray
}
}
