// Stand-in for WPF's System.Windows.Media.Media3D (PresentationCore), which Mono does not have:
// only the members that ElraNo calls, in WPF's row-vector convention (a point is a row vector
// multiplied from the left, the fourth row holds the translation).
using System;

namespace System.Windows.Media.Media3D
{
    public struct Point3D
    {
        #region Member Variables

        private double mdX;

        private double mdY;

        private double mdZ;

        #endregion Member Variables

        public double X { get { return mdX; } set { mdX = value; } }
        public double Y { get { return mdY; } set { mdY = value; } }
        public double Z { get { return mdZ; } set { mdZ = value; } }

        public Point3D(double dX, double dY, double dZ)
        {
            mdX = dX;
            mdY = dY;
            mdZ = dZ;
        }
    }

    public struct Matrix3D
    {
        #region Member Variables

        /// <summary>
        /// The 16 values row by row; replaced, never changed in place, so copies stay independent.
        /// </summary>
        private double[] marrM;

        #endregion Member Variables

        public double M11 { get { return marrM[0]; } }
        public double M12 { get { return marrM[1]; } }
        public double M13 { get { return marrM[2]; } }
        public double M21 { get { return marrM[4]; } }
        public double M22 { get { return marrM[5]; } }
        public double M23 { get { return marrM[6]; } }
        public double M31 { get { return marrM[8]; } }
        public double M32 { get { return marrM[9]; } }
        public double M33 { get { return marrM[10]; } }
        public double OffsetX { get { return marrM[12]; } }
        public double OffsetY { get { return marrM[13]; } }
        public double OffsetZ { get { return marrM[14]; } }

        public Matrix3D(double m11, double m12, double m13, double m14,
            double m21, double m22, double m23, double m24,
            double m31, double m32, double m33, double m34,
            double offsetX, double offsetY, double offsetZ, double m44)
        {
            marrM = new double[] { m11, m12, m13, m14, m21, m22, m23, m24, m31, m32, m33, m34, offsetX, offsetY, offsetZ, m44 };
        }

        /// <summary>
        /// This = this * matrix: a point is transformed by this matrix first, then by the given one.
        /// </summary>
        public void Append(Matrix3D matrix)
        {
            double[] arrRes = new double[16];
            for (int iRow = 0; iRow < 4; iRow++)
            {
                for (int iCol = 0; iCol < 4; iCol++)
                {
                    for (int k = 0; k < 4; k++)
                    {
                        arrRes[iRow * 4 + iCol] += marrM[iRow * 4 + k] * matrix.marrM[k * 4 + iCol];
                    }
                }
            }
            marrM = arrRes;
        }

        public Point3D Transform(Point3D point)
        {
            double[] arrIn = { point.X, point.Y, point.Z, 1.0 };
            double[] arrOut = new double[4];
            for (int iCol = 0; iCol < 4; iCol++)
            {
                for (int k = 0; k < 4; k++)
                {
                    arrOut[iCol] += arrIn[k] * marrM[k * 4 + iCol];
                }
            }
            return new Point3D(arrOut[0] / arrOut[3], arrOut[1] / arrOut[3], arrOut[2] / arrOut[3]);
        }
    }
}
