using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using RhinoDataExportPDS;
using Xunit;

namespace Tests
{
    // The plug-in keeps shared state, so these tests stay in one class and run one at a time.
    public class ExportTests
    {
        /// <summary>
        /// Layers Root > A > B > C, Root rendering with the material Blue. A point on C by layer,
        /// a point on Root by its parent's material, and on Root a block instance at (100, 0, 0),
        /// magenta with the material Red (75% opaque), holding a point that takes its parent's
        /// colour and material and, at (0, 10, 0), an orange instance of a block holding a point
        /// that takes its parent's colour.
        /// </summary>
        static File3dm CreateModel()
        {
            File3dm pModel = new File3dm();
            int nRed = pModel.AllMaterials.AddMaterial(new Material { DiffuseColor = Color.FromArgb(200, 10, 10), Transparency = 0.25 });
            int nBlue = pModel.AllMaterials.AddMaterial(new Material { DiffuseColor = Color.FromArgb(10, 10, 200) });
            int nLayer = pModel.AllLayers.AddLayer("Root", Color.Green);
            pModel.AllLayers.FindIndex(nLayer).RenderMaterialIndex = nBlue;
            foreach (string strName in new string[] { "A", "B", "C" })
                nLayer = pModel.AllLayers.AddLayer(strName, Color.Purple, pModel.AllLayers.FindIndex(nLayer).Id);

            pModel.Objects.AddPoint(new Point3d(1, 2, 3), new ObjectAttributes { LayerIndex = 3 });
            pModel.Objects.AddPoint(new Point3d(4, 5, 6), new ObjectAttributes { LayerIndex = 0, ColorSource = ObjectColorSource.ColorFromMaterial, MaterialSource = ObjectMaterialSource.MaterialFromParent });

            var fromParent = new ObjectAttributes { LayerIndex = 1, ColorSource = ObjectColorSource.ColorFromParent, MaterialSource = ObjectMaterialSource.MaterialFromParent };
            int nInner = pModel.AllInstanceDefinitions.Add("Inner", "", Point3d.Origin, new Rhino.Geometry.Point(Point3d.Origin), fromParent);
            var nested = new InstanceReferenceGeometry(pModel.AllInstanceDefinitions.ElementAt(nInner).Id, Transform.Translation(0, 10, 0));
            var orange = new ObjectAttributes { LayerIndex = 2, ColorSource = ObjectColorSource.ColorFromObject, ObjectColor = Color.Orange };
            int nOuter = pModel.AllInstanceDefinitions.Add("Outer", "", Point3d.Origin, new GeometryBase[] { new Rhino.Geometry.Point(Point3d.Origin), nested }, new ObjectAttributes[] { fromParent, orange });
            pModel.Objects.AddInstanceObject(nOuter, Transform.Translation(100, 0, 0), new ObjectAttributes { LayerIndex = 0, ColorSource = ObjectColorSource.ColorFromObject, ObjectColor = Color.Magenta, MaterialSource = ObjectMaterialSource.MaterialFromObject, MaterialIndex = nRed });
            return pModel;
        }

