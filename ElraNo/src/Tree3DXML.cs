/*
 * Builds a linked model of a 3DXML product structure from an XML document that is already loaded,
 * and writes it out as quoted, JSON-like text. The constructor reads the Reference3D,
 * ReferenceRep, Instance3D and InstanceRep elements into four dictionaries keyed by id. It then
 * adds a top instance for the root reference and links instances, references and representations
 * to one another, after which the top instance computes absolute matrices. Callers then run
 * Read3DReps, which fills each representation's geometry text, and ComputeTransformations, which
 * fills the overall bounding box in mdllP and mdurP. WriteHeader prints that box, Write3DReps
 * prints that geometry, and the two structure writers walk the links.
 */
using System.Xml;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Threading.Tasks;
using System.Windows.Media.Media3D;
using System.ComponentModel;

namespace ElraNo
{
    /// <summary>
    /// Holds the four dictionaries and the top instance for one document. All reading and linking
    /// happens in the constructor, and most read errors are caught per node or per step, so a built
    /// object may have entries or links missing.
    /// </summary>
    class Tree3DXML
    {        
        /// <summary>
        /// Made by ReadTop rather than read from an Instance3D element; its id is the root
        /// Reference3D's id, and it is also stored in mliInst3D under that id.
        /// </summary>
        Instance3D mTop;
        /// <summary>
        /// Passed, together with msWebGLFile, into every ReferenceRep that ReadAllReferenceRep
        /// builds.
        /// </summary>
        string ms3DXMLExtractedPath;
        string msWebGLFile;
        /// <summary>
        /// Keyed by the XML id attribute; after ReadTop it also holds the top instance.
        /// </summary>
        Dictionary<Int32, Instance3D> mliInst3D;
        Dictionary<Int32, InstanceRep> mliInstRep;
        Dictionary<Int32, Reference3D> mliRef3D;
        Dictionary<Int32, ReferenceRep> mliRefRep;
        /// <summary>
        /// Running minimum and maximum corners of all instance boxes, updated by GetMaxBoundingBox.
        /// Both start at the origin, so the final box always includes it: a single box from 1,2,3
        /// to 4,5,6 leaves llP at 0,0,0 and urP at 4,5,6.
        /// </summary>
        double[] mdllP = {0, 0, 0};
        double[] mdurP = {0, 0, 0};
        /// <summary>
        /// Stays null when no worker was passed in, and Read3DReps then reports nothing.
        /// </summary>
        BackgroundWorker mProgressBar;

        /// <summary>
        /// Returns the dictionary itself, not a copy, so changes a caller makes are seen by this
        /// object; the other three properties work the same way.
        /// </summary>
        public Dictionary<Int32, Instance3D> Inst3DDict
        {
            get
            {
                return mliInst3D;
            }
        }

        public Dictionary<Int32, InstanceRep> InstRepDict
        {
            get
            {
                return mliInstRep;
            }
        }

        public Dictionary<Int32, Reference3D> Ref3DDict
        {
            get
            {
                return mliRef3D;
            }
        }

        public Dictionary<Int32, ReferenceRep> RefRepDict
        {
          get 
          { 
              return mliRefRep;
          }
        }
        
