/*
 * Holds one face's colour string and three triangle lists that grow through AddTriangulationDL;
 * only the colour and the vertex triangles are exposed for reading.
 */
using System;
using System.Collections.Generic;

namespace TreeModel
{
    /// <summary>
    /// A face of a reference with its colour ("r,g,b,a") and its triangulation: per triangle the
    /// vertices, the normals and the texture coordinates.
    /// </summary>
    public class Face
    {
        #region Member Variables

        private string msID;

        private string msColor;

        private string msRefName;

        private List<DLTriang> mliVertices;

        private List<DLTriang> mliNormals;

        private List<DLTriang> mliTexCoords;

        #endregion Member Variables

        public string Color { get { return msColor; } }
        public List<DLTriang> Vertices { get { return mliVertices; } }

        #region Constructor

        public Face(string sIDIn, string sColorIn, string sRefNameIn)
        {
            msID = sIDIn;
            msColor = sColorIn;
            msRefName = sRefNameIn;
            // The lists start empty so AddTriangulationDL can append at once, and a face never
            // given a triangulation exposes an empty Vertices list rather than null.
            mliVertices = new List<DLTriang>();
            mliNormals = new List<DLTriang>();
            mliTexCoords = new List<DLTriang>();
        }

        #endregion Constructor

        #region Public Methods

        /// <summary>
        /// Appends rather than replaces, so several calls accumulate; index i of the three lists
        /// describes one triangle only if every call passes lists of equal length.
        /// </summary>
        public void AddTriangulationDL(List<DLTriang> liVerticesIn, List<DLTriang> liNormalsIn, List<DLTriang> liTexCoordsIn)
        {
            mliVertices.AddRange(liVerticesIn);
            mliNormals.AddRange(liNormalsIn);
            mliTexCoords.AddRange(liTexCoordsIn);
        }

        #endregion Public Methods
    }
}
