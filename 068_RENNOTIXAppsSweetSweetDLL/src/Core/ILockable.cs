namespace RENNOTIX.Apps.Sweet.SweetDLL.Core
{
    /// <summary>
    /// Represents something that is lockable.
    /// </summary>
    internal interface ILockable
    {
        /// <summary>
        /// Locks this instance and logs the reason.
        /// </summary>
        /// <param name="reason">The reason.</param>
        void Lock(string reason);
        /// <summary>
        /// Unlocks this instance.
        /// </summary>
        void Unlock();
        /// <summary>
        /// Gets a value indicating whether the instance is currently locked.
        /// </summary>
        /// <value>
        /// <c>true</c> if the instance is currently locked; otherwise, <c>false</c>.
        /// </value>
        bool IsLocked { get; }
        /// <summary>
        /// Gets the reason for the lock.
        /// </summary>
        /// <value>
        /// The reason for the lock.
        /// </value>
        string ReasonForLock { get; }
    }
}
