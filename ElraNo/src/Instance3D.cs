/*
 * Models one placement of a 3DXML reference inside its parent and turns its relative matrix into
 * output values. The matrix string holds twelve space-separated numbers: a 3x3 rotation read row
 * by row, then a translation. ComputeAbsPosMatrices walks down through the reference's child
 * instances, giving each child its relative matrix combined with the parent's absolute one.
 * ComputeBoundingBox then maps the representation's box through that absolute matrix. Two writers
 * emit one component record per instance as escaped text lines; the hybrid writer recurses into
 * the children. Most methods swallow exceptions and fall back to empty strings or previous values.
 */
using System;
using System.Linq;
using System.IO;
using System.Globalization;
using System.Windows.Media.Media3D;

namespace ElraNo
{
    /// <summary>
    ///  Instance of a 3D Object (Each 3D Object can have multiple children (more than one instance of that 3D Object))
    /// </summary>
    internal class Instance3D : BaseNode
    {
        #region Member Variables

        private int miIsAggregatedBy;

        private int miIsInstanceOf;

        /// <summary>
        /// Indices 0–8 are the rotation row by row and 9–11 the translation, with '.' as decimal
        /// separator. Every parser in this class depends on that layout.
        /// </summary>
        private string msRelativeMatrix;

        /// <summary>
        /// Comma-separated "x,y,z". It changes only when ComputeTranslation succeeds or when
        /// WriteAsComponentHybrid stores that method's result.
        /// </summary>
        private string msTranslation;

        private string msEulerAngles;

        /// <summary>
        /// Box corners as "x,y,z" strings. They are null until ComputeBoundingBox runs; after that
        /// msllP holds the per-axis minimum and msurP the maximum.
        /// </summary>
        private string msllP;

        private string msurP;

        /// <summary>
        /// Absolute transform in the same 12-value layout as the relative matrix. It starts as
        /// identity with zero translation and stays so until ComputeMatAbsPos replaces it.
        /// </summary>
        private double[] mMatAbsPos;

        /// <summary>
        /// The reference this instance places. The writers and compute methods dereference it, and
        /// its ListInst3D supplies the child instances.
        /// </summary>
        private Reference3D mRef3D;

        private string msName;

        #endregion Member Variables

        public int AggregatedBy { get { return miIsAggregatedBy; } }
        public int InstanceOf { get { return miIsInstanceOf; } }
        public string RelativeMatrix { get { return msRelativeMatrix; } }
        public string Translation { get { return msTranslation; } }
        public string EulerAngles { get { return msEulerAngles; } }
        public string LowerLeftPoint { get { return msllP; } }
        public string UpperRightPoint { get { return msurP; } }
        public double[] MatAbsPos { get { return mMatAbsPos; } }
        public Reference3D Ref3D { get { return mRef3D; } set { mRef3D = value; } }
        public string Name { get { return msName; } }

        #region Constructor

        public Instance3D(int iIDIn, string sNameIn, int iAggregatedBy, int iInstanceOf, string sRelativeMatrix)
            : base(iIDIn, "Instance3D")
        {
            try
            {
                msName = sNameIn;
                miIsAggregatedBy = iAggregatedBy;
                miIsInstanceOf = iInstanceOf;
                msRelativeMatrix = sRelativeMatrix;
                // Translation starts as "0,0,0" so WriteAsSingleComponent still has three numbers
                // for org if ComputeTranslation never ran.
                msTranslation = "0,0,0";
                msEulerAngles = "0,0,0";
                mMatAbsPos = new double[] { 1.0, 0.0, 0.0, 0.0, 1.0, 0.0, 0.0, 0.0, 1.0, 0.0, 0.0, 0.0 };
            }
            catch (Exception)
            {
                msName = "";
            }
        }

        #endregion Constructor

