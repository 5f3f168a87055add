using System;
using System.ComponentModel;
using ElraNo;
using TreeModel;

namespace ElraNoExample
{
    /// <summary>
    /// Example: imports a .3dxml archive, writes its .welvevik web model into the export folder,
    /// prints the converted tree from the root down and removes the extracted folder.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: ElraNoExample <file.3dxml> <export folder>");
                return 2;
            }
            BackgroundWorker objWorker = new BackgroundWorker();
            objWorker.WorkerReportsProgress = true;
            objWorker.ProgressChanged += (sender, e) => Console.WriteLine("progress: " + e.ProgressPercentage + " representation(s) read");
            Import3DXML objImport = new Import3DXML(args[0], args[1], objWorker);
            objImport.Import(true, true, true, true);
            objImport.WriteWebGLFile();
            Tree objTree = objImport.ConvertTree();
            PrintInstance(objTree.Root, "");
            objImport.DeleteTemp3DXMLDir();
            return 0;
        }

        private static void PrintInstance(Instance objInst, string sIndent)
        {
            double[] arrAbs = objInst.MatAbsPos;
            Console.WriteLine(sIndent + "instance " + objInst.Name + " at (" + arrAbs[9] + ", " + arrAbs[10] + ", " + arrAbs[11] + "), box " + objInst.LowerLeftPoint + " .. " + objInst.UpperRightPoint);
            Console.WriteLine(sIndent + "  reference " + objInst.Ref.Name + ": " + objInst.Ref.Faces.Count + " face(s)");
            foreach (Face objFace in objInst.Ref.Faces)
            {
                Console.WriteLine(sIndent + "    face colour " + objFace.Color + ", " + objFace.Vertices.Count + " triangle(s)");
            }
            foreach (Instance objChild in objInst.Ref.ListInst)
            {
                PrintInstance(objChild, sIndent + "    ");
            }
        }
    }
}
