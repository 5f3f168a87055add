using System;
using System.Collections.Generic;

namespace TreeModel
{
    /// <summary>
    /// A part or assembly: the instances placed inside it and the faces of its geometry.
    /// </summary>
    public class Reference
    {
        #region Member Variables

        private string msID;

        private string msName;

        private List<Instance> mliInst;

        private List<Face> mliFaces;

        #endregion Member Variables

        public string Name { get { return msName; } }
        public List<Instance> ListInst { get { return mliInst; } }
        public List<Face> Faces { get { return mliFaces; } }

        #region Constructor

        public Reference(string sIDIn, string sNameIn)
        {
            msID = sIDIn;
            msName = sNameIn;
            mliInst = new List<Instance>();
            mliFaces = new List<Face>();
        }

        #endregion Constructor
    }
}
