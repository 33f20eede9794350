// Stand-in for RhinoCommon, the API of the Rhino program, which can't be had here. It holds only
// what the export plug-in and the stand-in Rhino.exe call, over a document read with Rhino3dm.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.FileIO;
using Rhino.Geometry;

namespace Rhino
{
    public class RhinoDoc
    {
        internal readonly File3dm m_pFile3dm;

        /// <summary>
        /// A new document on the model; it was never saved, so its path is empty.
        /// </summary>
        public RhinoDoc(File3dm pFile3dm)
        {
            m_pFile3dm = pFile3dm;
            Path = "";
            Views = new ViewTable();
            Objects = new ObjectTable(this);
            Layers = new LayerTable(pFile3dm.AllLayers);
            Materials = new MaterialTable(pFile3dm.AllMaterials);
        }

        /// <summary>
        /// Opens a .3dm file. The path is kept as Rhino on Windows reports it, with backslashes.
        /// </summary>
        public static RhinoDoc Open(string strPath)
        {
            RhinoDoc pDoc = new RhinoDoc(File3dm.Read(strPath));
            pDoc.Path = System.IO.Path.GetFullPath(strPath).Replace('/', '\\');
            return pDoc;
        }

        public string Path { get; private set; }
        public ViewTable Views { get; private set; }
        public ObjectTable Objects { get; private set; }
        public LayerTable Layers { get; private set; }
        public MaterialTable Materials { get; private set; }
    }

    public static class RhinoApp
    {
        public static void WriteLine(string strMessage)
        {
            Console.WriteLine(strMessage);
        }
    }
}

namespace Rhino.DocObjects
{
    public class RhinoObject
    {
        protected readonly RhinoDoc m_pDoc;
        protected readonly File3dmObject m_pObject;

        internal RhinoObject(RhinoDoc pDoc, File3dmObject pObject)
        {
            m_pDoc = pDoc;
            m_pObject = pObject;
        }

        internal static RhinoObject Create(RhinoDoc pDoc, File3dmObject pObject)
        {
            if (pObject.Geometry is InstanceReferenceGeometry)
                return new InstanceObject(pDoc, pObject);
            return new RhinoObject(pDoc, pObject);
        }

        public Guid Id
        {
            get { return m_pObject.Id; }
        }

        public ObjectType ObjectType
        {
            get { return m_pObject.Geometry.ObjectType; }
        }

        public ObjectAttributes Attributes
        {
            get { return m_pObject.Attributes; }
        }

        /// <summary>
        /// The material that the material source names: the object's own, else its layer's render
        /// material; null for none.
        /// </summary>
        public Material GetMaterial(bool bFrontMaterial)
        {
            int nIndex = Attributes.MaterialIndex;
            if (ObjectMaterialSource.MaterialFromObject != Attributes.MaterialSource)
                nIndex = m_pDoc.Layers[Attributes.LayerIndex].RenderMaterialIndex;
            return m_pDoc.Materials.FirstOrDefault(pMaterial => pMaterial.MaterialIndex == nIndex);
        }
    }

    public class InstanceObject : RhinoObject
    {
        internal InstanceObject(RhinoDoc pDoc, File3dmObject pObject) : base(pDoc, pObject) { }

        public Transform InstanceXform
        {
            get { return ((InstanceReferenceGeometry)m_pObject.Geometry).Xform; }
        }

        public InstanceDefinition InstanceDefinition
        {
            get
            {
                Guid idDefinition = ((InstanceReferenceGeometry)m_pObject.Geometry).ParentIdefId;
                return new InstanceDefinition(m_pDoc, m_pDoc.m_pFile3dm.AllInstanceDefinitions.FindId(idDefinition));
            }
        }
    }

    public class InstanceDefinition
    {
        readonly RhinoDoc m_pDoc;
        readonly InstanceDefinitionGeometry m_pDefinition;

        internal InstanceDefinition(RhinoDoc pDoc, InstanceDefinitionGeometry pDefinition)
        {
            m_pDoc = pDoc;
            m_pDefinition = pDefinition;
        }

        /// <summary>
        /// The pieces of the definition; a nested block is an InstanceObject.
        /// </summary>
        public RhinoObject[] GetObjects()
        {
            return m_pDefinition.GetObjectIds().Select(id => RhinoObject.Create(m_pDoc, m_pDoc.m_pFile3dm.Objects.FindId(id))).ToArray();
        }
    }
}

namespace Rhino.DocObjects.Tables
{
    public class LayerTable : IEnumerable<Layer>
    {
        readonly File3dmLayerTable m_pLayers;

        internal LayerTable(File3dmLayerTable pLayers)
        {
            m_pLayers = pLayers;
        }

        public Layer this[int nIndex]
        {
            get { return m_pLayers.FindIndex(nIndex); }
        }

        /// <summary>
        /// The index of the layer with that id, or -1.
        /// </summary>
        public int Find(Guid id, bool bIgnoreDeletedLayers)
        {
            Layer pLayer = m_pLayers.FindId(id);
            return null == pLayer ? -1 : pLayer.Index;
        }

        public IEnumerator<Layer> GetEnumerator()
        {
            return m_pLayers.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class MaterialTable : IEnumerable<Material>
    {
        readonly File3dmMaterialTable m_pMaterials;

        internal MaterialTable(File3dmMaterialTable pMaterials)
        {
            m_pMaterials = pMaterials;
        }

        public IEnumerator<Material> GetEnumerator()
        {
            return m_pMaterials.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class ObjectTable
    {
        readonly RhinoDoc m_pDoc;

        internal ObjectTable(RhinoDoc pDoc)
        {
            m_pDoc = pDoc;
        }

        /// <summary>
        /// The document's top-level objects of that type; the pieces of block definitions are not.
        /// </summary>
        public RhinoObject[] FindByObjectType(ObjectType filter)
        {
            return m_pDoc.m_pFile3dm.Objects
                .Where(pObject => !pObject.Attributes.IsInstanceDefinitionObject && 0 != (pObject.Geometry.ObjectType & filter))
                .Select(pObject => RhinoObject.Create(m_pDoc, pObject)).ToArray();
        }
    }

    public class ViewTable
    {
        public RhinoView ActiveView { get; } = new RhinoView();
    }
}

namespace Rhino.Display
{
    public class RhinoView
    {
        public RhinoViewport ActiveViewport { get; } = new RhinoViewport();
    }

    public class RhinoViewport
    {
        public DisplayModeDescription DisplayMode { get; set; } = new DisplayModeDescription("Shaded");
    }

    public class DisplayModeDescription
    {
        public DisplayModeDescription(string strEnglishName)
        {
            EnglishName = strEnglishName;
        }

        public string EnglishName { get; private set; }
    }
}

namespace Rhino.Commands
{
    public enum Result
    {
        Success,
        Failure
    }

    public enum RunMode
    {
        Interactive
    }

    public abstract class Command
    {
        public abstract string EnglishName { get; }

        protected abstract Result RunCommand(RhinoDoc doc, RunMode mode);

        /// <summary>
        /// The call by which the host runs the command on a document.
        /// </summary>
        public Result Run(RhinoDoc pDoc)
        {
            return RunCommand(pDoc, RunMode.Interactive);
        }
    }
}

namespace Rhino.PlugIns
{
    public abstract class PlugIn
    {
    }
}
