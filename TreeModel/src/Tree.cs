using System;
using System.Collections.Generic;

namespace TreeModel
{
    /// <summary>
    /// Model independent tree: the references and instances of one model, keyed by their ids,
    /// and the root instance from which the whole structure can be walked.
    /// </summary>
    public class Tree
    {
        #region Member Variables

        private string msFileName;

        private Dictionary<string, Reference> mdicReference;

        private Dictionary<string, Instance> mdicInstance;

        private Instance mRoot;

        #endregion Member Variables

        public Instance Root { get { return mRoot; } }

        #region Constructor

        public Tree(string sFileNameIn, Dictionary<string, Reference> dicReferenceIn, Dictionary<string, Instance> dicInstanceIn, Instance objRootIn)
        {
            msFileName = sFileNameIn;
            mdicReference = dicReferenceIn;
            mdicInstance = dicInstanceIn;
            mRoot = objRootIn;
        }

        #endregion Constructor

        #region Public Methods

        /// <summary>
        /// Links each instance to the reference whose id it was given; an instance whose reference
        /// id is unknown keeps no reference.
        /// </summary>
        public void BuildStructure()
        {
            foreach (KeyValuePair<string, Instance> pair in mdicInstance)
            {
                Reference objRef = null;
                mdicReference.TryGetValue(pair.Value.RefID, out objRef);
                pair.Value.Ref = objRef;
            }
        }

        #endregion Public Methods
    }
}
