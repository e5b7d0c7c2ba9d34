/*
 * Groups two integer tags, row and column counts and a flat array of double values.
 */
namespace Draravik.IXRETEC {
    internal class Data_t {
        internal int rid;
        internal int type;
        internal int rows;
        internal int cols;
        internal double[] data = new double[100];

        internal Data_t(int rid, int type, int rows, int cols, double[] data) {
            this.rid = rid;
            this.type = type;
            this.rows = rows;
            this.cols = cols;
            // Keeps the caller's array reference itself, so no copy is made.
            this.data = data;
        }
    }
}
