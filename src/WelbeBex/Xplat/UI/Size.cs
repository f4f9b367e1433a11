using System;

namespace WelbeBex.Xplat.UI {
    /// <summary>
    /// A struct to represent an integer size with both width and height in a specific native resolution.
    /// </summary>
    public struct Size {
        public int Width { get; set; }
        public int Height { get; set; }

        #region Initialisation

        public Size(int width, int height) : this() {
            Width = width;
            Height = height;
        }

        /// <summary>
        /// Rounds up, so fractional content is never clipped: 10.1 × 4.0 becomes 11 × 4.
        /// </summary>
        public Size(float width, float height) : this() {
            Width = (int)Math.Ceiling(width);
            Height = (int)Math.Ceiling(height);
        }

        #endregion Initialisation

        public bool IsEmpty {
            get {
                // Empty when either side is zero; negative sizes count as non-empty.
                return Width == 0 || Height == 0;
            }
        }
    }
}
