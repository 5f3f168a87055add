/*
 * Turns one tessellated 3DXML representation file into a text fragment for a WebGL template, and
 * can also store its triangles as faces of a TreeModel.Reference. The caller builds the object
 * with the extracted folder, the file name and the WebGL output file, then calls
 * ReadGeometryToTemplate. That method loads the XML and selects the polygonal Rep nodes. It
 * resolves each Rep's material through FindTextureFile or GetMaterialProperties, writes one line
 * entity per polyline, and merges the faces of all Reps into a single face entity using
 * ReadTriangles, GetMaxTrIndex and AdjustTrIndex. The methods share msColor, msTexture and the
 * boundary fields through the instance, so the order of these passes decides which colour and
 * texture end up in the output. Every written line ends in a backslash, and quotes are written as
 * escaped \" sequences.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.IO;
using System.Windows.Media.Media3D;
using System.Windows.Forms;
using System.Xml;
using System.Globalization;

namespace ElraNo
{
    /// <summary>
    /// Holds one representation's names and paths plus the colour, material, texture and boundary
    /// state that the reading methods pass to each other through fields; ID comes from BaseNode and
    /// numbers the merged face entity.
    /// </summary>
    class ReferenceRep : BaseNode
    {
        private string msFormat;
        private string msName;
        /// <summary>
        /// Only used, as a string, as the id of the TreeModel.Reference built in
        /// ReadGeometryToTemplate.
        /// </summary>
        private int miRef3DID;
        /// <summary>
        /// Comma-separated colour text in the form ReadColor builds, "r,g,b,a", or a material's
        /// diffuse colour; the last method that writes it wins.
        /// </summary>
        private string msColor;
        /// <summary>
        /// Line colour for the polyline entities, set per Rep before its polylines are written.
        /// </summary>
        private string msColorLine;
        /// <summary>
        /// Material name and texture path filled by FindTextureFile; msTexture is relative to the
        /// extracted folder and is reused as the path below the bitmaps folder and as the "tEx"
        /// value.
        /// </summary>
        private string msMaterial;
        private string msTexture;
        /// <summary>
        /// Joined directly to msFileName and to texture paths with no separator added, while the
        /// material readers insert a backslash before the material file name.
        /// </summary>
        private string ms3DXMLExtractedPath;
        /// <summary>
        /// Only its directory is used, as the place where the bitmaps folder is created.
        /// </summary>
        private string msWebGLFile;
        
        private string msFileName;
        /// <summary>
        /// Last text returned by either template reader; emptied at the start of each call.
        /// </summary>
        private string msGeomAsTemplate;
        /// <summary>
        /// Corner points as "x,y,z" text with "." decimals, set by GetBoundary; they stay null
        /// until a ReadGeometryToTemplate call finds vertices.
        /// </summary>
        private string _llP;
        private string _urP;

        /// <summary>
        /// Replaced by a new Reference on every ReadGeometryToTemplate call, so faces persisted by
        /// an earlier call are not carried over.
        /// </summary>
        private TreeModel.Reference _Ref;
      
        /// <summary>
        /// Also written as the template and model name ("tpNm", "mNm") by ReadGeometryToTemplate.
        /// </summary>
        public string Ref3DName
        {set { this.msName = value; }
            get { return this.msName; }
        }
        public int Ref3DID
        {
            set { this.miRef3DID = value; }
            get { return this.miRef3DID; }
        }

        public string FileName
        {get { return this.msFileName; }}
        public string GeometryAsTemplate
        {get { return this.msGeomAsTemplate; }}

        public string LowerLeftPoint
        {get { return this._llP; }}

        public string UpperRightPoint
        { get { return this._urP; } }
       
        /// <summary>
        /// Null before the first ReadGeometryToTemplate call; it gets a face only when that call
        /// persists the triangulation.
        /// </summary>
        public TreeModel.Reference Ref
        { get { return this._Ref; } }
        /// <summary>
        /// The id and the type name "ReferenceRep" go to BaseNode; the other arguments are only
        /// stored, and no file is read until a template reader is called.
        /// </summary>
        public ReferenceRep(int iIDIn, string sNameIn, string sFormatIn, string sFileNameIn, string s3DXMLExtractedPathIn, string sWebGLFileIn)
            :base(iIDIn,"ReferenceRep")
        {
            try
            {
                this.msName = sNameIn;
                this.msFormat = sFormatIn;
                this.msFileName = sFileNameIn;
                // Material and texture start empty, so the texture shader is chosen later only
                // when FindTextureFile has found a texture file.
                this.msMaterial = "";
                this.msTexture = "";
                this.ms3DXMLExtractedPath = s3DXMLExtractedPathIn;
                this.msWebGLFile = sWebGLFileIn;
            }
            catch (Exception)
            {
                this.msName = "";
                this.msFormat = "";
                this.msFileName = "";
                this.ms3DXMLExtractedPath = "";
                this.msWebGLFile = "";
            }
        }

        /// <summary>
        /// Read the Faces and Polypoints and arrange them into a Webgl template based on the taste
        /// </summary>
        /// <param name="bIncludeLines">Include lines</param>
        public string ReadGeometryToTemplateOld(Boolean bIncludeLines)
        {
            // Writes one face entity per Rep, each with its own vertex and normal arrays, so
            // indices need no offset; the header is named after the file name, not the reference
            // name.
            this.msGeomAsTemplate = "";
            StringWriter swRes = new StringWriter();

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            
            xmlDoc.Load(this.ms3DXMLExtractedPath + this.msFileName);

            // Picks Rep elements that sit inside a Rep and whose type attribute, in any namespace,
            // equals PolygonalRepType; local-name() lets this match whatever namespace prefix the
            // file uses.
            XmlNodeList ObjReps = xmlDoc.SelectNodes("//*[local-name()='Rep']/*[local-name()='Rep' and 'PolygonalRepType'=@*[local-name()='type']]");
            if (ObjReps.Count > 0)
            {
                // The header is written only when a Rep exists, so a file with none yields an
                // empty string.
                swRes.WriteLine("{\\\"clNm\\\":\\\"tPl\\\",\\");
                swRes.WriteLine("\\\"tpNm\\\":\\\"" + this.msFileName + "\\\",\\");
                swRes.WriteLine("\\\"mNm\\\":\\\"" + this.msFileName + "\\\",\\");
                swRes.WriteLine("\\\"ents\\\":[\\");
            }
 
            for (int iReps = 0; iReps < ObjReps.Count; iReps++)
            {
                XmlNode ObjRep = ObjReps[iReps];
                if (bIncludeLines)
                {
                    int iNumLines = 0;
                    XmlNodeList ObjLines = ObjRep.SelectNodes("./*[local-name()='Edges']/*[local-name()='Polyline']");
                    if (ObjLines.Count > 0)
                    {
                        XmlNode ObjLineColor = ObjRep.SelectSingleNode("./*[local-name()='Edges']/*[local-name()='LineAttributes']/*[local-name()='Color']");
                        this.msColorLine = this.ReadColor(ObjLineColor);

                        for (int iLines = 0; iLines < ObjLines.Count; iLines++)
                        {
                            
                            string lVertices = "";
                            for (int iAttr = 0; iAttr < ObjLines[iLines].Attributes.Count; iAttr++)
                            {
                                if (ObjLines[iLines].Attributes[iAttr].Name == "vertices")
                                {
                                    lVertices = ObjLines[iLines].Attributes[iAttr].Value;
                                }
                            }
                            // The vertices attribute lists coordinates separated by spaces, for
                            // example "0 0 0 1 0 0", which becomes "0,0,0,1,0,0" for the JSON
                            // array.
                            lVertices = lVertices.Replace(' ', ',');
                            swRes.WriteLine("{\\\"clNm\\\":\\\"lN\\\",\\"); 
                            swRes.WriteLine("\\\"aNr\\\":" + 1 + ",\\");
                            swRes.WriteLine("\\\"eNm\\\":\\\"" + "l" + iReps.ToString() + "\\\",\\");
                            swRes.WriteLine("\\\"col\\\":[" + this.msColorLine + "],\\");
                            // iNumLines stays 0, so every polyline is written with lS 0.
                            swRes.WriteLine("\\\"lS\\\":" + iNumLines + ",\\");
                            
                            swRes.WriteLine("\\\"vA\\\":[" + lVertices + "]},\\");

                        }
                    } 
                }
                XmlNodeList ObjFaces = ObjRep.SelectNodes("./*[local-name()='Faces']/*[local-name()='Face']");
                
                if (ObjFaces.Count > 0)
                {
                    XmlNode ObjSurfaceColor = ObjRep.SelectSingleNode("./*[local-name()='Faces']/*[local-name()='Face']/*[local-name()='SurfaceAttributes']/*[local-name()='Color']");
                    this.msColor = this.ReadColor(ObjSurfaceColor);

                    swRes.WriteLine("{\\\"clNm\\\":\\\"gR\\\",\\");
                    swRes.WriteLine("\\\"aNr\\\":" + iReps.ToString() + ",\\");
                    swRes.WriteLine("\\\"eNm\\\":\\\"" + "f" + iReps.ToString() + "\\\",\\");
                    swRes.WriteLine("\\\"col\\\":[" + this.msColor + "],\\");
                    swRes.WriteLine("\\\"siZ\\\":100.0,\\");
                    swRes.WriteLine("\\\"shNm\\\":\\\"Color3D\\\",\\");
                    swRes.WriteLine("\\\"comp\\\":\\\"none\\\",\\");
                    XmlNode ObjVertexPositions = ObjRep.SelectSingleNode("./*[local-name()='VertexBuffer']/*[local-name()='Positions']");
                    XmlNode ObjNormals = ObjRep.SelectSingleNode("./*[local-name()='VertexBuffer']/*[local-name()='Normals']");
                    int iNumTr;
                    string sTFaces;
                    ReadTriangles(ObjFaces, out iNumTr, out sTFaces);
                    swRes.WriteLine("\\\"nrTr\\\":" + iNumTr.ToString() + ",\\");
                    swRes.WriteLine("\\\"tR\\\":[" + sTFaces + "],\\");
                    string sVertices = ObjVertexPositions.InnerText;
                    sVertices = sVertices.Replace(" ", ",");
                    swRes.WriteLine("\\\"vA\\\":[" + sVertices + "],\\");
                    string sNormals = ObjNormals.InnerText;
                    sNormals = sNormals.Replace(" ", ",");
                    // The last Rep's entity closes without a comma, because the entity list ends
                    // after it.
                    if (iReps < ObjReps.Count - 1)
                    {
                        swRes.WriteLine("\\\"nA\\\":[" + sNormals + "]},\\");
                    }
                    else
                    {
                        swRes.WriteLine("\\\"nA\\\":[" + sNormals + "]}\\");
                    }
                }
            }
            if (ObjReps.Count > 0)
            {
                // Closes the entity array and the template object.
                swRes.WriteLine("]},\\");
            }
            this.msGeomAsTemplate = swRes.ToString();
            return this.msGeomAsTemplate;
        }

        /// <summary>
        /// Read the Faces and Polypoints and arrange them into a Webgl template based on the taste
        /// </summary>
        /// <param name="bIncludeLines">Include lines</param>
        public string ReadGeometryToTemplate(Boolean bIncludeLines, bool bUseTextures, bool bExportMaterials, bool bPersistTriangulation)
       {
            this.msGeomAsTemplate = "";
            StringWriter swRes = new StringWriter();
            // Built before loading, so a load failure still leaves a reference with no faces.
            this._Ref = new TreeModel.Reference(this.Ref3DID.ToString(), this.Ref3DName);

            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, DTDs and external entities referenced by the file are not fetched.
            xmlDoc.XmlResolver = null;
            try
            {
                xmlDoc.Load(this.ms3DXMLExtractedPath + this.msFileName);
            }catch(Exception)
            {
                // A file that is not XML shows a message and returns an empty string, leaving
                // msGeomAsTemplate empty.
                MessageBox.Show("The tesselated geometry in the 3DXML file is not in XML format.", "WebGL Import");
                return "";
            }
            XmlNodeList ObjReps = xmlDoc.SelectNodes("//*[local-name()='Rep']/*[local-name()='Rep' and 'PolygonalRepType'=@*[local-name()='type']]");
            // A material's colour, kept to be set again after the face pass below.
            string sMaterialColor = "";
            if (ObjReps.Count > 0)
            {
                swRes.WriteLine("{\\\"clNm\\\":\\\"tPl\\\",\\");
                swRes.WriteLine("\\\"tpNm\\\":\\\"" + this.msName + "\\\",\\");
                swRes.WriteLine("\\\"mNm\\\":\\\"" + this.msName + "\\\",\\");
                swRes.WriteLine("\\\"ents\\\":[\\");
            }else
            {
                // Even with no polygonal Reps, an empty, closed template object is written, so the
                // output still names the reference.
                swRes.WriteLine("{\\\"clNm\\\":\\\"tPl\\\",\\");
                swRes.WriteLine("\\\"tpNm\\\":\\\"" + this.msName + "\\\",\\");
                swRes.WriteLine("\\\"mNm\\\":\\\"" + this.msName + "\\\",\\");
                swRes.WriteLine("\\\"ents\\\":[\\");
                swRes.WriteLine("]},\\");
            }

            // Material pass: runs before any geometry is written, so the texture and the material
            // colour are known when the face entity is built.
            for (int iReps = 0; iReps < ObjReps.Count; iReps++)
            {
                // Only the first MaterialId of each Rep is used; when several Reps have materials,
                // the last one processed sets msMaterial and msTexture.
                XmlNodeList ObjMaterials = ObjReps[iReps].SelectNodes("./*[local-name()='SurfaceAttributes']/*[local-name()='MaterialApplication']/*[local-name()='MaterialId']");
                if (ObjMaterials.Count > 0){
                    for(int iAttr = 0; iAttr < ObjMaterials[0].Attributes.Count; iAttr++)
                    {
                        if (ObjMaterials[0].Attributes[iAttr].Name == "id")
                        {
                            string s = ObjMaterials[0].Attributes[iAttr].Value;
                            // The id has the form "urn:3DXML:file#id"; for example
                            // "urn:3DXML:a.xml#7" gives the path "a.xml" and the id "7".
                            s = s.Replace("urn:3DXML:", "");
                            string sMatPath = s.Split('#')[0];
                            string sMatId = s.Split('#')[1];
                            this.FindTextureFile(sMatPath, sMatId, out this.msMaterial, out this.msTexture);
                            // When no texture was found, msTexture is empty, so this checks the
                            // bare folder path, which File.Exists reports as false, and the
                            // material colour branch runs instead; a Rep thus gets either a
                            // texture or a material colour, not both.
                            if (System.IO.File.Exists(this.ms3DXMLExtractedPath + this.msTexture))
                            {
                                if (bUseTextures)
                                {
                                    // Textures go to a bitmaps folder next to the WebGL output
                                    // file; CreateDirectory is only reached when the folder is
                                    // missing.
                                    if (!System.IO.Directory.Exists(Path.GetDirectoryName(this.msWebGLFile) + "\\CaltanorBitmaps\\"))
                                    {
                                        System.IO.Directory.CreateDirectory(Path.GetDirectoryName(this.msWebGLFile) + "\\CaltanorBitmaps\\");
                                    }
                                    string sTexSource = this.ms3DXMLExtractedPath + this.msTexture;
                                    string sBitmapDir = Path.GetDirectoryName(this.msWebGLFile) + "\\CaltanorBitmaps\\";
                                    string sTexTarget = sBitmapDir + this.msTexture;
                                    // The copy happens only when the source resolves below the
                                    // extracted folder and the target below the bitmaps folder; an
                                    // existing target file is overwritten.
                                    if (IsInsideFolder(this.ms3DXMLExtractedPath, sTexSource) && IsInsideFolder(sBitmapDir, sTexTarget))
                                    {
                                        System.IO.File.Copy(sTexSource, sTexTarget, true);
                                    }
                                }
                            }else
                            {
                                if (bExportMaterials)
                                {
                                    // The colour is written straight into msColor. It overrides
                                    // the colour taken from the faces: ReadTriangles sets msColor
                                    // again in the later face pass, so it is kept and set back
                                    // after that pass.
                                    this.GetMaterialProperties(sMatPath, sMatId, out this.msColor);
                                    sMaterialColor = this.msColor;
                                }
                            }
                            // Stops after the id attribute, since the remaining attributes of the
                            // MaterialId are not needed.
                            break;

                        }
                    }
                }
            }
            
            // Line pass: all polyline entities are written before the merged face entity, each
            // ending with a comma because more entries follow.
            if (bIncludeLines)
            {
                for (int iReps = 0; iReps < ObjReps.Count; iReps++)
                {
                    XmlNode ObjRep = ObjReps[iReps];
                    int iNumLines = 0;
                    XmlNodeList ObjLines = ObjRep.SelectNodes("./*[local-name()='Edges']/*[local-name()='Polyline']");
                    if (ObjLines.Count > 0)
                    {
                        XmlNode ObjLineColor = ObjRep.SelectSingleNode("./*[local-name()='Edges']/*[local-name()='LineAttributes']/*[local-name()='Color']");
                        if (ObjLineColor != null)
                        {
                            this.msColorLine = this.ReadColor(ObjLineColor);
                        }else
                        {
                            // Polylines without a colour node are drawn opaque white.
                            this.msColorLine = "1.0,1.0,1.0,1.0";
                        }

                        for (int iLines = 0; iLines < ObjLines.Count; iLines++)
                        {
                            
                            string lVertices = "";
                            for (int iAttr = 0; iAttr < ObjLines[iLines].Attributes.Count; iAttr++)
                            {
                                if (ObjLines[iLines].Attributes[iAttr].Name == "vertices")
                                {
                                    lVertices = ObjLines[iLines].Attributes[iAttr].Value;
                                }
                            }
                            lVertices = lVertices.Replace(' ', ',');
                            swRes.WriteLine("{\\\"clNm\\\":\\\"lN\\\",\\"); 
                            swRes.WriteLine("\\\"aNr\\\":" + 1 + ",\\");
                            // The name carries the Rep index, so all polylines of one Rep share
                            // the same entity name.
                            swRes.WriteLine("\\\"eNm\\\":\\\"" + "l" + iReps.ToString() + "\\\",\\");
                            swRes.WriteLine("\\\"col\\\":[" + this.msColorLine  + "],\\");
                            swRes.WriteLine("\\\"lS\\\":" + iNumLines + ",\\");
                            
                            swRes.WriteLine("\\\"vA\\\":[" + lVertices + "]},\\");

                        }
                    } 
                }
            }
            // numVerts counts the vertices of the Reps already merged and is the offset added to
            // the next Rep's indices; numTriangles sums the triangle counts.
            int numTriangles = 0;
            int numVerts = 0;
            string bigString = "";
            string bigVertices = "";
            string bigNormals = "";
            string bigUVCoords = "";
            for (int iReps = 0; iReps < ObjReps.Count; iReps++)
            {
                XmlNode ObjRep = ObjReps[iReps];
                XmlNodeList ObjFaces = ObjRep.SelectNodes("./*[local-name()='Faces']/*[local-name()='Face']");
                
                if (ObjFaces.Count > 0)
                {
                    XmlNode ObjVertexPositions = ObjRep.SelectSingleNode("./*[local-name()='VertexBuffer']/*[local-name()='Positions']");
                    XmlNode ObjNormals = ObjRep.SelectSingleNode("./*[local-name()='VertexBuffer']/*[local-name()='Normals']");
                    XmlNode ObjUVs = ObjRep.SelectSingleNode("./*[local-name()='VertexBuffer']/*[local-name()='TextureCoordinates']");
                    int ntr;
                    int ntrIndex;
                    string sTFaces;
                    ReadTriangles(ObjFaces, out ntr, out sTFaces);
                    // Taken before the offset is applied, so ntrIndex is this Rep's own highest
                    // index plus one, used as its vertex count.
                    ntrIndex = GetMaxTrIndex(sTFaces);
                    // Example: if the first Rep's indices reach 99, ntrIndex is 100 and numVerts
                    // becomes 100, so the second Rep's index 0 becomes 100 and points at the first
                    // vertex it appends to bigVertices.
                    sTFaces = AdjustTrIndex(sTFaces, numVerts);

                    string sVertices = ObjVertexPositions.InnerText;
                    sVertices = sVertices.Replace(" ", ",");
                    string sNormals = ObjNormals.InnerText;
                    sNormals = sNormals.Replace(" ", ",");
                    // A Rep without texture coordinates gets "0,0" per vertex instead, so the tA
                    // array stays aligned with vA across the merged Reps.
                    string sUVCoords = "";
                    if(ObjUVs != null)
                    {
                        sUVCoords = ObjUVs.InnerText;
                        sUVCoords = sUVCoords.Replace(" ", ",");
                    }
            
                    // Every Rep except the last gets a trailing comma. This lets the next Rep's
                    // values be appended straight into the same JSON array; when the last Reps
                    // have no faces, the comma left is removed after the loop.
                    if (iReps < ObjReps.Count - 1)
                    {
                        bigString = bigString + sTFaces + ",";
                        bigVertices = bigVertices + sVertices + ",";
                        bigNormals = bigNormals + sNormals + ",";
                        if(sUVCoords != "")
                        {
                            bigUVCoords = bigUVCoords + sUVCoords + ",";
                        }else
                        {
                            // Example: ntrIndex 3 adds "0,0,0,0,0,0,", one pair per vertex,
                            // already ending in the comma the next Rep needs.
                            for (int i = 0; i < ntrIndex; i++)
                            {
                                sUVCoords = sUVCoords + "0,0,";
                            }
                            bigUVCoords = bigUVCoords + sUVCoords;
                        }
                        
                    }
                    else
                    {
                        bigString = bigString + sTFaces;
                        bigVertices = bigVertices + sVertices;
                        bigNormals = bigNormals + sNormals;
                        if (sUVCoords != "")
                        {
                            bigUVCoords = bigUVCoords + sUVCoords;
                        }else
                        {
                            for (int i = 0; i < ntrIndex; i++)
                            {
                                sUVCoords = sUVCoords + "0,0,";
                            }
                            // The last Rep's padding loses its final comma, since nothing follows
                            // it.
                            sUVCoords = sUVCoords.TrimEnd(',');
                            bigUVCoords = bigUVCoords + sUVCoords;
                        }
                    }
                    
                    numTriangles = numTriangles + ntr;
                    numVerts = numVerts + ntrIndex;
                }
            }
            bigString = bigString.TrimEnd(',');
            bigVertices = bigVertices.TrimEnd(',');
            bigNormals = bigNormals.TrimEnd(',');
            bigUVCoords = bigUVCoords.TrimEnd(',');
            if (sMaterialColor != "")
            {
                this.msColor = sMaterialColor;
            }
            if (ObjReps.Count > 0)
            {
                // Reps that hold only edges give no vertices and so no boundary.
                if (bigVertices != "")
                {
                    // Sets LowerLeftPoint and UpperRightPoint from all merged vertices together,
                    // so the box covers every Rep.
                    this.GetBoundary(bigVertices);
                }
                // Zero padding still leaves digits, so sTest is empty only when no Rep had faces.
                string sTest = bigUVCoords.Replace(",", "");
                swRes.WriteLine("{\\\"clNm\\\":\\\"gR\\\",\\");
                // The merged entity is numbered by the node ID rather than a Rep index, because
                // all Reps share this single entity.
                swRes.WriteLine("\\\"aNr\\\":" + this.ID.ToString() + ",\\");
                swRes.WriteLine("\\\"eNm\\\":\\\"" + "f" + this.ID.ToString() + "\\\",\\");
                swRes.WriteLine("\\\"col\\\":[" + this.msColor + "],\\");
                // The texture shader needs coordinates, the textures option and a texture found in
                // the material pass; otherwise the colour shader uses msColor.
                if (sTest != "" && bUseTextures && msTexture != "")
                {
                    swRes.WriteLine("\\\"shNm\\\":\\\"Texture3D\\\",\\");
                    swRes.WriteLine("\\\"tEx\\\":\\\"" + this.msTexture + "\\\",\\");
                }else
                {
                    swRes.WriteLine("\\\"shNm\\\":\\\"Color3D\\\",\\");
                }
                
                swRes.WriteLine("\\\"comp\\\":\\\"none\\\",\\");
                swRes.WriteLine("\\\"nrTr\\\":" + numTriangles.ToString() + ",\\");
                swRes.WriteLine("\\\"tR\\\":[" + bigString + "],\\");
                swRes.WriteLine("\\\"vA\\\":[" + bigVertices + "],\\");
                // Same condition as the shader choice, so tA is written exactly when Texture3D is.
                if (sTest != "" && msTexture != "" && bUseTextures)
                {
                    swRes.WriteLine("\\\"nA\\\":[" + bigNormals + "],\\");
                    swRes.WriteLine("\\\"tA\\\":[" + bigUVCoords + "]}\\");
                }else
                {
                    swRes.WriteLine("\\\"nA\\\":[" + bigNormals + "]}\\");
                }
                
                // Closes the entity array and the template object opened in the header.
                swRes.WriteLine("]},\\");
            }

            // Persist triangulation; a part without faces has no triangles to keep.
            if (bPersistTriangulation && bigString != "")
            {
                // A "." decimal separator makes the parse independent of the current culture.
                NumberFormatInfo provider = new NumberFormatInfo();
                provider.NumberDecimalSeparator = ".";
                // The indices are already offset, so each one addresses the merged vertex list
                // directly.
                int[] ptrIndices = Array.ConvertAll(bigString.Split(','), delegate(string s) { return Convert.ToInt32(s, provider); });
                double[] pVertices = Array.ConvertAll(bigVertices.Split(','), delegate(string s) { return Convert.ToDouble(s, provider); });
                double[] pNormals = Array.ConvertAll(bigNormals.Split(','), delegate(string s) { return Convert.ToDouble(s, provider); });

                TreeModel.Face objFace = new TreeModel.Face(this.ID.ToString(), this.msColor, this._Ref.Name);

                List<TreeModel.DLTriang> sFaceT = new List<TreeModel.DLTriang>();
                List<TreeModel.DLTriang> sFaceN = new List<TreeModel.DLTriang>();
                List<TreeModel.DLTriang> sFaceUV = new List<TreeModel.DLTriang>();
                
                // Example: triangle 2 reads ptrIndices[6], [7] and [8]; an index of 10 takes its
                // point from pVertices[30], [31] and [32].
                for (int i = 0; i < numTriangles; i++)
                {
                    TreeModel.DL3DPoint P0 = new TreeModel.DL3DPoint();
                    TreeModel.DL3DPoint P1 = new TreeModel.DL3DPoint();
                    TreeModel.DL3DPoint P2 = new TreeModel.DL3DPoint();
                    P0.X = pVertices[ptrIndices[(i * 3 + 0)] * 3 + 0];
                    P0.Y = pVertices[ptrIndices[(i * 3 + 0)] * 3 + 1];
                    P0.Z = pVertices[ptrIndices[(i * 3 + 0)] * 3 + 2];
                    P1.X = pVertices[ptrIndices[(i * 3 + 1)] * 3 + 0];
                    P1.Y = pVertices[ptrIndices[(i * 3 + 1)] * 3 + 1];
                    P1.Z = pVertices[ptrIndices[(i * 3 + 1)] * 3 + 2];
                    P2.X = pVertices[ptrIndices[(i * 3 + 2)] * 3 + 0];
                    P2.Y = pVertices[ptrIndices[(i * 3 + 2)] * 3 + 1];
                    P2.Z = pVertices[ptrIndices[(i * 3 + 2)] * 3 + 2];

                    TreeModel.DLTriang i3DT = new TreeModel.DLTriang(P0, P1, P2);
                    sFaceT.Add(i3DT);
                }

                // Normals use the same vertex indices, so each Rep's Normals buffer must hold one
                // normal per position.
                for (int i = 0; i < numTriangles; i++)
                {
                    TreeModel.DL3DPoint P0 = new TreeModel.DL3DPoint();
                    TreeModel.DL3DPoint P1 = new TreeModel.DL3DPoint();
                    TreeModel.DL3DPoint P2 = new TreeModel.DL3DPoint();
                    P0.X = pNormals[ptrIndices[(i * 3 + 0)] * 3 + 0];
                    P0.Y = pNormals[ptrIndices[(i * 3 + 0)] * 3 + 1];
                    P0.Z = pNormals[ptrIndices[(i * 3 + 0)] * 3 + 2];
                    P1.X = pNormals[ptrIndices[(i * 3 + 1)] * 3 + 0];
                    P1.Y = pNormals[ptrIndices[(i * 3 + 1)] * 3 + 1];
                    P1.Z = pNormals[ptrIndices[(i * 3 + 1)] * 3 + 2];
                    P2.X = pNormals[ptrIndices[(i * 3 + 2)] * 3 + 0];
                    P2.Y = pNormals[ptrIndices[(i * 3 + 2)] * 3 + 1];
                    P2.Z = pNormals[ptrIndices[(i * 3 + 2)] * 3 + 2];

                    TreeModel.DLTriang i3DT = new TreeModel.DLTriang(P0, P1, P2);
                    sFaceN.Add(i3DT);
                }

                // The UV list passed here is still empty.
                objFace.AddTriangulationDL(sFaceT, sFaceN,sFaceUV);

                this._Ref.Faces.Add(objFace);
            }

            // Kept in the field as well as returned, for GeometryAsTemplate.
            this.msGeomAsTemplate = swRes.ToString();
            
            return this.msGeomAsTemplate;
        }
        /// <summary>
        /// Check that a path resolves to a location below the given folder
        /// </summary>
        private static bool IsInsideFolder(string sFolder, string sPath)
        {
            try
            {
                // An empty folder is taken as the current directory; both paths are made absolute
                // before they are compared.
                string sFullFolder = Path.GetFullPath(string.IsNullOrEmpty(sFolder) ? "." : sFolder);
                string sFullPath = Path.GetFullPath(sPath);
                // The path must be strictly longer than the folder, so the folder itself does not
                // count; the prefix test ignores case. Example: "C:\x\t.png" below "C:\x" gives
                // true.
                return sFullPath.Length > sFullFolder.Length && sFullPath.StartsWith(sFullFolder, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                // Paths that GetFullPath rejects count as outside.
                return false;
            }
        }
        /// <summary>
        /// Read the triangles from the Tesselation representation
        /// </summary>
        /// <param name="objFaces">trinagles</param>
        private int ReadTriangles(XmlNodeList objFaces, out int iNumTr, out string sTr)
        {
            // Results come back through the out parameters; the returned value stays 0.
            int iRes = 0;
            int numTriMax = 0; // choose color of largest face
            iNumTr = 0;
            int numFaces = objFaces.Count;
            sTr = "";
            try
            {
                // Each face may carry strips, fans and triangles attributes, all appended to sTr
                // with a trailing comma that is trimmed at the end.
                for(int iFaces = 0; iFaces < numFaces; iFaces++)
                {
                    XmlNode objFace = objFaces[iFaces];
                    int numTri = 0;
                    for (int iAttr = 0; iAttr < objFace.Attributes.Count; iAttr++)
                    {
                        string t = "";
                        if (objFace.Attributes[iAttr].Name == "strips")
                        {
                            // Strips are separated by commas and their indices by spaces; every
                            // run of three consecutive indices becomes a triangle. Example: "0 1 2
                            // 3" gives 0,1,2,1,2,3, that is two triangles, n-2 for n indices.
                            string[] s = objFace.Attributes[iAttr].Value.Split(',');
                            for (int i = 0; i < s.Length; i++)
                            {
                                string[] r = s[i].Split(' ');

                                for (int j = 0; j < r.Length - 2; j++)
                                {
                                    t = t + r[j + 0] + ",";
                                    t = t + r[j + 1] + ",";
                                    t = t + r[j + 2] + ",";
                                }
                                iNumTr = iNumTr + r.Length - 2;
                                numTri = numTri + r.Length - 2;
                            }
                        }else if(objFace.Attributes[iAttr].Name == "fans")
                        {
                            // A fan pairs its first index with each following pair. Example: "0 1
                            // 2 3" gives 0,1,2,0,2,3.
                            string[] s = objFace.Attributes[iAttr].Value.Split(',');
                            for (int i = 0; i < s.Length; i++)
                            {
                                string[] r = s[i].Split(' ');

                                for (int j = 0; j < r.Length - 2; j++)
                                {
                                    t = t + r[0] + ",";
                                    t = t + r[j + 1] + ",";
                                    t = t + r[j + 2] + ",";
                                }
                                iNumTr = iNumTr + r.Length - 2;
                                numTri = numTri + r.Length - 2;
                            }
                        }else if(objFace.Attributes[iAttr].Name == "triangles")
                        {
                            // A plain triangle list; trailing spaces are trimmed so the count
                            // holds. Example: "0 1 2 2 1 3 " gives six indices and two triangles.
                            string s = objFace.Attributes[iAttr].Value;
                            s = s.TrimEnd(' ');
                            s = s.Replace(' ', ',');
                            t = t + s + ",";
                            string[] r = s.Split(',');
                            iNumTr = iNumTr + (r.Length / 3);
                            numTri += (r.Length / 3);
                        }
                        sTr = sTr + t;
                    }
                    // choose color of largest face; a face without a colour node keeps the
                    // colour so far (for example a material's)
                    XmlNode ObjFaceColor = objFace.SelectSingleNode("./*[local-name()='SurfaceAttributes']/*[local-name()='Color']");
                    // With >=, a later face of equal size takes over the colour.
                    if (numTri >= numTriMax && ObjFaceColor != null)
                    {
                        numTriMax = numTri;
                        this.msColor = this.ReadColor(ObjFaceColor);
                    }
                }
                sTr = sTr.TrimEnd(',');
            }
            catch (Exception)
            {

            }

            return iRes;
        }
        /// <summary>
        /// Get the maxium triangle ID
        /// </summary>
        private int GetMaxTrIndex(string sTrIn)
        {
            // Example: "0,2,1,2,3" sorts to 0..3 and returns 4, the count of vertices that indices
            // 0..3 need.
            int[] numbers = Array.ConvertAll(sTrIn.Split(','), int.Parse);
            Array.Sort(numbers);
            return numbers[numbers.Length - 1] + 1;
        }

        /// <summary>
        /// Read the boundary of the geometry
        /// </summary>
        private int GetBoundary(string sTrIn)
        {
            // Parses the comma list with "." decimals, groups it into x, y, z triples and sorts
            // each axis to take its first and last value as minimum and maximum.
            NumberFormatInfo provider = new NumberFormatInfo();
            provider.NumberDecimalSeparator = ".";
            double[] dVertices = Array.ConvertAll(sTrIn.Split(','), delegate(string element) { return Convert.ToDouble(element, provider); });
            int numPoints = dVertices.Length / 3;
            double[] d0 = new double[numPoints];
            double[] d1 = new double[numPoints];
            double[] d2 = new double[numPoints];
            for (int i = 0; i < dVertices.Length / 3; i++)
            {
                d0[i] = dVertices[(i * 3 + 0)];
                d1[i] = dVertices[(i * 3 + 1)];
                d2[i] = dVertices[(i * 3 + 2)];
            }
            Array.Sort(d0);
            Array.Sort(d1);
            Array.Sort(d2);
            double dMinx = d0[0];
            double dMaxX = d0[numPoints - 1];
            double dMinY = d1[0];
            double dMaxY = d1[numPoints - 1];
            double dMinZ = d2[0];
            double dMaxZ = d2[numPoints - 1];
            // Example: vertices "0,0,0,2,-1,5" give a lower left of "0,-1,0" and an upper right of
            // "2,0,5".
            this._llP =  dMinx.ToString(provider) + "," + dMinY.ToString(provider) + "," + dMinZ.ToString(provider);
            this._urP = dMaxX.ToString(provider) + "," + dMaxY.ToString(provider) + "," + dMaxZ.ToString(provider);

            // Returns the number of points, which the caller does not use.
            return numPoints;
        }
        /// <summary>
        /// ADjust the index to avoid the merged triangles
        /// </summary>
        private string AdjustTrIndex(string sTrIn, int iMaxTrIndex)
        {
            // Adds the offset to every index. Example: "0,1,2" with an offset of 100 gives
            // "100,101,102"; a text that cannot be parsed yields an empty string.
            string strOut = "";
            try
            {
                string[] trios = sTrIn.Split(',');
                string[] newtrios = new string[trios.Length];
                for (int i = 0; i < trios.Length; i++)
                {
                    int a = System.Convert.ToInt32(trios[i]);
                    newtrios[i] = (a + iMaxTrIndex).ToString();
                }
                strOut = String.Join(",", newtrios);
            }
            catch (Exception)
            {

            }
            return strOut;
        }
        /// <summary>
        /// Read Color
        /// </summary>
        /// <param name="objColor">Color node</param>
        private string ReadColor(XmlNode objColor)
        {
            // Missing channels stay "0.0". Example: a node with only red="1" gives
            // "1,0.0,0.0,0.0"; values are copied as text, not parsed.
            string SR = "0.0"; string SG =  "0.0"; string SB = "0.0"; string SO = "0.0";
            for (int iAttr = 0; iAttr < objColor.Attributes.Count; iAttr++)
            {
                if (objColor.Attributes[iAttr].Name == "red")
                {
                    SR =  objColor.Attributes[iAttr].Value;
                }
                if (objColor.Attributes[iAttr].Name == "green")
                {
                    SG =  objColor.Attributes[iAttr].Value;
                }
                if (objColor.Attributes[iAttr].Name == "blue")
                {
                    SB =  objColor.Attributes[iAttr].Value;
                }
                if (objColor.Attributes[iAttr].Name == "alpha")
                {
                    SO = objColor.Attributes[iAttr].Value;
                }
            }
            return SR + "," + SG + "," + SB + "," + SO;
        }

        /// <summary>
        /// Find the texture file name
        /// </summary>
        /// <param name="sMaterialFileName">Material file name</param>
        /// <param name="sMaterialId">Material Id</param>
        /// <param name="sMaterial">Material</param>
        /// <param name="sTexFileName">Texture file name</param>
        private int FindTextureFile(string sMaterialFileName, string sMaterialId, out string sMaterial, out string sTexFileName)
        {
            int iRes = 0;
            sTexFileName = "";
            try
            {
                // Lookup chain: the CATMatReference with the given id gives the material name, its
                // MaterialDomain named after the reference text plus "_Rendering" points to an
                // image file and id, and that image's V_PrimaryFileName is the texture path.
                string sFileMatFileName = this.ms3DXMLExtractedPath + "\\" + sMaterialFileName;
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(sFileMatFileName);
                XmlNode ObjMatRef = xmlDoc.SelectSingleNode("//*[local-name()='CATMaterialRef']/*[local-name()='CATMatReference' and '" + sMaterialId + "'=@*[local-name()='id']]");
                sMaterial = ObjMatRef.Attributes["name"].Value;
                XmlNode ObjMatRefDomain = xmlDoc.SelectSingleNode("//*[local-name()='CATMaterialRef']/*[local-name()='MaterialDomain' and '" + ObjMatRef.InnerText + "_Rendering'=@*[local-name()='name']]");
                XmlNode objMatTexIds = ObjMatRefDomain.SelectSingleNode("./*[local-name()='PLMRelation']/*[local-name()='Ids']/*[local-name()='id']");
                if(objMatTexIds == null)
                {
                    // A domain without a relation returns 0 with the material name set and the
                    // texture path empty.
                    return iRes;
                }
                string sMatTexIds = objMatTexIds.InnerText;
                sMatTexIds = sMatTexIds.Replace("urn:3DXML:", "");
                string sMatTexPath = sMatTexIds.Split('#')[0];
                string sMatTexId = sMatTexIds.Split('#')[1];
                string sMatTexFileName = this.ms3DXMLExtractedPath + "\\" + sMatTexPath;
                XmlDocument xmlDocMatTex = new XmlDocument();
                xmlDocMatTex.XmlResolver = null;
                xmlDocMatTex.Load(sMatTexFileName);
                XmlNode ObjTexImage = xmlDocMatTex.SelectSingleNode("//*[local-name()='CATRepImage']/*[local-name()='CATRepresentationImage' and '" + sMatTexId + "'=@*[local-name()='id']]");
                XmlNode ObjTexImageName = ObjTexImage.SelectSingleNode("./*[local-name()='V_PrimaryFileName']");
                sTexFileName = ObjTexImageName.InnerText;
                // 1 marks a found texture; any missing file or node ends in the catch, which
                // empties both outputs and returns 0.
                iRes = 1;
            }catch(Exception)
            {
                sTexFileName = "";
                sMaterial = "";
            }
            return iRes;
        }

         /// <summary>
        /// Get the material color
        /// </summary>
        /// <param name="sMaterialFileName">Material file name</param>
        /// <param name="sMaterialId">Material Id</param>
        /// <param name="sColor">Color</param>
        private int GetMaterialProperties(string sMaterialFileName, string sMaterialId, out string sColor)
        {
            int iRes = 0;
            sColor = "";
            try
            {
                // Follows the same reference and MaterialDomain as FindTextureFile, but reads the
                // domain's associatedFile and takes the RenderingFeature's Attr entries from it.
                string sFileMatFileName = this.ms3DXMLExtractedPath + "\\" + sMaterialFileName;
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(sFileMatFileName);
                XmlNode ObjMatRef = xmlDoc.SelectSingleNode("//*[local-name()='CATMaterialRef']/*[local-name()='CATMatReference' and '" + sMaterialId + "'=@*[local-name()='id']]");
                string sMaterial = ObjMatRef.Attributes["name"].Value;
                XmlNode ObjMatRefDomain = xmlDoc.SelectSingleNode("//*[local-name()='CATMaterialRef']/*[local-name()='MaterialDomain' and '" + ObjMatRef.InnerText + "_Rendering'=@*[local-name()='name']]");
                string sMatRenFile = ObjMatRefDomain.Attributes["associatedFile"].Value;
                sMatRenFile = sMatRenFile.Replace("urn:3DXML:", "");
                string sMatRenPath = ms3DXMLExtractedPath + "\\" + sMatRenFile;
                XmlDocument xmlDocMatRen = new XmlDocument();
                xmlDocMatRen.XmlResolver = null;
                xmlDocMatRen.Load(sMatRenPath);
                XmlNode ObjMatRenAttr = xmlDocMatRen.SelectSingleNode("//*[local-name()='Feature' and 'RenderingFeature'=@*[local-name()='Alias']]");
                XmlNodeList ObjMatAttrs = ObjMatRenAttr.SelectNodes("./*[local-name()='Attr']");
                string  sMatAmbientCoef = ""; 
                string  sMatAmbientColor = "";
                string  sMatDiffuseCoef = "";
                string  sMatDiffuseColor = "";
                string  sMatEmissiveCoef = "";
                string  sMatEmissiveColor = "";
                string  sMatSpecularCoef = "";
                string  sMatSpecularColor = "";
                string  sMatSpecularExponent = "";
                string  sMatTransparency = "";
                for (int iAttr = 0; iAttr < ObjMatAttrs.Count; iAttr++)
                {
                    XmlNode ObjMatRenAttrVals = ObjMatAttrs[iAttr];
                    // Attr entries whose Name is not listed in the switch are ignored.
                    switch (ObjMatRenAttrVals.Attributes["Name"].Value)
                    {
                        case "AmbientCoef": 
                            sMatAmbientCoef = ObjMatRenAttrVals.Attributes["Value"].Value; 
                            break;
                        case "AmbientColor":
                            sMatAmbientColor = ObjMatRenAttrVals.Attributes["Value"].Value;
                            break;
                        case "DiffuseCoef":
                            sMatDiffuseCoef = ObjMatRenAttrVals.Attributes["Value"].Value;
                            break;
                        case "DiffuseColor":
                            sMatDiffuseColor = ObjMatRenAttrVals.Attributes["Value"].Value;
                            break;
                        case "EmissiveCoef":
                            sMatEmissiveCoef = ObjMatRenAttrVals.Attributes["Value"].Value;
                            break;
                        case "EmissiveColor":
                            sMatEmissiveColor = ObjMatRenAttrVals.Attributes["Value"].Value;
                            break;
                        case "SpecularCoef":
                            sMatSpecularCoef = ObjMatRenAttrVals.Attributes["Value"].Value;
                            break;
                        case "SpecularColor":
                            sMatSpecularColor = ObjMatRenAttrVals.Attributes["Value"].Value;
                            break;
                        case "SpecularExponent":
                            sMatSpecularExponent = ObjMatRenAttrVals.Attributes["Value"].Value;
                            break;
                        case "Transparency":
                            sMatTransparency = ObjMatRenAttrVals.Attributes["Value"].Value;
                            break;
                    }
                    // Only DiffuseColor reaches sColor, with its brackets removed; for example
                    // "[0.8,0.2,0.2]" becomes "0.8,0.2,0.2".
                    sColor = sMatDiffuseColor.Replace("[", "");
                    sColor = sColor.Replace("]", "");
                }
                // Returns 1 when the whole chain was read; on any failure it returns 0 and sColor
                // keeps the value it had reached, empty if the loop was not reached.
                iRes = 1;
            }
            catch (Exception)
            {
            }
            return iRes;
        }
    }
}