        /// <summary>
        /// Saves the model when a path is given, runs the command on it in that display mode and
        /// returns the PDS project's folder.
        /// </summary>
        static string Export(string strModelPath, string strDisplayMode, out Result result)
        {
            string strProject = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            System.Environment.SetEnvironmentVariable("PDS_PROJECT", strProject);
            File3dm pModel = CreateModel();
            RhinoDoc pDoc = new RhinoDoc(pModel);
            if (null != strModelPath)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(strModelPath));
                pModel.Write(strModelPath, 0);
                pDoc = RhinoDoc.Open(strModelPath);
            }
            pDoc.Views.ActiveView.ActiveViewport.DisplayMode = new DisplayModeDescription(strDisplayMode);
            result = new RhinoDataExportPDSCommand().Run(pDoc);
            return strProject;
        }

        static string[][] Read(string strProject, string strFile)
        {
            return File.ReadAllLines(Path.Combine(strProject, strFile)).Select(strLine => strLine.Split('\t')).ToArray();
        }

        static string TempModel()
        {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "model.3dm");
        }

        [Fact]
        public void ExportsTheDocumentAndItsBackup()
        {
            string strModel = TempModel();
            Result result;
            string strProject = Export(strModel, "Shaded", out result);

            Assert.Equal(Result.Success, result);
            RhinoObject[] objects = RhinoDoc.Open(strModel).Objects.FindByObjectType(ObjectType.AnyObject);
            string[][] models = Read(strProject, "models.txt");
            Assert.Equal(objects.Select(pObject => pObject.Id.ToString()), models.Select(model => model[0]));
            Assert.Equal(new string[] { models[0][0], models[1][0], models[2][0], models[2][0] }, Read(strProject, "includes.txt").Select(inc => inc[0]));
            Assert.Equal(new string[] { "models\t3", "includes\t4" }, File.ReadAllLines(Path.Combine(strProject, "project.txt")));
            Assert.Equal(File.ReadAllBytes(strModel), File.ReadAllBytes(Path.Combine(strProject, "model.3dm")));
        }

        [Fact]
        public void ClassesComeFromTheLayerTreeAndTransformsCombine()
        {
            Result result;
            string strProject = Export(TempModel(), "Shaded", out result);

            Assert.Equal(new string[] { "Root\tA", "Root\tRoot", "Root\tRoot" }, Read(strProject, "models.txt").Select(model => model[1] + "\t" + model[2]));
            Assert.Equal(new string[] { "Root\tA\t1", "Root\tRoot\t2" }, File.ReadAllLines(Path.Combine(strProject, "classes.txt")));
            // Row by row: the translation stands in the 4th, 8th and 12th numbers.
            Assert.Equal(new string[] { "0 0 0", "0 0 0", "100 0 0", "100 10 0" }, Read(strProject, "includes.txt").Select(inc => inc[6] + " " + inc[10] + " " + inc[14]));

            // One manager exporting a second document takes the classes from that document.
            File3dm pOther = new File3dm();
            pOther.AllLayers.AddLayer("Other", Color.Red);
            pOther.Objects.AddPoint(new Point3d(0, 0, 0), new ObjectAttributes { LayerIndex = 0 });
            string strBackupFile = "";
            CRhinoDataExportPDSMgr pExportMgr = new CRhinoDataExportPDSMgr();
            foreach (RhinoDoc pDoc in new RhinoDoc[] { new RhinoDoc(CreateModel()), new RhinoDoc(pOther) })
            {
                pExportMgr.InitData(pDoc);
                pExportMgr.ExportToPds(ref strBackupFile);
            }
            pExportMgr.FreeMyself();
            Assert.Equal("Other\tOther", Read(strProject, "models.txt").Select(model => model[1] + "\t" + model[2]).Last());
        }

        [Fact]
        public void ColoursFollowTheDisplayMode()
        {
            Result result;
            string[] shaded = Read(Export(TempModel(), "Shaded", out result), "includes.txt").Select(inc => inc[2]).ToArray();
            string[] rendered = Read(Export(TempModel(), "Rendered", out result), "includes.txt").Select(inc => inc[2]).ToArray();

            // By layer, by the layer's material, from the block instance, from the nested instance.
            Assert.Equal(new string[] { "FF800080", "FF0A0AC8", "FFFF00FF", "FFFFA500" }, shaded);
            // No material, the layer's material, the instance's material with alpha from its
            // transparency, and none from the nested instance's layer.
            Assert.Equal(new string[] { "FFFFFFFF", "FF0A0AC8", "BFC80A0A", "FFFFFFFF" }, rendered);
        }

        [Fact]
        public void UnsavedDocumentHasNoBackupAndFails()
        {
            Result result;
            string strProject = Export(null, "Shaded", out result);

            Assert.Equal(Result.Failure, result);
            Assert.Equal(new string[] { "models.txt", "includes.txt", "classes.txt", "project.txt" }.OrderBy(s => s), Directory.GetFiles(strProject).Select(Path.GetFileName).OrderBy(s => s));
        }
    }
}
