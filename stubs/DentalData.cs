// A plain stand-in for the dental CAD engine (DentalData): not the engine itself. It holds the
// scene, jaw and settings state that ZenroRix sets and reads; it reads no real project or scene
// format and has no geometry.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Threading;
using DentalBaseDotNet;
using DentalConfig;
using DentalHelperLib;

namespace DentalData
{
    /// <summary>
    /// The CAD side's configuration.
    /// </summary>
    public static class Config
    {
        /// <summary>
        /// Null until a CAD settings object is installed.
        /// </summary>
        public static ApplicationSettingsProviderCAD ApplicationSettings { get; set; }

        /// <summary>
        /// Reports the engine errors that were queued since the last call; the stand-in queues
        /// none.
        /// </summary>
        public static void DoHandleNewDentalBaseErrorsThatHappenedMeanwhile()
        {
        }

        /// <summary>
        /// Drops the queued engine errors without reporting them; the stand-in queues none.
        /// </summary>
        public static void DoHandleNewDentalBaseErrorsThatHappenedMeanwhile_ClearAll()
        {
        }
    }

    /// <summary>
    /// The CAD side's application settings, on top of the viewer's.
    /// </summary>
    public class ApplicationSettingsProviderCAD : ApplicationSettingsProvider
    {
        public string TEMP { get; set; }
        public int SaveSceneMaxChunkSizeMB { get; set; }
        public bool? SaveSceneUseTemporaryFile { get; set; }
        public float? SaveSceneVersion { get; set; }
        public float? AutoSaveSceneVersion { get; set; }
        public float MaxLoadSaveSceneVersion { get; set; }
        public string CryptoMeshSaveExtension { get; set; }
        public DentalHelperLib.CustomDialogs.WebExportUploadPasswordSelector.WebExportPasswordSelection WebViewPasswordSelectorRememberedSelection { get; set; }
        public string WebViewExportPassword { get; set; }
        public bool ShowHTMLSave { get; set; }
        public bool LoadSceneSceneFileFromOtherOEMSystemAllowed { get; set; }
        public bool LoadSceneSceneFileFromOtherOEMSystemIncompatibilityWarningAsMessageBox { get; set; }
        public bool DentalProjectAllowLoadingIncompatibleProjects { get; set; }
        public bool ImplantPlanningMode { get; set; }
        public bool LoadSceneResetOpacityDoesNotChangeVertexColorAlphaChannel { get; set; }
        public bool LoadSceneResetColors { get; set; }
        public bool LoadSceneResetColorsButNotOpacity { get; set; }
        public bool TotalProsthesisAllowMergeToMonoblockUseVertexColorsPossible { get; set; }
        public bool TotalProsthesisAllowMergeToMonoblockUseVertexColorsAlways { get; set; }
        public bool TruSmileRestoreFromScene { get; set; }
        public bool TruSmileEnabledOnStart { get; set; }
        public bool AutoRun { get; set; }
        public string AutoRunRepeatOverFolder { get; set; }
        public bool ActivateInternalUnsupportedCommands { get; set; }
        public bool LoadTreatmentImagesOnProjectLoad { get; set; }

