/*
 * Wraps a WPF BitmapSource as the cross-platform image type. Loading, measuring, tinting,
 * resizing, saving and disposing are all passed to one static native image provider shared by
 * every instance. Bundled images are found through a name-to-file map that is built once, under a
 * lock, on the first FromBundle call; later calls only read it. The factory methods return null
 * instead of throwing when nothing can be loaded, and implicit conversions let an Image and a
 * BitmapSource stand in for each other.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;

namespace WelbeBex.Xplat.UI {
    /// <summary>
    /// An immutable representation of an image and its backing <see cref="BitmapSource"/> object.
    /// </summary>
    public class Image : IDisposable {
        //Make sure there is only one native image provider.
        static readonly INativeImageProvider provider = new WelbeBex.Xplat.UI.WPF.NativeImageProvider();
        /// <summary>
        /// Maps an image name without its extension, such as "logo@2x", to the bundled file chosen
        /// for it; it stays null until the first FromBundle call fills it.
        /// </summary>
        static Dictionary<string, string> bundleImages = null;
        static readonly object bundleImageLock = new object();

        public enum ResizeMode {
            AspectFit //The only currently supported mode 
        }

        BitmapSource native;

        #region Initialisation

        /// <summary>
        /// Gets the named image from the bundle.
        /// </summary>
        /// <returns>The bundled image, or null if not found.</returns>
        /// <param name="name">The name of the image without any extensions or `@multires` declarations.</param>
        public static Image FromBundle(string name) {
            // Only building the map is locked, so concurrent first calls scan the bundle folder
            // just once.
            lock (bundleImageLock) {
                if (bundleImages == null) {
                    bundleImages = new Dictionary<string, string>();
                    var fileInfos = provider.GetBundledFiles(Bootstrapper.BundledImagesBasePath);
                    foreach (var file in fileInfos) {
                        //uppercase any file extensions (reduce number of entries)
                        //and keep only the unique file names
                        //with priority to png files
                        var fileName = Path.GetFileName(file);
                        var imageName = Path.GetFileNameWithoutExtension(fileName);
                        var extension = Path.GetExtension(fileName)?.ToUpper();
                        // A PNG always wins: a later "logo.png" replaces an earlier "logo.jpg",
                        // and a JPG or JPEG seen after the PNG is ignored. Only the extension is
                        // upper-cased; names are matched case-sensitively.
                        if (bundleImages.ContainsKey(imageName)) {
                            if (extension == ".PNG") {
                                bundleImages[imageName] = fileName;
                            }
                        }
                        else if (extension == ".PNG" || extension == ".JPG" || extension == ".JPEG") {
                            bundleImages.Add(imageName, fileName);
                        }
                    }
                }
            }
            string bundleFileName = null;
            var multiresolutionFactor = 3;
            while (bundleFileName == null && multiresolutionFactor >= 1) {
                //do we have a multiresolution image we can use for this screen scale?
                var imageNameWithFactor = multiresolutionFactor == 1 ? name : string.Format("{0}@{1}x", name, multiresolutionFactor);
                if (!bundleImages.TryGetValue(imageNameWithFactor, out bundleFileName)) {
                    multiresolutionFactor--;
                }
            }
            if (bundleFileName != null) {
                var bundledImage = provider.ImageFromBundle(Path.Combine(Bootstrapper.BundledImagesBasePath, bundleFileName), multiresolutionFactor);
                if (bundledImage != null) {
                    return new Image(bundledImage);
                }
            }
            return null;
        }

        public static Image FromData(byte[] data, float scale = 1f) {
            var imageData = provider.ImageFromData(data, scale);
            return imageData != null ? new Image(imageData) : null;
        }

        public static Image FromFile(FileInfo file, float scale = 1f) {
            BitmapSource imageData = null;
            // A missing file gives null without calling the provider.
            if (file.Exists) {
                imageData = provider.ImageFromFile(file, scale);
            }
            return imageData != null ? new Image(imageData) : null;
        }

        public static Image FromColour(Colour colour, int width, int height, float scale = 1f) {
            // Width and height are multiplied by the scale and rounded, so 10 by 20 at scale 1.5
            // becomes 15 by 30.
            if (scale != 1f) {
                width = (int)Math.Round(width * scale);
                height = (int)Math.Round(height * scale);
            }
            return provider.ImageFromColour(colour, width, height, scale);
        }
        private Image(BitmapSource image) {
            native = image;
        }
        #endregion

        #region IImage
        /// <summary>
        /// Rounded from WidthFloat, the provider's scaled width, which differs from PixelWidth when
        /// Scale is not 1.
        /// </summary>
        public int Width {
            get {
                return (int)Math.Round(WidthFloat);
            }
        }
        public int Height {
            get {
                return (int)Math.Round(HeightFloat);
            }
        }
        public float WidthFloat {
            get {
                return provider.GetScaledWidth(native);
            }
        }
        public float HeightFloat {
            get {
                return provider.GetScaledHeight(native);
            }
        }
        public int PixelWidth {
            get {
                return provider.GetPixelWidth(native);
            }
        }
        public int PixelHeight {
            get {
                return provider.GetPixelHeight(native);
            }
        }

        public float Scale {
            get {
                return provider.GetScale(native);
            }
        }

        public Image TintedImage(Colour tintColour) {
            return provider.TintImage(this, tintColour);
        }

        public Image ResizedImage(int width, int height, ResizeMode mode) {
            // When both rounded sizes already match, the same instance is returned, so disposing
            // the result also disposes this image.
            if (width == Width && height == Height) {
                return this;
            }
            return provider.ResizeImage(this, width, height, mode);
        }

        public void SaveAsPNG(FileInfo file) {
            // Any existing file is deleted first, so the provider writes a fresh one.
            if (file.Exists) {
                file.Delete();
            }
            provider.SaveAsPNG(this, file);
        }
        #endregion
        public void Dispose() {
            provider.DisposeImage(this);
        }

        #region Implicit Converters
        public static implicit operator BitmapSource(Image image) {
            return image == null ? null : image.native;
        }
        /// <summary>
        /// Each conversion wraps the bitmap in a new Image, so two conversions give different
        /// objects; null maps to null both ways.
        /// </summary>
        public static implicit operator Image(BitmapSource image) {
            return image == null ? null : new Image(image);
        }
        #endregion
    }
}
