using System;

namespace TreeModel
{
    /// <summary>
    /// A point (or a normal, or texture coordinates) of a display list.
    /// </summary>
    public class DL3DPoint
    {
        #region Member Variables

        private double mdX;

        private double mdY;

        private double mdZ;

        #endregion Member Variables

        public double X { get { return mdX; } set { mdX = value; } }
        public double Y { get { return mdY; } set { mdY = value; } }
        public double Z { get { return mdZ; } set { mdZ = value; } }
    }

    /// <summary>
    /// A triangle of a display list, its corners in drawing order.
    /// </summary>
    public class DLTriang
    {
        #region Member Variables

        private DL3DPoint mP1;

        private DL3DPoint mP2;

        private DL3DPoint mP3;

        #endregion Member Variables

        public DL3DPoint P1 { get { return mP1; } }
        public DL3DPoint P2 { get { return mP2; } }
        public DL3DPoint P3 { get { return mP3; } }

        #region Constructor

        public DLTriang(DL3DPoint objP1In, DL3DPoint objP2In, DL3DPoint objP3In)
        {
            mP1 = objP1In;
            mP2 = objP2In;
            mP3 = objP3In;
        }

        #endregion Constructor
    }

    /// <summary>
    /// A line segment of a display list.
    /// </summary>
    public class DLLine
    {
        #region Member Variables

        private DL3DPoint mP1;

        private DL3DPoint mP2;

        #endregion Member Variables

        public DL3DPoint P1 { get { return mP1; } }
        public DL3DPoint P2 { get { return mP2; } }

        #region Constructor

        public DLLine(DL3DPoint objP1In, DL3DPoint objP2In)
        {
            mP1 = objP1In;
            mP2 = objP2In;
        }

        #endregion Constructor
    }
}
