/*
 * Tells whether a property's value is held in code or data.
 */
namespace RENNOTIX.Tools.Repository.Core {
public enum PropertyType {
    CODE_BACKED,
    DATA_BACKED
}
}