        /// <summary>
        /// Each step runs in this order on the same document. ReadTop needs the Reference3D and
        /// Instance3D dictionaries already filled, and the link steps run after ReadTop has placed
        /// the top instance.
        /// </summary>
        public Tree3DXML(XmlDocument objXMLTopDoc, string s3DXMLExtractedPathIn, string sWebGLFileIn, BackgroundWorker objProgress)
        { 
            try
            {
                if (objProgress != null)
                {
                    mProgressBar = objProgress;
                }
                // These two fields are set before ReadAllReferenceRep runs, since each
                // ReferenceRep is built with both values.
                this.ms3DXMLExtractedPath = s3DXMLExtractedPathIn;
                this.msWebGLFile = sWebGLFileIn;
				//returns a collection of all the Reference3Ds found in the xml document, maps them to a dictionary mapping int id to Reference3Ds
                this.mliRef3D = ReadAllReference3D(objXMLTopDoc);
				//returns a collection of all the ReferenceReps found in the xml document, maps them to a dictionary mapping int id to ReferenceReps
                this.mliRefRep = ReadAllReferenceRep(objXMLTopDoc);
				//returns a collection of all the Instance3Ds found in the xml document, maps them to a dictionary mapping int id to Instance3Ds
                this.mliInst3D = ReadAllInstance3D(objXMLTopDoc);
				//returns a collection of all the InstanceReps found in the xml document, maps them to a dictionary mapping int id to Instance Reps
                this.mliInstRep = ReadAllInstanceRep(objXMLTopDoc);
				//finds the node that says "this is the root node" and initializes the mTop (top instance in ModelStructure) Instance3D
                this.mTop = ReadTop(objXMLTopDoc);
                // The link steps depend on all four dictionaries being filled first, since each
                // one looks up ids across them; an instance whose reference id was not read is
                // left unlinked, and the loop goes on with the next one.
                ReadListInst3DToRef3D();
                ReadInst3DToRef3D();
                ReadRef3DToInst3D();
                ReadRefRepToRef3D();
                // Runs only after the reads and link steps above, so that every instance already
                // has its Ref3D and the top instance can walk the linked tree; if ReadTop failed,
                // mTop is null and this call throws on to the caller.
                this.mTop.ComputeAbsPosMatrices();
            }
            catch (System.Exception excep)
            {
                // Rethrows with the original stack trace. Only failures that the read and link
                // helpers do not catch get here, such as a null mTop.
                throw;
            }
        }

        /// <summary>
        /// Reads the geometry of every representation into its template text in parallel, one
        /// ReferenceRep per task, and passes the four flags through unchanged to each one.
        /// </summary>
        public int Read3DReps(bool bIncludeLines, bool bUseTextures, bool bExportMaterials, bool bPersistTriangulation)
        {
          int iFaceRet = 0;
          int iProgressCount = 0;
          try
          {
            // Exceptions thrown by the tasks arrive as one AggregateException once the loop stops,
            // and the catch below turns that into -1.
            Parallel.ForEach(mliRefRep, kvp =>
            {
              kvp.Value.ReadGeometryToTemplate(bIncludeLines, bUseTextures, bExportMaterials, bPersistTriangulation);
              // BackgroundWorker.ReportProgress throws unless the worker has WorkerReportsProgress
              // set; such a throw also ends the loop with -1.
              if (this.mProgressBar != null)
              {
                this.mProgressBar.ReportProgress(iProgressCount);
                iProgressCount++;
              }
            });
          }
          catch (System.Exception excep)
          {
            iFaceRet = -1;
          }
          // 0 when every representation was read, -1 when one of them threw.
          return iFaceRet;
        }

        /// <summary>
        /// Walks every instance, the top one included, and grows the overall box. Returns 0, or -1
        /// when any instance throws; in that case the instances later in the enumeration are not
        /// processed.
        /// </summary>
        public int ComputeTransformations()
        {
            int   iRet = 0;
            try
            {
                foreach (KeyValuePair<Int32, Instance3D> kvp in this.mliInst3D)
                {
                    kvp.Value.ComputeTranslation();
                    // The box has to be computed before the next line reads its corner strings.
                    kvp.Value.ComputeBoundingBox();
                    // The corners arrive as comma-separated text and are parsed there.
                    this.GetMaxBoundingBox(kvp.Value.LowerLeftPoint, kvp.Value.UpperRightPoint);
                }
            }
            catch (System.Exception excep)
            {
                iRet = -1;
            }
            return iRet;
        }