        #region Public Methods
        /// <summary>
        /// Writes the Hybrid model structure tothe stream (Instances are wirtten as components - each component has another component as child) - multiple refernces are used
        /// </summary>
        public int WriteAsComponentHybrid(StreamWriter modelFile, Instance3D objInst3DParent)
        {
            int iErrOut = 0;
            // Hybrid output uses the relative translation and angles rather than the absolute
            // matrix, so each nested record is positioned relative to the record that contains it.
            msTranslation = ComputeTranslation();
            // The angles go to a local, so the field keeps its previous value here, unlike in
            // WriteAsSingleComponent.
            string sEulerAngles = ComputeEulerAngles();
            // now write the instance nodes
            try
            {
                // Quotes are written as \" and every line ends in a backslash, so the records form
                // one escaped text continued across lines.
                modelFile.WriteLine("{\\\"clNm\\\":\\\"cMp\\\",\\");
                // The type-name line is written only when the reference has a representation.
                if (mRef3D.RefRep != null)
                {
                    modelFile.WriteLine("\\\"tpNm\\\":\\\"" + mRef3D.Name + "_" + mRef3D.ID.ToString() + "\\\",\\");
                }
                modelFile.WriteLine("\\\"mNm\\\":\\\"" + Name + "_" + ID.ToString() + "\\\",\\");
                modelFile.WriteLine("\\\"llP\\\":[0.0,0.0,0.0],\\"); // lower left point
                modelFile.WriteLine("\\\"urP\\\":[10.0,10.0,10.0],\\"); // upper right point
                modelFile.WriteLine("\\\"elA\\\":[" + sEulerAngles + "],\\");
                modelFile.WriteLine("\\\"org\\\":[" + msTranslation + "],\\");
                modelFile.WriteLine("\\\"aNr\\\":1,\\");
                modelFile.WriteLine("\\\"eNm\\\":\\\"cmp" + Name + "_" + ID.ToString() + "\\\",\\");
                modelFile.WriteLine("\\\"col\\\":[1.0,1.0,0.0,1.0],\\");
                // A comma follows only when the children block comes next.
                modelFile.WriteLine("\\\"bVis\\\":1" + (mRef3D.ListInst3D.Count > 0 ? "," : "") + "\\");

                // Children are written depth first inside this record's ents array. Every record,
                // including the last in an array, is closed with "},".
                if (mRef3D.ListInst3D.Count > 0)
                {
                    modelFile.WriteLine("\\\"ents\\\":[\\");
                    foreach (Instance3D objInst in mRef3D.ListInst3D)
                    {
                        objInst.WriteAsComponentHybrid(modelFile, this);
                    }
                    modelFile.WriteLine("],\\");
                }
                modelFile.WriteLine("},\\");
            }
            catch (Exception)
            {
                // A failure partway leaves the lines already written in the stream and only
                // signals -1 to the caller.
                iErrOut = -1;
            }
            return iErrOut;
        }

        /// <summary>
        /// Writes the reduced model structure to the stream (Instances are wirtten as components)
        /// </summary>
        public int WriteAsSingleComponent(StreamWriter modelFile)
        {
            int iErrOut = 0;
            // This writer does not recompute the translation. org uses whatever msTranslation
            // holds, and the box uses the absolute corners, so ComputeBoundingBox and
            // ComputeTranslation should run first.
            msEulerAngles = ComputeEulerAngles();
            // now write the instance nodes
            try
            {
                modelFile.WriteLine("{\\\"clNm\\\":\\\"cMp\\\",\\");
                modelFile.WriteLine("\\\"tpNm\\\":\\\"" + mRef3D.Name + "_" + mRef3D.ID.ToString() + "\\\",\\");
                modelFile.WriteLine("\\\"mNm\\\":\\\"" + Name + "_" + ID.ToString() + "\\\",\\");
                // If ComputeBoundingBox has not run, msllP and msurP are null and these brackets
                // come out empty.
                modelFile.WriteLine("\\\"llP\\\":[" + msllP + "],\\"); // lower left point
                modelFile.WriteLine("\\\"urP\\\":[" + msurP + "],\\"); // upper right point
                modelFile.WriteLine("\\\"elA\\\":[" + msEulerAngles + "],\\");
                modelFile.WriteLine("\\\"org\\\":[" + msTranslation + "],\\");
                modelFile.WriteLine("\\\"aNr\\\":1,\\");
                modelFile.WriteLine("\\\"eNm\\\":\\\"cmp" + Name + "_" + ID.ToString() + "\\\",\\");
                modelFile.WriteLine("\\\"col\\\":[1.0,1.0,0.0,1.0],\\");
                // No children are written here, so every instance becomes one flat record.
                modelFile.WriteLine("\\\"bVis\\\":1},\\");
            }
            catch (Exception)
            {
                iErrOut = -1;
            }
            return iErrOut;
        }

