// A plain stand-in for the dental CAD engine (DentalProcessorControls): not the engine itself. Its
// tool controls are empty WPF controls that hold what they are given; ZenroRix finds them by the
// names of ContolType in this assembly.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Controls;
using DentalBaseDotNet;
using DentalData;

namespace DentalProcessorControls
{
    /// <summary>
    /// Measures distances in the viewer.
    /// </summary>
    public class SpaceRuler : UserControl
    {
        private readonly Viewer _viewer;

        public SpaceRuler(Viewer viewer)
        {
            _viewer = viewer;
        }

        public bool AllowToolForViewObjectsInsteadOfToothParts { get; set; }

        public bool IsSolverenViewer3DMode { get; set; }
    }

    /// <summary>
    /// Registers objects of the scene onto each other.
    /// </summary>
    public class Registration3DTool : UserControl
    {
        private readonly Scene _scene;

        public Registration3DTool(Scene scene)
        {
            _scene = scene;
        }

        public bool IsSolverenViewer3DMode { get; set; }

        public bool Registration3DAllowToMoveAllVisibleObjects { get; set; }

        public bool AllowClicksOnAllVisibleObjects { get; set; }
    }

    /// <summary>
    /// Clips the scene's view with a plane.
    /// </summary>
    public class ViewClipPlaneSelector : UserControl
    {
        private readonly Scene _scene;

        public ViewClipPlaneSelector(Scene scene)
        {
            _scene = scene;
        }
    }

    public class DicomViewControl : UserControl
    {
    }

    public class ToothCutView : UserControl
    {
    }

    public class LightBulb : UserControl
    {
    }

    /// <summary>
    /// Groups the scene's objects for selection.
    /// </summary>
    public class GroupSelector : IDisposable
    {
        private Scene _scene;
        private Jaw _jaw;

        public GroupSelector(Scene scene, Jaw jaw)
        {
            _scene = scene;
            _jaw = jaw;
        }

        /// <summary>
        /// One entry per visible object, and per object given as selectable when transparent or
        /// hidden, with its name and background color. The stand-in has no colors, so the color is
        /// Color.Empty.
        /// </summary>
        public Dictionary<ViewerObject, List<Tuple<string, Color>>> SelectAllVisibileViewerObjectsWithBackgroundColor(Dictionary<ViewerObject, string> selectableWhenTransparentOrHided)
        {
            var groups = new Dictionary<ViewerObject, List<Tuple<string, Color>>>();
            foreach (var vo in _scene.ViewerObjects)
            {
                string name;
                if (vo.Visible || selectableWhenTransparentOrHided.TryGetValue(vo, out name))
                    groups[vo] = new List<Tuple<string, Color>> { Tuple.Create(vo.Name, Color.Empty) };
            }
            return groups;
        }

        public void Dispose()
        {
            _scene = null;
            _jaw = null;
        }
    }

    /// <summary>
    /// Hosts a processor control in a dialog; the stand-in has no dialog.
    /// </summary>
    public class ControlHostDialog
    {
    }

    /// <summary>
    /// Adds meshes and images to a scene and removes them.
    /// </summary>
    public class AddRemoveMeshProcessorControl
    {
        /// <summary>
        /// Adds the treatment images that the file lists to the scene. The stand-in reads no
        /// treatment images file, so it adds none.
        /// </summary>
        public static void ProcessTreatmentImagesFile(Scene scene, string treatmentImagesFile, List<Tooth> teeth, string imageDir)
        {
        }
    }

    public static class ConstructionInfoVisualizer
    {
        /// <summary>
        /// Shows a construction, scan or model info file in the scene: the stand-in adds one object
        /// for the file, with no mesh.
        /// </summary>
        public static void VisualizeConstructionInfo(Scene scene, Jaw jaw, string constructionInfoFile, string dentalProject)
        {
            scene.ViewerObjects.Add(new ViewerObject(scene) { FileName = constructionInfoFile, Name = System.IO.Path.GetFileName(constructionInfoFile) });
        }
    }
}
