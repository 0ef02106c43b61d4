/*
 * Exposes static entry points that lazily initialize the CAD base, build tool controls and tool
 * windows, save a scene either as a serialized scene file or as one merged mesh, and load scene,
 * project or construction-info files into a new Scene plus Jaw. InitializeOnce runs TryInitialize
 * at most once per process. TryInitialize links the two settings holders, loads extra translations
 * and reloads colors, and every generator and loader except the save methods and the open/close
 * window checks calls it first and returns null when it fails. State shared across calls lives in
 * static fields: the init flag, the adopted settings provider, a per-name translation cache and a
 * cached preload list. Load and import methods return a DentalCADLoadResult whose group selector
 * data is filled only when the jaw has parts; cancelled or rejected loads return null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.Utils;
using DentalData;
using DentalGUIHelper;
using DentalHelperLib;
using DentalHelperLib.CustomDialogs.WebExportUploadPasswordSelector;
using DentalProcessors;
using Trace = System.Diagnostics.Trace;

namespace ZenroRix
{
    /// <summary>
    /// Wrapper calls so that ExoviewerClientControlsInterface can call the DentalCAD Base functionality, at any time
    /// </summary>
    public class ZenroRix
    {
        /// <summary>
        /// Three-state init flag. Null means no attempt yet, false means an attempt is running or
        /// has failed, and true means it succeeded. Because it is never reset to null, a failed
        /// initialization is not retried for the rest of the process.
        /// </summary>
        private static bool? _initializeSuccess = null;

        /// <summary>
        /// Settings provider that TryInitialize adopts from Config.ApplicationSettings or creates
        /// and registers there. Once it is non-null, the adopt-and-copy step in TryInitialize is
        /// skipped.
        /// </summary>
        private static ApplicationSettingsProviderCAD _DentalDataSettings = null;

        /// <summary>
        /// Result of LoadScene, ImportProjectOrJawAsync and LoadConstructionInfo. Viewer is the
        /// loaded or built Scene. GroupSelectorInformation stays null when the jaw has no parts.
        /// LoadedProjectOrSceneFileName is the path actually used, which is the dialog's choice
        /// when the caller passed none.
        /// </summary>
        public class DentalCADLoadResult
        {
            public Viewer Viewer;
            public Dictionary<ViewerObject, List<Tuple<string, System.Drawing.Color>>> GroupSelectorInformation;
            public string LoadedProjectOrSceneFileName;
        }

        /// <summary>
        /// Cache for LoadSpecificCADTranslationFileIfNotLoadedYetIgnoringIncludes, keyed by base
        /// name. The value is the computed path, or null when the attempt failed. A name that is
        /// present is never attempted again, whatever its value.
        /// </summary>
        private static Dictionary<string, string> _LoadSpecificCADTranslationFileIfNotLoadedYetIgnoringIncludes = new Dictionary<string, string>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool InitializeOnce()
        {
            // A repeated call returns the stored outcome, so a caller can call this before every
            // operation at no cost.
            if (_initializeSuccess != null)
                return (bool)_initializeSuccess;
            // The flag is set to false before the attempt. A nested call made while TryInitialize
            // is running therefore gets false instead of starting a second initialization, and if
            // the attempt throws, the flag stays false.
            _initializeSuccess = false;
            using (new HourGlassHolder())
            {
                try
                {
                    // The flag becomes true only when TryInitialize returns without throwing. Any
                    // step that throws leaves it false for good.
                    TryInitialize();
                    _initializeSuccess = true;
                    return (bool)_initializeSuccess;
                }
                catch (Exception e)
                {
                    // The exception is reported, not rethrown. Callers see only false and, by
                    // their own checks, return null.
                    ErrorReporting.HandleException(e);
                    return false;
                }
            }
        }

        /// <summary>
        /// Merges the translation file
        /// &lt;LanguageDir&gt;\&lt;LanguageId&gt;\&lt;name&gt;-&lt;LanguageId&gt;.xml into
        /// ConfigBase.Translation without overwriting existing keywords, at most once per name. For
        /// example, name "DentalCADApp" with LanguageId "en" resolves to
        /// &lt;LanguageDir&gt;\en\DentalCADApp-en.xml. Returns the path, or null for a blank name
        /// or a failed load.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static string LoadSpecificCADTranslationFileIfNotLoadedYetIgnoringIncludes(string name)
        {
            // Blank names are rejected before the cache is touched, so they are never stored.
            if (string.IsNullOrWhiteSpace(name))
                return null;
            // A cached name returns its stored value at once. A previously failed name therefore
            // returns null without showing the error box again.
            if (_LoadSpecificCADTranslationFileIfNotLoadedYetIgnoringIncludes.ContainsKey(name))
            {
                return _LoadSpecificCADTranslationFileIfNotLoadedYetIgnoringIncludes[name];
            }
            // The name is stored as null before loading. If anything below throws, the entry stays
            // null and the load is not attempted on later calls.
            _LoadSpecificCADTranslationFileIfNotLoadedYetIgnoringIncludes[name] = null;
            string path = null;
            try
            {
                path = Path.Combine(
                    ConfigBase.ApplicationSettings.LanguageDir,
                    ConfigBase.ApplicationSettings.LanguageId,
                    name + "-" + ConfigBase.ApplicationSettings.LanguageId + ".xml");
                // When the file does not exist nothing is loaded, but the path is still cached and
                // returned. A non-null result only means the path was built without error.
                if (File.Exists(path))
                    ConfigBase.Translation.LoadAdditionalFileWithoutOverwritingExistingKeywords(path, true);
                _LoadSpecificCADTranslationFileIfNotLoadedYetIgnoringIncludes[name] = path;
                return path;
            }
            catch (Exception e)
            {
                // The box shows the path, which is still null if Path.Combine itself threw, and
                // all inner exception messages. The method then falls through and returns null.
                var errorMessage =
                    @"    Error loading DentalCADApp language file: {0}." + Environment.NewLine +
                    @"    Falling back to default settings." + Environment.NewLine +
                    @"    WARNING: Any changes you made to config file will be ignored." + Environment.NewLine +
                    @"    ERROR: {1}";
                errorMessage = string.Format(errorMessage, path, ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(e));
                SolverenMessageBox.Show(errorMessage, @"Info", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            return null;
        }

        /// <summary>
        /// Links the two settings holders and refreshes translations and colors. It captures the
        /// current ConfigBase settings, colors and AppDir first, because the copy step below can
        /// replace them. It adopts or creates _DentalDataSettings only on its first run, loads the
        /// "DentalCADApp" translations, and restores the captured settings reference. When the
        /// color provider object was swapped during these steps, it reloads the color files into
        /// the new provider and merges the captured colors back in.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void TryInitialize()
        {
            // save this value since it going to be overwritten by CopyApplicationSettingPropertiesAndFieldsFrom
            var solverenViewer3DAppSettings = ConfigBase.ApplicationSettings;
            // Captured so the end of the method can tell, by reference, whether
            // ConfigBase.ColorParams was replaced by the steps in between.
            var solverenViewerColors = ConfigBase.ColorParams;
            // AppDir is read before anything runs and is the base for both color file paths below.
            var appDir = ConfigBase.ApplicationSettings.AppDir;
            if (_DentalDataSettings == null)
            {
                // An existing provider is reused so that Config and this class hold the same
                // object. Only when none exists is a new one created and registered.
                if (Config.ApplicationSettings != null)
                    _DentalDataSettings = Config.ApplicationSettings;
                else
                {
                    _DentalDataSettings = new ApplicationSettingsProviderCAD();
                    Config.ApplicationSettings = _DentalDataSettings;
                }
                // The provider takes its property and field values from the captured ConfigBase
                // settings. This runs once, guarded by the null check above.
                _DentalDataSettings.CopyApplicationSettingPropertiesAndFieldsFrom(
                    solverenViewer3DAppSettings, null, null, true);
            }

            // since the exoviewer was gone and did overwriten the language dir load one of its children earlier
            LoadSpecificCADTranslationFileIfNotLoadedYetIgnoringIncludes("DentalCADApp");

            // Whatever the copy or translation steps assigned, ConfigBase.ApplicationSettings ends
            // up as the object captured at the start.
            ConfigBase.ApplicationSettings = solverenViewer3DAppSettings;
            // reload the cad config files
            if (!ReferenceEquals(solverenViewerColors, ConfigBase.ColorParams))
                if (solverenViewerColors != null)
                {
                    // Two passes run in this order. Pass 0 builds
                    // <appDir>\config\defaultcolors.xml and pass 1 builds
                    // <appDir>\config\colors.xml. A file that does not exist is skipped.
                    for (int pathTypeIndex = 0; pathTypeIndex < 2; pathTypeIndex++)
                    {
                        // The path is built by plain concatenation, so appDir must not end with a
                        // backslash; "X\" would yield "X\\config\...".
                        var path = appDir + @"\config\" + (pathTypeIndex == 0 ? @"default" : "") + "colors.xml";
                        if (File.Exists(path))
                            try
                            {
                                // Colors load into the current, replaced ConfigBase.ColorParams,
                                // not into the captured provider.
                                ConfigBase.ColorParams.Load(path);
                            }
                            catch (Exception e)
                            {
                                var errorMessage =
                                    @"    Error loading color file: {0}." + Environment.NewLine +
                                    @"    Falling back to default settings." + Environment.NewLine +
                                    @"    WARNING: Any changes you made to config file will be ignored." + Environment.NewLine +
                                    @"    ERROR: {1}";
                                errorMessage = string.Format(errorMessage, path, ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(e));
                                // A failing file only shows this box. The loop still tries the
                                // other file and the merge still runs.
                                SolverenMessageBox.Show(errorMessage, @"Info", MessageBoxButton.OK, MessageBoxImage.Hand);
                            }
                    }
                    // After both files, the captured colors are merged into the new provider with
                    // the flag true.
                    ConfigBase.ColorParams.MergeWithOtherColorProvider(solverenViewerColors, true);
                }
        }

        /// <summary>
        /// Builds a SpaceRuler bound to the viewer, with the flags that let it work on plain viewer
        /// objects in viewer mode. Returns null when initialization failed.
        /// </summary>
        public static FrameworkElement GenerateSpaceRuler(Window owningWindow, Viewer viewer)
        {
            if (!InitializeOnce())
                return null;
            return new DentalProcessorControls.SpaceRuler(viewer) { AllowToolForViewObjectsInsteadOfToothParts = true, IsSolverenViewer3DMode = true };
        }

        /// <summary>
        /// Display name for a viewer object. Null gives an empty string, a ToothPart gives its
        /// PartType enum name (for example "List"), and any other object gives its own ToString.
        /// </summary>
        public static string GenerateName(ViewerObject vo)
        {
            if (vo == null)
                return string.Empty;
            if (vo is ToothPart)
                return (vo as ToothPart).PartType.ToString();
            return vo.ToString();
        }

        /// <summary>
        /// Builds a Registration3DTool for the viewer cast to Scene, with flags that allow moving
        /// and clicking all visible objects in viewer mode. Returns null when initialization
        /// failed.
        /// </summary>
        public static FrameworkElement GenerateRegistration3DTool(Window owningWindow, Viewer viewer)
        {
            if (!InitializeOnce())
                return null;
            return new DentalProcessorControls.Registration3DTool(viewer as Scene) { IsSolverenViewer3DMode = true, Registration3DAllowToMoveAllVisibleObjects = true, AllowClicksOnAllVisibleObjects = true };
        }

        /// <summary>
        /// Builds a ViewClipPlaneSelector for the viewer cast to Scene. Returns null when
        /// initialization failed.
        /// </summary>
        public static FrameworkElement GenerateViewClipPlaneSelector(Window owningWindow, Viewer viewer)
        {
            if (!InitializeOnce())
                return null;
            return new DentalProcessorControls.ViewClipPlaneSelector(viewer as Scene);
        }

        /// <summary>
        /// Returns a new Scene for callers to use as their viewer, or null when initialization
        /// failed.
        /// </summary>
        public static Viewer CreateScene()
        {
            if (!InitializeOnce())
                return null;
            return new Scene();
        }

        /// <summary>
        /// True when v is a Scene or a subclass of it. Null or any other Viewer gives false.
        /// </summary>
        public static bool IsViewerAlreadySubstitutedWithScene(Viewer v)
        {
            return v is Scene;
        }

        /// <summary>
        /// Maps the enum value to an assembly-qualified type name. For example, SpaceRuler becomes
        /// "DentalProcessorControls.SpaceRuler, DentalProcessorControls". The main window, which
        /// must implement IDentalWindow, is then asked for an open tool window of that type.
        /// </summary>
        public static Window IsToolWindowOpen(ContolType contolType)
        {
            var toolWindowTypeName = "DentalProcessorControls." + contolType.ToString() + ", DentalProcessorControls";
            var toolWindowType = Type.GetType(toolWindowTypeName);
            return (Application.Current.MainWindow as IDentalWindow).IsToolWindowOpen(toolWindowType);
        }

        /// <summary>
        /// Uses the same enum-to-type lookup as IsToolWindowOpen and asks the main window to close
        /// the tool window of that type, returning its answer.
        /// </summary>
        public static bool CloseToolWindow(ContolType contolType)
        {
            var toolWindowTypeName = "DentalProcessorControls." + contolType.ToString() + ", DentalProcessorControls";
            var toolWindowType = Type.GetType(toolWindowTypeName);
            return (Application.Current.MainWindow as IDentalWindow).CloseToolWindow(toolWindowType);
        }

        /// <summary>
        /// Shows the tool window for contolType. An already open one is made visible and brought
        /// into view, and the method returns null. Otherwise it builds the matching control and
        /// hosts it in a new DentalToolWindowBase owned by the main window. A null result means the
        /// existing window was reused, initialization failed, or the type has no builder.
        /// </summary>
        public static Window CreateAndShowControl(ContolType contolType, Window owningWindow, Viewer viewer)
        {
            DentalToolWindowBase toolWindow = null;
            var toolWindowTypeName = "DentalProcessorControls." + contolType.ToString() + ", DentalProcessorControls";
            var toolWindowType = Type.GetType(toolWindowTypeName);
            // Uses the same lookup as IsToolWindowOpen. A window that is not a
            // DentalToolWindowBase counts as not open here.
            var openToolWindow = (Application.Current.MainWindow as IDentalWindow).IsToolWindowOpen(toolWindowType) as DentalToolWindowBase;
            if (openToolWindow != null)
            {
                try
                {
                    // Reuse path: an open window is only re-shown. The null return tells the
                    // caller that no new window was made.
                    openToolWindow.Visibility = Visibility.Visible;
                    openToolWindow.BringIntoView();
                    return null;
                }
                catch (Exception)
                {
                    // If re-showing throws, the old window is closed, with errors from Close
                    // ignored, and a fresh window is created below.
                    try
                    {
                        openToolWindow.Close();
                    }
                    catch
                    {
                    }
                    openToolWindow = null;
                }
            }
            using (new HourGlassHolder())
            {
                try
                {
                    FrameworkElement ret = null;
                    // Only these three enum values have builders. Any other value, or a builder
                    // that returns null after failed init, leaves ret null, and the method returns
                    // null without a window.
                    if (contolType == ContolType.ViewClipPlaneSelector)
                        ret = GenerateViewClipPlaneSelector(owningWindow, viewer);
                    else if (contolType == ContolType.Registration3DTool)
                        ret = GenerateRegistration3DTool(owningWindow, viewer);
                    else if (contolType == ContolType.SpaceRuler)
                        ret = GenerateSpaceRuler(owningWindow, viewer);
                    if (ret == null)
                        return null;

                    // we must make sure the application setting is applied
                    ret.Loaded += (s, e) =>
                        {
                            // Runs on each Loaded event of the control, so the walk covers the
                            // visual tree as it exists after the control is inserted into the
                            // window.
                            VisualTreeConfigurator.Walk(s as DependencyObject);
                        };
                    // The window is owned by the application's main window, not by owningWindow.
                    // Its title is the enum name, and its last argument is "SolverenViewer" plus
                    // that name, for example "SolverenViewerSpaceRuler".
                    toolWindow = new DentalToolWindowBase(Application.Current.MainWindow, ret, contolType.ToString(), "SolverenViewer" + contolType.ToString());
                    if (toolWindow != null)
                    {
                        // Content is assigned again after construction before the non-modal Show.
                        toolWindow.Content = ret;
                        toolWindow.Show();
                    }
                }
                catch (Exception e)
                {
                    // Failures are reported, not thrown. The return value is then whatever
                    // toolWindow held when the exception occurred, which may be null.
                    ErrorReporting.HandleException(e);
                }
            }
            return toolWindow;
        }

        /// <summary>
        /// Helper function to call in SolverenViewerClientControlsInterface so that we use the jaw class used in this project, and layout classes are loaded correctly
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static Jaw CreateJaw()
        {
            // The jaw is bound to the dispatcher of the calling thread, so this must run on the
            // thread that will use it.
            Jaw toothProject = new Jaw(Dispatcher.CurrentDispatcher);
            // TEMP is joined directly with the class's full name, "ZenroRix.ZenroRix", with no
            // separator added. The result is a throwaway project path under the temp setting.
            toothProject.ProjectFile = Config.ApplicationSettings.TEMP + typeof(ZenroRix).ToString();
            // Number 0 is requested before the jaw is returned, so each returned jaw holds that
            // entry.
            toothProject.GetOrCreateByNumber(0);
            return toothProject;
        }

        /// <summary>
        /// Saves the scene file in the ExoviewerScene format
        /// </summary>
        public static SaveSceneResult SaveSceneWithFileName(string filename, Viewer viewer, string productName, SaveSceneFlags flags = SaveSceneFlags.None, bool AllowHTMLExport = false)
        {
            // The viewer is used as a Scene in both save branches. The jaw comes fresh from
            // CreateJaw, not from the scene, and is used here for the save-possibility check and
            // by SceneFile.
            var scene = viewer as Scene;
            var jaw = CreateJaw();
            if (filename == null || filename == "")
                throw new ArgumentNullException(filename);
            // A trace line is written on each call, before the demo and possibility checks can
            // stop the save.
            Trace.WriteLine("SaveScene called with filename=" + filename);
            // If we are the free version, then forget about even trying a save, but give the user a notice
            if (Viewer.CustomerDisableOutputWritingScenes)
            {
                // In demo or view-only mode nothing is written. The notice is shown and the
                // specific result lets callers tell this apart from an error.
                SolverenMessageBox.Show(ConfigBase.Translation["DemoVersionSaveFail"]);
                return SaveSceneResult.CannotSaveDueToDemoOrViewOnlyMode;
            }

            // Only the AutoSaveSceneMode bit is read from flags. It affects just the scene-version
            // choice below.
            bool isAutoSaveSceneMode = ((flags & SaveSceneFlags.AutoSaveSceneMode) != 0);
            // While ErrorReporting is handling an exception, both the possibility check and the
            // handling of pending base errors are skipped, and the save proceeds directly.
            if (!ErrorReporting.IsExceptionHandlingRunningNow)
            {
                string reason = null;
                // When the jaw reports that saving is impossible, the reason text is shown under
                // the translated error title and nothing is written.
                if (!jaw.CheckSaveScenePossibility(out reason))
                {
                    SolverenMessageBox.Show(
                        ConfigBase.Translation["ErrorSavingFile"] + Environment.NewLine + reason,
                        ConfigBase.Translation["ErrorSavingFile"], MessageBoxButton.OK, MessageBoxImage.Hand);
                    return SaveSceneResult.SceneWasNotSavedBecauseItsNotPossibleInCurrentState;
                }
                Config.DoHandleNewDentalBaseErrorsThatHappenedMeanwhile();
            }
            using (new HourGlassHolder())
            {
                try
                {
                    // The extension test ignores case, so ".solverenViewerScene" also takes this
                    // branch.
                    if (filename.ToLowerInvariant().EndsWith(@".exoviewerscene"))
                    {
                        // Session events bracket the serialization, so a log that has the start
                        // event but no done event shows that Serialize threw. Only names ending in
                        // ".exoviewerscene", compared in lower case, take this branch.
                        ErrorReporting.AddSessionEvent("SaveSceneFile(" + filename + ")");
                        var sf = new SceneFile(scene, jaw, productName);
                        // The current render and smile-design draw modes are stored in the file.
                        // LoadScene can restore them from this state.
                        sf._truSmileState = new SceneFile.TruSmileState(RenderEffectProvider.DrawMode, RenderEffectProvider.SmileDesignDrawMode);
                        // These are static Viewer settings, so a configured value stays in effect
                        // for later saves as well. A chunk size of 0 or less leaves the current
                        // value unchanged.
                        if (Config.ApplicationSettings.SaveSceneMaxChunkSizeMB > 0)
                            Viewer.SerializationMaxWriteChunkSizeMB = Config.ApplicationSettings.SaveSceneMaxChunkSizeMB;
                        if (Config.ApplicationSettings.SaveSceneUseTemporaryFile.HasValue)
                            Viewer.SerializationUseTemporaryFile = Config.ApplicationSettings.SaveSceneUseTemporaryFile.Value;

                        // check the current CAD version and the scene version
                        float? sceneVersion = Config.ApplicationSettings.SaveSceneVersion;
                        // In autosave mode, AutoSaveSceneVersion replaces SaveSceneVersion only
                        // when it is set, not NaN and above 0. For example, 2.5 replaces a
                        // SaveSceneVersion of 3.0, while 0 or NaN keeps 3.0.
                        if (isAutoSaveSceneMode)
                        {
                            float? autoSaveSceneVersion = Config.ApplicationSettings.AutoSaveSceneVersion;
                            if (autoSaveSceneVersion != null && !double.IsNaN(autoSaveSceneVersion.Value) && autoSaveSceneVersion.Value > 0)
                                sceneVersion = autoSaveSceneVersion;
                        }

                        using (new HourGlassHolder())
                        {
                            // Serialization runs under its own wait cursor. An IOException from it
                            // reaches the IOException handler at the end of the method.
                            sf.Serialize(filename, sceneVersion);
                        }
                        ErrorReporting.AddSessionEvent("SaveSceneFileDone(" + filename + ")");
                        return SaveSceneResult.SceneWasSaved;
                    }
                    else if (filename.ToLowerInvariant().EndsWith(@".html"))
                    {
                        // An .html name is always refused with a not-supported message, even when
                        // AllowHTMLExport is true.
                        SolverenMessageBox.Show(ConfigBase.Translation["ErrorHTMLSavingNotSupportedOnThisSystem"]);
                        return SaveSceneResult.SceneWasNotSavedDueToError;
                    }
                    else
                    {
                        // Any other extension exports the scene as one merged mesh. Yes keeps only
                        // visible objects, No keeps all, and Cancel returns the user-cancel
                        // result.
                        MessageBoxResult mbresult = SolverenMessageBox.Show(ConfigBase.Translation["SaveSceneVisibleOnlyQuestion"], ConfigBase.Translation["SaveScene"], MessageBoxButton.YesNoCancel);
                        if (mbresult != MessageBoxResult.Cancel)
                        {
                            var writeOnlyVisibleObjects = (mbresult == MessageBoxResult.Yes);
                            var viewerObjects = scene.ViewerObjects;
                            List<ViewerObject> toSave = new List<ViewerObject>();
                            bool cryptoMeshWasAdded = false;
                            string skippedFilesNames = "";
                            for (int i = 0; i < viewerObjects.Count; i++)
                            {
                                var vo = viewerObjects[i];
                                // Objects need a mesh (TriangleCount above 0) and, in visible-only
                                // mode, Visible set. Non-null objects that fail this are only
                                // traced, not listed as skipped.
                                if (vo != null && vo.TriangleCount > 0 && (!writeOnlyVisibleObjects || vo.Visible))
                                {
                                    bool skipDueToSecurity = false;
                                    // The confidentiality rules apply only when CustomerID is
                                    // non-zero or the command line contains the debug switch.
                                    // Otherwise every meshed object passes them.
                                    if (Viewer.CustomerID != 0 || Environment.CommandLine.Contains("/DebugSaveMeshCryptoOnlyCheck"))
                                    {
                                        // An object is excluded when it is marked confidential,
                                        // when its file name ends with .sdfa, .drmsdfa or .csdfa
                                        // in any case, or when it is a tooth part from the
                                        // surgical guide library while drill guides are not
                                        // supported.
                                        if (vo.IsConfidential)
                                            skipDueToSecurity = true;
                                        else if (vo.FileName != null && (
                                                     vo.FileName.ToLowerInvariant().EndsWith(".sdfa") ||
                                                     vo.FileName.ToLowerInvariant().EndsWith(".drmsdfa") ||
                                                     vo.FileName.ToLowerInvariant().EndsWith(".csdfa")))
                                            skipDueToSecurity = true;
                                        else if (vo is ToothPart && (vo as ToothPart).WasLoadedFromSurgicalGuideLibrary && !DentalProcessorDLL.DrillGuideSupported)
                                            skipDueToSecurity = true;
                                    }
                                    if (skipDueToSecurity)
                                    {
                                        Trace.WriteLine("SaveScene skipping conf obj: " + vo + " fn=" + vo.FileName);
                                        // Skipped names collect one per line, for the warning
                                        // shown once after the merge or the message shown when
                                        // nothing is left.
                                        skippedFilesNames += vo.Name + Environment.NewLine;
                                        continue;
                                    }
                                    // Crypto-only meshes need a configured
                                    // CryptoMeshSaveExtension. Without one they are skipped like
                                    // confidential ones. With one, cryptoMeshWasAdded forces the
                                    // whole merged output into that format below.
                                    if (vo.SaveMeshToFileAllowCryptoOnly)
                                    {
                                        string cryptoExtension = Config.ApplicationSettings.CryptoMeshSaveExtension;
                                        if (string.IsNullOrEmpty(cryptoExtension))
                                        {
                                            Trace.WriteLine("SaveScene skipping crypt obj: " + vo + " fn=" + vo.FileName);
                                            skippedFilesNames += vo.Name + Environment.NewLine;
                                            continue;
                                        }

                                        cryptoMeshWasAdded = true;
                                    }
                                    toSave.Add(vo);
                                }
                                else if (vo != null)
                                    Trace.WriteLine("SaveScene skipping obj: " + vo + " fn=" + vo.FileName);
                            }
                            if (toSave.Count > 0)
                            {
                                ViewerObject vo = null;
                                try
                                {
                                    vo = new ViewerObject(viewer);
                                    // All kept meshes are merged into one new ViewerObject. If any
                                    // source object is confidential, the merged object is made
                                    // confidential too.
                                    vo.SetMeshByMerging(toSave, true);
                                    if (toSave.Any(v => v != null && v.IsConfidential))
                                        vo.IsConfidentialActivateNow();

                                    // The identity transform writes the merged mesh exactly as
                                    // merged, without moving it.
                                    Matrix4 transform = Matrix4.Identity;
                                    if (cryptoMeshWasAdded)
                                    {
                                        var cryptoExtension = Config.ApplicationSettings.CryptoMeshSaveExtension;
                                        if (string.IsNullOrEmpty(cryptoExtension))
                                            throw new Exception("CryptoMeshSaveExtension not defined in application settings");
                                        // Path.GetExtension includes the leading dot and the match
                                        // ignores case. When it differs, the extension is replaced
                                        // and the user must confirm the new name with OK.
                                        if (!string.Equals(Path.GetExtension(filename), cryptoExtension, StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            filename = Path.ChangeExtension(filename, cryptoExtension);
                                            // Cancel here returns the user-cancel result, but the
                                            // finally block still disposes the merged object and
                                            // shows the skipped-names warning.
                                            if (MessageBoxResult.Cancel == SolverenMessageBox.Show(ConfigBase.Translation["OverwriteScene_Yes_SaveAs"] + ":" + filename + Environment.NewLine, ConfigBase.Translation["ErrorSavingFile"], MessageBoxButton.OKCancel, MessageBoxImage.Hand))
                                                return SaveSceneResult.SceneWasNotSavedDueToUserCancel;
                                        }
                                        vo.IsConfidentialActivateNow();
                                        vo.SaveMeshToFileAllowCryptoOnlyEnforceNow();
                                    }
                                    // Any return code other than RV_OK becomes an exception
                                    // carrying the file name and the code, which the catch below
                                    // wraps again.
                                    var ret = vo.SaveToFile(MeshFileFormat.Auto, filename, transform);
                                    if (ret != RetVal.RV_OK)
                                        throw new Exception(ConfigBase.Translation["ErrorSavingFile"] + Environment.NewLine + filename + Environment.NewLine + ret);
                                    else
                                    {
                                        // The saved file's directory is remembered.
                                        // SaveSceneWithSuggestedDataTypeSelection uses it, when it
                                        // exists, as the initial dialog directory.
                                        DentalData.Scene.LastSaveMeshFilenamesFromDialogDir = Path.GetDirectoryName(filename);

                                        return SaveSceneResult.SceneWasSaved;
                                    }
                                }
                                catch (Exception e)
                                {
                                    // Every failure in the merge or write is rewrapped as a plain
                                    // Exception with the prefix "Error Merging Scene:". It
                                    // therefore reaches the general handler below, not the
                                    // IOException one.
                                    throw new Exception("Error Merging Scene:" + e);
                                }
                                finally
                                {
                                    // Runs on success, cancel and failure alike. The merged object
                                    // is always disposed, and the skipped-names warning appears
                                    // whenever any name was collected.
                                    if (vo != null)
                                        vo.Dispose();

                                    if (!string.IsNullOrWhiteSpace(skippedFilesNames))
                                    {
                                        SolverenNotification.Show(ConfigBase.Translation["SaveSceneAsMeshSkippedConfidentialFileWarning"] + Environment.NewLine + skippedFilesNames, ConfigBase.Translation["SaveSceneAsMesh"], MessageBoxImage.Warning);
                                    }
                                }
                            }
                            else
                            {
                                // When nothing is left to save, the box lists any skipped names
                                // and the error result is returned.
                                if (!string.IsNullOrWhiteSpace(skippedFilesNames))
                                {
                                    SolverenMessageBox.Show(
                                        ConfigBase.Translation["SaveSceneNoMeshesFound"] + Environment.NewLine + ConfigBase.Translation["SaveSceneAsMeshSkippedConfidentialFileWarning"] + Environment.NewLine + skippedFilesNames,
                                        ConfigBase.Translation["SaveSceneAsMesh"], MessageBoxButton.OK, MessageBoxImage.Hand);
                                }
                                else
                                    SolverenMessageBox.Show(ConfigBase.Translation["SaveSceneNoMeshesFound"], ConfigBase.Translation["SaveSceneAsMesh"], MessageBoxButton.OK, MessageBoxImage.Hand);
                                return SaveSceneResult.SceneWasNotSavedDueToError;
                            }
                        }
                        else
                            return SaveSceneResult.SceneWasNotSavedDueToUserCancel;
                    }
                }
                catch (System.IO.IOException e)
                {
                    // Only IOExceptions from the scene serialization branch land here. They are
                    // shown with the file name and the full exception, and are not reported.
                    SolverenMessageBox.Show(ConfigBase.Translation["ErrorSavingFile"] + ":" + filename + Environment.NewLine + " " + e, ConfigBase.Translation["ErrorSavingFile"], MessageBoxButton.OK, MessageBoxImage.Hand);
                    return SaveSceneResult.SceneWasNotSavedDueToError;
                }
                catch (Exception e)
                {
                    // Every other failure is reported to ErrorReporting and its full text shown
                    // before the error result is returned.
                    ErrorReporting.HandleException(e);
                    SolverenMessageBox.Show(e.ToString());
                    return SaveSceneResult.SceneWasNotSavedDueToError;
                }
            }
        }

        /// <summary>
        /// Returns the export password and false only when the dialog is cancelled. A remembered
        /// selection is reused without a dialog when it is defined, is not CustomPassword, and, if
        /// it is DefaultPassword, the stored default password is non-empty. Otherwise the selector
        /// dialog is shown.
        /// </summary>
        private static bool GetPasswordForWebviewAndAskUserIfRequired(out string Password)
        {
            Password = null;

            if (Config.ApplicationSettings.WebViewPasswordSelectorRememberedSelection != WebExportPasswordSelection.Undefined &&
                Config.ApplicationSettings.WebViewPasswordSelectorRememberedSelection != WebExportPasswordSelection.CustomPassword &&
                (Config.ApplicationSettings.WebViewPasswordSelectorRememberedSelection != WebExportPasswordSelection.DefaultPassword
                    ||
                 !string.IsNullOrEmpty(Config.ApplicationSettings.WebViewExportPassword)))
            {
                // reuse the settings from the application settings and do not show the dialog again
                switch (Config.ApplicationSettings.WebViewPasswordSelectorRememberedSelection)
                {
                    // NoPassword yields an empty string, which is distinct from the null that
                    // cancellation and unmatched selections leave.
                    case WebExportPasswordSelection.NoPassword:
                        {
                            Password = string.Empty;
                            break;
                        }
                    // Reached only with a non-empty stored password, because of the condition
                    // above.
                    case WebExportPasswordSelection.DefaultPassword:
                        {
                            Password = Config.ApplicationSettings.WebViewExportPassword;
                            break;
                        }
                }
            }
            else
            {
                // user must select an option
                var passwordSelector = new WebExportPasswordSelector();
                var window = new DentalToolWindowBase(Application.Current.MainWindow, passwordSelector,
                    ConfigBase.Translation["WebExportPasswordSelector.Title"]);
                window.ShowDialog();
                if (window.DialogResult == true)
                {
                    switch (passwordSelector.PasswordSelection)
                    {
                        case WebExportPasswordSelection.NoPassword:
                            Password = string.Empty;
                            ErrorReporting.AddSessionEvent("WebViewWriteToDentalShare(NoPassword)");
                            break;

                        case WebExportPasswordSelection.CustomPassword:
                            ErrorReporting.AddSessionEvent("WebViewWriteToDentalShare(CustomPassword)");
                            Password = passwordSelector.Password;
                            break;

                        case WebExportPasswordSelection.DefaultPassword:
                            ErrorReporting.AddSessionEvent("WebViewWriteToDentalShare(DefaultPassword)");
                            // Unlike the remembered path, this returns the stored default password
                            // even when it is empty or null.
                            Password = Config.ApplicationSettings.WebViewExportPassword;
                            break;
                    }
                }
                else
                {
                    ErrorReporting.AddSessionEvent("WebViewWriteToDentalShare(Canceled)");
                    return false;
                }
            }
            // Reached after either path, including one where no switch case matched, in which case
            // Password is still null.
            return true;
        }

        /// <summary>
        /// Asks for a target file and saves through SaveSceneWithFileName with no flags. Returns
        /// the save result paired with the chosen name, which is set only when the result allows
        /// continuing. In demo mode, when saving is impossible, or when the dialog is cancelled, it
        /// returns a matching result with a null name.
        /// </summary>
        public static KeyValuePair<SaveSceneResult, string> SaveSceneWithSuggestedDataTypeSelection(Viewer viewer, string productName, bool preferAsMergedMesh, bool AllowHTMLExport)
        {
            // If we are the free version, then forget about even trying a save, but give the user a notice
            if (Viewer.CustomerDisableOutputWritingScenes)
            {
                SolverenMessageBox.Show(ConfigBase.Translation["DemoVersionSaveFail"]);
                return new KeyValuePair<SaveSceneResult, string>(SaveSceneResult.SceneWasNotSavedBecauseItsNotPossibleInCurrentState, null);
            }

            var jaw = CreateJaw();
            Trace.WriteLine("SaveSceneWithSuggestedDataTypeSelection with preferAsMergedMesh=" + preferAsMergedMesh);
            string reason = null;
            // This check passes true as a second argument, unlike the check in
            // SaveSceneWithFileName.
            if (!jaw.CheckSaveScenePossibility(out reason, true))
            {
                SolverenMessageBox.Show(
                    ConfigBase.Translation["ErrorSavingFile"] + Environment.NewLine + reason,
                    ConfigBase.Translation["ErrorSavingFile"], MessageBoxButton.OK, MessageBoxImage.Hand);
                return new KeyValuePair<SaveSceneResult, string>(SaveSceneResult.SceneWasNotSavedBecauseItsNotPossibleInCurrentState, null);
            }

            var dlg = new SaveFileDialog();
            dlg.AddCustomPlaces(DentalData.Scene.LastKnownCustomPlaceDirs);
            try
            {
                // The three blocks below each set InitialDirectory when their folder exists, so
                // the last one that exists wins. The order of preference is the last mesh-save
                // folder, then the last mesh-load folder, then the last scene folder. Path errors
                // only skip a block.
                if (!string.IsNullOrEmpty(jaw.LastSceneFileName) && Directory.Exists(Path.GetDirectoryName(jaw.LastSceneFileName)))
                {
                    dlg.AddCustomPlace(Path.GetDirectoryName(jaw.LastSceneFileName));
                    dlg.InitialDirectory = Path.GetDirectoryName(jaw.LastSceneFileName);
                }
            }
            catch (Exception)
            {
            }
            try
            {
                if (!string.IsNullOrEmpty(DentalData.Scene.LastGetMeshFilenamesFromDialogDir) && Directory.Exists(DentalData.Scene.LastGetMeshFilenamesFromDialogDir))
                {
                    dlg.AddCustomPlace(DentalData.Scene.LastGetMeshFilenamesFromDialogDir);
                    dlg.InitialDirectory = DentalData.Scene.LastGetMeshFilenamesFromDialogDir;
                }
            }
            catch (Exception)
            {
            }
            try
            {
                if (!string.IsNullOrEmpty(DentalData.Scene.LastSaveMeshFilenamesFromDialogDir) && Directory.Exists(DentalData.Scene.LastSaveMeshFilenamesFromDialogDir))
                {
                    dlg.AddCustomPlace(DentalData.Scene.LastSaveMeshFilenamesFromDialogDir);
                    dlg.InitialDirectory = DentalData.Scene.LastSaveMeshFilenamesFromDialogDir;
                }
            }
            catch (Exception)
            {
            }

            // The project directory is only added as a custom place. It never becomes the initial
            // directory.
            if (jaw != null && !string.IsNullOrEmpty(jaw.ProjectDir))
                dlg.AddCustomPlace(jaw.ProjectDir);

            // The file name is prefilled with the jaw's project name, and "dentalCAD" is set as
            // the default extension.
            dlg.FileName = jaw.ProjectName;
            dlg.DefaultExt = "dentalCAD";
            var meshFilter = "Plain STL|*.stl|" +
                             "Plain OFF|*.off|" +
                             "Plain OBJ|*.obj";

            var cryptoExtension = Config.ApplicationSettings.CryptoMeshSaveExtension;
            if (!string.IsNullOrEmpty(cryptoExtension))
                meshFilter = cryptoExtension + "|*" + cryptoExtension + "|" + meshFilter;

            dlg.Filter = ConfigBase.Translation["SolverenViewerSceneFiles"] + " (.exoviewerScene)|*.exoviewerScene" +
                        "|" + meshFilter;
            if (preferAsMergedMesh)
            {
                // Filter indexes are 1-based, so 2 is the first mesh entry. That is the crypto
                // format when one is configured, otherwise Plain STL.
                dlg.FilterIndex = 2;
            }
            // The HTML entry is appended last and only when ShowHTMLSave is on, output writing is
            // not disabled, and the caller allows HTML. Choosing it leads to the .html branch of
            // SaveSceneWithFileName.
            if (Config.ApplicationSettings.ShowHTMLSave && !Viewer.CustomerDisableOutputWriting)
            {
                if (AllowHTMLExport)
                {
                    dlg.Filter += @"|HTML|*.html";
                }
            }
            dlg.AddExtension = true;
            dlg.OverwritePrompt = true;
            if (dlg.ShowDialog())
            {
                string retFileName = null;
                // The dialog's file name is passed on. The result decides below whether that name
                // is returned.
                var ret = SaveSceneWithFileName(dlg.FileName, viewer, productName, SaveSceneFlags.None, AllowHTMLExport);
                if (SaveSceneResultIsOkConverter.AllowContinue(ret))
                {
                    retFileName = dlg.FileName;
                }
                return new KeyValuePair<SaveSceneResult, string>(ret, retFileName);
            }
            else
                return new KeyValuePair<SaveSceneResult, string>(SaveSceneResult.SceneWasNotSavedDueToUserCancel, null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<Object> PreloadDentalCADDllsBeforeLoadScene()
        {
            // The list is built once and cached in the static field below. Later calls return the
            // same list instance.
            if (_PreloadDentalCADDllsBeforeLoadScene != null)
                return _PreloadDentalCADDllsBeforeLoadScene;
            List<Object> ret = new List<object>();

            // probably not required, but the pixel provider binds to these import dlls
            ret.Add(new DumpDentalDataProcessor());
            ret.Add(new DentalProcessorControls.ControlHostDialog());
            ret.Add(new NestingProcessor());
            _PreloadDentalCADDllsBeforeLoadScene = ret;
            return ret;
        }

        /// <summary>
        /// Null until the first preload call. It holds the three created objects for the rest of
        /// the process.
        /// </summary>
        internal static List<Object> _PreloadDentalCADDllsBeforeLoadScene = null;

        /// <summary>
        /// Loads an .exoviewerScene file, asking for one when filename is empty. The file is
        /// deserialized through asyncAwaitHelper, then checked for a foreign customer,
        /// software-version constraints and implant-planning mode, each of which can stop the load
        /// with null. The loaded parts are then adjusted per settings and the result is built.
        /// Known failure types are shown as translated messages and give null. A path that does not
        /// exist is thrown to the caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static async Task<DentalCADLoadResult> LoadScene(Window MainWindow, string filename, string productName, bool allowImportDentalCADScene, AsyncAwaitHelperBase asyncAwaitHelper)
        {
            if (!InitializeOnce())
                return null;
            using (var hourGlass = new HourGlassHolder())
            {
                // Pending base errors and the session event log are cleared, so the log for this
                // load starts with "LoadScene".
                Config.DoHandleNewDentalBaseErrorsThatHappenedMeanwhile_ClearAll();
                ErrorReporting.ClearSessionEvents();
                ErrorReporting.AddSessionEvent("LoadScene");
                if (filename == null || filename == "")
                {
                    // no hourglass while the user selects the file
                    hourGlass.Dispose();
                    // A Windows Forms open dialog is used, and a dialog cancel returns null. The
                    // chosen path then goes through the same checks as a passed one.
                    System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
                    dlg.Title = ConfigBase.Translation["LoadScene"];
                    dlg.DefaultExt = ".exoviewerScene";
                    if (allowImportDentalCADScene)
                    {
                        // With import allowed, the first filter entry covers both scene types,
                        // followed by one entry for each type.
                        dlg.Filter = ConfigBase.Translation["AllSceneFiles"] + " (.exoviewerScene,*.dentalCAD)|*.exoviewerScene;*.dentalCAD";
                        dlg.Filter += "|" + ConfigBase.Translation["SolverenViewerSceneFiles"] + " (.exoviewerScene)|*.exoviewerScene";
                        dlg.Filter += "|" + ConfigBase.Translation["SceneFiles"] + " (.dentalCAD)|*.dentalCAD;*.dentalCAD";
                    }
                    else
                    {
                        dlg.Filter = ConfigBase.Translation["SolverenViewerSceneFiles"] + " (.exoviewerScene)|*.exoviewerScene";
                    }

                    // use Windows Dialog instead..
                    if (System.Windows.Forms.DialogResult.OK == dlg.ShowDialog())
                        filename = dlg.FileName;
                    else
                        return null;
                }
                // A whitespace-only name, passed in or returned by the dialog, returns null
                // instead of throwing.
                if (string.IsNullOrWhiteSpace(filename))
                    return null;
                // A path that was given but does not exist throws FileNotFoundException to the
                // caller, because this check lies before the handlers below.
                if (!File.Exists(filename))
                    throw new FileNotFoundException(filename);

                using (new HourGlassHolder())
                {
                    try
                    {
                        // Preloading errors are ignored, so a failure here never blocks the load.
                        PreloadDentalCADDllsBeforeLoadScene();
                    }
                    catch (Exception)
                    {
                    }
                }

                // Set by the version checks below. When the user chose to continue anyway, it adds
                // a warning event after the load.
                bool dentalProjectSoftwareVersionViolated = false;
                using (new HourGlassHolder())
                {
                    try
                    {
                        SceneFile sf = null;
                        try
                        {
                            ErrorReporting.AddSessionEvent("LoadSceneFile(" + filename + ")");
                            using (new HourGlassHolder())
                            {
                                // Deserialization and mesh-accelerator setup run as one call
                                // through asyncAwaitHelper. The lambda both assigns and returns
                                // sf, and the awaited result is stored in sf.
                                sf = await asyncAwaitHelper.callFuncAsync(() =>
                                    {
                                        using (new HourGlassHolder())
                                        {
                                            sf = SceneFile.Deserialize(filename);
                                            if (sf._scene != null)
                                            {
                                                foreach (var vo in sf._scene.ViewerObjects)
                                                {
                                                    vo.InitMeshAccelerators();
                                                }
                                            }
                                            return sf;
                                        }
                                    });
                            }

                            if (sf != null && sf._scene != null)
                            {
                                var loadedScene = sf._scene;
                                // The foreign-customer check runs only when this build has a
                                // non-zero CustomerID. A warning needs all four conditions: a
                                // non-blank scene name, a different name, a non-zero scene id and
                                // a different id. For example, a scene id of 0 never warns, even
                                // when the names differ.
                                if (Viewer.CustomerID != 0)
                                {
                                    var sceneCustomerId = loadedScene.SerializationLastLoadDentalBaseCustomerId ?? 0;
                                    var sceneCustomerName = sf._scene.SerializationLastLoadViewerCustomerName;

                                    if (!string.IsNullOrWhiteSpace(sceneCustomerName) &&
                                        sceneCustomerName != Viewer.Customer &&
                                        sceneCustomerId != 0 &&
                                        sceneCustomerId != Viewer.CustomerID)
                                    {
                                        // The foreign-customer event records both ids and both
                                        // names before any box is shown, so the log has it even
                                        // when the load stops.
                                        ErrorReporting.AddSessionEvent("SceneFileFromOtherOEMSystemIncompatibilityWarning(sceneFile=" + filename + ", cid0=" + sceneCustomerId + ", cid1=" + Viewer.CustomerID + @",cname0=" + sceneCustomerName + ", cname1=" + Viewer.Customer + " )");

                                        // When loading from another OEM is not allowed, the box is
                                        // shown and the load stops, as it does on Cancel below.
                                        if (!DentalData.Config.ApplicationSettings
                                            .LoadSceneSceneFileFromOtherOEMSystemAllowed)
                                        {
                                            var message = ConfigBase.Translation.StringFormat(
                                                "SceneFileFromOtherOEMSystemIncompatibilityError",
                                                sceneCustomerId, Viewer.CustomerID,
                                                sceneCustomerName,
                                                Viewer.Customer);
                                            SolverenMessageBox.Show(message,
                                                ConfigBase.Translation[
                                                    "SceneFileFromOtherOEMSystemIncompatibilityWarningTitle"],
                                                MessageBoxButton.OK,
                                                MessageBoxImage.Hand);
                                            return null;
                                        }
                                        else
                                        {
                                            var message = ConfigBase.Translation.StringFormat(
                                                "SceneFileFromOtherOEMSystemIncompatibilityWarning",
                                                sceneCustomerId, Viewer.CustomerID,
                                                sceneCustomerName,
                                                Viewer.Customer);
                                            // When foreign scenes are allowed, the warning is
                                            // either an OK/Cancel box, where Cancel stops the
                                            // load, or a notification that never stops it.
                                            if (DentalData.Config.ApplicationSettings
                                                .LoadSceneSceneFileFromOtherOEMSystemIncompatibilityWarningAsMessageBox)
                                            {
                                                if (SolverenMessageBox.Show(message,
                                                        ConfigBase.Translation[
                                                            "SceneFileFromOtherOEMSystemIncompatibilityWarningTitle"],
                                                        MessageBoxButton.OKCancel,
                                                        MessageBoxImage.Hand) == MessageBoxResult.Cancel)
                                                {
                                                    return null;
                                                }
                                            }
                                            else
                                            {
                                                SolverenNotification.Show(message,
                                                    ConfigBase.Translation[
                                                        "SceneFileFromOtherOEMSystemIncompatibilityWarningTitle"],
                                                    MessageBoxImage.Warning, true);
                                            }
                                        }
                                    }
                                }
                            }

                            // The jaw-level software constraint is checked first. Only when it
                            // passes are the teeth checked, and the first tooth that returns a
                            // non-blank reason ends the scan.
                            if (sf != null && sf._jaw != null)
                            {
                                string reason = null;
                                if (sf._jaw.DentalProjectSoftwareVersionConstraint != null &&
                                    !sf._jaw.DentalProjectSoftwareVersionConstraint.IsMatch)
                                {
                                    dentalProjectSoftwareVersionViolated = true;
                                    reason = sf._jaw.DentalProjectSoftwareVersionConstraint.IsMatchFailedReason;
                                }
                                else
                                {
                                    // also check embedded construction params
                                    foreach (var tooth in sf._jaw.Teeth)
                                    {
                                        reason = tooth.ConstructionParamCheckMinEngineBuildViolations();
                                        if (!string.IsNullOrWhiteSpace(reason))
                                        {
                                            dentalProjectSoftwareVersionViolated = true;
                                            break;
                                        }
                                    }
                                }
                                if (dentalProjectSoftwareVersionViolated)
                                {
                                    var loadAnyway = false;
                                    // When loading incompatible projects is not allowed, the box
                                    // is informational and the load always stops. When it is
                                    // allowed, No stops the load and Yes continues, logging a
                                    // warning event.
                                    if (!DentalData.Config.ApplicationSettings
                                        .DentalProjectAllowLoadingIncompatibleProjects)
                                    {
                                        SolverenMessageBox.Show(
                                            ConfigBase.Translation.StringFormat(
                                                "DentalProjectIncompatibleProjectFile",
                                                filename, productName, reason),
                                            ConfigBase.Translation["DentalProjectIncompatibleProjectFile.Title"],
                                            MessageBoxButton.OK,
                                            MessageBoxImage.Hand);
                                        loadAnyway = true;
                                        ErrorReporting.AddSessionEvent(
                                            "ImportingJawFileFailed(sceneFile=" + filename +
                                            " SoftwareVersionConstraintDentalCADApp violated)");
                                    }
                                    else
                                    {
                                        if (SolverenMessageBox.Show(
                                                ConfigBase.Translation.StringFormat(
                                                    "DentalProjectIncompatibleProjectFile",
                                                    filename, productName,
                                                    reason) + Environment.NewLine +
                                                ConfigBase.Translation[
                                                    "DentalProjectIncompatibleProjectFile.AllowContinue"],
                                                ConfigBase.Translation[
                                                    "DentalProjectIncompatibleProjectFile.Title"],
                                                MessageBoxButton.YesNo,
                                                MessageBoxImage.Hand) == MessageBoxResult.No)
                                        {
                                            loadAnyway = true;
                                            ErrorReporting.AddSessionEvent(
                                                "ImportingJawFileFailed(sceneFile=" + filename +
                                                " SoftwareVersionConstraintDentalCADApp violated)");
                                        }
                                        else
                                        {
                                            ErrorReporting.AddSessionEvent(
                                                "ImportingJawFileWarning(sceneFile=" + filename +
                                                " SoftwareVersionConstraintDentalCADApp violated)");
                                        }
                                    }
                                    // Despite its name, loadAnyway true means the load stops here
                                    // and returns null.
                                    if (loadAnyway)
                                        return null;
                                }
                            }
                        }
                        catch (System.Reflection.TargetInvocationException e)
                        {
                            if (e.InnerException != null)
                            {
                                if ((e.InnerException is OutOfMemoryException) ||
                                    (e.InnerException is FileLoadException) ||
                                    (e.InnerException is SceneFileNotCorrectlySavedException) ||
                                    (e.InnerException is InvalidDataException) ||
                                    (e.InnerException is IOException) ||
                                    (e.InnerException is UserBreakException) ||
                                    (e.InnerException is RetValDotNetException) ||
                                    (e.InnerException is ViewerLoadSceneIncompatibleException))
                                {
                                    // Throwing the inner exception object again replaces its stack
                                    // trace with this throw site.
                                    throw e.InnerException;
                                }
                            }
                            throw;
                        }
                        using (new HourGlassHolder())
                        {
                            // A null sf skips this block and reaches the FileLoadException at the
                            // end, which shows the could-not-open message.
                            if (sf != null)
                            {
                                try
                                {
                                    // change current directory to the one containing the scene file
                                    // so that settings and css sheets get applied correctly after restart
                                    if (filename != null && Directory.Exists(Path.GetDirectoryName(filename)))
                                    {
                                        try
                                        {
                                            // A failure to set the current directory is ignored,
                                            // and the load continues.
                                            Directory.SetCurrentDirectory(Path.GetDirectoryName(filename));
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    }
                                    ErrorReporting.AddSessionEvent("LoadedSceneSucessfully(" + filename + ")");

                                    // This throw happens inside the inner try. It is reported as a
                                    // crash after a successful load and yields null, not one of
                                    // the outer load-error messages.
                                    if (sf._scene == null || sf._jaw == null)
                                        throw new Exception("No Scene or No Jaw found!");
                                    // Asserts that the call is on the scene's own thread, because
                                    // the part changes below touch the scene directly.
                                    Trace.Assert(!sf._scene.InvokeRequired);

                                    if (!Config.ApplicationSettings.ImplantPlanningMode && sf._jaw.WasLoadedInImplantPlanningMode)
                                    {
                                        List<MultiMessageBoxItemData> ButtonData = new List<MultiMessageBoxItemData>();
                                        ButtonData.Add(new MultiMessageBoxItemData(ConfigBase.Translation["LoadImplantPlanningSceneInCadFailed.Continue"], ConfigBase.Translation["LoadImplantPlanningSceneInCadFailed.Continue.Description"], ConfigBase.Icon["Continue.Icon"]));
                                        ButtonData.Add(new MultiMessageBoxItemData(ConfigBase.Translation["LoadImplantPlanningSceneInCadFailed.Cancel"], ConfigBase.Translation["LoadImplantPlanningSceneInCadFailed.Cancel.Description"], ConfigBase.Icon["Cancel.Icon"]));

                                        // MultiMessageBox returns the chosen button's index. Only
                                        // index 0, the first (Continue) button, proceeds; any
                                        // other index stops with null.
                                        if (MultiMessageBox.Show(ConfigBase.Translation["LoadImplantPlanningSceneInCadFailed.Title"], ConfigBase.Translation["LoadImplantPlanningSceneInCadFailed.Message"], Application.Current.MainWindow, ButtonData) != 0)
                                            return null;
                                    }

                                    Trace.WriteLine("Loaded Scene: " + sf + " of project : " + sf._jaw.ProjectName + " with ProjectGUID:" + sf._jaw.ProjectGUID + " and DesignGUID:" + sf._jaw.DesignGUID);
                                    // The log is cleared again after a successful load. The
                                    // file-level events recorded so far are dropped, and the log
                                    // restarts with the version and session information below.
                                    ErrorReporting.ClearSessionEvents();

                                    // The version line is logged only when the scene recorded a
                                    // format version. The extended form is used when the history
                                    // spans several versions (min below max) or when the flags
                                    // changed over the history.
                                    var sceneVersion = sf._scene.SerializationLastLoadFileFormatVersion;
                                    if (sceneVersion != null)
                                    {
                                        var sceneVersionMin = sf._scene.SerializationLastLoadFileFormatVersionHistoryMin;
                                        var sceneVersionMax = sf._scene.SerializationLastLoadFileFormatVersionHistoryMax;
                                        // since this messages was only introducted in 2.2, report the versions in one additional line
                                        if (sceneVersionMin < sceneVersionMax ||
                                            sf._scene.SerializationLastLoadFileFormatFlagsHistoryAll != sf._scene.SerializationLastLoadFileFormatFlags)
                                        {
                                            ErrorReporting.AddSessionEvent(string.Format(System.Globalization.CultureInfo.InvariantCulture, "LoadedSceneVersionInformation(SceneVersion={0}, SceneFlags={1}, SceneVersionMin={2}, SceneVersionMax={3}, SceneFlagsAll = {4})",
                                                sf._scene.SerializationLastLoadFileFormatVersion,
                                                sf._scene.SerializationLastLoadFileFormatFlags,
                                                sf._scene.SerializationLastLoadFileFormatVersionHistoryMin,
                                                sf._scene.SerializationLastLoadFileFormatVersionHistoryMax,
                                                sf._scene.SerializationLastLoadFileFormatFlagsHistoryAll));
                                        }
                                        else
                                        {
                                            ErrorReporting.AddSessionEvent(string.Format(System.Globalization.CultureInfo.InvariantCulture, "LoadedSceneVersionInformation(SceneVersion={0}, SceneFlags={1})",
                                                sf._scene.SerializationLastLoadFileFormatVersion,
                                                sf._scene.SerializationLastLoadFileFormatFlags));
                                        }
                                    }
                                    ErrorReporting.AddSessionEvent("LoadedSceneSessionStart(" + filename + ")");
                                    ErrorReporting.AddSessionEvent("LoadedSceneSessionStartInfo(Project=" +
                                                                   sf._jaw.ProjectName + ", ProjectGUID=" +
                                                                   sf._jaw.ProjectGUID + ", DesignGUID=" +
                                                                   sf._jaw.DesignGUID + ")");
                                    // The old command line and product name stored in the file are
                                    // logged only when non-empty.
                                    if (!string.IsNullOrEmpty(sf._CommandLine))
                                    {
                                        ErrorReporting.AddSessionEvent("LoadSceneSessionOldCommandLine(" +
                                                                       sf.CommandLine + ")");
                                    }
                                    if (!string.IsNullOrEmpty(sf._ProductName))
                                    {
                                        ErrorReporting.AddSessionEvent("LoadSceneSessionOldProductName(" +
                                                                       sf._ProductName + ")");
                                    }
                                    if (!string.IsNullOrEmpty(sf.AfterLoadingDoHandleNewDentalBaseErrorsThatHappenedMeanwhile))
                                    {
                                        ErrorReporting.AddSessionEvent("LoadedSceneInternalLoadErrors(" +
                                                                       sf.AfterLoadingDoHandleNewDentalBaseErrorsThatHappenedMeanwhile + ")");
                                    }
                                    // Construction parameter types the reader did not know are
                                    // logged as one comma-separated list.
                                    if (sf.UnknownConstructionParamTypeToNameMapDeserializationInfos != null && sf.UnknownConstructionParamTypeToNameMapDeserializationInfos.Length > 0)
                                    {
                                        ErrorReporting.AddSessionEvent("LoadedSceneUnknownConstructionParam(" +
                                                                       string.Join(", ", sf.UnknownConstructionParamTypeToNameMapDeserializationInfos) + ")");
                                    }

                                    if (dentalProjectSoftwareVersionViolated)
                                    {
                                        ErrorReporting.AddSessionEvent(
                                            "ImportingJawFileWarning(sceneFile=" + filename +
                                            " SoftwareVersionConstraintDentalCADApp violated)");
                                    }

                                    // SessionEvent with sceneFile loading correct version
                                    if (sf._SessionEventLog != null)
                                    {
                                        // Events stored in the file are appended after the
                                        // "SessionEventImport" marker, so the log shows where the
                                        // imported part begins.
                                        ErrorReporting.AddSessionEvent("SessionEventImport");
                                        ErrorReporting.AddSessionEvents(sf._SessionEventLog);
                                        if (sf._TruSmileWasEnabledOnWrite != null)
                                        {
                                            // A stored true logs the enabled event. A stored false
                                            // logs the disabled event only when TruSmile is
                                            // supported here, and a null state logs neither.
                                            if ((bool)sf._TruSmileWasEnabledOnWrite)
                                                ErrorReporting.AddSessionEvent("SceneWasSavedWithTruSmileEnabled");
                                            else if (RenderEffectProvider.TruSmileSupported)
                                                ErrorReporting.AddSessionEvent("SceneWasSavedWithTruSmileDisabled");
                                        }
                                        // The event is added only when the loaded error flag is
                                        // active (true).
                                        if (sf._jaw != null && sf._jaw.ErrorReportingExceptionOccured == true)
                                        {
                                            ErrorReporting.AddSessionEvent("LoadedSceneJawErrorFlag(active flag was loaded)");
                                        }
                                    }
                                    // SessionEvent with sceneFile detected conversion errors
                                    if (sf._jaw != null)
                                        foreach (var part in sf._jaw.AllParts)
                                            if (part.DeserializationProcessorUsedOldMappingAfterDeserializationSceneHadNewFormat != null)
                                            {
                                                // Only the first part that used an old processor
                                                // mapping is logged, because of the break.
                                                ErrorReporting.AddSessionEvent("SceneWasSavedWithToothPartProcessorUsedFormat(" + part.DeserializationProcessorUsedOldMappingAfterDeserializationSceneHadNewFormat.Value + ")");
                                                break;
                                            }

                                    var loadedSceneDirectory = Path.GetFullPath(Path.GetDirectoryName(sf._FileNameOnLoad));

                                    // Every part gets its short name refreshed. Image parts get
                                    // reset-on-double-click enabled. The two settings below can
                                    // reset vertex-color alpha handling and colors.
                                    foreach (var jawChild in sf._jaw.AllParts)
                                    {
                                        jawChild.UpdateShortName();

                                        // enable reverse viewdir view on scene load since all scene files we save
                                        // have a correct 2D image orientation saved in the file
                                        var imagePart = jawChild as Image2DPart;
                                        if (imagePart != null)
                                            imagePart.EnableResetViewDirectionOnDoubleclick();

                                        if (DentalData.Config.ApplicationSettings.LoadSceneResetOpacityDoesNotChangeVertexColorAlphaChannel)
                                        {
                                            if (jawChild.OpacityDoesNotChangeVertexColorAlphaChannel)
                                            {
                                                jawChild.OpacityDoesNotChangeVertexColorAlphaChannel = false;
                                            }
                                        }

                                        if (DentalData.Config.ApplicationSettings.LoadSceneResetColors)
                                        {
                                            if (jawChild.PartType == ToothPartType.List)
                                            {
                                                // For parts of type List, vertex coloring is kept
                                                // only when the part has texture-like vertex colors,
                                                // merging with them is possible, and the Always
                                                // setting is on. For example, with Possible on and
                                                // Always off, the result is false.
                                                if (jawChild.HasVertexColoringLike2DTexture &&
                                                    DentalData.Config.ApplicationSettings.TotalProsthesisAllowMergeToMonoblockUseVertexColorsPossible)
                                                {
                                                    if (DentalData.Config.ApplicationSettings.TotalProsthesisAllowMergeToMonoblockUseVertexColorsAlways)
                                                        jawChild.UseVertexColoring = true;
                                                    else
                                                        jawChild.UseVertexColoring = false;
                                                }
                                                else
                                                {
                                                    jawChild.UseVertexColoring = false;
                                                }
                                            }
                                            if (DentalData.Config.ApplicationSettings.LoadSceneResetColorsButNotOpacity)
                                            {
                                                // Keeps the part's own opacity: it is saved, the
                                                // colors and opacity are reset by type, and the
                                                // saved opacity is written back.
                                                var opacity = jawChild.Opacity;
                                                jawChild.SetColorAndOpacityByType();
                                                jawChild.Opacity = opacity;
                                            }
                                            else
                                                jawChild.SetColorAndOpacityByType();
                                        }
                                    }

                                    // call it here only and not earlier since we know the ToothPartTypes now and avoid DentalCAD would assume a different type then.
                                    if (DentalData.Config.ApplicationSettings.TruSmileRestoreFromScene && Config.ApplicationSettings.TruSmileEnabledOnStart && sf._truSmileState != null)
                                    {
                                        // Saved modes are applied only when both values are
                                        // defined enum members. A saved Disabled is replaced by
                                        // the current mode, so restoring never switches the
                                        // effects off.
                                        if (Enum.IsDefined(typeof(DentalHelperLib.RenderEffectDrawMode), sf._truSmileState.truSmileMode) && Enum.IsDefined(typeof(SmileDesignDrawMode), sf._truSmileState.smileDesignMode))
                                        {
                                            DentalHelperLib.RenderEffectDrawMode selectedRenderEffectDrawMode = (RenderEffectDrawMode)sf._truSmileState.truSmileMode;
                                            DentalHelperLib.SmileDesignDrawMode selectedSmileDesignDrawMode = (SmileDesignDrawMode)sf._truSmileState.smileDesignMode;

                                            // kept for legacy reasons, since old 2.2 scene files did not had
                                            // a truesmile state and just a simulated one ... 2.4 did have the state-
                                            // support so enter here if it was exactly disabled in earlier products
                                            if (selectedRenderEffectDrawMode == RenderEffectDrawMode.Disabled)
                                            {
                                                selectedRenderEffectDrawMode = RenderEffectProvider.DrawMode;
                                            }
                                            if (selectedSmileDesignDrawMode == SmileDesignDrawMode.Disabled)
                                            {
                                                selectedSmileDesignDrawMode = RenderEffectProvider.SmileDesignDrawMode;
                                            }

                                            DentalHelperLib.RenderEffectProvider.SetDrawModes(selectedRenderEffectDrawMode,
                                                selectedSmileDesignDrawMode);
                                        }

                                    }

                                    // Base errors raised during the load are handled once, after
                                    // all part changes and before the result is built.
                                    Config.DoHandleNewDentalBaseErrorsThatHappenedMeanwhile();

                                    DentalCADLoadResult ret = new DentalCADLoadResult();
                                    ret.LoadedProjectOrSceneFileName = filename;
                                    ret.Viewer = sf._scene;
                                    if (sf._jaw != null && sf._jaw.AllParts.Count > 0)
                                    {
                                        // The group selector is used only to compute the selection
                                        // data and is disposed right after.
                                        using (var gs = new DentalProcessorControls.GroupSelector(sf._scene, sf._jaw))
                                        {
                                            Dictionary<ViewerObject, string> selectableWhenTransparentOrHided = new Dictionary<ViewerObject, string>();
                                            ret.GroupSelectorInformation = gs.SelectAllVisibileViewerObjectsWithBackgroundColor(selectableWhenTransparentOrHided);
                                        }
                                    }
                                    return ret;
                                }
                                catch (Exception e)
                                {
                                    // Any failure after deserialization, including the missing
                                    // scene or jaw, is reported wrapped and gives null.
                                    ErrorReporting.HandleException(new Exception("Crash after successfull scene load", e));
                                    return null;
                                }
                            }
                        }
                        // Reached only when deserialization produced no SceneFile. The
                        // FileLoadException handler below turns it into the could-not-open
                        // message.
                        throw new System.IO.FileLoadException();
                    }
                    catch (System.IO.InvalidDataException e)
                    {
                        ErrorReporting.AddSessionEvent("LoadSceneFileError(" + filename + ") " + e);
                        // In AutoRun mode with a repeat folder, each load error is only logged and
                        // null is returned without a box. The same check appears in every handler
                        // below.
                        if (Config.ApplicationSettings.AutoRun && !string.IsNullOrEmpty(DentalData.Config.ApplicationSettings.AutoRunRepeatOverFolder))
                            return null;
                        SolverenMessageBox.Show(ConfigBase.Translation["FileWasNotCorrectlySavedOrIsIncompatible"] + " : " + Environment.NewLine + Environment.NewLine + e.ToString());
                    }
                    catch (System.OutOfMemoryException e)
                    {
                        ErrorReporting.AddSessionEvent("LoadSceneFileError(" + filename + ") " + e);
                        if (Config.ApplicationSettings.AutoRun && !string.IsNullOrEmpty(DentalData.Config.ApplicationSettings.AutoRunRepeatOverFolder))
                            return null;
                        SolverenMessageBox.Show(ConfigBase.Translation["OutOfMemory"]);
                    }
                    catch (System.IO.FileLoadException e)
                    {
                        ErrorReporting.AddSessionEvent("LoadSceneFileError(" + filename + ") " + e);
                        if (Config.ApplicationSettings.AutoRun && !string.IsNullOrEmpty(DentalData.Config.ApplicationSettings.AutoRunRepeatOverFolder))
                            return null;
                        SolverenMessageBox.Show(ConfigBase.Translation["FileCouldNotBeOpenedForRead"] + " : " + Environment.NewLine + Environment.NewLine + e.ToString());
                    }
                    catch (DentalHelperLib.SceneFileNotCorrectlySavedException e)
                    {
                        ErrorReporting.AddSessionEvent("LoadSceneFileError(" + filename + ") " + e);
                        if (Config.ApplicationSettings.AutoRun && !string.IsNullOrEmpty(DentalData.Config.ApplicationSettings.AutoRunRepeatOverFolder))
                            return null;
                        SolverenMessageBox.Show(ConfigBase.Translation["FileWasNotCorrectlySaved"] + ": " + Environment.NewLine + Environment.NewLine + e.ToString());
                        // A file that was not correctly saved is shown to the user and also
                        // reported to ErrorReporting.
                        ErrorReporting.HandleException(e, true);
                    }
                    catch (ViewerLoadSceneIncompatibleException e)
                    {
                        ErrorReporting.AddSessionEvent("LoadSceneFileError(" + filename + ") " + e.Message);
                        if ((Config.ApplicationSettings.AutoRun && !string.IsNullOrEmpty(DentalData.Config.ApplicationSettings.AutoRunRepeatOverFolder)))
                            return null;
                        // The detailed version message is used only when the reason is
                        // "InvalidProductSerializationVersion" and the file's version is a
                        // positive number. Any other case builds the generic message in the else
                        // branch.
                        if (e.Reason == "InvalidProductSerializationVersion" &&
                            e.LoadDentalBaseVersion != null &&
                            !Double.IsNaN(e.LoadDentalBaseVersion.Value) &&
                            e.LoadDentalBaseVersion.Value > 0)
                        {
                            string diffInfo = "";
                            // A version this build can read but that exceeds
                            // MaxLoadSaveSceneVersion gets the limit message. For example, file
                            // 1.5 with a supported maximum of 2.0 and a configured limit of 1.3
                            // shows 1.5 and 1.3.
                            if (e.LoadDentalBaseVersion.Value <= Viewer.SerializationFileFormatVersionMaxSupported &&
                                DentalData.Config.ApplicationSettings.MaxLoadSaveSceneVersion <
                                e.LoadDentalBaseVersion.Value)
                                diffInfo += ConfigBase.Translation.StringFormat(
                                    "LoadSceneFailedDueToLimitMaxLoadSaveSceneVersion",
                                    Math.Round(e.LoadDentalBaseVersion ?? -1, 2),
                                    Math.Round(Config.ApplicationSettings.MaxLoadSaveSceneVersion, 2));
                            else
                            {
                                diffInfo += ConfigBase.Translation.StringFormat(
                                    "SaveSceneVersionLoadedFileIncompatibleError",
                                    Math.Round(e.LoadDentalBaseVersion ?? -1, 2),
                                    Math.Round(Viewer.SerializationFileFormatVersionMaxSupported, 2));
                                var executingProductVersion =
                                    System.Reflection.Assembly.GetEntryAssembly().GetName().Version;

                                // The extra product-version hint is added only for file versions
                                // above 1.1 up to 1.7 when the entry assembly's minor version is
                                // below 4.
                                if (e.LoadDentalBaseVersion.Value > 1.1 && e.LoadDentalBaseVersion.Value <= 1.7)
                                    if (executingProductVersion.Minor < 4)
                                        diffInfo += ConfigBase.Translation.StringFormat(
                                            "LoadSceneFailedProductVersionRequiredProductVersion",
                                            "2.4", executingProductVersion.Major + "." +
                                                   executingProductVersion.Minor);
                            }

                            SolverenMessageBox.Show(
                                ConfigBase.Translation["LoadSceneFailedDueToSceneVersionTooNewError"] +
                                "(" + diffInfo + ")" + Environment.NewLine +
                                ConfigBase.Translation["LoadSceneFailedDueToSceneVersionTooNewError.Hint"],
                                "LoadScene", MessageBoxButton.OK,
                                MessageBoxImage.Hand);
                        }
                        else
                        {
                            // A non-blank Reason replaces the message. A foreign-customer reason
                            // with a known name, or a version reason, appends the matching
                            // translated detail.
                            var m = e.Message;
                            if (!string.IsNullOrWhiteSpace(e.Reason))
                                m = e.Reason;
                            if (!string.IsNullOrWhiteSpace(e.LoadViewerCustomerName) && e.Reason == "InvalidProductSerialization")
                                m += " " +
                                     ConfigBase.Translation.StringFormat("SceneFileFromOtherOEMSystemIncompatibilityError", e.LoadDentalBaseCustomerID ?? -1, Viewer.CustomerID, e.LoadViewerCustomerName, Viewer.Customer);
                            if (e.Reason == "InvalidProductSerializationVersion")
                                m += ConfigBase.Translation.StringFormat(
                                    "SaveSceneVersionLoadedFileIncompatibleError",
                                    Math.Round(e.LoadDentalBaseVersion ?? -1, 2),
                                    Math.Round(Viewer.SerializationFileFormatVersionMaxSupported, 2));

                            SolverenMessageBox.Show(
                                ConfigBase.Translation["FileWasNotCorrectlySavedOrIsIncompatible"] + " : " +
                                Environment.NewLine + Environment.NewLine + m, "LoadScene",
                                MessageBoxButton.OK, MessageBoxImage.Hand);
                        }
                    }
                    catch (Exception e)
                    {
                        // A type-load failure appends its message in parentheses. An
                        // "InvalidProductSerialization" text in the exception or its inner
                        // exception replaces that detail with the foreign-customer error, using
                        // "?" for the unknown scene id and name.
                        ErrorReporting.AddSessionEvent("LoadSceneFileError(" + filename + ") " + e.ToString());
                        string ex2info = "";
                        var tle = e as TypeLoadException;
                        if (tle != null)
                            ex2info += Environment.NewLine + " ( " + tle.Message + " ) ";
                        if (e.Message.Contains("InvalidProductSerialization") ||
                            (e.InnerException != null && e.InnerException.Message.Contains("InvalidProductSerialization")))
                            ex2info =
                                ConfigBase.Translation.StringFormat(
                                    "SceneFileFromOtherOEMSystemIncompatibilityError",
                                    "?", Viewer.CustomerID, "?", Viewer.Customer);
                        if ((Config.ApplicationSettings.AutoRun && !string.IsNullOrEmpty(DentalData.Config.ApplicationSettings.AutoRunRepeatOverFolder)))
                            return null;
                        ErrorReporting.HandleException(e, true);
                        // With internal unsupported commands active, the box shows the full
                        // exception. Otherwise only the translated text and the detail appear.
                        if (Config.ApplicationSettings.ActivateInternalUnsupportedCommands)
                            SolverenMessageBox.Show(ConfigBase.Translation["UnableToLoadScene"] + e + ex2info);
                        else
                            SolverenMessageBox.Show(ConfigBase.Translation["UnableToLoadScene"] + ex2info, ConfigBase.Translation["LoadScene"], MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
                // Reached after every handled load error, so all of them give null to the caller.
                return null;
            }
        }

        /// <summary>
        /// Imports a .dentalProject file into a new Scene and Jaw, asking for one when projectfile
        /// is empty. The import runs through asyncAwaitHelper, followed by margins and treatment
        /// images when teeth exist, and then the error and missing-mesh dialog. An unsupported
        /// extension or mesh file returns null. Any exception disposes the jaw's parts and is
        /// rethrown.
        /// </summary>
        public static async Task<DentalCADLoadResult> ImportProjectOrJawAsync(Window MainWindow, string projectfile, AsyncAwaitHelperBase asyncAwaitHelper)
        {
            if (!InitializeOnce())
                return null;
            if (string.IsNullOrEmpty(projectfile))
            {
                // use Windows Dialog instead..
                System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
                dlg.Title = ConfigBase.Translation["LoadProject"];
                dlg.Filter = ConfigBase.Translation["ProjectFiles"] + @" (*.dentalProject)|*.dentalProject";

                if (System.Windows.Forms.DialogResult.OK != dlg.ShowDialog())
                    return null;
                projectfile = dlg.FileName;
            }
            var scene = new Scene();
            // The jaw is bound to the main window's dispatcher, not to the calling thread.
            var jaw = new Jaw(MainWindow.Dispatcher);
            ErrorReporting.AddSessionEvent("ImportProjectOrJaw(" + projectfile + ")");

            List<string> outputOrErrorLines = null;

            using (new HourGlassHolder())
            {
                try
                {
                    // Default-view setup at start is turned off for the new scene before anything
                    // is imported.
                    if (scene != null)
                        scene.SetDefaultViewOnStart(false);

                    if (projectfile != null && Directory.Exists(Path.GetDirectoryName(projectfile)))
                    {
                        try
                        {
                            // The current directory moves to the project's folder, and a failure
                            // is ignored. A bare file name has an empty directory, which fails the
                            // existence check.
                            Directory.SetCurrentDirectory(Path.GetDirectoryName(projectfile));
                        }
                        catch (Exception)
                        {
                        }
                    }

                    // The extension is lower-cased, so ".dentalProject" and ".DENTALPROJECT" both
                    // match the case below. A name without an extension gives "" and reaches the
                    // default case.
                    var fileExtension = Path.GetExtension(projectfile).ToLowerInvariant();

                    // Mesh files are refused before the switch, with the same message as unknown
                    // formats.
                    if (!string.IsNullOrEmpty(fileExtension) && ToothPartProvider.IsSupportedMeshFileName(projectfile))
                    {
                        SolverenMessageBox.Show(ConfigBase.Translation["UnsupportedProjectFormat"]);
                        return null;
                    }

                    switch (fileExtension)
                    {
                        case ".dentalproject":
                            {
                                outputOrErrorLines = await asyncAwaitHelper.callFuncAsync(() =>
                                    {
                                        using (new HourGlassHolder())
                                        {
                                            var importLines = DentalData.DentalProjectImporter.ImportJaw(jaw, scene, projectfile);
                                            if (scene != null)
                                            {
                                                foreach (var vo in scene.ViewerObjects)
                                                {
                                                    vo.InitMeshAccelerators();
                                                }
                                            }
                                            return importLines;
                                        }
                                    });

                                // Margins and treatment images are loaded only when the import
                                // produced teeth.
                                if (jaw.Teeth.Count > 0)
                                    LoadAdditionalProjectData(scene, jaw, projectfile);

                                bool anyErrorOccured = false;
                                var missingMeshsUpper = jaw.MissingMeshsUpperjaw;
                                var missingMeshsLower = jaw.MissingMeshsLowerjaw;

                                // The upper and lower missing-mesh lists are filtered for implant
                                // planning mode before the helper shows import errors and offers
                                // to load the missing meshes.
                                var missingMeshsURest = DentalHelperLib.DentalProjectLoadingHelper.GetMissingMeshsConsideringImplantPlanningMode(jaw, missingMeshsUpper, false);
                                var missingMeshsLRest = DentalHelperLib.DentalProjectLoadingHelper.GetMissingMeshsConsideringImplantPlanningMode(jaw, missingMeshsLower, false);

                                DentalHelperLib.DentalProjectLoadingHelper.ShowProjectLoadErrorsAndLoadMissingMeshes(MainWindow, scene, jaw, ref anyErrorOccured, outputOrErrorLines, missingMeshsLRest, missingMeshsURest, assumeDisabledGUI: false);
                                break;
                            }
                        default:
                            {
                                SolverenMessageBox.Show(ConfigBase.Translation["UnsupportedProjectFormat"]);
                                return null;
                            }
                    }
                }
                catch (Exception)
                {
                    // On failure, the parts created so far are disposed before rethrowing, so the
                    // caller gets the exception and no result.
                    if (jaw != null && jaw.AllParts.Count > 0)
                    {
                        foreach (var part in jaw.AllParts)
                        {
                            part.Dispose();
                        }
                    }
                    throw;
                }
            }
            // The result is built after the wait cursor is released. Group selector data is
            // computed only when the jaw has parts.
            DentalCADLoadResult ret = new DentalCADLoadResult();
            ret.LoadedProjectOrSceneFileName = projectfile;
            ret.Viewer = scene;
            if (jaw != null && jaw.AllParts.Count > 0)
            {
                using (var gs = new DentalProcessorControls.GroupSelector(scene, jaw))
                {
                    Dictionary<ViewerObject, string> selectableWhenTransparentOrHided = new Dictionary<ViewerObject, string>();
                    ret.GroupSelectorInformation = gs.SelectAllVisibileViewerObjectsWithBackgroundColor(selectableWhenTransparentOrHided);
                }
            }
            return ret;
        }

        /// <summary>
        /// Does nothing unless the object is a Jaw with teeth. Scan-info margins are imported
        /// first, then treatment images.
        /// </summary>
        public static void LoadAdditionalProjectData(Viewer DentalData_Scene, object DentalData_Jaw, string projectfile)
        {
            var jaw = (DentalData_Jaw as DentalData.Jaw);

            if (jaw != null && jaw.Teeth.Count > 0)
            {
                ScanInfoWriter.ImportScanInfoMarginsToExistingProject(jaw, null);

                LoadTreatmentImages(DentalData_Scene, DentalData_Jaw, projectfile);
            }
        }

        /// <summary>
        /// Skipped entirely when LoadTreatmentImagesOnProjectLoad is off. A viewer that is not a
        /// DentalData.Scene throws.
        /// </summary>
        public static void LoadTreatmentImages(Viewer DentalData_Scene, object DentalData_Jaw, string projectfile)
        {
            if (!DentalData.Config.ApplicationSettings.LoadTreatmentImagesOnProjectLoad)
                return;
            var scene = DentalData_Scene as DentalData.Scene;
            if (scene == null)
                throw new Exception("DentalData_Scene invalid type");
            var jaw = DentalData_Jaw as DentalData.Jaw;
            // The images file sits next to the project with the same base name. For example,
            // <dir>\case.dentalProject gives <dir>\case.treatmentImages. A missing file is simply
            // skipped.
            string treatmentImagesFilePath = Path.GetDirectoryName(projectfile) + @"\" + Path.GetFileNameWithoutExtension(projectfile) + ".treatmentImages";
            if (File.Exists(treatmentImagesFilePath))
            {
                DentalProcessorControls.AddRemoveMeshProcessorControl.ProcessTreatmentImagesFile(scene, treatmentImagesFilePath, jaw.Teeth, null);
            }
        }

        /// <summary>
        /// Visualizes a construction, scan or model info file in a new Scene and Jaw, asking for
        /// one when the argument is empty. A companion .dentalproject can be imported first at the
        /// user's choice. On failure, parts are disposed and the exception rethrown. A missing file
        /// returns null instead of throwing.
        /// </summary>
        public static async Task<DentalCADLoadResult> LoadConstructionInfo(Window MainWindow, string constructionInfoFile, AsyncAwaitHelperBase asyncAwaitHelper)
        {
            if (!InitializeOnce())
                return null;
            if (string.IsNullOrEmpty(constructionInfoFile))
            {
                // use Windows Dialog instead..
                System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
                dlg.Title = ConfigBase.Translation["LoadConstructionInfoFile"];
                dlg.Filter = ConfigBase.Translation["ConstructionInfoFiles"] + @" (*.constructionInfo;*.scanInfo;*.modelInfo)|*.constructionInfo;*.scanInfo;*.modelInfo";

                if (System.Windows.Forms.DialogResult.OK != dlg.ShowDialog())
                    return null;

                constructionInfoFile = dlg.FileName;
            }
            // A blank name or one that does not exist returns null, including a name returned by
            // the dialog.
            if (string.IsNullOrWhiteSpace(constructionInfoFile) || !File.Exists(constructionInfoFile))
                return null;

            var scene = new Scene();
            var jaw = new Jaw(MainWindow.Dispatcher);
            ErrorReporting.AddSessionEvent("LoadConstructionInfo(" + constructionInfoFile + ")");

            using (new HourGlassHolder())
            {
                try
                {
                    if (scene != null)
                        scene.SetDefaultViewOnStart(false);

                    // if there is a dentalProject next to the file ask whether it should be loaded too
                    string dentalProject = Path.ChangeExtension(constructionInfoFile, ".dentalproject");
                    if (File.Exists(dentalProject))
                    {
                        // Yes imports the project, No visualizes the info file alone, and Cancel
                        // returns null without visualizing.
                        var loadDentalProject = SolverenMessageBox.Show(ConfigBase.Translation["LoadScanOrConstructionInfoAskToLoadDentalProject"] + Environment.NewLine + dentalProject, ConfigBase.Translation["LoadScanOrConstructionInfo"], MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                        if (loadDentalProject == MessageBoxResult.Cancel)
                            return null;
                        if (loadDentalProject == MessageBoxResult.Yes)
                        {
                            // Errors reported through the import lines and missing meshes are
                            // shown, as in project import.
                            var outputOrErrorLines = await asyncAwaitHelper.callFuncAsync(() =>
                                {
                                    using (new HourGlassHolder())
                                    {
                                        var importLines = DentalData.DentalProjectImporter.ImportJaw(jaw, scene, dentalProject);
                                        if (scene != null)
                                        {
                                            foreach (var vo in scene.ViewerObjects)
                                            {
                                                vo.InitMeshAccelerators();
                                            }
                                        }
                                        return importLines;
                                    }
                                });
                            bool anyErrorOccured = false;
                            // Missing meshes are filtered and shown exactly as in
                            // ImportProjectOrJawAsync, but margins and treatment images are not
                            // loaded here.
                            var missingMeshsURest = DentalHelperLib.DentalProjectLoadingHelper.GetMissingMeshsConsideringImplantPlanningMode(jaw, jaw.MissingMeshsUpperjaw, false);
                            var missingMeshsLRest = DentalHelperLib.DentalProjectLoadingHelper.GetMissingMeshsConsideringImplantPlanningMode(jaw, jaw.MissingMeshsLowerjaw, false);
                            DentalHelperLib.DentalProjectLoadingHelper.ShowProjectLoadErrorsAndLoadMissingMeshes(MainWindow, scene, jaw, ref anyErrorOccured, outputOrErrorLines, missingMeshsLRest, missingMeshsURest, assumeDisabledGUI: false);
                        }
                    }

                    // Visualization always receives the companion project path, even when that
                    // file does not exist or the user declined to load it.
                    DentalProcessorControls.ConstructionInfoVisualizer.VisualizeConstructionInfo(scene, jaw, constructionInfoFile, dentalProject);
                }
                catch (Exception)
                {
                    // The same cleanup as project import: created parts are disposed and the
                    // exception goes to the caller.
                    if (jaw != null && jaw.AllParts.Count > 0)
                    {
                        foreach (var part in jaw.AllParts)
                        {
                            part.Dispose();
                        }
                    }
                    throw;
                }
            }
            // The result names the info file, not the companion project, as the loaded file.
            DentalCADLoadResult ret = new DentalCADLoadResult();
            ret.LoadedProjectOrSceneFileName = constructionInfoFile;
            ret.Viewer = scene;
            if (jaw != null && jaw.AllParts.Count > 0)
            {
                using (var gs = new DentalProcessorControls.GroupSelector(scene, jaw))
                {
                    Dictionary<ViewerObject, string> selectableWhenTransparentOrHided = new Dictionary<ViewerObject, string>();
                    ret.GroupSelectorInformation = gs.SelectAllVisibileViewerObjectsWithBackgroundColor(selectableWhenTransparentOrHided);
                }
            }
            return ret;
        }
    }
}
