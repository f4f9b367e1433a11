using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using WelbeBex.Icons;
using WelbeBex.Xplat;
using WelbeBex.Xplat.UI;
using tordaVel.Models;

namespace tordaVel.UI
{
    /// <summary>
    /// Cover art embedded in the tags of a downloaded media file.
    /// </summary>
    public static class Artwork
    {
        /// <summary>
        /// Keyed by media ID and size, so one cover asked for at two sizes is held twice.
        /// </summary>
        static readonly LRUCache<string, Image> memoryCache = new LRUCache<string, Image>(100);

        /// <summary>
        /// Placeholder for media without art; each read builds a new image, so disposing one leaves
        /// the others intact.
        /// </summary>
        public static Image Default => Icon.Image("music", 150, BrandColour.LightGrey);

        /// <summary>
        /// Reads and scales the art off the UI thread and calls the handler on the UI thread; an
        /// image from the memory cache is handed over at once. Media that is null, not downloaded
        /// or without art gets Default.
        /// </summary>
        public static void Get(IAudioMedia media, int squareSize, bool allowMemoryCaching, CacheResultHandler<Image> handler)
        {
            var key = media?.ID + "@" + squareSize;
            if (allowMemoryCaching && media?.ID != null)
            {
                var cachedImage = memoryCache.Get(key);
                if (cachedImage != null)
                {
                    handler?.Invoke(cachedImage, CacheSource.Memory);
                    return;
                }
            }

            Task.Run(() =>
            {
                BitmapSource bitmap = null;
                try
                {
                    bitmap = Read(media, squareSize);
                }
                catch (Exception e)
                {
                    Log.Warning($"Couldn't read the artwork of {media?.URL}", e);
                }

                Async.DoOnMain(() =>
                {
                    Image image = bitmap;
                    if (image != null && allowMemoryCaching && media.ID != null)
                    {
                        memoryCache.Put(key, image);
                    }
                    handler?.Invoke(image ?? Default, CacheSource.Uncached);
                });
            });
        }

        /// <summary>
        /// The bitmap is decoded at the asked width (a size of 0 or less keeps the stored size) and
        /// frozen so that the UI thread can use it.
        /// </summary>
        static BitmapSource Read(IAudioMedia media, int squareSize)
        {
            if (media?.URL == null || !media.URL.IsFile || !File.Exists(media.URL.LocalPath))
                return null;

            byte[] data;
            using (var file = TagLib.File.Create(media.URL.LocalPath))
            {
                var picture = file.Tag.Pictures.FirstOrDefault();
                if (picture == null)
                    return null;
                data = picture.Data.Data;
            }

            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.StreamSource = new MemoryStream(data);
            if (squareSize > 0)
            {
                bitmap.DecodePixelWidth = squareSize;
            }
            bitmap.EndInit();
            bitmap.Freeze();
            return bitmap;
        }
    }
}
