/*
 * Turns every object that the Rhino document lists into one export model. Each model gets a list
 * of includes, and each include holds a source object id, a 4x4 transform and an ARGB colour. The
 * list goes to Module1.AddModel together with the major and minor class of the object's layer. A
 * plain object yields a single include under the identity transform, while a block instance is
 * flattened by recursing through its definition and multiplying transforms at each level. Colours
 * come from materials when the active viewport's display mode is "Rendered", and from the shaded
 * colour source otherwise. m_pCurObject holds the object being mapped, and the parent and material
 * lookups search down from it, so they give meaningful results only inside RunAppDataMapping's
 * loop.
 */
using System;
using Rhino.DocObjects;
using Rhino;
using Rhino.Render;
using Rhino.Geometry;
using Rhino.Display;
using System.Drawing;

namespace RhinoDataExportPDS
{
    public partial class CMappingRhinoObject : IDisposable
    {
        /// <summary>
        /// Object currently being mapped, set before each mapping call; it is the root for every
        /// GetParentObject search, and comparing an id with it tells whether an object is at the
        /// top level.
        /// </summary>
        RhinoObject m_pCurObject = null;
        RhinoObject m_pDefObject = null;

        int m_nCurObjectIndex = 0;
        /// <summary>
        /// Chosen once per run: true makes GetRhinoObjectColor use material colours, false the
        /// shaded colour.
        /// </summary>
        bool m_bExportMaterial = false;

        public CMappingRhinoObject()
        {

        }

        private void ReleaseUnmanaged()
        {

        }
        private  void ReleaseManaged()
        {

        }

        /// <summary>
        /// Returns false only for a null document; otherwise it returns true once every listed
        /// object has been visited, whatever each mapping did.
        /// </summary>
        public bool RunAppDataMapping(RhinoDoc pRhinoDoc)
        {
            
          if (null == pRhinoDoc) return false;
           
             m_nCurObjectIndex = 0;
            string strmode = pRhinoDoc.Views.ActiveView.ActiveViewport.DisplayMode.EnglishName;


            // Exact match on the English mode name, so any other mode, such as a shaded or
            // wireframe one, exports shaded colours.
            m_bExportMaterial = strmode == "Rendered";

            RhinoObject[] objects = pRhinoDoc.Objects.FindByObjectType(ObjectType.AnyObject);

            RhinoObject pRhinoObj = null;
            for (int i = 0; i < objects.Length; ++i)
            {
                pRhinoObj = objects[i];
                if (null == pRhinoObj) continue;

                m_pDefObject = null;
                // Must be set before mapping, because the colour and material lookups read
                // m_pCurObject while the includes are built.
                m_pCurObject = pRhinoObj;

                if (pRhinoObj.ObjectType == ObjectType.InstanceReference)
                    MappingInstanceObject(pRhinoObj);
                else
                    MappingRhinoObject(pRhinoObj);
            }
                
            return true;
        }

        /// <summary>
        /// Adds one model for a plain object: the object itself under the identity transform.
        /// </summary>
        private unsafe void MappingRhinoObject(RhinoObject pRhinoObj)
        {
            std.GeoIncludeVector geoIncVec = new std.GeoIncludeVector();
            Transform trans = Transform.Identity;
            // trans stays the identity here, so the single include places the object where it
            // already is.
            CvtDefinitionObject(pRhinoObj, ref trans, &geoIncVec);

            SObjectClassData classData = CRhinoDataManager.GetInstancePtr().GetObjectClassByLayer(pRhinoObj.Attributes.LayerIndex);
            Module1.AddModel(Module1.jbo(), pRhinoObj.Id, classData.MajorClass, classData.MinorClass, &geoIncVec);
        }