        /// <summary>
        /// Writes the opening of the output object and ends with an open ents array that the later
        /// write calls fill; nothing here closes it. Every quote is written as \" and every line
        /// ends with a backslash, so the whole text is one quoted string continued across lines.
        /// Errors while writing are caught and dropped.
        /// </summary>
        public void WriteHeader(StreamWriter modelFile)
        {
          try
          {
              // A fixed decimal point keeps the corner numbers independent of the current culture:
              // 1.5 stays 1.5 rather than 1,5, which would clash with the commas between the
              // values.
              System.Globalization.NumberFormatInfo objNfi = new System.Globalization.NumberFormatInfo();
              objNfi.NumberDecimalSeparator = ".";
              modelFile.WriteLine("\"{\\");
              modelFile.WriteLine("\\\"cR\\\":\\\"Copyright for model format: RALRENIX Software GmbH\\\",\\");
              modelFile.WriteLine("\\\"clNm\\\":\\\"cmiModel\\\",\\");
              modelFile.WriteLine("\\\"ver\\\":\\\"1.0\\\",\\");
              modelFile.WriteLine("\\\"ct\\\":\\\"full\\\",\\");
              // Uses the top instance's name, which ReadTop copied from the root Reference3D; a
              // null mTop throws here, and the header stops partway.
              modelFile.WriteLine("\\\"mNm\\\":\\\"" + this.mTop.Name + "\\\",\\");
              // Shows the values left by ComputeTransformations; without that call, both corners
              // print as 0,0,0.
              modelFile.WriteLine("\\\"llP\\\":[" + this.mdllP[0].ToString(objNfi) + "," + this.mdllP[1].ToString(objNfi) + "," + this.mdllP[2].ToString(objNfi) + "],\\");
              modelFile.WriteLine("\\\"urP\\\":[" + this.mdurP[0].ToString(objNfi) + "," + this.mdurP[1].ToString(objNfi) + "," + this.mdurP[2].ToString(objNfi) + "],\\");
              modelFile.WriteLine("\\\"ents\\\":[\\");
          }
          catch (System.Exception excep)
          {
          }
        }

        /// <summary>
        /// Writes the template text of each representation in dictionary order and adds no
        /// separators here. The text is whatever Read3DReps left, so Read3DReps has to run first.
        /// Returns -1 if a write throws, which stops the remaining representations.
        /// </summary>
        public int Write3DReps(StreamWriter modelFile)
        {
          int iRet = 0;
          try
          {
              foreach (KeyValuePair<Int32, ReferenceRep> kvp in this.mliRefRep)
              {
                  modelFile.Write(kvp.Value.GeometryAsTemplate);
              }
          }
          catch (System.Exception excep)
          {
              iRet = -1;
          }
          return iRet;
        }

        /// <summary>
        /// Hands the whole structure to the top instance with no parent. The result is 0 in every
        /// case, because a failure inside the write is caught here and not passed on.
        /// </summary>
        public int WriteStructureHybrid(StreamWriter modelFile)
        {
            int iRet = 0;
            try
            {
                this.mTop.WriteAsComponentHybrid(modelFile, null);
            }
            catch (System.Exception excep)
            {
            }
            return iRet;
        }

        /// <summary>
        /// Writes the structure one reference at a time instead of as a nested tree. Each reference
        /// with child instances becomes a tPl block named Name_ID that lists those children as
        /// single components; a reference named Bolt with id 12 gives tpNm Bolt_12. References
        /// without children are skipped unless they belong to the top.
        /// </summary>
        public int WriteStructureReduced(StreamWriter modelFile)
        {
            int iRet = 0;
            try
            {
                foreach (KeyValuePair<Int32, Reference3D> kvp in this.mliRef3D)
                {
                    Reference3D objRef3D = kvp.Value;
                    // ListInst3D was filled by ReadListInst3DToRef3D with the instances whose
                    // IsAggregatedBy points at this reference.
                    if (objRef3D.ListInst3D.Count > 0)
                    {
                        // The top's children are written without a tPl wrapper, straight into the
                        // ents array that WriteHeader opened. The top instance's id equals the
                        // root reference id, as ReadTop builds it.
                        if (objRef3D.ID != mTop.Ref3D.ID)
                        {
                            modelFile.WriteLine("{\\\"clNm\\\":\\\"tPl\\\",\\");
                            modelFile.WriteLine("\\\"tpNm\\\":\\\"" + objRef3D.Name + "_" + objRef3D.ID.ToString() + "\\\",\\");
                            modelFile.WriteLine("\\\"mNm\\\":\\\"" + objRef3D.Name + "\\\",\\");
                            modelFile.WriteLine("\\\"ents\\\":[\\");
                        }
                        for (int iInd = 0; iInd < objRef3D.ListInst3D.Count; iInd++)
                        {
                            objRef3D.ListInst3D[iInd].WriteAsSingleComponent(modelFile);
                        }
                        if (objRef3D.ID != mTop.Ref3D.ID)
                        {
                            modelFile.WriteLine("],\\");
                            modelFile.WriteLine("},\\");
                        }
                    }
                    else if (objRef3D.ID == mTop.Ref3D.ID)
                    {
                        modelFile.WriteLine("{\\\"clNm\\\":\\\"cMp\\\",\\");
                        modelFile.WriteLine("\\\"mNm\\\":\\\"" + objRef3D.Name + "\\\",\\");
                        modelFile.WriteLine("\\\"ents\\\":[\\");
                        mliInst3D.ElementAt(0).Value.WriteAsSingleComponent(modelFile);
                        modelFile.WriteLine("],\\");
                        modelFile.WriteLine("},\\");
                    }
                }
            }
            catch (System.Exception excep)
            {
            }
            return iRet;
        }

