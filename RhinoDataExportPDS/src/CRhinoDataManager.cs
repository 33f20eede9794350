/*
 * Caches a Rhino document's layers and materials by index and answers colour, name and
 * classification queries against them. GetInstancePtr creates one shared instance lazily, and
 * ReleaseInstance drops it. InitRhinoData must run before the lookup methods, because it binds the
 * document and builds the layer and material maps they read. GetObjectClassByLayer derives a
 * major/minor class pair from a layer's place in the layer tree and keeps one record per layer
 * that counts how often that layer is requested. The maps are rebuilt and the class cache is reset
 * whenever InitRhinoData is given a document.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino.Collections;

namespace RhinoDataExportPDS
{
    /// <summary>
    /// Holds the major/minor class pair for one layer plus a counter. The two-argument form starts
    /// the count at 1 because it is created for a first request; the empty form starts it at 0.
    /// </summary>
    class SObjectClassData
    {
        public SObjectClassData(string sDaLei, string sXiaoLei)
        {
            MajorClass = sDaLei;
            MinorClass = sXiaoLei;
            m_nCount = 1;
        }

        public SObjectClassData()
        {
            m_nCount = 0;
        }

        public string MajorClass;
        public string MinorClass;
        public uint m_nCount;
    }

    class CRhinoDataManager : IDisposable
    {
        private Rhino.RhinoDoc m_RhinoDoc;
        private Dictionary<int, Layer> m_mapIndexToLayer;
        private Dictionary<int, Material> m_mapIndexToMaterial;
        private Dictionary<int, KeyValuePair<string, string>> m_mapLayerIndexToCategory;
        private Dictionary<int, SObjectClassData> m_dicLayerIndexToClass;

        //全局变量
        static CRhinoDataManager m_pRhinoDataMgr = null;

        #region 公共成员
        /// <summary>
        /// Lazy singleton: the first call creates the instance, and later calls return that same
        /// instance until ReleaseInstance clears it.
        /// </summary>
        public static CRhinoDataManager GetInstancePtr()
        {
            if (null == m_pRhinoDataMgr)
                m_pRhinoDataMgr = new CRhinoDataManager();

            return m_pRhinoDataMgr;
        }

        /// <summary>
        /// Disposes and forgets the shared instance, so the next GetInstancePtr builds a fresh one
        /// with null maps; with no instance present it does nothing.
        /// </summary>
        public static void ReleaseInstance()
        {
            if (null != m_pRhinoDataMgr)
            {
                m_pRhinoDataMgr.Dispose();
                m_pRhinoDataMgr = null;
            }
        }

        public bool InitRhinoData(Rhino.RhinoDoc pRhinoDoc)
        {
            m_RhinoDoc = pRhinoDoc;
            // The class cache is dropped before the null check, so records from a previous
            // document are never returned, even when this call fails.
            m_dicLayerIndexToClass = null;
            if (null == pRhinoDoc) return false;

            InitRhinoLayer();
            InitRhinoMaterialColor();

            return true;
        }

        public Rhino.RhinoDoc GetCurrentRhinoDoc()
        {
            return m_RhinoDoc;
        }

        /// <summary>
        /// Falls back to white for an index missing from the map; InitRhinoData must have built the
        /// map first, otherwise the lookup runs on a null dictionary.
        /// </summary>
        public System.Drawing.Color GetRhinoLayerColor(int nLayerIndex)
        {
            System.Drawing.Color cColor = System.Drawing.Color.White;
            if (m_mapIndexToLayer.ContainsKey(nLayerIndex) == true)
            {
                cColor = m_mapIndexToLayer[nLayerIndex].Color;
            }


            return cColor;
        }

        public System.Drawing.Color GetRhinoMaterialColor(int nMaterialIndex)
        {
            if (m_mapIndexToMaterial.ContainsKey(nMaterialIndex) == true)
            {
                Material curMaterial = m_mapIndexToMaterial[nMaterialIndex];
                // Alpha is the inverse of transparency, scaled to 0–255 and truncated:
                // Transparency 0.25 gives 0.75 × 255 = 191.25, so alpha is 191; Transparency 0
                // gives 255.
                int iOpacity = (int)((1 - curMaterial.Transparency) * 255);
                System.Drawing.Color cDiffuseColor = curMaterial.DiffuseColor;


                // Only the diffuse RGB is kept; its own alpha is replaced by the opacity computed
                // above.
                System.Drawing.Color cMaterialColor = System.Drawing.Color.FromArgb(
                       iOpacity, cDiffuseColor.R, cDiffuseColor.G, cDiffuseColor.B);

                return cMaterialColor;
            }

            // Unknown indices get opaque white.
            return System.Drawing.Color.White;
        }

        public string GetRhinoMaterialName(int nMaterialIndex)
        {
            // Fixed default name, returned when the index has no material in the map.
            string strMaterialName = "默认材质";
            if (m_mapIndexToMaterial.ContainsKey(nMaterialIndex) == true)
            {
                strMaterialName = m_mapIndexToMaterial[nMaterialIndex].Name;
            }
            return strMaterialName;
        }

        public Material GetRhinoMaterial(int nMaterialIndex)
        {
            // Null signals that no material is stored for the index.
            Material cRhinoMaterial = null;
            if (m_mapIndexToMaterial.ContainsKey(nMaterialIndex) == true)
            {
                cRhinoMaterial = m_mapIndexToMaterial[nMaterialIndex];
            }

            return cRhinoMaterial;
        }

        public SObjectClassData GetObjectClassByLayer(int nLayerIndex)
        {
            // InitRhinoData drops the class cache, so it holds the current document's layers only.
            if (null == m_dicLayerIndexToClass)
                m_dicLayerIndexToClass = new Dictionary<int, SObjectClassData>();

            // A cached record is shared: each repeat call increments its counter and returns the
            // same object, so the count tracks how many times the layer was classified.
            if (m_dicLayerIndexToClass.ContainsKey(nLayerIndex) == true)
            {
                var cInfoClass = m_dicLayerIndexToClass[nLayerIndex];
                cInfoClass.m_nCount++;
                return cInfoClass;
            }

            var cLayerTable = m_RhinoDoc.Layers;
            // The layer is read from the document's layer table, not from the map built by
            // InitRhinoData.
            var curLayer = cLayerTable[nLayerIndex];
            var guidParentId = curLayer.ParentLayerId;
            // A top-level layer is both its own major and its own minor class.
            if (System.Guid.Empty == guidParentId)
            {
                var cNewClassData = new SObjectClassData(curLayer.Name, curLayer.Name);
                m_dicLayerIndexToClass.Add(nLayerIndex, cNewClassData);
               
                return cNewClassData;
            }

            // Walks parent links up to the root: curGrandLayer ends as the top-level ancestor and
            // curLayer as that ancestor's direct child on the path. For Root > A > B, asking about
            // B yields (Root, A), and asking about A yields the same pair without entering the
            // loop.
            int nParentLayerIndex = cLayerTable.Find(guidParentId, true);
            var curGrandLayer = cLayerTable[nParentLayerIndex];
            var guidGrandParentId = curGrandLayer.ParentLayerId;
            if (System.Guid.Empty != guidGrandParentId)
            {
                do
                { 
                    curLayer = curGrandLayer;
                    nParentLayerIndex = cLayerTable.Find(guidGrandParentId, true);
                    curGrandLayer = cLayerTable[nParentLayerIndex];
                    guidGrandParentId = curGrandLayer.ParentLayerId;
                }
                while (System.Guid.Empty != guidGrandParentId);
            }


            // The new record starts with count 1, which covers this first request.
            var cNewClassData1 = new SObjectClassData(curGrandLayer.Name, curLayer.Name);
            m_dicLayerIndexToClass.Add(nLayerIndex, cNewClassData1);

            return cNewClassData1;  
        }

        public string GetRhinoLayerName(int nLayerIndex)
        {
            if (m_mapIndexToLayer.ContainsKey(nLayerIndex) == true)
            {
                return m_mapIndexToLayer[nLayerIndex].Name;
            }

            // Null, rather than an empty name, marks an index missing from the map.
            return null;
        }
        #endregion

        #region 构/析
        /// <summary>
        /// Private, so instances come only from GetInstancePtr; all maps stay null until
        /// InitRhinoData runs.
        /// </summary>
        CRhinoDataManager() 
        {
            m_RhinoDoc = null;
            m_mapIndexToLayer = null;
            m_mapIndexToMaterial = null;
            m_mapLayerIndexToCategory = null;
            m_dicLayerIndexToClass = null;
        }
        #endregion

        #region 私有成员

        void InitRhinoLayer()
        {
            // On later calls the existing map is cleared and reused, so layers of an earlier
            // document do not linger.
            if (null == m_mapIndexToLayer)
                m_mapIndexToLayer = new Dictionary<int, Layer>();
            else
                m_mapIndexToLayer.Clear();

            using (var  cLayerEnum = m_RhinoDoc.Layers.GetEnumerator())
            {
                while (cLayerEnum.MoveNext())
                {
                    var curLayer = cLayerEnum.Current;
                    // Keyed by the layer's own index; Dictionary.Add throws if two layers report
                    // the same index.
                    m_mapIndexToLayer.Add(curLayer.LayerIndex, curLayer);
                }
            }
        }

        void InitRhinoMaterialColor()
        {
            if (null == m_mapIndexToMaterial)
                m_mapIndexToMaterial = new Dictionary<int, Material>();
            else
                m_mapIndexToMaterial.Clear();

            // Follows the same scheme as the layer map, keyed by each material's MaterialIndex.
            using (var  cMaterialEnum = m_RhinoDoc.Materials.GetEnumerator())
            {
                while (cMaterialEnum.MoveNext())
                {
                    var curMaterial = cMaterialEnum.Current;
                    m_mapIndexToMaterial.Add(curMaterial.MaterialIndex, curMaterial);
                }
            }
        }

        #endregion

        #region IDisposable 成员

        /// <summary>
        /// Nothing is held, so this exists only so ReleaseInstance can call Dispose.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // 释放托管资源
            }
        }


        // 不要更改此代码。请将清理代码放入上面的“Dispose(bool disposing)”中。
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
