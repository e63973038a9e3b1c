namespace Welralin.Fnd.Resources
{
    /// <summary>
    /// Provides storage for all resources images
    /// </summary>
    public class ResourcesStorage
    {
        /// <summary>
        /// Empty body, so a call does nothing beyond loading this assembly.
        /// </summary>
        public static void Load() { }
    }
}