        /// <summary>
        /// Adds one model for a block instance: every piece of its definition, nested blocks
        /// included, under its combined transform.
        /// </summary>
        private unsafe void MappingInstanceObject(RhinoObject pRhinoObj)
        {
            std.GeoIncludeVector geoIncVec = new std.GeoIncludeVector();
            Transform trans = Transform.Identity;
            // Starting from the identity makes the instance's own InstanceXform the first factor
            // of every member's transform.
            CvtChildInstanceObject(pRhinoObj as InstanceObject, ref trans, &geoIncVec);

            // The class comes from the instance's own layer, not from the layers of its definition
            // members.
            SObjectClassData classData = CRhinoDataManager.GetInstancePtr().GetObjectClassByLayer(pRhinoObj.Attributes.LayerIndex);
            Module1.AddModel(Module1.jbo(), pRhinoObj.Id, classData.MajorClass, classData.MinorClass, &geoIncVec);
        }

        /// <summary>
        /// Appends one include for each non-instance member of the definition and recurses into
        /// nested instances; returns false only for a null instance, and the results of nested
        /// calls are not used.
        /// </summary>
        private unsafe bool CvtChildInstanceObject(InstanceObject pInstanceObj, ref Transform trans, std.GeoIncludeVector* refGeoIncVec)
        {
            if (null == pInstanceObj) return false;

            Transform curTrans = pInstanceObj.InstanceXform;
            // Multiply(trans, curTrans) is trans times curTrans, so the outer transform acts after
            // the inner one. Example: an outer instance moved by (10,0,0) that holds a nested
            // instance scaled by 2 gives T·S, and a member point at (1,0,0) goes to (2,0,0) and
            // then to (12,0,0).
            Transform transNew = Transform.Multiply(trans, curTrans);

            RhinoObject[] objects = pInstanceObj.InstanceDefinition.GetObjects();
            for (int i = 0; i < objects.Length; ++i )
            {
                RhinoObject pRhinoObj = objects[i];
                if (pRhinoObj.ObjectType == ObjectType.InstanceReference)
                {
                    // A member that reports InstanceReference but is not an InstanceObject is
                    // skipped.
                    InstanceObject pRefInstanceObj = pRhinoObj as InstanceObject;
                    if (null != pRefInstanceObj)
                        CvtChildInstanceObject(pRefInstanceObj, ref transNew, refGeoIncVec);
                }
                else
                    CvtDefinitionObject(pRhinoObj, ref transNew, refGeoIncVec);
            }
            return true;
        }
        /// <summary>
        /// In material mode the colour comes from the data manager for the index that
        /// GetObjectMaterial resolves, including a -1 result; otherwise it follows the object's
        /// colour source.
        /// </summary>
        private Color GetRhinoObjectColor(RhinoObject pRhinoObj)
        {
            Color cl = Color.White;
            
        if (m_bExportMaterial)
              {
                int nMaterialIndex = GetObjectMaterial(pRhinoObj);
                cl = CRhinoDataManager.GetInstancePtr().GetRhinoMaterialColor(nMaterialIndex);
               }
            else
                cl = GetShadedColor(pRhinoObj);

            return cl;
        }

        /// <summary>
        /// Appends one include: the object's id, the transform and the object's colour.
        /// </summary>
        private unsafe void CvtDefinitionObject(RhinoObject pRhinoObj, ref Transform trans, std.GeoIncludeVector* refGeoIncVec)
        {
            std.GeoInclude geoInc = new std.GeoInclude();
            geoInc.m_idSource = pRhinoObj.Id;
            // Copies the matrix row by row: element i is row i/4, column i%4, so index 3 is the X
            // translation and index 15 is the bottom-right entry.
            for (int i = 0; i < 16; ++i)
                geoInc.m_dMatrix[i] = trans[i / 4, i % 4];
            geoInc.m_nArgb = GetRhinoObjectColor(pRhinoObj).ToArgb();
            // Appends to the caller's vector, so one model collects the includes of all definition
            // members.
            refGeoIncVec->push_back(geoInc);
        }

