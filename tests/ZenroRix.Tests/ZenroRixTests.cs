/*
 * Checks, without WPF, the rules ZenroRix applies: which save results let work continue, how
 * viewer objects are named, that the preloaded CAD instances are cached, and when treatment images
 * are loaded. The last two tests assign Config.ApplicationSettings, a static that all tests share,
 * so they rely on this class's tests running one after another.
 */
using System;
using DentalBaseDotNet;
using DentalData;
using Xunit;

namespace ZenroRix.Tests
{
    /// <summary>
    /// The jobs of ZenroRix that need no WPF. One class, so that the tests that set the static CAD
    /// settings do not run at the same time.
    /// </summary>
    public class ZenroRixTests
    {
        /// <summary>
        /// Cancelling, an error, or a state where saving is not possible blocks continuing; saving,
        /// declining to save, an empty jaw or scene, and demo or view-only mode allow it.
        /// </summary>
        [Theory]
        [InlineData(SaveSceneResult.SceneWasNotSavedDueToUserCancel, false)]
        [InlineData(SaveSceneResult.SceneWasNotSavedBecauseUserDoesNotWantToSave, true)]
        [InlineData(SaveSceneResult.SceneWasSaved, true)]
        [InlineData(SaveSceneResult.SceneWasNotSavedDueToError, false)]
        [InlineData(SaveSceneResult.SceneWasNotSavedBecauseCurrentJawOrSceneIsEmpty, true)]
        [InlineData(SaveSceneResult.SceneWasNotSavedBecauseItsNotPossibleInCurrentState, false)]
        [InlineData(SaveSceneResult.CannotSaveDueToDemoOrViewOnlyMode, true)]
        public void AllowContinue_GivesTheRuleOfEachResult(SaveSceneResult result, bool allowed)
        {
            Assert.Equal(allowed, result.AllowContinue());
            // The nullable overload must give the same answer as the plain one for every value.
            Assert.Equal(allowed, ((SaveSceneResult?)result).AllowContinue());
        }

        [Fact]
        public void AllowContinue_NoResultAllowsContinuing()
        {
            Assert.True(((SaveSceneResult?)null).AllowContinue());
        }

        [Fact]
        public void GenerateName_NamesToothPartsByTypeAndOtherObjectsByToString()
        {
            var viewer = new Viewer();
            var other = new ViewerObject(viewer);

            Assert.Equal("List", ZenroRix.GenerateName(new ToothPart(viewer, ToothPartType.List)));
            Assert.Equal(other.ToString(), ZenroRix.GenerateName(other));
            // A null object is expected to be named by an empty string rather than to throw.
            Assert.Equal(string.Empty, ZenroRix.GenerateName(null));
        }

        [Fact]
        public void PreloadDentalCADDllsBeforeLoadScene_CachesItsThreeInstances()
        {
            var first = ZenroRix.PreloadDentalCADDllsBeforeLoadScene();

            Assert.Equal(3, first.Count);
            // Assert.Same requires the second call to return the very same collection, not an
            // equal new one.
            Assert.Same(first, ZenroRix.PreloadDentalCADDllsBeforeLoadScene());
        }

        [Fact]
        public void LoadAdditionalProjectData_LoadsTreatmentImagesOnlyForAJawWithTeeth()
        {
            Config.ApplicationSettings = new ApplicationSettingsProviderCAD { LoadTreatmentImagesOnProjectLoad = true };
            var jaw = new Jaw(null);

            // Without teeth nothing is loaded, so the viewer that is no Scene goes unnoticed.
            ZenroRix.LoadAdditionalProjectData(new Viewer(), jaw, "p.dentalProject");
            ZenroRix.LoadAdditionalProjectData(new Viewer(), new object(), "p.dentalProject");

            jaw.GetOrCreateByNumber(11);
            // Tooth 11 gives the jaw a tooth, so loading goes on and rejects the plain Viewer with
            // this message.
            var e = Assert.Throws<Exception>(() => ZenroRix.LoadAdditionalProjectData(new Viewer(), jaw, "p.dentalProject"));
            Assert.Equal("DentalData_Scene invalid type", e.Message);
        }

        [Fact]
        public void LoadTreatmentImages_IsSkippedWhenOffAndNeedsNoJawWithoutAFile()
        {
            Config.ApplicationSettings = new ApplicationSettingsProviderCAD { LoadTreatmentImagesOnProjectLoad = false };
            ZenroRix.LoadTreatmentImages(new Viewer(), null, "p.dentalProject");

            Config.ApplicationSettings.LoadTreatmentImagesOnProjectLoad = true;
            // With no file in that folder, the call is expected to return without needing the null
            // jaw.
            ZenroRix.LoadTreatmentImages(new Scene(), null, "no-such-folder/p.dentalProject");
        }
    }
}
