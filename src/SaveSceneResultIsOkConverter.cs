using SolverenViewer3DDentalProcessorControls;

namespace ZenroRix;

public static class SaveSceneResultIsOkConverter
{
    public static bool AllowContinue(this SaveSceneResult value)
    {
        // Errors and both logout outcomes block continuing, as does any value not listed here.
        return value switch
        {
            SaveSceneResult.SceneWasSaved => true,
            SaveSceneResult.SceneWasNotSavedBecauseUserDoesNotWantToSave => true,
            SaveSceneResult.SceneWasNotSavedBecauseCurrentJawOrSceneIsEmpty => true,
            SaveSceneResult.SceneWasNotSavedDueToError => false,
            SaveSceneResult.LogOutWasCompletedSuccessfully => false,
            SaveSceneResult.LogOutWasNotCompletedSuccessfully => false,
            SaveSceneResult.CannotSaveDueToDemoOrViewOnlyMode => true,
            _ => false,
        };
    }

    public static bool AllowContinue(this SaveSceneResult? value)
    {
        // A missing result is treated as nothing blocking, so work may go on.
        if(value is null)
        {
            return true;
        }

        return AllowContinue(value.Value);
    }
}
