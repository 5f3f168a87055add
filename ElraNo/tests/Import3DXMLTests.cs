using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading;
using ElraNo;
using TreeModel;
using Xunit;

namespace ElraNo.Tests
{
    /// <summary>
    /// Runs Import3DXML on archives that each test builds: a root assembly with two instances of
    /// one part (the second rotated by 90 degrees about z and moved by 30 in x) and the part's rep.
    /// </summary>
    public class Import3DXMLTests : IDisposable
    {
        private const string RotatedMatrix = "0 1 0 -1 0 0 0 0 1 30 0 0";
        private readonly string msDir = Path.Combine(Path.GetTempPath(), "elrano-" + Guid.NewGuid().ToString("N"));

        public Import3DXMLTests()
        {
            Directory.CreateDirectory(msDir);
        }

        public void Dispose()
        {
            Directory.Delete(msDir, true);
        }

        private static string Product(string sRoot)
        {
            return "<Model_3dxml xmlns=\"http://www.3ds.com/xsd/3DXML\"><ProductStructure root=\"" + sRoot + "\">" +
                "<Reference3D id=\"1\" name=\"Asm\"/><Reference3D id=\"2\" name=\"Part\"/>" +
                "<Instance3D id=\"3\" name=\"P1\"><IsAggregatedBy>1</IsAggregatedBy><IsInstanceOf>2</IsInstanceOf><RelativeMatrix>1 0 0 0 1 0 0 0 1 0 0 0</RelativeMatrix></Instance3D>" +
                "<Instance3D id=\"4\" name=\"P2\"><IsAggregatedBy>1</IsAggregatedBy><IsInstanceOf>2</IsInstanceOf><RelativeMatrix>" + RotatedMatrix + "</RelativeMatrix></Instance3D>" +
                "<ReferenceRep id=\"5\" name=\"R\" format=\"TESSELLATED\" associatedFile=\"urn:3DXML:Part.3DRep\"/>" +
                "<InstanceRep id=\"6\" name=\"IR\"><IsAggregatedBy>2</IsAggregatedBy><IsInstanceOf>5</IsInstanceOf></InstanceRep>" +
                "</ProductStructure></Model_3dxml>";
        }

        /// <summary>A polygonal rep: its faces, optional surface attributes and uv coordinates.</summary>
        private static string Rep(string sFaces, string sPositions, string sAttributes = "", string sUVs = null)
        {
            string sNormals = string.Join(",", new string[sPositions.Split(',').Length]).Replace(",", "0 0 1,") + "0 0 1";
            return "<Rep xsi:type=\"PolygonalRepType\">" + sAttributes + "<Faces>" + sFaces + "</Faces>" +
                "<Edges><Polyline vertices=\"0 0 0,1 0 0\"/></Edges><VertexBuffer><Positions>" + sPositions + "</Positions><Normals>" + sNormals + "</Normals>" +
                (sUVs == null ? "" : "<TextureCoordinates>" + sUVs + "</TextureCoordinates>") + "</VertexBuffer></Rep>";
        }

        private const string Square = "0 0 0,20 0 0,20 10 0,0 10 0";
        private const string ColouredFace = "<Face triangles=\"0 1 2 0 2 3\"><SurfaceAttributes><Color red=\"0.2\" green=\"0.6\" blue=\"0.9\" alpha=\"1\"/></SurfaceAttributes></Face>";

        private static string RepFile(params string[] arrReps)
        {
            return "<XMLRepresentation xmlns=\"http://www.3ds.com/xsd/3DXML\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">" +
                "<Root xsi:type=\"BagRepType\"><Rep xsi:type=\"BagRepType\">" + string.Concat(arrReps) + "</Rep></Root></XMLRepresentation>";
        }

