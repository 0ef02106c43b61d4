// A plain stand-in for the dental CAD engine (DentalBaseDotNet): not the engine itself. It holds
// the state that ZenroRix sets and reads, and has no geometry and no rendering.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DentalBaseDotNet
{
    /// <summary>
    /// A 3D viewer. The statics are the customer and serialization settings of the engine.
    /// </summary>
    [Serializable]
    public class Viewer
    {
        /// <summary>
        /// Set by a customer build that may not write scene files (free or view-only version).
        /// </summary>
        public static bool CustomerDisableOutputWritingScenes;

        /// <summary>
        /// Set by a customer build that may not write any output.
        /// </summary>
        public static bool CustomerDisableOutputWriting;

        /// <summary>
        /// Zero means no OEM customer.
        /// </summary>
        public static int CustomerID;

        public static string Customer;

        public static int SerializationMaxWriteChunkSizeMB;

        public static bool SerializationUseTemporaryFile;

        /// <summary>
        /// The newest scene file version this engine reads; a newer file is refused on load.
        /// </summary>
        public static float SerializationFileFormatVersionMaxSupported = 1;
    }

    /// <summary>
    /// An object shown in a viewer. The stand-in holds only the triangle count of its mesh, not the
    /// mesh.
    /// </summary>
    [Serializable]
    public class ViewerObject : IDisposable
    {
        private Viewer _viewer;

        public ViewerObject(Viewer viewer)
        {
            _viewer = viewer;
            Visible = true;
        }

        public int TriangleCount { get; set; }

        public bool Visible { get; set; }

        public bool IsConfidential { get; set; }

        public string FileName { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// True when the mesh may only be written in the crypto mesh format.
        /// </summary>
        public bool SaveMeshToFileAllowCryptoOnly { get; set; }

        /// <summary>
        /// Makes this object's mesh the union of the given objects' meshes.
        /// </summary>
        public void SetMeshByMerging(List<ViewerObject> viewerObjects, bool inSceneCoordinates)
        {
            TriangleCount = viewerObjects.Where(v => v != null).Sum(v => v.TriangleCount);
        }

        public void IsConfidentialActivateNow()
        {
            IsConfidential = true;
        }

        public void SaveMeshToFileAllowCryptoOnlyEnforceNow()
        {
            SaveMeshToFileAllowCryptoOnly = true;
        }

        /// <summary>
        /// Writes the mesh to a file. The stand-in has no mesh data, so it writes a one-line text
        /// that names the format and the triangle count.
        /// </summary>
        public RetVal SaveToFile(MeshFileFormat format, string fileName, Matrix4 transform)
        {
            File.WriteAllText(fileName, format + " mesh, " + TriangleCount + " triangles" + Environment.NewLine);
            return RetVal.RV_OK;
        }

        /// <summary>
        /// Builds the picking structures of the mesh; the stand-in has none to build.
        /// </summary>
        public void InitMeshAccelerators()
        {
        }

        public void Dispose()
        {
            _viewer = null;
        }
    }

    /// <summary>
    /// A 4x4 transform. The stand-in has no geometry, so it holds no values.
    /// </summary>
    public class Matrix4
    {
        public static readonly Matrix4 Identity = new Matrix4();
    }

    public enum MeshFileFormat
    {
        /// <summary>
        /// The writer picks the format from the file extension.
        /// </summary>
        Auto
    }

    public enum RetVal
    {
        RV_OK
    }

    /// <summary>
    /// Thrown when the user stops a running engine operation.
    /// </summary>
    public class UserBreakException : Exception
    {
    }

    /// <summary>
    /// An engine return value other than RV_OK, as an exception.
    /// </summary>
    public class RetValDotNetException : Exception
    {
    }

    /// <summary>
    /// Thrown when a scene file cannot be loaded by this engine: too new, or of another product.
    /// </summary>
    public class ViewerLoadSceneIncompatibleException : Exception
    {
        public ViewerLoadSceneIncompatibleException(string reason, float? loadDentalBaseVersion, string loadViewerCustomerName, int? loadDentalBaseCustomerID)
            : base(reason)
        {
            Reason = reason;
            LoadDentalBaseVersion = loadDentalBaseVersion;
            LoadViewerCustomerName = loadViewerCustomerName;
            LoadDentalBaseCustomerID = loadDentalBaseCustomerID;
        }

        public string Reason { get; }

        public float? LoadDentalBaseVersion { get; }

        public string LoadViewerCustomerName { get; }

        public int? LoadDentalBaseCustomerID { get; }
    }
}
