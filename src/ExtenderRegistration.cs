/*
 * Base class for extender registrations. ExtenderManager calls GetDependencies on loading, PreInit
 * and Init in dependency order, PostInit afterwards and ShutDown in reverse; each hook except
 * GetDependencies does nothing and returns OK.
 */
using System;

namespace Braveren.AppFramework
{
    public class ExtenderRegistration
    {
        public enum Error
        {
            OK = 0,
            Fail = 1,
            Retry = 2
        }

        /// <summary>
        /// By default declares no dependencies and publishes nothing; ExtenderManager ignores the
        /// Fail returned here.
        /// </summary>
        public virtual Error GetDependencies(out string[] depending, out string[] publishing)
        {
            depending = null;
            publishing = null;
            return Error.Fail;
        }

        public virtual Error PreInit(Guid id)
        {
            return Error.OK;
        }

        public virtual Error Init()
        {
            return Error.OK;
        }

        public virtual Error PostInit()
        {
            return Error.OK;
        }

        public virtual Error ShutDown()
        {
            return Error.OK;
        }
    }
}
