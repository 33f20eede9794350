using Rhino.PlugIns;

namespace RhinoDataExportPDS
{
    /// <summary>
    /// Rhino loads the plug-in through this class; the export needs nothing of it.
    /// </summary>
    public class RhinoDataExportPDSPlugIn : PlugIn
    {
    }
}
