/*
 * Internal WPF bitmap contract. It creates a BitmapSource from a bundle path, raw bytes, a file or
 * a solid colour, and each of these takes a scale factor. It reports scaled and pixel sizes along
 * with the scale, tints and resizes an image into a new bitmap, saves it as PNG and disposes it.
 */
namespace WelbeBex.Xplat.UI
{
    internal interface INativeImageProvider
    {
        /// <summary>
        /// Lists the files found under a bundle base path.
        /// </summary>
        System.Collections.Generic.IEnumerable<string> GetBundledFiles(string bundleBasePath);
        System.Windows.Media.Imaging.BitmapSource ImageFromBundle(string bundlePath, float scale);
        System.Windows.Media.Imaging.BitmapSource ImageFromData(byte[] data, float scale);
        System.Windows.Media.Imaging.BitmapSource ImageFromFile(System.IO.FileInfo file, float scale);
        /// <summary>
        /// Width and height here are in pixels as ints; scale is passed separately, as in the other
        /// creators.
        /// </summary>
        System.Windows.Media.Imaging.BitmapSource ImageFromColour(Colour colour, int width, int height, float scale);
        /// <summary>
        /// Scaled sizes are floats and pixel sizes are ints, and GetScale returns the factor that
        /// relates them.
        /// </summary>
        float GetScaledWidth(System.Windows.Media.Imaging.BitmapSource image);
        float GetScaledHeight(System.Windows.Media.Imaging.BitmapSource image);
        int GetPixelWidth(System.Windows.Media.Imaging.BitmapSource image);
        int GetPixelHeight(System.Windows.Media.Imaging.BitmapSource image);
        float GetScale(System.Windows.Media.Imaging.BitmapSource image);
        System.Windows.Media.Imaging.BitmapSource TintImage(System.Windows.Media.Imaging.BitmapSource image, Colour tintColour);
        /// <summary>
        /// The resize mode is a type nested in Image.
        /// </summary>
        System.Windows.Media.Imaging.BitmapSource ResizeImage(System.Windows.Media.Imaging.BitmapSource image, int width, int height, Image.ResizeMode mode);
        void SaveAsPNG(System.Windows.Media.Imaging.BitmapSource image, System.IO.FileInfo file);
        /// <summary>
        /// DisposeImage is the explicit step for releasing a bitmap obtained from this provider.
        /// </summary>
        void DisposeImage(System.Windows.Media.Imaging.BitmapSource image);
    }
}
