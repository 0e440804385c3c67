/*
 * Receives objects whose properties become options, named with the given prefix.
 */
using RENNOTIX.Editor.Services;

namespace RENNOTIX.Apps.Editor.Model.UserOptions {
    public interface IUserOptionsRegistry {
        void AddProperties(string prefix, object target);
    }
}