        /// <summary>Writes the archive "model.3dxml" into the test folder and returns its path.</summary>
        private string Archive(Dictionary<string, string> dicFiles)
        {
            string sFile = Path.Combine(msDir, "model.3dxml");
            File.Delete(sFile);
            using (ZipArchive objZip = ZipFile.Open(sFile, ZipArchiveMode.Create))
            {
                foreach (KeyValuePair<string, string> pair in dicFiles)
                {
                    using (StreamWriter objWriter = new StreamWriter(objZip.CreateEntry(pair.Key).Open()))
                    {
                        objWriter.Write(pair.Value);
                    }
                }
            }
            return sFile;
        }

        private Dictionary<string, string> Files(string sRepFile)
        {
            return new Dictionary<string, string>
            {
                { "Manifest.xml", "<Manifest><Root>Product.3dxml</Root></Manifest>" },
                { "Product.3dxml", Product("1") },
                { "Part.3DRep", sRepFile },
            };
        }

        private Import3DXML Import(Dictionary<string, string> dicFiles, bool bIncludeLines = true, bool bUseTextures = true, BackgroundWorker objWorker = null)
        {
            Import3DXML objImport = new Import3DXML(Archive(dicFiles), msDir, objWorker);
            objImport.Import(bIncludeLines, bUseTextures, true, true);
            return objImport;
        }

        /// <summary>The .welvevik text with its escapes undone.</summary>
        private string WebModel(Import3DXML objImport)
        {
            objImport.WriteWebGLFile();
            return File.ReadAllText(Path.Combine(msDir, "model.welvevik")).Replace("\\\r\n", "").Replace("\\\n", "").Replace("\\\"", "\"");
        }

        #region Jobs

        [Fact]
        public void ImportExtractsTheArchiveAndReportsProgress()
        {
            BackgroundWorker objWorker = new BackgroundWorker();
            objWorker.WorkerReportsProgress = true;
            ManualResetEvent objReported = new ManualResetEvent(false);
            objWorker.ProgressChanged += (sender, e) => objReported.Set();
            Import(Files(RepFile(Rep(ColouredFace, Square))), objWorker: objWorker);
            Assert.True(File.Exists(Path.Combine(msDir, "model", "Part.3DRep")));
            Assert.True(objReported.WaitOne(5000));
        }

        [Fact]
        public void WriteWebGLFileWritesHeaderTemplateAndComponents()
        {
            string sModel = WebModel(Import(Files(RepFile(Rep(ColouredFace, Square)))));
            Assert.StartsWith("\"{\"cR\"", sModel);
            Assert.Contains("\"mNm\":\"Asm\",\"llP\":[0,0,0],\"urP\":[30,20,0],\"ents\":[", sModel);
            Assert.Contains("{\"clNm\":\"tPl\",\"tpNm\":\"Part_2\",", sModel);
            Assert.Contains("\"col\":[0.2,0.6,0.9,1],\"shNm\":\"Color3D\",\"comp\":\"none\",\"nrTr\":2,\"tR\":[0,1,2,0,2,3],\"vA\":[0,0,0,20,0,0,20,10,0,0,10,0],", sModel);
            Assert.Contains("{\"clNm\":\"cMp\",\"tpNm\":\"Part_2\",\"mNm\":\"P1_3\",", sModel);
            Assert.Contains("{\"clNm\":\"cMp\",\"tpNm\":\"Part_2\",\"mNm\":\"P2_4\",", sModel);
            Assert.EndsWith("]}\"", sModel);
        }

        [Fact]
        public void ConvertTreeLinksRootInstancesReferencesAndFaces()
        {
            Tree objTree = Import(Files(RepFile(Rep(ColouredFace, Square)))).ConvertTree();
            Assert.Equal("Asm", objTree.Root.Ref.Name);
            Assert.Equal(new[] { "P1", "P2" }, objTree.Root.Ref.ListInst.ConvertAll(i => i.Name));
            Reference objPart = objTree.Root.Ref.ListInst[1].Ref;
            Assert.Same(objPart, objTree.Root.Ref.ListInst[0].Ref);
            Face objFace = Assert.Single(objPart.Faces);
            Assert.Equal(2, objFace.Vertices.Count);
            DLTriang objSecond = objFace.Vertices[1];
            Assert.Equal(new[] { 0.0, 20.0, 0.0 }, new[] { objSecond.P1.X, objSecond.P2.X, objSecond.P3.X });
            Assert.Equal(new[] { 0.0, 10.0, 10.0 }, new[] { objSecond.P1.Y, objSecond.P2.Y, objSecond.P3.Y });
        }