        /// <summary>
        /// The colour that Rhino shades the object with, by its colour source. Colour from parent
        /// takes the block instance that holds the object, or the layer at the top level.
        /// </summary>
        private Color GetShadedColor(RhinoObject pRhinoObj)
        {
            switch (pRhinoObj.Attributes.ColorSource)
            {
                case ObjectColorSource.ColorFromObject:
                    return pRhinoObj.Attributes.ObjectColor;
                case ObjectColorSource.ColorFromMaterial:
                    return GetRenderColor(pRhinoObj);
                // Looks inside m_pCurObject for the instance that directly holds this object and
                // takes that instance's shaded colour. When none is found, as for an object at the
                // top level, control falls through to the layer colour.
                case ObjectColorSource.ColorFromParent:
                    var parentId = pRhinoObj.Id;
                    RhinoObject pParentObj = GetParentObject(m_pCurObject, ref parentId);
                    if (null != pParentObj)
                        return GetShadedColor(pParentObj);
                    break;
            }
            // Reached for ColorFromLayer, for any source not listed, and when the parent search
            // finds nothing.
            return CRhinoDataManager.GetInstancePtr().GetRhinoLayerColor(pRhinoObj.Attributes.LayerIndex);
        }

        /// <summary>
        /// Returns the diffuse colour of the object's own material, or, for material from parent,
        /// of the material inherited through the holding instances; white when nothing is found.
        /// </summary>
        private Color GetRenderColor(RhinoObject pRhinoObj)
        {
            Color cl = Color.White;

            ObjectMaterialSource source = pRhinoObj.Attributes.MaterialSource;
            if (ObjectMaterialSource.MaterialFromParent != source)
            {
                Material pMaterial = pRhinoObj.GetMaterial(false);
                if (null != pMaterial)
                    cl = pMaterial.DiffuseColor;
            }
            else
            {
                // At the top level the parent is the layer, so the layer's render material wins
                // when it is set; -1 means the layer has none and the search goes on.
                if (pRhinoObj.Id == m_pCurObject.Id)
                {
                    int layerIndex = pRhinoObj.Attributes.LayerIndex;
                    foreach (Layer pLayerNode in CRhinoDataManager.GetInstancePtr().GetCurrentRhinoDoc().Layers)
                    {
                        if (layerIndex != pLayerNode.LayerIndex)
                            continue;
                        int nMaterialIndex = pLayerNode.RenderMaterialIndex;
                        if (-1 != nMaterialIndex)
                            return CRhinoDataManager.GetInstancePtr().GetRhinoMaterialColor(nMaterialIndex);
                    }
                }
                var parentId = pRhinoObj.Id;
                // Each recursion moves one level up to the holding instance; for m_pCurObject
                // itself the search returns null, which ends the recursion.
                RhinoObject pParentObj = GetParentObject(m_pCurObject, ref parentId);
                if (null != pParentObj)
                {
                    // When the holder is the top object and it also takes its material from its
                    // parent, that object's layer material applies instead of a further recursion.
                    if (pParentObj.Id == m_pCurObject.Id && ObjectMaterialSource.MaterialFromParent == pParentObj.Attributes.MaterialSource)
                    {
                        int layerIndex = pParentObj.Attributes.LayerIndex;
                        foreach (Layer pLayerNode in CRhinoDataManager.GetInstancePtr().GetCurrentRhinoDoc().Layers)
                        {
                            if (layerIndex != pLayerNode.LayerIndex)
                                continue;
                            int nMaterialIndex = pLayerNode.RenderMaterialIndex;
                            if (-1 != nMaterialIndex)
                                return CRhinoDataManager.GetInstancePtr().GetRhinoMaterialColor(nMaterialIndex);
                        }
                    }
                    cl = GetRenderColor(pParentObj);
                }
            }
            return cl;
        }
        /// <summary>
        /// Resolves the same chain as GetRenderColor but yields a material index, or -1 when none
        /// is found.
        /// </summary>
        private int GetObjectMaterial(RhinoObject pRhinoObj)
        {
            ObjectMaterialSource source = pRhinoObj.Attributes.MaterialSource;

            int nIndex = -1;

            if (ObjectMaterialSource.MaterialFromParent != source)
            {
                Material pMaterial = pRhinoObj.GetMaterial(false);
                if (null != pMaterial)
                { nIndex = pMaterial.MaterialIndex; }
            }
            else
            {
                if (pRhinoObj.Id == m_pCurObject.Id)
                {
                    int layerIndex = pRhinoObj.Attributes.LayerIndex;
                    foreach (Layer pLayerNode in CRhinoDataManager.GetInstancePtr().GetCurrentRhinoDoc().Layers)
                    {
                        if (layerIndex != pLayerNode.LayerIndex)
                            continue;
                        // Unlike GetRenderColor, this returns the layer's index even when it is
                        // -1, so a top-level object on a layer without a render material gives -1
                        // without looking further.
                        return pLayerNode.RenderMaterialIndex;
                    }
                }
                var parentId = pRhinoObj.Id;
                RhinoObject pParentObj = GetParentObject(m_pCurObject, ref parentId);
                if (null != pParentObj)
                {
                    if (pParentObj.Id == m_pCurObject.Id && ObjectMaterialSource.MaterialFromParent == pParentObj.Attributes.MaterialSource)
                    {
                        int layerIndex = pParentObj.Attributes.LayerIndex;
                        foreach (Layer pLayerNode in CRhinoDataManager.GetInstancePtr().GetCurrentRhinoDoc().Layers)
                        {
                            if (layerIndex != pLayerNode.LayerIndex)
                                continue;
                            return pLayerNode.RenderMaterialIndex;
                        }
                    }
                    nIndex = GetObjectMaterial(pParentObj);
                }
            }
            return nIndex;
        }