        /// <summary>
        /// Finds the ProductStructure element under the root Model_3dxml element, ignoring
        /// namespaces, and reads its root attribute as a Reference3D id. Returns null when the
        /// element, the attribute or the reference is missing, since each of those throws and is
        /// caught below.
        /// </summary>
        Instance3D ReadTop(XmlDocument objXMLTopDoc)
        {
            Instance3D objRet = null;
            try
            {
                XmlNode objRootNode = objXMLTopDoc.SelectSingleNode("/*[local-name()='Model_3dxml']/*[local-name()='ProductStructure']");
                String sIDRef3D = "";
                for (int iAttrInd = 0; iAttrInd < objRootNode.Attributes.Count; iAttrInd++)
                {
                    if (objRootNode.Attributes[iAttrInd].Name == "root")
                    {
                        sIDRef3D = objRootNode.Attributes[iAttrInd].Value;
                    }
                }
                // A missing root attribute leaves the text empty, and Convert.ToInt32 throws on an
                // empty string.
                Int32 iID = System.Convert.ToInt32(sIDRef3D);
                Reference3D objRef3D = this.mliRef3D[iID];
                // The new instance has IsAggregatedBy and IsInstanceOf set to 0, so the link steps
                // skip it. It joins no child list, and its Ref3D is only the one set on the next
                // line.
                objRet = new Instance3D(iID, objRef3D.Name,0, 0, "1 0 0 0 1 0 0 0 1 0 0 0");
                objRet.Ref3D = objRef3D;
                // If an Instance3D with the same id was already read, Add throws. The catch keeps
                // objRet, so the instance is returned with its Ref3D set but is not in the
                // dictionary.
                this.mliInst3D.Add(iID, objRet);
            }
            catch (System.Exception excep)
            {
            }
            return objRet;
        }

        /// <summary>
        /// Appends each instance to the child list of the reference named in its IsAggregatedBy; an
        /// id of 0 or an unknown id is passed over. Running this twice would add every child twice,
        /// as the list is not cleared here.
        /// </summary>
        void ReadListInst3DToRef3D()
        {
            try 
	        {	        
                foreach (KeyValuePair<Int32, Instance3D> kvp in mliInst3D)
                {
                    if (kvp.Value.AggregatedBy != 0 && mliRef3D.ContainsKey(kvp.Value.AggregatedBy))
                    {
                        mliRef3D[kvp.Value.AggregatedBy].ListInst3D.Add(kvp.Value);
                    }
                }
	        }
	        catch (System.Exception excep)
	        {
	        }
        }

        /// <summary>
        /// Points each reference at one instance of it; when several instances share one reference,
        /// the one enumerated last is kept.
        /// </summary>
        void ReadInst3DToRef3D()
        {
          try
          {
              foreach (KeyValuePair<Int32, Instance3D> kvp in mliInst3D)
              {
                  if (kvp.Value.InstanceOf != 0 && mliRef3D.ContainsKey(kvp.Value.InstanceOf))
                  {
                      mliRef3D[kvp.Value.InstanceOf].Inst3D = kvp.Value;
                  }
              }
          }
          catch (System.Exception excep)
          {
          }
        }

        /// <summary>
        /// Sets the reverse link, from instance to reference, for every instance with a known
        /// IsInstanceOf id.
        /// </summary>
        void ReadRef3DToInst3D()
        {
            try
            {
                foreach (KeyValuePair<Int32, Instance3D> kvp in mliInst3D)
                {
                    if (kvp.Value.InstanceOf != 0 && mliRef3D.ContainsKey(kvp.Value.InstanceOf))
                    {
                        kvp.Value.Ref3D = mliRef3D[kvp.Value.InstanceOf];
                    }
                }
            }
            catch (System.Exception excep)
            {
            }
        }

