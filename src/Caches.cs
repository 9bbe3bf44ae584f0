/*
 * Holds process-wide cache singletons and an XML ledger of imported media files. ThumbnailCache
 * and AudioSampleCache each create their ICache on first access through GetCache, and Shutdown
 * stops whichever were created. UpdateImportTimesCache reads, changes and rewrites an XML file in
 * the scratch folder, keyed by each file's write time and length.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Xml;

namespace Braveren.AppFramework
{
	public class Caches
    {
        /// <summary>
        /// One lock guards both lazy cache creation and the import-times file, so these never run
        /// at the same time.
        /// </summary>
        private static object ThreadLock = new object();

		private static ICache _thumbnailCache;
        private static ICache _audioSampleCache;

		/// <summary>
		/// Returns a cache to store thumbnail images
		/// </summary>
        public static ICache ThumbnailCache
		{
			// The limit is in KB: 100*1024 gives 102400 KB.
			get 
            { 
                // Lazy load
                return GetCache(ref _thumbnailCache, "ThumbnailCache", 100*1024);
            }
		}

        /// <summary>
        /// Returns the audio sample cache.
        /// </summary>
        public static ICache AudioSampleCache
        {
            get
            {
                // Lazy load
                return GetCache(ref _audioSampleCache, "AudioSampleCache", 40*1024);
            }
        }

		/// <summary>
		/// The fields are not reset, so a later property access returns the same, already shut down
		/// instance.
		/// </summary>
		public static void Shutdown()
		{
			if (_thumbnailCache != null)
				_thumbnailCache.Shutdown();
			if (_audioSampleCache != null)
				_audioSampleCache.Shutdown();
		}

		public static bool UpdateImportTimesCache(string fileName, bool setImported = false)
		{
			lock(ThreadLock)
			{
				const string FILENAME = "MediaImportTimesCache.xml";
				const string ELEMENT_FILES = "Files";
				const string ELEMENT_FILE = "File";

				const string ATTRIBUTE_GUID = "guid";
				const string ATTRIBUTE_IMPORTTIMES = "importTimes";

				string filePath = (PublicInterface.Get<ISettings>().ExpandSymbolicPath("?{UserCompanyScratch}")) + "\\" + FILENAME;

				var fileInfo = new FileInfo(fileName);

				// For example, ticks 637000000000000000 and 2048 bytes give
				// "637000000000000000.2048"; same time and size count as the same file whatever
				// its name.
				string fileGuid = 
					System.IO.File.GetLastWriteTime(fileName).Ticks.ToString() + "." + 
					fileInfo.Length.ToString();

				var doc = new XmlDocument();
				doc.XmlResolver = null;

				// Xml file check
				if (!System.IO.File.Exists(filePath))
				{
					var importTimesNode = doc.CreateElement(ELEMENT_FILES);
					doc.AppendChild(importTimesNode);
					doc.Save(filePath);
				}
				else
				{
					// A file that fails to load is overwritten with an empty Files root, dropping
					// earlier entries.
					try { doc.Load(filePath); }
					catch
					{
						var importTimesNode = doc.CreateElement(ELEMENT_FILES);
						doc.AppendChild(importTimesNode);
						doc.Save(filePath);
					}
				}
				
				var filesNode = doc.SelectSingleNode(ELEMENT_FILES);

				string xpathQuery = "/" + ELEMENT_FILES + "/" + ELEMENT_FILE + "[@" + ATTRIBUTE_GUID + "='" + fileGuid + "']";

				// Remove this node
				if (setImported)
				{
					// With setImported the entry is deleted instead of checked; true only if a
					// matching entry existed.
					XmlNode removeNode = filesNode.SelectSingleNode(xpathQuery);

					if (removeNode == null)
						return false;

					filesNode.RemoveChild(removeNode);
					doc.Save(filePath);
					return true;
				}

				// Check if this is a file we've already imported
				var existingNode = filesNode.SelectSingleNode(xpathQuery);
				// A matching entry marked "1" returns false with nothing written; otherwise a new
				// entry is appended and true returned.
				if((existingNode != null) && (((XmlElement)existingNode).GetAttribute(ATTRIBUTE_IMPORTTIMES).Equals("1")))
					return false;

				// Add this and say it's good to import
				var newNode = doc.CreateElement(ELEMENT_FILE);
				newNode.SetAttribute(ATTRIBUTE_GUID, fileGuid);
				newNode.SetAttribute(ATTRIBUTE_IMPORTTIMES, "1");
				newNode.SetAttribute("filename", fileName);
				filesNode.AppendChild(newNode);

				doc.Save(filePath);

				return true;
			}
		}

		#region Private methods
		/// <summary>
		/// Lazy loads a cache instance.
		/// </summary>
        private static ICache GetCache(ref ICache cacheInstance, string cacheID, uint transientLimitKB)
        {
            // Locked, so that two threads that ask first at once get the same instance.
            lock (ThreadLock)
            {
                // The ref parameter lets one helper fill either static field; ID and limit are set
                // only if the instance also implements ICacheInternal.
                if (cacheInstance == null)
                {
                    cacheInstance = ClassTypeImplementingInterface.CreateInstance<ICache>();
                    ICacheInternal cacheInternal = cacheInstance as ICacheInternal;
                    if (cacheInternal != null)
                    {
                        cacheInternal.CacheUniqueID = cacheID;
                        cacheInternal.TransientFilesLimitKB = transientLimitKB;
                    }
                }
            }
            return cacheInstance;
        }
		#endregion
	}
}
