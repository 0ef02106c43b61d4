namespace ZenroRix
{
    /// <summary>
    /// Only SceneWasSaved is zero; every other value, negative or positive, means the scene was not
    /// saved. Negative values are user choices, positive ones are other causes.
    /// </summary>
    public enum SaveSceneResult
    {
        // Negative values indicate non-happy/failure results
        SceneWasNotSavedDueToUserCancel = -2,                                      // User clicked Cancel out of caution
        SceneWasNotSavedBecauseUserDoesNotWantToSave = -1,                         // User chose not to save and/or exit without saving
        SceneWasSaved = 0,                                                        // Successful completion
        SceneWasNotSavedDueToError = 1,                                           // Failure due to unexpected error
        SceneWasNotSavedBecauseCurrentJawOrSceneIsEmpty = 2,                      // Empty scene detected
        SceneWasNotSavedBecauseItsNotPossibleInCurrentState = 3,                 // Not wrong but e.g. app is terminating or other controls are busy etc.
        CannotSaveDueToDemoOrViewOnlyMode = 4,                                    // Demo mode or view-only mode
    }
}
