// A plain stand-in for the dental CAD engine (DentalHelperLib): not the engine itself. It keeps
// the session events and render effect modes, and reads no scan or treatment files.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DentalData;
using DentalGUIHelper;

namespace DentalHelperLib
{
    public enum RenderEffectDrawMode
    {
        Disabled
    }

    public enum SmileDesignDrawMode
    {
        Disabled
    }

    /// <summary>
    /// The render effect modes in use.
    /// </summary>
    public static class RenderEffectProvider
    {
        public static RenderEffectDrawMode DrawMode { get; private set; }

        public static SmileDesignDrawMode SmileDesignDrawMode { get; private set; }

        /// <summary>
        /// The stand-in renders nothing, so it has no render effects.
        /// </summary>
        public static bool TruSmileSupported
        {
            get { return false; }
        }

        public static void SetDrawModes(RenderEffectDrawMode drawMode, SmileDesignDrawMode smileDesignDrawMode)
        {
            DrawMode = drawMode;
            SmileDesignDrawMode = smileDesignDrawMode;
        }
    }

    /// <summary>
    /// Thrown when a scene file was not written completely.
    /// </summary>
    public class SceneFileNotCorrectlySavedException : Exception
    {
    }

    /// <summary>
    /// The session's event log and the reporting of exceptions. The stand-in reports to Trace.
    /// </summary>
    public static class ErrorReporting
    {
        internal static readonly List<string> SessionEvents = new List<string>();

        /// <summary>
        /// True while an exception is being reported.
        /// </summary>
        public static bool IsExceptionHandlingRunningNow { get; private set; }

        public static void HandleException(Exception e, bool silent = false)
        {
            IsExceptionHandlingRunningNow = true;
            try
            {
                AddSessionEvent("Exception(" + e.Message + ")");
                Trace.WriteLine(e);
            }
            finally
            {
                IsExceptionHandlingRunningNow = false;
            }
        }

        public static void AddSessionEvent(string sessionEvent)
        {
            SessionEvents.Add(sessionEvent);
        }

        public static void AddSessionEvents(IEnumerable<string> sessionEvents)
        {
            SessionEvents.AddRange(sessionEvents);
        }

        public static void ClearSessionEvents()
        {
            SessionEvents.Clear();
        }
    }

    /// <summary>
    /// Runs engine work for an awaiting caller. This base runs it at once on the calling thread; a
    /// viewer may hand in a helper that runs it elsewhere.
    /// </summary>
    public class AsyncAwaitHelperBase
    {
        public virtual Task<T> callFuncAsync<T>(Func<T> func)
        {
            return Task.FromResult(func());
        }
    }

    public static class ScanInfoWriter
    {
        /// <summary>
        /// Imports the preparation margins of the project's scan info into its teeth. The stand-in
        /// reads no scan info and has no margins.
        /// </summary>
        public static void ImportScanInfoMarginsToExistingProject(Jaw jaw, string scanInfoFile)
        {
        }
    }

    public static class DentalProjectLoadingHelper
    {
        /// <summary>
        /// The missing meshes that are needed in the current mode. The stand-in has no meshes that
        /// only implant planning needs, so all of them are.
        /// </summary>
        public static List<string> GetMissingMeshsConsideringImplantPlanningMode(Jaw jaw, List<string> missingMeshs, bool implantPlanningMode)
        {
            return new List<string>(missingMeshs);
        }

        /// <summary>
        /// Shows the import's error lines and the missing meshes, and sets anyErrorOccured when
        /// there are any. The stand-in does not offer to look for the missing meshes.
        /// </summary>
        public static void ShowProjectLoadErrorsAndLoadMissingMeshes(Window owner, Scene scene, Jaw jaw, ref bool anyErrorOccured, List<string> outputOrErrorLines, List<string> missingMeshsLower, List<string> missingMeshsUpper, bool assumeDisabledGUI)
        {
            var problems = (outputOrErrorLines ?? new List<string>()).Concat(missingMeshsLower).Concat(missingMeshsUpper).ToList();
            if (problems.Count == 0)
                return;
            anyErrorOccured = true;
            if (!assumeDisabledGUI)
                SolverenMessageBox.Show(string.Join(Environment.NewLine, problems), jaw.ProjectName, MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }
}

namespace DentalHelperLib.CustomDialogs.WebExportUploadPasswordSelector
{
    public enum WebExportPasswordSelection
    {
        Undefined,
        NoPassword,
        DefaultPassword,
        CustomPassword
    }

    /// <summary>
    /// The choice of a web export password, shown as a window's content. The stand-in holds the
    /// choice but draws no input for it.
    /// </summary>
    public class WebExportPasswordSelector : System.Windows.Controls.UserControl
    {
        public WebExportPasswordSelection PasswordSelection { get; set; }

        public string Password { get; set; }
    }
}
