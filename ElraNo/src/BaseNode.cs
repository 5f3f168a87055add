/*
 * Holds the numeric ID and type label shared by the 3DXML node classes; both are set once in the
 * constructor and exposed read-only.
 */
using System;

namespace ElraNo
{
    internal class BaseNode
    {
        #region Member Variables

        private string msType;

        private int miID;

        #endregion Member Variables

        public string Type { get { return msType; } }
        public int ID { get { return miID; } }

        public BaseNode(int iIDIn, string sTypeIn)
        {
            try
            {
                miID = iIDIn;
                msType = sTypeIn;
            }
            catch (Exception)
            {
                miID = 0;
                msType = "";
            }
        }
    }
}