        public string ComputeTranslation()
        {
            double x, y, z;
            string sTranslation = "";
            try
            {
                // A new NumberFormatInfo with '.' as separator makes parsing and output ignore the
                // thread culture, so "2.5" is not misread under a comma-decimal culture.
                NumberFormatInfo nfi = new NumberFormatInfo();
                nfi.NumberDecimalSeparator = ".";
                // Only tokens 9–11 are read, e.g. a matrix ending "10 0 2.5" gives "10,0,2.5".
                // Fewer than twelve tokens or a bad number lands in the catch and returns an empty
                // string without touching msTranslation.
                string[] arrRelMat = msRelativeMatrix.Split(' ');
                x = Convert.ToDouble(arrRelMat[9], nfi);
                y = Convert.ToDouble(arrRelMat[10], nfi);
                z = Convert.ToDouble(arrRelMat[11], nfi);
                sTranslation = x.ToString(nfi) + "," + y.ToString(nfi) + "," + z.ToString(nfi);
                msTranslation = sTranslation;
            }
            catch (Exception)
            {
            }
            return sTranslation;
        }

        public string ComputeEulerAngles()
        {
            double x, y, z;
            string sEulerAngles = "";
            try
            {
                NumberFormatInfo nfi = new NumberFormatInfo();
                nfi.NumberDecimalSeparator = ".";
                string[] arrRelMat = msRelativeMatrix.Split(' ');
                double[] R = new double[9];
                for (int i = 0; i < 9; i++)
                {
                    // Rounding to five decimals turns float noise such as 1E-17 into 0. That lets
                    // the exact sy test below detect the singular case.
                    R[i] = Math.Round(Convert.ToDouble(arrRelMat[i], nfi), 5);
                }
                // sy is the hypotenuse of R[0] and R[1]. For a rotation matrix it is zero only
                // when the first row is (0, 0, ±1), the gimbal-lock case handled in the else
                // branch.
                double sy = Math.Sqrt(R[0] * R[0] + R[1] * R[1]);
                if (sy != 0.0)
                {
                    x = Math.Atan2(-R[2], sy);
                    y = Math.Atan2(R[1], R[0]);
                    z = Math.Atan2(R[5], R[8]);
                }
                else
                {
                    // singularity in euler angle representation, gimbal lock applies
                    if (R[2] < 0.0)
                    {
                        // Example: R = 0 0 -1 / 0 1 0 / 1 0 0 gives sy = 0 and R[2] = -1, so x =
                        // 90°, y = 0 and z = atan2(0, 1) = 0. The output is "0,90,0".
                        x = Math.PI / 2.0;
                        y = 0.0;
                        z = Math.Atan2(R[3], R[4]);
                    }
                    else
                    {
                        x = -Math.PI / 2.0;
                        y = 0.0;
                        z = -Math.Atan2(R[3], R[4]);
                    }
                }
                // in degree space
                x = x * 180.0 / Math.PI;
                y = y * 180.0 / Math.PI;
                z = z * 180.0 / Math.PI;
                // Output order is z, x, y in degrees, not x, y, z. A failure anywhere returns an
                // empty string, which the writers emit as [].
                sEulerAngles = z.ToString(nfi) + "," + x.ToString(nfi) + "," + y.ToString(nfi);
            }
            catch (Exception)
            {
            }
            return sEulerAngles;
        }

