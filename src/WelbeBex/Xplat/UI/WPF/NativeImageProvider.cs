using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace WelbeBex.Xplat.UI.WPF {
    /// <summary>
    /// WPF bitmaps carry their scale as their resolution: a scale of 2 is 192 dpi, so a 200 pixel
    /// wide @2x image is 100 device-independent pixels wide. Relative paths are resolved beside the
    /// program. Every bitmap returned is frozen, so any thread may use it.
    /// </summary>
    internal class NativeImageProvider : INativeImageProvider {
        const double StandardDpi = 96;

        static string Resolve(string path) {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
        }

        public IEnumerable<string> GetBundledFiles(string bundleBasePath) {
            var folder = Resolve(bundleBasePath);
            return Directory.Exists(folder) ? Directory.GetFiles(folder) : new string[0];
        }

        public BitmapSource ImageFromBundle(string bundlePath, float scale) {
            using (var stream = File.OpenRead(Resolve(bundlePath))) {
                return Decode(stream, scale);
            }
        }

        public BitmapSource ImageFromData(byte[] data, float scale) {
            using (var stream = new MemoryStream(data)) {
                return Decode(stream, scale);
            }
        }

        public BitmapSource ImageFromFile(FileInfo file, float scale) {
            using (var stream = file.OpenRead()) {
                return Decode(stream, scale);
            }
        }

        /// <summary>
        /// Width and height are in pixels.
        /// </summary>
        public BitmapSource ImageFromColour(Colour colour, int width, int height, float scale) {
            var pixels = new byte[width * height * 4];
            for (int i = 0; i < pixels.Length; i += 4) {
                pixels[i] = colour.B;
                pixels[i + 1] = colour.G;
                pixels[i + 2] = colour.R;
                pixels[i + 3] = colour.A;
            }
            return Create(width, height, scale, pixels);
        }

        public float GetScaledWidth(BitmapSource image) {
            return (float)image.Width;
        }
        public float GetScaledHeight(BitmapSource image) {
            return (float)image.Height;
        }
        public int GetPixelWidth(BitmapSource image) {
            return image.PixelWidth;
        }
        public int GetPixelHeight(BitmapSource image) {
            return image.PixelHeight;
        }
        public float GetScale(BitmapSource image) {
            return (float)(image.DpiX / StandardDpi);
        }

        /// <summary>
        /// Keeps each pixel's alpha and replaces its colour, so the shape is drawn in the tint; the
        /// tint's own alpha scales the result.
        /// </summary>
        public BitmapSource TintImage(BitmapSource image, Colour tintColour) {
            var pixels = GetPixels(image);
            for (int i = 0; i < pixels.Length; i += 4) {
                pixels[i] = tintColour.B;
                pixels[i + 1] = tintColour.G;
                pixels[i + 2] = tintColour.R;
                pixels[i + 3] = (byte)(pixels[i + 3] * tintColour.A / 255);
            }
            return Create(image.PixelWidth, image.PixelHeight, GetScale(image), pixels);
        }

        /// <summary>
        /// AspectFit: scaled so that the whole image fits the given pixel size.
        /// </summary>
        public BitmapSource ResizeImage(BitmapSource image, int width, int height, Image.ResizeMode mode) {
            var factor = Math.Min((double)width / image.PixelWidth, (double)height / image.PixelHeight);
            var resized = new TransformedBitmap(image, new ScaleTransform(factor, factor));
            resized.Freeze();
            return resized;
        }

        public void SaveAsPNG(BitmapSource image, FileInfo file) {
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(image));
            using (var stream = file.Create()) {
                encoder.Save(stream);
            }
        }

        /// <summary>
        /// A WPF bitmap holds only managed memory, which the garbage collector frees, so there is
        /// nothing to release here.
        /// </summary>
        public void DisposeImage(BitmapSource image) {
        }

        /// <summary>
        /// Decodes the whole stream at once, so no file stays open, and sets the resolution from
        /// the scale whatever dpi the file declares.
        /// </summary>
        static BitmapSource Decode(Stream stream, float scale) {
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.StreamSource = stream;
            bitmap.EndInit();
            return Create(bitmap.PixelWidth, bitmap.PixelHeight, scale, GetPixels(bitmap));
        }

        /// <summary>
        /// The pixels as 32-bit BGRA, four bytes each.
        /// </summary>
        static byte[] GetPixels(BitmapSource image) {
            var converted = new FormatConvertedBitmap(image, PixelFormats.Bgra32, null, 0);
            var pixels = new byte[image.PixelWidth * image.PixelHeight * 4];
            converted.CopyPixels(pixels, image.PixelWidth * 4, 0);
            return pixels;
        }

        static BitmapSource Create(int width, int height, float scale, byte[] pixels) {
            var bitmap = BitmapSource.Create(width, height, StandardDpi * scale, StandardDpi * scale, PixelFormats.Bgra32, null, pixels, width * 4);
            bitmap.Freeze();
            return bitmap;
        }
    }
}
