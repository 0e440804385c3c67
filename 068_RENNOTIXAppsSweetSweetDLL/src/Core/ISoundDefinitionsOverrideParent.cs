namespace RENNOTIX.Apps.Sweet.SweetDLL.Core
{
    /// <summary>
    /// Represents something that can optionally have a sound definitions override.
    /// </summary>
    internal interface ISoundDefinitionsOverrideParent
    {
        /// <summary>
        /// Gets whether children of this item should use sound definitions from overrides or the universe.
        /// </summary>
        /// <param name="script">The loaded script.</param>
        /// <returns><c>true</c> if children should use override sound definitions; <c>false</c> if that should use sound definitions from the universe.</returns>
        bool GetSoundDefinitionsShouldFallback(ScriptModel script);
    }
}
