using Rhino;
using Rhino.Commands;

namespace RhinoDataExportPDS
{
    public class RhinoDataExportPDSCommand : Command
    {
        public override string EnglishName
        {
            get { return "RhinoDataExportPDS"; }
        }

        /// <summary>
        /// Exports the document to the open PDS project and backs its .3dm file up there; Success
        /// only when both worked.
        /// </summary>
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            string strBackupFile = "";
            bool bCopied = false;

            CRhinoDataExportPDSMgr pExportMgr = new CRhinoDataExportPDSMgr();
            if (pExportMgr.InitData(doc))
                bCopied = pExportMgr.ExportToPds(ref strBackupFile);
            pExportMgr.FreeMyself();

            RhinoApp.WriteLine(bCopied ? "Backup file: " + strBackupFile : "Copying the .3dm file failed.");
            return bCopied ? Result.Success : Result.Failure;
        }
    }
}