        /// <summary>
        /// For each InstanceRep, gives its parent reference the ReferenceRep it names and copies
        /// the parent's name and id onto that representation; Name Bolt with ID 12 gives Ref3DName
        /// Bolt_12. No key check is made, so an id absent from either dictionary throws and ends
        /// the loop at that entry. A ReferenceRep shared by several references keeps the name and
        /// id of the last one.
        /// </summary>
        void ReadRefRepToRef3D()
        {
            try
            {
                foreach (KeyValuePair<Int32, InstanceRep> kvp in mliInstRep)
                {
                    if (kvp.Value.AggregatedBy != 0 && kvp.Value.InstanceOf != 0)
                    {
                        mliRef3D[kvp.Value.AggregatedBy].RefRep = mliRefRep[kvp.Value.InstanceOf];
                        mliRef3D[kvp.Value.AggregatedBy].RefRep.Ref3DName = mliRef3D[kvp.Value.AggregatedBy].Name + "_" + mliRef3D[kvp.Value.AggregatedBy].ID.ToString();
                        mliRef3D[kvp.Value.AggregatedBy].RefRep.Ref3DID = mliRef3D[kvp.Value.AggregatedBy].ID;
                    }
                }
            }
            catch (System.Exception excep)
            {
            }

        }

        //makes Dictionary<int, Instance3D> which maps an Instance3d id to an Instance3d
        Dictionary<Int32, Instance3D> ReadAllInstance3D(XmlDocument objXMLTopDoc)
        {
            // Each node is handled in its own try. A node with a missing child element, an empty
            // or non-numeric id, or an id already present is skipped, and the rest are still read;
            // for a repeated id, the first node is the one kept.
            Dictionary<Int32, Instance3D> liRet = new Dictionary<Int32, Instance3D>();
            //the node for each Instance is called <Instance3D> in this xml document
            XmlNodeList objNodeList = objXMLTopDoc.SelectNodes("//*[local-name()='Instance3D']");
            int iLen = objNodeList.Count;
            for (int iNodeInd = 0; iNodeInd < iLen; iNodeInd++)
            {
                String sID     = "";
                String sName = "";
                try
                {
					//pick out values from attributes named id and name
                    for (int iAttrInd = 0; iAttrInd < objNodeList[iNodeInd].Attributes.Count; iAttrInd++)
                    {
                        if (objNodeList[iNodeInd].Attributes[iAttrInd].Name == "id")
                        {
                            sID = objNodeList[iNodeInd].Attributes[iAttrInd].Value;
                        }
                        if (objNodeList[iNodeInd].Attributes[iAttrInd].Name == "name")
                        {
                            sName = objNodeList[iNodeInd].Attributes[iAttrInd].Value;
                        }
                    }
					//pick out values from child elements IsAggregatedBy and IsInstanceOf
                    String sIsAggregatedBy = "0";
                    String sIsInstanceOf   = "0";
                    // A missing child makes SelectSingleNode return null, so reading InnerText
                    // throws and the catch below drops the node; an empty child text fails in
                    // Convert.ToInt32 instead.
                    sIsAggregatedBy = objNodeList[iNodeInd].SelectSingleNode("./*[local-name()='IsAggregatedBy']").InnerText;
                    sIsInstanceOf = objNodeList[iNodeInd].SelectSingleNode("./*[local-name()='IsInstanceOf']").InnerText;
					//get the Relative matrix value
                    String sRelMatrix = objNodeList[iNodeInd].SelectSingleNode("./*[local-name()='RelativeMatrix']").InnerText;
                    if (sID != "")
                    {
                        Int32 iID = System.Convert.ToInt32(sID);
                        Int32 iIsAggregatedBy = System.Convert.ToInt32(sIsAggregatedBy);
                        Int32 iIsInstanceOf = System.Convert.ToInt32(sIsInstanceOf);
						//add the new pair to the Dictionary
                        liRet.Add(iID, new Instance3D(iID, sName, iIsAggregatedBy, iIsInstanceOf, sRelMatrix));
                    }
                }
                catch (System.Exception excep)
                {
                }
            }
            return liRet;
        }