        [Fact]
        public void DeleteTemp3DXMLDirRemovesTheExtractedFolder()
        {
            Import3DXML objImport = Import(Files(RepFile(Rep(ColouredFace, Square))));
            objImport.DeleteTemp3DXMLDir();
            Assert.False(Directory.Exists(Path.Combine(msDir, "model")));
            Assert.True(File.Exists(Path.Combine(msDir, "model.3dxml")));
        }

        #endregion Jobs

        #region Rules

        [Fact]
        public void StripsFansAndTrianglesAreTriangulated()
        {
            string sFaces = "<Face strips=\"0 1 2 3\"/><Face fans=\"0 1 2 3,4 5 6\"/><Face triangles=\"2 3 4 \"/>";
            string sModel = WebModel(Import(Files(RepFile(Rep(sFaces, "0 0 0,1 0 0,1 1 0,0 1 0,2 0 0,2 1 0,3 1 0")))));
            Assert.Contains("\"nrTr\":6,\"tR\":[0,1,2,1,2,3,0,1,2,0,2,3,4,5,6,2,3,4],", sModel);
        }

        [Fact]
        public void TwoRepsOfOnePartAreMergedWithShiftedIndices()
        {
            Import3DXML objImport = Import(Files(RepFile(Rep(ColouredFace, Square), Rep("<Face triangles=\"0 1 2\"/>", "0 0 5,1 0 5,1 1 5"))));
            Assert.Contains("\"nrTr\":3,\"tR\":[0,1,2,0,2,3,4,5,6],\"vA\":[0,0,0,20,0,0,20,10,0,0,10,0,0,0,5,1,0,5,1,1,5],", WebModel(objImport));
            Assert.Equal(5.0, objImport.ConvertTree().Root.Ref.ListInst[0].Ref.Faces[0].Vertices[2].P1.Z);
            // A last Rep with edges only adds nothing to the merged lists.
            string sModel = WebModel(Import(Files(RepFile(Rep(ColouredFace, Square), Rep("<Face triangles=\"0 1 2\"/>", "0 0 5,1 0 5,1 1 5"), Rep("", "0 0 9")))));
            Assert.Contains("\"nrTr\":3,\"tR\":[0,1,2,0,2,3,4,5,6],\"vA\":[0,0,0,20,0,0,20,10,0,0,10,0,0,0,5,1,0,5,1,1,5],", sModel);
        }

        [Fact]
        public void APartWithoutPolygonalRepsKeepsAnEmptyTemplate()
        {
            Assert.Contains("{\"clNm\":\"tPl\",\"tpNm\":\"Part_2\",\"mNm\":\"Part_2\",\"ents\":[]},", WebModel(Import(Files(RepFile()))));
        }

        [Fact]
        public void LinesAreWrittenOnlyWhenIncluded()
        {
            Dictionary<string, string> dicFiles = Files(RepFile(Rep(ColouredFace, Square)));
            Assert.Contains("{\"clNm\":\"lN\",\"aNr\":1,\"eNm\":\"l0\",\"col\":[1.0,1.0,1.0,1.0],\"lS\":0,\"vA\":[0,0,0,1,0,0]}", WebModel(Import(dicFiles, bIncludeLines: true)));
            Assert.DoesNotContain("\"lN\"", WebModel(Import(dicFiles, bIncludeLines: false)));
        }

