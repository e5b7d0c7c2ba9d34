/*
 * Builds jagged double arrays of the requested sizes, allocating the inner levels up front.
 */
namespace Draravik {
    internal static class RectangularArrays {
        internal static double[][][] RectangularDoubleArray(int size1, int size2, int size3) {
            double[][][] mat = new double[size1][][];
            for (int i = 0; i < size1; i++) {
                mat[i] = new double[size2][];
                // With a negative third size, the innermost level is left null, so callers must
                // fill it themselves.
                if (size3 > -1) {
                    for (int j = 0; j < size2; j++) {
                        mat[i][j] = new double[size3];
                    }
                }
            }
            return mat;
        }
        internal static double[][] RectangularDoubleArray(int size1, int size2) {
            // Each row has length size2 and is zero-filled by the runtime.
            double[][] newArray = new double[size1][];
            for (int i = 0; i < size1; i++) {
                newArray[i] = new double[size2];
            }
            return newArray;
        }
    }
}