        /// <summary>
        /// Searches pRootObj's definition, descending through nested instances, for the object
        /// whose id is guid, and returns the instance whose definition directly contains it. That
        /// is pRootObj for a direct non-instance member, or the nested instance for a member of its
        /// definition. Returns null when pRootObj is not an instance or the id is not found; the
        /// first match in definition order wins, and guid is never changed.
        /// </summary>
        private RhinoObject GetParentObject(RhinoObject pRootObj, ref System.Guid guid)
        {
            RhinoObject[] children = null;
            if (pRootObj.ObjectType == ObjectType.InstanceReference)
                children = (pRootObj as InstanceObject).InstanceDefinition.GetObjects();

            if (null == children) return null;
            int index = 0;
            for (; ; )
            {
                if (index >= children.Length)
                    break;
                var pRhinoObj = children[index];
               
                if (pRhinoObj.ObjectType == ObjectType.InstanceReference)
                {
                    RhinoObject[] childrens = (pRhinoObj as InstanceObject).InstanceDefinition.GetObjects();
                    for (int k = 0; k < childrens.Length; ++k)
                    {
                        RhinoObject pCurObj = childrens[k];
                        if (guid == pCurObj.Id)
                        {
                            return pRhinoObj;
                        }
                        // Recursing on a non-instance member returns null at once, since it has no
                        // definition to search.
                        RhinoObject pParentObj = GetParentObject(pCurObj, ref guid);
                        if (null != pParentObj)
                        {
                            return pParentObj;
                        }
                    }
                }
                else
                {
                    if (guid == pRhinoObj.Id)
                    {
                        return pRootObj;
                    }
                }
                index++;
            }

            return null;
        }
        /// <summary>
        /// Dispose() passes true, so only ReleaseManaged runs on that path.
        /// </summary>
        protected virtual void Dispose(bool bDisposing)
        {
            if (bDisposing)
            {
                ReleaseManaged();
            }
            else
            {
                ReleaseUnmanaged();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