        /// <summary>Files of a material "Steel" whose rendering has a diffuse colour and, if asked, a texture image.</summary>
        private Dictionary<string, string> MaterialFiles(string sFaces, bool bTexture)
        {
            string sMaterialApplication = "<SurfaceAttributes><MaterialApplication><MaterialId id=\"urn:3DXML:CATMaterialRef.3dxml#7\"/></MaterialApplication></SurfaceAttributes>";
            Dictionary<string, string> dicFiles = Files(RepFile(Rep(sFaces, Square, sMaterialApplication, "0 0,1 0,1 1,0 1")));
            dicFiles.Add("CATMaterialRef.3dxml", "<Model_3dxml><CATMaterialRef><CATMatReference id=\"7\" name=\"Steel\">Steel</CATMatReference>" +
                "<MaterialDomain id=\"8\" name=\"Steel_Rendering\" associatedFile=\"urn:3DXML:Steel_Rendering.3DRep\">" +
                (bTexture ? "<PLMRelation><Ids><id>urn:3DXML:CATRepImage.3dxml#9</id></Ids></PLMRelation>" : "") + "</MaterialDomain></CATMaterialRef></Model_3dxml>");
            dicFiles.Add("Steel_Rendering.3DRep", "<Osm><Feature Alias=\"RenderingFeature\"><Attr Name=\"DiffuseColor\" Value=\"[0.8,0.1,0.1]\"/><Attr Name=\"Transparency\" Value=\"0\"/></Feature></Osm>");
            dicFiles.Add("CATRepImage.3dxml", "<Model_3dxml><CATRepImage><CATRepresentationImage id=\"9\"><V_PrimaryFileName>steel.png</V_PrimaryFileName></CATRepresentationImage></CATRepImage></Model_3dxml>");
            dicFiles.Add("steel.png", "image bytes");
            return dicFiles;
        }

        [Fact]
        public void ATextureIsCopiedAndTheTextureShaderChosen()
        {
            string sModel = WebModel(Import(MaterialFiles(ColouredFace, true)));
            Assert.Contains("\"shNm\":\"Texture3D\",\"tEx\":\"steel.png\",", sModel);
            Assert.Contains("\"tA\":[0,0,1,0,1,1,0,1]}", sModel);
            Assert.Equal("image bytes", File.ReadAllText(Path.Combine(msDir, "CaltanorBitmaps", "steel.png")));
        }

        [Fact]
        public void WithoutTextureTheMaterialDiffuseColourIsTaken()
        {
            string sModel = WebModel(Import(MaterialFiles("<Face triangles=\"0 1 2\"/><Face triangles=\"0 2 3\"/>", false)));
            Assert.Contains("\"col\":[0.8,0.1,0.1],\"shNm\":\"Color3D\",\"comp\":\"none\",\"nrTr\":2,\"tR\":[0,1,2,0,2,3],", sModel);
            // The material's colour also wins over a face's own colour.
            Assert.Contains("\"col\":[0.8,0.1,0.1],\"shNm\":\"Color3D\",", WebModel(Import(MaterialFiles(ColouredFace, false))));
            Assert.False(Directory.Exists(Path.Combine(msDir, "CaltanorBitmaps")));
        }

        [Fact]
        public void ARotatedInstanceGetsEulerAnglesAndATransformedBox()
        {
            Import3DXML objImport = Import(Files(RepFile(Rep(ColouredFace, Square))));
            Assert.Contains("\"mNm\":\"P2_4\",\"llP\":[20,0,0],\"urP\":[30,20,0],\"elA\":[0,0,90],\"org\":[30,0,0],", WebModel(objImport));
            Instance objRotated = objImport.ConvertTree().Root.Ref.ListInst[1];
            Assert.Equal(new[] { 0.0, 1.0, 0.0, -1.0, 0.0, 0.0, 0.0, 0.0, 1.0, 30.0, 0.0, 0.0 }, objRotated.MatAbsPos);
        }

        [Fact]
        public void ARootOutsideTheArchiveIsRejected()
        {
            Dictionary<string, string> dicFiles = Files(RepFile(Rep(ColouredFace, Square)));
            dicFiles["Manifest.xml"] = "<Manifest><Root>../outside.3dxml</Root></Manifest>";
            File.WriteAllText(Path.Combine(msDir, "outside.3dxml"), Product("1"));
            Assert.Throws<InvalidDataException>(() => Import(dicFiles));
        }

        #endregion Rules
    }
}