		//creates Dictionary<int, InstanceRep>, which maps an Instance Rep ID to the Instance Rep.
        Dictionary<Int32, InstanceRep> ReadAllInstanceRep(XmlDocument objXMLTopDoc)
        {
            // Follows the same per-node rules as ReadAllInstance3D: a node is dropped if either
            // child element is missing or not a number, or if its id is empty or repeated. No
            // RelativeMatrix is read here.
            Dictionary<Int32, InstanceRep> liRet = new Dictionary<Int32, InstanceRep>();
            XmlNodeList objNodeList = objXMLTopDoc.SelectNodes("//*[local-name()='InstanceRep']");
            int iLen = objNodeList.Count;
            for (int iNodeInd = 0; iNodeInd < iLen; iNodeInd++)
            {
                String sID = "";
                String sName = "";
                try
                { 
                    for (int iAttrInd = 0; iAttrInd < objNodeList[iNodeInd].Attributes.Count; iAttrInd++)
                    {
                        if (objNodeList[iNodeInd].Attributes[iAttrInd].Name == "id")
                        {
                            sID = objNodeList[iNodeInd].Attributes[iAttrInd].Value;
                        }
                        if (objNodeList[iNodeInd].Attributes[iAttrInd].Name == "name")
                        {
                            sName = objNodeList[iNodeInd].Attributes[iAttrInd].Value;
                        }
                    }
                    String sIsAggregatedBy = "0";
                    String sIsInstanceOf = "0";
                    sIsAggregatedBy = objNodeList[iNodeInd].SelectSingleNode("./*[local-name()='IsAggregatedBy']").InnerText;
                    sIsInstanceOf   = objNodeList[iNodeInd].SelectSingleNode("./*[local-name()='IsInstanceOf']").InnerText;
                    if (sID != "")
                    {
                        Int32 iID = System.Convert.ToInt32(sID);
                        Int32 iIsAggregatedBy = System.Convert.ToInt32(sIsAggregatedBy);
                        Int32 iIsInstanceOf = System.Convert.ToInt32(sIsInstanceOf);
                        liRet.Add(iID, new InstanceRep(iID, sName, iIsAggregatedBy, iIsInstanceOf));
                    }
                }
                catch (System.Exception excep)
                {
                }
            }
            return liRet;
        }

		//makes Dictionary<int, Reference3D> mapping reference 3d id to reference 3d
        Dictionary<Int32, Reference3D> ReadAllReference3D(XmlDocument objXMLTopDoc)
        {
            Dictionary<Int32, Reference3D> liRet = new Dictionary<Int32, Reference3D>();
            // Only the id and name attributes are read. A missing name leaves the name empty,
            // while a missing id drops the node.
            XmlNodeList objNodeList = objXMLTopDoc.SelectNodes("//*[local-name()='Reference3D']");
            int iLen = objNodeList.Count;
            for (int iNodeInd = 0; iNodeInd < iLen; iNodeInd++)
            {
                String sID = "";
                String sName = "";
                try
                {
					//look through attributes of the Reference3D tags to find values for id and name
                    for (int iAttrInd = 0; iAttrInd < objNodeList[iNodeInd].Attributes.Count; iAttrInd++)
                    {
                        if (objNodeList[iNodeInd].Attributes[iAttrInd].Name == "id")
                        {
                            sID = objNodeList[iNodeInd].Attributes[iAttrInd].Value;
                        }
                        if (objNodeList[iNodeInd].Attributes[iAttrInd].Name == "name")
                        {
                            sName = objNodeList[iNodeInd].Attributes[iAttrInd].Value;
                        }
                    }
                    if (sID != "")
                    {
                        Int32 iID = System.Convert.ToInt32(sID);
		                //create new Dictionary entry, mapping the reference 3D id to a new Reference3D with the given id and name
                        liRet.Add(iID, new Reference3D(iID, sName));
                    }
                }
                catch (System.Exception excep)
                {
                }
            }
            return liRet;
        }

