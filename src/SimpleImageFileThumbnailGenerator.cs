using System;
using System.Drawing;

namespace Braveren.AppFramework
{
    public class ThumbnailGeneratorsRegistration : ExtenderRegistration
    {
		private static string[] dependon = new string[] { "ICache" };
		private static string[] publish = new string[] {};
		
		override public ExtenderRegistration.Error GetDependencies(out string[] depending, out string[] publishing)
		{
			depending = dependon;
			publishing = publish;
			return ExtenderRegistration.Error.OK;
		}

        override public ExtenderRegistration.Error Init()
        {
			// Regist a simple string(path) thumbnail generator
			Caches.ThumbnailCache.RegisterGenerator<string>(new SimpleImageFileThumbnailGenerator());
            return ExtenderRegistration.Error.OK;
        }
    }


    public class SimpleImageFileThumbnailGenerator : ICacheDataGenerator
    {
        readonly string[] extensions = new string[] { ".gif", ".jpg", ".bmp", ".tif", ".png"};

        public CacheKey CreateCacheKey(object srcObject, object requestProps)
        {
            string path = srcObject as string;
            if (path != null && CanHandleExtension(path))
            {
                // The key is a 64-bit FNV-1a hash of the lowercased path, seeded with the type's
                // part of the key, so that two paths of a large library do not share an entry as
                // they can with a 32-bit hash code. Paths that differ only in case share an entry.
                CacheKey key = new CacheKey(this.GetType(), 0);
                foreach (char c in path.ToLower())
                    key.key = unchecked((key.key ^ c) * 1099511628211);
                return key;
            }

            return CacheKey.None;
        }

        bool CanHandleExtension(string path)
        {
            bool handled = false;
            foreach (string extension in extensions)
            {
                // This is a case-insensitive suffix match on the extension.
                if (path.EndsWith(extension, true, null))
                {
                    handled = true;
                    break;
                }
            }

            return handled;
        }

        public bool NeedUpdate(object srcObject, object requestProps, ICacheItem cacheItem)
        {
            if (cacheItem == null)
                return true;

            // A non-null item is assumed to be a ThumbnailCacheImageFileItem and the props a
            // ThumbnailProperties. Anything else throws NullReferenceException.
            ThumbnailProperties props = requestProps as ThumbnailProperties;
            ThumbnailCacheImageFileItem thumbItem = cacheItem as ThumbnailCacheImageFileItem;

            // A cached thumbnail is reused only when its pixel size matches the request exactly.
            // Any other size triggers a rebuild.
            if (thumbItem.CachedImage.Bitmap.Width != props.Width ||
                thumbItem.CachedImage.Bitmap.Height != props.Height)
            {
                return true;
            }

            return false;
        }

        public void UpdateCacheData(object srcObject, object requestProps, ref ICacheItem cacheItem)
        {
            ThumbnailProperties thumbnailProps = requestProps as ThumbnailProperties;
            string imagePathBase = srcObject as string;

            cacheItem = new ThumbnailCacheImageFileItem(imagePathBase, thumbnailProps); // load & resize immediately
        }

        public bool Deliver(ICacheRequest request, object srcObject, object requestProps, ICacheItem cacheItem, ICacheDataTarget target)
        {
            return (cacheItem as ThumbnailCacheImageFileItem).CreateTarget(request, target);
        }

		#region <ICache> methods/properties
		
		public ICacheItem CreateCacheItem()
		{
			return new ThumbnailCacheImageFileItem();
		}

        public void Shutdown()
        {
            // nixda, just to fit thru interface
        }

		#endregion
	}
}
