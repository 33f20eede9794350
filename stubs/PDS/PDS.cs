// Stand-in for the PDS platform's SDK, native code that can't be had here. It keeps the open
// project in memory and saves it as plain text files into the project's folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

/// <summary>
/// The 16-byte progress bar.
/// </summary>
public struct KnSbInterface
{
    public long m_nPos;
    public long m_nRange;
}

/// <summary>
/// A native, zero-terminated UTF-16 string; a pointer to it points at its first character.
/// </summary>
public struct NativeStorageBlock
{
}

namespace std
{
    /// <summary>
    /// One geometry include: the source object's id, a 4x4 matrix row by row and an ARGB colour.
    /// </summary>
    public unsafe struct GeoInclude
    {
        public Guid m_idSource;
        public fixed double m_dMatrix[16];
        public int m_nArgb;
    }

    /// <summary>
    /// A native list of geometry includes.
    /// </summary>
    public unsafe struct GeoIncludeVector
    {
        public GeoInclude* m_pFirst;
        public int m_nCount;
        public int m_nCapacity;

        public void push_back(GeoInclude geoInc)
        {
            if (m_nCount == m_nCapacity)
            {
                m_nCapacity = 0 == m_nCapacity ? 4 : m_nCapacity * 2;
                IntPtr nSize = (IntPtr)(m_nCapacity * sizeof(GeoInclude));
                m_pFirst = (GeoInclude*)(null == m_pFirst ? Marshal.AllocHGlobal(nSize) : Marshal.ReAllocHGlobal((IntPtr)m_pFirst, nSize));
            }
            m_pFirst[m_nCount++] = geoInc;
        }
    }
}

/// <summary>
/// A PDS project: its folder, its models and their includes as the lines that the save writes,
/// and its class dictionary.
/// </summary>
public class PdsProject
{
    public readonly string m_strFolder;
    public readonly List<string> m_listModels = new List<string>();
    public readonly List<string> m_listIncludes = new List<string>();
    public readonly PdsClassDictionary m_pClasses;

    public PdsProject(string strFolder)
    {
        m_strFolder = strFolder;
        m_pClasses = new PdsClassDictionary(strFolder);
    }
}

/// <summary>
/// Each major and minor class pair with its number of models.
/// </summary>
public class PdsClassDictionary : Dictionary<string, int>
{
    public readonly string m_strFolder;

    public PdsClassDictionary(string strFolder)
    {
        m_strFolder = strFolder;
    }
}

public static unsafe class Module1
{
    public static KnSbInterface* g_pProgressBar;
    static PdsProject m_pProject;

    public static void* @new(ulong nSize)
    {
        return (void*)Marshal.AllocHGlobal((IntPtr)(long)nSize);
    }

    public static void delete(void* p)
    {
        Marshal.FreeHGlobal((IntPtr)p);
    }

    public static KnSbInterface* jwe(KnSbInterface* pProgressBar)
    {
        pProgressBar->m_nPos = 0;
        pProgressBar->m_nRange = 0;
        return pProgressBar;
    }

    /// <summary>
    /// Opens, empty, the project in the folder that PDS_PROJECT names, or in the current folder.
    /// </summary>
    public static void GetIGIDirector()
    {
        string strFolder = Environment.GetEnvironmentVariable("PDS_PROJECT");
        m_pProject = new PdsProject(Path.GetFullPath(string.IsNullOrEmpty(strFolder) ? "." : strFolder));
    }

    public static PdsProject jbo()
    {
        return m_pProject;
    }

    public static PdsClassDictionary hru()
    {
        return m_pProject.m_pClasses;
    }

    /// <summary>
    /// Adds a model with the includes of the list, and frees what the list holds.
    /// </summary>
    public static void AddModel(PdsProject pProject, Guid id, string strMajorClass, string strMinorClass, std.GeoIncludeVector* pGeoIncVec)
    {
        pProject.m_listModels.Add(id + "\t" + strMajorClass + "\t" + strMinorClass);
        for (int i = 0; i < pGeoIncVec->m_nCount; ++i)
        {
            std.GeoInclude* pGeoInc = pGeoIncVec->m_pFirst + i;
            string strLine = id + "\t" + pGeoInc->m_idSource + "\t" + pGeoInc->m_nArgb.ToString("X8");
            for (int k = 0; k < 16; ++k)
                strLine += "\t" + pGeoInc->m_dMatrix[k].ToString("R", CultureInfo.InvariantCulture);
            pProject.m_listIncludes.Add(strLine);
        }
        string strClass = strMajorClass + "\t" + strMinorClass;
        int nCount;
        pProject.m_pClasses.TryGetValue(strClass, out nCount);
        pProject.m_pClasses[strClass] = nCount + 1;

        delete(pGeoIncVec->m_pFirst);
        *pGeoIncVec = new std.GeoIncludeVector();
    }

    /// <summary>
    /// The project's folder, ending in the directory separator; the caller frees it with delete.
    /// </summary>
    public static NativeStorageBlock* GetDataPath(PdsProject pProject)
    {
        string strPath = pProject.m_strFolder.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        char* pChars = (char*)@new((ulong)(strPath.Length + 1) * sizeof(char));
        for (int i = 0; i < strPath.Length; ++i)
            pChars[i] = strPath[i];
        pChars[strPath.Length] = '\0';
        return (NativeStorageBlock*)pChars;
    }

    public static void jcp(PdsProject pProject)
    {
        Directory.CreateDirectory(pProject.m_strFolder);
    }

    public static void jcd(PdsProject pProject)
    {
        File.WriteAllLines(Path.Combine(pProject.m_strFolder, "models.txt"), pProject.m_listModels);
    }

    public static void jcf(PdsProject pProject)
    {
        File.WriteAllLines(Path.Combine(pProject.m_strFolder, "includes.txt"), pProject.m_listIncludes);
    }

    public static void hrz(PdsClassDictionary pClasses)
    {
        File.WriteAllLines(Path.Combine(pClasses.m_strFolder, "classes.txt"), pClasses.Select(pair => pair.Key + "\t" + pair.Value));
    }

    /// <summary>
    /// Written last: it marks the save complete.
    /// </summary>
    public static void jch(PdsProject pProject)
    {
        File.WriteAllLines(Path.Combine(pProject.m_strFolder, "project.txt"), new string[] { "models\t" + pProject.m_listModels.Count, "includes\t" + pProject.m_listIncludes.Count });
    }
}
