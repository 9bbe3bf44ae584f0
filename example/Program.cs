/*
 * Sets up the extenders from the framework assembly, then asks the thumbnail cache for a 32 x 24
 * thumbnail of each file named on the command line and prints each request's state. PrintingTarget
 * accepts every request and prints the size of the bitmap it receives. Memory statistics are
 * printed last, before the extenders shut down.
 */
using System;
using System.Drawing;
using System.IO;
using Braveren.AppFramework;

namespace Braveren.AppFramework.Example
{
    /// <summary>
    /// Prints the size of the bitmap the thumbnail cache delivers for a request.
    /// </summary>
    class PrintingTarget : ICacheDataTarget
    {
        public bool NotifyNewRequest(ICacheRequest request)
        {
            // Returning false here would fail the request before any data is delivered.
            return true;
        }

        public bool SetData(ICacheRequest request, object data)
        {
            // The cast throws if the delivered data is not a Bitmap.
            Bitmap bitmap = (Bitmap)data;
            Console.WriteLine("thumbnail {0} x {1}", bitmap.Width, bitmap.Height);
            return true;
        }
    }

    class Program
    {
        static int Main(string[] args)
        {
            ExtenderManager manager = new ExtenderManager();
            manager.Folder = AppDomain.CurrentDomain.BaseDirectory;
            manager.Pattern = "Braveren.AppFramework.dll";
            Console.WriteLine("extenders: {0}", manager.Initialize(false, Guid.NewGuid()));

            // The cache's root folder must be set before the first request.
            Caches.ThumbnailCache.Directory = Path.Combine(Path.GetTempPath(), "Braveren.AppFramework.Example");
            foreach (string file in args)
            {
                ICacheRequest request = Caches.ThumbnailCache.RequestData(Path.GetFullPath(file), new PrintingTarget(), new ThumbnailProperties(32, 24), CacheOptions.MemoryAndFile);
                Console.WriteLine("{0}: {1}", file, request.State);
            }

            MemoryInfo memory = PublicInterface.Get<IStatistics>().GetMemoryInfo();
            Console.WriteLine(memory.Header);
            Console.WriteLine(memory);

            manager.Shutdown();
            return 0;
        }
    }
}
