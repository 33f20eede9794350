/*
 * Runs one export to PDS from a Rhino document. The constructor installs a native progress-bar
 * object in the global Module1.g_pProgressBar, and InitData loads the document into the shared
 * CRhinoDataManager and keeps it. ExportToPds then maps every object, saves the project and copies
 * the .3dm file into the project's data path. InitData has to succeed before ExportToPds, since
 * both the mapping and the copy read m_pRhinoDoc. Disposing, directly or through FreeMyself,
 * deletes the progress bar and releases the data manager.
 */
using System;
using System.Collections.Generic;
using Rhino;

namespace RhinoDataExportPDS
{
    public partial class CRhinoDataExportPDSMgr : IDisposable
    {
        RhinoDoc m_pRhinoDoc = null;

        /// <summary>
        /// Allocates 16 bytes natively and constructs the progress-bar object in them. If
        /// construction throws, the block is freed before the exception propagates, and a null
        /// allocation leaves the global pointer null.
        /// </summary>
        public unsafe CRhinoDataExportPDSMgr()
        {
            Module1.GetIGIDirector();

            KnSbInterface* p = (KnSbInterface*)Module1.@new(16uL);
            KnSbInterface* result;
            try
            {
                if (p != null)
                    result = Module1.jwe(p);
                else
                    result = null;
            }
            catch
            {
                Module1.delete((void*)p);
                throw;
            }
            // The pointer is a single global slot, so it holds the object of whichever manager was
            // built last.
            Module1.g_pProgressBar = result;
        }

        private void ReleaseManaged()
        {
            ReleaseUnmanaged();
        }

        /// <summary>
        /// Deletes the progress bar that the constructor installed, and releases the shared data
        /// manager so that the next export starts with a fresh layer-class cache.
        /// </summary>
        private unsafe void ReleaseUnmanaged()
        {
            Module1.delete((void*)Module1.g_pProgressBar);
            // Set to null after deletion, so later code never sees a pointer to freed memory.
            Module1.g_pProgressBar = null;
            CRhinoDataManager.ReleaseInstance();
        }

      /// <summary>
      /// On failure, false is returned and the stored document is left as it was.
      /// </summary>
      public bool InitData(RhinoDoc pRhinoDoc)
        {
           
          if (!CRhinoDataManager.GetInstancePtr().InitRhinoData(pRhinoDoc)) return false;   
            m_pRhinoDoc= pRhinoDoc;

            return true;
        }

        public void FreeMyself()
        {
            this.Dispose();
        }

        /// <summary>
        /// Exports the objects, saves the PDS project and copies the .3dm file into the project's
        /// data path. Returns whether the copy succeeded; strBackupFile gets the copy's name.
        /// </summary>
        public unsafe bool ExportToPds(ref string strBackupFile)
        {
            // Objects are mapped before the save, so the saved project contains their models.
            ExportRhinoObjects();
            SavePdsData();

            NativeStorageBlock* strDataPath = Module1.GetDataPath(Module1.jbo());
            bool bCopied = Copy3dmFile(strDataPath, ref strBackupFile);
            // Freed on every path, since Copy3dmFile catches its own exceptions.
            Module1.delete((void*)strDataPath);
            return bCopied;
        }

        private void ExportRhinoObjects()
        {
           new CMappingRhinoObject().RunAppDataMapping(m_pRhinoDoc);
        }

        private unsafe void SavePdsData()
        {
            Module1.jcp(Module1.jbo());
            Module1.jcd(Module1.jbo());
            Module1.jcf(Module1.jbo());

            Module1.hrz(Module1.hru());
            Module1.jch(Module1.jbo());
        }

        /// <summary>
        /// Takes the file name after the last backslash and appends it directly to the data path,
        /// so "...\part.3dm" becomes the data path followed by "part.3dm"; the data path must
        /// therefore end in a separator. strBackupFile is set before copying and keeps the target
        /// even if the copy fails, an existing file is overwritten, and any exception gives false.
        /// </summary>
        private unsafe bool Copy3dmFile(NativeStorageBlock* strDataPath, ref string strBackupFile)
        {
            try
            {
                string strSrcFile = m_pRhinoDoc.Path;
                var index = strSrcFile.LastIndexOf('\\');
                // A path with no backslash gives false before strBackupFile is touched.
                if (index == -1) 
                    return false;
                string strPDSFileName = strSrcFile.Remove(0, index + 1);

                string strDestFile = CCommonTools.RENLEVOStringToString(strDataPath) + strPDSFileName;
                strBackupFile = strDestFile;

                System.IO.File.Copy(strSrcFile, strDestFile, true);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        protected virtual void Dispose(bool bDisposing)
        {
            if (bDisposing)
            {
                ReleaseUnmanaged();
                return;
            }
            // Both paths release the same resources.
            ReleaseUnmanaged();
        }


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
