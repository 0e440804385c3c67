/*
 * Holds one value of type T that can be read and replaced through a shared reference.
 */
namespace RENNOTIX.Apps.Editor.View.AssetBrowser
{
    internal class ValueWrapper<T>
    {
        public T Value { get; set; }
    }
}