		//makes Dictionary<int, ReferenceRep> mapping Reference Rep id to Reference Rep
        Dictionary<Int32, ReferenceRep> ReadAllReferenceRep(XmlDocument objXMLTopDoc)
        {
            // Builds each ReferenceRep with the extracted-folder and WebGL-file fields, so both
            // must be set before this runs.
            Dictionary<Int32, ReferenceRep> liRet = new Dictionary<Int32, ReferenceRep>();
            XmlNodeList objNodeList = objXMLTopDoc.SelectNodes("//*[local-name()='ReferenceRep']");
            int iLen = objNodeList.Count;
            for (int iNodeInd = 0; iNodeInd < iLen; iNodeInd++)
            {
                String sID = "";
                String sName = "";
                String sFormat = "";
                String sAssociatedFile = "";
                try
                {
					//get values for attributes id, name, format, associatedFile
                    for (int iAttrInd = 0; iAttrInd < objNodeList[iNodeInd].Attributes.Count; iAttrInd++)
                    {
                        if (objNodeList[iNodeInd].Attributes[iAttrInd].Name == "id")
                        {
                            sID = objNodeList[iNodeInd].Attributes[iAttrInd].Value;
                        }
                        if (objNodeList[iNodeInd].Attributes[iAttrInd].Name == "name")
                        {
                            sName = objNodeList[iNodeInd].Attributes[iAttrInd].Value;
                        }
                        if (objNodeList[iNodeInd].Attributes[iAttrInd].Name == "format")
                        {
                            sFormat = objNodeList[iNodeInd].Attributes[iAttrInd].Value;
                        }
                        if (objNodeList[iNodeInd].Attributes[iAttrInd].Name == "associatedFile")
                        {
                            sAssociatedFile = objNodeList[iNodeInd].Attributes[iAttrInd].Value;
                            // Removes the urn:3DXML: marker wherever it appears, leaving a plain
                            // file name; for example, urn:3DXML:Part.3DRep becomes Part.3DRep.
                            sAssociatedFile = sAssociatedFile.Replace("urn:3DXML:","");
                        }
                    }
                    if (sID != "")
                    {
						//create a new Reference Rep, with the given id, name, format, and filename with the rep stored in it.
                        Int32 iID = System.Convert.ToInt32(sID);
                        liRet.Add(iID, new ReferenceRep(iID, sName, sFormat, sAssociatedFile,ms3DXMLExtractedPath,msWebGLFile));
                    }
                }
                catch (System.Exception excep)
                {
                }
            }
            return liRet;
        }

        /// <summary>
        /// Widens the overall box to cover one instance box, given as two x,y,z strings with a dot
        /// as decimal point. All six values are parsed before any comparison, so a string with
        /// fewer than three parts or a bad number leaves the box unchanged for that instance.
        /// Running corners 0,0,0 and 4,5,6 with an input box from -1,2,0 to 3,7,1 become -1,0,0 and
        /// 4,7,6.
        /// </summary>
        void GetMaxBoundingBox(string sllPIn, string surPIn)
        {
            try
            {
                System.Globalization.NumberFormatInfo objNfi = new System.Globalization.NumberFormatInfo();
                objNfi.NumberDecimalSeparator = ".";
                string[] stmpllP = sllPIn.Split(',');
                string[] stmpurP = surPIn.Split(',');
                double dllPx = Convert.ToDouble(stmpllP[0],objNfi);
                double dllPy = Convert.ToDouble(stmpllP[1],objNfi);
                double dllPz = Convert.ToDouble(stmpllP[2],objNfi);
                double durPx = Convert.ToDouble(stmpurP[0],objNfi);
                double durPy = Convert.ToDouble(stmpurP[1],objNfi);
                double durPz = Convert.ToDouble(stmpurP[2],objNfi);
                // Each axis is compared on its own, so the final corners can mix coordinates taken
                // from different instances.
                if (dllPx < mdllP[0])
                {
                    mdllP[0] = dllPx;
                }
                if (dllPy < mdllP[1])
                {
                    mdllP[1] = dllPy;
                }
                if (dllPz < mdllP[2])
                {
                    mdllP[2] = dllPz;
                }
                if (durPx > mdurP[0])
                {
                    mdurP[0] = durPx;
                }
                if (durPy > mdurP[1])
                {
                    mdurP[1] = durPy;
                }
                if (durPz > mdurP[2])
                {
                    mdurP[2] = durPz;
                }
            }
            catch (System.Exception excep)
            {
            }
        }
    }
}
