/*
 * Empty disposable class whose private constructor means no code outside it can create an
 * instance; it declares no other members.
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
    class CGeoTools : IDisposable
    {
        #region 构/析

        CGeoTools() { }

        #endregion

        #region IDisposable 成员

        protected virtual void Dispose(bool disposing)
        {
            // Nothing is held, so disposal has no work to do.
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
