/*
 * Identifies an item by section and row index in a sectioned list and compares by value; Empty
 * uses -1 for both to mean no position.
 */
using System;

namespace WelbeBex.Xplat.UI {
    public struct RowPath {
        #region Initialisation

        public RowPath(int section, int row):this() {
            Section = section;
            Row = row;
        }

        #endregion

        public int Section { get; set; }
        public int Row { get; set; }

        /// <summary>
        /// Gets the empty RowPath
        /// </summary>
        /// <returns>RowPath with section and row set to -1</returns>
        public static RowPath Empty {
            get {
                // Empty equals any other RowPath(-1, -1).
                return new RowPath(-1, -1);
            }
        }

        public override bool Equals(object obj) {
            if (!(obj is RowPath)) {
                return false;
            }
            var rowPath = (RowPath)obj;
            return rowPath.Section == this.Section && rowPath.Row == this.Row;
        }

        public override int GetHashCode() {
            // Equal paths get equal hashes; for example, Section 2 and Row 5 give 2 XOR 5 = 7.
            return Row ^ Section;
        }

        public override string ToString() {
            return string.Format("[RowPath: Section={0}, Row={1}]", Section, Row);
        }

        #region Operators
        public static bool operator ==(RowPath a, RowPath b) {
            if (System.Object.ReferenceEquals(a, b)) {
                return true;
            }

            if (((object)a == null) || ((object)b == null)) {
                return false;
            }

            // Two paths are equal exactly when both Section and Row match, which is the same test
            // Equals applies.
            return a.Section == b.Section && a.Row == b.Row;
        }

        public static bool operator !=(RowPath a, RowPath b) {
            return !(a == b);
        }
        #endregion
    }
}
