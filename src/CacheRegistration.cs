namespace Braveren.AppFramework
{
    /// <summary>
    /// Started by ExtenderManager itself, before the assembly scan; not an ExtenderRegistration,
    /// so the scan doesn't run it a second time.
    /// </summary>
    public class CacheRegistration
    {
        /// <summary>
        /// Registers Cache as the class Caches creates for ICache.
        /// </summary>
        public void Init()
        {
            ClassTypeImplementingInterface.Register<ICache>(typeof(Cache));
        }

        public void ShutDown()
        {
            Caches.Shutdown();
        }
    }
}