        /// <summary>
        /// Copies the public properties and fields that the source's type shares with this one,
        /// only those named in onlyNames when it is given and none named in exceptNames, and makes
        /// these the active settings in ConfigBase.ApplicationSettings.
        /// </summary>
        public void CopyApplicationSettingPropertiesAndFieldsFrom(ApplicationSettingsProvider source, ICollection<string> onlyNames, ICollection<string> exceptNames, bool skipNullValues)
        {
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance;
            foreach (var member in source.GetType().GetProperties(flags).Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0).Cast<MemberInfo>().Concat(source.GetType().GetFields(flags)))
            {
                if (!member.DeclaringType.IsInstanceOfType(this) ||
                    (onlyNames != null && !onlyNames.Contains(member.Name)) ||
                    (exceptNames != null && exceptNames.Contains(member.Name)))
                    continue;
                var property = member as PropertyInfo;
                var value = property != null ? property.GetValue(source) : ((FieldInfo)member).GetValue(source);
                if (value == null && skipNullValues)
                    continue;
                if (property != null)
                    property.SetValue(this, value);
                else
                    ((FieldInfo)member).SetValue(this, value);
            }
            ConfigBase.ApplicationSettings = this;
        }
    }

    /// <summary>
    /// The CAD viewer: its objects and what the last loaded scene file said about itself.
    /// </summary>
    [Serializable]
    public class Scene : Viewer
    {
        public static string LastSaveMeshFilenamesFromDialogDir;

        public static string LastGetMeshFilenamesFromDialogDir;

        public static List<string> LastKnownCustomPlaceDirs = new List<string>();

        public List<ViewerObject> ViewerObjects { get; private set; } = new List<ViewerObject>();

        /// <summary>
        /// The stand-in has no render thread, so a scene is used on the thread that holds it.
        /// </summary>
        public bool InvokeRequired
        {
            get { return false; }
        }

        public bool DefaultViewOnStart { get; private set; }

        public void SetDefaultViewOnStart(bool enable)
        {
            DefaultViewOnStart = enable;
        }

        public float? SerializationLastLoadFileFormatVersion { get; set; }
        public float? SerializationLastLoadFileFormatVersionHistoryMin { get; set; }
        public float? SerializationLastLoadFileFormatVersionHistoryMax { get; set; }
        public int SerializationLastLoadFileFormatFlags { get; set; }
        public int SerializationLastLoadFileFormatFlagsHistoryAll { get; set; }
        public int? SerializationLastLoadDentalBaseCustomerId { get; set; }
        public string SerializationLastLoadViewerCustomerName { get; set; }
    }

    /// <summary>
    /// A dental project: its teeth and parts.
    /// </summary>
    [Serializable]
    public class Jaw
    {
        [NonSerialized]
        private Dispatcher _dispatcher;

        public Jaw(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
            Teeth = new List<Tooth>();
            AllParts = new List<ToothPart>();
            MissingMeshsUpperjaw = new List<string>();
            MissingMeshsLowerjaw = new List<string>();
        }

        public string ProjectFile { get; set; }

        public string ProjectDir
        {
            get { return string.IsNullOrEmpty(ProjectFile) ? null : Path.GetDirectoryName(ProjectFile); }
        }

        public string ProjectName
        {
            get { return Path.GetFileNameWithoutExtension(ProjectFile); }
        }

        public string LastSceneFileName { get; set; }
        public Guid ProjectGUID { get; set; }
        public Guid DesignGUID { get; set; }
        public bool? ErrorReportingExceptionOccured { get; set; }
        public bool WasLoadedInImplantPlanningMode { get; set; }

        /// <summary>
        /// Null when the project names no software version.
        /// </summary>
        public SoftwareVersionConstraint DentalProjectSoftwareVersionConstraint { get; set; }

        public List<Tooth> Teeth { get; private set; }
        public List<ToothPart> AllParts { get; private set; }
        public List<string> MissingMeshsUpperjaw { get; private set; }
        public List<string> MissingMeshsLowerjaw { get; private set; }

        public Tooth GetOrCreateByNumber(int number)
        {
            var tooth = Teeth.FirstOrDefault(t => t.Number == number);
            if (tooth == null)
            {
                tooth = new Tooth(number);
                Teeth.Add(tooth);
            }
            return tooth;
        }

        /// <summary>
        /// Whether the scene may be saved now, and if not, why. The stand-in has no running
        /// operation that could forbid it.
        /// </summary>
        public bool CheckSaveScenePossibility(out string reason, bool askUser = false)
        {
            reason = null;
            return true;
        }
    }

    /// <summary>
    /// The software version a project asks for, and whether this software matches it.
    /// </summary>
    [Serializable]
    public class SoftwareVersionConstraint
    {
        public bool IsMatch { get; set; }
        public string IsMatchFailedReason { get; set; }
    }

    [Serializable]
    public class Tooth
    {
        public Tooth(int number)
        {
            Number = number;
        }

        public int Number { get; private set; }

        /// <summary>
        /// Why a construction parameter of this tooth needs a newer engine build, or null. The
        /// stand-in's teeth hold no construction parameters.
        /// </summary>
        public string ConstructionParamCheckMinEngineBuildViolations()
        {
            return null;
        }
    }

    public enum ToothPartType
    {
        List
    }

    /// <summary>
    /// A part of a jaw shown in the scene.
    /// </summary>
    [Serializable]
    public class ToothPart : ViewerObject
    {
        public ToothPart(Viewer viewer, ToothPartType partType) : base(viewer)
        {
            PartType = partType;
            Opacity = 1;
        }

        public ToothPartType PartType { get; private set; }
        public string ShortName { get; private set; }
        public bool WasLoadedFromSurgicalGuideLibrary { get; set; }
        public int? DeserializationProcessorUsedOldMappingAfterDeserializationSceneHadNewFormat { get; set; }
        public bool OpacityDoesNotChangeVertexColorAlphaChannel { get; set; }
        public bool HasVertexColoringLike2DTexture { get; set; }
        public bool UseVertexColoring { get; set; }
        public float Opacity { get; set; }

        /// <summary>
        /// The short name is the file name without folder and extension, else the part type.
        /// </summary>
        public void UpdateShortName()
        {
            ShortName = string.IsNullOrEmpty(FileName) ? PartType.ToString() : Path.GetFileNameWithoutExtension(FileName);
        }

        /// <summary>
        /// Back to the part type's defaults; the stand-in has no colors, and every type is opaque.
        /// </summary>
        public void SetColorAndOpacityByType()
        {
            Opacity = 1;
        }
    }

    /// <summary>
    /// A 2D image shown in the scene.
    /// </summary>
    [Serializable]
    public class Image2DPart : ToothPart
    {
        public Image2DPart(Viewer viewer, ToothPartType partType) : base(viewer, partType)
        {
        }

        public bool ResetViewDirectionOnDoubleclick { get; private set; }

        public void EnableResetViewDirectionOnDoubleclick()
        {
            ResetViewDirectionOnDoubleclick = true;
        }
    }

    /// <summary>
    /// A scene file: a scene, its jaw and the session that wrote them. The stand-in writes it as
    /// data-contract XML, not in the engine's format.
    /// </summary>
    [Serializable]
    public class SceneFile
    {
        public Scene _scene;
        public Jaw _jaw;
        public string _CommandLine;
        public string _ProductName;
        public string _FileNameOnLoad;
        public List<string> _SessionEventLog;
        public bool? _TruSmileWasEnabledOnWrite;
        public TruSmileState _truSmileState;
        public string AfterLoadingDoHandleNewDentalBaseErrorsThatHappenedMeanwhile;
        public string[] UnknownConstructionParamTypeToNameMapDeserializationInfos;
        private float _fileFormatVersion;
        private int _customerId;
        private string _customerName;

        public SceneFile(Scene scene, Jaw jaw, string productName)
        {
            _scene = scene;
            _jaw = jaw;
            _ProductName = productName;
            _CommandLine = Environment.CommandLine;
        }

        public string CommandLine
        {
            get { return _CommandLine; }
        }

        /// <summary>
        /// The render effect modes that were active when the scene was saved, as enum values.
        /// </summary>
        [Serializable]
        public class TruSmileState
        {
            public int truSmileMode;
            public int smileDesignMode;

            public TruSmileState(RenderEffectDrawMode truSmileMode, SmileDesignDrawMode smileDesignMode)
            {
                this.truSmileMode = (int)truSmileMode;
                this.smileDesignMode = (int)smileDesignMode;
            }
        }

        /// <summary>
        /// Writes the file with the given format version, by default the newest one supported,
        /// together with this session's events and customer.
        /// </summary>
        public void Serialize(string filename, float? version)
        {
            _fileFormatVersion = version ?? Viewer.SerializationFileFormatVersionMaxSupported;
            _customerId = Viewer.CustomerID;
            _customerName = Viewer.Customer;
            _SessionEventLog = new List<string>(ErrorReporting.SessionEvents);
            using (var stream = File.Create(filename))
                CreateSerializer().WriteObject(stream, this);
        }

        /// <summary>
        /// Reads a file that Serialize wrote. A file newer than this engine supports is refused.
        /// </summary>
        public static SceneFile Deserialize(string filename)
        {
            SceneFile sf;
            using (var stream = File.OpenRead(filename))
                sf = (SceneFile)CreateSerializer().ReadObject(stream);
            if (sf._fileFormatVersion > Viewer.SerializationFileFormatVersionMaxSupported)
                throw new ViewerLoadSceneIncompatibleException("InvalidProductSerializationVersion", sf._fileFormatVersion, sf._customerName, sf._customerId);
            sf._FileNameOnLoad = filename;
            if (sf._scene != null)
            {
                sf._scene.SerializationLastLoadFileFormatVersion = sf._fileFormatVersion;
                sf._scene.SerializationLastLoadFileFormatVersionHistoryMin = sf._fileFormatVersion;
                sf._scene.SerializationLastLoadFileFormatVersionHistoryMax = sf._fileFormatVersion;
                sf._scene.SerializationLastLoadDentalBaseCustomerId = sf._customerId;
                sf._scene.SerializationLastLoadViewerCustomerName = sf._customerName;
            }
            return sf;
        }

        private static DataContractSerializer CreateSerializer()
        {
            return new DataContractSerializer(typeof(SceneFile), new DataContractSerializerSettings
            {
                KnownTypes = new[] { typeof(Scene), typeof(ToothPart), typeof(Image2DPart) },
                PreserveObjectReferences = true
            });
        }
    }

    public static class DentalProjectImporter
    {
        /// <summary>
        /// Makes the project file the jaw's project and gives back the import's output and error
        /// lines. The stand-in reads no project format, so it adds no teeth or parts.
        /// </summary>
        public static List<string> ImportJaw(Jaw jaw, Scene scene, string projectFile)
        {
            var lines = new List<string>();
            if (!File.Exists(projectFile))
                lines.Add("Project file not found: " + projectFile);
            jaw.ProjectFile = projectFile;
            return lines;
        }
    }

    public static class ToothPartProvider
    {
        private static readonly string[] SupportedMeshExtensions = { ".stl", ".off", ".obj" };

        public static bool IsSupportedMeshFileName(string fileName)
        {
            return SupportedMeshExtensions.Contains(Path.GetExtension(fileName).ToLowerInvariant());
        }
    }
}
