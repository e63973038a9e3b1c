/*
 * Classifies a connection as existing, new or removed.
 */
namespace WelveVia.Library.Entities
{
    public enum ObjectConnectionState
    {
        /// <summary>
        /// Existing connection - no necessity to take action.
        /// </summary>
        Existing = 0,
        /// <summary>
        /// None is an alias of Existing, so a default-initialized value reads as Existing. Removed
        /// is likewise the same value as Remove.
        /// </summary>
        None = Existing,
        /// <summary>
        /// New connection - action necesssary additionally.
        /// </summary>
        New = 1,
        /// <summary>
        /// Removed connection - create delete action.
        /// </summary>
        Remove = 2,
        Removed = Remove
    }
}
