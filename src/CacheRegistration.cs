namespace Braveren.AppFramework
{
    public class CacheRegistration : Braveren.AppFramework.ExtenderRegistration
    {
        /// <summary>
        /// No prerequisites; publishes ICache, on which the thumbnail generators depend.
        /// </summary>
        private static string[] dependon = new string[0];
        private static string[] publish = { "ICache" };

        public override Error GetDependencies(out string[] depending, out string[] publishing)
        {
            depending = dependon;
            publishing = publish;
            return Error.OK;
        }

        /// <summary>
        /// Registers Cache as the class Caches creates for ICache.
        /// </summary>
        public override Error Init()
        {
            ClassTypeImplementingInterface.Register<ICache>(typeof(Cache));
            return Error.OK;
        }

        public override Error ShutDown()
        {
            Caches.Shutdown();
            return Error.OK;
        }
    }
}
