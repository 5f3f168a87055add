/*
 * Holds one 3DXML reference node: its name, an optional representation and the list of instances
 * placed inside it. Instance3D walks that list for transforms and nested output.
 */
using System;
using System.Collections.Generic;

namespace ElraNo
{
    internal class Reference3D : BaseNode
    {
        #region Member Variables

        private ReferenceRep mRefRep;

        private string msName;

        private Instance3D mInst3D;

        /// <summary>
        /// Created empty in the constructor and filled by other code. The list object is never
        /// replaced, since its property has no setter.
        /// </summary>
        private List<Instance3D> mliInst3D;

      #endregion Member Variables

        public  ReferenceRep RefRep { get { return mRefRep; } set { mRefRep = value; }}
        public string Name { get { return msName; }}
        public Instance3D Inst3D { get { return mInst3D; } set { mInst3D = value; } }
        public List<Instance3D> ListInst3D { get { return mliInst3D; }}

        #region Constructor

        public Reference3D(int iIDIn, string sNameIn)
            : base(iIDIn, "Reference3D")
        {
            try
            {
                msName = sNameIn;
                mliInst3D = new List<Instance3D>();
            }
            catch (Exception)
            {
                msName = "";
            }
        }

        #endregion Constructor
    }
}
