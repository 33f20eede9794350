/*
 * Static helpers for rounding and for reading native zero-terminated UTF-16 strings. The class
 * holds no state, and its private constructor keeps other code from creating it, so callers use
 * the static members directly.
 */
using System;

using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.UI;

namespace RhinoDataExportPDS
{
    public class CCommonTools : IDisposable
    {
        public static int DtoI(double dValue)
        {
            // Rounds half away from zero: 2.5 gives 3, -2.5 gives -3, and -2.4 gives (int)(-2.9) =
            // -2.
            return (dValue < 0) ? (int)(dValue - 0.5) : (int)(dValue + 0.5);
        }

        /// <summary>
        /// The managed copy of the zero-terminated UTF-16 string that the block holds.
        /// </summary>
        public static unsafe string RENLEVOStringToString(NativeStorageBlock* pBlock)
        {
            return new string((char*)pBlock);
        }

        #region 构/析

        CCommonTools() { }

        #endregion

        #region IDisposable 成员

        protected virtual void Dispose(bool disposing)
        {
            if (disposing) { }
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
