/*
 * Records an instance's ids, name and relative matrix text at construction; the position data
 * arrives later through SetPosData and the reference through the internal Ref setter, so both stay
 * null until then.
 */
using System;

namespace TreeModel
{
    /// <summary>
    /// A placed occurrence of a reference: its relative matrix as read, and the bounding box and
    /// absolute placement computed for it.
    /// </summary>
    public class Instance
    {
        #region Member Variables

        private string msID;

        private string msName;

        private string msRefID;

        private string msRelativeMatrix;

        private string msllP;

        private string msurP;

        private double[] mMatAbsPos;

        private Reference mRef;

        #endregion Member Variables

        public string Name { get { return msName; } }
        internal string RefID { get { return msRefID; } }
        public string LowerLeftPoint { get { return msllP; } }
        public string UpperRightPoint { get { return msurP; } }
        public double[] MatAbsPos { get { return mMatAbsPos; } }
        /// <summary>
        /// Set internally, as Tree.BuildStructure does, which leaves it null when the reference id
        /// matches no reference.
        /// </summary>
        public Reference Ref { get { return mRef; } internal set { mRef = value; } }

        #region Constructor

        public Instance(string sIDIn, string sNameIn, string sRefIDIn, string sRelativeMatrixIn)
        {
            msID = sIDIn;
            msName = sNameIn;
            msRefID = sRefIDIn;
            msRelativeMatrix = sRelativeMatrixIn;
        }

        #endregion Constructor

        #region Public Methods

        /// <summary>
        /// Stores the corner strings and the matrix array as passed, without parsing or copying
        /// them; a later call overwrites all three.
        /// </summary>
        public void SetPosData(string sllPIn, string surPIn, double[] matAbsPosIn)
        {
            msllP = sllPIn;
            msurP = surPIn;
            mMatAbsPos = matAbsPosIn;
        }

        #endregion Public Methods
    }
}
