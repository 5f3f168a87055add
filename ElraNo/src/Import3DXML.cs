/*
 * Converts a 3DXML archive. Import unpacks it into a folder next to the archive, reads
 * Manifest.xml to find the root document, and loads that document into a Tree3DXML, which then
 * reads representations and computes transformations. WriteWebGLFile streams that tree into the
 * export file, and ConvertTree copies the tree's references and instances into the TreeModel
 * classes. Both of those read the tree that Import stores, so Import must run first.
 * DeleteTemp3DXMLDir removes the unpacked folder afterwards.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;
using System.IO.Compression;
using System.ComponentModel;
using TreeModel;

namespace ElraNo
{
    public class Import3DXML
    {
        #region Member Variables

        private string msWebGLFile;
        private string ms3DXMLFile;
        private string ms3DXMLFilePath;
        private string ms3DXMLFullFileName;
        private string ms3DXMLExtractedPath;
        private Tree3DXML _objTree;
        private BackgroundWorker mProgressBar;
        #endregion Member Variables

        #region Public Methods

        public Import3DXML(string s3DXMLFullFileName, string sExportFolder, BackgroundWorker objProgress)
        {
            ms3DXMLFullFileName = s3DXMLFullFileName;
            ms3DXMLFile = Path.GetFileName(s3DXMLFullFileName);
            ms3DXMLFilePath = Path.GetDirectoryName(s3DXMLFullFileName);
            // Unpacked files go to a sibling folder named after the archive, e.g. C:\m\part.3dxml
            // gives C:\m\part\. The trailing backslash lets file names be appended directly.
            ms3DXMLExtractedPath = ms3DXMLFilePath + "\\" + Path.GetFileNameWithoutExtension(ms3DXMLFile) + "\\";
            // Output goes to the export folder as "<name>.welvevik"; an existing file of that name is
            // overwritten.
            msWebGLFile = sExportFolder + "\\" + Path.GetFileNameWithoutExtension(ms3DXMLFile) + ".welvevik";
            // A null worker leaves mProgressBar null, and that null is passed on to Tree3DXML
            // unchanged.
            if (objProgress != null)
            {
                mProgressBar = objProgress;
            }
        }

        public void Import(bool bIncludeLines, bool bUseTextures, bool bExportMaterials, bool bPersistTriangulation)
        {
            // remove existin tempoorary directory for 3DXML files
            if (Directory.Exists(ms3DXMLExtractedPath))
            {
                // ExtractToDirectory throws when a target file already exists, so leftovers from
                // an earlier run are cleared first.
                Directory.Delete(ms3DXMLExtractedPath, true);
            }
            // extrqact the 3DXML
            ZipFile.ExtractToDirectory(ms3DXMLFullFileName, ms3DXMLExtractedPath);
            // load take ToP xml file of the manifest
            XmlDocument objXMLManifestDoc = new XmlDocument();
            // A null resolver keeps Load from fetching external DTDs or entities named in the
            // archive's XML.
            objXMLManifestDoc.XmlResolver = null;
            objXMLManifestDoc.Load(ms3DXMLExtractedPath + "Manifest.xml");
            // local-name() matches the Manifest and Root elements whatever namespace they carry.
            // The Root text names the top-level document inside the archive. Without a Root
            // element SelectSingleNode returns null and this line throws.
            string sTopXML = objXMLManifestDoc.SelectSingleNode("/*[local-name()='Manifest']/*[local-name()='Root']").InnerText;
            // load the Toplevel XML file
            XmlDocument objXMLTopDoc = new XmlDocument();
            objXMLTopDoc.XmlResolver = null;
            objXMLTopDoc.Load(GetExtractedFilePath(sTopXML));
            // build tree
            _objTree = BuildTree(objXMLTopDoc, mProgressBar);
            _objTree.Read3DReps(bIncludeLines, bUseTextures, bExportMaterials, bPersistTriangulation);
            _objTree.ComputeTransformations();
        }

        public void WriteWebGLFile()
        {
            // _objTree is set only by Import, so this needs a prior Import call. The file is
            // written as UTF-8 and any existing file is replaced.
            using (StreamWriter modelFile = new StreamWriter(msWebGLFile, false, System.Text.Encoding.UTF8))
            {
                _objTree.WriteHeader(modelFile);
                _objTree.Write3DReps(modelFile);
                _objTree.WriteStructureReduced(modelFile);
                // The three sections go out in fixed order, and these closing characters must come
                // after the last one. The bare quote ends the escaped text that Instance3D's
                // writers produce.
                modelFile.Write("]}\"");
                modelFile.Close();
            }
        }

        /// <summary>
        /// Delete the 3DXML directory create in the processing time
        /// </summary>
        public void DeleteTemp3DXMLDir()
        {
            // delete tempoorary directory for 3DXML files
            try
            {
                // Errors while deleting, such as a file still held open, are swallowed, so cleanup
                // never throws to the caller.
                if (Directory.Exists(ms3DXMLExtractedPath))
                {
                    Directory.Delete(ms3DXMLExtractedPath, true);
                }
            }
            catch (Exception) { }
        }

        private string GetExtractedFilePath(string sFileName)
        {
            // Resolves the name against the full extraction folder and rejects any result outside
            // it. For example, "..\x.xml" lands next to the folder and raises
            // InvalidDataException. The prefix test ignores case, and the folder's trailing
            // backslash keeps a sibling such as C:\m\partX\ from matching.
            string sBase = Path.GetFullPath(ms3DXMLExtractedPath);
            string sFull = Path.GetFullPath(Path.Combine(sBase, sFileName));
            if (!sFull.StartsWith(sBase, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException("The root document lies outside the extracted archive folder.");
            }
            return sFull;
        }

        private Tree3DXML BuildTree(XmlDocument objXMLTopDoc, BackgroundWorker objProgress)
        {
            return new Tree3DXML(objXMLTopDoc, ms3DXMLExtractedPath, msWebGLFile, objProgress);
        }

        /// <summary>
        /// Converts the tree into the model independed structure
        /// </summary>
        public Tree ConvertTree()
        {
            // Any exception, such as a duplicate key or an instance without Ref3D, is swallowed
            // and null is returned, so callers must check the result for null.
            Tree objTreeRet = null;
            try
            {
                // create reference dictionary
                Dictionary<string, Reference> dicReference = new Dictionary<string, Reference>();
                // References that have a representation are added first, keyed by their
                // Reference3D ID as a string. Two representations with the same Ref3DID make Add
                // throw.
                foreach (KeyValuePair<int, ReferenceRep> pair in _objTree.RefRepDict)
                {
                    dicReference.Add(pair.Value.Ref3DID.ToString(), pair.Value.Ref);
                }
                foreach (KeyValuePair<int, Reference3D> pair in _objTree.Ref3DDict)
                {
                    // A Reference3D without a representation gets a fresh Reference built only
                    // from its ID and name.
                    if (!dicReference.ContainsKey(pair.Key.ToString()))
                    {
                        Reference objReferenceNew = new Reference(pair.Key.ToString(), pair.Value.Name);
                        dicReference.Add(pair.Key.ToString(), objReferenceNew);
                    }
                }
                // create instance dictionary
                Instance objRootInstance = null;
                Dictionary<string, Instance> dicInstance = new Dictionary<string, Instance>();
                foreach (KeyValuePair<int, Instance3D> pair in _objTree.Inst3DDict)
                {
                    Instance3D objInst = pair.Value;
                    Instance InstConv = new Instance(objInst.ID.ToString(), objInst.Name, objInst.Ref3D.ID.ToString(), objInst.RelativeMatrix);
                    InstConv.SetPosData(objInst.LowerLeftPoint, objInst.UpperRightPoint, objInst.MatAbsPos);
                    dicInstance.Add(pair.Key.ToString(), InstConv);
                    // An instance whose InstanceOf is 0 becomes the root. If several match, the
                    // one enumerated last is kept; if none match, the root stays null.
                    if (objInst.InstanceOf == 0)
                    {
                        objRootInstance = InstConv;
                    }
                }
                // asign instasnces to references
                foreach (KeyValuePair<int, Reference3D> pair in _objTree.Ref3DDict)
                {
                    Reference3D objRef = pair.Value;
                    Reference objRefConv = dicReference[pair.Key.ToString()];
                    // Each converted Reference receives the converted instances listed in its
                    // Reference3D, looked up by instance ID. An ID missing from Inst3DDict makes
                    // the lookup throw.
                    foreach (Instance3D objInst in objRef.ListInst3D)
                    {
                        Instance objInstConv = dicInstance[objInst.ID.ToString()];
                        objRefConv.ListInst.Add(objInstConv);
                    }
                }
                objTreeRet = new Tree(msWebGLFile, dicReference, dicInstance, objRootInstance);
                // BuildStructure runs only after every reference has its instance list filled.
                objTreeRet.BuildStructure();

            }
            catch (Exception)
            {
            }
            return objTreeRet;
        }
        #endregion Public Methods

    }
}
