using System;

namespace Backend.Tests.Platforms
{
    /// <summary>
    /// Each test gets its own stand-in server, loaded from the shipped data file.
    /// </summary>
    public abstract class StandInTest : IDisposable
    {
        /// <summary>
        /// Every test starts its own server, so changes made by one test never reach another.
        /// </summary>
        protected readonly PlatformServer.PlatformServer Server = PlatformServer.PlatformServer.StartOnFreePort();

        public virtual void Dispose()
        {
            Server.Dispose();
        }
    }
}
