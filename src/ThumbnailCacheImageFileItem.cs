using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Braveren.AppFramework
{
    /// <summary>
    /// The size of a requested thumbnail in pixels.
    /// </summary>
    public class ThumbnailProperties
    {
        public ThumbnailProperties(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; set; }

        public int Height { get; set; }
    }

    /// <summary>
    /// Holds the bitmap of a cached thumbnail.
    /// </summary>
    public class CachedImage : IDisposable
    {
        public CachedImage(Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public Bitmap Bitmap { get; private set; }

        public void Dispose()
        {
            Bitmap.Dispose();
        }
    }

    /// <summary>
    /// Cache item holding the thumbnail of an image file; it persists as PNG.
    /// </summary>
    public class ThumbnailCacheImageFileItem : ICacheItem, IDisposable
    {
        /// <summary>
        /// An empty item, filled by Read.
        /// </summary>
        public ThumbnailCacheImageFileItem()
        {
        }

        /// <summary>
        /// Loads the image at path and scales it to exactly props.Width x props.Height.
        /// </summary>
        public ThumbnailCacheImageFileItem(string path, ThumbnailProperties props)
        {
            // Read through a FileStream: under Mono, MONO_IOMAP does not reach libgdiplus.
            using (Stream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (Image image = Image.FromStream(stream))
            {
                CachedImage = new CachedImage(new Bitmap(image, props.Width, props.Height));
            }
        }

        public CachedImage CachedImage { get; private set; }

        public bool IsPersistable
        {
            get { return true; }
        }

        public bool CanHandleStream
        {
            get { return true; }
        }

        public bool Read(Stream inputStream, object requestProps)
        {
            // Copied, so the bitmap does not depend on the stream once it is closed.
            using (Image image = Image.FromStream(inputStream))
            {
                CachedImage = new CachedImage(new Bitmap(image));
            }
            return true;
        }

        public bool Read(string fileName, object requestProps)
        {
            using (Stream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return Read(stream, requestProps);
            }
        }

        public bool Write(Stream outputStream, object requestProps)
        {
            CachedImage.Bitmap.Save(outputStream, ImageFormat.Png);
            return true;
        }

        public bool Write(string fileName, object requestProps)
        {
            using (Stream stream = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                return Write(stream, requestProps);
            }
        }

        /// <summary>
        /// Hands the bitmap to target for request. The bitmap belongs to this item: a target that
        /// keeps it beyond the call sets KeepAlive on the request, or copies it.
        /// </summary>
        public bool CreateTarget(ICacheRequest request, ICacheDataTarget target)
        {
            return target.SetData(request, CachedImage.Bitmap);
        }

        public void Dispose()
        {
            if (CachedImage != null)
                CachedImage.Dispose();
        }
    }
}
