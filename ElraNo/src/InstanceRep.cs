using System.Linq;

namespace ElraNo
{
    /// <summary>
    /// Representation of a 3D Instance (contains attributes from the 3dxml isntance (i.e. relative matrix) and some additional attributes)
    /// </summary>
    internal class InstanceRep : BaseNode
    {
        #region Member Variables

        private int miIsAggregatedBy;

        private int miIsInstanceOf;

        private string msName;

        #endregion Member Variables

        public int AggregatedBy { get { return miIsAggregatedBy; } }
        public int InstanceOf { get { return miIsInstanceOf; } }

        #region Constructor

        public InstanceRep(int iIDIn, string sNameIn, int iAggregatedBy, int iInstanceOf)
            : base(iIDIn, "InstanceRep")
        {
            msName = sNameIn;
            miIsAggregatedBy = iAggregatedBy;
            miIsInstanceOf = iInstanceOf;
        }

        #endregion Constructor
    }
}