        /// <summary>
        /// Computes the whole transformation chain of all child instances, needed to set the location relative to the root component
        /// </summary>
        public void ComputeAbsPosMatrices()
        {
            // An exception stops the walk and leaves the remaining siblings and their subtrees
            // with their earlier matrices.
            try
            {
                foreach (Instance3D objInst in mRef3D.ListInst3D)
                {
                    // Each child is computed from this instance's current absolute matrix before
                    // the walk descends into it. So this instance's matrix must already be final;
                    // the method itself never changes it.
                    objInst.ComputeMatAbsPos(MatAbsPos);
                    objInst.ComputeAbsPosMatrices();
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Computes the transformed boudning box points online
        /// </summary>
        public void ComputeBoundingBox()
        {
            try
            {
                // Without a representation the box collapses to one point, the absolute
                // translation. For example, offset 5,0,0 gives both corners "5,0,0".
                if (mRef3D.RefRep != null)
                {
                    msllP = ComputeTransformedPoint(mRef3D.RefRep.LowerLeftPoint);
                    msurP = ComputeTransformedPoint(mRef3D.RefRep.UpperRightPoint);
                    // A rotation can put the smaller transformed coordinate in the second corner,
                    // so the corners are reordered per axis.
                    ComparePoints(ref msllP, ref msurP);
                }
                else
                {
                    msllP = ComputeTransformedPoint("0.0,0.0,0.0");
                    msurP = ComputeTransformedPoint("0.0,0.0,0.0");
                    ComparePoints(ref msllP, ref msurP);
                }
            }
            catch (Exception)
            {
                msllP = "0.0,0.0,0.0";
                msurP = "0.0,0.0,0.0";
            }
        }
        #endregion Public Methods

        #region Private Methods
        /// <summary>
        /// Computes the point using the translation vector
        /// </summary>
        private string ComputeTranslatedPoint(string sPoint, string sTranslation)
        {
            double x, y, z;
            string sRet = "";
            try
            {
                NumberFormatInfo nfi = new NumberFormatInfo();
                nfi.NumberDecimalSeparator = ".";
                // Adds two "x,y,z" strings axis by axis, e.g. "1,2,3" and "10,0,0" give "11,2,3".
                // Any parse error returns an empty string.
                string[] arrPoint = sPoint.Split(',');
                string[] arrTranslation = sTranslation.Split(',');
                x = Convert.ToDouble(arrPoint[0], nfi) + Convert.ToDouble(arrTranslation[0], nfi);
                y = Convert.ToDouble(arrPoint[1], nfi) + Convert.ToDouble(arrTranslation[1], nfi);
                z = Convert.ToDouble(arrPoint[2], nfi) + Convert.ToDouble(arrTranslation[2], nfi);
                sRet = x.ToString(nfi) + "," + y.ToString(nfi) + "," + z.ToString(nfi);
            }
            catch (Exception)
            {
                sRet = "";
            }
            return sRet;
        }

        /// <summary>
        /// Computes the point using the absolute position matrix
        /// </summary>
        private string ComputeTransformedPoint(string sPoint)
        {
            string sRet = "";
            try
            {
                NumberFormatInfo nfi = new NumberFormatInfo();
                nfi.NumberDecimalSeparator = ".";
                // Points are comma-separated, unlike the space-separated matrix strings.
                string[] arrPoint = sPoint.Split(',');
                double[] arrPointNr = new double[3];
                for (int i = 0; i < 3; i++)
                {
                    arrPointNr[i] = Convert.ToDouble(arrPoint[i], nfi);
                }
                // WPF's Matrix3D uses row vectors with the translation in the fourth row, matching
                // the 12-value layout. Transform computes point × matrix, so identity rotation
                // with offset 5,0,0 moves 1,0,0 to 6,0,0.
                Matrix3D m3dAbsPos = new Matrix3D(mMatAbsPos[0], mMatAbsPos[1], mMatAbsPos[2], 0.0,
                    mMatAbsPos[3], mMatAbsPos[4], mMatAbsPos[5], 0.0,
                    mMatAbsPos[6], mMatAbsPos[7], mMatAbsPos[8], 0.0,
                    mMatAbsPos[9], mMatAbsPos[10], mMatAbsPos[11], 1.0);
                Point3D pointIn = new Point3D(arrPointNr[0], arrPointNr[1], arrPointNr[2]);
                Point3D pointOut = m3dAbsPos.Transform(pointIn);
                sRet = pointOut.X.ToString(nfi) + "," +
                            pointOut.Y.ToString(nfi) + "," +
                            pointOut.Z.ToString(nfi);
            }
            catch (Exception)
            {
                // Thrown on, so ComputeBoundingBox collapses the box to the origin.
                throw;
            }
            return sRet;
        }

        /// <summary>
        ///  Needed to compare transformed points (Bounding  box) to the real point sequenze [-1.0,1.0,-2.0] instead of [1.0,-1.0,2.0] etc.
        /// </summary>
        private string ComparePoints(ref string sPoint1, ref string sPoint2)
        {
            double x1, y1, z1, x2, y2, z2;
            string sRet = "";
            try
            {
                NumberFormatInfo nfi = new NumberFormatInfo();
                nfi.NumberDecimalSeparator = ".";
                string[] arrPoint1 = sPoint1.Split(',');
                x1 = Convert.ToDouble(arrPoint1[0], nfi);
                y1 = Convert.ToDouble(arrPoint1[1], nfi);
                z1 = Convert.ToDouble(arrPoint1[2], nfi);
                string[] arrPoint2 = sPoint2.Split(',');
                x2 = Convert.ToDouble(arrPoint2[0], nfi);
                y2 = Convert.ToDouble(arrPoint2[1], nfi);
                z2 = Convert.ToDouble(arrPoint2[2], nfi);
                // Each axis is swapped independently, e.g. "1,-1,2" and "-1,1,-2" become
                // "-1,-1,-2" and "1,1,2". Results go back through the ref arguments and the return
                // value is always empty. On a parse failure both strings stay unchanged.
                if (x1 > x2)
                {
                    double x3 = x2;
                    x2 = x1;
                    x1 = x3;
                }
                if (y1 > y2)
                {
                    double y3 = y2;
                    y2 = y1;
                    y1 = y3;
                }
                if (z1 > z2)
                {
                    double z3 = z2;
                    z2 = z1;
                    z1 = z3;
                }
                sPoint1 = x1.ToString(nfi) + "," + y1.ToString(nfi) + "," + z1.ToString(nfi);
                sPoint2 = x2.ToString(nfi) + "," + y2.ToString(nfi) + "," + z2.ToString(nfi);
            }
            catch (Exception)
            {
            }
            return sRet;
        }

        private void ComputeMatAbsPos(double[] arrMatAbsPosParent)
        {
            try
            {
                NumberFormatInfo nfi = new NumberFormatInfo();
                nfi.NumberDecimalSeparator = ".";
                string[] arrRelMat = msRelativeMatrix.Split(' ');
                // The array has one slot per token, but indices up to 11 are read. A shorter
                // string throws, and the catch leaves mMatAbsPos as it was.
                double[] arrMat = new double[arrRelMat.Length];
                for (int i = 0; i < arrRelMat.Length; i++)
                {
                    arrMat[i] = Convert.ToDouble(arrRelMat[i], nfi);
                }
                Matrix3D m3dRelMatrix = new Matrix3D(arrMat[0], arrMat[1], arrMat[2], 0.0,
                        arrMat[3], arrMat[4], arrMat[5], 0.0,
                        arrMat[6], arrMat[7], arrMat[8], 0.0,
                        arrMat[9], arrMat[10], arrMat[11], 1.0);
                Matrix3D m3dAbsPosMatrixParent =
                     new Matrix3D(arrMatAbsPosParent[0], arrMatAbsPosParent[1], arrMatAbsPosParent[2], 0.0,
                        arrMatAbsPosParent[3], arrMatAbsPosParent[4], arrMatAbsPosParent[5], 0.0,
                        arrMatAbsPosParent[6], arrMatAbsPosParent[7], arrMatAbsPosParent[8], 0.0,
                        arrMatAbsPosParent[9], arrMatAbsPosParent[10], arrMatAbsPosParent[11], 1.0);
                // Append multiplies on the right, giving relative × parent: a point is placed in
                // the parent's frame and then carried by the parent's absolute transform. For
                // example, relative offset 1,0,0 under a parent with identity rotation and offset
                // 10,0,0 yields absolute offset 11,0,0.
                m3dRelMatrix.Append(m3dAbsPosMatrixParent);
                // A new array is assigned rather than filled in place, so arrays already handed
                // out through MatAbsPos keep their old values.
                mMatAbsPos = new double[12];
                mMatAbsPos[0] = m3dRelMatrix.M11;
                mMatAbsPos[1] = m3dRelMatrix.M12;
                mMatAbsPos[2] = m3dRelMatrix.M13;
                mMatAbsPos[3] = m3dRelMatrix.M21;
                mMatAbsPos[4] = m3dRelMatrix.M22;
                mMatAbsPos[5] = m3dRelMatrix.M23;
                mMatAbsPos[6] = m3dRelMatrix.M31;
                mMatAbsPos[7] = m3dRelMatrix.M32;
                mMatAbsPos[8] = m3dRelMatrix.M33;
                mMatAbsPos[9] = m3dRelMatrix.OffsetX;
                mMatAbsPos[10] = m3dRelMatrix.OffsetY;
                mMatAbsPos[11] = m3dRelMatrix.OffsetZ;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Row-major 3x3 product mat1 × mat2; both arrays need at least nine entries.
        /// </summary>
        public double[] MultiplyRotationMatrix(double[] mat1, double[] mat2)
        {
            return new double[]
            {
                mat1[0] * mat2[0] + mat1[1] * mat2[3] + mat1[2] * mat2[6],  // 0
                mat1[0] * mat2[1] + mat1[1] * mat2[4] + mat1[2] * mat2[7],  // 1
                mat1[0] * mat2[2] + mat1[1] * mat2[5] + mat1[2] * mat2[8],  // 2
                mat1[3] * mat2[0] + mat1[4] * mat2[3] + mat1[5] * mat2[6],  // 3
                mat1[3] * mat2[1] + mat1[4] * mat2[4] + mat1[5] * mat2[7],  // 4
                mat1[3] * mat2[2] + mat1[4] * mat2[5] + mat1[5] * mat2[8],  // 5
                mat1[6] * mat2[0] + mat1[7] * mat2[3] + mat1[8] * mat2[6],  // 6
                mat1[6] * mat2[1] + mat1[7] * mat2[4] + mat1[8] * mat2[7],  // 7
                mat1[6] * mat2[2] + mat1[7] * mat2[5] + mat1[8] * mat2[8],  // 8
            };
        }

        /// <summary>
        /// Multiplies the row vector mat1[0..2] by the 3x3 matrix mat2, giving three values.
        /// Entries of mat1 past index 2 are not read.
        /// </summary>
        public double[] MultiplyRotationVector(double[] mat1, double[] mat2)
        {
            return new double[]
            {
                mat1[0] * mat2[0] + mat1[1] * mat2[3] + mat1[2] * mat2[6],  // 0
                mat1[0] * mat2[1] + mat1[1] * mat2[4] + mat1[2] * mat2[7],  // 1
                mat1[0] * mat2[2] + mat1[1] * mat2[5] + mat1[2] * mat2[8],  // 2
            };
        }
        #endregion Private Methods
    }
}
